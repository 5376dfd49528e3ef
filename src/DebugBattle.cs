/*
 * Debug launcher that draws a "Start Battle" button. When pressed, it resets saved battle
 * progress, records the chosen monster prefab and test level on the MonsterFactory singleton, and
 * leaves the entry scene. A separate path runs when the game-initialization service call succeeds:
 * it stores the returned game settings, checks the patch file list with the DLC singleton, and
 * initializes managers when there is nothing to download. When destroyed, it reactivates a
 * ReturnToMonsterSelector that Awake found by name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DebugBattle : MonoBehaviour {

	[SerializeField] private MonsterSelector m_monsterSelector;
	[SerializeField] private EntryPointScene m_entryPointScene;
	[SerializeField] private TestEnvironment m_testEnv;
	private ReturnToMonsterSelector returner;

	private Models.GameInit m_gameInit;
	
	/// <summary>
	/// Replaces the 960x640 field defaults with the actual screen size, which OnGUI uses to place
	/// the button.
	/// </summary>
	void Awake () {
		screenWidth = Screen.width;
		screenHeight = Screen.height;
		GameObject retGo = GameObject.Find("ReturnToMonsterSelector");
		if(retGo != null)
			returner = retGo.GetComponent<ReturnToMonsterSelector>();
	}
	
	int screenWidth = 960;
	int screenHeight = 640;
	
	private void OnGameInitializationSuccess(Services.ServiceHandle p_handle)
	{
		Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.GameNetInit);
		// The cast throws if the service returns another type, and m_gameInit must be set here
		// before PatchInfoDownload runs, or that method only logs an error.
		m_gameInit = (Models.GameInit)p_handle.returnValue;
		GLOBAL.GAME_SETTINGS = m_gameInit.gameSettings;
		PatchInfoDownload();
	}
	
	private void OnGameInitializationFailed(Services.ServiceHandle p_handle, string p_error)
	{
	}
	
	private void PatchInfoDownload()
	{
		if(m_gameInit == null)
		{
			Dbg.LogError("The Game Initialization Sequence was not called.", Dbg.NBLogType.SYSTEM_INIT);
			return;
		}
		
		List<Models.PatchFileInfo> files = m_gameInit.patchInfo.files;
		if(files.Count == 0)
		{
			StartCoroutine(InitializeManagers());
			return;
		}
		
		// When CompareAndDownload returns true, managers are not initialized here, and the flow
		// continues only through the download callbacks.
		if(!SingletonComponent<DLC>.Instance.CompareAndDownload(files, OnDownloadUpdateSuccess, OnDownloadUpdateFail))
		{
			StartCoroutine(InitializeManagers());
			return;
		}
	}
	
	
	private void OnDownloadUpdateSuccess()
	{
	}
	
	private void OnDownloadUpdateFail()
	{
	}
	
	private IEnumerator InitializeManagers()
	{
		SingletonComponent<DLC>.Instance.UnloadAll();
		
		// Set current language used for localization
		SingletonComponent<NBLocalization>.Instance.SetCurrentLanguage(SingletonComponent<SaveData>.Instance.GameData.Language);

		// Initialize parameters
		SingletonComponent<ParameterManager>.Instance.InitManager();

		yield return null;
	}

	void OnGUI ()
	{
		// The button fills the bottom-right tenth of the screen in each direction; at 960x640 it
		// sits at x 864, y 576 with size 96x64.
		if(GUI.Button(new Rect(screenWidth - screenWidth * 0.1f, screenHeight - screenHeight * 0.1f, screenWidth * 0.1f, screenHeight * 0.1f), "Start Battle"))
		{
			if(m_monsterSelector != null)
			{
				// Don't want to see that!
				m_monsterSelector.gameObject.SetActiveRecursively(false);
				
				// Clear Hp
                PlayerPrefs.SetFloat("Ms:PlayerRetryHp", 0.0f);
				PlayerPrefs.SetFloat("Ms:ItemProgress", 0.0f);
				PlayerPrefs.SetString("Ms:Rankings", string.Empty);
				PlayerPrefs.SetString("Ms:BattleScores", string.Empty);

				SingletonComponent<TutorialManager>.Instance.enabled = false;
				SingletonComponent<TutorialManager>.Instance.currentState = Tutorial.State.None;
				
				SingletonComponent<ParameterManager>.Instance.InitManager();
				
				Singleton<MonsterFactory>.Instance.m_debugCurrentMonsterPrefabPath = m_monsterSelector.currentMonsterPrefabPath;
				
				string envName = "NatureLevel_Prefab_2";
				// Uses the first active level of the test environment, and falls back to the name
				// above when none is active or no environment is assigned.
				if(m_testEnv != null)
				{
					foreach(GameObject env in m_testEnv.m_levels)
					{
						if(env.active)
						{
							envName = env.name;
							break;
						}
					}
				}
				Debug.Log("Try to load env: " + envName);
				Singleton<MonsterFactory>.Instance.m_debugLevel = envName;
				
				Dbg.s_writeToLogFile = true;
				m_entryPointScene.Exit();
				// Disabling the behaviour stops OnGUI, so the button is no longer drawn or pressed
				// again.
				this.enabled = false;
			}
		}
    }
	
	void OnDestroy()
	{
		if(returner != null)
		{
			returner.enabled=true;
			returner.gameObject.SetActiveRecursively(true);
		}
	}

	// Use this for initialization
	void Start () {}
	// Update is called once per frame
	void Update () {}
}
