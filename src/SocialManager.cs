/*
 * Keeps client-side copies of the player's friends, pending friend requests and strangers, and
 * sends social requests to the shared Services singleton. Each public request method starts a
 * server call, gets back a ServiceHandle and stores the caller's success and fail callbacks in
 * m_handles under that handle. When the call finishes, a private handler first updates the local
 * lists, then InternalSuccessCb or InternalFailCb looks the handle up, invokes the caller's
 * callback and removes the entry. Facebook invites use a separate event-driven path: InviteFriend
 * subscribes handlers that unsubscribe themselves and pass a single result to the stored
 * callbacks. The class also converts server character records into PlayerData, tracks the war cry
 * cooldown and updates the main menu's social badge.
 */
using ServiceHandle = Services.ServiceHandle;
using ServiceCalls;
using System;
using System.Collections.Generic;
using Models;
using UnityEngine;

public class SocialManager : SingletonComponent<SocialManager>
{
    /// <summary>
    /// Id of the player targeted by the latest add, remove, block, approve, deny or gift request.
    /// The remove, block, approve and deny success handlers look this id up in the lists, so when
    /// several requests are in flight they all act on the id set last.
    /// </summary>
    private string m_friendOp;
    /// <summary>
    /// Invite result callback, held from InviteFriend until one of the Facebook fetch-failure or
    /// invite events fires. Each handler clears the field before invoking the callback, so it runs
    /// at most once per stored value.
    /// </summary>
    private SocialCallback m_FriendRequest;
    /// <summary>
    /// Login result callback stored by InviteFriend. It is cleared before the SUCCESS or FAILED
    /// call, so a later login event cannot report to it again.
    /// </summary>
    private SocialCallback m_loginCallback;

    /// <summary>
    /// Caller callbacks for server calls still in progress, keyed by the handle each call returned.
    /// Dictionary.Add throws if a handle is already present. Entries are removed only in
    /// InternalSuccessCb or InternalFailCb, and only when the matching delegate is non-null.
    /// </summary>
    protected Dictionary<ServiceHandle, CallbackPairs> m_handles = new Dictionary<ServiceHandle, CallbackPairs>();

    /// <summary>
    /// Friends list. A refresh assigns a new list instance rather than merging into this one, while
    /// remove, block and approve edit it in place.
    /// </summary>
    protected List<FriendAccountDetails> m_list = new List<FriendAccountDetails>();
    /// <summary>
    /// Incoming friend requests, read by the approve and deny preconditions and by the badge count.
    /// </summary>
    protected List<FriendAccountDetails> m_listPending = new List<FriendAccountDetails>();
    /// <summary>
    /// Strangers returned by the allies refresh; GetAlliesList reads from the front of this list.
    /// </summary>
    protected List<FriendAccountDetails> m_listStrangers = new List<FriendAccountDetails>();

    /// <summary>
    /// Cached result of the last GetTimeToWarCry run. It starts as true until the first check.
    /// </summary>
    private bool m_warcryAbility = true;

    /// <summary>
    /// Requests one page of friends starting at p_offset. On success the returned list replaces
    /// m_list entirely, so the local list holds only the last page fetched.
    /// </summary>
    public void RefreshFriendsList(int p_offset, SocialCallback p_success, SocialCallback p_fail)
    {
        ServiceHandle handle = SingletonComponent<Services>.Instance.GetFriendsList(SingletonComponent<Services>.Instance.ValladorId,
                                                                                                SingletonComponent<Services>.Instance.DeviceId,
                                                                                                p_offset,
                                                                                                new ServiceHandle.ServiceCompleteCallback(InternalRefreshFriendsListSuccess),
                                                                                                new ServiceHandle.ServiceErrorCallback(InternalServiceCallFailCb));
        // The caller's callbacks are registered only after the call has returned its handle. If
        // the completion delegate fired before this point, InternalSuccessCb would find no entry
        // and the caller's callback would not run.
        CallbackPairs cbp = new CallbackPairs();
        cbp.success = p_success;
        cbp.fail = p_fail;

        m_handles.Add(handle, cbp);
    }

    /// <summary>
    /// Requests a page of incoming friend requests. On success the returned list replaces
    /// m_listPending.
    /// </summary>
    public void RefreshPendingFriendsList(int p_offset, SocialCallback p_success, SocialCallback p_fail)
    {
        ServiceHandle handle = SingletonComponent<Services>.Instance.GetPendingFriendsList(SingletonComponent<Services>.Instance.ValladorId,
                                                                                                SingletonComponent<Services>.Instance.DeviceId,
                                                                                                p_offset,
                                                                                                new ServiceHandle.ServiceCompleteCallback(InternalRefreshPendingFriendsListSuccess),
                                                                                                new ServiceHandle.ServiceErrorCallback(InternalServiceCallFailCb));
        CallbackPairs cbp = new CallbackPairs();
        cbp.success = p_success;
        cbp.fail = p_fail;

        m_handles.Add(handle, cbp);
    }

    /// <summary>
    /// Reads the string value of each element in a JSON array of gift senders and replaces the
    /// in-memory gift list with them. It then writes each sender to PlayerPrefs under an indexed
    /// key and stores the final index as the count. A null payload, a JSON null or an empty array
    /// logs a warning and changes neither the in-memory list nor PlayerPrefs.
    /// </summary>
    public void SaveGiftSenders(JSONObject p_payload)
    {
        if (p_payload == null || p_payload.type == JSONObject.Type.NULL
        || p_payload.Count < 0 || p_payload.IsEmptyArray())
        {
            Dbg.LogWarn("[SocialManager::SaveGiftSenders] invalid payload or empty gift senders.", Dbg.NBLogType.COMMON_WARNING);
            return;
        }

        List<string> listGifts = new List<string>();
        foreach (JSONObject gift in p_payload.list)
        {
            listGifts.Add(gift.str);
        }

        var playerDataMgr = SingletonComponent<PlayerDataManager>.Instance;
        PlayerData pData = playerDataMgr.GetPlayerData();

        // ReInit the list
        pData.m_userData.gifts.Clear();
        pData.m_userData.gifts.AddRange(listGifts);

        // save for player pref
        int count = PlayerPrefs.GetInt("PlayerDataManager.gifts.Count");
        foreach (string gift in pData.m_userData.gifts)
        {
            PlayerPrefs.SetString("PlayerDataManager.gifts[" + count + "]", gift);
            count++;
        }
        PlayerPrefs.SetInt("PlayerDataManager.gifts.Count", count);
        // PlayerPrefs.Save writes the keys to disk immediately instead of waiting for Unity to
        // flush them on quit.
        PlayerPrefs.Save();

        Dbg.LogWarn("Gift senders =======> " + pData.m_userData.gifts.Count, Dbg.NBLogType.COMMON_WARNING);
    }

    /// <summary>
    /// Handles the social network login that InviteFriend starts. It unsubscribes itself first, so
    /// each login attempt is handled once, and a retry has to subscribe it again.
    /// </summary>
    private void LoginCallback(bool bSuccessful)
    {
        Dbg.Log("SNS LoginCallback: " + bSuccessful, Dbg.NBLogType.COMMON_LOG);
        SocialNetworkManager.OnLoginCallback -= LoginCallback;

        // A reported success counts only if Facebook also reports a logged-in state. For example,
        // a callback value of true with IsLoggedInToFacebook false results in FAILED.
        bSuccessful &= NubeePlatformBinding.IsLoggedInToFacebook();
        if (bSuccessful)
        {
            // After login succeeds this follows the same steps as the already-logged-in branch of
            // InviteFriend: fetch friends, then subscribe the four handlers whose events decide
            // the invite result.
            NubeePlatformBinding.TryGetFacebookFriendsWithoutAccessToken();
            NubeePlatformManager.OnFacebookGetFriendsWithoutAccessTokenDidComplete += GetFriendsWithoutAccessDidComplete;
            NubeePlatformManager.OnFacebookGetFriendsWithoutAccessTokenDidNotComplete += GetFriendsWithoutAccessDidNotComplete;
            NubeePlatformManager.OnFacebookInviteFriendsDidComplete += InviteFacebookFriendsDidComplete;
            NubeePlatformManager.OnFacebookInviteFriendsDidNotComplete += InviteFacebookFriendsDidNotComplete;

            // InviteFriend has already called this delegate with FACEBOOK_FIRST_LOGIN without
            // clearing it. The same callback therefore gets a second call here, with SUCCESS or
            // FAILED.
            if (m_loginCallback != null)
            {
                SocialCallback callback = m_loginCallback;
                m_loginCallback = null;
                callback(ServiceResponseCodes.SUCCESS);
            }
        }
        else
        {
            if (m_loginCallback != null)
            {
                SocialCallback callback = m_loginCallback;
                m_loginCallback = null;
                callback(ServiceResponseCodes.FAILED);
            }
        }
    }

    /// <summary>
    /// A completed friend fetch removes only the two fetch handlers. The invite handlers stay
    /// subscribed, and m_FriendRequest waits for an invite event.
    /// </summary>
    private void GetFriendsWithoutAccessDidComplete(int nCount)
    {
        Dbg.Log("[SocialManager::GetFriendsWithoutAccessDidComplete]", Dbg.NBLogType.COMMON_LOG);
        NubeePlatformManager.OnFacebookGetFriendsWithoutAccessTokenDidComplete -= GetFriendsWithoutAccessDidComplete;
        NubeePlatformManager.OnFacebookGetFriendsWithoutAccessTokenDidNotComplete -= GetFriendsWithoutAccessDidNotComplete;
    }

    /// <summary>
    /// A failed friend fetch ends the whole flow. It removes all four Facebook handlers and reports
    /// FAILED to the invite callback.
    /// </summary>
    private void GetFriendsWithoutAccessDidNotComplete(string szReason)
    {
        Dbg.Log("[SocialManager::GetFriendsWithoutAccessDidNotComplete]", Dbg.NBLogType.COMMON_LOG);
        NubeePlatformManager.OnFacebookGetFriendsWithoutAccessTokenDidComplete -= GetFriendsWithoutAccessDidComplete;
        NubeePlatformManager.OnFacebookGetFriendsWithoutAccessTokenDidNotComplete -= GetFriendsWithoutAccessDidNotComplete;
        NubeePlatformManager.OnFacebookInviteFriendsDidComplete -= InviteFacebookFriendsDidComplete;
        NubeePlatformManager.OnFacebookInviteFriendsDidNotComplete -= InviteFacebookFriendsDidNotComplete;

        if (m_FriendRequest != null)
        {
            SocialCallback callback = m_FriendRequest;
            m_FriendRequest = null;
            callback(ServiceResponseCodes.FAILED);
        }
    }

    /// <summary>
    /// A completed invite removes both invite handlers and reports SUCCESS to the invite callback.
    /// The fetch handlers are removed separately by the fetch events.
    /// </summary>
    private void InviteFacebookFriendsDidComplete()
    {
        Dbg.Log("[SocialManager::InviteFacebookFriendsDidComplete]", Dbg.NBLogType.COMMON_LOG);
        NubeePlatformManager.OnFacebookInviteFriendsDidComplete -= InviteFacebookFriendsDidComplete;
        NubeePlatformManager.OnFacebookInviteFriendsDidNotComplete -= InviteFacebookFriendsDidNotComplete;

        if (m_FriendRequest != null)
        {
            SocialCallback callback = m_FriendRequest;
            m_FriendRequest = null;
            callback(ServiceResponseCodes.SUCCESS);
        }
    }

    /// <summary>
    /// A cancelled or failed invite removes both invite handlers and reports FAILED to the invite
    /// callback.
    /// </summary>
    private void InviteFacebookFriendsDidNotComplete()
    {
        Dbg.Log("[SocialManager::InviteFacebookFriendsDidNotComplete]", Dbg.NBLogType.COMMON_LOG);
        NubeePlatformManager.OnFacebookInviteFriendsDidComplete -= InviteFacebookFriendsDidComplete;
        NubeePlatformManager.OnFacebookInviteFriendsDidNotComplete -= InviteFacebookFriendsDidNotComplete;

        if (m_FriendRequest != null)
        {
            SocialCallback callback = m_FriendRequest;
            m_FriendRequest = null;
            callback(ServiceResponseCodes.FAILED);
        }
    }

    /// <summary>
    /// Starts a Facebook invite flow; p_nubeeId is only logged. If Facebook is not logged in, it
    /// starts a login, reports FACEBOOK_FIRST_LOGIN at once and leaves the rest to LoginCallback.
    /// If Facebook is logged in, it reports SUCCESS to the login callback at once, then fetches
    /// friends and subscribes the result handlers. Removing a delegate that is not subscribed does
    /// nothing in C#, so the unsubscribes below are harmless on a first call. On later calls they
    /// keep handlers from stacking up and firing twice.
    /// </summary>
    public void InviteFriend(string p_nubeeId, SocialCallback p_LoginCallback, SocialCallback p_InviteFriendCallback)
    {
        Dbg.Log("InviteFriend. Nubee ID: " + p_nubeeId, Dbg.NBLogType.COMMON_LOG);

        //Clear before try again
        SocialNetworkManager.OnLoginCallback -= LoginCallback;
        NubeePlatformManager.OnFacebookGetFriendsWithoutAccessTokenDidComplete -= GetFriendsWithoutAccessDidComplete;
        NubeePlatformManager.OnFacebookGetFriendsWithoutAccessTokenDidNotComplete -= GetFriendsWithoutAccessDidNotComplete;
        NubeePlatformManager.OnFacebookInviteFriendsDidComplete -= InviteFacebookFriendsDidComplete;
        NubeePlatformManager.OnFacebookInviteFriendsDidNotComplete -= InviteFacebookFriendsDidNotComplete;

        // Storing these overwrites any callbacks left from an earlier attempt that never finished,
        // so those callbacks are never invoked.
        m_FriendRequest = p_InviteFriendCallback;
        m_loginCallback = p_LoginCallback;

        if (!NubeePlatformBinding.IsLoggedInToFacebook())
        {
            SingletonComponent<SocialNetworkManager>.Instance.LoginSocialNetwork(SocialNetworkType.Facebook);
            SocialNetworkManager.OnLoginCallback += LoginCallback;

            if (m_loginCallback != null)
            {
                m_loginCallback(ServiceResponseCodes.FACEBOOK_FIRST_LOGIN);
            }
        }
        else
        {
            Dbg.Log("NubeePlatformBinding.IsLoggedInToFacebook() is true, call m_loginCallback(ServiceResponseCodes.SUCCESS)", Dbg.NBLogType.COMMON_LOG);

            // SNS INITIALIZE SHOULD BE DONE AFTER SNS LOGIN STATUS
            if (m_loginCallback != null)
            {
                SocialCallback callback = m_loginCallback;
                m_loginCallback = null;
                callback(ServiceResponseCodes.SUCCESS);
            }

            NubeePlatformBinding.TryGetFacebookFriendsWithoutAccessToken();

            NubeePlatformManager.OnFacebookGetFriendsWithoutAccessTokenDidComplete += GetFriendsWithoutAccessDidComplete;
            NubeePlatformManager.OnFacebookGetFriendsWithoutAccessTokenDidNotComplete += GetFriendsWithoutAccessDidNotComplete;
            NubeePlatformManager.OnFacebookInviteFriendsDidComplete += InviteFacebookFriendsDidComplete;
            NubeePlatformManager.OnFacebookInviteFriendsDidNotComplete += InviteFacebookFriendsDidNotComplete;
        }
    }

    /// <summary>
    /// call this function to refresh allies list (friends and strangers)
    /// </summary>
    public void RefreshAlliesList(SocialCallback p_success, SocialCallback p_fail)
    {
        ServiceHandle handle = SingletonComponent<Services>.Instance.GetAlliesList(SingletonComponent<Services>.Instance.ValladorId,
                                                                                                SingletonComponent<Services>.Instance.DeviceId,
                                                                                                new ServiceHandle.ServiceCompleteCallback(InternalRefreshAlliesListSuccess),
                                                                                                new ServiceHandle.ServiceErrorCallback(InternalServiceCallFailCb));
        CallbackPairs cbp = new CallbackPairs();
        cbp.success = p_success;
        cbp.fail = p_fail;

        m_handles.Add(handle, cbp);
    }

    /// <summary>
    /// Already being a friend fails at once with NONE, without a server call. p_isStranger is
    /// passed through to the service as a string. The success handler changes no local list, so a
    /// new friend appears only after a later refresh.
    /// </summary>
    public void AddFriend(string p_nubeeId, string p_isStranger, SocialCallback p_success, SocialCallback p_fail)
    {
        if (IsFriend(p_nubeeId))
        {
            p_fail(ServiceResponseCodes.NONE);
            return;
        }

        m_friendOp = p_nubeeId;
        ServiceHandle handle = SingletonComponent<Services>.Instance.AddFriend(SingletonComponent<Services>.Instance.ValladorId,
                                                                                                SingletonComponent<Services>.Instance.DeviceId,
                                                                                                p_nubeeId,
                                                                                                p_isStranger,
                                                                                                new ServiceHandle.ServiceCompleteCallback(InternalAddFriendSuccess),
                                                                                                new ServiceHandle.ServiceErrorCallback(InternalServiceCallFailCb));
        CallbackPairs cbp = new CallbackPairs();
        cbp.success = p_success;
        cbp.fail = p_fail;

        m_handles.Add(handle, cbp);
    }

    /// <summary>
    /// Fails at once with NONE if the id is not in m_list. On success, InternalRemoveFriendSuccess
    /// removes the id held in m_friendOp from the friends list.
    /// </summary>
    public void RemoveFriend(string p_nubeeId, SocialCallback p_success, SocialCallback p_fail)
    {
        if (!IsFriend(p_nubeeId))
        {
            p_fail(ServiceResponseCodes.NONE);
            return;
        }

        m_friendOp = p_nubeeId;
        ServiceHandle handle = SingletonComponent<Services>.Instance.RemoveFriend(SingletonComponent<Services>.Instance.ValladorId,
                                                                                                SingletonComponent<Services>.Instance.DeviceId,
                                                                                                p_nubeeId,
                                                                                                new ServiceHandle.ServiceCompleteCallback(InternalRemoveFriendSuccess),
                                                                                                new ServiceHandle.ServiceErrorCallback(InternalServiceCallFailCb));
        CallbackPairs cbp = new CallbackPairs();
        cbp.success = p_success;
        cbp.fail = p_fail;

        m_handles.Add(handle, cbp);
    }

    /// <summary>
    /// No local precondition is checked. On success the id is removed from both the friends list
    /// and the pending list.
    /// </summary>
    public void BlockFriend(string p_nubeeId, SocialCallback p_success, SocialCallback p_fail)
    {
        m_friendOp = p_nubeeId;
        ServiceHandle handle = SingletonComponent<Services>.Instance.BlockFriend(SingletonComponent<Services>.Instance.ValladorId,
                                                                                                SingletonComponent<Services>.Instance.DeviceId,
                                                                                                p_nubeeId,
                                                                                                new ServiceHandle.ServiceCompleteCallback(InternalBlockFriendSuccess),
                                                                                                new ServiceHandle.ServiceErrorCallback(InternalServiceCallFailCb));
        CallbackPairs cbp = new CallbackPairs();
        cbp.success = p_success;
        cbp.fail = p_fail;

        m_handles.Add(handle, cbp);
    }

    /// <summary>
    /// Fails at once with NONE unless the id is a pending request. On success the entry moves from
    /// pending to friends and the badge is recounted.
    /// </summary>
    public void ApproveFriend(string p_nubeeId, SocialCallback p_success, SocialCallback p_fail)
    {
        if (!IsPendingFriend(p_nubeeId))
        {
            p_fail(ServiceResponseCodes.NONE);
            return;
        }

        m_friendOp = p_nubeeId;
        ServiceHandle handle = SingletonComponent<Services>.Instance.ApproveFriend(SingletonComponent<Services>.Instance.ValladorId,
                                                                                                SingletonComponent<Services>.Instance.DeviceId,
                                                                                                p_nubeeId,
                                                                                                new ServiceHandle.ServiceCompleteCallback(InternalApproveFriendSuccess),
                                                                                                new ServiceHandle.ServiceErrorCallback(InternalServiceCallFailCb));
        CallbackPairs cbp = new CallbackPairs();
        cbp.success = p_success;
        cbp.fail = p_fail;

        m_handles.Add(handle, cbp);
    }

    /// <summary>
    /// Fails at once with NONE unless the id is a pending request. On success the entry is dropped
    /// from the pending list and the badge is recounted.
    /// </summary>
    public void DenyFriend(string p_nubeeId, SocialCallback p_success, SocialCallback p_fail)
    {
        if (!IsPendingFriend(p_nubeeId))
        {
            p_fail(ServiceResponseCodes.NONE);
            return;
        }

        m_friendOp = p_nubeeId;
        ServiceHandle handle = SingletonComponent<Services>.Instance.DenyFriend(SingletonComponent<Services>.Instance.ValladorId,
                                                                                                SingletonComponent<Services>.Instance.DeviceId,
                                                                                                p_nubeeId,
                                                                                                new ServiceHandle.ServiceCompleteCallback(InternalDenyFriendSuccess),
                                                                                                new ServiceHandle.ServiceErrorCallback(InternalServiceCallFailCb));
        CallbackPairs cbp = new CallbackPairs();
        cbp.success = p_success;
        cbp.fail = p_fail;

        m_handles.Add(handle, cbp);
    }

    /// <summary>
    /// Only players in m_list can receive a gift. The call passes the fixed string "1" and uses
    /// gift-specific handlers: success applies the returned currency, and failure logs the
    /// service's error message.
    /// </summary>
    public void SendGift(string p_friendId, SocialCallback p_success, SocialCallback p_fail)
    {
        if (!IsFriend(p_friendId))
        {
            p_fail(ServiceResponseCodes.NONE);
            return;
        }

        m_friendOp = p_friendId;
        ServiceHandle handle = SingletonComponent<Services>.Instance.SendGift(SingletonComponent<Services>.Instance.ValladorId,
                                                                                                SingletonComponent<Services>.Instance.DeviceId,
                                                                                                p_friendId, "1",
                                                                                                new ServiceHandle.ServiceCompleteCallback(InternalGiftSuccessCb),
                                                                                                new ServiceHandle.ServiceErrorCallback(InternalGiftFailCb));
        CallbackPairs cbp = new CallbackPairs();
        cbp.success = p_success;
        cbp.fail = p_fail;

        m_handles.Add(handle, cbp);
    }

    /// <summary>
    /// Linear search by valladorId with ordinal string equality. Returns the index of the first
    /// match, or -1 if there is none.
    /// </summary>
    public int FindFriend(string p_nubeeId)
    {
        for (int i = 0; i < m_list.Count; i++)
        {
            if (m_list[i].valladorId == p_nubeeId)
            {
                return i;
            }
        }

        return -1;
    }

    public bool IsFriend(string p_nubeeId)
    {
        if (FindFriend(p_nubeeId) == -1)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Same search as FindFriend, run over the pending list.
    /// </summary>
    public int FindPendingFriend(string p_nubeeId)
    {
        for (int i = 0; i < m_listPending.Count; i++)
        {
            if (m_listPending[i].valladorId == p_nubeeId)
            {
                return i;
            }
        }

        return -1;
    }

    public bool IsPendingFriend(string p_nubeeId)
    {
        if (FindPendingFriend(p_nubeeId) == -1)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns the live list, not a copy. Changes made by the caller alter the manager's state, and
    /// a later refresh swaps in a new instance, so a reference kept by the caller stops tracking
    /// updates.
    /// </summary>
    public List<FriendAccountDetails> GetFriendsList()
    {
        return m_list;
    }

    public List<FriendAccountDetails> GetPendingFriendsList()
    {
        return m_listPending;
    }

    public List<FriendAccountDetails> GetStrangersList()
    {
        return m_listStrangers;
    }

    /// <summary>
    /// returns the friends who can assist, followed by up to p_maxStrangers strangers
    /// </summary>
    public List<FriendAccountDetails> GetAlliesList(int p_maxStrangers)
    {
        List<FriendAccountDetails> listBothFriendsAndStrangers = new List<FriendAccountDetails>();

        // priority for friends
        foreach (var freind in m_list)
        {
            // FriendAccountDetails must be a reference type, since this assignment compiles on a
            // foreach variable. The flag is therefore written to the stored entries, and it is set
            // before the filter, so friends that are skipped are marked too.
            // ServerFriendToPlayerData reads this flag later.
            freind.isFriend = true;

            if (freind.coolDown != -1)
            {
                // filter out who cannot assist
                continue;
            }

            listBothFriendsAndStrangers.Add(freind);
        }

        // add strangers
        for (int i = 0; i < p_maxStrangers; ++i)
        {
            // The loop stops when the strangers run out. A p_maxStrangers of zero or below adds no
            // strangers.
            if (i >= m_listStrangers.Count)
            {
                break;
            }

            FriendAccountDetails detail_ = m_listStrangers[i];
            detail_.isFriend = false;
            listBothFriendsAndStrangers.Add(detail_);
        }

        return listBothFriendsAndStrangers;
    }

    /// <summary>
    /// The cast of returnValue throws if the service returned another type, and in that case no
    /// caller callback runs.
    /// </summary>
    private void InternalRefreshFriendsListSuccess(ServiceHandle p_handle)
    {
        // update friends
        m_list = (List<FriendAccountDetails>)p_handle.returnValue;
        Dbg.Log("Refresh Friends List Success", Dbg.NBLogType.COMMON_LOG);

        InternalSuccessCb(p_handle);
    }

    private void InternalRefreshPendingFriendsListSuccess(ServiceHandle p_handle)
    {
        // update pending friends
        m_listPending = (List<FriendAccountDetails>)p_handle.returnValue;

        InternalSuccessCb(p_handle);
    }

    /// <summary>
    /// The single allies response carries both lists; each one replaces its local list outright.
    /// </summary>
    private void InternalRefreshAlliesListSuccess(ServiceHandle p_handle)
    {
        // update friends
        AlliesDetails alliesDetails = (AlliesDetails)p_handle.returnValue;
        m_list = alliesDetails.m_listFriends;
        m_listStrangers = alliesDetails.m_listStranger;

        InternalSuccessCb(p_handle);
    }

    private void InternalRefreshStrangersListSuccess(ServiceHandle p_handle)
    {
        // update strangers
        m_listStrangers = (List<FriendAccountDetails>)p_handle.returnValue;
        Dbg.Log("Refresh Strangers List Success", Dbg.NBLogType.COMMON_LOG);

        InternalSuccessCb(p_handle);
    }

    private void InternalAddFriendSuccess(ServiceHandle p_handle)
    {
        InternalSuccessCb(p_handle);
    }

    /// <summary>
    /// The -1 check covers the case where the friend was already removed locally, for example by a
    /// refresh that finished first.
    /// </summary>
    private void InternalRemoveFriendSuccess(ServiceHandle p_handle)
    {
        int index = FindFriend(m_friendOp);
        if (index > -1)
        {
            m_list.RemoveAt(index);
        }

        InternalSuccessCb(p_handle);
    }

    /// <summary>
    /// Blocking can target a friend or a pending requester, so the id is looked up and removed in
    /// both lists.
    /// </summary>
    private void InternalBlockFriendSuccess(ServiceHandle p_handle)
    {
        int index = FindFriend(m_friendOp);
        if (index > -1)
        {
            m_list.RemoveAt(index);
        }

        index = FindPendingFriend(m_friendOp);
        if (index > -1)
        {
            m_listPending.RemoveAt(index);
        }

        InternalSuccessCb(p_handle);
    }

    /// <summary>
    /// The pending entry object is moved into m_list as it is, without a refetch. The badge is
    /// recounted even when the id was not found.
    /// </summary>
    private void InternalApproveFriendSuccess(ServiceHandle p_handle)
    {
        int index = FindPendingFriend(m_friendOp);
        if (index > -1)
        {
            FriendAccountDetails account = m_listPending[index];
            m_listPending.RemoveAt(index);
            m_list.Add(account);
        }

        UpdateSocialRedIcon(true);

        InternalSuccessCb(p_handle);
    }

    /// <summary>
    /// The badge is recounted after the removal, so the pending count it uses already excludes the
    /// denied request.
    /// </summary>
    private void InternalDenyFriendSuccess(ServiceHandle p_handle)
    {
        int index = FindPendingFriend(m_friendOp);
        if (index > -1)
        {
            m_listPending.RemoveAt(index);
        }

        UpdateSocialRedIcon(true);

        InternalSuccessCb(p_handle);
    }

    /// <summary>
    /// Shared error handler for every request except gifts. It reports to the caller first and then
    /// logs the raw error text.
    /// </summary>
    private void InternalServiceCallFailCb(ServiceHandle p_handle, string p_error)
    {
        InternalFailCb(p_handle);
        Dbg.LogError("SOCIAL_MANAGER : error : " + p_error, Dbg.NBLogType.COMMON_ERROR);
    }

    /// <summary>
    /// The gift response carries the updated currency. It is applied to the player data before the
    /// caller's success callback runs.
    /// </summary>
    private void InternalGiftSuccessCb(ServiceHandle p_handle)
    {
        CurrencyDetails currencyDetails = (CurrencyDetails)p_handle.returnValue;
        SingletonComponent<PlayerDataManager>.Instance.SetCurrency(currencyDetails);

        InternalSuccessCb(p_handle);
    }

    private void InternalGiftFailCb(ServiceHandle p_handle, string p_error)
    {
        InternalFailCb(p_handle);
        Dbg.LogError("SOCIAL_MANAGER : " + ServiceCallUtils.GetErrorMessage(p_handle), Dbg.NBLogType.COMMON_ERROR);
    }

    /// <summary>
    /// Always reports SUCCESS, whatever the server's return code. The entry is removed only when a
    /// success delegate exists, so an entry with a null success delegate stays in the dictionary.
    /// </summary>
    private void InternalSuccessCb(ServiceHandle p_handle)
    {
        if (m_handles.ContainsKey(p_handle) && m_handles[p_handle].success != null)
        {
            m_handles[p_handle].success(ServiceResponseCodes.SUCCESS);
            m_handles.Remove(p_handle);
        }
    }

    /// <summary>
    /// Passes the server's nReturnCode to the caller's fail callback, cast to ServiceResponseCodes.
    /// The entry is removed only when a fail delegate exists.
    /// </summary>
    private void InternalFailCb(ServiceHandle p_handle)
    {
        if (m_handles.ContainsKey(p_handle) && m_handles[p_handle].fail != null)
        {
            ServiceResponseCodes errorCode = ServiceResponseCodes.FAILED;

            if (p_handle != null)
            {
                errorCode = (ServiceResponseCodes)p_handle.nReturnCode;
            }
            m_handles[p_handle].fail(errorCode);
            m_handles.Remove(p_handle);
        }
    }

    /// <summary>
    /// update social icom on mainmenu
    /// </summary>
    /// <param name="p_isFromFriendList">flag is friend list is received</param>
    public void UpdateSocialRedIcon(bool p_isFromFriendList = false)
    {
        if (MainMenu.Instance != null
        && SingletonComponent<PlayerDataManager>.Instance != null
        && MainMenu.Instance.m_gachaGiftCounter != null)
        {
            PlayerData playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
            int nSocialNotificationSum = 0;

            if (playerData != null)
            {
                // sum both info if something happened (friend accept, gift, etc)
                nSocialNotificationSum += playerData.m_userData.giftGacha;

                // we need check loined newer list from server
                if (p_isFromFriendList)
                {
                    if (m_listPending != null)
                    {
                        // set pending friend request from friend list
                        // pending list count is newer than playerdata info
                        nSocialNotificationSum += m_listPending.Count;
                        playerData.m_PendingFriendRequest = m_listPending.Count;
                    }
                }
                else // show from local playerdata data without checking friend list
                {
                    // set current pending friend request from player data info
                    nSocialNotificationSum += playerData.m_PendingFriendRequest;
                }
            }

            // update it
            MainMenu.Instance.UpdateFreeTicketsCounter(MainMenu.Instance.m_gachaGiftCounter,
                                                       nSocialNotificationSum,
                                                       true);

            Dbg.Log("UpdateSocialRedIcon, " + nSocialNotificationSum, Dbg.NBLogType.COMMON_LOG);
        }
        else
        {
            // If the menu, the player data manager or the counter widget is missing, the badge and
            // the stored pending count are left unchanged.
            Dbg.LogWarn("MainMenu.Instance , PlayerDataManager.Instance, or MainMenu.Instance.m_gachaGiftCounter is null, the social red icon number was not updated.", Dbg.NBLogType.COMMON_WARNING);
        }
    }

    /// <summary>
    /// Builds a PlayerData from a server friend record: base data, account details, character type
    /// and, for friends only, the assist cooldown. Each piece of equipment is turned into an item
    /// and equipped. If any item comes back as s_NULL_DATA, the method returns null, so callers
    /// must handle null. Final values are computed only after all items are equipped.
    /// </summary>
    public PlayerData ServerFriendToPlayerData(FriendAccountDetails _serverFriend)
    {
        PlayerData result = new PlayerData();

        CharacterAccountDetails charaData = _serverFriend.character;

        charaData.ToPlayerData(ref result);
        result.SetAccountDetails(charaData);

        if (_serverFriend.isFriend)
        {
            result.CharacterType      = CharacterType.Friend;
            result.FriendAssistCoolDown = _serverFriend.coolDown;
        }
        else
        {
            result.CharacterType = CharacterType.Stranger;
        }

        InventoryManager inventoryMgr = SingletonComponent<InventoryManager>.Instance;

        foreach (CharacterEquipmentDetails equip in charaData.equipment)
        {
            ItemDetails item = inventoryMgr.CreateItem(equip.item_id, equip.item_tier, equip.item_level);

            if (item == ItemManager.s_NULL_DATA) {
                result = null;
                return null;
            }

            result.Equip(item);
        }

        result.ComputeFinalValues();

        return result;
    }

    /// <summary>
    /// Builds a PlayerData from a bare character record. The type is always Stranger and no
    /// cooldown is set; otherwise it uses the same build and equip steps as
    /// ServerFriendToPlayerData.
    /// </summary>
    public PlayerData ServerCharaToPlayerData(CharacterAccountDetails _charaData)
    {
        PlayerData result = new PlayerData();

        CharacterAccountDetails charaData = _charaData;

        charaData.ToPlayerData(ref result);
        result.SetAccountDetails(charaData);
        result.CharacterType = CharacterType.Stranger;

        InventoryManager inventoryMgr = SingletonComponent<InventoryManager>.Instance;

        foreach (CharacterEquipmentDetails equip in charaData.equipment)
        {
            ItemDetails item = inventoryMgr.CreateItem(equip.item_id, equip.item_tier, equip.item_level);

            result.Equip(item);
        }

        result.ComputeFinalValues();

        return result;
    }

    /// <summary>
    /// call this function to update warcry ability status
    /// this function checks warcry icon state & returns it.
    /// this function only update warcry usage status.
    /// </summary>
    public bool UpdateWarCryAbility()
    {
        GetTimeToWarCry();
        return m_warcryAbility;
    }

    /// <summary>
    /// call this to get current warcry usage availability
    /// </summary>
    public bool WarCryAbility
    {
        get
        {
            return m_warcryAbility;
        }
    }

    /// <summary>
    /// get time span to warcry has been restored. If it is already restored this function will return 0 time span
    /// </summary>
    public TimeSpan GetTimeToWarCry()
    {
        PlayerData pData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        if (pData == null)
        {
            m_warcryAbility = false;
            return TimeSpan.FromHours(24.0f);
        }

        // get worcry usage time
        long remainRestoreTime = pData.m_userData.timeNextWarcry;
        if (remainRestoreTime < 0)
        {
            m_warcryAbility = true;
            return TimeSpan.FromHours(0.0f);
        }

        // get time diff
        long serverTimeDiff = SingletonComponent<Services>.Instance.ServerTimeDiff;
        // Shifts the local epoch time by ServerTimeDiff so it can be compared with the timestamp
        // issued by the server.
        long curEpochTime = TimeUtil.GetUnixEpochTime() - serverTimeDiff;

        // check is time to warcry
        long diff = remainRestoreTime - curEpochTime;

        if (diff > 0)
        {
            m_warcryAbility = false;
        }
        else
        {
            m_warcryAbility = true;
        }

        TimeSpan span = TimeSpan.FromSeconds(diff);

        return span;
    }

    /// <summary>
    /// Reports only the Facebook login state. The initial true is always overwritten before it is
    /// used.
    /// </summary>
    public bool IsSNSLogin()
    {
        bool isLoginSNS = true;

        isLoginSNS = NubeePlatformBinding.IsLoggedInToFacebook();

        Dbg.Log("isLoginIntoSNS: " + isLoginSNS, Dbg.NBLogType.COMMON_LOG);

        return isLoginSNS;
    }

    /// <summary>
    /// Either delegate may be null; a null delegate means that outcome is not reported to the
    /// caller.
    /// </summary>
    protected class CallbackPairs
    {
        public SocialCallback success;
        public SocialCallback fail;
    }

    /// <summary>
    /// Receives SUCCESS, FAILED, NONE for a failed local precondition, FACEBOOK_FIRST_LOGIN from
    /// the invite flow, or a server return code cast from nReturnCode.
    /// </summary>
    public delegate void SocialCallback(ServiceResponseCodes p_code);
}
