/*
 * Connects the MetapsPluginAndroid offer wall to the game server. Start initializes the plugin in
 * production mode, prepares the featured-app dialog and caches the Services singleton, while
 * OnEnable and OnDisable attach and detach handlers for the plugin's static events. When the
 * plugin reports earned points, AddMetapsRewards sends a MetapsClaim through Services.
 * OnClaimSuccess shows the currency result through StoreManager, and OnClaimFail shows a popup
 * whose retry path resends the failed handle's own values. The remaining plugin events only write
 * log lines.
 */
using System;
using UnityEngine;
using ServiceCalls;

public class Metaps : MonoBehaviour
{
	private string clientId = "YOUR_METAPS_CLIENT_ID";
	private string applicationId = "YOUR_METAPS_APPLICATION_ID";
	private string applicationKey = "YOUR_METAPS_APPLICATION_KEY";
	
	private uint m_requestId;
	private string m_packageName;
	private string m_campaignId;
	private int m_points;
	private Services m_services;
	
	/// <summary>
	/// LaunchOfferWall and PrepareFeaturedAppDialog both pass these as the user and scenario to the
	/// plugin.
	/// </summary>
	static string endUserId = "testEndUserId";
	static string scenario = "testScenario";

	private string infoLabel = string.Empty;

	void Start()
	{
		// Attaches the current thread to the Java VM before the plugin calls below go through
		// AndroidJNI.
		AndroidJNI.AttachCurrentThread();
		
		MetapsPluginAndroid.Initialize(clientId, applicationId, applicationKey, true, MetapsPluginAndroid.SdkModeProduction());
		
		MetapsPluginAndroid.PrepareFeaturedAppDialog(endUserId, scenario);
		
		// Unity calls OnEnable before Start, so point events that arrive before this line find
		// m_services null, and AddMetapsRewards then sends nothing.
		m_services = SingletonComponent<Services>.Instance;
	}

	void OnEnable()
	{
		writeLog("OnEnable");
		
		// Handlers are added in OnEnable and removed in OnDisable, so re-enabling the object adds
		// them again.
		MetapsPluginAndroid.retrievePoints += MetapsRetrivePoints;
		MetapsPluginAndroid.finalizeOfferOnError += MetapsFinalizeOfferOnError;
		
		MetapsPluginAndroid.onStartWaiting += MetapsOnStartWaiting;
		MetapsPluginAndroid.onShowDialog += MetapsOnShowDialog;
		MetapsPluginAndroid.onNoFeaturedApplication += MetapsOnNoFeaturedApplication;
		MetapsPluginAndroid.onCancelDialog += MetapsOnCancelDialog;
		MetapsPluginAndroid.onDownloadApplication += MetapsOnDownloadApplication;
		MetapsPluginAndroid.onShowDialogNotPossible += MetapsOnShowDialogNotPossible;
		
		MetapsPluginAndroid.initializeFailed += MetapsFailureProcessing;
		MetapsPluginAndroid.launchOfferWallFailed += MetapsFailureProcessing;
		MetapsPluginAndroid.sendActionFailed += MetapsFailureProcessing;
		MetapsPluginAndroid.checkInvitationFailed += MetapsFailureProcessing;
		MetapsPluginAndroid.runInstallReportFailed += MetapsFailureProcessing;
		MetapsPluginAndroid.prepareFailed += MetapsFailureProcessing;
		MetapsPluginAndroid.showFailed += MetapsFailureProcessing;
	}

	void OnDisable()
	{
		writeLog("OnDisable");
		
		// Each -= mirrors an += in OnEnable. A handler left attached would keep receiving the
		// static plugin events after this object is disabled.
		MetapsPluginAndroid.retrievePoints -= MetapsRetrivePoints;
		MetapsPluginAndroid.finalizeOfferOnError -= MetapsFinalizeOfferOnError;
		
		MetapsPluginAndroid.onStartWaiting -= MetapsOnStartWaiting;
		MetapsPluginAndroid.onShowDialog -= MetapsOnShowDialog;
		MetapsPluginAndroid.onNoFeaturedApplication -= MetapsOnNoFeaturedApplication;
		MetapsPluginAndroid.onCancelDialog -= MetapsOnCancelDialog;
		MetapsPluginAndroid.onDownloadApplication -= MetapsOnDownloadApplication;
		MetapsPluginAndroid.onShowDialogNotPossible -= MetapsOnShowDialogNotPossible;
		
		MetapsPluginAndroid.initializeFailed -= MetapsFailureProcessing;
		MetapsPluginAndroid.launchOfferWallFailed -= MetapsFailureProcessing;
		MetapsPluginAndroid.sendActionFailed -= MetapsFailureProcessing;
		MetapsPluginAndroid.checkInvitationFailed -= MetapsFailureProcessing;
		MetapsPluginAndroid.runInstallReportFailed -= MetapsFailureProcessing;
		MetapsPluginAndroid.prepareFailed -= MetapsFailureProcessing;
		MetapsPluginAndroid.showFailed -= MetapsFailureProcessing;
	}

	/*
	 * methods
	 */
	public static void LaunchOfferWall()
	{
		writeLog("Launch Offer Wall");
		MetapsPluginAndroid.LaunchOfferWall(endUserId,scenario);
	}
	
	/// <summary>
	/// Stores the latest claim's arguments; RetryClaim resends a failed claim from its own handle.
	/// </summary>
	private void AddMetapsRewards(int p_points, string p_packageName, string p_campaignId) {
		if (null != m_services) {
			float rand = UnityEngine.Random.value;
			// Random.value lies in 0 to 1 and is scaled to the uint range, so 0.25 gives
			// 1073741824, which is sent as its decimal string.
			m_requestId = (uint)(rand * UInt32.MaxValue);
			m_points = p_points;
			m_packageName = p_packageName;
			m_campaignId = p_campaignId;
			m_services.MetapsClaim(m_services.ValladorId, 
				m_services.DeviceId, 
				m_requestId.ToString(), 
				p_points.ToString(), 
				p_packageName, p_campaignId, 
				OnClaimSuccess, OnClaimFail);
			
		}
	}
	
	private void OnClaimSuccess(Services.ServiceHandle p_handle) {
		// The cast requires the claim's returnValue to be a CurrencyDetails.
		Models.CurrencyDetails cd = (Models.CurrencyDetails)p_handle.returnValue;
		Dbg.Log("Metaps Claim currencies set successfully.", Dbg.NBLogType.COMMON_LOG);

		StoreManager sm = SingletonComponent<StoreManager>.Instance;
		// Without a StoreManager instance, the success is only logged.
		if (null != sm) {
			sm.ShowDiamondReceived(cd, null);
		}
	}
	
	private void OnClaimFail(Services.ServiceHandle p_handle, string p_error) {
		Dbg.LogError("Metaps Claim failed : " + p_error, Dbg.NBLogType.COMMON_ERROR);
		
		// Update GlobalGUI.
		if (p_handle == null) {
			UIPopupController.Instance.ShowServerGenericError(null, 0);
		} else if (p_handle.result == Services.ConnectionResults.Timeout) {
			// Both retry popups capture the failed handle cast to MetapsClaim. A retry therefore
			// resends its stored requestId, diamond count, package and campaign instead of a new
			// random id.
			UIPopupController.Instance.ShowTimeoutForceRetry(() => RetryClaim((MetapsClaim)p_handle));
		} else if (p_handle.IsNoInternet()) {
			UIPopupController.Instance.ShowNoNetForceRetry(() => RetryClaim((MetapsClaim)p_handle));
		} else {
			int code = p_handle == null ? 0 : p_handle.nReturnCode;
			// Any other failure shows the metaps_claim_failed error with the handle's nReturnCode.
			UIPopupController.Instance.ShowServerError("metaps_claim_failed", null, code);
		}
	}
	
	private void RetryClaim(MetapsClaim p_claim) {
		Dbg.Log("RetryClaim", Dbg.NBLogType.COMMON_LOG);
		if (null != m_services) {
			// A retry issues a new MetapsClaim call with the same callbacks, so a repeated failure
			// opens the same popups again.
			m_services.MetapsClaim(m_services.ValladorId, m_services.DeviceId, p_claim.requestId, p_claim.diamondsToAdd, p_claim.packageName, p_claim.campaignId, OnClaimSuccess, OnClaimFail);
		}
	}
	
	public void MetapsRetrivePoints(int points, MetapsPluginAndroid.Offer offer)
	{
		writeLog("Points retrieved " + points + " from " + offer.AppName);
		
		// Only the offer's package and campaign ids go to the claim, and AppName is used only in
		// the log line.
		AddMetapsRewards(points, offer.PackageName, offer.CampaignId);
	}

	public void MetapsFinalizeOfferOnError(MetapsPluginAndroid.Offer offer)
	{
		writeLog("Error with " + offer.AppName);
		// ポイント加算処理に失敗した場合に呼ばれる
		// Will be called when there is an error with the point process
	}

	public void MetapsOnStartWaiting()
	{
		writeLog("Start waiting featured app");
	}

	public void MetapsOnShowDialog()
	{
		writeLog("Show featured app");
	}

	public void MetapsOnNoFeaturedApplication()
	{
		writeLog("No featured app");
	}

	public void MetapsOnCancelDialog()
	{
		writeLog("Featured app dialog canceled");
	}

	public void MetapsOnDownloadApplication()
	{
		writeLog("Download on Featured app dialog");
	}

	public void MetapsOnShowDialogNotPossible()
	{
		writeLog("Featured app dialog can't be shown");
	}
	
	/// <summary>
	/// One shared handler serves all seven plugin failure events; it receives a stack trace and
	/// only logs it.
	/// </summary>
	public void MetapsFailureProcessing(string stackTrace)
	{
		writeLog("Error in Metaps Wrapper " + stackTrace);
	}

	static void writeLog(string log)
	{
		// Plugin event logs share this [metaps] prefix, while the claim path logs through Dbg
		// instead.
		Debug.Log("[metaps] " + log);
	}
}
