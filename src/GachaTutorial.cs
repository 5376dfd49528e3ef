/*
 * Runs the first gacha walkthrough. It guides the player from the bottom bar into the Treasure
 * menu, then to home panel button 0 and premium panel button 1. It uses the same lock scheme as
 * GachaPremiumTutorial: desired button locks are stored in arrays and reapplied whenever the
 * Treasure menu is entered, because panel references are dropped on leaving. Gacha UI events
 * advance steps through TryAdvance, while the Action methods show subtitles, pointers and filters.
 * GachaEnd unlocks everything and broadcasts State.Gacha.
 */
using UnityEngine;

public class GachaTutorial : Tutorial
{
    private StandardMenuPanel       m_homePanel;                 // home panel of gacha menu
    private GachaPremiumOptionsPanel    m_premiumPanel;              // premium options panel of gacha menu
    /// <summary>
    /// Desired locks for home buttons 0 to 2, kept while m_homePanel is null.
    /// </summary>
    private bool[]	                m_homePanelButtonLocks;
    /// <summary>
    /// Desired locks for premium buttons 0 and 1; Start leaves them unlocked until
    /// ShowSubtitleAndDisableIcons locks them.
    /// </summary>
    private bool[]	                m_premiumPanelButtonLocks;
    /// <summary>
    /// Whether a step locked the back button; reapplied to the shared back button whenever the
    /// Treasure menu is entered.
    /// </summary>
    private bool						m_bBackButtonLocked;
    private TutorialButtonFilter		m_buttonFilter;
    
    protected override void OnEnable()
    {
        base.OnEnable();
        // Each listener here is removed again in OnDisable.
        Messenger<GachaScreen.Choice>.AddListener("gacha_menu_selected", OnGachaMenuSelected);
        Messenger.AddListener("gacha_show_iteminfo", OnGachaShowItemInfo);
        Messenger.AddListener("gacha_done", OnGachaDone);
        Messenger<MainMenu.Menu>.AddListener("mainmenu_screen_enter", OnEnterScreen);
    }
    protected override void OnDisable()
    {
        base.OnDisable();
        Messenger<GachaScreen.Choice>.RemoveListener("gacha_menu_selected", OnGachaMenuSelected);
        Messenger.RemoveListener("gacha_show_iteminfo", OnGachaShowItemInfo);
        Messenger.RemoveListener("gacha_done", OnGachaDone);
        Messenger<MainMenu.Menu>.RemoveListener("mainmenu_screen_enter", OnEnterScreen);
    }
    #region Lock Management
    /// <summary>
    /// Stores the lock and applies it only to a held panel. Start must have allocated the arrays,
    /// and an index past their length throws.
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
        // base.Start runs first here, before the panels, locks and filter are set up.
        base.Start();
        
        Dbg.Assert(MainMenu.Instance != null, "Missing reference.");
        Dbg.Assert(UIPopupController.Instance != null, "Missing reference.");
        // Panels are read now only if the gacha screen is already current.
        if (MainMenu.Instance.currScreen is GachaScreen)
        {
            GachaScreen  gachaMenu = MainMenu.Instance.currScreen as GachaScreen;
            Dbg.Assert (gachaMenu != null, "Missing reference.");
            m_homePanel = gachaMenu.menuPanels[0] as StandardMenuPanel;
            m_premiumPanel = gachaMenu.menuPanels[2] as GachaPremiumOptionsPanel;
        }
        
        //  initialize panel locks
        m_homePanelButtonLocks = new bool[3];
        m_homePanelButtonLocks[0] = false;
        m_homePanelButtonLocks[1] = false;
        m_homePanelButtonLocks[2] = false;
        
        m_premiumPanelButtonLocks = new bool[2];
        m_premiumPanelButtonLocks[0] = false;
        m_premiumPanelButtonLocks[1] = false;
        
        // lock everything
        LockHomePanelButton(0, true);
        // Only the home buttons are locked at start; the premium buttons stay open until a later
        // step locks them.
        LockHomePanelButton(1, true);
        LockHomePanelButton(2, true);

        // One filter per run, reused by each step that restricts input.
        m_buttonFilter = gameObject.AddComponent<TutorialButtonFilter>();
        Dbg.Assert(m_buttonFilter, "Missing reference.");
    }
    
    private void OnGachaMenuSelected(GachaScreen.Choice chest)
    {
        // Only the friendship chest advances, and the analytics event fires only when TryAdvance
        // accepts click_social_gacha.
        if (chest == GachaScreen.Choice.FRIENDSHIP && TryAdvance("click_social_gacha"))
        {
            AnalyticsManager.FirstInstallEvents ("tut_commontreasure");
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
        // Entering Treasure re-reads both panels and reapplies every stored lock before advancing.
        if (menu == MainMenu.Menu.Treasure)
        {
            // gacha is loaded
            Dbg.Assert (MainMenu.Instance != null, "Missing reference.");
            Dbg.Assert (MainMenu.Instance.currScreen != null, "Missing reference.");
            GachaScreen gachaMenu = MainMenu.Instance.currScreen as GachaScreen;
            Dbg.Assert (gachaMenu != null, "Missing reference.");
            // get home menu
            m_homePanel = gachaMenu.menuPanels[0] as StandardMenuPanel;
            Dbg.Assert (m_homePanel, "Missing reference.");
            
            // restore button locks
            m_homePanel.LockButton(0, m_homePanelButtonLocks[0]);
            m_homePanel.LockButton(1, m_homePanelButtonLocks[1]);
            m_homePanel.LockButton(2, m_homePanelButtonLocks[2]);
            // get premium panel
            m_premiumPanel = gachaMenu.menuPanels[2] as GachaPremiumOptionsPanel;
            Dbg.Assert (m_premiumPanel, "Missing reference.");
            
            // restore button locks
            m_premiumPanel.LockButton(0, m_premiumPanelButtonLocks[0]);
            m_premiumPanel.LockButton(1, m_premiumPanelButtonLocks[1]);

            // Restores the back-button lock recorded by ShowSubtitleAndEnableIcons or cleared by
            // Reset.
            MainMenu.Instance.m_sharedBackButton.isLocked = m_bBackButtonLocked;

            // Both the step advance and the tut_treasure event depend on TryAdvance accepting
            // click_gacha_menu after the locks are restored.
            if (TryAdvance("click_gacha_menu"))
            {
                AnalyticsManager.FirstInstallEvents ("tut_treasure");
            }
        }
        else
        {
            // Away from Treasure, the Lock helpers only record state until the panels are read
            // again.
            m_homePanel = null;
            m_premiumPanel = null;
        }
    }
    #endregion
    
    #region Actions

    //  clear the button filter before running the next action
    public override void DoAction(Action action)
    {
        // Drops the previous step's filter so it cannot block input in the next step.
        UICamera.currentFilter = null;
        base.DoAction(action); 
    }

    //  Overwrite subtitle action: hide instruction and pointer
    public override void ShowSubtitle(Action action)
    {
        // Hides any pointer or instruction after showing the subtitle, so text-only steps start
        // clean.
        base.ShowSubtitle (action);
        
        // hide hand pointer and instruction if any
        SingletonComponent<TutorialManager>.Instance.HidePointer();
        SingletonComponent<TutorialManager>.Instance.HideInstruction();
    }
    
    /// <summary>
    /// Unlocks the Treasure entry in the bottom bar and points at it, so this step works before the
    /// gacha screen is open.
    /// </summary>
    private void ShowFingerGoToGacha(Action action)
    {
        HideSubtitle();

        // show pointer unconditionally
        Dbg.Assert (MainMenu.Instance.bottomBar != null, "Missing reference.");
        MainMenu.Instance.bottomBar.UnlockMenu(MainMenu.Menu.Treasure);
        SingletonComponent<TutorialManager>.Instance.ShowPointerAtBottomMenu(MainMenu.Menu.Treasure, 0.2f);
        
        // show instruction
        SingletonComponent<TutorialManager>.Instance.ShowInstruction(action.text, InstructionBox.Anchor.Top);

        if (m_buttonFilter)
        {
            // Bottom bar button 5 is made the filter's pressable object.
            m_buttonFilter.m_pressable = MainMenu.Instance.bottomBar.m_buttons[5].gameObject;
            UICamera.currentFilter = m_buttonFilter;
        }
    }
    /// <summary>
    /// Only calls base.ShowSubtitle, so unlike the override, any pointer or instruction stays
    /// visible; it changes no lock.
    /// </summary>
    private void ShowSubtitleAndDisableChest(Action action)
    {
        base.ShowSubtitle(action);
    }
    
    /// <summary>
    /// Hides the subtitle, unlocks home button 0, points at it and restricts the camera filter to
    /// it.
    /// </summary>
    private void ShowSubtitleAndEnableChest(Action action)
    {
        HideSubtitle();

        LockHomePanelButton(0, false);
        
        Vector3 fingerPos = new Vector3(360f, 180f, 1f);
        Dbg.Assert (m_homePanel.buttons[0] != null, "Missing reference.");

        // The earlier value is replaced here; the offset passed is (60, -25, -45).
        fingerPos = Vector3.up * -25 + Vector3.right * 60 - Vector3.forward * 45;
        Dbg.Assert (UIPopupController.Instance.Panel != null, "Missing reference.");

        SingletonComponent<TutorialManager>.Instance.ShowPointerWithDelay(fingerPos, PointingHand.Direction.DownLeft, m_homePanel.buttons[0].transform, 0.2f);
        
        SingletonComponent<TutorialManager>.Instance.ShowInstruction(action.text, InstructionBox.Anchor.Bottom);

        UIPopupController.LockUICamera("UI_Bar", true);
        if (m_buttonFilter)
        {
            m_buttonFilter.m_pressable = m_homePanel.buttons[0];
            UICamera.currentFilter = m_buttonFilter;
        }
    }

    /// <summary>
    /// Shows the subtitle through the base method and locks both premium buttons.
    /// </summary>
    private void ShowSubtitleAndDisableIcons(Action action)
    {
        base.ShowSubtitle(action);
        
        LockPremiumPanelButton(0, true);
        LockPremiumPanelButton(1, true);
        
    }
    
    /// <summary>
    /// Locks and records the back button, then unlocks only premium button 1 and points at it; it
    /// sets no camera filter.
    /// </summary>
    private void ShowSubtitleAndEnableIcons(Action action)
    {
        base.ShowSubtitle(action);

        if (MainMenu.Instance != null && MainMenu.Instance.currScreen is GachaScreen)
        {
            MainMenu.Instance.currScreen.m_backButton.isLocked = true;
            m_bBackButtonLocked = true;
        }

        // unlock premium button
        LockPremiumPanelButton(1, false);
        
        Vector3 fingerPos = new Vector3(-292f, 130f, 1f);
        // The offset passed is (-20, 20, -45), with the hand pointing down-right.
        fingerPos = Vector3.up * 20 - Vector3.right * 20 - Vector3.forward * 45;

        Dbg.Assert (m_premiumPanel != null, "Missing reference.");
        SingletonComponent<TutorialManager>.Instance.ShowPointerWithDelay(fingerPos, PointingHand.Direction.DownRight, m_premiumPanel.buttons[1].transform, 0.2f);
    }
    
    /// <summary>
    /// Hides pointer, instruction and subtitle without changing locks or the filter.
    /// </summary>
    private void DoNothing()
    {
        SingletonComponent<TutorialManager>.Instance.HidePointer();
        HideInstruction();
        HideSubtitle();
    }
    
    /// <summary>
    /// Unlocks every panel button; the back button is reset only while the gacha screen is current.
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
    /// Unlocks everything before announcing completion with State.Gacha.
    /// </summary>
    private void GachaEnd(Action action)
    {
        HideSubtitle();
        Reset ();

        // tell the manager that we've completed a tutorial
        Messenger<State>.Invoke ("tutorial_completed", State.Gacha);
    }
    #endregion
}
