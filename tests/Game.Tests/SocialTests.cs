/*
 * Tests the friend system, gifts and social-network sign-ins from three sides. The player acts
 * through the social screen's buttons and popups, or through SocialManager calls run to their
 * callback with Call. Other players act by posting signed requests straight to the server with
 * PostAs. Extra accounts are added to GameStart.Server inside Boot's callback so they exist before
 * the game loads. Assertions then compare the server accounts' Friends, Pending and Blocked
 * collections with what the client shows and holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using StandInServer;
using UnityEngine;
using Xunit;

public class SocialTests : GameTest
{
    static SocialMenuScreen OpenSocial()
    {
        // The result of Open is not asserted here; the cast throws if the current screen is not
        // the social screen.
        MenuScaffold.Open(MainMenu.Menu.Social);
        return (SocialMenuScreen)MainMenu.Instance.currScreen;
    }

    // The player taps a button of the social screen; the friend buttons show only to a player signed in to Facebook, so
    // the player first presses the connect button.
    static FriendGrid Choose(SocialMenuScreen p_screen, SocialMenuScreen.Choice p_choice)
    {
        // Buttons are indexed by the Choice enum's integer values.
        GameObject[] buttons = p_screen.m_socialPanel.buttons;
        // Only a player not yet signed in sees the connect button. After pressing it, the helper
        // waits up to 30 steps for the wanted button to appear.
        if (buttons[(int)SocialMenuScreen.Choice.FBCONNECT].activeSelf)
        {
            UICamera.Notify(buttons[(int)SocialMenuScreen.Choice.FBCONNECT], "OnClick", null);
            Assert.True(GameStart.RunUntil(() => buttons[(int)p_choice].activeSelf, 30));
        }
        UICamera.Notify(buttons[(int)p_choice], "OnClick", null);
        FriendGrid grid = MainMenu.Instance.m_sharedFriendSelectPanel.m_friendListGrid;
        // Waits until the grid has a cell or any popup is queued, whichever comes first. The
        // outcome is not asserted, so callers check the cells themselves.
        GameStart.RunUntil(() => grid.cells.Count > 0 || MenuScaffold.Stack().Count > 0, 100);
        return grid;
    }

    // Runs a SocialManager call to its answer: the code its callback got.
    static ServiceResponseCodes Call(Action<SocialManager.SocialCallback, SocialManager.SocialCallback> p_call)
    {
        // Nullable so "no answer yet" differs from any code; both the success and the failure
        // callback store into it.
        ServiceResponseCodes? code = null;
        p_call(c => code = c, c => code = c);
        GameStart.RunUntil(() => code != null, 100);
        // If neither callback runs within 100 steps, reading Value on the null code throws
        // InvalidOperationException and fails the test.
        return code.Value;
    }

    // A signed request from another player's client, with that player's session key.
    static string PostAs(Account p_account, string p_path, params string[] p_fields)
    {
        // An account that has no session key gets "key-" plus its id, valid for an hour, so the
        // server accepts the checksum below.
        if (p_account.SecretKey == string.Empty)
        {
            p_account.SecretKey = "key-" + p_account.ValladorId;
            p_account.KeyExpiry = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600;
        }
        List<KeyValuePair<string, string>> form = new List<KeyValuePair<string, string>>();
        form.Add(new KeyValuePair<string, string>("vallador_id", p_account.ValladorId));
        form.Add(new KeyValuePair<string, string>("device_id", p_account.DeviceId));
        // The extra fields come as name, value pairs in order, appended after the id and device
        // fields.
        for (int i = 0; i < p_fields.Length; i += 2)
        {
            form.Add(new KeyValuePair<string, string>(p_fields[i], p_fields[i + 1]));
        }
        string ts = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
        // The checksum covers only the values, joined with "|" in form order, followed by the
        // timestamp. Example for a friend request: "200000002|device-b|100000001|<ts>", keyed by
        // the sender's session key. ts and checksum are added after this so they are not part of
        // the joined string.
        string checksum = GameServer.Checksum(string.Join("|", form.Select(f => f.Value)) + "|" + ts, p_account.SecretKey);
        form.Add(new KeyValuePair<string, string>("ts", ts));
        form.Add(new KeyValuePair<string, string>("checksum", checksum));
        using (HttpClient client = new HttpClient())
        {
            // Blocks on the request and returns the raw response body, whose JSON includes the
            // server's "code".
            return client.PostAsync(GameStart.Server.ServiceUrl + p_path, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
        }
    }

    // Bob asks the player to be friends, and the player opens the social screen's requests: Bob's request.
    FriendCell RequestFromBob(out Account p_player, out Account p_bob, out SocialMenuScreen p_social)
    {
        Account bob = null;
        // The out parameter cannot be assigned inside a lambda, so the local captures the added
        // account and is copied out after boot.
        p_player = MenuScaffold.Boot(m_folder, a => bob = GameStart.Server.AddAccount("200000002", "device-b", "Bob"));
        p_bob = bob;
        // The request is posted before the social screen opens, so the screen's first fetch
        // already includes it.
        PostAs(bob, "api/friend/add", "to_vallador_id", p_player.ValladorId);
        p_social = OpenSocial();
        // Single asserts there is exactly one request cell.
        return Choose(p_social, SocialMenuScreen.Choice.FRIENDREQUEST).cells.Single();
    }

    [Fact]
    public void FriendRequestIsPendingForTheOtherAndApprovingListsBothAsFriends()
    {
        Account player, bob;
        SocialMenuScreen social;
        FriendCell request = RequestFromBob(out player, out bob, out social);
        Assert.Equal("Bob", request.labelPlayerName.text);
        Assert.True(request.m_acceptRequest.activeInHierarchy);
        UICamera.Notify(request.m_acceptRequest, "OnClick", null);
        Assert.True(GameStart.RunUntil(() => MenuScaffold.PopupText() == "Bob is now your friend.", 100));
        // Approving updates both accounts' friend lists on the server and clears the player's
        // pending request.
        Assert.Contains(bob.ValladorId, player.Friends);
        Assert.Contains(player.ValladorId, bob.Friends);
        Assert.Empty(player.Pending);

        // Closing the popup and going back returns to the social buttons, where the friend list
        // now shows exactly one friend.
        MenuScaffold.Press("BTN_OK");
        UICamera.Notify(social.backButton, "OnClick", null);
        Assert.Equal("Bob", Choose(social, SocialMenuScreen.Choice.FRIENDLIST).cells.Single().labelPlayerName.text);
    }

    [Fact]
    public void IgnoringAFriendRequestDeniesItAfterTheQuestion()
    {
        Account player, bob;
        SocialMenuScreen social;
        FriendCell request = RequestFromBob(out player, out bob, out social);
        Assert.True(request.m_ignoreRequest.activeInHierarchy);
        UICamera.Notify(request.m_ignoreRequest, "OnClick", null);
        // The ignore button first asks for confirmation; only after the yes does the pending
        // request go, and nobody becomes a friend.
        MenuScaffold.Press("BTN_YES");
        Assert.True(GameStart.RunUntil(() => player.Pending.Count == 0, 100));
        Assert.Empty(player.Friends.Concat(bob.Friends));
    }

    [Theory]
    [InlineData("bob", "Friend request sent.")]
    [InlineData("nobody", "No player has this ID.")]
    [InlineData("self", "You cannot add yourself.")]
    [InlineData("blocked", "This player does not accept your requests.")]
    [InlineData("requested", "You have already sent a request to this player.")]
    [InlineData("friend", "You are already friends.")]
    public void AddFriendPanelShowsTheServersAnswer(string p_case, string p_info)
    {
        Account bob = null;
        Account player = MenuScaffold.Boot(m_folder, a => bob = GameStart.Server.AddAccount("200000002", "device-b", "Bob"));
        switch (p_case)
        {
            // "blocked" puts the player in the other account's blocked list. "requested" records
            // that the player already asked. "friend" makes them friends on both sides.
            case "blocked": bob.Blocked.Add(player.ValladorId); break;
            case "requested": bob.Pending.Add(player.ValladorId); break;
            case "friend": bob.Friends.Add(player.ValladorId); player.Friends.Add(bob.ValladorId); break;
        }
        UIPopupController.Instance.ShowAddFriendPopup();
        GameStart.RunUntil(() => UIPopupController.Instance.currentPopup != null, 10);
        AddFriendPanel panel = UIPopupController.Instance.currentPopup.m_popupObj.GetComponent<AddFriendPanel>();
        // One step lets the panel fill its header with the player's id.
        EngineLoop.Step();
        Assert.Equal("Your ID: 100000001", panel.m_headerLabel.text);
        // 999 matches no account; "self" types the player's own id.
        panel.m_inputID.GetComponent<UIInput>().text = p_case == "nobody" ? "999" : p_case == "self" ? player.ValladorId : bob.ValladorId;
        MenuScaffold.Click(panel.transform.FindChild("BTN_ADD"));
        GameStart.RunUntil(() => panel.m_infoLabel.gameObject.activeSelf, 100);

        Assert.Equal(p_info, panel.m_infoLabel.text);
        // Worked: a new request adds the player to the other account's pending list, and
        // "requested" had it there already. Every refused case leaves it absent.
        Assert.Equal(p_case == "bob" || p_case == "requested", bob.Pending.Contains(player.ValladorId));
    }

    [Fact]
    public void DenyRemoveAndBlockTakeTheOtherPlayerAway()
    {
        Account bob = null, carl = null, dan = null;
        Account player = MenuScaffold.Boot(m_folder, a =>
        {
            bob = GameStart.Server.AddAccount("200000002", "device-b", "Bob");
            carl = GameStart.Server.AddAccount("200000003", "device-c", "Carl");
            dan = GameStart.Server.AddAccount("200000004", "device-d", "Dan");
            // The player holds one pending request from the second account and is a mutual friend
            // of the third and fourth.
            a.Pending.Add(bob.ValladorId);
            foreach (Account friend in new Account[] { carl, dan })
            {
                a.Friends.Add(friend.ValladorId);
                friend.Friends.Add(a.ValladorId);
            }
        });
        SocialManager social = SingletonComponent<SocialManager>.Instance;
        // Before the refresh calls below, approving is answered NONE and befriends nobody; the
        // request is still pending when DenyFriend succeeds later.
        Assert.Equal(ServiceResponseCodes.NONE, Call((ok, fail) => social.ApproveFriend(bob.ValladorId, ok, fail)));
        // These refreshes load page 0 of the client's lists; their answer codes are not checked.
        Call((ok, fail) => social.RefreshPendingFriendsList(0, ok, fail));
        Call((ok, fail) => social.RefreshFriendsList(0, ok, fail));

        Assert.Equal(ServiceResponseCodes.SUCCESS, Call((ok, fail) => social.DenyFriend(bob.ValladorId, ok, fail)));
        Assert.Equal(ServiceResponseCodes.SUCCESS, Call((ok, fail) => social.RemoveFriend(carl.ValladorId, ok, fail)));
        Assert.Equal(ServiceResponseCodes.SUCCESS, Call((ok, fail) => social.BlockFriend(dan.ValladorId, ok, fail)));

        Assert.Empty(social.GetPendingFriendsList());
        Assert.Empty(social.GetFriendsList());
        Assert.Empty(player.Pending);
        Assert.Empty(player.Friends);
        Assert.Empty(carl.Friends.Concat(dan.Friends));
        // After the block, that player's new request to this one is refused with code 501.
        Assert.Contains("\"code\":501", PostAs(dan, "api/friend/add", "to_vallador_id", player.ValladorId));
        // The removed friend is no longer in the client's list, so a second removal is answered
        // NONE.
        Assert.Equal(ServiceResponseCodes.NONE, Call((ok, fail) => social.RemoveFriend(carl.ValladorId, ok, fail)));
    }

    [Fact]
    public void AGiftIsSentOncePerCooldown()
    {
        Account bob = null, carl = null;
        Account player = MenuScaffold.Boot(m_folder, a =>
        {
            bob = GameStart.Server.AddAccount("200000002", "device-b", "Bob");
            carl = GameStart.Server.AddAccount("200000003", "device-c", "Carl");
            a.Friends.Add(bob.ValladorId);
            bob.Friends.Add(a.ValladorId);
        });
        SocialManager social = SingletonComponent<SocialManager>.Instance;
        Call((ok, fail) => social.RefreshFriendsList(0, ok, fail));

        Assert.Equal(ServiceResponseCodes.SUCCESS, Call((ok, fail) => social.SendGift(bob.ValladorId, ok, fail)));
        // A second gift to the same friend within the cooldown is refused, and a non-friend is
        // answered NONE and receives nothing.
        Assert.Equal(ServiceResponseCodes.EXCEPTION_FRIEND_IN_COOL_DOWN, Call((ok, fail) => social.SendGift(bob.ValladorId, ok, fail)));
        Assert.Equal(ServiceResponseCodes.NONE, Call((ok, fail) => social.SendGift(carl.ValladorId, ok, fail)));

        Assert.Equal(1, bob.Character.PremiumGachaGiftTicket);
        // The gift arrives as one premium gacha gift ticket, and the receiver records the sender
        // by name, the player's default "Slayer".
        Assert.Equal(new string[] { "Slayer" }, bob.GiftSenders);
        Assert.Equal(0, carl.Character.PremiumGachaGiftTicket);
    }

    // The connect button signs in the device's Facebook user: the server holds its id, token and name, its Facebook friends
    // who play become friends, and the friend buttons show in place of the connect button.
    [Fact]
    public void FacebookConnectSignsInAndBefriendsTheUsersFacebookFriendsWhoPlay()
    {
        Account bob = null;
        Account player = MenuScaffold.Boot(m_folder, a =>
        {
            bob = GameStart.Server.AddAccount("200000002", "device-b", "Bob");
            bob.FacebookId = "2000002";
            // The file describes the device's Facebook user: its id and name come first, and later
            // lines list ids. Of these, only 2000002 belongs to an account on the server.
            File.WriteAllLines(Path.Combine(Application.persistentDataPath, "facebook_account.txt"), new string[] { "2000001", "Ann Lee", "", "2000002", "2000003" });
        });
        SocialMenuScreen social = OpenSocial();
        GameObject[] buttons = social.m_socialPanel.buttons;
        Assert.False(buttons[(int)SocialMenuScreen.Choice.FRIENDLIST].activeSelf || buttons[(int)SocialMenuScreen.Choice.GIFT].activeSelf);

        UICamera.Notify(buttons[(int)SocialMenuScreen.Choice.FBCONNECT], "OnClick", null);

        // Waits up to 60 steps for both the Facebook friend to be added and the player's Facebook
        // id to be stored.
        Assert.True(GameStart.RunUntil(() => player.Friends.Contains(bob.ValladorId) && player.FacebookId != string.Empty, 60));
        // The server keeps the Facebook name shortened to the first name and last initial.
        Assert.Equal(new string[] { "2000001", "Ann L." }, new string[] { player.FacebookId, player.Name });
        Assert.NotEqual(string.Empty, player.FacebookToken);
        // The client's save holds the same Facebook id as the server.
        Assert.Equal("2000001", SingletonComponent<SaveData>.Instance.GameData.FBID);
        Assert.False(buttons[(int)SocialMenuScreen.Choice.FBCONNECT].activeSelf);
        // The connect button is now hidden, so Choose goes straight to the friend list.
        Assert.Equal("Bob", Choose(social, SocialMenuScreen.Choice.FRIENDLIST).cells.Single().labelPlayerName.text);
    }

    [Fact]
    public void TwitterAndWeiboSignInsAnsweredNotSignedInSendNothing()
    {
        Account player = MenuScaffold.Boot(m_folder);
        int twitterIdQueries = 0;
        Action query = () => twitterIdQueries++;
        // The handler is removed again after the run so later tests do not count into it. A zero
        // count means the game never asked Twitter for a user id.
        ValladorPlatformManager.OnTwitterGetUserIdFailed += query;
        SingletonComponent<SocialNetworkManager>.Instance.LoginSocialNetwork(SocialNetworkType.Twitter);
        EngineLoop.Run(3);
        ValladorPlatformManager.OnTwitterGetUserIdFailed -= query;
        Assert.Equal(0, twitterIdQueries);

        bool ran = false;
        // Called before any Weibo component exists, then again with an expired token once one
        // does, and then on the second Weibo component; none of the actions may run.
        WeiboMod.DoAction(w => ran = true);
        new GameObject("Weibo").AddComponent<WeiboMod>();
        EngineLoop.Step();
        PlayerPrefs.SetString("access_token", "expired");
        WeiboMod.DoAction(w => ran = true);
        UniWeibo weibo = new GameObject("UniWeibo").AddComponent<UniWeibo>();
        EngineLoop.Step();
        UniWeibo.DoAction(w => ran = true);
        EngineLoop.Run(3);

        Assert.False(ran);
        Assert.False(WeiboMod.Ptr.IsLogin() || weibo.IsLogin());
        // Two WebViewObject instances are found after both Weibo components start, and neither
        // component reports a sign-in.
        Assert.Equal(2, UnityEngine.Object.FindObjectsOfType(typeof(WebViewObject)).Length);
        Assert.Equal(string.Empty, player.WeiboId);
        Assert.Empty(player.Friends);
    }
}
