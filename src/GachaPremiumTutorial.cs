/*
 * Drives a scripted walkthrough of the premium chest on the gacha screen. It starts by locking the
 * home and premium panel buttons, then unlocks them one at a time as steps run, pointing a hand at
 * the button the player should press. Lock states live in bool arrays that outlive the panels: the
 * panel references are dropped when another menu opens, then re-read and re-locked when the
 * Treasure menu is entered. Messenger events from the gacha UI call TryAdvance with step keys, and
 * the methods taking an Action carry out steps. End unlocks everything and broadcasts completion
 * as State.Gacha2.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GachaPremiumTutorial : Tutorial
{
    private StandardMenuPanel       m_homePanel;                 // home panel of gacha menu
    private GachaPremiumOptionsPanel    m_premiumPanel;              // premium options panel of gacha menu
    /// <summary>
    /// Desired lock per home panel button, indexes 0 to 2; it is kept even while m_homePanel is
    /// null so OnEnterScreen can reapply it.
    /// </summary>
    private bool[]	            m_homePanelButtonLocks;
    /// <summary>
    /// Desired lock for the premium panel's two buttons, indexes 0 and 1, kept the same way.
    /// </summary>
    private bool[]	            m_premiumPanelButtonLocks;
    /// <summary>
    /// Whether a step locked the back button; reapplied to the shared back button whenever the
    /// Treasure menu is entered.
    /// </summary>
    private bool                m_bBackButtonLocked;
    /// <summary>
    /// Added in Start and reused by every pointer step, each of which sets its own pressable object
    /// before installing it as UICamera.currentFilter.
    /// </summary>
    private TutorialButtonFilter m_buttonFilter;
    
    protected override void OnEnable()
    {
        base.OnEnable();
        // Each listener added here has a matching removal in OnDisable, so a disabled tutorial
        // reacts to none of these gacha events.
        Messenger<GachaScreen.Choice>.AddListener("gacha_menu_selected", OnGachaMenuSelected);
        Messenger.AddListener("gacha_show_iteminfo", OnGachaShowItemInfo);
        Messenger<GachaPremiumOptionsPanel.PremiumOptions>.AddListener("gacha_premiumtype_selected", OnGachaPremiumTypeSelected);
        Messenger.AddListener("gacha_done", OnGachaDone);
        Messenger<MainMenu.Menu>.AddListener("mainmenu_screen_enter", OnEnterScreen);   
    }
    protected override void OnDisable()
    {
        base.OnDisable();
        Messenger<GachaScreen.Choice>.RemoveListener("gacha_menu_selected", OnGachaMenuSelected);
        Messenger.RemoveListener("gacha_show_iteminfo", OnGachaShowItemInfo);
        Messenger<GachaPremiumOptionsPanel.PremiumOptions>.RemoveListener("gacha_premiumtype_selected", OnGachaPremiumTypeSelected);
        Messenger.RemoveListener("gacha_done", OnGachaDone);
        Messenger<MainMenu.Menu>.RemoveListener("mainmenu_screen_enter", OnEnterScreen);
        
    }
    #region Lock Management
    /// <summary>
    /// Records the lock first and applies it only if the panel is currently held, so calls made
    /// away from the gacha screen still take effect on return. Requires Start to have allocated the
    /// arrays, and an index past their length throws.
    /// </summary>
    private void LockHomePanelButton(int nIndex, bool bLock)
    {
        m_homePanelButtonLocks[nIndex] = bLock;
        if (m_homePanel != null)
            m_homePanel.LockButton(nIndex, bLock);
    }
    private void LockPremiumPanelButton(int nIndex, bool bLock)
    {
        m_premiumPanelButtonLocks[nIndex] = bLock;
        if (m_premiumPanel != null)
            m_premiumPanel.LockButton(nIndex, bLock);
    }
    #endregion
    
    #region Callbacks
    public override void Start()
    {
        Dbg.Assert (MainMenu.Instance, "Missing reference.");
        Dbg.Assert (UIPopupController.Instance != null, "Missing reference.");
        // Panels are read here only if the gacha screen is already current; otherwise they stay
        // null until OnEnterScreen fills them.
        if (MainMenu.Instance.currScreen is GachaScreen)
        {
            GachaScreen  gachaMenu = MainMenu.Instance.currScreen as GachaScreen;
            Dbg.Assert (gachaMenu != null, "Missing reference.");
            // Slot 0 is read as the home panel and slot 2 as the premium options panel; a panel of
            // another type comes back null through the as cast.
            m_homePanel = gachaMenu.menuPanels[0] as StandardMenuPanel;
            m_premiumPanel = gachaMenu.menuPanels[2] as GachaPremiumOptionsPanel;
        }
        
        //  initialize panel locks
        m_homePanelButtonLocks = new bool[3];
        // new bool[] already holds false, so these lines only make the default explicit; the
        // locking below has to follow them because the helpers write into these arrays.
        m_homePanelButtonLocks[0] = false;
        m_homePanelButtonLocks[1] = false;
        m_homePanelButtonLocks[2] = false;
        
        m_premiumPanelButtonLocks = new bool[2];
        m_premiumPanelButtonLocks[0] = false;
        m_premiumPanelButtonLocks[1] = false;
        
        // lock everything
        LockHomePanelButton(0, true);
        // All five buttons are locked through the helpers, so the arrays and any open panel agree.
        LockHomePanelButton(1, true);
        LockHomePanelButton(2, true);
        
        LockPremiumPanelButton(0, true);
        LockPremiumPanelButton(1, true);
        
        m_buttonFilter = gameObject.AddComponent<TutorialButtonFilter>();
        Dbg.Assert (m_buttonFilter, "Missing reference.");

        // base.Start runs after the locks and filter are in place, unlike GachaTutorial, which
        // calls it first.
        base.Start();
    }
    
    private void OnGachaMenuSelected(GachaScreen.Choice chest)
    {
        // Only the premium chest counts, and the analytics event is sent only when TryAdvance
        // accepts the click_epic_treasure step.
        if (chest == GachaScreen.Choice.PREMIUM && TryAdvance("click_epic_treasure"))
        {
            AnalyticsManager.FirstInstallEvents ("tut_epictreasure");
        }
    }
    
    private void OnGachaPremiumTypeSelected(GachaPremiumOptionsPanel.PremiumOptions type)
    {
        // Only the GACHA option advances; other premium options are ignored.
        if (type == GachaPremiumOptionsPanel.PremiumOptions.GACHA)
        {
            TryAdvance("click_epic_treasure_1");
        }
    }
    
    private void OnGachaShowItemInfo()
    {
        TryAdvance("gacha_show_iteminfo");
    }
    
    private void OnGachaDone()
    {
        TryAdvance("gacha_done");
    }
    
    private void OnEnterScreen(MainMenu.Menu menu)
    {
        // Entering Treasure re-reads both panels from the current screen and pushes the stored
        // locks onto them before advancing.
        if (menu == MainMenu.Menu.Treasure)
        {
            // gacha is loaded
            Dbg.Assert (MainMenu.Instance, "Missing reference.");
            Dbg.Assert (MainMenu.Instance.currScreen, "Missing reference.");
            GachaScreen gachaMenu = MainMenu.Instance.currScreen as GachaScreen;
            Dbg.Assert (gachaMenu != null, "Missing reference.");
            // get home menu
            m_homePanel = gachaMenu.menuPanels[0] as StandardMenuPanel;
            Dbg.Assert (m_homePanel, "Missing reference.");
            
            // restore button locks
            m_homePanel.LockButton(0, m_homePanelButtonLocks[0]);
            // All three home buttons get their stored locks reapplied here.
            m_homePanel.LockButton(1, m_homePanelButtonLocks[1]);
            m_homePanel.LockButton(2, m_homePanelButtonLocks[2]);
            // get premium panel
            m_premiumPanel = gachaMenu.menuPanels[2] as GachaPremiumOptionsPanel;
            Dbg.Assert (m_premiumPanel, "Missing reference.");
            
            // restore button locks
            m_premiumPanel.LockButton(0, m_premiumPanelButtonLocks[0]);
            m_premiumPanel.LockButton(1, m_premiumPanelButtonLocks[1]);
            
            // Restores the back-button lock set by ShowFingerToEpicTreasure or cleared by Reset.
            MainMenu.Instance.m_sharedBackButton.isLocked = m_bBackButtonLocked;
            
            // Advancing comes after the locks are restored, so the next step starts from the
            // recorded UI state.
            TryAdvance("click_gacha_menu");
        }
        else
        {
            // Leaving the Treasure menu drops the panel references, so the Lock helpers then only
            // record state until the next entry.
            m_homePanel = null;
            m_premiumPanel = null;
        }
        
    }
    #endregion
    
    #region Actions
    //  clear the button filter before running the next action
    public override void DoAction(Action action)
    {
        // Clears the previous step's single-button filter so it does not carry into the next step;
        // steps that need it set it again.
        UICamera.currentFilter = null;
        base.DoAction(action); 
    }

    //  Overwrite subtitle action: hide instruction and pointer
    public override void ShowSubtitle(Action action)
    {
        // Shows the subtitle first, then hides the pointer and instruction so a text-only step
        // leaves no hand from an earlier step on screen.
        base.ShowSubtitle (action);
        
        // hide hand pointer and instruction if any
        SingletonComponent<TutorialManager>.Instance.HidePointer();
        SingletonComponent<TutorialManager>.Instance.HideInstruction();
    }
    
    /// <summary>
    /// Calls base.ShowSubtitle directly, bypassing the override above, so any pointer and
    /// instruction stay visible.
    /// </summary>
    private void ShowSubtitleGiveDiamond(Action action)
    {
        // fill the single premium price into the subtitle text
        if (SingletonComponent<GachaManager>.Instance && SingletonComponent<NBLocalization>.Instance)
        {
            // Example: if the localized text is "Open for {0}" and SinglePremiumPrice is 50,
            // action.text becomes "Open for 50". If either singleton is missing, action.text is
            // shown as given.
            int price = SingletonComponent<GachaManager>.Instance.SinglePremiumPrice;
            string text = SingletonComponent<NBLocalization>.Instance.Get (action.text);
            action.text = string.Format (text, price);
        }
        
        base.ShowSubtitle (action);
        // Unlocks home button 1, the button the ShowFingerToEpicTreasure step points at and
        // filters to.
        LockHomePanelButton(1, false);
    }
    
    private void ShowFingerToEpicTreasure(Action action)
    {
        HideSubtitle();

        // disable back button
        if (MainMenu.Instance != null && MainMenu.Instance.currScreen is GachaScreen)
        {
            // Locks the current screen's back button and records it in m_bBackButtonLocked so
            // OnEnterScreen can reapply it after re-entry.
            MainMenu.Instance.currScreen.m_backButton.isLocked = true;
            m_bBackButtonLocked = true;
        }

        //  show finger pointer
        Dbg.Assert (m_homePanel.buttons[1] != null, "Missing reference.");

        Vector3 fingerPos;
        // Works out to (65, -25, -45), passed together with home button 1's transform.
        fingerPos = Vector3.up * -25 + Vector3.right * 65 - Vector3.forward * 45;

        SingletonComponent<TutorialManager>.Instance.ShowPointerWithDelay(fingerPos, PointingHand.Direction.DownLeft, m_homePanel.buttons[1].transform, 0.2f);
        SingletonComponent<TutorialManager>.Instance.ShowInstruction(action.text, InstructionBox.Anchor.Bottom);

        //  lock UI Camera
        UIPopupController.LockUICamera("UI_Bar", true);
        // Home button 1 becomes the filter's pressable object until DoAction clears the filter at
        // the next step.
        if (m_buttonFilter)
        {
            m_buttonFilter.m_pressable = m_homePanel.buttons[1];
            UICamera.currentFilter = m_buttonFilter;
        }
    }

    /// <summary>
    /// Unlocks premium button 1 and filters to it at once, but the pointer and instruction appear
    /// only after the coroutine's 1.5 second wait.
    /// </summary>
    private void ShowFingerToEpicTreasureOption1(Action action)
    {
        HideSubtitle();
        HideInstruction();

        Dbg.Assert (m_premiumPanel.buttons[1], "Missing reference.");

        LockPremiumPanelButton(1, false);
        if (m_buttonFilter)
        {
            m_buttonFilter.m_pressable = m_premiumPanel.buttons[1];
            UICamera.currentFilter = m_buttonFilter;
        }

        StartCoroutine(DoShowFingerToEpicTreasureOption1(action));
    }

    private IEnumerator DoShowFingerToEpicTreasureOption1(Action action)
    {
        yield return new WaitForSeconds (1.5f);

        Vector3 fingerPos;
        // Works out to (40, -250, -45), used with premium button 1's transform.
        fingerPos = Vector3.up * -250 + Vector3.right * 40 - Vector3.forward * 45;

        SingletonComponent<TutorialManager>.Instance.ShowPointerWithDelay(fingerPos, PointingHand.Direction.DownLeft, m_premiumPanel.buttons[1].transform, 0.2f);
        SingletonComponent<TutorialManager>.Instance.ShowInstruction(action.text, InstructionBox.Anchor.Top);
        
        //  lock UI Camera
        UIPopupController.LockUICamera("UI_Bar", true);
    }

    /// <summary>
    /// Hides pointer, instruction and subtitle, leaving the button locks and camera filter as they
    /// are.
    /// </summary>
    private void DoNothing()
    {
        SingletonComponent<TutorialManager>.Instance.HidePointer();
        HideInstruction();
        HideSubtitle();
    }
    
    /// <summary>
    /// Unlocks all five panel buttons. The back button is touched only while the gacha screen is
    /// current; otherwise m_bBackButtonLocked keeps its value.
    /// </summary>
    private void Reset()
    {
        if (MainMenu.Instance != null && MainMenu.Instance.currScreen is GachaScreen)
        {
            MainMenu.Instance.currScreen.m_backButton.isLocked = false;
            m_bBackButtonLocked = false;
        }

        // clean up
        LockHomePanelButton(0, false);
        LockHomePanelButton(1, false);
        LockHomePanelButton(2, false);
        
        LockPremiumPanelButton(0, false);
        LockPremiumPanelButton(1, false);
    }
    
    /// <summary>
    /// Cleanup runs before the completion broadcast, so listeners see the gacha buttons already
    /// unlocked.
    /// </summary>
    private void End(Action action)
    {
        HideSubtitle();
        Reset();
        Messenger<State>.Invoke ("tutorial_completed", State.Gacha2);
    }
    #endregion
}
