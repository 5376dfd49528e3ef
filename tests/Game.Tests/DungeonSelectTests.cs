/*
 * These tests drive the game's menus through simulated clicks and check both sides of each result:
 * the StandInServer account and the client's copies in PlayerData and DungeonManager. Each test
 * boots an account with MenuScaffold.Boot. It then opens the city list or the event list from the
 * home panel and steps frames with GameStart.RunUntil until the expected panel, popup or
 * PreloadBattle level appears. The static helpers look up singletons and scene objects again on
 * every access, so they always reflect what the menu shows at that moment. The shortage tests cut
 * a resource on the server only after the list is open, so the client still thinks it can pay. The
 * server then refuses the first attempt, and the client stops the second itself.
 */
using System;
using System.Linq;
using StandInServer;
using UnityEngine;
using Xunit;

public class DungeonSelectTests : GameTest
{
    static PlayerData Player { get { return SingletonComponent<PlayerDataManager>.Instance.GetPlayerData(); } }
    static DungeonManager Dungeons { get { return SingletonComponent<DungeonManager>.Instance; } }
    /// <summary>
    /// This is read again on each access, so after navigation it returns the panel now on screen,
    /// not the one seen earlier.
    /// </summary>
    static NBUIMenuPanel Panel { get { return MainMenu.Instance.currScreen.currentPanel; } }

    /// <summary>
    /// This returns every loaded component of type T. The tests rely only on the count or on a
    /// sorted copy, never on the order.
    /// </summary>
    static T[] Cells<T>() where T : Component
    {
        return (T[])UnityEngine.Object.FindObjectsOfType(typeof(T));
    }

    /// <summary>
    /// This waits up to p_frames frames (60 by default) for any popup, fails the test if none
    /// appears, and returns the popup's name as text so it can be compared with literals such as
    /// "OK_POPUP".
    /// </summary>
    static string PopupOnScreen(int p_frames = 60)
    {
        Assert.True(GameStart.RunUntil(() => UIPopupController.Instance.currentPopup != null, p_frames));
        return UIPopupController.Instance.currentPopup.m_popupName.ToString();
    }

    // The home panel's hunt button opens the dungeon screen on the city list.
    static void OpenCityList()
    {
        MenuScaffold.Click(((HomePanel)Panel).m_huntButton);
        // The wait is 300 frames because switching screens and loading the area panel both have to
        // finish.
        Assert.True(GameStart.RunUntil(() => MainMenu.Instance.currScreen is DungeonMenuScreen && Panel is DungeonAreaSelectPanel, 300));
    }

    static DungeonCell OpenDungeonList()
    {
        MenuScaffold.Click(Cells<DungeonAreaCell>()[0]);
        Assert.True(GameStart.RunUntil(() => Panel is DungeonSelectPanel, 100));
        // Assert.Single fails if the account shows more than one dungeon, so this helper only fits
        // accounts with just the first dungeon listed.
        return Assert.Single(Cells<DungeonCell>());
    }

    // The home panel's event button asks the server for the events and opens the event list; on the first visit the
    // game shows the running treasure promotion, which the player closes.
    static EventCell OpenEventList()
    {
        MenuScaffold.Click(((HomePanel)Panel).m_eventButton);
        Assert.True(GameStart.RunUntil(() => MainMenu.Instance.currScreen is DungeonMenuScreen && Panel is EventSelectPanel, 300));
        if (GameStart.RunUntil(() => UIPopupController.Instance.currentPopup != null, 10))
        {
            Assert.Equal("PROMOTION_POPUP", PopupOnScreen());
            MenuScaffold.Press("BTN_OK");
        }
        return Assert.Single(Cells<EventCell>());
    }

    // The shared back button takes the dungeon screen one panel back.
    static void Back()
    {
        UICamera.Notify(MainMenu.Instance.m_sharedBackButton.gameObject, "OnClick", null);
    }

    // The starter weapon is below the first dungeon's level: the game shows its weapon check (the weapon and the dungeon),
    // the player goes on.
    static void PassWeaponCheck()
    {
        Assert.Equal("WEAPON_CHECK_POPUP", PopupOnScreen());
        WeaponCheckPopup check = MenuScaffold.Shown().GetComponent<WeaponCheckPopup>();
        NBLocalization texts = SingletonComponent<NBLocalization>.Instance;
        // Both labels are compared as one array, so a mismatch reports the weapon and the dungeon
        // names together.
        Assert.Equal(new[] { texts.Get("item_weapon_base"), texts.Get("dungeon_1_1_name") }, new[] { GameStart.Get<UILabel>(check, "m_weaponName").text, GameStart.Get<UILabel>(check, "m_dungeonName").text });
        MenuScaffold.Press("BTN_OK");
    }

    [Fact]
    public void EnteringADungeonOfAnUnlockedCitySpendsStaminaAndLoadsTheBattle()
    {
        Account account = MenuScaffold.Boot(m_folder);
        int stamina = account.Character.Stamina;
        OpenCityList();
        Assert.Equal("Green Forest", Assert.Single(Cells<DungeonAreaCell>()).labelAreaName.text);

        DungeonCell dungeon = OpenDungeonList();
        Assert.Equal("Wolf Den", dungeon.m_labelDungeonName.text);
        Assert.Equal("1", dungeon.m_labelStamina.text);
        MenuScaffold.Click(dungeon);
        PassWeaponCheck();

        Assert.True(GameStart.RunUntilLevel("PreloadBattle", 300));
        Assert.Equal(stamina - 1, account.Character.Stamina);
        Assert.Equal(stamina - 1, Player.m_userData.stamina);
        Assert.Equal("DUNGEON_1_1", account.Session.DungeonId);
        // The session key the server issued must be the one the client keeps for reporting the
        // battle.
        Assert.Equal(account.Session.Key, Dungeons.DungeonKey);
        Assert.Equal(Battle.Type.Dungeon, Dungeons.BattleType);
    }

    // With another player on the server the dungeon asks for an ally: a tap on the ally's cell shows the ally in the
    // confirmation, whose yes takes that ally into the battle.
    [Fact]
    public void AnAllyChosenOnItsCellGoesIntoTheBattle()
    {
        // A second account named Bob gives the friend list someone to show. The boot callback's
        // own account argument is not used.
        MenuScaffold.Boot(m_folder, a => GameStart.Server.AddAccount("200000002", "device-b", "Bob"));
        OpenCityList();
        MenuScaffold.Click(OpenDungeonList());
        PassWeaponCheck();
        // Cells whose data is null are skipped, and exactly one cell must carry data.
        Assert.True(GameStart.RunUntil(() => Panel is FriendSelectPanel && Cells<FriendCell>().Any(c => c.data != null), 300));
        FriendCell ally = Cells<FriendCell>().Single(c => c.data != null);
        Assert.Equal("Bob", ally.labelPlayerName.text);

        MenuScaffold.Click(ally);
        FriendSelectPopup confirm = null;
        // The assignment inside the condition captures the confirmation component as soon as the
        // shown popup carries one.
        Assert.True(GameStart.RunUntil(() => MenuScaffold.Shown() != null && (confirm = MenuScaffold.Shown().GetComponent<FriendSelectPopup>()) != null, 30));
        Assert.Equal("Bob", GameStart.Get<UILabel>(confirm, "m_friendName").text);
        MenuScaffold.Press("BTN_YES");

        Assert.True(GameStart.RunUntilLevel("PreloadBattle", 300));
        Assert.Equal("Bob", SingletonComponent<StageManager>.Instance.GetFriendData(0).Name);
    }

    [Fact]
    public void ShortStaminaIsCorrectedByTheServerThenStoppedOnTheDevice()
    {
        Account account = MenuScaffold.Boot(m_folder);
        OpenCityList();
        DungeonCell dungeon = OpenDungeonList();
        // Only the server's stamina is zeroed. The client still holds the old value, so it sends
        // the request and the server answers with the refusal checked below.
        account.Character.Stamina = 0;

        MenuScaffold.Click(dungeon);
        PassWeaponCheck();
        Assert.Equal("OK_POPUP", PopupOnScreen(300));
        Assert.Equal("dungeon_prompt_not_enough_stamina", MenuScaffold.PopupText());
        // After the refusal the client's stamina is corrected to 0, no session exists, and the
        // scene stays on MainMenu.
        Assert.Equal(0, Player.m_userData.stamina);
        Assert.Null(account.Session);
        Assert.Equal("MainMenu", Application.loadedLevelName);

        MenuScaffold.Press("BTN_OK");
        Back();
        Assert.True(GameStart.RunUntil(() => Panel is DungeonSelectPanel && UIPopupController.Instance.currentPopup == null, 100));
        // Now that the client knows stamina is 0, it shows the stamina shop instead of asking the
        // server.
        MenuScaffold.Click(dungeon);
        Assert.Equal("SHOP_STAMINA_POPUP", PopupOnScreen());
        Assert.StartsWith("You do not have enough stamina.", MenuScaffold.PopupText());
        // The condition is never true, so this runs 60 frames to let any late request land before
        // the state is checked.
        GameStart.RunUntil(() => false, 60);
        Assert.Null(account.Session);
        Assert.Equal(0, account.Character.Stamina);
        Assert.IsType<DungeonSelectPanel>(Panel);
    }

    [Fact]
    public void EnteringAnEventAtAChosenDifficultySpendsBattlePoints()
    {
        Account account = MenuScaffold.Boot(m_folder);
        int shields = account.Character.Shields;
        EventCell cell = OpenEventList();
        Assert.Equal("Shark Bay", cell.m_labelDungeonName.text);

        MenuScaffold.Click(cell);
        Assert.Equal("EVENT_DIFFICULTY_POPUP", PopupOnScreen());
        MenuScaffold.Press("BTN_NORMAL");

        Assert.True(GameStart.RunUntilLevel("PreloadBattle", 300));
        // The cost comes from the game settings: with 10 shields and a normal cost of 3, both
        // copies must read 7.
        Assert.Equal(shields - GLOBAL.GAME_SETTINGS.event_normal_cost, account.Character.Shields);
        Assert.Equal(shields - GLOBAL.GAME_SETTINGS.event_normal_cost, Player.m_userData.shield);
        Assert.Equal("EVENT_1", account.Session.EventId);
        // Choosing BTN_NORMAL is expected to set difficulty 1.
        Assert.Equal(1, Dungeons.CurrentEventDifficulty);
        Assert.Equal(Battle.Type.DungeonEvent, Dungeons.BattleType);
    }

    [Fact]
    public void ShortBattlePointsAreCorrectedByTheServerThenStoppedOnTheDevice()
    {
        Account account = MenuScaffold.Boot(m_folder);
        EventCell cell = OpenEventList();
        // As in the stamina test, only the server's shields are cut, so the first attempt reaches
        // the server.
        account.Character.Shields = 0;

        MenuScaffold.Click(cell);
        Assert.Equal("EVENT_DIFFICULTY_POPUP", PopupOnScreen());
        MenuScaffold.Press("BTN_EASY");
        Assert.Equal("OK_POPUP", PopupOnScreen(300));
        Assert.Equal("dungeon_prompt_not_enough_shield", MenuScaffold.PopupText());
        Assert.Equal(0, Player.m_userData.shield);
        Assert.Null(account.Session);

        MenuScaffold.Press("BTN_OK");
        Back();
        Assert.True(GameStart.RunUntil(() => Panel is EventSelectPanel && UIPopupController.Instance.currentPopup == null, 100));
        MenuScaffold.Click(Assert.Single(Cells<EventCell>()));
        Assert.Equal("EVENT_DIFFICULTY_POPUP", PopupOnScreen());
        MenuScaffold.Press("BTN_EASY");
        // The client now knows it holds 0 shields, so the second attempt opens the battle-point
        // shop without starting a session.
        Assert.Equal("SHOP_BATTLEPOINT_POPUP", PopupOnScreen());
        Assert.StartsWith("You do not have enough battle points.", MenuScaffold.PopupText());
        GameStart.RunUntil(() => false, 60);
        Assert.Null(account.Session);
        Assert.Equal("MainMenu", Application.loadedLevelName);
    }

    [Fact]
    public void TutorialEventSkipsTheDifficultyChoiceAndIsFree()
    {
        Account account = MenuScaffold.Boot(m_folder, p_account => p_account.FinishedTutorials.Remove("TUTORIAL_3"));
        int shields = account.Character.Shields;
        EventCell cell = OpenEventList();
        Assert.Equal("TUTORIAL_3", cell.data.id);

        MenuScaffold.Click(cell);

        Assert.True(GameStart.RunUntilLevel("PreloadBattle", 300));
        Assert.True(account.Session.IsTutorial);
        Assert.Equal("TUTORIAL_3", account.Session.EventId);
        // The shield count is unchanged because the tutorial event costs nothing.
        Assert.Equal(shields, account.Character.Shields);
        Assert.Equal(Tutorial.State.Combat3, SingletonComponent<TutorialManager>.Instance.currentState);
    }

    [Fact]
    public void CitiesAndDungeonsTheServerUnlockedAreListed()
    {
        Account account = MenuScaffold.Boot(m_folder);
        account.Dungeons["DUNGEON_1_2"] = new DungeonProgress();
        account.Dungeons["DUNGEON_2_1"] = new DungeonProgress();
        bool refreshed = false;

        // The first handler sets the flag once the client has fetched the progression. The test
        // waits for it before opening the list.
        Dungeons.RefreshDungeonProgression(p_handle => refreshed = true, null);

        Assert.True(GameStart.RunUntil(() => refreshed, 60));
        OpenCityList();
        // The names are sorted because the order returned by Cells is not relied on.
        Assert.Equal(new string[] { "Green Forest", "Shark Coast" }, Array.ConvertAll(Cells<DungeonAreaCell>(), c => c.labelAreaName.text).OrderBy(n => n));
        // CITY_1 now holds DUNGEON_1_1 and DUNGEON_1_2, and CITY_2 holds only DUNGEON_2_1.
        Assert.Equal(2, Dungeons.GetAllUnlockedDungeonsOfCity(Dungeons.GetCityData("CITY_1")).Count);
        Assert.Single(Dungeons.GetAllUnlockedDungeonsOfCity(Dungeons.GetCityData("CITY_2")));
    }
}
