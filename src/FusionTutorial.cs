/*
 * Guides the player through a first fusion. Each tutorial action points a hand at one UI target,
 * shows an instruction and limits input to that target by installing a TutorialButtonFilter as
 * UICamera.currentFilter; DoAction clears that filter before every new action. Message handlers
 * for menu, inventory and fusion events call TryAdvance with a step name and log analytics only
 * when the step advances. The selection flags and the stored pointing actions let OnItemSelected
 * roll back to the right prompt after a wrong tap. FusionEnd lifts the button and collider locks
 * through Reset and reports the Fusion state as completed.
 */
using System;
using System.Collections;
using UnityEngine;

public class FusionTutorial : Tutorial
{
    /// <summary>
    /// Inventory cell that ShowPointerToItem last aimed at. OnItemSelected compares each tap
    /// against it.
    /// </summary>
    private InventoryCell m_cell;
    /// <summary>
    /// This field and the next are saved by ShowFingerOnBaseItem and ShowFingerOnMaterial1, so that
    /// OnItemSelected can replay them through RollbackAndDoAction after a wrong tap.
    /// </summary>
    private Tutorial.Action m_pointToBaseItemAction;
    private Tutorial.Action m_pointToMaterialItemAction;
    private TutorialButtonFilter m_buttonFilter;
    /// <summary>
    /// Set when the OK press for the base item (or, for the next flag, the material) advances.
    /// ShowFingerOnMaterialSlot also sets the base flag, and Reset clears both.
    /// </summary>
    private bool m_hasSelectedBaseItem;
    private bool m_hasSelectedMaterialItem;
    private FusionPanel m_fusionPanel;
    private InventoryPanel m_inventory;
    private TutorialManager m_tutorialMgr;
    /// <summary>
    /// Decides whether EnablePanelButtons enables button 2 of the first character menu panel.
    /// </summary>
    private bool m_bEnhanceButtonEnabled;

    protected override void OnEnable()
    {
        base.OnEnable();
        Messenger<MainMenu.Menu>.AddListener("mainmenu_screen_enter", new Callback<MainMenu.Menu>(this.OnEnterScreen));
        Messenger<NBUIMenuPanel>.AddListener("mainmenu_show_panel", new Callback<NBUIMenuPanel>(this.OnShowPanel));
        Messenger<CharacterMenuScreen.Menu>.AddListener("character_menu_selected", new Callback<CharacterMenuScreen.Menu>(this.OnCharacterMenuSelected));
        Messenger.AddListener("inventory_cancel", new Callback(this.OnInventoryCanceled));
        Messenger<InventoryCell>.AddListener("inventory_item_selected", new Callback<InventoryCell>(this.OnItemSelected));
        Messenger<InventoryPanel.PanelType>.AddListener("inventory_ok", new Callback<InventoryPanel.PanelType>(this.OnInventoryOk));
        Messenger.AddListener("inventory_ready", new Callback(this.OnInventoryReady));
        Messenger.AddListener("fusion_select_base", new Callback(this.OnFusionSelectBase));
        Messenger.AddListener("fusion_select_material", new Callback(this.OnSelectMaterial));
        Messenger.AddListener("fusion_start", new Callback(this.OnFusionStart));
        Messenger.AddListener("fusion_show_result", new Callback(this.OnFusionShowResult));
        Messenger.AddListener("fusion_done", new Callback(this.OnFusionDone));
        Messenger.AddListener("homepanel_upgrade", new Callback(this.OnHomePanelUpgradeButtonPressed));
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        Messenger<MainMenu.Menu>.RemoveListener("mainmenu_screen_enter", new Callback<MainMenu.Menu>(this.OnEnterScreen));
        Messenger<NBUIMenuPanel>.RemoveListener("mainmenu_show_panel", new Callback<NBUIMenuPanel>(this.OnShowPanel));
        Messenger<CharacterMenuScreen.Menu>.RemoveListener("character_menu_selected", new Callback<CharacterMenuScreen.Menu>(this.OnCharacterMenuSelected));
        Messenger.RemoveListener("inventory_cancel", new Callback(this.OnInventoryCanceled));
        Messenger<InventoryCell>.RemoveListener("inventory_item_selected", new Callback<InventoryCell>(this.OnItemSelected));
        Messenger<InventoryPanel.PanelType>.RemoveListener("inventory_ok", new Callback<InventoryPanel.PanelType>(this.OnInventoryOk));
        Messenger.RemoveListener("inventory_ready", new Callback(this.OnInventoryReady));
        Messenger.RemoveListener("fusion_select_base", new Callback(this.OnFusionSelectBase));
        Messenger.RemoveListener("fusion_select_material", new Callback(this.OnSelectMaterial));
        Messenger.RemoveListener("fusion_start", new Callback(this.OnFusionStart));
        Messenger.RemoveListener("fusion_show_result", new Callback(this.OnFusionShowResult));
        Messenger.RemoveListener("fusion_done", new Callback(this.OnFusionDone));
        Messenger.RemoveListener("homepanel_upgrade", new Callback(this.OnHomePanelUpgradeButtonPressed));
    }

    private void EnablePanelButtons()
    {
        Dbg.Assert(MainMenu.Instance, "Missing reference.");
        Dbg.Assert(MainMenu.Instance.currScreen is CharacterMenuScreen, "Missing reference.");
        // On the character screen buttons 0 and 1 are enabled, button 2 follows
        // m_bEnhanceButtonEnabled, and buttons 3 and 4 are disabled.
        MainMenu.Instance.currScreen.menuPanels[0].EnableButton(0, true);
        MainMenu.Instance.currScreen.menuPanels[0].EnableButton(1, true);
        MainMenu.Instance.currScreen.menuPanels[0].EnableButton(2, m_bEnhanceButtonEnabled);
        MainMenu.Instance.currScreen.menuPanels[0].EnableButton(3, false);
        MainMenu.Instance.currScreen.menuPanels[0].EnableButton(4, false);
    }

    public override void Start()
    {
        // The action handlers use m_tutorialMgr without null checks, so it is set before
        // base.Start() and before any action that call may start.
        m_tutorialMgr = SingletonComponent<TutorialManager>.Instance;
        base.Start();

        Dbg.Assert(UIPopupController.Instance, "Missing reference.");

        Dbg.Assert(m_tutorialMgr, "Missing reference.");

        Dbg.Assert(MainMenu.Instance, "Missing reference.");
        m_inventory = MainMenu.Instance.inventory;
        Dbg.Assert(m_inventory, "Missing reference.");
        // Inventory warnings are suppressed while the tutorial runs, and FusionEnd switches them
        // back on.
        m_inventory.m_showWarning = false;

        // The filter is added once here. Each pointing action below sets its m_pressable target
        // and installs it, and DoAction removes it again.
        m_buttonFilter = gameObject.AddComponent<TutorialButtonFilter>();
        Dbg.Assert(m_buttonFilter, "Missing reference.");
    }

    void OnShowPanel(NBUIMenuPanel panel)
    {
        if (panel is FusionPanel)
        {
            // Analytics are logged only when TryAdvance accepts the step, so a rejected step logs
            // nothing.
            if (TryAdvance("show_fusion_panel"))
            {
                AnalyticsManager.FirstInstallEvents("tut_upgrade");
            }
        }
    }

    /// <summary>
    /// Undoes the tutorial's locks. It clears both selection flags and re-enables the four
    /// inventory buttons that ShowFingerOnBaseItem and ShowFingerOnMaterial1 disabled. It also
    /// re-enables the base and item cell colliders that ShowFingerOnMaterialSlot and
    /// ShowFingerOnStartFusionButton disabled. Each part is skipped when its reference is not set.
    /// </summary>
    void Reset()
    {
        m_hasSelectedBaseItem = false;
        m_hasSelectedMaterialItem = false;

        if (m_inventory)
        {
            m_inventory.buttonOk.isEnabled = true;
            m_inventory.buttonBuySlots.isEnabled = true;
            m_inventory.buttonCancel.isEnabled = true;
            m_inventory.buttonSort.isEnabled = true;
        }

        if (m_fusionPanel)
        {
            Dbg.Assert(m_fusionPanel.baseCell != null && m_fusionPanel.baseCell.collider != null, "Missing reference.");
            m_fusionPanel.baseCell.collider.enabled = true;

            Dbg.Assert(m_fusionPanel.itemCells != null, "Missing reference.");
            foreach (InventoryCell cell in m_fusionPanel.itemCells)
            {
                Dbg.Assert(cell.collider != null, "Missing reference.");
                cell.collider.enabled = true;
            }
        }
    }

    void OnHomePanelUpgradeButtonPressed()
    {
        TryAdvance("click_upgrade");
    }

    void OnEnterScreen(MainMenu.Menu menu)
    {
        // Entering the character screen re-applies the panel button states, while returning to
        // Home is the click_dungeon_menu step.
        if (menu == MainMenu.Menu.Character)
        {
            EnablePanelButtons();
        }
        else if (menu == MainMenu.Menu.Home)
        {
            if (TryAdvance("click_dungeon_menu"))
            {
                AnalyticsManager.FirstInstallEvents("tut_home2");
            }
        }
    }

    void OnCharacterMenuSelected(CharacterMenuScreen.Menu menu)
    {
        if (menu == CharacterMenuScreen.Menu.FUSION)
        {
            TryAdvance("click_fusion_menu");
        }
    }

    void OnInventoryCanceled()
    {
        TryAdvance("click_cancel");
    }

    void OnInventoryOk(InventoryPanel.PanelType type)
    {
        // The same click_ok step name serves both OK presses; the panel type tells whether the
        // base item or the material has been confirmed.
        if (type == InventoryPanel.PanelType.FUSION_BASEITEM)
        {       
            if (TryAdvance("click_ok"))
            {
                AnalyticsManager.FirstInstallEvents("tut_base_tapok");
                m_hasSelectedBaseItem = true;
            }
        }
        else if (type == InventoryPanel.PanelType.FUSION)
        {
            if (TryAdvance("click_ok"))
            {
                AnalyticsManager.FirstInstallEvents("tut_material_tapok");
                m_hasSelectedMaterialItem = true;
            }
        }
    }

    void OnInventoryReady()
    {
        TryAdvance("inventory_ready");
    }

    /// <summary>
    /// Ignores a tap that is null, that arrives before the inventory is ready, or that comes from a
    /// panel other than the two fusion ones.
    /// </summary>
    void OnItemSelected(InventoryCell cell)
    {
        if (cell == null)
        {
            return;
        }

        var type = m_inventory.panelType;
        if (!m_inventory.isReady)
        {
            return;
        }

        if (type != InventoryPanel.PanelType.FUSION && type != InventoryPanel.PanelType.FUSION_BASEITEM)
        {
            return;
        }

        // A tap on the targeted cell advances click_item when its checkbox is hidden or ends up
        // checked. If the tap unchecked the cell and the material is not confirmed yet, the
        // material prompt is replayed.
        if (cell == m_cell)
        {
            Dbg.Assert(cell.m_checkbox != null, "Missing reference.");
            if (cell.m_checkbox.gameObject.active)
            {
                if (cell.Checked)
                {
                    TryAdvance("click_item");
                }
                else
                {
                    if (!m_hasSelectedMaterialItem)
                    {
                        RollbackAndDoAction(m_pointToMaterialItemAction);
                    }
                }
            }
            else
            {
                TryAdvance("click_item");
            }
        }
        else
        {
            // A tap on any other cell replays the base-item prompt until the base item is
            // confirmed, then the material prompt until the material is confirmed. After both are
            // confirmed, it does nothing.
            if (!m_hasSelectedBaseItem)
            {
                RollbackAndDoAction(m_pointToBaseItemAction);
            }
            else if (!m_hasSelectedMaterialItem)
            {
                RollbackAndDoAction(m_pointToMaterialItemAction);
            }
        }
    }

    void OnFusionSelectBase()
    {
        if (TryAdvance("click_base_slot"))
        {
            AnalyticsManager.FirstInstallEvents("tut_baseitem");
        }
    }

    void OnSelectMaterial()
    {
        if (TryAdvance("click_material_slot"))
        {
            AnalyticsManager.FirstInstallEvents("tut_materials");
        }
    }

    void OnFusionStart()
    {
        // Completion is recorded and saved before TryAdvance, whether or not the step advances.
        SingletonComponent<TutorialManager>.Instance.AddCompletedState(Tutorial.State.Fusion);
        SingletonComponent<TutorialManager>.Instance.SaveProgress();

        if (TryAdvance("fusion_start"))
        {
            AnalyticsManager.FirstInstallEvents("tut_upgrade_tapok");
        }
    }

    void OnFusionShowResult()
    {
        TryAdvance("fusion_result");
    }

    void OnFusionDone()
    {
        TryAdvance("fusion_done");
    }

    public override void DoAction(Tutorial.Action action)
    {
        // Clearing the filter first lifts the previous action's input restriction. Actions that
        // point at a target install it again.
        UICamera.currentFilter = null;
        base.DoAction(action);
    }

    void ShowSubtitleHideFinger(Tutorial.Action p_action)
    {
        ShowSubtitle(p_action);
        m_tutorialMgr.HidePointer();
        m_tutorialMgr.HideInstruction();
    }

    void ShowFingerOnUpgradeButton(Tutorial.Action p_action)
    {
        HideSubtitle();

        HomePanel panel = MainMenu.Instance.currScreen.currentPanel as HomePanel;
        Dbg.Assert(panel, "Missing reference.");
        Dbg.Assert(panel.m_upgradeButton, "Missing reference.");
        // Sums to (100, -20, -20) relative to the upgrade button's transform.
        Vector3 pos = Vector3.zero + Vector3.right * 100.0f + Vector3.back * 20.0f + Vector3.down * 20.0f;
        m_tutorialMgr.ShowPointerWithDelay(pos, PointingHand.Direction.DownLeft, panel.m_upgradeButton.transform, 0.2f);
        m_tutorialMgr.ShowInstruction(p_action.text, InstructionBox.Anchor.Bottom);
        if (m_buttonFilter)
        {
            m_buttonFilter.m_pressable = panel.m_upgradeButton.gameObject;
            UICamera.currentFilter = m_buttonFilter;
        }
    }

    void HideFingerDelayTime(Tutorial.Action p_action)
    {
        SingletonComponent<TutorialManager>.Instance.HidePointer();
        SingletonComponent<TutorialManager>.Instance.HideInstruction();

        DelayTime(p_action);
    }

    IEnumerator ShowFingerOnBaseSlot(Tutorial.Action p_action)
    {
        SingletonComponent<TutorialManager>.Instance.HideInstruction();

        // If the fusion panel isn't cached yet, this waits one frame at a time (when run as a
        // coroutine) until the current screen is a CharacterMenuScreen. It then takes that
        // screen's panel at index 3 as the FusionPanel.
        if (!m_fusionPanel)
        {
            CharacterMenuScreen screen = MainMenu.Instance.currScreen as CharacterMenuScreen;
            while (!screen)
            {
                yield return null;
                screen = MainMenu.Instance.currScreen as CharacterMenuScreen;
            }
            m_fusionPanel = screen.menuPanels[3] as FusionPanel;
        }
        Dbg.Assert(m_fusionPanel, "Missing reference.");

        // The base cell's local position is paired with MainMenu's panel transform for the
        // pointer.
        Vector3 fingerPos = m_fusionPanel.baseCell.transform.localPosition;
        m_tutorialMgr.ShowPointerWithDelay(fingerPos, PointingHand.Direction.DownLeft, MainMenu.Instance.m_panel.transform, 0.2f);
        m_tutorialMgr.ShowInstruction(p_action.text, InstructionBox.Anchor.Bottom);
        if (m_buttonFilter)
        {
            m_buttonFilter.m_pressable = m_fusionPanel.baseCell.gameObject;
            UICamera.currentFilter = m_buttonFilter;
        }
    }

    void ShowFingerOnBaseItem(Tutorial.Action p_action)
    {
        // Saved for OnItemSelected rollbacks. The four inventory buttons stay disabled until
        // ShowFingerOnOkButton re-enables OK and Reset re-enables the rest.
        m_pointToBaseItemAction = p_action;

        m_tutorialMgr.HidePointer();
        HideSubtitle();

        m_inventory.buttonOk.isEnabled = false;
        m_inventory.buttonBuySlots.isEnabled = false;
        m_inventory.buttonCancel.isEnabled = false;
        m_inventory.buttonSort.isEnabled = false;
        ShowPointerToItem(0);

        m_tutorialMgr.ShowInstruction(p_action.text, InstructionBox.Anchor.Bottom);
    }

    void ShowPointerToItem(int p_index)
    {
        // Fallback position, used only if the grid has no visible cell at p_index. In that case
        // m_cell keeps its earlier value.
        Vector3 fingerPos = new Vector3(-405.0f, 200.0f, 1.0f);

        int cellCount = m_inventory.grid.visibleCells.Count;
        Dbg.Assert(cellCount > p_index, "Missing reference.");
        if (cellCount > p_index)
        {
            // The cell's world position divided by GLOBAL.UI_SCALE_FACTOR gives UI coordinates,
            // which are then moved 10 right and 10 down with z fixed at 1. For example, a world
            // position (2, 1, 0) with a factor of 0.01 becomes (200, 100, 0), then (210, 90, 1).
            m_cell = MainMenu.Instance.inventory.grid.visibleCells[p_index];
            fingerPos = m_cell.transform.position / GLOBAL.UI_SCALE_FACTOR; // convert from world to local coordinate
            fingerPos += Vector3.up * -10.0f + Vector3.right * 10.0f;
            fingerPos.z = 1f;
        }
        Dbg.Assert(m_cell, "Missing reference.");

        m_tutorialMgr.HidePointer();
        m_tutorialMgr.ShowPointerWithDelay(fingerPos, PointingHand.Direction.DownRight, UIPopupController.Instance.Panel, 0.2f);
        if (m_buttonFilter)
        {
            m_buttonFilter.m_pressable = m_cell.gameObject;
            UICamera.currentFilter = m_buttonFilter;
        }
    }

    void ShowFingerOnOkButton(Tutorial.Action p_action)
    {
        if (m_pointToBaseItemAction != null)
        {
            if (!m_hasSelectedBaseItem)
            {
                // While the base item is unconfirmed, the saved base-item action's nextId is
                // pointed at this step, so a replayed base prompt continues to this OK prompt.
                m_pointToBaseItemAction.nextId = p_action.id;
            }
        }

        if (m_inventory != null)
        {
            var inventoryType = m_inventory.panelType;
            if (inventoryType == InventoryPanel.PanelType.FUSION_BASEITEM)
            {
                AnalyticsManager.FirstInstallEvents("tut_selectHellish");
            }
            else if (inventoryType == InventoryPanel.PanelType.FUSION)
            {
                AnalyticsManager.FirstInstallEvents("tut_material3");
            }
        }

        HideSubtitle();

        Dbg.Assert(m_inventory.buttonOk, "Missing reference.");
        // ShowFingerOnBaseItem or ShowFingerOnMaterial1 disabled OK, and only OK is re-enabled
        // here. The pointer offset sums to (-50, -50, -25) from the button.
        m_inventory.buttonOk.isEnabled = true;
        Vector3 fingerPos = Vector3.zero + Vector3.down * 50.0f + Vector3.left * 50.0f + Vector3.back * 25.0f;
        m_tutorialMgr.ShowPointerWithDelay(fingerPos, PointingHand.Direction.DownRight, m_inventory.buttonOk.transform, 0.2f);
        m_tutorialMgr.ShowInstruction(p_action.text, InstructionBox.Anchor.Top);
        if (m_buttonFilter)
        {
            m_buttonFilter.m_pressable = m_inventory.buttonOk.gameObject;
            UICamera.currentFilter = m_buttonFilter;
        }
    }

    void ShowFingerOnMaterialSlot(Tutorial.Action p_action)
    {
        HideSubtitle();

        // Reaching the material slot means the base item is chosen, so the flag is forced true.
        // The base cell collider is disabled, so it can't be tapped again until Reset.
        m_hasSelectedBaseItem = true;

        if (!m_fusionPanel)
        {
            // The panel at index 3 of the current screen is taken as the FusionPanel. The asserts
            // expect at least one item cell, because cell 0 is the target.
            m_fusionPanel = MainMenu.Instance.currScreen.menuPanels[3] as FusionPanel;
        }
        Dbg.Assert(m_fusionPanel && m_fusionPanel.baseCell != null && m_fusionPanel.baseCell.collider != null, "Missing reference.");
        Dbg.Assert(m_fusionPanel.itemCells != null && m_fusionPanel.itemCells.Length > 0, "Missing reference.");
        m_fusionPanel.baseCell.collider.enabled = false;

        Vector3 fingerPos = Vector3.zero;
        fingerPos = m_fusionPanel.itemCells[0].transform.position / GLOBAL.UI_SCALE_FACTOR; // convert from world to local coordinate
        fingerPos += Vector3.up * -10.0f + Vector3.right * 10.0f;
        fingerPos.z = 1f;
        Dbg.Assert(MainMenu.Instance.m_panel, "Missing reference.");
        m_tutorialMgr.ShowPointerWithDelay(fingerPos, PointingHand.Direction.DownRight, MainMenu.Instance.m_panel.transform, 0.2f);
        m_tutorialMgr.ShowInstruction(p_action.text, InstructionBox.Anchor.Bottom);
        if (m_buttonFilter)
        {
            m_buttonFilter.m_pressable = m_fusionPanel.itemCells[0].gameObject;
            UICamera.currentFilter = m_buttonFilter;
        }
    }

    void ShowFingerOnMaterial1(Tutorial.Action p_action)
    {
        // Stored so OnItemSelected can replay this prompt when the player unchecks the targeted
        // cell or taps another one.
        m_pointToMaterialItemAction = p_action;
        m_inventory.buttonOk.isEnabled = false;
        m_inventory.buttonBuySlots.isEnabled = false;
        m_inventory.buttonCancel.isEnabled = false;
        m_inventory.buttonSort.isEnabled = false;
        ShowPointerToItem(0);

        m_tutorialMgr.ShowInstruction(p_action.text, InstructionBox.Anchor.Bottom);
    }

    void ShowFingerOnMaterial2(Tutorial.Action p_action)
    {
        // Moves m_cell and the filter to the cell at index 1; ShowFingerOnMaterial3 does the same
        // for index 2. Both need the grid to hold that many visible cells.
        ShowPointerToItem(1);
        AnalyticsManager.FirstInstallEvents("tut_material1");
        m_tutorialMgr.ShowInstruction(p_action.text, InstructionBox.Anchor.Bottom);
    }

    void ShowFingerOnMaterial3(Tutorial.Action p_action)
    {
        ShowPointerToItem(2);
        AnalyticsManager.FirstInstallEvents("tut_material2");
        m_tutorialMgr.ShowInstruction(p_action.text, InstructionBox.Anchor.Bottom);
    }

    void ShowFingerOnStartFusionButton(Tutorial.Action p_action)
    {
        HideSubtitle();

        Dbg.Assert(m_fusionPanel.itemCells != null, "Missing reference.");
        // Every item cell collider is disabled, so the chosen materials can't be changed before
        // fusion starts. Reset re-enables them.
        foreach (InventoryCell cell in m_fusionPanel.itemCells)
        {
            Dbg.Assert(cell.collider != null, "Missing reference.");
            cell.collider.enabled = false;
        }

        Vector3 fingerPos = new Vector3(100.0f, -50.0f, 1.0f);
        Dbg.Assert(m_fusionPanel.buttonAction, "Missing reference.");
        // The constant start value is replaced by the action button's local position moved 40
        // down. For example, a button at (120, -200, 0) gives (120, -240, 0).
        fingerPos = m_fusionPanel.buttonAction.transform.localPosition;
        fingerPos += Vector3.up * -40.0f;
        m_tutorialMgr.ShowPointerWithDelay(fingerPos, PointingHand.Direction.DownRight, MainMenu.Instance.m_panel.transform, 0.2f);
        m_tutorialMgr.ShowInstruction(p_action.text, InstructionBox.Anchor.Top);
        if (m_buttonFilter)
        {
            m_buttonFilter.m_pressable = m_fusionPanel.buttonAction.gameObject;
            UICamera.currentFilter = m_buttonFilter;
        }
    }

    void ShowFingerGoToDungeon(Tutorial.Action p_action)
    {
        HideSubtitle();

        SingletonComponent<TutorialManager>.Instance.ShowPointerAtBottomMenu(MainMenu.Menu.Home, 0.2f);
        SingletonComponent<TutorialManager>.Instance.ShowInstruction(p_action.text, InstructionBox.Anchor.Top);
        if (m_buttonFilter)
        {
            // Only bottom bar button 0 is left pressable while the pointer shows the Home entry.
            m_buttonFilter.m_pressable = MainMenu.Instance.bottomBar.m_buttons[0].gameObject;
            UICamera.currentFilter = m_buttonFilter;
        }
    }

    void DoNothing()
    {
        m_tutorialMgr.HidePointer();
        m_tutorialMgr.HideInstruction();
    }

    void FusionEnd()
    {
        HideSubtitle();
        // Reset lifts the button and collider locks before inventory warnings return and Fusion
        // completion is announced.
        Reset();
        m_inventory.m_showWarning = true;
        Messenger<Tutorial.State>.Invoke("tutorial_completed", Tutorial.State.Fusion);
    }
}
