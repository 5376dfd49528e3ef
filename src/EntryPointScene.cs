/*
 * Startup entry point of the game. Awake initialises GLOBAL and refuses to run without a
 * SystemInitScene. Start then checks that every manager singleton is present before running
 * DoInitialize. DoInitialize loads the save data, marks a first run and records launch analytics.
 * One frame later Exit applies the device language, saves and hands off to the title screen, or
 * first to a device-unsupported popup whose OK leads to the title screen. The atlas helpers
 * repoint NGUI reference atlases to full or compressed atlases read from asset folders.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EntryPointScene : MonoBehaviour {
	
	public SystemInitScene m_systemInitScript;
	public int m_secsReminderPlay = 604800;

	/// <summary>
	/// Disabling in Awake keeps Unity from calling Start, so nothing further runs when no init
	/// script is assigned.
	/// </summary>
	void Awake() {
		GLOBAL.Init();
		
		if(null == m_systemInitScript) {
			Debug.LogError("No System Init script given. Cannot start the game.");
			enabled = false;
		}
	}
	
	// Use this for initialization
	void Start () { 
		NBProfiler.BeginTask("ENTRY_POINT_TO_MENU");
		
		// Cannot find manager -> reloading scenario
		// do nothing and wait for the call before destroy UI in gamemanager
		if(HaveAllManagers())
			StartCoroutine(DoInitialize());
	}
	
	/// <summary>
	/// Each Instance access runs FindObjectOfType when nothing is cached yet. The checks stop at
	/// the first missing manager, log which one it was and return false, so later managers are not
	/// checked on that call.
	/// </summary>
	bool HaveAllManagers()
	{
		NBProfiler.BeginTask("HAVE_ALL_MANAGERS");

		if(null == SingletonComponent<SaveData>.Instance) {
			Dbg.LogError("SaveData instance not ready.", Dbg.NBLogType.COMMON_ERROR);
			return false;
		}
		else if(null == SingletonComponent<NBLocalization>.Instance) {
			Dbg.LogError("NBLocalization not ready.", Dbg.NBLogType.COMMON_ERROR);
			return false;
		}
		else if(null == SingletonComponent<Services>.Instance) {
			Dbg.LogError("Services (Service Calls) instance not ready. Game Cannot start.", Dbg.NBLogType.COMMON_ERROR);
			return false;
		}
		else if(null == SingletonComponent<GameManager>.Instance) {
			Dbg.LogError("GameManager instance not ready. Game Cannot start.", Dbg.NBLogType.COMMON_ERROR);
			return false;
		}
		else if(null == SingletonComponent<ParameterManager>.Instance) {
			Dbg.LogError("ParameterManager instance not ready. Game Cannot start.", Dbg.NBLogType.COMMON_ERROR);
			return false;
		}
		else if(null == SingletonComponent<DLC>.Instance) {
			Dbg.LogError("DLC not ready. Game Cannot start.", Dbg.NBLogType.COMMON_ERROR);
			return false;
		}
		else if(null == SingletonComponent<SocialManager>.Instance) {
			Dbg.LogError("SocialManager not ready. Game Cannot start.", Dbg.NBLogType.COMMON_ERROR);
			return false;
		}
		else if(null == SingletonComponent<GachaManager>.Instance) {
			Dbg.LogError("GachaManager not ready. Game Cannot start.", Dbg.NBLogType.COMMON_ERROR);
			return false;
		}
		else if(null == SingletonComponent<DungeonManager>.Instance) {
			Dbg.LogError("DungeonManager instance not ready. Game Cannot start.", Dbg.NBLogType.COMMON_ERROR);
			return false;
		}
		else if(null == SingletonComponent<PlayerDataManager>.Instance) {
			Dbg.LogError("PlayerDataManager instance not ready. Game Cannot start.", Dbg.NBLogType.COMMON_ERROR);
			return false;
		}
		else if(null == SingletonComponent<ItemManager>.Instance) {
			Dbg.LogError("ItemManager instance not ready. Game Cannot start.", Dbg.NBLogType.COMMON_ERROR);
			return false;
		}
		else if(null == SingletonComponent<CameraConfiguration>.Instance) {
			Dbg.LogError("CameraConfiguration not ready. Game Cannot start.", Dbg.NBLogType.COMMON_ERROR);
			return false;
		}
		else if(null == SingletonComponent<StageManager>.Instance) {
			Dbg.LogError("StageManager not ready. Game Cannot start.", Dbg.NBLogType.COMMON_ERROR);
			return false;
		}
		else if(null == SingletonComponent<SubtitleManager>.Instance) {
			Dbg.LogError("SubtitleManager not ready. Game Cannot start.", Dbg.NBLogType.COMMON_ERROR);
			return false;
		}
		else if(null == SingletonComponent<SoundManager>.Instance) {
			Dbg.LogError("SoundManager instance not ready. Game Cannot start.", Dbg.NBLogType.COMMON_ERROR);
			return false;		
		}
		else if(null == SingletonComponent<StoreManager>.Instance) {
			Dbg.LogError("StoreManager instance not ready. Game Cannot start.", Dbg.NBLogType.COMMON_ERROR);
			return false;
		}
		else if(null == SingletonComponent<PushManager>.Instance) {
			Dbg.LogError("PushManager instance not ready. Game Cannot start.", Dbg.NBLogType.COMMON_ERROR);
			return false;
		}
		else if(null == SingletonComponent<AnalyticsManager>.Instance) {
			Dbg.LogError("AnalyticsManager instance not ready. Game Cannot start.", Dbg.NBLogType.COMMON_ERROR);
			return false;
		}
		else if(null == SingletonComponent<AchievementManager>.Instance) {
			Dbg.LogError("AchievementManager instance not ready. Game Cannot start.", Dbg.NBLogType.COMMON_ERROR);
			return false;
		}
		else if(null == SingletonComponent<NotifyManager>.Instance) {
			Dbg.LogError("NotifyManager instance not ready. Game Cannot start.", Dbg.NBLogType.COMMON_ERROR);
			return false;
		}
		
		// The profiler task is ended on this path only.
		NBProfiler.EndTask("HAVE_ALL_MANAGERS");
		
		return true;
	}
	
	public IEnumerator DoInitialize() {		
		SingletonComponent<SaveData>.Instance.LoadDataFromPlayerPrefs();
		
		// A save with an empty ValladorId counts as a first run, and the flag is stored back on
		// the same GameData.
		bool bFirstTimeToRun = (SingletonComponent<SaveData>.Instance.GameData.ValladorId == string.Empty);
		SingletonComponent<SaveData>.Instance.GameData.IsFirstTimeToRun = bFirstTimeToRun;
		AnalyticsManager.FirstInstallEvents("tut_nubeelogo");

        Apsalar.NBSendEvent("launch_app", false);
		
		// The launch time is stored as Unix epoch time and is written to PlayerPrefs later, by the
		// save in Exit.
		SingletonComponent<SaveData>.Instance.GameData.LastAppRun = TimeUtil.GetUnixEpochTime();
		
		// Waiting one frame means Exit runs on the frame after the save data is loaded.
		yield return null;
		
		Exit();
	}
	
	/// <summary>
	/// The stored language is read, but the device's preferred language is loaded and saved over it
	/// on every launch.
	/// </summary>
	void LoadLanguageSettings() {
		SingletonComponent<NBLocalization>.Instance.InitializeLocalization();
		
		string lastLanguage = SingletonComponent<SaveData>.Instance.GameData.Language;
		
        string preferred = NBUnity.GetPreferredLanguage();
        SingletonComponent<NBLocalization>.Instance.LoadPartialLanguage(preferred);
        SingletonComponent<SaveData>.Instance.GameData.Language = preferred;
        SingletonComponent<SaveData>.Instance.SaveDataToPlayerPrefs();
	}

	/// <summary>
	/// The data is saved again here, after LoadLanguageSettings has already saved, and the device
	/// check comes last because it leads to the title screen.
	/// </summary>
	public void Exit() {
		LoadLanguageSettings();
		SingletonComponent<SaveData>.Instance.SaveDataToPlayerPrefs();
		
		CheckDeviceCompatibility();
	}

	/// <summary>
	/// Does nothing on Android. On other platforms a Low quality setting picks the compressed atlas
	/// folder, and any other setting picks the full one. Each reference atlas under REF_ATLAS whose
	/// replacement has the same name as an atlas in the chosen folder is repointed to that atlas.
	/// For example, on Low a reference whose replacement is named "Main" switches to the "Main"
	/// atlas in Atlas_Compress.
	/// </summary>
	void ChangeUIAtlasReferenceByDeviceType()
	{
		if(Application.platform == RuntimePlatform.Android)
			return;

		string fullAtlasPath = "Assets/Resources/UI/Atlas";
		string compAtlasPath = "Assets/Resources/UI/Atlas_Compress";
		string uiAtlasRefPath = "Assets/Resources/UI/REF_ATLAS/";

		string loadingAtlasPath;
		
		if(GameManager.qualitySetting == GameManager.QualitySetting.Low) {
			loadingAtlasPath = compAtlasPath;
		} else {
			loadingAtlasPath = fullAtlasPath;
		}

		List<UIAtlas> uiAtlasRefs = CollectAll<UIAtlas>(uiAtlasRefPath);
		List<UIAtlas> realUiAtlasObj = CollectAll<UIAtlas>(loadingAtlasPath);

		Dictionary<string, UIAtlas> lutUiAtlasObj = new Dictionary<string, UIAtlas>();

		// Null atlases and atlases without a name are skipped, and for duplicate names the first
		// one found wins.
		foreach(UIAtlas uiAtlasObj in realUiAtlasObj)
		{
			if(uiAtlasObj == null)
				continue;
			
			if(uiAtlasObj.name == null)
				continue;

			if(lutUiAtlasObj.ContainsKey(uiAtlasObj.name))
				continue;
			
			lutUiAtlasObj.Add(uiAtlasObj.name, uiAtlasObj);
		}

		foreach(UIAtlas uiAtlasRef in uiAtlasRefs)
		{
			// References without a replacement, or whose replacement name is not in the lookup,
			// keep their current target.
			if(uiAtlasRef.replacement == null)
				continue;
			
			if(lutUiAtlasObj.ContainsKey(uiAtlasRef.replacement.name)) {
				uiAtlasRef.replacement = lutUiAtlasObj[uiAtlasRef.replacement.name];
			}
		}
	}

	/// <summary>
	/// Loads every file under path and its subfolders as T. Files that do not load as T are
	/// dropped, so the result holds only matching assets, in directory-walk order.
	/// </summary>
	public static List<T> CollectAll<T>(string path) where T : Object 
	{
		List<T> assets = new List<T>();

		List<string> filePathList = new List<string>();
		GetFilesInDirectory(path, "*.*", filePathList);

		foreach (string file in filePathList)
		{
			// These are substring tests on the whole path, so a folder whose name contains ".db"
			// also excludes every file inside it.
			if (file.Contains(".meta") 
			    || file.Contains(".svn")
			    || file.Contains(".db")) continue;
			
			T tmpAsset = (T) Resources.LoadAssetAtPath(file, typeof(T));
			
			//if it's null
			if(tmpAsset == null)
				continue;
			
			assets.Add(tmpAsset);
		}
		
		return assets;
	}
	
	/// <summary>
	/// Depth first: the files of this folder are added before the files of each subfolder, and the
	/// shared list is appended to by every level.
	/// </summary>
	private static void GetFilesInDirectory(string path, string pattern, List<string> fileNameCollection)
	{
		string[] fileNames = System.IO.Directory.GetFiles(path, pattern);
		
		foreach (string fileName in fileNames)
		{
			fileNameCollection.Add(fileName);
		}
		
		string[] subDirs = System.IO.Directory.GetDirectories(path);
		foreach (string subDir in subDirs)
		{
			string[] dirFileNames = System.IO.Directory.GetFiles(subDir, pattern);
			GetFilesInDirectory(subDir, pattern, fileNameCollection);
		}
	}
	
	void GoToTitleScreen()
	{
		m_systemInitScript.ShowTitleScreen();
	}
	
	/// <summary>
	/// When the device is unsupported but no popup controller exists, the warning is skipped and
	/// the title screen opens directly.
	/// </summary>
	void CheckDeviceCompatibility ()
	{
		if (!GameManager.IsDeviceSupported && UIPopupController.Instance != null) {
				UIPopupController.Instance.ShowOKPopupMSG("common_info", "device_not_supported", new PopupCallback(GoToTitleScreen), null);
				return;
		}
		
		GoToTitleScreen ();
	}
}
