/*
 * Holds the plain data records that carry account, equipment, pet, battle, gacha, store, patch,
 * settings, promo, daily bonus and announcement values through the client; most are fields with
 * defaults and little behaviour. CharacterAccountDetails is the hub: it is embedded in the
 * battle-end, friend, purchase, gacha and game-init records, can be duplicated through its copy
 * constructor, and writes its values into a PlayerData through ToPlayerData. PetDetails reads its
 * level-up experience from the ParameterManager singleton whenever its level is read or set.
 * AnnouncementData keeps its viewed flag in PlayerPrefs instead of in a field.
 */
namespace Models
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	/// A freshly built promo record fails IsPromoEnable, because both of its times are
	/// DateTime.MinValue and its strings are empty.
	/// </summary>
	public class PromoCodeData
	{
		public string ID = string.Empty;
		public string name = string.Empty;
		public DateTime startTime = new DateTime();
		public DateTime endTime = new DateTime();
		public RewardsType type = RewardsType.NONE;
		public int tier = 0;
		public string rewardsValue = string.Empty;
		public bool isActive = false;
		public string description = string.Empty;
		public DateTime lastModifiedDate = new DateTime();
		public bool isNew = true;

		/// <summary>
		/// True only when the current UTC time lies strictly between startTime and endTime,
		/// isActive is set, description, rewardsValue, name and ID are all non-empty, type is not
		/// NONE and tier is non-zero. DateTime.Compare looks only at ticks, so the stored times are
		/// treated as UTC whatever their Kind. For example, a startTime equal to the current
		/// instant compares as 0, so the promo counts as not yet started. A tier of 0 alone returns
		/// false, even inside the time window.
		/// </summary>
		public bool IsPromoEnable()
		{
			return ((DateTime.Compare(DateTime.UtcNow, this.startTime) > 0) &&
				(DateTime.Compare(DateTime.UtcNow, this.endTime) < 0) &&
				(this.isActive) &&
				(description != string.Empty) &&
				(rewardsValue != string.Empty) &&
				(this.type != RewardsType.NONE) &&
				(this.name != string.Empty) &&
				(this.ID != string.Empty) &&
				(this.tier != 0));
		}
	};

	/// <summary>
	/// Only currencies is created up front; item and pet stay null until assigned, so readers must
	/// check those two for null.
	/// </summary>
	public class CommonRewards
	{
		public CurrencyDetails currencies;
		public ServerInventoryItem item;
		public PetDetails pet;

		public CommonRewards()
		{
			this.currencies = new CurrencyDetails();
		}
	}

	/// <summary>
	/// Starts with an empty item list and a null characterDetails.
	/// </summary>
	public class GachaResult
	{
		public CharacterAccountDetails characterDetails;
		public List<ServerInventoryItem> items = new List<ServerInventoryItem>();
	}

	public class ChestDetails
	{
		public string monster_id = string.Empty;
		public string item_id = string.Empty;
		public string item_type = string.Empty;
		public int item_level = 0;
		public int item_tier = 0;
		public string chest_type = string.Empty;
	}

	public class ServerBattleDetails
	{
		public string dungeon_key = string.Empty;
		public List<string> monster_ids = new List<string>();
		public List<ChestDetails> chest_list = new List<ChestDetails>(); 

		// kingboss related stuffs
		public string kingBossId = string.Empty;
		/// <summary>
		/// Starts at -1, which is not a valid list position, so an unset value can be told apart
		/// from any real index.
		/// </summary>
		public int kingBossInsertIndex = -1;
		public Dictionary<string, string> dungeonMonsterIdMap = new Dictionary<string, string>();
	}

	/// <summary>
	/// character and rewarded_items start as empty objects, while the three JSONObject fields start
	/// null and GainedXp starts at 0.
	/// </summary>
	public class ServerBattleEndDetails
	{
		public bool win = false;
		public CharacterAccountDetails character = new CharacterAccountDetails();
		public Dictionary<string, ServerInventoryItem> rewarded_items =
			new Dictionary<string, ServerInventoryItem>();
		public JSONObject unlockedCitiesJson;
		public JSONObject eligibleEvents;
		public JSONObject giftSenders;
		public int GainedXp = 0;
	}

    /// <summary>
    /// A default instance has item level 1 and tier 1 rather than 0, with empty ids and no fusion
    /// experience.
    /// </summary>
    public class CharacterEquipmentDetails
    {
		// NOTE: json object id is data dependent, BE KEY TO OUR UNDERSTANDING
		// DO NOT USE explicit variable name for these cuz it means everytime it has to be changed
		// in backend as well as client...do not do that!
		public string db_id = string.Empty;		// our database id of the stored equipment
		public string item_id = string.Empty;	// our database id of item_types
		public int item_level = 1;
		public int fusionXp = 0;
		public int item_tier = 1;

		public CharacterEquipmentDetails()
		{
		}

		/// <summary>
		/// Copies all five fields; p_rhs must not be null. Every field is a string or an int, so
		/// the copy shares no mutable state with the source.
		/// </summary>
		public CharacterEquipmentDetails(CharacterEquipmentDetails p_rhs)
		{
			this.db_id = p_rhs.db_id;
			this.item_id = p_rhs.item_id;
			this.item_level = p_rhs.item_level;
			this.fusionXp = p_rhs.fusionXp;
			this.item_tier = p_rhs.item_tier;
		}
    }

    /// <summary>
    /// A pet record that can equip itself onto a player and that derives m_nextLevelupExp from the
    /// PetLeveling parameter table through the m_Level accessors.
    /// </summary>
    public class PetDetails : IEquipable
    {
        public string m_petId = string.Empty;
        public string m_petType = string.Empty;
        public string m_petElement = string.Empty;
        public string m_petRarity = string.Empty;
        public string m_petSkillName = string.Empty;
        public int m_skillLevelOffset = 0;
        public string m_assetBundle = string.Empty;
        public string m_name = string.Empty;
        public long m_lastHuntStartTime = 0;    //In millisecs since epoch
        public long m_assignedHuntConsumeTime = 0;
        /// <summary>
        /// The backing value for m_Level. ToString prints this field directly, so printing a pet
        /// never queries the ParameterManager.
        /// </summary>
        private int m_level = 1;
        /// <summary>
        /// Starts at 1 and is refreshed only by the m_Level accessors. It stays stale until m_Level
        /// is read, or is set while parameter data is initialized.
        /// </summary>
        public int m_nextLevelupExp = 1;
        public string m_petModelPath = string.Empty;

        public PetDetails() { }

        public PetDetails(string p_id)
        {
            this.m_petId = p_id;
        }

        public string PetPrefabPath
        {
            get;
            private set;
        }

        public string PetIconPath
        {
            get;
            private set;
        }

        public string PetFrameName
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// This is the only way to write PetPrefabPath, Name, PetIconPath and PetFrameName, and it
        /// always sets all four together.
        /// </summary>
        public void SetExtraInfo(string p_prefabPath, string p_name, string p_iconPath, string p_frameName)
        {
            this.PetPrefabPath = p_prefabPath;
            this.Name = p_name;
            this.PetIconPath = p_iconPath;
            this.PetFrameName = p_frameName;
        }

        /// <summary>
        /// Delegates to the player and passes this pet as the IEquipable; a null player is silently
        /// ignored.
        /// </summary>
        public void Equip(IPlayer p_player)
        {
            if (p_player == null)
                return;

            p_player.Equip(this);
        }

        /// <summary>
        /// Asks the player whether this instance is equipped; a null player gives false.
        /// </summary>
        public bool IsEquipped(IPlayer p_player)
        {
            if (p_player == null)
                return false;

            return p_player.IsEquipped(this);
        }

        /// <summary>
        /// The getter has a side effect: each read looks up XP_TO_LEVEL_UP for the current level
        /// and stores it in m_nextLevelupExp before returning the level.
        /// </summary>
        public int m_Level
        {
            get
            {
                int nextLvlUpExp = 150;
                // int.TryParse writes 0 to its out value on failure, which discards the 150 seeded
                // above; the check below restores it. For example, an unparsable or empty entry
                // gives 0 and then 150, while a text of 300 gives 300.
                int.TryParse(SingletonComponent<ParameterManager>.Instance.GetParameter("PetLeveling", this.m_level.ToString(), "XP_TO_LEVEL_UP"), out nextLvlUpExp);
                if (nextLvlUpExp <= 0)
                {
                    nextLvlUpExp = 150;
                }
                this.m_nextLevelupExp = nextLvlUpExp;
                return this.m_level;
            }
            // Stores the level first, then refreshes m_nextLevelupExp only when ParameterManager
            // reports its data initialized; otherwise the old threshold is kept. The getter makes
            // no such check, so reading m_Level early still queries the manager.
            set
            {
                this.m_level = value;

                int nextLvlUpExp = 150;
                if (SingletonComponent<ParameterManager>.Instance.IsDataInitialized)
                {
                    int.TryParse(SingletonComponent<ParameterManager>.Instance.GetParameter("PetLeveling", this.m_level.ToString(), "XP_TO_LEVEL_UP"), out nextLvlUpExp);
                    if (nextLvlUpExp <= 0)
                    {
                        nextLvlUpExp = 150;
                    }
                    this.m_nextLevelupExp = nextLvlUpExp;
                }
            }
        }

        public override string ToString()
        {
            return string.Format("m_petId: {0}, m_petType: {1}, m_petElement: {2}, m_petRarity: {3}, m_skillLevelOffset: {4}, m_assetBundle: {5}, m_name: {6}, m_level: {7}", this.m_petId, this.m_petType, m_petElement, m_petRarity, m_skillLevelOffset, m_assetBundle, m_name, m_level);
        }
    }

    /// <summary>
    /// isFriend defaults to true and coolDown to -1; character starts as a blank account with five
    /// default equipment slots.
    /// </summary>
    public class FriendAccountDetails
    {
        public CharacterAccountDetails character;
        public string valladorId = string.Empty;
        public string deviceId = string.Empty;
        public string name = string.Empty;
        public bool isFriend = true;
        public int coolDown = -1;

        public FriendAccountDetails()
        {
            this.character = new CharacterAccountDetails();
        }
    }

    /// <summary>
    /// Both lists start empty and are never null on a new instance.
    /// </summary>
    public class AlliesDetails
    {
        public List<FriendAccountDetails> m_listFriends = new List<FriendAccountDetails>();
        public List<FriendAccountDetails> m_listStranger = new List<FriendAccountDetails>();
    }
    
    /// <summary>
    /// The account snapshot passed around the client, with five equipment slots, stats, counters,
    /// timers, currencies, pets and armor.
    /// </summary>
    public class CharacterAccountDetails
    {
        // the data in this structure should be transferred to editor.

        public CharacterEquipmentDetails[] equipment = new CharacterEquipmentDetails[5];

        public string id = string.Empty;
        public string vallador_id = string.Empty;
        public string fbid = string.Empty;
        public string wbid = string.Empty;
        public string name = string.Empty;
        public string title = string.Empty;

        public int level = 0;
        public int exp = 0;
        public float strength = 0;
        public float agility = 0;
        public float constitution = 0;

        public string date_created = string.Empty;
        public string date_updated = string.Empty;

        public int max_inventory_slots = 0;
        public int used_inventory_slots = 0;
		public int max_stamina = 0;
		public int max_shields = 0;

		public int stamina = 0;
		public int shields = 0;

		public int timeTillNextStamina = 0;
		public int timeTillNextShield = 0;
		public int timeTillNextWarcry = 0;

        public int totalNumberOfFriends = 0;
        public int friendLimit = 1;
        public int pendingFriendRequest = 0;

        public CurrencyDetails currencies = new CurrencyDetails();
        /// <summary>
        /// Starts null rather than empty; the copy constructor and ToPlayerData both check for null
        /// before using it.
        /// </summary>
        public Dictionary<string, PetDetails> unlockedPets = null;
        public string activePet = string.Empty;

        public Dictionary<string, ServerInventoryItem> m_armorCollection = new Dictionary<string, ServerInventoryItem>();

        public int battleScore = 0;
		public int leaderboardRank = -1;
		public bool isBanFromIAP = false;

        /// <summary>
        /// Fills all five slots with default equipment, so a new account never holds null slots.
        /// </summary>
        public CharacterAccountDetails()
        {
            for (int i = 0; i < 5; ++i)
                this.equipment[i] = new CharacterEquipmentDetails();
        }

        /// <summary>
        /// Copies the scalar fields one by one and rebuilds the collections. unlockedPets and
        /// m_armorCollection become new dictionaries with the same keys; the PetDetails objects
        /// inside are shared with p_rhs, so changing a pet through either account shows in both.
        /// currencies goes through the CurrencyDetails copy constructor.
        /// </summary>
        public CharacterAccountDetails(CharacterAccountDetails p_rhs)
        {
            this.id = p_rhs.id;
            this.vallador_id = p_rhs.vallador_id;
            this.fbid = p_rhs.fbid;
            this.name = p_rhs.name;
            this.title = p_rhs.title;
            this.level = p_rhs.level;
            this.exp = p_rhs.exp;
            this.strength = p_rhs.strength;
            this.agility = p_rhs.agility;
            this.constitution = p_rhs.constitution;
            this.date_created = p_rhs.date_created;
            this.date_updated = p_rhs.date_updated;
            this.max_inventory_slots = p_rhs.max_inventory_slots;
            this.used_inventory_slots = p_rhs.used_inventory_slots;
            this.max_stamina = p_rhs.max_stamina;
            this.max_shields = p_rhs.max_shields;
            this.stamina = p_rhs.stamina;
            this.shields = p_rhs.shields;
            this.timeTillNextStamina = p_rhs.timeTillNextStamina;
            this.timeTillNextShield = p_rhs.timeTillNextShield;
            this.timeTillNextWarcry = p_rhs.timeTillNextWarcry;
            this.totalNumberOfFriends = p_rhs.totalNumberOfFriends;
            this.friendLimit = p_rhs.friendLimit;
            this.pendingFriendRequest = p_rhs.pendingFriendRequest;
            this.activePet = p_rhs.activePet;
            // A null source pet map leaves this copy's unlockedPets null as well.
            if (p_rhs.unlockedPets != null)
            {
                this.unlockedPets = new Dictionary<string, PetDetails>(p_rhs.unlockedPets);
            }
            this.currencies = new CurrencyDetails(p_rhs.currencies);
            this.m_armorCollection = new Dictionary<string, ServerInventoryItem>(p_rhs.m_armorCollection);
            this.leaderboardRank = p_rhs.leaderboardRank;
            this.isBanFromIAP = p_rhs.isBanFromIAP;

            // Each of the first five source slots is cloned, so the source array needs at least
            // five non-null entries. When the source array is null, this copy keeps the
            // field-initialized array with five null slots, because this constructor does not run
            // the filling loop of the default constructor.
            if (p_rhs.equipment != null)
            {
                int equipmentLength = 5;
                equipment = new CharacterEquipmentDetails[equipmentLength];
                for (int i = 0; i < equipmentLength; ++i)
                {
                    equipment[i] = new CharacterEquipmentDetails(p_rhs.equipment[i]);
                }
            }
        }

        /// <summary>
        /// Writes this account into the given PlayerData in three steps. Name, level, title, friend
        /// limits and stats go onto PlayerData itself; counters, timers and currencies go into its
        /// m_userData; dragon points, holy diamonds and pets go into its details, but only when
        /// details exists.
        /// </summary>
        public void ToPlayerData(ref PlayerData _playerData)
        {
            _playerData.m_name = this.name;
            _playerData.m_level = this.level;
            _playerData.m_title = this.title;
            _playerData.m_FriendLimit = friendLimit;
            _playerData.m_PendingFriendRequest = pendingFriendRequest;
            
            _playerData.m_strength = strength;
            _playerData.m_agility = agility;
            _playerData.m_constitution = constitution;

            UserData u = _playerData.m_userData;
            u.currentXp = exp;
            u.valladorId = vallador_id;
            u.inventoryMaxSize = max_inventory_slots;
            u.inventoryUsedSize = used_inventory_slots;
            u.maxStamina = max_stamina;
            u.maxShield = max_shields;
            u.stamina = stamina;
            u.shield = shields;
            u.timeNextStamina = timeTillNextStamina;
            u.timeNextShield = timeTillNextShield;
            u.timeNextWarcry = timeTillNextWarcry;
            u.totalFriends = totalNumberOfFriends;
            // A negative friend count is clamped to 0; other values pass through unchanged.
            if (u.totalFriends < 0)
            {
                u.totalFriends = 0;
            }
            // Currencies are floored to whole numbers with Mathf.FloorToInt, so 12.9 would become
            // 12 and -0.5 would become -1.
            u.socialCurrency = Mathf.FloorToInt(currencies.social);
            u.premiumCurrency = Mathf.FloorToInt(currencies.premium);
            u.inGameCurrency = Mathf.FloorToInt(currencies.ingame);
            u.freePremiumGacha = Mathf.FloorToInt(currencies.freeGacha);
            u.giftGacha = Mathf.FloorToInt(currencies.giftGacha);
            u.freeSocialGacha = Mathf.FloorToInt(currencies.freeSocialGacha);
            u.fbId = this.fbid;
			u.isBanFromIAP = this.isBanFromIAP;

            //Add currency detailes to the _playerData.details
            if (_playerData.details != null)
            {
                // Only these two currencies go into details, since the others were written to
                // m_userData above. When details is null, pets are skipped as well.
                _playerData.details.currencies.dragonPoints = this.currencies.dragonPoints;
                _playerData.details.currencies.holyDiamonds = this.currencies.holyDiamonds;

                //Update pet details again so the current pet animation will re-occur
                if (this.unlockedPets != null && this.unlockedPets.Count > 0)
                {
                    // Reached only when this account has at least one pet. activePet and a freshly
                    // built pet map replace what details held, so pets missing here also disappear
                    // there. With no pets here, details keeps its old pets and activePet.
                    _playerData.details.activePet = this.activePet;
                    _playerData.details.unlockedPets = new Dictionary<string, PetDetails>();
                    foreach (string key in this.unlockedPets.Keys)
                    {
                        if (_playerData.details.unlockedPets.ContainsKey(key) == false)
                        {
                            _playerData.details.unlockedPets.Add(key, this.unlockedPets[key]);
                        }
                    }
                }
            }
        }
    };

	public class PatchInfo
	{
		public string version = string.Empty;
		public List<PatchFileInfo> files = new List<PatchFileInfo>();
	}
	public class PatchFileInfo
	{
		public string filename = string.Empty;
		public string checksum = string.Empty;
		public string version = string.Empty;
		public string url = string.Empty;
		public long size = 0;
	}

    public class SecretKeyInfo
    {
        public string secretKey = string.Empty;
        public string dateCreated = string.Empty;
        public string dateExpiry = string.Empty;
        public long remaining = 0;
    }

    public class GachaEventsInfo
	{
		public string id = string.Empty;
		public string gacha_type_id = string.Empty;
		public string gacha_status_id = string.Empty;
		public string name = string.Empty;
		public string date_created = string.Empty;
		public string start_date = string.Empty;
		public string end_date = string.Empty;
		public float price = 0;
		public int reward_amount = 0;
		public string reward_item_type = string.Empty;
		public string reward_same_set_flag = string.Empty;
		public int pay_times = 0;
		public int free_times = 0;
		public string filter_by = string.Empty;
		public string element = string.Empty;
		public bool is_ticket_usable = false;
        public List<List<ChestDetails>> sets = new List<List<ChestDetails>>();

        /// <summary>
        /// True only when both pay_times and free_times are 0; for example, pay_times 1 with
        /// free_times 0 gives false.
        /// </summary>
        public bool IsSingleGacha
        {
            // direct ticket use, a single item gacha
            get { return pay_times == 0 && free_times == 0; }
        }
	}

    // get from "game_settings"
    public class GameSettings
    {
        /// <summary>
        /// Fields without an explicit initializer start at 0, false or empty, while the later
        /// fields carry non-zero defaults that hold until they are overwritten.
        /// </summary>
        public int hunt_15m_essence_chance = 0;
        public int loot_equipment_item_level_max = 0;
        public int loot_equipment_item_level_min = 0;
        public int loot_mob_drop_rate = 0;
        public int notification_per_user_limit = 0;
        public int loot_boss_fusion_drop_rate = 0;

        public int hunt_12h_min_igc = 0;
        public int hunt_5h_igc_chance = 0;
        public int pet_stat_decline_duration = 0;   //In hours
        public int hunt_12h_event_chance = 0;
        public int pet_stat_decline_grace_period = 0;   //In hours
        public int friend_assists_reward_amount = 0;
        public int hunt_5h_event_chance = 0;
        public int play_pet_xp = 0;
        public int feed_pet_xp = 0;

        public int hunt_15m_igc_chance = 0;
        public int hunt_12h_essence_chance = 0;
        public int hunt_5h_min_igc = 0;
        public int hunt_5h_max_igc = 0;
        public int unlock_city_premium_currency_amount = 0;
        public int session_timeout = 0;
        public int hunt_15m_max_igc = 0;
        public int play_pet_limit = 0;
        public int play_pet_happiness = 0;
        public float stamina_reset_time = 0.0f;
        public float loot_level_multiplier = 0;
        public int shields_reset_time = 0;

        public int already_unlocked_pet_xp = 0;
        public int hunt_12h_igc_chance = 0;
        public int store_bag_slot_increase_amount = 0;
        public int hunt_15m_min_igc = 0;
        public int hunt_5h_essence_chance = 0;
        public int survival_igc_multiplier = 0;
        public int hunt_15m_event_chance = 0;
        public int feed_pet_limit = 0;
        public int hunt_12h_max_igc = 0;
        public int friend_assists_reset_time = 0;

        public int feed_pet_loyalty = 0;
        public string server_version = string.Empty;
		public int social_points_per_ticket = 20;
		public int power_move_score_multiplier = 50;
        public bool enable_promo_code = false;

		#region Medal Criterias
		public float medal_criteria_wood = 0.7f;
		public float medal_criteria_bronze = 0.8f;
		public float medal_criteria_silver = 0.9f;
		public float medal_criteria_gold = 0.95f;
		#endregion

		#region Reward Drop Criteria
		/// <summary>
		/// Expected Specials Ratio and Multiplier Specials
		/// </summary>
		public float expected_specials_ratio = 0.1f;
		public int multiplier_specials = 10;
		#endregion

		#region Upgrade Criteria
		/// <summary>
		/// Slot Limitation per BagType
		/// </summary>
		public int slot_limitation = 150;
		#endregion

		#region Death Retry Criteria
		public int death_retry_cost = 1;
		#endregion

		#region Gacha Polish
		public int gacha_premium_single_hd_bonus_min = 1;
		public int gacha_premium_single_hd_bonus_max = 5;
		public int gacha_premium_multi_hd_bonus_min = 30;
		public int gacha_premium_multi_hd_bonus_max = 50;
		#endregion

		public int global_lb_top1_reward_pgc = 500;
        public int global_lb_top10_reward_pgc = 250;
        public int global_lb_top100_reward_pgc = 100;
		public int global_lb_top1000_reward_social = 10;

		public int event_easy_cost = 3;
		public int event_normal_cost = 2;
		public int event_hard_cost = 1;

        public bool enable_local_push_notification = true;
    }
    /// <summary>
    /// A default store item is inactive and hidden, with zero price and discount.
    /// </summary>
    public class ServerStoreItem
    {
		public string db_id = string.Empty;
        public int type = 0;
        public string productId = string.Empty;
        public int denomination = 0;
        public string name = string.Empty;
        public string atlasName = string.Empty;
        public string spriteName = string.Empty;
        public float price = 0;
        public string priceLabel = string.Empty;
        public bool isActive = false;
        public bool isHidden = true;
        public float percentDiscount = 0;
		public float discountedPrice = 0;
        public string androidProductID = string.Empty;
		public int freeDiamonds = 0;
		/// <summary>
		/// True if this item is a popular choice.
		/// </summary>
		public bool popular = false;
		/// <summary>
		/// True if this item is the best value.
		/// </summary>
		public bool bestValue = false;
		/// <summary>
		/// Position of the item per SKU. This value is used for sorting.
		/// </summary>
		public int positionIndex = 0;
    }

    /// <summary>
    /// Starts with a blank account, so characterAccountDetails is never null on a new instance.
    /// </summary>
    public class PurchaseDetails
    {
        public CharacterAccountDetails characterAccountDetails;
        public string jsonPurchaseString = string.Empty;

        public PurchaseDetails()
        {
            characterAccountDetails = new CharacterAccountDetails();
            jsonPurchaseString = string.Empty;
        }
    }

	/// <summary>
	/// Aggregates settings, patch list, store items, account, inventory, gacha events, achievements
	/// keyed by int, help data and promo codes; all of these start as empty objects, while the
	/// three JSONObject fields start null.
	/// </summary>
	public class GameInit
	{
		public GameSettings gameSettings = new GameSettings();
		public PatchInfo patchInfo = new PatchInfo();
        public List<ServerStoreItem> serverStoreItems = new List<ServerStoreItem>();
		public CharacterAccountDetails characterAccountDetails = new CharacterAccountDetails();
        public List<ServerInventoryItem> inventoryItems = new List<ServerInventoryItem>();
        public List<GachaEventsInfo> gachaEvents = new List<GachaEventsInfo>();
		public Dictionary<int, AchievementManager.AchievementItem> achievements =
			new Dictionary<int, AchievementManager.AchievementItem>();
		/// <summary>
		/// Main Event Blurb data.
		/// </summary>
		public string mainEventID = string.Empty;

		public JSONObject unlockedCitiesJson;
        public JSONObject dungeonEvents = null;
        public JSONObject giftSenders;

		public BattleHelpData m_BattleHelpData = new BattleHelpData();
        public List<PromoCodeData> m_promoCodeDatas = new List<PromoCodeData>();

    }

    public class DailyBonusData
    {
        /// <summary>
        /// Each member has an explicit value from 0 to 8, so the numbers stay fixed even if members
        /// are reordered.
        /// </summary>
        public enum Type
        {
            None = 0,
            Item = 1,
            IGC = 2,
            SC = 3,
            PC = 4,
            SocialGacha = 5,
            PremiumGacha = 6,
            DoubleXP = 7,
            DoubleLoot = 8,
        }

        public DailyBonusData()
        {

        }

        /// <summary>
        /// Sets the eight core fields in parameter order; Progress and MyItemData keep their
        /// defaults of 0 and an empty ItemData.
        /// </summary>
        public DailyBonusData(int p_id,int p_typeId,int p_sequence, string p_item,bool p_isActive,int p_requireLogins,bool p_requireLoginWeek,bool p_marked)
        {
            Id = p_id;
            TypeId = p_typeId;
            Sequence = p_sequence;
            Item = p_item;
            IsActive = p_isActive;
            RequireLogins = p_requireLogins;
            RequireLoginWeek = p_requireLoginWeek;
            Marked = p_marked;
        }

        public int Id;
        public int TypeId;
        public int Sequence;
        public string Item = string.Empty;
        public bool IsActive = false;
        public int RequireLogins = 0;
        public bool RequireLoginWeek = false;
        public bool Marked = false;
        public int Progress = 0;
        public ItemData MyItemData = new ItemData();

        public class ItemData
        {
            public string dbId = string.Empty;
            public string ItemId = string.Empty;
            public int ItemLevel = 0;
            public int ItemTier = 0;
            public string ItemType = string.Empty;
        }

        /// <summary>
        /// Resets the same eight fields the full constructor sets. Progress and MyItemData are left
        /// untouched, so a cleared entry still reports its earlier progress.
        /// </summary>
        public void ClearData()
        {
            this.Id = 0;
            this.TypeId = 0;
            this.Sequence = 0;
            this.Item = string.Empty;
            this.IsActive = false;
            this.RequireLogins = 0;
            this.RequireLoginWeek = false;
            this.Marked = false;
        }

        public override string ToString()
        {
            return string.Format("DailyBonusData Id:{0}, TypeId:{1}, Sequence:{2}, Item:{3}, IsActive:{4}, RequireLogins:{5}, RequireLoginWeek:{6}, Marked:{7}, Progress:{8}", this.Id, this.TypeId, this.Sequence, this.Item, this.IsActive, this.RequireLogins, this.RequireLoginWeek, this.Marked, this.Progress);
        }
    }

	public class AnnouncementMessage
	{
		public int DbId = 0;
		public int AnnoucementId = 0;
		public string Title = string.Empty;
		public string Body = string.Empty;
		public string Language = "en";
		public string ImgKey = string.Empty;
		public string ImgUrl = string.Empty;
		public string ImgMd5 = string.Empty;

		public override string ToString()
		{
			return string.Format("DbId:{0}, AnnoucementId:{1}, Title:{2}, Body:{3}, Language:{4}, ImgKey:{5}, ImgUrl:{6}",
				DbId, AnnoucementId, Title, Body, Language, ImgKey, ImgUrl);
		}
	}

	public class AnnouncementData
	{
		public int DbId = 0;
		public AnnoucementTypeId AnnTypeId = AnnoucementTypeId.EVENT;
		public string StartDate = string.Empty;
		public string EndDate = string.Empty;
		public string EventId = string.Empty;
		public string Name = string.Empty;
		public AnnouncementMessage AnnounceMessage = new AnnouncementMessage();

		public Dictionary<int, AnnouncementReward> AnnouncementRewards =
			new Dictionary<int, AnnouncementReward>();

		/// <summary>
		/// The viewed state lives in PlayerPrefs under a key built from DbId; for example, DbId 12
		/// uses AnnouncementData.DbId.12.ViewDate. The state therefore follows DbId, and changing
		/// DbId points the property at a different entry. The getter reports true for any non-empty
		/// stored string.
		/// </summary>
		public bool IsViewed
		{
			get
			{
				return (PlayerPrefs.GetString("AnnouncementData.DbId." + DbId + ".ViewDate", string.Empty) != string.Empty);
			}
			// Passing true stores the current UTC time in the "u" sortable universal format, and
			// passing false stores "0"; either value is written straight through
			// PlayerPrefs.SetString.
			set
			{
				string viewedString = "0";
				if (value) {
					viewedString = DateTime.UtcNow.ToString("u");
				} else {
					viewedString = "0";
				}
				PlayerPrefs.SetString("AnnouncementData.DbId." + DbId + ".ViewDate", viewedString);
			}
		}
	}

	public class AnnouncementReward
	{
		public int DbId = 0;
		public int AnnouncementId = 0;
		public bool Claimed = false;
		public int TypeId = 0;
		public string TypeName = "PGC";
		public int Amount = 0;
		public string ItemId = string.Empty;
		public int Tier = -1;
	}
	public class AnnounceAndFriendNotifyData
	{
		public Dictionary<int, AnnouncementData> Annoucements =
			new Dictionary<int, AnnouncementData>();
	}
}
