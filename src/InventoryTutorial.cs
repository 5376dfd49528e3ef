/*
 * Runs a step-by-step tutorial for the character menu, the bag and equipping an item. Messenger
 * events from the menus call TryAdvance with a step name, and analytics are sent only when that
 * call returns true. Action methods place the pointing hand and the instruction box. Most of them
 * set a TutorialButtonFilter on UICamera so that only one control can be pressed, and DoAction
 * clears that filter before each new action runs. Menu panel button states are cached in an array
 * so they can be reapplied whenever the character screen is entered. The tutorial ends by
 * broadcasting tutorial_completed for the inventory state.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class implements the character bag and equip tutorial.
/// </summary>
public class InventoryTutorial : Tutorial
{
    #region Fields

    /// <summary>
    /// Indices into the standard menu panel's buttons, used both to enable a button and to pick the
    /// pressable one. MenuButtonCount sizes the enable cache and must stay at least six, because
    /// OnEnterScreen reads entries 0 through 5.
    /// </summary>
    private const int CharacterButton = 0;
    private const int BagButton = 1;
    private const int MenuButtonCount = 6;

    /// <summary>
    /// Cell the hand points at in the item step; OnItemSelected compares each selection against it
    /// by reference.
    /// </summary>
    private InventoryCell m_cell;
    /// <summary>
    /// Action that showed the item pointer, kept so a wrong item selection can roll back and replay
    /// it.
    /// </summary>
    private Action m_pointToItemAction;
    /// <summary>
    /// Set once the equip step advances; after that, selecting a different cell no longer triggers
    /// a rollback.
    /// </summary>
    private bool m_hasEquipped;

    /// <summary>
    /// Wanted enabled state for each menu panel button, kept even while no panel is bound so it can
    /// be reapplied later.
    /// </summary>
    private bool[] m_menuPanelsEnabled;
    /// <summary>
    /// Null while the current screen is not the character screen; in that state button changes are
    /// only cached.
    /// </summary>
    private NBUIMenuPanel m_menuPanel;
    private TutorialButtonFilter m_buttonFilter;
    #endregion

    #region Unity Functions

    /// <summary>
    /// Each listener added here is removed in OnDisable with the same event name and handler, and
    /// the two lists must stay in step or a disabled tutorial keeps receiving events.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();

        Messenger<CharacterMenuScreen.Menu>.AddListener("character_menu_selected", OnCharacterMenuSelected);
        Messenger.AddListener("inventory_cancel", OnInventoryCanceled);
        Messenger<InventoryCell>.AddListener("inventory_item_selected", OnItemSelected);
        Messenger<ItemDetails>.AddListener("character_item_equipped", OnItemEquipped);
        Messenger<MainMenu.Menu>.AddListener("mainmenu_screen_enter", OnEnterScreen);
        Messenger<NBUIMenuPanel>.AddListener("mainmenu_show_panel", OnShowPanel);
        Messenger.AddListener("inventory_ready", OnInventoryReady);
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        Messenger<CharacterMenuScreen.Menu>.RemoveListener("character_menu_selected", OnCharacterMenuSelected);
        Messenger.RemoveListener("inventory_cancel", OnInventoryCanceled);
        Messenger<InventoryCell>.RemoveListener("inventory_item_selected", OnItemSelected);
        Messenger<ItemDetails>.RemoveListener("character_item_equipped", OnItemEquipped);
        Messenger<MainMenu.Menu>.RemoveListener("mainmenu_screen_enter", OnEnterScreen);
        Messenger<NBUIMenuPanel>.RemoveListener("mainmenu_show_panel", OnShowPanel);
        Messenger.RemoveListener("inventory_ready", OnInventoryReady);
    }
    #endregion

    #region Functions

    /// <summary>
    /// Enable or disable a panel button, cache the setting.
    /// </summary>
    /// <param name="nIndex">A panel index.</param>
    /// <param name="b">2 states.</param>
    private void EnableMenuPanelButton(int nIndex, bool b)
    {
        // Writing the cache first means the state survives when m_menuPanel is null; OnEnterScreen
        // pushes it to the panel once the character screen appears.
        m_menuPanelsEnabled[nIndex] = b;
        if (null != m_menuPanel)
        {
            m_menuPanel.EnableButton(nIndex, b);
        }
    }

    public override void Start()
    {
        base.Start();
        
        TryAdvance("click");

        // Must be allocated before the EnableMenuPanelButton calls below, which index into it.
        m_menuPanelsEnabled = new bool[MenuButtonCount];

        // The panel is bound here only if the tutorial starts while the character screen is
        // already showing; otherwise OnEnterScreen binds it later.
        if (null != MainMenu.Instance && MainMenu.Instance.currScreen is CharacterMenuScreen)
        {
            m_menuPanel = MainMenu.Instance.currScreen.menuPanels[0];
        }

        // All six buttons start disabled; later steps enable only the Character and Bag buttons,
        // each at the moment they point at it.
        EnableMenuPanelButton(0, false);
        EnableMenuPanelButton(1, false);
        EnableMenuPanelButton(2, false);
        EnableMenuPanelButton(3, false);
        EnableMenuPanelButton(4, false);
        EnableMenuPanelButton(5, false);

        // The filter is added once here and reused by each action, which only changes its
        // pressable object before installing it.
        m_buttonFilter = gameObject.AddComponent<TutorialButtonFilter>();
        Dbg.Assert(m_buttonFilter, "Missing reference.");

        InventoryManager invManager = InventoryManager.Instance;
        if(null != invManager)
        {
            // The inventory values are copied into a list before the loop, and every item in it is
            // flagged as new.
            List<ItemDetails> itemsList = new List<ItemDetails>(invManager.GetInventory.Values);
            int nCount = itemsList.Count;
            for (int i = 0; i < nCount; ++i )
            {
                ItemDetails item = itemsList[i];
                item.isNew = true;
            }
        }
    }

    /// <summary>
    /// Choosing the bag advances click_bag and choosing the character entry advances click_stats.
    /// Only the bag step sends an analytics event, and only when TryAdvance returns true.
    /// </summary>
    private void OnCharacterMenuSelected(CharacterMenuScreen.Menu menu)
    {
        if (menu == CharacterMenuScreen.Menu.BAG)
        {
            if (TryAdvance("click_bag"))
            {
                AnalyticsManager.FirstInstallEvents("tut_bag");
            }
        }
        else if (menu == CharacterMenuScreen.Menu.CHARACTER)
        {
            TryAdvance("click_stats");
        }
    }

    private void OnInventoryReady()
    {
        TryAdvance("inventory_ready");
    }

    private void OnInventoryCanceled()
    {
        if (TryAdvance("click_cancel"))
        {
            AnalyticsManager.FirstInstallEvents("tut_equipback");
        }
    }

    private void OnFriendsListReady()
    {
        if (TryAdvance("click_event"))
        {
        }
    }

    /// <summary>
    /// Choosing the pointed-to cell advances click_item. Choosing any other cell before equipping
    /// rolls the tutorial back and reruns the stored item-pointer action, which points again at the
    /// first visible cell.
    /// </summary>
    private void OnItemSelected(InventoryCell cell)
    {
        if (cell == m_cell)
        {
            if (TryAdvance("click_item"))
            {
                AnalyticsManager.FirstInstallEvents("tut_bag1stitem");
            }
        }
        else if (!m_hasEquipped)
        {
            RollbackAndDoAction(m_pointToItemAction);
        }
    }

    private void OnItemEquipped(ItemDetails item)
    {
        if (TryAdvance("click_equip"))
        {
            AnalyticsManager.FirstInstallEvents("tut_equip");
            m_hasEquipped = true;
        }
    }

    /// <summary>
    /// The first menu panel is fetched again on entering the character screen, and all six cached
    /// states are reapplied before the click_town_menu step is tried.
    /// </summary>
    private void OnEnterScreen(MainMenu.Menu menu)
    {
        if (menu == MainMenu.Menu.Character)
        {
            m_menuPanel = MainMenu.Instance.currScreen.menuPanels[0];
            m_menuPanel.EnableButton(0, m_menuPanelsEnabled[0]);
            m_menuPanel.EnableButton(1, m_menuPanelsEnabled[1]);
            m_menuPanel.EnableButton(2, m_menuPanelsEnabled[2]);
            m_menuPanel.EnableButton(3, m_menuPanelsEnabled[3]);
            m_menuPanel.EnableButton(4, m_menuPanelsEnabled[4]);
            m_menuPanel.EnableButton(5, m_menuPanelsEnabled[5]);
            
            if (TryAdvance("click_town_menu"))
            {
                AnalyticsManager.FirstInstallEvents("tut_character");
            }
        }
        else
        {
           // Leaving the character screen drops the panel reference, so EnableMenuPanelButton does
           // not touch a panel belonging to another screen.
           m_menuPanel = null;
        }

        // Home is checked apart from the Character branch, so it runs after m_menuPanel has
        // already been cleared.
        if (menu == MainMenu.Menu.Home)
        {
            if (TryAdvance("click_dungeon"))
            {
                AnalyticsManager.FirstInstallEvents("tut_home");
                
            }
        }
    }

    /// <summary>
    /// Each panel type maps to one step name: event select to click_hunt, character info to
    /// show_stats, standard menu to click_back. Any other panel advances nothing.
    /// </summary>
    private void OnShowPanel(NBUIMenuPanel panel)
    {
        if (panel is EventSelectPanel)
        {
            if (TryAdvance("click_hunt"))
            {
            }
        }
        else if (panel is CharacterInfoPanel)
        {
            if (TryAdvance("show_stats"))
            {
                AnalyticsManager.FirstInstallEvents("tut_stats");
            }
        }
        else if (panel is StandardMenuPanel)
        {
            if (TryAdvance("click_back"))
            {
            }
        }
        else if( panel is FriendSelectPanel)
        {
        }
    }

    private void OnFriendSelected(FriendCell p_cell)
    {
        if (TryAdvance("click_friend"))
        {
        }
    }

    private void OnEnterDungeon()
    {
        TryAdvance("enter_dungeon");
    }

    public override void DoAction(Action action)
    {
        // The button filter is cleared so a restriction from the previous step does not block
        // input while the next action sets up; actions that need a filter install a new one.
        UICamera.currentFilter = null;
        base.DoAction(action);
    }

    public override void ShowSubtitle(Action action)
    {
        // After the base subtitle is shown, the pointer and the instruction box are hidden so that
        // only the subtitle remains.
        base.ShowSubtitle(action);
        SingletonComponent<TutorialManager>.Instance.HidePointer();
        SingletonComponent<TutorialManager>.Instance.HideInstruction();
    }
    #endregion


    #region Action Functions

    private void DoNothing()
    {
        SingletonComponent<TutorialManager>.Instance.HidePointer();
        SingletonComponent<TutorialManager>.Instance.HideInstruction();
    }

    private void ShowFingerGoToTown(Action action)
    {
        HideSubtitle();
        // Unlocks the Character entry of the bottom bar and points at it; the filter lets only
        // bottom bar button 1 be pressed.
        MainMenu.Instance.bottomBar.UnlockMenu(MainMenu.Menu.Character);
        SingletonComponent<TutorialManager>.Instance.ShowPointerAtBottomMenu(MainMenu.Menu.Character, 0.2f);
        SingletonComponent<TutorialManager>.Instance.ShowInstruction(action.text, InstructionBox.Anchor.Top);

        if(m_buttonFilter)
        {

            m_buttonFilter.m_pressable = MainMenu.Instance.bottomBar.m_buttons[1].gameObject;
            UICamera.currentFilter = m_buttonFilter;
        }


    }

    private void ShowSubtitleAndPointBag(Action action)
    {
        HideSubtitle();

        // The button is enabled through the cache so it stays enabled if the character screen is
        // entered again.
        EnableMenuPanelButton(BagButton, true);

        // The pointer position stays at zero if the current panel is not a StandardMenuPanel or
        // has no Bag button. Otherwise it is the button's local position moved 20 left and 20 up,
        // with z set to -10; a button at (100, -50, 0) gives (80, -30, -10).
        Vector3 p_menuPosition = UnityEngine.Vector3.zero;
        StandardMenuPanel panel = m_menuPanel as StandardMenuPanel;
        if (panel && panel.buttons[BagButton])
        {
            p_menuPosition = panel.buttons[BagButton].transform.localPosition;
            p_menuPosition.x = p_menuPosition.x - 20;
            p_menuPosition.y = p_menuPosition.y + 20;
            p_menuPosition.z = -10;
        }

        Dbg.Assert(MainMenu.Instance.m_panel, "Missing reference.");
        SingletonComponent<TutorialManager>.Instance.ShowPointerWithDelay(p_menuPosition, PointingHand.Direction.Down, MainMenu.Instance.m_panel.transform, 0.2f);

        SingletonComponent<TutorialManager>.Instance.ShowInstruction(action.text, InstructionBox.Anchor.Bottom);

        UIPopupController.LockUICamera("UI_Bar", true);

        // The filter is installed only when a StandardMenuPanel was found; otherwise it stays as
        // DoAction left it.
        if (m_buttonFilter && panel)
        {
            m_buttonFilter.m_pressable = panel.buttons[BagButton];
            UICamera.currentFilter = m_buttonFilter;
        }
    }

    private void ShowFingerOnInventoryItem(Action action)
    {
        // Stored so OnItemSelected can replay this step after a wrong selection.
        m_pointToItemAction = action;
        HideSubtitle();
        // Fallback position used when the grid has no visible cells; m_cell then keeps its
        // previous value.
        Vector3 position = new Vector3(-405, 200, 1);

        int count = MainMenu.Instance.inventory.grid.visibleCells.Count;
        if (count >= 1)
        {
            m_cell = MainMenu.Instance.inventory.grid.visibleCells[0];
            
            // The world position is divided by GLOBAL.UI_SCALE_FACTOR, then moved 10 down and 10
            // right with z fixed at 1. A scaled position of (100, 50, 0) becomes (110, 40, 1).
            position = m_cell.transform.position / GLOBAL.UI_SCALE_FACTOR;
            position = position + Vector3.up * -10 + Vector3.right * 10;

            position.z = 1;
        }

        // Sort, buy slots, OK and cancel are disabled so only an item can be chosen. The equip
        // step turns OK back on, and the cancel step turns cancel and sort back on.
        MainMenu.Instance.inventory.buttonSort.isEnabled = false;
        MainMenu.Instance.inventory.buttonBuySlots.isEnabled = false;

        MainMenu.Instance.inventory.buttonOk.isEnabled = false;
        MainMenu.Instance.inventory.buttonCancel.isEnabled = false;

        SingletonComponent<TutorialManager>.Instance.ShowPointerWithDelay(position, PointingHand.Direction.DownRight, UIPopupController.Instance.Panel, 0.2f);
        SingletonComponent<TutorialManager>.Instance.ShowInstruction(action.text, InstructionBox.Anchor.Bottom);
    }

    private void ShowFingerOnEquipButton(Action action)
    {
        HideSubtitle();
        SingletonComponent<TutorialManager>.Instance.HidePointer();
        UIButton button = MainMenu.Instance.inventory.buttonOk;
        Dbg.Assert(button, "Missing reference.");
        button.isEnabled = true;

        // The offset (-50, -50, -25) is applied in the button's own space, because the button's
        // transform is passed as the pointer's parent.
        Vector3 position = Vector3.down * 50 + Vector3.left * 50 + Vector3.back * 25;
        SingletonComponent<TutorialManager>.Instance.ShowPointerWithDelay(position, PointingHand.Direction.DownRight, button.transform, 0.2f);
        SingletonComponent<TutorialManager>.Instance.ShowInstruction(action.text, InstructionBox.Anchor.Top);

        if (m_buttonFilter)
        {
            m_buttonFilter.m_pressable = button.gameObject;
            UICamera.currentFilter = m_buttonFilter;
        }
    }

    private void ShowFingerOnCancelButton(Action action)
    {
        HideSubtitle();
        SingletonComponent<TutorialManager>.Instance.HidePointer();
        UIButton buttonCancel = MainMenu.Instance.inventory.buttonCancel;
        UIButton buttonSort = MainMenu.Instance.inventory.buttonSort;
        Dbg.Assert(buttonCancel, "Missing reference.");
        Dbg.Assert(buttonSort, "Missing reference.");
        // Cancel and sort are both turned back on, but only cancel is made pressable through the
        // filter.
        buttonCancel.isEnabled = true;
        buttonSort.isEnabled = true;

        Vector3 position = Vector3.down * 50 + Vector3.left * 50 + Vector3.back * 25;
        SingletonComponent<TutorialManager>.Instance.ShowPointerWithDelay(position, PointingHand.Direction.DownRight, buttonCancel.transform, 0.2f);
        SingletonComponent<TutorialManager>.Instance.ShowInstruction(action.text, InstructionBox.Anchor.Top);

        if (m_buttonFilter)
        {
            m_buttonFilter.m_pressable = buttonCancel.gameObject;
            UICamera.currentFilter = m_buttonFilter;
        }
    }

    private void ShowSubtitleAndPointCharacter(Action action)
    {
        HideSubtitle();

        EnableMenuPanelButton(CharacterButton, true);

        Vector3 p_menuPosition = UnityEngine.Vector3.zero;
        // Same placement as the Bag step: the Character button's local position moved 20 left and
        // 20 up with z set to -10, or zero when there is no StandardMenuPanel or no such button.
        StandardMenuPanel panel = m_menuPanel as StandardMenuPanel;

        if (panel && panel.buttons[CharacterButton])
        {
            p_menuPosition = panel.buttons[CharacterButton].transform.localPosition;
            p_menuPosition.x = p_menuPosition.x - 20;
            p_menuPosition.y = p_menuPosition.y + 20;
            p_menuPosition.z = -10;
        }

        Dbg.Assert(MainMenu.Instance.m_panel, "Missing reference.");
        SingletonComponent<TutorialManager>.Instance.ShowPointerWithDelay(p_menuPosition, PointingHand.Direction.Down, MainMenu.Instance.m_panel.transform, 0.2f);

        SingletonComponent<TutorialManager>.Instance.ShowInstruction(action.text, InstructionBox.Anchor.Bottom);

        UIPopupController.LockUICamera("UI_Bar", true);

        if (m_buttonFilter && panel)
        {
            m_buttonFilter.m_pressable = panel.buttons[CharacterButton];
            UICamera.currentFilter = m_buttonFilter;
        }
    }

    private void ShowFingerOnBackButton(Action action)
    {
        HideSubtitle();

        // The offset (-20, 20, -100) is relative to the shared back button, which is passed as the
        // pointer's parent.
        Vector3 p_menuPosition = Vector3.left * 20 + Vector3.up * 20 + Vector3.back * 100;
        UIButton m_backButton = MainMenu.Instance.m_sharedBackButton;
        Transform p_panel = m_backButton.transform;
        SingletonComponent<TutorialManager>.Instance.ShowPointerWithDelay(p_menuPosition, PointingHand.Direction.UpLeft, p_panel, 0.2f);

        SingletonComponent<TutorialManager>.Instance.ShowInstruction(action.text, InstructionBox.Anchor.Bottom);

        if (m_buttonFilter)
        {
            m_buttonFilter.m_pressable = m_backButton.gameObject;
            UICamera.currentFilter = m_buttonFilter;
        }
    }

    private void ShowSubtitleAndEnableDungeon(Action action)
    {
        HideSubtitle();
        // Unlocks the Home entry and, when DungeonManager finds it, the TUTORIAL_2 dungeon event.
        // The filter then allows only bottom bar button 0 to be pressed.
        MainMenu.Instance.bottomBar.UnlockMenu(MainMenu.Menu.Home);
        SingletonComponent<TutorialManager>.Instance.ShowPointerAtBottomMenu(MainMenu.Menu.Home, 0.2f);

        DungeonEventStruct dungeonEvent = DungeonManager.Instance.FindDungeonEvent("TUTORIAL_2");
        if(null != dungeonEvent)
        {
            dungeonEvent.locked = false;
        }
       

        SingletonComponent<TutorialManager>.Instance.ShowInstruction(action.text, InstructionBox.Anchor.Top);

        if (m_buttonFilter)
        {
            m_buttonFilter.m_pressable = MainMenu.Instance.bottomBar.m_buttons[0].gameObject;
            UICamera.currentFilter = m_buttonFilter;
        }
    }

    private void InventoryEnd()
    {
        // Final action: clears the subtitle and the instruction, then announces completion of the
        // inventory tutorial to any listener of tutorial_completed.
        HideSubtitle();
        HideInstruction();
        Messenger<State>.Invoke("tutorial_completed", State.Inventory);
    }
    #endregion
}
