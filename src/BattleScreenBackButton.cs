using UnityEngine;

public class BattleScreenBackButton : MonoBehaviour {
	private BattleScreenUI m_battleUI;
	private UIPopupController m_popupController;							// Used for popup handling

	bool m_quitPopupPrompted = false;
	float m_prevTimeScale = 1f;

	private void Awake () {
		m_battleUI = gameObject.GetComponent<BattleScreenUI>();
		m_popupController = UIPopupController.Instance;
	}

	// Update is called once per frame
	void Update () {
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// The battle UI gets the first chance to handle the key; a true result stops all
			// further handling.
			if (m_battleUI.OnBackButtonPressed()) {
				return;
			}

			SubtitlePopup subtext = FindObjectOfType(typeof(SubtitlePopup)) as SubtitlePopup;
			if (subtext != null && subtext.gameObject.active) {
				// Click yes on whatever choosing popup is there
				subtext.gameObject.SendMessage("OnRelease", SendMessageOptions.DontRequireReceiver);

			} else if (m_popupController != null)
			{
				var completeScreen = m_popupController.GetComponentsInChildren<BattleCompleteScreen>(true);
				// This assumes at least one BattleCompleteScreen exists under the popup
				// controller, including inactive ones.
				BattleCompleteScreen completeScreenInstance = completeScreen[0];

				// After the original exit popup is triggered (when in an in-battle view)
				if (m_quitPopupPrompted)
				{
					// Check if there are any currently playing transition animations (ie. transition popup)
					UITweener[] tweeners = m_popupController.gameObject.GetComponentsInChildren<UITweener>();
					bool anyPlaying = false;
					for (int i = 0; i < tweeners.Length; ++i)
					{
						anyPlaying |= tweeners[i].enabled;
					}

					// Do nothing if a transition is currently tweening
					if (!anyPlaying)
					{
						m_popupController.SendMessage("OnYes", SendMessageOptions.DontRequireReceiver);
					}

                    return;
				}


                // Don't propagate an event if a tutorial is in progress!
                bool isTutorialInProgress = SingletonComponent<TutorialManager>.Instance != null && 
                    SingletonComponent<TutorialManager>.Instance.IsAnyTutorialExisting();

				if (completeScreenInstance != null && completeScreenInstance.gameObject.active)
				{
					// Cofirm exit popup is showing
					if (completeScreenInstance.m_confirmExitPopupGO != null && completeScreenInstance.m_confirmExitPopupGO.active)
					{
						completeScreenInstance.SendMessage("OnYesBtnPressed", SendMessageOptions.DontRequireReceiver);
					}
					// After Battle Completed Popup
					else if (completeScreenInstance.m_leaveBtn != null && completeScreenInstance.m_leaveBtn.gameObject.active)
					{
						UIButton leaveBtn = completeScreenInstance.m_leaveBtn.GetComponent<UIButton>();
						UIButton continueBtn = completeScreenInstance.m_continueBtn.GetComponent<UIButton>();
						UISprite lockedSprite = leaveBtn.GetComponentInChildren<UISprite>();
						// Leaving counts as allowed only when the collider is enabled, the button
						// is not locked and its child sprite is showing.
						bool leaveBtnCollider = null != leaveBtn && null != leaveBtn.collider && leaveBtn.collider.enabled && !leaveBtn.isLocked && lockedSprite.enabled;
						bool continueBtnCollider = null != continueBtn && null != continueBtn.collider && continueBtn.collider.enabled;

						// Only when players can leave the dungeon.
						if( leaveBtnCollider )
						{
							completeScreenInstance.SendMessage("OnLeaveDungeonBtnClick", SendMessageOptions.DontRequireReceiver);
						}
						//To prevent player to complete battle before the player met the minimum threshold. (mostly for mini-bosses)
						else if( continueBtnCollider )
						{
							// Check if there are any currently playing transition animations (ie. transition popup)
							UITweener[] tweeners = m_popupController.gameObject.GetComponentsInChildren<UITweener>();
							bool anyPlaying = false;
							for (int i = 0; i < tweeners.Length; ++i)
							{
								anyPlaying |= tweeners[i].enabled;
							}
							
							// Do nothing if a transition is currently tweening
							if (!anyPlaying)
							{
								m_popupController.ShowExitConfirmationPopup(OnExitCanceled,OnExitConfirmed,null);
								m_quitPopupPrompted = true;
								// Time scale is forced to 1 so the popup can animate while battle
								// time might be paused.
								Time.timeScale = 1f;	// Need to override it, this is ONLY for BattleScreens						
							}
						}
					}
				}
				else if (m_popupController.currentPopup != null && !isTutorialInProgress)
				{
					// Normal
					m_popupController.SendMessage("OnDeviceBackButtonPressed", SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}



	private void OnExitConfirmed(){
		Dbg.Log("Exiting lah!", Dbg.NBLogType.COMMON_LOG);
		Application.Quit();
	}

	private void OnExitCanceled(){
		// Clearing the flag lets the next press open the prompt again instead of confirming it.
		m_quitPopupPrompted = false;
		Time.timeScale = 1f;
	}
}
