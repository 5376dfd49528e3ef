/*
 * Runs the dungeon menu as a stack of panels whose menuPanels slots line up with ScreenState
 * values, so a state number doubles as a panel index. Messages from panels for area, dungeon,
 * event and friend cells and for the back button push or pop states. Each state change goes
 * through the currState setter, which updates MainMenu's header, top and bottom bars and the back
 * button's height. Init picks the first state from tutorial progress and
 * MainMenu.DungeonMenuScreenJumpToState. When dungeon entry is refused, the screen broadcasts
 * dungeon_select_cancel.
 */
using UnityEngine;

public class DungeonMenuScreen : NBUIMenuScreen
{
	/// <summary>
	/// Values are menuPanels indexes. HOME and AREA_SELECT share 0, so panel 0 reads back as HOME.
	/// The two PET_EVENT states have no case in the setter's switch, so they get an empty header
	/// key.
	/// </summary>
	public enum ScreenState
	{
		HOME=0,
		AREA_SELECT = 0,
        DUNGEON_SELECT = 1,
        FRIEND_SELECT = 2,
        EVENT_SELECT = 3,
        PET_EVENT_AREA_SELECT = 4,
        PET_EVENT_SELECT = 5,
        FRIEND_DETAILS = 6,
        SET_DEMO_PANEL = 7
    }

    private ScreenState _currState;
    /// <summary>
    /// Holds the state that PushState records after a push with transitions is accepted; the
    /// PushPanel override copies it into currState.
    /// </summary>
    private ScreenState _nextState;
    private ScreenState currState
    {
        get
        {
            return _currState;
        }
        // Applies a state to the shared UI: it reactivates the back button and picks a header key.
        // The top bars and the back button's Y position default to shown and -101 unless the state
        // overrides them.
        set
        {
            // Unity's overloaded equality reports a destroyed component as null, so a call
            // arriving after destruction changes nothing.
            if (this == null)
            {
                return;
            }

            _currState = value;

            TutorialManager tutMgr = SingletonComponent<TutorialManager>.Instance;
            // The tutorial header is used only for EVENT_SELECT, and only while a TutorialManager
            // exists and is enabled.
            bool tutorial = tutMgr != null && tutMgr.enabled && _currState == ScreenState.EVENT_SELECT;


            if (backButton) backButton.SetActiveRecursively(true);

            string headerText = "";
            bool topButtonsVisible = true;
            float backButtonY = -101f;

            switch (_currState)
            {
                case ScreenState.HOME:
                    {
                        headerText = "cityselect_header";
                    }
                    break;
                case ScreenState.DUNGEON_SELECT:
                    {
                        headerText = "dungeon_select_header";
                    }
                    break;
                case ScreenState.FRIEND_SELECT:
                    {
                        headerText = "friendselect_header";
                    }
                    break;
                case ScreenState.EVENT_SELECT:
                    {
                        if (tutorial)
                        {
                            headerText = "dungeon_events_tutorial_header";
                        }
                        else
                        {
                            headerText = "dungeon_events_header";
                        }
                    }
                    break;
                case ScreenState.FRIEND_DETAILS:
                    {
                        headerText = "slayer_profile_header";
                        // Friend details hide the top and bottom bars and raise the back button
                        // from -101 to -46.
                        topButtonsVisible = false;
                        backButtonY = -46f;
                    }
                    break;
                case ScreenState.SET_DEMO_PANEL:
                    break;
            }

            if (MainMenu.Instance != null)
            {
                MainMenu.Instance.EnableHeader(true, headerText);
                MainMenu.Instance.ShowTopAndBottomBar(topButtonsVisible);
                MainMenu.Instance.MoveHeaderToTop(topButtonsVisible);
            }

            if (null != backButton)
            {
                backButton.transform.SetLocalY(backButtonY);
            }
        }
    }

    [SerializeField]
    GameObject m_particleEffects;

    [SerializeField]
    GameObject m_localBackground;

    public override void OnEnable()
	{
		base.OnEnable();
		Init();
	}
	
	public override void OnDisable()
	{
		base.OnDisable();

		if (MainMenu.Instance != null)
        { 
            // Clearing the jump state here means a request to open on another panel lasts for one
            // activation only.
            MainMenu.Instance.DungeonMenuScreenJumpToState = ScreenState.HOME; 
        }
		
		// While a scene is loading, the panel stack and the background are left as they are.
		if (SingletonComponent<GameManager>.Instance.IsLoadingScene())
		    return;

		Reset();
	}
	
	public override void Start()
	{
		base.Start();
	}
	
	public override void Home()
	{
		if (currState == ScreenState.HOME)
		{
			return;
		}
		base.Home();
	}
	
	protected override void Reset()
	{
		ClearStack();
		if (MenuBackground3D.Instance)
			MenuBackground3D.Instance.HideBackground();
	}
	
	protected override void Init()
	{
        // When this screen has no back button of its own, it borrows MainMenu's shared one and
        // sets both the GameObject and the component fields.
        if (MainMenu.Instance != null && backButton == null && MainMenu.Instance.m_sharedBackButton != null)
        {
            backButton = MainMenu.Instance.m_sharedBackButton.gameObject;
            m_backButton = MainMenu.Instance.m_sharedBackButton;
        }

        if (backButton)
        {
            // Redirects the button's UIButtonMessage to this screen's GameObject, so the shared
            // button reports to whichever screen ran Init last.
            UIButtonMessage bm = backButton.GetComponent<UIButtonMessage>();
            bm.target = gameObject;
        }

        // An unfinished combat tutorial overrides any jump request and opens straight on the event
        // list.
        if (SingletonComponent<TutorialManager>.Instance.enabled && !SingletonComponent<TutorialManager>.Instance.IsCompleted(Tutorial.State.AllCombats))
		{
			PushState(ScreenState.EVENT_SELECT);
		}
		else if (MainMenu.Instance.DungeonMenuScreenJumpToState == ScreenState.EVENT_SELECT)
		{
			PushState(ScreenState.EVENT_SELECT);
            // The request is consumed here so the next activation opens normally.
            MainMenu.Instance.DungeonMenuScreenJumpToState = ScreenState.HOME;

            if (backButton)
                backButton.SetActiveRecursively(false);
		}

        else if (MainMenu.Instance.DungeonMenuScreenJumpToState == ScreenState.DUNGEON_SELECT)
        {
            // HOME sits beneath DUNGEON_SELECT so that popping from the dungeon list lands on the
            // area list. This request is not cleared here; OnDisable clears it.
            this.PushStateNoTransitions(ScreenState.HOME);
            this.PushStateNoTransitions(ScreenState.DUNGEON_SELECT);
        }

		else
		{
			PushState(ScreenState.HOME);
		}
	}

	/// <summary>
	/// States without a panel are ignored; for example, with eight panels every state up to
	/// SET_DEMO_PANEL (7) is accepted. _nextState changes only when the push is accepted.
	/// </summary>
	public void PushState(ScreenState nextState)
	{
		int index = (int)nextState;
		if (index < 0 || index >= menuPanels.Length)
			return;
		if (PushPanelWithTransitions(menuPanels[index]))
		{
			_nextState = nextState;
		}
	}

	public void PushStateNoTransitions(ScreenState nextState)
	{
		int index = (int)nextState;
		if (index < 0 || index >= menuPanels.Length)
			return;
		PushPanel(menuPanels[index]);
		// PushPanel has just applied _nextState, which this path never updates, so the requested
		// state is set again here to make it the one that sticks.
		currState = nextState;
	}
	
	/// <summary>
	/// Every push through this override refreshes the header and bars from _nextState rather than
	/// from the panel being pushed.
	/// </summary>
	public override void PushPanel(NBUIMenuPanel newPanel)
	{
		base.PushPanel(newPanel);
		currState = _nextState;
	}

	void PopState(bool showPrevious = true)
	{
		// SetCurrState is passed as the callback so that the state is derived again from whichever
		// panel ends up on top.
		PopPanelWithTransitions(showPrevious, SetCurrState);
        
    }
    void SetCurrState()
    {
        // The cast relies on the panel order matching ScreenState.
        ScreenState currpanelIndex = (ScreenState)GetCurrentPanelIndex();
        currState = currpanelIndex;
    }
    /// <summary>
    /// The event list and the area list leave to MainMenu's home page. The set demo panel is
    /// replaced by the dungeon list. Any other panel is popped.
    /// </summary>
    public void OnBack()
    {
        Dbg.Log("--- OnBack ---", Dbg.NBLogType.COMMON_LOG);
        if (this.GetCurrentPanelIndex() == (int)ScreenState.EVENT_SELECT)
        {
            MainMenu.Instance.ShowHomePage();
            return;
        }
    
        if (this.GetCurrentPanelIndex() == (int)ScreenState.SET_DEMO_PANEL)
        {
            PopState(true);
            PushState(ScreenState.DUNGEON_SELECT);
            return;
        }

        if (GetCurrentPanelIndex() == (int)ScreenState.HOME)
        {
            MainMenu.Instance.ShowHomePage();
            return;
        }
        
        PopState(true);
    }

    private void OnButtonClick(GameObject source)
    {
        if (source == backButton)
        {
            OnBack();
            SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_cancel",0.5f);
        }
    }

    void OnDungeonAreaCellEvent(DungeonAreaCell cell)
    {
        if (SingletonComponent<DungeonManager>.Instance)	
        { SingletonComponent<DungeonManager>.Instance.CurrentCity = cell.data.city; }
        // The city is stored before the push because DungeonSelectPanel builds its cells from
        // DungeonManager.CurrentCity.
        PushState(ScreenState.DUNGEON_SELECT);
    }

    void OnViewSetDemoEvent(SetInformation p_setInfo)
    {
        SingletonComponent<DungeonManager>.Instance.m_demoSetInfo = p_setInfo;
        PushState(ScreenState.SET_DEMO_PANEL);
	}

	/// <summary>
	/// The dungeon and the battle type are recorded before any check, so they stay set even when
	/// entry is refused.
	/// </summary>
	void OnDungeonCellEvent(DungeonCell cell)
	{
		if (SingletonComponent<DungeonManager>.Instance)
        {
            SingletonComponent<DungeonManager>.Instance.CurrentDungeon = cell.data.dungeon;
            SingletonComponent<DungeonManager>.Instance.BattleType = Battle.Type.Dungeon;
        }

		if (SingletonComponent<PlayerDataManager>.Instance == null || UIPopupController.Instance == null || SingletonComponent<StoreManager>.Instance == null)
            return;

        PlayerData playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        // A cost above maximum stamina can never be met, so it gets an info popup instead of the
        // shop. For example, max 50 with cost 60 lands here, while max 80, current 40 and cost 60
        // falls to the shop below.
        if (playerData.m_userData.maxStamina < cell.data.dungeon.stamina)
        {
            UIPopupController.Instance.ShowOKPopupMSG("common_info", "dungeon_prompt_not_enough_max_stamina");
            // dungeon_select_cancel releases DungeonSelectPanel's click latch so that another cell
            // can be chosen.
            Messenger.Invoke("dungeon_select_cancel");
            return;
        }

        if (playerData.m_userData.stamina < cell.data.dungeon.stamina)
		{
            SingletonComponent<StoreManager>.Instance.ShowInsufficientStaminaShop();
			Messenger.Invoke("dungeon_select_cancel");
            return;
		}

        // On failure IsWeaponGood has already shown its popup; FRIEND_SELECT is then reached
        // through OnDungeonContinue.
        if (!IsWeaponGood())
        {
            return;
        }
        PushState(ScreenState.FRIEND_SELECT);
    }

    /// <summary>
    /// Weighs the equipped weapon against CurrentDungeon. When the weapon falls short, it offers
    /// fusion, treasure or continuing through the weapon check popup.
    /// </summary>
    bool IsWeaponGood()
    {
        bool goodsword = true;

        PlayerData p_data = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        Equipment.Data weapon = p_data.GetEquipmentData(Equipment.Part.Weapon);
        DungeonDbStruct dungeon = SingletonComponent<DungeonManager>.Instance.CurrentDungeon;

        Dbg.Log("[weaponcheck]start", Dbg.NBLogType.COMMON_LOG);
        Dbg.Log("[weaponcheck]dungeon element:" + dungeon.element.ToString(), Dbg.NBLogType.COMMON_LOG);
        Dbg.Log("[weaponcheck]monsterlevel:" + dungeon.min.ToString(), Dbg.NBLogType.COMMON_LOG);
        Dbg.Log("[weaponcheck]weapon element:" + weapon.element.ToString(), Dbg.NBLogType.COMMON_LOG);
        Dbg.Log("[weaponcheck]weapon level:" + weapon.itemDetails.Level, Dbg.NBLogType.COMMON_LOG);
        Dbg.Log("[weaponcheck]end", Dbg.NBLogType.COMMON_LOG);

        Element.Type weaponElement = weapon.element;
        Element.Type monsterElement = dungeon.element;

        // The weapon is rejected when its element is what GetWeakElement returns for the dungeon
        // element. When the dungeon element is likewise what GetWeakElement returns for the
        // weapon, the two cancel out.
        if (Element.GetWeakElement(monsterElement) == weaponElement)
        {
            goodsword = false;

            if (Element.GetWeakElement(weaponElement) == monsterElement)
            {
                goodsword = true;
            }
        }

        // This level test runs whatever the element result; for example, dungeon.min 20 against
        // BaseLevel 15 rejects the weapon even when the elements agree.
        if (dungeon.min > weapon.itemDetails.BaseLevel)
        {
            goodsword = false;
        }

        if (!goodsword)
        {
            UIPopupController.Instance.ShowWeaponCheck(weapon, dungeon, OnDungeonEnhanceItemFirst, OnDungeonGachaFirst, OnDungeonContinue);
            Messenger.Invoke("dungeon_select_cancel");
        }

        return goodsword;
    }

    void OnDungeonEnhanceItemFirst()
    {
        // The jump state is set before loading so that the character screen opens on its fusion
        // panel.
        MainMenu.Instance.CharacterMenuScreenJumpToState = CharacterMenuScreen.ScreenState.FUSION;
        MainMenu.Instance.StartLoadNextScreenWithFadeout(MainMenu.Menu.Character, null);
        Dbg.Log("[weaponcheck]goto enhance", Dbg.NBLogType.COMMON_LOG);
    }

    void OnDungeonGachaFirst()
    {
        MainMenu.Instance.StartLoadNextScreenWithFadeout(MainMenu.Menu.Treasure, null);
        Dbg.Log("[weaponcheck]goto gacha", Dbg.NBLogType.COMMON_LOG);
    }

    void OnDungeonContinue()
    {
        PushState(ScreenState.FRIEND_SELECT);
    }

	/// <summary>
	/// Both branches record the event and the DungeonEvent battle type. Ids containing TUTORIAL go
	/// straight to friend selection, while others wait on the difficulty popup.
	/// </summary>
	void OnEventCellEvent(EventCell cell)
	{
		if (SingletonComponent<DungeonManager>.Instance != null)
		{
			if (cell.data.id.Contains("TUTORIAL"))
			{
				Dbg.Log("It's tutorial, no need to show the difficulty selection UI");
				SingletonComponent<DungeonManager>.Instance.CurrentDungeonEvent = cell.data;

				SingletonComponent<DungeonManager>.Instance.BattleType = Battle.Type.DungeonEvent;
                PushState(ScreenState.FRIEND_SELECT);
            }
			else
			{
	            SingletonComponent<DungeonManager>.Instance.CurrentDungeonEvent = cell.data;
	            SingletonComponent<DungeonManager>.Instance.BattleType = Battle.Type.DungeonEvent;

	            if (UIPopupController.Instance != null)
	            {
                    UIPopupController.Instance.ShowEventDifficultySelection();
                }

	            //Hack clicked boolean since it can't be reset sometimes.
	            if (MainMenu.Instance.currScreen.currentPanel is EventSelectPanel)
	            {
		            EventSelectPanel panel = MainMenu.Instance.currScreen.currentPanel as EventSelectPanel;
		            if (panel != null)
		            {
			            panel.ResetClicked();
		            }
	            }
			}
		}
	}

    void OnPetEventCellEvent(PetEventCellEvent evt)
    {
        Dbg.LogWarn("PetEvent Cell Clicked", Dbg.NBLogType.COMMON_WARNING);
    }

	void OnEventButtonClick()
	{
		if (GetCurrentPanelIndex() == (int)ScreenState.DUNGEON_SELECT)
		{
			PushState(ScreenState.EVENT_SELECT);
		}
		else
		{
			PushState(ScreenState.EVENT_SELECT);
		}
	}
    void OnPetEventButtonClick()
    {
    }

    public void GotoDungeonEventSelectionPanel()
    {
        PushState(ScreenState.EVENT_SELECT);
    }

    void OnFriendDetailsClick(PlayerData _friendData)
    {
        if (_friendData == null)
        {
            return;
        }
        Dbg.Log("Show Friend Details : " + _friendData.Name);
        PushState(ScreenState.FRIEND_DETAILS);

        // The panel is filled right after the push. When the current panel is null or of another
        // type, the FRIEND_DETAILS slot of menuPanels is used directly.
        CharacterInfoPanel cip = null;
        if (currentPanel == null)
        {
            Dbg.LogWarn("The current panel is null, try to get the number 8 panel");
            //set status to CharacterInfoPanel
            cip = menuPanels[(int)ScreenState.FRIEND_DETAILS] as CharacterInfoPanel;
        }
        else
        {
            cip = currentPanel as CharacterInfoPanel;

            if (cip == null)
            {
                Dbg.LogWarn("The current panel is not CharacterInfoPanel, try to get the number 8 panel");
                //set status to CharacterInfoPanel
                cip = menuPanels[(int)ScreenState.FRIEND_DETAILS] as CharacterInfoPanel;
            }
        }

        if (cip == null)
        {
            Dbg.LogError("fatal error unable to find CharacterInfoPanel");
            return;
        }

        cip.SetData(_friendData);
    }

    /// <summary>
    /// Either object may be unassigned, in which case it is skipped.
    /// </summary>
    public void EnableBackground(bool enable)
    {
        if (m_particleEffects)
        {
            m_particleEffects.SetActiveRecursively(enable);
        }

        if (m_localBackground)
        {
            m_localBackground.SetActiveRecursively(enable);
        }
    }

    public void EnableBackBtnCollider(bool p_enable)
    {
        // Leaves the button's active state unchanged and toggles only whether its collider
        // receives clicks.
        backButton.collider.enabled = p_enable;
    }
}
