/*
 * Tests of device-token registration, resume timestamps, local notification scheduling and
 * offer-wall claims. Each test starts a run in its own folder (from GameTest) and fires a plug-in
 * callback, an engine message or a button tap. It then runs frames until the server's Account or
 * the game's managers show the result, and compares the two. The constructor clears the plug-ins'
 * static callbacks, so each test fires only the ones its own run registered.
 */
using System;
using StandInServer;
using UnityEngine;
using Xunit;

public class NotificationTests : GameTest
{
    public NotificationTests()
    {
        // A new process: the device plug-ins hold no callbacks of an earlier run.
        NBUnityManager.registerRemoteNotificationSuccessCb = null;
        NBUnityManager.registerRemoteNotificationFailCb = null;
        NBUnityManager.notificationReceivedCb = null;
    }

    /// <summary>
    /// Looks the account up by the id the game's Services holds at the time of the call; tests that
    /// stop the server or change the key keep it in a local first.
    /// </summary>
    static Account Player { get { return GameStart.Server.Accounts[SingletonComponent<Services>.Instance.ValladorId]; } }

    [Fact]
    public void DeviceTokenReachesTheNotificationServer()
    {
        GameStart.Begin(m_folder);
        // The callbacks below are fired only once this level has loaded; invoking one that is
        // still null would throw.
        Assert.True(GameStart.RunUntilLevel("BattleView", 1000));

        // Plays the platform reporting a token; the game has to pass it on to the server, which
        // the test polls for up to 30 runs.
        NBUnityManager.registerRemoteNotificationSuccessCb("device-token-1");

        Assert.True(GameStart.RunUntil(() => Player.DeviceToken == "device-token-1", 30));
        Assert.Equal("device-token-1", SingletonComponent<PushManager>.Instance.DeviceToken);
    }

    /// <summary>
    /// Three cases where no token reaches the server: the "NoDeviceToken" placeholder (push stays
    /// on), a failed registration, and an unreachable server (push ends off in both).
    /// </summary>
    [Theory]
    [InlineData("NoDeviceToken", true)]
    [InlineData("registration-failed", false)]
    [InlineData("server-unreachable", false)]
    public void DeviceTokenIsSentOnlyForARealTokenWhilePushIsOn(string p_case, bool p_pushOn)
    {
        GameStart.Begin(m_folder);
        Assert.True(GameStart.RunUntilLevel("BattleView", 1000));
        Account player = Player;
        if (p_case == "registration-failed")
        {
            // The failure arrives before the success callback below, and afterwards PushManager is
            // expected to be disabled.
            NBUnityManager.registerRemoteNotificationFailCb("SERVICE_NOT_AVAILABLE");
        }
        else if (p_case == "server-unreachable")
        {
            // With the server stopped, sending the token cannot succeed; PushManager is expected
            // to end disabled here too.
            GameStart.Server.Stop();
        }

        NBUnityManager.registerRemoteNotificationSuccessCb(p_case == "NoDeviceToken" ? "NoDeviceToken" : "device-token-2");
        // A fixed 30 frames instead of polling, since the test checks that nothing arrives.
        EngineLoop.Run(30);

        Assert.Equal(string.Empty, player.DeviceToken);
        Assert.Equal(p_pushOn, SingletonComponent<PushManager>.Instance.enabled);
    }

    [Fact]
    public void ResumeSendsTheSessionTimestamp()
    {
        GameStart.Begin(m_folder);
        Assert.True(GameStart.RunUntilLevel("BattleView", 1000));
        // Taken before the resume, so the timestamp the server records must lie between this and
        // the time after it arrives.
        long before = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        // Delivers the resume event to AnalyticsManager's object, as the platform would.
        SingletonComponent<AnalyticsManager>.Instance.gameObject.SendMessage("applicationWillEnterForeground");

        Assert.True(GameStart.RunUntil(() => Player.SessionTimestamp != 0, 30));
        Assert.InRange(Player.SessionTimestamp, before, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
    }

    [Fact]
    public void ResumeSendsNoTimestampDuringAPurchaseAndAgainAfterAFailedOne()
    {
        GameStart.Begin(m_folder);
        Assert.True(GameStart.RunUntilLevel("BattleView", 1000));
        Account player = Player;
        GameObject analytics = SingletonComponent<AnalyticsManager>.Instance.gameObject;
        string key = player.SecretKey;

        // While the purchase flag is set in PlayerPrefs, a resume records no timestamp within 10
        // runs.
        PlayerPrefs.SetInt("StoreManager.IsMakingPurchase", 1);
        analytics.SendMessage("applicationWillEnterForeground");
        EngineLoop.Run(10);
        Assert.Equal(0, player.SessionTimestamp);

        PlayerPrefs.SetInt("StoreManager.IsMakingPurchase", 0);
        // With the flag cleared but the server's key changed, a resume still records no timestamp
        // within 60 runs.
        player.SecretKey = "another-key";
        analytics.SendMessage("applicationWillEnterForeground");
        EngineLoop.Run(60);
        Assert.Equal(0, player.SessionTimestamp);

        // With the key restored, a later resume sends again, so the failed attempt does not stop
        // later sends.
        player.SecretKey = key;
        analytics.SendMessage("applicationWillEnterForeground");
        Assert.True(GameStart.RunUntil(() => player.SessionTimestamp != 0, 30));
    }

    [Fact]
    public void GameStartSchedulesTheLocalNotifications()
    {
        Account player = GameStart.BeginReturningPlayer(m_folder);
        // Stamina 3 short and shields 1 short, so the full-bar notifications are expected after
        // the return and daily-bonus ones.
        player.Character.Stamina = player.Character.MaxStamina - 3;
        player.Character.Shields = player.Character.MaxShields - 1;
        // Notifications are appended to a shared static list; only those from this index on belong
        // to this run.
        int first = EtceteraAndroid.ScheduledNotifications.Count;
        // The daily bonus is due at noon tomorrow, local time; the bounds from before and after
        // the start absorb the time the start takes.
        DateTime noonTomorrow = DateTime.Today.AddDays(1).AddHours(12);
        DateTime before = DateTime.Now;
        long start = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        Assert.True(GameStart.RunUntilLevel("MainMenu", 1500));

        DateTime after = DateTime.Now;
        long end = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        EtceteraAndroid.Notification[] scheduled = EtceteraAndroid.ScheduledNotifications.GetRange(first, EtceteraAndroid.ScheduledNotifications.Count - first).ToArray();
        Assert.Equal(new string[] { "The monsters are back. Come and fight!", "Your daily bonus is waiting.", "Your stamina is full.", "Your battle points are full." }, Array.ConvertAll(scheduled, n => n.subtitle));
        // 36 * 3600 = 129600 s, i.e. 36 hours after scheduling.
        Assert.Equal(36 * 3600, scheduled[0].secondsFromNow);
        Assert.InRange(scheduled[1].secondsFromNow, (long)(noonTomorrow - after).TotalSeconds, (long)(noonTomorrow - before).TotalSeconds);
        // 3 points short at 300 s a point: the next point (due 300 s after the last refill, as the server counts it while
        // the game starts), two more points, then the 20 s delay. Battle points: 1 short, 600 s a point.
        Assert.InRange(scheduled[2].secondsFromNow, 2 * 300 + player.Character.StaminaTs + 300 - end + 20, 2 * 300 + player.Character.StaminaTs + 300 - start + 20);
        // For example, due = ShieldsTs + 600 + 20 minus the Unix time at scheduling; using end
        // gives the lower bound and start gives the upper.
        Assert.InRange(scheduled[3].secondsFromNow, player.Character.ShieldsTs + 600 - end + 20, player.Character.ShieldsTs + 600 - start + 20);
    }

    [Fact]
    public void NextStartCancelsTheScheduledNotificationsAndFullBarsScheduleNone()
    {
        GameStart.BeginReturningPlayer(m_folder);
        int first = EtceteraAndroid.ScheduledNotifications.Count;
        Assert.True(GameStart.RunUntilLevel("MainMenu", 1500));
        EtceteraAndroid.Notification[] scheduled = EtceteraAndroid.ScheduledNotifications.GetRange(first, EtceteraAndroid.ScheduledNotifications.Count - first).ToArray();
        // With full bars, only the two notifications that do not depend on a bar are scheduled.
        Assert.Equal(new string[] { "The monsters are back. Come and fight!", "Your daily bonus is waiting." }, Array.ConvertAll(scheduled, n => n.subtitle));

        string next = SettingsScaffold.NextStart(m_folder);
        // A later start from the same data, with a catalog whose local-push setting is 0.
        GameStart.BeginReturningPlayer(next, new GameServerSettings { CatalogPath = SettingsScaffold.Catalog(m_folder, "core_game_setting_enable_local_push_notification", 0) });
        first = EtceteraAndroid.ScheduledNotifications.Count;
        Assert.True(GameStart.RunUntilLevel("MainMenu", 1500));

        // Nothing new is scheduled, and the last two cancelled ids are those the first run
        // scheduled, in the same order.
        Assert.Equal(first, EtceteraAndroid.ScheduledNotifications.Count);
        Assert.Equal(Array.ConvertAll(scheduled, n => n.id), EtceteraAndroid.CancelledNotificationIds.GetRange(EtceteraAndroid.CancelledNotificationIds.Count - 2, 2).ToArray());
    }

    // The treasure screen's free-diamonds button launches the offer wall; the points it hands out are claimed and shown.
    [Fact]
    public void OfferWallPointsAreClaimedAndShown()
    {
        Account player = MenuScaffold.Boot(m_folder);
        int premium = player.Character.Premium;
        // Read before the tap, so the check below counts exactly one launch.
        int launches = MetapsPluginAndroid.OfferWallLaunches;
        Assert.True(MenuScaffold.Open(MainMenu.Menu.Treasure));
        UIButton free = ((GachaScreen)MainMenu.Instance.currScreen).m_freeDiamondBtn;
        Assert.True(free.gameObject.activeInHierarchy);

        MenuScaffold.Click(free);
        Assert.Equal(launches + 1, MetapsPluginAndroid.OfferWallLaunches);
        // Plays the offer wall handing over 50 points for this offer.
        MetapsPluginAndroid.RetrievePointsForTest(50, new MetapsPluginAndroid.Offer { AppName = "Offer", PackageName = "com.example.offer", CampaignId = "7" });

        Assert.True(GameStart.RunUntil(() => MenuScaffold.Shown() != null, 30));
        Assert.Equal(premium + 50, player.Character.Premium);
        Assert.Equal(premium + 50, SingletonComponent<PlayerDataManager>.Instance.GetPlayerData().m_userData.premiumCurrency);
        // The popup's label reports the amount claimed.
        Assert.Equal("50 Diamonds", MenuScaffold.Shown().transform.FindChild("NumOfDiamond").GetComponent<UILabel>().text);
    }

    // A claim sent while the server can't be reached offers its retry; another offer's points are claimed once the
    // server is back, and the retry then claims the first offer's own points.
    [Fact]
    public void OfferWallClaimRetriedAfterTheConnectionComesBackClaimsItsOwnPoints()
    {
        Account player = MenuScaffold.Boot(m_folder);
        int premium = player.Character.Premium;
        GameStart.Server.Stop();
        MetapsPluginAndroid.RetrievePointsForTest(50, new MetapsPluginAndroid.Offer { AppName = "Offer", PackageName = "com.example.offer", CampaignId = "7" });
        // Waits up to 600 runs for the last popup asked for to carry the retry prompt's key.
        Assert.True(GameStart.RunUntil(() => MenuScaffold.PopupText() == "common_prompt_nonet_retry", 600));
        GameStart.Server.Start();
        // Points the game's service calls at the restarted server's url.
        GLOBAL.SERVICE_CALL_BASE_PATH = GameStart.Server.ServiceUrl;

        MetapsPluginAndroid.RetrievePointsForTest(30, new MetapsPluginAndroid.Offer { AppName = "Other", PackageName = "com.example.other", CampaignId = "8" });
        // The second offer is claimed straight away (+30) while the retry prompt still waits.
        Assert.True(GameStart.RunUntil(() => player.Character.Premium == premium + 30, 60));
        // Pressing OK retries the first claim; the total of 80 = 30 + 50 shows it claimed its own
        // 50, not the other offer's 30 again.
        MenuScaffold.Press("BTN_OK");

        Assert.True(GameStart.RunUntil(() => player.Character.Premium == premium + 80, 60));
    }

    [Fact]
    public void OfferWallClaimRefusedByTheServerShowsTheErrorAndGivesNothing()
    {
        Account player = MenuScaffold.Boot(m_folder);
        int premium = player.Character.Premium;
        // The key no longer matches the game's, so the claim fails: the popup carries the error
        // text and neither side's premium changes.
        player.SecretKey = "another-key";

        MetapsPluginAndroid.RetrievePointsForTest(50, new MetapsPluginAndroid.Offer { AppName = "Offer", PackageName = "com.example.offer", CampaignId = "7" });

        Assert.True(GameStart.RunUntil(() => MenuScaffold.Shown() != null, 30));
        Assert.Equal("[Error:101] The free diamonds could not be claimed.", MenuScaffold.Shown().transform.FindChild("DESC_TXT").GetComponent<NBUILocalize>().Key);
        Assert.Equal(premium, player.Character.Premium);
        Assert.Equal(premium, SingletonComponent<PlayerDataManager>.Instance.GetPlayerData().m_userData.premiumCurrency);
    }
}
