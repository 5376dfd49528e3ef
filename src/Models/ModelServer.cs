/*
 * Plain records for server replies. ServerInventoryItem parses and builds a caret-separated item
 * string: id, tier, db id, type, level, fusion XP, skill suffix, equip flag. Both constructors end
 * in CreateItemFromString, so every parsed field comes from that one string. CurrencyDetails can
 * be copied and added field by field.
 */
using System;
using System.Collections.Generic;

namespace Models
{
	/*********************
	 * ServerCheck
	 *********************/
	public class ServerCheck
	{
		public bool maintenance = false;
		public string minimum_version = string.Empty;
	}


	/*********************
	 * ServerInventoryItem
	 *********************/
	public class ServerInventoryItem
	{
		public string		db_id					= string.Empty;
		public string		item_type				= string.Empty;
		public string		item_id					= string.Empty;
		public int			item_level				= 1;
		public bool			isEquip					= false;
		public int			fusion_xp				= 0;
		public int			tier					= 0;
		// these are not coming from the server's data, they are only for loading
		public bool			isPet					= false;
		public bool			isFinalLoot				= false;

		// the following are used by ItemManager for tracking items
		public string serverStringFormat { get; private set; }
		public string collectionId { get; private set; }   // itemIDNoSkill + "^" + tier
		public string itemIDNoSkill { get; private set; }
		public string itemSkill { get; private set; }

		public ServerInventoryItem(string p_serverStringFormat)
		{
			CreateItemFromString(p_serverStringFormat);
		}

		// ServerInventoryItem -> item_id^tier^db_id^item_type^item_level^fusion_xp^itemSkill^isEquip
		public ServerInventoryItem(string p_item, int p_tier, string p_db_id = "",
			string p_item_type = "", int p_itemLevel = 0, int p_fusion_xp = 0,
			string p_itemSkill = "",
			int p_isEquip = 0
			)
		{
			// Unless the id carries GLOBAL.DEFAULT_BASE_ITEM_FLAG or the type is essence, the text
			// from the last underscore on is split off as the skill, replacing any p_itemSkill
			// passed. For example, "helm_a_BRUTE" becomes id "helm_a" with skill "_BRUTE".
			if (p_item.Contains(GLOBAL.DEFAULT_BASE_ITEM_FLAG) == false && p_item_type != "essence")
			{
				int posSkillDivider = p_item.LastIndexOf('_');
				if (posSkillDivider >= 0 && posSkillDivider < p_item.Length)
				{
					p_itemSkill = p_item.Substring(posSkillDivider);
					p_item = p_item.Replace(p_itemSkill, string.Empty);
				}
			}

			if (p_item_type == "essence")
			{
				// Essence records carry level -1 and no skill.
				p_itemLevel = -1;
				p_itemSkill = string.Empty;
			}

			var serverStringFormat = 
				p_item + "^" +
				p_tier + "^" +
				p_db_id + "^" +
				p_item_type + "^" +
				p_itemLevel + "^" +
				p_fusion_xp + "^" +
				p_itemSkill + "^" +
				p_isEquip;

			// Building the full string and parsing it keeps serverStringFormat identical to what
			// the string constructor would receive.
			CreateItemFromString(serverStringFormat);
		}

		public bool IsWeaponOrArmor()
		{
			// Compares the text before the first underscore, case-sensitively, with ARMOUR and
			// WEAPON.
			int skillStartPos = item_id.IndexOf('_');
			string weaponOrArmor = item_id.Substring(0, skillStartPos);
			return weaponOrArmor == "ARMOUR" || weaponOrArmor == "WEAPON";
		}

		public bool HasSkill()
		{
			// Compares the text after the last underscore with the five class names; an id without
			// underscores is compared whole.
			int classStartPoint = item_id.LastIndexOf('_') + 1;
			string compareClassString = item_id.Substring(classStartPoint);
			string[] classNames = {"GHOUL", "HILL", "BRUTE", "ROGUE", "SOLDIER"};
			for (int i = 0; i < classNames.Length; ++i)
			{
				if (classNames[i] == compareClassString)
				{
					return true;
				}
			}
			return false;
		}

		void CreateItemFromString(string p_serverStringFormat)
		{
			// Null input leaves every field at its default and the tracking properties null.
			if (p_serverStringFormat == null)
			{
				return;
			}
			this.serverStringFormat = p_serverStringFormat;
			string[] items = p_serverStringFormat.Split('^');
			// Fewer than two fields sets only serverStringFormat. Two to seven, or more than
			// eight, fields set id, tier and collectionId alone.
			if (items.Length >= 2)
			{
				this.item_id = items[0];
				this.itemIDNoSkill = item_id;
				NBGeneric.TryParse(items[1], out this.tier);
				// collectionId is built before the skill is appended, so items differing only by
				// skill share it.
				this.collectionId = this.itemIDNoSkill + "^" + this.tier;
				if (items.Length == 8)
				{
					this.db_id = items[2];
					this.item_type = items[3];
					NBGeneric.TryParse(items[4], out this.item_level);
					NBGeneric.TryParse(items[5], out this.fusion_xp);
					this.itemSkill = items[6];
					int tempServerEquip = 0;
					NBGeneric.TryParse(items[7], out tempServerEquip);
					// Any positive equip field counts as equipped.
					this.isEquip = tempServerEquip > 0;
				}
				// item_id ends up as the full id with skill while itemIDNoSkill stays stripped.
				// For example, "helm_a^2^d1^armour^3^40^_BRUTE^1" gives "helm_a_BRUTE", "helm_a"
				// and collectionId "helm_a^2". Without eight fields itemSkill stays null, and
				// appending it changes nothing.
				if (this.itemSkill != string.Empty)
				{
					item_id += this.itemSkill;
				}
			}
		}

		public override string ToString()
		{
			return string.Format(
			    "db_id:{0}, item_type:{1}, item_id:{2}, item_level:{3}, isEquip:{4}, fusion_xp:{5}, tier:{6}, isPet:{7}, isFinalLoot:{8}",
			    this.db_id, this.item_type, this.item_id, this.item_level, this.isEquip, this.fusion_xp, this.tier, this.isPet, this.isFinalLoot);
		}
	}

	/*********************
	 * CurrencyDetails
	 *********************/
	public class CurrencyDetails
	{
		public float social = 0;
		public float premium = 0;
		public float ingame = 0;
		public float freeGacha = 0;
		public float giftGacha = 0;
		public float freeSocialGacha = 0;
		public float medal = 0;
		public int dragonPoints = 0;		//Dragon Badge
		public int holyDiamonds = 0;		//Special currency used to purchase special items in the shop

		public CurrencyDetails()
		{}

		public CurrencyDetails(CurrencyDetails p_rhs)
		{
			social = p_rhs.social;
			premium = p_rhs.premium;
			ingame = p_rhs.ingame;
			freeGacha = p_rhs.freeGacha;
			giftGacha = p_rhs.giftGacha;
			freeSocialGacha = p_rhs.freeSocialGacha;
			medal = p_rhs.medal;
			dragonPoints = p_rhs.dragonPoints;
			holyDiamonds = p_rhs.holyDiamonds;
		}

		public static CurrencyDetails operator+(CurrencyDetails p_lhs, CurrencyDetails p_rhs)
		{
			// Returns a new object and leaves both operands unchanged: ingame 10 plus 5 gives 15
			// in the result only.
			CurrencyDetails result = new CurrencyDetails(p_lhs);

			result.social += p_rhs.social;
			result.premium += p_rhs.premium;
			result.ingame += p_rhs.ingame;
			result.freeGacha += p_rhs.freeGacha;
			result.giftGacha += p_rhs.giftGacha;
			result.freeSocialGacha += p_rhs.freeSocialGacha;
			result.medal += p_rhs.medal;
			result.dragonPoints += p_rhs.dragonPoints;
			result.holyDiamonds += p_rhs.holyDiamonds;

			return result;
		}
	}

	/*********************
	 * FusionResult
	 *********************/
	public class FusionResult
	{
		public CharacterAccountDetails characterDetails;
		public ServerInventoryItem item;

		public FusionResult()
		{
		}
	}

	/*********************
	 * MultipleSell
	 *********************/
	public class MultipleSell
	{
		public static int okCode = 200;
		public static int missingCode = 603;
		public static int baseCode = 604;

		public CharacterAccountDetails characterDetails = null;
		public List<int> returnCode = new List<int>();  // okCode or missingCode or baseCode
	}
}
