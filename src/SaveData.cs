/*
 * Keeps the player's profile, account links and achievement-related counters in a nested data
 * object, and moves them to and from PlayerPrefs as the application pauses, resumes, or loses and
 * regains focus. On pause, the data and a Unix pause time are written and the time scale is
 * frozen. On resume, the time scale is restored, stamina and the shield timer are advanced by the
 * seconds spent paused, and the data is reloaded. The data object mixes three storage styles:
 * fields written only by Save, setters that write through to PlayerPrefs at once, and
 * achievement-backed properties whose value lives in AchievementManager items and is cached
 * locally. Most achievement setters push one progress value to a whole tier range of items through
 * a single list-building helper.
 */
using UnityEngine;
using System;

#region Web Login
using System.Collections.Generic;
#endregion

/// <summary>
/// Singleton component that Unity calls on pause and focus changes; it owns one MsData for the
/// whole run and exposes it as GameData.
/// </summary>
public class SaveData : SingletonComponent<SaveData>
{
    /// <summary>
    /// Time scale in effect when the last pause began, so resume puts back whatever speed was
    /// running instead of assuming 1.
    /// </summary>
    private float m_curTimeScale = 1.0f;
    /// <summary>
    /// Created once with the field defaults; Load and ResetData overwrite its contents in place, so
    /// references taken from GameData stay valid across reloads.
    /// </summary>
    private MsData m_data = new MsData();
    public MsData GameData { get { return m_data; } }

    public void ResetSaveData()
    {
        m_data.ResetData();
    }

    public void ResetName()
    {
        m_data.ResetName();
    }

    public void SaveDataToPlayerPrefs()
    {
        m_data.Save();
    }

    /// <summary>
    /// Records now on the data object and under its own PlayerPrefs key; that key is not one of the
    /// MsData keys, so Load never reads it back. It is stored as a decimal string because
    /// PlayerPrefs has no long setter.
    /// </summary>
    public void SaveGamePauseTimeStamp()
    {
        m_data.PauseTimeStamp = TimeUtil.GetUnixEpochTime();
        PlayerPrefs.SetString("Ms:PauseTime", m_data.PauseTimeStamp.ToString());
    }

    /// <summary>
    /// Returns the stored stamp and caches it; each catch-up method calls this on its own during
    /// resume, so both see the same stored value.
    /// </summary>
    public long LoadGamePauseTimeStamp()
    {
        // A missing key falls back to the current time, so with no stored stamp the callers
        // compute an elapsed time of about zero.
        string timeStr = PlayerPrefs.GetString("Ms:PauseTime", TimeUtil.GetUnixEpochTime().ToString());

        long currentTimeStamp = 0;
        NBGeneric.TryParse(timeStr, out currentTimeStamp);
        m_data.PauseTimeStamp = currentTimeStamp;
        return m_data.PauseTimeStamp;
    }

    public void LoadDataFromPlayerPrefs()
    {
        m_data.Load();
    }

    /// <summary>
    /// Unity calls this with true when the app goes to the background and with false when it
    /// returns; the two halves are linked through m_curTimeScale and the stored pause stamp.
    /// </summary>
    public void OnApplicationPause(bool p_pause)
    {
        if (p_pause)
        {
            Dbg.Log("Application was paused.", Dbg.NBLogType.COMMON_LOG);
         
            // The full save runs before the pause stamp is recorded; the resume branch later reads
            // that stamp back from PlayerPrefs.
            SaveDataToPlayerPrefs();
            SaveGamePauseTimeStamp();

            // The current scale is captured before zeroing, since a scale of 0 stops scaled time
            // and Time.deltaTime while the app is in the background.
            m_curTimeScale = Time.timeScale;
            Time.timeScale = 0.0f;
        }
        else
        {
            // The scale is restored before the catch-up calls, so timers run at normal speed again
            // once stamina and the shield value have been advanced.
            Time.timeScale = m_curTimeScale;

            // Both catch-up calls run before the reload below, so they work on the in-memory state
            // that was current when the pause began.
            UpdateStamina();
            UpdateBpRemainingTime();

            Dbg.Log("Application was unpaused.", Dbg.NBLogType.COMMON_LOG);
            // Reloading overwrites fields from PlayerPrefs; fields that are not persisted, such as
            // PauseTimeStamp and LastAppRun, keep their in-memory values.
            LoadDataFromPlayerPrefs();
        }
    }

    /// <summary>
    /// Grants the stamina that would have regenerated while paused and rewinds the regen countdown.
    /// Both the player data manager and the main menu must exist, otherwise nothing changes.
    /// p_current is the seconds left before the next point, and each further point takes
    /// stamina_reset_time seconds.
    /// </summary>
    private void UpdateStamina()
    {
        if (SingletonComponent<PlayerDataManager>.Instance != null && MainMenu.Instance != null)
        {
            float p_current = MainMenu.Instance.GetStaminaCounterSecs();
            long timeStamp = LoadGamePauseTimeStamp();
            long currentTime = TimeUtil.GetUnixEpochTime();
            long timeElapsed = currentTime - timeStamp;

            // Trace with stamina_reset_time 300, a counter of 120 and 700 seconds paused: the
            // leftover is 700 % 300 = 100, the elapsed time minus the counter is 580, the count is
            // 1 + 580 / 300 = 2 points, and the counter becomes 120 - 100 = 20. A reset time of
            // zero makes the long modulo throw DivideByZeroException.
            long secondsLeftOver = timeElapsed % (long)GLOBAL.GAME_SETTINGS.stamina_reset_time;
            timeElapsed -= Mathf.FloorToInt(p_current);
            // The first point is earned once the running counter has been used up (elapsed at
            // least the counter), and each full interval after that adds one more. Long division
            // truncates toward zero, so with 10 seconds paused and 30 on the counter, -20 / 300 is
            // 0 and no point is granted.
            long count = (timeElapsed >= 0 ? 1 : 0) + (timeElapsed / (long)GLOBAL.GAME_SETTINGS.stamina_reset_time);

            MainMenu.Instance.IncreaseStaminaValue((int)count);

            // When the leftover exceeds the counter, the countdown wrapped past zero, so the
            // remainder comes from a fresh interval: with a counter of 30 and 50 seconds paused,
            // the leftover is 50 and the new counter is 300 - (50 - 30) = 280.
            if (p_current - secondsLeftOver < 0)
            {
                MainMenu.Instance.SetStaminaCounterTo(GLOBAL.GAME_SETTINGS.stamina_reset_time - (secondsLeftOver - p_current));
            }
            else
            {
                MainMenu.Instance.SetStaminaCounterTo(p_current - secondsLeftOver);
            }
        }
    }

    /// <summary>
    /// Reduces the player's timeNextShield by the seconds spent paused, under the same two guards
    /// as UpdateStamina. It reloads the pause stamp itself instead of taking a value from
    /// UpdateStamina.
    /// </summary>
    private void UpdateBpRemainingTime()
    {
        if (SingletonComponent<PlayerDataManager>.Instance != null && MainMenu.Instance != null)
        {
            var l_playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
            long timeStamp = LoadGamePauseTimeStamp();
            long currentTime = TimeUtil.GetUnixEpochTime();
            long timeElapsed = currentTime - timeStamp;
            Dbg.LogEx("Bp display, game paused, passed time: {0} ", Dbg.NBLogType.COMMON_LOG, timeElapsed.ToString());

            // Subtracting shortens the remaining time; a pause longer than the remaining time
            // leaves the value negative, because nothing here clamps it.
            l_playerData.m_userData.timeNextShield -= timeElapsed;
        }
    }

    /// <summary>
    /// Mirrors the pause handler without touching the time scale or timers: losing focus saves, and
    /// regaining focus reloads from PlayerPrefs. Where the platform reports both focus and pause
    /// changes, both handlers run and each does its own save or load.
    /// </summary>
    public void OnApplicationFocus(bool p_focus)
    {
        if (!p_focus)
        {
            Dbg.Log("Application lost focus.", Dbg.NBLogType.COMMON_LOG);
            SaveDataToPlayerPrefs();
        }
        else
        {
            Dbg.Log("Application gained focus.", Dbg.NBLogType.COMMON_LOG);
            LoadDataFromPlayerPrefs();

            UIPopupController.PrintCameraAndLayers();
        }
    }

    /// <summary>
    /// Player save data. Plain local fields persist only through Save and Load, several setters
    /// write through to PlayerPrefs, and achievement properties treat AchievementManager items as
    /// the source of truth, returning a local cache when the manager or item is missing.
    /// </summary>
    public class MsData
    {
        /// <summary>
        /// PlayerPrefs key for the receipt hash, shared by Load, Save and the ReceiptHash setter so
        /// that all three read and write the same entry.
        /// </summary>
        private const string SAVE_RECEIPT_HASH = "MsData::m_receiptHash";

        #region local data
        private string m_language = "English";
        private string m_previousLanguage = "English";
        private bool m_genderMale = true;
        private string m_valladorId = string.Empty;
        private string m_deviceId = string.Empty;
        /// <summary>
        /// The default name is also what ResetData puts in m_szFBServerName, which keeps
        /// NeedUpdateFBName false right after a reset.
        /// </summary>
        private string m_nameCharacter = GLOBAL.CHARACTER_DEFAULT_NAME;
        private bool m_nameGiven = false;
        private bool m_characterCreated = false;
        private bool m_firstTimeToRun = true;
        /// <summary>
        /// Held in memory only: neither Save nor Load reads or writes it.
        /// </summary>
        private long m_lastAppRun = 0L;
        private bool m_needVibrate = false;
        private long m_previousLeaderboardTimeStamp = 0;
        /// <summary>
        /// Load sets this to -1 when the stored string is missing or not a number, which keeps
        /// "nothing stored" distinct from 0.
        /// </summary>
        private long m_bpRemainingTime = 0;
        private int m_tutorialProgress = 0;
        /// <summary>
        /// Not written by Save; SaveData stores the pause time under its own key and copies it in
        /// here.
        /// </summary>
        private long m_pauseTimeStamp = 0;
        #endregion

        #region achievement data
        private bool m_saveOcha = false;
        private bool m_tutorialFinished = false;
        private int m_fusionSuccessCount = 0;
        /// <summary>
        /// One flag per city, indexed from 0; city index i maps to the item achievement_city_(i+1).
        /// </summary>
        private bool[] m_isCityDone = new bool[20];
        /// <summary>
        /// Fallback returned by LastAct until a value has been read from ACHIEVEMENT_ID_13.
        /// </summary>
        private int m_lastAct = 8;
        private bool m_hasEnteredAnEvent = false;
        /// <summary>
        /// Unix timestamps for event progress. A value of 0 means never set, and the week checks
        /// treat anything below 1 as absent. SaveAchievementData stores them as int.
        /// </summary>
        private long m_latestWeekFriday = 0;
        private long m_latestWeekSaturday = 0;
        private long m_latestWeekSunday = 0;
        private long m_latestWeekdayEvent = 0;
        private long m_latestWeeklyEvent = 0;
        private long m_latestMonthlyEvent = 0;
        /// <summary>
        /// Year of the last monthly-event defeat for each calendar month, from index 0 for January
        /// to index 11 for December; 0 means none yet.
        /// </summary>
        private int[] m_defeatMonthlyEventYear = new int[12];
        private int m_highestGoldInDungeon = 0;
        private int m_openPremiumTreasureCount = 0;
        private int m_openSocialTreasureCount = 0;
        private bool m_hasEvolvedAnItem = false;
        private int m_highestEvolvedTier = 0;
        private int m_monsterKillCount = 0;
        private bool m_fbLikedUs = false;
        private bool m_appStoreRateUs = false;
        #endregion

        #region web server data
        private bool m_genderChosen = false;
        #endregion

        #region Fb token
        /// <summary>
        /// Each Fb value has a server copy that holds the value last recorded as sent; the
        /// NeedUpdate properties compare the two in each pair.
        /// </summary>
        private string m_szFBID = string.Empty;
        private string m_szServerFBID = string.Empty;
        private string m_szFBServerName = string.Empty;
        private string m_szFBToken = string.Empty;
        private string m_szServerFBToken = string.Empty;
        #endregion

        #region AppStore receipt token
        private string m_szReceiptHash = string.Empty;
        #endregion

        /// <summary>
        /// Restores only the profile, language, gender, account and token fields; achievement
        /// caches, event timestamps, vibrate, bp and leaderboard values keep their current values.
        /// Nothing reaches PlayerPrefs until Save runs.
        /// </summary>
        public void ResetData()
        {
            m_language = "English";
            m_previousLanguage = "English";
            m_genderMale = true;
            m_genderChosen = false;
            m_valladorId = string.Empty;
            m_deviceId = string.Empty;
            m_nameCharacter = GLOBAL.CHARACTER_DEFAULT_NAME;
            m_nameGiven = false;
            m_characterCreated = false;
            m_firstTimeToRun = true;
            m_tutorialProgress = 0;
            m_szFBID = string.Empty;
            m_szServerFBID = string.Empty;
            // Unlike its empty field initializer, the server name is set to the default character
            // name, which equals m_nameCharacter after this reset, so NeedUpdateFBName reads false
            // until the name changes.
            m_szFBServerName = GLOBAL.CHARACTER_DEFAULT_NAME;
            m_szFBToken = string.Empty;
            m_szServerFBToken = string.Empty;
            m_szReceiptHash = string.Empty;
        }

        /// <summary>
        /// Writes only the two name keys and flushes at once, so the reset is stored even if Save
        /// is never called afterwards.
        /// </summary>
        public void ResetName()
        {
            m_nameCharacter = GLOBAL.CHARACTER_DEFAULT_NAME;
            m_nameGiven = false;
            PlayerPrefs.SetString("MsData::m_nameCharacter", m_nameCharacter);
            PlayerPrefs.SetInt("MsData::m_nameGiven", (m_nameGiven) ? (1) : (0));
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Missing int keys read as 0 and missing string keys read as empty unless a default is
        /// passed. The language comes from the device rather than the stored m_language key, while
        /// the previous language comes from storage; IsDeviceLanguageChanged compares the two. Load
        /// ends by loading the achievement timestamps, which also sends the loading progress
        /// message, so every Load, including each focus gain, sends it.
        /// </summary>
        public void Load()
        {
            m_language = NBUnity.GetPreferredLanguage();
            m_previousLanguage = PlayerPrefs.GetString("MsData::m_previousLanguage");
            // Gender defaults to male (1) when the key is missing, matching the field initializer,
            // while the chosen flag defaults to false.
            m_genderMale = PlayerPrefs.GetInt("MsData::m_genderMale", 1) > 0;
            m_genderChosen = PlayerPrefs.GetInt("MsData::m_genderChosen") > 0;
            m_valladorId = PlayerPrefs.GetString("MsData::m_valladorId");
            m_deviceId = PlayerPrefs.GetString("MsData::m_deviceId");
            m_nameCharacter = PlayerPrefs.GetString("MsData::m_nameCharacter", GLOBAL.CHARACTER_DEFAULT_NAME);
            m_nameGiven = PlayerPrefs.GetInt("MsData::m_nameGiven") > 0;
            // A missing key reads as 1 here, so a fresh install loads m_firstTimeToRun as true.
            // This matches the true set by the field initializer.
            m_firstTimeToRun = PlayerPrefs.GetInt("MsData::m_firstTimeToRun", 1) > 0;
            m_characterCreated = PlayerPrefs.GetInt("MsData::m_characterCreated") > 0;
            m_needVibrate = PlayerPrefs.GetInt("MsData::m_needVibrate", 0) > 0;

            // The server copies are loaded as well, so pending Fb updates are still detected after
            // a restart.
            m_szFBID = PlayerPrefs.GetString("MsData::m_fbid");
            m_szServerFBID = PlayerPrefs.GetString("MsData::m_serverfbid");
            m_szFBServerName = PlayerPrefs.GetString("MsData::m_serverfbname");
            m_szFBToken = PlayerPrefs.GetString("MsData::m_fbtoken");
            m_szServerFBToken = PlayerPrefs.GetString("MsData::m_serverfbtoken");

            m_szReceiptHash = PlayerPrefs.GetString(SAVE_RECEIPT_HASH);

            long lOutVal = 0;
            // Both long values are stored as strings. Their keys use a single colon, and Save
            // writes the same spelling, so the two must always be changed together.
            if (long.TryParse(PlayerPrefs.GetString("MsData:m_bpRemainingTime"), out lOutVal))
            {
                m_bpRemainingTime = lOutVal;
            }
            else
            {
                m_bpRemainingTime = -1;
            }
            if (long.TryParse(PlayerPrefs.GetString("MsData:m_previousLeaderboardTimeStamp"), out lOutVal))
            {
                m_previousLeaderboardTimeStamp = lOutVal;
            }
            else
            {
                m_previousLeaderboardTimeStamp = -1;
            }
            LoadAchievementData();
        }

        /// <summary>
        /// Writes every persisted field and flushes once with PlayerPrefs.Save at the end, so the
        /// achievement block written by SaveAchievementData is flushed in the same call. Tutorial
        /// progress is written under the m_completeTutorial key.
        /// </summary>
        public void Save()
        {
            PlayerPrefs.SetString("MsData::m_previousLanguage", m_previousLanguage);
            PlayerPrefs.SetString("MsData::m_language", m_language);
            PlayerPrefs.SetInt("MsData::m_genderMale", (m_genderMale) ? (1) : (0));
            PlayerPrefs.SetInt("MsData::m_genderChosen", (m_genderChosen) ? (1) : (0));
            PlayerPrefs.SetString("MsData::m_valladorId", m_valladorId);
            PlayerPrefs.SetString("MsData::m_deviceId", m_deviceId);
            PlayerPrefs.SetString("MsData::m_nameCharacter", m_nameCharacter);
            PlayerPrefs.SetInt("MsData::m_nameGiven", (m_nameGiven) ? (1) : (0));
            PlayerPrefs.SetInt("MsData::m_firstTimeToRun", (m_firstTimeToRun) ? (1) : (0));
            PlayerPrefs.SetInt("MsData::m_completeTutorial", m_tutorialProgress);
            PlayerPrefs.SetInt("MsData::m_needVibrate", (m_needVibrate) ? (1) : (0));

            PlayerPrefs.SetString("MsData::m_fbid", m_szFBID);
            PlayerPrefs.SetString("MsData::m_serverfbid", m_szServerFBID);
            PlayerPrefs.SetString("MsData::m_serverfbname", m_szFBServerName);
            PlayerPrefs.SetString("MsData::m_fbtoken", m_szFBToken);
            PlayerPrefs.SetString("MsData::m_serverfbtoken", m_szServerFBToken);

            PlayerPrefs.SetString("MsData:m_bpRemainingTime", m_bpRemainingTime.ToString());
            PlayerPrefs.SetString("MsData:m_previousLeaderboardTimeStamp", m_previousLeaderboardTimeStamp.ToString());

            PlayerPrefs.SetString(SAVE_RECEIPT_HASH, m_szReceiptHash);

            SaveAchievementData();

            PlayerPrefs.Save();
        }

        /// <summary>
        /// Updates memory and the stored string but does not flush; the value reaches disk with the
        /// next PlayerPrefs.Save, for example the one inside Save.
        /// </summary>
        public void SavePreviousLbdTimeStamp(long p_timeStamp)
        {
            m_previousLeaderboardTimeStamp = p_timeStamp;
            PlayerPrefs.SetString("MsData:m_previousLeaderboardTimeStamp", m_previousLeaderboardTimeStamp.ToString());

        }

        /// <summary>
        /// Reads storage rather than the cached field, so a value set by SavePreviousLbdTimeStamp
        /// is returned even before a flush; the result is -1 when the entry is missing or
        /// unparseable.
        /// </summary>
        public long LoadPreviousLbdTimeStamp()
        {
            long lOutVal = 0;
            if (long.TryParse(PlayerPrefs.GetString("MsData:m_previousLeaderboardTimeStamp"), out lOutVal))
            {
                m_previousLeaderboardTimeStamp = lOutVal;
            }
            else
            {
                m_previousLeaderboardTimeStamp = -1;
            }
            return m_previousLeaderboardTimeStamp;
        }

        #region local data getter/setter
        public long LastAppRun
        {
            get { return m_lastAppRun; }
            set { m_lastAppRun = value; }
        }

        public string Language
        {
            get { return m_language; }
            set { m_language = value; }
        }

        public bool IsMale()
        {
            return m_genderMale;
        }

        /// <summary>
        /// Choosing a gender always marks it as chosen; only ResetData or a Load of stored values
        /// clears the chosen flag again.
        /// </summary>
        public void SetMale(bool p_value)
        {
            m_genderMale = p_value;
            m_genderChosen = true;
        }
        public bool IsGenderChosen()
        {
            return m_genderChosen;
        }

        public string ValladorId
        {
            get { return m_valladorId; }
        }

        public string DeviceId
        {
            get { return m_deviceId; }
        }

        public long PauseTimeStamp
        {
            get { return m_pauseTimeStamp; }
            set { m_pauseTimeStamp = value; }

        }

        public long BpRemainingTime
        {
            get { return m_bpRemainingTime; }
            set { m_bpRemainingTime = value; }

        }

        /// <summary>
        /// An update is only needed once an account id has been stored and the device id differs
        /// from the one passed in. p_valladorId is only logged.
        /// </summary>
        public bool NeedToUpdateDeviceID(string p_valladorId, string p_deviceId)
        {
            Dbg.Log("[NeedToUpdateDeviceID] fromSaveFile NID : " + m_valladorId + " DID: " + m_deviceId
                + "\nFromValladorPlatform NID : " + p_valladorId + " DID : " + p_deviceId, Dbg.NBLogType.COMMON_LOG);
            return m_valladorId != string.Empty && m_deviceId != p_deviceId;
        }
        /// <summary>
        /// Memory only: the pair is written on the next Save, and NeedToUpdateDeviceID compares
        /// against these values until then.
        /// </summary>
        public void SetValladorAccount(string p_valladorId, string p_deviceId)
        {
            m_valladorId = p_valladorId;
            m_deviceId = p_deviceId;
        }

        /// <summary>
        /// Re-reads the stored flag on every call, so the stored value always replaces the cached
        /// m_nameGiven.
        /// </summary>
        public bool IsNameGiven()
        {
            m_nameGiven = PlayerPrefs.GetInt("MsData::m_nameGiven", 0) > 0 ? true : false;
            return m_nameGiven;
        }

        public string CharacterName
        {
            get { return m_nameCharacter; }
            // Any assignment, including the default name, marks the name as given and flushes both
            // keys immediately.
            set
            {
                m_nameCharacter = value;
                m_nameGiven = true;
                PlayerPrefs.SetInt("MsData::m_nameGiven", (m_nameGiven) ? (1) : (0));
                PlayerPrefs.SetString("MsData::m_nameCharacter", m_nameCharacter);
                PlayerPrefs.Save();
            }
        }

        public bool CharacterCreated
        {
            // The getter reads storage every time and logs the raw value, while the setter writes
            // through and flushes, so the two stay in step without a Save.
            get { int saveVal = PlayerPrefs.GetInt("MsData::m_characterCreated", 0); Dbg.Log("MsData::m_characterCreated is " + saveVal, Dbg.NBLogType.COMMON_LOG); m_characterCreated = (saveVal > 0); return m_characterCreated; }
            set { m_characterCreated = value; PlayerPrefs.SetInt("MsData::m_characterCreated", (m_characterCreated) ? (1) : (0)); PlayerPrefs.Save(); }
        }
        
        public bool IsFirstTimeToRun
        {
            get { return m_firstTimeToRun; }
            set { m_firstTimeToRun = value; }
        }

        /// <summary>
        /// Matching ignores case through ToLower, so "Japanese" gives "jp". Anything unrecognised,
        /// including an empty string, falls back to "en", and a null argument throws
        /// NullReferenceException at ToLower.
        /// </summary>
        public static string ToShorthandLanguage(string p_language)
        {
            p_language = p_language.ToLower();

            if (p_language == "english") { return "en"; }
            else if (p_language == "japanese") { return "jp"; }
            else if (p_language == "chinese") { return "ch"; }
            else if (p_language == "korean") { return "kr"; }
            else { return "en"; } // default english
        }
        /// <summary>
        /// Reloads the previous language from storage and compares it with the device language that
        /// Load put in m_language. A missing key reads as empty, so the result counts as changed
        /// until SaveDeviceLanguage has run once.
        /// </summary>
        public bool IsDeviceLanguageChanged
        {
            get 
            {
                m_previousLanguage = PlayerPrefs.GetString("MsData::m_previousLanguage");
                bool truth = m_previousLanguage != m_language;
                return truth;
            }
        }

        /// <summary>
        /// Marks the current language as seen and flushes, so IsDeviceLanguageChanged reads false
        /// afterwards until the device language differs again.
        /// </summary>
        public void SaveDeviceLanguage()
        {
            m_previousLanguage = m_language;
            PlayerPrefs.SetString("MsData::m_previousLanguage", m_previousLanguage);
            PlayerPrefs.SetString("MsData::m_language", m_language);
            PlayerPrefs.Save();
        }
        #endregion

        #region Fb FBID
        public string FBID
        {
	        get{return m_szFBID;}
            // Write-through with an immediate flush; the server copy is left alone, so
            // NeedUpdateFBID turns true when the new id differs from it.
            set
            {
                m_szFBID = value;
                PlayerPrefs.SetString("MsData::m_fbid", m_szFBID);
                PlayerPrefs.Save();
            }
        }

	    public string ServerFBID
        {
            get{ return m_szServerFBID; }
        }

    	public bool NeedUpdateFBID
        {
            // A pending upload needs a non-empty id that differs from the id last recorded as
            // sent, so an empty id never reports one.
            get{ return ((m_szFBID.CompareTo(string.Empty) != 0) && (m_szFBID != m_szServerFBID));}
            // The NeedUpdate setters act only on false: after a successful upload the caller
            // assigns false, and the current value is copied into the server copy and flushed.
            // Assigning true does nothing.
            set
            {
                if(!value && (m_szFBID.CompareTo(m_szServerFBID) != 0))
                {
                    m_szServerFBID = m_szFBID;
                    PlayerPrefs.SetString("MsData::m_serverfbid", m_szServerFBID);
                    PlayerPrefs.Save();
                }
            }
        }

	    public string ServerFBName
        {
            get{ return m_szFBServerName; }
        }
        public bool NeedUpdateFBName
        {
            // Compares the character name with the name last recorded as sent; any difference,
            // including right after a rename through CharacterName, reports a pending update.
            get { return (m_nameCharacter.CompareTo(m_szFBServerName) != 0); }
            set
            {
                if (!value && (m_nameCharacter.CompareTo(m_szFBServerName) != 0))
                {
                    m_szFBServerName = m_nameCharacter;
                    PlayerPrefs.SetString("MsData::m_serverfbname", m_szFBServerName);
                    PlayerPrefs.Save();
                }
            }
        }

	    public string FBToken
        {
	        get{return m_szFBToken;}
            set
            {
        		m_szFBToken = value;
                PlayerPrefs.SetString("MsData::m_fbtoken", m_szFBToken);
                PlayerPrefs.Save();
            }
        }

	    public string ServerFBToken
        {
            get{ return m_szServerFBToken; }
        }

    	public bool NeedUpdateFBToken
        {
            // Unlike NeedUpdateFBID, there is no empty check, so an empty token still reports a
            // pending update while its server copy is non-empty.
            get{ return (m_szFBToken.CompareTo(m_szServerFBToken) != 0);}
            set
            {
                if(!value && (m_szFBToken.CompareTo(m_szServerFBID) != 0))
                {
                    m_szServerFBToken = m_szFBToken;
                    PlayerPrefs.SetString("MsData::m_serverfbtoken",m_szServerFBToken);
                    PlayerPrefs.Save();
                }
            }
        }
        #endregion

        #region AppStore Receipt hash
        public string ReceiptHash
        {
            get
            {
                return m_szReceiptHash;
            }
            // Write-through with an immediate flush under the shared receipt key.
            set
            {
                m_szReceiptHash = value;

                PlayerPrefs.SetString(SAVE_RECEIPT_HASH, m_szReceiptHash);
                PlayerPrefs.Save();
            }
        }
        #endregion

        #region achievement data getter/setter

        /// <summary>
        /// Builds the item list for one AchievementManager update: ids run from p_startId to
        /// p_endId inclusive, each is looked up as prefix plus number, and the progress is set on
        /// the returned item. For example, (9, 13, 5) yields ACHIEVEMENT_ID_9 through
        /// ACHIEVEMENT_ID_13, each at progress 5. The list is empty when p_endId is below p_startId
        /// or when the manager is missing.
        /// </summary>
        public List<AchievementManager.AchievementItem> PrepareAchiItemList(int p_startId, int p_endId, int p_progress, string p_idPrefix = "ACHIEVEMENT_ID_")
        {
            if (SingletonComponent<AchievementManager>.Instance != null)
            {
                List<AchievementManager.AchievementItem> achieList = new List<AchievementManager.AchievementItem>();
                achieList.Clear();
                int id = p_startId;

                while (id < p_endId + 1)
                {
                    AchievementManager.AchievementItem item = SingletonComponent<AchievementManager>.Instance.GetAchievement(p_idPrefix + id.ToString());
                    if (item != null)
                    {
                        item.progress = p_progress;
                    }
                    else
                    {
                        Dbg.LogWarnEx("Unable to find achievement id : {0}",Dbg.NBLogType.COMMON_LOG, p_idPrefix + id.ToString());
                    }

                    // A missing id is still added as a null entry, so the list always holds
                    // p_endId - p_startId + 1 slots and the receiver sees nulls for the ids it
                    // lacks.
                    achieList.Add(item);
                    id++;
                }
                return achieList;
            }
            else
            {
                Dbg.LogWarn("[Warn] The AchievementManager.Instance is null", Dbg.NBLogType.COMMON_WARNING);
                return  new List<AchievementManager.AchievementItem>();
            }
        }

        /// <summary>
        /// The achievement-backed properties share one pattern. The getter refreshes the cache from
        /// a single item and falls back to the cache when the manager or item is missing. The
        /// setter stores and pushes the value only when the manager exists, so without a manager
        /// the cache stays unchanged too. Here the item is achievement_tutorial_1, and any progress
        /// above 0 means true.
        /// </summary>
        public bool SaveOcha
        {
            get
            {
                if (SingletonComponent<AchievementManager>.Instance != null)
                {
                    AchievementManager.AchievementItem item = SingletonComponent<AchievementManager>.Instance.GetAchievement("achievement_tutorial_1");
                    if (item != null)
                    {
                        m_saveOcha = (item.progress > 0) ? true : false;
                    }
                }
                else
                {
                    Dbg.LogWarn("[Warn] The AchievementManager.Instance is null", Dbg.NBLogType.COMMON_WARNING);
                }
                return m_saveOcha;
            }
            set
            {
                if (SingletonComponent<AchievementManager>.Instance != null)
                {
                    m_saveOcha = value;
                    int updatedprogress = m_saveOcha ? ((int)1) : ((int)0);
                    SingletonComponent<AchievementManager>.Instance.UpdateAchievementProgress(PrepareAchiItemList(1, 1, updatedprogress, "achievement_tutorial_"));
                }
                else
                {
                    Dbg.LogWarn("[Warn] The AchievementManager.Instance is null, the achievement progress is not updated.", Dbg.NBLogType.COMMON_WARNING);
                }
            }
        }

        /// <summary>
        /// Backed by achievement_tutorial_2; TutorialProgress assigns true here once the name-entry
        /// tutorial step is complete.
        /// </summary>
        public bool TutorialFinished
        {
            get
            {
                if (SingletonComponent<AchievementManager>.Instance != null)
                {
                    AchievementManager.AchievementItem item = SingletonComponent<AchievementManager>.Instance.GetAchievement("achievement_tutorial_2");
                    if (item != null)
                    {
                        m_tutorialFinished = (item.progress > 0) ? true : false;
                    }
                }
                else
                {
                    Dbg.LogWarn("[Warn] The AchievementManager.Instance is null", Dbg.NBLogType.COMMON_WARNING);
                }
                return m_tutorialFinished;
            }
            set
            {
                if (SingletonComponent<AchievementManager>.Instance != null)
                {
                    m_tutorialFinished = value;
                    int updatedprogress = m_tutorialFinished ? 1 : 0;
                    SingletonComponent<AchievementManager>.Instance.UpdateAchievementProgress(PrepareAchiItemList(2, 2, updatedprogress, "achievement_tutorial_"));
                }
                else
                {
                    Dbg.LogWarn("[Warn] The AchievementManager.Instance is null, the achievement progress is not updated.", Dbg.NBLogType.COMMON_WARNING);
                }
            }
        }

        /// <summary>
        /// The getter reads only the top tier, achievement_fusion_5, while the setter writes the
        /// same count to all five tiers: setting 3 puts progress 3 on achievement_fusion_1 through
        /// achievement_fusion_5.
        /// </summary>
        public int FusionSuccessCount
        {
            get
            {
                if (SingletonComponent<AchievementManager>.Instance != null)
                {
                    AchievementManager.AchievementItem item = SingletonComponent<AchievementManager>.Instance.GetAchievement("achievement_fusion_5");
                    if (item != null)
                    {
                        m_fusionSuccessCount = item.progress;
                    }
                }
                else
                {
                    Dbg.LogWarn("[Warn] The AchievementManager.Instance is null", Dbg.NBLogType.COMMON_WARNING);
                }
                return m_fusionSuccessCount;
            }
            set
            {
                if (SingletonComponent<AchievementManager>.Instance != null)
                {
                    m_fusionSuccessCount = value;
                    SingletonComponent<AchievementManager>.Instance.UpdateAchievementProgress(PrepareAchiItemList(1, 5, m_fusionSuccessCount, "achievement_fusion_"));
                }
                else
                {
                    Dbg.LogWarn("[Warn] The AchievementManager.Instance is null, the achievement progress is not updated.", Dbg.NBLogType.COMMON_WARNING);
                }
            }
        }

        /// <summary>
        /// Only the upper bound of 20 is checked, so callers must pass a non-negative index. An
        /// out-of-range index or a missing manager returns false without logging. A found item
        /// refreshes the cached flag, but the cached array is never returned on its own.
        /// </summary>
        public bool IsCityDone(int p_index)
        {
            if (p_index < m_isCityDone.Length && SingletonComponent<AchievementManager>.Instance != null)
            {
                AchievementManager.AchievementItem item = SingletonComponent<AchievementManager>.Instance.GetAchievement("achievement_city_" + (p_index + 1).ToString());
                if (item != null)
                {
                    m_isCityDone[p_index] = item.progress > 0;

                    if (item != null)
                    {
                        return item.progress > 0;
                    }
                }
                else
                {
                    Dbg.LogWarn("Unable to find the achievement id : achievement_city_" + (p_index + 1).ToString(), Dbg.NBLogType.COMMON_WARNING);
                }
            }
            return false;
        }

        /// <summary>
        /// Index i updates achievement_city_(i+1). An index of 20 or more takes the same warning
        /// branch as a missing manager and changes nothing.
        /// </summary>
        public void SetIsCityDone(int p_index, bool p_done)
        {
            if (p_index < m_isCityDone.Length && SingletonComponent<AchievementManager>.Instance != null)
            {
                m_isCityDone[p_index] = p_done;
                int updatedprogress = p_done ? 1 : 0;
                SingletonComponent<AchievementManager>.Instance.UpdateAchievementProgress(PrepareAchiItemList(p_index + 1, p_index + 1, updatedprogress, "achievement_city_"));
            }
            else
            {
                Dbg.LogWarn("[Warn] The AchievementManager.Instance is null, the achievement progress is not updated.", Dbg.NBLogType.COMMON_WARNING);
            }
        }

        /// <summary>
        /// Read from ACHIEVEMENT_ID_13 and written to ACHIEVEMENT_ID_9 through ACHIEVEMENT_ID_13
        /// using the default prefix; until an item has been read, the initial 8 is returned.
        /// </summary>
        public int LastAct
        {
            get
            {
                if (SingletonComponent<AchievementManager>.Instance != null)
                {
                    AchievementManager.AchievementItem item = SingletonComponent<AchievementManager>.Instance.GetAchievement("ACHIEVEMENT_ID_13");
                    if (item != null)
                    {
                        m_lastAct = item.progress;
                    }
                }
                else
                {
                    Dbg.LogWarn("[Warn] The AchievementManager.Instance is null", Dbg.NBLogType.COMMON_WARNING);
                }
                return m_lastAct;
            }
            set
            {
                if (SingletonComponent<AchievementManager>.Instance != null)
                {
                    m_lastAct = value;
                    SingletonComponent<AchievementManager>.Instance.UpdateAchievementProgress(PrepareAchiItemList(9, 13, m_lastAct));
                }
                else
                {
                    Dbg.LogWarn("[Warn] The AchievementManager.Instance is null, the achievement progress is not updated.", Dbg.NBLogType.COMMON_WARNING);
                }
            }
        }

        /// <summary>
        /// Backed by achievement_event_1, with the same read-refresh and write-push pattern as the
        /// other flags.
        /// </summary>
        public bool HasEnteredAnEvent
        {
            get
            {
                if (SingletonComponent<AchievementManager>.Instance != null)
                {
                    AchievementManager.AchievementItem item = SingletonComponent<AchievementManager>.Instance.GetAchievement("achievement_event_1");
                    if (item != null)
                    {
                        m_hasEnteredAnEvent = (item.progress > 0) ? true : false;
                    }
                }
                else
                {
                    Dbg.LogWarn("[Warn] The AchievementManager.Instance is null", Dbg.NBLogType.COMMON_WARNING);
                }
                return m_hasEnteredAnEvent;
            }
            set
            {
                if (SingletonComponent<AchievementManager>.Instance != null)
                {
                    m_hasEnteredAnEvent = value;
                    int updatedprogress = m_hasEnteredAnEvent ? ((int)1) : ((int)0);
                    SingletonComponent<AchievementManager>.Instance.UpdateAchievementProgress(PrepareAchiItemList(1, 1, updatedprogress, "achievement_event_"));
                }
                else
                {
                    Dbg.LogWarn("[Warn] The AchievementManager.Instance is null, the achievement progress is not updated.", Dbg.NBLogType.COMMON_WARNING);
                }
            }
        }

        /// <summary>
        /// The Friday, Saturday and Sunday setters drive achievement_event_2 as a three-step chain:
        /// Friday always sets progress 1, Saturday raises 1 to 2, and Sunday raises 2 to 3. Setting
        /// Sunday before Saturday leaves the progress at 1, and a later Friday restarts the chain
        /// at 1. The timestamp is stored even when the manager is missing.
        /// </summary>
        public long LatestWeekFriday
        {
            get
            {
                return m_latestWeekFriday;
            }
            set
            {
                m_latestWeekFriday = value;
                if (SingletonComponent<AchievementManager>.Instance != null)
                {
                    SingletonComponent<AchievementManager>.Instance.UpdateAchievementProgress(PrepareAchiItemList(2, 2, 1, "achievement_event_"));
                }
                else
                {
                    Dbg.LogWarn("[Warn] The AchievementManager.Instance is null, the achievement progress is not updated.", Dbg.NBLogType.COMMON_WARNING);
                }
            }
        }

        public long LatestWeekSaturday
        {
            get
            {
                return m_latestWeekSaturday;
            }
            set
            {
                m_latestWeekSaturday = value;
                if (SingletonComponent<AchievementManager>.Instance != null)
                {
                    AchievementManager.AchievementItem item = SingletonComponent<AchievementManager>.Instance.GetAchievement("achievement_event_2");
                    if (item != null && item.progress == 1)
                    {
                        // The increment is applied to the item that GetAchievement returned, and
                        // PrepareAchiItemList then sets the same value again before sending.
                        item.progress += 1;
                        SingletonComponent<AchievementManager>.Instance.UpdateAchievementProgress(PrepareAchiItemList(2, 2, item.progress, "achievement_event_"));
                    }
                }
                else
                {
                    Dbg.LogWarn("[Warn] The AchievementManager.Instance is null, the achievement progress is not updated.", Dbg.NBLogType.COMMON_WARNING);
                }
            }
        }

        public long LatestWeekSunday
        {
            get
            {
                return m_latestWeekSunday;
            }
            set
            {
                m_latestWeekSunday = value;
                if (SingletonComponent<AchievementManager>.Instance != null)
                {
                    AchievementManager.AchievementItem item = SingletonComponent<AchievementManager>.Instance.GetAchievement("achievement_event_2");
                    if (item != null && item.progress == 2)
                    {
                        item.progress += 1;
                        SingletonComponent<AchievementManager>.Instance.UpdateAchievementProgress(PrepareAchiItemList(2, 2, item.progress, "achievement_event_"));
                    }
                }
                else
                {
                    Dbg.LogWarn("[Warn] The AchievementManager.Instance is null, the achievement progress is not updated.", Dbg.NBLogType.COMMON_WARNING);
                }
            }
        }

        /// <summary>
        /// Read-only views of the timestamps that the Defeat setters write.
        /// </summary>
        public long LatestWeekdayEvent
        {
            get { return m_latestWeekdayEvent; }
        }

        public long LatestWeeklyEvent
        {
            get { return m_latestWeeklyEvent; }
        }

        public long LatestMonthlyEvent
        {
            get { return m_latestMonthlyEvent; }
        }

        /// <summary>
        /// Each of the three Defeat setters stores its timestamp and then sends achievement_event_3
        /// with progress 1 once the weekday, weekly and monthly defeats all share a week number.
        /// The check runs on every assignment, so later defeats in a qualifying week send it again.
        /// </summary>
        public long DefeatWeekdayEvent
        {
            get
            {
                return m_latestWeekdayEvent;
            }
            set
            {
                m_latestWeekdayEvent = value;
                if (AllEventTypesDefeatedInOneWeek())
                {
                    if (SingletonComponent<AchievementManager>.Instance != null)
                    {
                        SingletonComponent<AchievementManager>.Instance.UpdateAchievementProgress(PrepareAchiItemList(3, 3, 1, "achievement_event_"));
                    }
                    else
                    {
                        Dbg.LogWarn("[Warn] The AchievementManager.Instance is null, the achievement progress is not updated.", Dbg.NBLogType.COMMON_WARNING);
                    }
                }
            }
        }

        public long DefeatWeeklyEvent
        {
            get
            {
                return m_latestWeeklyEvent;
            }
            set
            {
                m_latestWeeklyEvent = value;
                if (AllEventTypesDefeatedInOneWeek())
                {
                    if (SingletonComponent<AchievementManager>.Instance != null)
                    {
                        SingletonComponent<AchievementManager>.Instance.UpdateAchievementProgress(PrepareAchiItemList(3, 3, 1, "achievement_event_"));
                    }
                    else
                    {
                        Dbg.LogWarn("[Warn] The AchievementManager.Instance is null, the achievement progress is not updated.", Dbg.NBLogType.COMMON_WARNING);
                    }
                }
            }
        }

        public long DefeatMonthlyEvent
        {
            get
            {
                return m_latestMonthlyEvent;
            }
            set
            {
                m_latestMonthlyEvent = value;
                if (AllEventTypesDefeatedInOneWeek())
                {
                    if (SingletonComponent<AchievementManager>.Instance != null)
                    {
                        SingletonComponent<AchievementManager>.Instance.UpdateAchievementProgress(PrepareAchiItemList(3, 3, 1, "achievement_event_"));
                    }
                    else
                    {
                        Dbg.LogWarn("[Warn] The AchievementManager.Instance is null, the achievement progress is not updated.", Dbg.NBLogType.COMMON_WARNING);
                    }
                }
            }
        }

        /// <summary>
        /// Month names must match exactly in upper-case English; any other string changes nothing
        /// but still runs the all-months check. Once every month holds the same non-zero year,
        /// achievement_event_4 is sent with progress 1, and it is sent again on each later call
        /// while that remains true.
        /// </summary>
        public void SetYearForMonth(string p_monthStr, int p_year)
        {
            switch (p_monthStr)
            {
                case "JANUARY":
                    m_defeatMonthlyEventYear[0] = p_year;
                    break;
                case "FEBRUARY":
                    m_defeatMonthlyEventYear[1] = p_year;
                    break;
                case "MARCH":
                    m_defeatMonthlyEventYear[2] = p_year;
                    break;
                case "APRIL":
                    m_defeatMonthlyEventYear[3] = p_year;
                    break;
                case "MAY":
                    m_defeatMonthlyEventYear[4] = p_year;
                    break;
                case "JUNE":
                    m_defeatMonthlyEventYear[5] = p_year;
                    break;
                case "JULY":
                    m_defeatMonthlyEventYear[6] = p_year;
                    break;
                case "AUGUST":
                    m_defeatMonthlyEventYear[7] = p_year;
                    break;
                case "SEPTEMBER":
                    m_defeatMonthlyEventYear[8] = p_year;
                    break;
                case "OCTOBER":
                    m_defeatMonthlyEventYear[9] = p_year;
                    break;
                case "NOVEMBER":
                    m_defeatMonthlyEventYear[10] = p_year;
                    break;
                case "DECEMBER":
                    m_defeatMonthlyEventYear[11] = p_year;
                    break;
                default:
                    break;
            }

            if (IsMonthsAllSameYear())
            {
                if (SingletonComponent<AchievementManager>.Instance != null)
                {
                    SingletonComponent<AchievementManager>.Instance.UpdateAchievementProgress(PrepareAchiItemList(4, 4, 1, "achievement_event_"));
                }
                else
                {
                    Dbg.LogWarn("[Warn] The AchievementManager.Instance is null, the achievement progress is not updated.", Dbg.NBLogType.COMMON_WARNING);
                }
            }
        }

        /// <summary>
        /// p_month is a 0-based index from 0 for January to 11 for December; any other value throws
        /// IndexOutOfRangeException.
        /// </summary>
        public int GetYearForMonth(int p_month)
        {
            return m_defeatMonthlyEventYear[p_month];
        }

        /// <summary>
        /// Compares months 1 to 11 with month 0 and rejects a zero among them. A zero in month 0
        /// cannot equal the non-zero others, so true means all twelve months share one non-zero
        /// year.
        /// </summary>
        public bool IsMonthsAllSameYear()
        {
            for (int i = 1; i < 12; i++)
            {
                if (m_defeatMonthlyEventYear[i] == 0)
                {
                    return false;
                }
                if (m_defeatMonthlyEventYear[0] != m_defeatMonthlyEventYear[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// All three stamps must be set to at least 1. Friday and Saturday must share a week number
        /// and Sunday must have the next one, so the result depends on where TimeUtil.GetWeekNumber
        /// starts a week.
        /// </summary>
        public bool IsConsecutiveWeekend()
        {
            if (m_latestWeekFriday < 1 || m_latestWeekSaturday < 1 || m_latestWeekSunday < 1)
            {
                return false;
            }

            int fridayWeekNumber = TimeUtil.GetWeekNumber(m_latestWeekFriday);

            if (fridayWeekNumber == TimeUtil.GetWeekNumber(m_latestWeekSaturday) &&
                fridayWeekNumber + 1 == TimeUtil.GetWeekNumber(m_latestWeekSunday))
            {
                return true;
            }

            return false;
        }

        public bool IsSameWeek(long p_timeStamp1, long p_timeStamp2)
        {
            int weekNumber1 = TimeUtil.GetWeekNumber(p_timeStamp1);
            return weekNumber1 == TimeUtil.GetWeekNumber(p_timeStamp2);
        }

        /// <summary>
        /// Order matters: the result is true only when the second stamp's week number is exactly
        /// one more than the first's.
        /// </summary>
        public bool IsNextWeek(long p_timeStamp1, long p_timeStamp2)
        {
            int weekNumber1 = TimeUtil.GetWeekNumber(p_timeStamp1);
            return weekNumber1 + 1 == TimeUtil.GetWeekNumber(p_timeStamp2);
        }

        /// <summary>
        /// Needs all three stamps set; the weekday stamp's week number is the reference that the
        /// weekly and monthly stamps must both match.
        /// </summary>
        public bool AllEventTypesDefeatedInOneWeek()
        {
            if (m_latestWeekdayEvent < 1 || m_latestMonthlyEvent < 1 || m_latestWeeklyEvent < 1)
            {
                return false;
            }

            int weekdayWeekNumber = TimeUtil.GetWeekNumber(m_latestWeekdayEvent);

            if (weekdayWeekNumber == TimeUtil.GetWeekNumber(m_latestWeeklyEvent) &&
                weekdayWeekNumber == TimeUtil.GetWeekNumber(m_latestMonthlyEvent))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Read from achievement_igc_5 and pushed to achievement_igc_1 through achievement_igc_5,
        /// the same top-tier-read, all-tiers-write pattern as FusionSuccessCount.
        /// </summary>
        public int HighestGoldInDungeon
        {
            get
            {
                if (SingletonComponent<AchievementManager>.Instance != null)
                {
                    AchievementManager.AchievementItem item = SingletonComponent<AchievementManager>.Instance.GetAchievement("achievement_igc_5");
                    if (item != null)
                    {
                        m_highestGoldInDungeon = item.progress;
                    }
                }
                else
                {
                    Dbg.LogWarn("[Warn] The AchievementManager.Instance is null", Dbg.NBLogType.COMMON_WARNING);
                }
                return m_highestGoldInDungeon;
            }
            set
            {
                if (SingletonComponent<AchievementManager>.Instance != null)
                {
                    m_highestGoldInDungeon = value;
                    SingletonComponent<AchievementManager>.Instance.UpdateAchievementProgress(PrepareAchiItemList(1, 5, m_highestGoldInDungeon, "achievement_igc_"));
                }
                else
                {
                    Dbg.LogWarn("[Warn] The AchievementManager.Instance is null, the achievement progress is not updated.", Dbg.NBLogType.COMMON_WARNING);
                }
            }
        }

        public int OpenPremiumTreasureCount
        {
            get
            {
                if (SingletonComponent<AchievementManager>.Instance != null)
                {
                    AchievementManager.AchievementItem item = SingletonComponent<AchievementManager>.Instance.GetAchievement("achievement_epic_4");
                    if (item != null)
                    {
                        m_openPremiumTreasureCount = item.progress;
                    }
                }
                else
                {
                    Dbg.LogWarn("[Warn] The AchievementManager.Instance is null", Dbg.NBLogType.COMMON_WARNING);
                }
                return m_openPremiumTreasureCount;
            }
            set
            {
                // While the TutorialManager exists, is enabled and its Gacha step is not complete,
                // the assignment is ignored entirely, including the cache. Otherwise the count
                // goes to achievement_epic_1 through achievement_epic_4 and is read back from
                // achievement_epic_4.
                if (SingletonComponent<TutorialManager>.Instance != null && SingletonComponent<TutorialManager>.Instance.enabled
                    && !SingletonComponent<TutorialManager>.Instance.IsCompleted(Tutorial.State.Gacha))
                {
                    Dbg.Log("It's tutorial gacha, no need to inform to server to update the achievement progress",Dbg.NBLogType.COMMON_LOG);
                }
                else if (SingletonComponent<AchievementManager>.Instance != null)
                {
                    m_openPremiumTreasureCount = value;
                    SingletonComponent<AchievementManager>.Instance.UpdateAchievementProgress(PrepareAchiItemList(1, 4, m_openPremiumTreasureCount, "achievement_epic_"));
                }
                else
                {
                    Dbg.LogWarn("[Warn] The AchievementManager.Instance is null, the achievement progress is not updated.", Dbg.NBLogType.COMMON_WARNING);
                }
            }
        }

        /// <summary>
        /// Read from achievement_common_5 and pushed to achievement_common_1 through
        /// achievement_common_5.
        /// </summary>
        public int OpenSocialTreasureCount
        {
            get
            {
                if (SingletonComponent<AchievementManager>.Instance != null)
                {
                    AchievementManager.AchievementItem item = SingletonComponent<AchievementManager>.Instance.GetAchievement("achievement_common_5");
                    if (item != null)
                    {
                        m_openSocialTreasureCount = item.progress;
                    }
                }
                else
                {
                    Dbg.LogWarn("[Warn] The AchievementManager.Instance is null", Dbg.NBLogType.COMMON_WARNING);
                }
                return m_openSocialTreasureCount;
            }
            set
            {
                if (SingletonComponent<AchievementManager>.Instance != null)
                {
                    m_openSocialTreasureCount = value;
                    SingletonComponent<AchievementManager>.Instance.UpdateAchievementProgress(PrepareAchiItemList(1, 5, m_openSocialTreasureCount, "achievement_common_"));
                }
                else
                {
                    Dbg.LogWarn("[Warn] The AchievementManager.Instance is null, the achievement progress is not updated.", Dbg.NBLogType.COMMON_WARNING);
                }
            }
        }

        /// <summary>
        /// Backed by achievement_evolve_1; any progress above 0 reads as true.
        /// </summary>
        public bool HasEvolvedAnItem
        {
            get
            {
                if (SingletonComponent<AchievementManager>.Instance != null)
                {
                    AchievementManager.AchievementItem item = SingletonComponent<AchievementManager>.Instance.GetAchievement("achievement_evolve_1");
                    if (item != null)
                    {
                        m_hasEvolvedAnItem = (item.progress > 0) ? true : false;
                    }
                }
                else
                {
                    Dbg.LogWarn("[Warn] The AchievementManager.Instance is null", Dbg.NBLogType.COMMON_WARNING);
                }
                return m_hasEvolvedAnItem;
            }
            set
            {
                if (SingletonComponent<AchievementManager>.Instance != null)
                {
                    m_hasEvolvedAnItem = value;
                    int updatedprogress = m_hasEvolvedAnItem ? ((int)1) : ((int)0);
                    SingletonComponent<AchievementManager>.Instance.UpdateAchievementProgress(PrepareAchiItemList(1, 1, updatedprogress, "achievement_evolve_"));
                }
                else
                {
                    Dbg.LogWarn("[Warn] The AchievementManager.Instance is null, the achievement progress is not updated.", Dbg.NBLogType.COMMON_WARNING);
                }
            }
        }

        /// <summary>
        /// Only achievement_evolve_2 is read and written; unlike the other counters, this one has
        /// no tier range.
        /// </summary>
        public int HighestEvolvedTier
        {
            get
            {
                if (SingletonComponent<AchievementManager>.Instance != null)
                {
                    AchievementManager.AchievementItem item = SingletonComponent<AchievementManager>.Instance.GetAchievement("achievement_evolve_2");
                    if (item != null)
                    {
                        m_highestEvolvedTier = item.progress;
                    }
                }
                else
                {
                    Dbg.LogWarn("[Warn] The AchievementManager.Instance is null", Dbg.NBLogType.COMMON_WARNING);
                }
                return m_highestEvolvedTier;
            }
            set
            {
                if (SingletonComponent<AchievementManager>.Instance != null)
                {
                    m_highestEvolvedTier = value;
                    SingletonComponent<AchievementManager>.Instance.UpdateAchievementProgress(PrepareAchiItemList(2, 2, m_highestEvolvedTier, "achievement_evolve_"));
                }
                else
                {
                    Dbg.LogWarn("[Warn] The AchievementManager.Instance is null, the achievement progress is not updated.", Dbg.NBLogType.COMMON_WARNING);
                }
            }
        }

        /// <summary>
        /// Read from achievement_kill_7 and pushed to all seven kill tiers, from achievement_kill_1
        /// to achievement_kill_7.
        /// </summary>
        public int MonsterKillCount
        {
            get
            {
                if (SingletonComponent<AchievementManager>.Instance != null)
                {
                    AchievementManager.AchievementItem item = SingletonComponent<AchievementManager>.Instance.GetAchievement("achievement_kill_7");
                    if (item != null)
                    {
                        m_monsterKillCount = item.progress;
                    }
                }
                else
                {
                    Dbg.LogWarn("[Warn] The AchievementManager.Instance is null", Dbg.NBLogType.COMMON_WARNING);
                }
                return m_monsterKillCount;
            }
            set
            {
                if (SingletonComponent<AchievementManager>.Instance != null)
                {
                    m_monsterKillCount = value;
                    SingletonComponent<AchievementManager>.Instance.UpdateAchievementProgress(PrepareAchiItemList(1, 7, m_monsterKillCount, "achievement_kill_"));
                }
                else
                {
                    Dbg.LogWarn("[Warn] The AchievementManager.Instance is null, the achievement progress is not updated.", Dbg.NBLogType.COMMON_WARNING);
                }
            }
        }

        /// <summary>
        /// Acts only on a change of value: a change to true sends achievement_system_1 with
        /// progress 1, while a change to false only clears the cache. With no manager even the
        /// cache stays as it was; SetFbLikedUsFlag sets the cache without sending anything.
        /// </summary>
        public bool FbLikedUs
        {
            get
            {
                return m_fbLikedUs;
            }
            set
            {
                if (SingletonComponent<AchievementManager>.Instance != null)
                {
                    if (m_fbLikedUs != value)
                    {
                        m_fbLikedUs = value;
                        if (m_fbLikedUs)
                        {
                            SingletonComponent<AchievementManager>.Instance.UpdateAchievementProgress(PrepareAchiItemList(1, 1, m_fbLikedUs ? 1 : 0, "achievement_system_"));
                        }
                    }
                }
                else
                {
                    Dbg.LogWarn("[Warn] The AchievementManager.Instance is null, the achievement progress is not updated.", Dbg.NBLogType.COMMON_WARNING);
                }
            }
        }
        /// <summary>
        /// Write-only: assigning true sends achievement_system_3 at progress 1 each time, and
        /// assigning false does nothing.
        /// </summary>
        public bool FbLogin
        {
            set
            {
                if (SingletonComponent<AchievementManager>.Instance != null)
                {
                    if (value)
                    {
                        SingletonComponent<AchievementManager>.Instance.UpdateAchievementProgress(PrepareAchiItemList(3, 3, value ? 1 : 0, "achievement_system_"));
                    }
                }
                else
                {
                    Dbg.LogWarn("[Warn] The AchievementManager.Instance is null, the achievement progress is not updated.", Dbg.NBLogType.COMMON_WARNING);
                }
            }
        }

        public void SetFbLikedUsFlag(bool p_flag)
        {
            m_fbLikedUs = p_flag;
        }

        /// <summary>
        /// Same change-only pattern as FbLikedUs, for achievement_system_2; SetAppStoreRateUsFlag
        /// sets the cache without sending anything.
        /// </summary>
        public bool AppStoreRateUs
        {
            get
            {
                return m_appStoreRateUs;
            }
            set
            {
                if (SingletonComponent<AchievementManager>.Instance != null)
                {
                    if (m_appStoreRateUs != value)
                    {
                        m_appStoreRateUs = value;
                        if (m_appStoreRateUs)
                        {
                            SingletonComponent<AchievementManager>.Instance.UpdateAchievementProgress(PrepareAchiItemList(2, 2, m_appStoreRateUs ? 1 : 0, "achievement_system_"));
                        }
                    }
                }
                else
                {
                    Dbg.LogWarn("[Warn] The AchievementManager.Instance is null, the achievement progress is not updated.", Dbg.NBLogType.COMMON_WARNING);
                }
            }
        }

        public void SetAppStoreRateUsFlag(bool p_flag)
        {
            m_appStoreRateUs = p_flag;
        }

        /// <summary>
        /// Zeroes only the stored keys and does not flush. The in-memory timestamps keep their
        /// values until LoadAchievementData runs, and a Save before that writes them back.
        /// </summary>
        public void ResetWeekEndTimeStamp()
        {
            PlayerPrefs.SetInt("MsData::m_latestWeekFriday", 0);
            PlayerPrefs.SetInt("MsData::m_latestWeekSaturday", 0);
            PlayerPrefs.SetInt("MsData::m_latestWeekSunday", 0);
        }

        /// <summary>
        /// The timestamps are stored as ints and widened to long here; missing keys give 0, which
        /// the week checks treat as unset. The closing message moves the loading progress bar to
        /// the achievement stage.
        /// </summary>
        public void LoadAchievementData()
        {
            m_latestWeekFriday = PlayerPrefs.GetInt("MsData::m_latestWeekFriday", 0);
            m_latestWeekSaturday = PlayerPrefs.GetInt("MsData::m_latestWeekSaturday", 0);
            m_latestWeekSunday = PlayerPrefs.GetInt("MsData::m_latestWeekSunday", 0);
            m_latestWeekdayEvent = PlayerPrefs.GetInt("MsData::m_latestWeekdayEvent", 0);
            m_latestWeeklyEvent = PlayerPrefs.GetInt("MsData::m_latestWeeklyEvent", 0);
            m_latestMonthlyEvent = PlayerPrefs.GetInt("MsData::m_latestMonthlyEvent", 0);
            for (int i = 0; i < 12; i++)
            {
                m_defeatMonthlyEventYear[i] = PlayerPrefs.GetInt("MsData::m_defeatMonthlyEventYear_" + i, 0);
            }
            Dbg.Log("m_latestWeekFriday: " +  m_latestWeekFriday.ToString(),Dbg.NBLogType.COMMON_LOG);
            Dbg.Log("m_latestWeekSaturday: " + m_latestWeekSaturday.ToString(), Dbg.NBLogType.COMMON_LOG); 
            Dbg.Log("m_latestWeekSunday: " + m_latestWeekSunday.ToString(), Dbg.NBLogType.COMMON_LOG);
            Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.AchievementDataLoad);
        }

        /// <summary>
        /// Each long is cast to int, so only values within int range survive the round trip through
        /// Load. There is no flush here; Save flushes right after calling this.
        /// </summary>
        public void SaveAchievementData()
        {
            PlayerPrefs.SetInt("MsData::m_latestWeekFriday", (int)m_latestWeekFriday);
            PlayerPrefs.SetInt("MsData::m_latestWeekSaturday", (int)m_latestWeekSaturday);
            PlayerPrefs.SetInt("MsData::m_latestWeekSunday", (int)m_latestWeekSunday);
            PlayerPrefs.SetInt("MsData::m_latestWeekdayEvent", (int)m_latestWeekdayEvent);
            PlayerPrefs.SetInt("MsData::m_latestWeeklyEvent", (int)m_latestWeeklyEvent);
            PlayerPrefs.SetInt("MsData::m_latestMonthlyEvent", (int)m_latestMonthlyEvent);
            for (int i = 0; i < 12; i++)
            {
                PlayerPrefs.SetInt("MsData::m_defeatMonthlyEventYear_" + i, m_defeatMonthlyEventYear[i]);
            }
        }

        public void UpdateLocalAchievementProgressData()
        {
        }

        /// <summary>
        /// Progress itself is persisted only by Save; the setter adds two side effects on every
        /// assignment.
        /// </summary>
        public int TutorialProgress
        {
            get { return m_tutorialProgress; }
            set
            {
                m_tutorialProgress = value;

                // The TutorialManager must exist, because its instance is used without a null
                // check. When the name-entry step is done and the achievement map is built,
                // TutorialFinished is set to true on every assignment.
                if (SingletonComponent<TutorialManager>.Instance.IsCompleted(Tutorial.State.AfterEnterName) 
                    && SingletonComponent<AchievementManager>.Instance != null
                    && SingletonComponent<AchievementManager>.Instance.m_AchievementMapBuilt)
                {
                    TutorialFinished = true;
                }

                // A progress of 0 also resets the stored name through the SaveData singleton,
                // whose ResetName forwards to its GameData and flushes.
                if (m_tutorialProgress == 0)
                {
                    if (SingletonComponent<SaveData>.Instance != null)
                    {
                        SingletonComponent<SaveData>.Instance.ResetName();
                        Dbg.Log("Reset name, because the tutorial progress is 0",Dbg.NBLogType.COMMON_LOG);
                    }
                    else
                    {
                        Dbg.LogWarn("SaveData.Instance is null, unable to reset name even the tutorial progress is 0", Dbg.NBLogType.COMMON_WARNING); 
                    }
                }
            }
        }

        public bool NeedVibrate
        {
            get { return m_needVibrate; }
            // Write-through without a flush; the value reaches disk with the next
            // PlayerPrefs.Save.
            set { m_needVibrate = value; PlayerPrefs.SetInt("MsData::m_needVibrate", (m_needVibrate) ? (1) : (0)); }
        }
        #endregion
    }
}
