/*
 * Queues, throttles and runs the game's server requests, and checks what comes back. Each public
 * request method builds a handle of a matching ServiceCalls type, gives it a reusable id, adds it
 * to the pending list and returns it without sending anything. Each frame, Update walks that list.
 * It holds back handles that need an account while none is set, and handles that need the secret
 * key while the key is expired, in which case it fetches a new key with a capped number of
 * retries. It starts the Execute coroutine of each other pending handle and releases the ones that
 * succeed. The nested ServiceHandle base class supplies the timed request wait, sorts failures
 * into ConnectionResults with negative client-side codes, checks the server's JSON code, records
 * the server clock offset and dispatches the success and fail callbacks. The key, account ids and
 * time offset live on the singleton instance, so handles reach them through Instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

using ServiceCalls;

/// <summary>
/// Per-scene singleton that owns every queued request. Callers reach it through
/// SingletonComponent&lt;Services&gt;.Instance, and the static members Key and SetValladorAccount
/// also go through that instance.
/// </summary>
public class Services : SingletonComponent<Services>
{
	/// <summary>
	/// Pending and finished handles that have not been released yet; Update scans it in order each
	/// frame, and ReleaseServiceHandle is what takes entries out.
	/// </summary>
	protected List<Services.ServiceHandle> m_handles = new List<Services.ServiceHandle>();
	/// <summary>
	/// Ids handed back by ReleaseServiceHandle, reused first-in first-out by GetFreeHandleId before
	/// any new id is made.
	/// </summary>
	protected List<int> m_freeIds = new List<int>();
	/// <summary>
	/// Secret key from the last successful key request. An empty value means no key; HasSecretKey
	/// tests for that and a failed key request resets it to empty.
	/// </summary>
	protected string m_key = string.Empty;
	/// <summary>
	/// Holds the most recent key-request handle; RetrieveSecretKey is the only place that writes
	/// it.
	/// </summary>
	protected Services.ServiceHandle m_retrieveKeyHandle = null;
	/// <summary>
	/// True while a key request is in flight or waiting out its retry delay; while set, Update will
	/// not start another key request.
	/// </summary>
	protected bool m_newKeyRetrieveCalled = false;

	/// <summary>
	/// The DateTime difference between the local and server
	/// </summary>
	private long m_timeDiff = 0;
	private bool m_deviceIdUpdated;
	/// <summary>
	/// Local Unix time when the current key arrived; with m_expiration it fixes when
	/// IsSecretKeyExpired turns true.
	/// </summary>
	protected long m_lastKeyTimestamp = 0;
	/// <summary>
	/// Key lifetime as reported by the server, in the same units as TimeUtil.GetUnixEpochTime. Both
	/// this and the timestamp start at 0, so the key counts as expired until the first key request
	/// succeeds.
	/// </summary>
	protected long m_expiration = 0;

	/// <summary>
	/// How many key requests Update may start before a failure shows a popup instead of retrying;
	/// public, so Unity can set it per instance in the Inspector.
	/// </summary>
	public int m_keyExpireRetries = 3;
	/// <summary>
	/// Key requests started since the last success or reset; Update compares it with
	/// m_keyExpireRetries.
	/// </summary>
	private int m_keyExpireRetryCounter = 0;

	#region services
	/// <summary>
	/// Each request method here follows the same pattern: create the handle, give it an id, append
	/// it to m_handles, fill its fields and callbacks, and return it. Nothing is sent at this
	/// point; Update starts the handle on a later pass, once the account and key gates let it
	/// through.
	/// </summary>
	public Services.ServiceHandle StartupCheck( Services.ServiceHandle.ServiceCompleteCallback p_successCb, Services.ServiceHandle.ServiceErrorCallback p_failCb )
	{
		Dbg.Log("Service Call: StartupCheck",Dbg.NBLogType.SERVICES);
		StartupCheck handle= new StartupCheck();
		// The id is drawn before the handle is added, so when no freed id exists it equals the
		// list length before the append, which is the new entry's index.
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);
		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

    /// <summary>
    /// Callbacks default to null, so a caller may queue this call without hearing about the result;
    /// PerformSuccess and PerformFail skip a null callback.
    /// </summary>
    public Services.ServiceHandle SaveSessionTimestamps(string p_valladorId, string p_deviceId,Services.ServiceHandle.ServiceCompleteCallback p_successCb = null, Services.ServiceHandle.ServiceErrorCallback p_failCb = null)
    {
        Dbg.Log("Service Call: SaveSessionTimestamps", Dbg.NBLogType.SERVICES);
        ServiceCalls.SaveSessionTimestamps handle = new ServiceCalls.SaveSessionTimestamps();
        handle.id = GetFreeHandleId();
        m_handles.Add(handle);
        handle.successCb = p_successCb;
        handle.failCb = p_failCb;
        handle.valladorId = p_valladorId;
        handle.deviceId = p_deviceId;

        return handle;

    }

	/// <summary>
	/// Page size from m_pagination (100 unless changed), exposed for callers that send an offset to
	/// GetInventory, GetGlobal, GetSocial or the friend lists.
	/// </summary>
	public int MaxPagination
	{
		get
		{
			return m_pagination;
		}
	}
	/// <summary>
	/// The one request builder here that writes no log line. It carries the full profile data,
	/// which is the Facebook id and token, the Weibo id, the name and the language, plus the
	/// tutorial flag.
	/// </summary>
	public Services.ServiceHandle CreateOrUpdateValladorAccount(string p_valladorId, string p_deviceId, string p_name, string p_lang, string p_fbid, string p_fbtoken, string p_weiboId, bool p_isTutorial = false, Services.ServiceHandle.ServiceCompleteCallback p_successCb = null, Services.ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		CreateOrUpdateValladorAccount handle = new CreateOrUpdateValladorAccount();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);
		handle.successCb = p_successCb;
		handle.failCb = p_failCb;
		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.name = p_name;
		handle.lang = p_lang;
		handle.fbid = p_fbid;
		handle.fbtoken = p_fbtoken;
		handle.weiboId = p_weiboId;
		handle.isTutorial = p_isTutorial;

		return handle;
	}

	/// <summary>
	/// Sends a new device id for an existing account id. It only queues the request; m_deviceId on
	/// this component changes only through SetValladorAccount.
	/// </summary>
	public Services.ServiceHandle UpdateDeviceId(string p_valladorId, string p_newDeviceId, Services.ServiceHandle.ServiceCompleteCallback p_successCb = null, Services.ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: UpdateDeviceId NID : " + p_valladorId + " DID : "+ p_newDeviceId, Dbg.NBLogType.SERVICES);
		ServiceCalls.UpdateDeviceId handle = new ServiceCalls.UpdateDeviceId();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);
		handle.valladorId = p_valladorId;
		handle.newDeviceId = p_newDeviceId;
		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	/// <summary>
	/// Unlike the other builders, this one takes no id and does not add the handle to m_handles, so
	/// Update never starts or releases it. The caller must run its Execute coroutine, as Update
	/// does when the key expires.
	/// </summary>
	public Services.ServiceHandle RetrieveSecretKey(string p_valladorId, string p_deviceId, Services.ServiceHandle.ServiceCompleteCallback p_successCb = null, Services.ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: RetrieveSecretKey\t" + p_valladorId + "\t" + p_deviceId, Dbg.NBLogType.SERVICES);
		ServiceCalls.RetrieveSecretKey handle = new ServiceCalls.RetrieveSecretKey();
		// Keeps a reference to the newest key request; the only write to the field.
		m_retrieveKeyHandle = handle;
		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	public Services.ServiceHandle GetCharacter(string p_valladorId,string p_deviceId, Services.ServiceHandle.ServiceCompleteCallback p_successCb = null, Services.ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: GetCharacter NID: " + p_valladorId + " DID: " + p_deviceId, Dbg.NBLogType.SERVICES);
		ServiceCalls.GetCharacter handle = new ServiceCalls.GetCharacter();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);
		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	/// <summary>
	/// p_offset selects which page of the inventory to ask for, and MaxPagination gives the page
	/// size.
	/// </summary>
	public Services.ServiceHandle GetInventory(string p_valladorId, string p_deviceId, int p_offset, Services.ServiceHandle.ServiceCompleteCallback p_successCb = null, Services.ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: GetInventory", Dbg.NBLogType.SERVICES);
		ServiceCalls.GetInventory handle = new ServiceCalls.GetInventory();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);

		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.offset = p_offset;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	/// <summary>
	/// p_isTutorial comes last, after the callbacks, so callers that pass callbacks positionally
	/// can leave it out.
	/// </summary>
	public Services.ServiceHandle UpdateInventory(string p_valladorId, string p_deviceId, List<string> p_items, Services.ServiceHandle.ServiceCompleteCallback p_successCb = null, Services.ServiceHandle.ServiceErrorCallback p_failCb = null, bool p_isTutorial = false)
	{
		Dbg.Log("Service Call: UpdateInventory", Dbg.NBLogType.SERVICES);
		ServiceCalls.UpdateInventory handle = new ServiceCalls.UpdateInventory();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);
		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.items = p_items;
		handle.successCb = p_successCb;
		handle.failCb = p_failCb;
		handle.isTutorial = p_isTutorial;

		return handle;
	}

	/// <summary>
	/// p_requestId is passed through unchanged; MultiSell, RetryBattle, FusionStart, the gacha
	/// calls and the exchange calls all accept one from the caller.
	/// </summary>
	public Services.ServiceHandle MultiSellItem(string p_valladorId, string p_deviceId, List<string> p_itemsDbId, string p_requestId, Services.ServiceHandle.ServiceCompleteCallback p_successCb = null, Services.ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: MultiSellItem", Dbg.NBLogType.SERVICES);
		ServiceCalls.MultiSell handle = new ServiceCalls.MultiSell();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);
		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.itemsId = p_itemsDbId;

		handle.requestId = p_requestId;
		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	public Services.ServiceHandle GetAchievements(string p_valladorId, string p_deviceId, Services.ServiceHandle.ServiceCompleteCallback p_successCb = null, Services.ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: GetAchievements ", Dbg.NBLogType.SERVICES);
		ServiceCalls.GetAchievements handle = new ServiceCalls.GetAchievements();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);
		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	/// <summary>
	/// Takes a map from achievement id to progress value; the handle gets the caller's dictionary
	/// as given.
	/// </summary>
	public Services.ServiceHandle UpdateAchievementProgress(string p_valladorId, string p_deviceId, Dictionary<string, int> p_achieveIdProgressMap,Services.ServiceHandle.ServiceCompleteCallback p_successCb = null, Services.ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: UpdateAchievementProgress()", Dbg.NBLogType.SERVICES);
		ServiceCalls.UpdateAchievementProgress handle = new ServiceCalls.UpdateAchievementProgress();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);
		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.achieveIdProgressMap = p_achieveIdProgressMap;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	public Services.ServiceHandle MarkAchievements(string p_valladorId, string p_deviceId, List<string> p_achievementIds, Services.ServiceHandle.ServiceCompleteCallback p_successCb = null, Services.ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: MarkAchievements", Dbg.NBLogType.SERVICES);
		ServiceCalls.MarkAchievements handle = new ServiceCalls.MarkAchievements();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);
		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.ids = p_achievementIds;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	public Services.ServiceHandle ClaimAchievement(string p_valladorId, string p_deviceId, string p_achievementId, Services.ServiceHandle.ServiceCompleteCallback p_successCb = null, Services.ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: ClaimAchievement", Dbg.NBLogType.SERVICES);
		ServiceCalls.ClaimAchievement handle = new ServiceCalls.ClaimAchievement();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);
		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.achievement_id = p_achievementId;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	public Services.ServiceHandle GetAnnouncements(string p_valladorId, string p_deviceId, Services.ServiceHandle.ServiceCompleteCallback p_successCb = null, Services.ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: GetAnnouncements", Dbg.NBLogType.SERVICES);
		ServiceCalls.GetAnnouncements handle = new ServiceCalls.GetAnnouncements();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);
		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	public Services.ServiceHandle ClaimAnnouncementReward(string p_valladorId, string p_deviceId, int p_announcementDbId, Services.ServiceHandle.ServiceCompleteCallback p_successCb = null, Services.ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call : ClaimAnnouncement", Dbg.NBLogType.SERVICES);
		ServiceCalls.ClaimAnnouncement handle = new ServiceCalls.ClaimAnnouncement();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);
		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.announcementDbId = p_announcementDbId;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	public Services.ServiceHandle DeleteAnnouncementMessage(string p_valladorId, string p_deviceId, int p_announcementDbId, Services.ServiceHandle.ServiceCompleteCallback p_successCb = null, Services.ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service call : DeleteAnnouncementMessage", Dbg.NBLogType.SERVICES);
		ServiceCalls.DeleteAnnouncementMessage handle = new ServiceCalls.DeleteAnnouncementMessage();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);
		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.announcementDbId = p_announcementDbId;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

    /// <summary>
    /// The pet, leaderboard, score and daily calls set the handle's m_-prefixed fields, while most
    /// other calls use plain field names; each matches its own ServiceCalls type.
    /// </summary>
    public ServiceHandle UnlockPet(string p_valladorId, string p_deviceId, string p_petId, Services.ServiceHandle.ServiceCompleteCallback p_successCb = null, Services.ServiceHandle.ServiceErrorCallback p_failCb = null)
    {
		Dbg.Log("[Info] UnlockPet::Execute()", Dbg.NBLogType.SERVICES);
		ServiceCalls.UnlockPet handle = new ServiceCalls.UnlockPet();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);
		handle.m_valladorId = p_valladorId;
		handle.m_deviceId = p_deviceId;
		handle.m_petId = p_petId;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	public ServiceHandle SwitchActivePet(string p_valladorId, string p_deviceId, string p_petId, Services.ServiceHandle.ServiceCompleteCallback p_successCb = null, Services.ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("[Info] SwitchActivePet::Execute()", Dbg.NBLogType.SERVICES);
		ServiceCalls.SwitchActivePet handle = new ServiceCalls.SwitchActivePet();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);
		handle.m_valladorId = p_valladorId;
		handle.m_deviceId = p_deviceId;
		handle.m_petId = p_petId;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

    /// <summary>
    /// The fail callback parameter is named p_failedCb here and in GetSocial and SaveScore, but it
    /// is stored in failCb like everywhere else.
    /// </summary>
    public Services.ServiceHandle GetGlobal(string p_valladorId, string p_deviceId, int p_offset, ServiceHandle.ServiceCompleteCallback p_successCb = null,Services.ServiceHandle.ServiceErrorCallback p_failedCb = null)
    {
        ServiceCalls.GetGlobalLeaderboard handle = new ServiceCalls.GetGlobalLeaderboard();
        handle.id = GetFreeHandleId();
        m_handles.Add(handle);
        handle.m_valladorId = p_valladorId;
        handle.m_deviceId = p_deviceId;
        handle.m_offset = p_offset;

		handle.successCb = p_successCb;
		handle.failCb = p_failedCb;
		return handle;
	}
	public Services.ServiceHandle GetSocial(string p_valladorId, string p_deviceId, int p_offset, ServiceHandle.ServiceCompleteCallback p_successCb = null, Services.ServiceHandle.ServiceErrorCallback p_failedCb = null)
    {
        ServiceCalls.GetSocialLeaderboard handle = new ServiceCalls.GetSocialLeaderboard();
        handle.id = GetFreeHandleId();
        m_handles.Add(handle);
        handle.m_valladorId = p_valladorId;
        handle.m_deviceId = p_deviceId;
        handle.m_offset = p_offset;

        handle.successCb = p_successCb;
        handle.failCb = p_failedCb;

        return handle;
    }

    public Services.ServiceHandle SaveScore(string p_valladorId, string p_deviceId,int p_score, ServiceHandle.ServiceCompleteCallback p_successCb = null, Services.ServiceHandle.ServiceErrorCallback p_failedCb = null)
    {
        Dbg.Log("SaveScore : NID: " + p_valladorId + " DID: " + p_deviceId + " Score: " + p_score, Dbg.NBLogType.SERVICES);
        ServiceCalls.SaveScore handle = new ServiceCalls.SaveScore();
        handle.id = GetFreeHandleId();
        m_handles.Add(handle);
        handle.m_valladorId = p_valladorId;
        handle.m_deviceId = p_deviceId;
        handle.m_score = p_score;

        handle.successCb = p_successCb;
        handle.failCb = p_failedCb;

        return handle;
    }

    public Services.ServiceHandle DailyPromotion(string p_valladorId, string p_deviceId, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
    {
        ServiceCalls.DailyPromotion handle = new ServiceCalls.DailyPromotion();
        handle.id = GetFreeHandleId();
        m_handles.Add(handle);
        handle.m_valladorId = p_valladorId;
        handle.m_deviceId = p_deviceId;

        handle.successCb = p_successCb;
        handle.failCb = p_failCb;

        return handle;
    }

    public Services.ServiceHandle DailyLoginBonus(string p_valladorId, string p_deviceId, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
    {
        ServiceCalls.DailyLoginBonus handle = new ServiceCalls.DailyLoginBonus();
        handle.id = GetFreeHandleId();
        m_handles.Add(handle);
        handle.m_valladorId = p_valladorId;
        handle.m_deviceId = p_deviceId;

        handle.successCb = p_successCb;
        handle.failCb = p_failCb;

        return handle;
    }
    /// <summary>
    /// DailyBonusClaim fills valladorId and deviceId, while the two daily calls before it fill
    /// m_valladorId and m_deviceId; each follows its own handle type's fields.
    /// </summary>
    public Services.ServiceHandle DailyBonusClaim(string p_valladorId, string p_deviceId, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
    {
        ServiceCalls.DailyBonusClaim handle = new ServiceCalls.DailyBonusClaim();
        handle.id = GetFreeHandleId();
        m_handles.Add(handle);
        handle.valladorId = p_valladorId;
        handle.deviceId = p_deviceId;

        handle.successCb = p_successCb;
        handle.failCb = p_failCb;

        return handle;
    }
	/// <summary>
	/// Takes no account or device id. Whether the handle still waits for an account depends on how
	/// its type overrides IsValladorAccountRequired.
	/// </summary>
	public Services.ServiceHandle GetStoreItems(ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: GetStoreItems", Dbg.NBLogType.SERVICES);
		ServiceCalls.GetStoreItems handle = new ServiceCalls.GetStoreItems();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}	

	/// <summary>
	/// The bag-slot multiple is turned into text here, so a default of 1 reaches the handle as "1".
	/// p_json defaults to an empty string.
	/// </summary>
	public Services.ServiceHandle Purchase(string p_valladorId, string p_deviceId, string p_storeItemId, string p_receiptHash, int p_bagSlotsMultiple = 1, string p_json = "", ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		ServiceCalls.Purchase handle = new ServiceCalls.Purchase();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);
		
		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.storeItemId = p_storeItemId;
		handle.receiptHash = p_receiptHash;
		handle.bagSlotsMultiple = p_bagSlotsMultiple.ToString();
		handle.json = p_json;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	/// <summary>
	/// p_snsReward goes into the handle's sns_reward field; the other arguments keep their names.
	/// </summary>
	public Services.ServiceHandle RetryBattle(string p_valladorId, string p_deviceId, string p_dungeonKey, int p_monsterIndex, int p_snsReward, string p_requestId, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: RetryBattle " + p_dungeonKey + " " + p_monsterIndex, Dbg.NBLogType.SERVICES);
		ServiceCalls.RetryBattle handle = new ServiceCalls.RetryBattle();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);

		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.dungeonKey = p_dungeonKey;
		handle.monsterIndex = p_monsterIndex;
		handle.requestId = p_requestId;
		handle.sns_reward = p_snsReward;
		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	public Services.ServiceHandle ResetData(string p_valladorId, string p_deviceId, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: ResetData", Dbg.NBLogType.SERVICES);
		ServiceCalls.ResetData handle = new ResetData();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);

		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}
	public Services.ServiceHandle AddWeiboFriend(string p_valladorId, string p_deviceId, List<string> p_wbids, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		ServiceCalls.AddWeiboFriend handle = new ServiceCalls.AddWeiboFriend();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);
		
		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.wbids = p_wbids;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	public ServiceHandle AddFacebookFriend(string p_valladorId, string p_deviceId, List<string> p_fbids, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		ServiceCalls.AddFacebookFriend handle = new ServiceCalls.AddFacebookFriend();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);

		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.fbids = p_fbids;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	/// <summary>
	/// p_isStranger is a string flag with a default of "0", passed through unchanged rather than
	/// converted to a bool.
	/// </summary>
	public Services.ServiceHandle AddFriend(string p_valladorId, string p_deviceId, string p_friendId, string p_isStranger = "0", ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: AddFriend", Dbg.NBLogType.SERVICES);
		ServiceCalls.AddFriend handle = new ServiceCalls.AddFriend();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);

		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.friendId = p_friendId;
		handle.isStranger = p_isStranger;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	public Services.ServiceHandle RemoveFriend(string p_valladorId, string p_deviceId, string p_friendId, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: RemoveFriend", Dbg.NBLogType.SERVICES);
		ServiceCalls.RemoveFriend handle = new ServiceCalls.RemoveFriend();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);

		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.friendId = p_friendId;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	public Services.ServiceHandle ApproveFriend(string p_valladorId, string p_deviceId, string p_friendId, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: ApproveFriend", Dbg.NBLogType.SERVICES);
		ServiceCalls.ApproveFriend handle = new ServiceCalls.ApproveFriend();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);

		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.friendId = p_friendId;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	public Services.ServiceHandle DenyFriend(string p_valladorId, string p_deviceId, string p_friendId, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: DenyFriend", Dbg.NBLogType.SERVICES);
		ServiceCalls.DenyFriend handle = new ServiceCalls.DenyFriend();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);

		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.friendId = p_friendId;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	public Services.ServiceHandle BlockFriend(string p_valladorId, string p_deviceId, string p_friendId, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: BlockFriend", Dbg.NBLogType.SERVICES);
		ServiceCalls.BlockFriend handle = new ServiceCalls.BlockFriend();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);

		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.friendId = p_friendId;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	public Services.ServiceHandle GetAlliesList(string p_valladorId, string p_deviceId, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: GetAlliesList", Dbg.NBLogType.SERVICES);
		ServiceCalls.GetAlliesList handle = new ServiceCalls.GetAlliesList();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);

		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	public Services.ServiceHandle GetFriendsList(string p_valladorId, string p_deviceId, int p_offset, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: GetFriendsList", Dbg.NBLogType.SERVICES);
		ServiceCalls.GetFriendsList handle = new GetFriendsList();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);

		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.offset = p_offset;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	public Services.ServiceHandle GetPendingFriendsList(string p_valladorId, string p_deviceId, int p_offset, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: GetPendingFriendsList", Dbg.NBLogType.SERVICES);
		ServiceCalls.GetPendingFriendsList handle = new ServiceCalls.GetPendingFriendsList();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);

		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.offset = p_offset;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	public Services.ServiceHandle GetStrangersList(string p_valladorId, string p_deviceId, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: GetStrangersList", Dbg.NBLogType.SERVICES);
		ServiceCalls.GetStrangersList handle = new ServiceCalls.GetStrangersList();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);

		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}
	// gift stuff
	public Services.ServiceHandle SendGift(string p_valladorId, string p_deviceId, string p_friendId, string p_amout = "1",ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: SendGift " + p_valladorId + "  " + p_deviceId + "  " + p_friendId + "  " + p_amout, Dbg.NBLogType.SERVICES);
		ServiceCalls.SendGift handle = new ServiceCalls.SendGift();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);

		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.friendId = p_friendId;
		handle.amount = p_amout;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	public Services.ServiceHandle GetGiftSenders(string p_valladorId, string p_deviceId, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: GetGiftSenders " + p_valladorId + "  " + p_deviceId, Dbg.NBLogType.SERVICES);
		ServiceCalls.GetGiftSenders handle = new ServiceCalls.GetGiftSenders();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);

		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}


	/// <summary>
	/// Builds the list of fuse item ids for the log line only, one id per line. The handle gets
	/// p_fuseItemDbIds itself, so a null list throws in the foreach before any handle is created.
	/// </summary>
	public Services.ServiceHandle FusionStart(string p_valladorId, string p_deviceId, string p_baseItemDbId, List<string> p_fuseItemDbIds, string p_requestId, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null, bool p_isTutorial = false)
	{

		StringBuilder sb = new StringBuilder();
		foreach (string item in p_fuseItemDbIds)
		{
			sb.AppendLine(item);
		}

		Dbg.Log("Service Call: FusionStart NID: " + p_valladorId + " DID: " + p_deviceId + " baseItem: " + p_baseItemDbId + " itemList\n: " + sb.ToString(), Dbg.NBLogType.SERVICES);
		// The builder is needed only for the log text; clearing it does not affect the handle.
		sb = null;
		ServiceCalls.FusionStart handle = new ServiceCalls.FusionStart();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);

		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.baseItem = p_baseItemDbId;
		handle.fuseItems = p_fuseItemDbIds;

		handle.requestId = p_requestId;
		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		// This handle's tutorial flag is the IsTutorial member, where UpdateInventory and
		// DungeonEventStart use isTutorial and PlayGacha uses m_isTutorial.
		handle.IsTutorial = p_isTutorial;

		return handle;
	}

	public Services.ServiceHandle Evolve(string p_valladorId, string p_deviceId, string p_baseItemDbId, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: Evolve", Dbg.NBLogType.SERVICES);
		ServiceCalls.Evolve handle = new ServiceCalls.Evolve();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);

		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.baseItem = p_baseItemDbId;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	public Services.ServiceHandle GetAllGachaEvents(ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: GetAllGachaEvents", Dbg.NBLogType.SERVICES);
		ServiceCalls.GetAllGachaEvents handle = new ServiceCalls.GetAllGachaEvents();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	/// <summary>
	/// The ticket choice goes through SetTicket rather than a plain field, so the handle type
	/// decides how p_useTicket is stored.
	/// </summary>
	public Services.ServiceHandle PlayGacha(string p_valladorId, string p_deviceId, string p_gachaId, string p_requestId, bool p_useTicket = false, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null,bool p_isTutorial = false)
	{
		ServiceCalls.PlayGacha handle = new ServiceCalls.PlayGacha();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);

		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.gachaId = p_gachaId;
		handle.SetTicket(p_useTicket);
		handle.successCb = p_successCb;
		handle.failCb = p_failCb;
		handle.m_isTutorial = p_isTutorial;
		handle.requestId = p_requestId;

		return handle;
	}

	public Services.ServiceHandle PlayMultiGacha(string p_valladorId, string p_deviceId, string p_gachaId,string p_requestId, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: PlayMultiGacha", Dbg.NBLogType.SERVICES);
		ServiceCalls.PlayMultiGacha handle = new ServiceCalls.PlayMultiGacha();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);

		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.gachaId = p_gachaId;
		handle.requestId = p_requestId;
		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	/// <summary>
	/// p_monsterIds defaults to null and is passed to the handle as is, so calls that do not pick
	/// monsters send whatever the handle type does with null.
	/// </summary>
	public Services.ServiceHandle DungeonStart(string p_valladorId, string p_deviceId, string p_dungeonId, string p_dungeonType, string p_sessionRequestID, List<string> p_monsterIds = null, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		ServiceCalls.DungeonStart handle = new ServiceCalls.DungeonStart();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);
		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.dungeonId = p_dungeonId;
		handle.sessionRequestID = p_sessionRequestID;
		handle.monsterIds = p_monsterIds;
		handle.dungeonType = p_dungeonType;
		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	public Services.ServiceHandle DungeonEventStart(string p_valladorId, string p_deviceId, string p_dungeonEventId, int p_battleCount, string p_sessionRequestID, int p_difficulty = 0, bool p_isTutorial = false, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		ServiceCalls.DungeonEventStart handle = new ServiceCalls.DungeonEventStart();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);
		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.dungeonEventId = p_dungeonEventId;
		handle.sessionRequestID = p_sessionRequestID;
		handle.difficulty = p_difficulty;
		handle.isTutorial = p_isTutorial;
		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}


	/// <summary>
	/// The log line covers the first eight arguments; the assist friend id, the dodobo currency and
	/// the session request id are set on the handle but not logged.
	/// </summary>
	public Services.ServiceHandle DungeonEnd(string p_valladorId, string p_deviceId, string p_dungeonKey, string p_endStatus, int p_monstersDefeated, bool p_isKingBossDefeated, string p_overallScore, string p_lowestScore ,string p_assistFriendId, int dodoboCurrency, string p_sessionRequestId,ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.LogEx("Service Call: DungeonEnd NID: {0}, DID: {1}, DKey: {2}, EndStatus: {3}, MonstersD: {4}, KingBoss: {5}, overAllScore: {6}, lowestScore: {7}", Dbg.NBLogType.SERVICES, p_valladorId, p_deviceId, p_dungeonKey, p_endStatus, p_monstersDefeated.ToString(), p_isKingBossDefeated.ToString(), p_overallScore, p_lowestScore);
		
		ServiceCalls.DungeonEnd handle = new ServiceCalls.DungeonEnd();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);
		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.dungeonKey = p_dungeonKey;
		handle.endStatus = p_endStatus;
		handle.monstersDefeated = p_monstersDefeated;
		handle.isKingBossDefeated = p_isKingBossDefeated;
		handle.overallScore = p_overallScore;
		handle.lowestScore = p_lowestScore;
		handle.assistFriendId = p_assistFriendId;
		handle.dodoboCurrency = dodoboCurrency;
		handle.sessionRequestID = p_sessionRequestId;
		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

    public Services.ServiceHandle GetUnlockedCities(string p_valladorId, string p_deviceId, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: GetUnlockedCities", Dbg.NBLogType.SERVICES);
		ServiceCalls.GetUnlockedCities handle = new ServiceCalls.GetUnlockedCities();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);

		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	public Services.ServiceHandle GetUnlockedDungeons(string p_valladorId, string p_deviceId, string p_cityId, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: GetUnlockedDungeons", Dbg.NBLogType.SERVICES);
		ServiceCalls.GetUnlockedDungeons handle = new ServiceCalls.GetUnlockedDungeons();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);

		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.cityId = p_cityId;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	public Services.ServiceHandle GetAllDungeonEvents(string p_valladorId, string p_deviceId, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: GetAllDungeonEvents", Dbg.NBLogType.SERVICES);
		ServiceCalls.GetAllDungeonEvents handle = new ServiceCalls.GetAllDungeonEvents();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);

		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	/// <summary>
	/// Carries the account id, the token and the language, but no device id; p_lang defaults to
	/// "en".
	/// </summary>
	public Services.ServiceHandle SendDeviceTokenToServer(string p_valladorId, string p_token, string p_lang = "en", ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: SendDeviceTokenToServer NID: " + p_valladorId + " Token: " + p_token + " Lang: " + p_lang, Dbg.NBLogType.SERVICES);
		ServiceCalls.SendDeviceTokenToServer handle = new ServiceCalls.SendDeviceTokenToServer();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);

		handle.valladorId = p_valladorId;
		handle.token = p_token;
		handle.language = p_lang;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	/// <summary>
	/// Formats every argument into a single log line before building the handle. Apart from the
	/// account id, device id and platform, each string defaults to empty, except gender, which
	/// defaults to "M".
	/// </summary>
	public ServiceHandle GameInitialization(string p_valladorId, string p_deviceId, string p_platform, string p_version = "", string p_filter = "", string p_language = "", string p_gender = "M", string p_market = "", 
		string p_osVersion = "", string p_deviceName = "",Services.ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
        string dbgString = string.Format("GameInitialization : NID:{0},\tDID:{1},\tPlatform:{2},\nVersion:{3},\tFilter:{4},\tLang:{5},\nGender:{6}.\tmarket:{7},\tos:{8},\tdeviceName:{9}",
            p_valladorId, p_deviceId, p_platform, p_version, p_filter, p_language, p_gender, p_market, p_osVersion, p_deviceName);
        Dbg.Log(dbgString, Dbg.NBLogType.SERVICES);
        ServiceCalls.GameInitialization handle = new ServiceCalls.GameInitialization();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);
		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.platform = p_platform;
		handle.version = p_version;
		handle.filter = p_filter;
		handle.language = p_language;
		handle.gender = p_gender;
		handle.market = p_market;
		handle.osVersion = p_osVersion;
		handle.deviceName = p_deviceName;
		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	public ServiceHandle SendPromoCode(string p_valladorId, string p_deviceId, string p_promoId, string p_promoCode, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: SendPromoCode NID: " + p_valladorId + " DID: " + p_deviceId + " PID: " + p_promoId + " PC: " + p_promoCode, Dbg.NBLogType.SERVICES);
		ServiceCalls.SendPromoCode handle = new ServiceCalls.SendPromoCode();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);
		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.promoId = p_promoId;
		handle.promoCode = p_promoCode;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	public ServiceHandle GetDragonShop(string p_valladorId, string p_deviceId, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: GetDragonShop NID: " + p_valladorId + " DID: " + p_deviceId, Dbg.NBLogType.SERVICES);
		ServiceCalls.GetDragonShop handle = new ServiceCalls.GetDragonShop();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);
		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	public ServiceHandle ExchangeDragonPoints(string p_valladorId, string p_deviceId, string p_dragonShopId, string p_requestId, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: ExchangeDragonPoints NID: " + p_valladorId + " DID: " + p_deviceId + " DSID: " + p_dragonShopId, Dbg.NBLogType.SERVICES);
		ServiceCalls.ExchangeDragonPoints handle = new ServiceCalls.ExchangeDragonPoints();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);
		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.dragonShopId = p_dragonShopId;
		handle.requestId = p_requestId;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	public Services.ServiceHandle GetHolyShop(string p_valladorId, string p_deviceId, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: GetHolyShop NID: " + p_valladorId + " DID: " + p_deviceId, Dbg.NBLogType.SERVICES);
		ServiceCalls.GetHolyShop handle = new ServiceCalls.GetHolyShop();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);
		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}

	public Services.ServiceHandle ExchangeHolyDiamonds(string p_valladorId, string p_deviceId, string p_holyShopId, string p_requestId, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
	{
		Dbg.Log("Service Call: ExchangeHolyDiamonds NID: " + p_valladorId + " DID: " + p_deviceId + " DSID: " + p_holyShopId, Dbg.NBLogType.SERVICES);
		ServiceCalls.ExchangeHolyDiamonds handle = new ServiceCalls.ExchangeHolyDiamonds();
		handle.id = GetFreeHandleId();
		m_handles.Add(handle);
		handle.valladorId = p_valladorId;
		handle.deviceId = p_deviceId;
		handle.holyShopId = p_holyShopId;
		handle.requestId = p_requestId;

		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}
    /// <summary>
    /// Diamonds to add arrive as a string and are stored as given; the package name and campaign id
    /// come from the caller. This builder writes no log line.
    /// </summary>
    public ServiceHandle MetapsClaim( string p_valladorId,string p_deviceId,string p_requestId,string p_diamondToadd, string p_packageName, string p_campaignId, ServiceHandle.ServiceCompleteCallback p_successCb = null, ServiceHandle.ServiceErrorCallback p_failCb = null)
    {
		ServiceCalls.MetapsClaim handle = new ServiceCalls.MetapsClaim();
		handle.id= GetFreeHandleId();
		m_handles.Add(handle);
		handle.valladorId = p_valladorId;
		handle.deviceId= p_deviceId;
		handle.requestId= p_requestId;
		handle.diamondsToAdd = p_diamondToadd;
		handle.packageName = p_packageName;
		handle.campaignId = p_campaignId;
		handle.successCb = p_successCb;
		handle.failCb = p_failCb;

		return handle;
	}
	/// <summary>
	/// Takes a handle off the pending list and puts its id on the free list for reuse. Update calls
	/// this for handles that reach Success; a handle left in any other state stays in m_handles
	/// until something calls this.
	/// </summary>
	public void ReleaseServiceHandle(Services.ServiceHandle p_handle)
	{
		m_freeIds.Add(p_handle.id);
		m_handles.Remove(p_handle);
		p_handle = null;
	}
	/// <summary>
	/// Signs text with HMAC-SHA512, using the UTF-8 bytes of p_secretKey as the key and the UTF-8
	/// bytes of the text as the message. The result is a lowercase hex string of 128 characters,
	/// made from the 64-byte hash. A null text or null key logs an error and returns an empty
	/// string rather than throwing.
	/// </summary>
	public static string GenerateChecksum(string p_objectToEncrypt, string p_secretKey)
	{
		if (p_objectToEncrypt == null)
		{
			Dbg.LogError("object to encrypt cannot be null!", Dbg.NBLogType.COMMON_ERROR);
			return string.Empty;
		}
		else if (p_secretKey == null)
		{
			Dbg.LogError("secretkey cannot be null!", Dbg.NBLogType.COMMON_ERROR);
			return string.Empty;
		}
		else
		{

			UTF8Encoding encoding = new System.Text.UTF8Encoding();

			byte[] keyBytes = encoding.GetBytes(p_secretKey);
			System.Security.Cryptography.HMACSHA512 hashstring = new System.Security.Cryptography.HMACSHA512(keyBytes);

			byte[] objsBytes = encoding.GetBytes(p_objectToEncrypt);
			byte[] hashBytes = hashstring.ComputeHash(objsBytes);
			
			// Example: hash bytes 0x0A then 0xFF come out as "0aff".
			return ByteToString(hashBytes);
        }
    }


	/// <summary>
	/// BitConverter gives upper-case pairs joined by dashes, such as "0A-FF". Dropping the dashes
	/// and lowering the case gives "0aff".
	/// </summary>
	public static string ByteToString(byte[] p_buff)
	{
		return System.BitConverter.ToString(p_buff).Replace("-", string.Empty).ToLower();
	}
	#endregion

	#region variables
	/// <summary>
	/// Page size returned by MaxPagination.
	/// </summary>
	private int m_pagination = 100;

	/// <summary>
	/// Both fields start non-empty, so HasValladorAccount is true from the start. Account-gated
	/// handles hold only after these are set to an empty string, either through SetValladorAccount
	/// or directly.
	/// </summary>
	private string m_valladorId = "1";
	private string m_deviceId = "DEVICE_ID_PLACEHOLDER";
	#endregion


	/// <summary>
	/// Returns the oldest freed id if there is one and removes it from the pool. Otherwise it
	/// returns the current list length. Example: with no freed ids and 3 handles pending, the next
	/// handle gets 3.
	/// </summary>
	protected int GetFreeHandleId()
	{
		int result = 0;

		if (m_freeIds.Count > 0)
		{
			result = m_freeIds[0];
			m_freeIds.RemoveAt(0);
			return result;
		}

		return m_handles.Count;
	}

	/// <summary>
	/// True once the current time reaches the timestamp plus the lifetime. Example: a key stored at
	/// 5000 with a remaining lifetime of 600 counts as expired from 5600 on. With both values still
	/// 0, any non-negative epoch time counts as expired.
	/// </summary>
	public bool IsSecretKeyExpired()
	{
		return TimeUtil.GetUnixEpochTime() >= m_lastKeyTimestamp + m_expiration;
	}

	public bool HasSecretKey()
	{
		// Compares only against an empty string; it says nothing about expiry, which
		// IsSecretKeyExpired checks separately.
		return m_key != string.Empty;
	}

	public bool HasValladorAccount()
	{
		// Both the account id and the device id must be non-empty; Update holds account-gated
		// handles until this is true.
		return m_valladorId != string.Empty && m_deviceId != string.Empty;
	}

	/// <summary>
	/// Number of unreleased handles, counting finished and failed ones still in the list; -1 is
	/// returned only if the list is null.
	/// </summary>
	public int HandleCount
	{
		get
		{
			if (m_handles != null)
			{
				return m_handles.Count;
			}

			return -1;
		}
	}

	/// <summary>
	/// Static shortcut to the singleton's current key, and empty when none is held; it lets callers
	/// that sign requests read the key without a Services reference.
	/// </summary>
	public static string Key
	{
		get
		{
			return SingletonComponent<Services>.Instance.m_key;
		}
	}

	/// <summary>
	/// Static, so code without a reference to the component can set the account. It writes the
	/// singleton instance, which must already exist.
	/// </summary>
	public static void SetValladorAccount(string p_valladorId, string p_deviceId)
	{
		SingletonComponent<Services>.Instance.m_valladorId = p_valladorId;
		SingletonComponent<Services>.Instance.m_deviceId = p_deviceId;
	}

	public string ValladorId
	{
		get
		{
			return m_valladorId;
		}
	}

	public string DeviceId
	{
		get
		{
			return m_deviceId;
		}
	}

	/// <summary>
	/// Gets or sets the server time diff from local time
	/// </summary>
	/// <value>The server time diff.</value>
	public long ServerTimeDiff
	{
		get
		{
			return m_timeDiff;
		}
		set
		{
			m_timeDiff = value;
		}
	}

	/// <summary>
	/// Unity per-frame hook that drives the queue. It makes one pass over m_handles, using a manual
	/// index because releasing a handle shifts later entries down.
	/// </summary>
	public void Update()
	{
		// Nothing is pending, so the rest of the pass is skipped.
		if(m_handles.Count < 1)
		{
			return;
		}

		int i = 0;
		while(i < m_handles.Count)
		{
			Services.ServiceHandle handle = m_handles[i];
			// Only handles still at None are started here; Busy or failed handles are left alone
			// apart from the release check below.
			if (handle.result == ConnectionResults.None)
			{
				// Calls that need an account are deferred, not dropped, while the id or device id
				// is empty. They stay at result None and are looked at again on a later frame.
				if(handle.IsValladorAccountRequired() && HasValladorAccount() == false)
				{
					++i;
					continue;
				}
                // A handle that needs the key waits whenever the key has expired, including before
                // any key has been fetched.
                if (handle.IsKeyRequired() && IsSecretKeyExpired())
                {
                    // At most one key request is in flight at a time, and only while retries
                    // remain. Example: with 3 allowed retries and a counter of 3, no request
                    // starts, and the handle keeps waiting until ResetRetryCount or a successful
                    // key request clears the count.
                    if (m_newKeyRetrieveCalled == false && m_keyExpireRetryCounter < m_keyExpireRetries)
                    {
                        m_keyExpireRetryCounter++;
                        // The key request uses the stored account ids and reports to the two
                        // handlers below, which update the key or handle the failure.
                        Services.ServiceHandle newHandle = RetrieveSecretKey(m_valladorId, m_deviceId, OnSecretKeyRetrieveSuccess, OnSecretKeyRetrieveFail);
                        // The key handle is not in m_handles, so starting it here directly is what
                        // runs it.
                        StartCoroutine(newHandle.Execute());
                        // Set after the request starts, so later handles in this same pass see the
                        // flag and skip asking again.
                        m_newKeyRetrieveCalled = true;
                    }
                    // The gated handle stays at None and is looked at again once a new key has
                    // arrived.
                    ++i;
                    continue;
                }
                // After starting, the handle's result is checked below in the same pass, so a
                // handle that finishes at once can be released this frame.
                StartCoroutine(handle.Execute());
			}

			// Released entries are removed at index i, so i is not advanced. Example: in [A, B,
			// C], if A succeeds at index 0 it is removed, and B moves to index 0 and is examined
			// next.
			if (handle.result == ConnectionResults.Success)
			{
                ReleaseServiceHandle(handle);
            }
            else
            {
                // Busy and failed handles, and ones still waiting, keep their place and the loop
                // moves past them.
                i += 1;
            }
		}
	}
	/// <summary>
	/// Reads the key and its remaining lifetime from the handle's returnValue, which must be a
	/// Models.SecretKeyInfo, and stamps the current time. Clearing the counter and the flag lets
	/// later expiries request a key again with the full retry budget.
	/// </summary>
	protected void OnSecretKeyRetrieveSuccess(Services.ServiceHandle p_handle)
	{
		m_keyExpireRetryCounter = 0;
		Models.SecretKeyInfo info = (Models.SecretKeyInfo)p_handle.returnValue;
		m_key = info.secretKey;
		// The lifetime is stored as reported; IsSecretKeyExpired adds it to the timestamp set on
		// the next line.
		m_expiration = info.remaining;
		m_lastKeyTimestamp = TimeUtil.GetUnixEpochTime();
		m_newKeyRetrieveCalled = false;
	}
	/// <summary>
	/// Passed to the error popups as their callback; it clears both the in-flight flag and the
	/// retry counter so that Update may request a key again.
	/// </summary>
	protected void ResetRetryCount()
	{
		m_newKeyRetrieveCalled = false;
		m_keyExpireRetryCounter = 0;
	}

    // To avoid if the retry count is not yet reached, sending a popup may cause freezing of game when
    // multiple keep on failing and constantly sending failures to Services.
    protected IEnumerator ResetKeyRetrieveCalledVariable()
    {
        // The flag stays true for one second, so Update does not fire a new key request on the
        // very next frame.
        yield return new WaitForSeconds(1.0f);
        m_newKeyRetrieveCalled = false;
    }

	/// <summary>
	/// Clears the key, then either schedules a retry or, once the retry limit is reached, hides the
	/// loading popup and shows an error popup.
	/// </summary>
	protected void OnSecretKeyRetrieveFail(Services.ServiceHandle p_handle, string p_error)
	{
		//Let it retry
		m_key = string.Empty;
		// Example: with 3 allowed retries, failures after the first and second requests (counter 1
		// and 2) only schedule the delayed flag reset, and Update sends the next request. After
		// the third failure the counter is 3, so the popup path below runs and the flag stays
		// true.
		if (m_keyExpireRetryCounter < m_keyExpireRetries)
		{
            // The delay coroutine runs on the JobManager singleton rather than on this component.
            SingletonComponent<JobManager>.Instance.StartCoroutine(ResetKeyRetrieveCalledVariable());
			return;
		}

		// With no handle to inspect, the generic server error is shown.
		if(p_handle == null)
		{
			UIPopupController.Instance.HideLoadingPopup(true);
			UIPopupController.Instance.ShowServerGenericError(ResetRetryCount);
			return;
		}

		// A connection failure or an empty response counts as no internet; a timeout does not, so
		// it gets the generic error below.
		if(p_handle.IsNoInternet())
		{
			UIPopupController.Instance.HideLoadingPopup(true);
			UIPopupController.Instance.ShowNoNetMessage(ResetRetryCount);
		}
        else
        {
            int nReturnCode = p_handle.nReturnCode;

            if (nReturnCode == 302)
            {
                UIPopupController.Instance.HideLoadingPopup(true);
                UIPopupController.Instance.ShowServerGenericError(ResetRetryCount);
            }
            else
            {
                UIPopupController.Instance.HideLoadingPopup(true);
                UIPopupController.Instance.ShowServerGenericError(ResetRetryCount);
            }
        }
	}

	#region embedded
	/// <summary>
	/// Outcome of a request. The values count up from None = 0, so ConnectionFailure = 3, NoResults
	/// = 7, InvalidJson = 9 and Timeout = 11. Client-side failures store these values negated in
	/// nReturnCode, which keeps them apart from server codes such as 200 and 100.
	/// </summary>
	public enum ConnectionResults
	{
		None = 0,
		Busy,
		Success,
		ConnectionFailure,
		CommandFailure,
		ExpiredKey,
		ExpiredCommand,
		NoResults,
		WrongPayload,
		InvalidJson,
		InvalidParameter,
		Timeout,
		Max
	}
	/// <summary>
	/// Base class for one server request. A subclass's Execute is expected to send through
	/// WaitForQuery, judge the reply with AnalyzeResultsAndBreak and report through PerformSuccess
	/// or one of the PerformFail methods. Overriding the virtual Is... methods changes how Update
	/// gates the handle.
	/// </summary>
	public abstract class ServiceHandle
	{
		/// <summary>
		/// Called with the finished handle, so the receiver can read returnValue, returnJson and
		/// nReturnCode.
		/// </summary>
		public delegate void ServiceCompleteCallback(Services.ServiceHandle p_handle);
		public delegate void ServiceErrorCallback(Services.ServiceHandle p_handle, string p_errorMsg);

		/// <summary>
		/// Set by GetFreeHandleId when the handle is queued, and put back in the free pool by
		/// ReleaseServiceHandle.
		/// </summary>
		public int id;
		public ServiceHandle.ServiceCompleteCallback successCb;
		public ServiceHandle.ServiceErrorCallback failCb;
		/// <summary>
		/// Starting at None is what makes Update start the handle; Update releases it once the
		/// value becomes Success.
		/// </summary>
		public Services.ConnectionResults result = ConnectionResults.None;
		/// <summary>
		/// Holds the payload for success handlers, such as the SecretKeyInfo the key handler casts
		/// it to. CheckJSON stores the failing server code here instead.
		/// </summary>
		public object returnValue = null;
		/// <summary>
		/// The reply JSON on success or on a server-side error; on client-side failures it is
		/// replaced with a small object holding a code and a message.
		/// </summary>
		public JSONObject returnJson = null;
        /// <summary>
        /// Stays -1 until a result is known. After that it holds 200 on success, the server's code
        /// on a server error, or a negative ConnectionResults value on client-side failures.
        /// </summary>
        public int nReturnCode = -1;

		/// <summary>
		/// The request in progress. WaitForQuery clears it on timeout, and CheckError reads a null
		/// value as a timeout.
		/// </summary>
		protected UnityEngine.WWW UrlConnection = null;
		/// <summary>
		/// Counts replies analysed since the last success; it goes up in AnalyzeResultsAndBreak, is
		/// reset by PerformSuccess and is read by ShouldRetry.
		/// </summary>
		protected int m_connectAttempts = 0;

		/// <summary>
		/// Seconds, measured in real time, that WaitForQuery waits before giving up.
		/// </summary>
		public float ServerConnectionTimeOut = 30.0f;

		public abstract System.Collections.IEnumerator Execute();

		#region inherited
		/// <summary>
		/// All four virtual defaults ask for every gate: an account is needed, a valid key is
		/// needed, success counts as analytics activity, and 5 reconnects are allowed.
		/// </summary>
		public virtual bool IsValladorAccountRequired()
		{
			return true;	
		}
		public virtual bool IsKeyRequired()
		{
			return true;
		}

		public virtual bool IsAnalyticsActivity()
		{
			return true;
		}

		public virtual int MaxReconnectRetries()
		{
			return 5;
		}

		public bool IsBusy()
		{
			return result == ConnectionResults.Busy;
		}

		public bool IsSuccessful()
		{
			return result == ConnectionResults.Success;
		}
		/// <summary>
		/// True for every state other than Success, so a handle still at None or Busy also counts
		/// as failed.
		/// </summary>
		public bool IsFailed()
		{
			return IsSuccessful() == false;
		}
		public bool IsNoInternet()
		{
			return result == ConnectionResults.NoResults || result == ConnectionResults.ConnectionFailure;
		}
		/// <summary>
		/// True while the attempt count has not passed the limit. Example: with the default of 5,
		/// the check passes at 5 attempts and fails at 6.
		/// </summary>
		public bool ShouldRetry()
		{
			return m_connectAttempts <= MaxReconnectRetries();
		}
		/// <summary>
		/// Sends the request and waits for it frame by frame. A form makes it a POST to cmd and no
		/// form makes it a GET. A null cmd logs an error and ends without changing result or
		/// UrlConnection.
		/// </summary>
		public System.Collections.IEnumerator WaitForQuery(string cmd, UnityEngine.WWWForm formData)
		{
			if (cmd == null)
			{
				Dbg.LogError("cmd is null", Dbg.NBLogType.COMMON_ERROR);
				yield break;
			}

			if (formData != null)
			{
				// Logs the URL, the current server time offset and the decoded form body before
				// sending.
				Dbg.Log("[*** sending] [" + SingletonComponent<Services>.Instance.ServerTimeDiff + "]" + cmd + "?" + System.Text.Encoding.UTF8.GetString(formData.data), Dbg.NBLogType.SERVICES);
				UrlConnection = new UnityEngine.WWW(cmd, formData);
			}
			else
			{
				Dbg.Log("[*** sending] [" + SingletonComponent<Services>.Instance.ServerTimeDiff + "]" + cmd, Dbg.NBLogType.SERVICES);
				UrlConnection = new UnityEngine.WWW(cmd);
			}
			// realtimeSinceStartup keeps counting whatever Time.timeScale is, so a paused or
			// slowed game still times out after 30 real seconds.
			float startTime = Time.realtimeSinceStartup;
			float tempTime = 0.0f;

			// Stops on the first of three events: the timeout is reached, the download is done, or
			// the request reports an error.
			while (tempTime < ServerConnectionTimeOut && UrlConnection.isDone == false && UrlConnection.error == null)
			{
				yield return null;

				tempTime = Time.realtimeSinceStartup - startTime;
			}

			// Only an expired wait drops the connection. A finished or errored request keeps
			// UrlConnection so that CheckError can tell the cases apart. Timeout is stored as code
			// -11.
			if (tempTime >= ServerConnectionTimeOut)
			{
				UrlConnection = null;
				result = Services.ConnectionResults.Timeout;
                nReturnCode = -(int)result;
            }
        }

		/// <summary>
		/// Returns true when there is nothing usable to parse. The checks run in order: no
		/// connection means Timeout (-11), a transport error means ConnectionFailure (-3), and
		/// empty text means NoResults (-7).
		/// </summary>
		protected bool CheckError()
		{
            var connection = UrlConnection;
            if (connection == null)
            {
                result = Services.ConnectionResults.Timeout;
                nReturnCode = -(int)result;
                return true;
            }
            else if (connection.error != null)
            {
                result = Services.ConnectionResults.ConnectionFailure;
                nReturnCode = -(int)result;
                return true;
            }
            else if (connection.text == null || connection.text == string.Empty)
            {
                result = Services.ConnectionResults.NoResults;
                nReturnCode = -(int)result;
                return true;
            }

			return false;
		}

		/// <summary>
		/// Returns true when the reply should be treated as a failure. A reply without a "code"
		/// field becomes InvalidJson. Code 200 returns false, code 100 becomes ExpiredKey, and any
		/// other code becomes CommandFailure. Before the code is judged, a server timestamp in the
		/// reply updates the shared clock offset.
		/// </summary>
		protected bool CheckJSON(JSONObject p_json)
		{
			var connection = UrlConnection;
            // verify the return code. if its unsuccessful, classify it accordingly.
            JSONObject codeJsonObject = p_json.GetField("code");
            if (codeJsonObject == null)
            {
                result = Services.ConnectionResults.InvalidJson;
                nReturnCode = -(int)result;
                // Builds a fresh reply carrying code -9 and a message, so failure handlers can
                // read returnJson the same way as for a real server error.
                returnJson = new JSONObject();
                returnJson.AddField("code", nReturnCode);
                returnJson.AddField("message", "\"Invalid server response\"");
                return true;
            }

			// Set before the code is judged; codes other than 200 overwrite it below, so it stays
			// Success only for 200.
			result = Services.ConnectionResults.Success;

			// Save the server time difference
			JSONObject tsJsonObj = p_json.GetField("ts");
			if(tsJsonObj != null && tsJsonObj.str != null)
			{
				int serverTs;
				// Only a string "ts" field that parses as a positive int updates the offset.
				// Example: a local time of 1000 and a server ts of 990 give an offset of 10.
				if(int.TryParse(tsJsonObj.str, out serverTs) && serverTs > 0)
				{
					// Get the time difference between server and local time
					SingletonComponent<Services>.Instance.ServerTimeDiff = TimeUtil.GetUnixEpochTime() - serverTs;
				}
			}

			returnJson = p_json;
            // JSON numbers are read as floats, so the code is cast to an int; 200 stays 200.
            nReturnCode = (int)codeJsonObject.n;

			if (nReturnCode != 200)
			{
				// Code 100 is the only server code given its own result, ExpiredKey; every other
				// non-200 code becomes CommandFailure.
				if (nReturnCode == 100)
				{
					result = Services.ConnectionResults.ExpiredKey;
				}
				else
				{
					result = Services.ConnectionResults.CommandFailure;
				}
                Dbg.LogError(GLOBAL.SERVER_ERROR_TAG + ServiceCalls.ServiceCallUtils.GetStringField(p_json, "message", string.Empty), Dbg.NBLogType.COMMON_ERROR);

                // The server's code is boxed into returnValue, so success-only consumers must
                // check result before casting it.
                returnValue = nReturnCode;

				return true;

			}
			return false;
		}

		/// <summary>
		/// Judges the reply: returns true when the caller should stop with a failure and false when
		/// p_json holds a valid code-200 reply. Every call counts as one attempt, even when the
		/// reply is good.
		/// </summary>
		protected bool AnalyzeResultsAndBreak(out JSONObject p_json)
		{

			++m_connectAttempts;
			p_json = null;
			var connection = UrlConnection;

			// A transport-level failure leaves p_json null, so callers must check the return value
			// before using it.
			if (CheckError())
			{
				return true;
			}

			Dbg.Log("[*** Receive] " + connection.text, Dbg.NBLogType.SERVICES);
			// Parses the body text with the JSONObject constructor, the same constructor
			// PerformFailClientError uses to build its message value.
			p_json = new JSONObject(connection.text);

			return CheckJSON(p_json);

		}

		/// <summary>
		/// Marks the handle done, so Update releases it on its next pass over it, sets code 200 and
		/// clears the attempt count.
		/// </summary>
		protected void PerformSuccess()
		{
			result = ConnectionResults.Success;
            nReturnCode = 200;
			m_connectAttempts = 0;

			if (successCb != null)
			{
                // Analytics is told only when there is a success callback, the handle counts as
                // analytics activity and an AnalyticsManager instance exists.
                if(IsAnalyticsActivity() && SingletonComponent<AnalyticsManager>.Instance != null)
				{
					SingletonComponent<AnalyticsManager>.Instance.RecalculateNextPing();
				}
				successCb(this);
			}
		}

		/// <summary>
		/// Only reports the failure; result, nReturnCode and returnJson are left as the caller set
		/// them.
		/// </summary>
		protected void PerformFail(string szMessage)
		{
			if (failCb != null)
			{
				failCb(this, szMessage);
			}
		}

		/// <summary>
		/// Replaces returnJson with a code-and-message object using the current nReturnCode, such
		/// as -3 or -7 from CheckError, before calling failCb.
		/// </summary>
		protected void PerformFailNoInternet()
		{
			returnJson = new JSONObject();
			returnJson.AddField("code", nReturnCode);
			returnJson.AddField("message", "\"no connection\"");

			PerformFail("No internet");
        }

        /// <summary>
        /// Reports a failure detected on the client under a caller-chosen code. Unlike
        /// PerformFailNoInternet, it keeps an existing returnJson and only overwrites its code and
        /// message.
        /// </summary>
        protected void PerformFailClientError(int nErrorCode, string szErrorMessage)
        {
            nReturnCode = nErrorCode;

            if (returnJson == null)
                returnJson = new JSONObject(JSONObject.Type.OBJECT);

            // Writing by index replaces existing code and message fields. The message text is
            // wrapped in quotes so the JSONObject constructor parses it as a JSON string.
            returnJson["code"] = new JSONObject((float)nErrorCode);
            returnJson["message"] = new JSONObject("\"" + szErrorMessage + "\"");

            PerformFail(szErrorMessage);
        }

        #endregion
        #endregion
    }
}
