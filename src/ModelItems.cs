/*
 * Holds item records read from table data and combines them into one inventory item. ItemDetails
 * takes the base, equipment, skill, type, loot and fusion records and builds a stat block with the
 * skill bonus folded in. On each read it derives level, tier, cost and XP from those records.
 * SetData then sets the database id, category, equip flag and XP, and SetVisual picks sprites,
 * falling back to the shared error icon. ArmorSet groups ItemDetails by equipment part and counts
 * the enabled ones toward completion.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;


// This class is to hold data from CSV
public class ItemBase
{
	public readonly string itemID = string.Empty;
	public string name = string.Empty;
	public readonly ItemEnum.Chest chest = ItemEnum.Chest.LOW;
	public readonly float dropRate;
	public readonly ItemEnum.Type type = ItemEnum.Type.NONE;
	public readonly Element.Type elementType = Element.Type.Metal;
	public readonly ItemEnum.Skill skill = ItemEnum.Skill.NONE;

	public ItemBase(string _id, string _name, ItemEnum.Chest _chest, float _dropRate,
		ItemEnum.Type _type, Element.Type _elementType, ItemEnum.Skill _skill)
	{
		this.itemID = _id;
		this.name = _name;
		this.chest = _chest;
		this.dropRate = _dropRate;
		this.type = _type;
		this.elementType = _elementType;
		this.skill = _skill;
	}

	public override string ToString()
	{
		return string.Format("[ItemBase]\nIID:{0}     {1}    chest:{2}    type:{3}    {4}    skill:{5}\n",
			this.itemID, this.name, this.chest, this.type, this.elementType, this.skill);
	}
}

// This class is to hold data from CSV
public class ItemEquipment
{
	public readonly string itemID = string.Empty;
	public readonly int tier = 0;
	public readonly string setID = string.Empty;
	public readonly string assetBundle = string.Empty;
	public readonly List<string> catalysts = new List<string>();
	public readonly string name = string.Empty;
	public readonly Equipment.Part part = Equipment.Part.Max;
	public readonly CharacterElement characterElement = null;
	public readonly bool canEvolve = false;    
	public readonly bool isSpecial = false;
	public readonly TierRange tierRange = TierRange.DEFAULT_TIER_RANGE;
	public readonly int maxTier = 1;

	public ItemEquipment() {}

	/// <summary>
	/// Short form for an id and tier only: part becomes Part.Max, catalysts and character element
	/// null, tier range the default, maxTier 0.
	/// </summary>
	public ItemEquipment(string _itemID, int _tier)
		: this(_itemID, _tier, string.Empty, string.Empty, null, string.Empty, Equipment.Part.Max, null, false, null, 0, false)
	{
	}

	public ItemEquipment(string _itemID, int _tier, string _setID, string _assetBundle,
		List<string> _catalysts, string p_name, Equipment.Part _part, CharacterElement _characterElement,
		bool _canEvolve, TierRange _tierRange, int _maxTier, bool p_isSpecial = false)
	{
		this.itemID = _itemID;
		this.tier = _tier;
		this.setID = _setID;
		this.assetBundle = _assetBundle;
		this.catalysts = _catalysts;
		this.name = p_name;
		this.part = _part;
		this.characterElement = _characterElement;
		this.canEvolve = _canEvolve;
		// A null range falls back to TierRange.DEFAULT_TIER_RANGE, matching the field initialiser
		// used by the parameterless constructor.
		this.tierRange = _tierRange == null ? TierRange.DEFAULT_TIER_RANGE : _tierRange;
		this.maxTier = _maxTier;
		this.isSpecial = p_isSpecial;
	}

	public override string ToString()
	{
		return string.Format("[Equipment]\nIID:{0}    T:{1}    setName:{2}    AssetBundle:{3}    CatalystCount:{4}    part:{5}\tcanEvolve:{6}\tmaxTier:{7}\n",
			this.itemID, this.tier, this.setID, this.assetBundle, this.catalysts == null ? 0 : this.catalysts.Count, this.part,
			this.canEvolve, this.maxTier);
	}
}

// This class is to hold data from CSV
public class ItemSkill
{
	public readonly ItemEnum.Skill type = ItemEnum.Skill.NONE;
	public readonly int index = 1;
	public readonly int actionPerAssist = 1;

	public readonly SkillEnum.SelfSkill selfAction = SkillEnum.SelfSkill.None;
	public readonly float directValue = 0f;

	public readonly SkillEnum.AssistSkill assistAction = SkillEnum.AssistSkill.None;
	public readonly float assistValue = 0f;

	// FOR SKILL VISUAL
	public readonly SkillVisual visual = SkillVisual.NONE_SKILL_VISUAL;

	public ItemSkill() {}

	/// <summary>
	/// The Optional and DefaultParameterValue attributes make those parameters optional with the
	/// given defaults, like the later "= 0f" forms; a null visual falls back to the shared
	/// none-visual.
	/// </summary>
	public ItemSkill(
		ItemEnum.Skill _type,
		int _index,
		[Optional, DefaultParameterValue(1)] int _actionPerAssist,
		[Optional, DefaultParameterValue(SkillEnum.SelfSkill.None)] SkillEnum.SelfSkill _selfAction,
		[Optional, DefaultParameterValue(0f)] float _directValue,
		[Optional, DefaultParameterValue(SkillEnum.AssistSkill.None)] SkillEnum.AssistSkill _assistAction,
		float _assistValue =0f,
		SkillVisual _visual = null
	) {

		this.type = _type;
		this.index = _index;
		this.actionPerAssist = _actionPerAssist;
		this.selfAction = _selfAction;
		this.directValue = _directValue;
		this.assistAction = _assistAction;
		this.assistValue = _assistValue;
		this.visual = (_visual == null) ? SkillVisual.NONE_SKILL_VISUAL : _visual;
	}

	public override string ToString()
	{
		return string.Format("[Skill]\ntype:{0}  idx:{1}  PerAssist:{2}  selfAct:{3}  directValue:{4}  AssistAct:{5}  AssistValue:{6}\n",
			this.type, this.index, this.actionPerAssist, this.selfAction,
			this.directValue, this.assistAction, this.assistValue);
	}
}

// This class is to hold data from CSV
public class ItemType
{
	public readonly ItemEnum.Type type = ItemEnum.Type.NONE;
	public readonly int baseLevel = 1;
	// it is float because percentage, calculated with /100.f
	public readonly float minDamage = 0f;
	public readonly float maxDamage = 0f;
	public readonly float critical = 0f;
	public readonly float armour = 0f;
	public readonly float hp = 0f;

	public ItemType() {}

	public ItemType([Optional, DefaultParameterValue(ItemEnum.Type.NONE)] ItemEnum.Type _type,
		int _baseLevel = 1, float _minDamage = 0, float _maxDamage = 0, float _critical = 0,
		float _armour = 0, float _hp = 0
	) {

		this.type = _type;
		this.baseLevel = _baseLevel;
		this.minDamage = _minDamage;
		this.maxDamage = _maxDamage;
		this.critical = _critical;
		this.armour = _armour;
		this.hp = _hp;
	}

	/// <summary>
	/// Copies the base stats, then adds the skill's directValue to the stat its selfAction names:
	/// with min 10, max 15 and a Damage skill of 3 the result is 13 and 18. A null skill or any
	/// other selfAction gives a plain copy; _csvItemType must not be null.
	/// </summary>
	public ItemType(ItemType _csvItemType, ItemSkill _skill)
	{
		this.type = _csvItemType.type;
		this.baseLevel = _csvItemType.baseLevel;
		this.minDamage = _csvItemType.minDamage;
		this.maxDamage = _csvItemType.maxDamage;
		this.critical = _csvItemType.critical;
		this.armour = _csvItemType.armour;
		this.hp = _csvItemType.hp;

		if (_skill == null)
		{
			return;
		}

		switch (_skill.selfAction)
		{
		case SkillEnum.SelfSkill.HitPoints:
			{
				this.hp += _skill.directValue;
			}
			break;
		case SkillEnum.SelfSkill.Damage:
			{
				minDamage += _skill.directValue;
				maxDamage += _skill.directValue;
			}
			break;
		case SkillEnum.SelfSkill.Critical:
			{
				critical += _skill.directValue;
			}
			break;
		case SkillEnum.SelfSkill.Armour:
			{
				armour += _skill.directValue;
			}
			break;
		default:
			break;
		}
	}

	public override string ToString()
	{
		return string.Format("[ItemType]\ntype:{0}  baseLV:{1}    minD:{2}  maxD:{3}  crit:{4}  arm:{5}  hp:{6}\n",
			this.type, this.baseLevel, this.minDamage, this.maxDamage, this.critical, this.armour, this.hp);
	}
}

// This class is to hold data from CSV
public class ItemLoot
{
	public readonly string itemID = string.Empty;
	public readonly ItemEnum.LootType type = ItemEnum.LootType.NONE;
	public readonly int tier = 0;
	public readonly bool consumable = true;
	public readonly float duration = 0;
	public readonly float dungeonDropRate = 0f, gachaSDropRate = 0f, gachaPDropRate = 0f;
	public readonly string atlasName = string.Empty;
	public readonly string spriteName = string.Empty;
	public readonly string descriptionHead = string.Empty;
	public readonly string description = string.Empty;
	public readonly float fusionValue = 0;
	public readonly float sellValue = 0;

	public ItemLoot() {}

	public ItemLoot(string _itemID, ItemEnum.LootType _type, int _tier, bool _consumable, float _duration,
		float _dungeonDropRate, float _gachaSDropRate, float _gachaPDropRate,
		string _atlasName, string _spriteName, 
		string _descriptionHead, string _description, 
		float _fusionValue, float _sellValue)
	{
		this.itemID = _itemID;
		this.type = _type;
		this.tier = _tier;
		this.consumable = _consumable;
		this.duration = _duration;
		this.dungeonDropRate = _dungeonDropRate;
		this.gachaSDropRate = _gachaSDropRate;
		this.gachaPDropRate = _gachaPDropRate;
		this.atlasName = _atlasName;
		this.spriteName = _spriteName;
		this.descriptionHead = _descriptionHead;
		this.description = _description;
		this.fusionValue = _fusionValue;
		this.sellValue = _sellValue;
	}

	public override string ToString()
	{
		return string.Format("[Loot]\ntype:{0}  consumable:{1}  duration:{2}  DropRateDg:{3}    DropRateSG:{4}    DropRatePG:{5}\tFusionValue:{6}\tSellValue:{7}\n",
			this.type, this.consumable, this.duration, this.dungeonDropRate, this.gachaSDropRate, this.gachaPDropRate, this.fusionValue,
			this.sellValue);
	}
}

// This class is to hold data from CSV
public class FusionValue
{
	public readonly int tier = 1;
	public readonly int xpToLevelUp = 1;
	public readonly int startXpValue = 1;
	public readonly int xpIncreasePerLevel = 1;

	public FusionValue(int _tier, int _xpToLevelUp, int _startXp, int _xpIncPerLevel)
	{
		this.tier = _tier;
		this.xpToLevelUp = _xpToLevelUp;
		this.startXpValue = _startXp;
		this.xpIncreasePerLevel = _xpIncPerLevel;
		// Start XP is raised to at least 1, so 0 or -5 become 1; the other values are kept as
		// given.
		if (this.startXpValue <= 0)
		{
			this.startXpValue = 1;
		}
	}

	public override string ToString()
	{
		return string.Format("[FusionValue]\nTier:{0}     xpToLevelUp:{1}    StartXP:{2}\tXpIncPerLevel:{3}", 
			this.tier, this.xpToLevelUp, this.startXpValue, this.xpIncreasePerLevel);
	}
}

// Armor Set
public class ArmorSet
{
	public readonly string id;
	public readonly string name;
	public readonly string texturePath;
	public readonly Element.Type elementType;
	public readonly int tier;
	public readonly int maxTier;
	public readonly string description;
	public readonly string bonusName;
	public readonly string bonusDescription;

	/// <summary>
	/// Five pieces complete a set; isCompleted compares the enabled count against this.
	/// </summary>
	public readonly int maxCount = 5;
	public bool isNew = false;

	public bool isSpecial { get; private set; }			// indicates special armors
	
	/// <summary>
	/// Holds at most one item per equipment part. AddItem creates it on first call, so it stays
	/// null until then.
	/// </summary>
	protected Dictionary<Equipment.Part, ItemDetails> m_items;

	/// <summary>
	/// Counts only enabled items, so a set holding five parts with one disabled reports 4 and is
	/// not completed.
	/// </summary>
	public int count
	{
		get
		{
			if (m_items == null || m_items.Count <= 0)
			{
				return 0;
			}
			
			int result = 0;
			foreach (ItemDetails item in m_items.Values)
			{
				if (item.isEnabled)
				{
					++result;
				}
			}
			return result;
		}
	}
	public bool isCompleted
	{
		get
		{
			return count >= maxCount;
		}
	}

	public ArmorSet(string p_id, string p_name, string p_texturePath, Element.Type p_elementType,
		int p_tier, int p_maxTier, string p_description, string p_bonusName, string p_bonusDescription)
	{
		this.id = p_id;
		this.name = p_name;
		this.texturePath = p_texturePath;
		this.elementType = p_elementType;
		this.tier = p_tier;
		this.maxTier = p_maxTier;
		// maxTier is raised to tier when lower: tier 3 with maxTier 1 stores 3.
		if (this.maxTier < this.tier)
		{
			this.maxTier = this.tier;
		}
		this.description = p_description;
		this.bonusName = p_bonusName;
		this.bonusDescription = p_bonusDescription;

		// Case-sensitive, so an id containing "Special" is not marked.
		this.isSpecial = this.id.Contains("special");
	}

	/// <summary>
	/// Returns true only when the item's part was free. For a part already present, the existing
	/// entry is kept and becomes enabled if either item is enabled, and false is returned. A null
	/// item also returns false. The item's equipment must be set, since its part is the key.
	/// </summary>
	public bool AddItem(ItemDetails p_item)
	{
		if (m_items == null)
		{
			m_items = new Dictionary<Equipment.Part, ItemDetails>();
		}

		if (m_items != null && p_item != null)
		{
			if (m_items.ContainsKey(p_item.equipment.part) == false)
			{
				m_items.Add(p_item.equipment.part, p_item);

				return true;
			}
			ItemDetails itemExist = m_items[p_item.equipment.part];
			if (itemExist != null)
			{
				itemExist.isEnabled |= p_item.isEnabled;
			}
		}

		return false;
	}

	/// <summary>
	/// Returns null rather than an empty enumerator before any AddItem call, so callers must check.
	/// </summary>
	public IEnumerator<ItemDetails> GetItemsEnumerator()
	{
		if (m_items == null)
		{
			return null;
		}
		return m_items.Values.GetEnumerator();
	}

	public ItemDetails GetItem(Equipment.Part p_part)
	{
		if (m_items == null || !m_items.ContainsKey(p_part))
		{
			return null;
		}
		return m_items[p_part];
	}
}

public class ItemDetails : IEquipable
{
	// INFO: Refer to the server data in the ItemManager
	private string db_id = "-5";
	private ItemEnum.Category category = ItemEnum.Category.NONE;

	// Input data
	public readonly ItemBase itemBase = null;
	public readonly ItemEquipment equipment = null;
	public readonly ItemSkill skill = null;
	// Calculated data with Skill
	private ItemType typeData;
	/// <summary>
	/// Stats with the skill bonus applied; BaseLevel, Level and everything derived from them read
	/// this, not typeData.
	/// </summary>
	public readonly ItemType itemTypeWithSkill;
	// Others
	public readonly ItemLoot loot = null;
	public readonly FusionValue fusion = null;


	public bool isNew = false;
	public bool isEnabled = true;
	public bool isPet = false;			// determine whether an item is a pet egg
	public bool isSelected = false;     // to determine which items are selected for multiple sell

	public Models.ServerInventoryItem	serverData = null;

	// API data
	private int xp = 0;

	/// <summary>
	/// itemTypeWithSkill is built before xp because Level reads its baseLevel. Initial xp is
	/// startXp + (Level - 1) * increase: baseLevel 5 with BaseLevelStart 3 gives Level 3, and
	/// startXp 10 with increase 4 gives 18. _typeData, _fusion and _equipment must be non-null
	/// here.
	/// </summary>
	public ItemDetails(ItemBase _itemBase, ItemEquipment _equipment,
		ItemSkill _skill, ItemType _typeData, ItemLoot _loot, FusionValue _fusion)
	{
		itemBase = _itemBase;
		equipment = _equipment;
		skill = _skill;
		typeData = _typeData;
		loot = _loot;
		fusion = _fusion;
		itemTypeWithSkill = new ItemType(_typeData, _skill);
		xp = fusion.startXpValue + (Level - 1) * _fusion.xpIncreasePerLevel;
		elementSprite = string.Empty;
		elementSpriteMedium = string.Empty;
		elementSpriteSmall = string.Empty;
		bgAtlas = null;
		isExcess = false;
	}

	public string DB_ID { get { return this.db_id; } }
	public ItemEnum.Category Category { get { return this.category; } }

	public string ItemID { get { return itemBase.itemID; } }
	public string Name { get { return itemBase.name; } }
	public ItemEnum.Chest Chest { get { return itemBase.chest; } }
	public Element.Type Element { get { return itemBase.elementType; } }
	public int BaseLevel { get { return itemTypeWithSkill.baseLevel; } }
	/// <summary>
	/// Sort keys: 0 when the flag holds and 1 otherwise, so an ascending sort puts base, equipped
	/// and new items first.
	/// </summary>
	public int BaseOrder { get { return this.IsBaseItem ? 0 : 1; } }
	public int EquipOrder { get { return this.isEquip ? 0 : 1; } }
	public int NewOrder { get { return this.isNew ? 0 : 1; } }
	public int Level
	{
		get
		{
			// Level counts from the tier range start: baseLevel 7 with BaseLevelStart 5 gives 3.
			// Results below zero are clamped, so baseLevel 1 with start 4 gives 0.
			int level = this.BaseLevel - this.equipment.tierRange.BaseLevelStart + 1;
			return level < 0 ? 0 : level;
		}
	}
	public int Cost
	{
		get
		{
			// Loot sells for its table value truncated to int; other items cost 10 × tier × level,
			// so tier 2 at level 3 costs 60.
			if (category == ItemEnum.Category.LOOT)
			{
				return (int)this.loot.sellValue;
			}

			return 10 * this.Tier * this.Level;
		}
	}
	public int SkillIdx
	{
		get
		{
			// Each tier above 1 shifts the index by one: baseLevel 4 at tier 3 gives 6.
			return this.BaseLevel + (this.Tier - 1);
		}
	}
	public int XP { get { return this.xp; } }
	public int XPForFusion
	{
		get
		{
			// Loot gives its table fusion value truncated to int; equipment uses the formula
			// below.
			if (category == ItemEnum.Category.LOOT)
			{
				return (int)this.loot.fusionValue;
			}

			// baseLevel = level - 1
			// if baseLevel == 0 (is base, level == 1), xpAsFusion should be 1
			int xpAsFusion = this.fusion.startXpValue + this.fusion.xpIncreasePerLevel * (this.Level - 1);
			// Results of zero or less become 1; start 5 with increase 3 at level 4 gives 14.
			return xpAsFusion <= 0 ? 1 : xpAsFusion;
		}
	}
	public float XPPercent
	{
		get
		{
			// Integer division by zero would throw, so a zero requirement is logged and reported
			// as 0 percent.
			if (Mathf.Approximately(this.fusion.xpToLevelUp, 0f))
			{
				Dbg.LogError("Fusion XP to level up cannot be zero.", Dbg.NBLogType.COMMON_ERROR);
				return 0f;
			}

			// xp * 100 is divided as integers before becoming float, so xp 7 of 20 gives 35 and xp
			// 1 of 3 gives 33, not 33.3.
			return this.xp * 100 / this.fusion.xpToLevelUp;
		}
	}
	public bool IsMaxXP { get { return this.xp >= this.fusion.xpToLevelUp; } }
	public bool IsBaseItem { get { return this.BaseLevel == 0; } }
	public string LevelStr
	{
		get
		{
			int level = this.Level;
			// Pads to two digits: level 3 gives "03", level 12 gives "12".
			return level < 10 ? "0" + level : string.Empty + level;
		}
	}
	public int Tier
	{
		get
		{
			int tier = 1;
			// Only LOOT reads the loot tier; EQUIPMENT and NONE both read equipment.tier, so
			// equipment must be set unless the category is LOOT.
			if (category == ItemEnum.Category.LOOT)
			{
				tier = loot.tier;
			}
			else
			{
				tier = equipment.tier;
			}
			return ItemManager.TierClamp(tier);
		}
	}
	public int MaxLevelInTier
	{
		get
		{
			// Loot has a single level; equipment spans its tier range.
			if (category == ItemEnum.Category.LOOT)
			{
				return 1;
			}

			return this.equipment.tierRange.LevelRange;
		}
	}

	// Visual related
	// =====================================================
	private UIAtlas bgAtlas = null;
	private string bgSprite = string.Empty;
	private string originalBgSprite = string.Empty; // for inPainter to change the sprite
	private string elementSprite = string.Empty;
	private string elementSpriteMedium = string.Empty;
	private string elementSpriteSmall = string.Empty;
	public UIAtlas BGAtlas { get { return this.bgAtlas; } }
	public string BGAtlasName
	{
		get
		{
			// Equipment with a character element uses that element's atlas name. On first read,
			// loot fetches its atlas by name from ItemVisualManager and caches it in bgAtlas. Loot
			// then returns its table name either way. Anything else reports the global icons
			// atlas.
			if (this.Category == ItemEnum.Category.EQUIPMENT && this.equipment.characterElement != null)
			{
				return this.equipment.characterElement.atlasName;
			}
			else if (this.Category == ItemEnum.Category.LOOT)
			{
				if (this.bgAtlas == null)
				{
					Dbg.Log("[Info] The loot item atlas is null, try to get it", Dbg.NBLogType.COMMON_LOG);
					if (SingletonComponent<ItemVisualManager>.Instance != null)
					{
						this.bgAtlas = SingletonComponent<ItemVisualManager>.Instance.GetAtlas(this.loot.atlasName);
						Dbg.Log("[Info] Get the loot atlas : " + this.bgAtlas.name, Dbg.NBLogType.COMMON_LOG);
					}
					else
					{
						Dbg.LogWarn("[Warn] The ItemVisualManager.Instance is null, unable to get loot atlas", Dbg.NBLogType.COMMON_WARNING);
					}
				}
				return this.loot.atlasName;
			}
			return SingletonComponent<ItemVisualManager>.Instance.m_globalIcons.name;
		}
	}
	public string BGSpriteName
	{
		get
		{
			// When the atlas name is the global icons one, the error sprite is returned regardless
			// of bgSprite.
			if (BGAtlasName == SingletonComponent<ItemVisualManager>.Instance.m_globalIcons.name)
			{
				return SingletonComponent<ItemVisualManager>.Instance.m_errorSpriteName;
			}
			return this.bgSprite;
		}
	}
	public string OriginalBGSprite
	{
		get
		{
			return this.originalBgSprite;
		}
	}
	public string ElementSprite { get { return this.elementSprite; } }
	public string ElementSpriteMedium { get { return this.elementSpriteMedium; } }
	public string ElementSpriteSmall { get { return this.elementSpriteSmall; } }

	// For Equipment only
	// =====================================================
	public bool IsWeapon
	{
		get
		{
			return this.equipment.part == Equipment.Part.Weapon;
		}
	}

	public bool IsArmour
	{
		get
		{
			// cannot use IsEquippalbe as wing is also with the EnumPart, prolly to make life easies later on
			return this.equipment.part == Equipment.Part.Helm || this.equipment.part == Equipment.Part.Pants ||
				this.equipment.part == Equipment.Part.Shoulder || this.equipment.part == Equipment.Part.Chest;
		}
	}

	public bool IsEquipment
	{
		get
		{
			return this.category == ItemEnum.Category.EQUIPMENT;
		}
	}

	private bool isEquip = false;
	public bool IsEquip
	{
		get
		{
			return this.isEquip;
		}

		set
		{
			this.isEquip = value;
		}
	}

	private bool isExcess = false;
	public bool IsExcess
	{
		get
		{
			return this.isExcess;
		}

		set
		{
			this.isExcess = value;
		}
	}

	public bool IsEssence
	{
		get
		{
			return this.category == ItemEnum.Category.LOOT && this.loot.type == ItemEnum.LootType.ESSENCE;
		}
	}	

	public void Equip(IPlayer p_player)
	{
		// A null player is ignored; otherwise the player decides how to equip this item.
		if (p_player == null)
		{
			return;
		}
		p_player.Equip(this);
	}
	public bool IsEquipped(IPlayer p_player)
	{
		if (p_player == null)
		{
			return false;
		}
		return p_player.IsEquipped(this);
	}

	// The following methods are called from ItemManager ONLY
	public void SetData(string _db_id, string _category, bool _isEquip, int _xp)
	{
		// Category is set first because Tier, read below for the server record, picks the loot or
		// equipment tier from it.
		this.db_id = _db_id;
		// Parsed with ItemEnum.CategoryFromString, so an unrecognised string leaves the category
		// NONE.
		this.category = ItemEnum.CategoryFromString(_category);

		if (this.category == ItemEnum.Category.EQUIPMENT)
		{
			if (equipment != null && equipment.name != string.Empty)
			{
				// Writes the equipment name into the ItemBase object itself, so every holder of
				// that same instance sees the new name.
				itemBase.name = equipment.name;
			}
		}
		if (serverData == null)
		{
			// A server record is built only when none was assigned earlier, with just the id and
			// tier filled.
			serverData = new Models.ServerInventoryItem(this.ItemID, this.Tier, string.Empty, string.Empty, 0, 0, string.Empty, 0);
		}

		this.isEquip = _isEquip;
		this.xp = _xp;
	}
	public void SetVisual(UIAtlas _bgAtlas, string _elementSprite, string _bgSpriteName = "")
	{
		// originalBgSprite keeps the name as passed even when the error visual replaces bgSprite
		// below.
		this.bgAtlas = _bgAtlas;
		this.elementSprite = _elementSprite;
		this.originalBgSprite = _bgSpriteName;

		var cut = "_";
		// Keeps everything up to and including the last underscore: "elem_fire_big" gives
		// "elem_fire_med" and "elem_fire_small". With no underscore the prefix is empty, giving
		// "med" and "small".
		string lastElement = this.elementSprite.Substring(0, this.elementSprite.LastIndexOf(cut) + 1);
		this.elementSpriteMedium = lastElement + "med";
		this.elementSpriteSmall = lastElement + "small";

		this.bgSprite = _bgSpriteName;
		// An empty sprite name swaps in the global icons atlas and error sprite, overwriting the
		// atlas just passed.
		if (_bgSpriteName == string.Empty)
		{
			UseErrorVisual();
		}
	}
	public void UnloadVisual()
	{
		UseErrorVisual();
	}

	/// <summary>
	/// Needs ItemVisualManager.Instance to exist; used both for missing sprites and for unloading.
	/// </summary>
	void UseErrorVisual()
	{
		this.bgAtlas = SingletonComponent<ItemVisualManager>.Instance.m_globalIcons;
		this.bgSprite = SingletonComponent<ItemVisualManager>.Instance.m_errorSpriteName;
	}

	public override string ToString()
	{
		// Reading BGAtlasName here can load and cache the loot atlas.
		return string.Format(""
			+ "{0}  {1}\n{2}{3}{4}{5}\nItemType+Skill:{6}\n{7}{8}\n"
			+ "[Others]\nxp:{9}    Equip:{10}   ES:{11}    atlas:{12}    bgSprite:{13}\n",

			// Item
			this.db_id, this.category, this.itemBase, this.equipment,
			this.skill, this.typeData, this.itemTypeWithSkill,
			this.loot, this.fusion,

			this.xp, this.IsEquip, this.ElementSprite, this.BGAtlasName, this.BGSpriteName
		);
	}
}
