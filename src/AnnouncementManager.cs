using UnityEngine;
using Models;

/// <summary>
/// Manage announcement data.
/// </summary>
public class AnnouncementManager :  SingletonComponent<AnnouncementManager>
{
	public delegate void ClaimRewardCallBackForCell();
	public ClaimRewardCallBackForCell m_ClaimedCallBack = null;
	
	public readonly string[] m_CellIcons = new string[]{"Icon_Hunt", "Icon_News", "Icon_Social", "Icon_Treasure"};

	public AnnounceAndFriendNotifyData Data = new AnnounceAndFriendNotifyData();
	public AnnouncementData CurrentClaimedRewardData;

	private VoidCallback m_receivedAnnouncements = null;

	#region Get Announcement
	public void GetAnnoucementsFromServer(VoidCallback p_receivedAnnouncements = null)
	{
		m_receivedAnnouncements = p_receivedAnnouncements;

		if((Services)null != SingletonComponent<Services>.Instance)
		{
			if(null != UIPopupController.Instance)
				UIPopupController.Instance.ShowLoadingPopup(string.Empty,string.Empty,true);
			
			SingletonComponent<Services>.Instance.GetAnnouncements(SingletonComponent<Services>.Instance.ValladorId,
			                                                       SingletonComponent<Services>.Instance.DeviceId,
			                                                       OnGetAnnouncementsSuccess,
				                                                   OnGetAnnouncementsFail);
		}
		else
		{
			Dbg.LogError("Services.Instance is null, the game should shut down", Dbg.NBLogType.COMMON_ERROR);
		}
	}

	private void OnGetAnnouncementsSuccess(Services.ServiceHandle p_handle)
	{
		Dbg.Log("[Info] OnGetAnnouncementsSuccess", Dbg.NBLogType.COMMON_LOG);

		// The `as` cast leaves Data null when the result has another type; both steps below check
		// for that and only log.
		Data = p_handle.returnValue as AnnounceAndFriendNotifyData;

		UIPopupController.Instance.HideLoadingPopup(true);

		// The stale-entry cleanup and the unread count run before the callback, so the caller sees
		// the fresh count.
		ClearExpiredData();
        GetNewAnnouncements();

		if(null != m_receivedAnnouncements)
		{
			m_receivedAnnouncements.Invoke();
		}
	}

	private void OnGetAnnouncementsFail(Services.ServiceHandle p_handle, string p_errMsg)
	{
		UIPopupController.Instance.HideLoadingPopup(true);

		Dbg.LogWarn("OnGetAnnouncementsFail: " + ServiceCalls.ServiceCallUtils.GetErrorMessage(p_handle), Dbg.NBLogType.COMMON_WARNING);

		// A missing handle gives no return code, so the generic error is shown with code 0.
		if(p_handle == null) 
		{
			UIPopupController.Instance.ShowServerGenericError(null, 0);
		} 
		else 
		{
			if(p_handle.IsNoInternet())
			{
				UIPopupController.Instance.ShowNoNetMessage(null);
			}
			else 
			{
				UIPopupController.Instance.ShowServerGenericError(null, p_handle.nReturnCode);
			}
		}
	}
	#endregion
	
	#region Claim Reward
	public void ClaimAnnouncementReward(AnnouncementData p_announcementData)
	{
		if(null != SingletonComponent<Services>.Instance)
		{
			if(null != UIPopupController.Instance)
				UIPopupController.Instance.ShowLoadingPopup(string.Empty,string.Empty,true);
			
			// The DbId must be a key in Data.Annoucements. All its rewards are marked claimed
			// locally before the server answers.
			foreach(int id in Data.Annoucements[p_announcementData.DbId].AnnouncementRewards.Keys)
			{
				Data.Annoucements[p_announcementData.DbId].AnnouncementRewards[id].Claimed = true;
			}
			CurrentClaimedRewardData = p_announcementData;
			SingletonComponent<Services>.Instance.ClaimAnnouncementReward(SingletonComponent<Services>.Instance.ValladorId,
			                                                              SingletonComponent<Services>.Instance.DeviceId,
			                                                              p_announcementData.DbId,
			                                                              OnClaimAnnouncementRewardSuccess,
			                                                              OnClaimAnnouncementRewardFail);
		}
		else
		{
			Dbg.LogError("Services.Instance is null, the game should shut down", Dbg.NBLogType.COMMON_ERROR);
		}
	}

	private void OnClaimAnnouncementRewardSuccess(Services.ServiceHandle p_handle)
	{
		Dbg.Log("OnClaimAnnouncementRewardSuccess", Dbg.NBLogType.COMMON_LOG);


		CurrencyDetails cd = p_handle.returnValue as CurrencyDetails;
		
		// Stays 0 when no currency details or player data are returned, which suppresses the
		// reward popup.
		int igcDiff = 0;
		int premiumDiff = 0;
		if(cd!=null)
		{
			if(SingletonComponent<PlayerDataManager>.Instance != null)
			{
				// Gains are taken against the stored totals before the menu gets the new ones. For
				// example, stored 500 and server 650 give 150.
				igcDiff = (int)cd.ingame - SingletonComponent<PlayerDataManager>.Instance.GetPlayerData().m_userData.inGameCurrency;
				premiumDiff = (int)cd.premium - SingletonComponent<PlayerDataManager>.Instance.GetPlayerData().m_userData.premiumCurrency;
			}
			MainMenu.Instance.SetIgcValue((int)cd.ingame);
			MainMenu.Instance.SetPremiumValue((int)cd.premium);
			MainMenu.Instance.RefreshPlayerStats(true);
		}
		else
		{
			Dbg.LogWarn("OnClaimAnnouncementRewardSuccess return value is null!", Dbg.NBLogType.COMMON_WARNING);
		}

		// One-shot: cleared after use, so each claim needs the callback set again.
		if(m_ClaimedCallBack!=null)
		{
			m_ClaimedCallBack.Invoke();
			m_ClaimedCallBack = null;
		}

		if(null != UIPopupController.Instance)
		{
			UIPopupController.Instance.HideLoadingPopup(true);
			UIPopupController.Instance.CloseCurrentPopup();
			
			// The popup appears only for a positive gain. For example, 150 coins add the line "150
			// [G]".
			if(igcDiff>0 || premiumDiff>0)
			{
				string msg = SingletonComponent<NBLocalization>.Instance.Get("announcement_reward");
				if(igcDiff>0)
					msg = msg + "\n" + igcDiff + " [G] ";
				if(premiumDiff>0)
					msg = msg + "\n" + premiumDiff + " [D] ";
				UIPopupController.Instance.ShowOKPopupMSG("common_info",msg);
			}
		}
		else
		{
			Dbg.LogError("UIPopupController.Instance is null!", Dbg.NBLogType.COMMON_ERROR);
		}
		if(null!=MainMenu.Instance.m_AnnouncementPanel)
			MainMenu.Instance.m_AnnouncementPanel.UpdateCells();

	}
	private void OnClaimAnnouncementRewardFail(Services.ServiceHandle p_handle, string p_errMsg)
	{
		UIPopupController.Instance.HideLoadingPopup(true);
		UIPopupController.Instance.CloseCurrentPopup();
		
		Dbg.LogWarn("OnClaimAnnouncementRewardFail: " + ServiceCalls.ServiceCallUtils.GetErrorMessage(p_handle), Dbg.NBLogType.COMMON_WARNING);
		
		if(p_handle == null) 
		{
			UIPopupController.Instance.ShowServerGenericError(null, 0);
		} 
		else 
		{
			if(p_handle.IsNoInternet())
			{
				UIPopupController.Instance.ShowNoNetMessage(null);
			}
			else 
			{
				UIPopupController.Instance.ShowServerGenericError(null, p_handle.nReturnCode);
			}
		}
	}
	#endregion
	
	#region Delete Announcement
	public void DeleteAnnouncementMessage(int p_dbId)
	{
		if(null != SingletonComponent<Services>.Instance)
		{
			SingletonComponent<Services>.Instance.DeleteAnnouncementMessage(SingletonComponent<Services>.Instance.ValladorId,
			                                                              SingletonComponent<Services>.Instance.DeviceId,
			                                                              p_dbId,
			                                                              OnDeleteAnnouncementSuccess,
			                                                              OnDeleteAnnouncementFail);
		}
		else
		{
			Dbg.LogError("Services.Instance is null, the game should shut down", Dbg.NBLogType.COMMON_ERROR);
		}
	}
	
	private void OnDeleteAnnouncementSuccess(Services.ServiceHandle p_handle)
	{
		Dbg.Log("OnDeleteAnnouncementSuccess", Dbg.NBLogType.SERVICES);
	}
	
	private void OnDeleteAnnouncementFail(Services.ServiceHandle p_handle, string p_errMsg)
	{
		Dbg.LogWarn("OnDeleteAnnouncementFail", Dbg.NBLogType.SERVICES);
	}
	#endregion

	/// <summary>
	/// True if any reward is claimed; an announcement with no rewards counts as unclaimed.
	/// </summary>
	public bool HasClaimed(AnnouncementData p_data)
	{
		foreach(int id in p_data.AnnouncementRewards.Keys)
		{
			if(p_data.AnnouncementRewards[id].Claimed)
				return true;
		}
		return false;
	}

    public void ClearExpiredData()
    {
        if (Data == null)
        {
            Dbg.LogError("No Announcement Data.", Dbg.NBLogType.COMMON_ERROR);
            return;
        }

        // Ids are assumed non-negative; with no announcements lastId stays 0 and nothing is
        // checked.
        int lastId = 0;
        foreach (int id in Data.Annoucements.Keys)
        {
            if (lastId < id)
            {
                lastId = id;
            }
        }

        Dbg.Log("Announcement last ID : " + lastId, Dbg.NBLogType.COMMON_LOG);

        // Only ids below the highest one still held are checked; an id missing from the server
        // data has its stored view date looked up.
        for (int i = 0; i < lastId; ++i)
        {
            if (Data.Annoucements.ContainsKey(i) == false)
            {
                string datekey = PlayerPrefs.GetString("AnnouncementData.DbId." + i + ".ViewDate", string.Empty);
                if (datekey != string.Empty)
                    PlayerPrefs.DeleteKey(datekey);
            }
        }
    }

	public void GetNewAnnouncements()
	{
		if (Data == null || SingletonComponent<PlayerDataManager>.Instance == null || Data.Annoucements == null)
		{
			Dbg.LogError("No PlayerData or Announcement Data.", Dbg.NBLogType.COMMON_ERROR);
			return;
		}
		
		int count = 0;
		PlayerData p = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
		// The count is reset first so it reads 0 if the loop throws.
		p.m_AnnouncementCount = 0;
		foreach(AnnouncementData a in Data.Annoucements.Values)
		{
			if(!a.IsViewed)
			{
				++count;
			}
		}
		p.m_AnnouncementCount=count;

		Dbg.Log(count + " new Announcements!", Dbg.NBLogType.COMMON_LOG);
	}

	public void DownloadTexture(string p_url, string p_md5, NBCacheManager.DownloadCallback p_cb)
	{
		// The trailing-backslash check uses the trimmed URL, but the filename is cut from the
		// untrimmed one.
		if(!p_url.Trim().EndsWith("\\"))
		{
			int breakPos = p_url.LastIndexOf('/');
			// A slash at index 0 or no slash at all is rejected. For example, "a/b.png" gives
			// "b.png".
			if(breakPos>0)
			{
				string filename = p_url.Substring(breakPos+1);
				NBCacheManager.Instance.GetFile(p_url, 
                                                "announcement",
				                                filename,
                                                p_md5,
				                                p_cb,
				                                null,
				                                null,
				                                14
				                                );
			}
			else
			{
				Dbg.LogError("filename not found in " + p_url,  Dbg.NBLogType.COMMON_ERROR);
			}
		}
		else
		{
			Dbg.LogError("url ends with no filename: " + p_url, Dbg.NBLogType.COMMON_ERROR);
		}
	}
}
