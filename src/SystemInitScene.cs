/*
 * Runs the startup path from the title screen to the first game scene, as one chain of callbacks
 * and coroutines. ShowTitleScreen starts a server check, then platform sign-in, then device-ID and
 * account registration, then the server init call, then patch download and manager setup, then
 * inventory, and finally a move to the tutorial, name input or main menu. Two flags meet in
 * InitializeManagers: it does real work only when the user has pressed start (DoInitialize) and
 * the patch stage has finished, whichever of those comes second. Each failure handler retries at
 * once while the title screen is idle, but shows a popup with a retry action once loading has
 * started.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Models;
using ServiceCalls;

public class SystemInitScene : MonoBehaviour
{
	/// <summary>
	/// Counts successful callbacks from CharacterElementManager and ItemVisualManager;
	/// InitializeManagers2 starts when it reaches 2.
	/// </summary>
	private int m_itemMgrCounter = 0;
	/// <summary>
	/// Server init response, set in OnGameInitializationSuccess and read by every later stage.
	/// m_patchDownloaded is only set after this is assigned, so InitializeManagers never gets past
	/// its gate while it is null.
	/// </summary>
	private GameInit m_gameInit;
	/// <summary>
	/// Set from the save data on platform connect; decides whether CheckDeviceID calls
	/// UpdateDeviceId before registering.
	/// </summary>
	private bool m_needToUpdateDeviceID;
	[SerializeField]
	private ServerCheck m_serverCheck;
	[SerializeField]
	private GameObject m_titleScreen;
	[SerializeField]
	private TitleScreenUiReceiver m_titleScreenScript;
	/// <summary>
	/// True once the patch stage is done (no files, nothing to fetch, or all files downloaded); one
	/// of the two gates of InitializeManagers.
	/// </summary>
	private bool m_patchDownloaded;
	/// <summary>
	/// True once the user has pressed start; also switches failure handling from silent retry to
	/// popups.
	/// </summary>
	private bool m_bStartLoading;
	/// <summary>
	/// Filled in OnConnectNbpSuccess and passed to every later server call; empty until then.
	/// </summary>
	string m_valladorId = string.Empty;
	string m_deviceId = string.Empty;
	bool m_bValladorPlatformConnected;
	/// <summary>
	/// Guards DungeonManager setup, whose source data in m_gameInit is cleared after the first use.
	/// </summary>
	private bool m_dungeonManagerInitialized = false;

	void Awake()
	{
		m_bStartLoading = false;
		m_bValladorPlatformConnected = false;
	}

	public void ShowTitleScreen()
	{
		// Public entry point: title sound and fade come up first, then the server check starts the
		// sign-in chain.
		SoundManager.Instance.InitManager(null);
		SoundManager.Instance.LoadTitleSounds();
		SoundManager.Instance.PlayTitleMusic();
		FaderGui.Instance.FadeIn();
		if(m_titleScreen!=null)
		{
			m_titleScreen.SetActiveRecursively(true);
		}
		StartupCheck();
	}

	private void EnableTitleScreen()
	{
		if(m_titleScreenScript!=null)
		{
			m_titleScreenScript.enabled = true;
		}
	}

	private void StartupCheck()
	{	
		if(null != m_serverCheck)
		{
			// The server check calls QueryValladorID when it is done, which starts the platform
			// sign-in while the title screen is showing.
			m_serverCheck.StartupCheck(QueryValladorID);
		}else{
			// Without the reference the chain stops here and sign-in never starts.
			Dbg.LogError("m_serverCheck script reference missing!", Dbg.NBLogType.COMMON_ERROR);
		}
	}

	private void QueryValladorID()
	{
		Log(SingletonComponent<NBLocalization>.Instance.Get("common_loading_loginnubee"));
		ConnectToValladorPlatform();
		// The title screen script is enabled as soon as the connection attempt begins, not when it
		// succeeds, so the user can press start while sign-in and the server calls behind it are
		// still running.
		EnableTitleScreen();
	}

	// Called when the user starts loading from the title screen
	public void DoInitialize()
	{
		EtceteraAndroid.initTTS();
		UIPopupController.Instance.ShowFullScreenLoading(UIPopupController.LoadingScreenMode.FULLSCREEN_STARTUP);
		Log(SingletonComponent<NBLocalization>.Instance.Get("common_loading_preparesystem"));
		UIPopupController.Instance.ShowLoadingPopup(string.Empty, string.Empty, true);
		m_bStartLoading = true;
		// On this call InitializeManagers exits at once unless the patch stage has already
		// finished; otherwise the patch stage starts it again later.
		StartCoroutine(InitializeManagers());
		Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.StartInit);
		Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.EndFirstInit);
	}

	private void Log(string p_text)
	{
		// Before the user presses start, text only goes to the debug log, so the title screen is
		// not covered.
		if(m_bStartLoading)
		{
			UIPopupController.Instance.ShowLoadingPopup(string.Empty, p_text, true);
		}
		Dbg.Log(p_text, Dbg.NBLogType.SYSTEM_INIT);
	}

	private void LogError(string p_text)
	{
		Dbg.LogError(p_text, Dbg.NBLogType.SYSTEM_INIT);
	}

	private string ToNumberString(string p_string)
	{
		int secondHalfSum = 0;
		int firstHalfSum = 0;
		p_string.Trim();
		p_string = p_string.Replace(" ", "0");
		for(int i=0;i<p_string.Length;i++)
		{
			if(i>=(p_string.Length/2))
			{
				secondHalfSum +=  p_string[i];
			}else{
				firstHalfSum +=  p_string[i];
			}
		}
		if(firstHalfSum<=0){
			firstHalfSum = 1;
		}
		return (secondHalfSum%firstHalfSum).ToString();
	}

	private void ConnectToValladorPlatform()
	{
		Dbg.Log("Connecting to Vallador Platform", Dbg.NBLogType.SYSTEM_INIT);
		NBProfiler.BeginTask("CONNECT_VALLADOR_PLATFORM");
		if(m_bStartLoading)
		{
			UIPopupController.Instance.ShowLoadingPopupNetWait(true);
		}
		// Removing first keeps exactly one subscription per handler, even when OnConnectNbpFail
		// calls this method again.
		ValladorPlatformManager.OnConnectionSuccess -= OnConnectNbpSuccess;
		ValladorPlatformManager.OnConnectionFailed -= OnConnectNbpFail;
		ValladorPlatformManager.OnConnectionSuccess += OnConnectNbpSuccess;
		ValladorPlatformManager.OnConnectionFailed += OnConnectNbpFail;
		ValladorPlatformBinding.TryConnect(GLOBAL.SERVER_VALLADOR_PLATFORM_APPID, GLOBAL.SERVER_VALLADOR_PLATFORM_HASHSALT);
	}

	private void OnConnectNbpSuccess()
	{
		// Both handlers are removed so a later platform event can't run this sign-in chain a
		// second time.
		ValladorPlatformManager.OnConnectionSuccess -= OnConnectNbpSuccess;
		ValladorPlatformManager.OnConnectionFailed -= OnConnectNbpFail;
		Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.NBPSuccess);
		UIPopupController.Instance.HideLoadingPopup(true);
		Dbg.Log("Successfully connected to Vallador Platform!", Dbg.NBLogType.COMMON_LOG);
		Dbg.Log("Received vallador ID and device ID from Vallador Platform", Dbg.NBLogType.SYSTEM_INIT);
		
		// The vallador ID and device ID are kept for all later server calls in this scene.
		m_valladorId =  ValladorPlatformBinding.GetValladorID();
		
		m_deviceId =  ValladorPlatformBinding.GetDeviceInfo();
				
		Dbg.Log(" [OnConnectNbpSuccess] Vallador Id is: " + m_valladorId +"\nDevice Id is: " + m_deviceId, Dbg.NBLogType.SYSTEM_INIT);
		
		// Update data model
		m_needToUpdateDeviceID = SingletonComponent<SaveData>.Instance.GameData.NeedToUpdateDeviceID(m_valladorId, m_deviceId);
		Services.SetValladorAccount(m_valladorId, m_deviceId);
		SingletonComponent<SaveData>.Instance.GameData.SetValladorAccount(m_valladorId, m_deviceId);
		SingletonComponent<SaveData>.Instance.SaveDataToPlayerPrefs();
		
		// Continues the chain: device-ID check, account registration, then the server init call.
		RegisterValladorAccount();
		SingletonComponent<SocialNetworkManager>.Instance.InitSocialNetwork();
		NBProfiler.EndTask("CONNECT_VALLADOR_PLATFORM");
	}

	private void OnConnectNbpFail()
	{
		ValladorPlatformManager.OnConnectionSuccess -= OnConnectNbpSuccess;
		ValladorPlatformManager.OnConnectionFailed -= OnConnectNbpFail;
		NBProfiler.EndTask("CONNECT_VALLADOR_PLATFORM");
		Dbg.LogWarn("Failed to connect to Vallador Platform! Retrying...", Dbg.NBLogType.COMMON_WARNING);
		// While the title screen is idle it reconnects at once without a popup; during loading the
		// error popup's retry action reconnects.
		if(UIPopupController.Instance!=null && m_bStartLoading)
		{
			UIPopupController.Instance.ShowServerGenericError(ConnectToValladorPlatform);
		}else{
			ConnectToValladorPlatform();
		}
	}

	private void RegisterValladorAccount()
	{
		NBProfiler.BeginTask("REGISTER_VALLADOR_ACCOUNT");
		Dbg.Log("Registering for Vallador Account.", Dbg.NBLogType.SYSTEM_INIT);
		CheckDeviceID();
	}

	private void CheckDeviceID()
	{
		// If the stored device ID needs updating, the server update runs first and its success
		// callback continues to registration.
		if(m_needToUpdateDeviceID)
		{
			SingletonComponent<Services>.Instance.UpdateDeviceId(
				m_valladorId, 
				m_deviceId, 
				OnUpdateDeviceIDSuccess, 
				OnUpdateDeviceIDFail);
		}else{
			CreateOrUpdateValladorAccountServiceCall();
		}
	}

	private void OnUpdateDeviceIDSuccess(Services.ServiceHandle p_handle)
	{
		Dbg.Log("OnUpdateDeviceIDSuccess", Dbg.NBLogType.SYSTEM_INIT);
		CreateOrUpdateValladorAccountServiceCall();
	}

	private void OnUpdateDeviceIDFail(Services.ServiceHandle p_handle, string p_error)
	{
		Dbg.LogError("OnUpdateDeviceIDFail Code : "+ServiceCallUtils.GetErrorMessage(p_handle), Dbg.NBLogType.SYSTEM_INIT);
		// Same retry rule as the connect failure; the flag is not changed, so each retry repeats
		// the device-ID update.
		if(m_bStartLoading)
		{
			if(p_handle==null)
			{
				UIPopupController.Instance.ShowServerGenericError(CheckDeviceID);
			}else{
				if (p_handle.IsNoInternet())
				{
					UIPopupController.Instance.ShowNoNetMessage(CheckDeviceID);
				}
				else
				{
					UIPopupController.Instance.ShowServerGenericError(CheckDeviceID, p_handle.nReturnCode);
				}
			}
		}else{
			CheckDeviceID();
		}
	}

	private void CreateOrUpdateValladorAccountServiceCall(bool p_isTutorial = false)
	{
		SaveData.MsData tempData = SingletonComponent<SaveData>.Instance.GameData;
		// The server call runs only for a new character, a changed device language or a pending
		// Facebook ID, token or name update; otherwise the success handler is called directly with
		// a null handle.
		if (!tempData.CharacterCreated || tempData.IsDeviceLanguageChanged || tempData.NeedUpdateFBID || tempData.NeedUpdateFBToken || tempData.NeedUpdateFBName)
		{
			SingletonComponent<Services>.Instance.CreateOrUpdateValladorAccount(
				m_valladorId,
				m_deviceId,
				tempData.CharacterName,
				NBUnity.ExpandedToIso2(tempData.Language),
				tempData.FBID,
				tempData.FBToken,
				string.Empty,
				p_isTutorial,
				OnRegisterValladorAccountSuccess,
				OnRegisterValladorAccountFail);
		}else{
			Dbg.Log("Character already register with MS Server.", Dbg.NBLogType.COMMON_LOG);
			OnRegisterValladorAccountSuccess(null);
		}
	}

	private void OnRegisterValladorAccountSuccess(Services.ServiceHandle p_handle)
	{
		// Save data to Database
		if (!SingletonComponent<SaveData>.Instance.GameData.CharacterCreated)
		{
			SingletonComponent<SaveData>.Instance.GameData.CharacterCreated = true;
		}
		// The pending-update flags are cleared so the next start skips the server call if nothing
		// else changed.
		SingletonComponent<SaveData>.Instance.GameData.SaveDeviceLanguage();
		SingletonComponent<SaveData>.Instance.GameData.NeedUpdateFBID = false;
		SingletonComponent<SaveData>.Instance.GameData.NeedUpdateFBToken = false;
		SingletonComponent<SaveData>.Instance.GameData.NeedUpdateFBName = false;

		GoToInitSequence();
		Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.ValladorAccountRegisterSuccess);
	}
	
	private void OnRegisterValladorAccountFail(Services.ServiceHandle p_handle, string p_error)
	{
		UIPopupController.Instance.HideLoadingPopup(true);
		if(m_bStartLoading)
		{
			if(p_handle==null)
			{
				UIPopupController.Instance.ShowServerGenericError(OnRegisterValladorAccountRetry);
			}else{
				Dbg.LogWarn("Register for Vallador Account fail: "+ServiceCallUtils.GetErrorMessage(p_handle), Dbg.NBLogType.SYSTEM_INIT);
				if (p_handle.IsNoInternet())
				{
					UIPopupController.Instance.ShowNoNetMessage(OnRegisterValladorAccountRetry);
				}
				else
				{
					// Return code 301 is treated as an existing account and the chain moves on;
					// this path does not clear the save-data flags the success handler clears.
					if(p_handle.nReturnCode==301)
					{
						OnRegisterValladorAccountAlreadyHasAccount(p_handle);
					}else{
						UIPopupController.Instance.ShowServerGenericError(OnRegisterValladorAccountRetry, p_handle.nReturnCode);
					}
				}
			}
		}else{
			// While the title screen is idle it retries straight away, with no popup.
			OnRegisterValladorAccountRetry();
		}

	}

	private void OnRegisterValladorAccountAlreadyHasAccount(Services.ServiceHandle p_handle)
	{
		Dbg.Log("Register for Vallador Account already has account, continuing.", Dbg.NBLogType.SYSTEM_INIT);
		UIPopupController.Instance.HideLoadingPopup(true);
		GoToInitSequence();
	}

	private void OnRegisterValladorAccountRetry()
	{
		if(m_bStartLoading)
		{
			UIPopupController.Instance.ShowLoadingPopupNetWait(true);
		}
		// Restarts from RegisterValladorAccount, so the device-ID check also runs again.
		RegisterValladorAccount();
	}

	private void GoToInitSequence()
	{
		Dbg.Log("Starting Init Sequence", Dbg.NBLogType.SYSTEM_INIT);
		NBProfiler.EndTask("REGISTER_VALLADOR_ACCOUNT");
		GameInitialization();
	}

	private void GameInitialization()
	{
		
		NBProfiler.BeginTask("STARTUP_SEQUENCE");
		string sClientType = string.Empty;
		string sSiteId = string.Empty;
		string sCarrier = string.Empty;
		string sDeviceName = "Unknown";
		Dbg.Log("Init Game for Android", Dbg.NBLogType.COMMON_LOG);
		// Client type and carrier are both fixed to "android"; the site ID stays empty.
		sClientType = "android";
		sCarrier = "android";
		sDeviceName=UnityEngine.SystemInfo.deviceModel;
		string sIso2Language = NBUnity.ExpandedToIso2(SingletonComponent<SaveData>.Instance.GameData.Language);
		string sDeviceOs = NBUnity.GetDeviceOsVersion();
		
		// Gender is "M" unless the save data reports not male, which gives "F".
		string sGender = "M";
		if(!SingletonComponent<SaveData>.Instance.GameData.IsMale())
		{
			sGender = "F";
		}
		
		Dbg.Log("Device Name : " + sDeviceName, Dbg.NBLogType.COMMON_LOG);
		
		SingletonComponent<Services>.Instance.GameInitialization(
			// Id
			m_valladorId,
			m_deviceId,
			// Client Info
			sClientType, // Client Type
			GLOBAL.PATCH_VERSION, // Client Ver
			sSiteId, // site id
			sIso2Language, // language
			sGender, // gender
			sCarrier, // Carrier
			sDeviceOs, // deviceOS
			sDeviceName, // device name
			// Call Back
			OnGameInitializationSuccess,
			OnGameInitializationFailed);
		
		// Started alongside the server call without waiting for its reply; each retry of
		// GameInitialization starts this coroutine again.
		StartCoroutine(InitOfflineManagers());
	}

	private IEnumerator InitOfflineManagers()
	{
		SingletonComponent<SaveData>.Instance.LoadDataFromPlayerPrefs();
		Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.LoadDataFromPref);
		// Each yield waits one frame so the progress bar can redraw between steps.
		yield return null;
		SingletonComponent<DailyManager>.Instance.InitManager();
		Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.DailyManagerInit);
		yield return null;
		SingletonComponent<NotifyManager>.Instance.InitManager();
		Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.NotifyManagerInit);
		yield return null;
		Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.SoundManagerInit);

		yield return null;
		NBCacheManager.Instance.Initialize();
		Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.NBCacheManagerInit);
		yield return null;

		yield return null;
	}
	
	private void OnGameInitializationSuccess(Services.ServiceHandle p_handle)
	{
		Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.GameNetInit);
		// The server reply is cast straight to GameInit; every later stage reads its fields.
		m_gameInit = (GameInit)(p_handle.returnValue);
		GLOBAL.GAME_SETTINGS = m_gameInit.gameSettings;
		if (null != m_titleScreenScript)
		{
			m_titleScreenScript.UpdateDisplayInfo(SingletonComponent<Services>.Instance.ValladorId);
		}
		// StartCoroutine runs a coroutine up to its first yield right away, so when no patch is
		// needed and loading has started, the first part of InitializeManagers runs before the
		// rest of this method.
		PatchInfoDownload();
		
 		if(SingletonComponent<TutorialManager>.Instance != null)
		{
			Dbg.Log("Load tutorial progresss", Dbg.NBLogType.COMMON_LOG);
			SingletonComponent<TutorialManager>.Instance.LoadProgress();
		}
		
		// Save Gift Senders
		SingletonComponent<SocialManager>.Instance.SaveGiftSenders(m_gameInit.giftSenders);
		
		// A battle score of zero or less resets the stored last rank for this Vallador ID to 0.
		if(m_gameInit.characterAccountDetails.battleScore <= 0)
		{
			PlayerPrefs.SetInt("Ms:LastRank:" + m_valladorId.ToString(), 0);
		}
		
		if(SingletonComponent<GameManager>.Instance != null)
		{
			SingletonComponent<GameManager>.Instance.StartStaminaTimer((float)m_gameInit.characterAccountDetails.timeTillNextStamina);
		}else{
			Dbg.LogWarn("Unable to find GameManager", Dbg.NBLogType.COMMON_WARNING);
		}

		if(SingletonComponent<DailyManager>.Instance != null)
		{
			SingletonComponent<DailyManager>.Instance.m_BattleHelpData = m_gameInit.m_BattleHelpData;
			SingletonComponent<DailyManager>.Instance.m_promoCodeDatas = m_gameInit.m_promoCodeDatas;
			Dbg.Log("Battle help UserNum : "+SingletonComponent<DailyManager>.Instance.m_BattleHelpData.UserNum
				+" SocialPointsGained: "+SingletonComponent<DailyManager>.Instance.m_BattleHelpData.SocialPointsGained , Dbg.NBLogType.COMMON_LOG);
			// Battle help is flagged for display if either the helper count or the social points
			// gained is above zero.
			if(SingletonComponent<DailyManager>.Instance.m_BattleHelpData.UserNum>0 || 
					SingletonComponent<DailyManager>.Instance.m_BattleHelpData.SocialPointsGained > 0)
			{
				SingletonComponent<DailyManager>.Instance.NeedToShowBattleHelp = true;
			}else{
				SingletonComponent<DailyManager>.Instance.NeedToShowBattleHelp = false;
			}
		}
		
		Dbg.Log("---------> OnGameInitializationSuccess <---------", Dbg.NBLogType.COMMON_LOG);
		NBProfiler.EndTask("STARTUP_SEQUENCE");
	}

	private void OnGameInitializationFailed(Services.ServiceHandle p_handle, string p_error)
	{

		LogError("---------> OnGameInitializationFailed <--------- : [" + ServiceCallUtils.GetErrorMessage(p_handle));
		// Without the popup controller no retry can be offered and startup stops here.
		if(UIPopupController.Instance == null)
		{
			LogError("[OnGameInitializationFailed] UIPopupManager is null, unable to display messages");
			return;
		}
		if(p_handle==null)
		{
			UIPopupController.Instance.ShowServerGenericError(GameInitialization);
		}else{
			if (p_handle.IsNoInternet())
			{
				UIPopupController.Instance.ShowNoNetMessage(GameInitialization);
			}
			else
			{
				int nErrCode = p_handle.nReturnCode;
				switch (nErrCode)
				{
				case 112: // force update
					// Setting the time scale to 0 pauses time-based updates until GoToAppStore
					// restores it.
					Time.timeScale = 0;
					UIPopupController.Instance.ShowOKPopupMSG("common_error", "error_force_update", GoToAppStore ,null);
					break;
				default:
					UIPopupController.Instance.ShowServerGenericError(GameInitialization, p_handle.nReturnCode);
					 break;
				}
			}

		}
	}
	void GoToAppStore()
	{
		// Opens the store link, restores normal time and tries the server init call again.
		Application.OpenURL(GLOBAL.APP_STORE_LINK);
		Time.timeScale = 1;
		GameInitialization();
	}
	// Check which patch files need to be downloaded
	private void PatchInfoDownload()
	{
		NBProfiler.BeginTask("PATCH_INFO_DOWNLOAD");
		// Returns without setting m_patchDownloaded, so InitializeManagers stays blocked.
		if(m_gameInit==null)
		{
			Dbg.LogError("The Game Initialization Sequence was not called.", Dbg.NBLogType.SYSTEM_INIT);
			return;
		}		
		List<PatchFileInfo> PatchFileList = m_gameInit.patchInfo.files;
		// With an empty file list the patch stage is done at once and manager setup is attempted.
		if(PatchFileList.Count==0)
		{
			m_patchDownloaded = true;
			Log(SingletonComponent<NBLocalization>.Instance.Get("common_loading_updatenotneeded"));
			StartCoroutine(InitializeManagers());
		}else{
			Log(SingletonComponent<NBLocalization>.Instance.Get("common_loading_updatedownloading"));
			// False means the DLC comparison found nothing to fetch, so loading goes on as with an
			// empty list; true means the download callbacks drive the next step.
			if(	SingletonComponent<DLC>.Instance.CompareAndDownload(PatchFileList,
				OnDownloadUpdateSuccess,
				OnDownloadUpdateFail) == false)
			{
				// No need to download new files
				m_patchDownloaded = true;
				Log(SingletonComponent<NBLocalization>.Instance.Get("common_loading_updatenotneeded"));
				StartCoroutine(InitializeManagers());
			}
			else
			{
				Dbg.Log("Waiting for Download DLC callbacks.", Dbg.NBLogType.SYSTEM_INIT);
			}
		}
	}

	private void OnDownloadUpdateSuccess()
	{
		// Called once per finished file; for example after 2 of 5 files it shows "(2/5)" and waits
		// for more.
		string msg = SingletonComponent<NBLocalization>.Instance.Get("common_loading_updatedownloading") + " (" + SingletonComponent<DLC>.Instance.FilesDownloadedCount.ToString() + "/" + SingletonComponent<DLC>.Instance.FilesToDownloadCount.ToString() + ")"; 
		Log(msg);
		// Only when the counts match, e.g. 5 of 5, is the patch stage marked done and manager
		// setup started.
		if(SingletonComponent<DLC>.Instance.FilesDownloadedCount==SingletonComponent<DLC>.Instance.FilesToDownloadCount)
		{
			m_patchDownloaded = true;
			Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.DLCInit);
			Log(SingletonComponent<NBLocalization>.Instance.Get("common_loading_updatenotneeded"));
			StartCoroutine(InitializeManagers());
		}
	}

	private void OnDownloadUpdateFail()
	{
		UIPopupController.Instance.HideLoadingPopup(true);
		LogError("Failed Downloading. Try Again Later.");
		// During loading the user must confirm before the patch check restarts; before that it
		// restarts at once.
		if(m_bStartLoading)
		{
			UIPopupController.Instance.ShowOKPopupMSG("common_error", "common_prompt_patchfail_retry", PatchInfoDownload, null);
		}else{
			PatchInfoDownload();
		}
	}

	/// <summary>
	/// ProceedToGame is started from OnInventoryCreated once the inventory init succeeds.
	/// </summary>
	private void InitInventory()
	{
		NBProfiler.BeginTask("INITIALIZE_INVENTORY");
		// The inventory is built from the server's item list; OnInventoryCreated gets the result.
		SingletonComponent<InventoryManager>.Instance.InitManager(m_gameInit.inventoryItems, OnInventoryCreated);
	}

	private void OnInventoryCreated(bool _success, string _error)
	{
		if(_success)
		{
			Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.InventoryCreate);
			StartCoroutine(ProceedToGame());
		}else{
			Dbg.LogError("OnInventoryCreated failed", Dbg.NBLogType.SYSTEM_INIT);
			// The retry calls InitInventory, which begins the profiler task again; it is ended
			// below in either branch.
			UIPopupController.Instance.ShowServerGenericError(InitInventory);	
		}
		NBProfiler.EndTask("INITIALIZE_INVENTORY");
	}
	
	private IEnumerator InitializeManagers()
	{
		// Gate for the two callers: for example, if the patch finishes while the title screen is
		// still shown, m_bStartLoading is false and this exits; DoInitialize later calls it with
		// both flags true and setup runs.
		if(!m_patchDownloaded || !m_bStartLoading)
		{
			m_bValladorPlatformConnected = true;
			yield break;
		}
		// Patch stage resources are released before the managers are set up.
		SingletonComponent<DLC>.Instance.UnloadAll();
		NBProfiler.EndTask("PATCH_INFO_DOWNLOAD");
		NBProfiler.BeginTask("INITIALIZE_MANAGERS_1");

		SingletonComponent<NBLocalization>.Instance.SetCurrentLanguage(SingletonComponent<SaveData>.Instance.GameData.Language);
		Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.LocalizationInit);

		Log(SingletonComponent<NBLocalization>.Instance.Get("common_loading_systeminit"));

		SingletonComponent<ParameterManager>.Instance.InitManager();
		Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.ParameterManager);
		yield return null;

		SingletonComponent<PlayerDataManager>.Instance.InitManager();
		Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.PlayerDataManager);
		yield return null;
		Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.PetManager);
		yield return null;
		SingletonComponent<LeaderboardManager>.Instance.InitManager(m_gameInit.characterAccountDetails);
		Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.LeaderBoardManagerInit);
		yield return null;
		SingletonComponent<TutorialManager>.Instance.InitManager(null);
		Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.TutorialManager);
		yield return null;
	
		// A rerun, such as the retry from ItemVisualMgrCB, skips this block because the data below
		// is set to null after the first use.
		if(!m_dungeonManagerInitialized)
		{
			SingletonComponent<DungeonManager>.Instance.InitManager(m_gameInit.unlockedCitiesJson, m_gameInit.dungeonEvents);
			SingletonComponent<DungeonManager>.Instance.MainEventID = m_gameInit.mainEventID;
			
			m_gameInit.unlockedCitiesJson = null;
			m_gameInit.dungeonEvents = null;
			m_gameInit.mainEventID = null;
			m_dungeonManagerInitialized = true;
		}
		Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.DungeonManager);
		yield return null;
		// Both managers report through ItemVisualMgrCB; the next stage starts only after both have
		// succeeded.
		SingletonComponent<CharacterElementManager>.Instance.InitManager(new CharacterElementManager.CompletedCB(ItemVisualMgrCB));
		yield return null;
		SingletonComponent<ItemVisualManager>.Instance.InitManager(new ItemVisualManager.CompletedCB(ItemVisualMgrCB));
		yield return null;
	}

	private IEnumerator InitializeManagers2()
	{
		NBProfiler.EndTask("INITIALIZE_MANAGERS_1");
		NBProfiler.BeginTask("INITIALIZE_MANAGERS_2");

		SingletonComponent<ItemManager>.Instance.InitManager();
		Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.ItemManagerInit);
		yield return null;
		Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.LoadTitleSounds);
		yield return null;
		
		SingletonComponent<SoundManager>.Instance.LoadPlayList("PlayList_Global");
		SingletonComponent<SoundManager>.Instance.LoadPlayList("PlayList_Menu");
		Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.LoadPlaylist);
		
		yield return null;
		SingletonComponent<AchievementManager>.Instance.InitManager(AchievementMgrCb);
		SingletonComponent<PushManager>.Instance.InitManager(OnPushManagerResult);
		
		yield return null;
		
		// Loading tips are set up only when that manager exists, and the extra frame is only spent
		// then.
		if(SingletonComponent<LoadingTipsManager>.Instance!=null){
			SingletonComponent<LoadingTipsManager>.Instance.Init();
			yield return null;
		}
		// Moves on to data setup from the server reply and then inventory creation.
		GameInitAfterManagerInit();
		yield return null;
	}
	
	#region Callbacks
	
	private void AchievementMgrCb(bool p_success)
	{
		Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.AchievementManager);
	}
	
	private void ItemVisualMgrCB(bool p_succeed)
	{
		if(p_succeed)
		{
			Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.ItemVisualManager);
			m_itemMgrCounter ++;
			// For example the first successful callback makes the count 1 and the second makes it
			// 2, which starts InitializeManagers2.
			if(m_itemMgrCounter ==2)
			{
				StartCoroutine(InitializeManagers2());
			}
		}else{
			// On failure the retry goes back to the patch check, which can run InitializeManagers
			// again.
			UIPopupController.Instance.ShowServerGenericError(PatchInfoDownload);
		}
	}
	
	private void OnPushManagerResult(bool p_succeed)
	{
		Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.OnPushManager);
		Dbg.LogWarn("PushManager Register result: "+p_succeed, Dbg.NBLogType.COMMON_WARNING);
	}

	private void SoundMgrCb(bool p_success)
	{
		if(p_success)
		{
			Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.SoundManager);
			
		}else{
			LogError("SoundManager had problems initializing. Please check integrity of audio files. This should not happen!");
		}
	}
	
	private void GameInitAfterManagerInit()
	{
		NBProfiler.EndTask("INITIALIZE_MANAGERS_2");
		NBProfiler.BeginTask("INITIALIZE_MANAGERS_3");
		// Data initialized
		SingletonComponent<PlayerDataManager>.Instance.SetPlayerData(m_gameInit.characterAccountDetails);
		Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.InitPlayerData);
		SingletonComponent<StoreManager>.Instance.InitManager(m_gameInit.serverStoreItems);
		
		Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.StoreManager);
		SingletonComponent<GachaManager>.Instance.InitGachaEvents(m_gameInit.gachaEvents);
		
		
		Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.GachaManager);
		SingletonComponent<AchievementManager>.Instance.InitManager(m_gameInit.achievements);
		Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.AchievementDataInit);
		SingletonComponent<AnnouncementManager>.Instance.GetAnnoucementsFromServer(null);
		Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.AchievementDataInit);
		
		NBProfiler.EndTask("INITIALIZE_MANAGERS_3");
		// The inventory is the last step; its callback starts ProceedToGame.
		InitInventory();
	}
	
	private IEnumerator ProceedToGame()
	{
		SingletonComponent<TexturesManager>.Instance.Initialize();
		SingletonComponent<TexturesManager>.Instance.LoadAllMenuAtlas();
		
		Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.End);
		
		// force progress bar. must be after textureLoading.
		UIPopupController popup = UIPopupController.Instance;
		if(popup!=null)
		{
			// Waits frame by frame until the bar is full, so the loading popup is not hidden
			// before the bar has filled.
			while(popup.GetProgressBarValue()<1)
			{
				yield return null;
			}
			popup.HideLoadingPopup(true);
		}
		NBProfiler.EndTask("SYSTEM_INIT");
		if(SingletonComponent<TutorialManager>.Instance != null)
		{
			// Go to Tutorial if it hasn't been completed
			if(!SingletonComponent<TutorialManager>.Instance.IsCompleted(Tutorial.State.Combat1))
			{
				Dbg.Log(" Go To Tutorial ", Dbg.NBLogType.COMMON_LOG);
				GoToTutorial();
				Destroy(this.gameObject);
				yield break;
			}else{
				// After the third combat but before entering a name, the name input scene is
				// loaded instead.
				if(SingletonComponent<TutorialManager>.Instance.IsCompleted(Tutorial.State.Combat3) 
					&& !SingletonComponent<TutorialManager>.Instance.IsCompleted(Tutorial.State.AfterEnterName))
				{
					// Go to name screen
					SingletonComponent<GameManager>.Instance.LoadScene("NameInput", true, false);
					Destroy(this.gameObject);
					yield break;
				}else{
					// The daily bonus check runs only when the tutorial manager is disabled.
					if(!SingletonComponent<TutorialManager>.Instance.enabled)
					{
						CallDailyLoginBonus();
					}
				}
			}
		}
		
		// Load Main Menu after logo & title screen	
		SingletonComponent<StageManager>.Instance.CreatePlayerMainMenuTemplate(GoToMainMenu, null, true, true);
		
		if(SingletonComponent<NotifyManager>.Instance != null)
		{
			// register all local notifications
			SingletonComponent<NotifyManager>.Instance.ClearLocalNotification();
			SingletonComponent<NotifyManager>.Instance.RegisterAllLocalNotifications();
		}
	}
	
	private void GoToScreen(string p_screen)
	{
		if(SingletonComponent<GameManager>.Instance != null)
		{
			SingletonComponent<GameManager>.Instance.LoadScene(p_screen, true, false);
		}
		// The object is destroyed even when GameManager is missing and no scene loads.
		Destroy(this.gameObject);
	}
	
	private void GoToMainMenu()
	{
		GoToScreen("MainMenu");
	}
	
	private void OnPrepareBattlesSuccess2(Services.ServiceHandle p_handle)
	{
		bool bTutorial = false;
		// Battle setup counts as post-tutorial when the tutorial manager is missing or disabled,
		// or enabled with all combats done.
		if(SingletonComponent<TutorialManager>.Instance != null
			&& SingletonComponent<TutorialManager>.Instance.enabled )
		{
			if(SingletonComponent<TutorialManager>.Instance.IsCompleted(Tutorial.State.AllCombats))
			{
				bTutorial = true;
			}
		}else{
			bTutorial = true;
		}
		if(bTutorial)
		{
			SaveData.MsData tempData = SingletonComponent<SaveData>.Instance.GameData;
			// The event-entered flag is set and saved only once, and only after every tutorial
			// state is complete.
			if(!tempData.HasEnteredAnEvent)
			{
				// battle tutorial 
				if(SingletonComponent<TutorialManager>.Instance != null &&
				SingletonComponent<TutorialManager>.Instance.IsCompleted(Tutorial.State.All))
				{
					tempData.HasEnteredAnEvent = true;
					tempData.SaveAchievementData();
				}
			}
		}
		
		AnalyticsManager.FirstInstallEvents("tut_afterloading");
		// A new object with PreloadBattle takes over battle loading.
		GameObject preload=new GameObject();
		preload.AddComponent<PreloadBattle>();
	}
	
	private void OnPrepareBattlesFail2(Services.ServiceHandle p_handle, string p_error)
	{
		UIPopupController.Instance.HideLoadingPopup(true);
		Dbg.LogError(" Failed to start Battle : "+ServiceCallUtils.GetErrorMessage(p_handle), Dbg.NBLogType.COMMON_ERROR);
		if(p_handle==null)
		{
			UIPopupController.Instance.ShowServerGenericError(GoToTutorial);
		}else{
			if (p_handle.IsNoInternet())
			{
				UIPopupController.Instance.ShowNoNetMessage(GoToTutorial);
			}
			else
			{
				// Each case except not enough stamina offers GoToTutorial as the retry action.
				switch ((ServiceResponseCodes)p_handle.nReturnCode)
				{
				default:
					UIPopupController.Instance.ShowServerGenericError(GoToTutorial, p_handle.nReturnCode);
					break;
				// Not enough stamina shows an info popup with no retry and refreshes the main
				// menu's stamina if it exists.
				case ServiceResponseCodes.EXCEPTION_DUNGEON_NOT_ENOUGH_STAMINA:
					UIPopupController.Instance.ShowOKPopupMSG("common_info", "dungeon_prompt_not_enough_stamina", null, null);
					if(null != MainMenu.Instance)
					{
						// should refresh current stamina value
						MainMenu.Instance.RefreshStamina();
					}
					break;
				case ServiceResponseCodes.EXCEPTION_DUNGEON_NOT_ENOUGH_SHIELD:
					UIPopupController.Instance.ShowInsufficientShield(GoToTutorial);
					break;
				}
			}
		}
	}
	
	private void GoToTutorial()
	{
		// The tutorial manager is enabled before the dungeon event starts; its result goes to the
		// two PrepareBattles handlers.
		TutorialManager.Instance.enabled = true;
		SingletonComponent<DungeonManager>.Instance.StartDungeonEventOnline(OnPrepareBattlesSuccess2, OnPrepareBattlesFail2, 0, string.Empty, 1, false);
	}
	
	private void CallDailyLoginBonus()
	{
		// The daily promotion and bonus checks run only on the first call, while the counter is 0;
		// every call raises the counter.
		if(UIPopupController.LoginCounter==0)
		{
			SingletonComponent<DailyManager>.Instance.DailyPromotion();
			SingletonComponent<DailyManager>.Instance.CheckLocalTimeFlagToShowDailyBonus();
			if(	SingletonComponent<DailyManager>.Instance.NeedToShowDailyBonus)
			{
				SingletonComponent<DailyManager>.Instance.DailyBonus();
			}
		}
		UIPopupController.LoginCounter += 1;
	}
	
	#endregion
}
