/*
 * Tracks the player's dungeon and city progress and runs the server round trips for starting and
 * ending a dungeon run. SetupWorldFromData builds static dungeon and city tables from parameter
 * tables. Server JSON then fills stacks of unlocked cities and dungeons and the event list, and
 * later refresh and dungeon-end replies update them. A run begins with StartDungeonOnline or
 * StartDungeonEventOnline, whose reply feeds InitBattle to fill the battle list that
 * m_battleCounter walks and the reward getters read. EndDungeon reports the outcome, and its reply
 * stores the values and flags that result-screen callers read and reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ServiceCalls;
using UnityEngine;
using Models;

/// <summary>
/// Reached through SingletonComponent&lt;DungeonManager&gt;.Instance, as IsPlayingTutorial below
/// does. Caller callbacks are held in fields between request and reply, so a second request of the
/// same kind made before the first reply replaces the stored callbacks.
/// </summary>
public class DungeonManager : SingletonComponent<DungeonManager>
{
    /// <summary>
    /// Callback shape for RefreshDungeonProgression and UpdateEvents; it carries only the handle,
    /// so failure paths report the handle without the error string.
    /// </summary>
    public delegate void AsyncCallback(Services.ServiceHandle p_handle);

    /// <summary>
    /// Per-player record of one unlocked dungeon, kept in m_dungeonStack and linked by reference to
    /// its static table row through the dungeon field.
    /// </summary>
    public class DungeonStruct
    {
       /// <summary>
       /// Medal values come from casting the int returned by LeaderboardManager.CalculateMedalRank,
       /// so these numbers must stay in step with that result.
       /// </summary>
       public enum Medal
        {
            NONE = 0,
            WOOD = 1,
            BRONZE = 2,
            SILVER = 3,
            GOLD = 4
        }
        /// <summary>
        /// New records start at F, which has the largest value here.
        /// </summary>
        public enum RankType
        {
            AAA = 0,
            AA = 1,
            A = 2,
            B = 3,
            C = 4,
            D = 5,
            E = 6,
            F = 7,
        }
        /// <summary>
        /// Loaded from the PlayerPrefs key "dungeon_flag_visited_" plus the dungeon id, which
        /// InternalStartDungeonSuccess sets to 1.
        /// </summary>
        public bool visited = false;
        /// <summary>
        /// Comes from the server's is_cleared field: any value above zero counts as cleared.
        /// </summary>
        public bool cleared = false;
        public Medal medal = Medal.NONE;
        public DungeonDbStruct dungeon = null;
        public RankType rank = RankType.F;
        public int number = 1;
    }
    /// <summary>
    /// Per-player record of one unlocked city in m_citiesStack. UpdateCityStatus recomputes visited
    /// and cleared from the city's unlocked dungeons.
    /// </summary>
    public class CityStruct
    {
        public bool visited = false;
        public bool cleared = false;
        public CityDbStruct city = null;
        /// <summary>
        /// Set once, when the record is created, to the smallest PLAYER_LEVEL_LIMIT among the
        /// city's dungeons, or 777 when the city has none.
        /// </summary>
        public int minLevel = 0;
    }
    public SetInformation m_demoSetInfo;



    /// <summary>
    /// The dungeon for story runs. Setup sets it to the first table row, and
    /// GetAllUnlockedDungeonsOfCity fills it when it is null.
    /// </summary>
    private DungeonDbStruct m_currentDungeon = null;
    private DungeonDbStruct m_nextDungeon = null;
    private CityDbStruct m_currentCity = null;
    /// <summary>
    /// The event in play. Setup assigns the first loaded event, or a blank placeholder when none
    /// loaded, so event starts have something to read.
    /// </summary>
    private DungeonEventStruct m_currentEventDungeon = null;
    private DungeonEventStruct m_nextEventDungeon = null;
    /// <summary>
    /// Sent as the difficulty of an event start; DifficultyOfShieldCost maps 0, 1 and 2 to a shield
    /// cost.
    /// </summary>
    private int m_currentEventDifficulty;

    /// <summary>
    /// Static city and dungeon rows in parameter-table row order. GetAdjacentCityData depends on
    /// this order.
    /// </summary>
    private List<CityDbStruct> m_citiesDb = new List<CityDbStruct>();
    private List<DungeonDbStruct> m_dungeonsDb = new List<DungeonDbStruct>();
    /// <summary>
    /// Rebuilt from JSON on each successful load, then sorted by id.
    /// </summary>
    private List<DungeonEventStruct> m_dungeonEvents = new List<DungeonEventStruct>();

    /// <summary>
    /// Battles of the current run in play order. After a king boss insert it holds one more entry
    /// than the dungeon's battleCount had when InitBattle ran.
    /// </summary>
    private List<BattleStruct> m_battles = new List<BattleStruct>();

    /// <summary>
    /// Index into m_battles for the battle in play. IncreaseBattleCounter clamps it to battleCount
    /// - 1.
    /// </summary>
    private int m_battleCounter = 0;

    private DungeonDbStruct m_latestUnlockedDungeon = null;

    /// <summary>
    /// Unlocked records, with each new one inserted at index 0 so the newest sits first. Lookups
    /// match the static struct by reference, not by id.
    /// </summary>
    private List<DungeonManager.CityStruct> m_citiesStack = new List<CityStruct>();
    private List<DungeonManager.DungeonStruct> m_dungeonStack = new List<DungeonStruct>();

    /// <summary>
    /// Key handed out by the server when a run starts. It is sent back with DungeonEnd and emptied
    /// after the end reply succeeds.
    /// </summary>
    private string m_dungeonKey = string.Empty;

    public string m_kingBossId = string.Empty;
    public int m_kingBossIndex = -1;

    /// <summary>
    /// Held until the refresh chain finishes. The success callback fires once, after every city's
    /// dungeon request has succeeded.
    /// </summary>
    private AsyncCallback m_successRefreshCb = null;
    private AsyncCallback m_failRefreshCb = null;

    /// <summary>
    /// Callbacks for UpdateEvents, each cleared once it has been invoked.
    /// </summary>
    private AsyncCallback m_successGetEventsCb = null;
    private AsyncCallback m_failGetEventsCb = null;
    private Battle.Type m_type = Battle.Type.Dungeon;

    #region refresh variables

    /// <summary>
    /// Number of per-city GetUnlockedDungeons requests sent by the current refresh. Successes are
    /// counted against it.
    /// </summary>
    private int m_numberOfCitiesToRefresh = 0;
    private int m_unlockedDungeonsSuccessCount = 0;

    #endregion

    #region result window vars
    /// <summary>
    /// Set in EndDungeon to the number of '|' separators in the Ms:BattleScores pref.
    /// </summary>
    public int NumOfMonsterDefeated { get; set; }

    /// <summary>
    /// Sent with DungeonEnd. This class only reads it.
    /// </summary>
    public bool m_isKingBossDefeated = false;

    /// <summary>
    /// Sent as a decimal string with every start and end request. It stays 0 until
    /// GenerateNewSessionID runs.
    /// </summary>
    private uint m_sessionRequestID = 0;
    
    /// <summary>
    /// Cleared at each start and set from the end reply when the server level differs from the
    /// local one.
    /// </summary>
    private bool m_hasLevelUp = false;
    /// <summary>
    /// True only when EndDungeon was called with a win while the counter sat on the last battle.
    /// </summary>
    private bool m_hasDungeonComplete = false;
    private bool m_showDungeonResult = false;

    /// <summary>
    /// Result-screen flags. Each stays set until its Reset...Flag method is called; UnlockCity is
    /// the only code here that raises one.
    /// </summary>
    private bool m_cityUnlocked = false;
    private bool m_dungeonUnlocked = false;
    private bool m_eventCategoryUnlocked = false;
    private bool m_dungeonEventUnlocked = false;
    private bool m_petEventUnlocked = false;

    /// <summary>
    /// XP gain and in-game currency gain reported by the last successful end reply.
    /// </summary>
    private int m_expGained = 0;
    private int m_ingameGained = 0;
    public int m_originalExp = 0;
    public int m_dungeonCompScore;
    /// <summary>
    /// Zeroed at each story start, in InitBattle and in Reset, and sent with DungeonEnd.
    /// </summary>
    public int m_dodoboIgcDungeon = 0;
    #endregion

    /// <summary>
    /// Species of the last monster GetMonsterForBattle returned. The next call passes it to
    /// QueryMonstersExceptSpecies.
    /// </summary>
    private MonsterSpecies m_previousSpecies = MonsterSpecies.Unknown;
    private bool m_isFromDungeon = false;

    /// <summary>
    /// StartCoroutine runs SetupWorldFromData up to its first yield before returning. The dungeon
    /// table therefore exists when this returns, while cities, stacks and events arrive on later
    /// frames; the boss icon map is built right away.
    /// </summary>
    public void InitManager(JSONObject p_unlockedCities, JSONObject p_dungeonEvents)
    {
        StartCoroutine(SetupWorldFromData(p_unlockedCities,p_dungeonEvents));

        PrepareBossIdVsBossIconMap();
    }


    /// <summary>
    /// Selects which table IsLastBattle, IncreaseBattleCounter, IncreaseDungeonBattleCount and
    /// GetIGCReward read: the story dungeon or the event.
    /// </summary>
    public Battle.Type BattleType
    {
        get { return m_type; }
        set { m_type = value; }
    }

    public string DungeonKey
    {
        get { return m_dungeonKey; }
    }

    private string mainEventID = string.Empty;
    public string MainEventID
    {
        get { return mainEventID; }
        set { mainEventID = value; }
    }

    /// <summary>
    /// Returns 0 during a repeated tutorial battle. Otherwise it adds the igcReward of the story
    /// dungeon or the event, picked by m_type, to the BattleManager's m_dodoboIgcBattle. Example:
    /// igcReward 50 and m_dodoboIgcBattle 20 give 70.
    /// </summary>
    public int GetIGCReward()
    {
        int igcReward = 0;
        if (SingletonComponent<BattleManager>.Instance != null && SingletonComponent<BattleManager>.Instance.IsRepeatedTutorialBattle)
        {
            return igcReward;
        }
        if (m_type == Battle.Type.Dungeon && m_currentDungeon != null)
        {
            igcReward = m_currentDungeon.igcReward;
        }
        else if (m_type == Battle.Type.DungeonEvent && m_currentEventDungeon != null)
        {
            igcReward = m_currentEventDungeon.igcReward;
        }
        return igcReward + SingletonComponent<BattleManager>.Instance.m_dodoboIgcBattle;
    }

    public bool IsFromDungeon
    {
        get { return m_isFromDungeon; }
        set { m_isFromDungeon = value; }
    }

    /// <summary>
    /// False when there is no equipped weapon or no current dungeon. Otherwise it combines the two
    /// element checks below, using CurrentDungeon even while an event is in play.
    /// </summary>
    public bool IsPlayerWeaponGoodElementForCurrentDungeon
    {
        get
        {
            PlayerDataManager pdMgr = SingletonComponent<PlayerDataManager>.Instance;
            Equipment.Data weaponData = null;
            if (null != pdMgr)
            {
                PlayerData pData = pdMgr.GetPlayerData();
                if (pData != null)
                {
                    weaponData = pData.GetEquipmentData(Equipment.Part.Weapon);
                }
            }

            DungeonDbStruct currentDungeon = CurrentDungeon;

            if (weaponData == null || currentDungeon == null)
            {
                return false;
            }

            Element.Type playerWeaponElement = weaponData.element;
            Element.Type dungeonElement = currentDungeon.element;

            // A side counts as strong when GetWeakElement of its element returns the other side's
            // element.
            bool dungeonStrongAgainstWeapon = Element.GetWeakElement(dungeonElement) == playerWeaponElement;
            bool weaponStrongAgainstDungeon = Element.GetWeakElement(playerWeaponElement) == dungeonElement;

            // The result is false only when the dungeon is strong against the weapon and the
            // weapon is not strong back; a mutual or neutral pairing returns true.
            return (!dungeonStrongAgainstWeapon) || weaponStrongAgainstDungeon;
        }
    }

    /// <summary>
    /// True when the weapon's BaseLevel is at least the dungeon's MIN column, so a dungeon MIN of
    /// 10 accepts BaseLevel 10 or more. It is false without a weapon or a current dungeon.
    /// </summary>
    public bool IsPlayerWeaponGoodLevelForCurrentDungeon
    {
        get
        {
            PlayerDataManager pdMgr = SingletonComponent<PlayerDataManager>.Instance;
            Equipment.Data weaponData = null;
            if (null != pdMgr)
            {
                PlayerData pData = pdMgr.GetPlayerData();
                if (pData != null)
                {
                    weaponData = pData.GetEquipmentData(Equipment.Part.Weapon);
                }
            }

            DungeonDbStruct currentDungeon = CurrentDungeon;

            if (weaponData == null || currentDungeon == null)
            {
                return false;
            }

            return weaponData.itemDetails.BaseLevel >= currentDungeon.min;
        }
    }

    /// <summary>
    /// Scales the current battle's monster rewardExperience by the player's level against the
    /// monster's level. It returns 0 for repeated tutorial battles, missing managers or data, a
    /// counter past the battle list, or unknown monster ids.
    /// </summary>
    public int GetXPReward()
    {
        int xpReward = 0;
        if (SingletonComponent<BattleManager>.Instance != null && SingletonComponent<BattleManager>.Instance.IsRepeatedTutorialBattle)
        {
            return xpReward;
        }
        PlayerDataManager pDataMgr = SingletonComponent<PlayerDataManager>.Instance;
        if (pDataMgr == null)
        {
            return xpReward;
        }

        PlayerData data = pDataMgr.GetPlayerData();
        if (data == null)
        {
            return xpReward;
        }

        if (m_battles == null || m_battleCounter >= m_battles.Count)
        {
            return xpReward;
        }

        int level = data.Level;
        // Uses the monster of the battle in play, so call this before IncreaseBattleCounter moves
        // on.
        string monsterId = m_battles[m_battleCounter].monsterId;
        DbPlayerDataStruct monsterDBData = pDataMgr.GetMonsterDbData(monsterId);
        if (monsterDBData == null)
        {
            Dbg.Log("No current Monster found : " + monsterId);
            return xpReward;
        }

        int baseXP = monsterDBData.rewardExperience;
        int monsterLvl = monsterDBData.level;
        // Positive when the player outlevels the monster. Each level of difference shifts the
        // reward by 10% of base XP.
        float levelDiff = (level - monsterLvl);

        float XPRatio = 0.1f;

        // Example: player 12 against monster 9 with base 100 gives diff 3 and percent 0.3, so 30
        // XP is lost and the reward is 70. A diff of 10 or more leaves the reward at 0.
        if (levelDiff >= 0)
        {
            if (levelDiff < 10)
            {
                float XPPercent = levelDiff * XPRatio;		//Xp lost is a percent of base xp 

                Dbg.Log(" ************** FLOATS ************* : levelDiff*ratio " + levelDiff + "x" + XPRatio + " = " + XPPercent);

                int XPLost = (int)(XPPercent * baseXP);
                xpReward = baseXP - XPLost;
            }
            else
            {
                Dbg.Log("your level difference is too high no xp will be added.");
            }
        }
        else
        {
            // Example: player 5 against monster 12 gives diff -7, which is capped at 5. That is a
            // +50% bonus, so base 100 becomes 150.
            float absDiff = Mathf.Abs(levelDiff);
            if (absDiff >= 5f)
            {
                absDiff = 5f;
            }

            float XPPercent = absDiff * XPRatio;
            Dbg.Log(" ************** FLOATS ************* : absDiff*ratio " + absDiff + "x" + XPRatio + " = " + XPPercent);

            int XPGain = (int)(XPPercent * baseXP);
            xpReward = baseXP + XPGain;
        }

        // Keeps the reward at zero or above, whatever the monster's rewardExperience holds.
        if (xpReward < 0)
        {
            xpReward = 0;
        }

        Dbg.Log("XP Reward : " + xpReward);

        return xpReward;
    }

    /// <summary>
    /// Chest of the battle in play, or NONE when the counter is past the end of the battle list.
    /// </summary>
    public ItemEnum.Chest GetTreasureReward()
    {
        if (m_battles == null || m_battleCounter >= m_battles.Count)
        {
            return ItemEnum.Chest.NONE;
        }

        ItemEnum.Chest treasureReward = m_battles[m_battleCounter].itemChest;
        Dbg.Log("Chest Reward : " + treasureReward);

        return treasureReward;
    }

    /// <summary>
    /// Chests of all battles in play order, with NONE entries left out. A run of 5 battles where
    /// chests sit on battles 1 and 4 gives a list of 2.
    /// </summary>
    public List<ItemEnum.Chest> GetTreasureList()
    {
        List<ItemEnum.Chest> treasureList = new List<ItemEnum.Chest>();
        for (int i = 0; i < m_battles.Count; i++)
        {
            if (m_battles[i].itemChest != ItemEnum.Chest.NONE)
            {
                treasureList.Add(m_battles[i].itemChest);
            }
        }
        return treasureList;
    }

    /// <summary>
    /// Stays true after a completed run until ResetDungeonCompleteFlag is called.
    /// </summary>
    public bool HasDungeonComplete()
    {
        return m_hasDungeonComplete;
    }

    public bool ShowDungeonResultScreen()
    {
        return m_showDungeonResult;
    }

    /// <summary>
    /// EndDungeon sets this to true; the result screen flow is expected to turn it off.
    /// </summary>
    public void SetShowDungeonResultScreen(bool doShow)
    {
        m_showDungeonResult = doShow;
    }

    public bool HasLevelUp()
    {
        return m_hasLevelUp;
    }

    public bool HasCityUnlocked()
    {
        return m_cityUnlocked;
    }

    public bool HasDungeonUnlocked()
    {
        return m_dungeonUnlocked;
    }

    public bool HasEventCategoryUnlocked()
    {
        return m_eventCategoryUnlocked;
    }

    public bool HasDungeonEventUnlocked()
    {
        return m_dungeonEventUnlocked;
    }

    public bool HasPetEventUnlocked()
    {
        return m_petEventUnlocked;
    }

    /// <summary>
    /// Each reset clears one result-screen flag so the matching popup is not shown again on the
    /// next check.
    /// </summary>
    public void ResetDungeonCompleteFlag()
    {
        m_hasDungeonComplete = false;
    }

    public void ResetLevelUpFlag()
    {
        m_hasLevelUp = false;
    }

    public int GetGainedXP()
    {
        return m_expGained;
    }

    public int GetInGameGained()
    {
        return m_ingameGained;
    }

    public void ResetCityUnlockedFlag()
    {
        m_cityUnlocked = false;
    }

    public void ResetDungeonUnlockedFlag()
    {
        m_dungeonUnlocked = false;
    }

    public void ResetDungeonEventUnlockedFlag()
    {
        m_dungeonEventUnlocked = false;
    }

    public void ResetEventCategoryUnlockedFlag()
    {
        m_eventCategoryUnlocked = false;
    }

    public void ResetPetEventUnlockedFlag()
    {
        m_petEventUnlocked = false;
    }

    /// <summary>
    /// Replaced by a new list from each successful end reply and emptied when the end request
    /// fails.
    /// </summary>
    private List<ServerInventoryItem> m_chestRewards = new List<ServerInventoryItem>();
    public List<ServerInventoryItem> ChestRewards { get { return m_chestRewards; } }

    /// <summary>
    /// Setting this does not touch the stacks or the battle list. StartDungeonOnline reads it when
    /// the next run begins.
    /// </summary>
    public DungeonDbStruct CurrentDungeon
    {
        get { return m_currentDungeon; }
        set { m_currentDungeon = value; }
    }

    public DungeonDbStruct NextDungeon
    {
        get { return m_nextDungeon; }
        set { m_nextDungeon = value; }
    }

    public CityDbStruct CurrentCity
    {
        get { return m_currentCity; }
        set { m_currentCity = value; }
    }

    public DungeonEventStruct CurrentDungeonEvent
    {
        get { return m_currentEventDungeon; }
        set { m_currentEventDungeon = value; }
    }
    public DungeonEventStruct NextDungeonEvent
    {
        get { return m_nextEventDungeon; }
        set { m_nextEventDungeon = value; }
    }

    /// <summary>
    /// True for event runs, judged only by BattleType.
    /// </summary>
    public bool IsPlayingEventDungeon
    {
        get { return m_type == Battle.Type.DungeonEvent; }
    }

    public int CurrentEventDifficulty
    {
        get { return m_currentEventDifficulty; }
        set { m_currentEventDifficulty = value; }
    }

    public DungeonDbStruct LatestUnlockedDungeon
    {
        get { return m_latestUnlockedDungeon; }
    }

    /// <summary>
    /// Matches by reference against the static row, so a struct built elsewhere with the same id is
    /// not found. Returns -1 when the dungeon is not unlocked.
    /// </summary>
    public int FindDungeonInStack(DungeonDbStruct p_dungeon)
    {
        for (int i = 0; i < m_dungeonStack.Count; ++i)
        {
            if (m_dungeonStack[i].dungeon == p_dungeon)
                return i;
        }
        return -1;
    }

    /// <summary>
    /// Counts unlocked dungeons that are neither visited nor cleared. A visited but uncleared one
    /// does not count.
    /// </summary>
    public int GetNumOfNewDungeon()
    {
        int newDungeonCount = 0;
        foreach (var item in m_dungeonStack)
        {
            if (!item.visited && !item.cleared)
            {
                newDungeonCount++;
            }
        }
        return newDungeonCount;
    }

    public bool IsDungeonUnlocked(DungeonDbStruct p_dungeon)
    {
        return FindDungeonInStack(p_dungeon) != -1;
    }

    /// <summary>
    /// Linear search of the static table by id. Returns null for unknown ids.
    /// </summary>
    public DungeonDbStruct GetDungeonData(string p_id)
    {
        foreach (DungeonDbStruct dungeon in m_dungeonsDb)
        {
            DungeonDbStruct d = dungeon;
            if (d.id == p_id)
                return d;
        }
        return null;
    }

    /// <summary>
    /// Returns the live list, so changes made by callers change the manager's table.
    /// </summary>
    public List<DungeonDbStruct> GetAllDungeonData()
    {
        return m_dungeonsDb;
    }

    /// <summary>
    /// Filters the static table by CITY_ID and keeps table order. An unknown city gives an empty
    /// list.
    /// </summary>
    public List<DungeonDbStruct> GetAllDungeonDataOfCity(string p_id)
    {
        List<DungeonDbStruct> dungeonForThisCity = new List<DungeonDbStruct>();

        for (int i = 0; i < m_dungeonsDb.Count; i++)
        {
            if (m_dungeonsDb[i].cityRef == p_id)
            {
                dungeonForThisCity.Add(m_dungeonsDb[i]);
            }
        }
        return dungeonForThisCity;
    }

    /// <summary>
    /// Builds the city's unlocked dungeons in reverse stack order. It also picks m_currentDungeon
    /// when that is null. p_city must not be null.
    /// </summary>
    public List<DungeonManager.DungeonStruct> GetAllUnlockedDungeonsOfCity(CityDbStruct p_city)
    {
        List<DungeonManager.DungeonStruct> unlockedDungeons = new List<DungeonManager.DungeonStruct>();

        for (int index = 0; index < m_dungeonStack.Count; ++index)
        {
            if (m_dungeonStack[index].dungeon.cityRef == p_city.id)
            {
                DungeonManager.DungeonStruct currDungeon = m_dungeonStack[index];

                if (m_currentDungeon == null)
                {
                    // This reduces to not visited or not cleared. The first such record in stack
                    // order, which runs newest first, becomes the current dungeon.
                    if (!currDungeon.visited || (!currDungeon.cleared && currDungeon.visited))
                    {
                        m_currentDungeon = currDungeon.dungeon;
                    }
                }

                // Inserting at 0 reverses the stack. With stack [C, B, A], where A was added
                // first, the result is [A, B, C].
                unlockedDungeons.Insert(0, currDungeon);
            }
        }
        return unlockedDungeons;
    }

    public CityDbStruct GetCityData(string p_id)
    {
        foreach (CityDbStruct city in m_citiesDb)
        {
            CityDbStruct c = city;
            if (c.id == p_id)
                return c;
        }
        return null;
    }

    /// <summary>
    /// Returns the row after the given city in table order. Returns null when the id is the last
    /// row or is absent.
    /// </summary>
    public CityDbStruct GetAdjacentCityData(string p_id)
    {
        bool retreive = false;
        foreach (CityDbStruct city in m_citiesDb)
        {
            CityDbStruct c = city;

            if (retreive)
                return c;

            if (c.id == p_id)
            {
                retreive = true;
            }
        }
        return null;
    }

    public List<CityDbStruct> GetAllCityData()
    {
        return m_citiesDb;
    }

    /// <summary>
    /// Returns the unlocked cities reversed from stack order. It fills m_currentCity when that is
    /// null and refreshes every city's status as it goes.
    /// </summary>
    public List<DungeonManager.CityStruct> GetAllUnlockedCities()
    {
        List<DungeonManager.CityStruct> unlockedCities = new List<DungeonManager.CityStruct>();

        for (int i = 0; i < m_citiesStack.Count; ++i)
        {
            DungeonManager.CityStruct currCity = m_citiesStack[i];

            if (m_currentCity == null)
            {
                // This test uses the city's flags from before UpdateCityStatus recomputes them on
                // the next line.
                if (!currCity.visited || (!currCity.cleared && currCity.visited))
                {
                    m_currentCity = currCity.city;
                }
            }

            unlockedCities.Insert(0, currCity);
            // Calls GetAllUnlockedDungeonsOfCity, which can also set m_currentDungeon as a side
            // effect.
            UpdateCityStatus(currCity);
        }
        return unlockedCities;
    }

    /// <summary>
    /// A city ends up cleared only if every unlocked dungeon is cleared, and visited only if every
    /// one is visited. With no unlocked dungeons both flags become true.
    /// </summary>
    public void UpdateCityStatus(DungeonManager.CityStruct p_city)
    {
        List<DungeonManager.DungeonStruct> unlockedDungeons = GetAllUnlockedDungeonsOfCity(p_city.city);
        p_city.cleared = true;
        p_city.visited = true;
        foreach (var item in unlockedDungeons)
        {
            p_city.cleared = p_city.cleared && item.cleared;
            if (!item.visited)
            {
                p_city.visited = false;
            }
        }
    }

    /// <summary>
    /// Returns the difficulty of the first entry of GetAllUnlockedDungeonsOfCity, which is the
    /// earliest record added to the stack. Returns 0 when the city has no unlocked dungeon.
    /// </summary>
    public int GetLatestActOfCity(CityDbStruct p_city)
    {
        List<DungeonManager.DungeonStruct> unlockedDungeons = GetAllUnlockedDungeonsOfCity(p_city);
        if (unlockedDungeons.Count < 1)
        {
            return 0;
        }
        return unlockedDungeons[0].dungeon.difficulty;
    }

    /// <summary>
    /// Reference match against the static city row, with -1 for locked cities.
    /// </summary>
    public int FindCityInStack(CityDbStruct p_city)
    {
        for (int i = 0; i < m_citiesStack.Count; ++i)
        {
            if (m_citiesStack[i].city == p_city)
                return i;
        }
        return -1;
    }

    public bool IsCityUnlocked(CityDbStruct p_city)
    {
        return FindCityInStack(p_city) != -1;
    }

    /// <summary>
    /// Linear search by id. Returns null with a warning when the id is absent.
    /// </summary>
    public DungeonEventStruct FindDungeonEvent(string p_szDungeonID)
    {
        if (m_dungeonEvents == null)
        {
            Dbg.LogError("m_dungeonEvents is null, Dungeon not found : " + p_szDungeonID);
            return null;
        }

        foreach (DungeonEventStruct dungeonEvent in m_dungeonEvents)
        {
            if (dungeonEvent.id == p_szDungeonID)
                return dungeonEvent;
        }
        Dbg.LogWarn("Dungeon not found : " + p_szDungeonID);
        return null;
    }
    public List<DungeonEventStruct> AllDungeonEvents
    {
        get
        {
            return m_dungeonEvents;
        }
    }

    /// <summary>
    /// Starts a story run. It clears the previous run's state and prefs, then sends DungeonStart
    /// for CurrentDungeon with mode "story" and the session id. The reply goes to
    /// InternalStartDungeonSuccess or InternalStartDungeonFail, which call the stored callbacks.
    /// </summary>
    public void StartDungeonOnline(Services.ServiceHandle.ServiceCompleteCallback p_success, Services.ServiceHandle.ServiceErrorCallback p_fail)
    {
        m_type = Battle.Type.Dungeon;

        //Prepare for dungeon end
        m_hasLevelUp = false;

        m_startDungeonSuccessCb = p_success;
        m_startDungeonFailCb = p_fail;

        // The counter, dodobo currency and battle list are wiped before the request, so a start
        // that fails leaves no battles from the previous run.
        ResetBattleCounter();
        ResetDodoboCurrency();
        m_battles.Clear();
        ClearDungeonPrefs();

        DungeonDbStruct dungeon = CurrentDungeon;

        // The branch runs when the assert reports a failed condition. The caller's fail callback
        // gets a null handle, and no request is sent.
        if (Dbg.Assert(dungeon != null, "Current Dungeon is null"))
        {
            if (p_fail != null)
            {
                p_fail(null, "The CurrentDungeon is null");
            }
            return;
        }

        // Cleared so IsSendingDungeonEnd reads false for the new run until EndDungeon is called.
        isSendingDungeonEnd = false;
        SingletonComponent<Services>.Instance.DungeonStart(
            SingletonComponent<Services>.Instance.ValladorId,
            SingletonComponent<Services>.Instance.DeviceId,
            dungeon.id,
            "story",
            m_sessionRequestID.ToString(),
            null,
            new Services.ServiceHandle.ServiceCompleteCallback(InternalStartDungeonSuccess),
            new Services.ServiceHandle.ServiceErrorCallback(InternalStartDungeonFail)
            );
    }

    /// <summary>
    /// Flips a coin between Dodobo and Bobodo, queries Metal monsters at the current dungeon's
    /// difficulty, and returns the first id of that species. Returns null when the query is empty
    /// or has no such species. CurrentDungeon must not be null.
    /// </summary>
    private string GetDodoboNameForBattle()
    {
        MonsterSpecies monsterSpecies = MonsterSpecies.Unknown;
        if (UnityEngine.Random.Range(0, 2) == 0)
        {
            monsterSpecies = MonsterSpecies.Dodobo;
        }
        else
        {
            monsterSpecies = MonsterSpecies.Bobodo;
        }

        DungeonDbStruct dungeon = CurrentDungeon;
        string monsterID = "none";
        PlayerDataManager pMgr = SingletonComponent<PlayerDataManager>.Instance;
        ArrayList queryList = new ArrayList(); // this call allocates a lot....
        pMgr.QueryMonsters(queryList, dungeon.difficulty, Element.Type.Metal);
        if (queryList.Count == 0)
        {
            return null;
        }
        foreach (DbPlayerDataStruct item in queryList)
        {
            if (item.species == monsterSpecies)
            {
                monsterID = item.id;
                break;
            }
        }

        if (monsterID == "none")
        {
            return null;
        }
        return monsterID;
    }

    /// <summary>
    /// Resets the per-run "Ms:" prefs that EndDungeon later reads back, so scores from an earlier
    /// run are not counted again.
    /// </summary>
    public void ClearDungeonPrefs()
    {
        PlayerPrefs.SetFloat("Ms:PlayerRetryHp", 0f);
        PlayerPrefs.SetFloat("Ms:ItemProgress", 0f);
        PlayerPrefs.SetString("Ms:Rankings", string.Empty);
        PlayerPrefs.SetString("Ms:Medals", string.Empty);
        PlayerPrefs.SetString("Ms:BattleScores", string.Empty);
    }

    /// <summary>
    /// Starts an event run. The request reads the id, battle count and tutorial flag from
    /// CurrentDungeonEvent and the difficulty from CurrentEventDifficulty, not from the optional
    /// parameters. The battle counter and list are reset only when InitBattle runs on the reply.
    /// </summary>
    public void StartDungeonEventOnline(Services.ServiceHandle.ServiceCompleteCallback p_success, Services.ServiceHandle.ServiceErrorCallback p_fail, int p_difficulty = 0, string p_eventId = "", int p_battleCount = 1, bool p_isTutorial = false)
    {
        m_type = Battle.Type.DungeonEvent;

        //Prepare for dungeon end
        m_hasLevelUp = false;

        m_startDungeonSuccessCb = p_success;
        m_startDungeonFailCb = p_fail;

        ClearDungeonPrefs();

        // m_battles will be filled later, when server replies the offline battle pool.

        isSendingDungeonEnd = false;
        SingletonComponent<Services>.Instance.DungeonEventStart(
            SingletonComponent<Services>.Instance.ValladorId,
            SingletonComponent<Services>.Instance.DeviceId,
            CurrentDungeonEvent.id,
            CurrentDungeonEvent.battleCount,
            m_sessionRequestID.ToString(),
            CurrentEventDifficulty,
            CurrentDungeonEvent.type == EventEnum.Type.Tutorial,
            new Services.ServiceHandle.ServiceCompleteCallback(InternalStartDungeonEventSuccess),
            new Services.ServiceHandle.ServiceErrorCallback(InternalStartDungeonEventFail)
        );
    }

    /// <summary>
    /// True from EndDungeon until the next start. Nothing here sets it back on the end reply.
    /// </summary>
    bool isSendingDungeonEnd = false;
    public bool IsSendingDungeonEnd { get { return isSendingDungeonEnd; } }

    /// <summary>
    /// Reports the run to the server. The run counts as completed only for a win on the last battle
    /// (IsLastBattle). The method derives the defeated count and the lowest battle medal from the
    /// Ms:BattleScores pref, then sends DungeonEnd with the run key, score, assisting ally and
    /// session id.
    /// </summary>
    public void EndDungeon(bool p_win, Services.ServiceHandle.ServiceCompleteCallback p_success, Services.ServiceHandle.ServiceErrorCallback p_fail)
    {
        isSendingDungeonEnd = true;
        //Prepare Battle Ending callbacks
        m_endDungeonSuccessCb = p_success;
        m_endDungeonFailCb = p_fail;

        //Prepare DungeonResultWindow with var
        m_hasDungeonComplete = p_win && IsLastBattle();

        SetShowDungeonResultScreen(true);

        string battleScoreString = PlayerPrefs.GetString("Ms:BattleScores", string.Empty).ToString();
        // The pref is expected to hold one score per battle, each followed by '|'. "3|2|4|" splits
        // into 4 parts, so 3 monsters count as defeated.
        NumOfMonsterDefeated = battleScoreString.Split(new char[] { '|' }).Length - 1;
        
        float dungeonMedal = 0f;
        string[] battleScores = battleScoreString.Split(new char[] { '|' });
        // A loss wipes the Ms:Medals pref and sends medal 0. A single part, meaning no separator,
        // also leaves the medal at 0.
        if (m_hasDungeonComplete == false)
        {
            PlayerPrefs.SetString("Ms:Medals", String.Empty);
        }
        else if (battleScores.Length > 1)
        {
            // Start from the first battle's score; text that does not parse counts as 0.
            if (!float.TryParse(battleScores[0], out dungeonMedal))
            {
                dungeonMedal = 0f;
            }

            // Stops before the last part, which is the empty text after the trailing '|'. For
            // "3|2|4|" the lowest value, 2, is sent.
            for (int i = 1; i < battleScores.Length - 1; ++i)
            {
                float battleMedal = 0f;
                if (!float.TryParse(battleScores[i], out battleMedal))
                {
                    battleMedal = 0f;
                }
                if (battleMedal < dungeonMedal)
                {
                    dungeonMedal = battleMedal;
                }
            }

        }

        // The ally in slot 0, if any, is reported as the assisting friend; otherwise an empty id
        // is sent.
        string assistFriendValladorId = string.Empty;
        if (SingletonComponent<PlayerDataManager>.Instance != null)
        {
            PlayerData ally = SingletonComponent<PlayerDataManager>.Instance.GetAllyData(0);
            if (ally != null)
            {
                assistFriendValladorId = ally.m_userData.valladorId;
            }
        }
        // The LeaderboardManager total score is truncated to int and sent as the score string. A
        // loss sends 0 and zeroes the stored total.
        int playWeaponEleBuff = (int)SingletonComponent<LeaderboardManager>.Instance.m_TotalScore;
        if (m_hasDungeonComplete == false)
        {
            Dbg.Log("The player lose, set the battle score to 0");
            playWeaponEleBuff = 0;

            SingletonComponent<LeaderboardManager>.Instance.m_TotalScore = 0f;
        }
        Dbg.Log("[Info] The friend assisted the player, id: " + assistFriendValladorId);
        SingletonComponent<Services>.Instance.DungeonEnd(
            SingletonComponent<Services>.Instance.ValladorId,
            SingletonComponent<Services>.Instance.DeviceId,
            m_dungeonKey,
            m_hasDungeonComplete ? "completed" : "lose",
            NumOfMonsterDefeated,
            m_isKingBossDefeated,
            playWeaponEleBuff.ToString(),
            dungeonMedal.ToString(),
            assistFriendValladorId,
            m_dodoboIgcDungeon,
            m_sessionRequestID.ToString(),
            new Services.ServiceHandle.ServiceCompleteCallback(InternalEndDungeonSuccess),
            new Services.ServiceHandle.ServiceErrorCallback(InternalEndDungeonFail)
            );
    }

    #region Start Battle Private Hidden Implementation

    /// <summary>
    /// Caller callbacks for the pending start, shared by story and event starts. Each is nulled
    /// after use.
    /// </summary>
    private Services.ServiceHandle.ServiceCompleteCallback m_startDungeonSuccessCb = null;
    private Services.ServiceHandle.ServiceErrorCallback m_startDungeonFailCb = null;
    /// <summary>
    /// Handles a story start reply. It marks the dungeon visited in prefs, zeroes leaderboard
    /// totals and builds the battle list. It then inserts an optional king boss, picks the next
    /// loading tip, updates the stack flags and stores the run key before calling the caller.
    /// </summary>
    private void InternalStartDungeonSuccess(Services.ServiceHandle p_handle)
    {
        Dbg.LogWarn("Start Dungeon Success");

        ServerBattleDetails battleDetails = (ServerBattleDetails)p_handle.returnValue;
        // Persists the visited flag so LoadUnlockedDungeonsFromJson can restore it on later loads.
        PlayerPrefs.SetInt("dungeon_flag_visited_" + m_currentDungeon.id, 1);


        SingletonComponent<LeaderboardManager>.Instance.m_TotalScore = 0f;
        SingletonComponent<LeaderboardManager>.Instance.m_TotalMaxScore = 0f;

        // False means the server monsters could not fill the dungeon's battleCount. The caller
        // gets the fail callback and the success callback stays stored.
        bool res = InitBattle(battleDetails, false);
        if (!res)
        {
            if (m_startDungeonFailCb != null)
            {
                m_startDungeonFailCb(p_handle, "Could not initBattle with the Given Monsters.");
                m_startDungeonFailCb = null;
            }
            return;
        }

        // Copies the battle at kingBossInsertIndex and inserts the copy there with the king boss
        // id, shifting the original back by one. With 5 battles and index 4, the king boss becomes
        // battle 4 and the old battle 4 becomes 5. IsLastBattle and IncreaseBattleCounter still
        // use dungeon.battleCount, which IncreaseDungeonBattleCount raises.
        if (!string.IsNullOrEmpty(battleDetails.kingBossId))
        {
            // Get the last batter struct, use it with new boss id
            BattleStruct battleStruct = new BattleStruct(m_battles[battleDetails.kingBossInsertIndex]);
            battleStruct.monsterId = battleDetails.kingBossId;
            m_battles.Insert(battleDetails.kingBossInsertIndex, battleStruct);
            Dbg.Log(string.Format("[Info] Insert king boss: {0} to index: {1}", battleDetails.kingBossId, battleDetails.kingBossInsertIndex));
        }

        // the next tip category will be decided by the last battle of each type of monster, e.g.
        // if there are 2 bodobo battles in a story, the toturial would take the later one as result
        foreach (BattleStruct curBattle in m_battles)
        {
            // Only battles whose monster id contains BOSS, BODOBO or DODOBO can set the tip. Each
            // match overwrites NextTipCategory, and species outside the switch leave it unchanged.
            if (!curBattle.monsterId.Contains("BOSS") && !curBattle.monsterId.Contains("BODOBO") && !curBattle.monsterId.Contains("DODOBO"))
            {
                continue;
            }

            DbPlayerDataStruct result = SingletonComponent<PlayerDataManager>.Instance.GetMonsterDbData(curBattle.monsterId);
            if (result != null)
            {
                switch (result.species)
                {
                    case MonsterSpecies.LandDragon:
                        SingletonComponent<LoadingTipsManager>.Instance.NextTipCategory = "VAHAGN_TIP";
                        break;
                    case MonsterSpecies.Hydra:
                        SingletonComponent<LoadingTipsManager>.Instance.NextTipCategory = "SAHAPET_DJOUR_TIP";
                        break;
                    case MonsterSpecies.WingChicken:
                        SingletonComponent<LoadingTipsManager>.Instance.NextTipCategory = "NHANG_AGNI_TIP";
                        break;
                    case MonsterSpecies.StoneDragon:
                        SingletonComponent<LoadingTipsManager>.Instance.NextTipCategory = "ANAHIT_TIP";
                        break;
                    case MonsterSpecies.Bobodo:
                        SingletonComponent<LoadingTipsManager>.Instance.NextTipCategory = "BODOBO_TIP";
                        break;
                    case MonsterSpecies.Dodobo:
                        SingletonComponent<LoadingTipsManager>.Instance.NextTipCategory = "DODOBO_TIP";
                        break;
                    case MonsterSpecies.Wolf:
                        SingletonComponent<LoadingTipsManager>.Instance.NextTipCategory = "ARALEZ_TIP";
                        break;
                }
            }
        }

        // Precondition: the current dungeon and city must be in their stacks. A -1 index would
        // throw here.
        int dungeonStackIdx = FindDungeonInStack(m_currentDungeon);
        m_dungeonStack[dungeonStackIdx].visited = true;

        int cityStackIdx = FindCityInStack(m_currentCity);
        UpdateCityStatus(m_citiesStack[cityStackIdx]);
        // Also set inside InitBattle; the value is the same field of the same reply.
        m_dungeonKey = battleDetails.dungeon_key;

        if (m_startDungeonSuccessCb != null)
        {
            m_startDungeonSuccessCb(p_handle);
        }
        m_startDungeonSuccessCb = null;
    }

    /// <summary>
    /// Fills m_battles with one entry per battle of the story dungeon (false flag) or the event
    /// (true flag). Each entry gets its chest, its boss flag on the last index, and its monster id
    /// and element from the server list. Any failure clears the list and returns false.
    /// </summary>
    private bool InitBattle(ServerBattleDetails p_battleDetails, bool p_eventOrDungeon)
    {
        if (Dbg.Assert(p_battleDetails != null, "Server Battle Details are null!"))
        { return false; }
        List<string> monsters = p_battleDetails.monster_ids;
        if (Dbg.Assert(monsters != null, "No MonsterID from the server Battle Details!"))
        { return false; }

        if (SingletonComponent<PlayerDataManager>.Instance != null)
        {
            // Loads the server's monster rows first so GetMonsterDbData below can find them.
            SingletonComponent<PlayerDataManager>.Instance.LoadMonsterForDungeonEvents(monsters);
        }

        m_dungeonKey = p_battleDetails.dungeon_key;

        DungeonDbStruct currentDungeon = null;
        // DungeonEventStruct is assigned to a DungeonDbStruct variable, so the rest of the method
        // reads the same fields for both run kinds.
        if (p_eventOrDungeon)
        {
            currentDungeon = CurrentDungeonEvent;
        }
        else
        {
            currentDungeon = CurrentDungeon;
        }

        if (Dbg.Assert(currentDungeon != null, "Current Dungeon or Event is null!"))
        { return false; }

        // Counter, dodobo currency and list are reset only after the reply and dungeon checks
        // pass.
        ResetBattleCounter();
        ResetDodoboCurrency();
        m_battles.Clear();

        int battleIt = 0;
        BattleStruct battleStruct = null;
        //Fill battle structs
        for (battleIt = 0; battleIt < currentDungeon.battleCount; ++battleIt)
        {
            battleStruct = new BattleStruct();

            battleStruct.dungeonRef = currentDungeon.id;
            battleStruct.battleNumber = battleIt;
            battleStruct.playerLife = 0f;
            // Chests line up with battles by index. Battles past the end of chest_list and null
            // entries get NONE.
            if (battleIt < p_battleDetails.chest_list.Count)
            {
                try
                {
                    ChestDetails chestDetails = p_battleDetails.chest_list[battleIt];
                    if (chestDetails == null) // Sometime chest may be empty
                    {
                        battleStruct.itemChest = ItemEnum.Chest.NONE;
                    }
                    else
                    {
                        bool added = false;
                        // Resolves the chest item through InventoryManager, passing its id and
                        // tier. An unresolved item gives NONE.
                        ItemDetails tempItemDetails = SingletonComponent<InventoryManager>.Instance.GetOrCreate(chestDetails.item_id, out added, chestDetails.item_tier);
                        if (tempItemDetails != null)
                        {
                            battleStruct.itemChest = tempItemDetails.Chest;
                        }
                        else
                        {
                            battleStruct.itemChest = ItemEnum.Chest.NONE;
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failed chest lookup is only logged. The battle keeps the chest value it
                    // was created with, and the loop goes on.
                    Dbg.LogWarn("error: " + e.Message);
                }
            }
            else
            {
                battleStruct.itemChest = ItemEnum.Chest.NONE;
            }
            battleStruct.lootExp = 0;

            // Only the final index is flagged as boss. A king boss inserted later is a copy of
            // whichever battle sat at its index.
            battleStruct.isBoss = (battleIt == currentDungeon.battleCount - 1);

            // The server must send at least battleCount monster ids. With battleCount 5 and 4 ids,
            // index 4 fails the whole build.
            if (battleIt < 0 || battleIt >= monsters.Count)
            {
                Dbg.LogError("Monster Index not found : " + battleIt);
                m_battles.Clear();
                return false;
            }

            DbPlayerDataStruct monsterData = SingletonComponent<PlayerDataManager>.Instance.GetMonsterDbData(monsters[battleIt]);
            if (Dbg.Assert(monsterData != null, "MonsterData was not loaded from CSV : " + monsters[battleIt]))
            {
                m_battles.Clear();
                return false;
            }

            battleStruct.monsterElement = monsterData.element;
            battleStruct.monsterId = monsters[battleIt];

            Dbg.LogWarn("Monster " + battleIt + ": " + battleStruct.monsterId);

            m_battles.Add(battleStruct);
        }

        return true;
    }

    /// <summary>
    /// Handles an event start reply in the same way as the story version, but without prefs,
    /// leaderboard, king boss or tip handling. On success it marks the event visited, stores the
    /// run key and calls the caller.
    /// </summary>
    private void InternalStartDungeonEventSuccess(Services.ServiceHandle p_handle)
    {
        Dbg.LogWarn("Start DungeonEvent Success");

        ServerBattleDetails battleDetails = (ServerBattleDetails)p_handle.returnValue;

        // Reward ids are only logged here. InitBattle resolves the chests.
        if (battleDetails != null)
        {
            foreach (ChestDetails item in battleDetails.chest_list)
            {
                if (item != null)
                {
                    Dbg.Log("The rewards for this event : " + item.item_id);
                }
            }
        }

        bool res = InitBattle(battleDetails, true);
        if (!res)
        {
            if (m_startDungeonFailCb != null)
            {
                m_startDungeonFailCb(p_handle, "Could not initBattle with the Given Monsters.");
                m_startDungeonFailCb = null;
            }
            return;
        }

        if (m_currentEventDungeon != null)
        {
            m_currentEventDungeon.visited = true;
        }

        m_dungeonKey = battleDetails.dungeon_key;
        if (m_startDungeonSuccessCb != null)
        {
            m_startDungeonSuccessCb(p_handle);
        }
        m_startDungeonSuccessCb = null;
    }

    /// <summary>
    /// Both start-failure handlers first sync stamina or shield from the error payload, then
    /// forward the error to the caller and drop the stored fail callback.
    /// </summary>
    private void InternalStartDungeonFail(Services.ServiceHandle p_handle, string p_error)
    {
        Dbg.LogError("Start Dungeon Fail:" + p_error);
        HandleStaminaShieldException(p_handle);
        
        if (m_startDungeonFailCb != null)
        {
            m_startDungeonFailCb(p_handle, p_error);
        }
        m_startDungeonFailCb = null;
    }

    private void InternalStartDungeonEventFail(Services.ServiceHandle p_handle, string p_error)
    {
        Dbg.LogError("Start Dungeon Event Fail:" + p_error);
        HandleStaminaShieldException(p_handle);
        
        if (m_startDungeonFailCb != null)
        {
            m_startDungeonFailCb(p_handle, p_error);
        }
        m_startDungeonFailCb = null;
    }

    /// <summary>
    /// For not-enough-stamina or not-enough-shield replies, copies the server's current value,
    /// clamped to the player's max, and the next refill time into local player data. Fields missing
    /// from the payload fall back to local values or to the shield reset setting.
    /// </summary>
    private void HandleStaminaShieldException(Services.ServiceHandle p_handle)
    {

        ServiceResponseCodes p_codes = (ServiceResponseCodes)p_handle.nReturnCode;
        switch (p_codes)
        {
            case ServiceResponseCodes.EXCEPTION_DUNGEON_NOT_ENOUGH_STAMINA:
                if (p_handle.returnJson != null && p_handle.returnJson.HasField("data"))
                {
                    JSONObject data = p_handle.returnJson.GetField("data");
                    if (data != null)
                    {
                        // The stamina branch also falls back to shields_reset_time. Its interval
                        // value is only logged.
                        long intervalIncrement = GLOBAL.GAME_SETTINGS.shields_reset_time;
                        long nextIncrement = GLOBAL.GAME_SETTINGS.shields_reset_time;
                        int currentStamina = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData().m_userData.stamina;
                        if (data.HasField("interval_increment"))
                        {
                            // JSONObject keeps numbers in the float n, so the casts truncate any
                            // fraction.
                            intervalIncrement = (long) data["interval_increment"].n;
                        }
                        if (data.HasField("current_stamina"))
                        {
                            currentStamina = (int) data["current_stamina"].n;
                        }
                        if (data.HasField("next_increment"))
                        {
                            nextIncrement = (long) data["next_increment"].n;
                        }

                        Dbg.Log("new stamina values from server are - Interval_increment: "+intervalIncrement+" current_stamina: "+currentStamina + " next_increment: "+nextIncrement);

                        PlayerDataManager pMngr = SingletonComponent<PlayerDataManager>.Instance;
                        if (null != pMngr)
                        {
                            PlayerData playerData = pMngr.GetPlayerData();
                            // The clamp keeps the local value at or below max; a server value of
                            // 12 with max 10 stores 10.
                            playerData.m_userData.stamina = (currentStamina > playerData.m_userData.maxStamina ? playerData.m_userData.maxStamina : currentStamina);
                            playerData.m_userData.timeNextStamina = nextIncrement;
                        }

                    }
                }
                break;
            case ServiceResponseCodes.EXCEPTION_DUNGEON_NOT_ENOUGH_SHIELD:
                if (p_handle.returnJson != null && p_handle.returnJson.HasField("data"))
                {
                    JSONObject data = p_handle.returnJson.GetField("data");
                    if (data != null)
                    {
                        long intervalIncrement = GLOBAL.GAME_SETTINGS.shields_reset_time;
                        long nextIncrement = GLOBAL.GAME_SETTINGS.shields_reset_time;
                        int currentShield = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData().m_userData.shield;
                        if (data.HasField("interval_increment"))
                        {
                            intervalIncrement = (long) data["interval_increment"].n;
                        }
                        if (data.HasField("current_shields"))
                        {
                            currentShield = (int) data["current_shields"].n;
                        }
                        if (data.HasField("next_increment"))
                        {
                            nextIncrement = (long) data["next_increment"].n;
                        }

                        Dbg.Log("new shield values from server are - Interval_increment: " + intervalIncrement + " current_stamina: " + currentShield + " next_increment: " + nextIncrement);
                        // Only the shield branch writes the server interval back into the global
                        // reset time.
                        GLOBAL.GAME_SETTINGS.shields_reset_time = (int)intervalIncrement;

                        PlayerDataManager pMngr = SingletonComponent<PlayerDataManager>.Instance;
                        if (null != pMngr)
                        {
                            PlayerData playerData = pMngr.GetPlayerData();
                            playerData.m_userData.shield = (currentShield > playerData.m_userData.maxShield ? playerData.m_userData.maxShield : currentShield);
                            playerData.m_userData.timeNextShield = nextIncrement;
                        }
                    }
                }
                break;
        }
    }

    #endregion

    #region End Battle Private Hidden Implementation

    private Services.ServiceHandle.ServiceCompleteCallback m_endDungeonSuccessCb = null;
    private Services.ServiceHandle.ServiceErrorCallback m_endDungeonFailCb = null;

    /// <summary>
    /// Applies a successful end reply. It snapshots the old player data, applies the server
    /// character and stores XP, currency and rewards for the result screen. It then reloads
    /// unlocked cities and events, updates leaderboard fields and calls the caller before copying
    /// the character into player data.
    /// </summary>
    private void InternalEndDungeonSuccess(Services.ServiceHandle p_handle)
    {


        Dbg.LogWarn("End Dungeon Success");

        ServerBattleEndDetails battleDetails = (ServerBattleEndDetails)p_handle.returnValue;
        // The run key is spent, so it is emptied before anything else reads it.
        m_dungeonKey = string.Empty;

        PlayerData currentData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        // The snapshot is taken before SetAccountDetails, so GetOriginalStats returns the stats
        // from before this reply.
        m_oldData = new PlayerData(currentData);
        currentData.SetAccountDetails(battleDetails.character);

        m_originalExp = currentData.m_userData.currentXp;
        m_chestRewards = new List<ServerInventoryItem>(battleDetails.rewarded_items.Values);
        // check is there any leveling up while gaining xp
        m_hasLevelUp = battleDetails.character.level != currentData.Level;
        Dbg.Log("debug, battleDetails.character.level : " + battleDetails.character.level);
        Dbg.Log("debug, m_hasLevelUp: " + m_hasLevelUp);
        Dbg.Log("debug, battleDetails.character.exp : " + battleDetails.character.exp);
        Dbg.Log("debug, data.m_userData.currentXp : " + currentData.m_userData.currentXp);
        Dbg.Log("debug, data.m_targetXp(next level xp) : " + currentData.m_targetXp);
        Dbg.Log("debug, data.m_previousTargetXp : " + currentData.m_previousTargetXp);

        Dbg.Log("debug-levelup, level: " + currentData.m_level.ToString() + "->" + battleDetails.character.level.ToString());
        Dbg.Log("debug-levelup, agility: " + currentData.m_agility.ToString() + "->" + battleDetails.character.agility.ToString());
        Dbg.Log("debug-levelup, constitution: " + currentData.m_constitution.ToString() + "->" + battleDetails.character.constitution.ToString());
        Dbg.Log("debug-levelup, strength: " + currentData.m_strength.ToString() + "->" + battleDetails.character.strength.ToString());
        Dbg.Log("debug-levelup, stamina: " + currentData.m_userData.maxStamina.ToString() + "->" + battleDetails.character.max_stamina.ToString());

        // calc total gained XP after level calculation
        m_expGained = battleDetails.GainedXp;
        Dbg.Log("debug, m_expGained: " + m_expGained);


        // Server total minus the local total, read before ToPlayerData copies the character
        // further down. A server value of 1500 against a local 1200 gives 300.
        m_ingameGained = (int)battleDetails.character.currencies.ingame - currentData.m_userData.inGameCurrency;

        //current score before unlocking a city or a new dungeon
        m_dungeonCompScore = SingletonComponent<LeaderboardManager>.Instance.CalculateDungeonScore(SingletonComponent<PlayerDataManager>.Instance.GetPlayerData().Level);

        // Reloading with the reply's JSON adds any newly unlocked cities and dungeons and rebuilds
        // the event list.
        LoadUnlockedCitiesFromJson(battleDetails.unlockedCitiesJson);
        LoadEventDungeonsFromJson(battleDetails.eligibleEvents);

        SingletonComponent<SocialManager>.Instance.SaveGiftSenders(battleDetails.giftSenders);

        // update the score and rank 
        if (SingletonComponent<LeaderboardManager>.Instance != null && SingletonComponent<LeaderboardManager>.Instance.m_player != null)
        {
            SingletonComponent<LeaderboardManager>.Instance.m_player.Score = battleDetails.character.battleScore;
            SingletonComponent<LeaderboardManager>.Instance.m_player.Rank = battleDetails.character.leaderboardRank;
            SingletonComponent<LeaderboardManager>.Instance.m_player.CharaName = battleDetails.character.name;
        }

        // The caller's callback runs before ToPlayerData and ComputeFinalValues below.
        if (m_endDungeonSuccessCb != null)
        {
            m_endDungeonSuccessCb(p_handle);
        }
        m_endDungeonSuccessCb = null;

        battleDetails.character.ToPlayerData(ref currentData);
        currentData.ComputeFinalValues();

        if (SingletonComponent<GameManager>.Instance != null)
        {
            SingletonComponent<GameManager>.Instance.StartStaminaTimer();
        }
    }

    public PlayerData m_oldData = null;

    /// <summary>
    /// On failure the chest rewards are emptied so the result screen shows none, and the caller
    /// gets the error.
    /// </summary>
    private void InternalEndDungeonFail(Services.ServiceHandle p_handle, string p_error)
    {
        Dbg.LogError("End Dungeon Fail:" + p_error);

        m_chestRewards.Clear();

        if (m_endDungeonFailCb != null)
        {
            m_endDungeonFailCb(p_handle, p_error);
        }
        m_endDungeonFailCb = null;
    }

    public PlayerData GetOriginalStats()
    {
        return m_oldData;
    }
    #endregion

    /// <summary>
    /// No bounds check; an empty battle list throws here.
    /// </summary>
    public BattleStruct GetCurrentBattle()
    {
        return m_battles[m_battleCounter];
    }

    public BattleStruct GetBattleData(int p_battleNumber)
    {
        return m_battles[p_battleNumber];
    }

    public int GetBattleCount()
    {
        return m_battles.Count;
    }

    public int GetCurrentBattleCounter()
    {
        return m_battleCounter;
    }

    /// <summary>
    /// Moves to the next battle but never past the last one. With battleCount 3 the counter goes 0,
    /// 1, 2, 2.
    /// </summary>
    public void IncreaseBattleCounter()
    {
        DungeonDbStruct dungeon = CurrentDungeon;
        if (m_type == Battle.Type.DungeonEvent)
        {
            dungeon = CurrentDungeonEvent;
        }

        m_battleCounter++;
        if (m_battleCounter >= dungeon.battleCount)
        {
            m_battleCounter = dungeon.battleCount - 1;
        }
    }

    /// <summary>
    /// Raises the table's battleCount by one so the counter can reach a king boss inserted into
    /// m_battles. It changes the shared row, not a copy.
    /// </summary>
    public void IncreaseDungeonBattleCount()
    {
        DungeonDbStruct dungeon = CurrentDungeon;
        if (m_type == Battle.Type.DungeonEvent)
        {
            dungeon = CurrentDungeonEvent;
        }

        dungeon.battleCount++;
        Dbg.Log("[Info] Increse battle count because the king boss, count: " + dungeon.battleCount);
    }

    /// <summary>
    /// Compares against the table's battleCount, not m_battles.Count, so a king boss insert only
    /// counts once IncreaseDungeonBattleCount has run.
    /// </summary>
    public bool IsLastBattle()
    {
        DungeonDbStruct dungeon = CurrentDungeon;
        if (m_type == Battle.Type.DungeonEvent)
        {
            dungeon = CurrentDungeonEvent;
        }

        return m_battleCounter == dungeon.battleCount - 1;
    }

    public void ResetBattleCounter()
    {
        m_battleCounter = 0;
    }

    public void ResetDodoboCurrency()
    {
        m_dodoboIgcDungeon = 0;
    }

    /// <summary>
    /// Drops the current selections and counters. The tables, stacks, battle list and result flags
    /// are kept.
    /// </summary>
    public void Reset()
    {
        m_battleCounter = 0;
        m_currentDungeon = null;
        m_currentCity = null;
        m_currentEventDungeon = null;
        m_latestUnlockedDungeon = null;
        m_dodoboIgcDungeon = 0;
    }

    /// <summary>
    /// Adds the dungeon's city to the stack, or reuses its record, marks it new and raises the
    /// city-unlocked flag.
    /// </summary>
    protected void UnlockCity(DungeonDbStruct p_dungeon)
    {
        DungeonManager.CityStruct city = GetCityAddIfNotExists(p_dungeon.cityRef);
        city.visited = false;
        city.cleared = false;
        m_cityUnlocked = true;
    }

    /// <summary>
    /// Starts a two-stage refresh: GetUnlockedCities, then one GetUnlockedDungeons request per
    /// returned city. The success callback fires once every city reply has succeeded.
    /// </summary>
    public void RefreshDungeonProgression(AsyncCallback p_success, AsyncCallback p_fail)
    {
        m_successRefreshCb = p_success;
        m_failRefreshCb = p_fail;
        SingletonComponent<Services>.Instance.GetUnlockedCities(
                    SingletonComponent<Services>.Instance.ValladorId,
                    SingletonComponent<Services>.Instance.DeviceId,
                    new Services.ServiceHandle.ServiceCompleteCallback(OnGetUnlockedCitiesSuccess),
                    new Services.ServiceHandle.ServiceErrorCallback(OnGetUnlockedCitiesFail));
    }

    private void OnGetUnlockedCitiesSuccess(Services.ServiceHandle p_handle)
    {
        // Every returned city is added to the stack before any dungeon request is sent, so the
        // dungeon replies find their cities.
        List<string> cityIds = ((List<string>)p_handle.returnValue);
        foreach (var cityId in cityIds)
        {
            GetCityAddIfNotExists(cityId);
        }

        // With zero cities no dungeon request is sent and the success callback is not called.
        m_numberOfCitiesToRefresh = cityIds.Count;
        m_unlockedDungeonsSuccessCount = 0;

        foreach (var cityId in cityIds)
        {
            SingletonComponent<Services>.Instance.GetUnlockedDungeons(
                    SingletonComponent<Services>.Instance.ValladorId,
                    SingletonComponent<Services>.Instance.DeviceId,
                    cityId,
                    new Services.ServiceHandle.ServiceCompleteCallback(OnGetUnlockedDungeonsSuccess),
                    new Services.ServiceHandle.ServiceErrorCallback(OnGetUnlockedDungeonsFail));
        }
    }
    /// <summary>
    /// Example: dungeons of the city with limits 5, 3 and 8 give 3. A city with no dungeons gives
    /// 777.
    /// </summary>
    int GetMinimumLevel(string cityId){
        int currentLevel=777;
        foreach (DungeonDbStruct dungeon in m_dungeonsDb)
        {
            if(dungeon.cityRef==cityId)
            {
                if(dungeon.requiredLvl<currentLevel)
                {
                    currentLevel=dungeon.requiredLvl;
                }
            }
        }
        return currentLevel;
    }
    private void OnGetUnlockedCitiesFail(Services.ServiceHandle p_handle, string p_error)
    {
        if (m_failRefreshCb != null)
        {
            m_failRefreshCb(p_handle);
        }
    }

    /// <summary>
    /// Each reply merges one city's dungeons. The success callback fires when the count reaches the
    /// number of cities sent, then the count restarts.
    /// </summary>
    private void OnGetUnlockedDungeonsSuccess(Services.ServiceHandle p_handle)
    {
        LoadUnlockedDungeonsFromJson(((JSONObject)p_handle.returnValue));

        m_unlockedDungeonsSuccessCount++;
        if (m_unlockedDungeonsSuccessCount >= m_numberOfCitiesToRefresh)
        {
            m_unlockedDungeonsSuccessCount = 0;

            if (m_successRefreshCb != null)
            {
                m_successRefreshCb(p_handle);
            }
            m_successRefreshCb = null;
        }
    }

    /// <summary>
    /// Any city failure zeroes the count and hands the handle to the fail callback. Replies still
    /// pending can keep counting from zero.
    /// </summary>
    private void OnGetUnlockedDungeonsFail(Services.ServiceHandle p_handle, string p_error)
    {
        Dbg.LogWarn("Unable to GetUnlockedDungeons: " + ServiceCallUtils.GetErrorMessage(p_handle));
        m_unlockedDungeonsSuccessCount = 0;

        if (m_failRefreshCb != null)
        {
            m_failRefreshCb(p_handle);
        }
        m_failRefreshCb = null;
    }

    /// <summary>
    /// Returns the stacked record for a city id and creates it at the front of the stack when
    /// missing. Unknown ids log an error and return null.
    /// </summary>
    private DungeonManager.CityStruct GetCityAddIfNotExists(string p_cityid)
    {
        CityDbStruct city = GetCityData(p_cityid);
        if (city == null)
        {
            Dbg.LogError("[DungeonManager::GetCityAddIfNotExists] city id:" + p_cityid + " could not be found");
            return null;
        }

        int cityStackIdx = FindCityInStack(city);
        if (cityStackIdx == -1)
        {
            DungeonManager.CityStruct newCity = new DungeonManager.CityStruct();
            newCity.visited = false;
            newCity.city = city;
            newCity.minLevel=GetMinimumLevel(p_cityid);
            m_citiesStack.Insert(0, newCity);
            return newCity;
        }
        else
        {
            return m_citiesStack[cityStackIdx];
        }
    }

    /// <summary>
    /// Coroutine that builds the dungeon table and a city-to-boss-id map from "Dungeons", then the
    /// city table from "Cities", yielding one frame after each. It then loads unlocked progress and
    /// events from the init JSON and unloads both parameter tables.
    /// </summary>
    private IEnumerator SetupWorldFromData(JSONObject p_unlockedCities,JSONObject p_dungeonEvents)
    {
        NBProfiler.BeginTask("[DUNGEON_MANAGER][INIT_MANAGER]");
        NBBinaryFormat csvCity = SingletonComponent<ParameterManager>.Instance.GetParametersFor("Cities");
        NBBinaryFormat csvDungeons = SingletonComponent<ParameterManager>.Instance.GetParametersFor("Dungeons");

        Dictionary<string, List<string>> tempCityIdVsBossesId = new Dictionary<string, List<string>>();
        //Now iterate over the csvFile
        int nRows = 0;
        // A missing table leaves the row count at 0 and skips the loop.
        if (csvDungeons != null)
        {
            nRows = csvDungeons.RowsCount;
        }

        for (int i = 0; i < nRows; ++i)
        {
            DungeonDbStruct dungeon = new DungeonDbStruct();
            string sRowName = csvDungeons.RowsNames[i];

            dungeon.id = sRowName;
            dungeon.name = csvDungeons.GetData(sRowName, "NAME");

            dungeon.element = Element.FromString(csvDungeons.GetData(sRowName, "ELEMENT"));

            dungeon.stage = csvDungeons.GetData(sRowName, "STAGE");

            dungeon.boss_id = csvDungeons.GetData(sRowName, "BOSS_MONSTER_ID");

            // Index order fire, nature, lightning, water, metal. ChooseElementBasedOnProbabilities
            // casts an index straight to Element.Type, so this order must match the enum.
            dungeon.chanceElements[0] = csvDungeons.GetDataGeneric<float>(sRowName, "CHANCE_FIRE");
            dungeon.chanceElements[1] = csvDungeons.GetDataGeneric<float>(sRowName, "CHANCE_NATURE");
            dungeon.chanceElements[2] = csvDungeons.GetDataGeneric<float>(sRowName, "CHANCE_LIGHTNING");
            dungeon.chanceElements[3] = csvDungeons.GetDataGeneric<float>(sRowName, "CHANCE_WATER");
            dungeon.chanceElements[4] = csvDungeons.GetDataGeneric<float>(sRowName, "CHANCE_METAL");

            dungeon.battleCount = csvDungeons.GetDataGeneric<int>(sRowName, "NUMBER_OF_BATTLES");

            dungeon.cityRef = csvDungeons.GetData(sRowName, "CITY_ID");

            dungeon.difficulty = csvDungeons.GetDataGeneric<int>(sRowName, "DIFFICULTY");
            dungeon.igcReward = csvDungeons.GetDataGeneric<int>(sRowName, "IGC_REWARD");
            dungeon.stamina = csvDungeons.GetDataGeneric<int>(sRowName, "STAMINA_COST");
            dungeon.min = csvDungeons.GetDataGeneric<int>(sRowName, "MIN");
            dungeon.max = csvDungeons.GetDataGeneric<int>(sRowName, "MAX");
            dungeon.requiredLvl = csvDungeons.GetDataGeneric<int>(sRowName, "PLAYER_LEVEL_LIMIT"); 

            // Any non-zero cell turns the flag on.
            dungeon.hasHalfDungeonCutscene = csvDungeons.GetDataGeneric<int>(sRowName, "HAS_HALF_CUTSCENE") != 0;

            dungeon.chanceDodobo = csvDungeons.GetDataGeneric<float>(sRowName, "CHANCE_DODOBO"); // the chance that there is a dodobo battle in this dungeon
            dungeon.iconSpriteName = csvDungeons.GetData(sRowName, "STAGE_IMG");
            // The values "-1" and empty both mean no image; they are stored as empty and logged.
            if (dungeon.iconSpriteName == "-1" || string.IsNullOrEmpty(dungeon.iconSpriteName))
            {
                dungeon.iconSpriteName = string.Empty;
                Dbg.LogWarnEx("There's no STAGE_IMG for dungeon id : {0}", Dbg.NBLogType.COMMON_LOG, dungeon.id);
            }

            // Collects every dungeon's boss id under its CITY_ID, in row order, for the city rows
            // that follow.
            if (!tempCityIdVsBossesId.ContainsKey(dungeon.cityRef))
            {
                List<string> tempBossIds = new List<string>();
                tempBossIds.Add(dungeon.boss_id);
                tempCityIdVsBossesId.Add(dungeon.cityRef, tempBossIds);

            }
            else
            {
                tempCityIdVsBossesId[dungeon.cityRef].Add(dungeon.boss_id);
            }

            m_dungeonsDb.Add(dungeon);
        }
        // Waits a frame between the two tables; code running in that frame sees dungeons but no
        // cities.
        yield return null;
        // The first table row becomes the default story dungeon.
        m_currentDungeon = m_dungeonsDb[0];

        nRows = 0;
        if (csvCity != null)
        {
            nRows = csvCity.RowsCount;
        }
        for (int i = 0; i < nRows; ++i)
        {
            CityDbStruct city = new CityDbStruct();
            string sRowName = csvCity.RowsNames[i];

            city.id = sRowName;
            city.cityName = csvCity.GetData(sRowName, "NAME");
            city.description = csvCity.GetData(sRowName, "DESCRIPTION");

            city.iconSpriteName = csvCity.GetData(sRowName, "STAGE_IMG");
            if (city.iconSpriteName == "-1")
            {
                city.iconSpriteName = string.Empty;
            }

            city.element = Element.FromString(csvCity.GetData(sRowName, "ELEMENT"));

            // Cities without dungeons keep whatever dungeonBosses the struct starts with.
            if (tempCityIdVsBossesId.ContainsKey(city.id))
            {
                city.dungeonBosses = tempCityIdVsBossesId[city.id];
            }

            m_citiesDb.Add(city);
        }
        yield return null;
        m_currentCity = m_citiesDb[0];

        // Add lil stack of the unlocked cities

        LoadUnlockedCitiesFromJson(p_unlockedCities);
        // Cities must be loaded before this point because GetCityAddIfNotExists looks them up by
        // id.
        LoadEventDungeonsFromJson(p_dungeonEvents);
        // When no events load, a blank placeholder keeps CurrentDungeonEvent non-null for later
        // reads.
        if (m_dungeonEvents != null && m_dungeonEvents.Count > 0)
        {
            m_currentEventDungeon = m_dungeonEvents[0];
        }
        else
        {
            Dbg.LogError("Dummy Dungeon Event Created!!!");
            m_currentEventDungeon = new DungeonEventStruct();  // Dummy dungeon created, so the game doesn't crash~
        }


        // The parameter tables are released once copied; later lookups use only the in-memory
        // lists.
        SingletonComponent<ParameterManager>.Instance.UnloadParametersFor("Cities");
        csvCity = null;

        SingletonComponent<ParameterManager>.Instance.UnloadParametersFor("Dungeons");
        csvDungeons = null;
        NBProfiler.EndTask("[DUNGEON_MANAGER][INIT_MANAGER]");
    }

    /// <summary>
    /// Fetches the full event list, rebuilds m_dungeonEvents from it and calls the stored success
    /// or fail callback.
    /// </summary>
    public void UpdateEvents(AsyncCallback p_success, AsyncCallback p_fail)
    {
        Dbg.LogWarn("-------- This function is obsolete it should not be called anymore (re-enable to test 09/01/2013) ------- ");
        m_successGetEventsCb = p_success;
        m_failGetEventsCb = p_fail;
        SingletonComponent<Services>.Instance.GetAllDungeonEvents(
                    SingletonComponent<Services>.Instance.ValladorId,
                    SingletonComponent<Services>.Instance.DeviceId,
                    new Services.ServiceHandle.ServiceCompleteCallback(InternalUpdateEventsSuccess),
                    new Services.ServiceHandle.ServiceErrorCallback(InternalUpdateEventsFail)
            );
    }

    /// <summary>
    /// True only in event mode when the current event id contains "TUTORIAL".
    /// </summary>
    public bool IsPlayingTutorial
    {
        get
        {
            if (CurrentDungeonEvent == null)
            {
                return false;
            }
            return BattleType == Battle.Type.DungeonEvent && SingletonComponent<DungeonManager>.Instance.CurrentDungeonEvent.id.Contains("TUTORIAL");
        }
    }

    /// <summary>
    /// A null handle goes to the fail callback; otherwise the payload replaces the event list.
    /// </summary>
    private void InternalUpdateEventsSuccess(Services.ServiceHandle p_handle)
    {
        if (p_handle == null)
        {
            if (m_failGetEventsCb != null)
            {
                m_failGetEventsCb(null);
                m_failGetEventsCb = null;
            }
            return;
        }
        LoadEventDungeonsFromJson((JSONObject)p_handle.returnValue);

        if (m_successGetEventsCb != null)
        {
            m_successGetEventsCb(p_handle);
            m_successGetEventsCb = null;
        }
    }

    private void InternalUpdateEventsFail(Services.ServiceHandle p_handle, string p_error)
    {
        if (m_failGetEventsCb != null)
        {
            // The field is cleared before the call, so a callback that calls UpdateEvents again
            // keeps its new callback.
            AsyncCallback callback = m_failGetEventsCb;
            m_failGetEventsCb = null;
            callback(p_handle);
        }
        Dbg.LogError("InternalUpdateEventsFail code : " + ServiceCallUtils.GetErrorMessage(p_handle));
    }

    #region loading from Json
    /// <summary>
    /// Expects an array of city objects with city_id and an optional dungeons array. It adds each
    /// known city to the stack and merges its dungeons; a null or empty payload changes nothing.
    /// </summary>
    public void LoadUnlockedCitiesFromJson(JSONObject p_payload)
    {
        if (p_payload == null || p_payload.type == JSONObject.Type.NULL)
        {
            Dbg.LogError("[DungeonManager::LoadUnlockedCitiesFromJson] invalid payload");
            return;
        }

        if (p_payload.Count < 0 || p_payload.IsEmptyArray())
        {
            Dbg.LogWarn(" ***** [DungeonManager::LoadUnlockedCitiesFromJson] No City found ***** ");
            return;
        }

        foreach (JSONObject j_city in p_payload.list)
        {
            string cityId = ServiceCallUtils.GetStringField(j_city, "city_id", string.Empty);
            // An empty id skips the city record, but its dungeons are still merged.
            if (cityId != null && cityId.CompareTo(string.Empty) != 0)
            {
                GetCityAddIfNotExists(cityId);
            }

            if (j_city.HasField("dungeons"))
            {
                LoadUnlockedDungeonsFromJson(j_city["dungeons"]);
            }
        }
    }

    /// <summary>
    /// Merges dungeon_id, highest_score and is_cleared entries into m_dungeonStack. Unknown ids are
    /// logged and skipped, existing records are updated in place, and new ones go to the front.
    /// </summary>
    private void LoadUnlockedDungeonsFromJson(JSONObject p_dungeons)
    {
        if (p_dungeons == null || p_dungeons.type == JSONObject.Type.NULL || p_dungeons.Count < 0 || p_dungeons.IsEmptyArray())
        {
            Dbg.LogError("[DungeonManager::LoadUnlockedDungeonsFromJson] invalid dungeons payload");
            return;
        }

        foreach (JSONObject j_dungeon in p_dungeons.list)
        {
            string dungeonId = ServiceCallUtils.GetStringField(j_dungeon, "dungeon_id", string.Empty);
            // The score is turned into a medal through CalculateMedalRank; the visited flag comes
            // from local prefs, not from the server.
            float score = ServiceCallUtils.GetField<float>(j_dungeon, "highest_score");
            int cleared = ServiceCallUtils.GetField<int>(j_dungeon, "is_cleared");

            DungeonDbStruct dungeonDbData = GetDungeonData(dungeonId);
            if (dungeonDbData == null)
            {
                Dbg.LogError("[DungeonManager::LoadUnlockedCitiesFromJson] unable to find dungeon csv data id:" + dungeonId);
            }
            else
            {
                int stackIdx = FindDungeonInStack(dungeonDbData);
                if (stackIdx == -1)
                {
                    DungeonManager.DungeonStruct newDungeon = new DungeonManager.DungeonStruct();
                    newDungeon.cleared = (cleared > 0);
                    newDungeon.medal = (DungeonManager.DungeonStruct.Medal)SingletonComponent<LeaderboardManager>.Instance.CalculateMedalRank(score);
                    newDungeon.visited = PlayerPrefs.GetInt("dungeon_flag_visited_" + dungeonDbData.id) > 0;
                    newDungeon.dungeon = dungeonDbData;
                    m_dungeonStack.Insert(0, newDungeon);
                }
                else
                {
                    m_dungeonStack[stackIdx].cleared = (cleared > 0);
                    m_dungeonStack[stackIdx].medal = (DungeonManager.DungeonStruct.Medal)SingletonComponent<LeaderboardManager>.Instance.CalculateMedalRank(score);
                    m_dungeonStack[stackIdx].visited = PlayerPrefs.GetInt("dungeon_flag_visited_" + dungeonDbData.id) > 0;
                }
            }
        }
    }

    /// <summary>
    /// Sort key for events: string.CompareTo on ids, which uses the current culture.
    /// </summary>
    private static int CompareDungeonEventDbStruct(DungeonEventStruct a, DungeonEventStruct b)
    {
        return a.id.CompareTo(b.id);
    }

    /// <summary>
    /// Rebuilds m_dungeonEvents from a JSON array and sorts it by id. Entries missing id,
    /// boss_monster_id, event_city_id, stage, name or a known type are skipped. A null or empty
    /// payload leaves the list untouched.
    /// </summary>
    public void LoadEventDungeonsFromJson(JSONObject p_payload)
    {
        if (p_payload == null || p_payload.type == JSONObject.Type.NULL || p_payload.Count < 0 || p_payload.IsEmptyArray())
        {
            Dbg.LogError("[DungeonManager::LoadEventDungensFromJson] invalid payload");
            return;
        }
        // Cleared only after the payload check, so bad payloads keep the current events.
        m_dungeonEvents.Clear();
        DungeonEventStruct tempDungeonEvent = new DungeonEventStruct();
        if (tempDungeonEvent == null)
        {
            return;
        }

        // One struct is filled per entry and reused after a skipped entry. It is replaced by a new
        // one only after being added to the list.
        foreach (JSONObject eventDungeonJson in p_payload.list)
        {
            tempDungeonEvent.id = ServiceCallUtils.GetStringField(eventDungeonJson, "id", string.Empty);
            if (tempDungeonEvent.id == null || tempDungeonEvent.id.CompareTo(string.Empty) == 0)
            {
                Dbg.LogError("[DungeonManager::LoadEventDungeonFromJson] invalid id");
                continue;
            }

            tempDungeonEvent.boss_id = ServiceCallUtils.GetStringField(eventDungeonJson, "boss_monster_id", string.Empty);
            if (tempDungeonEvent.boss_id == null || tempDungeonEvent.boss_id.CompareTo(string.Empty) == 0)
            {
                Dbg.LogError("[DungeonManager::LoadEventDungeonFromJson] Invalid or missing boss_id");
                continue;
            }

            tempDungeonEvent.categoryRef = ServiceCallUtils.GetStringField(eventDungeonJson, "event_city_id", string.Empty);
            if (tempDungeonEvent.categoryRef == null || tempDungeonEvent.categoryRef.CompareTo(string.Empty) == 0)
            {
                Dbg.LogError("[DungeonManager::LoadEventDungeonFromJson] Invalid or missing categoryRef");
                continue;
            }

            tempDungeonEvent.stage = ServiceCallUtils.GetStringField(eventDungeonJson, "stage", string.Empty);
            if (tempDungeonEvent.stage == null || tempDungeonEvent.stage.CompareTo(string.Empty) == 0)
            {
                Dbg.LogError("[DungeonManager::LoadEventDungeonFromJson] Invalid or missing stage");
                continue;
            }

            tempDungeonEvent.type = EventEnum.FromString(ServiceCallUtils.GetStringField(eventDungeonJson, "type", string.Empty));
            if (tempDungeonEvent.type == EventEnum.Type.Max)
            {
                Dbg.LogError("[DungeonManager::LoadEventDungeonFromJson] Invalid event type: " + ServiceCallUtils.GetStringField(eventDungeonJson, "type", string.Empty));
                continue;
            }

            tempDungeonEvent.imageUrl = ServiceCallUtils.GetStringField(eventDungeonJson, "image_url", string.Empty);
            if (tempDungeonEvent.imageUrl == null)
            {
                tempDungeonEvent.imageUrl = string.Empty;
            }

            tempDungeonEvent.imageMD5 = ServiceCallUtils.GetStringField(eventDungeonJson, "image_md5", string.Empty);
            if (tempDungeonEvent.imageUrl == null)
            {
                tempDungeonEvent.imageUrl = string.Empty;
            }

            tempDungeonEvent.name = ServiceCallUtils.GetStringField(eventDungeonJson, "name", string.Empty);
            if (tempDungeonEvent.name == null || tempDungeonEvent.name.CompareTo(string.Empty) == 0)
            {
                Dbg.LogError("[DungeonManager::LoadEventDungeonFromJson] Invalid or missing name");
                continue;
            }

            //Not always sent
            tempDungeonEvent.igcReward = ServiceCallUtils.GetField<int>(eventDungeonJson, "igc_reward");

            // visited is true when is_new is 0; cleared when is_cleared is above zero.
            tempDungeonEvent.visited = (ServiceCallUtils.GetField<int>(eventDungeonJson, "is_new") == 0);
            tempDungeonEvent.cleared = ServiceCallUtils.GetField<int>(eventDungeonJson, "is_cleared") > 0;
            tempDungeonEvent.battleCount = ServiceCallUtils.GetField<int>(eventDungeonJson, "num_battles");

            tempDungeonEvent.xpMultiplier = ServiceCallUtils.GetField<int>(eventDungeonJson, "xp_multiplier");

            tempDungeonEvent.endTime = ServiceCallUtils.GetField<long>(eventDungeonJson, "end_time");

            // The element text is lowercased before Element.FromString parses it.
            Element.Type eventElement = Element.FromString(ServiceCallUtils.GetStringField(eventDungeonJson, "element", string.Empty).ToLower());
            tempDungeonEvent.element = eventElement;


            // The list was cleared above, so a match here only happens when the same id appeared
            // earlier in this payload; the listed fields of the later entry overwrite it.
            DungeonEventStruct foundDungeonEvent = FindDungeonEvent(tempDungeonEvent.id);
            if (foundDungeonEvent == null)
            {
                m_dungeonEvents.Add(tempDungeonEvent);
                // A fresh struct keeps the next entry from overwriting the one just added.
                tempDungeonEvent = new DungeonEventStruct();  // This is to avoid removal of all other dungeon events

                if (tempDungeonEvent == null)
                {
                    return;
                }
            }
            else
            {
                foundDungeonEvent.id = tempDungeonEvent.id;
                foundDungeonEvent.boss_id = tempDungeonEvent.boss_id;
                foundDungeonEvent.categoryRef = tempDungeonEvent.categoryRef;
                foundDungeonEvent.stage = tempDungeonEvent.stage;
                foundDungeonEvent.name = tempDungeonEvent.name;
                foundDungeonEvent.type = tempDungeonEvent.type;
                foundDungeonEvent.difficulty = tempDungeonEvent.difficulty;
                foundDungeonEvent.igcReward = tempDungeonEvent.igcReward;
                foundDungeonEvent.visited = tempDungeonEvent.visited;
                foundDungeonEvent.cleared = tempDungeonEvent.cleared;
                foundDungeonEvent.min = tempDungeonEvent.min;
                foundDungeonEvent.max = tempDungeonEvent.max;
                foundDungeonEvent.battleCount = tempDungeonEvent.battleCount;
                foundDungeonEvent.stamina = tempDungeonEvent.stamina;
                foundDungeonEvent.xpMultiplier = tempDungeonEvent.xpMultiplier;
            }
        }

        m_dungeonEvents.Sort(CompareDungeonEventDbStruct);
    }
    #endregion

    /// <summary>
    /// Weighted pick of an element index. Each chance is scaled to whole percent, a number is drawn
    /// from 1 up to the total (exclusive), and the walk goes back from the last index. Example
    /// [0.2, 0.3, 0.5, 0, 0]: totals 100, draws 50 to 99 give index 2, 20 to 49 give 1, 1 to 19
    /// give 0.
    /// </summary>
    private Element.Type ChooseElementBasedOnProbabilities(float[] p_chances)
    {
        Element.Type chosenElement = Element.Type.Max;
        int chanceMax = 0;
        for (int i = 0; i < p_chances.Length; ++i)
        {
            chanceMax += (int)(p_chances[i] * 100.0f);
        }

        int randomElement = UnityEngine.Random.Range(1, chanceMax);
        for (int i = p_chances.Length - 1; i >= 0; --i)
        {
            chanceMax -= (int)(p_chances[i] * 100.0f);

            if (chanceMax <= randomElement)
            {
                chosenElement = (Element.Type)i;
                break;
            }
        }
        // If no index is picked, Fire is used and an error is logged.
        if (chosenElement == Element.Type.Max)
        {
            Dbg.LogError("Chosen Element for monster is not valid! Defaulting to fire.....");
            chosenElement = Element.Type.Fire;
        }

        return chosenElement;
    }

    /// <summary>
    /// Picks a random monster id of the element for one battle. The target level starts one below
    /// the player plus the battle index, drops back to player level - 1 on battle totalBattles - 2,
    /// and is clamped to [min, max]. Example: level 10, 5 battles, min 5, max 20 gives targets 9,
    /// 10, 11, 9, 13. Returns empty when no level or retry is left.
    /// </summary>
    private string GetMonsterForBattle(int p_difficulty, Element.Type p_element, int p_playerLevel, int p_battle, int p_totalBattles, int min, int max)
    {
        PlayerDataManager pMgr = SingletonComponent<PlayerDataManager>.Instance;
        ArrayList queryList = new ArrayList(); // this call allocates a lot....
        int outDifficulty = p_difficulty;
        int outLevel = p_playerLevel < 2 ? 1 : p_playerLevel - 1;
        outLevel += p_battle;
        int battleAverage = p_totalBattles-2;
        if (battleAverage < 1)
            battleAverage = 1;
        if (p_battle == battleAverage)
            outLevel = p_playerLevel-1;

        if (outLevel < 1)
            outLevel = 1;
        if (outLevel > max)
            outLevel = max;
        if (outLevel < min)
            outLevel = min;
        int results = 0;

        // When the element query is empty, outDifficulty is counted down. It is not passed to the
        // query and only limits the retries. When the level filter is empty, the target level is
        // lowered by one and the query repeats.
        do
        {
            queryList.Clear();
            results = pMgr.QueryMonstersExceptSpecies(queryList, p_element, m_previousSpecies);
            Dbg.Log("Query difficulty: " + outDifficulty + " element: " + p_element.ToString() + " results: " + results);
            if (results > 0)
            {
                // Dodobo and Bobodo monsters, and whatever FilterTrimBoss removes, are dropped
                // before the level filter.
                RemoveDodoboFromList(queryList);
                pMgr.FilterTrimBoss(queryList);
                pMgr.FilterExceptLevel(queryList, outLevel);
                results = queryList.Count;
                Dbg.Log("Filter level: " + outLevel + " results: " + results);
                if (results < 1)
                {
                    outLevel--;
                    Dbg.LogWarn("GetMonsterForBattle: No matching monster for the specified level. Looping");
                    if (outLevel < 1)
                    {
                        Dbg.LogError("GetMonsterForBattle: Negative level reached!");
                        return string.Empty;
                    }
                }
            }
            else
            {
                outDifficulty--;
                Dbg.LogWarn("GetMonsterForBattle: No matching monster given the element and difficulty. Looping");
                if (outDifficulty < 1)
                {
                    Dbg.LogError("GetMonsterForBattle: Minimum difficulty reached!");
                    return string.Empty;
                }
            }
        } while (results < 1);

        // Random.Range with int bounds excludes the maximum, so every list index can be chosen.
        int finalIdx = UnityEngine.Random.Range(0, queryList.Count);

        DbPlayerDataStruct chosenMonster = queryList[finalIdx] as DbPlayerDataStruct;

        if (p_battle != p_totalBattles - 1 && chosenMonster.isBoss)
        {
            Dbg.LogError("WALAU EH! BOSS IS NOT ALLOWED AS TRASH MOB!");
        }

        // Stored so the next call's query excludes this species.
        m_previousSpecies = chosenMonster.species;

        return chosenMonster.id;
    }

    /// <summary>
    /// Walks backwards so RemoveAt does not shift entries that have not been checked yet.
    /// </summary>
    private void RemoveDodoboFromList(ArrayList list)
    {
        int currListCount = list.Count;
        for (int i = list.Count - 1; i >= 0; --i)
        {
            DbPlayerDataStruct monster = list[i] as DbPlayerDataStruct;
            if (monster.species == MonsterSpecies.Dodobo || monster.species == MonsterSpecies.Bobodo)
            {
                list.RemoveAt(i);
                currListCount--;
            }
        }
    }

    //This key will be used to map the boss Id coming from server to its iconic id.
    // e.g. EARTH_WINGCHICKEN_BOSS10 and EARTH_WINGCHICKEN_BOSS02 both will map to: Earth_wingchicken_boss.
    public Dictionary<string, string> m_BossIdVsBossIcon = new Dictionary<string, string>();

    //Any change in this array, should go with the array below: m_bossIds
    private string[] m_bossIcons = new string[]{
        "Earth_wingchicken_boss",
        "Lightning_lizard_boss",
        "Water_hydra_boss",
        "Metal_mantaray_boss",
        "Fire_wolf_boss",
        "Earth_tricep_boss",
        "Water_shark_boss",
        "Metal_stonedragon_boss",
        "Fire_rhino_boss",
        "Lightning_landdragon_boss",
        "Fire_wolf_boss",
        "Dungeon_dodobo", // metal_dodobo
        "Dungeon_bodobo", // metal_bobodo
        "Fire_wolf_boss", // event_boss_01
        "Water_hydra_boss", //event_boss_02
        "Metal_stonedragon_boss", //event_boss_03
        "Lightning_landdragon_boss", //event_boss_04
        "Metal_epicdragon_boss" //event_boss_05
};

    //Any change here, should go with above array::m_bossIcons
    private string[] m_bossIds = new string[]{
        "EARTH_WINGCHICKEN_BOSS",
        "LIGHTNING_LIZARD_BOSS",
        "WATER_HYDRA_BOSS",
        "METAL_MANTARAY_BOSS",
        "FIRE_WOLF_BOSS",
        "EARTH_TRICEP_BOSS",
        "WATER_SHARK_BOSS",
        "METAL_STONEDRAGON_BOSS",
        "FIRE_RHINO_BOSS",
        "LIGHTNING_LANDDRAGON_BOSS",
        "FIRE_WOLF_BOSS_DUMMY_",
        "METAL_DODOBO",
        "METAL_BOBODO",
        "FIRE_WOLF_EVENT_BOSS",
        "WATER_HYDRA_EVENT_BOSS",
        "METAL_STONEDRAGON_EVENT_BOSS",
        "LIGHTNING_LANDDRAGON_EVENT_BOSS",
        "METAL_EPICDRAGON_EVENT_BOSS"
    };

    /// <summary>
    /// Pairs m_bossIds with m_bossIcons by index. Dictionary.Add throws on a repeated id, and the
    /// icon array must be at least as long as the id array. Clearing first lets it run again.
    /// </summary>
    private void PrepareBossIdVsBossIconMap()
    {
        m_BossIdVsBossIcon.Clear();

        for (int i = 0; i < m_bossIds.Length; ++i)
        {
            m_BossIdVsBossIcon.Add(m_bossIds[i], m_bossIcons[i]);
        }
    }

    /// <summary>
    /// This function return the boss icon name to be used in game.
    /// e.g. : if m_bossID="WATER_HYDRA_BOSS08" the function will return "Water_hydra_boss".
    /// </summary>
    /// <returns>The boss icon by boss id.</returns>
    public string GetBossIconByBossId(string p_bossId)
    {
        // Removes every digit, then one trailing underscore. "METAL_DODOBO_03" becomes
        // "METAL_DODOBO_", then "METAL_DODOBO", which maps to "Dungeon_dodobo".
        string strippedBossId = Regex.Replace(p_bossId, @"\d", string.Empty);
        if (strippedBossId.EndsWith("_"))
        {
            strippedBossId = strippedBossId.Remove(strippedBossId.Length - 1);
        }
        if (m_BossIdVsBossIcon.ContainsKey(strippedBossId))
        {
            return m_BossIdVsBossIcon[strippedBossId];
        }
        else
        {
            Dbg.LogWarnEx("Unable to find boss icon for boss id: {0}", Dbg.NBLogType.COMMON_WARNING, p_bossId);
            // Unknown ids log a warning and fall back to the first icon in the table.
            return "Earth_wingchicken_boss";
        }

    }

    /// <summary>
    /// Returns the same fixed item set for any city; the city is used only for the log line, and a
    /// null city throws there.
    /// </summary>
    public SetInformation GetSetInfoByCity(CityDbStruct p_cityData)
    {
        UnityEngine.Debug.Log("GetSetInfoByCity, current city : " + p_cityData.cityName);
        return new SetInformation
        {
            WeaponItemId = "WEAPON_DRAGON_KING_T4_EPIC_HILL",
            HelmItemId = "ARMOUR_HELM_DRAGON_KING_T4_EPIC_HILL",
            ShoulderItemId = "ARMOUR_SHOULDERS_DRAGON_KING_T4_EPIC_HILL",
            ChestItemId = "ARMOUR_CHEST_DRAGON_KING_T4_EPIC_HILL",
            LeggingItemId = "ARMOUR_LEGGINGS_DRAGON_KING_T4_EPIC_HILL",
            SetName = "Red Husky Set"
        };
    }

    //This function is used to get the shield cost of each difficulty
    public int DifficultyOfShieldCost(int p_difficulty)
    {
        // Difficulty 0, 1 and 2 map to the easy, normal and hard event costs; any other value
        // costs the same as easy.
        if (p_difficulty == 0)
        {
            return GLOBAL.GAME_SETTINGS.event_easy_cost;
        }
        else if (p_difficulty == 1)
        {
            return GLOBAL.GAME_SETTINGS.event_normal_cost;
        }
        else if (p_difficulty == 2)
        {
            return GLOBAL.GAME_SETTINGS.event_hard_cost;
        }
        return GLOBAL.GAME_SETTINGS.event_easy_cost;
    }

    public void GenerateNewSessionID()
    {
        // Scales a random value from 0 to 1 to the uint range. The result is sent as text with
        // later start and end requests.
        m_sessionRequestID = (uint)(UnityEngine.Random.value * uint.MaxValue);
    }

}
