/*
 * Builds the game's item catalogue from parameter tables held by ParameterManager and assembles
 * ItemDetails objects for shops, rewards, the server inventory and the armor collection.
 * InitManager runs PrepareCsvConnections to fetch every table, then PrepareItemDatabase, which
 * fills the tier-range, skill-visual, fusion-value and armor-set dictionaries and builds the
 * shared fallback item. Base, equipment, skill, type and loot rows are cached lazily:
 * CreateItemDetails first calls InitItem to parse the needed rows into the dictionaries, then
 * reads them back through the Get* lookups. When a tier or level is unknown, those lookups fall
 * back to the first cached entry of the same id, skill or type. Any failure yields s_NULL_DATA
 * rather than null, and CreateArmorCollection relies on CreateItemDetails to add the player's
 * owned armor to its sets.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Models;
using UnityEngine;

public class ItemManager : SingletonComponent<ItemManager>
{
    /// <summary>
    /// Shared fallback item built by CreateNullItem; CreateItemDetails returns this same instance
    /// on any failure, so callers detect failure by reference comparison with it.
    /// </summary>
    public static ItemDetails   s_NULL_DATA;

    /// <summary>
    /// When true, InitManager returns before loading any table, leaving every dictionary null.
    /// </summary>
    public static bool          s_doNotUseItems = false;
    public static int MAX_ITEM_LEVEL = 71;

    private const int           m_MaxEvolveFuseSlots = 5;

    /// <summary>
    /// Read once in PrepareItemDatabase for its sprite list and then set to null, so the atlas must
    /// be assigned again before another PrepareItemDatabase call.
    /// </summary>
    public UIAtlas              m_skillAtlas;
    /// <summary>
    /// Set in PrepareItemDatabase; SetItemVisual uses it, so visuals can only be built after that
    /// method has run.
    /// </summary>
    private ItemVisualManager   Ivm;

    private Dictionary<string, ItemBase>            m_itemsBase;        // Key = upper case item id
    private Dictionary<string, ItemEquipment>       m_equipments;       // Key = upper case item id + "_" + tier
    private Dictionary<string, ItemSkill>           m_itemsSkill;       // Key = SKILL (ENUM)_ITEMLEVEL
    private Dictionary<string, ItemType>            m_itemsType;        // Key = ITEM (ENUM)_BASELEVEL
    private Dictionary<string, ItemLoot>            m_loots;            // Key = upper case item id + "_" + tier
    private Dictionary<string, ArmorSet>            m_armorSets;        // Key = armor set id
    private Dictionary<string, ArmorSet>            m_specialArmorSets; // Key = armor set id
    private Dictionary<int, FusionValue>            m_fusionValues;     // Key = Quality count
    private Dictionary<int, TierRange>              m_tierRange;        // Key = tier number

    /// <summary>
    /// Filled from the SkillVisual table keyed by the skill parsed from each row name; InitSkill
    /// attaches these to each ItemSkill and falls back to SkillVisual.NONE_SKILL_VISUAL when a
    /// skill is absent.
    /// </summary>
    private Dictionary<ItemEnum.Skill, SkillVisual> m_skillVisuals;

    public Color betterColor = Color.green;
    public Color worseColor = Color.red;
    public Color sameColor = Color.white;

    /// <summary>
    /// Index 0 is returned for a higher value, 1 for a lower one and 2 for equal ones by
    /// GetCompareColorTag.
    /// </summary>
    private string[] m_colorTags = new string[] { "[00FF00]", "[FF0000]", "[FFFFFF]" };

    private List<string>        m_skillSpriteList = new List<string>();

    /// <summary>
    /// Table names passed to ParameterManager; FusionXP and TierRange are also used to unload those
    /// two tables once PrepareItemDatabase has copied them.
    /// </summary>
    private string m_csvItemParam = "Items";
    private string m_csvEquipParam = "ItemsEquipments";
    private string m_csvItemSkillParam = "ItemsSkill";
    private string m_csvItemTypeParam = "ItemsType";
    private string m_csvLootParam = "ItemsLoot";
    private string m_csvFusionValueParam = "FusionXP";
    private string m_csvTierRangeParam = "TierRange";
    private string m_csvSkillVisualParam = "SkillVisual";
    private string m_csvArmorCollectionsParam = "ArmorCollections";

    // The regular items
    private NBBinaryFormat m_csvItems;
    /// <summary>
    /// Equipment rows: one row per tier, all rows of one item placed next to each other, as
    /// InitEquipItem expects.
    /// </summary>
    private NBBinaryFormat m_csvEquips;
    private NBBinaryFormat m_csvItemsSkill;
    private NBBinaryFormat m_csvItemsType;
    private NBBinaryFormat m_csvLoots;

    /// <summary>
    /// FusionValue and TierRange are unloaded from ParameterManager at the end of
    /// PrepareItemDatabase, after their rows have been copied into dictionaries.
    /// </summary>
    private NBBinaryFormat m_csvFusionValue;
    private NBBinaryFormat m_csvTierRange;
    private NBBinaryFormat m_csvSkillVisuals;
    private NBBinaryFormat m_csvArmorCollections;

    /// <summary>
    /// Entry point; the item database is built only when every table was found, otherwise the
    /// dictionaries stay unset and later lookups have nothing to read.
    /// </summary>
    public void InitManager()
    {
        NBProfiler.BeginTask("[ITEM_MANAGER][INIT_MANAGER]");
        if (s_doNotUseItems)
        {
            Dbg.Log(" --> DO NOT USE ITEMS <-- ItemManager InitManager() return;", Dbg.NBLogType.INVENTORY);
            return;
        }
        // PrepareItemDatabase reads the tables this call stores in fields, so the order of these
        // two calls matters.
        if (this.PrepareCsvConnections())
        {
            PrepareItemDatabase();
        }
        NBProfiler.EndTask("[ITEM_MANAGER][INIT_MANAGER]");
    }

    /// <summary>
    /// Fetches each table in a fixed order and stops at the first one that is missing, returning
    /// false; tables fetched before the failure stay assigned in their fields.
    /// </summary>
    public bool PrepareCsvConnections()
    {
        ParameterManager paramManager = SingletonComponent<ParameterManager>.Instance;
        if (paramManager == null)
        {
            Dbg.LogError("ItemManager cannot find ParameterManager.", Dbg.NBLogType.INVENTORY);
            return false;
        }
        // Get all items
        this.m_csvItems = paramManager.GetParametersFor(m_csvItemParam);
        if (m_csvItems == null)
        {
            Dbg.LogError("ItemManager cannot load items csv.", Dbg.NBLogType.INVENTORY);
            return false;
        }
        this.m_csvEquips = paramManager.GetParametersFor(m_csvEquipParam);
        if (m_csvEquips == null)
        {
            Dbg.LogError("ItemManager cannot load equipments csv.", Dbg.NBLogType.INVENTORY);
            return false;
        }
        this.m_csvLoots = paramManager.GetParametersFor(m_csvLootParam);
        if (m_csvLoots == null)
        {
            Dbg.LogError("ItemManager cannot load loots csv.", Dbg.NBLogType.INVENTORY);
            return false;
        }
        this.m_csvItemsSkill = paramManager.GetParametersFor(m_csvItemSkillParam);
        if (m_csvItemsSkill == null)
        {
            Dbg.LogError("ItemManager cannot load items skill csv.", Dbg.NBLogType.INVENTORY);
            return false;
        }
        this.m_csvItemsType = paramManager.GetParametersFor(m_csvItemTypeParam);
        if (m_csvItemsType == null)
        {
            Dbg.LogError("ItemManager cannot load items type csv.", Dbg.NBLogType.INVENTORY);
            return false;
        }
        this.m_csvFusionValue = paramManager.GetParametersFor(m_csvFusionValueParam);
        if (m_csvFusionValue == null)
        {
            Dbg.LogError("FusionValue cannot load items type csv.", Dbg.NBLogType.INVENTORY);
            return false;
        }
        this.m_csvTierRange = paramManager.GetParametersFor(m_csvTierRangeParam);
        if (m_csvTierRange == null)
        {
            Dbg.LogError("TierRange cannot load its csv.", Dbg.NBLogType.INVENTORY);
            return false;
        }
        this.m_csvSkillVisuals = paramManager.GetParametersFor(m_csvSkillVisualParam);
        if (m_csvSkillVisuals == null)
        {
            Dbg.LogError("m_csvSkillVisuals cannot load its csv.", Dbg.NBLogType.INVENTORY);
            return false;
        }
        this.m_csvArmorCollections = paramManager.GetParametersFor(m_csvArmorCollectionsParam);
        if (m_csvArmorCollections == null)
        {
            Dbg.LogError("m_csvArmorCollections cannot load its csv.", Dbg.NBLogType.INVENTORY);
            return false;
        }
        return true;
    }// PrepareCsvConnections()

    /// <summary>
    /// Creates every dictionary anew, so a repeated call drops all previously cached rows and armor
    /// sets.
    /// </summary>
    public void PrepareItemDatabase()
    {
        // Shared loop counter reused by each table's loop below.
        int         index   = 0;  // variable used to iterate over csv rows
        ParameterManager paramManager = SingletonComponent<ParameterManager>.Instance;
        Ivm = SingletonComponent<ItemVisualManager>.Instance;

        // Initialize all the data structures
        m_itemsBase = new Dictionary<string, ItemBase>();
        m_equipments = new Dictionary<string, ItemEquipment>();
        m_itemsSkill = new Dictionary<string, ItemSkill>();
        m_itemsType = new Dictionary<string, ItemType>();
        m_loots = new Dictionary<string, ItemLoot>();
        m_armorSets = new Dictionary<string, ArmorSet>();
        m_specialArmorSets = new Dictionary<string, ArmorSet>();
        m_fusionValues = new Dictionary<int, FusionValue>();
        m_tierRange = new Dictionary<int, TierRange>();
        m_skillVisuals = new Dictionary<ItemEnum.Skill, SkillVisual>();
        // The atlas must be assigned here; it is released right after its sprite names are copied.
        m_skillSpriteList = m_skillAtlas.GetListOfSprites();
        Dbg.Log("NULL The skill atlas. This is not an error.", Dbg.NBLogType.INVENTORY);
        m_skillAtlas = null;
        // -----------------------------------------------------------------------------------------
        List<string> rowsNames = m_csvTierRange.RowsNames;
        // TIER_MIN and TIER_MAX come from the first and last row names of the TierRange table; if
        // parsing fails, they are left as TryParse sets them.
        if (rowsNames != null && rowsNames.Count > 0)
        {
            NBGeneric.TryParse<int>(rowsNames[0], out TierRange.TIER_MIN);
            NBGeneric.TryParse<int>(rowsNames[rowsNames.Count - 1], out TierRange.TIER_MAX);

        }
        // Each row is one tier, keyed by position plus one. For example, a first row with start 1
        // and count 10 gives tier 1 the range 1 to 10, since max = 1 + 10 - 1.
        for (index = 0; index < m_csvTierRange.RowsCount; ++index)
        {
            int minRange = m_csvTierRange.GetDataGeneric<int>(index, 0);
            int rangeCount = m_csvTierRange.GetDataGeneric<int>(index, 1);
            int maxRange = minRange + rangeCount - 1;
            TierRange tr = new TierRange(minRange, maxRange, rangeCount);
            m_tierRange.Add(index + 1, tr);
        }
        // -----------------------------------------------------------------------------------------
        rowsNames = m_csvSkillVisuals.RowsNames;
        // Row names hold skill names; each row's columns are title, description, sprite, assist
        // atlas, assist sprite and assist skill sprite.
        for (index = 0; index < m_csvSkillVisuals.RowsCount; ++index)
        {
            string _skillName = rowsNames[index];
            ItemEnum.Skill _skill = ItemEnum.SkillFromString(_skillName);
            string _skillTitle = m_csvSkillVisuals.GetData(index, 0);
            string _skillDesc = m_csvSkillVisuals.GetData(index, 1);
            string _skillSpriteName = m_csvSkillVisuals.GetData(index, 2);
            // Empty sprite names stay empty; only non-empty ones get the Skill_icons/ folder
            // prefix.
            if (_skillSpriteName != string.Empty)
            {
                _skillSpriteName = "Skill_icons/" + _skillSpriteName;
            }
            string _assist_atlasName = m_csvSkillVisuals.GetData(index, 3);
            string _assist_spriteName = m_csvSkillVisuals.GetData(index, 4);
            string _assist_skillSpriteName = m_csvSkillVisuals.GetData(index, 5);
            if (_assist_skillSpriteName != string.Empty)
            {
                _assist_skillSpriteName = "Skill_icons/" + _assist_skillSpriteName;
            }
            SkillVisual sv = new SkillVisual(_skill, _skillTitle, _skillDesc, _skillSpriteName, _assist_atlasName, _assist_spriteName, _assist_skillSpriteName);
            // When two rows parse to the same skill, the first row wins and later ones are skipped
            // without a log.
            if (!m_skillVisuals.ContainsKey(_skill))
            {
                m_skillVisuals.Add(_skill, sv);
            }
        }
        // -----------------------------------------------------------------------------------------
        rowsNames = m_csvFusionValue.RowsNames;
        for (index = 0; index < m_csvFusionValue.RowsCount; ++index)
        {
            // An empty row name counts as cost 1; any other non-numeric row name makes int.Parse
            // throw and aborts the whole database build.
            int fusionCost = int.Parse((rowsNames[index] == string.Empty) ? "1" : rowsNames[index]);
            int fusionBonus = m_csvFusionValue.GetDataGeneric<int>(index, 0);
            int critChance = m_csvFusionValue.GetDataGeneric<int>(index, 1);
            int xpMultiplier = m_csvFusionValue.GetDataGeneric<int>(index, 2);
            FusionValue fv = new FusionValue(fusionCost, fusionBonus, critChance, xpMultiplier);
            // Duplicate costs keep the first row and log an error. GetFusion later looks these
            // entries up by tier clamped to 1..5.
            if (!m_fusionValues.ContainsKey(fusionCost))
            {
                m_fusionValues.Add(fusionCost, fv);
            }
            else
            {
                Dbg.LogError("The key already exists in dictionary : " + fusionCost, Dbg.NBLogType.INVENTORY);
            }
        }
        // Built after tier ranges and fusion values are loaded and needs ItemVisualManager to
        // exist, since it sets the fallback item's visuals.
        CreateNullItem();

        paramManager.UnloadParametersFor(m_csvFusionValueParam);
        paramManager.UnloadParametersFor(m_csvTierRangeParam);

        int rowsCount = 0;
        rowsNames = m_csvArmorCollections.RowsNames;
        // The row count comes from the row name list, so the table must carry one name per row.
        rowsCount = rowsNames.Count;
        ArmorSet armorSet = null;

        for(index = 0; index < rowsCount; ++index)
        {
            string p_setName                = m_csvArmorCollections.GetData(index, "SET_NAME");
            string p_setImagePath           = m_csvArmorCollections.GetData(index, "SET_IMAGE_PATH");
            string p_setDescription         = m_csvArmorCollections.GetData(index, "SET_DESCRIPTION");
            string p_setBonusName           = m_csvArmorCollections.GetData(index, "SET_BONUS_NAME");
            string p_setBonusDescription    = m_csvArmorCollections.GetData(index, "SET_BONUS_DESCRIPTION");
            string p_setElementKey          = m_csvArmorCollections.GetData(index, "SET_ELEMENT");
            // Values read from named columns, so column order in this table does not matter,
            // unlike the index-based reads above.
            int    p_setTier                = m_csvArmorCollections.GetDataGeneric<int>(index, "SET_TIER");
            int    p_setMaxTier             = m_csvArmorCollections.GetDataGeneric<int>(index, "SET_MAX_TIER");
            string p_setID                  = rowsNames[index];
            Element.Type p_setElement       = Element.FromString(p_setElementKey);

            armorSet = new ArmorSet(p_setID,p_setName,p_setImagePath,p_setElement,p_setTier,p_setMaxTier,p_setDescription,p_setBonusName,p_setBonusDescription);

            // Set ids containing the lowercase text "special" go to the special dictionary; a
            // duplicate id keeps the first row in either dictionary.
            if(IsSpecial(p_setID))
            {
                if(!m_specialArmorSets.ContainsKey(p_setID))
                {
                    m_specialArmorSets.Add(p_setID,armorSet);
                }
            }
            else
            {
                if(!m_armorSets.ContainsKey(p_setID))
                {
                    m_armorSets.Add(p_setID,armorSet);
                }
            }
        }

    }// PrepareItemDatabase()

    /// <summary>
    /// Case-sensitive substring test; also used by InitEquipItem to flag equipment whose set id
    /// qualifies.
    /// </summary>
    private bool IsSpecial(string p_setID)
    {
        return p_setID.Contains("special");
    }

    /// <summary>
    /// Adds every armor piece in the player's collection to its armor set. Returns without action
    /// when PlayerDataManager is absent.
    /// </summary>
    public void CreateArmorCollection()
    {
        if(null == SingletonComponent<PlayerDataManager>.Instance)
        {
            return;
        }
        PlayerData playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        foreach (ServerInventoryItem armor in playerData.details.m_armorCollection.Values)
        {
            string p_itemId         = armor.itemIDNoSkill;
            InventoryManager invMngr= SingletonComponent<InventoryManager>.Instance;
            // Without an InventoryManager, no piece is marked new.
            bool isNew              = null == invMngr ? false : invMngr.IsNewCollectionItem(armor.collectionId);
            int p_level             = -1;
            // Ids without the base flag get the skill prefix and level -1, so the level is derived
            // from the tier. Base ids get the base ending and level 0, the only level
            // VerifyItemLevelTier accepts for base item types.
            if(!p_itemId.Contains( GLOBAL.DEFAULT_BASE_ITEM_FLAG ))
            {
                p_itemId = p_itemId + GLOBAL.DEFAULT_ITEM_SKILL_PREFIX;
            }
            else
            {
                p_itemId = p_itemId + GLOBAL.DEFAULT_BASE_ITEM_ENDING;
                p_level = 0;
            }
            EnableArmor(p_itemId,armor.tier,isNew,p_level);
        }
    }

    private void PrintArmorCount()
    {
    }

    /// <summary>
    /// The key is built from the id and tier as given, with no upper-casing or clamping, so it only
    /// matches equipment cached by InitEquipItem under that exact id and tier; anything not cached
    /// reads as not special.
    /// </summary>
    public bool IsSpecialItem(string p_itemId,int p_tier)
    {
        string key = p_itemId + "_" + p_tier;

        if(m_equipments.ContainsKey(key))
        {
            ItemEquipment item = m_equipments[key];
            if(item != null)
            {
                return item.isSpecial;
            }
        }
        return false;
    }

    /// <summary>
    /// Also true for items never cached, since IsSpecialItem returns false for those.
    /// </summary>
    public bool IsNormalItem(string p_itemId,int p_tier)
    {
        return !IsSpecialItem(p_itemId,p_tier);
    }

    /// <summary>
    /// Builds the item, then looks up its equipment set id first among the normal sets, then among
    /// the special ones; an item whose set id is in neither is dropped.
    /// </summary>
    private void EnableArmor(string p_itemKey,int p_tier,bool p_isNew,int p_level = -1)
    {
        ItemDetails item = CreateItemDetails(p_itemKey , p_tier , p_level);
        string p_setKey = item.equipment.setID;
        Equipment.Part p_type = item.equipment.part;
        bool isSpecial = m_armorSets.ContainsKey(p_setKey);
        if(isSpecial)
        {
            if(m_armorSets.ContainsKey(p_setKey))
            {
                ArmorSet set = m_armorSets[p_setKey];
                // A set stays new once any of its pieces was new; later non-new pieces do not
                // clear the flag.
                set.isNew = set.isNew || p_isNew;
                item.isEnabled = true;
                set.AddItem(item);
            }
        }
        else if(m_specialArmorSets.ContainsKey(p_setKey))
        {
            ArmorSet set = m_specialArmorSets[p_setKey];
            set.isNew = set.isNew || p_isNew;
            item.isEnabled = true;
            set.AddItem(item); 
        }
    }

    // When the system needs a ItemDetails, if an error occurs (missing csv data) we return this one.
    private void CreateNullItem()
    {
        // The CSV Data for that item.
        ItemBase _itemBase = new ItemBase("WEAPON_BASE_VERY_COMMON",
                                           "content_sword_label",
                                           ItemEnum.Chest.LOWEST,
                                           0.0f,
                                          ItemEnum.Type.BASE_WEAPON,
                                           Element.Type.Metal,
                                           ItemEnum.Skill.NONE);
        ItemEquipment _itemEquipment = new ItemEquipment(   _itemBase.itemID,
                                                            1,
                                                            string.Empty,
                                                            string.Empty,
                                                            new List<string>(),
                                                            "null_item",
                                                            Equipment.Part.Weapon,
                                                            null,
                                                            false,
                                                            TierRange.DEFAULT_TIER_RANGE,
                                                            1,
                                                            false);
        ItemSkill _itemSkill = new ItemSkill(_itemBase.skill,
                                             1,
                                             1,
                                             SkillEnum.SelfSkill.None,
                                             0.0f,
                                             SkillEnum.AssistSkill.None,
                                             0.0f,
                                             null);
        ItemType _itemType = new ItemType(_itemBase.type,
                                          1,
                                          0.0f,
                                          0.0f,
                                          0.0f,
                                          0.0f,
                                          0.0f);
        ItemLoot _itemLoot = new ItemLoot();
        FusionValue _fusionValue = new FusionValue(1 , 1 , 1 , 1);
        s_NULL_DATA = new ItemDetails(_itemBase,
                                      _itemEquipment,
                                      _itemSkill,
                                      _itemType,
                                      _itemLoot ,
                                      _fusionValue);
        s_NULL_DATA.SetVisual(SingletonComponent<ItemVisualManager>.Instance.m_globalIcons,
                              SingletonComponent<ItemVisualManager>.Instance.GetElementSprite(_itemBase.elementType),
                              SingletonComponent<ItemVisualManager>.Instance.m_errorSpriteName);
    }


    /// <summary>
    /// Validates a tier and level pair before CreateItemDetails uses an explicit level. For
    /// example, BASE_WEAPON with level 0 and tier 3 passes when 3 lies in TIER_MIN..TIER_MAX, while
    /// level 5 fails.
    /// </summary>
    public bool VerifyItemLevelTier(ItemEnum.Type p_itemType , int p_baseLevel , int p_tier)
    {
        if (p_tier < TierRange.TIER_MIN ||
            p_tier > TierRange.TIER_MAX)
        {
            Dbg.LogError("Item tier Range should be from " + TierRange.TIER_MIN + " to " + TierRange.TIER_MAX, Dbg.NBLogType.COMMON_ERROR);
            return false;
        }

        // Essence and consumables must carry level -1; they then continue to the tier-range check
        // in the else branch below.
        if (p_itemType == ItemEnum.Type.ESSENCE || p_itemType == ItemEnum.Type.CONSUMABLE)
        {
            if (p_baseLevel != -1)
            {
                Dbg.LogError("Essence should have level -1", Dbg.NBLogType.COMMON_ERROR);
                return false;
            }
        }

        // ------------------------------------ NORMAL EQUIPMENT
        if ((p_itemType == ItemEnum.Type.BASE_WEAPON) ||
             (p_itemType == ItemEnum.Type.BASE_ARMOUR_CHEST) ||
             (p_itemType == ItemEnum.Type.BASE_ARMOUR_HELM) ||
             (p_itemType == ItemEnum.Type.BASE_ARMOUR_LEGGINGS) ||
             (p_itemType == ItemEnum.Type.BASE_ARMOUR_SHOULDERS))
        {
            if (p_baseLevel != 0)
            {
                Dbg.LogError("Base Item should have level 0", Dbg.NBLogType.COMMON_ERROR);
                return false;
            }
        }
        else
        {
            // Non-base types also need their tier present in the tier-range dictionary, not just
            // inside TIER_MIN..TIER_MAX.
            TierRange _tierRangeRes = null;
            if (!m_tierRange.TryGetValue(p_tier, out _tierRangeRes))
            {
                Dbg.LogError("Could not find tier : " + p_tier , Dbg.NBLogType.COMMON_ERROR);
                return false;
            }
        }
        return true;
    }// VerifyItemLevelTier()

    /// <summary>
    /// Never returns null: an unknown tier logs an error and gives TierRange.DEFAULT_TIER_RANGE.
    /// </summary>
    public TierRange GetTierRange(int _tier)
    {
        TierRange tr = TierRange.DEFAULT_TIER_RANGE;
        if (!m_tierRange.TryGetValue(_tier , out tr))
        {
            tr = TierRange.DEFAULT_TIER_RANGE;
            Dbg.LogError("Could not find this TierRange for tier number : " + _tier + ". Return Default one.", Dbg.NBLogType.INVENTORY);
        }
        return tr;
    }// GetTierRange()

    /// <summary>
    /// Fixed bounds 1 to 5, independent of TIER_MIN and TIER_MAX; used for the equipment, skill and
    /// fusion keys. For example, -1 maps to 1 and 7 maps to 5.
    /// </summary>
    public static int TierClamp(int _tier)
    {
        return Mathf.Clamp(_tier , 1 , 5);
    }

    // Return the Keys Enumerator of the dictionary ArmorSets
    public IEnumerator<string> GetArmorSetKeysEnumerator(bool p_special = false)
    {
        // Returns null before PrepareItemDatabase has created the dictionaries.
        if (p_special)
        {
            if (m_specialArmorSets == null)
                return null;
            return m_specialArmorSets.Keys.GetEnumerator();
        }
        else
        {
            if (m_armorSets == null)
                return null;
            return m_armorSets.Keys.GetEnumerator();
        }
    }

    /// <summary>
    /// Zero before PrepareItemDatabase has run.
    /// </summary>
    public int GetArmorSetCount(bool p_special = false)
    {
        if (p_special)
        {
            if (m_specialArmorSets == null)
                return 0;
            return m_specialArmorSets.Count;
        }
        else
        {
            if (m_armorSets == null)
                return 0;
            return m_armorSets.Count;
        }
    }

    // Given a setId, return it's ArmorSet
    public ArmorSet GetArmorSet(string p_setID,bool p_special = false)
    {
        // A null or empty id, an unbuilt dictionary and an unknown id all return null.
        if (p_setID == null || string.Empty == p_setID)
            return null;

        if (p_special)
        {
            if (m_specialArmorSets == null)
                return null;

            if (m_specialArmorSets.ContainsKey(p_setID))
                return m_specialArmorSets[p_setID];
            else
                return null;
        }
        else
        {
            if (m_armorSets == null)
                return null;

            if (m_armorSets.ContainsKey(p_setID))
                return m_armorSets[p_setID];
            else
                return null;
        }
    }

    /// <summary>
    /// Parses every row the item needs into the caches; the tier is passed by reference so
    /// InitEquipItem can resolve a tier of -1 to the item's first listed tier. That resolved tier
    /// stays local here: CreateItemDetails still holds -1 and relies on the Get* fallbacks.
    /// </summary>
    private bool InitItem(string _itemID , int _tier , int _baseLevel)
    {
        // Every cache is keyed by the upper-case id, and CreateItemDetails upper-cases the id
        // before its own lookups.
        string _upperItemID = _itemID.ToUpper();
        // --------------------------------------------
        if (!InitBaseItem(_upperItemID))
        {
            return false;
        }
        // --------------------------------------------
        ItemBase _itemBase = GetItemBase(_upperItemID);
        if (_itemBase == null)
        {
            return false;
        }
        // --------------------------------------------
        if (_itemBase.type != ItemEnum.Type.ESSENCE)
        {
            if (!InitEquipItem(_upperItemID , ref _tier))
            {
                return false;
            }
            // A level of -1 takes the start level of the resolved tier's range. For example, if
            // tier 2 starts at 11, the skill is looked up at level 11 + 2 - 1 = 12.
            if (_baseLevel == -1)
            {
                TierRange _tierRangeRes = GetTierRange(_tier);
                _baseLevel = _tierRangeRes.BaseLevelStart;
            }
            if (!InitSkill(_itemBase.skill , _baseLevel , _tier))
            {
                return false;
            }
            if (!InitType(_itemBase.type , _baseLevel))
            {
                return false;
            }
        }
        // --------------------------------------------
        else
        {
            if (!InitLoot(_upperItemID))
            {
                return false;
            }
        }
        return true;
    }// InitItem()

    /// <summary>
    /// Finds the row by exact name with a linear search; columns 0 to 5 are name, chest, price,
    /// type, element and skill. A row whose type parses to Max is rejected, and an id already
    /// cached keeps its first entry.
    /// </summary>
    private bool InitBaseItem(string _upperItemID)
    {
        int _rowIndexFinded = m_csvItems.RowsNames.IndexOf(_upperItemID);
        if (_rowIndexFinded == -1)
        {
            Dbg.LogWarn("Could not find row : " + _upperItemID + " ItemCSV.", Dbg.NBLogType.INVENTORY);
            return false;
        }
        string          _name           = m_csvItems.GetData(_rowIndexFinded , 0);
        ItemEnum.Chest  _chestType      = ItemEnum.ChestFromString(m_csvItems.GetData(_rowIndexFinded, 1));
        float           _priceBase      = m_csvItems.GetDataGeneric<float>(_rowIndexFinded , 2);
        ItemEnum.Type   _itemType       = ItemEnum.TypeFromString(m_csvItems.GetData(_rowIndexFinded , 3));
        Element.Type    _itemElement    = Element.FromString(m_csvItems.GetData(_rowIndexFinded , 4));
        ItemEnum.Skill  _baseSkill      = ItemEnum.SkillFromString(m_csvItems.GetData(_rowIndexFinded , 5));

        if (_itemType == ItemEnum.Type.Max)
        {
            Dbg.LogError("MAX TYPE ? for ID " + _upperItemID , Dbg.NBLogType.INVENTORY);
            return false;
        }
        ItemBase _itemBase = new ItemBase(_upperItemID,
                                          _name,
                                          _chestType,
                                          _priceBase,
                                          _itemType,
                                          _itemElement,
                                          _baseSkill);
        if (!m_itemsBase.ContainsKey(_upperItemID))
        {
            m_itemsBase.Add(_upperItemID , _itemBase);
        }
        return true;
    }// InitBaseItem()

    private bool InitEquipItem(string _upperItemID, ref int _tier)
    {
        // The first row with this id is the search start, and the loop below picks the row for the
        // requested tier.
        List<string>    rowsNames           = m_csvEquips.RowsNames;
        int             _rowIndexFind       = rowsNames.IndexOf(_upperItemID);
        int             _indexInCsv         = _rowIndexFind;

        if (_rowIndexFind == -1)
        {
            Dbg.LogWarn("Could not find row : " + _upperItemID + " in EquipCSV.", Dbg.NBLogType.INVENTORY);
            return false;
        }
        // An item's tier rows must sit one after another in the equipment table, starting at the
        // first row carrying its id, and there are at most TIER_MAX of them. For example, first
        // row 40 with TIER_MAX 5 scans rows 40 to 44. The scan stops at the table end or at the
        // first row carrying another id.
        int _indexRowMax = Math.Min(_indexInCsv + TierRange.TIER_MAX, rowsNames.Count);
        // Let Say _tier = TierRange.TIER_UNDEFINED : this is a shop geneartion or a unity test. Tier is not important but we need an item.
        for (_indexInCsv = _rowIndexFind; _indexInCsv < _indexRowMax; ++_indexInCsv)
        {
            // Reaching another id's row means the item has no row for this tier; setting the index
            // to the limit makes the check after the loop report failure.
            if (rowsNames[_indexInCsv] != _upperItemID)
            {
                _indexInCsv = _indexRowMax;
                break;
            }
            int _itemTier = m_csvEquips.GetDataGeneric<int>(_indexInCsv, 0);
            // A tier of -1 accepts the first row and writes its tier back through the ref
            // parameter; the row index already points at that first row.
            if (_tier == -1)
            {
                _tier = _itemTier;
                break;
            }
            else if (_itemTier == _tier)
            {
                _rowIndexFind = _indexInCsv;
                break;
            }
        }
        // True only when the loop neither matched a row nor took the first one.
        if (_indexInCsv == _indexRowMax)
        {
            Dbg.LogWarn("Could not find row : " + _upperItemID + " in EquipCSV with tier : " + _tier, Dbg.NBLogType.INVENTORY);
            return false;
        }

        string           _setID         = m_csvEquips.GetData(_rowIndexFind, "SET_ID");
        string           _assetBundle   = m_csvEquips.GetData(_rowIndexFind, "ASSET_BUNDLE");
        List<string>     _catalyst      = new List<string>(m_csvEquips.GetDataAsStringArray(_rowIndexFind, "CATALYST"));
        string           _itemName      = m_csvEquips.GetData(_rowIndexFind, "ITEM_NAME");

        // The equipment part is derived from the item id itself, not from a table column.
        Equipment.Part   _equipPart     = Equipment.FromString(_upperItemID);

        CharacterElement _elem          = SingletonComponent<CharacterElementManager>.Instance.GetCharacterElement(_assetBundle);

        int              _startTier     = _tier;
        bool             _canEvolve     = false;
        // -------------------------------------------------------
        for (_indexInCsv = _rowIndexFind + 1; _indexInCsv < (_rowIndexFind + TierRange.TIER_MAX); ++_indexInCsv) //canEvolve (tier) ?
        {
            if (_indexInCsv < rowsNames.Count && rowsNames[_indexInCsv] == _upperItemID)
            {
                _startTier      = m_csvEquips.GetDataGeneric<int>(_indexInCsv, 0);
                _canEvolve      = true;
            }
        }

        ItemBase _csvItem;

        // InitBaseItem has already cached this id, so the type is known; consumables, essence and
        // pets never evolve even with later tier rows.
        if(m_itemsBase.TryGetValue(_upperItemID, out _csvItem))
        {
            if(_csvItem.type == ItemEnum.Type.CONSUMABLE || _csvItem.type == ItemEnum.Type.ESSENCE || _csvItem.type == ItemEnum.Type.PET)
            {
                _canEvolve = false;
                Dbg.Log("[Info] The item :" + _upperItemID + " cannot evolve", Dbg.NBLogType.INVENTORY);
            }
        }

        TierRange _currentTier = GetTierRange(_tier);
        ItemEquipment _itemEquipment = new ItemEquipment(_upperItemID,
                                                         _tier,
                                                         _setID,
                                                         _assetBundle,
                                                         _catalyst,
                                                         _itemName,
                                                         _equipPart,
                                                         _elem,
                                                         _canEvolve,
                                                         _currentTier,
                                                         _startTier,
                                                         IsSpecial(_setID));
        // Cached under the resolved tier, so a tier of -1 is stored under the item's first listed
        // tier; an existing key keeps its first entry.
        string _itemEquipmentID = _upperItemID + "_" + _itemEquipment.tier;
        if (!m_equipments.ContainsKey(_itemEquipmentID))
        {
            m_equipments.Add(_itemEquipmentID, _itemEquipment);
        }
        return true;
    }// InitEquipItem()

    /// <summary>
    /// The item level is base level plus clamped tier minus one. For example, base 11 at tier 3
    /// gives level 13 and the cache key SKILL_13, where SKILL is the enum name.
    /// </summary>
    private bool InitSkill(ItemEnum.Skill _skill, int _baseLevel, int _tier)
    {
        int _itemLevel = _baseLevel + TierClamp(_tier) - 1;
        string _csvKeySkill = _skill.ToString() + "_" + _itemLevel;
        List<string> rowsNames = m_csvItemsSkill.RowsNames;

        string _csvSkillKey = _skill.ToString();
        int _rowIndex = rowsNames.IndexOf(_csvSkillKey);
        if (_rowIndex == -1)
        {
            Dbg.LogWarn("Could not find row : " + _csvSkillKey + " in EquipCSV.", Dbg.NBLogType.INVENTORY);
            return false;
        }
        int _itr;
        // The scan starts at the skill's first row and runs to the table end, taking the first row
        // whose level column matches; reaching the end without a match fails.
        for (_itr = _rowIndex; _itr < rowsNames.Count; ++_itr)
        {
            int _levelItem = m_csvItemsSkill.GetDataGeneric<int>(_itr , 0);
            if (_levelItem == _itemLevel)
            {
                _rowIndex = _itr;
                break;
            }
        }
        if (_itr == rowsNames.Count)
        {
            Dbg.LogWarn("Could not find row : " + _csvKeySkill + " in ItemSkillCSV.", Dbg.NBLogType.INVENTORY);
            return false;
        }
        // The Data
        int _maxLevelSkill                  = m_csvItemsSkill.GetDataGeneric<int>(_rowIndex , 1);
        string _selfSkillKey                = m_csvItemsSkill.GetData(_rowIndex , 2);
        SkillEnum.SelfSkill _outSelfSkill   = SkillEnum.ParseSelfSkill(_selfSkillKey);
        float _selfSkillValue               = m_csvItemsSkill.GetDataGeneric<float>(_rowIndex , 3);
        string _assistSkillKey              = m_csvItemsSkill.GetData(_rowIndex , 4);
        SkillEnum.AssistSkill _outAssSkill  = SkillEnum.ParseAssistSkill(_assistSkillKey);
        float _assistSkillValue             = m_csvItemsSkill.GetDataGeneric<float>(_rowIndex , 5);

        SkillVisual _skillVisual;
        // A missing visual is logged but does not fail the item; the NONE visual is used instead.
        if (!m_skillVisuals.TryGetValue(_skill , out _skillVisual))
        {
            Dbg.LogError("Could not find Skill : " + _skill + " in visualSkill CSV. Use SkillVisual.NONE_SKILL_VISUAL" , Dbg.NBLogType.INVENTORY);
            _skillVisual = SkillVisual.NONE_SKILL_VISUAL;
        }
        ItemSkill _itemSkill = new ItemSkill(_skill,
                                             _itemLevel,
                                             _maxLevelSkill,
                                             _outSelfSkill,
                                             _selfSkillValue,
                                             _outAssSkill,
                                             _assistSkillValue,
                                             _skillVisual);
        if (!m_itemsSkill.ContainsKey(_csvKeySkill))
        {
            m_itemsSkill.Add(_csvKeySkill, _itemSkill);
        }
        return true;
    }// InitSkill()

    /// <summary>
    /// Finds the type's first row, then scans forward for the row whose level column equals the
    /// base level; the result is cached as TYPE_LEVEL.
    /// </summary>
    private bool InitType(ItemEnum.Type _itemType, int _baseLevel)
    {
        List<string> _rowsNames = m_csvItemsType.RowsNames;
        string _itemTypeToString = _itemType.ToString();
        int _rowIndex = _rowsNames.IndexOf(_itemTypeToString);
        if (_rowIndex == -1)
        {
            Dbg.LogWarn("Could not find row : " + _itemType + " in ItemTypeCSV.", Dbg.NBLogType.INVENTORY);
            return false;
        }

        int _itr;
        for (_itr = _rowIndex; _itr < _rowsNames.Count; ++_itr)
        {
            int _levelItem = m_csvItemsType.GetDataGeneric<int>(_itr, 0);
            if (_levelItem == _baseLevel)
            {
                _rowIndex = _itr;
                break;
            }
        }
        if (_itr == _rowsNames.Count)
        {
            Dbg.LogWarn("Could not find row : " + _itemType + " in ItemType with baseLevel : " + _baseLevel, Dbg.NBLogType.INVENTORY);
            return false;
        }
        // The Data
        ItemEnum.Type _type = _itemType;
        float _baseLevelModifier = m_csvItemsType.GetDataGeneric<float>(_rowIndex, 1);
        float _fortitudeModifier = m_csvItemsType.GetDataGeneric<float>(_rowIndex, 2);
        float _charismaModifier = m_csvItemsType.GetDataGeneric<float>(_rowIndex, 3);
        float _agilityModifier = m_csvItemsType.GetDataGeneric<float>(_rowIndex, 4);
        float _intelligenceModifier = m_csvItemsType.GetDataGeneric<float>(_rowIndex, 5);
        ItemType _itemTypeRes = new ItemType(_type,
                                             _baseLevel,
                                             _baseLevelModifier,
                                             _fortitudeModifier,
                                             _charismaModifier,
                                             _agilityModifier,
                                             _intelligenceModifier);
        string _keyType = _type + "_" + _itemTypeRes.baseLevel;
        if (!m_itemsType.ContainsKey(_keyType))
        {
            m_itemsType.Add(_keyType, _itemTypeRes);
        }
        return true;
    }// InitType()

    private bool InitLoot(string _upperItemID)
    {
        List<string> _rowsNames = m_csvLoots.RowsNames;
        string _rowName = _upperItemID;
        // Loot rows are addressed by row name and named columns rather than by index.
        if (!_rowsNames.Contains(_rowName))
        {
            Dbg.LogWarn("Could not find row : " + _rowName + " in ItemLootCSV.", Dbg.NBLogType.INVENTORY);
            return false;
        }
        // The Data
        ItemEnum.LootType _itemEffect       = ItemEnum.LootTypeString(m_csvLoots.GetData(_rowName, "ITEM_EFFECT"));
        int _tier                           = m_csvLoots.GetDataGeneric<int>(_rowName , "ITEM_TIER");
        // Only the integer 1 counts as consumable; any other value reads as false.
        bool _csvBool                       = m_csvLoots.GetDataGeneric<int>(_rowName, "CONSUMABLE") == 1;
        float _duration                     = m_csvLoots.GetDataGeneric<float>(_rowName, "DURATION");
        float _dungeonDropRate              = m_csvLoots.GetDataGeneric<float>(_rowName, "DUNGEON_DROP_RATE");
        float _gachaDropRateSocial          = m_csvLoots.GetDataGeneric<float>(_rowName, "GACHA_DROP_RATE_SOCIAL");
        float _gachaDropRatePremium         = m_csvLoots.GetDataGeneric<float>(_rowName, "GACHA_DROP_RATE_PREMIUM");
        string _spriteBG                    = m_csvLoots.GetData(_rowName, "ATLAS_NAME");
        string _spriteName                  = m_csvLoots.GetData(_rowName, "SPRITE_NAME");
        string _descHeader                  = m_csvLoots.GetData(_rowName, "DESCRIPTION_HEADER");
        string _descContent                 = m_csvLoots.GetData(_rowName, "DESCRIPTION_CONTENT");

        // These two columns are read as integers and widened to float.
        float _fusionGainBase               = m_csvLoots.GetDataGeneric<int>(_rowName, "FUSION_GAIN_BASE");
        float _sellValueBase                = m_csvLoots.GetDataGeneric<int>(_rowName, "SELL_VALUE_BASE");

        ItemLoot _itemLoot = new ItemLoot(_upperItemID,
                                          _itemEffect ,
                                          _tier ,
                                          _csvBool,
                                          _duration , 
                                          _dungeonDropRate,
                                          _gachaDropRateSocial,
                                          _gachaDropRatePremium,
                                          _spriteBG,
                                          _spriteName,
                                          _descHeader,
                                          _descContent,
                                          _fusionGainBase,
                                          _sellValueBase);

        // The cache key uses the tier from the ITEM_TIER column, so GetItemLoot only finds it when
        // asked for that same tier.
        _upperItemID += "_" + _tier;
        if (!m_loots.ContainsKey(_upperItemID))
        {
            m_loots.Add(_upperItemID , _itemLoot);
        }
        return true;
    }

    /// <summary>
    /// Logs and returns null on a miss; CreateItemDetails turns that into s_NULL_DATA.
    /// </summary>
    private ItemBase GetItemBase(string _itemID)
    {
        ItemBase _ib = null;
        if (!m_itemsBase.TryGetValue(_itemID , out _ib))
        {
            Dbg.LogWarn("Could not find ItemBase : " + _itemID, Dbg.NBLogType.INVENTORY);
            return null;
        }
        return _ib;
    }

    /// <summary>
    /// The tier is clamped to 1..5 for the key. A miss with a negative tier falls back to the first
    /// cached equipment of the id; a miss with any other tier logs and returns null.
    /// </summary>
    private ItemEquipment GetItemEquipment(string _itemID , int _tier)
    {
        string _key  = _itemID + "_" + TierClamp(_tier);
        ItemEquipment _ie = null;
        if (!m_equipments.TryGetValue(_key , out _ie))
        {
            if (_tier <= -1)
            {
                return GetFirstEquipment(_itemID);
            }
            Dbg.LogWarn("Could not find ItemEquipment : " + _key, Dbg.NBLogType.INVENTORY);
        }
        return _ie;
    }

    /// <summary>
    /// Uses the same level formula as InitSkill so keys line up; a negative tier or level falls
    /// back to the first cached skill of that type.
    /// </summary>
    private ItemSkill GetItemSkill(ItemEnum.Skill _skill , int _baseLevel , int _tier)
    {
        int _itemLevel = _baseLevel + TierClamp(_tier) - 1;
        string _key = _skill + "_" + _itemLevel;
        ItemSkill _is = null;
        if (!m_itemsSkill.TryGetValue(_key , out _is))
        {
            if (_tier <= -1 || _baseLevel <= -1)
            {
                return GetFirstSkill(_skill);
            }
            Dbg.LogWarn("Could not find ItemSkill : " + _key, Dbg.NBLogType.INVENTORY);
        }
        return _is;
    }

    /// <summary>
    /// A miss with a negative base level falls back to the first cached type entry; otherwise it
    /// returns null after a warning.
    /// </summary>
    private ItemType GetItemType(ItemEnum.Type _type , int _baseLevel)
    {
        string _key = _type + "_" + _baseLevel;
        ItemType _it = null;
        if (!m_itemsType.TryGetValue(_key , out _it))
        {
            if (_baseLevel <= -1)
            {
                return GetFirstItemType(_type);
            }
            Dbg.LogWarn("Could not find ItemType : " + _key, Dbg.NBLogType.COMMON_WARNING);
        }
        return _it;
    }

    private ItemLoot GetItemLoot(string _itemID , int _tier)
    {
        ItemLoot _il = null;
        // Clamped to 0..5, unlike the 1..5 clamp used for the other parts; a negative tier still
        // falls back to the first cached loot of the id.
        int _clampTier = Mathf.Clamp(_tier , 0 , 5);
        string _key = _itemID + "_" + _clampTier;
        if (!m_loots.TryGetValue(_key , out _il))
        {
            if (_tier <= -1)
            {
                return GetFirstLoot(_itemID);
            }
            Dbg.LogWarn("Could not find ItemLoot : " + _key , Dbg.NBLogType.INVENTORY);
        }
        return _il;
    }

    /// <summary>
    /// Fusion values are looked up by the tier clamped to 1..5; a missing entry returns null, which
    /// makes CreateItemDetails give s_NULL_DATA.
    /// </summary>
    private FusionValue GetFusion(int _tier)
    {
        int _clampTier = TierClamp(_tier);
        FusionValue _fv = null;
        if (!m_fusionValues.TryGetValue(_clampTier , out _fv))
        {
            Dbg.LogWarn("Could not find the Fusion Values : " + _clampTier , Dbg.NBLogType.INVENTORY);
        }
        return _fv;
    }

    /// <summary>
    /// Matches ids case-insensitively by lowering both sides. The entry returned depends on
    /// dictionary enumeration order, which the collection does not specify; with no match it
    /// returns a default ItemEquipment, never null.
    /// </summary>
    private ItemEquipment GetFirstEquipment(string _itemID)
    {
        string _toLower = _itemID.ToLower();
        foreach (ItemEquipment _equipment in m_equipments.Values)
        {
            if (_equipment.itemID.ToLower() == _toLower)
            {
                return _equipment;
            }
        }
        Dbg.LogWarn("Could not find this item in CSV. Create a new one : " + _itemID , Dbg.NBLogType.INVENTORY);
        return new ItemEquipment();
    }

    /// <summary>
    /// Same case-insensitive search as GetFirstEquipment over cached loot; returns a default
    /// ItemLoot when nothing matches.
    /// </summary>
    private ItemLoot GetFirstLoot(string _itemID)
    {
        string _toLower = _itemID.ToLower();
        foreach (ItemLoot _loot in m_loots.Values)
        {
            if (_loot.itemID.ToLower() == _toLower)
            {
                return _loot;
            }
        }
        Dbg.LogWarn("The first loot was not found return new one : " + _itemID , Dbg.NBLogType.INVENTORY);
        return new ItemLoot();
    }

    /// <summary>
    /// Returns the first cached skill of this type in enumeration order, or a default ItemSkill, so
    /// the result is never null.
    /// </summary>
    private ItemSkill GetFirstSkill(ItemEnum.Skill _skill)
    {
        foreach (ItemSkill _itemSkill in m_itemsSkill.Values)
        {
            if (_itemSkill.type == _skill)
            {
                return _itemSkill;
            }
        }
        Dbg.LogWarn("Could not find the first item skill for : " + _skill + " Create a new one." , Dbg.NBLogType.INVENTORY);
        return new ItemSkill();
    }

    /// <summary>
    /// Never returns null: with no cached entry it builds a type at level 1 with all modifiers
    /// zero.
    /// </summary>
    private ItemType GetFirstItemType(ItemEnum.Type _type)
    {
        foreach (ItemType _itemType in m_itemsType.Values)
        {
            if (_itemType.type == _type)
            {
                return _itemType;
            }
        }
        Dbg.LogWarn("Could not find first Item type for : " + _type + " Create a new one!" , Dbg.NBLogType.INVENTORY);
        return new ItemType(_type , 1, 0f , 0f , 0f, 0f , 0f);
    }

    // Method use by the real game.
    // server inventory item to ItemDetails
    public ItemDetails CreateItemDetails(ServerInventoryItem _serverInventoryItem)
    {
        string _itemId = _serverInventoryItem.item_id;
        int _tier = _serverInventoryItem.tier;
        int _itemLevel = _serverInventoryItem.item_level;

        ItemDetails _details = CreateItemDetails(_itemId, _tier, _itemLevel);
        // Failure is detected by identity with the shared fallback; that shared instance is
        // returned unchanged so the server data is never written onto it.
        if (_details == s_NULL_DATA || _details == null)
        {
            Dbg.LogError("Could not recreate this item. It won't be added to your local inventory : " + _serverInventoryItem.db_id + "  " + _itemId , Dbg.NBLogType.INVENTORY);
            return s_NULL_DATA;
        }
        else if (_details != null)
        {
            _details.serverData = _serverInventoryItem;
            _details.SetData(_serverInventoryItem.db_id,  
                             _serverInventoryItem.item_type , 
                             _serverInventoryItem.isEquip ,
                             _serverInventoryItem.fusion_xp);
        }

        return _details;
    }// CreateItemDetails()

    // Create ItemDetails (shop, localRewards)
    public ItemDetails CreateItemDetails(string _itemID, int _tier = -1, int _baseLevel = -1)
    {
        if (!this.InitItem(_itemID, _tier, _baseLevel))
        {
            Dbg.LogError("Could not load this item from CSV : " + _itemID, Dbg.NBLogType.INVENTORY);
            return s_NULL_DATA;
        }
        // InitItem upper-cased its own copy; the cache keys need the same upper-case id here.
        _itemID = _itemID.ToUpper();
        ItemBase _itemBase = GetItemBase(_itemID);
        ItemEquipment _equip = null;
        ItemSkill _skil = null;
        ItemType _type = null;
        ItemLoot _loot = null;
        FusionValue _fusionValue = null;
        if (_itemBase == null)
        {
            return s_NULL_DATA;
        }
        // The category is parsed from the type's enum name, and loot items skip the equipment,
        // skill and type tables.
        ItemEnum.Category _cat = ItemEnum.CategoryFromString(_itemBase.type.ToString());
        bool _isLoot = (_cat == ItemEnum.Category.LOOT);

        int _levelToUse = _baseLevel;
        // A level of -1 with a known tier takes the tier range's start level. With tier -1 too, it
        // stays -1, so the Get* calls below take their first-entry fallbacks. An explicit level is
        // validated instead.
        if (_levelToUse == -1)
        {
            if (_tier != -1 && !_isLoot)
            {
                TierRange _tierRangeRes = GetTierRange(_tier);
                _levelToUse = _tierRangeRes.BaseLevelStart;
            }
        }
        else
        {
            if (!VerifyItemLevelTier(_itemBase.type, _levelToUse, _tier))
            {
                return s_NULL_DATA;
            }
        }
        // -------------

        if (_isLoot)
        {
            // Loot gets empty equipment and skill parts and a NONE type at the resolved level, so
            // ItemDetails always receives all parts.
            _equip = new ItemEquipment();
            _skil = new ItemSkill();
            _type = new ItemType(ItemEnum.Type.NONE, _levelToUse, 0f, 0f, 0f, 0f, 0f);

            // if it's essence : tier 1
            if (_itemID.Contains("ESSENCE"))
            {
                _loot = GetItemLoot(_itemID, 1);
            }
            else
            {
                _loot = GetItemLoot(_itemID, _tier);
            }

            _fusionValue = GetFusion(_tier);
        }
        else
        {
            _equip = GetItemEquipment(_itemID, _tier);
            _skil = GetItemSkill(_itemBase.skill, _levelToUse, _tier);
            _type = GetItemType(_itemBase.type, _levelToUse);
            _loot = new ItemLoot();
            _fusionValue = GetFusion(_tier);
        }

        if (_equip == null || _skil == null || _type == null || _loot == null || _fusionValue == null)
        {
            Dbg.LogError("Could not recreate this item from CSV.", Dbg.NBLogType.INVENTORY);
            return s_NULL_DATA;
        }

        ItemDetails _itemDetails = new ItemDetails(_itemBase, _equip, _skil, _type, _loot , _fusionValue);
        // Local items get a fixed id string, the category name as type, not equipped and zero
        // fusion XP; server items overwrite these in the other overload.
        _itemDetails.SetData("-5", _cat.ToString() , false , 0);
        string _visualSprite = string.Empty;
        // Equipment takes its icon from the character element tied to its asset bundle, and loot
        // from its loot sprite; otherwise the sprite name stays empty.
        if(_itemDetails.Category == ItemEnum.Category.EQUIPMENT && _equip.characterElement != null)
        {
            _visualSprite = _equip.characterElement.iconName;
        }
        if(_itemDetails.Category == ItemEnum.Category.LOOT)
        {
            _visualSprite = _loot.spriteName;
        }
        SetItemVisual(_itemDetails , _visualSprite , _itemBase.elementType);
        return _itemDetails;
    }

    /// <summary>
    /// The atlas and sprite picked first are replaced, because Ivm.GetVisual assigns both through
    /// its out parameters from the item's background atlas name and the given sprite.
    /// </summary>
    public void SetItemVisual(ItemDetails _item , string _bgSrpite , Element.Type _elementType)
    {
        UIAtlas bgAtlas = null;
        if (_item.Category == ItemEnum.Category.LOOT)
        {
            bgAtlas      = SingletonComponent<ItemVisualManager>.Instance.GetAtlas(_item.BGAtlasName);
        }
        else
        {
            bgAtlas      = SingletonComponent<ItemVisualManager>.Instance.m_globalIcons;
        }
        string spriteBG  = SingletonComponent<ItemVisualManager>.Instance.m_errorSpriteName;

        Ivm.GetVisual(_item.BGAtlasName , _bgSrpite , out bgAtlas, out spriteBG);

        _item.SetVisual(bgAtlas ,
                        Ivm.GetElementSprite(_elementType) , 
                        spriteBG);
    }

    /* comparator with colors */
    /* returns globalized color or its corresponding tag */

    public Color GetCompareColor(float itemValue, float equippedValue)
    {
        Color colorFlag = itemValue > equippedValue ? betterColor : (itemValue < equippedValue ? worseColor : sameColor);
        colorFlag.a = 1.0f; 
        return colorFlag;
    }

    /// <summary>
    /// Same three-way comparison as GetCompareColor, but it returns the fixed tag strings and
    /// ignores the three color fields.
    /// </summary>
    public string GetCompareColorTag(float itemValue, float equippedValue)
    {
        string tagFlag = itemValue > equippedValue ? m_colorTags[0] : (itemValue < equippedValue ? m_colorTags[1] : m_colorTags[2]);
        return tagFlag;
    }

    /// <summary>
    /// Returns the table loaded by PrepareCsvConnections, or null before that has run.
    /// </summary>
    public NBBinaryFormat GetEquipItemCsv()
    {
        return m_csvEquips;
    }

    public NBBinaryFormat GetItemCsv()
    {
        return m_csvItems;
    }

    public NBBinaryFormat GetArmorCollectionsCsv()
    {
        return m_csvArmorCollections;
    }
}// ItemManager
