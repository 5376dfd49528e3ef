/*
 * Keeps a client-side map of achievements keyed by string id, built from server data, and keeps it
 * in step with progress updates, claims and reward display. GetAchievementsFromServer sends a
 * request. Its success handler sorts the returned items by integer key, reloads each item's
 * per-device "displayed" flag from PlayerPrefs, marks the two system achievements claimed once
 * achieved, calls the stored init callback and then runs the weekend event reset check. Progress
 * goes to the server through UpdateAchievementProgress, and ids the server reports as achieved are
 * flagged and announced once per device. A claim stores its callback and reward data in fields
 * that the claim response and the later popup-close handler both read, so those handlers must run
 * in that order.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using ServiceCalls;

public class AchievementManager : SingletonComponent<AchievementManager>
{
	/// <summary>
	/// Pairs an action name with a text key; InitManager adds one per system achievement id to
	/// m_ActionMap.
	/// </summary>
	public class ClaimBtnActionAndText
	{
		public string m_Action = string.Empty;
		public string m_Text = string.Empty;

		public
		ClaimBtnActionAndText(
			string p_action,
			string p_text)
		{
			m_Action = p_action;
			m_Text = p_text;
		}
	}

	// This class holds the data of rewards
	public class AchievementRewards
	{
		/// <summary>
		/// Filled from a claim response; OnClaimAchievementPopupClose adds the three reward amounts
		/// to m_OldPlayerData for display, and uses currentPlayerLevel and currentPlayerXP only
		/// when characterData shows a level-up.
		/// </summary>
		public int rewardXP;
		public int rewardIgc;
		public int rewardPrem;
		public int currentPlayerXP;
		public int currentPlayerLevel;
		public string achievementId = string.Empty;
		public List<string> rewardItemIds = new List<string>();
		public List<string> rewardPetIds = new List<string>();

		/// <summary>
		/// Copied into the live PlayerData through ToPlayerData when a claim succeeds.
		/// </summary>
		public Models.CharacterAccountDetails characterData = new Models.CharacterAccountDetails();

		public override string ToString()
		{
			return string.Format("AchievementRewards rewardXP:{0}, rewardIgc:{1}, rewardPrem:{2} ",
			    rewardXP, rewardIgc, rewardPrem);
		}
	}

	/// <summary>
	/// One achievement; achieved and claimed sit behind properties whose setters refresh the menu
	/// badge, while displayed mirrors the PlayerPrefs key "&lt;id&gt;.displayed".
	/// </summary>
	public class AchievementItem
	{
		public string db_id = string.Empty;
		public string id = string.Empty;
		public string ios_id = string.Empty;
		public bool marked = false;
		private bool achieved = false;
		private bool claimed = false;
		public bool displayed = false;
		public string title = string.Empty;
		public string description = string.Empty;
		public int progress = 0;
		/// <summary>
		/// Defaults to 1 so that ProgressAsPercentage has a non-zero divisor unless the server sets
		/// otherwise.
		/// </summary>
		public int targetProgress = 1;
		public AchievementRewards rewards = new AchievementRewards();

		/// <summary>
		/// The setter refreshes the hint counter from NumOfCompleted and NumOfClaimed, which scan
		/// m_achievements, so the new value counts only if this item is already in the map.
		/// </summary>
		public bool Achieved
		{
			get
			{
				return achieved;
			}
			set
			{
				achieved = value;
				if ((MainMenu.Instance != null) && (SingletonComponent<AchievementManager>.Instance != null))
				{
						// The badge shows completed minus claimed; with 5 achieved and 3 claimed
						// it shows "2".
						MainMenu.Instance.UpdateHintCounter(
							MainMenu.Instance.m_AchievedCounter,
							(SingletonComponent<AchievementManager>.Instance.NumOfCompleted()-SingletonComponent<AchievementManager>.Instance.NumOfClaimed()).ToString());
				}
			}
		}

		public bool Claimed
		{
			get
			{
				return claimed;
			}
			set
			{
				claimed = value;
				if ((MainMenu.Instance != null)&&(SingletonComponent<AchievementManager>.Instance != null))
				{
					MainMenu.Instance.UpdateHintCounter(
						MainMenu.Instance.m_AchievedCounter,
						(SingletonComponent<AchievementManager>.Instance.NumOfCompleted()-SingletonComponent<AchievementManager>.Instance.NumOfClaimed()).ToString());
				}
			}
		}

		public float ProgressAsPercentage
		{
			get
			{
				// The int target is compared as a float; progress 3 of target 4 gives 3/4*100 =
				// 75, and a target of zero or less gives 0 instead of dividing.
				if (targetProgress > 0.0f)
				{
					return progress / (float)targetProgress * 100.0f;
				}
				else
				{
					return 0.0f;
				}
			}
		}

		public override string ToString()
		{
			return string.Format("AchievementItem id: {0}, ios_id: {1}, achieved: {2}, claimed: {3}, displayed: {4}, title: {5}, description: {6}, progress: {7}, targetProgress: {8} ...rewards:{9}",
			                     id, ios_id, Achieved, claimed, displayed, title, description, progress, targetProgress, rewards.ToString());
		}
	}

	/// <summary>
	/// An entry in the Game Center marking queue; progress is kept as a float, unlike the int
	/// progress on AchievementItem.
	/// </summary>
	public class MarkingRequest
	{
		public string id = string.Empty;
		public string platformId = string.Empty;
		public float progress;

		public MarkingRequest(string p_id, string p_platformId, float p_progress)
		{
			id = p_id;
			platformId = p_platformId;
			progress = p_progress;
		}
	}

	public delegate void AchievementManagerCb(bool p_success);
	public delegate void AchievementClaimSuccessCb();

	[SerializeField]
	private NotificationController m_notificationController;
	/// <summary>
	/// Instance cloned from the m_notificationController prefab on the first notification and
	/// reused after that.
	/// </summary>
	private NotificationController m_notificationCtrlRef;
    /// <summary>
    /// Set only by the dictionary overload of InitManager, not by the server success path.
    /// </summary>
    public bool m_AchievementMapBuilt = false;

    /// <summary>
    /// Keyed by system achievement id; InitManager fills it.
    /// </summary>
    public Dictionary<string, ClaimBtnActionAndText> m_ActionMap = new Dictionary<string, ClaimBtnActionAndText>();
    public AchievementClaimSuccessCb m_AchievementClaimSuccessCb = null;
    /// <summary>
    /// True from the moment a fetch is sent until its success or fail handler runs.
    /// </summary>
    public bool m_IsGettingAchievementInfo = false;
    /// <summary>
    /// FIFO of marking requests; the head is removed when the server confirms a mark or when Game
    /// Center marking fails, and m_currentMarking holds the request in flight.
    /// </summary>
    private List<MarkingRequest> m_forMarking = new List<MarkingRequest>();
	/// <summary>
	/// Items waiting to be displayed; OnDisplayAchievementEnd drops the head.
	/// </summary>
	private List<AchievementItem> m_displayQueue = new List<AchievementItem>();
	private Dictionary<string, AchievementItem> m_achievements = new Dictionary<string, AchievementItem>();
	/// <summary>
	/// Saved per fetch so that the asynchronous response handlers know whether to open the
	/// achievement panel or show error popups.
	/// </summary>
	private bool m_showPanel = false;
	private AchievementRewards tempRewardInfo = null;
	private MarkingRequest m_currentMarking = null;
	private AchievementManagerCb m_getAchievementsCb = null;
	/// <summary>
	/// Set once the map has been built by either path; nothing in this class clears it.
	/// </summary>
	private bool m_ready = false;

    /// <summary>
    /// Baseline player values that OnClaimAchievementPopupClose adds rewards to; it holds whatever
    /// was assigned to this public field before the popup closes.
    /// </summary>
    public PlayerData m_OldPlayerData = new PlayerData();


    /// <summary>
    /// True only when both system achievements are in the map and at least one is not achieved;
    /// false while either is missing, and GetAchievement logs a warning for each missing one.
    /// </summary>
    public bool m_NeedToShineAchievementBtn
    {
        get
        {
            AchievementItem fbAchievement = GetAchievement("achievement_system_1");
            AchievementItem rateAchievement = GetAchievement("achievement_system_2");

            if (fbAchievement != null && rateAchievement != null)
            {
                if (fbAchievement.Achieved && rateAchievement.Achieved)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        }
    }

    #region NETWORK METHODS
    /// <summary>
    /// Stores the callback before sending the request so the response can call it. Dictionary.Add
    /// throws on duplicate keys, so a second call would fail when it adds the action map entries.
    /// </summary>
    public void InitManager(AchievementManagerCb p_callback)
    {
        // This profiler task is ended by OnGetAchievementsSuccess, OnGetAchievementsFail or the
        // dictionary InitManager overload.
        NBProfiler.BeginTask("[ACHIEVEMENT_MANAGER][INIT_MANAGER]");
        m_getAchievementsCb = p_callback;
		GetAchievementsFromServer(false);

        ClaimBtnActionAndText fbLikeUsbtn = new ClaimBtnActionAndText("OnFbLikeUsClick", "option_facebook");
        ClaimBtnActionAndText rateUsBtn = new ClaimBtnActionAndText("OnRateUsClick", "option_rate_us");
        m_ActionMap.Add("achievement_system_1", fbLikeUsbtn);
        m_ActionMap.Add("achievement_system_2", rateUsBtn);
    }

	public void GetAchievementsFromServer(bool p_showPanel = false)
	{
		m_showPanel = p_showPanel;
		if (Services.Instance != null)
		{
            m_IsGettingAchievementInfo = true;

            if (UIPopupController.Instance != null)
            {
                // Success hides this with HideLoadingPopup, while failure calls
                // HideFullScreenLoading.
                UIPopupController.Instance.ShowLoadingPopup(string.Empty, string.Empty, true);
            }


            Services.Instance.GetAchievements(
                Services.Instance.ValladorId,
                Services.Instance.DeviceId,
                OnGetAchievementsSuccess,
                OnGetAchievementsFail);
        }
		else
		{
			Dbg.LogError("Services.Instance is null, the game should shut down", Dbg.NBLogType.COMMON_ERROR);
		}
	}

	// Notify the server that this user has achieved some achievements.
	private void UpdateAchievementProgressToServer(Dictionary<string, int> p_achieveIdProgressMap)
	{
		if (Services.Instance != null)
		{
			Services.Instance.UpdateAchievementProgress(
				Services.Instance.ValladorId,
				Services.Instance.DeviceId,
                p_achieveIdProgressMap,
                OnUpdateAchievementProgressSuccess,
				OnUpdateAchievementProgressFail);
		}
		else
		{
			Dbg.LogError("Services.Instance is null, the game should shut down", Dbg.NBLogType.COMMON_ERROR);
		}
	}

	/// <summary>
	/// Expects returnValue to be the list of ids the server now counts as achieved; any other type
	/// is ignored.
	/// </summary>
	private void OnUpdateAchievementProgressSuccess(Services.ServiceHandle p_handle)
	{
		List<string> achievedIdList = p_handle.returnValue as List<string>;
		if (achievedIdList != null)
		{
			foreach (string id in achievedIdList)
			{
				AchievementItem curAchieveItem = GetAchievement(id);
				if (curAchieveItem != null)
				{
					curAchieveItem.Achieved = true;

                    // System achievements are marked claimed at once, so they never add to the
                    // completed-minus-claimed badge.
                    if (curAchieveItem.id == "achievement_system_1" || curAchieveItem.id == "achievement_system_2")
                    {
                        curAchieveItem.Claimed = true;
                    }

					// The flag is stored in PlayerPrefs, so a notification appears once per device
					// even after the map is reloaded from the server.
					if (!curAchieveItem.displayed)
					{
						curAchieveItem.displayed = true;
						PlayerPrefs.SetInt(curAchieveItem.id + ".displayed", 1);
						Dbg.Log("[Info] Try to show notification popup", Dbg.NBLogType.COMMON_LOG);

						if (m_notificationCtrlRef == null)
						{
							// The first notification clones the prefab and keeps it; if the clone
							// lacks a NotificationController, nothing is shown and the next
							// notification clones again.
							GameObject obj = Instantiate(m_notificationController.gameObject, new Vector3(2000.0f, 0.0f, 0.0f), Quaternion.identity) as GameObject;
							NotificationController notifyCtrl = obj.GetComponent<NotificationController>();
							if (notifyCtrl != null)
							{
								m_notificationCtrlRef = notifyCtrl;
								notifyCtrl.ShowNotification(curAchieveItem);
							}
						}
						else
						{
							m_notificationCtrlRef.ShowNotification(curAchieveItem);
						}
					}
					else
					{
						Dbg.LogEx("The achievement {0} has been shown in this machine before, no need to show it again", Dbg.NBLogType.COMMON_LOG, new string[] { curAchieveItem.id });
					}
				}
				else
				{
					Dbg.LogWarn("Unable to find achievement id: " + id, Dbg.NBLogType.COMMON_WARNING);
				}

				// For notifying editor to change reward button state to yellow
				Messenger<AchievementItem>.Invoke("achievement_update", curAchieveItem);
			}
		}
	}

	private void OnUpdateAchievementProgressFail(Services.ServiceHandle p_handle, string p_error)
	{
		Dbg.LogWarn("UpdateAchievementProgress failed, err: " + ServiceCallUtils.GetErrorMessage(p_handle), Dbg.NBLogType.COMMON_WARNING);
	}

	/// <summary>
	/// Returns the live dictionary, so changes made by the caller change the manager's state.
	/// </summary>
	public Dictionary<string, AchievementItem> GetAchievements()
	{
		return m_achievements;
	}

	/// <summary>
	/// Returns null for an unknown id and logs a warning; FindAchievementOfId does the same lookup
	/// without logging.
	/// </summary>
	public AchievementItem GetAchievement(string p_achievementId)
	{
		if (m_achievements.ContainsKey(p_achievementId))
		{
			return m_achievements[p_achievementId];
		}
		else
		{
			Dbg.LogWarn("[Warn] Unable to find achievement id: " + p_achievementId + " , return null", Dbg.NBLogType.COMMON_WARNING);
			return null;
		}
	}

	public void ClaimAchievement(AchievementItem p_achievement, AchievementClaimSuccessCb p_claimCb = null)
	{
		if (Services.Instance != null)
		{
            UIPopupController.Instance.ShowLoadingPopupNetWait(true);
            // Shared field read by OnClaimAchievementSuccess; a new claim replaces the callback of
            // any earlier one.
            m_AchievementClaimSuccessCb = p_claimCb;
            Services.Instance.ClaimAchievement(
				Services.Instance.ValladorId,
				Services.Instance.DeviceId,
				p_achievement.id,
				OnClaimAchievementSuccess,
				OnClaimAchievementFail);
		}
		else
		{
			Dbg.LogError("Services.Instance is null, the game should shut down", Dbg.NBLogType.COMMON_ERROR);
		}
	}

	public bool IsReady()
	{
		return m_ready;
	}
	#endregion
	#region MANAGE GAME CENTER ACHIEVEMENTS

	private void GameCenterAuthenticationCb(bool p_success)
	{
	}

	#endregion

	#region INTERNAL FUNCTIONALITIES

	// Build achievements map from the given items
	public void InitManager(Dictionary<int, AchievementItem> p_achievementItems) 
	{
		// Builds the map from local items without a server call. It skips the system-claim rules
		// and the popup handling but sets m_AchievementMapBuilt. Entries are copied to a list,
		// sorted by integer key and added to the map in that order, so when two keys share an id
		// the higher key wins: with keys 1 and 3 for the same id, 1 is added and then 3 replaces
		// it.
		Dictionary<int, AchievementItem> old = p_achievementItems;
		// Sort dictionary
		List<KeyValuePair<int, AchievementItem>> myList = new List<KeyValuePair<int, AchievementItem>>(old);
		myList.Sort(
			delegate(KeyValuePair<int, AchievementItem> first, KeyValuePair<int, AchievementItem> second)
			{
				return first.Key.CompareTo(second.Key);
			}
		);
		Dictionary<int, AchievementItem> sorted = new Dictionary<int, AchievementItem>();
		foreach (KeyValuePair<int, AchievementItem> item in myList)
			sorted.Add(item.Key, item.Value);
		// Update achievement map
		if (sorted != null)
		{
			foreach (KeyValuePair<int, AchievementItem> kvp in sorted)
			{
				AchievementItem curAchieveItem = kvp.Value;

				if (m_achievements.ContainsKey(curAchieveItem.id))
				{
					m_achievements.Remove(curAchieveItem.id);
				}
 
				// A missing PlayerPrefs key reads as 0, which means not displayed.
				curAchieveItem.displayed = PlayerPrefs.GetInt(curAchieveItem.id + ".displayed", 0) > 0;
				m_achievements.Add(curAchieveItem.id, curAchieveItem);
			}
		}

		// Uses the panel flag from the most recent GetAchievementsFromServer call.
		if (m_showPanel)
		{
			ShowPanel();
		}
		if (m_getAchievementsCb != null)
		{
			m_getAchievementsCb(true);
		}
		NBProfiler.EndTask("[ACHIEVEMENT_MANAGER][INIT_MANAGER]");
		m_ready = true;
        m_AchievementMapBuilt = true;
	}

	private void OnGetAchievementsSuccess(Services.ServiceHandle p_handle)
	{
        Dbg.Log("[Info] OnGetAchievementsSuccess", Dbg.NBLogType.COMMON_LOG);
		// Expects returnValue to be a Dictionary<int, AchievementItem>; null or another type gives
		// null here, and the List constructor then throws ArgumentNullException.
		Dictionary<int, AchievementItem> old = p_handle.returnValue as Dictionary<int, AchievementItem>;
		// Sort dictionary
		List<KeyValuePair<int, AchievementItem> > myList = new List<KeyValuePair<int, AchievementItem> >(old);
		myList.Sort(
			delegate(KeyValuePair<int, AchievementItem> first, 
				KeyValuePair<int, AchievementItem> second)
			{
				return first.Key.CompareTo(second.Key);
			}
		);
		Dictionary<int, AchievementItem> sorted = new Dictionary<int, AchievementItem>();
		foreach (KeyValuePair<int, AchievementItem> item in myList)
			sorted.Add(item.Key, item.Value);
		// Update achievement map
		if (sorted != null)
		{
			foreach (KeyValuePair<int, AchievementItem> kvp in sorted)
			{
				AchievementItem curAchieveItem = kvp.Value;

                // An achieved system achievement is also marked claimed, and the matching SaveData
                // flag is set so the game data records that the like or rating was already done.
                if (curAchieveItem.Achieved)
				{
                    if (curAchieveItem.id == "achievement_system_1")
                    {
                        curAchieveItem.Claimed = true;

                        //The user already Liked us on FB.
                        SingletonComponent<SaveData>.Instance.GameData.SetFbLikedUsFlag(true);
                    }

                    if (curAchieveItem.id == "achievement_system_2")
                    {
                        curAchieveItem.Claimed = true;

                        //The user already rate us on APP Store.
                        SingletonComponent<SaveData>.Instance.GameData.SetAppStoreRateUsFlag(true);
                    }

				}

				// for display
				if (m_achievements.ContainsKey(curAchieveItem.id))
				{
					m_achievements.Remove(curAchieveItem.id);
				}

				// Each item is replaced by id and gets its displayed flag back from PlayerPrefs,
				// so a notification already shown on this device is not shown again.
				curAchieveItem.displayed = PlayerPrefs.GetInt(curAchieveItem.id + ".displayed", 0) > 0;
				m_achievements.Add(curAchieveItem.id, curAchieveItem);
			}
		}

		if (m_showPanel)
		{
			ShowPanel();
		}
		if (m_getAchievementsCb != null)
		{
			m_getAchievementsCb(true);
		}

        // Cleared only after the callback, so the callback still sees the fetch as in progress.
        m_IsGettingAchievementInfo = false;

		NBProfiler.EndTask("[ACHIEVEMENT_MANAGER][INIT_MANAGER]");

		m_ready = true;

        if (UIPopupController.Instance != null)
        {
            UIPopupController.Instance.HideLoadingPopup(true);
        }


        // Runs after the map is rebuilt, because the check reads achievement_event_2 from it.
        ClearWeekendEventProgress();
	}

    /// <summary>
    /// Reports failure to the init callback and clears the in-progress flag. Error popups appear
    /// only when the panel was requested, and a null handle is treated like no internet.
    /// </summary>
    public void OnGetAchievementsFail(Services.ServiceHandle p_handle, string p_error)
	{
        if (m_getAchievementsCb != null)
		{
			m_getAchievementsCb(false);
		}

        m_IsGettingAchievementInfo = false;

        if (UIPopupController.Instance != null)
        {
            UIPopupController.Instance.HideFullScreenLoading();
            if (m_showPanel)
            {
                if (p_handle == null || p_handle.IsNoInternet())
                {
                    UIPopupController.Instance.ShowNoNetMessage();
                }
                else
                {
                    UIPopupController.Instance.ShowServerGenericError(null, p_handle.nReturnCode);
                }
            }
        }
	    NBProfiler.EndTask("[ACHIEVEMENT_MANAGER][INIT_MANAGER]");
	}
		
	private void Update()
	{
		if (!m_ready)
		{
			return;
		}
	}

	/// <summary>
	/// On failure it drops the queue head and the current request without telling the server. On
	/// success it sends the current id to the server, and a null current request only logs an
	/// error.
	/// </summary>
	private void OnMarkingToGameCenter(bool p_success)
	{
		Dbg.Log("OnMarkingToGameCenter, p_success:" + p_success, Dbg.NBLogType.COMMON_LOG);
		if (!p_success)
		{
			m_currentMarking = null;
			if (m_forMarking != null && m_forMarking.Count > 0)
			{
				m_forMarking.RemoveAt(0);
			}
			return;
		}
		if (m_currentMarking == null)
		{
			Dbg.LogError("[AchievementManager::OnMarkingToGameCenter] m_currentMarking is null", Dbg.NBLogType.COMMON_ERROR);
			return;
		}
		
		// Notify server after marking
		List<string> achievedIdLs = new List<string>();
		achievedIdLs.Add(m_currentMarking.id);

		Services.Instance.MarkAchievements(
			Services.Instance.ValladorId,
			Services.Instance.DeviceId,
			achievedIdLs,
			OnMarkAchievementSuccess,
			OnMarkAchievementFail);
	}

	/// <summary>
	/// Assumes the queue still holds the request; RemoveAt(0) on an empty list throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	private void OnMarkAchievementSuccess(Services.ServiceHandle p_handle)
	{
		m_currentMarking = null;
		m_forMarking.RemoveAt(0);
	}

	/// <summary>
	/// Re-sends the same id with the same handlers, so marking repeats until the server accepts it.
	/// </summary>
	private void OnMarkAchievementFail(Services.ServiceHandle p_handle, string p_error)
	{
		Dbg.LogError("Marking achievement failed: " + ServiceCallUtils.GetErrorMessage(p_handle), Dbg.NBLogType.COMMON_ERROR);

		if (Services.Instance != null)
		{
			// Notify server after marking
			List<string> achievedIdLs = new List<string>();
			achievedIdLs.Add(m_currentMarking.id);
			
			Services.Instance.MarkAchievements(
				Services.Instance.ValladorId,
				Services.Instance.DeviceId,
				achievedIdLs,
				OnMarkAchievementSuccess,
				OnMarkAchievementFail);
		}
		else
		{
			Dbg.LogError("Services.Instance is null, the game should shut down", Dbg.NBLogType.COMMON_ERROR);
		}
	}

	private void OnUnlockAchievementSuccess(Services.ServiceHandle p_handle)
	{
	}

	private void OnDisplayAchievementEnd()
	{
		m_displayQueue.RemoveAt(0);
	}
		
	/// <summary>
	/// Applies the returned character data to the live player, marks the item claimed if its id is
	/// in the map, then calls the stored callback and opens the reward popup. The callback and
	/// popup run only when UIPopupController exists.
	/// </summary>
	private void OnClaimAchievementSuccess( Services.ServiceHandle p_handle )
    {
        UIPopupController.Instance.HideLoadingPopup(true);

		tempRewardInfo = p_handle.returnValue as AchievementManager.AchievementRewards;
		if( tempRewardInfo != null )
		{
			PlayerData playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();

			// PlayerData is passed by ref so ToPlayerData can write into the player's data.
			tempRewardInfo.characterData.ToPlayerData( ref playerData );

			if (m_achievements.ContainsKey(tempRewardInfo.achievementId))
			{
				m_achievements[tempRewardInfo.achievementId].Claimed = true;
				if (UIPopupController.Instance != null)
				{
					if (m_AchievementClaimSuccessCb != null)
					{
						m_AchievementClaimSuccessCb();
					}
					UIPopupController.Instance.ShowAchievementClaimPopup(tempRewardInfo, OnClaimAchievementPopupClose);

                    if (null != SoundManager.Instance)
                    {
                        SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_level_up_notification", 0.5f);
                    }
				}
				else
				{
					Dbg.LogWarn("UIPopupController.Instance is null, cannot show popup", Dbg.NBLogType.COMMON_WARNING);
				}
			}
		}
		else
		{
			Dbg.LogError("[Error] Unable to find the return data of ClaimAchievement", Dbg.NBLogType.COMMON_ERROR);
		}
    }

    /// <summary>
    /// A null handle shows the generic error with code 0 and skips the no-internet check.
    /// </summary>
    private void OnClaimAchievementFail( Services.ServiceHandle p_handle, string p_error )
    {
        UIPopupController.Instance.HideLoadingPopup(true);
		Dbg.LogError("OnClaimAchievementFail: " + ServiceCallUtils.GetErrorMessage(p_handle), Dbg.NBLogType.COMMON_ERROR);
		if (p_handle == null)
		{
			UIPopupController.Instance.ShowServerGenericError(null, 0);
			return;
		}
        if (p_handle.IsNoInternet())
        {
			UIPopupController.Instance.ShowNoNetMessage();
        }
        else
        {
			UIPopupController.Instance.ShowServerGenericError(null, p_handle.nReturnCode);
        }
    }

	/// <summary>
	/// Runs when the reward popup closes and reads tempRewardInfo, so it needs a prior successful
	/// claim response. The menu shows old value plus reward, for example 100 IGC plus a reward of
	/// 50 shows 150. tempRewardInfo is cleared at the end, so each claim supports one close.
	/// </summary>
	public void OnClaimAchievementPopupClose()
	{
		Dbg.Log("[Enter] OnClaimAchievementPopupClose", Dbg.NBLogType.COMMON_LOG);
		if (MainMenu.Instance != null)
		{
            PlayerData playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();

            MainMenu.Instance.SetIgcValue(m_OldPlayerData.m_userData.inGameCurrency + tempRewardInfo.rewardIgc);
            MainMenu.Instance.SetPremiumValue(m_OldPlayerData.m_userData.premiumCurrency + tempRewardInfo.rewardPrem);
            MainMenu.Instance.SetXpValue(m_OldPlayerData.m_userData.currentXp + tempRewardInfo.rewardXP);

            // A level-up is detected by comparing the old level with characterData.level. The live
            // level and XP are then set from the reward, and the previous level is recorded before
            // the stats refresh.
            if (m_OldPlayerData != null && m_OldPlayerData.Level < tempRewardInfo.characterData.level)
            {
                MainMenu.Instance.m_LastLevel = m_OldPlayerData.Level;

                playerData.Level = tempRewardInfo.currentPlayerLevel;
                playerData.Xp = tempRewardInfo.currentPlayerXP;

                Dbg.Log("Level before claim reward : " + MainMenu.Instance.m_LastLevel, Dbg.NBLogType.COMMON_LOG);
                MainMenu.Instance.RefreshPlayerStats(true);
            }

            if (MainMenu.Instance.currScreen is HomeMenuScreen)
            {
                HomePanel hp = MainMenu.Instance.currScreen.currentPanel as HomePanel;
                if (hp != null)
                {
                    hp.SetNotificationAchievements(NumOfCompleted() - NumOfClaimed());
                }
            }
		}
		else
		{
			Dbg.LogWarn("MainMenu.Instance is null, cannot update IGC, XP, PGC value", Dbg.NBLogType.COMMON_WARNING);
		}

		tempRewardInfo = null;

		Dbg.Log("[Leave] OnClaimAchievementPopupClose", Dbg.NBLogType.COMMON_LOG);
	}

	// Update achievement progress to server with achievement info.
	public void UpdateAchievementProgress(List<AchievementItem> p_achieveItems)
	{
		// Null entries are skipped. Two items with the same id make Dictionary.Add throw, and an
		// empty result only logs a warning without a request.
		Dictionary<string, int> achieveIdProgressMap = new Dictionary<string, int>();
		foreach (AchievementItem item in p_achieveItems)
		{
			if (item != null)
			{
				achieveIdProgressMap.Add(item.id, item.progress);
			}
		}
		if (achieveIdProgressMap.Count > 0)
		{
			UpdateAchievementProgressToServer(achieveIdProgressMap);
		}
		else
		{
			Dbg.LogWarn("there's no achievement progress to update", Dbg.NBLogType.COMMON_WARNING);
		}
	}

	#endregion

	#region HELPER FUNCTIONS

	// Returns the amount of achievement in the dictionary
	public int TotalNumAchievements()
	{
		return m_achievements.Count;
	}

	// Returns the amount of unlocked achievements
	public int NumOfCompleted()
	{
		int num = 0;
		foreach (string id in m_achievements.Keys)
		{
			if (m_achievements[id].Achieved)
			{
				num++;
			}
		}
		return num;
	}

	// Returns the amount of claimed achievements
	public int NumOfClaimed()
	{
		int num = 0;
		foreach (string id in m_achievements.Keys)
		{
			if (m_achievements[id].Claimed)
			{
				num++;
			}
		}
		return num;
	}

	// Clear event achievements weekend progress
	public void ClearWeekendEventProgress()
	{
		// Decides from the UTC weekday and the saved weekend stamps whether to reset weekend event
		// progress; nothing happens when achievement_event_2 is not in the map. Trace: the event
		// is achieved, a Friday stamp is set, there is no Saturday stamp and today is Friday,
		// which reaches the branch that resets.
		bool isNeedReset = false;
		AchievementItem weekendEventachi = null;
		if (m_achievements.ContainsKey("achievement_event_2"))
		{
			weekendEventachi = m_achievements["achievement_event_2"];
		}

		if (weekendEventachi != null)
		{
			//User doesn't achieve the event in last week and today is Monday to Thursday.
			if (!weekendEventachi.Achieved &&
			    (DateTime.UtcNow.DayOfWeek == DayOfWeek.Monday ||
			     DateTime.UtcNow.DayOfWeek == DayOfWeek.Tuesday ||
			     DateTime.UtcNow.DayOfWeek == DayOfWeek.Wednesday ||
			     DateTime.UtcNow.DayOfWeek == DayOfWeek.Thursday))
			{
				Dbg.Log("Today is Monday day, and the weekend event achievement is not achieved, try to reset the weekend achievement progress", Dbg.NBLogType.COMMON_LOG);
				isNeedReset = true;
			}
			else
			{
				//Check if need to reset the progress according to the time stamp.
				long currentTime = TimeUtil.GetUnixEpochTime();
				
				//User has Friday time stamp
				if (SingletonComponent<SaveData>.Instance.GameData.LatestWeekFriday > 0)
				{
					//User has Saturday stamp
					if (SingletonComponent<SaveData>.Instance.GameData.LatestWeekSaturday > 0)
					{
						// With both stamps set, only a Sunday login can reset, and only when the
						// Saturday stamp falls in a different week.
						if (DateTime.UtcNow.DayOfWeek == DayOfWeek.Sunday)
						{
							//If the time stamp is not same week with current, reset all.
							if (!SingletonComponent<SaveData>.Instance.GameData.IsSameWeek(SingletonComponent<SaveData>.Instance.GameData.LatestWeekSaturday, currentTime)) 
							{
								Dbg.Log("User has Friday and Saturday time stamp, and login on Sunday, and if the Saturday time stamp is not the previous week of current time.", Dbg.NBLogType.COMMON_LOG);
								isNeedReset = true;
							}
						}
					}
					else
					{
						if (DateTime.UtcNow.DayOfWeek == DayOfWeek.Saturday)
						{
							//If the time stamp is not same week with current, reset all.
							if (!SingletonComponent<SaveData>.Instance.GameData.IsSameWeek(SingletonComponent<SaveData>.Instance.GameData.LatestWeekFriday, currentTime)) 
							{
								Dbg.Log("User has Friday time stamp but no Saturday time stamp, and login on Saturday, and if the Friday time stamp is not the same week with current time.", Dbg.NBLogType.COMMON_LOG);
								isNeedReset = true;
							}
						}
						else
						{
							Dbg.Log("User has Friday time stamp but no saturday time stamp, and today is not saturday. So reset all.", Dbg.NBLogType.COMMON_LOG);
							isNeedReset = true;
						}
					}
				}
				else
				{
					//User doesn't have Firday time stamp, login on Sat. or Sun.
					if (DateTime.UtcNow.DayOfWeek == DayOfWeek.Sunday ||
					    DateTime.UtcNow.DayOfWeek == DayOfWeek.Saturday)
					{
						Dbg.Log("User has no Friday time stamp(no matter user has Sat. or Sun. time stamp), but login on Sat. or Sun.", Dbg.NBLogType.COMMON_LOG);
						isNeedReset = true;
					}
				}
			}
		}
		
		// Clears the local stamps, sends the progress list built by PrepareAchiItemList to the
		// server, and then reloads achievement data from local storage.
		if (isNeedReset)
		{
            //Reset the local time stamps.
            SingletonComponent<SaveData>.Instance.GameData.ResetWeekEndTimeStamp();

			UpdateAchievementProgress(SingletonComponent<SaveData>.Instance.GameData.PrepareAchiItemList(2, 2, 0, "achievement_event_"));
			//Reload achievement info from local data
			SingletonComponent<SaveData>.Instance.GameData.LoadAchievementData();
		}
	}

	#endregion
	
	#region INTERNAL UTILITIES
	
	private AchievementItem FindAchievementOfId(string p_id)
	{
		if (m_achievements.ContainsKey(p_id))
		{
			return m_achievements[p_id];
		}
		return null;
	}

	/// <summary>
	/// Opens the achievement screen through MainMenu; without a MainMenu it only logs a warning.
	/// </summary>
	private void ShowPanel()
	{
		if (MainMenu.Instance == null)
		{
			Dbg.LogWarn("MainMenu.Instance is null, do nothing", Dbg.NBLogType.COMMON_WARNING);
			return;
		}
		
		 MainMenu.Instance.ShowAchievementInfos();
	}
	#endregion
}
