// Stand-in for the Nubee platform plug-in's event hub (NubeePlatformManager); no device plug-in here.
using System;

public static class NubeePlatformManager
{
    public static Action<int> OnFacebookGetFriendsWithoutAccessTokenDidComplete;
    public static Action<string> OnFacebookGetFriendsWithoutAccessTokenDidNotComplete;
    public static Action OnFacebookInviteFriendsDidComplete;
    public static Action OnFacebookInviteFriendsDidNotComplete;
}
