/*
 * Hosts the announcement panel inside the main menu and takes over the shared back button while it
 * is shown. Each enable pushes the ANNOUNCEMENT panel; once the push succeeds, the state setter
 * activates the back button and points its message at OnButtonClick, which clears that link, hides
 * the button and returns to the home page.
 */
using UnityEngine;

public class AnnouncementMenuScreen : NBUIMenuScreen
{
	private enum ScreenState
	{
		ANNOUNCEMENT,
	}

	private ScreenState		m_currState;
	
	/// <summary>
	/// Setting ANNOUNCEMENT redirects the shared back button to this object, so any other screen
	/// that used it loses it until it sets it again.
	/// </summary>
	private ScreenState currState
	{
		get
		{
			return m_currState;
		}
		set
		{
			m_currState = value;
			if( ScreenState.ANNOUNCEMENT == m_currState )
			{
				if( MainMenu.Instance.m_sharedBackButton != null )
				{
					MainMenu.Instance.m_sharedBackButton.gameObject.SetActiveRecursively( true );
					UIButtonMessage btnMsg = MainMenu.Instance.m_sharedBackButton.GetComponent<UIButtonMessage>();
					if( btnMsg != null )
					{
						btnMsg.target = gameObject;
						btnMsg.functionName = "OnButtonClick";
					}
				}
			}
		}
	}
	
	public override void OnEnable()
	{
		base.OnEnable();
		Init();
	}
	
	public override void OnDisable()
	{
		base.OnDisable();
	}
	
	protected override void Init()
	{
		PushState( ScreenState.ANNOUNCEMENT );
	}
	
	// Use this for initialization
	public override void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	void PushState( ScreenState nextState )
	{
		// The enum value doubles as the index into menuPanels; ANNOUNCEMENT is 0, so menuPanels
		// must hold at least one panel or nothing is pushed.
		int index = (int)nextState;
		if( index < 0 || index >= menuPanels.Length )
			return;
		
		// State only changes when the push succeeds, so a failed transition leaves the back button
		// as it was.
		if( PushPanelWithTransitions( menuPanels[index], null ) )
		{
			currState = nextState;
		}
	}
	
	public void OnButtonClick()
	{
		if( MainMenu.Instance.m_sharedBackButton )
		{
			UIButtonMessage btnMsg = MainMenu.Instance.m_sharedBackButton.GetComponent<UIButtonMessage>();
			btnMsg.target = null;
			
			MainMenu.Instance.m_sharedBackButton.gameObject.SetActiveRecursively( false );
		}
		
		MainMenu.Instance.ShowHomePage();
		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_cancel", 0.5f);
	}
}
