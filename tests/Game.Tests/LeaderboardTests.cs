using System.Linq;
using StandInServer;
using UnityEngine;
using Xunit;

public class LeaderboardTests : GameTest
{
    /// <summary>
    /// The getter runs on every access, so it always returns the LeaderboardManager of the current
    /// run, not one kept from an earlier test.
    /// </summary>
    static LeaderboardManager Leaderboard { get { return SingletonComponent<LeaderboardManager>.Instance; } }

    static Account Player(string p_id, string p_name, int p_score)
    {
        Account account = GameStart.Server.AddAccount(p_id, "device-" + p_id, p_name);
        account.Score = p_score;
        return account;
    }

    /// <summary>
    /// Adds each id to the other's friend list, so the friendship holds from both sides.
    /// </summary>
    static void Befriend(Account p_a, Account p_b)
    {
        p_a.Friends.Add(p_b.ValladorId);
        p_b.Friends.Add(p_a.ValladorId);
    }

    // The home panel's leaderboard button, then the rank panel's rows as shown: rank, name, score.
    static string[] OpenLeaderboard()
    {
        UICamera.Notify(GameObject.Find("LeaderboardButton"), "OnClick", null);
        // Waits for both the screen and its rank panel, because the callers cast currentPanel to
        // LeaderboardRankPanel.
        GameStart.RunUntil(() => MainMenu.Instance.currScreen is LeaderboardMenuScreen && MainMenu.Instance.currScreen.currentPanel is LeaderboardRankPanel, 300);
        LeaderboardGrid grid = GameStart.Get<LeaderboardGrid>(MainMenu.Instance.currScreen.currentPanel, "m_grid");
        return grid.cells.Select(c => GameStart.Get<UILabel>(c, "m_rank").text + " " + GameStart.Get<UILabel>(c, "m_name").text + " " + GameStart.Get<UILabel>(c, "m_score").text).ToArray();
    }

    [Fact]
    public void GlobalAndFriendsRankingsAreTheServersFromSavedScores()
    {
        long weekEnd = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60;
        // Bob is a friend and Carl is not, so the global board holds three players and the social
        // board holds two.
        Account player = MenuScaffold.Boot(m_folder, a =>
        {
            Befriend(a, Player("200000002", "Bob", 200));
            Player("200000003", "Carl", 300);
        });
        Leaderboard.SaveScore(250);
        // Waits until the server account holds 250, so the board that is read next already ranks
        // the saved score.
        GameStart.RunUntil(() => player.Score == 250, 100);

        // Global ranks sort by score, highest first, across friends and strangers: 300, 250, 200.
        Assert.Equal(new string[] { "#1 Carl 300", "#2 Slayer 250", "#3 Bob 200" }, OpenLeaderboard());
        LeaderboardRankPanel rank = (LeaderboardRankPanel)MainMenu.Instance.currScreen.currentPanel;
        Assert.Equal("Carl", GameStart.Get<UILabel>(rank, "m_top1Name").text);

        Leaderboard.GetSocailLeaderboard(0);
        // The social list counts only the player and the befriended Bob, which gives 2 entries.
        // Carl is left out.
        GameStart.RunUntil(() => Leaderboard.m_socialLeaderboard.Count == 2, 100);
        // Sorting by key gives the comparison a fixed order.
        Assert.Equal(new string[] { "Slayer 250", "Bob 200" }, Leaderboard.m_socialLeaderboard.OrderBy(p => p.Key).Select(p => p.Value.CharaName + " " + p.Value.Score));
        // With 250 against Bob's 200, the player tops the friends' list.
        Assert.Equal(1, Leaderboard.m_socialPlayer.Rank);
    }

    [Fact]
    public void RanksPastTheTopTenShowAGapThenThePlayersArea()
    {
        MenuScaffold.Boot(m_folder, a =>
        {
            // Ids run from "300000010" to "300000024", names from P0 to P14, and scores from 1000
            // down to 986. The player keeps no score, so it ranks 16th.
            for (int i = 0; i < 15; i++)
            {
                Player("3000000" + (10 + i), "P" + i, 1000 - i);
            }
        });

        string[] rows = OpenLeaderboard();

        // The 15 rows are the top ten (#1 to #10), one gap row, and four rows ending at the
        // player's own. #11 and #12 (P10, P11) are not shown.
        Assert.Equal(15, rows.Length);
        Assert.Equal("#10 P9 991", rows[9]);
        Assert.Equal("...  ", rows[10]);
        Assert.Equal(new string[] { "#13 P12 988", "#14 P13 987", "#15 P14 986", "#16 Slayer 0" }, rows.Skip(11));
        LeaderboardRankPanel rank = (LeaderboardRankPanel)MainMenu.Instance.currScreen.currentPanel;
        // The panel's separate player column repeats the same rank, #16.
        Assert.Equal("#16", GameStart.Get<UILabel>(GameStart.Get<LeaderboardFakeColumn>(rank, "m_fakeColumn"), "m_rank").text);
    }

    // A tap on a rank row asks to see that player; confirming shows the player's character, without the set buttons.
    [Fact]
    public void ConfirmingARankRowShowsThatPlayersCharacter()
    {
        MenuScaffold.Boot(m_folder, a => Player("200000003", "Carl", 300));
        OpenLeaderboard();
        LeaderboardGrid grid = GameStart.Get<LeaderboardGrid>(MainMenu.Instance.currScreen.currentPanel, "m_grid");

        UICamera.Notify(grid.cells.Single(c => GameStart.Get<UILabel>(c, "m_name").text == "Carl").gameObject, "OnClick", null);
        // Confirms the prompt that asks to see the tapped player.
        MenuScaffold.Press("BTN_YES");

        Assert.True(GameStart.RunUntil(() => MainMenu.Instance.currScreen.currentPanel is CharacterInfoPanel, 100));
        CharacterInfoPanel info = (CharacterInfoPanel)MainMenu.Instance.currScreen.currentPanel;
        Assert.Equal("Carl", GameStart.Get<UILabel>(info, "m_playerName").text);
        // The set label stays hidden because the character shown belongs to another player.
        Assert.False(GameStart.Get<UILabel>(info, "m_currentSetLabel").gameObject.activeInHierarchy);
    }

    [Theory]
    [InlineData(3, "[00FF00]1[-]", "icon_small_arrow_up")]
    [InlineData(1, "[FF0000]1[-]", "icon_small_arrow_down")]
    [InlineData(0, "", null)]
    public void HomeShowsTheRankAndItsMoveSinceTheLastBattle(int p_lastRank, string p_move, string p_arrow)
    {
        // Each case starts the player at 250 behind Carl's 300, so the current rank is always #2.
        // Only the rank saved on the device before the start differs.
        MenuScaffold.Boot(m_folder, a =>
        {
            a.Score = 250;
            Player("200000003", "Carl", 300);
            // A saved rank of 3 means one place up, shown as "1" with the up arrow. A saved rank
            // of 1 means one place down. A saved rank of 0 shows no move: empty text and no arrow.
            PlayerPrefs.SetInt("Ms:LastRank:" + a.ValladorId, p_lastRank);
        });

        SimplifiedLeaderboard home = GameStart.Get<SimplifiedLeaderboard>(MainMenu.Instance.currScreen.currentPanel, "m_simplifiedLeaderboard");
        Assert.Equal("#2", GameStart.Get<UILabel>(home, "m_rank").text);
        Assert.Equal("250", GameStart.Get<UILabel>(home, "m_playerBattleScore").text);
        Assert.Equal(p_move, GameStart.Get<UILabel>(home, "m_rankUpDown").text);
        UISprite arrow = GameStart.Get<UISprite>(home, "m_rankUpDownTex");
        // A disabled arrow is mapped to null, so the 0 case checks that no arrow shows, whatever
        // sprite name the sprite still holds.
        Assert.Equal(p_arrow, arrow.enabled ? arrow.spriteName : null);
    }

    // When the week has ended, the server keeps its standings and gives each rank its reward, and the new week starts
    // from no score; the returning player sees the result with the rank the server computed, its OK closes it, and the
    // device keeps the week's end, so that week is not shown again.
    [Fact]
    public void AnEndedWeeksResultShowsOnceWithTheRankAndRewardOfTheServer()
    {
        // A week end one minute in the past means the week is already over when the game starts.
        long weekEnd = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60;
        Account player = MenuScaffold.Boot(m_folder, a =>
        {
            a.Score = 250;
            // Starting from zero premium currency makes the 50 checked later exactly the reward
            // for rank #2.
            a.Character.Premium = 0;
            Player("200000002", "Bob", 200);
            Player("200000003", "Carl", 300);
            GameStart.Server.WeekEnd = weekEnd;
        });

        LeaderboardResultPopup result = MenuScaffold.Shown(UIPopupController.PopupName.LEADERBOARD_RESULT_POPUP).GetComponent<LeaderboardResultPopup>();
        LeaderboardResultSinglePlayer[] top = GameStart.Get<LeaderboardResultSinglePlayer[]>(result, "m_top3Players");
        // The top three and the player's row come from the server's kept standings, not from the
        // reset scores.
        Assert.Equal(new string[] { "#1 Carl 300", "#2 Slayer 250", "#3 Bob 200" }, top.Select(p => Row(p)));
        Assert.Equal("#2 Slayer 250", Row(GameStart.Get<LeaderboardResultSinglePlayer>(result, "m_player")));
        Assert.Equal("50[D]", GameStart.Get<UILabel>(result, "m_rewardText").text);
        // The server has credited the reward and reset the player's score for the new week.
        Assert.Equal(new int[] { 50, 0 }, new int[] { player.Character.Premium, player.Score });
        MenuScaffold.Press("BTN_OK");
        Assert.True(GameStart.RunUntil(() => MenuScaffold.Shown() == null, 30));
        // The saved timestamp equals the server's week end; it is what marks that week's result as
        // already shown.
        Assert.Equal(weekEnd, SingletonComponent<SaveData>.Instance.GameData.LoadPreviousLbdTimeStamp());
    }

    /// <summary>
    /// Joins the rank, name and score with single spaces, as OpenLeaderboard does for grid rows.
    /// </summary>
    static string Row(LeaderboardResultSinglePlayer p_row)
    {
        return GameStart.Get<UILabel>(p_row, "m_rankText").text + " " + GameStart.Get<UILabel>(p_row, "m_playerName").text + " " + GameStart.Get<UILabel>(p_row, "m_score").text;
    }

    [Fact]
    public void ALeaderboardTheServerRefusesShowsItsErrorAndStaysHome()
    {
        Account player = MenuScaffold.Boot(m_folder);
        // After boot the server account no longer carries this device's id, so the leaderboard
        // request fails. The popup then carries error 302 and the menu stays on the home screen.
        player.DeviceId = "another-device";

        UICamera.Notify(GameObject.Find("LeaderboardButton"), "OnClick", null);

        Assert.True(GameStart.RunUntil(() => MenuScaffold.PopupText() == "[Error:302] Something went wrong. Please try again.", 100));
        Assert.IsType<HomeMenuScreen>(MainMenu.Instance.currScreen);
    }

    static AchievementManager Achievements { get { return SingletonComponent<AchievementManager>.Instance; } }

    [Fact]
    public void FusionCountUnlocksAnAchievementWhoseClaimGivesTheReward()
    {
        Account player = MenuScaffold.Boot(m_folder);
        int coins = player.Character.InGame;

        // Raising the saved fusion count is what makes the game achieve "achievement_fusion_1".
        SingletonComponent<SaveData>.Instance.GameData.FusionSuccessCount++;
        Assert.True(GameStart.RunUntil(() => Achievements.GetAchievement("achievement_fusion_1").Achieved, 100));
        // Two more frames let the progress reach the server and the notification fill its title.
        EngineLoop.Run(2);
        Assert.Equal(1, player.AchievementProgress["achievement_fusion_1"]);
        Assert.Equal("Fusion novice", GameStart.Get<UILabel>(UnityEngine.Object.FindObjectOfType(typeof(NotificationController)), "notificationTitle").text);

        Assert.True(MenuScaffold.Open(MainMenu.Menu.Achievement));
        Assert.Equal("1", GameStart.Get<UILabel>(MainMenu.Instance.currScreen, "m_achievedCounter").text);

        Assert.True(MenuScaffold.Open(MainMenu.Menu.Home));
        HomePanel home = (HomePanel)MainMenu.Instance.currScreen.currentPanel;
        Assert.Equal("1", GameStart.Get<UILabel>(home, "m_labelAchievements").text);
        UICamera.Notify(home.m_achievementButton.gameObject, "OnClick", null);
        AchievementGrid grid = MainMenu.Instance.m_AchievementPanel.grid;
        Assert.True(GameStart.RunUntil(() => grid.cells.Count == 4, 100));
        // One more frame lets the cells fill their labels before they are read.
        EngineLoop.Step();
        AchievementCell cell = grid.cells.Single(c => c.data.id == "achievement_fusion_1");
        Assert.Equal("1/1", GameStart.Get<UILabel>(cell, "m_progressText").text);
        UICamera.Notify(cell.transform.FindChild("ClaimBtn").gameObject, "OnClick", null);

        Assert.True(GameStart.RunUntil(() => MenuScaffold.Stack().Any(p => p.m_popupName == UIPopupController.PopupName.ACHIEVEMENT_CLAIM_POPUP), 100));
        AchievementClaimPopup popup = MenuScaffold.Stack().Last().m_popupObj.GetComponent<AchievementClaimPopup>();
        // The claim popup shows two amount labels, and the second equals the coins credited below.
        Assert.Equal(new string[] { "10", "150" }, GameStart.Get<UILabel[]>(popup, "amountTexts").Select(l => l.text));
        Assert.Contains("achievement_fusion_1", player.AchievementsClaimed);
        Assert.Equal(coins + 150, player.Character.InGame);
        // The 150 coins appear both on the server account and in the client's player data.
        Assert.Equal(coins + 150, SingletonComponent<PlayerDataManager>.Instance.GetPlayerData().m_userData.inGameCurrency);
        Assert.True(Achievements.GetAchievement("achievement_fusion_1").Claimed);
    }

    [Fact]
    public void ClaimingTwiceOrBeforeAchievingShowsTheServersRefusal()
    {
        long weekEnd = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60;
        // The server starts with the achievement's progress at 1, so it is achieved but not yet
        // claimed.
        Account player = MenuScaffold.Boot(m_folder, a => a.AchievementProgress["achievement_fusion_1"] = 1);
        int coins = player.Character.InGame;

        Achievements.ClaimAchievement(Achievements.GetAchievement("achievement_fusion_1"));
        Assert.True(GameStart.RunUntil(() => Achievements.GetAchievement("achievement_fusion_1").Claimed, 100));
        // Closes the first claim's popup, so the next refusal becomes the last popup PopupText
        // reads.
        MenuScaffold.Press("BTN_OK");
        // A second claim of the same achievement is refused with error 400.
        Achievements.ClaimAchievement(Achievements.GetAchievement("achievement_fusion_1"));
        Assert.True(GameStart.RunUntil(() => MenuScaffold.PopupText() == "[Error:400] Something went wrong. Please try again.", 100));
        MenuScaffold.Press("BTN_OK");
        // An achievement that has never been achieved is refused with the same error.
        Achievements.ClaimAchievement(Achievements.GetAchievement("achievement_slayer_1"));
        Assert.True(GameStart.RunUntil(() => MenuScaffold.PopupText() == "[Error:400] Something went wrong. Please try again.", 100));

        // Only the first claim paid out: the coins rose by 150 once, and a single id is recorded
        // as claimed.
        Assert.Equal(coins + 150, player.Character.InGame);
        Assert.Equal(new string[] { "achievement_fusion_1" }, player.AchievementsClaimed);
        Assert.False(Achievements.GetAchievement("achievement_slayer_1").Claimed);
    }
}
