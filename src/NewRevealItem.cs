/*
 * Runs the item-reveal scene. Enabling it swaps the main menu cameras for its own camera and shows
 * one chest plus the effect and ground objects; disabling it swaps back. SetChest must come before
 * enabling, since OnEnable reads that index and OnDisable resets it to 0. While shown, Update
 * hides the scene when the flash clip nears its end or a four-second timer runs out. It also hides
 * the scene on a tap once the combat tutorial is complete.
 */
using UnityEngine;
using System.Collections;

public class NewRevealItem : MonoBehaviour {
	[SerializeField] private Camera m_newItemCamera;
	[SerializeField] private GameObject m_chestRootBone;
	[SerializeField] private GameObject[] m_chests;
	[SerializeField] private NewEggRevealItemController m_eggController;
	[SerializeField] private GameObject m_effectObj;
	[SerializeField] private GameObject m_groundObj;
	private int m_chestNeedToActive = 0;
	private Animation m_animtion;
	private bool m_isShowing = false;
	/// <summary>
	/// Seconds left before Update forces the reveal closed even if the flash clip has not finished.
	/// It is reset to 4 on enable and in ResetParams.
	/// </summary>
	private float dirtyTimer = 4f;

	void OnEnable() {
		m_isShowing = true;
		dirtyTimer = 4f;
		if(MainMenu.Instance != null){
			MainMenu.Instance.EnableMainMenuCameras(false);
		}
		
		if(m_newItemCamera != null) {
			m_newItemCamera.gameObject.SetActiveRecursively(true);
		}
		else {
			Dbg.LogWarn ("Unable to find m_newItemCamera", Dbg.NBLogType.COMMON_WARNING);
		}

		for (int i = 0; i < m_chests.Length; ++i)
		{
			if(i==m_chestNeedToActive)
			{
				m_chests[i].gameObject.SetActiveRecursively(true);
			}
			else
			{
				m_chests[i].gameObject.SetActiveRecursively(false);
				Dbg.Log("[Info] set chest : "+ i + " to deactive", Dbg.NBLogType.COMMON_LOG);
			}
		}

		m_effectObj.SetActiveRecursively(true);
		m_groundObj.SetActiveRecursively(true);

		Dbg.Log ("The NewRevealItem game object enabled", Dbg.NBLogType.COMMON_LOG);

	}

	void OnDisable() {
		m_chestNeedToActive = 0;
		m_isShowing = false;
		
		if(MainMenu.Instance != null){
			MainMenu.Instance.EnableMainMenuCameras(true);
		}
		
		Dbg.Log ("The NewRevealItem game object disable", Dbg.NBLogType.COMMON_LOG);
	}

	void Start() {
		m_animtion = GetComponent<Animation>();
		if(m_animtion == null){
			Dbg.LogWarn("NewRevealItem cannot get animtion, it might unable to control the animation!!", Dbg.NBLogType.COMMON_WARNING);
		}
	}

	void Update() {
		if(m_animtion.isPlaying){
			if(m_animtion["Anim_ItemRevealFlash"].normalizedTime > 0.99 || dirtyTimer <= 0f){
				m_animtion.Stop("Anim_ItemRevealFlash");
				Dbg.LogWarn("Anim stuck!, try to deactive", Dbg.NBLogType.COMMON_WARNING);
				StartCoroutine(DelayDeactive());
			}
		}

		// Until the AllCombats tutorial stage is complete, taps do not skip. Afterwards, a held
		// mouse button or an ended first touch hides the reveal at once.
		if(SingletonComponent<TutorialManager>.Instance.enabled && !SingletonComponent<TutorialManager>.Instance.IsCompleted(Tutorial.State.AllCombats)) {
		}
		else if(Input.GetMouseButton(0) || (Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Ended) ) {
			Dbg.Log ("User taps the screen to skip", Dbg.NBLogType.COMMON_LOG);
			
			m_chestNeedToActive = 0;
			m_isShowing = false;
			
			m_newItemCamera.gameObject.SetActiveRecursively(false);
			gameObject.SetActiveRecursively(false);
		}

		dirtyTimer -= Time.deltaTime;
	}
	
	/// <summary>
	/// Waits 0.6 s before clearing state and another 0.4 s before hiding the camera and this
	/// object, so the reveal closes about one second after the trigger.
	/// </summary>
	IEnumerator DelayDeactive()
	{
		Dbg.LogWarn("DelayDeactive", Dbg.NBLogType.COMMON_WARNING);
		yield return new WaitForSeconds (0.6f);
		ResetParams();
		yield return new WaitForSeconds (0.4f);
		m_newItemCamera.gameObject.SetActiveRecursively(false);
		gameObject.SetActiveRecursively(false);

	}
	
	public void ResetParams()
	{
		m_chestNeedToActive = 0;
		m_isShowing = false;
		dirtyTimer = 4f;

	}
	
	public void SetChest(int index = 0)
	{
		m_chestNeedToActive = index;
		// Also deactivates the egg controller along with its eggs.
		m_eggController.gameObject.SetActiveRecursively(false);
	}

	public void EnableRareEgg(bool p_enable)
	{
		m_eggController.EnableRareEgg(p_enable);
	}

	public void EnableEggs(bool p_enable)
	{
		m_eggController.EnableEggs(p_enable);
	}

	public bool IsShowing() { return m_isShowing; }

	public void EnableAllChests(bool p_enable)
	{
		foreach (var go in m_chests)
		{
			go.SetActiveRecursively(p_enable);
		}

		m_chestRootBone.SetActiveRecursively(p_enable);
	}
}
