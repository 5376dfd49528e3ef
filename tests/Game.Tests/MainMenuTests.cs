/*
 * Checks the main menu a returning player reaches: the top bar filled from the server account, the
 * popups shown on entering home, and screen switching from the bottom bar. Switching is blocked
 * while the bag holds more items than it has slots. It also covers the return from a battle scene,
 * which reaches home only once the first combat is done, and the profile popup. The MenuScaffold
 * helpers are imported statically, so Boot, Home, Open, Click, Shown, Press and PopupText are
 * called unqualified.
 */
using System.Linq;
using StandInServer;
using UnityEngine;
using Xunit;
using static MenuScaffold;

public class MainMenuTests : GameTest
{
    [Fact]
    public void ReturningPlayerReachesTheHomeScreenWithTheTopBarFromPlayerData()
    {
        Account account = GameStart.BeginReturningPlayer(m_folder);
        // The account is changed after the start but before any frame runs, so the game loads
        // these values.
        account.Character.Level = 3;
        account.Character.Exp = 300;
        account.Character.MaxStamina = 12;
        account.Character.Stamina = 7;
        account.Character.InGame = 1234;
        account.Character.Premium = 56;

        Assert.True(Home());
        // The condition is never true, so this simply runs 10 frames to let the top bar refresh.
        GameStart.RunUntil(() => false, 10);

        TopBar top = MainMenu.Instance.topBar;
        PlayerData player = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        Assert.Equal("Slayer (LVL 3)", top.labelPlayerName.text);
        Assert.Equal("7/12", top.labelStamina.text);
        Assert.Equal("1234", top.labelIGC.text);
        Assert.Equal("56", top.labelPC.text);
        // The timer label accepts any value from 04:00 to 05:59, so seconds passing during the run
        // do not fail the check.
        Assert.Matches("^0[45]:[0-5][0-9]$", top.labelTimer.text);
        Assert.Equal(1234, player.m_userData.inGameCurrency);
        // The percentage is rounded down. With a TargetXp of 1000, for example, 300 XP shows as
        // "30%".
        Assert.Equal(Mathf.FloorToInt(300f / player.TargetXp * 100f) + "%", top.labelXPPercentage.text);
    }

    // Friends took the player along as their ally since the last start: the home screen first tells how many and the
    // friend points that earned, then shows the day's promotion.
    [Fact]
    public void HomeScreenTellsOfTheHuntsFriendsTookThePlayerAlongOn()
    {
        // Passing true keeps the promotion open, so the order of the two popups can be checked.
        Boot(m_folder, p_account => { p_account.BattleHelped = 2; p_account.BattleHelpedReward = 20; }, true);

        BattleHelpPopup popup = Shown(UIPopupController.PopupName.BATTLE_HELP_POPUP).GetComponent<BattleHelpPopup>();
        Assert.Equal("[00FF00]2[-] players hunted with you as their ally.", GameStart.Get<UILabel>(popup, "m_userNumDesc").text);
        Assert.Equal("20 friend points", GameStart.Get<UILabel>(popup, "m_socialPointsDesc").text);
        Press("BTN_OK");
        Assert.NotNull(Shown(UIPopupController.PopupName.PROMOTION_POPUP));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void BottomBarSwitchesTheScreenUnlessTheBagIsOverfull(bool p_overfull)
    {
        Account account = GameStart.BeginReturningPlayer(m_folder);
        GameStart.Server.AddItem(account, "WEAPON_SWORD_GHOUL", 1);
        GameStart.Server.AddItem(account, "ESSENCE_FIRE", 1);
        // With two items and 1 slot the bag is overfull, and the menu then starts on the character
        // screen rather than home.
        account.Character.MaxInventorySlots = p_overfull ? 1 : 30;
        Assert.True(GameStart.RunUntil(() => MainMenu.Instance != null && MainMenu.Instance.currScreen != null, 600));
        Assert.Equal(p_overfull, MainMenu.Instance.currScreen is CharacterMenuScreen);

        Assert.True(Open(MainMenu.Menu.Character));
        Assert.IsType<CharacterMenuScreen>(MainMenu.Instance.currScreen);
        Assert.Equal(SingletonComponent<NBLocalization>.Instance.Get("character_header"), GameStart.Get<UILabel>(MainMenu.Instance, "m_headerLabel").text);
        // The home screen's objects are gone once another screen is open.
        Assert.Null(GameObject.Find("HomeRoot"));

        // While the bag is overfull the home button does nothing, so the character screen and its
        // objects stay.
        Assert.Equal(!p_overfull, Open(MainMenu.Menu.Home));
        Assert.Equal(!p_overfull, MainMenu.Instance.currScreen is HomeMenuScreen);
        Assert.Equal(!p_overfull, GameObject.Find("CharacterRoot") == null);
    }

    [Fact]
    public void TappingTheCurrentScreenButtonTakesItBackToItsFirstPanel()
    {
        GameStart.BeginReturningPlayer(m_folder);
        Assert.True(Home());
        Assert.True(Open(MainMenu.Menu.Character));
        CharacterMenuScreen screen = (CharacterMenuScreen)MainMenu.Instance.currScreen;
        Click(((StandardMenuPanel)screen.menuPanels[0]).buttons.First(b => b.name == "SELL"));
        Assert.True(GameStart.RunUntil(() => screen.currentPanel is SellPanel, 30));

        Open(MainMenu.Menu.Character);

        // Tapping the current screen's button keeps the same screen object and only resets its
        // panel.
        Assert.Same(screen, MainMenu.Instance.currScreen);
        Assert.IsType<StandardMenuPanel>(screen.currentPanel);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ReturnFromABattleGoesBackToTheMenuThroughMainMenuInit(bool p_firstCombatDone)
    {
        GameStart.BeginReturningPlayer(m_folder);
        Assert.True(Home());
        if (!p_firstCombatDone)
        {
            // Clearing the tutorial progress makes the first combat count as not done.
            SingletonComponent<TutorialManager>.Instance.ClearProgress();
        }

        SingletonComponent<GameManager>.Instance.LoadScene("MainMenuInit");

        Assert.True(GameStart.RunUntilLevel("MainMenuInit", 100));
        // Home is reached only when the first combat is done. Otherwise the run waits all 300
        // frames, and a popup holds the incomplete-tutorial key instead.
        Assert.Equal(p_firstCombatDone, GameStart.RunUntil(AtHome, 300));
        Assert.Equal(p_firstCombatDone ? null : "tutorial_firstcombat_incomplete", PopupText());
    }

    // The top bar's player button shows the profile (not signed in to Facebook: the player's name and the connect
    // button), and the profile's close button closes it.
    [Fact]
    public void PlayerButtonShowsTheProfileWhichItsCloseButtonCloses()
    {
        Boot(m_folder);

        Click(MainMenu.Instance.topBar.buttonVallador);
        GameObject profile = Shown(UIPopupController.PopupName.PLAYER_PROFILE_POPUP);
        // The name label sits under the connected branch, but it is filled even while that branch
        // is hidden.
        Assert.Equal("Slayer", profile.transform.FindChild("Player_Facebook/Connected/Label (player_name)").GetComponent<UILabel>().text);
        Assert.True(profile.transform.FindChild("Player_Facebook/Not Connected").gameObject.activeSelf);
        Assert.False(profile.transform.FindChild("Player_Facebook/Connected").gameObject.activeSelf);
        Click(profile.GetComponent<PlayerProfilePopup>().m_closeButton);

        Assert.True(GameStart.RunUntil(() => Shown() == null, 30));
    }
}
