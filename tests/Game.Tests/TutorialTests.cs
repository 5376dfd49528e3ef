using System.Collections.Generic;
using System.IO;
using StandInServer;
using UnityEngine;
using Xunit;

public class TutorialTests : GameTest
{
    static SaveData.MsData Data { get { return SingletonComponent<SaveData>.Instance.GameData; } }

    // A returning player who has finished the combat tutorials but not entered a name: the game opens the name entry.
    // The device's name (Aria) is the one it last sent, so the boot does not send it; the server still has Slayer.
    static Account BeginAtNameEntry(string p_folder, bool p_nameGiven)
    {
        Account account = GameStart.BeginReturningPlayer(p_folder);
        account.OtherTutorials.Remove("name_input");
        PlayerPrefs.SetInt("MsData::m_nameGiven", p_nameGiven ? 1 : 0);
        PlayerPrefs.SetString("MsData::m_nameCharacter", "Aria");
        PlayerPrefs.SetString("MsData::m_serverfbname", "Aria");
        PlayerPrefs.SetString("MsData::m_previousLanguage", NBUnity.GetPreferredLanguage());
        Assert.True(GameStart.RunUntilLevel("NameInput", 1500));
        Settle();
        return account;
    }

    // Steps until the scene load has finished (the game refuses another load and the scene has started).
    static void Settle()
    {
        Assert.True(GameStart.RunUntil(() => !SingletonComponent<GameManager>.Instance.IsLoadingScene(), 300));
    }

    [Fact]
    public void MissingOutOnFacebookRegistersTheNameAndOpensTheMenu()
    {
        Account account = BeginAtNameEntry(m_folder, false);

        UICamera.Notify(GameObject.Find("BTN_MISSOUT"), "OnClick", null);

        Assert.True(GameStart.RunUntilLevel("MainMenuInit", 300));
        Assert.Equal("Aria", account.Name);
        Assert.Equal("1", account.OtherTutorials["name_input"]);
        Assert.Equal(Data.TutorialProgress, PlayerPrefs.GetInt("MsData::m_completeTutorial"));
    }

    // The Facebook button signs in the device's Facebook user, whose name and id the game registers.
    [Fact]
    public void ConnectingFacebookRegistersTheFacebookNameAndOpensTheMenu()
    {
        Account account = BeginAtNameEntry(m_folder, false);
        File.WriteAllLines(Path.Combine(Application.persistentDataPath, "facebook_account.txt"), new string[] { "2000001", "Ann Lee", "" });

        UICamera.Notify(GameObject.Find("BTN_FACEBOOK"), "OnClick", null);

        Assert.True(GameStart.RunUntilLevel("MainMenuInit", 300));
        Assert.Equal(new string[] { "Ann L.", "2000001", "1" }, new string[] { account.Name, account.FacebookId, account.OtherTutorials["name_input"] });
        Assert.Equal("2000001", Data.FBID);
    }

    [Fact]
    public void LastTutorialTalksOnTheHomeScreenAfterNameEntryAndIsSaved()
    {
        Account account = BeginAtNameEntry(m_folder, false);
        UICamera.Notify(GameObject.Find("BTN_MISSOUT"), "OnClick", null);

        Assert.True(GameStart.RunUntil(() => DungeonTutorialScaffold.CurrentTutorial() is AfterEnterNameTutorial, 900));
        Assert.IsType<HomePanel>(MainMenu.Instance.currScreen.currentPanel);
        Assert.Equal("Nice to meet you, Slayer.", DungeonTutorialScaffold.TapSubtitle());
        Assert.Equal("The monsters are waiting.", DungeonTutorialScaffold.TapSubtitle());

        Assert.True(GameStart.RunUntil(() => DungeonTutorialScaffold.CurrentTutorial() == null, 10));
        TutorialManager tutorials = SingletonComponent<TutorialManager>.Instance;
        Assert.False(tutorials.enabled);
        Assert.True(tutorials.IsCompleted(Tutorial.State.All));
        Assert.Equal((int)tutorials.progress, Data.TutorialProgress);
        Assert.Equal("1", account.OtherTutorials["name_input"]);
    }

    // A player back after winning only the first tutorial battle: the server has recorded no other tutorial, and the
    // game goes on from the first battle's progress.
    static Account BeginAtTreasureTutorial(string p_folder)
    {
        Account account = GameStart.BeginReturningPlayer(p_folder);
        account.FinishedTutorials.Remove("TUTORIAL_2");
        account.FinishedTutorials.Remove("TUTORIAL_3");
        account.OtherTutorials.Clear();
        Assert.True(GameStart.RunUntil(() => DungeonTutorialScaffold.CurrentTutorial() is GachaTutorial, 900));
        return account;
    }

    [Fact]
    public void TreasureTutorialStepWaitsForItsOwnAction()
    {
        BeginAtTreasureTutorial(m_folder);
        BottomBar bar = MainMenu.Instance.bottomBar;
        Assert.True(bar.IsMenuLocked(MainMenu.Menu.Treasure));

        Messenger.Invoke("gacha_done");
        GameStart.RunUntil(() => false, 5);
        Assert.True(bar.IsMenuLocked(MainMenu.Menu.Treasure));

        Assert.Equal("Let me show you the treasure caves.", DungeonTutorialScaffold.TapSubtitle());
        Assert.False(bar.IsMenuLocked(MainMenu.Menu.Treasure));
        Assert.True(bar.IsMenuLocked(MainMenu.Menu.Character));
        Assert.Equal("Tap Treasure.", (UnityEngine.Object.FindObjectOfType(typeof(InstructionBox)) as InstructionBox).text);
        Assert.False(SingletonComponent<TutorialManager>.Instance.IsCompleted(Tutorial.State.Gacha));
        Assert.Equal(0, Data.TutorialProgress & (int)Tutorial.State.Gacha);
    }

    [Theory]
    [InlineData(Tutorial.State.Gacha, "GachaPremiumTutorial")]
    [InlineData(Tutorial.State.Gacha2, "InventoryTutorial")]
    [InlineData(Tutorial.State.Inventory, "SecondCombatPreTutorial")]
    [InlineData(Tutorial.State.Combat1, "scene MainMenuInit")]
    [InlineData(Tutorial.State.Combat2, "scene MainMenuInit")]
    [InlineData(Tutorial.State.Fusion, "popup tutorial_completed")]
    public void FinishedTutorialSavesProgressAndLeadsToTheNextStep(Tutorial.State p_finished, string p_next)
    {
        BeginAtTreasureTutorial(m_folder);

        Messenger<Tutorial.State>.Invoke("tutorial_completed", p_finished);

        Assert.NotEqual(0, Data.TutorialProgress & (int)p_finished);
        if (p_next.StartsWith("scene "))
        {
            Assert.True(GameStart.RunUntilLevel(p_next.Substring(6), 300));
        }
        else if (p_next.StartsWith("popup "))
        {
            Assert.Equal(p_next.Substring(6), MenuScaffold.PopupText());
            Assert.False(MainMenu.Instance.bottomBar.IsMenuLocked(MainMenu.Menu.Character));
        }
        else
        {
            Assert.True(GameStart.RunUntil(() => DungeonTutorialScaffold.CurrentTutorial() != null && DungeonTutorialScaffold.CurrentTutorial().GetType().Name == p_next, 10));
        }
    }

    // Giving up in the death retry popup: Ocha's give-up tip (one of the Subtitle table's PlayerGiveup rows) shows, and
    // closing it leaves the battle; the dungeon session ends on the server and the game goes back to the menu.
    [Fact]
    public void GivingUpShowsOchasTipAndClosingItLeavesTheBattle()
    {
        Account account = BattleScaffold.EnterDungeon(m_folder, "DUNGEON_1_1");
        BattleScaffold.Engage();
        Assert.True(BattleScaffold.Die());

        BattleScaffold.Click("BTN_NO");

        NBLocalization texts = SingletonComponent<NBLocalization>.Instance;
        Assert.Contains(DungeonTutorialScaffold.TapSubtitle(), new string[] { texts.Get("tut_playergiveup_01"), texts.Get("tut_playergiveup_02"), texts.Get("tut_playergiveup_03") });
        Assert.True(GameStart.RunUntilLevel("MainMenuInit", 300));
        Assert.Null(account.Session);
    }

    // DUNGEON_1_2 ends with the bull boss: its intro cut-scene plays its shot before the fight, as the wolf boss's does.
    [Fact]
    public void BullBossIntroCutscenePlaysBeforeItsFight()
    {
        BattleScaffold.EnterDungeon(m_folder, "DUNGEON_1_2", p_account => p_account.Dungeons["DUNGEON_1_2"] = new DungeonProgress());
        for (int i = 0; i < 2; i++)
        {
            BattleScaffold.WinBattle();
            EngineLoop.RunUntil(() => BattleScaffold.Battle.state == BattleManager.State.Intro, 900);
        }
        CutsceneController cutscenes = SingletonComponent<CutsceneController>.Instance;
        Assert.True(EngineLoop.RunUntil(() => cutscenes.Playing && cutscenes.CurrentPlayingType == CutsceneController.CutsceneType.INTRO_BULL, 900));

        EngineLoop.Run(60);
        Assert.True(cutscenes.Playing);
        Assert.NotNull(cutscenes.GetComponentInChildren<CutscenePlayer>());
        Assert.True(EngineLoop.RunUntil(() => !cutscenes.Playing, 120));
    }

    [Fact]
    public void NamedPlayerLeavesTheNameEntryWithoutRegistering()
    {
        Account account = BeginAtNameEntry(m_folder, true);

        UICamera.Notify(GameObject.Find("BTN_MISSOUT"), "OnClick", null);

        Assert.True(GameStart.RunUntilLevel("MainMenuInit", 300));
        Assert.False(account.OtherTutorials.ContainsKey("name_input"));
        Assert.Equal("Slayer", account.Name);
    }

    [Theory]
    [InlineData("Slayer 42!", "Slayer 42!", false)]
    [InlineData("Sl\u00e9yer", "", true)]
    public void NameFieldKeepsPrintableTextAndRefusesOtherCharacters(string p_typed, string p_kept, bool p_refused)
    {
        BeginAtNameEntry(m_folder, false);
        NameInputScene scene = UnityEngine.Object.FindObjectOfType(typeof(NameInputScene)) as NameInputScene;

        // The player types the name into the field and submits it.
        UICamera.Notify(scene.m_nameInput.gameObject, "OnInput", p_typed + "\n");

        Assert.Equal(p_kept, scene.m_nameInput.text);
        Assert.Equal(p_refused ? "name_input_english_only" : null, MenuScaffold.PopupText());
    }

    [Theory]
    [InlineData(false, "NameInput")]
    [InlineData(true, "MainMenuInit")]
    public void LastCombatTutorialPlaysTheIntroMovieThenAsksForAName(bool p_nameGiven, string p_next)
    {
        BeginAtNameEntry(m_folder, false);
        PlayerPrefs.SetInt("MsData::m_nameGiven", p_nameGiven ? 1 : 0);

        Messenger<Tutorial.State>.Invoke("tutorial_completed", Tutorial.State.Combat3);

        Assert.True(GameStart.RunUntilLevel("IntroMovie", 300));
        Assert.Equal(379, Data.TutorialProgress);
        MobileMovieTexture movie = UnityEngine.Object.FindObjectOfType(typeof(MobileMovieTexture)) as MobileMovieTexture;
        Assert.Equal("Movies/OP.ogg", movie.Path);
        Assert.True(movie.isPlaying);
        int start = Time.frameCount;
        Assert.True(GameStart.RunUntilLevel(p_next, 900));
        Assert.True((Time.frameCount - start) * EngineLoop.FrameStep >= movie.length);
    }

    [Fact]
    public void TapShowsTheSkipButtonWhichEndsTheMovie()
    {
        BeginAtNameEntry(m_folder, false);
        SingletonComponent<GameManager>.Instance.LoadScene("IntroMovie");
        Assert.True(GameStart.RunUntilLevel("IntroMovie", 300));
        Settle();
        GameObject skip = (UnityEngine.Object.FindObjectOfType(typeof(IntroMovie)) as IntroMovie).m_SkipButton;
        Assert.False(skip.activeSelf);

        Input.SetMouseButton(0, true);
        GameStart.RunUntil(() => false, 1);
        Input.SetMouseButton(0, false);
        GameStart.RunUntil(() => false, 1);
        Assert.True(skip.activeSelf);

        UICamera.Notify(skip, "OnClick", null);
        int start = Time.frameCount;
        Assert.True(GameStart.RunUntilLevel("NameInput", 900));
        Assert.True((Time.frameCount - start) * EngineLoop.FrameStep < 5f);
    }
}
