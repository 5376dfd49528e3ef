using System;
using System.IO;
using System.Linq;
using StandInServer;
using UnityEngine;
using Xunit;

public class SocialTests : IDisposable
{
    readonly string m_folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        GameStart.End();
        if (Directory.Exists(m_folder))
        {
            Directory.Delete(m_folder, true);
        }
    }

    static SocialMenuScreen OpenSocial()
    {
        UICamera.Notify(MainMenu.Instance.bottomBar.m_buttons[(int)MainMenu.Menu.Social].gameObject, "OnClick", null);
        GameStart.RunUntil(() => MainMenu.Instance.currScreen is SocialMenuScreen && MainMenu.Instance.currScreen.currentPanel != null, 300);
        EngineLoop.Step();
        return (SocialMenuScreen)MainMenu.Instance.currScreen;
    }

    // The friend buttons show only to a player signed in to Facebook: the screen gets the click as the button would send it.
    static FriendGrid Choose(SocialMenuScreen p_screen, SocialMenuScreen.Choice p_choice)
    {
        p_screen.SendMessage("OnButtonClick", p_screen.m_socialPanel.buttons[(int)p_choice]);
        FriendGrid grid = MainMenu.Instance.m_sharedFriendSelectPanel.m_friendListGrid;
        GameStart.RunUntil(() => grid.cells.Count > 0 || CommunityScaffold.Popups().Count > 0, 100);
        return grid;
    }

    // Runs a SocialManager call to its answer: the code its callback got.
    static ServiceResponseCodes Call(Action<SocialManager.SocialCallback, SocialManager.SocialCallback> p_call)
    {
        ServiceResponseCodes? code = null;
        p_call(c => code = c, c => code = c);
        GameStart.RunUntil(() => code != null, 100);
        return code.Value;
    }

    [Fact]
    public void FriendRequestIsPendingForTheOtherAndApprovingListsBothAsFriends()
    {
        Account bob = null;
        Account player = CommunityScaffold.Boot(m_folder, a => bob = GameStart.Server.AddAccount("200000002", "device-b", "Bob"));
        CommunityScaffold.PostAs(bob, "api/friend/add", "to_vallador_id", player.ValladorId);
        SocialMenuScreen social = OpenSocial();

        FriendCell request = Choose(social, SocialMenuScreen.Choice.FRIENDREQUEST).cells.Single();
        Assert.Equal("Bob", request.labelPlayerName.text);
        Assert.True(request.m_acceptRequest.activeInHierarchy);
        UICamera.Notify(request.m_acceptRequest, "OnClick", null);
        Assert.True(GameStart.RunUntil(() => CommunityScaffold.ShownPopupText() == "Bob is now your friend.", 100));
        Assert.Contains(bob.ValladorId, player.Friends);
        Assert.Contains(player.ValladorId, bob.Friends);
        Assert.Empty(player.Pending);

        CommunityScaffold.Press("OnClose");
        UICamera.Notify(social.backButton, "OnClick", null);
        Assert.Equal("Bob", Choose(social, SocialMenuScreen.Choice.FRIENDLIST).cells.Single().labelPlayerName.text);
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
        Account player = CommunityScaffold.Boot(m_folder, a => bob = GameStart.Server.AddAccount("200000002", "device-b", "Bob"));
        switch (p_case)
        {
            case "blocked": bob.Blocked.Add(player.ValladorId); break;
            case "requested": bob.Pending.Add(player.ValladorId); break;
            case "friend": bob.Friends.Add(player.ValladorId); player.Friends.Add(bob.ValladorId); break;
        }
        GameObject prefab = GameStart.Prefab("ADD_FRIEND_POPUP", typeof(AddFriendPanel));
        AddFriendPanel panel = prefab.GetComponent<AddFriendPanel>();
        panel.m_headerLabel = GameStart.Label(prefab, "Header");
        panel.m_inputID = GameStart.Label(prefab, "Input");
        panel.m_infoLabel = GameStart.Label(prefab, "Info");
        EngineLoop.AddPrefab("UI/Prefabs/POPUPS/ADD_FRIEND_POPUP", prefab);

        UIPopupController.Instance.ShowAddFriendPopup();
        GameStart.RunUntil(() => UIPopupController.Instance.currentPopup != null, 10);
        panel = UIPopupController.Instance.currentPopup.m_popupObj.GetComponent<AddFriendPanel>();
        EngineLoop.Step();
        Assert.Equal("Your ID: 100000001", panel.m_headerLabel.text);
        panel.m_inputID.text = p_case == "nobody" ? "999" : p_case == "self" ? player.ValladorId : bob.ValladorId;
        panel.SendMessage("OnAddFriend");
        GameStart.RunUntil(() => panel.m_infoLabel.gameObject.activeSelf, 100);

        Assert.Equal(p_info, panel.m_infoLabel.text);
        Assert.Equal(p_case == "bob" || p_case == "requested", bob.Pending.Contains(player.ValladorId));
    }

    [Fact]
    public void DenyRemoveAndBlockTakeTheOtherPlayerAway()
    {
        Account bob = null, carl = null, dan = null;
        Account player = CommunityScaffold.Boot(m_folder, a =>
        {
            bob = GameStart.Server.AddAccount("200000002", "device-b", "Bob");
            carl = GameStart.Server.AddAccount("200000003", "device-c", "Carl");
            dan = GameStart.Server.AddAccount("200000004", "device-d", "Dan");
            a.Pending.Add(bob.ValladorId);
            foreach (Account friend in new Account[] { carl, dan })
            {
                a.Friends.Add(friend.ValladorId);
                friend.Friends.Add(a.ValladorId);
            }
        });
        SocialManager social = SingletonComponent<SocialManager>.Instance;
        Assert.Equal(ServiceResponseCodes.NONE, Call((ok, fail) => social.ApproveFriend(bob.ValladorId, ok, fail)));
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
        Assert.Contains("\"code\":501", CommunityScaffold.PostAs(dan, "api/friend/add", "to_vallador_id", player.ValladorId));
        Assert.Equal(ServiceResponseCodes.NONE, Call((ok, fail) => social.RemoveFriend(carl.ValladorId, ok, fail)));
    }

    [Fact]
    public void AGiftIsSentOncePerCooldown()
    {
        Account bob = null, carl = null;
        Account player = CommunityScaffold.Boot(m_folder, a =>
        {
            bob = GameStart.Server.AddAccount("200000002", "device-b", "Bob");
            carl = GameStart.Server.AddAccount("200000003", "device-c", "Carl");
            a.Friends.Add(bob.ValladorId);
            bob.Friends.Add(a.ValladorId);
        });
        SocialManager social = SingletonComponent<SocialManager>.Instance;
        Call((ok, fail) => social.RefreshFriendsList(0, ok, fail));

        Assert.Equal(ServiceResponseCodes.SUCCESS, Call((ok, fail) => social.SendGift(bob.ValladorId, ok, fail)));
        Assert.Equal(ServiceResponseCodes.EXCEPTION_FRIEND_IN_COOL_DOWN, Call((ok, fail) => social.SendGift(bob.ValladorId, ok, fail)));
        Assert.Equal(ServiceResponseCodes.NONE, Call((ok, fail) => social.SendGift(carl.ValladorId, ok, fail)));

        Assert.Equal(1, bob.Character.PremiumGachaGiftTicket);
        Assert.Equal(new string[] { "Slayer" }, bob.GiftSenders);
        Assert.Equal(0, carl.Character.PremiumGachaGiftTicket);
    }

    [Fact]
    public void FacebookSignInAnsweredNotSignedInKeepsTheConnectButtonAndShowsTheFailure()
    {
        Account player = CommunityScaffold.Boot(m_folder);
        SocialMenuScreen social = OpenSocial();
        GameObject[] buttons = social.m_socialPanel.buttons;
        Assert.True(buttons[(int)SocialMenuScreen.Choice.FBCONNECT].activeSelf);
        Assert.False(buttons[(int)SocialMenuScreen.Choice.FRIENDLIST].activeSelf || buttons[(int)SocialMenuScreen.Choice.GIFT].activeSelf);

        UICamera.Notify(buttons[(int)SocialMenuScreen.Choice.FBCONNECT], "OnClick", null);
        EngineLoop.Run(5);
        Assert.True(buttons[(int)SocialMenuScreen.Choice.FBCONNECT].activeSelf);

        GameObject prefab = GameStart.Prefab("PLAYER_PROFILE_POPUP", typeof(PlayerProfilePopup));
        GameStart.Child(prefab, "Player_Weibo");
        GameObject facebook = GameStart.Child(prefab, "Player_Facebook");
        GameStart.Label(GameStart.Child(facebook, "Connected"), "Label (player_name)");
        GameObject connect = GameStart.Child(GameStart.Child(facebook, "Not Connected"), "Connect", typeof(UIButton), typeof(BoxCollider));
        GameStart.Message(connect.transform, prefab);
        EngineLoop.AddPrefab("UI/Prefabs/POPUPS/PLAYER_PROFILE_POPUP", prefab);
        UICamera.Notify(MainMenu.Instance.topBar.buttonVallador.gameObject, "OnClick", null);
        GameStart.RunUntil(() => GameObject.Find("Not Connected") != null, 10);
        UICamera.Notify(GameObject.Find("Not Connected/Connect"), "OnClick", null);

        Assert.True(GameStart.RunUntil(() => CommunityScaffold.ShownPopupText() == "facebook_login_failed", 10));
        Assert.Equal(string.Empty, player.FacebookId);
        Assert.Equal(string.Empty, SingletonComponent<SaveData>.Instance.GameData.FBID);
    }

    [Fact]
    public void TwitterAndWeiboSignInsAnsweredNotSignedInSendNothing()
    {
        Account player = CommunityScaffold.Boot(m_folder);
        int twitterIdQueries = 0;
        Action query = () => twitterIdQueries++;
        ValladorPlatformManager.OnTwitterGetUserIdFailed += query;
        SingletonComponent<SocialNetworkManager>.Instance.LoginSocialNetwork(SocialNetworkType.Twitter);
        EngineLoop.Run(3);
        ValladorPlatformManager.OnTwitterGetUserIdFailed -= query;
        Assert.Equal(0, twitterIdQueries);

        bool ran = false;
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
        Assert.Equal(2, UnityEngine.Object.FindObjectsOfType(typeof(WebViewObject)).Length);
        Assert.Equal(string.Empty, player.WeiboId);
        Assert.Empty(player.Friends);
    }
}
