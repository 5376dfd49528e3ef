/*
 * Menu screen with two states, HOME (0) and ACHIEVEMENT, whose enum values index menuPanels. Each
 * enable adopts the main menu's shared back button if none is set, then pushes HOME. A push
 * records the target state, and the PushPanel override applies it: the back button is hidden at
 * HOME and shown otherwise.
 */
using UnityEngine;

public class AchievementMenuScreen : NBUIMenuScreen
{
	private enum ScreenState { HOME = 0, ACHIEVEMENT }
	[SerializeField] UILabel m_achievedCounter;
	
	private ScreenState m_currState;
	private ScreenState currState
	{
		get { return m_currState; }
		set
		{
			// Toggles the back button only on an actual change, so setting the same state twice
			// does nothing.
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
		}
	}

	private ScreenState m_nextState;

	public override void Start() 
	{
    }

    public override void Home()
    {
		// When the screen is already at HOME, the base Home call is skipped.
		if(ScreenState.HOME == m_currState)
		{
			return;
		}
		
        base.Home();
    }
	
	public override void OnEnable()
	{
		base.OnEnable();
		Init();
		if(null != backButton)
		{
			backButton.gameObject.SetActiveRecursively(false);
		}
	}

	protected override void Init()
	{
		if(null != MainMenu.Instance && null == backButton && MainMenu.Instance.m_sharedBackButton != null)
		{
			backButton = MainMenu.Instance.m_sharedBackButton.gameObject;
			m_backButton = MainMenu.Instance.m_sharedBackButton;
		}
		PushState(ScreenState.HOME);
	}
	
	private void PushState(ScreenState nextState)
    {
        int newStateIndex = (int)nextState;
        // A state whose index has no panel is ignored.
        if (newStateIndex < 0 || newStateIndex >= menuPanels.Length)
        {
            return;
        }

        bool success = PushPanelWithTransitions(menuPanels[newStateIndex]);
        if (success)
        {
			m_nextState = nextState;
        }
    }
	
    //////////////////////////////////////
    // OVERRIDE FUNCTIONS
    //////////////////////////////////////

    public override void PushPanel(NBUIMenuPanel newPanel)
    {
        base.PushPanel(newPanel);
		currState = m_nextState;
    }

    private void PopState(bool showPrevious = true)
    {
		PopPanelWithTransitions(showPrevious);
		// After a pop, the index of the remaining top panel is read back as the state.
		ScreenState prevState = (ScreenState)GetCurrentPanelIndex();
		currState = prevState;
    }

    /// <summary>
    /// The red dot shows completed minus claimed achievements; 5 completed and 3 claimed gives "2".
    /// </summary>
    public override void UpdateRedIconNum()
    {
		// Update red dot numbers
		MainMenu.Instance.UpdateHintCounter(m_achievedCounter, (SingletonComponent<AchievementManager>.Instance.NumOfCompleted() - SingletonComponent<AchievementManager>.Instance.NumOfClaimed()).ToString());
    }
	
	// The following functions are called within prefab GUI, don't delete it
	private void OnAchievementButtonClick()
	{
		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_secondary_ui_tap", 0.5f);
		Dbg.Log("[Info] OnAchievementButtonClick", Dbg.NBLogType.COMMON_LOG);
	}
	
}
