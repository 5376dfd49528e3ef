/*
 * Holds the Android player on a startup screen until the main OBB expansion file is present, then
 * loads scene index 1. Start looks up the expansion folder and either loads the next scene at once
 * or starts DownloadOBBExpansion. That coroutine asks the downloader to fetch the OBB, waits for
 * it, reads it through WWW while showing progress, and then chains into LoadNextScene.
 */
using UnityEngine;
using System.Collections;

public class AndroidStartupScene : MonoBehaviour 
{
	private string m_expFilePath;
	
	public UILabel m_description;
	string[] m_descTexts = new string[]{
		"Downloading game data...\n(This may take several minutes)",
		"データをダウンロード中です。\n（作業には数分かかります。）",
		"奥戛正在努力加载游戏数据... \n (你上个厕所回来，大概就好了。)",
		"儲存空間不足，\n請清出儲存空間或啟用外部儲存設備。",
	};
	
	// Use this for initialization
	void Start () 
	{
		
		m_expFilePath = GooglePlayDownloader.GetExpansionFilePath();
		
		// A null folder ends startup here: no coroutine starts and no scene is loaded.
		if (m_expFilePath == null)
		{
			Debug.LogError("External storage is not available!");
			enabled = false;
			return;
		}
		
		string mainObbPath = GooglePlayDownloader.GetMainOBBPath(m_expFilePath);
		
		if ( mainObbPath == null ) {
			StartCoroutine (DownloadOBBExpansion());
		} else {
			StartCoroutine (LoadNextScene());
		}
		
		// Disabling the component stops its Update calls but not the coroutine started above, so
		// the download or scene load still runs.
		enabled = false;
	}
	
	IEnumerator DownloadOBBExpansion ()
	{
		string mainObbPath = null;
		
		Debug.Log("Fetching OBB file.");
		GooglePlayDownloader.FetchOBB();
		
		// The loop ends only when the main OBB path becomes non-null, checked once a second.
		do {
			mainObbPath = GooglePlayDownloader.GetMainOBBPath(m_expFilePath);
			yield return new WaitForSeconds(1);
		}  while ( mainObbPath == null );
		

		string uri = "file://" + mainObbPath;
		Debug.Log("Download finished. Initializing game data.");

		WWW www = WWW.LoadFromCacheOrDownload(uri, 0);

		while (!www.isDone) 
		{
			if(m_description != null)
			{
				// The cast truncates, so progress 0.457 shows as 45%.
				m_description.text = "Copying game data. Please wait.\nProgress: " + ((int)(www.progress * 100)) + "%";
			}

			yield return new WaitForSeconds(1);
		}

		// On error the coroutine ends without loading a scene, so the player stays on this screen.
		if (www.error != null)
		{
			Debug.LogError("Error downloading game data.");
		}
		else
		{
			StartCoroutine(LoadNextScene());
		}
	}
	
	IEnumerator LoadNextScene()
	{
		Camera uiCam = gameObject.GetComponentInChildren<Camera>();
		if(null != uiCam) uiCam.gameObject.active = false;
		
		// The child camera is switched off first, and the scene load waits for the end of the
		// current frame.
		yield return new WaitForEndOfFrame();
		Application.LoadLevel(1);
	}
}
