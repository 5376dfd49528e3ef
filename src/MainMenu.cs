/*
 * Runs the main menu scene: it loads each menu screen additively from the scene named in
 * screenScenes, moves that screen under m_screenAnchor and swaps it in for the one on display. A
 * switch normally goes StartLoadNextScreen, which fills m_nextScreen, m_nextScreenRoot and
 * m_nextScreenIndex through LoadNextScreenAsync, then FadeOutFullScreen, whose fader calls
 * FadeInFullScreen; that runs SwitchToNextScreen, which destroys the old screen, promotes the next
 * one and sets the header. Awake and Start position the bars, choose the opening popups and seed
 * the top-bar display values from PlayerData, with a separate path when a dungeon result screen is
 * pending. Update eases the displayed stamina, level, XP and currencies toward PlayerData whenever
 * Refresh or a setter raises m_hasChangedValues. Other systems reach this component through
 * Instance and through Messenger events registered in OnEnable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Models;

public class MainMenu : UIController
{
    /// <summary>
    /// LoadSceneCompleteCb is the callback of LoadNextScreenAsync()
    /// </summary>
    public delegate void LoadSceneCompleteCb();

    /// <summary>
    /// Each value is both the index into screenScenes and m_loadingScreenFlags and the int kept in
    /// m_currScreenIndex and m_nextScreenIndex, so the order of members must match the order of
    /// scene names.
    /// </summary>
    public enum Menu
    {
        Home,
        Character,
        Achievement,
        LeaderBoard,
        Shop,
        Treasure,
        Social,
        Options,
        /// <summary>
        /// Max is 8 and marks the end of the bottom-bar menus; OnButtonClick ignores button ids at
        /// or above it.
        /// </summary>
        Max,
        /// <summary>
        /// Dungeon shares the value 8 with Max, so ShowHuntPage, ShowDungeonPage and ShowEventPage
        /// load Menu.Max, and the Max case in SwitchToNextScreen sets the header for the dungeon
        /// screen. The last member is 11, which fits the arrays of 12.
        /// </summary>
        Dungeon = Max,
        DungeonResult,
        Announcement,
        ArmorCollections,
    };

    public UIPanel m_panel;
    public TopBar topBar;
    public BottomBar bottomBar;
    public EventBar eventBar;
    public TweenFade m_fader;
    public InventoryPanel inventory;
    public DailyBonusPopup DailyBonusWindow;
    public AchievementPanel m_AchievementPanel;
    public AnnouncementPanel m_AnnouncementPanel;
    public DragonPointsExchangePanel m_dragonPointsExchangePanelPrefab;
    public HolyDiamondsExchangePanel m_holyDiamondsExchangePanelPrefab;
    public RewardItemInfoPanel m_RewardItemInfoPanel;
    public CharacterInfoPanel m_sharedCharacterInfoPanel;
    public FriendSelectPanel m_sharedFriendSelectPanel;
    public UIButton m_sharedBackButton;
    public GameObject m_screenAnchor;
    /// <summary>
    /// Screen that StartHome and StartLoadHomeScreen open, unless the bag is over its limit or the
    /// bottom bar locks this menu, in which case Character is opened instead.
    /// </summary>
    public Menu m_homeMenu;
    public UIPanel m_panelSubtitle;
    public UILabel m_freeGachaCounter;
    public UILabel m_gachaGiftCounter;
    public UILabel m_NewItemCounter;
    public UILabel m_AchievedCounter;
    public UILabel m_OptionCounter;
    public UISprite m_spriteTitleGradient;
    public UISprite m_blackBG;
    public LevelUpWindow m_levelUpWindow;
    public UIAtlas m_petAtlas;

    /// <summary>
    /// Shown or hidden by EnableHeader; its parent's UIAnchor is what MoveHeaderToTop shifts.
    /// </summary>
    [SerializeField] UISprite m_header = null; // Title
    [SerializeField] UILabel m_headerLabel = null;

    [SerializeField] Camera m_mainMenuCamera = null;
    [SerializeField] Camera m_barsCamera = null;
    [SerializeField] Camera m_inventoryPanelCamera = null;
    [SerializeField] Camera m_ochaCamera = null;

    StoreManager m_storeManager = null;
    PlayerData m_playerData = null;

    /// <summary>
    /// Screen on display; m_currScreenIndex is -1 until the first switch completes.
    /// </summary>
    NBUIMenuScreen m_currScreen = null;
    int m_currScreenIndex = -1;
    /// <summary>
    /// One-shot hook run after SwitchToNextScreen activates a new screen; ShowGachaPage sets it and
    /// OnJumpToEpicTreasures clears it.
    /// </summary>
    Callback m_onCurrentScreenReady = null;

    /// <summary>
    /// Indexed by (int)Menu. Each scene must contain a GameObject named after the scene plus
    /// "Root", holding a child with the scene's own name that carries an NBUIMenuScreen.
    /// </summary>
    public string[] screenScenes = new string[12];
    /// <summary>
    /// True while that menu's scene is loading; it blocks a second load of the same menu and feeds
    /// IsLoadingNextScreen.
    /// </summary>
    bool[]          m_loadingScreenFlags = new bool[12];
    /// <summary>
    /// Carries the fractional part of the animation step between frames in Update.
    /// </summary>
    float m_deltaCounter = 0.0f;
    /// <summary>
    /// Set by Refresh and the value setters; Update animates the top bar only while it is true and
    /// clears it once no value moved in a frame.
    /// </summary>
    bool m_hasChangedValues;

    /// <summary>
    /// The m_ani values are what the top bar shows; Update steps them toward the PlayerData values,
    /// and Start seeds them.
    /// </summary>
    float m_aniPlayerXpBar;
    int   m_aniPlayerXpValue;
    int   m_aniPlayerXpMax;
    int   m_aniPlayerStamina;
    int   m_aniPlayerStaminaMax;
    int   m_aniPlayerIgcValue;
    int   m_aniPlayerPcValue;
    int   m_aniPlayerLevel;

    /// <summary>
    /// Local positions captured in Awake before the bars are pushed off screen; ShowTopBar,
    /// ShowBottomBar and ShowEventBar tween back to these.
    /// </summary>
    Vector3 m_topBarOriginalPos;
    Vector3 m_bottomBarOriginalPos;
    Vector3 m_eventBarOriginalPos;

    //浅色底框
    public UISprite m_overlay;
    /// <summary>
    /// Level seen at the last RefreshPlayerStats call; -1 means none yet, so the first call only
    /// records it.
    /// </summary>
    public int m_LastLevel = -1;
    /// <summary>
    /// The prepared screen waiting to be switched in, its scene root and its index; -1 and null
    /// mean nothing is pending.
    /// </summary>
    NBUIMenuScreen      m_nextScreen      = null;
    int                 m_nextScreenIndex = -1;
    /// <summary>
    /// Set when the Home screen has been switched in; StartHomePage clears it.
    /// </summary>
    bool                m_isHomeReady = false;
    GameObject          m_nextScreenRoot  = null;
    GameObject          m_currScreenRoot  = null;

    /// <summary>
    /// Set to true by ShowUpgradePage after it starts the load.
    /// </summary>
    public bool m_parentSceneIsHomepage;
    public UIPopupController m_popupController;
    
    public bool IsHomeReady { get { return m_isHomeReady; } }
    /// <summary>
    /// Units per second that Update moves each displayed value; Refresh overwrites it, by default
    /// with 10000.
    /// </summary>
    public float m_rateOfAnimation = 10000.0f;

    /// <summary>
    /// Converts the stored local position into world space through the bar's parent, since
    /// m_bottomBarOriginalPos is local.
    /// </summary>
    public Vector3 bottomBarOriginalPos {
        get { return bottomBar.transform.parent.TransformPoint(m_bottomBarOriginalPos); }
    }

    /// <summary>
    /// Set in Awake only when empty, so the first MainMenu to wake keeps it; OnDestroy clears it.
    /// </summary>
    static MainMenu s_instance = null;
    /// <summary>
    /// True if any menu's scene is still loading.
    /// </summary>
    public bool IsLoadingNextScreen()
    {
        foreach (bool flag in m_loadingScreenFlags) {
            if (flag) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Records the request in m_nextScreenIndex before anything else, so a later request for
    /// another menu makes this load's result be thrown away. If the same menu is already loading,
    /// nothing happens and p_completeCb is never called.
    /// </summary>
    IEnumerator LoadNextScreenAsync(Menu menu, LoadSceneCompleteCb p_completeCb = null)
    {
        m_nextScreenIndex = (int)menu;

        if (!m_loadingScreenFlags[(int)menu])
        {
            m_loadingScreenFlags[(int)menu] = true;

            // Drops a previously prepared screen and its root, except when it is the current
            // screen shared by StartLoadNextScreen, which must stay alive.
            if (null != m_nextScreen)
            {
                if (m_nextScreen != m_currScreen) {
                    // The current screen and next screen cannot be the same instance.
                    // If you want to change to the same next screen, you should destory first instance
                    // and then load the same screen
                    DestroyObject(m_nextScreen.gameObject);

                    if (null != m_nextScreenRoot) {
                        DestroyObject(m_nextScreenRoot);
                    }
                }
                m_nextScreen = null;
            }

            // Disable all cameras except for MenuBackground to avoid detecting touch during load scene
            UICamera[] uiCameras = GetComponentsInChildren<UICamera>();
            foreach(UICamera uiCam in uiCameras)
            {
                uiCam.enabled = false;
            }

            // Load screen.
            AsyncOperation async = Application.LoadLevelAdditiveAsync(screenScenes[(int)menu]);
            // The coroutine resumes only when the additive load has completed.
            yield return async;

            // Restore UICameras
            foreach(UICamera uiCam in uiCameras)
            {
                uiCam.enabled = true;
            }

            // Cleared before the lookups below so a missing root does not leave the menu blocked
            // for later loads.
            m_loadingScreenFlags[(int)menu] = false;

            GameObject go = GameObject.Find(screenScenes[(int)menu]+"Root");
            Dbg.Assert(null != go, screenScenes[(int)menu]+"Root is missing");
            if (null == go)
            {
                // Gives up without calling p_completeCb when the scene has no root object.
                yield break;
            }
            Transform screen = go.transform.FindChild(screenScenes[(int)menu]);
            Dbg.Assert(null != screen, "screen is missing:"+screenScenes[(int)menu]+", go: "+go.name);

            // Remove screen from loaded scene and put them into the global level.
            if (m_nextScreenIndex == (int)menu && null != screen)
            {
                NBUIMenuScreen nextScreen = screen.GetComponent<NBUIMenuScreen>();

                // Guards against two overlapping loads: a screen installed by an earlier finish is
                // destroyed unless it is the current one or this same instance.
                if ((null != m_nextScreen) && (m_nextScreen != m_currScreen) && (m_nextScreen != nextScreen)) { //check if double loaded scene
                    DestroyObject(m_nextScreen.gameObject);

                    if (null != m_nextScreenRoot) {
                        DestroyObject(m_nextScreenRoot);
                    }
                }

                //preserve local position and parent it to scene
                Vector3 pos   = nextScreen.transform.localPosition;
                Vector3 scale = nextScreen.transform.localScale;
                nextScreen.transform.parent        = m_screenAnchor.transform;
                nextScreen.transform.localPosition = pos;
                nextScreen.transform.localScale    = scale;               

                m_nextScreen       = nextScreen;
                // The now-empty scene root is kept so SwitchToNextScreen or a later load can
                // destroy it with the screen.
                m_nextScreenRoot   = go;                

                Dbg.Assert (null != m_nextScreen, "Missing reference.");
            }
            else
            {
                DestroyObject(go);
            }

            // Invoke a callback when loading scene finishes
            if (null != p_completeCb)
            {
                // Runs whether the screen was kept or discarded.
                p_completeCb.Invoke();
            }

            Dbg.Log("Finished loading next menu: " + menu, Dbg.NBLogType.COMMON_LOG);
        }
    }

    /// <summary>
    /// Starts the load and the fade in the same frame; the fader's completion then drives the
    /// switch through FadeInFullScreen.
    /// </summary>
    public void StartLoadNextScreenWithFadeout(Menu menu, LoadSceneCompleteCb p_compelteCb = null)
    {
        StartLoadNextScreen(menu, p_compelteCb);
        FadeOutFullScreen();
    }

    // Because of one feature, the user would enter this screen from other game screens.
    // But the user cannot back, it would return to the top hierarchy of event selection screens.
    // So here use this function could be more flexible when we want to change event behavior.
    public void GotoDungeonEventSelectionPanel()
    {
        // Goes through the static instance, so it acts on the first MainMenu even when called on
        // another object.
        Instance.ShowEventPage();
    }

    /// <summary>
    /// Completion callback of ShowEventPage. Hides the loading popup, then shows the promotion
    /// popup if any promotion has type "gacha", setting EnteredEventScreen so it is not shown again
    /// while that flag stays set.
    /// </summary>
    public void CheckGachaEventPromotion()
    {
        UIPopupController.Instance.HideLoadingPopup(true);
        // Skipped entirely when DailyManager is missing or the event screen was already entered.
        if (null != SingletonComponent<DailyManager>.Instance && 
            !SingletonComponent<DailyManager>.Instance.EnteredEventScreen)
        {
            bool hasGachaPromo = false;
            foreach (PromotionData promoData in SingletonComponent<DailyManager>.Instance.PromoDatas)
            {
                if(promoData.PromoType == "gacha")
                {
                    hasGachaPromo = true;
                    break;
                }
            }
            if (hasGachaPromo){
                UIPopupController.Instance.ShowPromotion(true, null);
                SingletonComponent<DailyManager>.Instance.EnteredEventScreen = true;
            }
        }
    }

    // After finishing loaded next screen, the screen will be loaded into member variable: m_nextScreen(NBUIMenuScreen),
    // and m_nextScreenRoot(GameObject).
    // Here is that when this function return, it doesn't mean the m_nextScreen is alread instanced successfully.
    // This function invoked when user switch screen. (Ex: from Home page to Hunting page)
    // The m_nextScreen would be instanced when it was loaded completely.
    // Then next time, user click next button and then the system invoke SwitchToNextScreen() function and will use the screen instance before,
    // so doesn't need to be instanced again and again.
    public void StartLoadNextScreen(Menu menu, LoadSceneCompleteCb p_compelteCb = null)
    {
        // Three cases: a menu already pending is ignored (its callback is dropped); a different
        // menu, or any menu when no screen is shown, starts LoadNextScreenAsync; asking for the
        // current menu reuses the current instance as next. Example: on Character (1) asking for
        // Character makes m_nextScreen the current screen, and SwitchToNextScreen then only calls
        // Home on it.
        Dbg.Log("Start loading menu: " + menu, Dbg.NBLogType.COMMON_LOG);

        // The black background is hidden for every target except DungeonResult.
        if (null != m_blackBG && menu != Menu.DungeonResult)
        {
            m_blackBG.gameObject.active = false;
        }

        if(m_nextScreenIndex == (int)menu) {  // The next screen index is as same as the given target menu.
            return;
        }else if((int)menu != m_currScreenIndex || m_currScreen == null){ // The given target menu is not the same as
                                                            // current screen, or the current screen is null.
            StartCoroutine(LoadNextScreenAsync(menu, p_compelteCb));
        }else {
            m_nextScreen      = m_currScreen;
            m_nextScreenRoot  = m_currScreenRoot;
            m_nextScreenIndex = (int)menu;
        }
    }

    /// <summary>
    /// Starts a load if this menu is not already pending, then polls each frame until m_nextScreen
    /// is filled. The caller must not expect the switch to finish in one frame.
    /// </summary>
    public IEnumerator SwitchToNextScreen(Menu menu){
        if(m_nextScreenIndex != (int)menu) {
            StartLoadNextScreen(menu);
        }

        while(m_nextScreen == null) {
            yield return null;
        }

        // When the prepared screen is the current one, it is only reset to its home state and the
        // pending fields are cleared.
        if(m_currScreen==m_nextScreen) { // One screen could invoke fade out and then fade in if the screen has happened loaded completely.

            m_currScreen.Home();

            m_nextScreen = null; 
            Dbg.Assert(m_nextScreenRoot == m_currScreenRoot, "Missing reference.");
            m_nextScreenRoot = null;
            m_nextScreenIndex = -1;
            yield break;
        }

        if(m_currScreen != null)
        {
            // The outgoing screen is deactivated and destroyed together with its scene root.
            m_currScreen.gameObject.SetActiveRecursively(false);
            DestroyObject(m_currScreen.gameObject); //destroy the with children: NBUIMenuScreen (Ex: CharacterMenuScreen)

            if (null != m_currScreenRoot) {
                DestroyObject(m_currScreenRoot);
            }
        }

        m_currScreen      = m_nextScreen;
        m_currScreenRoot  = m_nextScreenRoot;
        m_currScreenIndex = m_nextScreenIndex;

        m_nextScreen      = null;
        m_nextScreenRoot  = null;
        m_nextScreenIndex = -1;

        // Re-derived from the promoted index so the broadcast and the header match the screen
        // actually shown.
        menu = (Menu)m_currScreenIndex;

        // Listeners hear the new menu before the screen is activated and reset.
        Messenger<Menu>.Invoke("mainmenu_screen_enter", menu);

        m_currScreen.gameObject.active = true;
        m_currScreen.Home();

        // Runs the one-shot hook, such as OnJumpToEpicTreasures, after the screen's Home call.
        if (null != m_onCurrentScreenReady)
        {
            m_onCurrentScreenReady();
        }

        // Picks the header's localization key per menu. LeaderBoard, ArmorCollections and the
        // default case pass false to MoveHeaderToTop, giving the header a lower offset; Character
        // also slides both bars in; Home hides the header and marks home ready.
        switch (menu) {
            case Menu.Treasure: {
                EnableHeader(true, "treasure_header");
                MoveHeaderToTop();
                }break;
            case Menu.Achievement: {
                EnableHeader(true, "achievement_header");
                MoveHeaderToTop();
                }break;
            case Menu.LeaderBoard:
                EnableHeader(true, "leaderboard_header");
                MoveHeaderToTop(false);
                break;
            case Menu.Max: {
                EnableHeader(true, "cityselect_header");
                MoveHeaderToTop();
                }break;
            case Menu.Character: {
                EnableHeader(true, "character_header");
                MoveHeaderToTop();
                ShowTopAndBottomBar(true);
                }break;
            case Menu.Shop: {
                EnableHeader(true, "shop_header");
                MoveHeaderToTop();
                }break;
            case Menu.Social: {
                EnableHeader(true, "social_header");
                MoveHeaderToTop();
                }break;
            case Menu.Options: {
                EnableHeader(true, "options_header");
                MoveHeaderToTop();
                }break;
            case Menu.Home: {
                EnableHeader(false, string.Empty);
                m_isHomeReady = true;
                }break;
            case Menu.ArmorCollections: {
                EnableHeader(true, "armorcollections_header");
                MoveHeaderToTop(false);
                }break;
            // Reached for DungeonResult and Announcement, which show the header with an empty key.
            default:
                EnableHeader(true, string.Empty);
                MoveHeaderToTop(false);
                break;
        }
    }

    public NBUIMenuScreen currScreen {
        get{
            return m_currScreen;
        }
    }

    public int currScreenIndex
    {
        get
        {
            return m_currScreenIndex;
        }
    }

    public Camera GetMainMenuCamera() {
        return m_mainMenuCamera;
    }

    public Camera GetBarsCamera() {
        return m_barsCamera;
    }

    /// <summary>
    /// Toggles both the menu and bars camera objects together; a missing camera is skipped.
    /// </summary>
    public void EnableMainMenuCameras(bool bEnable) {
        EnableMainMenuCamera(bEnable);
        EnableBarsCamera(bEnable);
    }

    public void EnableMainMenuCamera(bool p_enable) {
        if( null!= m_mainMenuCamera )
        {
            m_mainMenuCamera.gameObject.active = p_enable;
        }
    }

    public void EnableBarsCamera(bool p_enable) {
        if( null!= m_barsCamera )
        {
            m_barsCamera.gameObject.active = p_enable;
        }
    }

    public void EnableInventoryCamera( bool p_enable)
    {
        if( null!= m_inventoryPanelCamera )
        {
            m_inventoryPanelCamera.gameObject.active = p_enable;
        }
    }

    public void EnableOchaCamera( bool p_enable)
    {
        if (null != m_ochaCamera )
        {
            m_ochaCamera.gameObject.active = p_enable;
        }
    }

    public static MainMenu Instance {
        get { return s_instance; }
    }

    /// <summary>
    /// Each listener added here is removed in OnDisable with the same event name and handler.
    /// </summary>
    void OnEnable() {

        Messenger.AddListener("inventory_updated", new Callback(OnInventoryUpdated));
        Messenger<NBUIMenuPanel>.AddListener("mainmenu_show_panel", new Callback<NBUIMenuPanel>(OnShowPanel));
        Messenger<NBUIMenuPanel>.AddListener("mainmenu_hide_panel", new Callback<NBUIMenuPanel>(OnHidePanel));
        Messenger.AddListener("town_update_badge", new Callback(OnTownUpdate));
        Messenger.AddListener("promocode_update_badge", new Callback(OnPromoCodeUpdate));
    }

    void OnDisable() {

        Messenger.RemoveListener("inventory_updated", new Callback(OnInventoryUpdated));
        Messenger<NBUIMenuPanel>.RemoveListener("mainmenu_show_panel", new Callback<NBUIMenuPanel>(OnShowPanel));
        Messenger<NBUIMenuPanel>.RemoveListener("mainmenu_hide_panel", new Callback<NBUIMenuPanel>(OnHidePanel));
        Messenger.RemoveListener("town_update_badge", new Callback(OnTownUpdate));
        Messenger.RemoveListener("promocode_update_badge", new Callback(OnPromoCodeUpdate));
    }

    /// <summary>
    /// The town badge event only refreshes the new-item counter.
    /// </summary>
    private void OnTownUpdate()
    {
        UpdateNewItemCounter();
    }

    private void OnPromoCodeUpdate()
    {
        UpdateOptionCounter();
    }

    void OnDestroy() {
        s_instance = null;
    }



    /// <summary>
    /// Ends the subtitle only when no tutorial is playing. After the tutorial (TutorialManager
    /// disabled), closing an EventSelectPanel hides the event bar unless the current battle type is
    /// DungeonEvent.
    /// </summary>
    void OnHidePanel(NBUIMenuPanel p_panel)
    {
        TutorialManager manager = SingletonComponent<TutorialManager>.Instance;

        // End Subtitle only when no tutorial is played.
        if (manager && !manager.IsAnyTutorialExisting())
        {
            manager.EndSubtitle();
        }
        
        if (manager && !manager.enabled){ // manager.enabled==false (means tutorial completed)
            DungeonManager dungeonManager = SingletonComponent<DungeonManager>.Instance;
            bool isEventBattle = false;
            if (null != dungeonManager && dungeonManager.BattleType == Battle.Type.DungeonEvent) {
                isEventBattle = true;
            }

            if (p_panel is EventSelectPanel && !isEventBattle)
            {
                ShowEventBar(false);
            }
        }
    }

    /// <summary>
    /// Shows a guide subtitle for the opened panel. Nothing is shown while a tutorial is active.
    /// Panel types are tested first; later branches match the current screen's first panel, its
    /// main page, so their order decides which key wins.
    /// </summary>
    void OnShowPanel(NBUIMenuPanel p_panel)
    {
        if (p_panel == null || m_currScreen == null) 
        {
            return;
        }

        TutorialManager manager = SingletonComponent<TutorialManager>.Instance;
        if (null == manager) { return; }
        
        //
        // When tutorial hasn't completed.
        //
        if (manager.enabled && manager.IsAnyTutorialExisting())
        {
            return;
        }

        if (p_panel is ShopPanel)
        {
            ShowOchaSubtitle("ocha_guide_shopscreen", true);
        }
        else if (p_panel is DungeonAreaSelectPanel)
        {
            ShowOchaSubtitle("ocha_guide_dungeonareaselect");
        }
        else if (p_panel is EventSelectPanel)
        {
            // Here enabled means the tutorial is not done yet; the event bar is shown only after
            // it is.
            if (manager.enabled) // tutorial not completed yet
            {
                ShowOchaSubtitle("ocha_guide_tutorial_eventselect");
            }
            else 
            {
                ShowOchaSubtitle("ocha_guide_eventselect");
                ShowEventBar(true);
            }
        }
        else if (p_panel is FriendSelectPanel)
        {
            FriendSelectPanel friendSelectPanel = p_panel as FriendSelectPanel;
            // The subtitle is only for friend cells of type FRIEND_SELECT, while the event bar
            // check below runs for any FriendSelectPanel.
            if (friendSelectPanel.m_friendCellType == FriendCell.CellType.FRIEND_SELECT)
            {
                ShowOchaSubtitle("ocha_guide_friendselect");
            }

            DungeonManager dungeonManager = SingletonComponent<DungeonManager>.Instance;
            if (null != dungeonManager && dungeonManager.BattleType == Battle.Type.DungeonEvent &&
                currScreen is DungeonMenuScreen && !manager.enabled)
            {
                ShowEventBar(true);
            }
        }
        else if (p_panel is AchievementMenuPanel)
        {
            ShowOchaSubtitle("ocha_guide_achievement");
        }
        else if (m_currScreen is LeaderboardMenuScreen &&
            p_panel == m_currScreen.menuPanels[0]) // Main page
        {
            ShowOchaSubtitle("ocha_guide_slayerranks", false);
        }
        else if (m_currScreen is CharacterMenuScreen &&
            p_panel == m_currScreen.menuPanels[0]) //Main Page
        {
           ShowOchaSubtitle("ocha_guide_town");
        }
        else if(m_currScreen is GachaScreen &&
            p_panel == m_currScreen.menuPanels[0])
        {
            ShowOchaSubtitle("ocha_guide_gacha");
        }
        else if (m_currScreen is SocialMenuScreen && 
            p_panel == m_currScreen.menuPanels[0]) 
        {
            ShowOchaSubtitle("ocha_guide_social");
        }
        else if(m_currScreen is OptionMenuScreen && 
            p_panel == m_currScreen.menuPanels[0])
        {
            ShowOchaSubtitle("ocha_guide_options");
        }
    }

    /// <summary>
    /// Falls back to the raw key as text when NBLocalization is absent. OnHideSubtitle is passed as
    /// the close callback so the subtitle ends when its popup closes.
    /// </summary>
    void ShowOchaSubtitle(string p_key, bool p_behindUIBar = true, string p_animName = "Idle01",
        string p_faceName = "Default", string p_soundName = "")
    {
        string subtitleText = p_key;
        if (SingletonComponent<NBLocalization>.Instance)
        {
            subtitleText = SingletonComponent<NBLocalization>.Instance.Get(p_key);
        }

        SingletonComponent<TutorialManager>.Instance.ShowSubtitle(subtitleText, true,
            p_animName, p_faceName, p_soundName, new PopupCallback(OnHideSubtitle), false, p_behindUIBar, false);
    }

    void OnHideSubtitle()
    {
        if (SingletonComponent<TutorialManager>.Instance)
        {
            SingletonComponent<TutorialManager>.Instance.EndSubtitle();
        }
    }

    /// <summary>
    /// Finds the menu panel at the fixed path "3 - Camera (Main)/Panel", registers the singleton,
    /// and saves the bars' original positions before moving them off screen so the opening
    /// animation can slide them back.
    /// </summary>
    public override void Awake()
    {
        NBProfiler.PrintUsedHeap("[MAINMENU]");

        base.Awake();

        UnityEngine.Transform panelTrans = base.transform.Find("3 - Camera (Main)/Panel");
        Dbg.Assert(panelTrans, "Missing reference.");
        m_panel = panelTrans.GetComponent<UIPanel>();
        Dbg.Assert(m_panel, "Missing reference.");

        if (Singleton<MonsterFactory>.Instance != null)
        {
            Singleton<MonsterFactory>.Instance.m_debugMonsterID = string.Empty;
        }

        if (s_instance == null)
            s_instance = this;

        m_storeManager = SingletonComponent<StoreManager>.Instance;

        m_topBarOriginalPos = topBar.transform.localPosition;
        m_bottomBarOriginalPos = bottomBar.transform.localPosition;

        // Top bar goes up 140 and bottom bar down 110; ShowTopBar and ShowBottomBar later tween
        // from here to the saved positions.
        topBar.transform.localPosition += Vector3.up * 140f;
        bottomBar.transform.localPosition += Vector3.up * -110f;
        if (null != eventBar) {
            eventBar.enabled = false;
            m_eventBarOriginalPos = eventBar.transform.localPosition;
            eventBar.transform.localPosition += Vector3.up * -110f;
        }

        // This is the very first place to check whether the tutorial has completed
        // If the tutorial hasn't completed, just not to show the popup
        bool isTutorialCompleted = false;
        // A missing or disabled TutorialManager counts as a completed tutorial.
        if (SingletonComponent<TutorialManager>.Instance != null && SingletonComponent<TutorialManager>.Instance.enabled)
        {
            Dbg.LogEx("Current tutorial progress: {0}", Dbg.NBLogType.TUTORIAL, SingletonComponent<SaveData>.Instance.GameData.TutorialProgress.ToString());
            // Tutorial update
            isTutorialCompleted = SingletonComponent<TutorialManager>.Instance.IsCompleted(Tutorial.State.All);
        }else{
            isTutorialCompleted = true;
        }
        // Opening popups only after the tutorial and only when no dungeon result is pending: daily
        // bonus first, else battle help, else promotion. Each is shown at most once because its
        // flag is cleared.
        if (!isTutorialCompleted) {
            Dbg.Log("The tutorial is not completed, do not show the promotion window or daily bonus window", Dbg.NBLogType.COMMON_LOG);
        }else{
            bool hasDungeonComplete = (null != SingletonComponent<DungeonManager>.Instance) && (SingletonComponent<DungeonManager>.Instance.ShowDungeonResultScreen());
            if (!hasDungeonComplete)
            {
                if (null != SingletonComponent<DailyManager>.Instance)
                {
                    if (SingletonComponent<DailyManager>.Instance.NeedToShowDailyBonus)
                    {
                        UIPopupController.Instance.ShowDailyBonus(null);
                        SingletonComponent<DailyManager>.Instance.NeedToShowDailyBonus = false;
                    }
                    else if (SingletonComponent<DailyManager>.Instance.NeedToShowBattleHelp)
                    {
                        ShowBattleHelpPopup();
                    }
                    else // share the window to show
                    {
                        ShowPromotionPopup();
                    }
                }
                else
                {
                    Dbg.LogWarn("[Warn] DailyManager.Instance is null! Please add the script back", Dbg.NBLogType.COMMON_WARNING);
                }
            }else{
                Dbg.Log("Because need to show dungeon complete screen, so will not show daily bonus or promotion window", Dbg.NBLogType.COMMON_LOG);
            }

            // update promo code data
            if (SingletonComponent<DailyManager>.Instance != null)
            {
                SingletonComponent<DailyManager>.Instance.UpdatePromoCodeData();
            }
        }

        m_popupController = UIPopupController.Instance;
    }

    /// <summary>
    /// Chooses the background, loads PlayerData and seeds the top-bar values. With no PlayerData
    /// the component disables itself, so Update never runs. When a dungeon result is pending, the
    /// bar shows pre-battle values and battle records are saved.
    /// </summary>
    public override void Start()
    {
        NBProfiler.EndTask("ENTRY_POINT_TO_MENU");

        base.Start();

        // A pending dungeon result keeps the black background and skips the default 3D background.
        bool hasDungeonComplete = (null != SingletonComponent<DungeonManager>.Instance) && (SingletonComponent<DungeonManager>.Instance.ShowDungeonResultScreen());
        // Defalut background: there's a night seen
        if (hasDungeonComplete == false)
        {
            if (null != m_blackBG)
            {
                m_blackBG.gameObject.active = false;
            }
            if (null != MenuBackground3D.Instance)
            {
                MenuBackground3D.Instance.ShowDefaultBackGround(true);
                MenuBackground3D.Instance.m_camera.gameObject.SetActiveRecursively(true);
            }
        }
        else
        {
            if (null != m_blackBG)
            {
                m_blackBG.gameObject.active = true;
            }
        }

        PlayMusicOnStart playWhenStart = GetComponent<PlayMusicOnStart>();
        if( null != playWhenStart )
        {
            playWhenStart.m_music = "list_e_main_menu_music";
        }

        // Must come before Refresh and the null check, which depend on m_playerData.
        RetrievePlayerData();

        Refresh();

        if (m_playerData == null)
        {
            Dbg.LogError("--- No player data found. Disable This Script!!!! --- ", Dbg.NBLogType.COMMON_ERROR);
            enabled = false;
            return;
        }

        if (m_playerData != null && m_playerData.m_userData.maxStamina < 1)
        {
            Dbg.LogError("Player has 0 max stamina. Probably invalid player. Ignoring topBar update.", Dbg.NBLogType.COMMON_ERROR);
        }

        if (m_playerData != null)
        {
            m_aniPlayerXpValue  = m_playerData.m_userData.currentXp;
            m_aniPlayerXpMax    = m_playerData.TargetXp;
            // Example: currentXp 150 and TargetXp 100 give 1.5; the check below turns that into
            // (150 - 100) / 100 = 0.5 below max level, or 1.0 at max level.
            m_aniPlayerXpBar    = (float)m_aniPlayerXpValue / m_aniPlayerXpMax;

            m_aniPlayerStamina    = m_playerData.m_userData.stamina;
            m_aniPlayerStaminaMax = m_playerData.m_userData.maxStamina;

            m_aniPlayerIgcValue = m_playerData.m_userData.inGameCurrency;
            m_aniPlayerPcValue  = m_playerData.m_userData.premiumCurrency;
            m_aniPlayerLevel    = m_playerData.Level;

            if (m_aniPlayerXpBar > 1.0f)
            {
                Dbg.LogWarn("The Exp bar value should not be over 1.0", Dbg.NBLogType.COMMON_WARNING);
                if (m_aniPlayerLevel >= m_playerData.MaxLevel) {
                    m_aniPlayerXpBar = 1.0f;
                }else{
                    m_aniPlayerXpBar = (float)(m_aniPlayerXpValue - m_aniPlayerXpMax) / m_aniPlayerXpMax;
                }
            }

            if (SingletonComponent<SaveData>.Instance != null)
            {
                topBar.SetName(m_playerData.Name, m_playerData.Level);
            }

            // Dungeon result path: the bar is drawn as it was before the battle so the result
            // screen can animate the change.
            if (null != SingletonComponent<DungeonManager>.Instance && SingletonComponent<DungeonManager>.Instance.ShowDungeonResultScreen())
            {
                if (SingletonComponent<DungeonManager>.Instance.HasLevelUp())
                {
                    // After a level up the bar is measured against the previous level's target.
                    m_aniPlayerXpMax = m_playerData.m_previousTargetXp;
                }
                else
                {
                    m_aniPlayerXpMax = m_playerData.m_targetXp;
                }
                
                topBar.labelStamina.text = m_aniPlayerStamina + "/" + m_aniPlayerStaminaMax;
                topBar.labelPC.text      = m_aniPlayerPcValue + "";
                // Fix the IGC did not count 50+99 = 148 problem
                int gained = SingletonComponent<DungeonManager>.Instance.GetInGameGained();
                // Shows the gold held before the battle. Example: 200 held and 50 gained shows
                // 150; a negative result is shown as 0.
                int defaultCurrency = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData().m_userData.inGameCurrency - gained;
                if (defaultCurrency < 0)
                {
                    defaultCurrency = 0;
                }
                topBar.labelIGC.text = defaultCurrency.ToString();

                // When dungeon result is shown, change the xpBar's number and length
                // [HARD CODE]
                Dbg.Log("do pre-process because of HasDungeonComplete()", Dbg.NBLogType.COMMON_LOG);
                // XP before the battle, clamped to 0 when negative.
                m_aniPlayerXpValue = SingletonComponent<DungeonManager>.Instance.m_originalExp;
                if (m_aniPlayerXpValue < 0)
                {
                    m_aniPlayerXpValue = 0;
                }
                m_aniPlayerXpBar = (float)m_aniPlayerXpValue / m_aniPlayerXpMax;

                Dbg.Log("[Info] set xp bar: " + (float)m_aniPlayerXpValue / m_aniPlayerXpMax, Dbg.NBLogType.COMMON_LOG);
                Dbg.Log("[Info] set m_aniPlayerXpValue: " + m_aniPlayerXpValue, Dbg.NBLogType.COMMON_LOG);
                Dbg.Log("[Info] set m_aniPlayerXpMax: " + m_aniPlayerXpMax, Dbg.NBLogType.COMMON_LOG);

                if (m_aniPlayerXpBar > 1.0f)
                {
                    Dbg.LogWarn("The Exp bar value should not be over 1.0", Dbg.NBLogType.COMMON_WARNING);
                    if (m_aniPlayerLevel >= m_playerData.MaxLevel) {
                        m_aniPlayerXpBar = 1.0f;
                    }else{
                        m_aniPlayerXpBar = (float)(m_aniPlayerXpValue - m_aniPlayerXpMax) / m_aniPlayerXpMax;
                    }
                }

                m_aniPlayerIgcValue = m_playerData.m_userData.inGameCurrency - SingletonComponent<DungeonManager>.Instance.GetInGameGained();
                SaveData.MsData saveData = SingletonComponent<SaveData>.Instance.GameData;
                // The best gold per dungeon is saved only after the whole tutorial is complete and
                // only when beaten.
                if (null != SingletonComponent<TutorialManager>.Instance && SingletonComponent<TutorialManager>.Instance.IsCompleted(Tutorial.State.All)
                    && (saveData.HighestGoldInDungeon < SingletonComponent<DungeonManager>.Instance.GetInGameGained()))
                {
                    saveData.HighestGoldInDungeon = SingletonComponent<DungeonManager>.Instance.GetInGameGained();
                    saveData.SaveAchievementData();
                }

                // Update last battle
                DungeonManager dungeon = SingletonComponent<DungeonManager>.Instance;
                if (dungeon.BattleType == Battle.Type.DungeonEvent ||
                    dungeon.BattleType == Battle.Type.PetEvent)
                {
                    // The current day of the week sets the matching weekend timestamp; the event's
                    // categoryRef then decides which daily, weekly or monthly record gets the same
                    // timestamp.
                    long currentDateTick = TimeUtil.GetUnixEpochTime();
                    DayOfWeek currentDayOfWeek = TimeUtil.GetDayOfTheWeek(currentDateTick);
                    if (currentDayOfWeek == DayOfWeek.Friday)
                        saveData.LatestWeekFriday = currentDateTick;
                    else if (currentDayOfWeek == DayOfWeek.Saturday)
                        saveData.LatestWeekSaturday = currentDateTick;
                    else if (currentDayOfWeek == DayOfWeek.Sunday)
                        saveData.LatestWeekSunday = currentDateTick;

                    //Daily
                    if (dungeon.CurrentDungeonEvent.categoryRef == "MONDAY" ||
                        dungeon.CurrentDungeonEvent.categoryRef == "TUESDAY" ||
                        dungeon.CurrentDungeonEvent.categoryRef == "WEDNESDAY" ||
                        dungeon.CurrentDungeonEvent.categoryRef == "THURSDAY" ||
                        dungeon.CurrentDungeonEvent.categoryRef == "FRIDAY" ||
                        dungeon.CurrentDungeonEvent.categoryRef == "SATURDAY" ||
                        dungeon.CurrentDungeonEvent.categoryRef == "SUNDAY")
                        saveData.DefeatWeekdayEvent = currentDateTick;

                    //Weekly
                    if (dungeon.CurrentDungeonEvent.categoryRef == "WEEK_1" ||
                        dungeon.CurrentDungeonEvent.categoryRef == "WEEK_2" ||
                        dungeon.CurrentDungeonEvent.categoryRef == "WEEK_3" ||
                        dungeon.CurrentDungeonEvent.categoryRef == "WEEK_4")
                        saveData.DefeatWeeklyEvent = currentDateTick;

                    //Monthly
                    if (dungeon.CurrentDungeonEvent.categoryRef == "JANUARY" ||
                        dungeon.CurrentDungeonEvent.categoryRef == "FEBRUARY" ||
                        dungeon.CurrentDungeonEvent.categoryRef == "MARCH" ||
                        dungeon.CurrentDungeonEvent.categoryRef == "APRIL" ||
                        dungeon.CurrentDungeonEvent.categoryRef == "MAY" ||
                        dungeon.CurrentDungeonEvent.categoryRef == "JUNE" ||
                        dungeon.CurrentDungeonEvent.categoryRef == "JULY" ||
                        dungeon.CurrentDungeonEvent.categoryRef == "AUGUST" ||
                        dungeon.CurrentDungeonEvent.categoryRef == "SEPTEMBER" ||
                        dungeon.CurrentDungeonEvent.categoryRef == "OCTOBER" ||
                        dungeon.CurrentDungeonEvent.categoryRef == "NOVEMBER" ||
                        dungeon.CurrentDungeonEvent.categoryRef == "DECEMBER")
                    {
                        saveData.DefeatMonthlyEvent = currentDateTick;
                        // Monthly events also record the current year for that month.
                        saveData.SetYearForMonth(dungeon.CurrentDungeonEvent.categoryRef, DateTime.Today.Year);
                    }

                    saveData.SaveAchievementData();
                }

                // Clamps the animated gold start to 0 like the label above.
                if (m_aniPlayerIgcValue < 0)
                {
                    m_aniPlayerIgcValue = 0;
                }
            }
        }

        // Hide all ui inputs
        UIPopupController.SetAllInputsEnabled(false);

        // Tutorial Update
        if (SingletonComponent<TutorialManager>.Instance.IsCompleted(Tutorial.State.All))
        {
            SingletonComponent<TutorialManager>.Instance.enabled = false;
        }
        else
        {
            SingletonComponent<TutorialManager>.Instance.enabled = true;
        }

        // Show all button
        if (SingletonComponent<TutorialManager>.Instance.IsBattleCompleted)
        {
            bottomBar.SetAllButtonsEnable(true);
            bottomBar.HideUnusedButton();
        }

        // Broadcasts the start of the menu, then begins the timed opening sequence.
        Messenger.Invoke("mainmenu_start");
        StartShowMenu();
    }

    // Try to load "home/mainmenu" screen.
    // If there are too many items, then redirect the load the town screen to handle them
    public void StartLoadHomeScreen()
    {
        if (IsInventoryItemsExceedLimit() || bottomBar.IsMenuLocked(m_homeMenu)) //lock players in town if bag full
        {
            StartLoadNextScreen(Menu.Character);
        }
        else
        {
            StartLoadNextScreen(m_homeMenu);
        }
    }

    void StartShowMenu()
    {
        // show the menu with animation start here
        StartCoroutine(DoOpeningAnimation());
    }

    /// <summary>
    /// Only for the English language setting: a name with any non-ASCII character brings up an OK
    /// popup.
    /// </summary>
    public void CheckPlayerName()
    {
        SaveData saveData = SingletonComponent<SaveData>.Instance;
        if (null == saveData)
        {
            Dbg.LogError("There is no SaveData instance.", Dbg.NBLogType.COMMON_ERROR);
            return;
        }
        string playerName = saveData.GameData.CharacterName;
        string currentLanguage = saveData.GameData.Language;
        if( currentLanguage.Equals("English") )
        {
            bool bFinded = NBGeneric.ContainsNonAsciiChar(playerName);
            if( true == bFinded )
            {
                UIPopupController popup = UIPopupController.Instance;
                if (null != popup)
                {
                    UIPopupController.Instance.ShowOKPopupMSG("common_info", "name_input_english_only");
                }
            }
        }
    }

    // First time creation of LevelUpWindow. This will instantiate and parent the prefab to the UIPanel
    public void CreateLevelUpWindow()
    {
        // Creates the window only once; the existing instance is reused until
        // DestroyLevelUpWindow. Parenting is done separately by MoveLevelUpWindowToPopup.
        if (m_levelUpWindow == null)
        {
            // Load the prefab from Resources, and instantiate
            UnityEngine.Object windowPrefab = Resources.Load( "UI/Prefabs/MainMenu/Screens/LevelUpAnimationNew" );
            if (windowPrefab == null)
            {
                Dbg.LogError("Unable to instantiate level up window prefab", Dbg.NBLogType.COMMON_ERROR);
                return;
            }

            GameObject windowObject = Instantiate(windowPrefab) as GameObject;
            if (windowObject == null)
            {
                Dbg.LogError("Unable to instantiate level up window to game object", Dbg.NBLogType.COMMON_ERROR);
                return ;
            }

            m_levelUpWindow = windowObject.GetComponent<LevelUpWindow>();

            UIPopupController popup = UIPopupController.Instance;
            if (null != popup && null != popup.m_overlay)
            {
                // The overlay is activated before FadeIn is sent so the message reaches an active
                // object.
                popup.m_overlay.gameObject.active = true;

                // So that the transition doesnt look so sudden, we fade the background before showing level up window
                popup.m_overlay.SendMessage("FadeIn", SendMessageOptions.DontRequireReceiver);
            }

            // Local notifications are cleared and registered again at each level up.
            if (SingletonComponent<NotifyManager>.Instance != null)
            {
                SingletonComponent<NotifyManager>.Instance.ClearLocalNotification();
                SingletonComponent<NotifyManager>.Instance.RegisterAllLocalNotifications();
            }
        }
    }

    public void MoveLevelUpWindowToPopup()
    {
        if (m_levelUpWindow == null)
        {
            Dbg.LogError("The level up window is null, cannot move it", Dbg.NBLogType.COMMON_ERROR);
            return;
        }

        // Move the level up window to the popup, so that the fader can make it fade out nicely
        if (m_popupController == null)
        {
            Dbg.LogError("The UIPopupController is null, cannot move level up window under it", Dbg.NBLogType.COMMON_ERROR);
            return;
        }

        // Puts the window under the popup panel at local z -12 and unit scale.
        m_levelUpWindow.transform.parent = m_popupController.Panel.transform;
        m_levelUpWindow.transform.localPosition = new Vector3(0f, 0f, -12f);
        m_levelUpWindow.transform.localScale = Vector3.one;
    }

    // Destroy the level up window (if necessary)
    public void DestroyLevelUpWindow()
    {
        if (m_levelUpWindow != null)
        {
            // DestroyImmediate so the field can be nulled and the window recreated in the same
            // frame.
            DestroyImmediate(m_levelUpWindow.gameObject);
            m_levelUpWindow = null;
            
            UIPopupController popup = UIPopupController.Instance;
            if (null != popup)
            {
                // So that the transition doesnt look so sudden, we fade the background out
                if (null != popup.m_overlay)
                {
                    popup.m_overlay.gameObject.active = true;
                    popup.m_overlay.SendMessage("FadeOut", SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    /// <summary>
    /// Recomputes the new player values, plays the sound, and fills the window from the old data
    /// only when AchievementManager kept it. Show is polled each frame until it returns false, then
    /// the window is hidden, the old data cleared and the window destroyed.
    /// </summary>
    IEnumerator ShowLevelUpWindow(int p_level)
    {
        PlayerData newData  = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        newData.ComputeFinalValues();

        // First time creation of LevelUpWindow. This will instantiate and parent the prefab to the UIPanel
        CreateLevelUpWindow();

        if (SingletonComponent<SoundManager>.Instance != null)
        {
            SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_level_up_notification", 0.5f);
        }
        else
        {
            Dbg.LogWarn("The SoundManager is null, unable to play the sound", Dbg.NBLogType.COMMON_WARNING);
        }

        MoveLevelUpWindowToPopup();

        int levelUpDone = 0;

        if (SingletonComponent<AchievementManager>.Instance.m_OldPlayerData != null)
        {
            m_levelUpWindow.SetLevelUpData(SingletonComponent<AchievementManager>.Instance.m_OldPlayerData, newData, levelUpDone);
            levelUpDone++;
        }

        if( m_levelUpWindow != null )
        {
            m_levelUpWindow.SetLevelDigits(p_level);
            m_levelUpWindow.UpdateGameObjects();

            while (m_levelUpWindow.Show())
            {
                yield return null;
            }

            m_levelUpWindow.Hide();
        }

        SingletonComponent<AchievementManager>.Instance.m_OldPlayerData = null;

        // This will destroy if necessary
        DestroyLevelUpWindow();
    }

    IEnumerator DoOpeningAnimation()
    {
        // The bars appear 1.5 seconds after start, and the first screen switch begins one second
        // later.
        yield return new WaitForSeconds( 1.5f );
        bool hasDungeonComplete = (null != SingletonComponent<DungeonManager>.Instance) && (SingletonComponent<DungeonManager>.Instance.ShowDungeonResultScreen());

        if (hasDungeonComplete == false)
        {
            // Show the budget panels
            ShowTopAndBottomBar( true );
        }

        yield return new WaitForSeconds( 1f );

        // UI is enabled only after the first screen has been switched in.
        yield return StartCoroutine( StartScreen() );

        if( m_popupController != null )
        {
            m_popupController.EnableUI();
        }
    }

    IEnumerator StartScreen()
    {
        bool hasDungeonComplete = (null != SingletonComponent<DungeonManager>.Instance) && (SingletonComponent<DungeonManager>.Instance.ShowDungeonResultScreen());
        if (hasDungeonComplete)
        {
            // After the result screen is in, the flag is cleared so later checks in Update and
            // StartHome take the normal path.
            yield return StartCoroutine(SwitchToNextScreen(Menu.DungeonResult));

            // Show the duingeon complete screen and then show dail bonus or promotion
            SingletonComponent<DungeonManager>.Instance.SetShowDungeonResultScreen(false);
        }
        else
        {
            yield return StartCoroutine(StartHome());
        }
    }

    /// <summary>
    /// Deactivates the current screen, destroys the NBUIMenuScreen component passed to
    /// DestroyObject, clears the reference and hides the bars.
    /// </summary>
    private void Reset()
    {
        if (m_currScreen != null)
        {
            m_currScreen.gameObject.SetActiveRecursively(false);
            DestroyObject(m_currScreen);
            m_currScreen = null;
        }

        ShowTopAndBottomBar( false );
    }

    /// <summary>
    /// Enables notifications, then switches to Character if the bag is over its limit or the home
    /// menu is locked, otherwise to m_homeMenu. A pending purchase is checked only on the normal
    /// path; the profile button flash is updated in both.
    /// </summary>
    IEnumerator StartHome()
    {
        Dbg.Log("StartHome", Dbg.NBLogType.COMMON_LOG);

        // Register notifications
        if (SingletonComponent<NotifyManager>.Instance != null)
        {
            SingletonComponent<NotifyManager>.Instance.EnableNotifications(true);
        }

        if (IsInventoryItemsExceedLimit() || bottomBar.IsMenuLocked(m_homeMenu))
        {
            yield return StartCoroutine(SwitchToNextScreen(Menu.Character));
        }
        else
        {
            yield return StartCoroutine(SwitchToNextScreen(m_homeMenu));
            NubeePlatformBinding.CheckPendingPurchaseV3();
        }

        CheckProfileButtonFlash();
    }

    public void Home()
    {
        StartCoroutine(StartHome());
    }

    /// <summary>
    /// Entry after a dungeon battle: tears down the current screen and its root, restores the
    /// default 3D background, and goes home after a one-second delay.
    /// </summary>
    public void StartHomePage() { //From dungeon battles
        Dbg.Log("StartHomePage", Dbg.NBLogType.COMMON_LOG);

        m_isHomeReady = false;

        if (m_currScreen != null)
        {
            m_currScreen.gameObject.SetActiveRecursively(false);
            DestroyObject(m_currScreen.gameObject);

            if (null != m_currScreenRoot) {
                DestroyObject(m_currScreenRoot);
            }
        }
            
        if (null != MenuBackground3D.Instance) //Fade out battle BG
        {
            MenuBackground3D.Instance.ShowDefaultBackGround(true);
            MenuBackground3D.Instance.m_camera.gameObject.SetActiveRecursively(true);
        }

        StartCoroutine(WaitAndGoHome(1.0f));
    }

    /// <summary>
    /// Bars are hidden during the delay and slid back in just before Home starts the switch.
    /// </summary>
    IEnumerator WaitAndGoHome(float p_delay) {
        ShowTopBar(false);
        ShowBottomBar(false);
        ShowEventBar(false);

        yield return new WaitForSeconds(p_delay);
        ShowTopAndBottomBar( true );

        Home();
    }

    void Update()
    {
        // Nothing to animate without PlayerData.
        if (m_playerData == null)
        {
            return;
        }

        // This could be a code smell.
        if (m_playerData.m_userData.maxStamina < 1)
        {
            return;
        }

        // Fill up the BP one second by one second
        CountdownBpRegenerateTime();

        float ratio = (float)m_playerData.m_userData.stamina / m_playerData.m_userData.maxStamina;
        if (m_playerData.m_userData.maxStamina > 0 && topBar.labelTimer != null)
        {
            // The timer label is empty when stamina is full.
            topBar.labelTimer.text = (ratio >= 1f) ? string.Empty : GetStaminaCountDown();
        }

        if (!m_hasChangedValues)
        {
            return;
        }
        bool valuesDone = false;

        float   deltaTime       = Time.deltaTime;
        // Integer steps with carried remainder. Example: rate 30 at 0.016 s per frame gives 0.48,
        // 0.96, then 1.44, so one unit moves on the third frame and 0.44 carries over. At the
        // default rate 10000 a frame moves about 160 units.
        m_deltaCounter         += m_rateOfAnimation * deltaTime;
        int     increaseValue   = Mathf.FloorToInt(m_deltaCounter);
        m_deltaCounter         -= increaseValue;

        // Each displayed value steps toward its PlayerData target in either direction and is
        // clamped so it never passes it; valuesDone is set whenever any value moved this frame.
        if (m_aniPlayerLevel < m_playerData.Level) {
            m_aniPlayerLevel += increaseValue;
            if (m_aniPlayerLevel > m_playerData.Level) {
                m_aniPlayerLevel = m_playerData.Level;
            }
            valuesDone = true;
        }else if (m_aniPlayerLevel > m_playerData.Level) {
            m_aniPlayerLevel -= increaseValue;
            if (m_aniPlayerLevel < m_playerData.Level) {
                m_aniPlayerLevel = m_playerData.Level;
            }
            valuesDone = true;
        }

        if (m_aniPlayerStamina < m_playerData.m_userData.stamina) {
            m_aniPlayerStamina += increaseValue;
            if (m_aniPlayerStamina > m_playerData.m_userData.stamina) {
                m_aniPlayerStamina = m_playerData.m_userData.stamina;
            }
            valuesDone = true;
        }else if (m_aniPlayerStamina > m_playerData.m_userData.stamina) {
            m_aniPlayerStamina -= increaseValue;
            if (m_aniPlayerStamina < m_playerData.m_userData.stamina) {
                m_aniPlayerStamina = m_playerData.m_userData.stamina;
            }
            valuesDone = true;
        }

        if (m_aniPlayerStaminaMax < m_playerData.m_userData.maxStamina) {
            m_aniPlayerStaminaMax += increaseValue;
            if (m_aniPlayerStaminaMax > m_playerData.m_userData.maxStamina) {
                m_aniPlayerStaminaMax = m_playerData.m_userData.maxStamina;
            }
            valuesDone = true;
        }else if (m_aniPlayerStaminaMax > m_playerData.m_userData.maxStamina) {
            m_aniPlayerStaminaMax -= increaseValue;
            if (m_aniPlayerStaminaMax < m_playerData.m_userData.maxStamina) {
                m_aniPlayerStaminaMax = m_playerData.m_userData.maxStamina;
            }
            valuesDone = true;
        }

        // XP is animated only when DungeonManager exists and no result screen is pending; without
        // a DungeonManager the XP bar is not updated here.
        if (null != SingletonComponent<DungeonManager>.Instance && !(SingletonComponent<DungeonManager>.Instance.ShowDungeonResultScreen())) {
            
            if(m_aniPlayerXpValue < m_playerData.m_userData.currentXp) {
                m_aniPlayerXpValue += increaseValue;
                if (m_aniPlayerXpValue >= m_playerData.m_userData.currentXp) {
                    m_aniPlayerXpValue = m_playerData.m_userData.currentXp;
                }
                valuesDone = true;
            }else if (m_aniPlayerXpValue > m_playerData.m_userData.currentXp) {
                m_aniPlayerXpValue -= increaseValue;
                if (m_aniPlayerXpValue <= m_playerData.m_userData.currentXp) {
                    m_aniPlayerXpValue = m_playerData.m_userData.currentXp;
                }
                valuesDone = true;
            }
            
            // The bar's maximum also steps toward TargetXp, so a level change rescales the bar
            // smoothly.
            int targetXp = m_playerData.TargetXp;
            if (m_aniPlayerXpMax < targetXp) {
                m_aniPlayerXpMax += increaseValue;
                if (m_aniPlayerXpMax > targetXp) {
                    m_aniPlayerXpMax = targetXp;
                }
                valuesDone = true;
            }else if (m_aniPlayerXpMax > targetXp) {
                m_aniPlayerXpMax -= increaseValue;
                if (m_aniPlayerXpMax < targetXp) {
                    m_aniPlayerXpMax = targetXp;
                }
                valuesDone = true;
            }
            
            m_aniPlayerXpBar = (float)m_aniPlayerXpValue / m_aniPlayerXpMax;
            
            // Overflow above 1.0 is folded the same way as in Start: full at max level, otherwise
            // the excess over the target.
            if(m_aniPlayerXpBar > 1.0f){
                Dbg.LogWarn("The Exp bar value should not be over 1.0", Dbg.NBLogType.COMMON_WARNING);
                if (m_aniPlayerLevel >= m_playerData.MaxLevel) {
                    m_aniPlayerXpBar = 1.0f;
                }else{
                    m_aniPlayerXpBar = (float)(m_aniPlayerXpValue - m_aniPlayerXpMax) / m_aniPlayerXpMax;
                }
            }

            // After the bar ratio is computed from the stepped value, the value is set to the real
            // XP, so the next frame steps from there.
            m_aniPlayerXpValue = m_playerData.m_userData.currentXp;
        }

        // Gold counts up only outside the result screen and with a DungeonManager present, but
        // counts down in any case.
        if (m_aniPlayerIgcValue < m_playerData.m_userData.inGameCurrency && (null != SingletonComponent<DungeonManager>.Instance) && (!(SingletonComponent<DungeonManager>.Instance.ShowDungeonResultScreen()))) {
            m_aniPlayerIgcValue += increaseValue;
            if (m_aniPlayerIgcValue > m_playerData.m_userData.inGameCurrency) { //only want to increase inGameCurrency on the screen when dungeon result screen is not shown
                m_aniPlayerIgcValue = m_playerData.m_userData.inGameCurrency;
            }
            valuesDone = true;
        }else if (m_aniPlayerIgcValue > m_playerData.m_userData.inGameCurrency) {
            m_aniPlayerIgcValue -= increaseValue;
            if (m_aniPlayerIgcValue < m_playerData.m_userData.inGameCurrency) {
                m_aniPlayerIgcValue = m_playerData.m_userData.inGameCurrency;
            }
            valuesDone = true;
        }

        if (m_aniPlayerPcValue < m_playerData.m_userData.premiumCurrency) {
            m_aniPlayerPcValue += increaseValue;
            if (m_aniPlayerPcValue > m_playerData.m_userData.premiumCurrency) {
                m_aniPlayerPcValue = m_playerData.m_userData.premiumCurrency;
            }
            valuesDone = true;
        }else if (m_aniPlayerPcValue > m_playerData.m_userData.premiumCurrency) {
            m_aniPlayerPcValue -= increaseValue;
            if (m_aniPlayerPcValue < m_playerData.m_userData.premiumCurrency) {
                m_aniPlayerPcValue = m_playerData.m_userData.premiumCurrency;
            }
            valuesDone = true;
        }
        // On the result screen only the name and XP bar are updated, one level lower after a level
        // up; the labels keep the pre-battle values written in Start.
        if (null != SingletonComponent<DungeonManager>.Instance && SingletonComponent<DungeonManager>.Instance.ShowDungeonResultScreen()) {
            int playerLevel = m_playerData.Level;
            if (SingletonComponent<DungeonManager>.Instance.HasLevelUp())
            {
                playerLevel--;
            }
            topBar.SetName(this.m_playerData.Name, playerLevel);
            topBar.SetXP(m_aniPlayerXpBar, playerLevel);
        }else{
            topBar.SetName(this.m_playerData.Name, this.m_playerData.Level);
            topBar.SetXP(m_aniPlayerXpBar, this.m_playerData.Level);

            topBar.labelTimer.text = (ratio >= 1f) ? string.Empty : GetStaminaCountDown();
            topBar.labelStamina.text = m_aniPlayerStamina + "/" + m_aniPlayerStaminaMax;
            topBar.labelIGC.text = m_aniPlayerIgcValue + "";
            topBar.labelPC.text = m_aniPlayerPcValue + "";
        }

        // When nothing moved this frame the animation stops and all badge counters are refreshed
        // once.
        if (!valuesDone) {
            m_hasChangedValues = false;

            // Continue updating the UI elements after values have been synchronized (e.g. Social page)
            UpdateSocialCounter();
            UpdateGachaCounter();
            UpdateNewItemCounter();
            UpdateOptionCounter();
        }
    }

    void OnDashboardOpened()
    {
        Dbg.Log("Nubee Platform OnDashboardOpened", Dbg.NBLogType.COMMON_LOG);
    }

    void OnDashboardClosed()
    {
        Dbg.Log("Nubee Platform OnDashboardClosed", Dbg.NBLogType.COMMON_LOG);
    }


    /// <summary>
    /// Shown only when a promotion is due and the bag is within its limit; the flag is cleared even
    /// when there is no promotion data.
    /// </summary>
    public void ShowPromotionPopup()
    {
        if (SingletonComponent<DailyManager>.Instance.NeedToShowPromo && !IsInventoryItemsExceedLimit())
        {
            if (SingletonComponent<DailyManager>.Instance.PromoDatas.Count > 0)
            {
                if (null != UIPopupController.Instance)
                {
                    UIPopupController.Instance.ShowPromotion(false, OnPromotionPopupClose);
                }
            }
            else
            {
                Dbg.LogWarn("There's no promotion data, so it will not show promotion window", Dbg.NBLogType.COMMON_WARNING);
            }
            SingletonComponent<DailyManager>.Instance.NeedToShowPromo = false;

        }
    }

    // [HARD CODE] when battle help finsh, show the promotion page
    public void ShowBattleHelpPopup()
    {
        // Battle help closes into OnBattleHelpPopupClose, which chains to ShowPromotionPopup;
        // without battle help the promotion is shown directly.
        if (SingletonComponent<DailyManager>.Instance.NeedToShowBattleHelp)
        {
            if (null != UIPopupController.Instance)
            {
                UIPopupController.Instance.ShowBattleHelpPopup(OnBattleHelpPopupClose);
            }
        }
        else
        {
            ShowPromotionPopup();
        }

        if (SingletonComponent<DailyManager>.Instance != null)
        {
            SingletonComponent<DailyManager>.Instance.NeedToShowBattleHelp = false;
        }
    }

    void OnBattleHelpPopupClose()
    {
        Dbg.Log("OnBattleHelpPopupClose()", Dbg.NBLogType.COMMON_LOG);
        ShowPromotionPopup();
    }

    /// <summary>
    /// Unless the user joined an event from the promotion, shows the leaderboard result popup when
    /// the server's result timestamp is newer than the saved one. Example: saved 100 and server 120
    /// shows it and resets the local rank; the server value is saved either way.
    /// </summary>
    void OnPromotionPopupClose()
    {
        Dbg.Log("OnPromotionPopupClose()", Dbg.NBLogType.COMMON_LOG);
        SingletonComponent<DailyManager>.Instance.NeedToShowPromo = false;

        // Don't show these info If user join events from promo
        if (SingletonComponent<LeaderboardManager>.Instance.m_NeedToShowResult &&
            string.IsNullOrEmpty(SingletonComponent<DailyManager>.Instance.UserJoinEventFromPromo))
        {
            long lastTimeStamp = SingletonComponent<SaveData>.Instance.GameData.LoadPreviousLbdTimeStamp();
            Dbg.LogEx("Previous leaderboard, Local time stamp : {0}, time stamp from server: {1}", Dbg.NBLogType.COMMON_LOG, lastTimeStamp.ToString(), SingletonComponent<LeaderboardManager>.Instance.LastResultTimeStamp.ToString());
            if (lastTimeStamp < SingletonComponent<LeaderboardManager>.Instance.LastResultTimeStamp)
            {
                if (null != m_popupController)
                    m_popupController.ShowLbResultPopup(null);
                SingletonComponent<LeaderboardManager>.Instance.SetLastRankInLocal(0);
            }
            SingletonComponent<SaveData>.Instance.GameData.SavePreviousLbdTimeStamp(SingletonComponent<LeaderboardManager>.Instance.LastResultTimeStamp);
            SingletonComponent<LeaderboardManager>.Instance.m_NeedToShowResult = false;
        }
    }

    void OnDailyBonusPopupClose()
    {
        SingletonComponent<DailyManager>.Instance.NeedToShowDailyBonus = false;
    }

    /// <summary>
    /// Used for both the enter and exit durations of the fader.
    /// </summary>
    [SerializeField]    float               m_fadeDuration            = 0.2f;

    public float GetFaderAlpha() {
        return m_fader.GetWindowAlpha();
    }

    /// <summary>
    /// Fades to 0.9 alpha and then runs the exit with cb, without any screen switch.
    /// </summary>
    public void FadeOutOnly(Callback cb = null)
    {
        if (null == m_fader)
        {
            Dbg.Assert(false, "Missing reference.");
            return;
        }
        
        m_fader.enterDuration = m_fadeDuration;
        m_fader.exitDuration = m_fadeDuration;
        m_fader.Init();
        m_fader.SetAlpha(0.9f);
        m_fader.OnExit(cb);
    }

    // Fade out the screen before go to next screen. After fading out, it would invoke the FadeInFullScreen() function automatically.
    public void FadeOutFullScreen()
    {
        if (null == m_fader)
        {
            Dbg.Assert(false, "Missing reference.");
            return;
        }
        
        m_fader.enterDuration = m_fadeDuration;
        m_fader.exitDuration = m_fadeDuration;
        m_fader.Init();

        m_fader.OnEnter(FadeInFullScreen);
    }

    /// <summary>
    /// The fader exits only after the switch has finished, hiding the swap.
    /// </summary>
    IEnumerator WaitNextScreenAndFadeIn()  {
        Dbg.Log("WaitNextScreenAndFadeIn", Dbg.NBLogType.COMMON_LOG);
        yield return StartCoroutine(SwitchToNextScreen((Menu)m_nextScreenIndex));

        m_fader.OnExit(null);
    }

    // This will fade in the full screen and call for next screen
    public void FadeInFullScreen()
    {
        Dbg.Log("FadeInFullScreen", Dbg.NBLogType.COMMON_LOG);
        if (null == m_fader)
        {
            Dbg.Assert(false, "Missing reference.");
            return;
        }
        
        // At the end, it will turn off the fade in.
        if (0 <= m_nextScreenIndex)
        {
            StartCoroutine(WaitNextScreenAndFadeIn());
        }
    }

    /// <summary>
    /// Shows the top and bottom bars and hides the event bar before loading Home.
    /// </summary>
    public void ShowHomePage()
    {
        ShowTopAndBottomBar(true);
        ShowEventBar(false);

        StartLoadNextScreen(Menu.Home);
        FadeOutFullScreen();
    }

    public void ShowHuntPage()
    {
        StartLoadNextScreen(Menu.Max);
        FadeOutFullScreen();
    }

    /// <summary>
    /// Does nothing when the event selection panel is already open. Otherwise it stores the jump
    /// state and loads the dungeon screen with CheckGachaEventPromotion as the completion callback.
    /// </summary>
    public void ShowEventPage()
    {
        if (null != currScreen && null != currScreen.currentPanel
            && currScreen.currentPanel is EventSelectPanel)
        {
            return;
        }
        DungeonMenuScreenJumpToState = DungeonMenuScreen.ScreenState.EVENT_SELECT;
        StartLoadNextScreen(Menu.Max, CheckGachaEventPromotion);
        FadeOutFullScreen();
    }

    public void ShowDungeonPage()
    {
        DungeonMenuScreenJumpToState = DungeonMenuScreen.ScreenState.DUNGEON_SELECT;
        StartLoadNextScreen(Menu.Max);
        FadeOutFullScreen();
    }

    public void ShowTownScreen()
    {
        // The jump state lives on MainMenu because screens are destroyed and reloaded on each
        // switch.
        CharacterMenuScreenJumpToState = CharacterMenuScreen.ScreenState.HOME;
        StartLoadNextScreen(Menu.Character);
        FadeOutFullScreen();
    }

    public void ShowUpgradePage()
    {
        CharacterMenuScreenJumpToState = CharacterMenuScreen.ScreenState.FUSION;
        StartLoadNextScreen(Menu.Character);
        FadeOutFullScreen();

        m_parentSceneIsHomepage = true;
    }

    /// <summary>
    /// Away from Treasure the jump is deferred to m_onCurrentScreenReady so it runs after the
    /// screen is switched in; on Treasure it happens at once.
    /// </summary>
    public void ShowGachaPage(bool p_toEpicTreasures = false)
    {
        if (m_currScreenIndex != (int)Menu.Treasure) {
            if (p_toEpicTreasures) {
                m_onCurrentScreenReady = OnJumpToEpicTreasures;
            }else{
                m_onCurrentScreenReady = null;
            }
            StartLoadNextScreen(Menu.Treasure);
            FadeOutFullScreen();
        }else {
            if (p_toEpicTreasures) {
                OnJumpToEpicTreasures();
            }
        }
    }

    /// <summary>
    /// Clears the hook so the jump happens only once.
    /// </summary>
    void OnJumpToEpicTreasures() {
        if (null != m_currScreen && m_currScreen is GachaScreen) {
            m_currScreen.SendMessage("JumpToEpicTreasures", SendMessageOptions.DontRequireReceiver);
        }
        m_onCurrentScreenReady = null;
    }

    /// <summary>
    /// Locks the screen with a network-wait popup and asks LeaderboardManager for the global
    /// leaderboard with 0; no screen switch happens here.
    /// </summary>
    public void ShowLeaderboard()
    {
        if (m_popupController != null)
        {
            m_popupController.ShowLoadingPopupNetWait();//lock screen
        }

        SingletonComponent<LeaderboardManager>.Instance.GetGlobalLeaderboard(0);
    }

    public void ShowArmorCollections()
    {
        StartLoadNextScreen(Menu.ArmorCollections);
        FadeOutFullScreen();
    }

    /// <summary>
    /// Returns true when the bag is over its limit after opening the bag slot shop, with
    /// CustomizedBuyBagSlotNo as its callback.
    /// </summary>
    public bool CheckExcessItem2() //No callbacks because go to town anyways
    {
        if (IsInventoryItemsExceedLimit())
        {
            if (null != SingletonComponent<StoreManager>.Instance)
            {
                SingletonComponent<StoreManager>.Instance.ShowBagSlotsShop(CustomizedBuyBagSlotNo);
            }
            return true;
        }
        return false;
    }


    /// <summary>
    /// Bottom-bar buttons are recognised by their parent and carry a Menu value as id. Ids of 8 or
    /// more are ignored, every menu except Character is blocked while the bag is over its limit,
    /// the current menu is reset to home, and a new menu starts only when no switch is pending.
    /// </summary>
    public void OnButtonClick(GameObject source)
    {
        UIButtonMessage buttonMessage = source.GetComponent<UIButtonMessage>();

        SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_mm_button_tap", 0.5f);

        // Check if this is one of the bottom bar buttons
        if (source.transform.parent == bottomBar.transform)
        {
            int menuId = buttonMessage.id;
            if (menuId >= (int)Menu.Max) { return; }
            if (menuId != (int)Menu.Character && CheckExcessItem2())
            {
                return; // Here is to check inventory is enough to change other screen
            }

            //check if we are at the same menu. Prevent calling the same Screen.
            if (menuId != m_currScreenIndex)
            {
                // m_nextScreenIndex returns to -1 at the end of SwitchToNextScreen, so taps during
                // a switch are dropped.
                if (m_nextScreenIndex < 0)
                {
                    StartLoadNextScreen((Menu)menuId);
                    FadeOutFullScreen();
                }
            }
            else
            {
                currScreen.Home();
            }

        }
        else
        {
            // The profile button is compared by its GameObject; the stamina and diamond buttons
            // are compared directly with source.
            if (source == topBar.buttonVallador.gameObject)
            {
                ShowPlayerProfilePopup();
            }
            else if (source == topBar.buttonAddStamina)
            {
                if (m_storeManager != null)
                {
                    m_storeManager.ShowStaminaShop();
                }
                Dbg.LogWarn("Add Stamina", Dbg.NBLogType.COMMON_WARNING);
            }
            else if (source == topBar.buttonAddPC)
            {
                if (m_storeManager != null)
                {
                    m_storeManager.ShowDiamondsShop();
                }
                Dbg.LogWarn("Add Premium Currency", Dbg.NBLogType.COMMON_WARNING);
            }
        }
    }


    #region INVENTORY HANDLING

    /// <summary>
    /// Callbacks saved by CheckExcessItem for the later yes or no answer of the purchase dialog.
    /// </summary>
    PopupCallback m_lockedInTown             = null;
    PopupCallback m_slotsExpandedCallback    = null;
    /// <summary>
    /// Returns true when items overflow. If the bag is at maximum space the player is locked into
    /// the Character menu; otherwise a purchase is offered with OnPurchaseSlotsYes and
    /// OnPurchaseSlotsNo. Returns false when the inventory panel or a manager is missing.
    /// </summary>
    public bool CheckExcessItem(PopupCallback p_lockInTown = null, PopupCallback p_slotsExpandedCallback = null)
    {
        m_lockedInTown            = p_lockInTown; 
        m_slotsExpandedCallback   = p_slotsExpandedCallback;

        InventoryManager invMgr   = SingletonComponent<InventoryManager>.Instance;
        StoreManager     storeMgr = SingletonComponent<StoreManager>.Instance;
        if (null == inventory || null == invMgr || null == storeMgr)
        {
            return false;
        }

        int             numOverflows      = inventory.HowManyExcessItems();
        if (numOverflows > 0) {

            if (invMgr.isMaxSpaceLimitReached)
            {
                LockdownPlayerToCharacterMenuOnly();
            }
            else
            {
                // Ask player to upgrade storage
                storeMgr.InventoryExcess(numOverflows, OnPurchaseSlotsYes, OnPurchaseSlotsNo);
            }
        }

        return (numOverflows > 0);
    }

    void OnPurchaseSlotsYes()
    {
        // Checks again after the purchase; if the items now fit, the expanded callback runs once.
        if (!CheckExcessItem(m_lockedInTown, m_slotsExpandedCallback))
        {
            if (null != m_slotsExpandedCallback)
            {
                m_slotsExpandedCallback();
                m_slotsExpandedCallback = null;
            }
        }
    }

    void OnPurchaseSlotsNo()
    {
        LockdownPlayerToCharacterMenuOnly();
    }
    #endregion


    /// <summary>
    /// Only on the Options screen; both close paths broadcast the badge event that refreshes the
    /// options counter.
    /// </summary>
    public void ShowPromoCodePopup()
    {
        if (m_currScreenIndex != (int)Menu.Options)
        {
            return;
        }

        if (null != UIPopupController.Instance)
        {
            UIPopupController.Instance.ShowPromoCodePopup(OnPromoCodePopupClosed, OnPromoCodePopupClosed);
        }
    }

    public void ShowPlayerProfilePopup()
    {
        if (null != UIPopupController.Instance)
        {
            UIPopupController.Instance.ShowPlayerProfilePopup(OnPlayerProfilePopupClosed, OnPlayerProfilePopupClosed);
        }
    }

    private void OnPromoCodePopupClosed()
    {
        // Update the panel
        Messenger.Invoke("promocode_update_badge");
    }

    private void OnPlayerProfilePopupClosed()
    {
        CheckProfileButtonFlash();
    }

    // Show flash animation for profile button if needed
    private void CheckProfileButtonFlash()
    {
        if ( null != topBar && topBar.buttonVallador != null) {
            bool isFlashing = SingletonComponent<SaveData>.Instance.GameData.NeedUpdateFBName;
            topBar.buttonVallador.isFlashing = isFlashing;
        }
    }

    #region ToggleBar
    /// <summary>
    /// Hiding the bars also hides the event bar; showing leaves it unchanged.
    /// </summary>
    public void ShowTopAndBottomBar(bool show)
    {
        ShowTopBar(show);
        ShowBottomBar(show);

        if (!show) {
            ShowEventBar(false);
        }
    }

    public void ShowBottomBar(bool show)
    {
        // Hidden means 100 below the original position. Any running tween is stopped first so the
        // newest call wins.
        Vector3 newPosition = (show)? m_bottomBarOriginalPos: m_bottomBarOriginalPos + Vector3.up * -100f;
        iTween.Stop( bottomBar.gameObject );
        iTween.MoveTo(bottomBar.gameObject, iTween.Hash( "position", newPosition, "time", 0.25f, "islocal", true, "easetype", iTween.EaseType.easeOutBack));
    }

    public void ShowTopBar(bool show)
    {
        Vector3 newPosition = (show)? m_topBarOriginalPos: m_topBarOriginalPos + Vector3.up * 100f;
        iTween.Stop( topBar.gameObject );
        iTween.MoveTo(topBar.gameObject, iTween.Hash( "position", newPosition, "time", 0.25f, "islocal", true, "easetype", iTween.EaseType.easeOutBack));
    }

    public void ShowEventBar(bool show){
        if (null == eventBar) {
            return;
        }

        // Visibility is judged from the current height matching the original, so only a bar fully
        // in place counts as shown.
        bool visible = Mathf.Approximately(eventBar.transform.localPosition.y, m_eventBarOriginalPos.y);

        if(show && !visible){
            eventBar.enabled = true;
            iTween.MoveTo(eventBar.gameObject, iTween.Hash("position", m_eventBarOriginalPos, "time", 0.25f, "easetype", iTween.EaseType.easeOutBack, "islocal", true));

        }else if(!show && visible){
            eventBar.enabled = false;
            // Hiding uses a 0.2 s TweenPosition to 100 below the original, while showing uses a
            // 0.25 s iTween move.
            TweenPosition.Begin(eventBar.gameObject, 0.2f, m_eventBarOriginalPos + Vector3.up * -100f);
        }
    }
    #endregion

    public void ShowInventory(bool show)
    {
        ShowInventoryOverlay(show);
        inventory.show = show;
    }

    public void ShowInventoryOverlay(bool p_show)
    {
        if (null == m_overlay)
        {
            return;
        }
        // The overlay is activated before the fade message so the message reaches it.
        string cmd = p_show? "FadeIn" : "FadeOut";
        m_overlay.gameObject.active = true;
        m_overlay.SendMessage(cmd, SendMessageOptions.DontRequireReceiver);
    }


    public bool IsInventoryItemsExceedLimit()
    {
        return inventory.HasExcessItems();
    }

    IEnumerator LoadCharacterMenuAndLockdownPlayerToCharacterMenuOnly()
    {
        // Switches to Character, checks for Holy Diamonds rewards, then explains with an OK popup
        // that the bag is full.
        yield return StartCoroutine(SwitchToNextScreen(Menu.Character));

        // Verify current user has Holy Diamonds
        GachaScreen.CheckForHolyDiamondsRewards();

        if (null != m_popupController) {
            m_popupController.ShowOKPopupMSG("bag_slots_are_full", "empty_some_slots_desc", null);
        }
    }

    /// <summary>
    /// Runs the saved lock callback once, then switches to Character unless it is already the
    /// current screen.
    /// </summary>
    public void LockdownPlayerToCharacterMenuOnly()
    {
        // We only allow Town screen is when items limit is exceeded

        // Here call OnPurchaseSlotsNo()'s callback()   : OnPurchaseSlotsNo() -> LockdownPlayerToCharacterMenuOnly() -> saved callback
        if (m_lockedInTown != null)
        {
            m_lockedInTown();
            m_lockedInTown = null;
        }

        if (currScreen is CharacterMenuScreen)
        {
            return;
        }

        StartCoroutine(LoadCharacterMenuAndLockdownPlayerToCharacterMenuOnly());
    }

    private void CustomizedBuyBagSlotNo()
    {
        if ( null != m_popupController ) {
            m_popupController.ShowOKPopupMSG("bag_slots_are_full", "empty_some_slots_desc");
        }
    }

    public void UnlockAllMenus()
    {
        bottomBar.SetAllButtonsEnable(true);
        bottomBar.HideUnusedButton();
    }

    void OnInventoryUpdated() {
        // Re-enables all bottom-bar menus once the bag fits again.
        if (!IsInventoryItemsExceedLimit()) { //unlock town when inventory is not full anymore
            UnlockAllMenus();
        }
    }

    /// <summary>
    /// PlayerData is fetched only once; later calls keep the same object.
    /// </summary>
    void RetrievePlayerData() {
        // Only update player's data when data is missing.
        if (null == m_playerData && null != SingletonComponent<PlayerDataManager>.Instance)
        {
            m_playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        }
    }

    /// <summary>
    /// Restarts the stamina timer in GameManager and asks for a top-bar update.
    /// </summary>
    public void SyncStaminaCountDown() {
        SingletonComponent<GameManager>.Instance.StartStaminaTimer();//resync timer
        Refresh();
    }

    public void RefreshStamina() {
        PlayerDataManager pdm = SingletonComponent<PlayerDataManager>.Instance;

        if( null != pdm )  {
            SyncStaminaCountDown();
        }
    }
    
    /// <summary>
    /// Counter is in seconds. Example: 125 gives (int)2.08 = "02" and 125 % 60 = 5 = "05", so
    /// "02:05"; D2 only pads, so 100 minutes or more show three digits.
    /// </summary>
    string GetStaminaCountDown() {
        NBTimer staminaTimer = SingletonComponent<GameManager>.Instance.GetStaminaTimer();

        if(null == staminaTimer) {
            Dbg.LogWarn("Unable to get stamina timer in GameManager", Dbg.NBLogType.COMMON_WARNING);
            return "";
        }

        float minutes = staminaTimer.Counter / 60f;
        float seconds = staminaTimer.Counter % 60f;

        return ((int)minutes).ToString("D2") + ":" + ((int)seconds).ToString("D2");
    }

    public void SetStaminaCounterTo(float p_newValue){
        NBTimer staminaTimer = SingletonComponent<GameManager>.Instance.GetStaminaTimer();

        if(null == staminaTimer) {
            Dbg.LogWarn("Unable to get stamina timer in GameManager", Dbg.NBLogType.COMMON_WARNING);
            return;
        }

        staminaTimer.ResetCounterTo(p_newValue);
    }

    public float GetStaminaCounterSecs() {
        NBTimer staminaTimer = SingletonComponent<GameManager>.Instance.GetStaminaTimer();

        if(staminaTimer!=null) {
            return staminaTimer.Counter;
        }
        else {
            Dbg.LogError("Unable to get stamina timer in GameManager", Dbg.NBLogType.COMMON_ERROR);
            return 0;
        }
    }

    /// <summary>
    /// Pushes the currencies to PlayerDataManager, refreshes the gacha and social badges, then sets
    /// the targets that Update animates toward. The float amounts are floored, so 12.9 becomes 12.
    /// </summary>
    public void SetCurrencies(CurrencyDetails currency)
    {
        SingletonComponent<PlayerDataManager>.Instance.SetCurrency(currency);

        UpdateFreeTicketsCounter( m_freeGachaCounter, m_playerData.TotalGachaCount, true );        // refresh data

        // Social badge total is pending friend requests plus gift gacha.
        int total = m_playerData.m_PendingFriendRequest;
        total += m_playerData.m_userData.giftGacha;
        UpdateFreeTicketsCounter( m_gachaGiftCounter, total, true );               // refresh data

        SetPremiumValue(Mathf.FloorToInt(currency.premium));
        SetIgcValue(Mathf.FloorToInt(currency.ingame));
    }

    /// <summary>
    /// Sets the animation rate for the next catch-up and copies the player's name to the
    /// leaderboard's player entry.
    /// </summary>
    public void Refresh(float pps = 10000.0f)
    {
        m_rateOfAnimation        = pps;
        m_hasChangedValues   = true;

        LeaderboardManager lm = SingletonComponent<LeaderboardManager>.Instance;
        if (null != lm && null != lm.m_player && null != m_playerData) //rename player if needed
            lm.m_player.CharaName = m_playerData.Name;
    }

    /// <summary>
    /// The setters write straight into the shared PlayerData and raise the flag; Update then
    /// animates the top bar toward the new value.
    /// </summary>
    public void SetPlayerLevel(int p_value)
    {
        m_hasChangedValues = true;
        m_playerData.Level = p_value;
    }

    public void SetStaminaValue(int p_value)
    {
        m_hasChangedValues = true;
        // Only the upper bound is enforced. Example: max 50 and value 60 stores 50.
        if (p_value > m_playerData.m_userData.maxStamina)
        {
            m_playerData.m_userData.stamina = m_playerData.m_userData.maxStamina;
        }
        else
        {
            m_playerData.m_userData.stamina    = p_value;
        }
    }

    public void IncreaseStaminaValue(int p_increaseValue)
    {
        SetStaminaValue(m_playerData.m_userData.stamina + p_increaseValue);
    }

    public void DecreaseStaminaValue(int p_decreaseValue)
    {
        SetStaminaValue(m_playerData.m_userData.stamina - p_decreaseValue);

        // update top bar stamina when it is changed
        if( null != topBar )
        {
            // The top bar is told about the spend directly as well as through the animated value.
            topBar.DecrementStamina(p_decreaseValue);
        }
    }

    public void SetStaminaMax(int p_value)
    {
        m_hasChangedValues = true;
        m_playerData.m_userData.maxStamina = p_value;
    }

    public void SetXpValue(int p_value)
    {
        m_hasChangedValues = true;
        m_playerData.m_userData.currentXp = p_value;
    }

    public void SetIgcValue(int p_value)
    {
        m_hasChangedValues       = true;
        m_playerData.m_userData.inGameCurrency = p_value;
    }

    public void SetPremiumValue(int p_value)
    {
        m_hasChangedValues = true;
        m_playerData.m_userData.premiumCurrency = p_value;
    }

    // Refresh player stats retrieve from player data manager and also updates the UI
    public void RefreshPlayerStats(bool _success = true)
    {
        if( !SingletonComponent<PlayerDataManager>.Instance ) {
            return;
        }

        //if we don't have player data from before this would just refresh the local player data
        if(m_playerData == null) {
            m_playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        }

        if( m_LastLevel > 0 && m_playerData.Level > m_LastLevel ) {
            StartCoroutine( ShowLevelUpWindow( m_playerData.Level ) );
        }

        m_LastLevel = m_playerData.Level;

        Refresh(); //update NGUI components
    }

    /// <summary>
    /// Zero hides the badge's parent object; any other number shows the parent when
    /// p_needToEnableGO is set and writes the number.
    /// </summary>
    public void UpdateFreeTicketsCounter(UILabel p_label, int p_num, bool p_needToEnableGO = true){
        Dbg.Log("UpdateFreeTicketsCounter", Dbg.NBLogType.COMMON_LOG);

        if (p_num == 0)
        {
            p_label.transform.parent.gameObject.SetActiveRecursively(false);
            return;
        }

        if( p_needToEnableGO)
        {
            p_label.transform.parent.gameObject.SetActiveRecursively(true);
        }

        p_label.text = p_num + "";
    }

    public void UpdateNewItemCounter(){
        InventoryManager invMgr = SingletonComponent<InventoryManager>.Instance;
        // For some feature tests, without network, the inventory manager will always be null.
        if (invMgr != null)
        {
            if (m_NewItemCounter != null)
            {
                // The badge shows new collection items plus new items.
                int newItems = invMgr.GetNewCollectionItemsTotal() + invMgr.GetNumOfNewItems();
                UpdateHintCounter(m_NewItemCounter, newItems + "");
            }
            else
            {
                Dbg.LogWarn("[Warn] Unable to find the m_NewItemCounter", Dbg.NBLogType.COMMON_WARNING);
            }
        }
        else
        {
            Dbg.LogWarn("[Warn] InventoryManager.Instance is null, unable to show new item counter in main menu", Dbg.NBLogType.COMMON_WARNING);
            if (m_NewItemCounter != null)
            {
                if (m_NewItemCounter.transform.parent != null)
                {
                    m_NewItemCounter.transform.parent.gameObject.SetActiveRecursively(false);
                }
                else
                {
                    Dbg.LogWarn("[Warn] Unable to find the parent transform of m_NewItemCounter", Dbg.NBLogType.COMMON_WARNING);
                }
            }
            else
            {
                Dbg.LogWarn("[Warn] Unable to find the m_NewItemCounter", Dbg.NBLogType.COMMON_WARNING);
            }
        }
    }

    public void UpdateSocialCounter(){
        int total = m_playerData.m_PendingFriendRequest;
        total += m_playerData.m_userData.giftGacha;
        UpdateFreeTicketsCounter(m_gachaGiftCounter, total, true);

    }

    public void UpdateGachaCounter(){
        UpdateFreeTicketsCounter(m_freeGachaCounter, m_playerData.TotalGachaCount, true);
    }

    public void UpdateOptionCounter() {
        DailyManager daily = SingletonComponent<DailyManager>.Instance;
        int promoCodeCount = 0;
        if (daily != null && daily.m_promoCodeDatas != null)
        {
            // Counts promo codes reported active by DailyManager with true as the argument.
            promoCodeCount = daily.GetActivePromoCodeDataCount(true);
        }

        UpdateHintCounter(m_OptionCounter, promoCodeCount.ToString());
    }

	public void UpdateAchievementCounter () {
        if (SingletonComponent<AchievementManager>.Instance != null)
        {
            // Achievements completed but not yet claimed. Example: 10 completed and 7 claimed
            // shows 3.
            int achievedCount = SingletonComponent<AchievementManager>.Instance.NumOfCompleted() - SingletonComponent<AchievementManager>.Instance.NumOfClaimed();
            if (m_AchievedCounter != null)
            {
                UpdateHintCounter(m_AchievedCounter, achievedCount + "");
            }
            else
            {
                Dbg.LogWarn("[Warn] Unable to find the m_NewItemCounter", Dbg.NBLogType.COMMON_WARNING);
            }
        }
        else
        {
            Dbg.LogWarn("[Warn] AchievementManager.Instance is null, unable to show achieved counter in main menu", Dbg.NBLogType.COMMON_WARNING);
            if (m_AchievedCounter != null)
            {
                if (m_AchievedCounter.transform.parent != null)
                {
                    m_AchievedCounter.transform.parent.gameObject.SetActiveRecursively(false);
                }
                else
                {
                    Dbg.LogWarn("[Warn] Unable to find the parent transform of m_AchievedCounter", Dbg.NBLogType.COMMON_WARNING);
                }
            }
            else
            {
                Dbg.LogWarn("[Warn] Unable to find the m_NewItemCounter", Dbg.NBLogType.COMMON_WARNING);
            }
        }
	}

	public void UpdateHintCounter(UILabel p_label, System.String p_numStr){
        if (null == p_label) { return; }

		// "0" or an empty string hides the parent badge; any other text, including a negative
		// number, is shown.
		if (p_numStr == "0" || string.IsNullOrEmpty(p_numStr)) {
            p_label.transform.parent.gameObject.SetActiveRecursively (false);
			return;
		}

        p_label.transform.parent.gameObject.SetActiveRecursively(true);
		p_label.text = p_numStr;
	}

    public void EnableHeader(bool p_enable, string p_headerLabel = "") {
        if (null != m_header) {
            m_header.gameObject.SetActiveRecursively(p_enable);
        }
        if (null != m_headerLabel) {
            m_headerLabel.gameObject.SetActiveRecursively(p_enable);
            // The label text is the localized value of p_headerLabel, looked up even when the key
            // is empty.
            string strHeaderLabel = SingletonComponent<NBLocalization>.Instance.Get(p_headerLabel);
            m_headerLabel.text = strHeaderLabel;
        }
    }

    public void MoveHeaderToTop(bool p_withTopBar = true) {
        if (null != m_header && null != m_header.transform.parent) {
            UIAnchor anchor = m_header.transform.parent.GetComponent<UIAnchor>();
            if (null != anchor) {
                if (true == p_withTopBar) {
                    Dbg.Log("Move header to top with top bar", Dbg.NBLogType.COMMON_LOG);
                    // With the top bar the header sits at offset 0; without it the header is
                    // offset 0.09 on the vertical axis.
                    anchor.relativeOffset = new Vector2(0.0f, 0.0f);
                } else {
                    Dbg.Log("Move header to top without top bar", Dbg.NBLogType.COMMON_LOG);
                    anchor.relativeOffset = new Vector2(0.0f, 0.09f);
                }
            }
        }
    }

    public Transform GetRootPanelTransform() {
        // Looks up a transform named "Panel" through TransformExtension.FindInHierarchy, not the
        // fixed path used in Awake.
        UnityEngine.Transform panelTrans = TransformExtension.FindInHierarchy(base.transform, "Panel");
        return panelTrans;
    }

    public void ShowAchievementInfos() {
        if (m_AchievementPanel != null) {
            // Fills the subtitle with completed and total achievement counts before activating the
            // panel.
            m_AchievementPanel.SetSubtitleInfo(SingletonComponent<AchievementManager>.Instance.NumOfCompleted(), SingletonComponent<AchievementManager>.Instance.TotalNumAchievements());
            m_AchievementPanel.gameObject.SetActiveRecursively(true);
        }
    }

    public void ShowAnnouncementPanel()
    {
        if (m_AnnouncementPanel != null)
        {
            m_AnnouncementPanel.show = true;
        }
    }

    public void ShowDragonPointsExchangePanel() {
        if (null != m_dragonPointsExchangePanelPrefab) {
            // Each call creates a new panel from the prefab, placed next to the inventory under
            // the same parent.
            NBUIMenuPanel o = Instantiate(m_dragonPointsExchangePanelPrefab) as NBUIMenuPanel;
            if (null != o && null != inventory) {
                o.transform.parent = inventory.transform.parent;
                o.show = true;
            }
        }
    }

    public void ShowHolyDiamondsExchangePanel() {
        if (null != m_holyDiamondsExchangePanelPrefab) {
            NBUIMenuPanel o = Instantiate(m_holyDiamondsExchangePanelPrefab) as NBUIMenuPanel;
            // Same as the dragon points panel, but it checks m_panel instead of the new instance
            // before parenting.
            if (null != m_panel && null != inventory) {
                o.transform.parent = inventory.transform.parent;
                o.show = true;
            }
        }
    }

    // Set tab state while back from lower menu status
    CharacterMenuScreen.ScreenState m_CharacterScreenJumpToState;
    public CharacterMenuScreen.ScreenState CharacterMenuScreenJumpToState
    {
        get
        {
            return m_CharacterScreenJumpToState;
        }
        set
        {
            m_CharacterScreenJumpToState = value;
        }
    }

    /// <summary>
    /// Read by the dungeon screen's setup through this property; ShowEventPage and ShowDungeonPage
    /// set it before loading.
    /// </summary>
    DungeonMenuScreen.ScreenState m_dungeonScreenJumpToState;
    public DungeonMenuScreen.ScreenState DungeonMenuScreenJumpToState
    {
        get
        {
            return m_dungeonScreenJumpToState;
        }
        set
        {
            m_dungeonScreenJumpToState = value;
        }
    }

    OptionMenuScreen.ScreenState m_optionScreenJumpToState;
    public OptionMenuScreen.ScreenState OptionMenuScreenJumpToState {
        get {
            return m_optionScreenJumpToState;
        }
        set {
            m_optionScreenJumpToState = value;
        }
    }

    /// <summary>
    /// Seconds gathered toward the next one-second tick of the shield timer.
    /// </summary>
    float bpTimer = 0f;

    /// <summary>
    /// Called from Update. At full shields the timer is zeroed; otherwise each whole second lowers
    /// timeNextShield by one, and at 0 or below one shield is added, restarting the wait with
    /// shields_reset_time if still below max. Example: 3 of 5 shields and 2 seconds left gives 4
    /// shields after 2 s. At most one second is counted per frame.
    /// </summary>
    public void CountdownBpRegenerateTime() {
        if (m_playerData.m_userData.shield >= m_playerData.m_userData.maxShield) {
            m_playerData.m_userData.timeNextShield = 0;
            bpTimer = 0;
        }else {
            bpTimer += Time.deltaTime;
            if (bpTimer >= 1) {
                bpTimer -= 1;
                m_playerData.m_userData.timeNextShield -= 1;

                if (m_playerData.m_userData.timeNextShield <= 0) {
                    m_playerData.m_userData.shield += 1;

                    if (m_playerData.m_userData.shield < m_playerData.m_userData.maxShield) {
                        m_playerData.m_userData.timeNextShield += GLOBAL.GAME_SETTINGS.shields_reset_time;
                    }
                }
            }
        }
    }
}
