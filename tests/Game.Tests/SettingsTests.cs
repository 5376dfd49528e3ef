/*
 * Exercises the settings page reached from the options screen, the options links and their
 * achievements, and the back key at home, in inner panels and in the bag. It also covers a full
 * restart, and the back key on the title screen under its different notices. Settings the page
 * saves to PlayerPrefs are checked again in a second start built by SettingsScaffold.NextStart,
 * which ends the run and copies the data folder. The back key is held down for exactly one frame
 * by SettingsScaffold.PressBack.
 */
using System.Collections.Generic;
using StandInServer;
using UnityEngine;
using Xunit;

public class SettingsTests : GameTest
{
    static SoundManager Sound { get { return SingletonComponent<SoundManager>.Instance; } }

    // The player goes to the options screen through the bottom bar and taps its settings button.
    static BattlePauseSettingsPage OpenSettings()
    {
        Assert.True(MenuScaffold.Open(MainMenu.Menu.Options));
        Assert.Equal("Vallador ID: 100000001", ((OptionMenuScreen)MainMenu.Instance.currScreen).m_valladorIdButton.text);
        UICamera.Notify(MainMenu.Instance.currScreen.transform.Find("HomePanel/OnSettingsButtonClick").gameObject, "OnClick", null);
        Assert.True(GameStart.RunUntil(() => UnityEngine.Object.FindObjectOfType(typeof(BattlePauseSettingsPage)) != null, 30));
        // One more frame lets the page set its sliders and labels before it is returned.
        EngineLoop.Step();
        return (BattlePauseSettingsPage)UnityEngine.Object.FindObjectOfType(typeof(BattlePauseSettingsPage));
    }

    /// <summary>
    /// Finds the child by its path under the page and returns its slider.
    /// </summary>
    static UISlider Slider(Component p_page, string p_name)
    {
        return p_page.transform.Find(p_name).GetComponent<UISlider>();
    }

    /// <summary>
    /// Reads the text of the button's "Label" child.
    /// </summary>
    static string Text(Component p_page, string p_button)
    {
        return p_page.transform.Find(p_button + "/Label").GetComponent<UILabel>().text;
    }

    static void Click(Component p_page, string p_button)
    {
        UICamera.Notify(p_page.transform.Find(p_button).gameObject, "OnClick", null);
    }

    [Fact]
    public void SettingsKeepVolumeMuteAndVibrateForTheNextStart()
    {
        MenuScaffold.Boot(m_folder);
        BattlePauseSettingsPage page = OpenSettings();
        // These are the defaults: music at 0.5, sound on, vibration off.
        Assert.Equal(0.5f, Slider(page, "MusicSlider").sliderValue);
        Assert.Equal("Sound: On", Text(page, "MuteButton"));
        Assert.Equal("Vibration: Off", Text(page, "VibrateButton"));

        // Setting a slider's value moves the sound manager's volume at once, without any frame
        // running.
        Slider(page, "MusicSlider").sliderValue = 0.8f;
        Slider(page, "SfxSlider").sliderValue = 0.3f;
        Assert.Equal(0.8f, Sound.MusicVolume);
        Assert.Equal(0.3f, Sound.SfxVolume);
        Click(page, "MuteButton");
        Click(page, "VibrateButton");
        Assert.Equal("Sound: Off", Text(page, "MuteButton"));
        Assert.Equal("Vibration: On", Text(page, "VibrateButton"));
        // Muting drops the music volume to 0, while the slider keeps 0.8 for later.
        Assert.Equal(0f, Sound.MusicVolume);
        // The confirm button belongs to the popup around the page, so it is looked up on the
        // parent.
        Click(page.transform.parent, "BTN_YES");

        Assert.True(GameStart.RunUntil(() => UnityEngine.Object.FindObjectOfType(typeof(BattlePausePopup)) == null, 30));
        // The values reach PlayerPrefs once the popup is confirmed and closed.
        Assert.Equal(1, PlayerPrefs.GetInt("MS:IsMute"));
        Assert.Equal(0.8f, PlayerPrefs.GetFloat("MS:MusicVolume"));
        Assert.Equal(0.3f, PlayerPrefs.GetFloat("MS:SfxVolume"));

        // The second start runs on a copy of the data folder. Mute and vibration come back, so the
        // music volume is 0 while the slider shows the saved 0.8.
        MenuScaffold.Boot(SettingsScaffold.NextStart(m_folder));
        Assert.True(Sound.IsMute);
        Assert.Equal(0f, Sound.MusicVolume);
        Assert.True(SingletonComponent<SaveData>.Instance.GameData.NeedVibrate);
        page = OpenSettings();
        Assert.Equal(0.8f, Slider(page, "MusicSlider").sliderValue);
        Assert.Equal("Sound: Off", Text(page, "MuteButton"));
        Assert.Equal("Vibration: On", Text(page, "VibrateButton"));
    }

    [Fact]
    public void MutedSlidersLeaveTheVolumeAtZeroAndUnmutingTakesItFromTheSliders()
    {
        MenuScaffold.Boot(m_folder);
        BattlePauseSettingsPage page = OpenSettings();

        Click(page, "MuteButton");
        // While muted, moving a slider leaves both volumes at 0, and the slider's collider is
        // disabled against taps.
        Slider(page, "MusicSlider").sliderValue = 0.9f;
        Assert.Equal(0f, Sound.MusicVolume);
        Assert.Equal(0f, Sound.SfxVolume);
        Assert.False(Slider(page, "MusicSlider").collider.enabled);

        Click(page, "MuteButton");
        // Unmuting takes the volumes from the sliders: music from the 0.9 set while muted, sfx
        // from the untouched 0.5.
        Assert.Equal(0.9f, Sound.MusicVolume);
        Assert.Equal(0.5f, Sound.SfxVolume);
        Assert.True(Slider(page, "MusicSlider").collider.enabled);
    }

    // Each link opens its page and achieves its like-us or rate-us achievement, which counts as claimed at once.
    [Theory]
    [InlineData("OnFacebookButtonClick", false, "achievement_system_1")]
    [InlineData("OnCreditsButtonClick", true, "achievement_system_2")]
    public void OptionsLinksOpenTheirPages(string p_button, bool p_store, string p_achievement)
    {
        Account player = MenuScaffold.Boot(m_folder);
        Assert.True(MenuScaffold.Open(MainMenu.Menu.Options));

        UICamera.Notify(MainMenu.Instance.currScreen.transform.Find("HomePanel/" + p_button).gameObject, "OnClick", null);

        // Opening a link does not wait for any frame; the URL and the saved flag are set in the
        // same click.
        Assert.Equal(p_store ? GLOBAL.APP_STORE_LINK : "https://social.example/pages/game-page", EngineLoop.LastOpenedURL);
        Assert.Equal(!p_store, SingletonComponent<SaveData>.Instance.GameData.FbLikedUs);
        Assert.Equal(p_store, SingletonComponent<SaveData>.Instance.GameData.AppStoreRateUs);
        AchievementManager.AchievementItem achievement = SingletonComponent<AchievementManager>.Instance.GetAchievement(p_achievement);
        Assert.True(GameStart.RunUntil(() => achievement.Achieved, 100));
        // No claim step is needed, because the achievement is already claimed by the time it is
        // achieved.
        Assert.True(achievement.Claimed);
        Assert.Equal(1, player.AchievementProgress[p_achievement]);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void BackKeyAtHomeAsksToExitAndOnlyTheQuitButtonQuits(bool p_quit)
    {
        MenuScaffold.Boot(m_folder);

        SettingsScaffold.PressBack();

        Assert.True(GameStart.RunUntil(() => MenuScaffold.Shown() != null, 30));
        Assert.Equal("common_prompt_quit", MenuScaffold.Shown().transform.FindChild("DESC_TXT").GetComponent<NBUILocalize>().Key);
        // While the quit prompt is up, the time scale of 0 pauses the game.
        Assert.Equal(0f, Time.timeScale);
        if (p_quit)
        {
            // In this prompt BTN_NO is the button that quits.
            MenuScaffold.Press("BTN_NO");
        }
        else
        {
            // A second back press closes the prompt without quitting and sets the time scale back
            // to 1.
            SettingsScaffold.PressBack();
        }
        Assert.Equal(p_quit, EngineLoop.QuitRequested);
        Assert.Equal(p_quit ? 0f : 1f, Time.timeScale);
        Assert.Null(MenuScaffold.Shown());
    }

    // In a screen's inner panel the back key presses the back button shown there: one panel back, on the same screen.
    [Fact]
    public void BackKeyInAnInnerPanelGoesOnePanelBack()
    {
        MenuScaffold.Boot(m_folder);
        Assert.True(MenuScaffold.Open(MainMenu.Menu.Character));
        NBUIMenuScreen screen = MainMenu.Instance.currScreen;
        MenuScaffold.Click(((StandardMenuPanel)screen.menuPanels[0]).buttons[(int)CharacterMenuScreen.Menu.FUSION]);
        // Waits until the shared back button is shown as well, because the back key presses that
        // button.
        Assert.True(GameStart.RunUntil(() => screen.currentPanel is FusionPanel && MainMenu.Instance.m_sharedBackButton.gameObject.activeSelf, 30));

        SettingsScaffold.PressBack();

        Assert.True(GameStart.RunUntil(() => screen.currentPanel is StandardMenuPanel, 30));
        // Ten more frames check that the back key did not also leave the screen.
        GameStart.RunUntil(() => false, 10);
        Assert.Same(screen, MainMenu.Instance.currScreen);
    }

    // With the shared bag open on a weapon slot, the back key is the bag's cancel: the bag closes on the same panel and
    // the weapon chosen is saved on the server.
    [Fact]
    public void BackKeyInTheBagCancelsItAndSavesTheEquipment()
    {
        Item sword = null;
        // The lambda keeps the server's Item, so the test can later match the bag cell by its DbId
        // and read whether it is equipped.
        MenuScaffold.Boot(m_folder, p_account => sword = GameStart.Server.AddItem(p_account, "WEAPON_SWORD_GHOUL", 1));
        Assert.True(MenuScaffold.Open(MainMenu.Menu.Character));
        MenuScaffold.Click(((StandardMenuPanel)MainMenu.Instance.currScreen.menuPanels[0]).buttons[(int)CharacterMenuScreen.Menu.CHARACTER]);
        CharacterInfoPanel info = MainMenu.Instance.m_sharedCharacterInfoPanel;
        // A non-empty damage label means the info panel has loaded the character.
        Assert.True(GameStart.RunUntil(() => info.m_damageValue.text != string.Empty, 100));
        MenuScaffold.Click(GameStart.Get<Dictionary<string, InventoryCell>>(info, "m_equipCells")[Equipment.Weapon]);
        InventoryPanel bag = MainMenu.Instance.inventory;
        Assert.True(GameStart.RunUntil(() => bag.isReady, 300));
        MenuScaffold.Click(bag.grid.cells.Find(c => c.data.DB_ID == sword.DbId));
        MenuScaffold.Click(bag.buttonOk);

        SettingsScaffold.PressBack();

        // The bag is hidden in the same frame as the back key, while the equipment save on the
        // server takes up to 30 frames.
        Assert.False(bag.show);
        Assert.True(GameStart.RunUntil(() => sword.Equipped, 30));
        Assert.Same(info, MainMenu.Instance.currScreen.currentPanel);
    }

    [Fact]
    public void RestartDestroysTheKeptObjectsAndLoadsTheStartSceneAgain()
    {
        GameStart.Begin(m_folder);
        // A fresh start goes to the BattleView scene, and the test waits there until no scene is
        // still loading.
        Assert.True(GameStart.RunUntilLevel("BattleView", 1000));
        Assert.True(GameStart.RunUntil(() => !SingletonComponent<GameManager>.Instance.IsLoadingScene(), 10));
        GameObject core = GameObject.Find("Core");
        GameObject popupRoot = UIPopupController.Instance.gameObject;
        GameObject game = SingletonComponent<GameManager>.Instance.gameObject;

        SingletonComponent<GameManager>.Instance.RestartApplication();
        EngineLoop.Step();
        // One frame after the restart the Core object is destroyed, but the GameManager still
        // exists.
        Assert.True(core == null);
        Assert.True(game != null);

        Assert.True(GameStart.RunUntilLevel("Startup", 100));
        EngineLoop.Step();
        // Once Startup is loaded, the kept GameManager and popup root are gone, and exactly one of
        // each such object exists.
        Assert.True(game == null && popupRoot == null);
        Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(GameManager)));
        Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(UIPopupController)));
        Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(SaveData)));
        Assert.True(GameStart.RunUntilLevel("BattleView", 1000));
        // The second start reuses the server account instead of creating another one.
        Assert.Single(GameStart.Server.Accounts);
    }

    [Theory]
    [InlineData(true, "1.0.0", true, false)]
    [InlineData(false, "1.3.0", true, true)]
    [InlineData(false, "1.0.0", false, false)]
    public void BackKeyOnTheTitleClosesItsNoticeAndNothingElse(bool p_maintenance, string p_minimumVersion, bool p_quit, bool p_store)
    {
        GameStart.Begin(m_folder, new GameServerSettings { Maintenance = p_maintenance, MinimumVersion = p_minimumVersion });
        Assert.True(GameStart.RunUntilLevel("Startup", 100));
        // Waits for either a notice popup or the title becoming ready for a tap.
        Assert.True(GameStart.RunUntil(() => MenuScaffold.Shown() != null || GameStart.TitleAcceptsTap(), 300));
        Assert.False(EngineLoop.QuitRequested);

        SettingsScaffold.PressBack();

        Assert.Equal(p_quit, EngineLoop.QuitRequested);
        Assert.Equal(p_store ? GLOBAL.APP_STORE_LINK : null, EngineLoop.LastOpenedURL);
        // In every case no popup remains after the back press.
        Assert.Null(MenuScaffold.Shown());
    }
}
