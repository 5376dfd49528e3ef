/*
 * Runs the leaderboard menu as a small state machine over three panels: home, rank list and one
 * player's details. Each state's enum value is also its index into menuPanels. PushState starts a
 * panel transition and records the wanted state, and PushPanel then applies it. The currState
 * setter then shows or hides MainMenu's shared back button, rewires its click handler and sets the
 * header. On enable the screen registers itself with LeaderboardManager, borrows the shared back
 * button and opens the rank panel.
 */
using UnityEngine;

public class LeaderboardMenuScreen : NBUIMenuScreen
{
    /// <summary>
    /// HOME, RANK and VIEW_PLAYER_DETAIL are 0, 1 and 2 and are cast straight to menuPanels
    /// indices, so their order must match the panel array.
    /// </summary>
    private enum ScreenState
    {
        HOME = 0,
        RANK,
        VIEW_PLAYER_DETAIL
    };

    private ScreenState m_currState = ScreenState.HOME;
    /// <summary>
    /// State requested by the last successful PushState; PushPanel copies it into currState.
    /// </summary>
    private ScreenState m_nextState = ScreenState.HOME;

    // Identify current displayed leaderboard type, True if global, False if social
    private bool m_isGlobal = true;

    /// <summary>
    /// The setter does nothing when the value is unchanged. RANK points the shared back button at
    /// OnButtonClick, which leaves the leaderboard. VIEW_PLAYER_DETAIL points it at
    /// OnBackBtnClickToLeaderboard, which returns to the list.
    /// </summary>
    private ScreenState currState
    {
        get
        {
            return m_currState;
        }
        set
        {
            if (m_currState != value)
            {
                m_currState = value;
                string headerType = string.Empty;
                switch (m_currState)
                {
                    case ScreenState.HOME:
                        {
                            backButton.SetActiveRecursively(false);
                        }
                        break;

                    case ScreenState.RANK:
                        {
                            backButton.SetActiveRecursively(true);

                            headerType = "leaderboard_header";
                            if (MainMenu.Instance.m_sharedBackButton)
                            {
                                UIButtonMessage btnMsg = MainMenu.Instance.m_sharedBackButton.GetComponent<UIButtonMessage>();
                                if (btnMsg != null)
                                {
                                    btnMsg.target = this.gameObject;
                                    btnMsg.functionName = "OnButtonClick";
                                }
                            }
                        }
                        break;

                    case ScreenState.VIEW_PLAYER_DETAIL:
                        {
                            backButton.SetActiveRecursively(true);

                            headerType = "slayer_profile_header";
                            if (MainMenu.Instance.m_sharedBackButton)
                            {
                                UIButtonMessage btnMsg = MainMenu.Instance.m_sharedBackButton.GetComponent<UIButtonMessage>();
                                if (btnMsg != null)
                                {
                                    btnMsg.target = this.gameObject;
                                    btnMsg.functionName = "OnBackBtnClickToLeaderboard";
                                }
                            }
                        }
                        break;
                }
                // HOME sets no header type, so entering it leaves the current header as it is.
                if (!string.IsNullOrEmpty(headerType))
                {
                    MainMenu.Instance.EnableHeader(true, headerType);
                }
            }
        }
    }

    /// <summary>
    /// Registration comes first so LeaderboardManager can reach this screen. Init then takes the
    /// shared back button and pushes RANK, and only after that is the button moved to y -49, which
    /// OnDisable undoes.
    /// </summary>
    public override void OnEnable()
    {
        // Set this ref from UI menu, so that leaderboard manager knows which it should update
        SingletonComponent<LeaderboardManager>.Instance.m_LeaderboardMenuScreenRef = this;
        base.OnEnable();
        // Set back button ref to the instance in menu
        // (upon opening menus, the back buttons are null referenced in the NBUIMenuScreen.cs, 
        // because OnEnable() is called before Start(), when there's ref, the instance hasn't been created yet)
        Init();
        // Move the back button up for leaderboard
        backButton.transform.localPosition = new Vector3(backButton.transform.localPosition.x, -49, backButton.transform.localPosition.z);
        Dbg.Log("Showing leaderboard, move the back button up, pos: " + backButton.transform.localPosition);
    }

    /// <summary>
    /// Clears any pending transition and re-enables input, so a screen closed mid-transition does
    /// not stay locked, then returns the shared back button to y -101.
    /// </summary>
    public override void OnDisable()
    {
        _currentPanelInTransition = null;
        inputEnabled = true;
        if (backButton)
        {
            Vector3 backBtnPos = backButton.transform.localPosition;
            backBtnPos.y = -101;
            // Move the back button down to original position when going to other menus
            backButton.transform.localPosition = backBtnPos;

            Dbg.LogEx("Disabling leaderboard, move the back button down to original pos: {0}",
                Dbg.NBLogType.COMMON_LOG, backButton.transform.localPosition.ToString());
        }
    }

    public override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// The back button references are copied from MainMenu only while backButton is still unset;
    /// the rank panel is pushed on every call.
    /// </summary>
    protected override void Init()
    {
        if (MainMenu.Instance != null && backButton == null && MainMenu.Instance.m_sharedBackButton != null)
        {
            backButton = MainMenu.Instance.m_sharedBackButton.gameObject;
            m_backButton = MainMenu.Instance.m_sharedBackButton;
        }
        PushState(ScreenState.RANK);
    }

    /// <summary>
    /// Out-of-range indices are ignored, and m_nextState changes only when PushPanelWithTransitions
    /// reports success.
    /// </summary>
    private void PushState(ScreenState nextState)
    {
        int toPanelIndex = (int)(nextState);
        if (toPanelIndex < 0 || toPanelIndex >= menuPanels.Length) return;

        _currentPanelInTransition = null;
        if (PushPanelWithTransitions(menuPanels[toPanelIndex], null))
        {
            m_nextState = nextState;
        }
    }

    public override void PushPanel(NBUIMenuPanel newPanel)
    {
        base.PushPanel(newPanel);
        currState = m_nextState;
    }

    /// <summary>
    /// After the pop, the state is derived from the index of the panel now on top.
    /// </summary>
    private void PopState(bool showPrevious = true)
    {
        PopPanelWithTransitions(showPrevious, null, null);
        ScreenState currentState = (ScreenState)GetCurrentPanelIndex();
        currState = currentState;
    }

    public void ShowMainPanel()
    {
        PushState(ScreenState.HOME);
    }

    /// <summary>
    /// m_isGlobal is kept so OnButtonClick can later replay the same global or social request. The
    /// back button's message target is then set to the rank panel object, replacing the one the
    /// setter chose.
    /// </summary>
    public void ShowRankPanel(bool p_isGlobal)
    {
        m_isGlobal = p_isGlobal;
        PushState(ScreenState.RANK);
        if (menuPanels[(int)(ScreenState.RANK)] != null)
        {
            LeaderboardRankPanel rankPanel = menuPanels[(int)(ScreenState.RANK)].GetComponent<LeaderboardRankPanel>();
            if (rankPanel != null)
            {
                rankPanel.SetRemainTimeText(SingletonComponent<LeaderboardManager>.Instance.GetRemainingTime());
                rankPanel.SetShowGlobal(p_isGlobal);
                UIButtonMessage backBtnMsg = backButton.GetComponent<UIButtonMessage>();
                backBtnMsg.target = menuPanels[(int)(ScreenState.RANK)].gameObject;
                backButton.gameObject.SetActiveRecursively(true);
            }
        }
    }

    public void ShowRankPlayerDetails(PlayerData data, int p_rank)
    {
        if (data == null)
        {
            return;
        }

        Dbg.Log("[Info] Show player details : " + data.Name);

        PushState(ScreenState.VIEW_PLAYER_DETAIL);
        CharacterInfoPanel characterPanel = (menuPanels[(int)(ScreenState.VIEW_PLAYER_DETAIL)] as CharacterInfoPanel);
        characterPanel.SetData(data);
    }

    public void OnBackBtnClickToLeaderboard()
    {
        UIPopupController.Instance.ShowLoadingPopupNetWait(true);
        if (MainMenu.Instance != null)
        {
            MainMenu.Instance.EnableHeader(true, "leaderboard_header");
            MainMenu.Instance.MoveHeaderToTop(false);
        }

        SingletonComponent<LeaderboardManager>.Instance.GetGlobalLeaderboard(0);
    }

    /// <summary>
    /// A click from the back button leaves the leaderboard: it detaches and hides the shared
    /// button, then shows MainMenu's home page. Any other sender re-runs the home panel's global or
    /// social button, as m_isGlobal selects.
    /// </summary>
    public void OnButtonClick(GameObject p_btnGo)
    {
        if (p_btnGo == backButton)
        {
            SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_cancel", 0.5f);

            MainMenu.Instance.ShowTopAndBottomBar(true);
            if (MainMenu.Instance.m_sharedBackButton)
            {
                UIButtonMessage backBtnMsg = MainMenu.Instance.m_sharedBackButton.GetComponent<UIButtonMessage>();
                backBtnMsg.target = null;
                MainMenu.Instance.m_sharedBackButton.gameObject.SetActiveRecursively(false);
            }
            MainMenu.Instance.ShowHomePage();
        }
        else
        {
            LeaderboardMainPanel panelRef = menuPanels[(int)ScreenState.HOME].GetComponent<LeaderboardMainPanel>();
            if (panelRef != null)
            {
                if (m_isGlobal)
                {
                    panelRef.OnGlobalBtnClick();
                }
                else
                {
                    panelRef.OnSocialBtnClick();
                }
            }
        }
    }
}
