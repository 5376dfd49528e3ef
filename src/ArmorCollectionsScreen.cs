/*
 * The top-level armor collections screen, moving between a home panel, two list panels and a
 * detail panel in menuPanels, indexed by ScreenState. Panels call PushState and the back button
 * pops, and each change updates the main menu header. The selected armor set is kept here for the
 * detail panel to read.
 */
using UnityEngine;

//
// Script for ArmorCollectionsScreen
//
public class ArmorCollectionsScreen : NBUIMenuScreen
{
	/// <summary>
	/// These values double as indices into menuPanels, so the panel array has to follow this order.
	/// </summary>
	public enum ScreenState
	{
		HOME = 0,
		ARMOR_LIST_NORMAL = 1,
		ARMOR_LIST_SPECIAL = 2,
		ARMOR_DETAIL = 3,
	}

	private ScreenState m_currState = ScreenState.HOME;
	private ScreenState currState
	{
		get
		{
			return m_currState;
		}
		set
		{
			m_currState = value;
			// The shared back button is reactivated on every state change.
			if (null != m_backButton && !m_backButton.gameObject.active)
			{
				m_backButton.gameObject.SetActiveRecursively(true);
			}

			string headerKey = string.Empty;
			switch(m_currState)
			{
			case ScreenState.HOME:
				headerKey = "armorcollections_header_home";
				break;
			case ScreenState.ARMOR_LIST_NORMAL:
				headerKey = "armorcollections_header_list_normal";
				break;
			case ScreenState.ARMOR_LIST_SPECIAL:
				headerKey = "armorcollections_header_list_special";
				break;
			case ScreenState.ARMOR_DETAIL:
				// The detail state has no header key, so the header is hidden there.
				headerKey = string.Empty;
				break;
			default:
				break;
			}

			MainMenu mm = MainMenu.Instance;
			if (null != mm && headerKey != string.Empty)
			{
				mm.EnableHeader(true, headerKey);
			}
			else
			{
				mm.EnableHeader(false, string.Empty);
			}
		}
	}

	private ScreenState m_nextState = ScreenState.HOME;

	private bool m_init;
	
	private ArmorSet m_selectedArmorSet;
	public ArmorSet selectedArmorSet
	{
		get
		{
			return m_selectedArmorSet;
		}
		set
		{
			m_selectedArmorSet = value;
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
		m_init = false;
		Reset();
	}

	protected override void Init()
	{
		// OnDisable clears m_init, so each enable sets the screen up again from the home state.
		if (m_init)
		{
			return;
		}
		
		MainMenu mainMenu = MainMenu.Instance;
		if (null != mainMenu)
		{
			if (null == m_backButton)
			{
				m_backButton = MainMenu.Instance.m_sharedBackButton;
			}
			mainMenu.ShowTopAndBottomBar(false);
		}
		
		if (null != m_backButton)
		{
			UIButtonMessage msg = m_backButton.GetComponent<UIButtonMessage>();
			msg.target = this.gameObject;
			m_backButton.transform.localPosition = new Vector3(m_backButton.transform.localPosition.x, -49, m_backButton.transform.localPosition.z);
		}
	
		if (null != SingletonComponent<ItemManager>.Instance)
		{
			SingletonComponent<ItemManager>.Instance.CreateArmorCollection();
		}
	
		PushState(ScreenState.HOME);
		m_init = true;
	}

	protected override void Reset()
	{
		// Clearing the panel stack on disable lets the next enable start again from HOME.
		ClearStack();

		// reset cache manager
		SingletonComponent<StageManager>.Instance.NeedUpdatePlayerTemp = true;
		
		// save player prefs
		SingletonComponent<InventoryManager>.Instance.SaveNewCollectionItemsToPlayerPrefs();
	}
	
	public void PushState(ScreenState p_state)
	{
		int state = (int)p_state;
		if (state < 0 || state >= menuPanels.Length)
		{
			return;
		}

		// m_nextState is recorded only when the push succeeds; PushPanel then copies it into
		// currState, which updates the header.
		if (PushPanelWithTransitions(menuPanels[state], null))
		{
			m_nextState = p_state;
		}
	}

	private void PopState(bool showPrevious = true)
	{
		PopPanelWithTransitions(showPrevious, new Callback(OnPopPanelDone));
	}

	private void OnPopPanelDone()
	{
		// After a pop, the top panel's index is turned back into a state through the same index
		// mapping.
		ScreenState state = (ScreenState)GetCurrentPanelIndex();
		currState = state;
	}
	
	public override void PushPanel(NBUIMenuPanel p_panel)
	{
		base.PushPanel(p_panel);

		currState = m_nextState;
	}

	private void OnButtonClick(GameObject p_sender)
	{
		if (null != m_backButton && p_sender == m_backButton.gameObject)
		{
			OnBack();
		}
	}

	private void OnBack()
	{
		int panelIndex = GetCurrentPanelIndex();
		// Back from the home panel leaves for the town screen; from any other panel it pops one
		// level.
		if (panelIndex == 0)
		{
			MainMenu.Instance.ShowTownScreen();
		}
		else
		{
			PopState();
		}
		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_cancel", 0.5f);
	}
}
