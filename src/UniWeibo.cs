/*
 * Handles Weibo OAuth login in a Unity scene and runs caller actions once an authorized API client
 * exists. LoginDoAction tries three paths in order: a client whose token still verifies, a token
 * saved in PlayerPrefs, and finally the authorize page in a web view. The web view's callback
 * exchanges the returned code for a token. CreateClient verifies and saves every token before it
 * builds the Client, which GetFriendList then reads page by page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using NetDimension.Weibo;

public class UniWeibo : MonoBehaviour
{
    private OAuth _oauth;
    private Client _client;
    private WebViewObject _web_view;

    /// <summary>
    /// Set only in Start, so Ptr and DoAction see null until this component has started.
    /// </summary>
    private static UniWeibo _this;
    /// <summary>
    /// Holds one pending action for the web-view path; a second login call before the callback
    /// replaces it.
    /// </summary>
    private Action<UniWeibo> _action;

    private string AppKey = "YOUR_APP_KEY"; // 填上你申请的app key
    private string AppSecrect = "YOUR_APP_SECRET"; // 填上你申请的app密匙
    private string CallbackUrl = "https://api.weibo.com/oauth2/default.html"; // 回调地址

    public static void DoAction(Action<UniWeibo> action)
    {
        Ptr.LoginDoAction(action);
    }

    public static UniWeibo Ptr
    {
        get { return _this; }
    }

    public Client Client
    {
        get { return _client; }
    }

    public bool IsLogin()
    {
        // _client is checked first because a client is only built after _oauth was set, so
        // VerifierToken is not reached without an OAuth object.
        if (_client == null) return false;
        if (!VerifierToken()) return false;
        return true;
    }
    
    public void LoginDoAction(Action<UniWeibo> action)
    {
        if (IsLogin())
        {
            if (action != null) action(this);
            return;
        }

        // A saved token is reused without opening the web view; if it no longer verifies,
        // CreateClient returns false and the browser login below takes over.
        string token = LoadAccessToken();
        if (!string.IsNullOrEmpty(token)) {
            Debug.Log("[WEIBO] Login expired, try relogin.");
            _oauth = new OAuth(AppKey, AppSecrect, token, null);
            if (CreateClient()) {
                if (action != null) action(this);
                return;
            }
        }

        Debug.Log("[WEIBO] not Login yet. login...");
        _oauth = new OAuth(AppKey, AppSecrect, CallbackUrl);
        string url = _oauth.GetAuthorizeURL(ResponseType.Code, null, DisplayType.mobile);
        _action = action;
        OpenURL(url);
    }


    void Start()
    {
        _this = this;

        DontDestroyOnLoad(this);
    }

    void SaveAccessToken(string Token)
    {
        PlayerPrefs.SetString("access_token", Token);
    }

    string LoadAccessToken()
    {
        return PlayerPrefs.GetString("access_token");
    }

    void OpenURL(string Url)
    {
        Debug.Log("[WEBVIEW] open URL:" + Url);
        _web_view = new GameObject("WebViewObject").AddComponent<WebViewObject>();
        _web_view.Init(WebCallback);
        _web_view.LoadURL(Url);
        _web_view.SetVisibility(true);
    }

    /// <summary>
    /// Runs PlayerLogedIn before the view is torn down, and clears _web_view so the next OpenURL
    /// builds a fresh one.
    /// </summary>
    void WebCallback(string url)
    {
        Debug.Log(string.Format("[WEBVIEW] URL : {0}", url));
        PlayerLogedIn(url);
        if (_web_view != null)
        {
            _web_view.SetVisibility(false);
            Destroy(_web_view.gameObject);
        }
        _web_view = null;
    }

    bool CreateClient()
    {
        if (!VerifierToken())
        {
            Debug.Log("[WEIBO] token is empty. login failed");
            return false;
        }

        Debug.Log("[WEIBO] token acquired.");
        SaveAccessToken(_oauth.AccessToken);
        _client = new Client(_oauth);

        return true;
    }

    void PlayerLogedIn(string url)
    {
        // Everything after the last code= is taken as the code, so it has to end the URL; for
        // ...?code=ab12 the code is ab12.
        int idx = url.LastIndexOf("code=");
        string code = url.Substring(idx + 5);

        Debug.Log("[WEIBO] Code : " + code);
        // The returned result is not read; success is decided afterwards by CreateClient verifying
        // the token held by _oauth.
        var rs = _oauth.GetAccessTokenByAuthorizationCode(code);
        if (CreateClient())
        {
            // The pending action runs and is cleared only when the client was created, so after a
            // failure it stays pending.
            if (_action != null) _action(this);
            _action = null;
        }
    }

    bool VerifierToken()
    {
        var rs = _oauth.VerifierAccessToken();
        return rs == TokenResult.Success;
    }

    /// <summary>
    /// Reads at most two pages of 200 users. A cursor of 0 ends the loop, and so does an
    /// unparseable NextCursor, which TryParse turns into 0; c stops it after the second page. Users
    /// without an ID are skipped, an empty name falls back to the ID, and an ID already present
    /// keeps its first entry.
    /// </summary>
    void GetUsers(user_list_func collection, ref Dictionary<string, WeiboUser> user_list)
    {
        string uid = _client.API.Account.GetUID();
        int cursor = 0;
        int c = 0;

        do
        {
            var rs = collection(uid, string.Empty, 200, cursor, true);
            int.TryParse(rs.NextCursor, out cursor);

            var users = rs.Users;
            foreach (var user in users)
            {
                string f_uid = user.ID;
                if (string.IsNullOrEmpty(f_uid)) continue;

                string f_name = user.Name;
                if (string.IsNullOrEmpty(f_name)) f_name = f_uid;

                if (user_list.ContainsKey(f_uid))
                    continue;

                WeiboUser item = new WeiboUser();
                item.uid = f_uid;
                item.name = f_name;
                item.imgUrl = user.ProfileImageUrl;

                user_list[f_uid] = item;
            }
            ++c;
        } while (cursor > 0 && c < 2);
    }

    /// <summary>
    /// Has the shape of the Friends call, so GetUsers can page any user collection with these
    /// parameters.
    /// </summary>
    private delegate NetDimension.Weibo.Entities.user.Collection user_list_func(string uid, string screenName, int count, int cursor, bool trimStatus);

    public WeiboUser[] GetFriendList()
    {
        // Returns an empty array instead of logging in; a client has to exist first, which
        // UniWeiboTest ensures by going through DoAction.
        if (_client == null) return new WeiboUser[0]{};

        Dictionary<string, WeiboUser> user_list = new Dictionary<string, WeiboUser>();

        // 获取好友
        GetUsers(_client.API.Friendships.Friends, ref user_list);

        List<WeiboUser> list = new List<WeiboUser>(user_list.Values);
        return list.ToArray();
    }
}
