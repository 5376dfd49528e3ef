/*
 * Logs the player into Weibo with OAuth, publishes itself through Ptr at Start and runs callers'
 * actions once a client exists. Login first tries a token saved in PlayerPrefs; otherwise it opens
 * a web view on the authorize page, exchanges the code from the redirect for a token, builds the
 * client and runs the pending action. After a web login, it links the Weibo ID to the game account
 * and sends the friend UIDs to the game server one page at a time. WeiboUIInviteDlg shows friends
 * in pages, posts an invite status per clicked cell, and loads profile pictures through
 * WeiboUILogic, which downloads them one after another into a cache.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Text;

using NetDimension.Weibo;
using NetDimension.Weibo.Entities;

public class WeiboMod : MonoBehaviour 
{
    /// <summary>
    /// Signature that GetUsers needs from a Weibo user-listing call such as Friendships.Friends:
    /// UID, screen name, page size, cursor and a trim flag.
    /// </summary>
    private delegate user.Collection user_list_func(string uid, string screenName, int count, int cursor, bool trimStatus);

    private string AppKey = "YOUR_WEIBO_APP_KEY";
    private string AppSecrect = "YOUR_WEIBO_APP_SECRET";
    private string CallbackUrl = "https://api.weibo.com/oauth2/default.html";
    /// <summary>
    /// Session for the current login attempt, replaced on each re-login or fresh login.
    /// </summary>
    private OAuth _oauth = null;
    /// <summary>
    /// Set only by CreateClient after the token is verified; IsLogin and every API path check it.
    /// </summary>
    private Client _client = null;
    /// <summary>
    /// Login web view, alive only between OpenURL and WebCallback.
    /// </summary>
    private WebViewObject _web_view = null;
    /// <summary>
    /// Assigned in Start, so DoAction drops actions issued before any instance has started.
    /// </summary>
    private static WeiboMod _this = null;
    /// <summary>
    /// Action held during a web login and run, then cleared, in PlayerLogedIn; a newer
    /// LoginDoAction overwrites it, so only the latest waiting action runs.
    /// </summary>
    private Action<WeiboMod> _action = null;

    // manager references
    private Services m_services;
    /// <summary>
    /// Filled by GetManagers; UpdateLocalPlayerName and OnWeiboIDUpdated write its name and wbid.
    /// </summary>
    private Models.CharacterAccountDetails m_playerDetails;

    // weibo info info
    private string m_userWeiboID = string.Empty;

    // fetching friends
    private int m_pageIndex;

    /// <summary>
    /// Static entry point for other classes: it forwards to LoginDoAction on the started instance,
    /// or only logs a warning and drops the action when none has started.
    /// </summary>
    public static void DoAction(Action<WeiboMod> action)
    {
        if (Ptr == null)
        {
            Dbg.LogWarn("Ptr is null.", Dbg.NBLogType.COMMON_WARNING);
            return;
        }

        Ptr.LoginDoAction(action);
    }

    public static WeiboMod Ptr { get { return _this; } }
    public Client Client { get { return _client; } }
    /// <summary>
    /// True once CreateClient has built a client from a verified token.
    /// </summary>
    public bool IsLogin() { return _client != null ? true : false; }
    
    /// <summary>
    /// Has three outcomes. With a client, the action runs at once. Else a saved token that verifies
    /// builds the client and the action runs. Else the action is stored and a web login opens, so
    /// the action runs later, possibly frames afterwards, or never if the login fails.
    /// </summary>
    public void LoginDoAction(Action<WeiboMod> action)
    {
        if (IsLogin())
        {
            if (action != null) // login complete
            {
                action(this);
            }
            return;
        }

        // if login expired, try re-login
        string _access_token = LoadAccessToken();
        // LoadAccessToken gives an empty string when nothing was saved; a saved token that fails
        // verification falls through to the web login below.
        if (!string.IsNullOrEmpty(_access_token))
        {
            Debug.Log ("[WEIBO] Login expired, try relogin.");
            // Session built from the stored token with no callback URL; CreateClient checks it
            // with Weibo before building a client.
            _oauth = new OAuth (AppKey, AppSecrect, _access_token, null);
            if (CreateClient ())
            {
                if (action != null) // login complete
                {
                    action(this);
                }
                return;
            }
        }

        // not login yet : login
        Debug.Log ("[WEIBO] not Login yet. login...");
        // Fresh session carrying the callback URL, so the authorize page redirects there with the
        // code that PlayerLogedIn parses.
        _oauth = new OAuth (AppKey, AppSecrect, CallbackUrl);
        string url = _oauth.GetAuthorizeURL(ResponseType.Code, null, DisplayType.Mobile);
        _action = action; // will call after login complete

        OpenURL(url);
    }

    void Start () 
    {
        _this = this;

        UnsafeSecurityPolicy.Instate ();

        DontDestroyOnLoad (this);
    }


    void SaveAccessToken(string Token)
    {
        PlayerPrefs.SetString ("access_token", Token);
    }
    string LoadAccessToken()
    {
        return PlayerPrefs.GetString ("access_token");
    }
    void OpenURL(string Url)
    {
        Debug.Log ("[WEBVIEW] open URL:" + Url);

        // Each call creates a new WebViewObject game object, and WebCallback destroys it after the
        // first URL it reports.
        _web_view = new GameObject ("WebViewObject").AddComponent<WebViewObject>();

        _web_view.Init (WebCallback); // set web callback
        _web_view.LoadURL (Url);
        _web_view.SetVisibility (true);
    }
    /// <summary>
    /// Each URL the web view reports is passed to PlayerLogedIn as the redirect before the view is
    /// hidden and destroyed.
    /// </summary>
    void WebCallback (string url)
    {
        Debug.Log (String.Format ("[WEBVIEW] URL : {0}", url));

        PlayerLogedIn (url);
        if (_web_view != null)
        {
            _web_view.SetVisibility (false);
            Destroy (_web_view.gameObject);
        }
        _web_view = null;
    }

    /// <summary>
    /// Verifies the token now held in _oauth. On success it saves the token for the next launch and
    /// builds the client that IsLogin tests; on failure it returns false and leaves _client as it
    /// was.
    /// </summary>
    bool CreateClient ()
    {
        if (!VerifierToken ())
        {
            Debug.Log ("[WEIBO] token is empty. login failed");
            return false;
        }

        Debug.Log ("[WEIBO] token received.");
        SaveAccessToken (_oauth.AccessToken);

        _client = new Client (_oauth);
        return true;
    }
    void PlayerLogedIn (string url)
    {
        // Takes everything after the last code=, so a redirect ending in ?code=abc123 gives
        // abc123; without code=, LastIndexOf is -1 and Substring(4) keeps the URL from its fifth
        // character.
        int start_idx = url.LastIndexOf ("code=");
        string Code = url.Substring (start_idx + 5);

        Debug.Log ("[WEIBO] Code received.");
        // CreateClient reads the token from _oauth rather than from this return value.
        AccessToken token = _oauth.GetAccessTokenByAuthorizationCode (Code);

        if (CreateClient ()) 
        {
            if(_action != null) // login complete
            {
                _action(this);;
            }
            // Cleared so that a later login does not run the same action again.
            _action = null;

            // For now we wlll do this after we've logged in into Weibo
            UpdateMSServerWeiboID();
            // This and the ID update both need GetManagers to succeed, so they do nothing without
            // the managers or player details.
            SendAllFriendsPage();
        }
    }
    /// <summary>
    /// True only when Weibo reports the current token as valid.
    /// </summary>
    bool VerifierToken ()
    {
        TokenResult ret = _oauth.VerifierAccessToken ();
        return ret == TokenResult.Success;
    }
    
    /// <summary>
    /// Gathers what the server calls need: the Weibo UID, the Services singleton and the player
    /// details. Returns false when there is no client, a manager is missing or the player has no
    /// details. On false, m_playerDetails keeps whatever an earlier successful call stored.
    /// </summary>
    bool GetManagers() 
    {
        if (_client == null) 
        {
            Dbg.LogWarn("Client is not connected to Weibo yet.", Dbg.NBLogType.COMMON_WARNING);
            return false;
        }
        m_userWeiboID = _client.API.Account.GetUID ();

        // Retrieve Managers
        m_services = SingletonComponent<Services>.Instance;

       // Make sure all the managers are ready
        if (PlayerDataManager.Instance == null ||
	        m_services == null ||
            SaveData.Instance == null)
        {
            Dbg.Log("Missing Managers.", Dbg.NBLogType.COMMON_LOG);
            return false;
        }

        PlayerData playerData = PlayerDataManager.Instance.GetPlayerData();
        if (playerData.details == null) 
        {
            Dbg.LogWarn("The user doesn't have playerData details.", Dbg.NBLogType.COMMON_WARNING);
            return false;
        }

        m_playerDetails = playerData.details;

        return true;
    }

    bool CanUpdateWeiboID()
    {
        // Links only when the stored wbid is the empty string, so an account already holding a
        // Weibo ID is left alone.
        return GetManagers() && m_playerDetails.wbid == string.Empty;
    }

    void UpdateMSServerWeiboID()
    {
        // Whether a TutorialManager exists and is enabled is sent along with the account update;
        // it is false when there is no TutorialManager.
        bool tutorial_handler = (TutorialManager.Instance != null)? TutorialManager.Instance.enabled : false;
        if (CanUpdateWeiboID())
        {
            // First update the player name locally.
            UpdateLocalPlayerName();

            // Now update the account on MS Server
            m_services.CreateOrUpdateValladorAccount(
                m_services.ValladorId,
                m_services.DeviceId,
                SaveData.Instance.GameData.CharacterName,
                NBUnity.ExpandedToIso2(SaveData.Instance.GameData.Language),
                SaveData.Instance.GameData.FBID,
                SaveData.Instance.GameData.FBToken,
                m_userWeiboID,
                tutorial_handler,
                new Services.ServiceHandle.ServiceCompleteCallback(OnWeiboIDUpdated),
                new Services.ServiceHandle.ServiceErrorCallback(OnWeiboIDUpdateFail)
            );
        }
    }

    void UpdateLocalPlayerName()
    {
        // Returns without changes when there is no client, the privacy query returns null, or the
        // player data or main menu is missing.
        if (_client == null || _client.API.Account.GetPrivacy() == null || PlayerDataManager.Instance == null || MainMenu.Instance == null) 
        {
            return;
        }

        // Looks up the logged-in user's profile so the Weibo screen name becomes the character
        // name.
        user.Entity e = _client.API.Users.Show(m_userWeiboID);
        if (e == null)
        {
            Dbg.LogError("Cannot find User ID in Weibo Users.", Dbg.NBLogType.COMMON_ERROR);
            return;
        }

        SaveData.Instance.GameData.CharacterName = e.Name;

        // Update the character name on the HUD
        m_playerDetails.name = SaveData.Instance.GameData.CharacterName;
        // Written locally before the server answers; OnWeiboIDUpdated writes it again on success.
        m_playerDetails.wbid = m_userWeiboID;
        // Saves to PlayerPrefs first, then copies the name into the player data and refreshes the
        // main menu so the new name is shown.
        SaveData.Instance.SaveDataToPlayerPrefs();
        PlayerDataManager.Instance.GetPlayerData().Name = SaveData.Instance.GameData.CharacterName;
        MainMenu.Instance.Refresh(10000.0f);
    }

    /// <summary>
    /// Server success callback; it records the ID only when both the details and the ID are
    /// present.
    /// </summary>
    private void OnWeiboIDUpdated(Services.ServiceHandle p_handle)
    {
        if ( m_playerDetails != null && m_userWeiboID != string.Empty )
        {
            m_playerDetails.wbid = m_userWeiboID;
            Dbg.Log("Weibo ID updated : " + m_userWeiboID, Dbg.NBLogType.COMMON_LOG);
        }
    }

    private void OnWeiboIDUpdateFail(Services.ServiceHandle p_handle, string p_error)
    {
        Dbg.LogWarn("Could not update Weibo ID : " + p_error, Dbg.NBLogType.COMMON_WARNING);
    }

    /// <summary>
    /// Sends the page of up to 100 friend UIDs at m_pageIndex to the server. Success calls
    /// GetNextPage, which advances the index and calls back here, so pages go out in order until
    /// Weibo returns an empty page. A failure only logs and ends the chain.
    /// </summary>
    private void SendFriendPage()
    {   
        // Prepare FriendsMap<Page, UIDList>
        Dictionary<int, List<string>> FriendsMap = new Dictionary<int, List<string>>();
        // Page size used for both the Weibo request and the server batch.
        int Count = 100;

        // Request the UID list from Weibo
        List<string> uid_list = new List<string>();
        Dbg.Log("Sending Weibo Friend page : " + m_pageIndex, Dbg.NBLogType.COMMON_LOG);
        // GetFriendList returns an empty array, not null, when there is no client or the listing
        // has ended.
        WeiboUser[] friendList = GetFriendList(m_pageIndex, Count);
        if (friendList == null || friendList.Length == 0)
        {
            Dbg.Log("No more friend to send to MS Server.", Dbg.NBLogType.COMMON_LOG);
            return;
        }
        
        for(int i = 0; i < friendList.Length; ++i)
        {
            if (friendList[i] != null)
            {
                uid_list.Add(friendList[i].uid);
            }
        }
        FriendsMap.Add(m_pageIndex, uid_list);
        PrintPageMap(FriendsMap);

        // Send the list to the server
        m_services.AddWeiboFriend(m_services.ValladorId, m_services.DeviceId, uid_list,
                new Services.ServiceHandle.ServiceCompleteCallback(GetNextPage),
                new Services.ServiceHandle.ServiceErrorCallback(AddWeiboFriendFail)
                );
    }

    /// <summary>
    /// Starts again from page 0 on each call; GetManagers must succeed first so that m_services is
    /// set before the first AddWeiboFriend.
    /// </summary>
    void SendAllFriendsPage()
    {
        if (!GetManagers())
        {
            return;
        }

        m_pageIndex = 0;
        SendFriendPage();
    }

    void GetNextPage( Services.ServiceHandle p_handle)
    { 
        // Only called after the server accepts the current page, so at most one friend batch is in
        // flight.
        m_pageIndex ++;

        SendFriendPage();
    }

    void AddWeiboFriendFail( Services.ServiceHandle p_handle, string p_error) 
    {
        Dbg.LogWarn("Could not add weibo friend to MS Server : " + p_error, Dbg.NBLogType.COMMON_WARNING);
    }

    /// <summary>
    /// Logs each page index followed by its UIDs, one per line, skipping null entries.
    /// </summary>
    void PrintPageMap(Dictionary<int, List<string>> p_pageMap)
    {
        if (p_pageMap == null) {
            return;
        }
        StringBuilder builder = new StringBuilder();
        // Display all friends
        foreach (int pageIndex in p_pageMap.Keys)
        {
            builder.AppendLine("PageIndex:" + pageIndex);
            List<string> uid_list = p_pageMap[pageIndex];
            for (int i = 0; i < uid_list.Count; ++i) {
                if (uid_list[i] != null) 
                {
                    builder.AppendLine(uid_list[i]);
                }    
            }
        }
        Dbg.Log("Weibo friends :\n" + builder.ToString(), Dbg.NBLogType.COMMON_LOG);
    }

    /// <summary>
    /// Fetches one page from a listing call and adds each user to user_list keyed by UID, skipping
    /// users with no ID or an ID already present. Returns false only when the next cursor is 0 and
    /// no users came back; otherwise it returns true, even if nothing was added.
    /// </summary>
    bool GetUsers(user_list_func collection, ref Dictionary<string, WeiboUser> user_list, int page_idx, int entities_per_page)
    {
        // Offset cursor: page 2 with 20 per page asks for entries starting at 40.
        int start_index = page_idx * entities_per_page; // Will be used as cursor

        // Each page asks Weibo again for the logged-in user's UID, which is the account whose list
        // is read.
        string uid = _client.API.Account.GetUID();

        user.Collection user_entity = collection(uid, string.Empty, entities_per_page, start_index, true);

        // Get next cursor
        int next_cursor = 0;
        // A missing or non-numeric NextCursor leaves next_cursor at 0.
        Int32.TryParse(user_entity.NextCursor, out next_cursor);
        if (next_cursor == 0 && user_entity.Users == null)
        {   // if cursor is 0 and nothing was returned - no more users
            return false;
        }

        // gather users
        IEnumerable<user.Entity> users_list = user_entity.Users;

        foreach(var item in users_list)
        {
            // get user id
            var user_id = item.ID;
            if (string.IsNullOrEmpty(user_id))
                continue;

            // try get user name (maybe null)
            var user_nick = item.Name;
            if (string.IsNullOrEmpty(user_nick))
            {   // if user name is null - show user id instead of nickname
                user_nick = user_id;
            }

            // check duplicates
            if (user_list.ContainsKey(user_id))
                continue;

            WeiboUser wbUser = new WeiboUser();
            wbUser.uid = user_id;
            wbUser.name = user_nick;
            wbUser.imgUrl = item.ProfileImageUrl;

            // add to list
            user_list[user_id] = wbUser;
        } // foreach(var item in users_list)
         
        return true;
    }

    /// <summary>
    /// Returns page page_idx of the logged-in user's friends, at most ent_per_page of them, with
    /// duplicates removed by UID. Returns an empty array when there is no client or the page is
    /// past the end.
    /// </summary>
    public WeiboUser[] GetFriendList(int page_idx, int ent_per_page)
    {
        if (_client == null)
        {
            return new WeiboUser[0];    // empty array
        }
        
        Dictionary<string,WeiboUser> user_list = new Dictionary<string, WeiboUser>();
        
        // get new users from followed list (followers)
        bool ret;
        ret = GetUsers(_client.API.Friendships.Friends, ref user_list, page_idx, ent_per_page);
        if (ret == false)
        {
            return new WeiboUser[0];    // empty array
        }
        
        List<WeiboUser> myList = new List<WeiboUser>(user_list.Values);

        return myList.ToArray();
    }
    
}

// Weibo UIInviteDlg
public class WeiboUIInviteDlg : MonoBehaviour
{
    /// <summary>
    /// Constants.
    /// </summary>
    private const int m_displayerPerPage = 20;

    /// <summary>
    /// Dictionary n Data.
    /// </summary>
    private WeiboUser[] m_users;	
	/// <summary>
	/// Maps each shown user's UID to its cell so SetupPicture can find it when a picture arrives;
	/// SetupCells rebuilds it for every page.
	/// </summary>
	private Dictionary<string, WeiboFriendCell> m_idToCell;
	
    /// <summary>
    /// Various Page Management member variables.
    /// </summary>
    private int m_pageIndex = 0;
    [SerializeField] private UIButton m_previousButton = null;
    [SerializeField] private UIButton m_nextButton = null;

    /// <summary>
    /// Click Sent Feedback Label & Grid.
    /// </summary>
    [SerializeField] private UILabel m_sentLabel;
    /// <summary>
    /// Grid that holds the cells; SetupCells builds nothing without it.
    /// </summary>
    [SerializeField] private WeiboFriendGrid m_grib = null;
	
    /// <summary>
    /// Weibo UILogic reference
    /// </summary>
    private WeiboUILogic m_logic = new WeiboUILogic();
	
    /// <summary>
    /// Boolean to remember if any successful 'Invite' result has been received...
    /// </summary>
    private bool m_hasSentInvites = false;
	
    /// <summary>
    /// Popup callbacks.
    /// </summary>
    public PopupCallback m_invitesSentCallback;
    public PopupCallback m_invitesCanceledCallback;

    /// <summary>
    /// Greys Previous on page 0 and loads the first page, which may open the Weibo login web view
    /// if no client exists yet.
    /// </summary>
    private void Awake()
    {
        if (m_previousButton != null)
        {
            m_previousButton.SetButtonGrey(m_pageIndex == 0);
        }

        GetFriendsOnPage(m_pageIndex);
    }
    private void OnEnable()
    {
        #region Other Label Twinkings
        // Disable Labels by Default...
        if (m_sentLabel != null)
        {
            m_sentLabel.gameObject.SetActiveRecursively(false);
        }
        #endregion
    }
    /// <summary>
    /// The clicked object sits under its WeiboFriendCell, which is found on its parent. Each friend
    /// is invited at most once: InviteSent is set and the button greyed as soon as the post is
    /// requested, before Weibo answers.
    /// </summary>
    private void OnInviteClicked(GameObject cell)
    {
        if (null == cell || cell.transform.parent == null)
        {
            return;
        }

        WeiboFriendCell weibo_cell = cell.transform.parent.GetComponent<WeiboFriendCell>();
        if ( weibo_cell == null || weibo_cell.data == null || weibo_cell.data.InviteSent )
        {
            return;
        }

        Dbg.Log ("WeiboUIInviteDlg.OnInviteClicked " + weibo_cell.data.name, Dbg.NBLogType.COMMON_LOG);

        m_logic.SendInvitation(weibo_cell.data.name, OnInviteCallback);

        weibo_cell.data.InviteSent = true;

        var button = cell.GetComponent<UIButton>();
        if (button != null)
        {
            button.SetButtonGrey(true);
        }

        if (JobManager.Instance != null)
        {
            // Shows the Sent label for two seconds; skipped when there is no JobManager.
            JobManager.Instance.StartCoroutine(ShowInviteSent());
        }
    }

    /// <summary>
    /// Callback from when weibo is send
    /// </summary>
    private void OnInviteCallback(ServiceResponseCodes p_code)
    {
        // OR-ed in so that one success stays recorded even if later invites fail; it decides which
        // close callback fires.
        m_hasSentInvites |= (p_code == ServiceResponseCodes.SUCCESS);
    }

    private IEnumerator ShowInviteSent()
    {
       // Display the "Sent" text
        if (m_sentLabel != null && NBLocalization.Instance != null)
        {
            m_sentLabel.gameObject.SetActiveRecursively(true);
            m_sentLabel.text = NBLocalization.Instance.Get("weibo_invite_sent");
        }
        
        yield return new WaitForSeconds(2.0f);
        if (m_sentLabel != null)
        {
            m_sentLabel.gameObject.SetActiveRecursively(false);
        }
    }
    /// <summary>
    /// Next Page button Callback, calls GetFriendsOnPage...
    /// </summary>
    private void OnNextPage()
    {
        m_pageIndex++;
        
        if (m_previousButton != null && m_pageIndex != 0)
            m_previousButton.SetButtonGrey(false);
        
        // When a client already exists, this fills m_users before returning, which the next-page
        // check below relies on.
        GetFriendsOnPage(m_pageIndex);
        
        // Check if there are more next pages to view, otherwise disable button...
        bool nextPagePossible = m_users != null && m_users.Length == m_displayerPerPage;
        // A full page suggests more friends: 20 users keeps Next active, while 7 greys it.
        if (m_nextButton != null)
            m_nextButton.SetButtonGrey(!nextPagePossible);
    }
    /// <summary>
    /// Previous Page button Callback, calls GetFriendsOnPage...
    /// </summary>
    private void OnPreviousPage()
    {
        // Clamped at 0, so Previous on the first page reloads page 0.
        m_pageIndex--;
        if (m_pageIndex < 0)
        {
            m_pageIndex = 0;
        }	
        
        if (m_previousButton != null)
            m_previousButton.SetButtonGrey(m_pageIndex == 0);
        
        GetFriendsOnPage(m_pageIndex);
    }
    /// <summary>
    /// Close Button Callback...
    /// </summary>
    private void OnCloseButtonClick()
    {
        // Close the current popup
        if (UIPopupController.Instance != null)
        {
            UIPopupController.Instance.CloseCurrentPopup();
        }

        // After the popup closes, exactly one of the two callbacks fires, depending on whether any
        // invite succeeded.
        if (m_hasSentInvites)
        {
            if (m_invitesSentCallback != null)
                m_invitesSentCallback();
        }
        else
        {
            if (m_invitesCanceledCallback != null)
                m_invitesCanceledCallback();
        }
    }
	
    /// <summary>
    /// GetFriendsOnPage
    /// Asks WeiboMod api wrapper for users on the specified page and calls SetupCells to populate the popup...
    /// </summary>
    private void GetFriendsOnPage(int page_idx)
    {
        // Display Loading
        if (UIPopupController.Instance != null)
        {
            // SetupCells hides this popup once the cells are built.
            UIPopupController.Instance.ShowLoadingPopupNetWait(true);
        }

        WeiboMod.DoAction(
        (WeiboMod weibo) =>
        {
            // The fetch blocks inside the action, while the coroutine builds the cells over later
            // frames.
            m_users = weibo.GetFriendList(page_idx, m_displayerPerPage);
            SingletonComponent<JobManager>.Instance.StartCoroutine(SetupCells());
            return;
        }
        );
    }
    /// <summary>
    /// SetupPicture
    /// Callback function that triggers the display of Pictures once a file has been downloaded and cached...
    /// Can be called within Coroutines.
    /// </summary>
    private void SetupPicture(string weibo_id)
    {
        if (m_idToCell == null)
        {
            return;
        }
        
        Texture2D t = m_logic.GetWeiboTexture(weibo_id);
        WeiboFriendCell cell = null;
        bool cell_found = m_idToCell.TryGetValue(weibo_id, out cell);
        
        if (cell_found)
        {
            cell.SetWBPicture(t);
        }
    }
    /// <summary>
    /// SetupCells
    /// Creates the Cell objects in the WeiboFriendGrid...
    /// </summary>
    private IEnumerator SetupCells()
    {
        if (m_users == null || m_grib == null)
        {
            Dbg.LogWarn("We need to get the users from Weibo API first, and check Grid reference.", Dbg.NBLogType.COMMON_WARNING);
            yield break;
        }
        
        // The old cells are cleared and the map is replaced, so only this page's users receive
        // pictures.
        m_grib.Clear();
        m_idToCell = new Dictionary<string,WeiboFriendCell>();
        for (int i = 0; i < m_users.Length; ++ i)
        {
            // For new users, don't initialize the picture
            WeiboUser user = m_users[i];
            if (user != null)
            {
                m_grib.AddData(user);
                WeiboFriendCell wCell = (WeiboFriendCell)(m_grib.AddCell());
                wCell.data = user;
                wCell.SetTarget(gameObject, "OnInviteClicked");

                // Dictionary.Add throws on a repeated UID; GetFriendList keys its users by UID, so
                // one page holds each UID once.
                m_idToCell.Add(user.uid, wCell);
            }
            // Yields on every entry, null ones included, spreading cell creation over frames.
            yield return null;
            
        }
        
        // Downloads start only after every cell exists, so SetupPicture can find each one.
        SingletonComponent<JobManager>.Instance.StartCoroutine(m_logic.DownloadWeiboPictures(m_users, SetupPicture));

        // Hide Loading
        if (UIPopupController.Instance != null)
        {
            UIPopupController.Instance.HideLoadingPopup(true);
        }
    }
}
// End of Weibo UIInviteDlg

// Weibo UILogic
public class WeiboUILogic
{
    /// <summary>
    /// Boolean flat to keep coroutine going until file cached BG-DL is finished...
    /// </summary>
    private bool m_bDownloading = false;
	
    /// <summary>
    /// Called with a UID once that user's picture is in the cache.
    /// </summary>
    public delegate void PictureGot (string weibo_id);
	
    /// <summary>
    /// Cycles through and downloads each pictures...
    /// </summary>
    public IEnumerator DownloadWeiboPictures(WeiboUser[] we_users, PictureGot callback)
    {
        if (we_users == null)
        {
            yield break;
        }
        
        // Iterate through each WeiboUser and call FetchWeiboPicture...
        foreach (WeiboUser usr in we_users)
        {
            m_bDownloading = FetchWeiboPicture(usr.uid, usr.imgUrl, callback);
            while (m_bDownloading)
            {
                yield return null;
            }
        }
    }
	
    /// <summary>
    /// Loads a cached Weibo picture into a texture...
    /// </summary>
    public Texture2D GetWeiboTexture(string weibo_id)
    {
        if (weibo_id == null)
        {
            Dbg.LogError("[GetWeiboTexture] weibo_id is null", Dbg.NBLogType.COMMON_ERROR);
            return null;
        }
		
        // Load the file from cache only...
        byte[] image_content = NBCacheManager.Instance.GetFileFromCacheOnly("weibo", weibo_id + ".dat");
        // Reads only the weibo/<uid>.dat cache file that FetchWeiboPicture writes; no download
        // starts here.
        if (image_content == null)
        {
            Dbg.LogWarn("[GetWeiboTexture] picture does not exists in cache for " + weibo_id, Dbg.NBLogType.COMMON_WARNING);
            return null;
        }
		
        // Render the picture...
        Texture2D friendTexture = new Texture2D (4, 4, TextureFormat.RGBA32, false, true);
        if (friendTexture == null)
        {
            Dbg.LogError("[GetWeiboTexture] failed to create texture object", Dbg.NBLogType.COMMON_ERROR);
            return null;
        }
        // LoadImage decodes the PNG or JPEG bytes and resizes the 4x4 texture to the image's own
        // size.
        if (!friendTexture.LoadImage (image_content))
        {
            Dbg.LogError("[GetWeiboTexture] failed to load image into Texture object for " + weibo_id, Dbg.NBLogType.COMMON_ERROR);
            return null;
        }
        // Check that the image isn't the default weibo image...
        if (friendTexture.width == 8 && friendTexture.height == 8)
        {
            // Callers cannot tell this null from a missing or undecodable file.
            return null;
        }
		
        return friendTexture;
    }
	
    /// <summary>
    /// Posts a status made of the localized invite text with the website appended, with name
    /// filling its format slot. It runs through DoAction, so it may wait for a login or be dropped.
    /// The callback receives SUCCESS only when Weibo returns the new status; on failure it is never
    /// called.
    /// </summary>
    public void SendInvitation(string name, SocialManager.SocialCallback p_callback = null)
    {
        string post_msg = String.Format(NBLocalization.Instance.Get("weibo_invite_ms") + GLOBAL.VALLADOR_ZHS_WEBSITE, name);

        WeiboMod.DoAction( (WeiboMod weibo) =>
        {
            status.Entity e = weibo.Client.API.Statuses.Update(post_msg);
            if (e == null)
            {
                Dbg.Log("[WEIBO] POST NOT", Dbg.NBLogType.COMMON_LOG);
                return;
            }
            if (p_callback != null)
            {
                p_callback(ServiceResponseCodes.SUCCESS);
            }
            Dbg.Log ("[WEIBO] POSTED " + post_msg, Dbg.NBLogType.COMMON_LOG);
        }
        );
    }
	
    /// <summary>
    /// Callback to notify whether a file has been cached from asynchronous downloading using NBCacheManager.
    /// </summary>
    private void FriendPictureDownload (bool p_bSuccess, string p_szError, byte[] p_fileContent, object p_arg1, object p_arg2)
    {
        // Cleared first on every outcome, so DownloadWeiboPictures moves on to the next user even
        // after a failure; p_arg1 and p_arg2 are the callback and UID that FetchWeiboPicture
        // handed to GetFile.
        m_bDownloading = false;
		
        if (!p_bSuccess || p_fileContent == null)
        {
            Dbg.LogError("[WeiboUILogic::FriendPictureDownload] Unable to download friend weibo picture: " + (p_szError ?? string.Empty), Dbg.NBLogType.COMMON_ERROR);
            return;
        }
		
        // Picture file has been successfully cached...
        if (p_arg1 != null)
        {
            PictureGot callback = (PictureGot)p_arg1;
            string weibo_id = (string)p_arg2;
            callback(weibo_id);			
        }
    }

    /// <summary>
    /// Starts a cache-backed download to weibo/&lt;uid&gt;.dat, passing the callback and UID
    /// through to FriendPictureDownload; it always returns true, so the caller waits for that
    /// callback.
    /// </summary>
    private bool FetchWeiboPicture(string weibo_id, string url, PictureGot callback)
    {
        Dbg.Log ("Downloading weibo picture : " + url, Dbg.NBLogType.COMMON_LOG);
        NBCacheManager.Instance.GetFile(url, "weibo", weibo_id + ".dat", null, FriendPictureDownload, callback, weibo_id, 10);
        return true; 
    }	
}
// End of Weibo UILogic
