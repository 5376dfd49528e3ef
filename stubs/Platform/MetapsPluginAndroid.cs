// Stand-in for the Metaps offer-wall Android plug-in (MetapsPluginAndroid); no offer wall here: its calls fail on a later frame (the launches are counted).
using System;
using UnityEngine;

public static class MetapsPluginAndroid
{
    public class Offer
    {
        public string AppName;
        public string CampaignId;
        public string PackageName;
    }

    public static Action<int, Offer> retrievePoints;
    public static Action<Offer> finalizeOfferOnError;

    public static Action onStartWaiting;
    public static Action onShowDialog;
    public static Action onNoFeaturedApplication;
    public static Action onCancelDialog;
    public static Action onDownloadApplication;
    public static Action onShowDialogNotPossible;

    public static Action<string> initializeFailed;
    public static Action<string> launchOfferWallFailed;
    public static Action<string> sendActionFailed;
    public static Action<string> checkInvitationFailed;
    public static Action<string> runInstallReportFailed;
    public static Action<string> prepareFailed;
    public static Action<string> showFailed;

    public static int SdkModeProduction()
    {
        return 0;
    }

    public static void Initialize(string clientId, string applicationId, string applicationKey, bool useLog, int sdkMode)
    {
        Debug.Log("[Metaps] Initialize " + applicationId);
    }

    public static void PrepareFeaturedAppDialog(string endUserId, string scenario)
    {
        EngineLoop.NextFrame(() => prepareFailed?.Invoke("not available"));
    }

    // What the game asked: the offer walls it launched.
    public static int OfferWallLaunches;

    public static void LaunchOfferWall(string endUserId, string scenario)
    {
        ++OfferWallLaunches;
        EngineLoop.NextFrame(() => launchOfferWallFailed?.Invoke("not available"));
    }

    // Test hook: only a test's own call credits offer-wall points.
    public static void RetrievePointsForTest(int points, Offer offer)
    {
        EngineLoop.NextFrame(() => retrievePoints?.Invoke(points, offer));
    }
}
