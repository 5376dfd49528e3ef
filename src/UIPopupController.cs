/*
 * Runs every modal popup and loading screen in the UI. Show methods load a prefab from Resources
 * into a cache indexed like the PopupName enum, then create an instance and fill in its labels.
 * They point its buttons at this object and put a Popup record in m_popupStack. Update shows the
 * record at index 0 whenever no popup is current and focus is free. The yes, no, close, back and
 * SNS handlers run the stored callback, take the record off the stack, drop the cached prefab and
 * destroy or hide the instance. Clearing m_currentPopup and m_hasFocus lets the next queued popup
 * appear. The same object also drives the loading screens and the progress bar, and it turns
 * UICamera input on or off by layer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Models;

/// <summary>
/// Works as a singleton. The first instance to run Awake becomes Instance, and later instances keep
/// working without replacing it.
/// </summary>
public class UIPopupController : UIController
{
    #region Popup Prefab Paths
    /// <summary>
    /// Resources prefix. An entry of m_popupNames or m_loadingPopupNames is appended directly to
    /// it, so the trailing slash is the only separator in the final path.
    /// </summary>
    private string m_pathFromResources = "UI/Prefabs/POPUPS/";
    /// <summary>
    /// Kept as a List but used as a queue. Most Show methods append at the end, Update always takes
    /// index 0, ShowGenericPopupMSG inserts at the front and MakeFirstPriority moves the last entry
    /// to the front. The popup being shown stays in the list until a close handler removes it by
    /// reference.
    /// </summary>
    private List<Popup> m_popupStack = new List<Popup>();
    /// <summary>
    /// Null means the localization keys have not been fetched yet. InitTipsKeys fills this list and
    /// m_loreTipsKeys together on first use.
    /// </summary>
    private List<string> m_tipsKey = null;
    /// <summary>
    /// Filled lazily by InitBattleTipsKeys. A non-null list, even an empty one, is never fetched
    /// again.
    /// </summary>
    private List<string> m_battleTipsKeys = null;
    /// <summary>
    /// Filled only inside InitTipsKeys. Because that method returns early once m_tipsKey is set,
    /// both lists are always fetched in the same call.
    /// </summary>
    private List<string> m_loreTipsKeys = null;

    /// <summary>
    /// Starts at OVERLAY_ONLY, because the enum field defaults to 0. It selects the object
    /// ShowLoadingPopup activates, whether Update steps the progress bar, and how
    /// HideFullScreenLoading tears down. HideFullScreenLoadingInternal resets it to OVERLAY_ONLY.
    /// </summary>
    private LoadingScreenMode m_currentLoadingScreenMode;

    /// <summary>
    /// ShowDodgeHintPopup maps StraightAttack to DODGE_HINT1_POPUP and Directions to
    /// DODGE_HINT2_POPUP.
    /// </summary>
    public enum DodgeHintType
    {
        Directions = 0,
        StraightAttack,
    }

    /// <summary>
    /// Chooses the loading visual. OVERLAY_ONLY uses the hourglass object with two labels. The
    /// three FULLSCREEN modes use m_loadingPopup or m_loadingWithMonsterBlade with tip text.
    /// </summary>
    public enum LoadingScreenMode
    {
        /// <summary>
        /// Default mode. ShowFullScreenLoading turns a request for this value into FULLSCREEN_TIP.
        /// </summary>
        OVERLAY_ONLY = 0,
        /// <summary>
        /// The only mode that animates m_progressBar in Update, rotates tips with the timer and
        /// picks a random prefab from m_loadingPopupNames.
        /// </summary>
        FULLSCREEN_STARTUP = 1,
        /// <summary>
        /// Shows m_loadingWithMonsterBlade with a random general tip key and hides m_loadingPopup.
        /// </summary>
        FULLSCREEN_MONSTER_BLADE = 2,
        /// <summary>
        /// Gets its background instance from LoadingTipsManager and hides the progress bar when
        /// shown.
        /// </summary>
        FULLSCREEN_TIP = 3,
    }

    /// <summary>
    /// GetPopupCamera returns this camera, and EnableKeyboard changes the UICamera on it.
    /// EnableKeyboard does nothing when it is unassigned.
    /// </summary>
    [SerializeField] UnityEngine.Camera m_popupCamera = null; 					// Shortcut for getting the UI Camera

    /// <summary>
    /// Holds the prefab assets, not scene instances. Slot i belongs to m_popupNames[i], and null
    /// means the prefab is not cached. The typed LoadPopup uses the PopupName integer as the slot
    /// index.
    /// </summary>
    private List<GameObject> m_popupObjects = null; 									// Each popup is linked to a Prefab (look at the file : POPUPS.xml)
    /// <summary>
    /// Its order must follow the PopupName values, because LoadPopup(PopupName) reads
    /// m_popupNames[(int)name]. For example, PopupName.SMALL reads entry 8. Its length also sets
    /// the size of m_popupObjects in InitPopups.
    /// </summary>
    public List<string> m_popupNames; 											// list of names of all popups available in this current build.
    /// <summary>
    /// Loaded in Awake. UnloadPopup never clears these names, and LoadMenuPopups and
    /// LoadBattlePopups keep them when they unload everything else.
    /// </summary>
    public List<string> m_generalPopupNames;
    /// <summary>
    /// Loaded by LoadMenuPopups after the unload pass. Each entry must also appear in m_popupNames
    /// to get a valid slot.
    /// </summary>
    public List<string> m_menuPopupNames;
    /// <summary>
    /// Loaded by LoadBattlePopups after the unload pass. Each entry must also appear in
    /// m_popupNames to get a valid slot.
    /// </summary>
    public List<string> m_battlePopupNames;
    /// <summary>
    /// Names of full-screen startup backgrounds. ShowFullScreenLoading picks one at random for each
    /// startup screen.
    /// </summary>
    public List<string> m_loadingPopupNames;

    /// <summary>
    /// Each value is used as an index into m_popupNames and m_popupObjects, so it must match that
    /// list's order.
    /// </summary>
    public enum PopupName
    {
        INFO_POPUP = 0, // Medium popup	
        ITEM_WARNING_POPUP = 1, 		// Medium popup
        ITEM_INFO = 2, 					// Big popup
        OK_PICTURE_POPUP = 3, 			// Medium popup : Sprite + label
        OK_POPUP = 4, 					// Medium popup
        SHOP_BAGSLOTS_POPUP = 5, 		// Medium popup
        SHOP_LIST_POPUP = 6, 			// Big popup
        SHOP_STAMINA_POPUP = 7, 		// Big popup
        SMALL = 8, 						// Small popup
        FUSION_LEVELUP = 9, 			// Medium popup
        EVOLVE_LEVELUP = 10, 			// Medium popup
        ADD_FRIEND_POPUP = 11,
        LEADERBOARD_HELP_POPUP = 12,
        PRE_NEXT_BATTLE_POPUP = 13,
        PROMOTION_POPUP = 14, 			// Medium popup
        DAILY_BONUS_POPUP = 15, 		// Medium popup
        SUBTITLE_POPUP = 16, 			// Medium popup
        DEATHRETRY_POPUP = 17, 			// Medium popup
        DEATHRETRY_SNS_POPUP = 18, 		// Medium popup
        ACHIEVEMENT_CLAIM_POPUP = 19, 	// Medium popup
        DAILY_BONUS_CLAIM_POPUP = 20,   // Medium popup
        PET_HUNTING_INFO_POPUP = 21,
        VOLUME_SETTING_POPUP = 22,		// small popup
        BATTLE_PAUSE_POPUP = 23,		// Battle pausing popup
        ANNOUNCEMENT_POPUP = 24,        // Announcement popup
        DIAMOND_OK_POPUP = 25,          // Diamond gift popup with earned diamond(s)
        WEAPON_CHECK_POPUP = 26,        // Weapon check popup
        FRIEND_SELECT_POPUP = 27,       // Friend Select Popup
        LEADERBOARD_RESULT_POPUP = 28,  // Leaderboard result popup
        EVENT_DIFFICULTY_POPUP = 29,    // Event difficulty selection popup
        CREDIT_POPUP = 30,              // credit popup before launching the game
        DODGE_HINT1_POPUP = 31,         // Battle Popup
        DODGE_HINT2_POPUP = 32,         // Battle Popup
        SHOP_BATTLEPOINT_POPUP = 33,	// Shop battle pt Popup
        COLLECTION_VIEWER_POPUP = 34,	// Dark-Joker collection viewer Popup
        BATTLE_HELP_POPUP = 35,         // BATTLE HELP POPUP
        ANNOUNCEMENT_ITEM_POPUP = 36,   // Special Announcement for Item
        PLAYER_PROFILE_POPUP = 37,      // Player Profile
        PROMO_CODE_POPUP = 38,          // Promo Code
        PROMO_CLAIM_POPUP = 39,         // Promo Claimed
        HOLY_DIAMOND_POPUP = 40,        // Holy Diamond
        WEIBO_FRIEND_SELECT = 41,       // Weibo Invite

        #region If new ENUM WAS ADDED, MAKE SURE TO ADD TO POPUPS.XML
        /// <summary>
        /// Marks the end of the real values. Nothing in this class reads it.
        /// </summary>
        MAX
        #endregion
    }
    #endregion

    /// <summary>
    /// Returns the number of popups in the stack
    /// </summary>
    /// <returns>int</returns>
    public int GetPopupStackCount () { return ((m_popupStack == null) ? 0 : m_popupStack.Count); }
    /// <summary>
    /// Null between popups. Update sets it when it picks a stack entry, and DestroyCurrentPopup
    /// clears it.
    /// </summary>
    public Popup currentPopup { get { return m_currentPopup; } }
    /// <summary>
    /// True while any of the three loading objects is active. HideCurrentPopup reads it to skip
    /// re-enabling the menu cameras, and ShowLoadingPopupNetWait reads it to avoid stacking a
    /// second loading screen.
    /// </summary>
    public bool isLoading
    {
        get
        {
            return m_loadingPopupHourglass.active
                || m_loadingPopup.active
                || m_loadingWithMonsterBlade.active;
        }
    }

    /// <summary>
    /// Set only when still null, so a second controller never replaces the first.
    /// </summary>
    private static UIPopupController s_instance = null;
    public static UIPopupController Instance { get { return s_instance; } }

    public static int LoginCounter;

    #region Misc UI var
    
    /// <summary>
    /// The reusable record for the pre-created battle clear screen. It never enters m_popupStack,
    /// so Update never shows it. ShowBattleClearScreen and HideBattleClearScreen switch it on and
    /// off directly.
    /// </summary>
    private Popup m_popupBattleClear = new Popup();
    /// <summary>
    /// Also marks whether a popup is on screen. Update will not pick another stack entry while this
    /// is non-null.
    /// </summary>
    private Popup m_currentPopup = null;
    /// <summary>
    /// When false, Update activates only the popup root and leaves its children for the popup's own
    /// script. The battle result methods set it to false after their LoadPopup call, because
    /// LoadPopup(PopupName) and ShowGenericPopupMSG set it back to true.
    /// </summary>
    public bool m_SetActiveRecursively = true;
    /// <summary>
    /// Picture source for the stamina success and failure popups. ShowOkPicture copies its atlas
    /// and sprite name.
    /// </summary>
    public UISprite m_staminaSprite = null;
    public UISprite m_battlePointSprite = null;
    public UISprite m_bagSlotsSprite = null;
    float m_shopCellWidth = 0f;

    #endregion

    /// <summary>
    /// Encapsulates popup info so that we pass it around
    /// to the various functions the popup controller has.
    /// </summary>
    public class Popup
    {
        /// <summary>
        /// The scene instance that Update activates and DestroyCurrentPopup destroys or shrinks. It
        /// is not the cached prefab.
        /// </summary>
        public GameObject m_popupObj;
        public PopupName m_popupName;
        /// <summary>
        /// Invoked by OnYes before the popup is removed.
        /// </summary>
        public PopupCallback m_onYes;
        /// <summary>
        /// Invoked by OnNo before the popup is removed. The device back button uses OnNo when no
        /// m_onBack is set.
        /// </summary>
        public PopupCallback m_onNo;
        /// <summary>
        /// Invoked by OnClose after the popup has been hidden. OnCloseWithoutCallback never invokes
        /// it.
        /// </summary>
        public PopupCallback m_onClose;
        /// <summary>
        /// Invoked only by OnSNSRevive.
        /// </summary>
        public PopupCallback m_onSNSPopup;
        /// <summary>
        /// Invoked by OnGoBack. When set, the device back button prefers it over m_onNo and
        /// m_onClose.
        /// </summary>
        public PopupCallback m_onBack;
        public PopupCallback m_onOpt1;
        public PopupCallback m_onOpt2;
        public PopupCallback m_onOpt3;
        /// <summary>
        /// Stops a second button press from running a handler again while the popup is still
        /// closing. OnYes and OnNo set it from m_bAutoClose, and OnClose always sets it.
        /// </summary>
        public bool m_isClosed = false;
        /// <summary>
        /// When false, OnYes and OnNo run their callback but leave the popup queued and on screen.
        /// The popup can then be clicked again.
        /// </summary>
        public bool m_bAutoClose = true;
        /// <summary>
        /// When false, DestroyCurrentPopup keeps the instance alive but scales it to zero instead
        /// of destroying it.
        /// </summary>
        public bool m_autoDestroy = true;
    };
    #region Misc UI var

    /// <summary>
    /// SetParentToPopupController and SetPopupParentToPanel use it as the parent for every popup
    /// instance.
    /// </summary>
    public Transform Panel = null; //The parent for each popup object
    
    #endregion
	/// <summary>
	/// Used by the startup and tip modes. Full-screen background instances are parented under it.
	/// </summary>
	public GameObject m_loadingPopup = null;
    /// <summary>
    /// The loading object for OVERLAY_ONLY mode. Its LabelTop and LabelBottom children receive the
    /// two label keys.
    /// </summary>
    public GameObject m_loadingPopupHourglass = null;
    /// <summary>
    /// The loading object for FULLSCREEN_MONSTER_BLADE mode.
    /// </summary>
    public GameObject m_loadingWithMonsterBlade = null;

    #region Overridden Methods
    /// <summary>
    /// Called when the object is instantiated
    /// Also load default popups.
    /// </summary>
    public override void Awake()
    {
        // InitPopups must run before LoadPopups, because LoadPopups writes into m_popupObjects by
        // index. Clearing m_hasFocus lets the first Update show the first queued popup.
        base.Awake();
        if (s_instance == null)
        {
            s_instance = this;
        }

        InitPopups();
        LoadPopups(ref m_generalPopupNames);

        m_hasFocus = false;
    }

    // Start is called just before any of the
    // Update methods is called the first time.
    public override void Start()
    {
        base.Start();
    }
    #endregion

    #region Loading / Unloading Popups
    /// <summary>
    /// Initializes Popups
    /// </summary>
    void InitPopups ()
    {
        // objs
        m_popupObjects = new List<GameObject>();

        // Creates one empty slot per name. For example, 42 names give 42 null slots, matching the
        // indexes the enum uses.
        foreach( string id in m_popupNames )
        {
            m_popupObjects.Add( null );
        }
    }

    /// <summary>
    /// Pre-load all popups passed in via the parameter.
    /// </summary>
    /// <param name="_popupsName">List of popup names needed to be loaded.</param>
    void LoadPopups( ref List<string> _popupsName )
    {
        // Finds each slot by name. IndexOf returns the first match, and it returns -1 for a name
        // missing from m_popupNames, which is not a valid slot index. Every name passed in must
        // therefore also appear in m_popupNames.
        for ( int i = 0; i < _popupsName.Count; ++i )
        {
            string popupName = _popupsName[ i ];
            int index = m_popupNames.IndexOf( popupName );

            LoadPopup( _popupsName[i], index );
        }
    }
    
    /// <summary>
    /// (!!)Unload all popup EXCEPT those in the m_generalPopupNames and
    /// then load the Menu popups needed.
    /// </summary>
    public void LoadMenuPopups()
    {
        // Unloads first, then loads, so prefabs cached for battle are dropped while shared general
        // prefabs stay cached.
        UnloadExcept( m_generalPopupNames );
        LoadPopups( ref m_menuPopupNames );
    }

    /// <summary>
    /// (!!)Unload all popup EXCEPT those in the m_generalPopupNames and
    /// then load the Battle popups needed.
    /// </summary>
    public void LoadBattlePopups()
    {
        // Same order as LoadMenuPopups, but with the battle name list.
        UnloadExcept( m_generalPopupNames );
        LoadPopups( ref m_battlePopupNames );
    }
    
    /// <summary>
    /// Load a specific popup from the Resources
    /// </summary>
    /// <param name="_popupName">the popup name</param>
    void LoadPopup(PopupName _popupName)
    {
        // The enum value is the slot index. A value at or beyond the slot count logs a warning and
        // loads nothing.
        int index = ( int )_popupName;
        Dbg.Log("Loading Popup : " + _popupName, Dbg.NBLogType.UI_POPUP);

        if ( index < 0 || index >= m_popupObjects.Count )
        {
            Dbg.LogWarn("This popup cannot be loaded : " + _popupName, Dbg.NBLogType.COMMON_WARNING);
            return;
        }

        // An already cached prefab is reused, so repeated Show calls hit Resources only once until
        // the slot is cleared.
        if ( m_popupObjects[index] == null )
        {
            string path = m_pathFromResources + m_popupNames[index];
            m_popupObjects[index] = ( GameObject )Resources.Load( path );
        }

        // Every typed load turns recursive activation back on. A caller that needs root-only
        // activation must set the flag to false after this call.
        m_SetActiveRecursively = true;
    }

    /// <summary>
    /// Unload a specific popup.
    /// </summary>
    /// <param name="_popupName">Popup name</param>
    void UnloadPopup(PopupName _popupName)
    {
        // Clears only the cached prefab reference. Instances already on screen are not affected.
        int index = (int)_popupName;

        if (index < 0 || index >= m_popupObjects.Count)
        {
            Dbg.LogWarn("This popup cannot be unloaded : " + _popupName, Dbg.NBLogType.COMMON_WARNING);
            return;
        }

        string popupName = m_popupNames[index];

        // Popups in the general list keep their cached prefab, so they never need to be loaded
        // again after closing.
        if (!m_generalPopupNames.Contains(popupName))
        {
            m_popupObjects[index] = null;
        }
    }

    /// <summary>
    /// Load a popup object into the m_popupObjects array.
    /// </summary>
    /// <param name="_popupName">Name of the popup object</param>
    /// <param name="_index">index in m_popupObjects to copy to</param>
    void LoadPopup(string _popupName , int _index )
    {
        // Reloads without checking whether the slot is filled. If Resources.Load finds nothing at
        // the path, the slot is set to null.
        string path = m_pathFromResources + _popupName;
        m_popupObjects[_index] = ( GameObject )Resources.Load(path);
    }

    /// <summary>
    /// Moves the newest queued entry to the front so it shows next. For example, [A, B, C] becomes
    /// [C, A, B]. If A is on screen, it stays current and its close handler removes it by
    /// reference, leaving C first.
    /// </summary>
    public void MakeFirstPriority()
    {
        // With zero or one entries there is nothing to reorder.
        if ( m_popupStack == null || m_popupStack.Count <= 1 )
            return;

        int index = m_popupStack.Count;
        Popup temp = m_popupStack[ index - 1 ];
        m_popupStack.RemoveAt( index - 1 );
        m_popupStack.Insert( 0, temp );
    }
    
    /// <summary>
    /// Pre-load all popups so that there will be no
    /// delay when we do the instantiation.
    /// This is to avoid loading popups from xml files.
    /// </summary>
    public void LoadAll()
    {
        // Skips slots that are already filled, and stops with an error if m_popupNames has grown
        // past the slot count set in InitPopups.
        for ( int i = 0; i < m_popupNames.Count; ++i )
        {
            if ( i >= m_popupObjects.Count )
            {
                Dbg.LogError("Wrong popup Index.", Dbg.NBLogType.UI_POPUP);
                break;
            }
            if ( m_popupObjects[i] != null )
            {
                continue;
            }
            LoadPopup( m_popupNames[i], i );
        }
        Dbg.Log(" -- POPUP LOADED -- ", Dbg.NBLogType.UI_POPUP);
    }

    /// <summary>
    /// Unloads all the popups except those in the _popupToKeep
    /// </summary>
    /// <param name="_popupToKeep">Popups to keep</param>
    public void UnloadExcept(List<string> _popupToKeep = null)
    {
        // With a null keep list every slot is cleared, including general popups, which UnloadPopup
        // would keep.
        for (int i = 0; i < m_popupNames.Count; ++i)
        {
            string popupName = m_popupNames[i];
            if (_popupToKeep != null && _popupToKeep.Contains(popupName))
            {
                continue;
            }
            m_popupObjects[i] = null;
        }
        Dbg.Log(" -- POPUP UNLOADED -- ", Dbg.NBLogType.UI_POPUP);
    }
    #endregion
    
    #region Utilities
    /// <summary>
    /// Asserts a condition in a popup.
    /// </summary>
    /// <param name="p_condition">Condition to test</param>
    /// <param name="p_message">Message to display if not passed</param>
    /// <returns></returns>
    public bool AssertPopup(bool p_condition, string p_message)
    {
        // Returns Dbg.Assert's result unchanged, so callers can branch on it.
        bool ret = Dbg.Assert(p_condition, p_message);

        return ret;
    }
    #endregion


    #region Event Functions

    /// <summary>
    /// Updates the current popup to what's next in the stack
    /// </summary>
    public void Update()
    {
        // In startup mode the progress bar moves one step toward m_curProgress every frame, even
        // while no popup is queued.
        if (m_currentLoadingScreenMode == LoadingScreenMode.FULLSCREEN_STARTUP)
        {
            UpdateProgressBar();
        }
        
        // Returns when the queue is empty, when a popup is already current, or when focus is held.
        // Only after the previous popup is fully torn down does the next entry get shown.
        if ( m_popupStack != null && m_popupStack.Count == 0 ||
            ( m_currentPopup != null || m_hasFocus ) )
            return;

        // Taking focus before the popup is activated means the next frame's Update cannot pick the
        // same entry again.
        m_hasFocus = true;

        // Get the first in the list.
        m_currentPopup = m_popupStack[ 0 ];
        
        // Unlock the PopUpLayer 
        SetEnableLayer("PopUpLayer" , true);
        // enabling the object triggers the OnEnable function inside the
        // TweenPopup script (which enables the tweens (TweenScale, etc...))
        TweenPopup tp = null;
        if ( m_currentPopup != null && m_currentPopup.m_popupObj != null )
        {
            // Subtitles are shown without the dark overlay. OnClose and OnCloseWithoutCallback
            // skip the overlay fade-out for them in the same way.
            if ( m_currentPopup.m_popupName != PopupName.SUBTITLE_POPUP )
            {
                Dbg.Log("m_overlay actived", Dbg.NBLogType.COMMON_LOG);
                m_overlay.gameObject.active = true;
                m_overlay.SendMessage("FadeIn", null, SendMessageOptions.DontRequireReceiver );
            }

            // TweenPopup.Init runs while the object is still inactive, and OnEnter runs after
            // activation, so the enter tween starts from its prepared state.
            tp = m_currentPopup.m_popupObj.GetComponent<TweenPopup>();
            if( tp )
                tp.Init();

            // Root-only activation leaves the children to the popup's own script. The battle
            // result popups use this.
            if ( m_SetActiveRecursively )
                m_currentPopup.m_popupObj.SetActiveRecursively(true);
            else
                m_currentPopup.m_popupObj.active = true;

            Dbg.Log(" SetCurrent Popup : " + m_currentPopup.m_popupName.ToString(), Dbg.NBLogType.COMMON_LOG);

            if (tp)
                tp.OnEnter();
        }
    }

    /// <summary>
    /// With a TweenPopup present, destruction waits for the exit tween through the OnExit callback.
    /// Until then m_currentPopup and m_hasFocus stay set, and the next popup cannot appear.
    /// </summary>
    public void HideCurrentPopup()
    {
        if ( m_currentPopup != null )
        {
            TweenPopup tp = m_currentPopup.m_popupObj.GetComponent<TweenPopup>();
            if ( tp )
                tp.OnExit( DestroyCurrentPopup );
            else
                DestroyCurrentPopup();
        }
        
        // Callers remove the popup from the stack before calling this. A count of zero therefore
        // means nothing else is waiting, and the main menu and bars cameras can take input again.
        if (m_popupStack.Count <= 0 && !isLoading && MainMenu.Instance != null)
        {
            UnityEngine.Camera mainCamera = MainMenu.Instance.GetMainMenuCamera();
            if (mainCamera != null)
            {
                UICamera uiCamMain = mainCamera.GetComponent<UICamera>();
                if (uiCamMain != null && (!uiCamMain.enabled))
                {
                    uiCamMain.enabled = true;
                    Dbg.Log("Enable the main menu UI camera", Dbg.NBLogType.COMMON_LOG);
                }
            }

            UnityEngine.Camera barsCamera = MainMenu.Instance.GetBarsCamera();
            if (null != barsCamera)
            {
                UICamera uiCamBars = barsCamera.GetComponent<UICamera>();
                if (null != uiCamBars && (false == uiCamBars.enabled))
                {
                    uiCamBars.enabled = true;
                    Dbg.Log("Enable the bars UI camera", Dbg.NBLogType.COMMON_LOG);
                }
            }
        }
    }

    /// <summary>
    /// Clearing m_currentPopup and m_hasFocus is what lets Update show the next entry. A popup
    /// whose m_autoDestroy is false keeps its instance, scaled to zero, and this class stops
    /// tracking it.
    /// </summary>
    void DestroyCurrentPopup()
    {
        if ( m_currentPopup != null )
        {
            if ( m_currentPopup.m_autoDestroy )
                Destroy( m_currentPopup.m_popupObj );
            else
            {
                if ( null != m_currentPopup.m_popupObj )
                    m_currentPopup.m_popupObj.transform.localScale = Vector3.zero;
            }
        }
        
        m_currentPopup = null;
        m_hasFocus = false;
    }

    /// <summary>
    /// Enable/disable the UIButtonMessage of the
    /// current Popup.
    /// </summary>
    /// <param name="p_enable">Bool whether enabling or disabling</param>
    public void EnableCurPopupButtons(bool p_enable)
    {
        if (m_currentPopup != null)
        {
            UIButtonMessage[] uibtns = m_currentPopup.m_popupObj.GetComponentsInChildren<UIButtonMessage>();
            
            if (uibtns != null)
            {
                foreach (UIButtonMessage btn in uibtns)
                {
                    btn.enabled = p_enable;
                    Dbg.Log("Disabled the UIButtonMessage of button : " + btn.gameObject.name, Dbg.NBLogType.COMMON_LOG);
                }
            }
        }
    }

    /// <summary>
    /// Yes macro function
    /// Use this to invoke a Yes callback on a popup.
    /// </summary>
    void OnYes()
    {
        // The handlers here are private. They are reached by the button messages that
        // SetMessageTarget points at this object, or from OnDeviceBackButtonPressed.
        if ( m_popupStack.Count == 0 || m_currentPopup == null )
            return;

        if (m_currentPopup.m_isClosed == true)
            return;

        // An auto-closing popup is marked closed before its callback runs, so a second click
        // during the exit tween returns early. A popup with m_bAutoClose false stays clickable.
        m_currentPopup.m_isClosed = m_currentPopup.m_bAutoClose;

        Messenger.Invoke("yes_click");

        // The callback runs while the popup is still current and queued. A popup it opens is added
        // behind the current one.
        if ( m_currentPopup.m_onYes != null )
            m_currentPopup.m_onYes();

        // Checks again because the callback may already have closed the popup, for example through
        // CloseCurrentPopup, or may have left it open on purpose.
        if ( m_currentPopup == null || !m_currentPopup.m_bAutoClose )
            return;

        Dbg.Log("m_overlay SendMessage FadeOut", Dbg.NBLogType.COMMON_LOG);
        m_overlay.SendMessage("FadeOut", null, SendMessageOptions.DontRequireReceiver);

        // The entry is removed before HideCurrentPopup so that its empty-stack check sees the
        // count after closing. UnloadPopup only drops the prefab cache, so the instance is still
        // available to hide.
        m_popupStack.Remove( m_currentPopup );
        Dbg.Log(" Close popup OnYes : " + m_currentPopup.m_popupName.ToString(), Dbg.NBLogType.COMMON_LOG);
        UnloadPopup( m_currentPopup.m_popupName );
        HideCurrentPopup();
        SingletonComponent<SoundManager>.Instance.PlayPlaylist( "list_ui_popup_ok", 0.5f);
    }

    /// <summary>
    /// No macro function
    /// Use this to invoke a No callback on a popup.
    /// </summary>
    void OnNo()
    {
        // Mirrors OnYes, but with m_onNo, the no_click event and the cancel sound.
        if ( m_popupStack.Count == 0 || m_currentPopup == null )
            return;

        if (m_currentPopup.m_isClosed == true)
            return;

        // Same closed-flag rule as OnYes: only auto-closing popups are locked against a second
        // click.
        m_currentPopup.m_isClosed = m_currentPopup.m_bAutoClose;

        Messenger.Invoke("no_click");

        if ( m_currentPopup.m_onNo != null )
            m_currentPopup.m_onNo();

        // The callback may have closed the popup itself, or the popup may stay open by design.
        if ( m_currentPopup == null || !m_currentPopup.m_bAutoClose )
            return;

        Dbg.Log("m_overlay SendMessage FadeOut", Dbg.NBLogType.COMMON_LOG);
        m_overlay.SendMessage("FadeOut", null, SendMessageOptions.DontRequireReceiver);

        m_popupStack.Remove( m_currentPopup );
        Dbg.Log(" Close popup OnNo : " + m_currentPopup.m_popupName.ToString(), Dbg.NBLogType.COMMON_LOG);
        UnloadPopup( m_currentPopup.m_popupName );
        HideCurrentPopup();
        SingletonComponent<SoundManager>.Instance.PlayPlaylist( "list_ui_popup_cancel", 0.5f);
    }

    /// <summary>
    /// Close macro function
    /// Use this to invoke a Close callback on a popup.
    /// </summary>
    void OnClose()
    {
        // Unlike OnYes and OnNo, closing always sets m_isClosed, whatever m_bAutoClose says.
        if ( m_popupStack.Count == 0 || m_currentPopup == null )
            return;

        if (m_currentPopup.m_isClosed == true)
            return;

        m_currentPopup.m_isClosed = true;

        if (m_currentPopup.m_popupName != PopupName.SUBTITLE_POPUP)
        {
            Dbg.Log("m_overlay SendMessage FadeOut", Dbg.NBLogType.COMMON_LOG);
            m_overlay.SendMessage("FadeOut", null, SendMessageOptions.DontRequireReceiver);
        }

        m_popupStack.Remove( m_currentPopup );

        // The callback is saved before HideCurrentPopup, because without a tween that call clears
        // m_currentPopup at once, and m_onClose could no longer be read from it.
        PopupCallback temp = m_currentPopup.m_onClose;
        Dbg.Log(" Close popup OnClose : " + m_currentPopup.m_popupName.ToString(), Dbg.NBLogType.COMMON_LOG);

        UnloadPopup( m_currentPopup.m_popupName );
        HideCurrentPopup();
        // The close callback runs after the popup has left the stack and started hiding, unlike
        // OnYes and OnNo. A popup it opens therefore queues after this one is gone.
        if ( temp != null )
            temp();
        SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_cancel", 0.5f);
    }

    /// <summary>
    /// Picks one action for the device back button: wait if a tween is running, then a special case
    /// for the weapon check, then m_onBack, then m_onNo, otherwise a plain close.
    /// </summary>
    void OnDeviceBackButtonPressed()
    {
        Popup currentPopup = this.currentPopup;

	    Dbg.Log( "OnDeviceBackButtonPressed()",Dbg.NBLogType.COMMON_LOG ); 

        // do nothing if still playing close animation.
        if (currentPopup != null)
        {
            // The achievement claim popup is closed by back even while tweens are running.
            bool exclude = (currentPopup.m_popupName == PopupName.ACHIEVEMENT_CLAIM_POPUP);

            // Any enabled UITweener anywhere under this object's hierarchy counts as an animation
            // still in progress.
            UITweener[] temp = this.gameObject.GetComponentsInChildren<UITweener>();
            bool _isTweening = false;
            for (int i = 0; i < temp.Length; i++)
            {
                _isTweening = _isTweening || temp[i].enabled;
            }

            if (_isTweening && !exclude)
                return;

            Dbg.Log("Popup is not tweening", Dbg.NBLogType.COMMON_LOG);
            // For the weapon check popup, m_onClose holds the continue callback from
            // ShowWeaponCheck. It is cleared first so that back closes the popup without
            // continuing.
            if (currentPopup.m_popupName == PopupName.WEAPON_CHECK_POPUP)
            {
                currentPopup.m_onClose = null;
                OnClose();
            }
            else if (currentPopup.m_onBack != null)
            {
                OnGoBack();
            }
            else if (currentPopup.m_onNo != null)
            {
                OnNo();
            }
            else
            {
                OnClose();
            }
        }
    }

    /// <summary>
    /// Closes without the m_isClosed guard and without invoking any callback. The popup still
    /// leaves the stack, loses its prefab cache and is hidden.
    /// </summary>
    public void OnCloseWithoutCallback()
    {
        if ( m_popupStack.Count == 0 || m_currentPopup == null )
            return;
        
        if (m_currentPopup.m_popupName != PopupName.SUBTITLE_POPUP)
        {
            Dbg.Log("m_overlay SendMessage FadeOut", Dbg.NBLogType.COMMON_LOG);
            m_overlay.SendMessage("FadeOut", null, SendMessageOptions.DontRequireReceiver);
        }

        m_popupStack.Remove( m_currentPopup );
        Dbg.Log(" Close popup OnClose : " + m_currentPopup.m_popupName.ToString(), Dbg.NBLogType.COMMON_LOG);
        UnloadPopup( m_currentPopup.m_popupName );
        HideCurrentPopup();
        SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_cancel", 0.5f);
    }

    /// <summary>
    /// Has no m_isClosed guard, and it closes whatever m_bAutoClose says. The entry is removed
    /// before m_onSNSPopup runs, so a popup the callback opens still waits behind this one until it
    /// is hidden.
    /// </summary>
    void OnSNSRevive()
    {
        Dbg.Log("Do SNS Revive", Dbg.NBLogType.COMMON_LOG);
        if (m_popupStack.Count == 0 || m_currentPopup == null)
            return;

        Messenger.Invoke("yes_click");

        Dbg.Log("m_overlay SendMessage FadeOut", Dbg.NBLogType.COMMON_LOG);
        m_overlay.SendMessage("FadeOut", null, SendMessageOptions.DontRequireReceiver);

        m_popupStack.Remove(m_currentPopup);

        // The death-retry popup sets this callback to null during the tutorial, and then this step
        // does nothing.
        if (m_currentPopup.m_onSNSPopup != null)
            m_currentPopup.m_onSNSPopup();

        Dbg.Log(" Close popup OnYes : " + m_currentPopup.m_popupName.ToString(), Dbg.NBLogType.COMMON_LOG);
        UnloadPopup(m_currentPopup.m_popupName);
        HideCurrentPopup();
        SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_ok", 0.5f);
    }

    /// <summary>
    /// 返回上一个面板
    /// </summary>
    void OnGoBack()
    {
	    Dbg.Log("Going back to previous popup",Dbg.NBLogType.COMMON_LOG);

        // Same order as OnSNSRevive: the entry is removed before m_onBack runs, then the popup is
        // unloaded and hidden whatever m_bAutoClose says.
        if (m_popupStack.Count == 0 || m_currentPopup == null)
            return;

        Messenger.Invoke("yes_click");

        Dbg.Log("m_overlay SendMessage FadeOut", Dbg.NBLogType.COMMON_LOG);
        m_overlay.SendMessage("FadeOut", null, SendMessageOptions.DontRequireReceiver);

        m_popupStack.Remove(m_currentPopup);

        if (m_currentPopup.m_onBack != null)
            m_currentPopup.m_onBack();

        Dbg.Log(" Close popup OnYes : " + m_currentPopup.m_popupName.ToString(), Dbg.NBLogType.COMMON_LOG);
        UnloadPopup(m_currentPopup.m_popupName);
        HideCurrentPopup();
        SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_ok", 0.5f);
    }

    /// <summary>
    /// Close the current Popup.
    /// </summary>
    public void CloseCurrentPopup()
    {
        // Goes through OnClose, so the m_isClosed guard applies and m_onClose runs after the hide.
        OnClose();
    }

    /// <summary>
    /// Returns whether this object has focus.
    /// </summary>
    /// <returns>True if UIPopupController has focus, false if not.</returns>
    public bool HasFocus()
    {
        return m_hasFocus;
    }
    /// <summary>
    /// True from the moment Update picks a popup until DestroyCurrentPopup or HidePopup clears it.
    /// Update shows nothing while it is set.
    /// </summary>
    bool m_hasFocus = false;
    #endregion
    /// <summary>
    /// Setting transform.parent keeps the world position, so the prefab's local position is saved
    /// and restored to keep its offset under Panel. The instance is then deactivated so that Update
    /// can activate it when its turn comes.
    /// </summary>
    void SetParentToPopupController(GameObject _go)
    {
        Vector3 oriPos = _go.transform.localPosition;
        _go.transform.parent = Panel;
        _go.transform.localScale = Vector3.one;
        _go.transform.localPosition = oriPos ;
        _go.SetActiveRecursively ( false );
    }

    /// <summary>
    /// Points every button at this object, so the OnYes, OnNo and OnClose messages arrive here. It
    /// also parents and deactivates the popup. Popups that only call SetParentToPopupController
    /// keep the button targets set in their prefab.
    /// </summary>
    void SetMessageTarget(GameObject _gao)
    {
        UIButtonMessage[] uxMessages = _gao.GetComponentsInChildren<UIButtonMessage>( true ); // true to include disabled components.
        foreach ( UIButtonMessage uxMessage in uxMessages )
        {
            uxMessage.target = gameObject;
        }
        SetParentToPopupController( _gao );
    }

    /// <summary>
    /// Points each button at the popup root, so the popup's own component receives its messages,
    /// not this controller. The call without includeInactive covers only components on active
    /// objects.
    /// </summary>
    public void SetMessageTargetToBtnParent(GameObject p_parent)
    {
        UIButtonMessage[] uxMessages = p_parent.GetComponentsInChildren<UIButtonMessage>( );

        foreach ( UIButtonMessage uxMessage in uxMessages )
        {
            uxMessage.target = p_parent;
        }
    }

    /// <summary>
    /// Unlike SetParentToPopupController, it keeps neither the local position nor the active state.
    /// Callers reapply the position themselves.
    /// </summary>
    public void SetPopupParentToPanel(GameObject p_parent)
    {
        p_parent.transform.parent = Panel;
        p_parent.transform.localScale = Vector3.one;
    }

    #region Popups

    /// <summary>
    /// The picture popup takes its atlas and sprite from another sprite. MakePixelPerfect runs last
    /// so that the size comes from the newly assigned sprite.
    /// </summary>
    void ShowOkPicture ( UISprite _uiSprite, string _localizationKey, PopupCallback _onClose = null )
    {
        LoadPopup( PopupName.OK_PICTURE_POPUP ); // Should already loaded. only there just in case it wasn't preloaded.

        Popup popup = new Popup();
        GameObject popupGao = ( GameObject ) Instantiate( m_popupObjects[ ( int ) PopupName.OK_PICTURE_POPUP ] );

        UISprite popupSprite = popupGao.transform.FindChild( "ITEM_SPRITE" ).GetComponent<UISprite>();
        NBUILocalize popupDesc = popupGao.transform.FindChild( "DESC_TXT" ).GetComponent<NBUILocalize>();

        // Without the sprite child, the instance is destroyed and nothing is queued, so _onClose
        // is never called.
        if ( popupSprite == null )
        {
            popup = null;
            Destroy( popupGao );
            popupGao = null;
            Dbg.LogError( "UIPopupController : --> Could not find UISprite object with name ITEM_SPRITE in this prefab <--" , Dbg.NBLogType.UI_POPUP);
            return;
        }

        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.OK_PICTURE_POPUP;
        popup.m_onYes = null;
        popup.m_onNo = null;
        popup.m_onClose = _onClose;

        SetMessageTarget( popupGao );
        m_popupStack.Add( popup );

        popupSprite.atlas = _uiSprite.atlas;
        popupSprite.spriteName = _uiSprite.spriteName;
        popupDesc.Key = _localizationKey;

        popupSprite.MakePixelPerfect();
    }

    /// <summary>
    /// The title and text are localization keys set on NBUILocalize. A non-empty custom button key
    /// replaces the label key under BTN_OK, and an empty or null key leaves the prefab's own label.
    /// Only m_onClose is stored.
    /// </summary>
    public void ShowOKPopupMSG(string title, string txt, PopupCallback onClose = null, string p_customButtonText = null)
    {
        LoadPopup(PopupName.OK_POPUP); // Should already loaded. only there just in case it wasn't preloaded.

        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.OK_POPUP]);

        NBUILocalize popupHeader = popupGao.transform.FindChild("HEADER_TXT").GetComponent<NBUILocalize>();
        NBUILocalize popupDesc = popupGao.transform.FindChild("DESC_TXT").GetComponent<NBUILocalize>();

        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.OK_POPUP;
        popup.m_onYes = null;
        popup.m_onNo = null;
        popup.m_onClose = onClose;

        if (p_customButtonText != null && p_customButtonText.Length > 0)
        {
            Dbg.Assert((popupGao), "Missing reference." );
            Transform btnYes = popupGao.transform.FindChild( "BTN_OK" );
            if ( btnYes )
            {
                NBUILocalize nbl = btnYes.GetComponentInChildren<NBUILocalize>();
                if ( nbl )
                    nbl.Key = p_customButtonText;
            }
        }

        SetMessageTarget(popupGao);

        popupHeader.Key = title;
        popupDesc.Key = txt;

        m_popupStack.Add(popup);
    }

    public void ShowInvalidDevice()
    {
        // A wrapper around ShowOKPopupMSG with fixed keys and no callback.
        ShowOKPopupMSG( "common_info", "common_invalid_device" );
    }

    /// <summary>
    /// The title is translated here and passed as text, not as a key. In the first-time tutorial
    /// the exit button is disabled. The popup is still queued when the BattlePausePopup component
    /// is missing.
    /// </summary>
    public void ShowBattlePausePopup ( string txt, PopupCallback onYes, PopupCallback onNo, PopupCallback onClose = null, bool p_isFirstTimeTutorial = false, BattlePausePopup.PauseTab p_defaultTab = BattlePausePopup.PauseTab.COMBOS, BattlePausePopup.Mode p_mode = BattlePausePopup.Mode.BATTLE_PAUSE )
    {
        LoadPopup( PopupName.BATTLE_PAUSE_POPUP );

        Popup popup = new Popup();
        GameObject popupGao = ( GameObject ) Instantiate( m_popupObjects[ ( int ) PopupName.BATTLE_PAUSE_POPUP ] );

        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.BATTLE_PAUSE_POPUP;
        popup.m_onYes = onYes;
        popup.m_onNo = onNo;
        popup.m_onClose = onClose;

        SetMessageTarget( popupGao );

        
        BattlePausePopup bpp = popupGao.GetComponent<BattlePausePopup>();
        if ( bpp != null )
        {
            bpp.SetTitle( SingletonComponent<NBLocalization>.Instance.Get( txt ) );
            bpp.m_Mode = p_mode;
            bpp.m_defaultShowingTab = p_defaultTab;
            bpp.SetButtonCallbackTarget();

            if ( p_isFirstTimeTutorial )
            {
                UIButton btn = bpp.m_exitBtn;
                if ( btn )
                    btn.isEnabled = false;
            }
        }

        m_popupStack.Add( popup );
    }

    /// <summary>
    /// A one-line message with optional yes, no and close callbacks. SetMessageTarget sends its
    /// buttons to this controller's handlers.
    /// </summary>
    public void ShowSmallPopupMSG(string txt, PopupCallback onYes = null, PopupCallback onNo = null, PopupCallback onClose = null)
    {
        LoadPopup(PopupName.SMALL); // Should already loaded. only there just in case it wasn't preloaded.

        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.SMALL]);

        NBUILocalize popupDesc = popupGao.transform.FindChild("DESC_TXT").GetComponent<NBUILocalize>();

        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.SMALL;
        popup.m_onYes = onYes;
        popup.m_onNo = onNo;
        popup.m_onClose = onClose;

        SetMessageTarget(popupGao);

        popupDesc.Key = txt;

        m_popupStack.Add(popup);
    }

    /// <summary>
    /// Sets the description and both button labels to the given keys. Each child lookup is skipped
    /// quietly when the child or its NBUILocalize is missing.
    /// </summary>
    public void ShowGenericPopupMSG(string p_descKey, string p_yesKey, string p_noKey , PopupCallback onYes = null, PopupCallback onNo = null, PopupCallback onClose = null)
    {
        LoadPopup(PopupName.SMALL); // Should already loaded. only there just in case it wasn't preloaded.

        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.SMALL]);
        if (popupGao == null)
        {
            Dbg.LogError("Failed to instantiate popup", Dbg.NBLogType.COMMON_ERROR);
        }

        Transform btnYes = popupGao.transform.FindChild("DESC_TXT");
        if(btnYes!=null)
        {
            NBUILocalize yesText = btnYes.GetComponent<NBUILocalize>() ;
            if(yesText != null)
                yesText.Key = p_descKey ;
        }

        Transform btnYesText = popupGao.transform.FindChild("BTN_YES");
        if(btnYesText!=null)
        {
            NBUILocalize yesText = btnYesText.GetComponentInChildren<NBUILocalize>() ;
            if(yesText != null)
                yesText.Key = p_yesKey ;
        }
        
        Transform btnNoText = popupGao.transform.FindChild("BTN_NO");
        if(btnNoText!=null)
        {
            NBUILocalize noText = btnNoText.GetComponentInChildren<NBUILocalize>() ;
            if(noText != null)
                noText.Key = p_noKey ;
        }

        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.SMALL;
        popup.m_onYes = onYes;
        popup.m_onNo = onNo;
        popup.m_onClose = onClose;

        SetMessageTarget(popupGao);

        // Inserted at the front, so it shows right after the current popup, ahead of earlier
        // queued ones. For example, with A showing and B queued, the order [G, A, B] shows G once
        // A is removed.
        m_popupStack.Insert( 0, popup ) ;
        m_SetActiveRecursively = true ;
    }


    /// <summary>
    /// Gives the BG child of the given button a grey sprite. It returns without change when the
    /// child or its UISprite is missing.
    /// </summary>
    private void SetWarCryButton(Transform snsButtonTran)
    {
        Transform background = snsButtonTran.FindChild("BG");
        if (background == null)
            return;

        UISprite bgSprite = background.gameObject.GetComponent<UISprite>();
        if(bgSprite == null)
            return;

        bgSprite.spriteName = "buttons/grey_btn";
    }

    public void ShowDodgeHintPopup( DodgeHintType p_type, PopupCallback p_onClose = null )
    {
        // This starting value is also the fallback for any DodgeHintType outside the two cases.
        PopupName popupName = PopupName.DODGE_HINT1_POPUP;

        switch ( p_type )
        {
            case DodgeHintType.StraightAttack:
                popupName = PopupName.DODGE_HINT1_POPUP;
                break;
            case DodgeHintType.Directions:
                popupName = PopupName.DODGE_HINT2_POPUP;
                break;
        }

        LoadPopup( popupName );

        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate( m_popupObjects[ (int) popupName ] );
        
        if ( popupGao == null )
        {
            Dbg.Assert( false, "Failed to instantiate popup" );
            return;
        }

        popup.m_popupObj = popupGao;
        popup.m_popupName = popupName;
        popup.m_onYes = null;
        popup.m_onNo = null;
        popup.m_onClose = p_onClose;

        SetMessageTarget( popupGao );

        m_popupStack.Add( popup );
    }

    /// <summary>
    /// Queues the death-retry popup with a random battle tip. During the tutorial it uses the
    /// free-revive text, locks the SNS and give-up buttons and drops their callbacks. It also shows
    /// the player's premiumCurrency.
    /// </summary>
    public void ShowOnDeathRetryPopup(string txt, PopupCallback onYes, PopupCallback onNo, PopupCallback onSNS, PopupCallback onClose = null)
    {
        LoadPopup(PopupName.DEATHRETRY_POPUP); // Should already loaded. only there just in case it wasn't preloaded.

        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.DEATHRETRY_POPUP]);

        if ( popupGao == null )
        {
            Dbg.Assert( false, "Failed to instantiate popup" );
            return;
        }

        Transform retryTipsTran = popupGao.transform.FindChild("RETRY_TIPS");
        Dbg.Assert( retryTipsTran, "Transform not found" );
        if(retryTipsTran != null)
        {
            // pick a random loading key
            NBUILocalize currentTips = retryTipsTran.GetComponent<NBUILocalize>();
            if ( currentTips != null )
            {
                currentTips.Key = GetRandomBattleTipKey() ;
            }    
        }
        PlayerData playerdata = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        TutorialManager tutorialMgr = SingletonComponent<TutorialManager>.Instance;
        // True when the TutorialManager exists and has not completed Tutorial.State.All. Without a
        // manager, the tutorial rules are skipped.
        bool isInTutorial = (tutorialMgr != null && (false == tutorialMgr.IsCompleted(Tutorial.State.All)));


        Transform retryText = popupGao.transform.FindChild("DESC_TXT");
        if ( retryText != null )
        {
            UILabel currentRetryText = retryText.GetComponent<UILabel>();
            if (currentRetryText != null && null != SingletonComponent<PlayerDataManager>.Instance)
            {
                int currentPGC = playerdata.m_userData.premiumCurrency;
                int toBuyPGC = GLOBAL.GAME_SETTINGS.death_retry_cost;
                string keyStr = ""; 
                if (isInTutorial)
                {
                    keyStr = "death_retry_main_desc_free";
                }
                else
                {
                    keyStr = "death_retry_main_desc";
                }
                
                string _localizeStr = (SingletonComponent<NBLocalization>.Instance != null) ? SingletonComponent<NBLocalization>.Instance.Get(keyStr) : string.Empty;
                // An empty localized string leaves the label text as it was in the prefab.
                if(_localizeStr != string.Empty)
                {
                    // The text is formatted only when it holds both the {0 and {1 markers. For
                    // example, "Retry for {0}, you have {1}" with a cost of 50 and premiumCurrency
                    // of 120 becomes "Retry for 50, you have 120". Otherwise the text is used as
                    // is.
                    if(_localizeStr.Contains("{0") && _localizeStr.Contains("{1"))
                    {
                        currentRetryText.text = string.Format(_localizeStr, toBuyPGC, currentPGC);
                    }
                    else
                    {
                        currentRetryText.text = _localizeStr;
                    }
                }
            }
        }

        DeathRetryPopup deathRetryPopup = popupGao.GetComponent<DeathRetryPopup>();
        if( deathRetryPopup != null)
        {
            if (isInTutorial)
            {
                deathRetryPopup.SetReviveDescFree();
                if (null != deathRetryPopup.m_snsButton)
                {
                    UIButton snsBtn = deathRetryPopup.m_snsButton.GetComponent<UIButton>();
                    if (null != snsBtn)
                    {
                        // The button is locked and the callback set to null together, so
                        // OnSNSRevive finds nothing to invoke even if the message still arrives.
                        snsBtn.isLocked = true;
                        onSNS = null;
                    }
                }
                if (null != deathRetryPopup.m_giveupButton)
                {
                    UIButton giveUpBtn = deathRetryPopup.m_giveupButton.GetComponent<UIButton>();
                    if (null != giveUpBtn)
                    {
                        // As with the SNS button, OnNo finds a null m_onNo and only closes the
                        // popup.
                        giveUpBtn.isLocked = true;
                        onNo = null;
                    }
                }
            }
            deathRetryPopup.SetCurrentPgcAmount(playerdata.m_userData.premiumCurrency);
            
        }
        

        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.DEATHRETRY_POPUP;
        popup.m_onYes = onYes;
        popup.m_onNo = onNo;
        popup.m_onClose = onClose;
        popup.m_onSNSPopup = onSNS;
        

        SetMessageTarget(popupGao);

        m_popupStack.Add(popup);
    }

    /// <summary>
    /// The invite callback is stored as m_onYes with m_bAutoClose false. OnYes runs it without
    /// closing the popup, so leaving goes through m_onBack, which the device back button reaches
    /// through OnGoBack.
    /// </summary>
    public void ShowOnDeathRetryViaSNSPopup(string txt, PopupCallback oninvite, PopupCallback onBack)
    {
        LoadPopup(PopupName.DEATHRETRY_SNS_POPUP); // Should already loaded. only there just in case it wasn't preloaded.

        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.DEATHRETRY_SNS_POPUP]);

        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.DEATHRETRY_SNS_POPUP;
        popup.m_onYes = oninvite;
        popup.m_onNo = null;
        popup.m_onClose = null;
        popup.m_onBack = onBack;
        popup.m_bAutoClose = false;

        SetMessageTarget(popupGao);

        m_popupStack.Add(popup);
    }

    /// <summary>
    /// Joins the retry prompt and the given message with a newline. The finished text is passed on
    /// as the description key, with _retry as yes and _abort as no.
    /// </summary>
    public void ShowNoNetRetryInfo( string _infoKey , PopupCallback _retry = null, PopupCallback _abort = null)
    {
        string _infoMsg = SingletonComponent<NBLocalization>.Instance.Get( _infoKey );
        string _optMsg = SingletonComponent<NBLocalization>.Instance.Get( "common_prompt_nonet_retry") +"\n" + _infoMsg;
        ShowMediumPopupMSG("common_error", _optMsg, _retry, _abort);
    }

    public void ShowNoNetRetry( PopupCallback _retry = null, PopupCallback _abort = null)
    {
        ShowMediumPopupMSG("common_error", "common_prompt_nonet_retry", _retry, _abort);
    }

    public void ShowNoNetMessage(PopupCallback p_close = null)
    {
        ShowOKPopupMSG( "common_error", "common_prompt_nonet_retry", p_close);
    }

    public void ShowServerGenericError( PopupCallback p_close = null , int p_error = 0 )
    {
        // With no callback, OnClose is used as the close callback. It runs again after the hide,
        // and its stack and m_isClosed guards decide whether anything more gets closed.
        if ( p_close == null )
            p_close += OnClose;

        // 0 shows the plain generic message and -11 shows the timeout text. Any other code is
        // prefixed to the generic text, for example 503 becomes "[Error:503] " followed by the
        // translated message. That finished text is used as the key.
        if ( p_error == 0 ) 
            ShowOKPopupMSG( "common_error", "server_generic_error" , p_close );
        else if ( p_error == -11 )//timeout error
            ShowOKPopupMSG( "common_error", "[Error:" +p_error + "] " + SingletonComponent<NBLocalization>.Instance.Get( "server_generic_timeout") , p_close);
        else
            ShowOKPopupMSG( "common_error", "[Error:"+p_error + "] "+ SingletonComponent<NBLocalization>.Instance.Get( "server_generic_error" ) , p_close);
    }

    public void ShowServerError( string p_key , PopupCallback p_close = null, int p_error = 0)
    {
        // For code 0 the key is ignored, and a medium popup with only a close callback is shown.
        // For -11 the timeout text is shown. Any other code uses the translated p_key.
        if ( p_error == 0 ) 
            ShowMediumPopupMSG( "common_error", "server_generic_error" , null, null, p_close);
        else if ( p_error == -11 )//timeout error
            ShowOKPopupMSG( "common_error", "[Error:" +p_error + "] "+ SingletonComponent<NBLocalization>.Instance.Get( "server_generic_timeout") , p_close);
        else
            ShowOKPopupMSG( "common_error", "[Error:"+p_error + "] "+ SingletonComponent<NBLocalization>.Instance.Get( p_key ) , p_close);
 
    }

    public void ShowServerGenericErrorRetry( PopupCallback p_retry = null, PopupCallback p_close = null, int p_error = 0)
    {
        // The timeout branch uses an OK popup, so p_retry is not offered for code -11. The other
        // branches pass p_retry as yes and p_close as no.
        if ( p_error == 0 ) 
            ShowMediumPopupMSG( "common_error", "server_generic_error" , p_retry, p_close);
        else if ( p_error == -11 )
            ShowOKPopupMSG( "common_error", "[Error:" +p_error + "] "+ SingletonComponent<NBLocalization>.Instance.Get( "server_generic_timeout") , p_close);
        else
            ShowMediumPopupMSG( "common_error", "[Error:"+p_error+ "] " + SingletonComponent<NBLocalization>.Instance.Get( "server_generic_error" ) , p_retry, p_close);
 
    }
    
    public void ShowServerErrorRetry( string p_key, PopupCallback p_retry = null, PopupCallback p_close = null, int p_error = 0)
    {
        // Every branch uses the medium popup, so retry stays available, including on timeout.
        if ( p_error == 0 ) 
            ShowMediumPopupMSG( "common_error", "server_generic_error" , p_retry, p_close);
        else if ( p_error == -11 )//timeout error
            ShowMediumPopupMSG( "common_error", "[Error:" +p_error + "] "+ SingletonComponent<NBLocalization>.Instance.Get( "server_generic_timeout") , p_retry, p_close);
        else
            ShowMediumPopupMSG( "common_error", "[Error:"+p_error+"] " + SingletonComponent<NBLocalization>.Instance.Get( p_key ) , p_retry, p_close);
    }

    public void ShowTimeoutForceRetry( PopupCallback _retry )
    {
        // The only button closes the popup, and its close callback is the retry, so the user has
        // to retry.
        ShowOKPopupMSG("common_error", "server_generic_timeout", _retry);
    }

    public void ShowNoNetForceRetry( PopupCallback _retry )
    {
        ShowOKPopupMSG("common_error", "common_prompt_nonet_retry", _retry);
    }

    public void ShowTimeoutRetryOrRestart(PopupCallback _retry)
    {
        // ShowMediumPopupMSG takes onCancel before onConfirm, so RestartApplication becomes m_onNo
        // and _retry becomes m_onYes, matching the retry and restart labels.
        ShowMediumPopupMSG("common_error", "server_generic_timeout_restart", "common_retry", "common_restart", SingletonComponent<GameManager>.Instance.RestartApplication, _retry);
    }

    public void ShowNoNetRetryOrRestart(PopupCallback _retry)
    {
        ShowMediumPopupMSG("common_error", "common_prompt_nonet_retry_restart", "common_retry", "common_restart", SingletonComponent<GameManager>.Instance.RestartApplication, _retry);
    }
    
    public void ShowInsufficientShield(PopupCallback p_close = null)
    {
        ShowOKPopupMSG("common_error", "dungeon_prompt_not_enough_shield", p_close);
    }

    public void ShowExitConfirmationPopup (PopupCallback p_onConfirm, PopupCallback p_onCancel, PopupCallback p_onClose = null)
    {
        // Fixed keys for the header, text and both button labels, passed through to the full
        // ShowMediumPopupMSG.
        ShowMediumPopupMSG ("gamehud_prompt_exit_header", "common_prompt_quit", "common_resume_button", "common_quit_button", p_onCancel, p_onConfirm, p_onClose);
    }

    /// <summary>
    /// Fills in the header, text and both button labels from keys, with a missing child only
    /// asserting. The callback parameters come in cancel-then-confirm order: p_onConfirm becomes
    /// m_onYes and p_onCancel becomes m_onNo.
    /// </summary>
    public void ShowMediumPopupMSG(string p_title, string p_txt, string p_confirmTxt, string p_cancelTxt, PopupCallback p_onCancel, PopupCallback p_onConfirm, PopupCallback p_onClose = null)
    {
        LoadPopup(PopupName.INFO_POPUP); // Should already loaded. only there just in case it wasn't preloaded.

        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.INFO_POPUP]);

        if (popupGao == null)
        {
            Dbg.Assert(false, "Failed to instantiate popup");
            return;
        }

        Transform headerTxtTrans = popupGao.transform.FindChild("HEADER_TXT");
        Transform descTxtTrans = popupGao.transform.FindChild("DESC_TXT");
        Transform btnYesTrans = popupGao.transform.FindChild("BTN_YES");
        Transform btnNoTrans = popupGao.transform.FindChild("BTN_NO");

        Dbg.Assert((headerTxtTrans != null), "Missing reference.");
        Dbg.Assert((descTxtTrans != null), "Missing reference.");
        Dbg.Assert((btnYesTrans != null), "Missing reference.");
        Dbg.Assert((btnNoTrans != null), "Missing reference.");

        if (headerTxtTrans != null)
        {
            NBUILocalize headerLocalize = headerTxtTrans.GetComponent<NBUILocalize>();
            if (headerLocalize != null)
                headerLocalize.Key = p_title;
        }
        if (descTxtTrans != null)
        {
            NBUILocalize nbl = descTxtTrans.GetComponent<NBUILocalize>();
            if (nbl != null)
                nbl.Key = p_txt;
        }
        if (btnYesTrans != null)
        {
            NBUILocalize nbl = btnYesTrans.GetComponentInChildren<NBUILocalize>();
            if (nbl != null)
                nbl.Key = p_confirmTxt;
        }
        if (btnNoTrans != null)
        {
            NBUILocalize nbl = btnNoTrans.GetComponentInChildren<NBUILocalize>();
            if (nbl != null)
                nbl.Key = p_cancelTxt;
        }

        // A close callback also turns on the InfoPopup close button and becomes m_onBack, so the
        // device back button runs it through OnGoBack and does not fall through to m_onNo.
        if (p_onClose != null)
        {
            InfoPopup CloseButtonShow = popupGao.GetComponent<InfoPopup>();
            if (null != CloseButtonShow)
            {
                CloseButtonShow.m_showCloseButton = true;
            }
            popup.m_onBack = p_onClose;
        }

        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.INFO_POPUP;
        popup.m_onYes = p_onConfirm;
        popup.m_onNo = p_onCancel;
        popup.m_onClose = p_onClose;

        SetMessageTarget(popupGao);

        m_popupStack.Add(popup);
    }

    public void ShowMediumPopupMSG(string title, string txt, PopupCallback onYes = null, PopupCallback onNo = null, PopupCallback onClose = null)
    {
        // Supplies the default yes and no label keys and swaps the callbacks into
        // cancel-then-confirm order, so onYes still becomes m_onYes.
        ShowMediumPopupMSG(title, txt, "common_yes", "common_no", onNo, onYes, onClose);
    }

	/// <summary>
	/// Only reparented, so the buttons keep their prefab targets. With no callbacks, closing runs
	/// through OnClose alone.
	/// </summary>
	public void ShowAddFriendPopup()
    {
        LoadPopup(PopupName.ADD_FRIEND_POPUP); // Should already loaded. only there just in case it wasn't preloaded.

        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.ADD_FRIEND_POPUP]);

        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.ADD_FRIEND_POPUP;
        popup.m_onYes = null;
        popup.m_onNo = null;
        popup.m_onClose = null;

        SetParentToPopupController(popupGao);

        m_popupStack.Add(popup);
    }
    #endregion

    #region Static Popups
    /// <summary>
    /// Queues the warning for the given items. Its message type depends on whether any item is
    /// equipped and whether any item has Tier 3 or higher. If the ItemWarningPopup component is
    /// missing, the instance is destroyed and nothing is queued.
    /// </summary>
    public void ShowItemWarningPopup ( string _headerKey, string _footerKey, List<ItemDetails> items, bool isSingleItem, PopupCallback onYes, PopupCallback onNo, PopupCallback onClose = null )
    {
        LoadPopup(PopupName.ITEM_WARNING_POPUP);

        Popup popup = new Popup();
        GameObject popupGao = ( GameObject ) Instantiate( m_popupObjects[( int ) PopupName.ITEM_WARNING_POPUP] );
        ItemWarningPopup warningPopup = popupGao.GetComponent<ItemWarningPopup>();

        if ( warningPopup == null )
        {
            Dbg.LogError("UIPopupController : --> No ItemWarningPopup found on this prefab <-- " , Dbg.NBLogType.UI_POPUP);
            popup = null;
            Destroy( popupGao );
            popupGao = null;
            return;
        }

        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.ITEM_WARNING_POPUP;
        popup.m_onYes = onYes;
        popup.m_onNo = onNo;
        popup.m_onClose = onClose;

        SetMessageTarget( popupGao );
        bool equip = false;
        bool rare = false;
        warningPopup.m_items = items;
        // Each flag is set by any single item. For example, a Tier 4 unequipped item plus a Tier 1
        // equipped item gives Both.
        foreach(ItemDetails item in items)
        {
            if(item.IsEquip)
            {
                equip = true;
            }
            if(item.Tier >= 3)
            {
                rare = true;
            }
        }
        // When neither flag is set, including for an empty list, m_type keeps its prefab value.
        if(rare && equip)
        {
            warningPopup.m_type = ItemWarningPopup.MessageType.Both;
        }
        else if(equip)
        {
            warningPopup.m_type = ItemWarningPopup.MessageType.Equipped;
        }
        else if(rare)
        {
            warningPopup.m_type = ItemWarningPopup.MessageType.Tier3Up;
        }

        warningPopup.m_labelHeader.Key = _headerKey;
        warningPopup.m_labelFooter.Key = _footerKey;

        warningPopup.m_isSingleItem = isSingleItem;
        m_popupStack.Add(popup);
    }

    /// <summary>
    /// Without a FusionLevelup component the instance is destroyed and nothing is queued, so
    /// _onClose is never invoked.
    /// </summary>
    public void ShowFusionLevelup( FusionEvent evt, PopupCallback _onClose)
    {
        LoadPopup(PopupName.FUSION_LEVELUP);

        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.FUSION_LEVELUP]);
        FusionLevelup fusionLevelup = popupGao.GetComponent<FusionLevelup>();

        if (fusionLevelup == null)
        {
            Dbg.LogError("UIPopupController : --> No fusionLevelup found on this prefab <-- ", Dbg.NBLogType.UI_POPUP);
            fusionLevelup = null;
            Destroy(popupGao);
            popupGao = null;
            return;
        }

        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.FUSION_LEVELUP;
        popup.m_onYes = null;
        popup.m_onNo = null;
        popup.m_onClose = _onClose;

        fusionLevelup.evt = evt;

        SetMessageTarget(popupGao);

        m_popupStack.Add(popup);
    }

    /// <summary>
    /// Same flow as ShowFusionLevelup, with the EvolveLevelup component and p_evt.
    /// </summary>
    public void ShowEvolveLevelup( EvolveEvent p_evt, PopupCallback p_onClose)
    {
        LoadPopup(PopupName.EVOLVE_LEVELUP);

        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.EVOLVE_LEVELUP]);
        EvolveLevelup fusionLevelup = popupGao.GetComponent<EvolveLevelup>();

        if (fusionLevelup == null)
        {
            Dbg.LogError("UIPopupController : --> No fusionLevelup found on this prefab <-- ", Dbg.NBLogType.UI_POPUP);
            fusionLevelup = null;
            Destroy(popupGao);
            popupGao = null;
            return;
        }

        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.EVOLVE_LEVELUP;
        popup.m_onYes = null;
        popup.m_onNo = null;
        popup.m_onClose = p_onClose;

        fusionLevelup.evt = p_evt;

        SetMessageTarget(popupGao);
        
        m_popupStack.Add(popup);
    }

    /// <summary>
    /// Creates the battle clear screen in advance as an inactive instance at z -15, stored in
    /// m_popupBattleClear and not queued. Its buttons target the instance itself.
    /// ShowBattleClearScreen later fills it in and shows it.
    /// </summary>
    public void LoadBattleClearScreen()
    {
        LoadPopup(PopupName.PRE_NEXT_BATTLE_POPUP);

        // Set after LoadPopup, which would otherwise set it back to true.
        m_SetActiveRecursively = false;

        Dbg.Assert( m_popupObjects[(int)PopupName.PRE_NEXT_BATTLE_POPUP], "Missing reference." );
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.PRE_NEXT_BATTLE_POPUP], new Vector3(0f,0f,-15f), Quaternion.identity );

        Dbg.Assert( popupGao, "Missing reference." );

        popupGao.SetActiveRecursively( false );

        m_popupBattleClear.m_popupObj = popupGao;
        m_popupBattleClear.m_popupName = PopupName.PRE_NEXT_BATTLE_POPUP;
        m_popupBattleClear.m_onYes = null;
        m_popupBattleClear.m_onNo = null;
        m_popupBattleClear.m_onClose = null;
        
        SetPopupParentToPanel( popupGao );
        SetMessageTargetToBtnParent( popupGao );
        
        // The position is applied again after reparenting, because changing the parent kept the
        // world position, not the local one.
        popupGao.transform.localPosition = new Vector3 ( 0f , 0f , -15f ) ;
    }

    /// <summary>
    /// Needs LoadBattleClearScreen to have run. It fills the pre-made instance with battle results
    /// and rewards and activates only its root. It fades the overlay in itself, since Update never
    /// handles this screen.
    /// </summary>
    public void ShowBattleClearScreen( EndBattleData p_inData, int[] p_medals, int damageDealt, int damageReceived, int timeTaken, int specialScore, int totalScore, int prevScore = 0, bool _hideLeaveAndRetry = false)
    {
        Dbg.Log( "ShowBattleClearScreen, time : " + DateTime.Now.ToString( "HH:mm:ss.ffffff" ), Dbg.NBLogType.COMMON_LOG );
        if ( null == m_popupBattleClear.m_popupObj )
        {
            Dbg.LogError( "Missing Battle Clear Popup", Dbg.NBLogType.COMMON_ERROR);
            return;
        }

        // Child names are matched in lower case as substrings. For example, "BTN_Retry" and
        // "LeaveGroup" both match, and the sprites, button messages and labels under them are
        // disabled, including inactive ones.
        if (_hideLeaveAndRetry)
        {
            Transform[] allChildrenTrans = m_popupBattleClear.m_popupObj.GetComponentsInChildren<Transform>(true);
            foreach (Transform child in allChildrenTrans)
            {
                string name = child.name.ToLower();
                if (name.Contains("leave") || name.Contains("retry"))
                {
                    UISprite[] sprites = child.gameObject.GetComponentsInChildren<UISprite>(true);
                    foreach (UISprite sp in sprites)
                    {
                        sp.enabled = false;
                    }

                    UIButtonMessage[] uiMsg = child.gameObject.GetComponentsInChildren<UIButtonMessage>(true);
                    foreach (UIButtonMessage msg in uiMsg)
                    {
                        msg.enabled = false;
                    }

                    UILabel[] labels = child.gameObject.GetComponentsInChildren<UILabel>(true);
                    foreach (UILabel lbl in labels)
                    {
                        lbl.enabled = false;
                    }
                }
            }
        }
        
        BattleCompleteScreen ce = m_popupBattleClear.m_popupObj.GetComponent<BattleCompleteScreen>();

        if ( null != ce )
        {
            ce.PrepareContent();
            Dbg.Log( "[Info] battle score: " + p_inData.score , Dbg.NBLogType.COMMON_LOG);
            ce.SetEndBattleData( p_inData );
            ce.SetRank( p_medals );
            ce.SetPerformanceData( damageDealt, damageReceived, timeTaken, specialScore );
            ce.SetScore( totalScore, prevScore );
            ce.SetGold( SingletonComponent<DungeonManager>.Instance.GetIGCReward() );
            ce.SetExp ( SingletonComponent<DungeonManager>.Instance.GetXPReward() );
            ce.SetTreasure ( SingletonComponent<DungeonManager>.Instance.GetTreasureReward() );
            ce.EnableContent( true );

            // activate the game object
            m_popupBattleClear.m_popupObj.active = true ;
        }

        if(m_overlay)
        {
            m_overlay.gameObject.active = true;
            m_overlay.SendMessage("FadeIn", null, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Deactivates the instance but keeps it, so the screen can be shown again without being
    /// rebuilt.
    /// </summary>
    public void HideBattleClearScreen()
    {
        if ( m_popupBattleClear.m_popupObj != null )
            m_popupBattleClear.m_popupObj.SetActiveRecursively(false);
        if(m_overlay)
            m_overlay.SendMessage("FadeOut", null, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Destroys the instance and drops the cached prefab, unless that prefab's name is in the
    /// general list.
    /// </summary>
    public void UnloadBattleScreen()
    {
        if ( m_popupBattleClear.m_popupObj != null )
        {
            Destroy( m_popupBattleClear.m_popupObj );
            m_popupBattleClear.m_popupObj = null;
        }
        UnloadPopup( PopupName.PRE_NEXT_BATTLE_POPUP );
    }

    /// <summary>
    /// Shows Pre-Created UI popup with info on clearing a dungeon battle
    /// </summary>
    /// <param name="p_inData"></param>
    /// <param name="p_medals"></param>
    /// <param name="specialScore"></param>
    /// <param name="onClose"></param>
    public void ShowPreNextBattle(EndBattleData p_inData, int[] p_medals, int damageDealt, int damageReceived, int timeTaken, int specialScore, int totalScore, int prevScore = 0, PopupCallback onClose = null, bool _hideLeaveAndRetry = false)
    {
        LoadPopup(PopupName.PRE_NEXT_BATTLE_POPUP);

        Popup popup = new Popup();

        // Set after LoadPopup, which resets it to true, so Update will set only the root active.
        m_SetActiveRecursively = false;
        Dbg.Assert( m_popupObjects[(int)PopupName.PRE_NEXT_BATTLE_POPUP], "Missing reference." );
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.PRE_NEXT_BATTLE_POPUP], new Vector3(0f,0f,-15f), Quaternion.identity );
        Dbg.Assert( popupGao, "Missing reference." );
        popupGao.SetActiveRecursively( false );

        if (_hideLeaveAndRetry)
        {
            Transform[] allChildrenTrans = popupGao.GetComponentsInChildren<Transform>(true);
            foreach (Transform child in allChildrenTrans)
            {
                string name = child.name.ToLower();
                if (name.Contains("leave") || name.Contains("retry"))
                {
                    UISprite[] sprites = child.gameObject.GetComponentsInChildren<UISprite>(true);
                    foreach (UISprite sp in sprites)
                    {
                        sp.enabled = false;
                    }

                    UIButtonMessage[] uiMsg = child.gameObject.GetComponentsInChildren<UIButtonMessage>(true);
                    foreach (UIButtonMessage msg in uiMsg)
                    {
                        msg.enabled = false;
                    }

                    UILabel[] labels = child.gameObject.GetComponentsInChildren<UILabel>(true);
                    foreach (UILabel lbl in labels)
                    {
                        lbl.enabled = false;
                    }
                }
            }
        }
        
        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.PRE_NEXT_BATTLE_POPUP;
        popup.m_onYes = null;
        popup.m_onNo = null;
        popup.m_onClose = onClose;
        
        BattleCompleteScreen ce = popupGao.GetComponent<BattleCompleteScreen>();
        Dbg.Assert( ce, "Missing reference." );
        ce.PrepareContent();
        Dbg.Log( "[Info] battle score: " + p_inData.score , Dbg.NBLogType.COMMON_LOG);
        ce.SetEndBattleData( p_inData );
        ce.SetRank( p_medals );
        ce.SetPerformanceData( damageDealt, damageReceived, timeTaken, specialScore );
        ce.SetScore( totalScore, prevScore );
        ce.SetGold( SingletonComponent<DungeonManager>.Instance.GetIGCReward() );
        ce.SetExp ( SingletonComponent<DungeonManager>.Instance.GetXPReward() );
        ce.SetTreasure ( SingletonComponent<DungeonManager>.Instance.GetTreasureReward() );

        SetPopupParentToPanel( popupGao );
        SetMessageTargetToBtnParent( popupGao );

        Dbg.Log("m_overlay enable = false", Dbg.NBLogType.COMMON_LOG);
        // Disables the overlay sprite component before queuing. Update still activates the overlay
        // object and sends FadeIn, but the sprite component stays off.
        m_overlay.enabled = false;
        m_popupStack.Add(popup);

        ce.EnableContent( true );
    }

    /// <summary>
    /// Shows Pre-Created UI popup with info on clearing an Arena Stage
    /// </summary>
    /// <param name="p_inData"></param>
    /// <param name="p_ranks"></param>
    /// <param name="onClose"></param>
    public void ShowPreNextBattle(EndBattleData p_inData, string[] p_ranks, PopupCallback onClose = null, bool _hideLeaveAndRetry = false)
    {
        LoadPopup(PopupName.PRE_NEXT_BATTLE_POPUP);

        Popup popup = new Popup();
        m_SetActiveRecursively = false;
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.PRE_NEXT_BATTLE_POPUP]);

        if (_hideLeaveAndRetry)
        {
            Transform[] allChildrenTrans = popupGao.GetComponentsInChildren<Transform>(true);
            foreach (Transform child in allChildrenTrans)
            {
                string name = child.name.ToLower();
                if (name.Contains("leave") || name.Contains("retry"))
                {
                    UISprite[] sprites = child.gameObject.GetComponentsInChildren<UISprite>(true);
                    foreach (UISprite sp in sprites)
                    {
                        sp.enabled = false;
                    }

                    UIButtonMessage[] uiMsg = child.gameObject.GetComponentsInChildren<UIButtonMessage>(true);
                    foreach (UIButtonMessage msg in uiMsg)
                    {
                        msg.enabled = false;
                    }

                    UILabel[] labels = child.gameObject.GetComponentsInChildren<UILabel>(true);
                    foreach (UILabel lbl in labels)
                    {
                        lbl.enabled = false;
                    }
                }
            }
        }

        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.PRE_NEXT_BATTLE_POPUP;
        popup.m_onYes = null;
        popup.m_onNo = null;
        popup.m_onClose = onClose;

        BattleCompleteScreen ce = popupGao.GetComponent<BattleCompleteScreen>();
        ce.PrepareContent();
        Dbg.Log( "[Info] battle score: " + p_inData.score , Dbg.NBLogType.COMMON_LOG);
        ce.SetEndBattleData( p_inData );

        SetPopupParentToPanel( popupGao );
        SetMessageTargetToBtnParent( popupGao );

        Dbg.Log("m_overlay enable = false", Dbg.NBLogType.COMMON_LOG);
        m_overlay.enabled = false;
        m_popupStack.Add(popup);

        ce.EnableContent( false );
        ce.EnableBackground( true );
        ce.ShowBackground();
    }

    /// <summary>
    /// Only reparented, so the buttons keep their prefab targets. The component prepares its
    /// display before the popup is queued.
    /// </summary>
    public void ShowDailyBonus(PopupCallback onClose = null)
    {
        LoadPopup(PopupName.DAILY_BONUS_POPUP);

        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.DAILY_BONUS_POPUP]);
        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.DAILY_BONUS_POPUP;
        popup.m_onYes = null;
        popup.m_onNo = null;
        popup.m_onClose = onClose;
        DailyBonusPopupNew dailyBonusPopupNew = popupGao.GetComponent<DailyBonusPopupNew>();
        if (null != dailyBonusPopupNew)
        {
            dailyBonusPopupNew.SetupDisplay();
        }
        SetParentToPopupController(popupGao);
        m_popupStack.Add(popup);
    }

    /// <summary>
    /// Passes the bonus data and both atlases to DailyBonusClaimPopup before the buttons are
    /// retargeted and the popup is queued.
    /// </summary>
    public void ShowDailyBonusClaim( Models.DailyBonusData p_bonusData , UIAtlas p_cellAtlas , UIAtlas p_treasureAtlas , PopupCallback onClose = null )
    {
        Dbg.Log( "[Info] ShowDailyBonusClaim()" , Dbg.NBLogType.COMMON_LOG);
        LoadPopup(PopupName.DAILY_BONUS_CLAIM_POPUP);

        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.DAILY_BONUS_CLAIM_POPUP]);

        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.DAILY_BONUS_CLAIM_POPUP;
        popup.m_onYes = null;
        popup.m_onNo = null;
        popup.m_onClose = onClose;

        DailyBonusClaimPopup dailyBonusClaimPopup = popupGao.GetComponent< DailyBonusClaimPopup >();
        if ( null != dailyBonusClaimPopup )
        {
            dailyBonusClaimPopup.ShowDailyBonusData( p_bonusData , p_cellAtlas , p_treasureAtlas );
        }

        SetMessageTarget( popupGao );
        m_popupStack.Add(popup);
    }

    /// <summary>
    /// Fills in the data after queuing and after SetMessageTarget has deactivated the instance. It
    /// is not visible until Update activates it.
    /// </summary>
    public void ShowDailyBonusClaimNew( Models.DailyBonusData p_bonusData , PopupCallback onClose = null )
    {
        Dbg.Log( "[Info] ShowDailyBonusClaimNew()" , Dbg.NBLogType.COMMON_LOG);
        LoadPopup(PopupName.DAILY_BONUS_CLAIM_POPUP);

        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.DAILY_BONUS_CLAIM_POPUP]);

        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.DAILY_BONUS_CLAIM_POPUP;
        popup.m_onYes = null;
        popup.m_onNo = null;
        popup.m_onClose = onClose;

        SetMessageTarget( popupGao );
        m_popupStack.Add(popup);

        DailyBonusClaimPopupNew dailyBonusClaimPopupNew = popupGao.GetComponent< DailyBonusClaimPopupNew >();
        if (null != dailyBonusClaimPopupNew)
        {
            dailyBonusClaimPopupNew.ShowDailyBonusData( p_bonusData );
            dailyBonusClaimPopupNew.SetRewardIconPixelPerfect();
        }
    }

    /// <summary>
    /// Reuses the daily bonus claim prefab to show one reward from an announcement.
    /// </summary>
    public void ShowAnnouncementClaimedPopup(string p_rewardType, int p_amount, ItemDetails p_itemData, PopupCallback onClose = null)
    {
        Dbg.Log("[Info] ShowAnnouncementClaimedPopup()", Dbg.NBLogType.COMMON_LOG);
        LoadPopup(PopupName.DAILY_BONUS_CLAIM_POPUP);

        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.DAILY_BONUS_CLAIM_POPUP]);

        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.DAILY_BONUS_CLAIM_POPUP;
        popup.m_onYes = null;
        popup.m_onNo = null;
        popup.m_onClose = onClose;

        DailyBonusClaimPopup popupComponent = popupGao.GetComponent<DailyBonusClaimPopup>();
        if ( popupComponent != null )
        {
            popupComponent.ShowReward(p_rewardType, p_amount, p_itemData);
        }

        SetMessageTarget( popupGao );
        m_popupStack.Add(popup);
    }

    /// <summary>
    /// p_onlyShowGachaType is handed to PromotionPopup.ShowOnlyGacha when that component exists.
    /// </summary>
    public void ShowPromotion(bool p_onlyShowGachaType = false, PopupCallback onClose = null)
    {
        LoadPopup(PopupName.PROMOTION_POPUP);

        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.PROMOTION_POPUP]);
        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.PROMOTION_POPUP;
        popup.m_onYes = null;
        popup.m_onNo = null;
        popup.m_onClose = onClose;

        PromotionPopup promoPop = popupGao.GetComponent<PromotionPopup>();
        if (promoPop != null)
        {
            promoPop.ShowOnlyGacha = p_onlyShowGachaType;
        }

        SetMessageTarget(popupGao);
        m_popupStack.Add(popup);
    }

    //show collection viewer popup
    public void ShowCollectionViewerPopup( GachaManager.GachaID p_gachaId, PopupCallback onClose = null )
    {
        LoadPopup( PopupName.COLLECTION_VIEWER_POPUP );

        Popup popup = new Popup();
        GameObject popupGao = ( GameObject ) Instantiate( m_popupObjects[ ( int ) PopupName.COLLECTION_VIEWER_POPUP ] );
        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.COLLECTION_VIEWER_POPUP;
        popup.m_onYes = null;
        popup.m_onNo = null;
        popup.m_onClose = onClose;

        CollectionViewerPopup collectonViewer = popupGao.GetComponent<CollectionViewerPopup>();
        if ( collectonViewer != null )
        {
            collectonViewer.SetData( p_gachaId );
        }

        SetMessageTarget ( popupGao );
        m_popupStack.Add( popup );
    }

    //show battle help popup
    public void ShowBattleHelpPopup( PopupCallback onClose = null )
    {
        LoadPopup( PopupName.BATTLE_HELP_POPUP );

        Popup popup = new Popup();
        GameObject popupGao = ( GameObject ) Instantiate( m_popupObjects[ ( int ) PopupName.BATTLE_HELP_POPUP ] );
        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.BATTLE_HELP_POPUP;
        popup.m_onYes = null;
        popup.m_onNo = null;
        popup.m_onClose = onClose;

        BattleHelpPopup battleHelp = popupGao.GetComponent<BattleHelpPopup>();
        if ( battleHelp != null )
        {
            battleHelp.SetupDisplay();
        }

        SetMessageTarget ( popupGao );
        m_popupStack.Add( popup );
    }

    /// <summary>
    /// Shows or updates the subtitle popup. An empty string closes the current popup, whichever it
    /// is, instead of showing an overlay with no text.
    /// </summary>
    public void ShowSubtitlePopup(string p_subtitle, PopupCallback onClose = null)
    {
        Dbg.Log("Showing subTitle Popup : " + p_subtitle, Dbg.NBLogType.UI_POPUP);

        // Check if the string is null or empty so that we don't
        // show a black overlay with no popup on it.
        if ( String.IsNullOrEmpty( p_subtitle ) )
            OnClose();
        else
        {
            // An existing subtitle gets new text in place, so no second entry is queued. The
            // onClose passed in this case is ignored.
            if (m_currentPopup != null && m_currentPopup.m_popupName == PopupName.SUBTITLE_POPUP)
            {
                SubtitlePopup component = m_currentPopup.m_popupObj.GetComponent<SubtitlePopup>();
                if (component != null)
                {
                    component.SetSubtitle(p_subtitle);
                }
            }
            else
            {
                LoadPopup(PopupName.SUBTITLE_POPUP);

                Popup popup = new Popup();
                GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.SUBTITLE_POPUP]);
                popup.m_popupObj = popupGao;
                popup.m_popupName = PopupName.SUBTITLE_POPUP;
                popup.m_onYes = null;
                popup.m_onNo = null;
                popup.m_onClose = onClose;

                SubtitlePopup component = popupGao.GetComponent<SubtitlePopup>();
                if (component != null)
                {
                    component.SetSubtitle(p_subtitle);
                }

                SetMessageTarget(popupGao);
                m_popupStack.Add(popup);
            }
        }
    }

    /// <summary>
    /// Queues the achievement reward popup. On the low quality setting, effects are removed before
    /// the reward info is set.
    /// </summary>
    public void ShowAchievementClaimPopup(AchievementManager.AchievementRewards p_achiReward, PopupCallback onClose = null)
    {
        LoadPopup(PopupName.ACHIEVEMENT_CLAIM_POPUP);

        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.ACHIEVEMENT_CLAIM_POPUP]);
        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.ACHIEVEMENT_CLAIM_POPUP;
        popup.m_onYes = null;
        popup.m_onNo = null;
        popup.m_onClose = onClose;
        SetMessageTarget(popupGao);
        m_popupStack.Add(popup);
        AchievementClaimPopup component = popupGao.GetComponent<AchievementClaimPopup>();
        if (component != null)
        {
            if (GameManager.qualitySetting == GameManager.QualitySetting.Low)
            {
                component.DeleteEffects();
            }
            component.SetItemInfo(p_achiReward);
        }
        else
        {
            Dbg.LogWarn("[Warn] Unable to find AchievementClaimPopup", Dbg.NBLogType.COMMON_WARNING);
        }
    }
    
    /// <summary>
    /// Queues the popup before passing in the announcement data. A missing component only logs a
    /// warning, so an empty popup still shows.
    /// </summary>
    public void ShowAnnouncementPopup(AnnouncementData p_data, PopupCallback onClose = null)
    {
        LoadPopup(PopupName.ANNOUNCEMENT_POPUP);

        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.ANNOUNCEMENT_POPUP]);
        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.ANNOUNCEMENT_POPUP;
        popup.m_onYes = null;
        popup.m_onNo = null;
        popup.m_onClose = onClose;
        SetMessageTarget(popupGao);
        m_popupStack.Add(popup);
        AnnouncementPopup component = popupGao.GetComponent<AnnouncementPopup>();
        if (component != null)
        {
            component.SetInfo(p_data);
        }
        else
        {
            Dbg.LogWarn("[Warn] Unable to find AnnouncementPopup", Dbg.NBLogType.COMMON_WARNING);
        }
    }

    /// <summary>
    /// Same as ShowAnnouncementPopup, with the item announcement prefab and component.
    /// </summary>
    public void ShowAnnouncementItemPopup(AnnouncementData p_data, PopupCallback onClose = null)
    {
        LoadPopup(PopupName.ANNOUNCEMENT_ITEM_POPUP);

        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.ANNOUNCEMENT_ITEM_POPUP]);
        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.ANNOUNCEMENT_ITEM_POPUP;
        popup.m_onYes = null;
        popup.m_onNo = null;
        popup.m_onClose = onClose;
        SetMessageTarget(popupGao);
        m_popupStack.Add(popup);
        AnnouncementItemPopup component = popupGao.GetComponent<AnnouncementItemPopup>();
        if (component != null)
        {
            component.SetInfo(p_data);
        }
        else
        {
            Dbg.LogWarn("[Warn] Unable to find AnnouncementPopup", Dbg.NBLogType.COMMON_WARNING);
        }
    }

    /// <summary>
    /// Fades the overlay out without touching the stack. Subtitle popups skip the overlay when
    /// shown and closed, so this is the only fade they get.
    /// </summary>
    public void EndSubtitle()
    {
        Dbg.Log("m_overlay SendMessage FadeOut", Dbg.NBLogType.COMMON_LOG);
        m_overlay.SendMessage("FadeOut", null, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Only reparented, so the settings panel's buttons keep their prefab targets. The saved volume
    /// and vibrate state are loaded after queuing.
    /// </summary>
    public void ShowVolumeSettingPopup(PopupCallback onClose = null)
    {
        Dbg.Log("[Info] ShowVolumeSettingPopup()", Dbg.NBLogType.COMMON_LOG);
        
        LoadPopup(PopupName.VOLUME_SETTING_POPUP);

        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.VOLUME_SETTING_POPUP]);
        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.VOLUME_SETTING_POPUP;
        popup.m_onYes = null;
        popup.m_onNo = null;
        popup.m_onClose = onClose;

        SetParentToPopupController(popupGao);
        m_popupStack.Add(popup);

        SettingsMenuPanel panel = popupGao.GetComponent<SettingsMenuPanel>();
        if(panel != null)
        {
            panel.LoadLocalVolumeSetting();
            panel.SetVibrateBtnState();
        }
    }

    /// <summary>
    /// Tweens the overlay from clear to black over 0.5 seconds, then activates the current popup
    /// recursively. m_currentPopup must still be set when the wait ends.
    /// </summary>
    IEnumerator DoOverlayFadeInAndShowPopup ( )
    {
        float fadeDuration = 0.5f;

        m_overlay.color = Color.clear;
        m_overlay.gameObject.active = true;
        Dbg.Log("m_overlay active = true", Dbg.NBLogType.COMMON_LOG);
        TweenColor.Begin ( m_overlay.gameObject, fadeDuration, Color.black);

        yield return new WaitForSeconds (fadeDuration);

        Dbg.Log("DoOverlayFadeInAndShowPopup finished wait", Dbg.NBLogType.COMMON_LOG);
        
        m_currentPopup.m_popupObj.SetActiveRecursively(true);
    }

    /// <summary>
    /// Shared builder for the ITEM_INFO popup. It queues the popup and returns its ItemInfo so the
    /// caller can choose the content. It returns null, with nothing queued, when the component is
    /// missing.
    /// </summary>
    ItemInfo ShowItemStatsBase(PopupCallback _onClose)
    {
        LoadPopup(PopupName.ITEM_INFO); // Should already loaded. only there just in case it wasn't preloaded.
        
        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.ITEM_INFO]);
        ItemInfo itemInfo = popupGao.GetComponent<ItemInfo>();

        if ( itemInfo == null )
        {
            Dbg.LogError("UIPopupController : --> No ItemInfo found on this prefab <-- " , Dbg.NBLogType.UI_POPUP);
            popup = null;
            Destroy( popupGao );
            popupGao = null;
            return null;
        }

        itemInfo.InventoryCell.m_size = InventoryCell.Size.Large;

        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.ITEM_INFO;
        popup.m_onYes = null;
        popup.m_onNo = null;
        popup.m_onClose = _onClose;

        SetMessageTarget( popupGao );

        m_popupStack.Add(popup);

        return itemInfo;
    }

    /// <summary>
    /// Shows an item from its details. The last ShowItem argument is always false here.
    /// </summary>
    public void ShowItemStats(ItemDetails _item, PopupCallback _onClose = null, bool showCell = true, bool showSkillDescriptions = true)
    {
        ItemInfo itemInfo = ShowItemStatsBase(_onClose);

        if ( itemInfo != null )
        {
            itemInfo.ShowItem(_item, showCell, showSkillDescriptions, false);
        }
    }
    /// <summary>
    /// Shows an item from its database id, using the ShowItem overload without the fourth argument.
    /// </summary>
    public void ShowItemStats(string _db_id, PopupCallback _onClose = null, bool showCell = true, bool showSkillDescriptions = true)
    {
        ItemInfo itemInfo = ShowItemStatsBase(_onClose);

        if ( itemInfo != null )
        {
            itemInfo.ShowItem(_db_id, showCell, showSkillDescriptions);
        }
    }

    /// <summary>
    /// Plays the hunt success sound only when the popup was actually created, then shows the gold
    /// amount.
    /// </summary>
    public void ShowHuntingIgc(int p_gold, PopupCallback p_onClose = null)
    {
        ItemInfo itemInfo = ShowItemStatsBase(p_onClose);

        if (itemInfo != null)
        {
            SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_pet_huntsuccess", 0.5f); 
            itemInfo.ShowIgc(p_gold);
        }
    }
    //show Leaderboard help popup

    public void ShowLbHelpPopup(PopupCallback onClose = null)
    {
        // A static help popup with only a close callback.
        LoadPopup(PopupName.LEADERBOARD_HELP_POPUP);

        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.LEADERBOARD_HELP_POPUP]);
        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.LEADERBOARD_HELP_POPUP;
        popup.m_onYes = null;
        popup.m_onNo = null;
        popup.m_onClose = onClose;

        SetMessageTarget(popupGao);

        m_popupStack.Add(popup);
    }

    public void ShowLbResultPopup(PopupCallback onClose = null)
    {
        LoadPopup(PopupName.LEADERBOARD_RESULT_POPUP);

        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.LEADERBOARD_RESULT_POPUP]);
        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.LEADERBOARD_RESULT_POPUP;
        popup.m_onYes = null;
        popup.m_onNo = null;
        popup.m_onClose = onClose;

        LeaderboardResultPopup lrPopup = popupGao.GetComponent<LeaderboardResultPopup>();
        if(lrPopup != null)
        {
            PlayerData pData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
            // Copies the current player's name into the leaderboard's last-player record before
            // the result panel reads it.
            SingletonComponent<LeaderboardManager>.Instance.m_lastPlayer.CharaName = pData.Name;
            lrPopup.SetLeaderboardResultInfo(SingletonComponent<LeaderboardManager>.Instance.m_lastTop3Players, SingletonComponent<LeaderboardManager>.Instance.m_lastPlayer);
        }

        SetMessageTarget(popupGao);

        m_popupStack.Add(popup);
    }

    public void ShowEventDifficultySelection(PopupCallback onClose = null)
    {
        LoadPopup(PopupName.EVENT_DIFFICULTY_POPUP);

        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.EVENT_DIFFICULTY_POPUP]);
        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.EVENT_DIFFICULTY_POPUP;
        popup.m_onYes = null;
        popup.m_onNo = null;
        popup.m_onClose = onClose;

        SetMessageTarget(popupGao);

        m_popupStack.Add(popup);

        // Button targets and battle point costs are set after queuing. Until Update activates it,
        // the instance stays inactive.
        EventDifficultySelectionPopup popupComp = popupGao.GetComponent<EventDifficultySelectionPopup>();
        if (popupComp != null)
        {
            popupComp.SetButtonMessageTarget();
            popupComp.SetButtonBpCost();
        }
    }

    //Show credit popup

    public void ShowCreditPopup()
    {
        LoadPopup(PopupName.CREDIT_POPUP);

        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.CREDIT_POPUP]);
        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.EVENT_DIFFICULTY_POPUP;
        popup.m_onYes = null;
        popup.m_onNo = null;
        popup.m_onClose = null;

        SetMessageTarget(popupGao);

        m_popupStack.Add(popup);

    }

    /// <summary>
    /// Builds on the ITEM_INFO popup and switches it to the double XP or loot display with the
    /// given atlas.
    /// </summary>
    public void ShowDoubleXpOrLoot(bool p_isDoubleXp, UIAtlas p_atlas, PopupCallback _onClose = null)
    {
        ItemInfo itemInfo = ShowItemStatsBase(_onClose);

        if (itemInfo != null)
        {
            itemInfo.ShowDoubleXpOrLoot(p_isDoubleXp, p_atlas);
        }
    }

    /// <summary>
    /// Builds on the ITEM_INFO popup and switches it to the social or premium gacha display.
    /// </summary>
    public void ShowSocialOrPremGacha(bool p_isSocialGacha, UIAtlas p_atlas, PopupCallback _onClose = null)
    {
        ItemInfo itemInfo = ShowItemStatsBase(_onClose);

        if (itemInfo != null)
        {
            itemInfo.ShowSocialOrPremGacha(p_isSocialGacha, p_atlas);
        }
    }
    #endregion

    #region Loading Screen
    /// <summary>
    /// While true, HideLoadingPopup leaves the loading screen up. ShowFullScreenLoading sets it and
    /// HideFullScreenLoadingInternal clears it.
    /// </summary>
    private bool m_loadingShouldPersist = false;
    /// <summary>
    /// The full-screen background parented under m_loadingPopup. While it exists,
    /// ShowFullScreenLoading returns at once. HideFullScreenLoadingInternal destroys it and sets it
    /// to null.
    /// </summary>
    private GameObject m_loadingWithBGInstance = null;
    /// <summary>
    /// Added to this object on first startup loading. It drives tip rotation every m_tipsChangeTime
    /// seconds.
    /// </summary>
    private NBTimer m_tipsTimer = null;
    /// <summary>
    /// Switched off in startup and monster blade modes and on in tip mode.
    /// </summary>
    [SerializeField] private UISprite m_rotatingLizard = null;
    [SerializeField] private float m_tipsChangeTime = 10f;

    /// <summary>
    /// Set the loading messages to persist.
    /// </summary>
    /// <param name="shouldPersist"></param>
    public void SetLoadingPersists( bool shouldPersist )
    {
        m_loadingShouldPersist = shouldPersist;
    }

    private string m_curTipKey = "";

    /// <summary>
    /// Picks a new general tip and shows it on m_loadingPopup. It then resets the timer and counts
    /// down again with this method's name, so the tips keep rotating while the timer runs.
    /// </summary>
    private void SetNewTip()
    {
        m_curTipKey = GetRandomTipKey();
        if ( m_loadingPopup )
        {
            NBUILocalize localizeComp = m_loadingPopup.GetComponentInChildren<NBUILocalize>();
            if ( localizeComp != null )
            {
                localizeComp.Key = m_curTipKey;
            }    
        }
        if (m_tipsTimer != null)
        {
            m_tipsTimer.Reset();
            m_tipsTimer.CountDown(m_tipsChangeTime, "SetNewTip");
        }
    }

    // New Progress Bar Stuff
    public UISlider m_progressBar = null;
    /// <summary>
    /// The dark backdrop behind popups. Update fades it in, and the close handlers fade it out by
    /// message.
    /// </summary>
    public UISprite m_overlay = null;

    /// <summary>
    /// The target the bar moves toward. IncrementLoadStep sets it, and HideFullScreenLoadingDelayed
    /// raises it to 1.
    /// </summary>
    private float m_curProgress = 0f;

    /// <summary>
    /// Each call moves the slider by one fixedDeltaTime and snaps to the target once it would reach
    /// or pass it. With a delta of 0.02, a slider at 0.50 and a target of 0.51 snaps to 0.51; with
    /// a target of 0.9 it steps to 0.52. A target below the slider snaps the bar back down.
    /// </summary>
    public void UpdateProgressBar()
    {
        if ( m_progressBar == null )
            return;

        float fDelta = Time.fixedDeltaTime;

        if ( m_progressBar.sliderValue + fDelta >= m_curProgress )
        {
            m_progressBar.sliderValue = m_curProgress;
            return;
        }

        m_progressBar.sliderValue = m_progressBar.sliderValue + fDelta;
    }

    public float GetProgressBarValue()
    {
        return m_progressBar.sliderValue;
    }

    /// <summary>
    /// Keeps ShowFullScreenLoading from registering IncrementLoadStep on the progress_bar message
    /// more than once.
    /// </summary>
    public bool m_listenerAdded = false;
    /// <summary>
    /// The value LoadingProgressManager returns for the reported step becomes the bar's target,
    /// which UpdateProgressBar then follows frame by frame.
    /// </summary>
    public void IncrementLoadStep( LoadingProgressManager.LoadProgress progress )
    {
        if ( null != SingletonComponent<LoadingProgressManager>.Instance )
        {
            m_curProgress = SingletonComponent<LoadingProgressManager>.Instance.UpdateProgress( progress );
            Dbg.Log( "LOADSTEP:" + m_curProgress.ToString() , Dbg.NBLogType.COMMON_LOG);
        }
    }

    /// <summary>
    /// Once m_tipsKey is set, both lists are treated as fetched, including an empty result.
    /// </summary>
    private void InitTipsKeys()
    {
        if(m_tipsKey!=null)
            return ;

        m_tipsKey = SingletonComponent<NBLocalization>.Instance.GetKeysContaining( "loading_tips" );
        m_loreTipsKeys = SingletonComponent<NBLocalization>.Instance.GetKeysContaining( "loading_tips_lore" );
    }

    /// <summary>
    /// Random.Range with ints excludes the upper bound, so a count of 5 gives indexes 0 to 4. An
    /// empty list gives string.Empty.
    /// </summary>
    private string GetRandomLoreTipKey()
    {
        InitTipsKeys();

        int tipSize = m_loreTipsKeys.Count;

        if ( tipSize < 1 )
            return string.Empty ;

        return m_loreTipsKeys[ UnityEngine.Random.Range( 0, tipSize ) ];
    }

    /// <summary>
    /// Same selection as the lore tips, from the general tip keys.
    /// </summary>
    string GetRandomTipKey()
    {
        InitTipsKeys();

        int tipSize = m_tipsKey.Count;

        if ( tipSize < 1 )
            return string.Empty ;

        return m_tipsKey[ UnityEngine.Random.Range( 0, tipSize ) ];
    }

    private void InitBattleTipsKeys()
    {
        if ( m_battleTipsKeys != null )
            return;

        m_battleTipsKeys = SingletonComponent<NBLocalization>.Instance.GetKeysContaining( "battle_tips" );
    }

    /// <summary>
    /// Same selection, from the battle tip keys. The death-retry popup uses it.
    /// </summary>
    private string GetRandomBattleTipKey()
    {
        InitBattleTipsKeys();

        int tipSize = m_battleTipsKeys.Count;

        if ( tipSize < 1 )
            return string.Empty;

        return m_battleTipsKeys[ UnityEngine.Random.Range( 0, tipSize ) ];
    }
    
    /// <summary>
    /// Only stores the mode. ShowFullScreenLoading() and ShowLoadingPopup act on it later.
    /// </summary>
    public void SetLoadingScreenMode( LoadingScreenMode p_mode )
    {
        m_currentLoadingScreenMode = p_mode;
    }
    
    public void ShowFullScreenLoading()
    {
        ShowFullScreenLoading( m_currentLoadingScreenMode );
    }
    
    /// <summary>
    /// Builds the full-screen loading background for the given mode and leaves m_loadingPopup
    /// inactive. ShowLoadingPopup then activates the right object. It does nothing while a
    /// background instance already exists.
    /// </summary>
    public void ShowFullScreenLoading( LoadingScreenMode p_mode )
    {
        if ( m_loadingWithBGInstance != null )
            return;
        
        m_currentLoadingScreenMode = p_mode;

        // Runs before persistence is turned on, so any loading popup already showing is hidden
        // first, without re-enabling input.
        HideLoadingPopup( false );

        // A plain overlay request is upgraded to the tip screen.
        if ( p_mode == LoadingScreenMode.OVERLAY_ONLY )
            m_currentLoadingScreenMode = LoadingScreenMode.FULLSCREEN_TIP;

        SetLoadingPersists( true );
        if ( m_currentLoadingScreenMode == LoadingScreenMode.FULLSCREEN_STARTUP )
        {
            if ( m_loadingWithBGInstance == null )
            {
                m_curTipKey = GetRandomLoreTipKey();

                if ( !m_listenerAdded )
                {
                    m_listenerAdded = true;
                    Messenger<LoadingProgressManager.LoadProgress>.AddListener("progress_bar", IncrementLoadStep );
                }

                if ( m_progressBar != null )
                {
                    m_progressBar.sliderValue = 0f;
                    if ( m_progressBar.transform.parent != null )
                        m_progressBar.transform.parent.gameObject.SetActiveRecursively(true);
                }
                
                // Picks a random startup background. For example, with three names the index is 0,
                // 1 or 2. The instance is parented under m_loadingPopup at its origin with unit
                // scale.
                int popupIndex = UnityEngine.Random.Range(0,m_loadingPopupNames.Count);
                string path = m_pathFromResources + m_loadingPopupNames[popupIndex];
            
                GameObject loadingScreenPopup = (GameObject)Resources.Load(path);
                if ( loadingScreenPopup != null )
                {
                    m_loadingWithBGInstance = ( GameObject ) Instantiate(loadingScreenPopup) ;
                    if ( m_loadingWithBGInstance != null )
                    {
                        Transform loadingPopupTransform = m_loadingPopup.transform;
                        m_loadingWithBGInstance.transform.parent = loadingPopupTransform;
                        m_loadingWithBGInstance.transform.localScale = Vector3.one;
                        m_loadingWithBGInstance.transform.localPosition = Vector3.zero;
                    }
                }
                else
                {
                    // A missing background only logs a warning. Loading continues with no
                    // background instance, so a later call can try again.
                    Dbg.LogWarn("Failed to load " + path + ". continuing anyway", Dbg.NBLogType.COMMON_WARNING);
                    // loading popup failed to load
                    // this doesn't make game stall
                }

                if(m_rotatingLizard)
                    m_rotatingLizard.enabled = false;
            }
        }
        else if ( m_currentLoadingScreenMode == LoadingScreenMode.FULLSCREEN_TIP )
        {
            if ( m_loadingWithBGInstance == null )
            {
                // The instance comes from LoadingTipsManager and is placed under m_loadingPopup
                // the same way as the startup background.
                if ( m_loadingWithBGInstance == null )
                {
                    m_loadingWithBGInstance = SingletonComponent<LoadingTipsManager>.Instance.GetTipGameObject( );
                    if ( m_loadingWithBGInstance != null )
                    {
                        Transform loadingPopupTransform = m_loadingPopup.transform;
                        m_loadingWithBGInstance.transform.parent = loadingPopupTransform;
                        m_loadingWithBGInstance.transform.localScale = Vector3.one;
                        m_loadingWithBGInstance.transform.localPosition = Vector3.zero;
                    }
                }

                if(m_rotatingLizard)
                    m_rotatingLizard.enabled = true;
            }
        }
        else
        {
            // Monster blade mode: every NBUILocalize under that object, inactive ones included,
            // gets the same random tip key.
            m_curTipKey = GetRandomTipKey();

            if( m_loadingWithMonsterBlade != null )
            {
                NBUILocalize[] uiLocalize = m_loadingWithMonsterBlade.GetComponentsInChildren<NBUILocalize>(true);
                foreach(NBUILocalize localize in uiLocalize)
                {
                    localize.Key = m_curTipKey;
                }
            }

            if(m_rotatingLizard)
                m_rotatingLizard.enabled = false;
        }
        
        if ( m_currentLoadingScreenMode == LoadingScreenMode.FULLSCREEN_STARTUP )
        {
            if(m_tipsTimer == null)
            {
                m_tipsTimer = NBComponentHelper.GetOrAddComponent<NBTimer>(gameObject);
            }
            // The countdown starts only when the timer counter is 0, so showing the screen again
            // does not stack a second countdown.
            if (m_tipsTimer !=null && m_tipsTimer.Counter == 0f)
            {
                m_tipsTimer.CountDown(m_tipsChangeTime, "SetNewTip");
            }
        }

        // The full-screen object stays hidden here, and ShowLoadingPopup activates it.
        m_loadingPopup.SetActiveRecursively(false);
    }

    /// <summary>
    /// Show the loading popup to indicate something is loading.
    /// </summary>
    /// <param name="p_topLabel">Loading popup top label</param>
    /// <param name="p_bottomLabel">Loading popup bottom label</param>
    public void ShowLoadingPopup( string p_topLabel = "" , string p_bottomLabel = "" , bool p_useCircle = true)
    {
        // All UI input is disabled first. Startup mode then turns the PopUpLayer cameras back on,
        // unless they are locked.
        SetAllInputsEnabled( false );

        // The hourglass is the default, used for OVERLAY_ONLY and any other mode not handled
        // below.
        GameObject loadingPopup = m_loadingPopupHourglass ;
        
        if ( m_currentLoadingScreenMode == LoadingScreenMode.FULLSCREEN_STARTUP )
        {
            SetEnableLayer("PopUpLayer" , true);
            loadingPopup = m_loadingPopup;

            if( loadingPopup != null )
            {
                NBUILocalize message = loadingPopup.GetComponentInChildren<NBUILocalize>();

                if ( message != null )
                {
                    // random tips
                    message.Key = m_curTipKey;
                }
            }
        }
        else if( m_currentLoadingScreenMode == LoadingScreenMode.FULLSCREEN_MONSTER_BLADE )
        {
            loadingPopup = m_loadingWithMonsterBlade ;

            if( loadingPopup != null )
            {
                NBUILocalize message = loadingPopup.GetComponentInChildren<NBUILocalize>();

                if ( message != null )
                {
                    // random tips
                    message.Key = m_curTipKey;
                }
            }

            if ( m_loadingPopup )
                m_loadingPopup.SetActiveRecursively(false);
        }
        else if ( m_currentLoadingScreenMode == LoadingScreenMode.FULLSCREEN_TIP )
        {
            // The tip text was already chosen in ShowFullScreenLoading.
            loadingPopup = m_loadingPopup;
            // random tips showed before
        }
        else
        {
            // right-aligned top label
            Transform topLabelTransform = loadingPopup.transform.FindChild( "LabelTop" );

            if ( topLabelTransform != null )
            {
                NBUILocalize topMessage = topLabelTransform.GetComponent< NBUILocalize >();

                if ( topMessage != null )
                {
                    topMessage.Key = p_topLabel;
                }
            }

            // left-aligned bottom label
            Transform bottomLabelTransform = loadingPopup.transform.FindChild( "LabelBottom" );

            if ( bottomLabelTransform != null )
            {
                NBUILocalize bottomMessage = bottomLabelTransform.GetComponent< NBUILocalize >();

                if ( bottomMessage != null )
                {
                    bottomMessage.Key = p_bottomLabel;
                }
            }
        }

        
        if ( loadingPopup != null )
        {
            loadingPopup.SetActiveRecursively( true );

            // The tip screen shares m_loadingPopup with startup, so the startup progress bar is
            // hidden here.
            if ( m_currentLoadingScreenMode == LoadingScreenMode.FULLSCREEN_TIP && m_progressBar != null )
            {
                if ( m_progressBar.transform.parent != null )
                    m_progressBar.transform.parent.gameObject.SetActiveRecursively(false);
            }
        }
    }

    /// <summary>
    /// Does nothing while any loading object is already active. Otherwise it closes full-screen
    /// loading, which resets the mode to OVERLAY_ONLY, so ShowLoadingPopup shows the hourglass with
    /// the two connection messages, already translated.
    /// </summary>
    public void ShowLoadingPopupNetWait ( bool p_useCircle = true )
    {
        if (isLoading)
            return;
        else
        {
            // Disables the cameras listening on the UI layer before the hourglass appears.
            SetEnableLayer("UI", false);
            HideFullScreenLoadingInternal();
            ShowLoadingPopup(SingletonComponent<NBLocalization>.Instance.Get("common_loading_connectingserver"), SingletonComponent<NBLocalization>.Instance.Get("common_loading_connectionnotice"), p_useCircle);
        }
    }

    /// <summary>
    /// True when popups are queued or m_loadingPopup is active. The hourglass is not counted.
    /// </summary>
    bool IsThereAPopup()
    {
        return m_popupStack.Count > 0 || m_loadingPopup.gameObject.active ;
    }

    /// <summary>
    /// Hide the loading popup.
    /// </summary>
    public void HideLoadingPopup( bool p_enableInput = true )
    {
        if ( p_enableInput )
            EnableUI();

        if ( m_loadingShouldPersist || null == m_loadingPopup )
        {
            // Loading should persist
            return;
        }

        m_loadingPopup.SetActiveRecursively(false);

        // Every tip key on both loading objects is blanked, so the next show displays only the
        // keys it sets.
        NBUILocalize[] loadingUIlocalize = m_loadingPopup.GetComponentsInChildren<NBUILocalize>();
        foreach(NBUILocalize localize in loadingUIlocalize)
        {
            localize.Key = "";
        }

        m_loadingPopupHourglass.SetActiveRecursively(false);

        NBUILocalize[] hourglassUILocalize = m_loadingPopupHourglass.GetComponentsInChildren<NBUILocalize>();
        foreach(NBUILocalize localize in hourglassUILocalize)
        {
            localize.Key = "";
        }
    }

    /// <summary>
    /// Startup mode waits one frame with the bar's target at 1 before tearing down. Monster blade
    /// mode hides its own object first. Every mode then goes through HideFullScreenLoadingInternal.
    /// </summary>
    public void HideFullScreenLoading()
    {
        if ( m_currentLoadingScreenMode == LoadingScreenMode.FULLSCREEN_STARTUP )
        {
            StartCoroutine(HideFullScreenLoadingDelayed());
        }
        else
        {
            if(m_currentLoadingScreenMode == LoadingScreenMode.FULLSCREEN_MONSTER_BLADE && m_loadingWithMonsterBlade)
            {
                m_loadingWithMonsterBlade.SetActiveRecursively(false);
            }
            HideFullScreenLoadingInternal();
        }
    }

    private IEnumerator HideFullScreenLoadingDelayed()
    {
        // The target becomes 1 while the mode is still startup, so this call and the next frame's
        // Update both move the bar toward full before teardown.
        m_curProgress = 1f;
        UpdateProgressBar();
        yield return null;
        Dbg.Log( "LOADSTEP: hiding loading screen" , Dbg.NBLogType.COMMON_LOG);
        HideFullScreenLoadingInternal();
    }

    /// <summary>
    /// Resets the mode to OVERLAY_ONLY and turns persistence off before hiding. Otherwise
    /// HideLoadingPopup would return early. Input is not re-enabled here.
    /// </summary>
    private void HideFullScreenLoadingInternal()
    {
        m_currentLoadingScreenMode = LoadingScreenMode.OVERLAY_ONLY;
        SetLoadingPersists( false );
        HideLoadingPopup( false );

        Destroy(m_loadingWithBGInstance);
        m_loadingWithBGInstance = null;

        if ( m_progressBar != null )
        {
            if ( m_progressBar.transform.parent != null )
                m_progressBar.transform.parent.gameObject.SetActiveRecursively(false);
        }

        if ( m_listenerAdded )
        {
            m_listenerAdded = false;
        }

        // Resetting the timer stops tip rotation until the next startup screen starts a new
        // countdown.
        if ( m_tipsTimer != null )
        {
            m_tipsTimer.Reset();
        }
    }
        
    /// <summary>
    /// Hides the loading screens with input re-enabled and releases focus. m_currentPopup is left
    /// as it is.
    /// </summary>
    public void HidePopup()
    {
        HideLoadingPopup();
        m_hasFocus = false;
    }
    #endregion

    #region Shop Popups
    /// <summary>
    /// The text is built from an optional translated hint, a newline, and the prefab's own key
    /// translated and formatted with the stamina price. The finished text goes back into Key. For
    /// example, the hint "Low" and "Refill for {0}" at a price of 10 give "Low\nRefill for 10".
    /// </summary>
    public void ShowShopStamina(string hintMsg, PopupCallback onYes, PopupCallback onNo)
    {
        LoadPopup(PopupName.SHOP_STAMINA_POPUP);

        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.SHOP_STAMINA_POPUP]);

        Transform descTxtTrans = popupGao.transform.FindChild("DESC_TXT");
        if(descTxtTrans != null)
        {
            NBUILocalize nbl = descTxtTrans.GetComponent<NBUILocalize>();
            if(nbl != null)
            {
                string hint = string.Empty ;
                if (hintMsg != null)
                {
                    hint = SingletonComponent<NBLocalization>.Instance.Get(hintMsg) + "\n" ;
                }
                nbl.Key = hint + String.Format( SingletonComponent<NBLocalization>.Instance.Get( nbl.Key ), SingletonComponent<StoreManager>.Instance.StaminaPrice);
            }
        }
        
        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.SHOP_STAMINA_POPUP;
        popup.m_onYes = onYes;
        popup.m_onNo = onNo;
        popup.m_onClose = null;

        SetMessageTarget(popupGao);

        m_popupStack.Add(popup);
    }

    /// <summary>
    /// Fills the description from shop_bagslots_description, with the slot increase as {0} and the
    /// price as {1}. For example, 5 and 30 go into those two slots.
    /// </summary>
    public void ShowShopBagSlots (PopupCallback onYes, PopupCallback onNo)
    {
        LoadPopup( PopupName.SHOP_BAGSLOTS_POPUP );

        Popup popup = new Popup();
        GameObject popupGao = (GameObject) Instantiate( m_popupObjects[ (int) PopupName.SHOP_BAGSLOTS_POPUP ] );

        UILabel descLabel = popupGao.transform.FindChild( "DESC_TXT" ).GetComponent<UILabel>();
        int price = SingletonComponent<StoreManager>.Instance.BagSlotsPrice;
        int increaseAmount = GLOBAL.GAME_SETTINGS.store_bag_slot_increase_amount;
        string _localizeStr = SingletonComponent<NBLocalization>.Instance.Get( "shop_bagslots_description" );
        string message = string.Format( _localizeStr, increaseAmount, price );

        descLabel.text = message;

        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.SHOP_BAGSLOTS_POPUP;
        popup.m_onYes = onYes;
        popup.m_onNo = onNo;
        popup.m_onClose = null;

        SetMessageTarget( popupGao );

        m_popupStack.Add( popup );
    }

    public void ShowDiamondGot(int p_diamondsGot, PopupCallback p_onBack)
    {
        // A count of zero or less shows nothing but still calls p_onBack, so the caller's flow
        // continues as if the popup had been closed.
        if (p_diamondsGot <= 0)
        {
            Dbg.LogError("You cannot show a negative number of Diamonds : " + p_diamondsGot, Dbg.NBLogType.COMMON_ERROR);
            if (p_onBack != null)
            {
                p_onBack();
            }
            return;
        }
        LoadPopup(PopupName.DIAMOND_OK_POPUP);

        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.DIAMOND_OK_POPUP]);

        Transform diamondsTrans = popupGao.transform.FindChild("NumOfDiamond");
        if (diamondsTrans != null)
        {
            UILabel diamondsLabel = diamondsTrans.GetComponent<UILabel>();
            diamondsLabel.text = p_diamondsGot.ToString() + " " + SingletonComponent<NBLocalization>.Instance.Get("earn_diamond_diamond_quantifier");
        }

        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.DIAMOND_OK_POPUP;
        popup.m_onYes = null;
        popup.m_onNo = null;
        popup.m_onClose = p_onBack;

        SetMessageTarget(popupGao);

        m_popupStack.Add(popup);
    }

    /// <summary>
    /// The back callback is stored as m_onNo. With no m_onBack, the device back button runs OnNo
    /// and so that callback.
    /// </summary>
    public void ShowDiamondShop( PopupCallback _onBack, string hintMsg )
    {
        LoadPopup( PopupName.SHOP_LIST_POPUP );

        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.SHOP_LIST_POPUP]); // Should already loaded. only there just in case it wasn't preloaded.

        if ( popupGao == null )
        {
            Dbg.LogError("UIPopupController : --> Shop popup wasn't instatiated <-- ", Dbg.NBLogType.UI_POPUP);
            return;
        }

        ShopGrid shopGrid = popupGao.GetComponentInChildren<ShopGrid>();
        // The grid is required. Without it the instance is destroyed and nothing is queued.
        if ( shopGrid == null )
        {
            Dbg.LogError("UIPopupController : --> No shopGrid found on this prefab <-- ", Dbg.NBLogType.UI_POPUP);
            popup = null;
            Destroy( popupGao );
            popupGao = null;
            return;
        }

        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.SHOP_LIST_POPUP;
        popup.m_onYes = null;
        popup.m_onNo = _onBack;
        popup.m_onClose = null;

        SetMessageTarget(popupGao);
        m_popupStack.Add(popup);

        //Set up Diamond Shop items from the StoreManager
        SetDiamondShopList( SingletonComponent<StoreManager>.Instance.Diamonds, shopGrid );

        UILabel descLabel = popupGao.transform.FindChild( "DESC_TXT" ).GetComponent<UILabel>();
        descLabel.text = string.Empty;

        // A null hint falls back to the default buy diamonds key. The text is translated here and
        // set directly on the label.
        if ( hintMsg == null )
            hintMsg = "shop_buy_diamonds";

        string _localizeStr = SingletonComponent<NBLocalization>.Instance.Get( hintMsg );
        descLabel.text = _localizeStr;
    }

    /// <summary>
    /// The three callbacks become m_onYes for enhance, m_onNo for gacha and m_onClose for continue.
    /// OnDeviceBackButtonPressed clears the continue callback before closing.
    /// </summary>
    public void ShowWeaponCheck(Equipment.Data p_weaponData, DungeonDbStruct p_dungeonData, PopupCallback p_ehanceCB = null, PopupCallback p_gachaCB = null, PopupCallback p_continueCB = null)
    {
        LoadPopup( PopupName.WEAPON_CHECK_POPUP );

        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.WEAPON_CHECK_POPUP]); // Should already loaded. only there just in case it wasn't preloaded.

        if ( popupGao == null )
        {
            Dbg.LogError("Weapon Check Popup failed to instantiate", Dbg.NBLogType.COMMON_ERROR);
            return;
        }

        WeaponCheckPopup weaponCheck = popupGao.GetComponent<WeaponCheckPopup>();
        if ( weaponCheck != null )
        {
            weaponCheck.SetInfo(p_weaponData, p_dungeonData);
        }

        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.WEAPON_CHECK_POPUP;
        popup.m_onYes = p_ehanceCB;
        popup.m_onNo = p_gachaCB;
        popup.m_onClose = p_continueCB;

        SetMessageTarget(popupGao);
        m_popupStack.Add(popup);
    }

    /// <summary>
    /// Passes the player data to FriendSelectPopup and stores the three callbacks. The buttons are
    /// retargeted to this controller.
    /// </summary>
    public void ShowFriendSelectConfirm(PlayerData p_playerData, PopupCallback onYes = null, PopupCallback onNo = null, PopupCallback onClose = null)
    {
        Dbg.LogEx(" -- ShowFriendSelectConfirm Popup : Name : {0} ", Dbg.NBLogType.UI_POPUP, p_playerData.Name);

        LoadPopup( PopupName.FRIEND_SELECT_POPUP );

        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.FRIEND_SELECT_POPUP]); // Should already loaded. only there just in case it wasn't preloaded.

        if ( popupGao == null )
        {
            Dbg.LogError("Weapon Check Popup failed to instantiate", Dbg.NBLogType.COMMON_ERROR);
            return;
        }

        FriendSelectPopup friendSelect = popupGao.GetComponent<FriendSelectPopup>();
        if ( friendSelect != null )
        {
            friendSelect.SetData( p_playerData );
        }

        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.SMALL;
        popup.m_onYes = onYes;
        popup.m_onNo = onNo;
        popup.m_onClose = onClose;

        SetMessageTarget(popupGao);

        m_popupStack.Add(popup);
    }

    /// <summary>
    /// Only reparented, so the profile's buttons keep their prefab targets. The callbacks are
    /// stored for the handlers here.
    /// </summary>
    public void ShowPlayerProfilePopup(PopupCallback p_onYes = null, PopupCallback p_onClose = null )
    {
        LoadPopup(PopupName.PLAYER_PROFILE_POPUP);

        Popup popup = new Popup();
        GameObject popupGao = ( GameObject ) Instantiate( m_popupObjects[ ( int ) PopupName.PLAYER_PROFILE_POPUP ] );
        
        if ( null == popupGao )
        {
            Dbg.LogError( "Failed to instantiate PLAYER_PROFILE_POPUP.", Dbg.NBLogType.COMMON_ERROR );
            return;
        }

        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.PLAYER_PROFILE_POPUP;
        popup.m_onYes = p_onYes;
        popup.m_onNo = null;
        popup.m_onClose = p_onClose;

        SetParentToPopupController( popupGao );

        m_popupStack.Add( popup );
    }

    /// <summary>
    /// Same reparent-only setup as the profile popup, with the promo code prefab.
    /// </summary>
    public void ShowPromoCodePopup( PopupCallback p_onYes = null, PopupCallback p_onClose = null )
    {
        LoadPopup( PopupName.PROMO_CODE_POPUP );

        Popup popup = new Popup();
        GameObject popupGao = ( GameObject ) Instantiate( m_popupObjects[ ( int ) PopupName.PROMO_CODE_POPUP ] );
        
        if ( null == popupGao )
        {
            Dbg.LogError( "Failed to instantiate PROMO_CODE_POPUP.", Dbg.NBLogType.COMMON_ERROR );
            return;
        }

        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.PROMO_CODE_POPUP;
        popup.m_onYes = p_onYes;
        popup.m_onNo = null;
        popup.m_onClose = p_onClose;

        SetParentToPopupController( popupGao );

        m_popupStack.Add( popup );
    }

    /// <summary>
    /// A common reward is shown only when both the reward and its sprite are given. Otherwise the
    /// item details are shown.
    /// </summary>
    public void ShowPromoClaimPopup( ItemDetails p_data, Models.CommonRewards p_reward = null, UISprite p_sprite = null , PopupCallback p_onYes = null )
    {
        LoadPopup( PopupName.PROMO_CLAIM_POPUP );

        Popup popup = new Popup();
        GameObject popupGao = ( GameObject ) Instantiate( m_popupObjects[ ( int ) PopupName.PROMO_CLAIM_POPUP ] );
        
        if ( null == popupGao )
        {
            Dbg.LogError( "Failed to instantiate PROMO_CLAIM_POPUP.", Dbg.NBLogType.COMMON_ERROR );
            return;
        }

        PromoClaimPopup popupComponent = popupGao.GetComponent<PromoClaimPopup>();
        if ( null != popupComponent )
        {
            if ( null != p_reward && null != p_sprite )
            {
                popupComponent.SetCommonReward( p_reward , p_sprite );
            }
            else
            {
                popupComponent.SetItemDetails( p_data );
            }
        }

        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.PROMO_CLAIM_POPUP;
        popup.m_onYes = p_onYes;
        popup.m_onNo = null;
        popup.m_onClose = null;

        SetMessageTarget( popupGao );

        m_popupStack.Add( popup );
    }

    //show holy diamond popup
    public void ShowHolyDiamondsPopup( HolyDiamondsPopup.Type p_type, int p_amount, int p_currentAmount, PopupCallback p_onYes = null, PopupCallback p_onNo = null )
    {
        LoadPopup(PopupName.HOLY_DIAMOND_POPUP);

        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.HOLY_DIAMOND_POPUP]);
        
        if ( null == popupGao )
        {
            Dbg.LogError( "Failed to instantiate HOLY_DIAMOND_POPUP.", Dbg.NBLogType.COMMON_ERROR );
            return;
        }

        HolyDiamondsPopup holyDiaPopup = popupGao.GetComponent< HolyDiamondsPopup >();
        if ( null != holyDiaPopup )
        {
            holyDiaPopup.m_type = p_type;
            holyDiaPopup.SetDiamondsNumber( p_amount, p_type == HolyDiamondsPopup.Type.WARNING ? Color.red : Color.white );
            holyDiaPopup.SetCurrentDiamonds( "holydiamonds_popup_current_diamonds", p_currentAmount );

            if ( p_type == HolyDiamondsPopup.Type.REWARD )
            {
                holyDiaPopup.SetHeader( "holydiamonds_popup_reward_header" );
                holyDiaPopup.SetInfoWithReward( "holydiamonds_popup_reward_info", p_amount );
            }
            else if ( p_type == HolyDiamondsPopup.Type.WARNING )
            {
                holyDiaPopup.SetHeader( "holydiamonds_popup_warning_header" );
                holyDiaPopup.SetInfo( "holydiamonds_popup_warning_info" );
            }
        }

        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.HOLY_DIAMOND_POPUP;
        popup.m_onYes = p_onYes;
        popup.m_onNo = p_onNo;
        popup.m_onClose = null;

        SetParentToPopupController( popupGao );
        m_popupStack.Add(popup);
    }

    public void ShowWeiboFriendSelect(PopupCallback p_onYes = null, PopupCallback p_onClose = null)
    {
        LoadPopup(PopupName.WEIBO_FRIEND_SELECT);
        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.WEIBO_FRIEND_SELECT]);

        if (null == popupGao)
        {
            Dbg.LogError("Failed to instantiate WEIBO_FRIEND_SELECT.", Dbg.NBLogType.COMMON_ERROR);
            return;
        }

        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.WEIBO_FRIEND_SELECT;
        popup.m_onYes = null;
        popup.m_onNo = null;
        popup.m_onClose = null;

        // The yes and close callbacks go to the invite dialog component, not to the Popup record,
        // so the handlers here never run them.
        WeiboUIInviteDlg invite = popupGao.GetComponent<WeiboUIInviteDlg>();
        invite.m_invitesSentCallback = p_onYes;
        invite.m_invitesCanceledCallback = p_onClose;
        SetParentToPopupController(popupGao);
        m_popupStack.Add(popup);
    }

    /// <summary>
    /// Compares names without regard to case. For example, "Icon_A" matches "icon_a". A null atlas
    /// gives false.
    /// </summary>
    bool ContainSprite ( UIAtlas _atlas, string _spriteName )
    {
        if ( null == _atlas )
            return false;

        string _lowerCase = _spriteName.ToLower();
        List <string> spriteList = _atlas.GetListOfSprites();
        foreach ( string _tempSprite in spriteList )
        {
            // if found
            if ( _lowerCase == _tempSprite.ToLower() )
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Rebuilds the shop grid with one cell per store item. Each cell keeps its item, loses its
    /// UIPanel and sends clicks to this object's OnShopCellClick. A null or empty list or a null
    /// grid leaves the grid unchanged.
    /// </summary>
    void SetDiamondShopList ( List<Models.ServerStoreItem> _diamondsShop, ShopGrid _shopGrid )
    {
        if (null == _diamondsShop || _diamondsShop.Count == 0 || null == _shopGrid)
            return;

        _shopGrid.Clear();

        for ( int i = 0; i < _diamondsShop.Count; ++i )
        {
            // Save data for display on click
            Models.ServerStoreItem diamond = _diamondsShop[ i ];
            _shopGrid.AddData( diamond );

            ShopCell cell = _shopGrid.AddCell( 0, 0 );

            // Overwritten by each cell, so after the loop it holds the last cell's collider width.
            m_shopCellWidth = cell.collider.bounds.size.x;

            //Remove animation the back of cell
            UIPanel uiPanel = cell.GetComponent<UIPanel>();
            if ( uiPanel != null )
            {
                Destroy( uiPanel );
            }

            if ( null != cell )
            {
                cell.data = diamond;
                cell.SetShopCellTarget( gameObject );
            }
        }
    }

    /// <summary>
    /// Closes the shop popup first, which runs its m_onClose, always null for the diamond shop. It
    /// then reports the clicked cell's index to StoreManager.
    /// </summary>
    void OnShopCellClick( GameObject _gao )
    {
        ShopCell cell = _gao.GetComponent<ShopCell>();

        OnClose();

        if ( null != SingletonComponent<StoreManager>.Instance && null != cell )
        {
            SingletonComponent<StoreManager>.Instance.SelectedDiamond( cell.cellIndex );
            Dbg.Log(" --> OnDiamondClick <-- " + cell.cellIndex + " " + cell.data.db_id, Dbg.NBLogType.COMMON_LOG);
        }
    }

    public void ShowShopStaminaSuccess()
    {
        // Stamina success uses the stamina sprite as its picture.
        ShowOkPicture(m_staminaSprite, "shop_buy_stamina_successful");
    }

    public void ShowShopBattlePointSuccess()
    {
        ShowOkPicture(m_battlePointSprite, "shop_buy_battlepoint_successful");
    }

    public void ShowShopBagSlotsSuccess()
    {
        ShowOkPicture(m_bagSlotsSprite, "shop_buy_bagslots_successful");
    }

    /// <summary>
    /// Method to show Shop Stamina failed popup
    /// </summary>
    public void ShowShopStaminaFailed (string _localizeKey = null, bool needShopDiamond = false)
    {
        if (needShopDiamond)
        {
            if (null != SingletonComponent<PlayerDataManager>.Instance && null != SingletonComponent<StoreManager>.Instance)
            {
                int price = SingletonComponent<StoreManager>.Instance.StaminaPrice - SingletonComponent<PlayerDataManager>.Instance.GetPlayerData().m_userData.premiumCurrency;
                SingletonComponent<StoreManager>.Instance.ShowDiamondsShop(SingletonComponent<StoreManager>.Instance.AutoBuyStamina, null, _localizeKey, price);
            }
        }
        else
            ShowOkPicture(m_staminaSprite, _localizeKey);
    }

    /// <summary>
    /// Method to show Shop Battle Point failed popup
    /// </summary>
    public void ShowShopBattlePointFailed (string _localizeKey = null, bool needShopDiamond = false)
    {
        if (needShopDiamond)
        {
            if (null != SingletonComponent<PlayerDataManager>.Instance && null != SingletonComponent<StoreManager>.Instance)
            {
                int price = SingletonComponent<StoreManager>.Instance.BattlePointPrice - SingletonComponent<PlayerDataManager>.Instance.GetPlayerData().m_userData.premiumCurrency;
                SingletonComponent<StoreManager>.Instance.ShowDiamondsShop(SingletonComponent<StoreManager>.Instance.AutoBuyBattlePoint, null, _localizeKey, price);
            }
        }
        else
            ShowOkPicture(m_battlePointSprite, _localizeKey);
    }

    public void ShowShopBagSlotsFailed (string _localizeKey = "shop_buy_bagslots_failed", PopupCallback p_buyCb = null, PopupCallback p_backCB = null)
    {
        // Always opens the diamond shop, with the buy and back callbacks and a fixed amount of 1.
        SingletonComponent<StoreManager>.Instance.ShowDiamondsShop( p_buyCb, p_backCB, _localizeKey, 1 );
    }

    /// <summary>
    /// Builds the same kind of text as ShowShopStamina, using the battle point price.
    /// </summary>
    public void ShowShopBattlePoint(string hintMsg, PopupCallback onYes, PopupCallback onNo)
    {
        LoadPopup(PopupName.SHOP_BATTLEPOINT_POPUP);

        Popup popup = new Popup();
        GameObject popupGao = (GameObject)Instantiate(m_popupObjects[(int)PopupName.SHOP_BATTLEPOINT_POPUP]);

        Transform descTxtTrans = popupGao.transform.FindChild("DESC_TXT");
        if (descTxtTrans != null)
        {
            NBUILocalize nbl = descTxtTrans.GetComponent<NBUILocalize>();
            if (nbl != null)
            {
                string hint = string.Empty;
                if (hintMsg != null)
                {
                    hint = SingletonComponent<NBLocalization>.Instance.Get(hintMsg) + "\n";
                }
                nbl.Key = hint + String.Format(SingletonComponent<NBLocalization>.Instance.Get(nbl.Key), SingletonComponent<StoreManager>.Instance.BattlePointPrice);
            }
        }

        popup.m_popupObj = popupGao;
        popup.m_popupName = PopupName.SHOP_BATTLEPOINT_POPUP;
        popup.m_onYes = onYes;
        popup.m_onNo = onNo;
        popup.m_onClose = null;

        SetMessageTarget(popupGao);

        m_popupStack.Add(popup);
    }
    #endregion


    #region Layer Stuff

    /// <summary>
    /// Sets the layer for the possibility of input.
    /// </summary>
    /// <param name="p_layerName"></param>
    /// <param name="p_enable"></param>
    public static void SetEnableLayer ( string p_layerName, bool p_enable )
    {
        List<UICamera> UICameras = UICamera.allUICameras ;
        // An unknown name gives -1, and C# masks the shift count, so 1 << -1 equals 1 << 31.
        int layer = LayerMask.NameToLayer( p_layerName );
        int shifLayer = 1 << layer;

        foreach ( UICamera _uiCamera in UICameras )
        {
            if ( ( _uiCamera.eventReceiverMask.value & shifLayer ) != 0 )
                _uiCamera.enabled = _uiCamera.locked ? false : p_enable;
        }
        
        Dbg.Log ( "SetEnableLayer : " + p_layerName + "\t" + p_enable , Dbg.NBLogType.COMMON_LOG);
    }
    #endregion

    public Camera GetPopupCamera()
    {
        return m_popupCamera;
    }

    /// <summary>
    /// Switches every UICamera and ignores the locked flag that SetEnableLayer respects.
    /// </summary>
    public static void SetAllInputsEnabled(bool val)
    {
        Dbg.Log(" --> SetAllInputsEnabled : " + val + " <-- ", Dbg.NBLogType.UI_POPUP);

        List<UICamera> UICameras = UICamera.allUICameras;

        foreach(UICamera _uiCamera in UICameras)
        {
            _uiCamera.enabled = val;
        }
    }
    
    /// <summary>
    /// Keeps only cameras whose mask equals the layer exactly. A camera listening to that layer
    /// plus any other, for example 512 | 1 against 512, is disabled.
    /// </summary>
    public void DisableUiExceptLayerMask( string p_layerName )
    {
        int shiftLayer = 1 << LayerMask.NameToLayer( p_layerName );
        List<UICamera> allUiCameraList = UICamera.allUICameras;
        foreach(UICamera _uiCamera in allUiCameraList)
        {
            if ( ( int )_uiCamera.eventReceiverMask == shiftLayer ) // return LayerMask event receiver  (an int internally)
                continue;
            else 
                _uiCamera.enabled = false;
        }
    }

    /// <summary>
    /// Switches only keyboard input on the popup camera's UICamera. Pointer input is left as it
    /// was.
    /// </summary>
    public void EnableKeyboard( bool p_enable )
    {
        if ( null == m_popupCamera )
            return;

        UICamera tempCamera = m_popupCamera.GetComponent< UICamera >();
        if ( null != tempCamera )
        {
            tempCamera.useKeyboard = p_enable;
        }
    }

    /// <summary>
    /// Turns every UICamera on, locked ones included.
    /// </summary>
    public void EnableUI()
    {
        Dbg.Log("Enable UI", Dbg.NBLogType.UI_POPUP);

        SetAllInputsEnabled(true);
    }

    /// <summary>
    /// The lock lasts until it is cleared, and while it lasts SetEnableLayer disables the camera
    /// whatever it was asked to do.
    /// </summary>
    public static void LockUICamera(string p_layerName, bool p_locked)
    {
        List<UICamera> UICameras = UICamera.allUICameras ;
        int layer = LayerMask.NameToLayer( p_layerName );
        int shiftlayer = 1 << layer;

        foreach ( UICamera _uiCamera in UICameras )
        {
            if ( ( _uiCamera.eventReceiverMask.value & shiftlayer ) != 0 )
                _uiCamera.locked = p_locked ;
        }
    }

    public void DisableOtherUILayers()
    {
        Dbg.Log(" --> DisableOtherUILayers <-- ", Dbg.NBLogType.UI_POPUP);
        // Disable all UI layers except for the popup (otherwise the hold-to-autoscroll in the mailbox fails)
        List<UICamera> UICameras = UICamera.allUICameras;

        // Only a camera whose mask is exactly the PopUpLayer bit stays enabled.
        LayerMask popupLayerMask = (LayerMask)( 1 << LayerMask.NameToLayer( "PopUpLayer" ) );

        foreach ( UICamera _uiCamera in UICameras )
        {
            if ( (int)_uiCamera.eventReceiverMask != (int)popupLayerMask )
            {
                _uiCamera.enabled = false;
            }
        }
    }

    /// <summary>
    /// The reverse of DisableOtherUILayers, with the same exact-mask test. Locked cameras are
    /// turned on as well.
    /// </summary>
    private void EnableOtherUILayers()
    {
        Dbg.Log(" --> EnableOtherUILayers <-- ", Dbg.NBLogType.UI_POPUP);
        List<UICamera> UICameras = UICamera.allUICameras;

        LayerMask popupLayerMask = (LayerMask)( 1 << LayerMask.NameToLayer( "PopUpLayer" ) );

        foreach ( UICamera _uiCamera in UICameras )
        {
            if ( (int)_uiCamera.eventReceiverMask != (int)popupLayerMask )
            {
                _uiCamera.enabled = true;
            }
        }
    }

    /// <summary>
    /// Removes the current popup from the popup stack
    /// if it is in the stack.
    /// </summary>
    public void RemoveCurrentPopupFromStack()
    {
        if ( m_popupStack.Contains( m_currentPopup ) )
        {
            m_popupStack.Remove( m_currentPopup );
        }
    }
    
    /// <summary>
    /// The same overlay fade-out the close handlers send, without touching the stack.
    /// </summary>
    public void FadeOutBlackOverlay()
    {
        Dbg.Log("m_overlay SendMessage FadeOut", Dbg.NBLogType.COMMON_LOG);
        m_overlay.SendMessage("FadeOut", null, SendMessageOptions.DontRequireReceiver);
    }

    public static void PrintCameraAndLayers()
    {
    }
}
