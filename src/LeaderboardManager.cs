/*
 * Collects combat statistics from messenger events and turns them into scores, letter grades and
 * medals. It also requests leaderboard data and saves scores through the Services singleton.
 * OnEnable subscribes five handlers that add up damage dealt and taken and count power moves,
 * perfect dodges and perfect blocks. The two Clear methods reset the dungeon-wide totals and the
 * per-battle counters separately. InitManager must run first: it copies the account's name, score
 * and rank into m_player and caches Services, which the leaderboard, save and local-rank methods
 * all use. Server callbacks hide the loading popup and then either open the leaderboard screen or
 * show an error popup.
 */
using System;
using System.Collections.Generic;
using Models;
using UnityEngine;

public class LeaderboardManager : SingletonComponent<LeaderboardManager>
{
    public LeaderboardMenuScreen m_LeaderboardMenuScreenRef;

    public LeaderboardRankPanel m_LeaderboardRankPanelRef;

    public bool m_NeedToShowResult;

    public long LastResultTimeStamp;

    /// <summary>
    /// Read by CalculateDungeonScore through the singleton instance; neither Clear method resets it
    /// or m_TotalMaxScore.
    /// </summary>
    public float m_TotalScore;

    public float m_TotalMaxScore;

    /// <summary>
    /// Dungeon-wide totals, fed by the damage handlers and zeroed by ClearDungeonScoreParams.
    /// </summary>
    public float m_TotalDamage;

    public float m_TotalTakenDamage;

    public float m_TotalTimeScore;

    public float m_TotoalMonsterHp;

    public float m_maxTimeScore;

    /// <summary>
    /// Set by CalculateTimeScore and printed by PrintBattleScore as hours, minutes and seconds.
    /// </summary>
    public int m_battleTime;

    /// <summary>
    /// Per-battle figures, fed by the same event handlers and zeroed by ClearPreviousBattleParams.
    /// </summary>
    public float m_CurrentBattleDamage;

    public float m_CurrentBattleTakenDamage;

    public int m_CurrentPowerMoveCount;

    public int m_CurrentPerfectBlockCount;

    public int m_CurrentPerfectDodgeCount;

    public Dictionary<int, LeaderPlayer> m_Leaderboard = new Dictionary<int, LeaderPlayer>();

    public LeaderPlayer m_player = new LeaderPlayer(0, String.Empty, 0);

    public Dictionary<int, LeaderPlayer> m_socialLeaderboard = new Dictionary<int, LeaderPlayer>();

    public LeaderPlayer m_socialPlayer = new LeaderPlayer(0, String.Empty, 0);

    public string ExpiryTimeStr = String.Empty;

    public Dictionary<int, LeaderPlayer> m_lastTop3Players = new Dictionary<int, LeaderPlayer>();

    public LeaderPlayer m_lastPlayer = new LeaderPlayer(0, String.Empty, 0);

    /// <summary>
    /// Starts at 1 and is reset to 1; CalculateDungeonScore compares the player level against it.
    /// </summary>
    public int m_highestMonsterLevel = 1;

    private float m_playerColumnPosY;

    private Services m_services;

    /// <summary>
    /// Setting the value also updates the fake column on m_LeaderboardRankPanelRef, which must be
    /// assigned before the setter runs.
    /// </summary>
    public float m_PlayerColumnPosY
    {
        get
        {
            return this.m_playerColumnPosY;
        }
        set
        {
            this.m_playerColumnPosY = value;
            // The lower threshold depends on the screen: -270 when height/width is within 0.1 of
            // 1.5 (960 tall by 640 wide gives exactly 1.5). Otherwise it is -600 at a height of
            // exactly 1536, and -300 for any other height.
            float aspectRatio = (float)UnityEngine.Screen.height / (float)UnityEngine.Screen.width;
            if (aspectRatio - 1.5f < 0.1f && aspectRatio - 1.5f > -0.1f)
            {
                // There are three bands: above 0 gives (true, true); above the threshold but not
                // above 0 gives (false, false); at or below the threshold gives (true, false).
                if (this.m_PlayerColumnPosY > 0f)
                {
                    this.m_LeaderboardRankPanelRef.ShowFakeColumn(true, true);
                }
                else if (this.m_PlayerColumnPosY > -270f)
                {
                    this.m_LeaderboardRankPanelRef.ShowFakeColumn(false, false);
                }
                else
                {
                    this.m_LeaderboardRankPanelRef.ShowFakeColumn(true, false);
                }
            }
            else
            {
                float bottomThreshold = -300f;
                if (UnityEngine.Screen.height == 1536)
                {
                    bottomThreshold = -600f;
                }
                else
                {
                    bottomThreshold = -300f;
                }
                if (this.m_PlayerColumnPosY > 0f)
                {
                    this.m_LeaderboardRankPanelRef.ShowFakeColumn(true, true);
                }
                else if (this.m_PlayerColumnPosY > bottomThreshold)
                {
                    this.m_LeaderboardRankPanelRef.ShowFakeColumn(false, false);
                }
                else
                {
                    this.m_LeaderboardRankPanelRef.ShowFakeColumn(true, false);
                }
            }
        }
    }

    /// <summary>
    /// The expiry string is read as a number in the same units as TimeUtil.GetUnixEpochTime, so the
    /// two subtract directly.
    /// </summary>
    public long GetRemainingTime()
    {
        if (!string.IsNullOrEmpty(this.ExpiryTimeStr))
        {
            long expiryTime = 0L;
            // An unparsable string leaves expiryTime at 0, so the difference is negative and clamps to 0.
            long.TryParse(this.ExpiryTimeStr, out expiryTime);
            // For example, an expiry of 1000 and a current time of 900 gives 100 remaining; a
            // current time of 1100 gives -100, which clamps to 0.
            long remaining = expiryTime - TimeUtil.GetUnixEpochTime();
            Dbg.LogEx("Local GetUnixEpochTime() : {0}, ExpiryTime: {1}", Dbg.NBLogType.COMMON_LOG, new string[]
            {
                TimeUtil.GetUnixEpochTime().ToString(),
                this.ExpiryTimeStr
            });
            if (remaining < 0L)
            {
                remaining = 0L;
            }
            return remaining;
        }
        return TimeUtil.GetUnixEpochTime();
    }

    /// <summary>
    /// Each subscription is paired with a removal in OnDisable under the same message name and
    /// handler. A listener left in place would keep adding to the counters while the component is
    /// disabled.
    /// </summary>
    private void OnEnable()
    {
        Messenger<DamageData>.AddListener("player_receive_dmg", new Callback<DamageData>(this.OnPlayerReceivedDamage));
        Messenger<DamageData>.AddListener("monster_receive_dmg", new Callback<DamageData>(this.OnMonsterReceivedDamage));
        Messenger<PowerMove.MoveEnum>.AddListener("power_move", new Callback<PowerMove.MoveEnum>(this.OnPowerMoveSuccess));
        Messenger<Player.DodgeDirection>.AddListener("perfect_dodge_start", new Callback<Player.DodgeDirection>(this.OnPerfectDodgeSuccess));
        Messenger.AddListener("perfect_block", new Callback(this.OnPerfectBlockSuccess));
    }

    private void OnDisable()
    {
        // A new delegate instance still removes the earlier one, because C# delegates compare
        // equal when their target and method match.
        Messenger<DamageData>.RemoveListener("player_receive_dmg", new Callback<DamageData>(this.OnPlayerReceivedDamage));
        Messenger<DamageData>.RemoveListener("monster_receive_dmg", new Callback<DamageData>(this.OnMonsterReceivedDamage));
        Messenger<PowerMove.MoveEnum>.RemoveListener("power_move", new Callback<PowerMove.MoveEnum>(this.OnPowerMoveSuccess));
        Messenger<Player.DodgeDirection>.RemoveListener("perfect_dodge_start", new Callback<Player.DodgeDirection>(this.OnPerfectDodgeSuccess));
        Messenger.RemoveListener("perfect_block", new Callback(this.OnPerfectBlockSuccess));
    }

    private void Start()
    {
    }

    private void Update()
    {
    }

    /// <summary>
    /// Must run before the leaderboard, save and local-rank calls, since they read m_services and
    /// the account ID from it.
    /// </summary>
    public void InitManager(CharacterAccountDetails p_accountData)
    {
        this.m_services = SingletonComponent<Services>.Instance;
        this.m_player.CharaAccountData = p_accountData;
        this.m_player.CharaName = p_accountData.name;
        this.m_player.Score = p_accountData.battleScore;
        this.m_player.Rank = p_accountData.leaderboardRank;
    }

    public void GetGlobalLeaderboard(int p_offset)
    {
        // Without a prior InitManager no request is sent and neither callback fires.
        if (this.m_services != null)
        {
            this.m_services.GetGlobal(this.m_services.ValladorId, this.m_services.DeviceId, p_offset, new Services.ServiceHandle.ServiceCompleteCallback(this.OnGetGlobalLeaderboardSuccess), new Services.ServiceHandle.ServiceErrorCallback(this.OnGetGlobalLeaderboardFailed));
        }
    }

    private void OnGetGlobalLeaderboardSuccess(Services.ServiceHandle p_handle)
    {
        // The loading popup is hidden first, and the leaderboard screen starts loading before the
        // rank panel is told to show its global view (true).
        UIPopupController.Instance.HideLoadingPopup(true);
        MainMenu.Instance.ShowTopAndBottomBar(false);
        MainMenu.Instance.StartLoadNextScreen(MainMenu.Menu.LeaderBoard, null);
        MainMenu.Instance.FadeOutFullScreen();
        if (this.m_LeaderboardMenuScreenRef != null)
        {
            this.m_LeaderboardMenuScreenRef.ShowRankPanel(true);
        }
        else
        {
            Dbg.LogWarn("m_LeaderboardMenuScreenRef is null", Dbg.NBLogType.COMMON_WARNING);
        }
    }

    private void OnGetGlobalLeaderboardFailed(Services.ServiceHandle p_handle, string p_errMsg)
    {
        // A null handle gives a generic error with code 0; otherwise the handle picks between the
        // no-network message and a generic error carrying its return code.
        Dbg.LogWarn("OnGetGlobalLeaderboardFailed: " + ServiceCalls.ServiceCallUtils.GetErrorMessage(p_handle), Dbg.NBLogType.COMMON_WARNING);
        UIPopupController.Instance.HideLoadingPopup(true);
        if (p_handle == null)
        {
            UIPopupController.Instance.ShowServerGenericError(null, 0);
            return;
        }
        if (p_handle.IsNoInternet())
        {
            UIPopupController.Instance.ShowNoNetMessage(null);
        }
        else
        {
            UIPopupController.Instance.ShowServerGenericError(null, p_handle.nReturnCode);
        }
    }

    public void GetSocailLeaderboard(int p_offset)
    {
        Dbg.Log("[Info] GetSocailLeaderboard() called", Dbg.NBLogType.COMMON_LOG);
        if (this.m_services != null)
        {
            this.m_services.GetSocial(this.m_services.ValladorId, this.m_services.DeviceId, p_offset, new Services.ServiceHandle.ServiceCompleteCallback(this.OnGetSocialLeaderboardSuccess), new Services.ServiceHandle.ServiceErrorCallback(this.OnGetSocialLeaderboardFailed));
        }
    }

    private void OnGetSocialLeaderboardSuccess(Services.ServiceHandle p_handle)
    {
        UIPopupController.Instance.HideLoadingPopup(true);
        MainMenu.Instance.ShowTopAndBottomBar(false);
        // Passes false, the social view, where the global callback passes true; the screen
        // reference is used here without a null check.
        this.m_LeaderboardMenuScreenRef.ShowRankPanel(false);
    }

    private void OnGetSocialLeaderboardFailed(Services.ServiceHandle p_handle, string p_errMsg)
    {
        // Handles errors with the same branches as the global leaderboard failure.
        Dbg.Log("OnGetSocialLeaderboardFailed error: " + ServiceCalls.ServiceCallUtils.GetErrorMessage(p_handle), Dbg.NBLogType.COMMON_LOG);
        UIPopupController.Instance.HideLoadingPopup(true);
        if (p_handle == null)
        {
            UIPopupController.Instance.ShowServerGenericError(null, 0);
            return;
        }
        if (p_handle.IsNoInternet())
        {
            UIPopupController.Instance.ShowNoNetMessage(null);
        }
        else
        {
            UIPopupController.Instance.ShowServerGenericError(null, p_handle.nReturnCode);
        }
    }

    public void SaveScore(int p_score)
    {
        Dbg.Log("[Info] SaveScore() called, score: " + p_score, Dbg.NBLogType.COMMON_LOG);
        if (this.m_services != null)
        {
            // Only the loading popup responds to the outcome. Success just hides it, and failure
            // logs a warning and hides it without showing the player an error.
            this.m_services.SaveScore(this.m_services.ValladorId, this.m_services.DeviceId, p_score, new Services.ServiceHandle.ServiceCompleteCallback(this.OnSaveScoreSuccess), new Services.ServiceHandle.ServiceErrorCallback(this.OnSaveScoreFailed));
        }
    }

    private void OnSaveScoreSuccess(Services.ServiceHandle p_handle)
    {
        UIPopupController.Instance.HideLoadingPopup(true);
    }

    private void OnSaveScoreFailed(Services.ServiceHandle p_handle, string p_errMsg)
    {
        Dbg.LogWarn("OnSaveScoreFailed: " + ServiceCalls.ServiceCallUtils.GetErrorMessage(p_handle), Dbg.NBLogType.COMMON_WARNING);
        UIPopupController.Instance.HideLoadingPopup(true);
    }

    public int GetLastRankInLocal()
    {
        int result = 1;
        // The stored rank is kept per account under a key built from the account ID, and reads as
        // 1 when nothing is stored. m_services is dereferenced directly, so InitManager must have
        // run.
        result = PlayerPrefs.GetInt("Ms:LastRank:" + this.m_services.ValladorId.ToString(), 1);
        return result;
    }

    public void SetLastRankInLocal(int p_rank)
    {
        PlayerPrefs.SetInt("Ms:LastRank:" + this.m_services.ValladorId.ToString(), p_rank);
        Dbg.LogEx("Set player {0} last rank {1}", Dbg.NBLogType.COMMON_LOG, new string[]
        {
            this.m_services.ValladorId.ToString(),
            p_rank.ToString()
        });
    }

    /// <summary>
    /// Resets the totals kept across a whole dungeon; the per-battle counters are cleared
    /// separately by ClearPreviousBattleParams.
    /// </summary>
    public void ClearDungeonScoreParams()
    {
        this.m_TotalDamage = 0f;
        this.m_TotalTakenDamage = 0f;
        this.m_TotalTimeScore = 0f;
        this.m_highestMonsterLevel = 1;
        this.m_TotoalMonsterHp = 0f;
        this.m_maxTimeScore = 0f;
    }

    public void ClearPreviousBattleParams()
    {
        this.m_CurrentBattleDamage = 0f;
        this.m_CurrentBattleTakenDamage = 0f;
        this.m_CurrentPowerMoveCount = 0;
        this.m_CurrentPerfectBlockCount = 0;
        this.m_CurrentPerfectDodgeCount = 0;
    }

    public int CalculatePowerMoveScore(int playerLevel)
    {
        // For example, 3 power moves with a multiplier of 10 at player level 5 give 3 × 10 × 5 =
        // 150.
        return this.m_CurrentPowerMoveCount * GLOBAL.GAME_SETTINGS.multiplier_specials * playerLevel;
    }

    public int CalculateSpecialsScore(int monsterLevel)
    {
        // Power moves, perfect blocks and perfect dodges are weighted equally and scaled by the
        // monster level rather than the player level.
        int specialCount = this.m_CurrentPowerMoveCount + this.m_CurrentPerfectBlockCount + this.m_CurrentPerfectDodgeCount;
        // A count over 1000 is only logged; the score is still computed from it.
        if (specialCount > 1000)
        {
            Dbg.LogWarn("Impossible, the special count is over 1000! specialCount: " + specialCount, Dbg.NBLogType.COMMON_WARNING);
        }
        return specialCount * GLOBAL.GAME_SETTINGS.multiplier_specials * monsterLevel;
    }

    public float CalculateTimeScore(string p_monsterId, int timeSpend)
    {
        Dbg.Log(string.Format("[Info] Calculate the score for monster id: {0}, total time: {1}", p_monsterId, timeSpend.ToString()), Dbg.NBLogType.COMMON_LOG);
        // Stores the time and the limit as side effects, which PrintBattleScore and other readers
        // rely on.
        this.m_battleTime = timeSpend;
        this.m_maxTimeScore = this.MaxTimeScore(p_monsterId);
        // The limit check runs before the negative clamp, so a negative time gives the full limit
        // as its score. For a boss id containing "CITY" (limit 240), 90 seconds scores 150, and
        // 300 seconds scores 0.
        if ((float)timeSpend > this.m_maxTimeScore)
        {
            return 0f;
        }
        if (timeSpend < 0)
        {
            Dbg.LogWarn("The time spend is minus!! Cheater!, timeSpend : " + timeSpend, Dbg.NBLogType.COMMON_WARNING);
            timeSpend = 0;
        }
        return this.m_maxTimeScore - (float)timeSpend;
    }

    public void PrintBattleScore()
    {
        Dbg.Log("******************************", Dbg.NBLogType.COMMON_LOG);
        Dbg.Log("Damage Dealt: " + this.m_TotalDamage, Dbg.NBLogType.COMMON_LOG);
        Dbg.Log("Damage Received: " + this.m_TotalTakenDamage, Dbg.NBLogType.COMMON_LOG);
        // The seconds are split into hours, minutes and seconds; 3725 prints as 1h 2m 5s.
        long totalSeconds = (long)this.m_battleTime;
        long hours = totalSeconds / 3600L;
        long minutes = totalSeconds % 3600L / 60L;
        long seconds = totalSeconds % 60L;
        Dbg.Log("Time Taken: " + hours + "h " + minutes + "m " + seconds + "s", Dbg.NBLogType.COMMON_LOG);
    }

    public float MaxTimeScore(string p_monsterId)
    {
        float result = 0f;
        // The checks are plain substring tests in a fixed order. A non-boss id gets 60; a boss id
        // with "CITY" gets 240 even if it also contains "ACT"; a boss id with "ACT" gets 580; any
        // other boss id gets 120.
        if (p_monsterId.Contains("_BOSS_"))
        {
            if (p_monsterId.Contains("CITY"))
            {
                result = 240f;
            }
            else if (p_monsterId.Contains("ACT"))
            {
                result = 580f;
            }
            else
            {
                result = 120f;
            }
        }
        else
        {
            result = 60f;
        }
        Dbg.Log("[Info] LeaderboardManager::MaxTimeScore, return " + result, Dbg.NBLogType.COMMON_LOG);
        return result;
    }

    public int CalculateDungeonScore(int p_playerLevel)
    {
        Dbg.Log(string.Format("[Info] Player level: {0}, highest monster level: {1}", p_playerLevel, this.m_highestMonsterLevel), Dbg.NBLogType.COMMON_LOG);
        // A player more than five levels above the strongest monster scores nothing. Level 12
        // against monster level 6 is a gap of 6 and returns 0, while a gap of exactly 5 still
        // scores.
        if (p_playerLevel - this.m_highestMonsterLevel > 5)
        {
            Dbg.Log("[Info] The player level is too high, socre 0", Dbg.NBLogType.COMMON_LOG);
            return 0;
        }
        // Reads the total through the singleton instance rather than this object and truncates it
        // toward zero.
        float totalScore = LeaderboardManager.Instance.m_TotalScore;
        return (int)totalScore;
    }

    public string CalculateRank(float p_score, float p_maxScore)
    {
        Dbg.Log("[Info] The total score: " + p_score + " total score max: " + p_maxScore, Dbg.NBLogType.COMMON_LOG);
        // Bands go down in steps of 0.1 from AAA (1.0 or more) to E (0.4), with F below that. For
        // example, 170 out of 200 gives 0.85, which is "A".
        float ratio = p_score / p_maxScore;
        if (ratio >= 1f)
        {
            return "AAA";
        }
        if (ratio >= 0.9f && ratio < 1f)
        {
            return "AA";
        }
        if (ratio >= 0.8f && ratio < 0.9f)
        {
            return "A";
        }
        if (ratio >= 0.7f && ratio < 0.8f)
        {
            return "B";
        }
        if (ratio >= 0.6f && ratio < 0.7f)
        {
            return "C";
        }
        if (ratio >= 0.5f && ratio < 0.6f)
        {
            return "D";
        }
        if (ratio >= 0.4f && ratio < 0.5f)
        {
            return "E";
        }
        return "F";
    }

    public LeaderboardManager.MEDAL_RANK CalculateMedalRank(float p_score, float p_maxScore)
    {
        // The score is divided by the maximum, and the ratio goes to the percentage overload, so
        // the criteria are compared against a 0–1 fraction.
        float p_percentage = p_score / p_maxScore;
        return this.CalculateMedalRank(p_percentage);
    }

    public LeaderboardManager.MEDAL_RANK CalculateMedalRank(float percentage)
    {
        Dbg.LogEx("CalculateMedalRank, percentage : {0}", Dbg.NBLogType.COMMON_LOG, new string[]
        {
            percentage.ToString()
        });
        // Thresholds come from the game settings and are tested from gold downwards. The first one
        // met wins, so the order only grades correctly while gold ≥ silver ≥ bronze ≥ wood.
        if (percentage >= GLOBAL.GAME_SETTINGS.medal_criteria_gold)
        {
            Dbg.Log("CalculateMedalRank, medal : " + LeaderboardManager.MEDAL_RANK.GOLD, Dbg.NBLogType.COMMON_LOG);
            return LeaderboardManager.MEDAL_RANK.GOLD;
        }
        if (percentage >= GLOBAL.GAME_SETTINGS.medal_criteria_silver)
        {
            Dbg.Log("CalculateMedalRank, medal : " + LeaderboardManager.MEDAL_RANK.SILVER, Dbg.NBLogType.COMMON_LOG);
            return LeaderboardManager.MEDAL_RANK.SILVER;
        }
        if (percentage >= GLOBAL.GAME_SETTINGS.medal_criteria_bronze)
        {
            Dbg.Log("CalculateMedalRank, medal : " + LeaderboardManager.MEDAL_RANK.BRONZE, Dbg.NBLogType.COMMON_LOG);
            return LeaderboardManager.MEDAL_RANK.BRONZE;
        }
        if (percentage >= GLOBAL.GAME_SETTINGS.medal_criteria_wood)
        {
            Dbg.Log("CalculateMedalRank, medal : " + LeaderboardManager.MEDAL_RANK.WOOD, Dbg.NBLogType.COMMON_LOG);
            return LeaderboardManager.MEDAL_RANK.WOOD;
        }
        Dbg.Log("CalculateMedalRank, medal : " + LeaderboardManager.MEDAL_RANK.NONE, Dbg.NBLogType.COMMON_LOG);
        return LeaderboardManager.MEDAL_RANK.NONE;
    }

    private void OnPlayerReceivedDamage(DamageData p_damage)
    {
        // Each hit on the player adds to both the dungeon total and the current-battle total.
        this.m_TotalTakenDamage += p_damage.finalDamage;
        this.m_CurrentBattleTakenDamage += p_damage.finalDamage;
    }

    private void OnMonsterReceivedDamage(DamageData p_damage)
    {
        this.m_TotalDamage += p_damage.finalDamage;
        // Once the running total passes the defender's MaxHp, it is reset to MaxHp plus this hit's
        // damage minus the defender's missing health (MaxHp − Hp).
        if (this.m_TotalDamage > p_damage.defender.MaxHp)
        {
            this.m_TotalDamage = p_damage.defender.MaxHp;
            this.m_TotalDamage += p_damage.finalDamage - (p_damage.defender.MaxHp - p_damage.defender.Hp);
        }
        // A hit of exactly 999999 is not counted as battle damage for the current battle; any
        // other value adds to the current-battle figure.
        if (!Mathf.Approximately(p_damage.finalDamage, 999999f))
        {
            this.m_CurrentBattleDamage += p_damage.finalDamage;
        }
    }

    private void OnPowerMoveSuccess(PowerMove.MoveEnum p_move)
    {
        this.m_CurrentPowerMoveCount++;
    }

    private void OnPerfectDodgeSuccess(Player.DodgeDirection p_dir)
    {
        this.m_CurrentPerfectDodgeCount++;
    }

    private void OnPerfectBlockSuccess()
    {
        this.m_CurrentPerfectBlockCount++;
    }

    public int GetLowestMedalFromDungeon()
    {
        // The medals are read as a '|'-separated list of integers.
        string medals = PlayerPrefs.GetString("Ms:Medals", string.Empty);
        Dbg.LogEx("GetLowestMedalFromDungeon, medals string : {0}", Dbg.NBLogType.COMMON_LOG, new string[]
        {
            medals
        });
        if (medals == string.Empty)
        {
            return 0;
        }
        string[] segments = medals.Split(new char[]
        {
            '|'
        });
        // An empty string or one without any '|' returns 0.
        if (segments.Length < 2)
        {
            return 0;
        }
        // The segment after the last '|' is not parsed. For example, "3|1|2|" splits into 3, 1, 2
        // and an empty string, and yields 1.
        int[] medalValues = new int[segments.Length - 1];
        for (int i = 0; i < segments.Length - 1; i++)
        {
            // int.Parse throws on any segment that is not an integer, including an empty one
            // between two separators.
            medalValues[i] = int.Parse(segments[i]);
        }
        int lowest = medalValues[0];
        for (int j = 0; j < medalValues.Length; j++)
        {
            int medal = medalValues[j];
            if (medal < lowest)
            {
                lowest = medal;
            }
        }
        Dbg.LogEx("GetLowestMedalFromDungeon, lowest : {0}", Dbg.NBLogType.COMMON_LOG, new string[]
        {
            lowest.ToString()
        });
        return lowest;
    }

    /// <summary>
    /// Declared in ascending order, so the underlying values run from NONE (0) to GOLD (4).
    /// </summary>
    public enum MEDAL_RANK
    {
        NONE,
        WOOD,
        BRONZE,
        SILVER,
        GOLD
    }

    public delegate void LbInitCB();
}
