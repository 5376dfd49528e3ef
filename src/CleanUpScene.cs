/*
 * Runs a one-frame memory cleanup between scenes. It brackets the work with OnCleanUpBegin and
 * OnCleanUpEnd messages sent to the "Game" object and with a loading popup. DoCleanUp lets DLC
 * clean up, unloads unused assets and forces a garbage collection, then waits one frame before
 * finishing.
 */
using UnityEngine;
using System.Collections;

public class CleanUpScene : MonoBehaviour {

	GameObject		m_motherGo;

	public void Start() {
		
		m_motherGo = GameObject.Find("Game");
		// DontRequireReceiver keeps SendMessage from logging an error when no component on "Game"
		// handles the message.
		m_motherGo.SendMessage ("OnCleanUpBegin", SendMessageOptions.DontRequireReceiver);
		
		if (UIPopupController.Instance != null) 
		{
			UIPopupController.Instance.ShowLoadingPopup (SingletonComponent<NBLocalization>.Instance.Get ("common_loading_cleaning_header"), SingletonComponent<NBLocalization>.Instance.Get ("common_loading_please_wait"), true);
		}


		StartCoroutine(DoCleanUp());
	}
	
	IEnumerator DoCleanUp() {
		
		//Clean all download resources
		if(SingletonComponent<DLC>.Instance != null)
		{
			SingletonComponent<DLC>.Instance.CheckForCleanUp();
		}
		
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		// Waiting for pending finalizers after Collect lets objects freed by finalizers be
		// released before the end message goes out.
		System.GC.WaitForPendingFinalizers();
		
		Dbg.Log(" Perform Cleanup ", Dbg.NBLogType.COMMON_LOG);
			
		// The end notification and the hiding of the popup come one frame after the collection.
		yield return null;
		OnFinishCleanup();
		
		yield break;
	}
	
	void OnFinishCleanup() {
		
		if (UIPopupController.Instance != null) {
			UIPopupController.Instance.HideLoadingPopup (true);
		}
		
		m_motherGo.SendMessage ("OnCleanUpEnd", SendMessageOptions.DontRequireReceiver);
	}
}
