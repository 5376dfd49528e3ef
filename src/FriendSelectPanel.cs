/*
 * Drives a horizontally scrolling grid of friend cells in one of several modes chosen by
 * m_friendCellType: friend list, pending requests, gifting, or ally selection before a dungeon. On
 * enable it works out whether it sits in front of a battle and requests the matching list from
 * SocialManager. RefreshList turns the server records into PlayerData, and PopulateList builds the
 * cells and centres the grid. Cell events go through OnFriendCellEvent, which opens confirmation
 * popups and issues social calls. Failed calls replay the stored event up to m_retryMax times. In
 * selection mode, confirming an ally, or having none, starts the dungeon, spends stamina or
 * shields and loads the battle scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Models;

using ServiceHandle = Services.ServiceHandle;
using ConnectionResults = Services.ConnectionResults;
using ServiceCalls;

/// <summary>
/// Most private fields below are shared state between the list callbacks, the cell-event handler
/// and the two retry loops, so the order in which they are set and cleared matters.
/// </summary>
public class FriendSelectPanel : NBUIMenuPanel {

    public FriendGrid m_friendListGrid;
    public GameObject eventSprite;
    public GameObject m_scrollBar;
    /// <summary>
    /// Upper bound on real friends shown in selection mode. SetupFriendSelectCells drops random
    /// entries until the list fits, so which friends appear can change on each refresh.
    /// </summary>
    public int m_maxFriendCount = 10;
    
    public UISprite m_container;

    /// <summary>
    /// Shared limit for both retry loops. With 5, a failing list fetch is retried automatically
    /// four times after the first attempt, and the fifth failure shows a manual retry popup.
    /// </summary>
    private int m_retryMax = 5;
    /// <summary>
    /// Localization key chosen by the failing cell action. OnFriendCellEventRetry uses it for log
    /// and popup text. Approval failures leave it empty.
    /// </summary>
    private string m_errorInfoKey = string.Empty;
    /// <summary>
    /// Last failure code of a cell action. FAILED is the neutral value that ResetEventRetry
    /// restores.
    /// </summary>
    private ServiceResponseCodes m_errorCode = ServiceResponseCodes.FAILED;

    private List<string> m_bundleToNotUnload = new List<string>();

    private UIPopupController m_popupController;
    private SocialManager m_socialManager;

	/// <summary>
	/// Raw server records from the last successful fetch. SkipRefreshAlliesList reuses them without
	/// a new request.
	/// </summary>
	private List<FriendAccountDetails> m_socialFriends;
    /// <summary>
    /// Converted records actually shown. Cells are built from this list, and items are removed from
    /// it locally after remove, approve and reject succeed.
    /// </summary>
    private List<PlayerData> m_friends;

    /// <summary>
    /// Selected cell.
    /// </summary>
    private FriendCell _selectedFriendCell;

    /// <summary>
    /// The user event that retries replay. It is written only when no retry is in progress, so a
    /// replay never replaces it.
    /// </summary>
    private FriendCellEvent m_friendCellEvent;

    /// <summary>
    /// True when no MainMenu exists or its current screen is a DungeonMenuScreen. It selects the
    /// confirm-and-enter path instead of the details path.
    /// </summary>
    private bool m_isBeforeBattle;
    private int m_currentPanel;
    /// <summary>
    /// Public so it can be set from outside. InitMembers overrides it to FRIEND_SELECT whenever the
    /// panel opens before a battle.
    /// </summary>
    public FriendCell.CellType m_friendCellType;

    /// <summary>
    /// Shared by the list fetch and the cell-event retry. A nonzero value makes OnFriendCellEvent
    /// treat its call as a replay and skip the confirmation popups.
    /// </summary>
    private int m_retryCount = 0;

    private UIDraggablePanel m_scrollView;

    /// <summary>
    /// Set once the battle request succeeds. From then on every cell event is ignored, so a second
    /// tap cannot start anything while the scene loads.
    /// </summary>
    private bool m_isLoadingDungeon;

    public DungeonMenuScreen m_dungeonMenuScreen;

    /// <summary>
    /// Blocks a second confirmation popup while one is open. Each popup callback clears it.
    /// </summary>
    private bool m_isFriendCellClicked;
    /// <summary>
    /// Set when friend info is opened in selection mode, so the next ServiceCallAtStart reuses the
    /// allies already fetched instead of calling the server again.
    /// </summary>
    private bool m_isFromViewFriendInfo = false;
    /// <summary>
    /// Tells Reset that the panel is being disabled only to show friend details, so the player's
    /// temporary items must be kept.
    /// </summary>
    private bool isEnteringFriendInfo = false;

    public float m_timeToSwitch = 3.0f;

    public UIDraggablePanel scrollView { get { return m_scrollView; } }

    /// <summary>
    /// The order is required. IsBeforeBattle must run before InitMembers, which forces the cell
    /// type from it. InitMembers must assign the popup controller and social manager before
    /// ServiceCallAtStart uses them. OnInitRetry also calls this to redo the whole fetch.
    /// </summary>
    void Init()
    {
        IsBeforeBattle();

        InitMembers();

        ServiceCallAtStart();

        // Enable 3D Friend Background
        if (MenuBackground3D.Instance != null) {
            MenuBackground3D.Instance.CurrentBackground.EnableRolling(false);
        }
    }

    /// <summary>
    /// Defaults to true, so with no MainMenu present the panel behaves as ally selection.
    /// </summary>
    void IsBeforeBattle()
    {
        m_isBeforeBattle = true;
        if (MainMenu.Instance != null)
        {
            m_isBeforeBattle = MainMenu.Instance.currScreen is DungeonMenuScreen;
            Dbg.Log("FRIEND_SELECT_PANEL : Before Battle : " + m_isBeforeBattle, Dbg.NBLogType.COMMON_LOG);
        }
    }

    void InitMembers()
    {
        m_bundleToNotUnload.Clear();

        m_popupController = UIPopupController.Instance;
        m_socialManager = SocialManager.Instance;

        // A fresh list on every init, so entries from a previous opening never reach the next
        // PopulateList.
        m_friends = new List<PlayerData>();

        if (m_isBeforeBattle)
        {
            m_friendCellType = FriendCell.CellType.FRIEND_SELECT;
        }
    }
    /// <summary>
    /// Each enable starts a new fetch with the full retry budget.
    /// </summary>
    void OnEnable()
    {
        m_retryCount = 0;
        Init();
    }
    void OnDisable()
    {
        Reset();
    }

    /// <summary>
    /// Runs on every disable. The grid and friend list are emptied, so reopening always rebuilds
    /// from a new server response.
    /// </summary>
    public override void Reset()
    {
        if (m_friendListGrid != null)
        {
            m_friendListGrid.Clear();
        }

        m_friends.Clear();
        _selectedFriendCell = null;

        // Free up stored temporary item of current player
        if (isEnteringFriendInfo == false && InventoryManager.Instance != null)
        {
            InventoryManager.Instance.FreeTempItems();
        }
        isEnteringFriendInfo = false;

        if (m_scrollView != null)
        {
            // Stops leftover drag momentum so the list does not keep sliding when it is shown
            // again.
            m_scrollView.currentMomentum = Vector3.zero;
        }
    }

    void Awake()
    {
        // m_friendListGrid must be assigned before Awake. Awake runs before OnEnable, so
        // m_scrollView is set by the time PopulateList and Reset use it.
        m_scrollView = NGUITools.FindInParents<UIDraggablePanel>(m_friendListGrid.gameObject);
    }

    /// <summary>
    /// Shows the network-wait popup first. Every branch is expected to hide it later from its
    /// success or failure callback. The header key stays empty for requests and gifts.
    /// </summary>
    void ServiceCallAtStart()
    {
        string headerKey = string.Empty;

        m_popupController.ShowLoadingPopupNetWait(true);

        // The grid's local position is saved before the branch and written back after it. A branch
        // that populates synchronously therefore leaves the grid's own offset unchanged, and
        // centring is done by moving the parent panel in OnCenterCell.
        Vector3 originalPos = m_friendListGrid.gameObject.transform.localPosition;
        switch (m_friendCellType)
        {
            case FriendCell.CellType.FRIEND_LIST:
                m_socialManager.RefreshFriendsList(0, OnRefreshFriendListSuccess, OnRefreshListFail);
                headerKey = "friendlist_header";
                break;

            case FriendCell.CellType.FRIEND_REQUEST:
                m_socialManager.RefreshPendingFriendsList(0, OnRefreshRequestFriendSuccess, OnRefreshListFail);
                break;

            case FriendCell.CellType.FRIEND_SELECT:
                // Refresh allies list
                if (m_isFromViewFriendInfo)
                {
                    m_isFromViewFriendInfo = false;
                    StartCoroutine(SkipRefreshAlliesList());
                }
                else
                {
                    DungeonManager dm = DungeonManager.Instance;
                    TutorialManager tm = TutorialManager.Instance;
                    // A tutorial event that needs a specific friend gets a built-in helper instead
                    // of the server's allies.
                    if (dm != null && dm.CurrentDungeonEvent != null && tm != null && tm.NeedSpecificFriend(dm.CurrentDungeonEvent.id))
                    {
                        ShowTutorial2Friend();
                    }
                    else
                    {
                        m_socialManager.RefreshAlliesList(OnRefreshAlliesSuccess, OnRefreshListFail);
                    }
                }
                headerKey = "friendselect_header";
                break;

            case FriendCell.CellType.FRIEND_GIFT:
                m_socialManager.RefreshFriendsList(0, OnRefreshFriendListSuccess, OnRefreshListFail);
                UpdateGiftHeader();
                break;

            default:
                break;
        }
        m_friendListGrid.gameObject.transform.localPosition = originalPos;

        if (MainMenu.Instance != null)
        {
            MainMenu.Instance.EnableHeader(true, headerKey);
        }
    }

    /// <summary>
    /// On an empty list the OK popup's callback sends the current screen Home, so the panel is left
    /// instead of showing an empty grid.
    /// </summary>
    void OnRefreshFriendListSuccess(ServiceResponseCodes p_code)
    {
        m_socialFriends = m_socialManager.GetFriendsList();
        if (m_socialFriends == null || m_socialFriends.Count == 0)
        {
			ShowHeaderInfo();
            m_scrollBar.SetActiveRecursively(false);
            m_popupController.ShowOKPopupMSG(
                    "common_info",
                    "social_no_friends",
                    MainMenu.Instance.currScreen.Home,
                    null
                 );
            m_popupController.HideLoadingPopup(true);
            return;
        }
        RefreshList();
    }

    /// <summary>
    /// An empty request list only shows a notice with no callback, so the panel stays open.
    /// </summary>
    void OnRefreshRequestFriendSuccess(ServiceResponseCodes p_code)
    {
        m_socialFriends = m_socialManager.GetPendingFriendsList();
        if (m_socialFriends == null || m_socialFriends.Count == 0)
        {
            ShowHeaderInfo();
            m_scrollBar.SetActiveRecursively(false);
            m_popupController.ShowOKPopupMSG(
                "common_info",
                "social_no_friends_request",
                null,
                null);
            m_popupController.HideLoadingPopup(true);
            return;
        }
        RefreshList();
    }

    /// <summary>
    /// Allies are read after a refresh, or reused by SkipRefreshAlliesList, and filtered by
    /// cooldown through RefreshList(true).
    /// </summary>
    void OnRefreshAlliesSuccess(ServiceResponseCodes p_code)
    {
        m_socialFriends = m_socialManager.GetAlliesList(3);

        if (m_socialFriends == null || m_socialFriends.Count == 0)
        {
			ShowHeaderInfo();
            m_scrollBar.SetActiveRecursively(false);

            // No allies, bypass the selection page
            OnEnterDungeonYes();

            m_popupController.HideLoadingPopup(true);
            return;
        }
        RefreshList(true);

        // Sent only when there is at least one ally to choose, so listeners know the selection
        // screen is really shown.
        Messenger.Invoke("select_allies");
    }

    /// <summary>
    /// After half a second it reuses m_socialFriends from the previous fetch. If that list is null
    /// or empty, the no-allies path runs and the dungeon is entered directly.
    /// </summary>
    IEnumerator SkipRefreshAlliesList()
    {
        yield return new WaitForSeconds(0.5f);
        OnRefreshAlliesSuccess(ServiceResponseCodes.SUCCESS);
    }

    // if user didn't click on Yes go back to popup screen else proceed with battle
    void OnEnterDungeonYes()
    {
        m_isFriendCellClicked = false;
        if (_selectedFriendCell != null && _selectedFriendCell.data != null)
        {
            SingletonComponent<PlayerDataManager>.Instance.SetFriendDataFromServer(this._selectedFriendCell.data, null);
        }

        SingletonComponent<DungeonManager>.Instance.GenerateNewSessionID(); // set session id

        EnterDungeon();
    }

    // send what friend we hv selected for current battle
    void EnterDungeon()
    {
        DungeonManager dm = SingletonComponent<DungeonManager>.Instance;

        if (parentScreen is DungeonMenuScreen)
        {
            DungeonMenuScreen dms = parentScreen as DungeonMenuScreen;
            dms.EnableBackBtnCollider(false);
        }

        m_popupController.ShowLoadingPopupNetWait(true);

        UIPopupController.Instance.m_overlay.alpha = 0f;

        // Clear the score parameters before dungeon start
        SingletonComponent<LeaderboardManager>.Instance.ClearDungeonScoreParams();

        // Normal dungeons always run with the tutorial switched off and its state set to None.
        if (dm.BattleType == Battle.Type.Dungeon)
        {
            TutorialManager tm = SingletonComponent<TutorialManager>.Instance;
            tm.enabled = false;
            tm.currentState = Tutorial.State.None;
            dm.StartDungeonOnline(OnPrepareBattlesSuccess, OnPrepareBattlesFail);
        }
        else if (dm.BattleType == Battle.Type.DungeonEvent)
        {
            string eventID = dm.CurrentDungeonEvent.id;
            // Tutorial events map their id to a combat state. For example "TUTORIAL_2" enables the
            // manager with Combat2, while any other id containing "TUTORIAL" disables it and
            // leaves the state None. Non-tutorial event ids skip this block entirely.
            if (eventID.Contains("TUTORIAL"))
            {
                TutorialManager tm = SingletonComponent<TutorialManager>.Instance;
                tm.enabled = true;
                Tutorial.State state = Tutorial.State.None;
                switch (eventID)
                {
                    case "TUTORIAL_1":
                        state = Tutorial.State.Combat1;
                        break;
                    case "TUTORIAL_2":
                        state = Tutorial.State.Combat2;
                        break;
                    case "TUTORIAL_3":
                        state = Tutorial.State.Combat3;
                        break;
                    default:
                        tm.enabled = false;
                        break;
                }
                tm.currentState = state;

                Messenger.Invoke("dungeon_tutorial_try_enter");
            }
            dm.StartDungeonEventOnline(OnPrepareBattlesSuccess, OnPrepareBattlesFail);
        }

        BackButtonMapping backButtonMapping = FindObjectOfType(typeof(BackButtonMapping)) as BackButtonMapping;
        if (backButtonMapping != null)
        {
            backButtonMapping.enabled = false;
        }
    }

    void OnEnterDungeonCancel()
    {
        m_isFriendCellClicked = false;
        _selectedFriendCell = null;
        UIPopupController.Instance.EnableUI();
    }

    void OnGenericCancel()
    {
        m_isFriendCellClicked = false;
        UIPopupController.Instance.EnableUI();
    }

    /// <summary>
    /// Locks cell events, then decides whether the first-event achievement may be recorded. That is
    /// allowed when the tutorial manager is missing or disabled, or when all combat tutorials are
    /// done.
    /// </summary>
    void OnPrepareBattlesSuccess(ServiceHandle p_handle)
    {
        m_isLoadingDungeon = true;

        Messenger.Invoke("dungeon_enter");

        bool showFullPopup = false;
        if (TutorialManager.Instance != null && TutorialManager.Instance.enabled)
        {
            if (TutorialManager.Instance.IsCompleted(Tutorial.State.AllCombats))
            {
                showFullPopup = true;
            }
        }
        else
        {
            showFullPopup = true;
        }
        if (showFullPopup)
        {
            SaveData.MsData localData = SaveData.Instance.GameData;
            // The flag is saved only once: for an event battle, when every tutorial is completed
            // and no event has been entered before.
            if (!localData.HasEnteredAnEvent &&
                TutorialManager.Instance != null && TutorialManager.Instance.IsCompleted(Tutorial.State.All) &&
                SingletonComponent<DungeonManager>.Instance.BattleType == Battle.Type.DungeonEvent)
            {
                localData.HasEnteredAnEvent = true;
                localData.SaveAchievementData();
            }
        }

        // Hides the loading popup without the same flag used elsewhere, then spends resources and
        // loads the battle in the coroutine.
        m_popupController.HideLoadingPopup(false);
        StartCoroutine(DecrementStaminaThenGotoBattle());
    }

    /// <summary>
    /// Dungeons always cost stamina. Events cost stamina only when their value is positive, and
    /// they also spend shields. Music stops and a one-second wait follows before the rank is stored
    /// and the battle scene loads.
    /// </summary>
    IEnumerator DecrementStaminaThenGotoBattle()
    {
        if (SingletonComponent<DungeonManager>.Instance.BattleType == Battle.Type.Dungeon)
        {
            MainMenu.Instance.DecreaseStaminaValue(SingletonComponent<DungeonManager>.Instance.CurrentDungeon.stamina);
        }
        else if (SingletonComponent<DungeonManager>.Instance.BattleType == Battle.Type.DungeonEvent)
        {
            if (SingletonComponent<DungeonManager>.Instance.CurrentDungeonEvent.stamina > 0)
            {
                MainMenu.Instance.DecreaseStaminaValue(SingletonComponent<DungeonManager>.Instance.CurrentDungeonEvent.stamina);
            }
            DecrementBattlePointThenGotoBattle();
        }

        SingletonComponent<SoundManager>.Instance.StopMusic(true);
        yield return new WaitForSeconds(1);

        SingletonComponent<LeaderboardManager>.Instance.SetLastRankInLocal(SingletonComponent<LeaderboardManager>.Instance.m_player.Rank);
        PlayerDataManager pdm = PlayerDataManager.Instance;
        PlayerData pd = null;
        if (null != pdm)
        {
            pd = pdm.GetPlayerData();
            if (null != pd)
            {
                // The player's level-range flag is cleared for the coming battle, and local
                // notifications are re-registered because stamina has just dropped.
                pd.m_isInLevelRangeForCurrentDungeon = false;
                if (null != NotifyManager.Instance)
                {
                    // entering battles means energy is reduced
                    NotifyManager.Instance.RegisterAllLocalNotifications();
                }
            }
        }

        SingletonComponent<GameManager>.Instance.LoadScene("PreloadBattle");
    }


    /// <summary>
    /// Spends shields for the current event difficulty. When shields are full before spending, the
    /// regeneration timer starts from the reset time. For example, at 3 of 3 with cost 1 the timer
    /// is set and 2 remain.
    /// </summary>
    void DecrementBattlePointThenGotoBattle()
    {
        PlayerData data = PlayerDataManager.Instance.GetPlayerData();
        if (data != null && DungeonManager.Instance != null)
        {
            if (data.m_userData.shield >= data.m_userData.maxShield)
            {
                data.m_userData.timeNextShield = GLOBAL.GAME_SETTINGS.shields_reset_time;
            }
            data.m_userData.shield -= DungeonManager.Instance.DifficultyOfShieldCost(DungeonManager.Instance.CurrentEventDifficulty);
        }

        // This is the safety checker for BP
        if (data != null && data.m_userData.shield < 0) data.m_userData.shield = 0;
    }

    /// <summary>
    /// Unloads every loaded popup except the five named here, by the names UIPopupController uses.
    /// </summary>
    void UnloadMenuPopups()
    {
        List<string> exception = new List<string>();
        exception.Add("INFO_POPUP");
        exception.Add("OK_POPUP");
        exception.Add("SMALL");
        exception.Add("SHOP_LIST_POPUP");
        exception.Add("PRE_NEXT_BATTLE_POPUP");
        UIPopupController.Instance.UnloadExcept(exception);
    }

    /// <summary>
    /// Turns the back-button controls off by undoing what EnterDungeon set, hides the loading
    /// popup, then picks a popup from the failure.
    /// </summary>
    void OnPrepareBattlesFail(ServiceHandle p_handle, string p_error)
    {
        BackButtonMapping backButtonMapping = FindObjectOfType(typeof(BackButtonMapping)) as BackButtonMapping;
        if (backButtonMapping != null)
        {
            backButtonMapping.enabled = true;
        }

        if (parentScreen is DungeonMenuScreen)
        {
            DungeonMenuScreen dms = parentScreen as DungeonMenuScreen;
            dms.EnableBackBtnCollider(true);
        }

        m_popupController.HideLoadingPopup(true);
        Dbg.LogWarn("OnPrepareBattlesFail: " + ServiceCallUtils.GetErrorMessage(p_handle), Dbg.NBLogType.COMMON_WARNING);
        // Without a handle there is no return code, so the generic error gets code 0.
        if (p_handle == null)
        {
            UIPopupController.Instance.ShowServerGenericError(OnStartDungeonErrorPopupClosed,0);
            return;
        }
        // Timeout and no-network popups force a retry through EnterDungeon, so the session id made
        // in OnEnterDungeonYes is kept.
        if (p_handle.result == ConnectionResults.Timeout)
        {
            UIPopupController.Instance.ShowTimeoutForceRetry(EnterDungeon);
        }
        else if (p_handle.IsNoInternet())
        {
            UIPopupController.Instance.ShowNoNetForceRetry(EnterDungeon);
        }
        else
        {
            switch ((ServiceResponseCodes)p_handle.nReturnCode)
            {
                case ServiceResponseCodes.EXCEPTION_DUNGEON_NOT_ENOUGH_STAMINA:
                    UIPopupController.Instance.ShowOKPopupMSG(
                        "common_info",
                        "dungeon_prompt_not_enough_stamina",
                        OnStartDungeonErrorPopupClosed,
                        null);
                    // Also refreshes the stamina display, since the server says the local value is
                    // out of date.
                    if (MainMenu.Instance != null) MainMenu.Instance.RefreshStamina();
                    break;
                case ServiceResponseCodes.EXCEPTION_DUNGEON_NOT_ENOUGH_SHIELD:
                    UIPopupController.Instance.ShowInsufficientShield(OnStartDungeonErrorPopupClosed);
                    break;
                default:
                    UIPopupController.Instance.ShowServerGenericError(OnStartDungeonErrorPopupClosed, p_handle.nReturnCode);
                    break;
            }
        }
    }

    /// <summary>
    /// Shared close callback for the start-failure popups. It reports the failure to the tutorial
    /// flow only while the tutorial manager is enabled.
    /// </summary>
    void OnStartDungeonErrorPopupClosed()
    {
        TutorialManager tutorialManager = SingletonComponent<TutorialManager>.Instance;
        if (null != tutorialManager && tutorialManager.enabled)
        {
            Messenger.Invoke("dungeon_tutorial_try_fail");
        }
    }

    /// <summary>
    /// Acts only in FRIEND_LIST mode. There it raises the stored friend total to at least the
    /// number of loaded friends. For example, a total of 4 with 6 loaded becomes 6. A higher total
    /// is never lowered.
    /// </summary>
    void ShowHeaderInfo()
    {
        PlayerData p_playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();

        switch (m_friendCellType)
        {
            case FriendCell.CellType.FRIEND_LIST:
                if (null != p_playerData)
                {
                    if (p_playerData.m_userData.totalFriends < m_friends.Count)
                    {
                        p_playerData.m_userData.totalFriends = m_friends.Count;
                    }
                }
                break;

            default:
                break;
        }
        
    }

    /// <summary>
    /// Fills the localized header format with the player's giftGacha value. GetPlayerData must not
    /// return null here because there is no check.
    /// </summary>
    void UpdateGiftHeader()
    {
        PlayerData p_playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        string headerText = SingletonComponent<NBLocalization>.Instance.Get("friendgift_header");
        headerText = string.Format(headerText, p_playerData.m_userData.giftGacha);

        if (MainMenu.Instance != null)
        {
            MainMenu.Instance.EnableHeader(true, headerText);
        }
    }
    
    /// <summary>
    /// Used for every mode except selection. With useCooldown, only entries whose
    /// FriendAssistCoolDown is -1 or 0 are shown. In this class true is passed only from the allies
    /// path.
    /// </summary>
    void SetupDefaultCells(bool useCooldown)
    {
        // Add the friends' cells.
        foreach (PlayerData data in m_friends)
        {
            if (useCooldown)
            {
                if (data.FriendAssistCoolDown == -1 || data.FriendAssistCoolDown == 0)
                {
                    // Each cell is added as an AddData/AddCell pair, so data and cells stay in the
                    // same order.
                    m_friendListGrid.AddData(data);
                    FriendCell cell = m_friendListGrid.AddCell();
                    cell.cellType = m_friendCellType;
                    cell.eventTarget = this;
                }
            }
            else
            {
                m_friendListGrid.AddData(data);
                FriendCell cell = m_friendListGrid.AddCell();
                cell.cellType = m_friendCellType;
                cell.eventTarget = this;
            }
        }
        // With one visible cell or none, the draggable panel's scale is zeroed. PopulateList then
        // sets its x component again.
        if (m_friendListGrid.visibleCells.Count <= 1)
        {
            m_scrollView.scale = Vector3.zero;
        }
    }

    /// <summary>
    /// Builds the selection grid in a fixed order: an invite cell with null data, then up to
    /// m_maxFriendCount friends, then one random ally. UpdateContainer's choice of which cell to
    /// centre depends on this order.
    /// </summary>
    void SetupFriendSelectCells(bool useCooldown)
    {
        TutorialManager tm = TutorialManager.Instance;
        // Add invite friend item
        if (tm == null || tm.IsCompleted(Tutorial.State.All))
        {
            m_friendListGrid.AddData(null);
            FriendCell cell = m_friendListGrid.AddCell();
            cell.cellType = FriendCell.CellType.FRIEND_FB_INVITE;
            cell.eventTarget = this;
        }


        List<PlayerData> friendsList = new List<PlayerData>();
        List<PlayerData> alliesList = new List<PlayerData>();

        foreach (PlayerData data in m_friends)
        {
            if (data == null)
            {

            }
            else
            {
                // Entries still on cooldown, meaning anything other than -1 or 0, are left out
                // when cooldown filtering is on. Null entries are skipped by the branch above.
                if (useCooldown && data.FriendAssistCoolDown != -1 && data.FriendAssistCoolDown != 0)
                {
                    continue;
                }


                if (data.IsFriend)
                {
                    friendsList.Add(data);
                }
                else
                {
                    alliesList.Add(data);
                }
            }
        }

        int count = friendsList.Count;
        // Removes random friends until the cap is met. For example, 13 friends with a cap of 10
        // loses three chosen at random. The integer Random.Range excludes its upper bound, so each
        // index is valid.
        while (count > m_maxFriendCount)
        {
            int indexToRemove = Random.Range(0, count);
            friendsList.RemoveAt(indexToRemove);
            count = friendsList.Count;
        }

        foreach (PlayerData data in friendsList)
        {
            m_friendListGrid.AddData(data);
            FriendCell cell = m_friendListGrid.AddCell();
            cell.cellType = m_friendCellType;
            cell.eventTarget = this;
        }

        // At most one non-friend ally is added, chosen at random from the remaining allies.
        if (alliesList.Count > 0)
        {
            int alliesIndexToAdd = Random.Range(0, alliesList.Count);
            PlayerData data = alliesList[alliesIndexToAdd];
            m_friendListGrid.AddData(data);
            FriendCell cell = m_friendListGrid.AddCell();
            cell.cellType = m_friendCellType;
            cell.eventTarget = this;
        }
    }

    /// <summary>
    /// The only place cells are rebuilt. It clears the grid, fills it by mode, sizes and centres
    /// the container, then hides the loading popup.
    /// </summary>
    void PopulateList(bool useCooldown = false)
    {
        // An empty list also enters the dungeon directly, but only for friend selection.
        if (m_friends == null || m_friends.Count <= 0)
        {
            // In selection mode an empty list skips the picker and enters the dungeon without a
            // helper.
            if (m_friendCellType == FriendCell.CellType.FRIEND_SELECT)
            {
                OnEnterDungeonYes();
            }

            m_popupController.HideLoadingPopup(true);
            m_scrollBar.SetActiveRecursively(false);
            return;
        }

        m_friendListGrid.Clear();

        if (m_friendCellType == FriendCell.CellType.FRIEND_SELECT)
        {
            SetupFriendSelectCells(useCooldown);
        }
        else
        {
            SetupDefaultCells(useCooldown);
        }

        UpdateContainer();

        m_scrollView.currentMomentum = Vector3.zero;
        m_popupController.HideLoadingPopup(true);

        // Horizontal dragging is disabled by x scale 0 when one cell or none is visible, and
        // restored to 1 otherwise.
        m_scrollView.scale.x = m_friendListGrid.visibleCells.Count <= 1 ? 0 : 1;
    }


    /// <summary>
    /// Sizes the scroll container from the cell count, using the first cell's width for every cell.
    /// For example, 5 cells of width 200 with hSpace 20 and BASE_WIDTH 960 give 5 × 220 + 1440 =
    /// 2540. The container is placed at half that width, so its left edge sits at 0.
    /// </summary>
    void UpdateContainer()
    {
        if (m_friendListGrid == null)
        {
            return;
        }

        int count = m_friendListGrid.cells.Count;

        if (count <= 0)
        {
            return;
        }

        float oneCellWidth = m_friendListGrid.cells[0].width + m_friendListGrid.hSpace;

        float leftMost = GLOBAL.BASE_WIDTH * 1.5f;
        float width = count * oneCellWidth + leftMost;

        m_container.transform.localScale = new Vector3(width, 10, 1f);
        m_container.transform.localPosition = new Vector3(width * 0.5f, 0, 0);

        TutorialManager tm = SingletonComponent<TutorialManager>.Instance;
        // True when there is no tutorial manager or every tutorial is complete, which is exactly
        // when SetupFriendSelectCells adds the invite cell first.
        bool isTutorial = tm == null || tm.IsCompleted(Tutorial.State.All);

        // When the invite cell leads, cell 1 is centred so the first real entry is shown.
        // Otherwise cell 0 is centred.
        if (m_friendListGrid.cells.Count > 1 && isTutorial)
        {
            OnCenterCell(m_friendListGrid.cells[1]);
        }
        else
        {
            OnCenterCell(m_friendListGrid.cells[0]);
        }

        m_scrollView.UpdateScrollbars(true);
    }

    /// <summary>
    /// Scrolls the grid's parent panel so the cell sits at the left offset. For example, index 2
    /// with width 200 and hSpace 20 gives x = -440.
    /// </summary>
    void OnCenterCell(FriendCell cell)
    {
        GameObject target = m_friendListGrid.transform.parent.gameObject;
        Vector3 pos = target.transform.localPosition;

        // The index is clamped to the current cell range, so a stale index still yields a valid
        // position.
        int i = Mathf.Clamp(cell.cellIndex, 0, m_friendListGrid.cells.Count - 1);
        pos.x = -(i * (cell.width + m_friendListGrid.hSpace));

        UIPanel panel = target.GetComponent<UIPanel>();
        Vector3 diff = pos - panel.transform.localPosition;

        // The clip range is shifted against the move, so the visible window stays in place while
        // the content slides. Position and panel are the same object, so only x actually changes.
        Vector4 clipRange = panel.clipRange;
        clipRange.x -= diff.x;
        clipRange.y -= diff.y;
        panel.clipRange = clipRange;
        panel.transform.localPosition = pos;


    }

    /// <summary>
    /// Replaces the list with one helper built from the player's own data. It is marked as a
    /// friend, given the tutorial equipment and the localized tutorial name, and shown without
    /// cooldown filtering.
    /// </summary>
    void ShowTutorial2Friend()
    {
        m_friends.Clear();

        PlayerData playerData = new PlayerData(SingletonComponent<PlayerDataManager>.Instance.GetPlayerData());
        playerData.CharacterType = CharacterType.Friend;
        
        foreach (string itemIDWithLevel in GLOBAL.FRIEND_ASSIST_TUTORIAL_2)
        {
            ItemDetails item = InventoryManager.Instance.CreateItem(itemIDWithLevel);
            playerData.Equip(item);
        }
        playerData.Name = SingletonComponent<NBLocalization>.Instance.Get(GLOBAL.FRIEND_ASSIST_TUTORIAL_2_NAME);

        m_friends.Add(playerData);
        Dbg.LogWarn("Friends count = " + m_friends.Count, Dbg.NBLogType.COMMON_WARNING);

        ShowHeaderInfo();
        PopulateList();

        Messenger.Invoke("select_allies");
    }

    /// <summary>
    /// This will populate the friend list with data from service call
    /// </summary>
    void RefreshList(bool useCooldown = false)
    {
        m_retryCount = 0;
        m_friends.Clear();

        foreach (FriendAccountDetails data in m_socialFriends)
        {
            PlayerData playerData = m_socialManager.ServerFriendToPlayerData(data);

            if (playerData != null)
            {
                m_friends.Add(playerData);
            }
        }
        Dbg.LogWarn("Friends count = " + m_friends.Count, Dbg.NBLogType.COMMON_WARNING);

        ShowHeaderInfo();
        PopulateList(useCooldown);
    }
    /// <summary>
    /// An invalid device ends the attempt with its own popup. Every other code goes to the
    /// automatic re-initialisation retry.
    /// </summary>
    void OnRefreshListFail(ServiceResponseCodes p_code)
    {
        Dbg.LogWarn("Refresh Friend List Failed. Error code : " + p_code, Dbg.NBLogType.COMMON_WARNING);

        if (p_code == ServiceResponseCodes.EXCEPTION_USER_INVALID_DEVICE)
        {
            m_popupController.HideLoadingPopup(true);
            m_popupController.ShowInvalidDevice();
        }
        else
        {
            OnInitRetry();
        }

    }
    /// <summary>
    /// Re-runs Init while under m_retryMax. When the limit is reached, the counter is reset and a
    /// retry popup is shown. That popup calls this method again, which starts a new cycle of
    /// automatic retries.
    /// </summary>
    void OnInitRetry()
    {
        Dbg.Log("Retry FriendListSelectPanel : " + m_retryCount + "/" + m_retryMax, Dbg.NBLogType.COMMON_LOG);
        m_retryCount++;

        if (m_retryCount < m_retryMax)
        {
            Init();
        }
        else
        {
            m_retryCount = 0;
            m_popupController.HideLoadingPopup(true);
            m_popupController.ShowNoNetRetry(OnInitRetry, null);
        }
    }
    /// <summary>
    /// Central handler for cell events, also used to replay a failed action. Invites are handled
    /// before the data check because the invite cell carries no data.
    /// </summary>
    void OnFriendCellEvent(FriendCellEvent evt)
    {
        // Ignored once battle loading has begun.
        if (m_isLoadingDungeon) { return; }

        if (evt == null)
        {
            return;
        }

        bool isRetry = m_retryCount > 0;

        // Each new user event is stored, so retries replay the action that failed; it is cleared
        // by ResetEventRetry.
        if (!isRetry)
        {
            m_friendCellEvent = evt;
        }
        _selectedFriendCell = evt.cell;

        if (evt.type == FriendCellEventType.FRIEND_INVITE)
        {
            m_socialManager.InviteFriend(null, OnFBLogin, OnFBInviteFinished);
        }
        else if (_selectedFriendCell == null || _selectedFriendCell.data == null)
        {
            m_popupController.HideLoadingPopup(true);
            Dbg.LogError("No Cell data set for the friend.", Dbg.NBLogType.COMMON_ERROR);
            return;
        }
        else if (m_isFriendCellClicked)
        {
            return;
        }
        else
        {
            Dbg.Log("FRIEND_SELECT_PANEL : OnfriendCellEvent : " + evt.type + "\n" + _selectedFriendCell.data, Dbg.NBLogType.COMMON_LOG);

            switch (evt.type)
            {
                case FriendCellEventType.FRIEND_SELECT:
                    m_isFriendCellClicked = true;

                    // Before a battle the tap opens the enter-dungeon confirmation and broadcasts
                    // the chosen cell. Elsewhere it offers the friend's details.
                    if (m_isBeforeBattle)
                    {

                        m_popupController.ShowFriendSelectConfirm(
                                 _selectedFriendCell.data,
                                 OnEnterDungeonYes,
                                 OnEnterDungeonCancel,
                                 null
                              );
                        Messenger<FriendCell>.Invoke("dungeon_select_friend", _selectedFriendCell);
                    }
                    else
                    {
                        Dbg.Log("FRIEND_SELECT_PANEL : OnfriendCellEvent -> ShowFriend Details ...", Dbg.NBLogType.COMMON_LOG);
                        string msg = SingletonComponent<NBLocalization>.Instance.Get("see_friend_details");
                        m_popupController.ShowSmallPopupMSG(msg, OnFriendSelected, OnGenericCancel);
                    }
                    break;

                case FriendCellEventType.FRIEND_INFO:
                    Dbg.Log("Show Friend Details ... ", Dbg.NBLogType.COMMON_LOG);
					
					// Marks that the details page was opened from selection, so returning skips
					// the allies refresh.
					if (m_friendCellType == FriendCell.CellType.FRIEND_SELECT)
					{
						m_isFromViewFriendInfo = true;
					}
					
					string infoMsg = SingletonComponent<NBLocalization>.Instance.Get("see_friend_details");
                    m_isFriendCellClicked = true;
                    m_popupController.ShowSmallPopupMSG(infoMsg, OnFriendSelected, OnGenericCancel);
                    break;

                // Adding friends has no handler in this panel, so the event does nothing.
                case FriendCellEventType.FRIEND_ADD:

                    break;

                case FriendCellEventType.FRIEND_REMOVE:

                    string removeMsgFormat = SingletonComponent<NBLocalization>.Instance.Get("social_confirm_remove_friend");
                    string removeMsg = string.Format(removeMsgFormat, _selectedFriendCell.data.Name);
                    // On a replay the confirmation was already accepted, so the action runs at
                    // once. The same applies to reject and gift below.
                    if (isRetry)
                    {
                        OnFriendRemoved();
                    }
                    else
                    {
                        m_isFriendCellClicked = true;
                        m_popupController.ShowSmallPopupMSG(removeMsg, OnFriendRemoved, OnGenericCancel);
                    }
                    break;

                case FriendCellEventType.FRIEND_ACCEPT:
                    // Accepting has no confirmation step, so a replay simply sends the approval
                    // again.
                    m_popupController.ShowLoadingPopupNetWait(true);
                    m_socialManager.ApproveFriend(_selectedFriendCell.data.m_userData.valladorId, OnFriendApprovedSuccess, OnFriendApprovedFail);
                    break;

                case FriendCellEventType.FRIEND_REJECT:
                    string rejectMsgFormat = SingletonComponent<NBLocalization>.Instance.Get("social_reject_friend");
                    string rejectMsg = string.Format(rejectMsgFormat, _selectedFriendCell.data.Name);
                    if (isRetry)
                    {
                        OnFriendRejected();
                    }
                    else
                    {
                        m_isFriendCellClicked = true;
                        m_popupController.ShowSmallPopupMSG(rejectMsg, OnFriendRejected, OnGenericCancel);
                    }
                    break;

                case FriendCellEventType.FRIEND_GIFT:

                    string giftMsgFormat = SingletonComponent<NBLocalization>.Instance.Get("social_send_gift_friend");
                    string giftMsg = string.Format(giftMsgFormat, _selectedFriendCell.data.Name);
                    if (isRetry)
                    {
                        OnSendGift();
                    }
                    else
                    {
                        m_isFriendCellClicked = true;
                        m_popupController.ShowSmallPopupMSG(giftMsg, OnSendGift, OnGenericCancel);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Success reopens the wait popup while the invite continues, and FAILED hides it. Any other
    /// code leaves the popup as it is.
    /// </summary>
    void OnFBLogin(ServiceResponseCodes p_code)
    {
        Dbg.Log(string.Format("[FriendSelectPanel::OnFBLogin] p_code: {0}", p_code.ToString()), Dbg.NBLogType.COMMON_LOG);
        if (null == m_popupController)
        {
            return;
        }
        if (p_code == ServiceResponseCodes.SUCCESS)
        {
            m_popupController.ShowLoadingPopupNetWait(true);
        }
        else if (p_code == ServiceResponseCodes.FAILED)
        {
            m_popupController.HideLoadingPopup(true);
        }
    }

    void OnFBInviteFinished(ServiceResponseCodes p_code)
    {
        Dbg.Log(string.Format("[FriendSelectPanel::OnFBInviteFinished] p_code: {0}", p_code.ToString()), Dbg.NBLogType.COMMON_LOG);
        if (null != m_popupController)
        {
            m_popupController.HideLoadingPopup(true);
        }
    }

    /// <summary>
    /// Confirmation callback for the details popup. It sets the flag that stops Reset from freeing
    /// temporary items, then asks the parent screen to open the details without requiring a
    /// receiver.
    /// </summary>
    void OnFriendSelected()
    {
        isEnteringFriendInfo = true;
        m_isFriendCellClicked = false;
        if (parentScreen != null && _selectedFriendCell != null)
        {
            parentScreen.SendMessage("OnFriendDetailsClick", _selectedFriendCell.data, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Confirmation callback, also called directly on retries. It sends the server removal for the
    /// selected friend by its valladorId. OnFriendRejected and OnSendGift follow the same pattern.
    /// </summary>
    void OnFriendRemoved()
    {
        m_isFriendCellClicked = false;
        if (_selectedFriendCell != null)
        {
            m_popupController.ShowLoadingPopupNetWait(true);
            m_socialManager.RemoveFriend(
                _selectedFriendCell.data.m_userData.valladorId,
                OnFriendRemovedSucceed,
                OnFriendRemovedFail);
        }
    }

    void OnFriendRejected()
    {
        m_isFriendCellClicked = false;

        if (_selectedFriendCell != null)
        {
            m_popupController.ShowLoadingPopupNetWait(true);

            m_socialManager.DenyFriend(
                _selectedFriendCell.data.m_userData.valladorId,
                OnFriendRejectedSuccess,
                OnFriendRejectedFail);
        }
    }

    void OnSendGift()
    {
        m_isFriendCellClicked = false;
        if (_selectedFriendCell != null)
        {
            m_popupController.ShowLoadingPopupNetWait(true);
            m_socialManager.SendGift(
                _selectedFriendCell.data.m_userData.valladorId,
                OnSendGiftSuccess,
                OnSendGiftFail);
        }
    }

    // show popup card for adding friend
    void OnAddFriend()
    {
        m_popupController.ShowAddFriendPopup();
    }

    /// <summary>
    /// The message is built before RemoveFriendClientSide runs, because that method clears the
    /// selection. Passing true lowers the friend total.
    /// </summary>
    void OnFriendRemovedSucceed(ServiceResponseCodes p_code)
    {
        m_popupController.HideLoadingPopup(true);

        if (_selectedFriendCell != null)
        {
            string msgFormat = SingletonComponent<NBLocalization>.Instance.Get("social_remove_friend_success");
            string msg = string.Format(msgFormat, _selectedFriendCell.data.Name);

            m_popupController.ShowOKPopupMSG("common_info", msg, null, null);

            Dbg.Log("FRIEND_SELECT_PANEL : --> Friend Removed <-- : " + _selectedFriendCell.data.Name, Dbg.NBLogType.COMMON_LOG);
        }
        RemoveFriendClientSide(true);

    }

    /// <summary>
    /// The approved request leaves the pending list locally. The total is left to ShowHeaderInfo,
    /// which does nothing in request mode.
    /// </summary>
    void OnFriendApprovedSuccess(ServiceResponseCodes p_code)
    {
        m_popupController.HideLoadingPopup(true);

        if (_selectedFriendCell != null)
        {
            string msgFormat = SingletonComponent<NBLocalization>.Instance.Get("social_approved_friend");
            string msg = string.Format(msgFormat, _selectedFriendCell.data.Name);

            m_popupController.ShowOKPopupMSG("common_info", msg, null, null);
        }
        RemoveFriendClientSide(false);
    }

    void OnFriendRejectedSuccess(ServiceResponseCodes p_code)
    {
        m_popupController.HideLoadingPopup(true);

        if (_selectedFriendCell != null)
        {
            m_popupController.ShowOKPopupMSG("common_info", "social_rejected_friend_success", null, null);

            Dbg.Log("FRIEND_SELECT_PANEL : --> Friend Rejected <-- : " + _selectedFriendCell.data.Name, Dbg.NBLogType.COMMON_LOG);
        }
        RemoveFriendClientSide();
    }

    /// <summary>
    /// The header is refreshed first because sending a gift changes the giftGacha count it shows.
    /// The cell stays in the grid, and only the retry state is cleared.
    /// </summary>
    void OnSendGiftSuccess(ServiceResponseCodes p_code)
    {
        UpdateGiftHeader();
        m_popupController.HideLoadingPopup(true);

        if (_selectedFriendCell != null)
        {
            m_popupController.ShowOKPopupMSG("common_info", "social_send_gift_success", null, null);


            Dbg.Log("FRIEND_SELECT_PANEL : --> Send Gift Success <-- : " + _selectedFriendCell.data.Name, Dbg.NBLogType.COMMON_LOG);

            ResetEventRetry();
        }
        MainMenu.Instance.UpdateSocialCounter();
        MainMenu.Instance.UpdateGachaCounter();
    }

    /// <summary>
    /// Each failure handler records its message key and code, then goes to the shared retry logic.
    /// </summary>
    void OnFriendRemovedFail(ServiceResponseCodes p_code)
    {
        m_errorInfoKey = "social_remove_friend_fail";
        m_errorCode = p_code;
        OnFriendCellEventRetry();
    }
    void OnFriendApprovedFail(ServiceResponseCodes p_code)
    {
        m_errorInfoKey = string.Empty;
        m_errorCode = p_code;
        OnFriendCellEventRetry();
    }
    void OnFriendRejectedFail(ServiceResponseCodes p_code)
    {
        m_errorInfoKey = "social_rejected_friend_fail";
        m_errorCode = p_code;
        OnFriendCellEventRetry();
    }
    void OnSendGiftFail(ServiceResponseCodes p_code)
    {
        m_errorInfoKey = "social_send_gift_fail";
        m_errorCode = p_code;
        OnFriendCellEventRetry();
    }
    /// <summary>
    /// Clears the selection, the stored event and the retry counters, so the next tap is treated as
    /// a fresh action.
    /// </summary>
    void ResetEventRetry()
    {
        Dbg.Log("ResetEventRetry", Dbg.NBLogType.COMMON_LOG);
        _selectedFriendCell = null;
        m_friendCellEvent = null;
        m_retryCount = 0;
        m_errorInfoKey = string.Empty;
        m_errorCode = ServiceResponseCodes.FAILED;
    }
    /// <summary>
    /// Four codes end the attempt with a message. Only the invalid-device case also resets the
    /// retry state.
    /// </summary>
    void OnFriendCellEventRetry()
    {
        string info = SingletonComponent<NBLocalization>.Instance.Get(m_errorInfoKey);
        Dbg.Log("OnFriendCellEventRetry : " + m_retryCount + "/" + m_retryMax + "  with code : " + m_errorCode + "\n" + _selectedFriendCell.data.Name + "\n" + info, Dbg.NBLogType.COMMON_LOG);

        if (m_errorCode == ServiceResponseCodes.EXCEPTION_USER_INVALID_DEVICE)
        {
            ResetEventRetry();
            m_popupController.HideLoadingPopup(true);
            m_popupController.ShowInvalidDevice();
        }
        else if (m_errorCode == ServiceResponseCodes.EXCEPTION_FRIEND_LIMIT_EXCEEDED)
        {
            m_popupController.HideLoadingPopup(true);
            m_popupController.ShowOKPopupMSG("common_info", "exceed_friend_limit", null, null);
        }

        else if (m_errorCode == ServiceResponseCodes.EXCEPTION_USER_INVALID_CHARACTER)
        {
            m_popupController.HideLoadingPopup(true);
            m_popupController.ShowOKPopupMSG("common_info", "character_not_found", null, null);
        }

        else if (m_errorCode == ServiceResponseCodes.EXCEPTION_NOT_ENOUGH_CURRENCY)
        {
            m_popupController.HideLoadingPopup(true);
            m_popupController.ShowOKPopupMSG("common_info", m_errorInfoKey, null, null);
        }
        else
        {
            // Other failures replay the stored event, which sees m_retryCount above 0 and skips
            // confirmation. The fifth consecutive failure shows a popup whose retry calls this
            // method again from a counter of 0 and whose cancel clears everything.
            m_retryCount++;
            if (m_retryCount < m_retryMax)
            {
                OnFriendCellEvent(m_friendCellEvent);
            }
            else
            {
                m_retryCount = 0;
                m_popupController.HideLoadingPopup(true);
                m_popupController.ShowNoNetRetryInfo(m_errorInfoKey, OnFriendCellEventRetry, ResetEventRetry);
            }
        }
    }

    /// <summary>
    /// Removes the selected entry from both the data list and the grid, then recomputes the
    /// container so the remaining cells are re-centred.
    /// </summary>
    void RemoveFriendClientSide(bool _updateTotalFriend = false)
    {
        if (_selectedFriendCell == null)
        {
            return;
        }

        m_friends.Remove(_selectedFriendCell.data);
        m_friendListGrid.Remove(_selectedFriendCell);
        UpdateContainer();

        if (_updateTotalFriend)
        {
            // update friend header :  number of current friend
            PlayerData playerdata = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();

            if (null != playerdata)
            {
                // Lowers the total by one but never below the loaded count. For example, a total
                // of 3 with 5 left loaded drops to 2 and is raised back to 5.
                playerdata.m_userData.totalFriends -= 1;

                if (playerdata.m_userData.totalFriends < m_friends.Count)
                {
                    playerdata.m_userData.totalFriends = m_friends.Count;
                }
            }
            ShowHeaderInfo();
        }
        // Clears the selection and retry state last, so callers must read _selectedFriendCell
        // before calling this method.
        ResetEventRetry();
    }

    /// <summary>
    /// Collects the bundle holding each equipped item's background atlas. Items without details or
    /// an element, or any item when there is no visual manager, are skipped. A null player gives an
    /// empty list.
    /// </summary>
    List<string> GetEquipedBundle(PlayerData _playerData)
    {
        List<string> bundleList = new List<string>();
        if (_playerData == null) { return bundleList; }

        string equipedBundle = "Equiped Bundles:\n";

        foreach(Equipment.Data equipData in _playerData.Equipments)
        {
            ItemDetails itemDetail = equipData.itemDetails;
            if (itemDetail == null || itemDetail.equipment.characterElement == null || ItemVisualManager.Instance == null) { continue;  }
            string atlasName = ItemVisualManager.Instance.ContainInBundle(itemDetail.BGAtlasName);
            equipedBundle +=  atlasName + "\n";
            bundleList.Add( atlasName );
        }

        Dbg.Log(equipedBundle, Dbg.NBLogType.COMMON_LOG);
        return bundleList;
    }

    /// <returns>
    /// Ready for battle?
    /// </returns>
    bool MonsterReadyForBattle
    {
        // True only when the data manager exists and reports its monster as loaded.
        get { return PlayerDataManager.Instance != null && PlayerDataManager.Instance.IsMonsterLoaded; }
    }
}
