// The start: the Unity player's part. It starts the server stand-in, points GLOBAL at it and, when a
// scene loads, creates the objects of the game's classes that the code finds in that scene.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using StandInServer;
using UnityEngine;

public static partial class GameStart
{
    public static GameServer Server;
    static List<GameObject> s_roots = new List<GameObject>();
    static bool s_titleStarted;

    // Build order; index 0 is the device boot scene, index 1 is what it loads.
    public static string[] Levels = new string[] { "AndroidStartup", "Startup", "SystemInit", "GameInit", "NameInput", "IntroMovie", "MainMenuInit", "MainMenu", "PreloadBattle", "BattleView",
        "Home", "Character", "Achievement", "LeaderBoard", "Shop", "Treasure", "Social", "Options", "Dungeon", "DungeonResult", "Announcement", "ArmorCollections" };

    // The menu screen scenes MainMenu loads additively, by MainMenu.Menu (its screenScenes editor value).
    public static string[] ScreenScenes = new string[] { "Home", "Character", "Achievement", "LeaderBoard", "Shop", "Treasure", "Social", "Options", "Dungeon", "DungeonResult", "Announcement", "ArmorCollections" };

    // What each scene holds, created when it loads. Later scenes can be added here.
    public static Dictionary<string, Action> Scenes = new Dictionary<string, Action>
    {
        { "AndroidStartup", CreateAndroidStartup },
        { "Startup", CreateStartup },
        { "SystemInit", CreateSystemInit },
        { "GameInit", () => Root("GameInit", typeof(GameInitScene)) },
        { "MainMenuInit", () => Root("MainMenuInit", typeof(MainMenuInitScene)).GetComponent<MainMenuInitScene>().nextScreen = "MainMenu" },
        { "MainMenu", CreateMainMenu },
        { "Home", CreateHome },
        { "Dungeon", CreateDungeon },
        { "Character", CreateCharacter },
        { "ArmorCollections", CreateArmorCollections },
        { "Social", CreateSocial },
        { "LeaderBoard", CreateLeaderBoard },
        { "Achievement", CreateAchievement },
        { "Shop", CreateShop },
        { "Treasure", CreateTreasure },
        { "Options", CreateOptions },
        { "NameInput", CreateNameInput },
        { "IntroMovie", CreateIntroMovie },
        { "PreloadBattle", () => Root("PreloadBattle", typeof(PreloadBattle)) },
        { "BattleView", CreateBattleView },
        { "DungeonResult", CreateDungeonResult },
    };

    // Resets the engine on a fresh data folder, starts the server stand-in with the game's keys and
    // the local StreamingAssets files as its patch list, and loads the first scene.
    public static void Begin(string p_dataFolder, GameServerSettings p_settings = null)
    {
        End();
        EngineLoop.Reset(p_dataFolder);
        // A start is a new process: the bundle loads a previous run left open no longer hold the game's
        // one-at-a-time bundle slot, the character generator is back to its first mode, the menu counts
        // its first entry again (the day's promotion is asked for on it), and the first combat tutorial's
        // lesson switches are off.
        typeof(BundleDownloadHandle).GetField("s_nAssetBundleCount", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0);
        CharacterGenerator.SetOneMaterialPerPart(false);
        UIPopupController.LoginCounter = 0;
        DodgeSystem.alwaysPerfectDodge = BlockSystem.alwaysPerfectBlock = false;
        PlayerAttackLogic.m_blockSlashEnabled = true;
        AddPopupPrefabs();
        AddBattlePrefabs();
        AddTutorialPrefabs();
        s_titleStarted = false;
        // Unity takes the build order from the project's build settings and has no way to set it
        // while the game runs; here the list is handed to EngineLoop at run time, before
        // LoadLevel(0) and the level names are looked up in it.
        EngineLoop.Levels = Levels;
        EngineLoop.LevelLoading -= OnLevelLoading;
        EngineLoop.LevelLoading += OnLevelLoading;

        GameServerSettings settings = p_settings ?? new GameServerSettings();
        settings.FixedKeyAccountRegister = GLOBAL.SERVER_FIXED_KEY_ACCOUNT_REGISTER;
        settings.FixedKeyUpdateDeviceId = GLOBAL.SERVER_FIXED_KEY_ACCOUNT_UPDATE_DEVICE_ID;
        settings.FixedKeySecurityKey = GLOBAL.SERVER_FIXED_KEY_SECURITY_KEY;
        settings.FixedKeyNewInstallation = GLOBAL.SERVER_FIXED_KEY_NEW_INSTALLATION;
        settings.PatchFiles = LocalPatchFiles();
        Server = new GameServer(settings);
        Server.Start();
        GLOBAL.SERVER_CHECK = Server.CheckUrl;
        GLOBAL.SERVICE_CALL_BASE_PATH = Server.ServiceUrl;
        GLOBAL.NOTIFY_SERVER_BASE_PATH = Server.NotifyUrl;

        Application.LoadLevel(0);
    }

    // Begin for a player who has played on this device before: the account exists on the server with its
    // tutorials finished, the platform signs in with its ids and the device keeps its saved profile
    // and has shown today's daily bonus already.
    public static Account BeginReturningPlayer(string p_dataFolder, GameServerSettings p_settings = null)
    {
        Begin(p_dataFolder, p_settings);
        Account account = Server.AddAccount("100000001", "returning-device", "Slayer");
        foreach (string tutorial in new string[] { "TUTORIAL_1", "TUTORIAL_2", "TUTORIAL_3" })
        {
            account.FinishedTutorials[tutorial] = "1";
        }
        foreach (string tutorial in new string[] { "gacha", "gacha_premium", "equip_item", "fusion", "name_input" })
        {
            account.OtherTutorials[tutorial] = "1";
        }
        File.WriteAllLines(Path.Combine(Application.persistentDataPath, "platform_account.txt"), new string[] { account.ValladorId, account.DeviceId });
        PlayerPrefs.SetString("MsData::m_valladorId", account.ValladorId);
        PlayerPrefs.SetString("MsData::m_deviceId", account.DeviceId);
        PlayerPrefs.SetString("MsData::m_nameCharacter", account.Name);
        PlayerPrefs.SetInt("MsData::m_nameGiven", 1);
        PlayerPrefs.SetInt("MsData::m_characterCreated", 1);
        PlayerPrefs.SetString("Ms:LastShowDailyBonusTime", DateTime.UtcNow.ToString());
        return account;
    }

    // Steps frames until the named scene has loaded or the frame cap is reached.
    public static bool RunUntilLevel(string p_level, int p_maxFrames)
    {
        return RunUntil(() => Application.loadedLevelName == p_level, p_maxFrames);
    }

    // Steps frames until the condition holds or the frame cap is reached; holds a key down while the
    // title accepts a tap.
    public static bool RunUntil(Func<bool> p_condition, int p_maxFrames)
    {
        for (int i = 0; i < p_maxFrames && !p_condition(); i++)
        {
            bool tap = TitleAcceptsTap();
            if (tap && !Input.anyKey)
            {
                Console.WriteLine("[Player] The title accepts a tap: key pressed");
            }
            // UnityEngine.Input has no SetKey and offers no way to hold a key down from code,
            // since Unity reads keys only from the device; pressing A here works only through this
            // setup's Input.
            Input.SetKey(KeyCode.A, tap);
            EngineLoop.Step();
        }
        Input.SetKey(KeyCode.A, false);
        return p_condition();
    }

    // The title reads taps once its Start has turned it off and the game has turned it on again.
    public static bool TitleAcceptsTap()
    {
        TitleScreenUiReceiver title = UnityEngine.Object.FindObjectOfType(typeof(TitleScreenUiReceiver)) as TitleScreenUiReceiver;
        if (title != null && !title.enabled)
        {
            s_titleStarted = true;
        }
        return s_titleStarted && title != null && title.enabled;
    }

    public static void End()
    {
        if (Server != null)
        {
            Server.Stop();
            Server = null;
        }
    }

    static void OnLevelLoading(string p_level)
    {
        Console.WriteLine("[Player] Loading scene " + p_level);
        Action create;
        if (Scenes.TryGetValue(p_level, out create))
        {
            create();
        }
        // Every root of the scene is built, with its fields set, before any root is activated,
        // much as Unity reads a whole scene before waking its objects. The roots then wake in the
        // order they were created, an order that Unity does not promise for the objects of one
        // scene.
        foreach (GameObject go in s_roots)
        {
            go.SetActive(true);
        }
        s_roots.Clear();
    }

    static List<PatchFile> LocalPatchFiles()
    {
        List<PatchFile> files = new List<PatchFile>();
        string folder = Application.streamingAssetsPath;
        if (!Directory.Exists(folder))
        {
            return files;
        }
        foreach (string path in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
        {
            string name = Path.GetRelativePath(folder, path).Replace('\\', '/');
            files.Add(new PatchFile { AssetFilename = name, AssetSize = new FileInfo(path).Length, AssetCrc = DLC.GenerateCrc(path), AssetVersion = "1", AssetUrl = new Uri(path).AbsoluteUri });
        }
        return files;
    }

    static void CreateStartup()
    {
        GameObject core = Root("Core", typeof(DontDestroy), typeof(SaveData), typeof(NBLocalization), typeof(Services), typeof(ParameterManager), typeof(DLC), typeof(JobManager));
        core.GetComponent<NBLocalization>().configText = (TextAsset)Resources.Load("Localization/languages", typeof(TextAsset));
        Root("Game", typeof(DontDestroy), typeof(GameManager), typeof(FaderGui), typeof(LoadSceneCallbacks), typeof(NBTimer));
        GameObject managers = Root("ItemAndUIManagers", typeof(DontDestroy), typeof(SocialManager), typeof(GachaManager), typeof(DungeonManager), typeof(PlayerDataManager),
            typeof(ItemManager), typeof(CameraConfiguration), typeof(StageManager), typeof(SubtitleManager), typeof(SoundManager), typeof(StoreManager),
            typeof(PushManager), typeof(AnalyticsManager), typeof(AchievementManager), typeof(NotifyManager), typeof(TutorialManager), typeof(LeaderboardManager),
            typeof(CharacterElementManager), typeof(ItemVisualManager), typeof(InventoryManager), typeof(TexturesManager), typeof(DailyManager),
            typeof(AnnouncementManager), typeof(SocialNetworkManager), typeof(LoadingTipsManager), typeof(LoadingProgressManager));
        managers.GetComponent<ItemVisualManager>().m_globalIcons = Child(managers, "GlobalIcons", typeof(UIAtlas)).GetComponent<UIAtlas>();
        managers.GetComponent<ItemVisualManager>().m_elementAtlas = Child(managers, "ElementAtlas", typeof(UIAtlas)).GetComponent<UIAtlas>();
        managers.GetComponent<ItemManager>().m_skillAtlas = Child(managers, "SkillAtlas", typeof(UIAtlas)).GetComponent<UIAtlas>();
        GameObject notification = Prefab("AchievementNotification", typeof(NotificationController));
        Set(notification.GetComponent<NotificationController>(), "notificationGameObj", Child(notification, "Notice", typeof(Animation)));
        Fields(notification.GetComponent<NotificationController>(), "notificationTitle", "notificationDesc");
        Set(managers.GetComponent<AchievementManager>(), "m_notificationController", Asset<NotificationController>(notification));
        managers.GetComponent<StageManager>().m_shadowPrefab = s_shadowPrefab;
        GameObject popupRoot = Root("UIPopupRoot", typeof(DontDestroy), typeof(UIPopupController));
        UIPopupController popups = popupRoot.GetComponent<UIPopupController>();
        popups.m_loadingPopupNames.Add("LoadingScreen");
        for (UIPopupController.PopupName name = 0; name < UIPopupController.PopupName.MAX; name++)
        {
            popups.m_popupNames.Add(name.ToString());
        }
        popups.m_overlay = Child(popupRoot, "Overlay", typeof(UISprite)).GetComponent<UISprite>();
        popups.Panel = Child(popupRoot, "Panel", typeof(UIPanel)).transform;
        popups.m_loadingPopup = Child(popupRoot, "LoadingPopup");
        popups.m_loadingPopupHourglass = Child(popupRoot, "LoadingPopupHourglass");
        popups.m_loadingWithMonsterBlade = Child(popupRoot, "LoadingWithMonsterBlade");
        popups.m_loadingWithMonsterBlade.SetActive(false);
        popups.m_progressBar = Child(Child(popupRoot, "ProgressBar"), "Slider", typeof(UISlider)).GetComponent<UISlider>();
        UICamera camera = Child(popupRoot, "PopupCamera", typeof(Camera), typeof(UICamera)).GetComponent<UICamera>();
        camera.eventReceiverMask = 1 << LayerMask.NameToLayer("PopUpLayer");
        Set(popups, "m_popupCamera", camera.cachedCamera);
        popups.m_staminaSprite = Child(popupRoot, "StaminaPicture", typeof(UISprite)).GetComponent<UISprite>();
        popups.m_battlePointSprite = Child(popupRoot, "BattlePointPicture", typeof(UISprite)).GetComponent<UISprite>();
        popups.m_bagSlotsSprite = Child(popupRoot, "BagSlotsPicture", typeof(UISprite)).GetComponent<UISprite>();
        Root("Splash", typeof(SplashValladorScene)).GetComponent<SplashValladorScene>().m_sceneToLoad = "SystemInit";
    }

    // The popup prefabs the popup root loads (UI/Prefabs/POPUPS/<PopupName>): those with a component of their own
    // (GameStartPopups.cs), the others as text popups; and the gacha reveal.
    static void AddPopupPrefabs()
    {
        for (UIPopupController.PopupName name = 0; name < UIPopupController.PopupName.MAX; name++)
        {
            Func<GameObject> own;
            EngineLoop.AddPrefab("UI/Prefabs/POPUPS/" + name, s_ownPopups.TryGetValue(name, out own) ? own() : TextPopup(name));
        }
        AddGachaResultPrefab();
        AddLoadingTipAndDragPadPrefabs();
    }

    // A popup prefab (built inactive) with what the popup root's code finds in it: the header and text labels, the yes,
    // no and OK buttons (their clicks go to the popup root) with their labels, the picture popup's picture, the diamond
    // popup's count and the death retry popup's tips, DeathRetryPopup and SNS retry button.
    public static GameObject TextPopup(UIPopupController.PopupName p_name, params Type[] p_components)
    {
        GameObject prefab = Prefab(p_name.ToString(), p_components);
        Child(prefab, "HEADER_TXT", typeof(UILabel), typeof(NBUILocalize));
        Child(prefab, "DESC_TXT", typeof(UILabel), typeof(NBUILocalize));
        string[] buttons = { "BTN_YES", "OnYes", "common_yes", "BTN_NO", "OnNo", "common_no", "BTN_OK", "OnClose", "common_ok" };
        for (int i = 0; i < buttons.Length; i += 3)
        {
            GameObject button = Child(prefab, buttons[i], typeof(UIButton), typeof(BoxCollider));
            Message(button.transform, null, buttons[i + 1]);
            Child(button, "Label", typeof(UILabel), typeof(NBUILocalize)).GetComponent<NBUILocalize>().key = buttons[i + 2];
        }
        if (p_name == UIPopupController.PopupName.OK_PICTURE_POPUP)
        {
            Child(prefab, "ITEM_SPRITE", typeof(UISprite));
        }
        if (p_name == UIPopupController.PopupName.DIAMOND_OK_POPUP)
        {
            Child(prefab, "NumOfDiamond", typeof(UILabel));
        }
        if (p_name == UIPopupController.PopupName.DEATHRETRY_POPUP)
        {
            Child(prefab, "RETRY_TIPS", typeof(UILabel), typeof(NBUILocalize));
            DeathRetryPopup retry = prefab.AddComponent<DeathRetryPopup>();
            retry.m_giveupButton = prefab.transform.FindChild("BTN_NO").gameObject;
            retry.m_snsButton = Button(prefab, "BTN_SNS", null, "OnSNSRevive");
            retry.m_timeToWarCry = Label(prefab, "WARCRY_TXT");
            Set(retry, "m_currentPgc", Label(prefab, "PGC_TXT"));
        }
        return prefab;
    }

    // The name entry: the name field (its submit checks the characters) and the Facebook, Weibo and "miss out" buttons,
    // whose clicks go to OnButtonClick.
    static void CreateNameInput()
    {
        GameObject root = Root("NameInput", typeof(NameInputScene));
        NameInputScene scene = root.GetComponent<NameInputScene>();
        scene.m_nameInput = Child(root, "NameField", typeof(UIInput)).GetComponent<UIInput>();
        scene.m_nameInput.eventReceiver = root;
        scene.m_nameInput.functionName = "ValidateCharacters";
        scene.m_connectFbButton = Child(root, "BTN_FACEBOOK", typeof(UIButton), typeof(UIButtonMessage)).GetComponent<UIButton>();
        scene.m_connectWbButton = Child(root, "BTN_WEIBO", typeof(UIButton), typeof(UIButtonMessage)).GetComponent<UIButton>();
        scene.m_missoutButton = Child(root, "BTN_MISSOUT", typeof(UIButton), typeof(UIButtonMessage)).GetComponent<UIButton>();
        foreach (UIButtonMessage message in root.GetComponentsInChildren<UIButtonMessage>(true))
        {
            message.target = root;
            message.functionName = "OnButtonClick";
        }
    }

    // The intro movie: the skip button (calling StopMovie) and, under the scene's root, the movie's camera, texture and MovieManager
    // (the texture before MovieManager, whose Awake plays the movie); the movie lasts as long as its subtitles.
    static void CreateIntroMovie()
    {
        GameObject root = Root("IntroMovie", typeof(IntroMovie));
        GameObject skip = Child(root, "BTN_SKIP", typeof(UIButton), typeof(UIButtonMessage));
        skip.GetComponent<UIButtonMessage>().target = root;
        skip.GetComponent<UIButtonMessage>().functionName = "StopMovie";
        root.GetComponent<IntroMovie>().m_SkipButton = skip;
        Child(root, "Movie", typeof(Camera), typeof(MobileMovieTexture), typeof(MovieManager)).GetComponent<MobileMovieTexture>().length = 15f;
    }

    static void CreateMainMenu()
    {
        GameObject root = Root("MainMenu", typeof(MainMenu), typeof(PetManager));
        MainMenu menu = root.GetComponent<MainMenu>();
        menu.screenScenes = ScreenScenes;
        GameObject panel = Child(Child(root, "3 - Camera (Main)"), "Panel", typeof(UIPanel));
        menu.m_screenAnchor = Child(panel, "ScreenAnchor");
        menu.m_fader = Child(panel, "Fader", typeof(CellColor), typeof(TweenFade)).GetComponent<TweenFade>();
        TopBar top = Child(panel, "TopBar", typeof(TopBar)).GetComponent<TopBar>();
        top.labelStamina = Label(top.gameObject, "Stamina");
        top.labelPlayerName = Label(top.gameObject, "PlayerName");
        top.labelIGC = Label(top.gameObject, "IGC");
        top.labelPC = Label(top.gameObject, "PC");
        top.labelXPPercentage = Label(top.gameObject, "XPPercentage");
        top.labelTimer = Label(top.gameObject, "Timer");
        top.sliderXP = Child(top.gameObject, "XP", typeof(UISlider)).GetComponent<UISlider>();
        top.buttonVallador = Child(top.gameObject, "Vallador", typeof(UIButton), typeof(UIButtonMessage)).GetComponent<UIButton>();
        Message(top.buttonVallador, root);
        top.buttonAddStamina = Child(top.gameObject, "AddStamina", typeof(UIButton), typeof(UIButtonMessage));
        Message(top.buttonAddStamina.transform, root);
        top.buttonAddPC = Child(top.gameObject, "AddPC", typeof(UIButton), typeof(UIButtonMessage));
        Message(top.buttonAddPC.transform, root);
        menu.topBar = top;
        // The screen header: its sprite under the anchor MoveHeaderToTop moves, and its label.
        GameObject header = Child(panel, "HeaderAnchor", typeof(UIAnchor));
        Set(menu, "m_header", Child(header, "Header", typeof(UISprite)).GetComponent<UISprite>());
        Set(menu, "m_headerLabel", Label(header, "HeaderLabel"));
        BottomBar bottom = Child(panel, "BottomBar", typeof(BottomBar)).GetComponent<BottomBar>();
        for (int i = 0; i < bottom.m_buttons.Length; i++)
        {
            bottom.m_buttons[i] = Child(bottom.gameObject, ((MainMenu.Menu)i).ToString(), typeof(BottomMenuButton), typeof(UIButtonMessage), typeof(BoxCollider)).GetComponent<BottomMenuButton>();
            bottom.m_buttons[i].GetComponent<UIButtonMessage>().functionName = "OnButtonClick";
        }
        menu.bottomBar = bottom;
        menu.m_freeGachaCounter = Label(Child(bottom.m_buttons[(int)MainMenu.Menu.Treasure].gameObject, "Badge"), "Counter");
        menu.m_gachaGiftCounter = Label(Child(bottom.m_buttons[(int)MainMenu.Menu.Social].gameObject, "Badge"), "Counter");
        menu.m_sharedBackButton = Child(panel, "BackButton", typeof(UIButton), typeof(UIButtonMessage), typeof(BoxCollider)).GetComponent<UIButton>();
        menu.m_sharedBackButton.GetComponent<UIButtonMessage>().functionName = "OnButtonClick";
        menu.inventory = CreateInventory(panel);
        menu.m_RewardItemInfoPanel = Child(panel, "RewardItemInfoPanel", typeof(RewardItemInfoPanel)).GetComponent<RewardItemInfoPanel>();
        menu.m_sharedCharacterInfoPanel = CreateCharacterInfo(panel);
        MenuBackground3D background = Child(root, "MenuBackground3D", typeof(MenuBackground3D)).GetComponent<MenuBackground3D>();
        background.m_camera = Child(background.gameObject, "Camera", typeof(Camera)).GetComponent<Camera>();
        background.m_backgrounds = new string[(int)Element.Type.Max];
        for (Element.Type element = 0; element < Element.Type.Max; element++)
        {
            background.m_backgrounds[(int)element] = "MenuBackgrounds/" + element;
            EngineLoop.AddPrefab(background.m_backgrounds[(int)element], Prefab(element.ToString(), typeof(Background3D)));
        }
        menu.m_sharedFriendSelectPanel = CreateFriendSelect(panel);
        menu.m_AchievementPanel = CreateAchievementPanel(panel);
        menu.m_AnnouncementPanel = CreateAnnouncementPanel(panel);
        menu.m_dragonPointsExchangePanelPrefab = ExchangePanel<DragonPointsExchangePanel>("DragonPointsExchangePanel", "m_closeButton", "m_huntButton", "m_currentPointsLabel", "m_expiryDateLabel");
        menu.m_holyDiamondsExchangePanelPrefab = ExchangePanel<HolyDiamondsExchangePanel>("HolyDiamondsExchangePanel", "m_closeButton", "m_openTreasureButton", "m_currentPointsLabel");
        // The back key's mapping (it cancels the shared bag while that shows, else presses the shared back button while
        // that shows) and the offer wall's bridge.
        BackButtonMapping back = Child(root, "BackButtonMapping", typeof(BackButtonMapping)).GetComponent<BackButtonMapping>();
        back.m_mainMenuObject = menu;
        back.m_inventoryPanel = menu.inventory;
        back.m_backButtons = new GameObject[] { menu.m_sharedBackButton.gameObject };
        Child(root, "Metaps", typeof(Metaps));
    }

    // The shop screen: its panel's buy buttons, whose clicks go to the panel's OnButtonClick.
    static void CreateShop()
    {
        GameObject screen = ScreenScene("Shop", typeof(ShopScreen));
        ShopPanel shop = Child(screen, "ShopPanel", typeof(ShopPanel)).GetComponent<ShopPanel>();
        Fields(shop, "m_buyBagSlotsButton", "m_buyStaminaButton", "m_buyBattlePointsButton", "m_buyDragonPointsButton", "m_buyDiamondsButton", "m_buyHolyDiamondsButton");
        foreach (UIButton button in shop.GetComponentsInChildren<UIButton>(true))
        {
            Message(button, shop.gameObject);
        }
        screen.GetComponent<ShopScreen>().menuPanels = new NBUIMenuPanel[] { shop };
    }

    // The treasure screen and, beside it, the cave its panels take from GachaCave (the sections with their chests, and
    // the cameras, which stay on while the screen hides the sections); the panels by the screen's states, hidden until
    // pushed: home (buttons by GachaScreen.Choice, their free-ticket badges), social chest, premium options (the 5+1 and
    // single draws' buttons, ids by GachaPremiumOptionsPanel.PremiumOptions, prices, badges, the view-collection buttons),
    // premium chest, element options (the option panels animate); the offer wall's free-diamonds button and text, under
    // the parent the screen shows on home and premium options.
    static void CreateTreasure()
    {
        GameObject screen = ScreenScene("Treasure", typeof(GachaScreen));
        GachaScreen gacha = screen.GetComponent<GachaScreen>();
        GachaCave cave = Child(screen.transform.parent.gameObject, "GachaCave", typeof(GachaCave)).GetComponent<GachaCave>();
        cave.premiumCave = Child(cave.gameObject, "PremiumCave");
        cave.socialCave = Child(cave.gameObject, "SocialCave");
        cave.premiumCamera1 = Child(cave.gameObject, "PremiumCamera1", typeof(Camera), typeof(iTweenPath));
        cave.premiumCamera2 = Child(cave.gameObject, "PremiumCamera2", typeof(Camera));
        // The first camera's fly-in path, ending at the second camera's place.
        cave.premiumCamera1.GetComponent<iTweenPath>().nodes = new List<Vector3> { new Vector3(0f, 0f, -5f), cave.premiumCamera2.transform.position };
        cave.socialCamera1 = Child(cave.gameObject, "SocialCamera", typeof(Camera));
        cave.premiumDoor = Child(cave.premiumCave, "PremiumDoor", typeof(Animation));
        cave.premiumChest = Child(cave.premiumCave, "PremiumChest", typeof(Animation));
        cave.socialChest = Child(cave.socialCave, "SocialChest", typeof(Animation));
        cave.premiumChestFx = Child(cave.premiumCave, "PremiumChestFx");
        cave.socialChestFx = Child(cave.socialCave, "SocialChestFx");

        GachaMenuPanel home = Child(screen, "HomePanel", typeof(GachaMenuPanel)).GetComponent<GachaMenuPanel>();
        home.target = screen;
        home.buttons = Buttons(home.gameObject, typeof(GachaScreen.Choice));
        gacha.m_socialCounter = Label(Child(home.buttons[(int)GachaScreen.Choice.FRIENDSHIP], "Badge"), "Counter");
        gacha.m_premiumCounter = Label(Child(home.buttons[(int)GachaScreen.Choice.PREMIUM], "Badge"), "Counter");
        Fields(gacha, "m_socialPoint", "m_socialPointsCost", "m_freeBannerOnCommonGachaBtn");
        GameObject freeDiamonds = Child(screen, "FreeDiamonds");
        gacha.m_freeDiamondBtn = Child(freeDiamonds, "FreeDiamondButton", typeof(UIButton), typeof(BoxCollider)).GetComponent<UIButton>();
        Message(gacha.m_freeDiamondBtn, screen);
        gacha.m_freeDiamondLbl = Label(freeDiamonds, "FreeDiamondLabel");

        GachaPremiumOptionsPanel premium = Child(screen, "PremiumOptionsPanel", typeof(Animation), typeof(GachaPremiumOptionsPanel)).GetComponent<GachaPremiumOptionsPanel>();
        premium.eventTarget = screen;
        // The 5+1 draw's button first and the single draw's second, as the tutorials read them; each button's id is its option.
        premium.buttons = Buttons(premium.gameObject, typeof(GachaPremiumOptionsPanel.PremiumOptions));
        Array.Reverse(premium.buttons);
        foreach (GameObject button in premium.buttons)
        {
            Message(button.transform, premium.gameObject);
            button.GetComponent<UIButtonMessage>().id = (int)Enum.Parse(typeof(GachaPremiumOptionsPanel.PremiumOptions), button.name);
        }
        premium.m_freeGachaArmour = Label(Child(premium.gameObject, "ArmourBadge"), "Counter");
        premium.m_freeGachaWeapon = Label(Child(premium.gameObject, "WeaponBadge"), "Counter");
        Fields(premium, "m_freeBanner", "m_openText", "m_diamondsSingle");
        Set(premium, "m_diamondCostLabel", new UILabel[] { Label(premium.gameObject, "SinglePrice"), Label(premium.gameObject, "MultiPrice") });
        Set(premium, "m_viewCollectionMultiBtn", Button(premium.gameObject, "ViewCollectionMulti", premium.gameObject, "OnFullSetViewDetailsClick"));
        Set(premium, "m_viewCollectionSingleBtn", Button(premium.gameObject, "ViewCollectionSingle", premium.gameObject, "OnSingleSetViewDetailsClick"));

        GachaSocialChestPanel socialChest = Child(screen, "SocialChestPanel", typeof(GachaSocialChestPanel)).GetComponent<GachaSocialChestPanel>();
        socialChest.eventTarget = screen;
        GachaPremiumChestPanel premiumChest = Child(screen, "PremiumChestPanel", typeof(GachaPremiumChestPanel)).GetComponent<GachaPremiumChestPanel>();
        premiumChest.eventTarget = screen;
        gacha.menuPanels = new NBUIMenuPanel[] { home, socialChest, premium, premiumChest, Child(screen, "ElementOptionsPanel", typeof(Animation), typeof(GachaElementOptionsPanel)).GetComponent<NBUIMenuPanel>() };
        foreach (NBUIMenuPanel panel in gacha.menuPanels)
        {
            panel.parentScreen = gacha;
            panel.gameObject.SetActive(false);
        }
    }

    // A menu panel's buttons, one per value of the enum that numbers them.
    static GameObject[] Buttons(GameObject p_panel, Type p_ids)
    {
        List<GameObject> buttons = new List<GameObject>();
        foreach (string name in Enum.GetNames(p_ids))
        {
            if (Convert.ToInt32(Enum.Parse(p_ids, name)) >= 0)
            {
                buttons.Add(Child(p_panel, name, typeof(UIButton), typeof(UIButtonMessage), typeof(UIButtonScale), typeof(UIButtonColor), typeof(BoxCollider)));
            }
        }
        return buttons.ToArray();
    }

    // An exchange panel MainMenu instantiates from the shop: its labels and buttons and a row of exchange cells, each
    // showing an entry's name, price and reward (an inventory cell) with its exchange button.
    static T ExchangePanel<T>(string p_name, params string[] p_fields) where T : NBUIMenuPanel
    {
        GameObject go = Prefab(p_name, typeof(T));
        Fields(go.GetComponent<T>(), p_fields);
        foreach (UIButton button in go.GetComponentsInChildren<UIButton>(true))
        {
            Message(button, go);
        }
        DragonPointsExchangeGrid grid = Child(Child(go, "ScrollView", typeof(UIPanel), typeof(UIDraggablePanel)), "Grid", typeof(DragonPointsExchangeGrid)).GetComponent<DragonPointsExchangeGrid>();
        grid.maxRow = 1;
        GameObject cell = Prefab("ExchangeCell", typeof(DragonPointsExchangeCell), typeof(BoxCollider));
        Fields(cell.GetComponent<DragonPointsExchangeCell>(), "m_nameLabel", "m_descLabel", "m_priceLabel", "m_exchangeButton", "m_customSprite", "m_itemSlot");
        Set(cell.GetComponent<DragonPointsExchangeCell>(), "m_inventoryCellPrefab", InventoryCellPrefab());
        Message(cell.transform.Find("m_exchangeButton"), cell);
        grid.cellPrefab = Asset<DragonPointsExchangeCell>(cell);
        Set(go.GetComponent<T>(), "m_grid", grid);
        return Asset<T>(go);
    }

    // The options screen: its home panel's settings, like-us, rate-us and promo-code buttons, each calling the screen's
    // handler of that name, and the label of the player's id.
    static void CreateOptions()
    {
        GameObject screen = ScreenScene("Options", typeof(OptionMenuScreen));
        OptionMenuScreen options = screen.GetComponent<OptionMenuScreen>();
        NBUIMenuPanel home = Child(screen, "HomePanel", typeof(NBUIMenuPanel)).GetComponent<NBUIMenuPanel>();
        foreach (string handler in new string[] { "OnSettingsButtonClick", "OnFacebookButtonClick", "OnCreditsButtonClick", "OnPromoCodeButtonClick" })
        {
            Message(Child(home.gameObject, handler, typeof(UIButton), typeof(BoxCollider)).GetComponent<UIButton>(), screen, handler);
        }
        options.m_valladorIdButton = Label(home.gameObject, "ValladorId");
        options.menuPanels = new NBUIMenuPanel[] { home };
    }

    static void CreateHome()
    {
        GameObject screen = ScreenScene("Home", typeof(HomeMenuScreen));
        HomePanel home = Child(screen, "HomePanel", typeof(HomePanel)).GetComponent<HomePanel>();
        home.m_eventButton = Child(home.gameObject, "EventButton", typeof(EventBtnEx), typeof(UIButtonMessage), typeof(BoxCollider)).GetComponent<EventBtnEx>();
        Set(home.m_eventButton, "m_background", Child(home.m_eventButton.gameObject, "Background", typeof(UITexture)).GetComponent<UITexture>());
        Set(home.m_eventButton, "m_eventTextImg", Child(home.m_eventButton.gameObject, "Text", typeof(UISprite)).GetComponent<UISprite>());
        Set(home.m_eventButton, "m_lockImg", Child(home.m_eventButton.gameObject, "Lock", typeof(UISprite)).GetComponent<UISprite>());
        Message(home.m_eventButton, home.gameObject, "OnEventButtonClick");
        home.m_huntButton = Child(home.gameObject, "HuntButton", typeof(UIButton), typeof(BoxCollider)).GetComponent<UIButton>();
        Message(home.m_huntButton, home.gameObject, "OnHuntButtonClick");
        Fields(home, "m_upgradeButton");
        Message(home.m_upgradeButton, home.gameObject, "OnUpgradeButtonClick");
        Fields(home, "m_switchPetButton");
        Message(home.m_switchPetButton, home.gameObject, "OnPetButtonClick");
        Fields(home, "m_achievementButton", "m_announcementButton", "m_simplifiedLeaderboard");
        Message(home.m_achievementButton, home.gameObject);
        Message(home.m_announcementButton, home.gameObject);
        Set(home, "m_labelAchievements", Label(Child(home.m_achievementButton.gameObject, "Badge"), "Counter"));
        Fields(Child(home.m_announcementButton.gameObject, "Badge", typeof(UIBadge)).GetComponent<UIBadge>(), "m_label");
        Message(Child(home.gameObject, "LeaderboardButton", typeof(UIButton), typeof(BoxCollider)).GetComponent<UIButton>(), home.gameObject, "OnLeaderboardButtonClick");
        Fields(Get<SimplifiedLeaderboard>(home, "m_simplifiedLeaderboard"), "m_rank", "m_rankUpDownTex", "m_rankUpDown", "m_playerName", "m_playerTitle", "m_playerBattleScore");
        screen.GetComponent<HomeMenuScreen>().menuPanels = new NBUIMenuPanel[] { home };
    }

    // MainMenu's shared bag: a draggable grid of inventory cells, the selected item's info and the buttons.
    static InventoryPanel CreateInventory(GameObject p_parent)
    {
        InventoryPanel inventory = Child(p_parent, "Inventory", typeof(InventoryPanel)).GetComponent<InventoryPanel>();
        inventory.gameObject.SetActive(false);
        inventory.scrollView = Child(inventory.gameObject, "ScrollView", typeof(UIPanel), typeof(UIDraggablePanel)).GetComponent<UIDraggablePanel>();
        inventory.scrollView.verticalScrollBar = Child(inventory.gameObject, "ScrollBar", typeof(UIScrollBar)).GetComponent<UIScrollBar>();
        inventory.grid = Child(inventory.scrollView.gameObject, "Grid", typeof(InventoryGrid)).GetComponent<InventoryGrid>();
        inventory.grid.cellPrefab = InventoryCellPrefab();
        inventory.grid.maxCol = 4;
        Fields(inventory, "buttonOk", "buttonCancel", "buttonSort", "buttonBuySlots", "m_labelSlotsFilled", "m_labelSlotsMax", "XpPercent", "XpLabelTitle",
            "labelXpValue", "labelXpNextValue", "sliderXp", "sliderXpFusion", "labelCostValue", "labelItemCost", "spriteCoin", "okLabel");
        foreach (UIButton button in new UIButton[] { inventory.buttonOk, inventory.buttonCancel, inventory.buttonSort, inventory.buttonBuySlots })
        {
            Message(button, inventory.gameObject);
        }
        inventory.m_labelSlotsFilled.gameObject.AddComponent<UIWidgetBlink>();
        inventory.okLabel.gameObject.AddComponent<NBUILocalize>();
        inventory.labelItemCost.gameObject.AddComponent<NBUILocalize>();
        inventory.m_itemInfo = ItemInfoOn(Child(inventory.gameObject, "ItemInfo", typeof(ItemInfo)));
        GameObject notification = Prefab("EquipNotification", typeof(EquipNotification));
        Fields(notification.GetComponent<EquipNotification>(), "m_background", "m_label");
        inventory.m_equipNotificationPrefab = Asset<EquipNotification>(notification);
        return inventory;
    }

    // MainMenu's shared character panel: the player's stats, one equipment cell per part, the pet button and the
    // equipment set buttons with the set's label (one parent, which the panel hides for another player); the buttons'
    // clicks go to the panel.
    static CharacterInfoPanel CreateCharacterInfo(GameObject p_parent)
    {
        CharacterInfoPanel info = Child(p_parent, "CharacterInfoPanel", typeof(CharacterInfoPanel)).GetComponent<CharacterInfoPanel>();
        info.gameObject.SetActive(false);
        info.inventoryCellPrefab = InventoryCellPrefab();
        Fields(info, "m_elementRoot", "m_fireValue", "m_waterValue", "m_earthValue", "m_lightningValue", "m_metalValue", "m_healthValue", "m_armourValue",
            "m_damageValue", "m_criticalValue", "m_spriteSkillAssist", "m_labelSkillAssist", "m_labelSkillAssistDetail", "m_playerRank", "m_playerName", "m_playerLevel");
        PetInventoryCell pet = Button(info.gameObject, "PetButton", info.gameObject, "OnButtonClick").AddComponent<PetInventoryCell>();
        Fields(pet, "m_frameSprite", "m_iconSprite");
        Set(info, "m_petButton", pet);
        GameObject sets = Child(info.gameObject, "Sets");
        Set(info, "m_leftSetButton", Read(Button(sets, "LeftSetButton", info.gameObject, "OnButtonClick").AddComponent<UIButton>()));
        Set(info, "m_rightSetButton", Read(Button(sets, "RightSetButton", info.gameObject, "OnButtonClick").AddComponent<UIButton>()));
        Set(info, "m_currentSetLabel", Label(sets, "CurrentSet"));
        for (int i = 0; i < info.equipmentSlotPositions.Length; i++)
        {
            info.equipmentSlotPositions[i] = Child(info.gameObject, "Slot" + i).transform;
        }
        return info;
    }

    static void CreateCharacter()
    {
        GameObject screen = ScreenScene("Character", typeof(CharacterMenuScreen));
        CharacterMenuScreen character = screen.GetComponent<CharacterMenuScreen>();
        StandardMenuPanel home = Child(screen, "HomePanel", typeof(StandardMenuPanel)).GetComponent<StandardMenuPanel>();
        home.target = screen;
        // One button per CharacterMenuScreen.Menu, their ids given in order to the buttons with a message; the
        // fourth entry has none and is the one the screen hides (StandardPanelOnEnablePostProcess).
        List<GameObject> buttons = new List<GameObject>();
        for (CharacterMenuScreen.Menu button = 0; button <= CharacterMenuScreen.Menu.COLLECTION; button++)
        {
            buttons.Add(Child(home.gameObject, button.ToString(), typeof(UIButton), typeof(UIButtonMessage), typeof(UIButtonScale), typeof(BoxCollider)));
        }
        buttons.Insert(3, Child(home.gameObject, "Hidden", typeof(UIButton), typeof(UIButtonScale)));
        home.buttons = buttons.ToArray();
        BagPanel bag = Child(screen, "BagPanel", typeof(BagPanel)).GetComponent<BagPanel>();
        bag.eventTarget = screen;
        SellPanel sell = Child(screen, "SellPanel", typeof(SellPanel)).GetComponent<SellPanel>();
        sell.eventTarget = character;
        character.menuPanels = new NBUIMenuPanel[] { home, Child(screen, "CharacterPanel", typeof(CharacterPanelPlaceholder)).GetComponent<NBUIMenuPanel>(),
            bag, CreateFusion(screen), CreateEvolve(screen), sell };
    }

    // The social screen: its home panel's buttons by SocialMenuScreen.Choice (the friend ones show only to a player
    // signed in to Facebook), their badges, and the shared friend panel for the list, request and gift states.
    static void CreateSocial()
    {
        GameObject screen = ScreenScene("Social", typeof(SocialMenuScreen));
        SocialMenuScreen social = screen.GetComponent<SocialMenuScreen>();
        social.m_socialPanel = Child(screen, "HomePanel", typeof(SocialMenuPanel)).GetComponent<SocialMenuPanel>();
        social.m_socialPanel.target = screen;
        social.m_socialPanel.buttons = new GameObject[5];
        for (int i = 0; i < social.m_socialPanel.buttons.Length; i++)
        {
            social.m_socialPanel.buttons[i] = Child(social.m_socialPanel.gameObject, ((SocialMenuScreen.Choice)i).ToString(), typeof(UIButton), typeof(UIButtonMessage),
                typeof(UIButtonScale), typeof(UIButtonColor), typeof(BoxCollider));
        }
        social.m_gachaGift = Label(Child(social.m_socialPanel.buttons[(int)SocialMenuScreen.Choice.GIFT], "Badge"), "Counter");
        social.m_notificationOnFbBtn = Label(Child(social.m_socialPanel.buttons[(int)SocialMenuScreen.Choice.FBCONNECT], "Badge"), "Counter");
        social.m_pendingFriendRequestCounter = Label(Child(social.m_socialPanel.buttons[(int)SocialMenuScreen.Choice.FRIENDREQUEST], "Badge"), "Counter");
        NBUIMenuPanel friends = Child(screen, "FriendPanel", typeof(FriendPanelPlaceholder)).GetComponent<NBUIMenuPanel>();
        social.menuPanels = new NBUIMenuPanel[] { social.m_socialPanel, friends, friends, friends };
    }

    // The leaderboard screen: its main panel, the rank panel (a draggable list of rank cells, the player's column
    // pinned at the top and the bottom with their camera, the first player's name, level and rank, rewards, countdown)
    // and the rank player's details (MainMenu's shared character panel).
    static void CreateLeaderBoard()
    {
        GameObject screen = ScreenScene("LeaderBoard", typeof(LeaderboardMenuScreen));
        LeaderboardMainPanel main = Child(screen, "MainPanel", typeof(LeaderboardMainPanel)).GetComponent<LeaderboardMainPanel>();
        LeaderboardRankPanel rank = Child(screen, "RankPanel", typeof(LeaderboardRankPanel)).GetComponent<LeaderboardRankPanel>();
        Fields(rank, "m_scrollView", "m_top1Name", "m_top1Title", "m_top1RankLabel", "m_headerObj", "m_remainTimeText", "m_Top1RewardAmount", "m_Top10RewardAmount",
            "m_Top100RewardAmount", "m_Top1000RewardAmount", "m_Top1RewardIcon", "m_Top10RewardIcon", "m_Top100RewardIcon", "m_Top1000RewardIcon", "m_topBlocker", "m_bottomBlocker");
        GameObject cell = Prefab("LeaderboardCell", typeof(LeaderboardCell), typeof(UIButtonMessage), typeof(BoxCollider));
        Fields(cell.GetComponent<LeaderboardCell>(), "m_rank", "m_name", "m_score", "m_icon", "m_background");
        LeaderboardGrid grid = Child(Get<UIDraggablePanel>(rank, "m_scrollView").gameObject, "Grid", typeof(LeaderboardGrid)).GetComponent<LeaderboardGrid>();
        grid.maxCol = 1;
        grid.cellPrefab = Asset<LeaderboardCell>(cell);
        Set(rank, "m_grid", grid);
        foreach (string field in new string[] { "m_fakeColumn", "m_fakeColumnTop" })
        {
            Fields(rank, field);
            Fields(Get<LeaderboardFakeColumn>(rank, field), "m_columnBg", "m_rank", "m_name", "m_score", "m_icon");
        }
        Set(rank, "m_fakeColumnCamera", Child(Child(rank.gameObject, "FakeColumnRoot"), "FakeColumnCamera", typeof(Camera)).GetComponent<Camera>());
        screen.GetComponent<LeaderboardMenuScreen>().menuPanels = new NBUIMenuPanel[] { main, rank, Child(screen, "CharacterPanel", typeof(CharacterPanelPlaceholder)).GetComponent<NBUIMenuPanel>() };
    }

    // The achievement screen: its home panel and the count of achievements done but not claimed.
    static void CreateAchievement()
    {
        GameObject screen = ScreenScene("Achievement", typeof(AchievementMenuScreen));
        AchievementMenuPanel home = Child(screen, "HomePanel", typeof(AchievementMenuPanel)).GetComponent<AchievementMenuPanel>();
        home.target = screen;
        Set(screen.GetComponent<AchievementMenuScreen>(), "m_achievedCounter", Label(Child(screen, "Badge"), "Counter"));
        screen.GetComponent<AchievementMenuScreen>().menuPanels = new NBUIMenuPanel[] { home };
    }

    // MainMenu's achievement list: a draggable list of achievement cells (rewards, progress, claim button), the mascot and counts.
    static AchievementPanel CreateAchievementPanel(GameObject p_parent)
    {
        AchievementPanel achievements = Child(p_parent, "AchievementPanel", typeof(AchievementPanel)).GetComponent<AchievementPanel>();
        achievements.gameObject.SetActive(false);
        Fields(achievements, "scrollView", "subtitleText", "gameCenterIcon", "completedText", "completedNum", "m_overlay");
        achievements.grid = Child(achievements.scrollView.gameObject, "Grid", typeof(AchievementGrid)).GetComponent<AchievementGrid>();
        achievements.grid.maxCol = 1;
        GameObject mascot = Prefab("Mascot");
        Child(mascot, "Mascot");
        Set(achievements, "mascotGameObj", Asset<Transform>(mascot).gameObject);
        GameObject go = Prefab("AchievementCell", typeof(AchievementCell));
        AchievementCell cell = go.GetComponent<AchievementCell>();
        Fields(cell, "m_igcIcon", "m_pgcIcon", "m_xpIcon", "m_medalIcon", "m_medalNum", "m_progressBar", "m_progressText", "m_achiName", "m_achiDesc");
        Set(cell, "m_rewardItemAmountTexts", new UILabel[] { Label(go, "Amount0"), Label(go, "Amount1") });
        Set(cell, "m_invCells", new InventoryCell[] { InventoryCellPrefab(), InventoryCellPrefab() });
        GameObject claim = Child(go, "ClaimBtn", typeof(UIButton), typeof(UIButtonMessage), typeof(BoxCollider), typeof(AchievementClaimBtn));
        Fields(claim.GetComponent<AchievementClaimBtn>(), "m_btnText", "m_btnBackground");
        Message(claim.transform, go, string.Empty);
        achievements.grid.cellPrefab = Asset<AchievementCell>(go);
        return achievements;
    }

    // MainMenu's announcement list: a draggable list of announcement cells (date, title, text, type icon, new tag, view and
    // delete buttons), the message count and the empty-list label.
    static AnnouncementPanel CreateAnnouncementPanel(GameObject p_parent)
    {
        AnnouncementPanel announcements = Child(p_parent, "AnnouncementPanel", typeof(AnnouncementPanel)).GetComponent<AnnouncementPanel>();
        announcements.gameObject.SetActive(false);
        Fields(announcements, "scrollView", "m_numOfMsg", "m_noMsg", "m_overlay");
        announcements.grid = Child(announcements.scrollView.gameObject, "Grid", typeof(AnnouncementGrid)).GetComponent<AnnouncementGrid>();
        announcements.grid.maxCol = 1;
        GameObject go = Prefab("AnnouncementCell", typeof(AnnouncementCell));
        AnnouncementCell cell = go.GetComponent<AnnouncementCell>();
        Fields(cell, "m_date", "m_title", "m_description", "m_typeIcon", "m_new", "m_viewOrClaimBtnText", "m_viewOrClaimBtnMsg", "m_deleteBtnMsg");
        Message(Get<UIButtonMessage>(cell, "m_viewOrClaimBtnMsg"), go, string.Empty);
        Message(Get<UIButtonMessage>(cell, "m_deleteBtnMsg"), go, "OnDeleteButtonClick");
        announcements.grid.cellPrefab = Asset<AnnouncementCell>(go);
        return announcements;
    }

    // The dungeon screen: by DungeonMenuScreen.ScreenState, the city, dungeon, friend (MainMenu's shared panel) and event
    // panels; each list is a grid in a draggable panel that makes its cells from its cell prefab.
    static void CreateDungeon()
    {
        GameObject screen = ScreenScene("Dungeon", typeof(DungeonMenuScreen));
        DungeonMenuScreen menu = screen.GetComponent<DungeonMenuScreen>();
        DungeonAreaSelectPanel areas = Child(screen, "AreaSelectPanel", typeof(DungeonAreaSelectPanel)).GetComponent<DungeonAreaSelectPanel>();
        areas.areaList = Grid<DungeonAreaGrid>(areas.gameObject);
        GameObject go = Prefab("CityCell", typeof(DungeonAreaCell), typeof(BoxCollider));
        Fields(go.GetComponent<DungeonAreaCell>(), "labelAreaName", "spriteTextNew", "m_suggestedLevel", "m_cityElementIcon", "spriteBossIconBg", "spriteLocked");
        areas.areaList.cellPrefab = Asset<DungeonAreaCell>(go);
        Fields(areas, "container", "m_leftArrow", "m_rightArrow");
        Set(areas, "m_scollView", areas.areaList.transform.parent.GetComponent<UIDraggablePanel>());
        areas.eventTarget = menu;
        DungeonSelectPanel dungeons = Child(screen, "DungeonSelectPanel", typeof(DungeonSelectPanel)).GetComponent<DungeonSelectPanel>();
        dungeons.dungeonList = Grid<DungeonGrid>(dungeons.gameObject);
        go = Prefab("DungeonCell", typeof(DungeonCell), typeof(BoxCollider));
        Fields(go.GetComponent<DungeonCell>(), "m_LockedGroup", "m_UnlockedGroup", "m_labelDungeonName", "m_spriteTextNew", "m_labelStamina", "m_spriteElement",
            "m_spriteRank", "m_requiredLevelLabel", "m_scrollBG");
        dungeons.dungeonList.cellPrefab = Asset<DungeonCell>(go);
        Fields(dungeons, "container");
        dungeons.eventTarget = menu;
        EventSelectPanel events = Child(screen, "EventSelectPanel", typeof(EventSelectPanel)).GetComponent<EventSelectPanel>();
        events.m_eventList = Grid<EventGrid>(events.gameObject);
        go = Prefab("EventCell", typeof(EventCell), typeof(BoxCollider));
        Fields(go.GetComponent<EventCell>(), "m_labelDungeonName", "m_spriteTextNew", "m_spriteAreaFrame", "m_spriteElement", "m_spriteLock", "m_countDownLabel",
            "m_countDownTextLabel");
        events.m_eventList.cellPrefab = Asset<EventCell>(go);
        Fields(events, "container");
        events.eventTarget = menu;
        menu.menuPanels = new NBUIMenuPanel[] { areas, dungeons, Child(screen, "FriendPanel", typeof(FriendPanelPlaceholder)).GetComponent<FriendPanelPlaceholder>(), events };
    }

    static T Grid<T>(GameObject p_panel) where T : Component
    {
        T grid = Child(Child(p_panel, "ScrollView", typeof(UIPanel), typeof(UIDraggablePanel)), "Grid", typeof(T)).GetComponent<T>();
        Set(grid, "maxRow", 1);
        return grid;
    }

    // MainMenu's shared friend panel: a draggable row of friend cells (a tap on a cell or on its buttons goes to the cell),
    // its scroll bar and the container sized to the cells.
    static FriendSelectPanel CreateFriendSelect(GameObject p_parent)
    {
        FriendSelectPanel friends = Child(p_parent, "FriendSelectPanel", typeof(FriendSelectPanel)).GetComponent<FriendSelectPanel>();
        friends.gameObject.SetActive(false);
        friends.m_friendListGrid = Child(Child(friends.gameObject, "ScrollView", typeof(UIPanel), typeof(UIDraggablePanel)), "Grid", typeof(FriendGrid)).GetComponent<FriendGrid>();
        friends.m_friendListGrid.maxRow = 1;
        Fields(friends, "m_scrollBar", "m_container");
        GameObject go = Prefab("FriendCell", typeof(FriendCell), typeof(BoxCollider));
        FriendCell cell = go.GetComponent<FriendCell>();
        Fields(cell, "spritePlayerAvatar", "texturePlayerAvatar", "labelPlayerName", "labelPlayerLvl", "labelWeaponLvl", "labelStranger", "labelSkillName", "skillSprite",
            "m_buttonShowDetails", "m_buttonRemove", "m_acceptRequest", "m_ignoreRequest", "m_friendInfoObj", "m_fbInviteObj", "m_singlePlayObj");
        cell.labelStranger.gameObject.AddComponent<NBUILocalize>();
        for (int i = 0; i < cell.skillSprites.Length; i++)
        {
            cell.skillSprites[i] = Child(go, "Skill" + i, typeof(UISprite)).GetComponent<UISprite>();
        }
        foreach (GameObject button in new GameObject[] { cell.m_buttonShowDetails, cell.m_buttonRemove, cell.m_acceptRequest, cell.m_ignoreRequest })
        {
            button.AddComponent<BoxCollider>();
            Message(button.transform, go);
        }
        Message(go.transform, go);
        friends.m_friendListGrid.cellPrefab = Asset<FriendCell>(go);
        return friends;
    }

    static FusionPanel CreateFusion(GameObject p_screen)
    {
        FusionPanel fusion = Child(p_screen, "FusionPanel", typeof(FusionPanel)).GetComponent<FusionPanel>();
        fusion.cellPrefab = InventoryCellPrefab();
        fusion.tiersTemplate = TiersPrefab();
        Fields(fusion, "buttonBase", "m_cellsRoot", "tiersTransform", "itemTitle", "healthItemValue", "armourItemValue", "attackItemValue", "critItemValue",
            "currentLevelItemValue", "percentage", "sellValue", "percentageBar", "currentXp", "m_sliderFusionXp", "m_spriteMax", "buttonAction");
        for (int i = 0; i < fusion.buttonMaterials.Length; i++)
        {
            fusion.buttonMaterials[i] = Child(fusion.gameObject, "Material" + i);
        }
        Message(fusion.buttonAction, fusion.gameObject);
        return fusion;
    }

    static EvolvePanel CreateEvolve(GameObject p_screen)
    {
        EvolvePanel evolve = Child(p_screen, "EvolvePanel", typeof(EvolvePanel)).GetComponent<EvolvePanel>();
        evolve.eventTarget = p_screen.GetComponent<CharacterMenuScreen>();
        evolve.m_templateInfoItem = Asset<ItemInfo>(ItemInfoOn(Prefab("ItemInfo", typeof(ItemInfo))).gameObject);
        evolve.m_template = InventoryCellPrefab();
        Fields(evolve, "m_baseItemStatsPosition", "m_resultItemStatsPosition", "XpPercent", "labelXpValue", "sliderXp", "labelCostValue", "m_evolveButton",
            "m_imageButton", "m_evolveLabel");
        evolve.m_templateListPosition = new Transform[4];
        for (int i = 0; i < evolve.m_templateListPosition.Length; i++)
        {
            evolve.m_templateListPosition[i] = Child(evolve.gameObject, "Catalyst" + i).transform;
        }
        Message(evolve.m_evolveButton, evolve.gameObject);
        return evolve;
    }

    static void CreateArmorCollections()
    {
        GameObject screen = ScreenScene("ArmorCollections", typeof(ArmorCollectionsScreen));
        ArmorCollectionsHomePanel home = Child(screen, "HomePanel", typeof(ArmorCollectionsHomePanel)).GetComponent<ArmorCollectionsHomePanel>();
        Fields(home, "m_normalButton", "m_specialButton");
        foreach (UIButton button in new UIButton[] { home.m_normalButton, home.m_specialButton })
        {
            Message(button, home.gameObject);
            UIBadge badge = Child(button.gameObject, "Badge", typeof(UIBadge)).GetComponent<UIBadge>();
            badge.m_label = Label(badge.gameObject, "Number");
        }
        ArmorCollectionsDetailPanel detail = Child(screen, "DetailPanel", typeof(ArmorCollectionsDetailPanel)).GetComponent<ArmorCollectionsDetailPanel>();
        detail.m_detail = Child(detail.gameObject, "Detail", typeof(ArmorCollectionsDetail)).GetComponent<ArmorCollectionsDetail>();
        detail.m_detail.m_inventoryCellPrefab = InventoryCellPrefab();
        Fields(detail.m_detail, "m_nameLabel", "m_collectNumLabel", "m_itemCellsRoot");
        detail.m_detail.m_itemSlots = new Transform[5];
        for (int i = 0; i < detail.m_detail.m_itemSlots.Length; i++)
        {
            detail.m_detail.m_itemSlots[i] = Child(detail.m_detail.gameObject, "Slot" + i).transform;
        }
        screen.GetComponent<ArmorCollectionsScreen>().menuPanels = new NBUIMenuPanel[] { home, CollectionList(screen, ArmorCollectionsListPanel.ArmorType.Normal),
            CollectionList(screen, ArmorCollectionsListPanel.ArmorType.Special), detail };
    }

    // A list of armor sets: a row of set cells in a draggable panel, and the filter button.
    static ArmorCollectionsListPanel CollectionList(GameObject p_screen, ArmorCollectionsListPanel.ArmorType p_type)
    {
        ArmorCollectionsListPanel list = Child(p_screen, p_type + "ListPanel", typeof(ArmorCollectionsListPanel)).GetComponent<ArmorCollectionsListPanel>();
        list.m_armorType = p_type;
        UIDraggablePanel scroll = Child(list.gameObject, "ScrollView", typeof(UIPanel), typeof(UIDraggablePanel)).GetComponent<UIDraggablePanel>();
        scroll.horizontalScrollBar = Child(list.gameObject, "ScrollBar", typeof(UIScrollBar)).GetComponent<UIScrollBar>();
        list.m_grid = Child(scroll.gameObject, "Grid", typeof(ArmorCollectionsGrid)).GetComponent<ArmorCollectionsGrid>();
        list.m_grid.m_scrollView = scroll;
        list.m_grid.maxRow = 1;
        Fields(list.m_grid, "m_spacer");
        GameObject cell = Prefab("ArmorCollectionsCell", typeof(ArmorCollectionsCell), typeof(UIButtonMessage), typeof(BoxCollider));
        cell.GetComponent<UIButtonMessage>().functionName = "OnButtonClick";
        ArmorCollectionsCell armor = cell.GetComponent<ArmorCollectionsCell>();
        armor.m_tierStarsPrefab = TiersPrefab();
        Fields(armor, "m_armorTexture", "m_elementSprite", "m_newFlagSprite", "m_completedLabel", "m_nameLabel", "m_tierStarsSlot");
        armor.m_countLabel = Label(Child(cell, "Count"), "CountLabel");
        list.m_grid.cellPrefab = Asset<ArmorCollectionsCell>(cell);
        Fields(list, "m_sortButton");
        Fields(list.m_sortButton, "m_label", "m_elementSprite");
        Message(list.m_sortButton, list.gameObject);
        return list;
    }

    public static InventoryCell InventoryCellPrefab()
    {
        GameObject go = Prefab("InventoryCell", typeof(InventoryCell), typeof(UIButtonMessage), typeof(BoxCollider), typeof(UIDragPanelContents));
        go.GetComponent<UIButtonMessage>().functionName = "OnButtonClick";
        InventoryCell cell = go.GetComponent<InventoryCell>();
        Fields(cell, "m_disableSprite", "m_emptySprite", "m_bgSprite", "m_itemSprite", "m_elementSprite", "m_equippedSprite", "m_excessSprite", "m_selectedSprite",
            "m_newSprite", "m_igcSprite", "m_label", "m_igcNum", "m_checkbox");
        cell.m_tiersStars = Stars(go);
        Set(cell.m_checkbox, "m_checked", false);
        return Asset<InventoryCell>(go);
    }

    static TiersStars TiersPrefab()
    {
        GameObject go = Prefab("TiersStars", typeof(TiersStars));
        go.GetComponent<TiersStars>().m_stars = Stars(go);
        return Asset<TiersStars>(go);
    }

    static UISprite[] Stars(GameObject p_parent)
    {
        UISprite[] stars = new UISprite[5];
        for (int i = 0; i < stars.Length; i++)
        {
            stars[i] = Child(p_parent, "Star" + i, typeof(UISprite)).GetComponent<UISprite>();
        }
        return stars;
    }

    // An item's info box (name, level, stats, skills, its cell and tier stars) on an object holding ItemInfo.
    public static ItemInfo ItemInfoOn(GameObject p_go)
    {
        ItemInfo info = p_go.GetComponent<ItemInfo>();
        info.m_cellTemplate = InventoryCellPrefab();
        info.m_tierTemplate = TiersPrefab().gameObject;
        Fields(info, "m_cellTemplatePos", "m_tierTemplatePos", "m_healthLabel", "m_armourLabel", "m_damageLabel", "m_criticalLabel", "m_spriteSkillSelf",
            "m_spriteSkillAssist", "m_labelSkillSelf", "m_labelSkillAssist", "m_labelSkillSelfDesc", "m_labelSkillAssistDesc", "m_descriptionHeadline",
            "m_descriptionContent", "m_name", "m_setName", "m_level", "m_health", "m_armour", "m_damage", "m_critical", "m_noSkillLabel");
        return info;
    }

    // A menu screen scene: the root "<scene>Root" holding the screen object "<scene>", which MainMenu
    // moves under its screen anchor and turns on when the screen becomes current.
    public static GameObject ScreenScene(string p_scene, params Type[] p_components)
    {
        GameObject screen = Child(Root(p_scene + "Root"), p_scene, p_components);
        screen.SetActive(false);
        return screen;
    }

    // Gives each named editor field of a component a child object of its own holding the field's type (a
    // widget, button, slider, transform ...), as the scene's references would; buttons get their collider.
    public static void Fields(Component p_owner, params string[] p_names)
    {
        foreach (string name in p_names)
        {
            FieldInfo field = p_owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            Type type = field.FieldType;
            GameObject go = Child(p_owner.gameObject, name);
            object value = go;
            if (type == typeof(Transform))
            {
                value = go.transform;
            }
            else if (type != typeof(GameObject))
            {
                value = go.AddComponent(type);
                Read((Component)value);
            }
            if (typeof(UIButton).IsAssignableFrom(type))
            {
                go.AddComponent<BoxCollider>();
            }
            field.SetValue(p_owner, value);
        }
    }

    // A button's click message as the editor sets it: the target's function.
    public static void Message(Component p_button, GameObject p_target, string p_function = "OnButtonClick")
    {
        UIButtonMessage message = p_button.GetComponent<UIButtonMessage>() ?? p_button.gameObject.AddComponent<UIButtonMessage>();
        message.target = p_target;
        message.functionName = p_function;
    }

    // A prefab asset a scene refers to: built inactive (nothing wakes), then Asset hands it to the engine,
    // which keeps it out of the scene; Instantiate makes live copies.
    public static GameObject Prefab(string p_name, params Type[] p_components)
    {
        GameObject go = new GameObject(p_name);
        // In Unity a prefab asset never wakes because it is an asset and not part of a scene. Here
        // it is a plain object outside any scene, and it is kept inactive to the same end. Unity's
        // Instantiate copies the original's active state, so in Unity an inactive original would
        // give inactive copies.
        go.SetActive(false);
        foreach (Type type in p_components)
        {
            Read(go.AddComponent(type));
        }
        return go;
    }

    public static T Asset<T>(GameObject p_prefab) where T : Component
    {
        EngineLoop.AddPrefab("Prefabs/" + p_prefab.name, p_prefab);
        return p_prefab.GetComponent<T>();
    }

    public static UILabel Label(GameObject p_parent, string p_name)
    {
        return Child(p_parent, p_name, typeof(UILabel)).GetComponent<UILabel>();
    }

    // The battle scene: the camera rig, the skill system with its skills (every friend assist and the wolf armour
    // set's skill; the HUD's assist button listens to it), the HUD (its buttons send their presses to BattleScreenUI,
    // the super button to itself, the tap on the monster goes to the encounter panel; the back key on it; the player's
    // damage numbers), the battle texts and systems, then BattleManager, which creates the player and the monster.
    static void CreateBattleView()
    {
        GameObject rig = Root("Camera_Root", typeof(BattleCamera));
        GameObject root = Child(rig, "Root");
        GameObject shake = Child(root, "Shake", typeof(ShakeFx));
        GameObject main = Child(shake, "Main Camera", typeof(Camera), typeof(CameraTiltFx), typeof(CameraShakeFx), typeof(CameraRecoilFx));
        main.tag = "MainCamera";
        Child(rig, BattleCamera.s_battleCameraName, typeof(Camera));
        Child(rig, BattleCamera.s_introCameraName, typeof(Camera));
        Set(rig.GetComponent<BattleCamera>(), "m_root", root.transform);
        Set(rig.GetComponent<BattleCamera>(), "m_mainCamera", main.transform);
        Set(rig.GetComponent<BattleCamera>(), "m_shakeRoot", shake.GetComponent<ShakeFx>());

        GameObject skills = Root("SkillSystem", typeof(SkillSystem));
        Assist(skills, typeof(FriendAssistNormalAttack), CutsceneController.CutsceneType.FRIEND_ASSIST_ATTACK);
        Assist(skills, typeof(FriendAssistMassiveDamage), CutsceneController.CutsceneType.FRIEND_ASSIST_MASSIVE_DAMAGE);
        Assist(skills, typeof(FriendAssistCriticalBuff), CutsceneController.CutsceneType.FRIEND_ASSIST_CRITICAL_BUFF);
        Assist(skills, typeof(FriendAssistDmgBuff), CutsceneController.CutsceneType.FRIEND_ASSIST_DAMAGE_BUFF);
        Assist(skills, typeof(FriendAssistHeal), CutsceneController.CutsceneType.FRIEND_ASSIST_HEAL);
        Assist(skills, typeof(FriendAssistStun), CutsceneController.CutsceneType.FRIEND_ASSIST_STUN);
        WolfArmorPlayerSkill wolf = Child(skills, "WolfArmorPlayerSkill", typeof(WolfArmorPlayerSkill)).GetComponent<WolfArmorPlayerSkill>();
        Set(wolf, "m_armourSetName", "ARMOR_SET_WOLF");
        Set(wolf, "m_armorSkill", SkillEnum.ArmorSetSkill.Wolf);
        Set(wolf, "m_cutsceneEnum", CutsceneController.CutsceneType.SKILL_WOLF_ARMOR_SELF);
        GameObject hud = Root("BattleScreenUI", typeof(BattleScreenUI), typeof(BattleScreenBackButton));
        BattleScreenUI ui = hud.GetComponent<BattleScreenUI>();
        Child(hud, "Battle HUD Camera", typeof(Camera));
        ui.m_battleUiRoot = Child(hud, "BattleUI");
        ui.m_battleUiButtonRoot = Child(ui.m_battleUiRoot, "Buttons");
        ui.m_dodgeButtons[0] = HudButton(ui, "DodgeLeft", "OnDodgeLeftBtnPressed", ButtonScale.Trigger.OnPress);
        ui.m_dodgeButtons[1] = HudButton(ui, "DodgeRight", "OnDodgeRightBtnPressed", ButtonScale.Trigger.OnPress);
        ui.m_blockButton = HudButton(ui, "Block", "OnBlockBtnPressed", ButtonScale.Trigger.OnPress);
        ui.m_pauseButton = HudButton(ui, "Pause", "OnPausetBtnPressed", ButtonScale.Trigger.OnClick);
        ui.m_assistButton = HudButton(ui, "Assist", "OnAssistRightBtnPressed", ButtonScale.Trigger.OnClick).gameObject.AddComponent<FriendAssistButton>();
        GameObject super = Child(ui.m_battleUiButtonRoot, "Super", typeof(UISprite), typeof(BoxCollider), typeof(UIImageButton), typeof(UIButtonMessage), typeof(SuperButton));
        super.GetComponent<UIImageButton>().target = super.GetComponent<UISprite>();
        Message(super.transform, super, "OnBtnPressed");
        ui.m_superButton = super.GetComponent<SuperButton>();
        Fill(ui.m_superButton, 0);
        ui.m_fxFeedback = Child(hud, "FxFeedback", typeof(UISprite), typeof(UISpriteAnimation)).GetComponent<UISpriteAnimation>();
        ui.m_focusRing = Child(hud, "FocusRing", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        ui.m_screenFlashFx = Child(hud, "ScreenFlash", typeof(UISprite)).GetComponent<UISprite>();
        ui.m_textEffect = TextEffect(hud, "TextEffect");
        ui.m_attackResultText = TextEffect(hud, "AttackResult");
        ui.m_atkOrDefAlert = TextEffect(hud, "Alert");
        for (int i = 0; i < ui.m_postBattleTexts.Length; i++)
        {
            ui.m_postBattleTexts[i] = TextEffect(hud, ((BattleScreenUI.PostBattleText)i).ToString());
        }
        ui.m_dodoboHudRoot = Child(hud, "DodoboHUD");
        DamagePanel(hud, "PlayerDamageValue_Panel");
        Root("PlayerDamagePoint").transform.position = new Vector3(0f, 2f, 0f);
        GameObject encounter = Child(hud, "EncounterEnemy", typeof(EncounterEnemyUi));
        foreach (string field in new string[] { "m_monsterName", "m_monsterLevel", "m_weakText", "m_strongText" })
        {
            Set(encounter.GetComponent<EncounterEnemyUi>(), field, Label(encounter, field));
        }
        foreach (string field in new string[] { "m_smokeBackgroundImg", "m_nameContainerImg", "m_weakIcon", "m_strongIcon" })
        {
            Set(encounter.GetComponent<EncounterEnemyUi>(), field, Child(encounter, field, typeof(UISprite)).GetComponent<UISprite>());
        }
        UIButtonMessage tap = Child(encounter, "TapMonster", typeof(BoxCollider), typeof(UIButtonMessage)).GetComponent<UIButtonMessage>();
        tap.target = encounter;
        tap.functionName = "OnMonsterClick";
        Set(ui, "m_EncounterEnemyUi", encounter.GetComponent<EncounterEnemyUi>());

        GameObject text = Root("BattleTextDisplay", typeof(Animation), typeof(BattleTextDisplay));
        BattleTextDisplay display = text.GetComponent<BattleTextDisplay>();
        display.m_textBattle = Child(text, "Battle", typeof(UISprite)).GetComponent<UISprite>();
        display.m_textBossBattle = Child(text, "BossBattle", typeof(UISprite)).GetComponent<UISprite>();
        display.m_textOf = Child(text, "Of", typeof(UISprite)).GetComponent<UISprite>();
        for (int i = 0; i < display.m_numbers.Length; i++)
        {
            display.m_numbers[i] = Child(text, "Number" + i, typeof(UISprite)).GetComponent<UISprite>();
        }

        Root("BattleSystems", typeof(CutsceneController), typeof(SlowMotionSystem), typeof(StunLogic), typeof(LevelSetting));
        Set(Root("BattleManager", typeof(BattleManager)).GetComponent<BattleManager>(), "m_superAttackPrefab", s_superAttackPrefab.GetComponent<SuperAttackSystem>());
    }

    // The dungeon results screen MainMenu shows after DungeonEnd: DungeonCompleteScreen and its panel, whose
    // fields name the counters, medal and sprites it sets; a tap on the screen goes to TapToContinue.
    static void CreateDungeonResult()
    {
        GameObject screen = ScreenScene("DungeonResult", typeof(DungeonCompleteScreen));
        DungeonCompletePanel panel = Child(screen, "DungeonCompletePanel", typeof(DungeonCompletePanel)).GetComponent<DungeonCompletePanel>();
        Fill(panel, 0);
        Button(panel.gameObject, "TapArea", panel.gameObject, "TapToContinue");
        screen.GetComponent<DungeonCompleteScreen>().menuPanels = new NBUIMenuPanel[] { panel };
    }

    // A friend assist skill under the skill system: the cut-scene it plays and its button's sprites.
    static void Assist(GameObject p_skills, Type p_assist, CutsceneController.CutsceneType p_cutscene)
    {
        Component assist = Child(p_skills, p_assist.Name, p_assist).GetComponent(p_assist);
        Set(assist, "m_cutsceneEnum", p_cutscene);
        Set(assist, "m_spriteName", p_cutscene.ToString().ToLower());
        Set(assist, "m_darkSpriteName", p_cutscene.ToString().ToLower() + "_dark");
    }

    // The floating damage numbers of a character (<character>DamageValue_Panel, found by name): a container and
    // its number labels, each under its own holder and with the clips the container plays (a number lasts its
    // clip, whose end hides it).
    static void DamagePanel(GameObject p_hud, string p_name)
    {
        GameObject container = Child(Child(p_hud, p_name), "Container", typeof(NormalDamageValueContainer));
        for (int i = 0; i < 4; i++)
        {
            GameObject number = Child(Child(container, "Number" + i), "Label", typeof(Animation), typeof(UILabel), typeof(DamageValue));
            foreach (string type in new string[] { "normal", "heavy", "critical", "heal" })
            {
                AnimationClip clip = new AnimationClip();
                clip.AddEvent(new AnimationEvent { functionName = "OnTimeUp", time = 1f });
                number.GetComponent<Animation>().AddClip(clip, "damage_value_" + type);
            }
        }
    }

    static UIImageButton HudButton(BattleScreenUI p_ui, string p_name, string p_function, ButtonScale.Trigger p_trigger)
    {
        GameObject go = Child(p_ui.m_battleUiButtonRoot, p_name, typeof(UISprite), typeof(BoxCollider), typeof(UIImageButton), typeof(ButtonScale), typeof(UIButtonMessage));
        go.GetComponent<ButtonScale>().m_trigger = p_trigger;
        go.GetComponent<UIImageButton>().target = go.GetComponent<UISprite>();
        UIButtonMessage message = go.GetComponent<UIButtonMessage>();
        message.target = p_ui.gameObject;
        message.functionName = p_function;
        message.trigger = p_trigger == ButtonScale.Trigger.OnPress ? UIButtonMessage.Trigger.OnPress : UIButtonMessage.Trigger.OnClick;
        return go.GetComponent<UIImageButton>();
    }

    static BattleTextEffect TextEffect(GameObject p_parent, string p_name)
    {
        return Child(p_parent, p_name, typeof(UISprite), typeof(BattleTextEffect)).GetComponent<BattleTextEffect>();
    }

    static GameObject s_shadowPrefab;
    static GameObject s_superAttackPrefab;

    // The prefabs the battle loads by path (Resources and asset bundles), built as those assets hold them,
    // in the plainest form: the player's character base and parts (bones the code finds under the skeleton's
    // root, the sword bone ahead of the body), the shadow, the sword trail, the monsters and the battle logic (with the dodge
    // system, which reads the player), the first combat tutorial's logic and slash hint, the results and pause
    // popups, the cut-scenes and the super attack (one heavy slash).
    static void AddBattlePrefabs()
    {
        List<KeyValuePair<string, GameObject>> prefabs = new List<KeyValuePair<string, GameObject>>();
        GameObject character = Prefab(prefabs, "characterbase", typeof(Animation), typeof(SkinnedMeshRenderer));
        prefabs.Add(new KeyValuePair<string, GameObject>("mainmenu_characterbase", character));
        character.GetComponent<Animation>().AddClip(new AnimationClip(), CharacterInfoPanel.s_idleAnimation);
        character.GetComponent<SkinnedMeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
        GameObject pelvis = Child(character, "Male_ Pelvis");
        GameObject spine = Child(pelvis, "Male_ Spine1");
        spine.transform.localPosition = new Vector3(0f, 1f, 0f);
        Child(spine, "Male_ Head");
        GameObject sword = Child(pelvis, "Sword_Bone");
        sword.transform.localPosition = new Vector3(0f, 1f, 0.5f);
        sword.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
        foreach (string part in GLOBAL.DEFAULT_PARTS)
        {
            Prefab(prefabs, part + "/rendererobject", typeof(SkinnedMeshRenderer)).GetComponent<SkinnedMeshRenderer>().sharedMesh = new Mesh();
        }
        s_shadowPrefab = Prefab(prefabs, "Shadow", typeof(Projector), typeof(ShadowProjector));
        s_shadowPrefab.GetComponent<Projector>().material = new Material((Shader)null);
        Prefab(prefabs, "Prefabs/BattleView/TrailRenderer", typeof(TrailRenderer));
        foreach (string fx in new string[] { "FX_Heal", "FX_LifeSteal", "FX_SmokePoof", "FX_Block", "FX_Perfect_Block", "FX_SlashCrescent" })
        {
            Child(Prefab(prefabs, "FX/Prefabs/" + fx, typeof(ParticleSystemController)), "Particles", typeof(ParticleSystem));
        }
        foreach (string element in new string[] { "Fire", "Nature", "Lightning", "Ice", "Metal" })
        {
            SlashEffectEmitter emitter = Prefab(prefabs, "FX/Prefabs/" + element + "_SlashEmitter", typeof(SlashEffectEmitter)).GetComponent<SlashEffectEmitter>();
            emitter.m_effectTemplates = new ParticleSystemController[(int)SlashEffectEmitter.FxType.Max];
            for (int i = 0; i < emitter.m_effectTemplates.Length; i++)
            {
                emitter.m_effectTemplates[i] = Child(emitter.gameObject, ((SlashEffectEmitter.FxType)i).ToString(), typeof(ParticleSystemController)).GetComponent<ParticleSystemController>();
                Child(emitter.m_effectTemplates[i].gameObject, "Particles", typeof(ParticleSystem));
            }
        }
        string[] wolf = { "Mob03 Head", "AttackPoint_LClaw", "AttackPoint_RClaw", "AttackPoint_Head" };
        MonsterPrefab(prefabs, "Wolf", "Wolf", typeof(Monster), typeof(AIController), wolf);
        MonsterPrefab(prefabs, "Wolf", "WolfBoss", typeof(Wolf), typeof(WolfAI), wolf);
        MonsterPrefab(prefabs, "Wolf", "WolfTutorial", typeof(Monster), typeof(FirstCombatTutorialAi), wolf);
        string[] bull = { "AttackPoint_LHoof", "AttackPoint_RHoof", "AttackPoint_Horn" };
        MonsterPrefab(prefabs, "Bull", "Bull", typeof(Bull), typeof(AIController), bull);
        MonsterPrefab(prefabs, "Bull", "BullBoss", typeof(BullBoss), typeof(AIController_TrashBoss), bull);
        MonsterPrefab(prefabs, "Shark", "Shark", typeof(SharkBoss), typeof(AIController_TrashBoss), "AttackPoint_LFin", "AttackPoint_RFin", "AttackPoint_Jaw");
        GameObject dragon = MonsterPrefab(prefabs, "LandDragon", "LandDragon", typeof(LandDragon), typeof(LandDragonAI), "AttackPoint_LClaw", "AttackPoint_RClaw", "AttackPoint_Jaw", "AttackPoint_Tail", "AttackPoint_Body");
        Fill(dragon.AddComponent<LandDragonSpecialFx>(), 0);
        LandDragonGeyserAttack[] geysers = new LandDragonGeyserAttack[3];
        for (int i = 0; i < geysers.Length; i++)
        {
            GameObject geyser = Child(dragon, "Geyser" + i, typeof(BoxCollider), typeof(Rigidbody), typeof(ParticleSystemController), typeof(MonsterCollisionData), typeof(LandDragonGeyserAttack));
            geyser.GetComponent<BoxCollider>().isTrigger = true;
            Child(geyser, "Particles", typeof(ParticleSystem));
            geysers[i] = geyser.GetComponent<LandDragonGeyserAttack>();
        }
        dragon.GetComponent<LandDragonAI>().m_geyserAttacks = geysers;
        Prefab(prefabs, "Prefabs/BattleView/BullBattleLogic_Prefab", typeof(PlayerAttackLogic), typeof(PlayerDamageByBull), typeof(MonsterDamageLogic), typeof(BlockSystem), typeof(DodgeSystem));
        Prefab(prefabs, "Prefabs/BattleView/SharkBattleLogic_Prefab", typeof(PlayerAttackLogic), typeof(PlayerDamageByShark), typeof(MonsterDamageLogic), typeof(BlockSystem), typeof(DodgeSystem));
        Prefab(prefabs, "Prefabs/BattleView/LandDragonBattleLogic_Prefab", typeof(PlayerAttackLogic), typeof(PlayerDamageByLandDragon), typeof(LandDragonDamageLogic), typeof(LandDragonBlockLogic), typeof(LandDragonBattle), typeof(DodgeSystem));
        Prefab(prefabs, "Prefabs/BattleView/WolfBattleLogic_Prefab", typeof(PlayerAttackLogic), typeof(PlayerDamageByWolfLogic), typeof(WolfDamageLogic), typeof(BlockSystem), typeof(WolfBattle), typeof(DodgeSystem));
        Prefab(prefabs, "Prefabs/BattleView/BattleLogic_Prefab", typeof(PlayerAttackLogic), typeof(PlayerDamageLogic), typeof(MonsterDamageLogic), typeof(BlockSystem), typeof(DodgeSystem));
        Prefab(prefabs, "Tutorial/Prefabs/FirstCombatTutorialLogic_Prefab", typeof(PlayerAttackLogic), typeof(CombatTutorialPlayerDamageLogic), typeof(FirstCombatTutorialMonsterDamageLogic), typeof(FirstCombatTutorialBlockLogic), typeof(FirstCombatTutorialDodgeLogic));
        Fill(Prefab(prefabs, "Tutorial/Prefabs/Tutorial Slash Hint", typeof(TutorialSlashHint)).GetComponent<TutorialSlashHint>(), 0);
        BattleClearPrefab(prefabs);
        BattlePausePrefab(prefabs);
        foreach (string result in new string[] { "Anim_Dungeon_Cleared", "Anim_Dungeon_Incomplete", "Event_Dungeon_Cleared" })
        {
            Prefab(prefabs, "UI/Prefabs/DungeonComplete/" + result, typeof(Animation)).GetComponent<Animation>().clip = new AnimationClip();
        }
        DungeonCompChest chest = Prefab(prefabs, "UI/Prefabs/DungeonComplete/DungeonCompChest", typeof(DungeonCompChest)).GetComponent<DungeonCompChest>();
        Child(chest.gameObject, "ChestType", typeof(UISprite));
        chest.m_itemCell = Child(chest.gameObject, "ItemCell", typeof(BoxCollider), typeof(UIButtonMessage), typeof(InventoryCell)).GetComponent<InventoryCell>();
        Fill(chest.m_itemCell, 0);
        chest.m_itemCell.m_tiersStars = Stars(chest.m_itemCell.gameObject);
        Set(chest.m_itemCell.m_checkbox, "m_checked", false);
        Fill(chest, 0);
        foreach (Type prompt in new Type[] { typeof(AreaCompletePrompt), typeof(AreaIncompletePrompt) })
        {
            Component component = Prefab(prefabs, "UI/Prefabs/DungeonComplete/" + prompt.Name, prompt).GetComponent(prompt);
            foreach (FieldInfo field in prompt.GetFields())
            {
                if (field.FieldType == typeof(UIButton))
                {
                    field.SetValue(component, Read(Button(component.gameObject, field.Name.Replace("m_", string.Empty), component.gameObject, "OnButtonClick").AddComponent<UIButton>()));
                }
            }
            Fill(component, 0);
        }
        GameObject levelUp = Prefab(prefabs, "UI/Prefabs/MainMenu/Screens/LevelUpAnimationNew", typeof(Animation), typeof(LevelUpWindow));
        Set(levelUp.GetComponent<LevelUpWindow>(), "m_digits", new UISprite[] { Child(levelUp, "digit0", typeof(UISprite)).GetComponent<UISprite>(), Child(levelUp, "digit1", typeof(UISprite)).GetComponent<UISprite>(), Child(levelUp, "digit2", typeof(UISprite)).GetComponent<UISprite>() });
        Fill(levelUp.GetComponent<LevelUpWindow>(), 0);
        AddCutscenePrefabs(prefabs);
        CutscenePrefab(prefabs, "Cutscenes/Monsters/Prefabs/Cutscene_BossIntro_Mob03_Wolf", "Intro");
        CutscenePrefab(prefabs, "Cutscenes/Monsters/Prefabs/Cutscene_MobDeath_M_Wolf", "Death");
        CutscenePrefab(prefabs, "Cutscenes/Monsters/Prefabs/Cutscene_BossIntro_Mob06", "Intro");
        CutscenePrefab(prefabs, "Cutscenes/Monsters/Prefabs/Cutscene_MobDeath_L_LandDragon", "Death");
        s_superAttackPrefab = Prefab(prefabs, "SuperAttackSystem", typeof(DefaultSuperAttack), typeof(SuperAttackSystem));
        DefaultSuperAttack super = s_superAttackPrefab.GetComponent<DefaultSuperAttack>();
        super.superFxPrefab = FxPrefab("FX_SuperTornado");
        super.geyserFxPrefab = FxPrefab("FX_SuperGeyser");
        super.attackAnimations = new string[] { "Att_Top_Heavy" };
        super.attackDirections = new PlayerAttack.Direction[] { PlayerAttack.Direction.TopToBottom };
        super.damageMultipliers = new float[] { 2f };
        super.sequenceTimes = new float[] { 0.7f };
        foreach (KeyValuePair<string, GameObject> prefab in prefabs)
        {
            EngineLoop.AddPrefab(prefab.Key, prefab.Value);
        }
    }

    // A particle effect prefab a field refers to.
    static GameObject FxPrefab(string p_name)
    {
        GameObject go = Prefab(p_name, typeof(ParticleSystemController));
        Child(go, "Particles", typeof(ParticleSystem));
        EngineLoop.AddPrefab(null, go);
        return go;
    }

    // A monster of a MonsterSetup PREFAB (Monsters/<species>/Prefabs/<name>), standing at the battle's
    // distance: its body box, its mesh and shadow, its named bones, and its attack points (the table's
    // ATTACK_POINT names) reaching the player's place in front of it.
    static GameObject MonsterPrefab(List<KeyValuePair<string, GameObject>> p_prefabs, string p_species, string p_prefab, Type p_monster, Type p_ai, params string[] p_points)
    {
        GameObject go = Prefab(p_prefabs, "Monsters/" + p_species + "/Prefabs/" + p_prefab, typeof(BoxCollider), typeof(Animation), typeof(NBAnimation), p_monster, p_ai);
        go.transform.position = new Vector3(0f, 0f, 3f);
        go.GetComponent<BoxCollider>().isTrigger = true;
        go.GetComponent<BoxCollider>().center = new Vector3(0f, 1f, 0f);
        go.GetComponent<BoxCollider>().size = new Vector3(2f, 2f, 2f);
        go.GetComponent<NBAnimation>().m_animationConfig = "Monsters/" + p_species + "/" + p_species + "_anim";
        ((Monster)go.GetComponent(p_monster)).m_attackParametersCSV = p_species + "Attack";
        Child(go, "Mesh", typeof(SkinnedMeshRenderer));
        Child(go, "Shadow", typeof(Projector), typeof(ShadowProjector)).GetComponent<Projector>().material = new Material((Shader)null);
        foreach (string point in p_points)
        {
            GameObject child = Child(go, point);
            if (point.StartsWith("AttackPoint_"))
            {
                child.AddComponent<SphereCollider>().isTrigger = true;
                child.GetComponent<SphereCollider>().radius = 0.75f;
                child.AddComponent<Rigidbody>();
                child.AddComponent<MonsterCollisionData>();
                child.transform.localPosition = new Vector3(0f, 1f, 3f);
            }
        }
        return go;
    }

    // The results popup (UI/Prefabs/POPUPS/<PopupName>) as the prefab holds it: the screens and labels its
    // fields name, the continue and leave buttons on the main screen (shown and faded with it, each with its
    // sprite, which the back key reads), the give-up question the leave button brings up (its text, continue and
    // give-up buttons), four particle slots, and its clip, whose events step the counters and close the chest screen.
    static void BattleClearPrefab(List<KeyValuePair<string, GameObject>> p_prefabs)
    {
        GameObject go = Prefab(p_prefabs, "UI/Prefabs/POPUPS/" + UIPopupController.PopupName.PRE_NEXT_BATTLE_POPUP, typeof(Animation), typeof(BattleCompleteScreen));
        BattleCompleteScreen screen = go.GetComponent<BattleCompleteScreen>();
        GameObject main = Child(go, "mainScreen", typeof(TweenFade));
        Set(screen, "m_mainScreen", main);
        screen.m_continueBtn = Button(main, "continueBtn", go, "OnContinueBtnClick");
        screen.m_leaveBtn = Button(main, "leaveBtn", go, "OnLeaveDungeonBtnClick");
        foreach (GameObject button in new GameObject[] { screen.m_continueBtn, screen.m_leaveBtn })
        {
            Read(button.AddComponent<UIButton>());
            Child(button, "Background", typeof(UISprite));
        }
        GameObject confirm = Prefab("ConfirmExitPopup");
        Child(confirm, "DESC_TXT", typeof(UILabel), typeof(NBUILocalize));
        foreach (string name in new string[] { "BTN_YES", "BTN_NO" })
        {
            Child(Button(confirm, name, null, null), "Label", typeof(UILabel), typeof(NBUILocalize));
        }
        EngineLoop.AddPrefab(null, confirm);
        Set(screen, "m_confirmExitPopup", confirm);
        ParticleSystem[] particles = new ParticleSystem[4];
        for (int i = 0; i < particles.Length; i++)
        {
            particles[i] = Child(go, "particle" + i, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        }
        Set(screen, "m_particles", particles);
        Set(screen, "m_treasure", Child(go, "treasure", typeof(UISprite)));
        AnimationClip clip = new AnimationClip();
        string[] steps = { "AnimateGoldFound", "AnimateXPGained", "AnimateTreasureFound", "AnimateFightData", "AnimateMysteryTreasure", "AnimateMedal", "DisableSecondScreen" };
        for (int i = 0; i < steps.Length; i++)
        {
            clip.AddEvent(new AnimationEvent { functionName = steps[i], time = 0.5f * (i + 1) });
        }
        go.GetComponent<Animation>().AddClip(clip, "BattleClear");
        go.GetComponent<Animation>().clip = clip;
        Set(screen, "m_battleNum1st", new UISprite[] { Child(go, "battleNum1st0", typeof(UISprite)).GetComponent<UISprite>(), Child(go, "battleNum1st1", typeof(UISprite)).GetComponent<UISprite>() });
        Fill(screen, 1);
    }

    // The battle's pause popup: a text popup whose yes (resume) and no (exit) buttons BattlePausePopup labels, its
    // title, its two tab buttons and the templates of its combo-hint and settings pages (the music and effect
    // sliders telling the page of a change, mute and vibrate).
    static void BattlePausePrefab(List<KeyValuePair<string, GameObject>> p_prefabs)
    {
        GameObject go = TextPopup(UIPopupController.PopupName.BATTLE_PAUSE_POPUP, typeof(BattlePausePopup));
        p_prefabs.Add(new KeyValuePair<string, GameObject>("UI/Prefabs/POPUPS/" + go.name, go));
        BattlePausePopup popup = go.GetComponent<BattlePausePopup>();
        popup.m_resumeBtn = go.transform.FindChild("BTN_YES").GetComponent<UIButton>();
        popup.m_exitBtn = go.transform.FindChild("BTN_NO").GetComponent<UIButton>();
        Set(popup, "m_resumeBtnText", popup.m_resumeBtn.transform.FindChild("Label").GetComponent<UILabel>());
        Set(popup, "m_exitBtnText", popup.m_exitBtn.transform.FindChild("Label").GetComponent<UILabel>());
        Set(popup, "m_title", go.transform.FindChild("HEADER_TXT").GetComponent<UILabel>());
        foreach (string tab in new string[] { "m_settingsTabBtn", "m_comboTabBtn" })
        {
            PauseTabBtn button = Child(go, tab, typeof(BoxCollider), typeof(UIButtonMessage), typeof(PauseTabBtn)).GetComponent<PauseTabBtn>();
            Fill(button, 0);
            Set(popup, tab, button);
        }
        GameObject combos = Prefab("ComboHintPage", typeof(BattlePauseComboHintPage));
        EngineLoop.AddPrefab(null, combos);
        Set(popup, "m_comboHintPageTemplate", combos);
        GameObject settings = Prefab("SettingsPage", typeof(BattlePauseSettingsPage));
        BattlePauseSettingsPage page = settings.GetComponent<BattlePauseSettingsPage>();
        GameObject mute = Button(settings, "MuteButton", settings, "OnMuteBtnClick");
        Set(page, "m_muteBtnText", Label(mute, "Label"));
        Set(page, "m_muteBtnTex", Child(mute, "Background", typeof(UISprite)).GetComponent<UISprite>());
        Set(page, "m_vibrateBtnText", Label(Button(settings, "VibrateButton", settings, "OnVibrateBtnClick"), "Label"));
        Set(page, "m_musicSlider", Slider(settings, "MusicSlider", "OnMusicSliderChange"));
        Set(page, "m_sfxSlider", Slider(settings, "SfxSlider", "OnSfxSliderChange"));
        EngineLoop.AddPrefab(null, settings);
        Set(popup, "m_settingPageTemplate", settings);
    }

    // A slider that tells p_page of a change.
    static UISlider Slider(GameObject p_page, string p_name, string p_function)
    {
        UISlider slider = Child(p_page, p_name, typeof(UISlider), typeof(BoxCollider)).GetComponent<UISlider>();
        slider.eventReceiver = p_page;
        slider.functionName = p_function;
        return slider;
    }

    // A cut-scene (Cutscenes/<CutsceneController prefab>) in its plainest form: one shot, on from the start for
    // 2.5 s of the scene's 3, whose camera looks on while the monster, attached at the shot's "Enemy" point,
    // plays its clip through the point's animation sequence.
    static void CutscenePrefab(List<KeyValuePair<string, GameObject>> p_prefabs, string p_path, string p_clip)
    {
        GameObject go = Prefab(p_prefabs, p_path, typeof(CutscenePlayer));
        CutscenePlayer player = go.GetComponent<CutscenePlayer>();
        player.totalPlayTime = 3f;
        player.m_events.Add(new CutsceneEvent { time = 0f, actor = "Shot01", action = CutsceneEvent.Action.Acitvate });
        player.m_events.Add(new CutsceneEvent { time = 2.5f, actor = "Shot01", action = CutsceneEvent.Action.Deacitvate });
        GameObject shot = Child(go, "Shot01");
        Child(shot, "Camera", typeof(Camera));
        GameObject point = Child(shot, "EnemyPoint", typeof(CutsceneAnimSq));
        point.tag = "Enemy";
        point.GetComponent<CutsceneAnimSq>().m_animationList = new string[] { p_clip };
        point.GetComponent<CutsceneAnimSq>().m_sequenceTime = new float[] { 0f };
        shot.SetActive(false);
    }

    public static GameObject Button(GameObject p_parent, string p_name, GameObject p_target, string p_function)
    {
        GameObject go = Child(p_parent, p_name, typeof(BoxCollider), typeof(UIButtonMessage));
        go.GetComponent<UIButtonMessage>().target = p_target;
        go.GetComponent<UIButtonMessage>().functionName = p_function;
        return go;
    }

    // A screen the code reads through its serialized fields: each empty GameObject or engine/UI component
    // field gets a child of that name holding it (the game's own components too, filled the same way,
    // while p_depth is above 0).
    public static void Fill(Component p_component, int p_depth)
    {
        for (Type type = p_component.GetType(); type != typeof(MonoBehaviour) && type != null; type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                Type fieldType = field.FieldType;
                if ((field.IsPublic || field.IsDefined(typeof(SerializeField), false))
                    && (fieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(fieldType) && !fieldType.IsAbstract)
                    && (UnityEngine.Object)field.GetValue(p_component) == null)
                {
                    bool own = fieldType.Assembly == typeof(BattleManager).Assembly;
                    if (own && p_depth == 0)
                    {
                        continue;
                    }
                    // Unity leaves a serialized reference that was never assigned as null, and it
                    // never creates objects for such a field. Here each empty field gets a new
                    // child named after the field without "m_", holding a fresh component of the
                    // field's type. The game's own types are filled only while depth remains and
                    // are otherwise left null. A public field marked NonSerialized is filled as
                    // well, which Unity would never do.
                    GameObject child = Child(p_component.gameObject, field.Name.Replace("m_", string.Empty));
                    field.SetValue(p_component, fieldType == typeof(GameObject) ? (object)child : Read(child.AddComponent(fieldType)));
                    if (own)
                    {
                        Fill((Component)field.GetValue(p_component), p_depth - 1);
                    }
                }
            }
        }
    }

    static GameObject Prefab(List<KeyValuePair<string, GameObject>> p_prefabs, string p_path, params Type[] p_components)
    {
        GameObject go = new GameObject(Path.GetFileName(p_path));
        go.SetActive(false);
        foreach (Type type in p_components)
        {
            Read(go.AddComponent(type));
        }
        p_prefabs.Add(new KeyValuePair<string, GameObject>(p_path, go));
        return go;
    }

    // A scene's root object: its components are added while it is inactive, as a scene is read, and
    // they wake when the scene's objects are activated, after the caller has set their fields.
    public static GameObject Root(string p_name, params Type[] p_components)
    {
        GameObject go = Prefab(p_name, p_components);
        // The kept roots carry the tag GameManager.RestartApplication looks for.
        if (go.GetComponent<DontDestroy>() != null)
        {
            go.tag = "DontDestroy";
        }
        s_roots.Add(go);
        return go;
    }

    public static GameObject Child(GameObject p_parent, string p_name, params Type[] p_components)
    {
        GameObject go = new GameObject(p_name);
        go.transform.parent = p_parent.transform;
        foreach (Type type in p_components)
        {
            Read(go.AddComponent(type));
        }
        return go;
    }

    // A scene's component never holds a null serialized string, array, list or [Serializable] object: they are read as empty.
    static object Read(object p_component)
    {
        for (Type type = p_component.GetType(); type != typeof(MonoBehaviour) && type != typeof(object) && type != null; type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Unity gives an empty value to a null serialized string, one-dimensional array,
                // List or [Serializable] class field. Here, though, a public field marked
                // NonSerialized is also set to empty, where Unity leaves it at its C# default. A
                // field of a [Serializable] class that lives in a namespace, or that has no
                // parameterless constructor, stays null here, where Unity serializes classes in
                // namespaces too.
                if ((field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && !field.IsInitOnly && field.GetValue(p_component) == null)
                {
                    if (field.FieldType == typeof(string))
                        field.SetValue(p_component, string.Empty);
                    else if (field.FieldType.IsArray && field.FieldType.GetArrayRank() == 1)
                        field.SetValue(p_component, Array.CreateInstance(field.FieldType.GetElementType(), 0));
                    else if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                        field.SetValue(p_component, Activator.CreateInstance(field.FieldType));
                    else if (field.FieldType.IsDefined(typeof(SerializableAttribute), false) && field.FieldType.IsClass && field.FieldType.Namespace == null && field.FieldType.GetConstructor(Type.EmptyTypes) != null)
                    {
                        object value = Activator.CreateInstance(field.FieldType);
                        // Unity stops nesting [Serializable] class fields at a depth of seven.
                        // This recursion has no such cap and goes as deep as the field types lead.
                        Read(value);
                        field.SetValue(p_component, value);
                    }
                }
            }
        }
        return p_component;
    }

    public static T Get<T>(object p_target, string p_field)
    {
        return (T)p_target.GetType().GetField(p_field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(p_target);
    }

    public static void Set(object p_target, string p_field, object p_value)
    {
        p_target.GetType().GetField(p_field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(p_target, p_value);
    }
}
