// Stand-in for the Nubee platform plug-in (NubeePlatformBinding); no device here: Facebook not signed in, no pending purchase.
using UnityEngine;

public static class NubeePlatformBinding
{
    public static bool IsLoggedInToFacebook()
    {
        return false;
    }

    public static void TryGetFacebookFriendsWithoutAccessToken()
    {
        EngineLoop.NextFrame(() => NubeePlatformManager.OnFacebookGetFriendsWithoutAccessTokenDidNotComplete?.Invoke("not logged in"));
    }

    public static void CheckPendingPurchaseV3()
    {
        Debug.Log("[NubeePlatform] CheckPendingPurchaseV3: no pending purchase");
    }
}
