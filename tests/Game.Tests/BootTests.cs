/*
 * Drives the game's boot from an empty folder and checks each stage: the manager check in
 * SystemInit, the splash timer in Startup, the server's maintenance and minimum-version gates,
 * account registration, the session key and patch count, and data loading up to the first battle.
 * Each test calls GameStart.Begin on its m_folder and then steps frames with RunUntil or
 * RunUntilLevel, which return whether their condition held within the given limit. The assembly
 * attribute turns off parallel runs for every test class, which matters because all of them go
 * through the static GameStart and EngineLoop and through singleton components.
 */
using System;
using System.IO;
using StandInServer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BootTests : GameTest
{
    /// <summary>
    /// Reads the SaveData singleton on every access, so it reflects whatever the game has loaded at
    /// that moment rather than a copy taken earlier.
    /// </summary>
    static SaveData.MsData Data { get { return SingletonComponent<SaveData>.Instance.GameData; } }

    /// <summary>
    /// True once a level is loaded whose name is neither empty nor "AndroidStartup", meaning the
    /// boot has moved past its first scene.
    /// </summary>
    static bool Started()
    {
        return Application.loadedLevelName != string.Empty && Application.loadedLevelName != "AndroidStartup";
    }

    /// <summary>
    /// The &amp;&amp; keeps the save data from being read until Started holds; CharacterCreated
    /// then marks that sign-in has finished.
    /// </summary>
    static bool Registered()
    {
        return Started() && Data.CharacterCreated;
    }

    [Fact]
    public void ManagerCheckLoadsTheDeviceLanguage()
    {
        GameStart.Begin(m_folder);

        // A fresh folder means a first run, so the save data's language must come from the device
        // and the English loading string must resolve from the localization table.
        Assert.True(GameStart.RunUntil(GameStart.TitleAcceptsTap, 300));
        Assert.Equal("SystemInit", Application.loadedLevelName);
        Assert.True(Data.IsFirstTimeToRun);
        Assert.Equal(NBUnity.GetPreferredLanguage(), Data.Language);
        Assert.Equal("Signing in...", SingletonComponent<NBLocalization>.Instance.Get("common_loading_loginnubee"));
    }

    // The logo splash stands beside the managers in the Startup scene and, when its time is up, loads the scene that
    // holds the manager check and the title.
    [Fact]
    public void SplashLoadsTheTitleSceneWhenItsTimeIsUp()
    {
        GameStart.Begin(m_folder);
        Assert.True(GameStart.RunUntilLevel("Startup", 100));
        SplashValladorScene splash = UnityEngine.Object.FindObjectOfType(typeof(SplashValladorScene)) as SplashValladorScene;

        // Runs two frames fewer than the splash time turned into frames; for example 3 seconds at
        // a 0.05 step gives 60, so 58 frames run. At that point no scene load may have started and
        // EntryPointScene must not exist yet.
        EngineLoop.Run((int)(splash.m_secondsTillNextScene / EngineLoop.FrameStep) - 2);
        Assert.False(SingletonComponent<GameManager>.Instance.IsLoadingScene());
        Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(EntryPointScene)));
        Assert.True(GameStart.RunUntilLevel("SystemInit", 100));
        Assert.True(GameStart.RunUntil(GameStart.TitleAcceptsTap, 300));
    }

    [Fact]
    public void MissingManagerStopsTheBoot()
    {
        GameStart.Begin(m_folder);
        GameStart.RunUntilLevel("Startup", 100);
        // Removing SoundManager right after Startup loads makes the manager check fail, so the
        // title never accepts a tap and no account reaches the server.
        UnityEngine.Object.DestroyImmediate(UnityEngine.Object.FindObjectOfType(typeof(SoundManager)));

        Assert.False(GameStart.RunUntil(GameStart.TitleAcceptsTap, 300));
        Assert.Empty(GameStart.Server.Accounts);
    }

    /// <summary>
    /// Only the first row passes: maintenance blocks the title, and the two minimum versions stand
    /// for a required update that the test expects to block as well.
    /// </summary>
    [Theory]
    [InlineData(false, "1.0.0", true)]
    [InlineData(true, "1.0.0", false)]
    [InlineData(false, "1.3.0", false)]
    [InlineData(false, "1.10.0", false)]
    public void ServerCheckLetsTheTitleAcceptATapUnlessMaintenanceOrForcedUpdate(bool p_maintenance, string p_minimumVersion, bool p_accepted)
    {
        GameStart.Begin(m_folder, new GameServerSettings { Maintenance = p_maintenance, MinimumVersion = p_minimumVersion });

        Assert.Equal(p_accepted, GameStart.RunUntil(GameStart.TitleAcceptsTap, 300));
        // Sign-in must reach the server exactly when the title accepted a tap, so in a blocked row
        // no account is created.
        Assert.Equal(p_accepted, GameStart.RunUntil(() => GameStart.Server.Accounts.Count > 0, 100));
    }

    [Fact]
    public void SignInRegistersTheAccount()
    {
        GameStart.Begin(m_folder);

        Assert.True(GameStart.RunUntil(Registered, 300));
        // Registration stores the save data's device id and the "en" language on the server
        // account keyed by the Vallador id.
        Assert.Equal(Data.DeviceId, GameStart.Server.Accounts[Data.ValladorId].DeviceId);
        Assert.Equal("en", GameStart.Server.Accounts[Data.ValladorId].Lang);
    }

    [Fact]
    public void SignInOnAnotherDeviceUpdatesTheDeviceId()
    {
        GameStart.Begin(m_folder);
        // Before any frame runs, the platform file gives id 123456789 with "new-device",
        // PlayerPrefs keep the same id with "old-device", and the server holds that id with
        // "old-device"; signing in must replace the server's device id with the new one.
        File.WriteAllLines(Path.Combine(Application.persistentDataPath, "platform_account.txt"), new string[] { "123456789", "new-device" });
        PlayerPrefs.SetString("MsData::m_valladorId", "123456789");
        PlayerPrefs.SetString("MsData::m_deviceId", "old-device");
        GameStart.Server.AddAccount("123456789", "old-device", "Slayer");

        Assert.True(GameStart.RunUntil(Registered, 300));
        Assert.Equal("new-device", GameStart.Server.Accounts["123456789"].DeviceId);
    }

    [Fact]
    public void SessionKeySignsTheGameStartRequest()
    {
        GameStart.Begin(m_folder);

        // A positive download count shows that the game start request went through, so by then the
        // session key has been set and can be compared with the account's secret key.
        Assert.True(GameStart.RunUntil(() => Started() && SingletonComponent<DLC>.Instance.FilesToDownloadCount > 0, 500));
        Assert.Equal(GameStart.Server.Accounts[Data.ValladorId].SecretKey, Services.Key);
        Assert.Equal(GameStart.Server.Settings.PatchFiles.Count, SingletonComponent<DLC>.Instance.FilesToDownloadCount);
        TitleScreenUiReceiver title = UnityEngine.Object.FindObjectOfType(typeof(TitleScreenUiReceiver)) as TitleScreenUiReceiver;
        // GameStart.Get reads a component's field by its name, here the labels of the title
        // screen.
        Assert.Equal("Vallador ID: " + Data.ValladorId, GameStart.Get<UILabel>(title, "m_valladorID").text);
        Assert.Equal("App Version: " + GLOBAL.STORE_APP_VERSION, GameStart.Get<UILabel>(title, "m_versionNumber").text);
    }

    [Fact]
    public void DataLoadingReachesTheTutorialBattle()
    {
        GameStart.Begin(m_folder);

        // Gets a larger frame budget because a first run goes through every data load before
        // reaching the battle.
        Assert.True(GameStart.RunUntilLevel("BattleView", 1000));
        Assert.True(SingletonComponent<ParameterManager>.Instance.IsDataInitialized);
        Assert.NotNull(SingletonComponent<ParameterManager>.Instance.GetParametersFor("Items"));
        Assert.Equal("Loading game data...", SingletonComponent<NBLocalization>.Instance.Get("common_loading_systeminit"));
    }
}
