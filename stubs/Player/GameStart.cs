// The start: the Unity player's part. It starts the server stand-in, points GLOBAL at it and, when a
// scene loads, creates the objects of the game's classes that the code finds in that scene.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using StandInServer;
using UnityEngine;

public static class GameStart
{
    public static GameServer Server;
    static List<GameObject> s_roots = new List<GameObject>();
    static bool s_titleStarted;

    // Build order; index 0 is the device boot scene, index 1 is what it loads.
    public static string[] Levels = new string[] { "AndroidStartup", "Startup", "GameInit", "NameInput", "IntroMovie", "MainMenuInit", "MainMenu", "PreloadBattle", "BattleView" };

    // What each scene holds, created when it loads. Later scenes can be added here.
    public static Dictionary<string, Action> Scenes = new Dictionary<string, Action>
    {
        { "AndroidStartup", () => Root("AndroidStartup", typeof(AndroidStartupScene)) },
        { "Startup", CreateStartup },
        { "GameInit", () => Root("GameInit", typeof(GameInitScene)) },
    };

    // Resets the engine on a fresh data folder, starts the server stand-in with the game's keys and
    // the local StreamingAssets files as its patch list, and loads the first scene.
    public static void Begin(string p_dataFolder, GameServerSettings p_settings = null)
    {
        End();
        EngineLoop.Reset(p_dataFolder);
        s_titleStarted = false;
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
        GameObject popupRoot = Root("UIPopupRoot", typeof(DontDestroy), typeof(UIPopupController));
        UIPopupController popups = popupRoot.GetComponent<UIPopupController>();
        popups.m_loadingPopupNames.Add("LoadingScreen");
        popups.m_loadingPopup = Child(popupRoot, "LoadingPopup");
        popups.m_loadingPopupHourglass = Child(popupRoot, "LoadingPopupHourglass");
        popups.m_loadingWithMonsterBlade = Child(popupRoot, "LoadingWithMonsterBlade");
        popups.m_progressBar = Child(Child(popupRoot, "ProgressBar"), "Slider", typeof(UISlider)).GetComponent<UISlider>();
        GameObject system = Root("SystemInit_Prefab", typeof(DontDestroy), typeof(SystemInitScene), typeof(ServerCheck), typeof(TitleScreenUiReceiver));
        SystemInitScene init = system.GetComponent<SystemInitScene>();
        Set(init, "m_serverCheck", system.GetComponent<ServerCheck>());
        Set(init, "m_titleScreenScript", system.GetComponent<TitleScreenUiReceiver>());
        system.GetComponent<TitleScreenUiReceiver>().m_nextScreen = "GameInit";
        Root("EntryPoint", typeof(EntryPointScene)).GetComponent<EntryPointScene>().m_systemInitScript = init;
    }

    // A scene's root object: its components are added while it is inactive, as a scene is read, and
    // they wake when the scene's objects are activated, after the caller has set their fields.
    public static GameObject Root(string p_name, params Type[] p_components)
    {
        GameObject go = new GameObject(p_name);
        go.SetActive(false);
        foreach (Type type in p_components)
        {
            Read(go.AddComponent(type));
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

    // A scene's component never holds a null serialized string, array or list: they are read as empty.
    static void Read(Component p_component)
    {
        for (Type type = p_component.GetType(); type != typeof(MonoBehaviour) && type != null; type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if ((field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && !field.IsInitOnly && field.GetValue(p_component) == null)
                {
                    if (field.FieldType == typeof(string))
                        field.SetValue(p_component, string.Empty);
                    else if (field.FieldType.IsArray)
                        field.SetValue(p_component, Array.CreateInstance(field.FieldType.GetElementType(), 0));
                    else if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                        field.SetValue(p_component, Activator.CreateInstance(field.FieldType));
                }
            }
        }
    }

    public static void Set(object p_target, string p_field, object p_value)
    {
        p_target.GetType().GetField(p_field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(p_target, p_value);
    }
}
