/*
 * Handles two kinds of notification. In-game items are queued by PostNotification and sorted by
 * priority. Update then moves them into m_onDisplay, capped at m_numberToDisplay, and removes each
 * one when its lifetime runs out; UI code reads that list through GetNotificationToDisplay.
 * Android local notifications are scheduled through EtceteraAndroid. Each returned id is appended
 * to a PlayerPrefs string keyed by the player's ValladorId, so ClearLocalNotification can cancel
 * them later. InitManager disables the component, so Update does nothing until
 * EnableNotifications(true).
 */
using UnityEngine;

using System;

using System.Collections;
using System.Collections.Generic;


using ServiceHandle = Services.ServiceHandle;

public class NotifyManager : SingletonComponent<NotifyManager>
{
	public class NotifyItem
	{
		public NotifyItem( string p_message, int p_priority, float p_lifetime, object p_userData )
		{
			message = p_message;
			priority = p_priority;
			lifetime = p_lifetime;
			userData = p_userData;
		}

		public string message = string.Empty;
		public int priority;
		public float lifetime = 3f;
		public object userData;
	}

	private class CompareNotifyItem : IComparer<NotifyItem>
	{
		/// <summary>
		/// Orders by ascending priority, so smaller values are shown first. List.Sort is not
		/// stable, so items with equal priority may change order.
		/// </summary>
		public int Compare( NotifyItem p1, NotifyItem p2)
		{
			if (p1.priority == p2.priority)
			{
				return 0;
			}
			else if (p1.priority > p2.priority)
			{
				return 1;
			}
			return -1;
		}
	}

	private string m_notificationTitle = string.Empty;
	private string notificationTitle
	{
		get
		{
			// The localized title is fetched on first read and cached once it is non-empty. While
			// NBLocalization is missing, the getter returns an empty string and tries again on the
			// next read.
			if( string.IsNullOrEmpty( m_notificationTitle ) )
			{
				if( null != SingletonComponent<NBLocalization>.Instance )
				{
					m_notificationTitle = SingletonComponent<NBLocalization>.Instance.Get( "monster_blade" );
				}
			}
			return m_notificationTitle;
		}
		set{ m_notificationTitle = value; }
	}

	// Delay in seconds added before the notification display
	private int delayToShowNotification = 20;
	/// <summary>
	/// Maximum number of items held in m_onDisplay at once.
	/// </summary>
	public int m_numberToDisplay = 5;

	private List<NotifyItem> m_notifications = new List<NotifyItem>();
	private List<NotifyItem> m_onDisplay = new List<NotifyItem>();

	public void InitManager()
	{
		EnableNotifications( false );
	}

	public void EnableNotifications( bool p_value )
	{
		this.enabled = p_value;
	}

	public void PostNotification( string p_message, int p_priority, float p_lifetime = 3f, object p_userData = null )
	{
		m_notifications.Add( new NotifyItem( p_message, p_priority, p_lifetime, p_userData ) );
		Sort();
	}

	public List<NotifyItem> GetNotificationToDisplay()
	{
		return m_onDisplay;
	}

	public void CheckServerForNotifications()
	{
	}

	private void OnCheckServerNotificationsSuccess(ServiceHandle p_handle)
	{
	}

	private void OnCheckServerNotificationsFail(ServiceHandle p_handle, string p_error)
	{
	}


	void Update()
	{
		if( m_notifications.Count > 0 )
		{
			// Items leave the queue from the front, so the smallest priority values fill free
			// display slots first.
			while( m_onDisplay.Count < m_numberToDisplay && m_notifications.Count > 0 )
			{
				Dbg.Log( "Added notification: " + m_notifications[0].message, Dbg.NBLogType.COMMON_LOG );
				m_onDisplay.Add( m_notifications[0] );
				m_notifications.RemoveAt(0);	
			}
		}

		if( m_onDisplay.Count > 0 )
		{
			// Lifetime counts down only once an item is on display. Iterating backwards keeps
			// RemoveAt from skipping the item after a removed one.
			for( int i = m_onDisplay.Count - 1; i >= 0; --i )
			{
				m_onDisplay[i].lifetime -= Time.deltaTime;
				if( m_onDisplay[i].lifetime <= 0f )
				{
					Dbg.Log( "Removed notification: " + m_onDisplay[i].message, Dbg.NBLogType.COMMON_LOG );
					m_onDisplay.RemoveAt(i);
				}
			}
		}
	}

	/// <summary>
	/// Registers the next day notification.
	/// </summary>
	private void RegisterNextDayNotification()
	{
		string msg = SingletonComponent<NBLocalization>.Instance.Get("notification_daily");
		// The target is noon tomorrow, local time. Called at 09:00, this gives 27 hours, or 97200
		// seconds.
		System.DateTime nextDay= System.DateTime.Today.AddDays(1).AddHours(12);
		System.TimeSpan timeSpan = new System.TimeSpan (nextDay.Ticks - System.DateTime.Now.Ticks ) ;
		double interval = timeSpan.TotalSeconds;
		RegisterLocalNotification( interval, notificationTitle, msg );
	}

	/// <summary>
	/// Registers the local notification.
	/// </summary>
	private void Register36HoursNotification()
	{		
		//When close battle app, notification will shown after 36 hours if dont login.	
		string msg = SingletonComponent<NBLocalization>.Instance.Get("not_login_36hours");
		// 36 * 3600 is 129600 seconds from now.
		RegisterLocalNotification( 36 * 3600, notificationTitle, msg );
	}

	/// <summary>
	/// Registers the stamina refill notification.
	/// </summary>
	private void RegisterStaminaRefillNotification( PlayerData p_playerData )
	{
		// The time until full stamina is the wait for the next point plus one full reset interval
		// for each further missing point. Example: max 10, stamina 7, stamina_reset_time 300 and
		// timeNextStamina 120 give 2 * 300 + 120 = 720, plus the 20-second delay, for 740 seconds.
		// Nothing is scheduled when stamina is full or the time is not positive.
		int staminaConsumed = p_playerData.m_userData.maxStamina - p_playerData.m_userData.stamina;
		if( staminaConsumed > 0 )
		{			
			// Stamina refilled time
			double staminaTime = 0;
			if( staminaConsumed > 1 )
			{
				staminaTime = ( staminaConsumed - 1 ) * GLOBAL.GAME_SETTINGS.stamina_reset_time + p_playerData.m_userData.timeNextStamina;
			}
			else
			{
				staminaTime = p_playerData.m_userData.timeNextStamina;
			}
			if( staminaTime > 0 )
			{
				staminaTime+= delayToShowNotification;
				string msg = SingletonComponent<NBLocalization>.Instance.Get("stamina_refilled");
				RegisterLocalNotification( staminaTime, notificationTitle, msg );
				Dbg.Log( "Register stamina refill notification after " + staminaTime + " secs, remain stamina : " + staminaConsumed , Dbg.NBLogType.COMMON_LOG );
			}
		}
	}
	
	/// <summary>
	/// Registers the battle point(shield) refill notification.
	/// </summary>
	private void RegisterBattlePointRefillNotification( PlayerData p_playerData )
	{
		// Same calculation as for stamina, using shields, shields_reset_time and timeNextShield.
		int consumedBp = p_playerData.m_userData.maxShield - p_playerData.m_userData.shield;
		if( consumedBp > 0 )
		{			
			// Battle point refilled time
			double bpTime = 0;
			if( consumedBp > 1 )
			{
				bpTime = ( consumedBp - 1 ) * GLOBAL.GAME_SETTINGS.shields_reset_time + p_playerData.m_userData.timeNextShield;
			}
			else
			{
				bpTime = p_playerData.m_userData.timeNextShield;
			}
			if( bpTime > 0 )
			{
				bpTime+= delayToShowNotification;
				string msg = SingletonComponent<NBLocalization>.Instance.Get("battle_point_refilled");
				RegisterLocalNotification( bpTime, notificationTitle, msg );
				Dbg.Log( "Register battle point refill notification after " + bpTime + " secs, consumedBp : " + consumedBp , Dbg.NBLogType.COMMON_LOG );
			}
		}
	}
	
	public void RegisterAllLocalNotifications()
	{
		Dbg.Log( "[Enter] RegisterAllLocalNotifications", Dbg.NBLogType.COMMON_LOG );

		Dbg.Log( "enable_local_push_notification flag: " + GLOBAL.GAME_SETTINGS.enable_local_push_notification, Dbg.NBLogType.COMMON_LOG );
		// When the setting is off, all notifications scheduled earlier are cancelled instead. When
		// it is on, ids from earlier calls stay in the stored list alongside the new ones.
		if( GLOBAL.GAME_SETTINGS.enable_local_push_notification )
		{
			Register36HoursNotification();
			RegisterNextDayNotification();
			if( null != SingletonComponent<PlayerDataManager>.Instance )
			{
				PlayerData playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
				RegisterStaminaRefillNotification( playerData );
				RegisterBattlePointRefillNotification( playerData );
			}
			else
			{
				Dbg.LogWarn( "The PlayerData is null!", Dbg.NBLogType.COMMON_WARNING );
			}
		}
		else
		{
			ClearLocalNotification();
		}
		
		Dbg.Log( "[Leave] RegisterAllLocalNotifications", Dbg.NBLogType.COMMON_LOG );
	}

	public void ClearLocalNotification()
	{
		Dbg.Log( "[Enter] ClearLocalNotification", Dbg.NBLogType.COMMON_LOG );
		
		// Reads the ids saved by RegisterLocalNotification. Entries that are not integers are
		// skipped, and the stored string is emptied afterwards.
		string notificationIds = PlayerPrefs.GetString( "Ms:AndroidNotify:" + SingletonComponent<Services>.Instance.ValladorId , string.Empty);
		Dbg.Log( "Registered Android notification ID string: " + notificationIds, Dbg.NBLogType.COMMON_LOG );

		// Ids are stored per ValladorId as "id|id|". The trailing separator yields an empty entry,
		// which is skipped.
		string[] notifyIds = notificationIds.Split(new char[] {'|'});
		foreach (string notificationId in notifyIds)
		{
			if (!string.IsNullOrEmpty(notificationId))
			{
				int notifyId = 0;
				if( int.TryParse( notificationId, out notifyId ) )
				{
					EtceteraAndroid.cancelNotification(notifyId);
					Dbg.Log( "Cancel notification id : " + notificationId , Dbg.NBLogType.COMMON_LOG );
				}
			}
		}

		PlayerPrefs.SetString( "Ms:AndroidNotify:" + SingletonComponent<Services>.Instance.ValladorId , string.Empty);
		
		Dbg.Log( "[Leave] ClearLocalNotification", Dbg.NBLogType.COMMON_LOG );
	}

	public void RegisterLocalNotification(double p_seconds, string p_title, string p_msg)
    {		
		// The seconds are cast to long, which drops any fraction. p_msg is passed for two of the
		// arguments.
		int notification = EtceteraAndroid.scheduleNotification((long)p_seconds, p_title, p_msg, p_msg, string.Empty );

		string setString = PlayerPrefs.GetString( "Ms:AndroidNotify:" + SingletonComponent<Services>.Instance.ValladorId , string.Empty);
		// Each id is followed by '|', so ids 4 and 9 are stored as "4|9|".
		setString = setString + notification.ToString()+"|";
		PlayerPrefs.SetString( "Ms:AndroidNotify:" + SingletonComponent<Services>.Instance.ValladorId , setString);
    }

	private void Sort()
	{
		m_notifications.Sort( new CompareNotifyItem().Compare );
	}
}
