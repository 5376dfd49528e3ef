/*
 * Routes the device back (Escape) key to whichever UI element should handle it, checking once per
 * frame in Update. Awake caches the popup controller, its camera's UICamera and the tutorial
 * manager, and IsBackButtonUsable uses them to decide whether the key is handled at all. Update
 * then walks a fixed priority chain of popups, panels and windows, and sends a message to the
 * first one that applies. When nothing claims the key, NeedToPromptQuitting may open the exit
 * confirmation, which pauses time and sets m_quitPrompt. Otherwise the main menu is returned to
 * its first screen.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class BackButtonMapping : MonoBehaviour
{
	public MainMenu m_mainMenuObject;
	public GameObject[] m_backButtons;
	public InventoryPanel  m_inventoryPanel;
	
	private UIPopupController	m_popupController;
	private UICamera			m_popupCamera;
	private TutorialManager		m_tutorialManager;
	
	/// <summary>
	/// Set when the exit confirmation opens and cleared only by OnExitCanceled. While it is set, a
	/// back press with a popup open sends OnYes instead of the normal back message.
	/// </summary>
	private bool				m_quitPrompt = false;
	/// <summary>
	/// When true, the key is handled even while IsBackButtonUsable is false, and
	/// NeedToPromptQuitting starts from true.
	/// </summary>
	public bool					alwaysShowExitConfirmation = false;
	
	void Awake()
	{
		m_tutorialManager = SingletonComponent<TutorialManager>.Instance;
		
		m_popupController = UIPopupController.Instance;
		if (null != m_popupController)
		{
			// m_popupCamera stays null without a popup controller, which makes IsBackButtonUsable
			// return false.
			Camera popupCamera = m_popupController.GetPopupCamera();
			m_popupCamera = popupCamera.GetComponent<UICamera>();
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		if ( IsBackButtonUsable() || alwaysShowExitConfirmation )
		{
			if ( Input.GetKeyDown(KeyCode.Escape) )
			{
				SubtitlePopup p = FindObjectOfType(typeof(SubtitlePopup)) as SubtitlePopup;
				GameObject backButton = GetActiveButton();
				// Computed once per key press, so every branch below sees the same tutorial state.
				bool tutorialExisting = null != m_tutorialManager && m_tutorialManager.enabled && m_tutorialManager.IsAnyTutorialExisting();
				
				// Find a active dialog we need to handle before normal menu action
				LevelUpWindow levelUpWindow = FindObjectOfType(typeof(LevelUpWindow)) as LevelUpWindow;
				DungeonCompletePanel dungeonCompletePanel = FindObjectOfType(typeof(DungeonCompletePanel)) as DungeonCompletePanel;
				AnnouncementPanel	announcementPanel = FindObjectOfType(typeof(AnnouncementPanel)) as AnnouncementPanel;
				
				GameObject inventoryGO = GameObject.FindWithTag("Inventory");
				
				// Only the first matching branch of this chain runs, so the order sets the
				// priority: an open popup comes before the tagged inventory, then the subtitle
				// popup, announcement, level-up window, dungeon-complete panel, inventory panel,
				// back button, exit prompt and finally the main menu.
				if ( null != m_popupController && null !=  m_popupController.currentPopup)
				{
					if ( m_quitPrompt)
					{
						m_popupController.SendMessage("OnYes", SendMessageOptions.DontRequireReceiver);						
					}
					else if (!tutorialExisting)
					{
				    	m_popupController.SendMessage("OnDeviceBackButtonPressed", SendMessageOptions.DontRequireReceiver);
					}
				}
				else if ( null != inventoryGO)
				{
					inventoryGO.SendMessage("OnClose", SendMessageOptions.DontRequireReceiver);
				}
				else if ( null != p && p.gameObject.active )
				{
				    p.gameObject.SendMessage("OnRelease", SendMessageOptions.DontRequireReceiver);
				}
				else if ( null != announcementPanel && announcementPanel.gameObject.active)
				{
					announcementPanel.gameObject.SendMessage("OnCloseButtonClick",SendMessageOptions.DontRequireReceiver);
				}
				else if ( null != levelUpWindow && levelUpWindow.gameObject.active)
				{
				    levelUpWindow.gameObject.SendMessage("ResumeAnimation", SendMessageOptions.DontRequireReceiver);
				}
				else if( null != dungeonCompletePanel && dungeonCompletePanel.gameObject.active)
				{
					dungeonCompletePanel.gameObject.SendMessage("TapToContinue",SendMessageOptions.DontRequireReceiver);
				}
				else if( !tutorialExisting && null != m_inventoryPanel && m_inventoryPanel.gameObject.active)
				{
					if( m_inventoryPanel.isReady)
					{
						// Presses the panel's cancel button, but only once the panel reports it is
						// ready.
						m_inventoryPanel.SendMessage("OnButtonClick", m_inventoryPanel.buttonCancel.gameObject, SendMessageOptions.DontRequireReceiver);
					}
				}
				else if ( null != backButton && !tutorialExisting)
				{
					backButton.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
				}
				else if ( NeedToPromptQuitting())
				{
					ShowExitConfirmationPopup();
				}
				else if ( null != m_mainMenuObject && m_mainMenuObject.currScreenIndex != 0 && m_mainMenuObject.IsHomeReady )
				{
					// Simulates a click on bottom bar button 0. This happens only when the menu is
					// not already on screen 0 and home is ready.
					m_mainMenuObject.SendMessage("OnButtonClick", m_mainMenuObject.bottomBar.m_buttons[0].gameObject, SendMessageOptions.DontRequireReceiver);
				}
			}	
		}
	}
	
	void ShowExitConfirmationPopup()
	{
		// Passing OnExitCanceled first and OnExitConfirmed second binds the cancel and confirm
		// callbacks. Time stays paused until cancel restores it; confirm quits instead.
		m_popupController.ShowExitConfirmationPopup( new PopupCallback(OnExitCanceled), new PopupCallback(OnExitConfirmed), null);
		m_quitPrompt = true;		
		// Pause the game
		Time.timeScale = 0;
	}
	
	void OnExitConfirmed()
	{
		Dbg.Log("Exiting lah!");
		Application.Quit();
	}
	
	void OnExitCanceled()
	{
		Time.timeScale = 1;
		m_quitPrompt = false;
	}
	
	/// <summary>
	/// Returns the first active entry in array order, or null when the array is null or no entry is
	/// active.
	/// </summary>
	GameObject GetActiveButton()
	{
		GameObject activeButton = null;
		if ( null != m_backButtons)
		{
			foreach (GameObject button in m_backButtons)
			{
				if (button.active)
				{
					activeButton = button;
					break;
				}
			}
		}
		
		return activeButton;
	}
	
	/// <summary>
	/// With no popup controller this returns alwaysShowExitConfirmation unchanged. Otherwise it
	/// also returns true while a tutorial exists or when the main menu is on screen 0.
	/// </summary>
	public bool NeedToPromptQuitting()
	{
		bool needToPromptQuitting = alwaysShowExitConfirmation;
		if (null != m_popupController)
		{
			// Tutorial cases handled first
			if (null != m_tutorialManager && m_tutorialManager.enabled && m_tutorialManager.IsAnyTutorialExisting())
			{
				needToPromptQuitting = true;
			}
			// Main menu bottom bar menu1 button finished displaying (ie user is at main menu)
			else if ( null != m_mainMenuObject && m_mainMenuObject.currScreenIndex == 0)
			{
				needToPromptQuitting = true;
			}
		}	
		return needToPromptQuitting;
	}
	
	/// <summary>
	/// False while the popup controller or main menu is loading, or when the popup camera is
	/// missing, disabled or has touch off. Without an enabled tutorial manager, an active
	/// UICamera.currentFilter also blocks the key.
	/// </summary>
	public bool IsBackButtonUsable()
	{
		bool isUsable = true;
		
		bool isInvalidState = ((null != m_popupController && m_popupController.isLoading) ||
								(null != m_mainMenuObject && m_mainMenuObject.IsLoadingNextScreen()));
		
		bool isCameraCapableTouchEvent = (null != m_popupCamera && m_popupCamera.enabled && m_popupCamera.useTouch);
		
		if ( isInvalidState || !isCameraCapableTouchEvent)
		{
			isUsable = false;
		}
		else
		{
			bool isTutorialExisting = (null != m_tutorialManager && m_tutorialManager.enabled);
			
			if ( !isTutorialExisting && null != UICamera.currentFilter )
			{
				isUsable = false;
			}
		}
		
		return isUsable;
	}
}
