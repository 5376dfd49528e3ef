// Stand-in for the Apsalar analytics plug-in (Apsalar); no analytics service here: events are recorded and logged.
using System.Collections.Generic;
using UnityEngine;

public static class Apsalar
{
    public static readonly List<KeyValuePair<string, bool>> SentEvents = new List<KeyValuePair<string, bool>>();

    public static void NBSendEvent(string eventName, bool flag)
    {
        Debug.Log("[Apsalar] event " + eventName + " (" + flag + ")");
        SentEvents.Add(new KeyValuePair<string, bool>(eventName, flag));
    }
}
