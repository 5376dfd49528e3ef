// Stand-in for the Nubee platform plug-in (NubeePlatformBinding); no device here: the Facebook session of the platform sign-in
// stand-in (ValladorPlatformBinding), an invite dialog that invites the user's Facebook friends (none: it closes with no
// one invited), no pending purchase.
using UnityEngine;

public static class NubeePlatformBinding
{
    public static bool IsLoggedInToFacebook()
    {
        return ValladorPlatformBinding.IsLoggedInToFacebook();
    }

    // Signed in: the friends' count, then the invite dialog's answer: the friends invited, or none to invite.
    public static void TryGetFacebookFriendsWithoutAccessToken()
    {
        if (!IsLoggedInToFacebook())
        {
            EngineLoop.NextFrame(() => NubeePlatformManager.OnFacebookGetFriendsWithoutAccessTokenDidNotComplete?.Invoke("not logged in"));
            return;
        }
        int count = ValladorPlatformBinding.ReadFacebookUser().Length - 3;
        Debug.Log("[NubeePlatform] Facebook invite dialog: " + count + " friends invited");
        EngineLoop.NextFrame(() =>
        {
            NubeePlatformManager.OnFacebookGetFriendsWithoutAccessTokenDidComplete?.Invoke(count);
            if (count > 0)
            {
                NubeePlatformManager.OnFacebookInviteFriendsDidComplete?.Invoke();
            }
            else
            {
                NubeePlatformManager.OnFacebookInviteFriendsDidNotComplete?.Invoke();
            }
        });
    }

    public static void CheckPendingPurchaseV3()
    {
        Debug.Log("[NubeePlatform] CheckPendingPurchaseV3: no pending purchase");
    }
}
