/*
 * Connects the game to Facebook and Twitter through the platform binding. It starts logins, reacts
 * to the platform manager's callbacks, stores the Facebook id, token and a shortened player name
 * in SaveData, sends them to the server and downloads profile pictures into a cache. Handlers are
 * attached in OnEnable and removed in OnDisable. A Facebook login leads to GetFacebookPicture,
 * whose user-id callback saves the profile, requests the friend list and fetches the player's own
 * picture. The friend callback then sends the friend ids to the server and downloads their
 * pictures one at a time in a coroutine, and results reach other code through the static events.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ServiceCalls;


public class SocialNetworkManager : SingletonComponent<SocialNetworkManager>
{
    /// <summary>
    /// Each static event starts with an empty delegate, so raising it without subscribers does not
    /// throw.
    /// </summary>
    public static event System.Action<bool> OnUserPictureLoaded = delegate(bool a) { };
    public static event System.Action<bool> OnLoginCallback = delegate(bool a) {};
    public static event System.Action<bool> OnUserNameUpdated = delegate(bool a) {};
    public static event System.Action<List<string>> OnSNSFriendsInfoGot = delegate(List<string> a) {};
    public static event System.Action<bool> OnPostFacebook = delegate(bool success) {};
    
    enum ActionType
    {
        register,
        post
    }
    
    private Material m_playerCurrentPictureMaterial = null;
    
    private Dictionary<uint, Material> m_userPictureMaterialMap = new Dictionary<uint, Material>();
    
    /// <summary>
    /// Set by DownloadFriendFacebookPicture and cleared by FriendPictureDownload. The coroutine
    /// waits while it is true, so friend pictures download one after another.
    /// </summary>
    private bool m_bDownloading = false;
    
    /// <summary>
    /// Set when a friend request starts a login. A failed login then reports a null friend list
    /// through OnSNSFriendsInfoGot, and the user-id callback clears the flag.
    /// </summary>
    private bool m_isToGetFBFriends = false;
    private string m_pictureUrl;
    
    



    public Dictionary<uint, Material> UserPictureMaterialMap
    {
        get { return m_userPictureMaterialMap; }
    }

    /// <summary>
    /// Passed together with s_facebookSecret to InitFacebook in InitSocialNetworkInternal.
    /// </summary>
    private static string s_facebookAppID = "YOUR_FACEBOOK_APP_ID";

    private static string s_facebookSecret = "YOUR_FACEBOOK_APP_SECRET";

    public static string facebookAppID
    {
        get { return SocialNetworkManager.s_facebookAppID; }
    }

    public static string facebookSecret { get { return SocialNetworkManager.s_facebookSecret; } }

  

    /// <summary>
    /// On resume, sets FbLogin in SaveData if the platform reports a social login but the
    /// achievement looked up by that key is not yet achieved. It does nothing when either manager
    /// or the achievement is missing.
    /// </summary>
    void OnApplicationPause(bool paused)
    {
        if (!paused)
        {
            if (SingletonComponent<AchievementManager>.Instance != null &&
                SingletonComponent<SocialManager>.Instance != null)
            {		
                bool fbLogin = false;
                bool check = SingletonComponent<SocialManager>.Instance.IsSNSLogin();
        
                AchievementManager.AchievementItem item = SingletonComponent<AchievementManager>.Instance.GetAchievement("achievement_system_3");
                if(item != null)
                {
                    fbLogin = item.Achieved;
                    if(!fbLogin && check)
                    {
                        if (SingletonComponent<SaveData>.Instance != null)
                            SingletonComponent<SaveData>.Instance.GameData.FbLogin = true;
                    }
                }
            }
        }
    }


    /// <summary>
    /// These subscriptions must match OnDisable one for one, so that a disabled manager gets no
    /// platform callbacks and no handler is attached twice.
    /// </summary>
    void OnEnable()
    {
        ValladorPlatformManager.OnFacebookDidLogin += OnFacebookDidLogin;
        ValladorPlatformManager.OnFacebookDidNotLogin += OnFacebookDidNotLogin;
        ValladorPlatformManager.OnFacebookGetUserIdDidComplete += OnFacebookGetUserIdDidComplete;
        ValladorPlatformManager.OnFacebookGetUserIdDidNotComplete += OnFacebookGetUserIdDidNotComplete;
        ValladorPlatformManager.OnFacebookGetFriendsWithAccessTokenDidComplete += OnFacebookGetFriendsWithAccessTokenDidComplete;
        ValladorPlatformManager.OnFacebookGetFriendsWithAccessTokenDidNotComplete += OnFacebookGetFriendsWithAccessTokenDidNotComplete;
        ValladorPlatformManager.OnFacebookPostDidComplete += OnFaceBookPostDidComplete;
        ValladorPlatformManager.OnFacebookPostDidNotComplete += OnFaceBookPostDidNotComplete;
        ValladorPlatformManager.OnTwitterGetUserId += OnTwitterGetUserId;
        ValladorPlatformManager.OnTwitterGetUserIdFailed += OnTwitterGetUserIdFailed;
        ValladorPlatformManager.OnTwitterDidLogin += OnTwitterDidLogin;
        ValladorPlatformManager.OnTwitterDidNotLogin += OnTwitterDidNotLogin;
        ValladorPlatformManager.OnTwitterPostDone += OnTwitterPostDone;
        ValladorPlatformManager.OnTwitterPostCancelled += OnTwitterPostCancelled;
    }

    void OnDisable()
    {
        ValladorPlatformManager.OnFacebookDidLogin -= OnFacebookDidLogin;
        ValladorPlatformManager.OnFacebookDidNotLogin -= OnFacebookDidNotLogin;
        ValladorPlatformManager.OnFacebookGetUserIdDidComplete -= OnFacebookGetUserIdDidComplete;
        ValladorPlatformManager.OnFacebookGetUserIdDidNotComplete -= OnFacebookGetUserIdDidNotComplete;
        ValladorPlatformManager.OnFacebookGetFriendsWithAccessTokenDidComplete -= OnFacebookGetFriendsWithAccessTokenDidComplete;
        ValladorPlatformManager.OnFacebookGetFriendsWithAccessTokenDidNotComplete -= OnFacebookGetFriendsWithAccessTokenDidNotComplete;
        ValladorPlatformManager.OnFacebookPostDidComplete -= OnFaceBookPostDidComplete;
        ValladorPlatformManager.OnFacebookPostDidNotComplete -= OnFaceBookPostDidNotComplete;
        ValladorPlatformManager.OnTwitterGetUserId -= OnTwitterGetUserId;
        ValladorPlatformManager.OnTwitterGetUserIdFailed -= OnTwitterGetUserIdFailed;
        ValladorPlatformManager.OnTwitterDidLogin -= OnTwitterDidLogin;
        ValladorPlatformManager.OnTwitterDidNotLogin -= OnTwitterDidNotLogin;
        ValladorPlatformManager.OnTwitterPostDone -= OnTwitterPostDone;
        ValladorPlatformManager.OnTwitterPostCancelled -= OnTwitterPostCancelled;
    }

    /// <summary>
    /// Call this before the login and picture methods so the Facebook binding is initialized with
    /// the app credentials.
    /// </summary>
    public void InitSocialNetwork()
    {
        Dbg.Log("InitSocialNetwork", Dbg.NBLogType.COMMON_LOG);
        InitSocialNetworkInternal();
    }

    /// <summary>
    /// Only starts the login; the outcome arrives later through the Facebook or Twitter login
    /// handlers. Other network types do nothing.
    /// </summary>
    public void LoginSocialNetwork(SocialNetworkType socialType)
    {
        Dbg.Log("Social Network Log:  Try login SNS here!" + socialType.ToString(), Dbg.NBLogType.COMMON_LOG);
        if (socialType == SocialNetworkType.Facebook)
        {
            Dbg.Log("logging into facebook", Dbg.NBLogType.COMMON_LOG);
            ValladorPlatformBinding.LoginFacebook(true);
        }
        else if (socialType == SocialNetworkType.Twitter)
        {
            Dbg.Log("logging into twitter", Dbg.NBLogType.COMMON_LOG);
            ValladorPlatformBinding.LoginTwitter();
        }
    }

    /// <summary>
    /// For Facebook, clears the stored token, saves, then re-sends the account to the server with
    /// the now empty token. Twitter only logs a warning.
    /// </summary>
    public void LogoutSocialNetwork(SocialNetworkType socialType)
    {
        Dbg.LogEx("Social Network Logout: " + socialType, Dbg.NBLogType.COMMON_LOG);

        if (socialType == SocialNetworkType.Facebook)
        {
            SingletonComponent<SaveData>.Instance.GameData.FBToken = string.Empty;
            // Saving before the server call keeps the cleared token locally even if that request
            // fails.
            SingletonComponent<SaveData>.Instance.SaveDataToPlayerPrefs();
            SaveData saveDataInstance = SingletonComponent<SaveData>.Instance;

            SingletonComponent<Services>.Instance.CreateOrUpdateValladorAccount(
                SingletonComponent<Services>.Instance.ValladorId, 
                SingletonComponent<Services>.Instance.DeviceId, 
                saveDataInstance.GameData.CharacterName, 
                NBUnity.ExpandedToIso2(saveDataInstance.GameData.Language), 
                saveDataInstance.GameData.FBID, 
                saveDataInstance.GameData.FBToken, 
                string.Empty, 
                false,
                new Services.ServiceHandle.ServiceCompleteCallback(OnRegisterValladorAccountSuccess), 
                new Services.ServiceHandle.ServiceErrorCallback(OnRegisterValladorAccountFail)
                );
        }
        else if (socialType == SocialNetworkType.Twitter)
        {
            Dbg.LogWarn("Not Supported yet!", Dbg.NBLogType.COMMON_WARNING);
        }
    }

    /// <summary>
    /// Only logs the request; no message or image is sent.
    /// </summary>
    public void PostToSocialNetwork(SocialNetworkType socialType, string message = "", PostType postType = PostType.General, byte[] image = null)
    {


        Dbg.LogEx("Social Network Log:  Try post on {0} with message : {1} ", Dbg.NBLogType.SNS, socialType.ToString(), message);
    }

    public void GetSocialNetworkFriends(SocialNetworkType socialType)
    {
        GetSocialNetworkFriendsInternal(socialType);
    }


    /// <summary>
    /// Friends are requested right away only when the binding reports an existing login; otherwise
    /// they follow a later login.
    /// </summary>
    private void InitSocialNetworkInternal()
    {
        Dbg.Log("InitSocialNetworkInternal", Dbg.NBLogType.SNS);
        Dbg.Log("Init social network for Android", Dbg.NBLogType.SNS);
        ValladorPlatformBinding.InitFacebook(SocialNetworkManager.facebookAppID, SocialNetworkManager.facebookSecret);
        if (ValladorPlatformBinding.IsLoggedInToFacebook())
        {
            ValladorPlatformBinding.TryGetFacebookFriendsWithAccessToken();
        }
    }

    /// <summary>
    /// The user-id result arrives in OnFacebookGetUserIdDidComplete, which stores the profile and
    /// downloads the picture.
    /// </summary>
    public void GetFacebookPicture()
    {
        Dbg.Log("Social Network Log:  try get user picture here", Dbg.NBLogType.COMMON_LOG);
        ValladorPlatformBinding.GetUserIdOnFacebook();
    }


    /**
     * @brief Getting the user's facebook profile picture as a Texture object
     * @note Make sure you have the user's facebook profile picture in cache.
     * @returns the Texture object of the user's facebook profile picture
     */
    public Texture2D GetFacebookPictureAsTexture()
    {
        // Uses the saved FBID, so this returns null until an id has been stored and its picture
        // cached.
        return GetFacebookPictureByIDAsTexture(SingletonComponent<SaveData>.Instance.GameData.FBID);
    }

    /// <summary>
    /// Returns true when a download was queued, not when it finished; FriendPictureDownload
    /// receives the result. The file is cached as "facebook" plus the id and ".dat", the key
    /// GetFacebookPictureByIDAsTexture reads.
    /// </summary>
    public bool GetFacebookPictureByID(string fbid)
    {
        if (null == fbid || 0 == fbid.CompareTo(string.Empty)) {
            Dbg.LogWarn("[SocialNetworkManager::GetFacebookPictureByID] null fbid or empty string.",
                Dbg.NBLogType.COMMON_WARNING);
            return false;
        }
        // For id 123 the URL is the GLOBAL.FacebookURL prefix followed by
        // "123/picture?type=large".
        string url = string.Format("{0}{1}/picture?type=large", GLOBAL.FacebookURL, fbid);
        Dbg.Log("Downloading fb picture : " + url, Dbg.NBLogType.COMMON_LOG);

        NBCacheManager.Instance.GetFile(url, "facebook", fbid + ".dat",
            null, FriendPictureDownload, null, null, 10);

        return true;
    }

    public Texture2D GetFacebookPictureByIDAsTexture(string fbid)
    {
        if (null == fbid)
        {
            Dbg.LogError("[SocialNetworkManager::GetFacebookPictureByIDAsTexture] fbid is null", Dbg.NBLogType.COMMON_ERROR);
            return null;
        }

        // Reads only the cache and never starts a download, so the picture must have been fetched
        // earlier.
        byte[] content = NBCacheManager.Instance.GetFileFromCacheOnly("facebook", fbid + ".dat");

        if (null == content) {
            Dbg.LogWarn("[SocialNetworkManager::GetFacebookPictureByIDAsTexture]" +
                " picture does not exists in cache for " + fbid,
                Dbg.NBLogType.COMMON_WARNING);
            return null;
        }

        // Unity's LoadImage resizes the texture to the decoded image, so the initial 4 by 4 size
        // does not last.
        Texture2D image = new Texture2D(4, 4, TextureFormat.RGBA32, false, true);
        if (null == image) {
            Dbg.LogError("[SocialNetworkManager::GetFacebookPictureByIDAsTexture] failed to create texture object", Dbg.NBLogType.COMMON_ERROR);
            return null;
        }
        if (false == image.LoadImage(content)) {
            Dbg.LogError("[SocialNetworkManager::GetFacebookPictureByIDAsTexture] failed to load image into Texture object for "
                + fbid, Dbg.NBLogType.COMMON_ERROR);
            return null;
        }
        // An image that decodes to exactly 8 by 8 is reported as no picture, the same as a cache
        // miss.
        if (image.width == 8 && image.height == 8) {
            return null;
        }

        return image;
    }
    
    /// <summary>
    /// For Facebook, the friend list is not fetched here. A login is started instead, and its
    /// success leads through GetFacebookPicture to the user-id handler, which requests friends.
    /// Twitter does nothing.
    /// </summary>
    private void GetSocialNetworkFriendsInternal(SocialNetworkType socialType)
    {
        Dbg.Log("Social Network Log:  Try get friends here...", Dbg.NBLogType.COMMON_LOG);
        if(socialType == SocialNetworkType.Facebook)
        {
            m_isToGetFBFriends = true;
            LoginSocialNetwork(SocialNetworkType.Facebook);
        }
        else if(socialType == SocialNetworkType.Twitter)
        {
            
        }
    }

    #region Facebook using Vallador platform
    /// <summary>
    /// Saves the token when the binding returns one and sets FbLogin if the achievement is not yet
    /// achieved. It then requests the user id and raises OnLoginCallback(true).
    /// </summary>
    private void OnFacebookDidLogin()
    {
        string token = ValladorPlatformBinding.GetFacebookToken();
        if (token != null)
        {
            SingletonComponent<SaveData>.Instance.GameData.FBToken = token;
            SingletonComponent<SaveData>.Instance.SaveDataToPlayerPrefs();
        }

		bool fbLogin = false;
		if( SingletonComponent<AchievementManager>.Instance != null ) 
        { 
			AchievementManager.AchievementItem item = SingletonComponent<AchievementManager>.Instance.GetAchievement( "achievement_system_3" ); 
            if(item != null)
            {
                fbLogin = item.Achieved;
                if(!fbLogin)
                {
                    if(SingletonComponent<SaveData>.Instance != null)
                        SingletonComponent<SaveData>.Instance.GameData.FbLogin = true;
                }
            } 
		}

        Dbg.Log("Social Network Log:  We logged in facebook using vallador platform, oh yeah!",
           Dbg.NBLogType.COMMON_LOG);

		GetFacebookPicture();
		OnLoginCallback(true);
	}

    /// <summary>
    /// Only a login started for friends reports a null friend list, and the flag is cleared so
    /// later failures do not repeat that report.
    /// </summary>
    private void OnFacebookDidNotLogin()
    {
        if (m_isToGetFBFriends)
        {
            OnSNSFriendsInfoGot(null);
            m_isToGetFBFriends = false;
        }
       Dbg.Log("Social Network Log:  We cannot log in facebook using vallador platform!", Dbg.NBLogType.COMMON_LOG);
	   OnLoginCallback(false);
    }
    
    /// <summary>
    /// Clears all three NeedUpdate flags but does not save them to PlayerPrefs here.
    /// </summary>
    private void OnRegisterValladorAccountSuccess(Services.ServiceHandle p_handle)
    {
        Dbg.Log("update facebook id and token successful", Dbg.NBLogType.COMMON_LOG);
        SingletonComponent<SaveData>.Instance.GameData.NeedUpdateFBToken = false;
        SingletonComponent<SaveData>.Instance.GameData.NeedUpdateFBID = false;
        SingletonComponent<SaveData>.Instance.GameData.NeedUpdateFBName = false;
    }

    /// <summary>
    /// Only logs, and the NeedUpdate flags stay set, so the next user-id callback sends the account
    /// again.
    /// </summary>
    private void OnRegisterValladorAccountFail(Services.ServiceHandle p_handle, string p_error)
    {
        Dbg.Log("Failed to register facebook id and token:" + ServiceCallUtils.GetErrorMessage(p_handle), 
            Dbg.NBLogType.COMMON_LOG);
    }

    /// <summary>
    /// fbUser is parsed as JSON. A null input or an id of "0" clears m_isToGetFBFriends and returns
    /// without touching saved data.
    /// </summary>
    private void OnFacebookGetUserIdDidComplete(string fbUser)
    {
        Dbg.Log("Social Network Log:  Get user id successfully!", Dbg.NBLogType.COMMON_LOG);
        if (null != fbUser) {
            JSONObject o = new JSONObject(fbUser);
            string userId = ServiceCallUtils.GetStringField(o, "id", string.Empty);
            if (0 == userId.CompareTo("0")) {
                m_isToGetFBFriends = false;
                return;
            }
            SingletonComponent<SaveData>.Instance.GameData.FBID = userId;

            string lastname = ServiceCallUtils.GetStringField(o, "last_name", string.Empty);
            string firstname = ServiceCallUtils.GetStringField(o, "first_name", string.Empty);
            // The last name shrinks to an initial, and the result is cut to 11 characters. For
            // example, "Alexandra" and "Brown" give "Alexandra B." (12 characters), which is saved
            // as "Alexandra B".
            if (null != lastname && 0 < lastname.Length) {
                firstname = firstname + " " + lastname[0] + ".";
            }
            // The default name is used only when both the first and last names are empty.
            if (null == firstname || 0 >= firstname.Length) {
                Dbg.LogWarn("Name from facebook is empty, but this should not happen.", Dbg.NBLogType.SNS);
                firstname = GLOBAL.CHARACTER_DEFAULT_NAME;
            }
            if (firstname.Length > 11) {
				firstname = firstname.Substring(0, 11);
            }
            Dbg.Log("name: " + firstname, Dbg.NBLogType.COMMON_LOG);
            SingletonComponent<SaveData>.Instance.GameData.CharacterName = firstname;
            SingletonComponent<SaveData>.Instance.SaveDataToPlayerPrefs();

            // update player data
            if (null != SingletonComponent<PlayerDataManager>.Instance) {
                SingletonComponent<PlayerDataManager>.Instance.GetPlayerData().Name =
                    SingletonComponent<SaveData>.Instance.GameData.CharacterName;
                SingletonComponent<PlayerDataManager>.Instance.GetPlayerData().m_userData.fbId =
                    SingletonComponent<SaveData>.Instance.GameData.FBID;
            }

            // change name in main menu
            if (null != MainMenu.Instance) {
                MainMenu.Instance.Refresh();
            }
        } else {
            m_isToGetFBFriends = false;
            return;
        }

        // tutorialActive is the TutorialManager component's enabled flag and is passed straight to
        // the server call.
        bool tutorialActive = false;
        if (null != SingletonComponent<TutorialManager>.Instance) {
            tutorialActive = SingletonComponent<TutorialManager>.Instance.enabled;
        }
        // The server update is sent only when SaveData marks a field as needing it; the success
        // callback clears those flags.
        if (SingletonComponent<SaveData>.Instance.GameData.NeedUpdateFBID ||
            SingletonComponent<SaveData>.Instance.GameData.NeedUpdateFBToken ||
            SingletonComponent<SaveData>.Instance.GameData.NeedUpdateFBName) {
            // Send fb id/token to server during tutorial with ValladorID set properly
            SaveData saveDataInstance = SingletonComponent<SaveData>.Instance;
            SingletonComponent<Services>.Instance.CreateOrUpdateValladorAccount(
                SingletonComponent<Services>.Instance.ValladorId, 
                SingletonComponent<Services>.Instance.DeviceId, 
                saveDataInstance.GameData.CharacterName, 
                NBUnity.ExpandedToIso2(saveDataInstance.GameData.Language), 
                saveDataInstance.GameData.FBID, 
                saveDataInstance.GameData.FBToken, 
                string.Empty, 
                tutorialActive,
                OnRegisterValladorAccountSuccess, 
                OnRegisterValladorAccountFail
                );
        }

        // Clearing the flag here means a later failed login no longer reports a null friend list.
        m_isToGetFBFriends = false;
        ValladorPlatformBinding.TryGetFacebookFriendsWithAccessToken();
        Dbg.Log("Social Network Log:  Try to get facebook friends now!", Dbg.NBLogType.COMMON_LOG);

        Dbg.Log("OnFacebookGetUserIdDidComplete with UserID : " + SingletonComponent<SaveData>.Instance.GameData.FBID,
        Dbg.NBLogType.SNS);
        // The saved FBID must be numeric, and a non-numeric id makes long.Parse throw
        // FormatException.
        long imguid = long.Parse(SingletonComponent<SaveData>.Instance.GameData.FBID);

        string url = string.Format("{0}{1}/picture?type=large", GLOBAL.FacebookURL, imguid);
        Dbg.Log("URL to get your picture : " + url, Dbg.NBLogType.COMMON_LOG);
        // The own picture uses the same cache key that GetFacebookPictureByIDAsTexture reads, so
        // GetFacebookPictureAsTexture can return it after OnUserPictureLoaded fires.
        NBCacheManager.Instance.GetFile(url, "facebook", imguid.ToString() + ".dat",
                                        null, SelfPictureDownload, null, null, 30);
    }



    /// <summary>
    /// Does not decode the bytes; it only raises OnUserPictureLoaded(true) on success and raises
    /// nothing on failure.
    /// </summary>
    public void SelfPictureDownload(bool p_bSuccess, string p_szError, byte[] p_fileContent, 
        object p_arg1, object p_arg2)
    {
        if (!p_bSuccess || null == p_fileContent) {
            Dbg.LogError("[SocialNetworkManager::SelfPictureDownload] Unable to download facebook picture: " + (p_szError == null ? string.Empty : p_szError), Dbg.NBLogType.COMMON_ERROR);
            return;
        }

        OnUserPictureLoaded(true);
    }

    public void FriendPictureDownload(bool p_bSuccess, string p_szError, byte[] p_fileContent, 
        object p_arg1, object p_arg2)
    {
        // Clearing this first, on success and failure alike, lets DownloadFriendFacebookPicture
        // move on to the next id.
        m_bDownloading = false;

        if (!p_bSuccess || null == p_fileContent) {
            Dbg.LogError("[SocialNetworkManager::FriendPictureDownload] Unable to download friend facebook picture: " + (p_szError == null ? string.Empty : p_szError), 
                Dbg.NBLogType.COMMON_ERROR);
            return;
        }
    }

    private void OnFacebookGetUserIdDidNotComplete()
    {
       Dbg.Log("Social Network Log:  Get user id failed!", Dbg.NBLogType.COMMON_LOG);
    }

    /// <summary>
    /// Collects friend info strings by index from the binding, skipping null and empty ones. Each
    /// is then parsed as JSON, and only numeric uid values other than 0 are kept.
    /// </summary>
    private void OnFacebookGetFriendsWithAccessTokenDidComplete(int count)
    {
        Dbg.Log("OnFacebookGetFriendsWithAccessTokenDidComplete. Count: " + count, Dbg.NBLogType.COMMON_LOG);
        List<string> infoList = new List<string>();
        for (int i = 0; i < count; ++i)
        {
            string info = ValladorPlatformBinding.GetFacebookFriendInfo(i);
            if (null != info && string.Empty != info) {
                infoList.Add(info);
            }
        }

        if (0 < infoList.Count) {
            List<string> fbids = new List<string>();
            foreach (string info in infoList) {
                JSONObject o = new JSONObject(info);
                if (!o.HasField("uid")) {
                    Dbg.LogError("[SocialNetworkManager::OnFacebookGetFriendsWithAccessTokenDidComplete]" +
                                    " does not have uid. " + info, Dbg.NBLogType.COMMON_ERROR);
                    continue;
                }
                // The uid is read as a JSON number and cast to long, so 100000.0 becomes "100000".
                long fbid = (long)(o["uid"].n);
                if (0 == fbid) {
                    Dbg.LogError("[SocialNetworkManager::OnFacebookGetFriendsWithAccessTokenDidComplete]" +
                                    " Unable to get uid -" + fbid + "- ; -" + info + "-",
                                    Dbg.NBLogType.COMMON_ERROR);
                    continue;
                }

                fbids.Add(fbid.ToString());
            }
            Dbg.Log("sending to server", Dbg.NBLogType.COMMON_LOG);
            // Sent with no callbacks, so a failed request is not reported.
            SingletonComponent<Services>.Instance.AddFacebookFriend(
                SingletonComponent<Services>.Instance.ValladorId, SingletonComponent<Services>.Instance.DeviceId, 
                fbids , null, null);

            // The coroutine runs on JobManager, so disabling this component does not stop the
            // picture downloads.
            SingletonComponent<JobManager>.Instance.StartCoroutine(DownloadFriendFacebookPicture(fbids));
        }

        // Raised with the raw info strings, including an empty list and entries whose uid was
        // rejected.
        OnSNSFriendsInfoGot(infoList);
        Dbg.LogWarn("Social Network Log: GET FACEBOOK FRIEND SUCCESS!", Dbg.NBLogType.COMMON_WARNING);
    }

    /// <summary>
    /// Waits one frame at a time while m_bDownloading is true. When GetFacebookPictureByID returns
    /// false for a null or empty id, it moves on at once.
    /// </summary>
    public IEnumerator DownloadFriendFacebookPicture(List<string> fbids)
    {
        foreach (string fbid in fbids)
        {
            Dbg.Log("friend fbid: " + fbid, Dbg.NBLogType.COMMON_LOG);
            m_bDownloading = GetFacebookPictureByID(fbid);
            while(m_bDownloading)
            {
                yield return null;
            }
        }
    }
    

    /// <summary>
    /// Reports failure as a null list, the same as a failed login during a friend request; reason
    /// is ignored.
    /// </summary>
    private void OnFacebookGetFriendsWithAccessTokenDidNotComplete(string reason)
    {
        OnSNSFriendsInfoGot(null);
    }

    /// <summary>
    /// Post results are forwarded as OnPostFacebook(true) here and OnPostFacebook(false) below.
    /// </summary>
    private void OnFaceBookPostDidComplete()
    {
        OnPostFacebook(true);
        Dbg.Log("OnFaceBookPostDidComplete", Dbg.NBLogType.SNS);
    }

    private void OnFaceBookPostDidNotComplete()
    {
        OnPostFacebook(false);
        Dbg.LogWarn("OnFaceBookPostDidNotComplete", Dbg.NBLogType.SNS);
    }

    #endregion


    #region Twitter using Vallador platform
    /// <summary>
    /// The Twitter id is logged but not stored.
    /// </summary>
    private void OnTwitterGetUserId(string twitterId)
    {
        Dbg.Log("Social Network Log:  we get the twitter user Id using vallador platform already, yeah!!!",
           Dbg.NBLogType.COMMON_LOG);
        if (twitterId != string.Empty)
        {
        }
    }

    private void OnTwitterGetUserIdFailed()
    {
       Dbg.Log("Social Network Log:  we get the twitter user Id through vallador platform failed, fuck!!!",
           Dbg.NBLogType.COMMON_LOG);
    }

    private void OnTwitterDidLogin()
    {
       Dbg.Log("Social Network Log:  for android NB platform we need to make this call to get the Id!",
           Dbg.NBLogType.COMMON_LOG);
        // After a Twitter login the id must be requested separately; it arrives in
        // OnTwitterGetUserId or OnTwitterGetUserIdFailed.
        ValladorPlatformBinding.GetUserIdOnTwitter();
    }

    private void OnTwitterDidNotLogin()
    {
    }
    #endregion

    /// <summary>
    /// Twitter post results are only logged, and no event is raised.
    /// </summary>
    private void OnTwitterPostDone()
    {
        Dbg.Log("OnTwitterPostDone", Dbg.NBLogType.SNS);
    }

    private void OnTwitterPostCancelled()
    {
        Dbg.LogWarn("OnTwitterPostCancelled", Dbg.NBLogType.SNS);
    }

    private void OnCheckForUpdatesComplete()
    {
    }
}
