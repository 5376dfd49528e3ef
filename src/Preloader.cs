/*
 * Startup check that confirms each required singleton manager exists before loading the next
 * scene. Awake runs GLOBAL.Init, then Start launches a coroutine that tests eleven singletons one
 * at a time, waiting a frame between checks. Each missing manager is logged and does not stop the
 * sequence, so one run reports every failure. The scene named in m_nextScene loads only when all
 * checks pass.
 */
using UnityEngine;
using System.Collections;

public class Preloader : MonoBehaviour
{	
	#region Members
	public bool m_usePatchServer = true;
	public string m_nextScene = string.Empty;
	
	private enum LoadStates
	{
		InitManagers,
		Patching,
		Finished,
		Error
	}
	#endregion

	private void Awake ()
	{
		GLOBAL.Init();
	}

	private void Start ()
	{
		StartCoroutine(InitializeManagers());
	}

	#region Preloader
	private IEnumerator InitializeManagers ()
	{
		// Stays true only if every check below finds its instance, and any single miss blocks the
		// scene load.
		bool pass = true;
		if(SingletonComponent<Services>.Instance == null)
		{
			Debug.LogError("Services (Service Calls) instance not ready.");
			pass = false;
		}
		// These one-frame waits spread the eleven checks over ten frames.
		yield return null;

		if(SingletonComponent<GameManager>.Instance == null)
		{
			Debug.LogError("GameManager instance not ready.");
			pass = false;
		}
		yield return null;

		if(SingletonComponent<ParameterManager>.Instance == null)
		{
			Debug.LogError("ParameterManager instance not ready.");
			pass = false;
		}
		yield return null;

		if(SingletonComponent<SaveData>.Instance == null)
		{
			Debug.LogError("SaveData instance not ready.");
			pass = false;
		}
		yield return null;

		if(SingletonComponent<SoundManager>.Instance == null)
		{
			Debug.LogError("SoundManager instance not ready.");
			pass = false;
		}
		yield return null;

		if(SingletonComponent<DungeonManager>.Instance == null)
		{
			Debug.LogError("DungeonManager instance not ready.");
			pass = false;
		}
		yield return null;
		
		if(SingletonComponent<PlayerDataManager>.Instance == null)
		{
			Debug.LogError("PlayerDataManager instance not ready.");
			pass = false;
		}
		yield return null;
		
		if(SingletonComponent<ItemManager>.Instance == null)
		{
			Debug.LogError("ItemManager instance not ready.");
			pass = false;
		}
		yield return null;
		
		if(SingletonComponent<StageManager>.Instance == null)
		{
			Debug.LogError("StageManager not ready.");
			pass = false;
		}
		yield return null;
		
		if(SingletonComponent<SubtitleManager>.Instance == null)
		{
			Debug.LogError("SubtitleManager not ready.");
			pass = false;
		}
		yield return null;

		if(SingletonComponent<DLC>.Instance == null)
		{
			Debug.LogError("DownloadController not ready.");
			pass = false;
		}

		if(!pass)
		{
			Debug.LogError("Initialization process not Completed!.");
		}
		else
		{
			Debug.Log("Loading new scene ->>>>>>>>");
			// The GameManager instance is known to exist here, because its check would have set
			// pass to false otherwise.
			SingletonComponent<GameManager>.Instance.LoadScene(m_nextScene, true, false);
		}
	}
	#endregion
}
