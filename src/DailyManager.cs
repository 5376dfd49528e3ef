/*
 * Keeps the daily state for the session: which daily bonus day is marked, whether the bonus,
 * promotion and battle-help windows should show, and the promotion and promo-code lists.
 * InitManager fetches the Services singleton. After that, DailyBonus and DailyPromotion make
 * server calls, and their success callbacks either set TodayIndex or pick localized promotion
 * images and start coroutine downloads. Promo codes are compared with a copy kept in PlayerPrefs
 * under indexed keys. UpdatePromoCodeData reads that stored set through GetPromoCodeData, then
 * writes the current list back through SavePromoCodeData.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Models;
using ServiceCalls;

public class DailyManager : SingletonComponent<DailyManager>
{
	public delegate void DailyInitCB();
	
	// Flags to indicate the show of UI panels
	private int m_todayIndex = 0;	// Indicate the position of mark on chest
	/// <summary>
	/// Clamped to 0..4, so the modulo result from OnDailyBonusSuccess or any out-of-range
	/// assignment lands on one of five chest positions; for example, 7 becomes 4 and -1 becomes 0.
	/// </summary>
	public int TodayIndex
	{
		get
		{
			return m_todayIndex;
		}
		set
		{
			m_todayIndex = value;
			if(m_todayIndex > 4)
			{
				m_todayIndex = 4;
			}
			else if(m_todayIndex < 0)
			{
				m_todayIndex = 0;
			}
		}
	}
	
	public bool NeedToShowDailyBonus = false;	// Show daily login bonus window flag
	public bool NeedToShowDialyBonusAfterTutorial = false;	// Show daily login bonus after tutorial done
	private bool needToShowPromo = false;
	/// <summary>
	/// The setter writes only when the value differs; OnDailyPromotionSuccess sets it to true.
	/// </summary>
	public bool NeedToShowPromo
	{
		get
		{
			return needToShowPromo;
		}
		
		set
		{
			if(value != needToShowPromo)
			{
				needToShowPromo = value;
			}
		}
	}
	public bool NeedToShowBattleHelp = false;	// Show battle help on entering battle scene first time
	public bool EnteredEventScreen = false; // mark enter event screen or not
	
	// Daily Login database
	public List<Models.DailyBonusData> DailyBonuses = new List<Models.DailyBonusData>();
	public List<Models.PromoCodeData> m_promoCodeDatas = null;	// store the promo code which has expiration and is new
	
	// Promotion database
	public List<PromotionData> PromoDatas = new List<PromotionData>();
	
	// User join event from promo widget
	public string UserJoinEventFromPromo = string.Empty;
	
	// Battle help database
	public BattleHelpData m_BattleHelpData = new BattleHelpData();
	
	private Services m_services;
	
	private void Start()
	{
		
	}
	
	private void Update()
	{
		
	}
	
	/// <summary>
	/// Must run before DailyPromotion or DailyBonus, since both call through m_services, which
	/// stays null until this assigns it.
	/// </summary>
	public void InitManager()
	{
		m_services = SingletonComponent<Services>.Instance;
	}
	
	/// <summary>
	/// Counts entries whose IsPromoEnable is true and skips null entries; with p_onlyNewPromo set,
	/// only entries still flagged isNew are counted. Returns 0 when no list has been assigned or
	/// promo codes are disabled in the game settings.
	/// </summary>
	public int GetActivePromoCodeDataCount(bool p_onlyNewPromo = false)
	{
		if(m_promoCodeDatas == null || !GLOBAL.GAME_SETTINGS.enable_promo_code)
		{
			return 0;
		}
		
		int count = 0;
		int dataCount = m_promoCodeDatas.Count;
		for(int i=0; i<dataCount; i++)
		{
			Models.PromoCodeData data = m_promoCodeDatas[i];
			if(data == null)
			{
				continue;
			}
			
			if(data.IsPromoEnable())
			{
				if(!p_onlyNewPromo || data.isNew)
				{
					count++;
				}
			}
		}
		
		return count;
	}
	
	// Compare new promo code data with local data
	public void UpdatePromoCodeData()
	{
		if(m_promoCodeDatas == null)
		{
			return;
		}
		
		int dataCount = m_promoCodeDatas.Count;
		
		// Check new promo data
		Dictionary<string, PromoCodeData> oldPromoCodeData = GetPromoCodeData();
		if(oldPromoCodeData != null)
		{
			for(int i=0; i<dataCount; i++)
			{
				PromoCodeData newData = m_promoCodeDatas[i];
				if(newData == null)
				{
					continue;
				}
				
				string promoID = newData.ID;
				if (oldPromoCodeData.ContainsKey(promoID))
				{
					PromoCodeData oldData = oldPromoCodeData[promoID];
					// An entry stops being new when the stored copy's last-modified date is equal
					// to or later than the incoming one; a later incoming date leaves isNew as it
					// was.
					int compareVal = oldData.lastModifiedDate.CompareTo(newData.lastModifiedDate);
					if(compareVal >= 0)
					{
						newData.isNew = false;
					}
				}
			}
		}
		
		SavePromoCodeData(m_promoCodeDatas);
	}
	
	public void SavePromoCodeData(List<PromoCodeData> p_dataList)
	{
		if(p_dataList == null)
		{
			return;
		}
		
		int oldCount = PlayerPrefs.GetInt("DailyManager.m_promoCodeData.Count", 0);
		int newCount = p_dataList.Count;
		// When the list shrinks, keys past the new count are deleted; for example, a stored count
		// of 5 and a new count of 3 removes indexes 3 and 4.
		int countGap = newCount - oldCount;
		if(countGap < 0)
		{
			for(int i=newCount; i<oldCount; i++)
			{
				string idKey = "DailyManager.m_promoCodeData[" + i + "].id";
				string dateKey = "DailyManager.m_promoCodeData[" + i + "].date";
				PlayerPrefs.DeleteKey(idKey);
				PlayerPrefs.DeleteKey(dateKey);
			}
		}
		
		PlayerPrefs.SetInt("DailyManager.m_promoCodeData.Count", newCount);
		for(int i=0; i<newCount; i++)
		{
			PromoCodeData data = p_dataList[i];
			// Only new entries are written, so an index holding a null or non-new entry keeps
			// whatever id and date were stored there before.
			if(data == null || !data.isNew)
			{
				continue;
			}
			
			PlayerPrefs.SetString("DailyManager.m_promoCodeData[" + i + "].id", data.ID);
			// The date is stored as the string form of DateTime.ToBinary, so GetPromoCodeData can
			// restore it with DateTime.FromBinary.
			PlayerPrefs.SetString("DailyManager.m_promoCodeData[" + i + "].date", data.lastModifiedDate.ToBinary().ToString());
		}
	}
	
	public Dictionary<string, PromoCodeData> GetPromoCodeData()
	{
		Dictionary<string, Models.PromoCodeData> returnData = null;
		int count = PlayerPrefs.GetInt("DailyManager.m_promoCodeData.Count", 0);
		if(count <= 0)
		{
			return null;
		}
		
		returnData = new Dictionary<string, Models.PromoCodeData>();
		for(int i=0; i<count; i++)
		{
			string id = PlayerPrefs.GetString("DailyManager.m_promoCodeData[" + i + "].id", string.Empty);
			// A missing id reads as an empty string, and a missing date reads as 0, which
			// FromBinary turns into DateTime.MinValue; when two indexes share an id, the first one
			// read is kept.
			long timeStamp = System.Convert.ToInt64(PlayerPrefs.GetString("DailyManager.m_promoCodeData[" + i + "].date", "0"));
			Models.PromoCodeData data = new Models.PromoCodeData();
			data.ID = id;
			data.lastModifiedDate = DateTime.FromBinary(timeStamp);
			if(!returnData.ContainsKey(id))
			{
				returnData.Add(id, data);
			}
		}
		
		return returnData;
	}
	
	public void DailyPromotion()
	{
		m_services.DailyPromotion(m_services.ValladorId, m_services.DeviceId, OnDailyPromotionSuccess, OnDailyPromotionFailed);
	}
	
	private void OnDailyPromotionSuccess(Services.ServiceHandle p_handle)
	{
		// Select the promotion image depending on user language
		int textureIndex = 0;
		string userLang = SingletonComponent<SaveData>.Instance.GameData.Language;
		foreach(PromotionData data in PromoDatas)
		{
			// Any language other than the four listed falls back to the English image URL and MD5.
			switch(userLang)
			{
				case "Japanese":
					data.ImgUrl = data.ImgUrlJp;
					data.ImgMd5 = data.ImgMd5Jp;
					break;
				case "Chinese_s":
					data.ImgUrl = data.ImgUrlChs;
					data.ImgMd5 = data.ImgMd5Chs;
					break;
				case "Chinese_t":
					data.ImgUrl = data.ImgUrlCht;
					data.ImgMd5 = data.ImgMd5Cht;
					break;
				case "Korean":
					data.ImgUrl = data.ImgUrlKr;
					data.ImgMd5 = data.ImgMd5Kr;
					break;
				case "English":
				default:
					data.ImgUrl = data.ImgUrlEn;
					data.ImgMd5 = data.ImgMd5En;
					break;
			}
			
			if(!string.IsNullOrEmpty(data.ImgUrl))
			{
				StartCoroutine(DownloadBackground(data.ImgUrl, textureIndex));
			}
			
			textureIndex++;
		}
		// Set at once, without waiting for the downloads; each entry's TextureDownloaded flag
		// shows when its image is ready.
		NeedToShowPromo = true;
	}
	
	private IEnumerator DownloadBackground(string p_url, int p_index)
	{
		WWW www = new WWW(p_url);
		Dbg.Log("[Info] Time: " + Time.realtimeSinceStartup + " Start to download texture: " + p_url);
		// Yields until the request finishes; on error, the entry's texture and flag are left
		// untouched.
		yield return www;
		if(string.IsNullOrEmpty(www.error))
		{
			PromoDatas[p_index].TexFromWeb = www.texture;
			PromoDatas[p_index].TextureDownloaded = true;
		}
		Dbg.Log("[Info] Time: " + Time.realtimeSinceStartup + " Download end, texture: " + p_url + " errors : " + www.error);
	}

	private void OnDailyPromotionFailed(Services.ServiceHandle p_handle, string p_errMsg)
	{
		Dbg.LogWarn("[Warn] OnDailyPromotionFailed, err: " + ServiceCallUtils.GetErrorMessage(p_handle));
	}
	
	// Get the login bonus from server
	public void DailyBonus()
	{
		m_services.DailyLoginBonus(m_services.ValladorId, m_services.DeviceId, OnDailyBonusSuccess, OnDailyBonusFailed);
	}
	
	private void OnDailyBonusSuccess(Services.ServiceHandle p_handle)
	{
	    // Expects returnValue to be a List of DailyBonusData; a null result leaves DailyBonuses
	    // and TodayIndex unchanged.
	    List<Models.DailyBonusData> dailyloginbonusdata = (List<Models.DailyBonusData>)p_handle.returnValue;
		
		if (dailyloginbonusdata != null)
		{
			DailyBonuses = dailyloginbonusdata;
			
			// index is 1-based and reduced modulo 5, so a marked third entry gives 3 and a marked
			// fifth entry gives 0; if several entries are marked, the last one wins.
			int index = 0;
			foreach(Models.DailyBonusData data in DailyBonuses)
			{
				index++;
				if(data.Marked)
				{
					TodayIndex = index%5;
				}
			}
		}
		
		NBProfiler.EndTask("server call daily bonus");
	}

	private void OnDailyBonusFailed(Services.ServiceHandle p_handle, string p_errMsg)
	{
		// If request daily login bonus failed, offline mode, cannot show this window
		NeedToShowDailyBonus = false;
		
		Dbg.LogWarn("[Warn] OnDailyBonusFailed, err: " + ServiceCallUtils.GetErrorMessage(p_handle));
	}
	
	// Check local time to show daily bonus or not
	public void CheckLocalTimeFlagToShowDailyBonus()
	{
		// A fixed past date is the fallback, so a device with nothing stored gets the window on
		// its first check.
		string dateStr = PlayerPrefs.GetString("Ms:LastShowDailyBonusTime", new DateTime(1981, 1, 11, 0, 0, 0).ToString());
		DateTime now = DateTime.UtcNow;
		DateTime lastLoginDate = DateTime.Parse(dateStr);
		TimeSpan span = now.Subtract(lastLoginDate);
		Dbg.Log("[Info] Last show daily bonus window time: " + lastLoginDate.ToString() + " ,current time: " + now.ToString() + " ,time span: " + span.ToString());
		// Compares calendar dates only. A second check on the same UTC day turns the flag off,
		// while the first check of a new day turns it on and stores the new time.
		if(lastLoginDate.Date == now.Date)
		{
			Dbg.Log("[Info] No need to show daily bonus");
			NeedToShowDailyBonus = false;
		}
		else
		{
			NeedToShowDailyBonus = true;
			PlayerPrefs.SetString("Ms:LastShowDailyBonusTime", now.ToString());
			Dbg.Log("[Info] Need to show daily bonus, drop time stamp : " + now.ToString());
		}
	}
	
	/// <summary>
	/// Sets the sprite and localization key for one reward entry; unknown item names, unparsable
	/// amounts and unknown types hide both widgets instead.
	/// </summary>
	public void DisplayReward(Models.DailyBonusData p_data, ref UISprite p_sprite, ref NBUILocalize p_label)
	{
		switch(p_data.TypeId)
		{
			// Item
			case (int)Models.DailyBonusData.Type.Item:
			{
				if (p_data.Item == "DODOBO_FEATHER")
				{
					p_sprite.spriteName = "Bonus_feather";
					p_label.Key = "header_dodobo_feather";
				}
				else if (p_data.Item == "DODOBO_EGG")
				{
					p_sprite.spriteName = "Bonus_egg";
					p_label.Key = "header_dodobo_egg";
				}
				else
				{
					p_sprite.enabled = false;
					p_label.enabled = false;
				}
					
				break;
			}
			
			// IGC
			case (int)Models.DailyBonusData.Type.IGC:
			{
				int amount = 0;
				if(int.TryParse(p_data.Item, out amount))
				{
					// Amounts up to 500 use the small gold icon and anything larger uses the big
					// one; for example, "750" gives Bonus_gold02 and the key "[G]750".
					if(amount <= 500)
					{
						p_sprite.spriteName = "Bonus_gold01";
					}
					else
					{
						p_sprite.spriteName = "Bonus_gold02";
					}

					p_label.Key = "[G]" + amount.ToString();
				}
				else
				{
					p_sprite.enabled = false;
					p_label.enabled = false;					
				}
					break;
			}
			
			// Diamond
			case (int)Models.DailyBonusData.Type.PC:
			{
				int amount = 0;
				if(int.TryParse(p_data.Item, out amount))
				{
					p_sprite.spriteName = "Bonus_diamond";
					p_label.Key = "[D]" + amount.ToString();
				}
				else
				{
					p_sprite.enabled = false;
					p_label.enabled = false;
				}
				break;
			}
			
			default:
				Dbg.LogWarn("Unknown reward type : " + p_data.TypeId);
				p_sprite.enabled = false;
				p_label.enabled = false;
				break;
		}
		
		// Runs on every path, including those that disabled the sprite.
		p_sprite.MakePixelPerfect();
	}
}
