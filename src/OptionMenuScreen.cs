/*
 * Options screen that opens its HOME panel, or a state requested through MainMenu, on every
 * enable, and handles the screen's button clicks for sound, external links, the settings popup and
 * promo codes. Init shows the default 3D background, borrows MainMenu's shared back button when
 * none is assigned, and then pushes a state. PushState records the state only when the panel
 * transition starts. The PushPanel override then copies that state into currState, whose setter
 * toggles the back button and refreshes the header.
 */
using UnityEngine;

public class OptionMenuScreen : NBUIMenuScreen
{
	public enum ScreenState
	{
		HOME,	
	}	
	
	private ScreenState m_currState;
	private ScreenState m_nextState;
	
	private ScreenState currState
	{
		get
		{
			return m_currState;
		}
		
		set
		{
			// The back button is toggled only when the state really changes, but the header is
			// refreshed on every assignment.
			if(m_currState != value)
			{
				m_currState = value;
				if(ScreenState.HOME == m_currState)
				{
					backButton.SetActiveRecursively(false);
				}
				else
				{
					backButton.SetActiveRecursively(true);
				}
			}
			string headerName = string.Empty;
			switch(m_currState)
			{
			case ScreenState.HOME:
				headerName = "options_header";
				break;
			default:
				headerName = "options_header";
				break;
			}
			
			if(null != MainMenu.Instance)
			{
				MainMenu.Instance.EnableHeader(true, headerName);
			}
		}
	}
	
	public UILabel m_valladorIdButton;
	
	/// <summary>
	/// Shows the label with the Services id. When the label or the Services singleton is missing,
	/// the label stays as it was set in the scene.
	/// </summary>
	public override void Start()
	{
        // Vallador ID label is shown only when both the label and the Services singleton exist.
        if (m_valladorIdButton == null)
        {
            return;
        }
        else
        {            
            if(SingletonComponent<Services>.Instance == null)
            {
                return;
            }
			m_valladorIdButton.gameObject.SetActiveRecursively(true);
            m_valladorIdButton.text = "Vallador ID: " + SingletonComponent<Services>.Instance.ValladorId;
        }
	}
	
	public override void Home()
	{
		if(menuPanels[(int)OptionMenuScreen.ScreenState.HOME] != null)
		{
			menuPanels[(int)OptionMenuScreen.ScreenState.HOME].show = true;
		}
		if(backButton != null)
		{
			backButton.SetActiveRecursively(false);
		}
	}
	
	public override void OnEnable()
	{
		base.OnEnable();
		Init();
	}
	
	protected override void Init()
	{
		if(MenuBackground3D.Instance != null)
		{
			MenuBackground3D.Instance.ShowDefaultBackGround();
		}
		
 		if(MainMenu.Instance != null && null == backButton && null != MainMenu.Instance.m_sharedBackButton)
		{
			backButton = MainMenu.Instance.m_sharedBackButton.gameObject;	
			m_backButton = MainMenu.Instance.m_sharedBackButton;
		}
		
		// A one-shot jump request is consumed here and reset to HOME, so the next enable opens the
		// home panel.
		if(MainMenu.Instance.OptionMenuScreenJumpToState != OptionMenuScreen.ScreenState.HOME)
		{
			PushState(MainMenu.Instance.OptionMenuScreenJumpToState);
			MainMenu.Instance.OptionMenuScreenJumpToState = OptionMenuScreen.ScreenState.HOME;
			if(backButton)
			{
				backButton.SetActiveRecursively(false);
			}
		}
		else
		{
			PushState(OptionMenuScreen.ScreenState.HOME);
       	}
	}
	
	private void PushState(OptionMenuScreen.ScreenState nextState)
	{
		int stateValue = (int) nextState;
        // Guards the enum-to-panel index: a state that has no matching entry in menuPanels is
        // ignored.
        if (stateValue < 0 || stateValue >= menuPanels.Length)
		{
			return;
		}
		
		if (PushPanelWithTransitions(menuPanels[stateValue]))
		{
			m_nextState = nextState;
		}	
	}
	
	public override void PushPanel(NBUIMenuPanel newPanel)
	{		
		base.PushPanel(newPanel);
		// currState takes whatever state PushState last recorded in m_nextState.
		currState = m_nextState;
	}
	
	private void PopState(bool showPrevious = true)
	{
		// Set the previous one to show when transition end
		PopPanelWithTransitions(showPrevious);
		
		// Set the state to previous one if it is back button pressed
		ScreenState tmpState = (ScreenState)GetCurrentPanelIndex();
		currState = tmpState;
	}
	
	private void OnAchievementButtonClick()
	{		
		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_secondary_ui_tap", 0.5f);
		Dbg.Log( "[Info] OnAchievementButtonClick", Dbg.NBLogType.COMMON_LOG );
	}
	
	private void OnFacebookButtonClick()
	{		
		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_secondary_ui_tap", 0.5f);
		SingletonComponent<SaveData>.Instance.GameData.FbLikedUs = true;
		Application.OpenURL("https://social.example/pages/game-page");
		Dbg.Log( "[Info] OnFacebookButtonClick", Dbg.NBLogType.COMMON_LOG );
	}
	
	private void OnSettingsButtonClick()
	{		
		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_secondary_ui_tap", 0.5f);
		// The settings popup reports back through OnOkBtnPressed and OnCancelBtnPressed.
		UIPopupController.Instance.ShowBattlePausePopup("options_header", OnOkBtnPressed, OnCancelBtnPressed, null, false, BattlePausePopup.PauseTab.SETTINGS, BattlePausePopup.Mode.OPTION_MENU);
		Dbg.Log( "[Info] OnSettingsButtonClick", Dbg.NBLogType.COMMON_LOG );
	}

	private void OnCreditsButtonClick()
	{		
		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_secondary_ui_tap", 0.5f);
		// Sets the rate-us flag in save data before opening the store link.
		SingletonComponent<SaveData>.Instance.GameData.AppStoreRateUs = true;
		Application.OpenURL(GLOBAL.APP_STORE_LINK);
		Dbg.Log( "[Info] OnCreditsButtonClick", Dbg.NBLogType.COMMON_LOG );
	}
	
	private void OnPromoCodeButtonClick()
	{
		//Open Promo Code panel
		if(null != MainMenu.Instance)
		{
			SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_secondary_ui_tap", 0.5f);
			MainMenu.Instance.ShowPromoCodePopup();
		}
	}

	private void OnOkBtnPressed()
	{
		// Volumes are saved only when both are above zero, so a zeroed slider keeps the last
		// audible levels stored. The mute flag is always saved, as 1 or 0.
		if(SingletonComponent<SoundManager>.Instance.MusicVolume <= 0.0f || SingletonComponent<SoundManager>.Instance.SfxVolume <= 0.0f)
		{ // If mute is on, PlayerPrefs dosen't change
		}
		else
		{
			PlayerPrefs.SetFloat("MS:MusicVolume", SingletonComponent<SoundManager>.Instance.MusicVolume);
			PlayerPrefs.SetFloat("MS:SfxVolume", SingletonComponent<SoundManager>.Instance.SfxVolume);
		}
		PlayerPrefs.SetInt("MS:IsMute", SingletonComponent<SoundManager>.Instance.IsMute ? 1 : 0);

	}

	private void OnCancelBtnPressed()
	{		
	}
}
