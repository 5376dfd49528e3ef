/*
 * Guides the player through the menu steps that lead into the second combat: opening the hunt
 * panel, picking an event, picking a friend and entering the dungeon. Menu events arrive through
 * Messenger listeners that OnEnable adds and OnDisable removes. Each handler offers a trigger
 * string to TryAdvance and, when the step advances, records a first-install analytics event. The
 * Show... methods take an Action, point a hand at the target widget, show the action's text as an
 * instruction and use the TutorialButtonFilter added in Start to let only that widget be pressed.
 * DoAction clears that filter before every action, and a failed dungeon entry rolls back to the
 * friend step saved by ShowFingerOnFriend.
 */
using UnityEngine;

public class SecondCombatPreTutorial : Tutorial
{
    /// <summary>
    /// Added in Start, so it is null before then; the Show methods check it before using it, and if
    /// it is null they leave input unfiltered.
    /// </summary>
    private TutorialButtonFilter m_buttonFilter = null;
    /// <summary>
    /// Set by ShowFingerOnFriend and replayed by OnTryEnterDungeonFail; it stays null until the
    /// friend step has been shown at least once.
    /// </summary>
    private Action m_showFriendAction = null;

    protected override void OnEnable()
    {
        base.OnEnable();
        // Each AddListener here must pair with a RemoveListener in OnDisable that uses the same
        // message name and handler, or a disabled tutorial keeps reacting to menu events.
        Messenger<NBUIMenuPanel>.AddListener("mainmenu_show_panel", OnShowPanel);
        Messenger<EventCell>.AddListener("dungeon_select_event", OnSelectEvent);
        Messenger.AddListener("select_allies", OnFriendsListReady);
        Messenger<FriendCell>.AddListener("dungeon_select_friend", OnFriendSelected);
        Messenger.AddListener("dungeon_enter", OnEnterDungeon);
        Messenger.AddListener("dungeon_tutorial_try_enter", OnTryEnterDungeon);
        Messenger.AddListener("dungeon_tutorial_try_fail", OnTryEnterDungeonFail);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        Messenger<NBUIMenuPanel>.RemoveListener("mainmenu_show_panel", OnShowPanel);
        Messenger<EventCell>.RemoveListener("dungeon_select_event", OnSelectEvent);
        Messenger.RemoveListener("select_allies", OnFriendsListReady);
        Messenger<FriendCell>.RemoveListener("dungeon_select_friend", OnFriendSelected);
        Messenger.RemoveListener("dungeon_enter", OnEnterDungeon);
        Messenger.RemoveListener("dungeon_tutorial_try_enter", OnTryEnterDungeon);
        Messenger.RemoveListener("dungeon_tutorial_try_fail", OnTryEnterDungeonFail);
    }

    protected override void Awake()
    {
        base.Awake();
    }

    public override void Start()
    {
        base.Start();

        // The filter is created at runtime rather than found on the object, so any step that runs
        // before Start sees a null filter and skips input restriction.
        m_buttonFilter = gameObject.AddComponent<TutorialButtonFilter>();
        Dbg.Assert(m_buttonFilter, "Missing reference.");
    }

    protected override void OnPopupClose()
    {
        base.OnPopupClose();
    }

    #region Callbacks
    private void OnShowPanel(NBUIMenuPanel panel)
    {
        // Only the event-select panel counts as the hunt step; every other panel shown through
        // this message is ignored.
        if (panel is EventSelectPanel)
        {
            if (TryAdvance("click_hunt"))
            {
                AnalyticsManager.FirstInstallEvents("tut_hunt");
            }
        }
    }
    
    private void OnSelectEvent(EventCell p_cell)
    {
        if (TryAdvance("click_event"))
        {
            AnalyticsManager.FirstInstallEvents("tut_tutdungeon2");
        }
    }

    private void OnFriendSelected(FriendCell p_cell)
    {
        if (TryAdvance("click_friend"))
        {
            AnalyticsManager.FirstInstallEvents("tut_selectfriend");
        }
    }

    private void OnTryEnterDungeon()
    {
        if (TryAdvance("try_enter_dungeon"))
        {
            AnalyticsManager.FirstInstallEvents("tut_friendok");
        }
    }

    private void OnTryEnterDungeonFail()
    {
        // Replays the friend-selection action so the pointer returns to the friend list; if the
        // friend step never ran, the stored action is still null.
        RollbackAndDoAction(m_showFriendAction);
    }

    private void OnEnterDungeon()
    {
        if (TryAdvance("enter_dungeon"))
        {
            AnalyticsManager.FirstInstallEvents("tut_battleloading");
        }
    }
    
    private void OnFriendsListReady()
    {
        if (TryAdvance("friendlist_ready"))
        {
            AnalyticsManager.FirstInstallEvents("tut_selectfriend_loading");
        }
    }
    #endregion

    public override void DoAction(Action action)
    {
        // Clearing the filter first means the single-pressable restriction from the previous step
        // never carries into the next action; a Show method that needs it sets it again.
        UICamera.currentFilter = null;
        base.DoAction(action);
    }

    #region Subtitles & Instructions
    public override void ShowSubtitle(Action p_action)
    {
        base.ShowSubtitle(p_action);

        // A subtitle step hides any pointer and instruction left over from the previous step, so
        // they are not shown alongside the subtitle.
        TutorialManager.Instance.HidePointer();
        TutorialManager.Instance.HideInstruction();
    }

    private void ShowFingerOnHuntButton(Action p_action)
    {
        HideSubtitle();

        // Assumes the home panel is the current panel when this step runs; with any other panel
        // the cast yields null.
        HomePanel panel = MainMenu.Instance.currScreen.currentPanel as HomePanel;
        Dbg.Assert(panel.m_huntButton, "Missing reference.");

        // Works out to an offset of (-20, -20, -20) relative to the hunt button's transform.
        Vector3 fingerPos = -Vector3.right * 20f - Vector3.forward * 20f + Vector3.down * 20f;
        TutorialManager.Instance.ShowPointerWithDelay(fingerPos, PointingHand.Direction.DownRight,
            panel.m_huntButton.transform, 1f);
        TutorialManager.Instance.ShowInstruction(p_action.text, InstructionBox.Anchor.Bottom);

        if (m_buttonFilter)
        {
            // Only the hunt button stays pressable until DoAction clears the filter at the next
            // step.
            m_buttonFilter.m_pressable = panel.m_huntButton.gameObject;
            UICamera.currentFilter = m_buttonFilter;
        }
    }

    private void ShowFingerOnEvent(Action action)
    {
        HideSubtitle();

        EventSelectPanel currPanel = MainMenu.Instance.currScreen.currentPanel as EventSelectPanel;
        if (!currPanel)
        {
            return;
        }

        // Targets the last visible event cell, for example index 2 when three cells are visible;
        // with no visible cells lastIdx is -1 and the step shows nothing.
        int cnt = currPanel.m_eventList.visibleCells.Count;
        int lastIdx = cnt - 1;
        if (lastIdx < 0)
        {
            return;
        }

        EventCell eventCell = currPanel.m_eventList.visibleCells[lastIdx];
        if (!eventCell)
        {
            return;
        }

        // Works out to an offset of (-20, -40, -45) relative to the chosen event cell.
        Vector3 fingerPos = Vector3.up * -40f - Vector3.right * 20f - Vector3.forward * 45f;
        TutorialManager.Instance.ShowPointerWithDelay(fingerPos, PointingHand.Direction.DownRight, eventCell.transform, 1f);
        TutorialManager.Instance.ShowInstruction(action.text, InstructionBox.Anchor.Bottom);

        UIPopupController.LockUICamera("UI_Bar", true);

        if (m_buttonFilter)
        {
            m_buttonFilter.m_pressable = eventCell.gameObject;
            UICamera.currentFilter = m_buttonFilter;
        }
    }

    private void ShowFingerOnFriend(Action action)
    {
        // Stored before any early return, so a later failed dungeon entry can replay this step
        // even when the friend list was empty.
        m_showFriendAction = action;
        HideSubtitle();

        FriendSelectPanel currPanel = MainMenu.Instance.currScreen.currentPanel as FriendSelectPanel;
        currPanel.scrollView.scale = Vector3.zero;

        int cnt = currPanel.m_friendListGrid.visibleCells.Count;
        if (cnt <= 0)
        {
            return;
        }

        // Works out to an offset of (72, -35, -5) relative to the first friend cell.
        Vector3 fingerPos = Vector3.right * 72f + Vector3.down * 35f + Vector3.back * 5f;
        FriendCell freindCell = currPanel.m_friendListGrid.visibleCells[0];
        Dbg.Assert(freindCell, "Missing reference.");

        // disable the friends details button from friend cells
        freindCell.m_buttonShowDetails.collider.enabled = false;

        TutorialManager.Instance.ShowPointerWithDelay(fingerPos, PointingHand.Direction.DownLeft, freindCell.transform, 1f);
        TutorialManager.Instance.ShowInstruction(action.text, InstructionBox.Anchor.Bottom);

        UIPopupController.LockUICamera("UI_Bar", true);

        // The filter then lets only the first friend cell be pressed.
        if (m_buttonFilter && freindCell)
        {
            m_buttonFilter.m_pressable = freindCell.gameObject;
            UICamera.currentFilter = m_buttonFilter;
        }
    }

    private void ShowFingerOnFriendPopup(Action action)
    {
        // Runs as a coroutine because the popup this step points at is not yet available in the
        // same frame.
        StartCoroutine(DoShowFingerOnFriendPopup(action));
    }

    private System.Collections.IEnumerator DoShowFingerOnFriendPopup(Action action)
    {
        yield return null;  // wait for popup created.

        // Starts at (0, 0, -6); when the popup object exists, (72, -58, 0) is added, giving (72,
        // -58, -6) relative to BTN_YES.
        Vector3 fingerPos = new Vector3(0, 0, -6);
        UIPopupController.Popup popup = UIPopupController.Instance.currentPopup;
        if (popup != null)
        {
            GameObject popupGO = popup.m_popupObj;
            Transform attachTransform = null;
            if (popupGO)
            {
                attachTransform = popupGO.transform.FindInHierarchy("BTN_YES");
                fingerPos += Vector3.up * -58f + Vector3.right * 72f;
                Dbg.Assert(attachTransform, "Missing reference.");

                if(popup != null)
                { 
                    // Clearing the no-callback and disabling BTN_NO together leave the yes button
                    // as the only way out of the popup.
                    popup.m_onNo = null;
                }
                Transform noButton = popupGO.transform.FindInHierarchy("BTN_NO");
                if (noButton)
                {
                    UIButton button = noButton.GetComponent<UIButton>();
                    if (button)
                    {
                        button.isEnabled = false;
                    }
                    
                }
            }
            // If the popup has no object, attachTransform stays null and the pointer uses the bare
            // (0, 0, -6) offset.
            TutorialManager.Instance.ShowPointerWithDelay(fingerPos, PointingHand.Direction.DownLeft, attachTransform, 1f);
        }
        
        // The instruction and camera lock are applied even when no popup was found.
        TutorialManager.Instance.ShowInstruction(action.text, InstructionBox.Anchor.Bottom);

        UIPopupController.LockUICamera("UI_Bar", true);
    }

    /// <summary>
    /// Clears pointer, instruction and subtitle without taking an Action, for steps that only wait
    /// for the next trigger.
    /// </summary>
    private void DoNothing()
    {
        TutorialManager.Instance.HidePointer();
        TutorialManager.Instance.HideInstruction();
        HideSubtitle();
    }

    /// <summary>
    /// Hides all tutorial visuals; the action argument is not used.
    /// </summary>
    private void End(Action action)
    {
        HideSubtitle();
        HideInstruction();
        TutorialManager.Instance.HidePointer();
    }
    #endregion
}
