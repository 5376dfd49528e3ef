/*
 * Tracks push notification registration and reports its outcome through the callback passed to
 * InitManager. InitManager subscribes to the native registration and notification events and at
 * once reports success. A later successful native registration stores the device token and, unless
 * the token is "NoDeviceToken", sends it to the server with the language from saved game data. A
 * failure at either step disables the component for the session. Every path clears m_registerCb
 * after calling it, so only the first outcome reaches the caller.
 */
using UnityEngine;
using System;
using System.Collections;

public class PushManager : SingletonComponent<PushManager>
{
	#region CallbackDelegates
	public delegate void AsyncCallback(bool p_succeed);
	public delegate void PushReceivedCallback(Hashtable p_jsonHash);
	#endregion
	
	#region Public Methods
	/// <summary>
	/// Each call adds another set of event handlers. The state is reset to None so that
	/// RegisterPushNotification always proceeds.
	/// </summary>
	public void InitManager(AsyncCallback p_callback)
	{
		NBProfiler.BeginTask("[PUSH_MANAGER][INIT_MANAGER]");
		
		m_registerCb = p_callback;
		m_registerState = RegistrationState.None;
		
		NBUnityManager.registerRemoteNotificationSuccessCb	+= OnRegisterRemoteNotificationSuccess;
		NBUnityManager.registerRemoteNotificationFailCb		+= OnRegisterRemoteNotificationFail;
		NBUnityManager.notificationReceivedCb				+= OnPushNotificationReceived;
		
		RegisterPushNotification();
	}
	#endregion
	
	#region Properties
	public string DeviceToken { get { return m_deviceToken; } }
	#endregion
	
	#region Private Methods
	/// <summary>
	/// Returns silently once push is disabled. An empty token reports failure to the caller instead
	/// of contacting the server.
	/// </summary>
	private void SendDeviceTokenToServer()
	{
		if (m_enabled == false)
		{
			return;
		}
		else if (m_deviceToken == string.Empty)
		{
			if (m_registerCb != null)
			{
				m_registerCb(false);
				m_registerCb = null;
			}
			NBProfiler.EndTask("[PUSH_MANAGER][INIT_MANAGER]");
			return;
		}
		string isoLanguage = NBUnity.ExpandedToIso2(SingletonComponent<SaveData>.Instance.GameData.Language);
		SingletonComponent<Services>.Instance.SendDeviceTokenToServer(SingletonComponent<Services>.Instance.ValladorId,
		                                                              DeviceToken, isoLanguage,
		                                                              OnSendDeviceTokenToServerSuccess,
		                                                              OnSendDeviceTokenToServerFail);
	}
	
	/// <summary>
	/// Only moves the state from None to Registering and reports success; the actual token arrives
	/// later through OnRegisterRemoteNotificationSuccess.
	/// </summary>
	private void RegisterPushNotification()
	{
		if (m_registerState != RegistrationState.None)
		{
			return;
		}
		m_registerState = RegistrationState.Registering;
		
		if (m_registerCb != null)
		{
			m_registerCb(true);
			m_registerCb = null;
		}
		NBProfiler.EndTask("[PUSH_MANAGER][INIT_MANAGER]");
	}
	
	private void OnSendDeviceTokenToServerSuccess(Services.ServiceHandle p_handle)
	{
		Dbg.Log("Successfully sent the device token to the server.", Dbg.NBLogType.COMMON_LOG);
		
		m_registerState = RegistrationState.Registered;
		if (m_registerCb != null)
		{
			m_registerCb(true);
			m_registerCb = null;
		}
		NBProfiler.EndTask("[PUSH_MANAGER][INIT_MANAGER]");
	}
	
	/// <summary>
	/// Resets the state to None and turns off both m_enabled and the component, so
	/// SendDeviceTokenToServer does nothing afterwards.
	/// </summary>
	private void OnSendDeviceTokenToServerFail(Services.ServiceHandle p_handle, string p_error)
	{
		m_registerState = RegistrationState.None;
		Dbg.LogWarn("Cannot register for push notifications.: " + ServiceCalls.ServiceCallUtils.GetErrorMessage(p_handle), Dbg.NBLogType.COMMON_WARNING);
		
		// Disabling  push for this game session, so no point to do it anymore.
		m_enabled = false;
		enabled = false;
		
		if (m_registerCb != null)
		{
			m_registerCb(false);
			m_registerCb = null;
		}
	}
	
	private void OnRegisterRemoteNotificationSuccess(string deviceToken)
	{
		Dbg.Log("Remote notification registration successful! Device token is " + deviceToken, Dbg.NBLogType.COMMON_LOG);
		
		m_deviceToken = deviceToken;
		m_registerState = RegistrationState.Registered;
		
		// The value NoDeviceToken skips the server call and reports success directly; any other
		// token is sent to the server.
		if (deviceToken != "NoDeviceToken")
		{
			SendDeviceTokenToServer();
		}
		else if (m_registerCb != null)
		{
			m_registerCb(true);
			m_registerCb = null;
		}
	}
	
	private void OnRegisterRemoteNotificationFail(string error)
	{
		m_registerState = RegistrationState.None;
		Dbg.LogError("Cannot register for push notifications.", Dbg.NBLogType.COMMON_ERROR);
		
		m_enabled = false;
		enabled = false;
		
		if (m_registerCb != null)
		{
			m_registerCb(false);
			m_registerCb = null;
		}
	}
	
	private void OnPushNotificationReceived(string message)
	{
		Dbg.LogWarn("Push Notification received: " + message, Dbg.NBLogType.COMMON_WARNING);
	}
	#endregion
	
	#region Member Variables
	/// <summary>
	/// Cleared by either failure handler; SendDeviceTokenToServer checks it before anything else.
	/// </summary>
	private bool m_enabled = true;
	private RegistrationState m_registerState;
	private string m_deviceToken = string.Empty;
	private AsyncCallback m_registerCb;
	#endregion
	
	#region RegistrationState
	public enum RegistrationState{
		None = 0,
		Registering,
		Registered,
		
		Max
	}
	#endregion
}
