/*
 * Sends a first-install analytics event and, when the app returns to the foreground, asks the
 * Services singleton to save session timestamps. Pinging only happens after StartPinger, and is
 * skipped while a purchase flag is set in PlayerPrefs or while a ping is still in flight. A failed
 * ping is retried until the retry count reaches m_allowableRetries.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AnalyticsManager : SingletonComponent<AnalyticsManager> 
{
	public int m_allowableRetries = 5;
	private Services m_serv;
	private int m_retries = 0;
	private bool m_allowPing = false;
	private bool m_doingPing = false;

	public static void FirstInstallEvents(string p_name)
	{
		if(null != SingletonComponent<SaveData>.Instance && 
			SingletonComponent<SaveData>.Instance.GameData.IsFirstTimeToRun)
		{
			Apsalar.NBSendEvent(p_name,true);
		}
	}

	public void StartPinger() 
	{
		m_allowPing = true;
	}
	
	public void StopPinger () 
	{
		m_allowPing = false;
	}
	
	public void RecalculateNextPing() 
	{
	}
	
	public void applicationWillEnterForeground()
	{
		// Any stored value above zero counts as a purchase in progress; a missing key defaults to
		// 0.
		bool isMakingPurchase = PlayerPrefs.GetInt("StoreManager.IsMakingPurchase", 0) > 0;
		Dbg.Log("AnalyticsManager.applicationWillEnterForeground, allowPing : "+ m_allowPing + " doingPing : "+m_doingPing + " making purchase : " + isMakingPurchase, Dbg.NBLogType.COMMON_LOG);
		if(isMakingPurchase)
		{
			Dbg.Log("Do not call analytics when making Purchase.", Dbg.NBLogType.COMMON_LOG);
			return;
		}

		if(m_allowPing == false)
			return;
		
		// The callbacks clear m_doingPing, so a second foreground event cannot start an
		// overlapping request.
		if(m_doingPing == true)
			return;
		
		StartCoroutine(PerformPing());
	}
	
	private IEnumerator PerformPing()
	{
		m_doingPing = true;
		
		m_serv.SaveSessionTimestamps(m_serv.ValladorId, m_serv.DeviceId, 
			InternalOnSaveSessionTimestampsSuccess, 
			InternalOnSaveSessionTimestampsFail);
		
		yield break;
	}
	
	private void InternalOnSaveSessionTimestampsSuccess(Services.ServiceHandle p_handle)
	{
		Dbg.Log("SaveSessionTimestamps Success", Dbg.NBLogType.COMMON_LOG);
		m_doingPing = false;
	}
	
	private void InternalOnSaveSessionTimestampsFail(Services.ServiceHandle p_handle, string p_error)
	{	
		Dbg.LogWarn("SaveSessionTimestamps Fail. Error: " 
			+ ServiceCalls.ServiceCallUtils.GetErrorMessage(p_handle), Dbg.NBLogType.COMMON_WARNING);
		
		m_doingPing = false;
		// With 5 allowed, m_retries climbs from 0 to 5, giving five retries after the first
		// failure, then resets for the next ping.
		if(m_retries >= m_allowableRetries)
		{
			m_retries = 0;
			return;
		}
		++m_retries;
		Dbg.LogWarn("Retry attempt " + (m_retries + 1) + "...", Dbg.NBLogType.COMMON_WARNING);
		
		StartCoroutine(PerformPing());
	}
	
	void Start () 
	{
		m_serv = SingletonComponent<Services>.Instance;
		if(m_serv == null)
		{
			Dbg.LogError("Analytics Manager requires Services Manager.", Dbg.NBLogType.COMMON_ERROR);
			return;
		}
		m_retries = 0;
	}
}
