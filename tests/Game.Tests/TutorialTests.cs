/*
 * Plays the tutorial chain and its scenes, the name entry and the intro movie, through the game's
 * own input. Clicks go through UICamera.Notify, taps through Input mouse state, and tutorial
 * events through Messenger. Short tests start a returning player at a chosen point by editing the
 * server account's tutorial records and PlayerPrefs before the first scene loads; the long test
 * starts a new player from the title. Follow and Listen wait for the on-screen instruction key or
 * subtitle text before acting, so steps follow the game's order. Assertions read the client save
 * (Data), the server account and TutorialProgress's bit flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandInServer;
using UnityEngine;
using Xunit;

public class TutorialTests : GameTest
{
    /// <summary>
    /// The client's save; TutorialProgress holds one bit per finished Tutorial.State, as the masks
    /// below show.
    /// </summary>
    static SaveData.MsData Data { get { return SingletonComponent<SaveData>.Instance.GameData; } }

    // A returning player who has finished the combat tutorials but not entered a name: the game opens the name entry.
    // The device's name (Aria) is the one it last sent, so the boot does not send it; the server still has Slayer.
    static Account BeginAtNameEntry(string p_folder, bool p_nameGiven)
    {
        // BeginReturningPlayer returns before the first scene, so removing name_input and setting
        // PlayerPrefs here take effect when the game reads them.
        Account account = GameStart.BeginReturningPlayer(p_folder);
        account.OtherTutorials.Remove("name_input");
        // p_nameGiven decides whether the entry counts as naming the player; with 1 the miss-out
        // button leaves without registering.
        PlayerPrefs.SetInt("MsData::m_nameGiven", p_nameGiven ? 1 : 0);
        PlayerPrefs.SetString("MsData::m_nameCharacter", "Aria");
        PlayerPrefs.SetString("MsData::m_serverfbname", "Aria");
        PlayerPrefs.SetString("MsData::m_previousLanguage", NBUnity.GetPreferredLanguage());
        // Up to 1500 steps for the boot to reach the name-entry scene.
        Assert.True(GameStart.RunUntilLevel("NameInput", 1500));
        Settle();
        return account;
    }

    // Steps until the scene load has finished (the game refuses another load and the scene has started).
    static void Settle()
    {
        // A check right after a level switch can still see the load in progress, so tests settle
        // before looking up the scene's objects.
        Assert.True(GameStart.RunUntil(() => !SingletonComponent<GameManager>.Instance.IsLoadingScene(), 300));
    }

    [Fact]
    public void MissingOutOnFacebookRegistersTheNameAndOpensTheMenu()
    {
        Account account = BeginAtNameEntry(m_folder, false);

        UICamera.Notify(GameObject.Find("BTN_MISSOUT"), "OnClick", null);

        // Missing out sends the name stored on the device and marks name_input done on the server
        // before the menu scene.
        Assert.True(GameStart.RunUntilLevel("MainMenuInit", 300));
        Assert.Equal("Aria", account.Name);
        Assert.Equal("1", account.OtherTutorials["name_input"]);
        // The save's progress is written to PlayerPrefs, so both hold the same value.
        Assert.Equal(Data.TutorialProgress, PlayerPrefs.GetInt("MsData::m_completeTutorial"));
    }

    // The Facebook button signs in the device's Facebook user, whose name and id the game registers.
    [Fact]
    public void ConnectingFacebookRegistersTheFacebookNameAndOpensTheMenu()
    {
        Account account = BeginAtNameEntry(m_folder, false);
        // The Facebook file is written after the name-entry scene is up, just before the button
        // reads it.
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

        // The last tutorial starts on the home panel once the menu is up, within 900 steps.
        Assert.True(GameStart.RunUntil(() => DungeonTutorialScaffold.CurrentTutorial() is AfterEnterNameTutorial, 900));
        Assert.IsType<HomePanel>(MainMenu.Instance.currScreen.currentPanel);
        Assert.Equal("Nice to meet you, Slayer.", DungeonTutorialScaffold.TapSubtitle());
        Assert.Equal("The monsters are waiting.", DungeonTutorialScaffold.TapSubtitle());

        Assert.True(GameStart.RunUntil(() => DungeonTutorialScaffold.CurrentTutorial() == null, 10));
        TutorialManager tutorials = SingletonComponent<TutorialManager>.Instance;
        // Once every state is complete, the tutorial manager switches itself off and the saved
        // progress equals its own.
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
        // Leaving only TUTORIAL_1 on the server makes the game resume at the treasure tutorial.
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

        // A "gacha_done" message sent before its step is ignored. RunUntil with a condition that
        // never holds is a plain wait of that many steps, and the Treasure menu stays locked
        // through it.
        Messenger.Invoke("gacha_done");
        GameStart.RunUntil(() => false, 5);
        Assert.True(bar.IsMenuLocked(MainMenu.Menu.Treasure));

        Assert.Equal("Let me show you the treasure caves.", DungeonTutorialScaffold.TapSubtitle());
        // Tapping the subtitle unlocks only the Treasure menu; Character stays locked and the
        // Gacha bit is not yet saved.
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

        // The progress bit is saved as soon as the message is sent, before any step runs.
        Assert.NotEqual(0, Data.TutorialProgress & (int)p_finished);
        // p_next names a scene, a popup text or a tutorial class; both the "scene " and "popup "
        // prefixes are 6 characters long, so Substring(6) leaves the name.
        if (p_next.StartsWith("scene "))
        {
            Assert.True(GameStart.RunUntilLevel(p_next.Substring(6), 300));
        }
        else if (p_next.StartsWith("popup "))
        {
            Assert.Equal(p_next.Substring(6), MenuScaffold.PopupText());
            // After fusion the completion popup shows and the Character menu is unlocked.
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
        // Die must report that the death retry popup showed; BTN_NO then gives up instead of
        // retrying.
        Assert.True(BattleScaffold.Die());

        BattleScaffold.Click("BTN_NO");

        NBLocalization texts = SingletonComponent<NBLocalization>.Instance;
        // The tip is picked from three localized lines, so the test accepts any of them.
        Assert.Contains(DungeonTutorialScaffold.TapSubtitle(), new string[] { texts.Get("tut_playergiveup_01"), texts.Get("tut_playergiveup_02"), texts.Get("tut_playergiveup_03") });
        Assert.True(GameStart.RunUntilLevel("MainMenuInit", 300));
        // The server's dungeon session is cleared once the game is back in the menu.
        Assert.Null(account.Session);
    }

    [Fact]
    public void NamedPlayerLeavesTheNameEntryWithoutRegistering()
    {
        Account account = BeginAtNameEntry(m_folder, true);

        UICamera.Notify(GameObject.Find("BTN_MISSOUT"), "OnClick", null);

        Assert.True(GameStart.RunUntilLevel("MainMenuInit", 300));
        // With the name given, no name_input record is made and the server keeps the name Slayer.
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

        // The trailing newline submits the field. Printable ASCII is kept as typed, while a name
        // with the accented é is cleared and a popup shows the english-only key; PopupText is null
        // when no popup shows.
        Assert.Equal(p_kept, scene.m_nameInput.text);
        Assert.Equal(p_refused ? "name_input_english_only" : null, MenuScaffold.PopupText());
    }

    [Theory]
    [InlineData(false, "NameInput")]
    [InlineData(true, "MainMenuInit")]
    public void LastCombatTutorialPlaysTheIntroMovieThenAsksForAName(bool p_nameGiven, string p_next)
    {
        BeginAtNameEntry(m_folder, false);
        // The flag is changed after the name-entry scene is up, so it is read afresh when Combat3
        // ends.
        PlayerPrefs.SetInt("MsData::m_nameGiven", p_nameGiven ? 1 : 0);

        Messenger<Tutorial.State>.Invoke("tutorial_completed", Tutorial.State.Combat3);

        Assert.True(GameStart.RunUntilLevel("IntroMovie", 300));
        // The saved progress after Combat3 is 379, the same value the full walkthrough reaches.
        Assert.Equal(379, Data.TutorialProgress);
        MobileMovieTexture movie = UnityEngine.Object.FindObjectOfType(typeof(MobileMovieTexture)) as MobileMovieTexture;
        Assert.Equal("Movies/OP.ogg", movie.Path);
        Assert.True(movie.isPlaying);
        int start = Time.frameCount;
        Assert.True(GameStart.RunUntilLevel(p_next, 900));
        // Frames counted times EngineLoop.FrameStep is the game time elapsed, which must cover the
        // movie's length: it played to the end before the next scene.
        Assert.True((Time.frameCount - start) * EngineLoop.FrameStep >= movie.length);
    }

    [Fact]
    public void TapShowsTheSkipButtonWhichEndsTheMovie()
    {
        BeginAtNameEntry(m_folder, false);
        // The movie scene is loaded directly rather than by finishing Combat3.
        SingletonComponent<GameManager>.Instance.LoadScene("IntroMovie");
        Assert.True(GameStart.RunUntilLevel("IntroMovie", 300));
        Settle();
        GameObject skip = (UnityEngine.Object.FindObjectOfType(typeof(IntroMovie)) as IntroMovie).m_SkipButton;
        Assert.False(skip.activeSelf);

        // The button is held for one step and released for one; that tap shows the skip button.
        Input.SetMouseButton(0, true);
        GameStart.RunUntil(() => false, 1);
        Input.SetMouseButton(0, false);
        GameStart.RunUntil(() => false, 1);
        Assert.True(skip.activeSelf);

        UICamera.Notify(skip, "OnClick", null);
        int start = Time.frameCount;
        Assert.True(GameStart.RunUntilLevel("NameInput", 900));
        // Skipping reaches name entry in under 5 seconds of game time, far less than playing the
        // movie through.
        Assert.True((Time.frameCount - start) * EngineLoop.FrameStep < 5f);
    }

    // The key of the tutorial's instruction on show, or null.
    static string Instruction()
    {
        InstructionBox box = UnityEngine.Object.FindObjectOfType(typeof(InstructionBox)) as InstructionBox;
        // Null when no box exists or its container is hidden; otherwise the label's localization
        // key, not its text.
        return box == null || !box.m_container.gameObject.activeInHierarchy ? null : box.m_label.GetComponent<NBUILocalize>().Key;
    }

    // The player waits for the tutorial's instruction (by its key) and the hand, then presses the button it points at.
    static void Follow(string p_instruction, Func<GameObject> p_button)
    {
        // The button is looked up only after the instruction shows, so panels opened by the
        // previous step exist. The 45-step pause lets the hand settle before the click.
        Assert.True(GameStart.RunUntil(() => Instruction() == p_instruction, 600), p_instruction);
        GameStart.RunUntil(() => false, 45);
        UICamera.Notify(p_button(), "OnClick", null);
    }

    // The player reads the subtitle's words for a second once it begins to say them, and taps it on.
    static void Listen(string p_text)
    {
        // The subtitle's private m_text is read through GameStart.Get, waiting until it holds the
        // expected words.
        Assert.True(GameStart.RunUntil(() => UnityEngine.Object.FindObjectOfType(typeof(SubtitlePopup)) is SubtitlePopup subtitle && GameStart.Get<string>(subtitle, "m_text") == p_text, 300), p_text);
        GameStart.RunUntil(() => false, 30);
        Assert.Equal(p_text, DungeonTutorialScaffold.TapSubtitle());
    }

    static bool Next<T>() where T : Tutorial
    {
        return GameStart.RunUntil(() => DungeonTutorialScaffold.CurrentTutorial() is T, 1500);
    }

    static GameObject Menu(MainMenu.Menu p_menu)
    {
        return MainMenu.Instance.bottomBar.m_buttons[(int)p_menu].gameObject;
    }

    static T Panel<T>() where T : NBUIMenuPanel
    {
        Assert.True(GameStart.RunUntil(() => MainMenu.Instance.currScreen.currentPanel is T, 300));
        return (T)MainMenu.Instance.currScreen.currentPanel;
    }

    // The character screen's menu button.
    static GameObject CharacterButton(CharacterMenuScreen.Menu p_button)
    {
        Assert.True(GameStart.RunUntil(() => MainMenu.Instance.currScreen is CharacterMenuScreen, 300));
        // The first menu panel's buttons are indexed by the CharacterMenuScreen.Menu value.
        return ((StandardMenuPanel)MainMenu.Instance.currScreen.menuPanels[0]).buttons[(int)p_button];
    }

    // The bag's first item, once the bag is ready, and its id.
    static GameObject FirstInBag(out string p_id)
    {
        Assert.True(GameStart.RunUntil(() => MainMenu.Instance.inventory.isReady, 300));
        // The first visible cell's data supplies the id through the out parameter, so later
        // assertions can find the same item on the server.
        p_id = MainMenu.Instance.inventory.grid.visibleCells[0].data.DB_ID;
        return MainMenu.Instance.inventory.grid.visibleCells[0].gameObject;
    }

    // The player taps the monster once the battle offers it.
    static void TapMonster()
    {
        Assert.True(GameStart.RunUntil(() => GameObject.Find("TapMonster") != null, 900));
        UICamera.Notify(GameObject.Find("TapMonster"), "OnClick", null);
    }

    // The chest's reveal: its item's info box is tapped once shown.
    static void TapReveal()
    {
        GachaResult reveal = null;
        // The assignment inside the condition keeps the found reveal. Its item box's collider is
        // enabled only once the reveal takes taps, and a further 60 steps pass before the tap.
        Assert.True(GameStart.RunUntil(() => (reveal = (GachaResult)UnityEngine.Object.FindObjectOfType(typeof(GachaResult))) != null && reveal.m_itemInfo.collider.enabled, 900));
        GameStart.RunUntil(() => false, 60);
        UICamera.Notify(reveal.m_itemInfo.gameObject, "OnClick", null);
    }

    // The dungeon's results screen, tapped once it takes a tap.
    static void TapResults()
    {
        DungeonCompletePanel panel = null;
        // The results panel takes a tap only once its private tap-to-continue sprite is enabled;
        // the tap goes to its TapArea child.
        Assert.True(GameStart.RunUntil(() => (panel = (DungeonCompletePanel)UnityEngine.Object.FindObjectOfType(typeof(DungeonCompletePanel))) != null && GameStart.Get<UISprite>(panel, "m_tapToContinue").enabled, 1500));
        UICamera.Notify(panel.transform.FindChild("TapArea").gameObject, "OnClick", null);
    }

    // A new player from the title plays every tutorial in the game's order by the game's own buttons and keys: the first
    // battle, the friend and epic treasures, the bag, the second battle with an ally, fusion, the third battle's power
    // move, the intro movie, the name entry and the last words on the menu. At each tutorial's end the server holds it.
    [Fact]
    public void NewPlayerIsTakenThroughEveryTutorialByTheGamesButtonsToTheNameEntryAndTheMenu()
    {
        GameStart.Begin(m_folder);
        Assert.True(Next<FirstCombatTutorial>());
        BattleScreenUI ui = SingletonComponent<BattleScreenUI>.Instance;
        Listen("A monster! Let me show you how to fight.");
        // The first subtitle's lesson: E, then Q, each held for 20 steps.
        BattleScaffold.Press(KeyCode.E, 20);
        BattleScaffold.Press(KeyCode.Q, 20);
        Listen("Well done! Now learn to stay safe from its attacks.");
        foreach (UIImageButton button in new UIImageButton[] { ui.m_dodgeButtons[0], ui.m_dodgeButtons[1], ui.m_blockButton })
        {
            // The game pauses (time scale 0) and unlocks the button it wants pressed. Each defence
            // button is tapped only then, in the order two dodges, then block.
            Assert.True(EngineLoop.RunUntil(() => !button.m_locked && Time.timeScale == 0f, 600));
            BattleScaffold.Tap(button.name);
        }
        // The power button is pressed only when it shows with its slider full at 1.
        Assert.True(EngineLoop.RunUntil(() => ui.m_superButton.gameObject.activeInHierarchy && GameStart.Get<UISlider>(ui.m_superButton, "m_slider").sliderValue == 1f, 300));
        UICamera.Notify(ui.m_superButton.gameObject, "OnClick", null);
        EngineLoop.Run(60);
        BattleScaffold.SlashUntilOver(60);
        Assert.True(EngineLoop.RunUntil(() => BattleScaffold.Battle.state == BattleManager.State.PostBattle, 900));
        BattleScaffold.Continue();
        Listen("You won your first battle!");
        // Single asserts the new player is the only account on the server.
        Account account = GameStart.Server.Accounts.Values.Single();
        TapResults();
        // The server records the first battle once its results screen is tapped.
        Assert.Equal("1", account.FinishedTutorials["TUTORIAL_1"]);

        // The friend treasure.
        Assert.True(Next<GachaTutorial>());
        Listen("Let me show you the treasure caves.");
        Follow("tut_gacha_02", () => Menu(MainMenu.Menu.Treasure));
        Listen("Open treasures here with friend points or diamonds.");
        GachaScreen gacha = (GachaScreen)MainMenu.Instance.currScreen;
        Follow("tut_gacha_04", () => ((GachaMenuPanel)gacha.menuPanels[0]).buttons[(int)GachaScreen.Choice.FRIENDSHIP]);
        TapReveal();
        Listen("Nice find! You can equip it from your bag.");
        Assert.Equal("1", account.OtherTutorials["gacha"]);

        // The epic treasure: its single draw.
        Assert.True(Next<GachaPremiumTutorial>());
        Listen("Here are some diamonds. An epic treasure costs 25 diamonds.");
        int owned = account.Inventory.Count;
        Follow("tut_gacha2_02", () => ((GachaMenuPanel)gacha.menuPanels[0]).buttons[(int)GachaScreen.Choice.PREMIUM]);
        Follow("tut_gacha2_03", () => Panel<GachaPremiumOptionsPanel>().buttons[1]);
        TapReveal();
        Listen("Epic treasures hold the best gear.");
        Assert.Equal("1", account.OtherTutorials["gacha_premium"]);
        // The single epic draw adds exactly one item to the server inventory.
        Assert.Equal(owned + 1, account.Inventory.Count);

        // The bag: an item equipped, the bag closed, the stats seen.
        Assert.True(Next<InventoryTutorial>());
        Follow("tut_inventory_02", () => Menu(MainMenu.Menu.Character));
        Follow("tut_inventory_03", () => CharacterButton(CharacterMenuScreen.Menu.BAG));
        string equipped = null;
        Follow("tut_inventory_05", () => FirstInBag(out equipped));
        Follow("tut_inventory_06", () => MainMenu.Instance.inventory.buttonOk.gameObject);
        Follow("tut_inventory_11", () => MainMenu.Instance.inventory.buttonCancel.gameObject);
        Follow("tut_inventory_07", () => CharacterButton(CharacterMenuScreen.Menu.CHARACTER));
        Follow("tut_inventory_08", () => MainMenu.Instance.m_sharedBackButton.gameObject);
        Follow("tut_inventory_09", () => Menu(MainMenu.Menu.Home));
        Assert.True(Next<SecondCombatPreTutorial>());
        Assert.Equal("1", account.OtherTutorials["equip_item"]);
        // The item picked from the bag is equipped on the server account.
        Assert.True(account.Inventory.Single(i => i.DbId == equipped).Equipped);

        // The second battle's ally.
        Listen("Allies can help you in battle.");
        Follow("tut_precombat2_02", () => Panel<HomePanel>().m_huntButton.gameObject);
        // The tutorial points at the event list's last visible cell.
        Follow("tut_precombat2_03", () => Panel<EventSelectPanel>().m_eventList.visibleCells.Last().gameObject);
        Follow("tut_precombat2_05", () => Panel<FriendSelectPanel>().m_friendListGrid.visibleCells[0].gameObject);
        // The ally is confirmed with the popup's yes button.
        Follow("tut_precombat2_06", () => MenuScaffold.Shown().transform.FindChild("BTN_YES").gameObject);
        Assert.True(Next<SecondCombatTutorial>());
        TapMonster();
        Listen("This monster is strong. Watch out!");
        Follow("tut_combat2_04", () => SingletonComponent<BattleScreenUI>.Instance.m_assistButton.gameObject);
        Assert.True(GameStart.RunUntil(() => CutsceneController.Instance.Playing, 60));
        // The ally's cutscene plays first, and the fight goes on only once battle resumes at
        // normal time scale.
        Assert.True(GameStart.RunUntil(() => BattleScaffold.Battle.state == BattleManager.State.Battle && Time.timeScale == 1f, 600));
        BattleScaffold.SlashUntilOver(80);
        Listen("Well done! Allies make hard fights easier.");
        TapResults();
        Assert.Equal("1", account.FinishedTutorials["TUTORIAL_2"]);

        // Fusion: the base item and one material.
        Assert.True(Next<FusionTutorial>());
        Listen("Fusion makes your gear stronger.");
        Follow("tut_fusion_02", () => Panel<HomePanel>().m_upgradeButton.gameObject);
        FusionPanel fusion = null;
        // The assignment keeps the fusion panel for the material cell and the fuse button clicked
        // later.
        Follow("tut_fusion_04", () => (fusion = Panel<FusionPanel>()).baseCell.gameObject);
        string fused = null;
        Follow("tut_fusion_06", () => FirstInBag(out fused));
        Follow("tut_fusion_07", () => MainMenu.Instance.inventory.buttonOk.gameObject);
        Follow("tut_fusion_08", () => fusion.itemCells[0].gameObject);
        string material = null;
        Follow("tut_fusion_10", () => FirstInBag(out material));
        Follow("tut_fusion_11", () => MainMenu.Instance.inventory.buttonOk.gameObject);
        Follow("tut_fusion_12", () => fusion.buttonAction.gameObject);
        FusionLevelup levelup = MenuScaffold.Shown(UIPopupController.PopupName.FUSION_LEVELUP).GetComponent<FusionLevelup>();
        // The level-up popup is closed only once its item box takes taps.
        Assert.True(GameStart.RunUntil(() => levelup.m_itemInfo.collider.enabled, 300));
        MenuScaffold.Press("BTN_OK");
        Listen("Your item got stronger!");
        Follow("tut_fusion_16", () => Menu(MainMenu.Menu.Home));
        // Going home after fusion shows an OK popup that is answered here.
        Assert.True(MenuScaffold.Answer(UIPopupController.PopupName.OK_POPUP, "BTN_OK"));
        Assert.Equal("1", account.OtherTutorials["fusion"]);
        Assert.DoesNotContain(account.Inventory, i => i.DbId == material);
        // The material is gone from the server inventory and the base item picked first has gained
        // fusion XP.
        Assert.True(account.Inventory.Single(i => i.DbId == fused).FusionXp > 0);

        // The third battle, entered from its event straight away (the server has no ally to offer): a power move, the
        // fight, and the intro movie.
        MenuScaffold.Click(Panel<EventSelectPanel>().m_eventList.visibleCells.Last());
        // The monster is tapped before the third tutorial starts; the test then waits for that
        // tutorial.
        TapMonster();
        Assert.True(Next<ThirdCombatTutorial>());
        Listen("Slash in patterns to use power moves.");
        // The hint pulses the block button: block, block, slash up.
        Assert.True(GameStart.RunUntil(() => UnityEngine.Object.FindObjectOfType(typeof(TutorialPowerMoveHint)) != null, 30));
        GameStart.RunUntil(() => false, 30);
        // Its "Block!" text rises for 3 s before it goes.
        Assert.Contains(UnityEngine.Object.FindObjectsOfType(typeof(UILabel)), l => ((UILabel)l).text == "Block!");
        // Block, block, then X held for 20 steps as the slash up, as the hint asks.
        BattleScaffold.Tap("Block");
        BattleScaffold.Tap("Block");
        BattleScaffold.Press(KeyCode.X, 20);
        Listen("Try a power move now!");
        BattleScaffold.SlashUntilOver(80);
        Assert.True(GameStart.RunUntilLevel("IntroMovie", 300));
        Assert.Equal(379, Data.TutorialProgress);

        // The movie's skip button, then the name entry's.
        Settle();
        // The same one-step tap as the skip-button test shows the movie's skip button.
        Input.SetMouseButton(0, true);
        GameStart.RunUntil(() => false, 1);
        Input.SetMouseButton(0, false);
        GameStart.RunUntil(() => false, 1);
        UICamera.Notify((UnityEngine.Object.FindObjectOfType(typeof(IntroMovie)) as IntroMovie).m_SkipButton, "OnClick", null);
        Assert.True(GameStart.RunUntilLevel("NameInput", 900));
        Settle();
        NameInputScene scene = UnityEngine.Object.FindObjectOfType(typeof(NameInputScene)) as NameInputScene;
        // The typed name is submitted with a newline, then miss-out registers it: the server name
        // equals the save's CharacterName.
        UICamera.Notify(scene.m_nameInput.gameObject, "OnInput", "Aria\n");
        UICamera.Notify(GameObject.Find("BTN_MISSOUT"), "OnClick", null);
        Assert.True(GameStart.RunUntilLevel("MainMenuInit", 300));
        Assert.Equal(new string[] { Data.CharacterName, "1" }, new string[] { account.Name, account.OtherTutorials["name_input"] });

        // The last tutorial's words on the home screen; then the menu is the player's.
        Assert.True(Next<AfterEnterNameTutorial>());
        Listen("Nice to meet you, Slayer.");
        Listen("The monsters are waiting.");
        Assert.True(GameStart.RunUntil(() => DungeonTutorialScaffold.CurrentTutorial() == null, 10));
        TutorialManager tutorials = SingletonComponent<TutorialManager>.Instance;
        Assert.True(tutorials.IsCompleted(Tutorial.State.All) && !tutorials.enabled);
        Assert.IsType<HomePanel>(MainMenu.Instance.currScreen.currentPanel);
        // No bottom-bar menu is locked once every tutorial is done.
        Assert.DoesNotContain(true, Enumerable.Range(0, MainMenu.Instance.bottomBar.m_buttons.Length).Select(i => MainMenu.Instance.bottomBar.IsMenuLocked((MainMenu.Menu)i)));
    }
}
