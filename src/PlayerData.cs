/*
 * Holds one character's base attributes, equipment slots, XP, currencies and account details, and
 * derives its combat values from them. The attributes and the per-slot modifiers in m_equips feed
 * the Update methods, which ComputeFinalValues runs in a fixed order: zero the results, max life,
 * refill HP, damage, armor, critical chance, then skills. Equip only copies an item's modifiers
 * into its slot, so totals stay stale until ComputeFinalValues or the matching Update method runs.
 * The copy constructor copies stats as stored values and re-creates each equipped item through
 * InventoryManager. XP targets are read per level from a parameter table through ParameterManager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerData : IPlayer
{
    #region Fields
    /// <summary>
    /// Base attributes; setting them through Agi, Con or Str recomputes critical chance, armor or
    /// damage, but writing these fields directly recomputes nothing.
    /// </summary>
    public float m_agility;
    public float m_constitution;
    public float m_strength;

    /// <summary>
    /// Current life; only the Hp setter clamps it to 0..m_lifeMaxValue, so direct writes skip the
    /// clamp.
    /// </summary>
    public float m_lifeValue;
    public float m_lifeMaxValue;

    /// <summary>
    /// Min and max attack are slot damage modifiers plus strength; Atk samples a value between
    /// them.
    /// </summary>
    public float m_minAttackValue;
    public float m_maxAttackValue;
    public float m_defenseValue;

    public float m_criticalChance;

    /// <summary>
    /// One slot per Equipment.Part value below Max, indexed by (int)part; InitEquipment fills every
    /// slot with a non-null Data, which the Update loops rely on.
    /// </summary>
    public Equipment.Data[] m_equips;

    /// <summary>
    /// A monster ignores Xp and Igc writes, gains no XP, never has enough currency, skips XP table
    /// lookups, and takes its attack element from m_monsterData.
    /// </summary>
    public bool m_isMonster = false;

    /// <summary>
    /// XP needed to finish the current level, refreshed from the table by UpdateTargetXp;
    /// m_previousTargetXp holds the previous level's value and is 0 at level 1.
    /// </summary>
    public int m_targetXp;
    public int m_previousTargetXp;

    public bool m_isInLevelRangeForCurrentDungeon = false;
    public int m_PendingFriendRequest = 0;
    public int m_AnnouncementCount = 0;

    //--------------------------------------------------------------------------------
    // friend assist usage variables
    private CharacterType m_characterType = CharacterType.MainCharacter;
    private int m_cooldown = 0;
    //--------------------------------------------------------------------------------
    public readonly int MaxLevel = 50;
    #endregion
    #region Fields
    /// <summary>
    /// Both constructors call Reset, which overwrites this default with "Unnamed".
    /// </summary>
    public string m_name = GLOBAL.CHARACTER_DEFAULT_NAME;
    public int m_level = 1;
    public string m_title = string.Empty;

    /// <summary>
    /// Multiplier for critical hits; ResetValues puts it back to 2.
    /// </summary>
    public float m_criticalMul = 2.0f;

    public MonsterData m_monsterData = new MonsterData();

    public UserData m_userData = new UserData();

    public int m_FriendLimit = 1;

    /// <summary>
    /// Name of the parameter table and column UpdateTargetXp reads, one row per level.
    /// </summary>
    private string m_experienceCSV = "Experiences";
    private string m_colExpNextLevel = "EXP_NEXT_LEVEL";
    #endregion

    /// <summary>
    /// Creates empty slots and default attributes; life, attack, defense and critical stay zero
    /// until ComputeFinalValues runs.
    /// </summary>
    public PlayerData()
    {
        InitEquipment();

        this.Reset();
    }

    /// <summary>
    /// This constructor is used for cloning main character data.
    /// </summary>
    /// <param name="p_playerData"></param>
    public PlayerData(PlayerData p_playerData)
    {
        // Slots and defaults are set before the null check, so a null source yields a default
        // character.
        InitEquipment();

        Reset();

        if (p_playerData == null)
        {
            return;
        }

        this.m_name = p_playerData.m_name;
        this.m_level = p_playerData.m_level;
        this.m_title = p_playerData.m_title;

        this.m_agility = p_playerData.m_agility;
        this.m_constitution = p_playerData.m_constitution;
        this.m_strength = p_playerData.m_strength;

        this.m_lifeValue = p_playerData.m_lifeValue;
        this.m_lifeMaxValue = p_playerData.m_lifeMaxValue;

        this.m_minAttackValue = p_playerData.m_minAttackValue;
        this.m_maxAttackValue = p_playerData.m_maxAttackValue;
        this.m_defenseValue = p_playerData.m_defenseValue;

        this.m_criticalChance = p_playerData.m_criticalChance;

        this.m_criticalMul = p_playerData.m_criticalMul;

        this.m_isMonster = p_playerData.m_isMonster;

        // New MonsterData and UserData are constructed from the source's objects instead of
        // assigning the source's references.
        this.m_monsterData = new MonsterData(p_playerData.m_monsterData);

        this.m_userData = new UserData(p_playerData.m_userData);

        this.m_targetXp = p_playerData.m_targetXp;
        this.m_previousTargetXp = p_playerData.m_previousTargetXp;

        this.m_FriendLimit = p_playerData.m_FriendLimit;
        this.m_PendingFriendRequest = p_playerData.m_PendingFriendRequest;

        // The character type is copied before the equipment loop, so Equip below toggles IsEquip
        // flags only if the source is the main character.
        this.m_characterType = p_playerData.m_characterType;
        this.m_cooldown = p_playerData.m_cooldown;

        this.m_experienceCSV = p_playerData.m_experienceCSV;
        this.m_colExpNextLevel = p_playerData.m_colExpNextLevel;

        // Wear current equipments
        foreach (Equipment.Data equipment in p_playerData.Equipments)
        {
            // Empty source slots are skipped and stay empty in the clone.
            if (equipment == null || equipment.itemDetails == null)
            {
                continue;
            }

            // Each item is rebuilt from its ID, tier and base level, then Equip copies its
            // modifiers into the clone's slot.
            ItemDetails t_item = SingletonComponent<InventoryManager>.Instance.CreateItem(equipment.itemDetails.ItemID,
                                                                                          equipment.itemDetails.Tier,
                                                                                          equipment.itemDetails.BaseLevel);
            this.Equip(t_item);
        }

        // Only the dragon point balance is carried over; the clone's other account details are
        // those of a freshly constructed CharacterAccountDetails.
        if (p_playerData.details != null)
        {
            if (this.details == null)
            {
                this.details = new Models.CharacterAccountDetails();
            }
            if (this.details != null)
            {
                this.details.currencies.dragonPoints = p_playerData.details.currencies.dragonPoints;
            }
        }
    }

    #region Fields
    /// <summary>
    /// Starting attributes applied by Reset; with Con 30, BaseLife is 1200.
    /// </summary>
    public static readonly float defaultAgi = 5f;
    public static readonly float defaultCon = 30f;
    public static readonly float defaultStr = 25f;
    #endregion

    #region Accessors
    /// <summary>
    /// Null until SetAccountDetails or the copy constructor sets it; the pet and collection helpers
    /// return null or false while it is null.
    /// </summary>
    public Models.CharacterAccountDetails details
    {
        get;
        private set;
    }
    #endregion

    /// <summary>
    /// Merges incoming details with the current ones before storing a new copy; a null argument is
    /// ignored. If the current armor collection has at least as many entries as the incoming one,
    /// for example 3 against 2, the incoming object gets a copy of the current collection. If the
    /// incoming active pet is an empty string, the current active pet and unlocked pets are kept.
    /// The passed object itself is modified.
    /// </summary>
    public void SetAccountDetails(Models.CharacterAccountDetails p_accountDetails)
    {
        if (p_accountDetails == null)
        {
            return;
        }

        if (details != null)
        {
            if (details.m_armorCollection.Count >= p_accountDetails.m_armorCollection.Count)
            {
                p_accountDetails.m_armorCollection = new Dictionary<string, Models.ServerInventoryItem>(details.m_armorCollection);
            }
            if (p_accountDetails.activePet == string.Empty)
            {
                p_accountDetails.activePet = details.activePet;
                p_accountDetails.unlockedPets = new Dictionary<string, Models.PetDetails>(details.unlockedPets);
            }
		}

        details = new Models.CharacterAccountDetails(p_accountDetails);
    }

    /// <summary>
    /// Returns false with no details, a null item, an item that is neither weapon nor armor, or a
    /// collectionId already present, so each collection ID is stored once.
    /// </summary>
    public bool AddArmorToCollection(Models.ServerInventoryItem p_armor)
    {
        bool isAdded = false;
        if (details != null && p_armor != null)
        {
            if (!p_armor.IsWeaponOrArmor())
            {
                return false;
            }
            if (!details.m_armorCollection.ContainsKey(p_armor.collectionId))
            {
                Dbg.Log("Adding Armor to collection : " + p_armor.collectionId, Dbg.NBLogType.COMMON_LOG);
                details.m_armorCollection.Add(p_armor.collectionId, p_armor);
                isAdded = true;
            }
        }

        return isAdded;
    }

    public Models.PetDetails GetActivePetDetails()
    {
        if (details == null)
        {
            return null;
        }

        string t_activePetID = details.activePet;
        return GetPetDetails(t_activePetID);
    }

    /// <summary>
    /// Returns the first value the dictionary enumerates, or null when there are no pets;
    /// Dictionary does not promise insertion order, so which pet comes first is unspecified.
    /// </summary>
    public Models.PetDetails GetFirstPetDetails()
    {
        if (details == null || details.unlockedPets == null)
        {
            return null;
        }

        Models.PetDetails t_pet = null;

        if(details.unlockedPets.Count > 0)
        {
            IEnumerator t_itemEnumerator = details.unlockedPets.Values.GetEnumerator();
            if(t_itemEnumerator.MoveNext())
            {
                t_pet = t_itemEnumerator.Current as Models.PetDetails;
            }
        }

        return t_pet;
    }

    /// <summary>
    /// Returns null when details, the pet table or the ID entry is missing; a null ID makes
    /// Dictionary.TryGetValue throw.
    /// </summary>
    public Models.PetDetails GetPetDetails(string p_petID)
    {
        if (details == null || details.unlockedPets == null)
        {
            return null;
        }

        Models.PetDetails t_pet = null;

        details.unlockedPets.TryGetValue(p_petID, out t_pet);

        return t_pet;
    }

    /// <summary>
    /// Chooses the slot from the item's equipment part and replaces whatever is in it.
    /// </summary>
    public void Equip(ItemDetails p_item)
    {
        if (p_item == null)
        {
            Dbg.LogError("Cannot Equip null Item.", Dbg.NBLogType.INVENTORY);
            return;
        }

        Equipment.Data t_equipmentData = this.GetEquipmentData(p_item.equipment.part);

        if (t_equipmentData == null)
        {
            Dbg.LogError("No Equipment Data should be null. Which part did you try to access : " + p_item.equipment.part, Dbg.NBLogType.INVENTORY);
            return;
        }

        // Only the main character moves the IsEquip flag, clearing it on the replaced item and
        // setting it on the new one; friends and strangers leave item flags alone.
        if (this.IsMainCharacter)
        {
            if (t_equipmentData.itemDetails != null)
            {
                t_equipmentData.itemDetails.IsEquip = false;
            }
            p_item.IsEquip = true;
        }

        // The slot stores the item's HP, damage, armour, critical and element; totals are not
        // recomputed here, so ComputeFinalValues must follow for them to change.
        t_equipmentData.itemDetails = p_item;

        t_equipmentData.lifeMaxMod = p_item.itemTypeWithSkill.hp;

        t_equipmentData.minDamageMod = p_item.itemTypeWithSkill.minDamage;
        t_equipmentData.maxDamageMod = p_item.itemTypeWithSkill.maxDamage;

        t_equipmentData.armorMod = p_item.itemTypeWithSkill.armour;

        t_equipmentData.critMod = p_item.itemTypeWithSkill.critical;

        t_equipmentData.element = p_item.Element;
    }

    /// <summary>
    /// Sets the active pet by ID without checking that the pet is in unlockedPets.
    /// </summary>
    public void Equip(Models.PetDetails p_pet)
    {
        if (p_pet == null || details == null)
        {
            return;
        }
        details.activePet = p_pet.m_petId;
    }

    // Equipment data needs to be updated before calling this for validity
    public bool IsEquipped(ItemDetails p_item)
    {
        if (p_item == null || p_item.equipment == null)
        {
            return false;
        }

        Equipment.Data t_equipmentData = this.GetEquipmentData(p_item.equipment.part);

        // Matches by DB_ID, so a different instance with the same database ID counts as equipped.
        if (t_equipmentData != null && t_equipmentData.itemDetails != null && (t_equipmentData.itemDetails.DB_ID == p_item.DB_ID))
        {
            return true;
        }

        return false;
    }

    public bool IsEquipped(Models.PetDetails p_pet)
    {
        if (p_pet == null || details == null)
        {
            return false;
        }
        return details.activePet == p_pet.m_petId;
    }

    /// <summary>
    /// False when the slot for that part is empty.
    /// </summary>
    public bool IsEquippingBase(Equipment.Part p_part)
    {
        Equipment.Data t_data = GetEquipmentData(p_part);
        if (t_data != null && t_data.itemDetails != null)
        {
            return t_data.itemDetails.IsBaseItem;
        }
        return false;
    }

    public void PrintCollection()
    {
    }

    #region Accessors
    /// <summary>
    /// Defaults to false; when true, UpdateCriticalChance adds an agility-based term to the slot
    /// bonuses.
    /// </summary>
    public bool ApplyCriticalFormula
    {
        get;
        set;
    }

    public string Name
    {
        get { return this.m_name; }
        // An empty name becomes the global default; null is stored unchanged.
        set { this.m_name = (value == string.Empty ? GLOBAL.CHARACTER_DEFAULT_NAME : value); }
    }

    public int Level
    {
        get { return this.m_level; }
        set
        {
            this.m_level = value;
        }
    }

    public float Agi
    {
        get { return m_agility; }
        set
        {
            m_agility = value;
            this.UpdateCriticalChance();
        }
    }

    public float Con
    {
        get { return m_constitution; }
        set
        {
            m_constitution = value;
            this.UpdateArmor();
        }
    }

    public float Str
    {
        get { return m_strength; }
        set
        {
            m_strength = value;
            this.UpdateDamage();
        }
    }

    public int BaseLife
    {
        // Constitution times 40, rounded; the default 30 gives 1200.
        get { return Mathf.RoundToInt(Con * 40f); }
    }

    public float MaxHp
    {
        get { return m_lifeMaxValue; }
        set { m_lifeMaxValue = value; }
    }

    public float Hp
    {
        get { return m_lifeValue; }
        // With a max of 0 every value clamps to 0, so HP must be set after MaxHp.
        set { m_lifeValue = Mathf.Clamp(value, 0.0f, m_lifeMaxValue); }
    }

    public float HpPercent
    {
        // With a max of 0 the getter divides 0 by 0 and returns NaN; the setter scales by max, so
        // 0.5 on 1200 gives 600.
        get { return m_lifeValue / m_lifeMaxValue; }
        set { Hp = (value * m_lifeMaxValue); }
    }

    public float MinAttack
    {
        get { return m_minAttackValue; }
        set { m_minAttackValue = value; }
    }

    public float MaxAttack
    {
        get { return m_maxAttackValue; }
        set { m_maxAttackValue = value; }
    }

    public float Def
    {
        get { return m_defenseValue; }
        set { m_defenseValue = value; }
    }

    public float Atk
    {
        // Each read draws a new value from UnityEngine.Random.Range over min..max, so two reads
        // differ.
        get { return Random.Range(m_minAttackValue, m_maxAttackValue); }
    }

    public float CriticalChance
    {
        get { return m_criticalChance; }
        set { m_criticalChance = value; }
    }

    public float CriticalMul
    {
        get { return m_criticalMul; }
        set { m_criticalMul = value; }
    }

    public int Xp
    {
        get { return m_userData.currentXp; }

        set
        {
            // Negative totals clamp to 0; writes on a monster are dropped.
            if (!this.m_isMonster) m_userData.currentXp = Mathf.Max(value, 0);
        }
    }

    public int TargetXp
    {
        get
        {
            // Reloads the target from the table on every read, so it follows the current level.
            this.UpdateTargetXp(this.m_level);

            return this.m_targetXp;
        }
    }

    public int Igc
    {
        get { return this.m_userData.inGameCurrency; }
        set
        {
            // Monster writes are ignored; a negative value is stored as 0.
            if (m_isMonster) return;

            m_userData.inGameCurrency = value;
            m_userData.inGameCurrency = Mathf.Max(m_userData.inGameCurrency, 0);
        }
    }

    public int SocialGachaCount
    {
        get
        {
            int t_count = 0;

            t_count += m_userData.freeSocialGacha;
            // Integer division drops partial tickets: 250 points at 100 per ticket adds 2 to the
            // free tickets.
            t_count += m_userData.socialCurrency / GLOBAL.GAME_SETTINGS.social_points_per_ticket;

            return t_count;
        }
    }

    public int FreeSocialGachaTicketCount
    {
        get { return m_userData.freeSocialGacha; }
    }

    public int PremiumGachaCount
    {
        get
        {
            return m_userData.freePremiumGacha;
        }
    }

    public int TotalGachaCount
    {
        get
        {
            return SocialGachaCount + PremiumGachaCount;
        }
    }

    public Equipment.Data[] Equipments
    {
        get { return this.m_equips; }
    }

    public Element.Type MonsterElement
    {
        get { return m_monsterData.element; }
        set { m_monsterData.element = value; }
    }

    public CharacterType CharacterType
    {
        get { return this.m_characterType; }
        set { this.m_characterType = value; }
    }

    public bool IsMainCharacter
    {
        get { return (this.m_characterType == CharacterType.MainCharacter); }
    }

    public bool IsFriend
    {
        get { return (this.m_characterType == CharacterType.Friend); }
    }

    public int FriendAssistCoolDown
    {
        get { return this.m_cooldown; }
        set { this.m_cooldown = value; }
    }

    public bool IsStranger
    {
        get { return (this.m_characterType == CharacterType.Stranger); }
    }

    public Element.Type AttackElement
    {
        get
        {
            // Non-monsters read the weapon slot's element, which Equip copies from the item.
            if (this.m_isMonster) return this.MonsterElement;
            else return (this.GetEquipmentData(Equipment.Part.Weapon)).element;
        }
    }

    /// <summary>
    /// Null until UpdatePlayerSkills runs, which only happens for the main character.
    /// </summary>
    public SkillEnum.SelfSkill[] SelfSkills
    {
        get;
        private set;
    }

    public float[] SelfSkillValues
    {
        get;
        private set;
    }

    public SkillEnum.AssistSkill FriendAssistSkill
    {
        get
        {
            // Returns None when the weapon slot has no item or the item has no skill.
            Equipment.Data t_weaponData = this.Equipments[(int)Equipment.Part.Weapon];

            SkillEnum.AssistSkill t_friendAssistSkill = SkillEnum.AssistSkill.None;
            if (t_weaponData != null && t_weaponData.itemDetails != null && t_weaponData.itemDetails.skill != null)
            {
                t_friendAssistSkill = t_weaponData.itemDetails.skill.assistAction;
            }

            return t_friendAssistSkill;
        }
    }

    public float FriendAssistValue
    {
        get
        {
            // Returns 0 when the weapon slot has no item or the item has no skill.
            Equipment.Data t_weaponData = this.Equipments[(int)Equipment.Part.Weapon];

            float t_friendAssistValue = 0;
            if (t_weaponData != null && t_weaponData.itemDetails != null && t_weaponData.itemDetails.skill != null)
            {
                t_friendAssistValue = t_weaponData.itemDetails.skill.assistValue;
            }

            return t_friendAssistValue;
        }
    }

    public bool HasPet
    {
        get
        {
            if (details == null || details.unlockedPets == null)
            {
                return false;
            }
            return details.unlockedPets.Count > 0;
        }
    }

    public bool IsDummy
    {
        get
        {
            // A non-monster with an empty valladorId counts as a dummy.
            return !m_isMonster && m_userData.valladorId == string.Empty;
        }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Allocates Equipment.Part.Max slots, each holding an empty Data.
    /// </summary>
    private void InitEquipment()
    {
        this.m_equips = new Equipment.Data[(int)Equipment.Part.Max];
        for (int i = 0; i < this.m_equips.Length; ++i)
        {
            Equipment.Data t_data = new Equipment.Data();
            this.m_equips[i] = t_data;
        }
    }

    /// <summary>
    /// Restores name, level, attributes, XP targets, derived stats and monster data; equipment,
    /// user data and account details are left as they are.
    /// </summary>
    private void Reset()
    {
        this.m_name = "Unnamed";
        this.m_level = 1;

        this.m_agility = PlayerData.defaultAgi;
        this.m_constitution = PlayerData.defaultCon;
        this.m_strength = PlayerData.defaultStr;

        this.m_targetXp = 0;
        this.m_previousTargetXp = 0;

        this.ResetValues();

        // Monster element goes back to Metal and every advance and special attack flag is cleared.
        this.m_monsterData.element = Element.Type.Metal;

        for (int i = 0; i < this.m_monsterData.advanceAtkAbility.Length; i++)
        {
            this.m_monsterData.advanceAtkAbility[i] = false;
        }

        for (int i = 0; i < this.m_monsterData.specialAtkAbility.Length; i++)
        {
            this.m_monsterData.specialAtkAbility[i] = false;
        }
    }

    /// <summary>
    /// Zeroes all derived stats and sets the critical multiplier back to 2.
    /// </summary>
    private void ResetValues()
    {
        this.m_lifeValue = 0;
        this.m_lifeMaxValue = 0;

        this.m_minAttackValue = 0;
        this.m_maxAttackValue = 0;
        this.m_defenseValue = 0;

        this.m_criticalChance = 0;
        this.m_criticalMul = 2.0f;
    }

    /// <summary>
    /// Derived stats are rebuilt from zero, so repeated calls do not compound. Max life is computed
    /// before ResetHp so HP fills to the new max, and skills run last because UpdatePlayerSkills
    /// reads the finished stats and writes them back.
    /// </summary>
    public void ComputeFinalValues()
    {
        // Life Update
        this.ResetValues();

        this.UpdateLifeMaxValue();
        this.ResetHp(); // reset Hp to max

        this.UpdateDamage();

        this.UpdateArmor();
        this.UpdateCriticalChance();

        this.UpdateSkills();

        Dbg.LogWarn(this.ToString(), Dbg.NBLogType.COMMON_WARNING);
    }

    /// <summary>
    /// Adds to the Xp of the playerData, increases the level while Xp reaches TargetXp
    /// and decreases remaining Xp for each level gained
    /// </summary>
    /// <param name="p_howMuch"></param>
    /// <returns></returns>
    public int GainXp(int p_howMuch)
    {
        // Returns the number of levels gained; a monster gets none.
        if (m_isMonster) return 0;

        int t_levelEncountered = 0;
        this.Xp += p_howMuch;
        this.UpdateTargetXp(this.m_level);

        // Each pass raises the level, subtracts that level's target and loads the next target.
        // Example: level 1 with target 100 and 30 XP gains 250, giving 280; level 2 with 180 left;
        // if level 2 needs 150, level 3 with 30 left, and 2 is returned.
        while (this.CanLevelUp())
        {
            t_levelEncountered += 1;
            this.Level = this.m_level + 1;
            this.Xp -= this.m_targetXp;
            this.UpdateTargetXp(this.m_level);
        }
        return t_levelEncountered;
    }

    /// <summary>
    /// Uses the cached m_targetXp, so UpdateTargetXp must have run for the current level.
    /// </summary>
    public bool CanLevelUp()
    {
        return (this.m_userData.currentXp >= this.m_targetXp);
    }

    public void ResetHp()
    {
        this.m_lifeValue = this.m_lifeMaxValue;
    }

    /// <summary>
    /// Constitution plus each filled slot's armor scaled by resistanceTable[slot element, incoming
    /// element]. Example: Con 30 and one piece with armor 10 at a factor of 1.5 gives 45.
    /// </summary>
    public float GetResistanceAgainst(Element.Type p_element)
    {
        float t_resistance = this.Con; ;

        for (int i = 0; i < this.m_equips.Length; ++i)
        {
            Equipment.Data t_data = this.m_equips[i];
            if (t_data == null || t_data.itemDetails == null)
            {
                continue;
            }
            t_resistance += t_data.armorMod * Element.resistanceTable[(int)t_data.element, (int)p_element];
        }

        return t_resistance;
    }

    public bool HasEnoughIGC(int _cost)
    {
        if (this.m_isMonster) return false;

        // A cost equal to the balance is enough.
        return (_cost <= this.m_userData.inGameCurrency);
    }

    /// <summary>
    /// Subtracts without a balance or monster check and clamps the result at 0, so spending 50 from
    /// 30 leaves 0.
    /// </summary>
    public void DecreasePremium(int _cost)
    {
        this.m_userData.premiumCurrency -= _cost;
        if (this.m_userData.premiumCurrency <= 0)
        {
            this.m_userData.premiumCurrency = 0;
        }

    }

    public bool HasEnoughPremium(int _cost)
    {
        if (this.m_isMonster) return false;

        return (_cost <= this.m_userData.premiumCurrency);
    }

    /// <summary>
    /// Part.Max is logged and returns null; any other part returns its slot, never null after
    /// InitEquipment.
    /// </summary>
    public Equipment.Data GetEquipmentData(Equipment.Part p_equipmentType)
    {
        if (p_equipmentType == Equipment.Part.Max)
        {
            Dbg.LogError("Wrong part given.", Dbg.NBLogType.COMMON_ERROR);
            return null;
        }

        return m_equips[(int)p_equipmentType];
    }

    /// <summary>
    /// Checks slots 0 through 4 only; an empty slot or missing equipment data fails, and set IDs
    /// compare case-insensitively.
    /// </summary>
    public bool IsEquipingFullSet(string p_equipmentSet)
    {
        bool isFullSet = true;
        for (int i = 0; i < 5; ++i)
        {
            if (this.Equipments[i] == null ||
                this.Equipments[i].itemDetails == null ||
                this.Equipments[i].itemDetails.equipment == null)
            {
                isFullSet = false;
                break;
            }

            isFullSet &= (string.Compare(this.Equipments[i].itemDetails.equipment.setID, p_equipmentSet, true) == 0);
        }

        return isFullSet;
    }

    /// <summary>
    /// Returns the first matching index into SelfSkills, which lines up with SelfSkillValues, or
    /// -1; SelfSkills must already be set.
    /// </summary>
    public int GetSkillIndex(SkillEnum.SelfSkill p_skill)
    {
        for (int i = 0; i < this.SelfSkills.Length; i++)
        {
            if (this.SelfSkills[i] == p_skill)
            {
                return i;
            }
        }

        return -1;
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Without a ParameterManager or the table, the previous targets are kept unchanged.
    /// </summary>
    private void UpdateTargetXp(int p_currentLevel)
    {
        if (m_isMonster) return;
        ParameterManager t_paramManager = SingletonComponent<ParameterManager>.Instance;
        if (!t_paramManager) return;
        NBBinaryFormat t_expCsv = t_paramManager.GetParametersFor(m_experienceCSV);
        if (t_expCsv == null) return;

        if (p_currentLevel > MaxLevel) p_currentLevel = MaxLevel;

        // The row key is the level as a string, so level 7 reads row "7".
        m_targetXp = t_expCsv.GetDataGeneric<int>("" + p_currentLevel, m_colExpNextLevel);

        if (p_currentLevel > 1)
        {
            m_previousTargetXp = t_expCsv.GetDataGeneric<int>("" + (p_currentLevel - 1), m_colExpNextLevel);
        }
        else
        {
            m_previousTargetXp = 0;
        }
    }

    /// <summary>
    /// BaseLife plus every slot's life modifier: Con 30 gives 1200, and items adding 300 give a max
    /// of 1500.
    /// </summary>
    public void UpdateLifeMaxValue()
    {
        float t_val = 0;
        float t_base = this.BaseLife;

        t_val += t_base;

        for (int i = 0; i < this.m_equips.Length; ++i)
        {
            Equipment.Data t_data = this.m_equips[i];
            t_val += t_data.lifeMaxMod;
        }

        this.MaxHp = t_val;
    }

    /// <summary>
    /// Sum of every slot's armor modifier plus constitution.
    /// </summary>
    public void UpdateArmor()
    {
        float t_val = 0;

        for (int i = 0; i < this.m_equips.Length; ++i)
        {
            Equipment.Data t_data = this.m_equips[i];
            t_val += t_data.armorMod;
        }

        t_val += this.m_constitution;

        this.Def = t_val;
    }

    /// <summary>
    /// Strength is added to both ends, so the spread between min and max comes only from equipment.
    /// </summary>
    public void UpdateDamage()
    {
        float t_min = 0;
        float t_max = 0;

        for (int i = 0; i < this.m_equips.Length; ++i)
        {
            Equipment.Data t_data = this.m_equips[i];
            t_min += t_data.minDamageMod;
            t_max += t_data.maxDamageMod;
        }

        t_min += this.m_strength;
        t_max += this.m_strength;

        this.MinAttack = t_min;
        this.MaxAttack = t_max;
    }

    /// <summary>
    /// Only the main character gets self skills; friends and strangers go through
    /// UpdateFriendSkills.
    /// </summary>
    public void UpdateSkills()
    {
        if (this.IsMainCharacter)
        {
            UpdatePlayerSkills();
        }
        else
        {
            UpdateFriendSkills();
        }
    }

    public void UpdatePlayerSkills()
    {
        float t_life = 0f;
        float t_attack = 0f;
        float t_critical = 0f;
        float t_defense = 0f;

        string t_log = "--SkillData-- for PLAYER \n";

        // Parallel lists in slot order: value i belongs to skill i, the pairing GetSkillIndex
        // relies on.
        List<SkillEnum.SelfSkill> t_selfSkills = new List<SkillEnum.SelfSkill>();
        List<float> t_skillValues = new List<float>();

        foreach (Equipment.Data data in this.m_equips)
        {
            ItemDetails t_item = data.itemDetails;
            if (t_item != null && t_item.skill != null)
            {
                t_log += t_item.Category + "\t-->\t" + t_item.skill.selfAction + "\n";

                // Items whose self skill is None are logged but not collected.
                if (t_item.skill.selfAction != SkillEnum.SelfSkill.None)
                {
                    t_selfSkills.Add(t_item.skill.selfAction);
                    t_skillValues.Add(t_item.skill.directValue);
                }
            }
        }

        float t_lifeMax = m_lifeMaxValue + (m_lifeMaxValue * t_life / 100.0f);
        float t_minAttack = m_minAttackValue + (m_minAttackValue * t_attack / 100.0f);
        float t_maxAttack = m_maxAttackValue + (m_maxAttackValue * t_attack / 100.0f);
        float t_criticalChance = m_criticalChance + t_critical;
        float t_defenseValue = m_defenseValue + (m_defenseValue * t_defense / 100.0f);

        Dbg.Log(t_log + "Life :\t\t" + m_lifeMaxValue + " to : " + t_lifeMax + "\n"
                + "AttackMin:\t" + m_minAttackValue + " to : " + t_minAttack + "\n"
                + "AttackMax:\t" + m_maxAttackValue + " to : " + t_maxAttack + "\n"
                + "Critical:\t" + m_criticalChance + " to : " + t_criticalChance + "\n"
                + "Defense:\t" + m_defenseValue + " to : " + t_defenseValue,
                Dbg.NBLogType.COMMON_LOG);

        // The computed values replace the stored stats, which is why this runs after the other
        // Update methods in ComputeFinalValues.
        m_lifeMaxValue = t_lifeMax;
        m_minAttackValue = t_minAttack;
        m_maxAttackValue = t_maxAttack;
        m_criticalChance = t_criticalChance;
        m_defenseValue = t_defenseValue;

        SelfSkills = t_selfSkills.ToArray();
        SelfSkillValues = t_skillValues.ToArray();
    }

    /// <summary>
    /// Only logs the weapon's assist value; it sets no stats and leaves SelfSkills unchanged.
    /// </summary>
    public void UpdateFriendSkills()
    {
        string t_log = "--SkillData-- for FRIEND \n";

        // Never null here, since the weapon part is valid and every slot exists.
        Equipment.Data t_weaponEquipment = this.GetEquipmentData(Equipment.Part.Weapon);
        if (t_weaponEquipment == null)
        {
            Dbg.LogError("this Friend doesn't have a valid Weapon.", Dbg.NBLogType.COMMON_ERROR);
            return;
        }

        ItemDetails t_weaponItem = t_weaponEquipment.itemDetails;
        if (t_weaponItem != null && t_weaponItem.skill != null)
        {
            t_log += t_weaponItem.Category + "\t-->\t" + t_weaponItem.skill.assistValue + "\n";
        }

        Dbg.Log(t_log, Dbg.NBLogType.COMMON_LOG);
    }

    /// <summary>
    /// Sums every slot's critical modifier. With the formula on, agility 5 and modifiers of 3 give
    /// (4 + 5) × 0.2 + 3 = 4.8; with it off the result is 3.
    /// </summary>
    public void UpdateCriticalChance()
    {
        float t_val = 0;

        for (int i = 0; i < this.m_equips.Length; ++i)
        {
            Equipment.Data t_data = this.m_equips[i];
            t_val += t_data.critMod;
        }

        if (this.ApplyCriticalFormula)
        {
            this.m_criticalChance = (4 + this.m_agility) * 0.2f + t_val;
        }
        else
        {
            this.m_criticalChance = t_val;
        }
    }

    #region Overridden Methods
    /// <summary>
    /// Produces a debug dump of stats, slots, character type and user data.
    /// </summary>
    public override string ToString()
    {
        string t_equipData = string.Empty;
        foreach (Equipment.Data data in this.Equipments)
        {
            t_equipData += ("[" + data + "],");
        }

        // Drops the last "]," and wraps the list: slots a and b give "[a],[b]," then "[a],[b",
        // then "[[a],[b]".
        t_equipData = ("[" + t_equipData.Remove(t_equipData.LastIndexOf("],"), 2) + "]");

        return string.Format("[PlayerData: Name={0}, Level={1}, Agi={2}, Con={3}, Str={4}, BaseLife={5}, MaxHp={6}, Hp={7}, MinAttack={8}, MaxAttack={9}, Def={10}, Atk={11}, CriticalChance={12}, CriticalMul={13}, Xp={15}, Equipments={16}, CharacterType:{17}\n\nUserData={18}\n]",
                             this.Name, this.Level, this.Agi, this.Con, this.Str, this.BaseLife, this.MaxHp, this.Hp,
                             this.MinAttack, this.MaxAttack, this.Def, this.Atk, this.CriticalChance, this.CriticalMul, 0f, this.Xp, t_equipData, this.m_characterType, this.m_userData);
    }
    #endregion

    #endregion
}
