// Stand-in for the Etcetera Android plug-in (EtceteraAndroid); no device here: what is asked is recorded and logged.
using System.Collections.Generic;
using UnityEngine;

public static class EtceteraAndroid
{
    public class Notification
    {
        public int id;
        public long secondsFromNow;
        public string title;
        public string subtitle;
        public string tickerText;
        public string extraData;
    }

    public static bool TtsInitialized;
    public static readonly List<Notification> ScheduledNotifications = new List<Notification>();
    public static readonly List<int> CancelledNotificationIds = new List<int>();
    private static int m_lastNotificationId;

    public static void initTTS()
    {
        Debug.Log("[EtceteraAndroid] initTTS");
        TtsInitialized = true;
    }

    public static int scheduleNotification(long secondsFromNow, string title, string subtitle, string tickerText, string extraData)
    {
        Notification notification = new Notification();
        notification.id = ++m_lastNotificationId;
        notification.secondsFromNow = secondsFromNow;
        notification.title = title;
        notification.subtitle = subtitle;
        notification.tickerText = tickerText;
        notification.extraData = extraData;
        ScheduledNotifications.Add(notification);
        Debug.Log("[EtceteraAndroid] scheduleNotification " + notification.id + " in " + secondsFromNow + "s: " + title + " / " + subtitle);
        return notification.id;
    }

    public static void cancelNotification(int notificationId)
    {
        Debug.Log("[EtceteraAndroid] cancelNotification " + notificationId);
        // Only the id is recorded here; the matching entry stays in ScheduledNotifications, unlike
        // the plug-in, which removes the scheduled notification.
        CancelledNotificationIds.Add(notificationId);
    }
}
