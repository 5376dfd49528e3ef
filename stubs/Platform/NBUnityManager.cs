// Stand-in for the native utility plug-in's callbacks (NBUnityManager); no push service here, so nothing raises them.
using System;

public static class NBUnityManager
{
    public static Action<string> notificationReceivedCb;
    public static Action<string> registerRemoteNotificationSuccessCb;
    public static Action<string> registerRemoteNotificationFailCb;
}
