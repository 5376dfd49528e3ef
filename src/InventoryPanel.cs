/*
 * Shows the player's inventory as a grid of cells and lets them pick items for equipping, selling,
 * fusing or evolving, depending on panelType. Each time the panel is enabled, Init rebuilds the
 * grid if it is marked dirty, hides cells that don't apply to the mode, sets localized labels,
 * highlights the first visible cell and flags excess cells. It then plays a coroutine that grows
 * the panel and cells into view while UI input is off, and sets isReady at the end. Cell clicks go
 * to SelectCell, which keeps the selection list, the highlighted cell and the item info widgets in
 * step. Button clicks go to OnButtonClick, which sends an ItemSelectEvent to eventTarget, and
 * disabling the panel runs Reset.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InventoryPanel : NBUIMenuPanel
{
    /// <summary>
    /// Only active cells are counted, and both HideInventoryCells and DoInventoryAnimation stop at
    /// the twelfth one. Cells hidden by one loop are grown back by the other only if
    /// grid.visibleCells does not change between Init and the end of the animation.
    /// </summary>
    private const int MAX_VISIBLE_CELLS = 12;       // Don't animate the cells below this count
    /// <summary>
    /// With fewer than 10 visible cells, the scroll bar's y scale stays at 0 (in SetDirty and the
    /// animation), and RemoveCells resets the drag position to the top instead of keeping it.
    /// </summary>
    private const int MIN_SCROLLABLE_CELLS = 10;    // The number of rows can be displayed under the current cell height.
    
    /// <summary>
    /// The mode decides which cells Init hides, which labels it sets, whether MarkExcessCells runs,
    /// and which event type the OK button sends.
    /// </summary>
    public enum PanelType
    {
        FUSION_BASEITEM,
        FUSION,
        EVOLVE,
        SELL,
        EQUIP,
        INVENTORY
    }


    public InventoryGrid grid;
    public UIDraggablePanel scrollView;

    public UIButton buttonOk;
    public UIButton buttonCancel;
    public UIButton buttonSort;
    public UIButton buttonBuySlots;
    public UILabel m_labelSlotsFilled;
    public UILabel m_labelSlotsMax;
    public ItemInfo m_itemInfo;
    public UILabel XpPercent;
    public UILabel XpLabelTitle;
    public UILabel labelXpValue;
    public UILabel labelXpNextValue;
    public UISlider sliderXp;
    public UISlider sliderXpFusion;
    public UILabel labelCostValue;
    public UILabel labelItemCost;
    public UISprite spriteCoin;
    
    /// <summary>
    /// Prefab for the pop-up shown after equipping; ShowEquipNotification destroys the previous
    /// instance before creating a new one, so at most one stays in m_equipNotification.
    /// </summary>
    public EquipNotification 	m_equipNotificationPrefab;  
    private EquipNotification	m_equipNotification;

	/// <summary>
	/// Receives "OnItemSelectEvent" through SendMessage on OK, Cancel and warning confirmation, so
	/// it must be assigned before any of those buttons is used.
	/// </summary>
	[HideInInspector]
    public Component eventTarget;


    /// <summary>
    /// When true, clicks tick checkboxes and build a list capped at maxSelectedItems; when false,
    /// the list holds only the highlighted cell.
    /// </summary>
    public bool allowMultipleSelection = false;
    public PanelType panelType;
    /// <summary>
    /// Equipment.Part.Max means no category filter: Init shows every category and the Sort button
    /// shuffles top categories instead of items within the filter.
    /// </summary>
    public Equipment.Part filter;
    /// <summary>
    /// Set by SetDirty; the next Init rebuilds the grid from InventoryManager, sorts it with
    /// Sort(true), clears this flag and delays the entry animation by 0.5 seconds.
    /// </summary>
    public bool dirty = false;
    /// <summary>
    /// Reset to false on each multi-select fusion or sell OK, and set again when a selected item is
    /// equipped or of tier 3 or higher.
    /// </summary>
    public bool m_showWarning = true; 
 	/// <summary>
 	/// When set, SelectCell logs the clicked cell's item data.
 	/// </summary>
 	public bool m_showClickItem = false;

    private Equipment.Part  _topCategory;
    /// <summary>
    /// Filled by SetDisabledItems and emptied by Reset; in FUSION mode its first entry is the base
    /// item whose cost and XP drive UpdateItemInfo.
    /// </summary>
    private List<InventoryCell> _disabledItems = new List<InventoryCell>();
    /// <summary>
    /// Kept in click order; on OK it is copied into the event, and its count is checked against
    /// maxSelectedItems when ticking.
    /// </summary>
    private List<InventoryCell> _selectedItems = new List<InventoryCell>();
    /// <summary>
    /// Filled only by MarkExcessCells and emptied by ResetExcessCells, so marks can be cleared
    /// without scanning the whole grid.
    /// </summary>
    private List<InventoryCell> _excessItems = new List<InventoryCell>();   // cells marked as Excess (incoming new items won't fit into the inventory)

    /// <summary>
    /// The highlighted cell shown in m_itemInfo. The previous one is remembered so
    /// ClearSelectedItems can highlight it again after removals.
    /// </summary>
    private InventoryCell _currSelectedCell = null;
    private InventoryCell _prevSelectedCell = null;
	
	/// <summary>
	/// Holds the event for a confirmation popup; OnItemWarningYes sends it once the player agrees.
	/// </summary>
	private ItemSelectEvent m_lastEvent = null;

    private Vector3        m_momentum            = Vector3.zero;
    private Vector3        m_scrollViewTargetPos = Vector3.zero;
    /// <summary>
    /// Taken from the first cell the first time the grid is built with any cells, and never reset
    /// afterwards.
    /// </summary>
    private float          m_cellHeight          = 0f;

	public UILabel 				okLabel;
    public UISprite okUISprite = null;
    public UIButtonMessage okButtonMessage = null;
    public string okDisableSpriteName = string.Empty;
    public Color okDisableColorText = Color.grey;
    
	/// <summary>
	/// False from Init or Reset until DoInventoryAnimation finishes; exposed as isReady.
	/// </summary>
	bool m_ready = false;
    /// <summary>
    /// SetDefaultSelectLimit copies this value back into maxSelectedItems after SetSellSelectLimit
    /// has raised it.
    /// </summary>
    int maxDefaultSelectedItems = 6;
    public int maxSelectedItems = 6;
	/// <summary>
	/// Set after the Sort button regroups the grid, so that Refresh repeats the grouping; Init
	/// clears it on each enable.
	/// </summary>
	bool m_isGrouped = false;

    public bool isReady { get { return m_ready; } }


    /// <summary>
    /// Subscribes to presses on the scroll view and warns when any of the OK-button members used
    /// for a disabled look is not set up.
    /// </summary>
    void Awake()
    {
        UIEventListener.Get(scrollView.gameObject).onPress += OnPressed;

        if ("" == okDisableSpriteName || okUISprite == null || okLabel == null || okButtonMessage == null) {
            Dbg.LogWarn("No ok DisableSpriteName set / okUISprite / okButtonMessage or okLabel not found.",
                Dbg.NBLogType.COMMON_WARNING);
        }
    }
	
    void OnPressed(GameObject source, bool isPressed)
    {
    }
	
    /// <summary>
    /// Every enable runs Init and every disable runs Reset, so selection, disabled and excess state
    /// last only while the panel is shown.
    /// </summary>
    void OnEnable() { 
        Init();
    }
	
    void OnDisable(){
        Reset();
    }
	
    /// <summary>
    /// Rebuilds the grid from scratch: one data entry and one cell per item held by
    /// InventoryManager, with the New badge copied from the item. Without a manager it logs a
    /// warning and leaves the grid empty, and it skips the slot update.
    /// </summary>
    void InitInventoryList()
    {
        grid.Clear();
        if (InventoryManager.Instance == null) {
            Dbg.LogWarn("Cant initialize inventory without InventoryManager.",
                Dbg.NBLogType.COMMON_WARNING);
            return;
        }
		
        // The dictionary values are copied into a list before the loop, so the loop walks a
        // snapshot of the inventory.
        List<ItemDetails> inventoryList = new List<ItemDetails>(InventoryManager.Instance.GetInventory.Values);
        foreach(ItemDetails item in inventoryList) {
            grid.AddData(item);
			
            InventoryCell cell = grid.AddCell();
			if (item.isNew)
			{
				cell.New = true;
			}
		
            UIButtonMessage btn = cell.GetComponent<UIButtonMessage>();
            // UIButtonMessage calls OnItemSelected on this object through SendMessage, which in
            // Unity reaches private methods too.
            btn.target = gameObject;
            btn.functionName = "OnItemSelected";
        }
		
		// Read from the first cell only once; later rebuilds keep the first height found.
		if (m_cellHeight == 0f && grid.cells.Count > 0) {
			m_cellHeight = grid.cells[0].height;      
		}
        
        UpdateSlotsInfo();
    }
    /// <summary>
    /// Writes the occupied count to m_labelSlotsFilled and builds the max label from a localized
    /// format. It makes the filled label blink when the bag holds more than it can, and finally
    /// re-marks excess cells.
    /// </summary>
    public void UpdateSlotsInfo()
    {
        int occupied = InventoryManager.Instance.OccupiedSpaceOnDisplay;
        int max = InventoryManager.Instance.MaxSpaceOnDisplay;

        m_labelSlotsFilled.text = occupied.ToString() + "";

            NBLocalization localization = SingletonComponent<NBLocalization>.Instance;

        string localizedString = string.Empty;
        if (null != localization)
        {
            localizedString = localization.Get("bag_slots_label");
        }

        string slotsText = string.Empty;

        // An empty or missing localization leaves slotsText empty, so the max label keeps its previous
        // text.
        if (localizedString != string.Empty)
        {
            // The format gets 0 and max, and Substring(1) then drops the first character. For a
            // format such as "{0}/{1}" with max 40, this gives "0/40" and then "/40".
            slotsText = string.Format(localizedString, 0, max);
        }

        // A result of length 0 or 1 leaves m_labelSlotsMax with its old text.
        if (slotsText.Length > 1)
        {
            m_labelSlotsMax.text = slotsText.Substring(1);
        }
        
        var warning = m_labelSlotsFilled.GetComponent<UIWidgetBlink>();
        // For example, 42 occupied out of 40 turns the blink on, and 40 out of 40 turns it off.
        warning.enabled = occupied > max;

        MarkExcessCells();
    }
    void Start()
    {	
       
    }
	
    /// <summary>
    /// Marks the grid for a rebuild on the next Init, updates the slot labels, saves which items
    /// are still new, and broadcasts "inventory_updated".
    /// </summary>
    public void SetDirty()
    {
        dirty = true;
        UpdateSlotsInfo();
        InventoryManager.Instance.SaveNewItemsState();

        // Collapses the scroll bar right away when the grid is too short to scroll.
        if (grid.visibleCells.Count < MIN_SCROLLABLE_CELLS)
        {
            scrollView.scale.y = 0f;
        }
		
		Messenger.Invoke("inventory_updated");
    }
    /// <summary>
    /// Rebuilds and re-sorts the grid while the panel stays open, then reapplies grouping if the
    /// Sort button was used since the last Init.
    /// </summary>
    public void Refresh()
    {
        InitInventoryList();
        // The top category is read before Sort(true), so the grouping is restored with the
        // category that was shown before the sort.
        Equipment.Part tmp_category = grid.currentTopCategory;
        grid.Sort(true);
        if (m_isGrouped)
        {
            grid.GroupWithTopCategory(tmp_category);
            grid.currentTopCategory = tmp_category;
        }
    }

    /// <summary>
    /// Undoes everything one showing of the panel added: it re-enables disabled cells, unchecks and
    /// forgets the selection, drops the highlight and excess marks, and resets the scroll view. It
    /// also saves which items are still new and clears the ready flag.
    /// </summary>
    public override void Reset()
    {
        foreach(var cell in _disabledItems) {
            // Only cells that are still active get re-enabled; cells the mode hid are left as they
            // are.
            if (cell.gameObject.active) {
                cell.Enable = true;
            }
        }
        _disabledItems.Clear();
                
        grid.UnCheckAllCells();
        foreach(var cell in _selectedItems) {
            cell.Checked = false;
        }
        _selectedItems.Clear();

        if (_currSelectedCell) {
            _currSelectedCell.Selected = false;
        }
        _currSelectedCell = _prevSelectedCell = null;
        
        ResetExcessCells();
        
        scrollView.currentMomentum = Vector3.zero;
        scrollView.ResetPosition();
        InventoryManager.Instance.SaveNewItemsState();
		
		m_ready = false;
    }
    /// <summary>
    /// Prepares the grid for the current mode: it rebuilds if dirty, hides cells that don't apply
    /// and sets labels. It then highlights a first cell, marks excess cells, and starts the grow-in
    /// animation with the panel scaled to zero.
    /// </summary>
    private void Init()
    {
        // A local copy is needed because the dirty field is cleared inside the branch but still
        // decides the sort and the animation delay below.
        bool  isDirty = false;
		m_ready = false;
		m_isGrouped = false;
		
        if (dirty) {
            InitInventoryList();
            grid.Sort(true);
            isDirty = true;
            dirty   = false;
        } 
		
        if ((panelType == PanelType.INVENTORY) || (panelType == PanelType.EQUIP))
        {
            // A rebuilt grid has already been sorted with Sort(true), so only a grid that was not
            // rebuilt gets Sort(false).
            if (!isDirty) {
                grid.Sort(false);
            }
            SingletonComponent<NBLocalization>.Instance.SetLabelKey(okLabel, "inventory_bag_ok_button");
            
            if (filter != Equipment.Part.Max) {
                grid.ShowOnlyCategory(filter);
            }
        } else if ((panelType == PanelType.FUSION_BASEITEM) || (panelType == PanelType.FUSION) || 
                   (panelType == PanelType.EVOLVE)) {
            
            // FUSION_BASEITEM hides base items and essences; FUSION hides base items and equipped
            // items; EVOLVE hides items whose equipment cannot evolve.
            if (panelType == PanelType.FUSION_BASEITEM) {
                HideNonFuseableItems(true);
                SingletonComponent<NBLocalization>.Instance.SetLabelKey(okLabel, "evolve_bag_ok_button");
                SingletonComponent<NBLocalization>.Instance.SetLabelKey(labelItemCost, "fusion_cost_label");
            } else if (panelType == PanelType.FUSION) {
                HideNonFuseableItems(false, true);
                SingletonComponent<NBLocalization>.Instance.SetLabelKey(okLabel, "evolve_bag_ok_button");
                SingletonComponent<NBLocalization>.Instance.SetLabelKey(labelItemCost, "fusion_cost_label");
            } else if (panelType == PanelType.EVOLVE) {
                HideNonEvolvableItems();
                SingletonComponent<NBLocalization>.Instance.SetLabelKey(okLabel, "fusion_bag_ok_button");
                SingletonComponent<NBLocalization>.Instance.SetLabelKey(labelItemCost, "evolve_cost_label");
            }
        } else if (panelType == PanelType.SELL) {
            HideNonSellableItems();
            SingletonComponent<NBLocalization>.Instance.SetLabelKey(okLabel, "sell_bag_ok_button");
            SingletonComponent<NBLocalization>.Instance.SetLabelKey(labelItemCost, "sell_bag_item_cost_label");
        }

        // Runs after the hiding above, so checkbox visibility is set only on the cells this mode
        // shows.
        RefreshCheckbox();
        
        // First select a valid cell, if any.
        scrollView.verticalScrollBar.scrollValue = 0f;
        scrollView.currentMomentum = Vector3.zero;
        
        // The first cell is highlighted without a tick. In multi-select mode the list is then
        // cleared, so the panel opens with nothing ticked.
        SelectFirstActiveCell();
        if (allowMultipleSelection) {
            _selectedItems.Clear();
        }
        
        MarkExcessCells();
        
        // Scales the first 12 active cells to zero so that DoInventoryAnimation can grow them
        // back.
        HideInventoryCells();
        
        transform.localScale = Vector3.zero;            // hide panel til its ready
        if (!isDirty) {
            // A grid that was just rebuilt waits 0.5 seconds before the panel grows; otherwise the
            // animation starts at once.
            StartCoroutine(DoInventoryAnimation(0f));
        } else {
            StartCoroutine(DoInventoryAnimation(0.5f)); 
        }
		
        // The buy-slots button is enabled by default. It is disabled only when a TutorialManager
        // exists, is enabled, and the Gacha tutorial is not yet completed.
        buttonBuySlots.isEnabled = true;

        if (null == TutorialManager.Instance || !TutorialManager.Instance.enabled) {
			Dbg.Log("It's not tutorial now! No need to disable the \"Buy Slot Button\"",
				Dbg.NBLogType.COMMON_LOG);
            return;
        }
        if(null == buttonBuySlots) {
			Dbg.LogWarn("Unable to find \"Buy Slot Button\"!", Dbg.NBLogType.COMMON_WARNING);
        } else if(!TutorialManager.Instance.IsCompleted(Tutorial.State.Gacha)) {
            buttonBuySlots.isEnabled = false;
			Dbg.Log("Need to disable \"Buy Slot Button\", because users didn't finish the Gacha tutorial yet",
				Dbg.NBLogType.COMMON_LOG);
        }
    }

    /// <summary>
    /// Shows checkboxes on enabled visible cells only in multi-select mode; disabled cells keep
    /// their current checkbox state. It also reapplies the New badge from each cell's data.
    /// </summary>
    public void RefreshCheckbox()
    {
        foreach (InventoryCell cell in grid.visibleCells) {
            if (cell.Enable) {
                cell.m_checkbox.gameObject.SetActiveRecursively(allowMultipleSelection);
            }
            
            if (cell.data.isNew) {
                cell.New = true;
            }
        }
    }
    /// <summary>
    /// Removes the given cells through the grid and then rebuilds the selection. It keeps the
    /// scroll position only when the list can still scroll, and ends with SetDirty so slot counts
    /// and new-item state are updated.
    /// </summary>
    public void RemoveCells(List<InventoryCell> p_cells)
    {
		grid.RemoveCellsFromInventory(p_cells);
		
		// Highlights the previously highlighted cell again, or the first one, so the highlight
		// does not stay on a removed cell.
		ClearSelectedItems();

        // refresh the scroll view
		float pos = 0f;
		if (grid.visibleCells.Count >= MIN_SCROLLABLE_CELLS) {
        	pos = scrollView.verticalScrollBar.scrollValue;
		}
	
        scrollView.UpdateScrollbars(true);      
        scrollView.SetDragAmount(0f, pos, false);

        MarkExcessCells();
        
		SetDirty();
    }
    /// <summary>
    /// Flags the last cells of the visible list as excess, one per item above bag capacity. It does
    /// nothing in EQUIP mode, EVOLVE mode, or single-select FUSION mode.
    /// </summary>
    public void MarkExcessCells()
    {
        if (panelType == PanelType.EQUIP) {
            return;
        }
        
        if (panelType == PanelType.FUSION && !allowMultipleSelection) {
            return;
        }
        
        if (panelType == PanelType.EVOLVE) {
            return;
        }
        
        // Earlier marks are cleared first, so calling this again never adds up flags.
        ResetExcessCells();
        
        int max = InventoryManager.Instance.MaxSpaceOnDisplay;
        int occupied = InventoryManager.Instance.OccupiedSpaceOnDisplay;
        int excess = occupied - max;
        
        Dbg.LogWarn("excess = " + excess, Dbg.NBLogType.COMMON_WARNING);
        
        if (excess > 0) {
            int count = grid.visibleCells.Count;
            // For example, with max 40 and 43 occupied, excess is 3; with 50 visible cells,
            // indices 49, 48 and 47 are marked. If excess is larger than the cell count, first
            // stops at 0 and every visible cell is marked.
            int first = Mathf.Max(0, count - excess);
            for (int i = count - 1; i >= first; --i) {
                InventoryCell cell = grid.visibleCells[i];
                cell.Excess = true;
                _excessItems.Add(cell);
            }
        }
    }
    public bool HasExcessItems()
    {
        int max = InventoryManager.Instance.MaxSpaceOnDisplay;
        int occupied = InventoryManager.Instance.OccupiedSpaceOnDisplay;
        return (occupied > max);    
    }
    /// <summary>
    /// Clamped at zero, so a bag with free space reports 0 and never a negative count.
    /// </summary>
    public int HowManyExcessItems()
    {
        int max = InventoryManager.Instance.MaxSpaceOnDisplay;
        int occupied = InventoryManager.Instance.OccupiedSpaceOnDisplay;
        return Mathf.Max(0, occupied - max);
    }
    
    void ResetExcessCells()
    {
        foreach (InventoryCell cell in _excessItems) {
            // The Unity bool check skips cells that were destroyed since they were marked.
            if (cell) {
                cell.Excess = false;
            }
        }
        _excessItems.Clear();
    }
    /// <summary>
    /// Collapses the scroll bar and turns off all popup input while the panel grows to full scale
    /// over 0.5 seconds. It then grows up to 12 active cells, one per frame. After a further 0.5
    /// seconds and one frame, it turns UI input back on through EnableUI, shows the scroll bar if
    /// the list can scroll, sets ready and broadcasts "inventory_ready".
    /// </summary>
    IEnumerator DoInventoryAnimation(float delay)
    {
        scrollView.scale.y = 0f;

        UIPopupController.SetAllInputsEnabled(false);

        yield return new WaitForSeconds(delay);
        iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", iTween.EaseType.easeOutBack));
        yield return new WaitForSeconds(0.5f);
        
        int count = 0;
        foreach(InventoryCell cell in grid.visibleCells) {
            if (!cell.gameObject.active) {
                continue;
            }
            iTween.ScaleTo(cell.gameObject, iTween.Hash("scale", Vector3.one, "time", 0.25f, "easetype", iTween.EaseType.easeOutBack));
            count++;
            // The break comes before the per-frame yield, so the twelfth cell starts its tween in
            // the same frame as the eleventh.
            if (count >= MAX_VISIBLE_CELLS) {
                break;
            }
            yield return null;
        }
        // Wait for all cell animations to finish.
        yield return new WaitForSeconds(0.5f);        
        yield return null;

        UIPopupController.Instance.EnableUI();
        
        if (grid.visibleCells.Count >= MIN_SCROLLABLE_CELLS) {
            scrollView.scale.y = 1f;
        }
        
        m_ready = true;
		Messenger.Invoke("inventory_ready");
    }
    /// <summary>
    /// Scales up to 12 active visible cells to zero, matching the cells the animation loop will
    /// grow back.
    /// </summary>
    void HideInventoryCells()
    {
        int count = 0;
        foreach(InventoryCell cell in grid.visibleCells) {
            if (!cell.gameObject.active) {
                continue;
            }
            cell.transform.localScale = Vector3.zero;
            count++;
            if (count >= MAX_VISIBLE_CELLS) {
                break;
            }
        }
    }
	/// <summary>
	/// With any visible cell, it shows the XP and cost widgets and highlights the first cell
	/// without ticking it. With none, it shows empty item info and hides those widgets.
	/// </summary>
	private void SelectFirstActiveCell()
	{
		if(grid.visibleCells.Count > 0) {
            XpPercent.gameObject.SetActiveRecursively(true);
            XpLabelTitle.gameObject.SetActiveRecursively(true);
            labelXpValue.gameObject.SetActiveRecursively(true);
            labelXpNextValue.gameObject.SetActiveRecursively(true);
            sliderXp.gameObject.SetActiveRecursively(true);
            sliderXpFusion.gameObject.SetActiveRecursively(true);
            labelCostValue.gameObject.SetActiveRecursively(true);
            labelItemCost.gameObject.SetActiveRecursively(true);
            spriteCoin.gameObject.SetActiveRecursively(true);

			InventoryCell selectCell = grid.visibleCells.First();
			if (null != selectCell)
			{
				SelectCell(selectCell , false);
			}
		}
		else
		{
			m_itemInfo.ShowItem(ItemManager.s_NULL_DATA, false , false, false);
            XpPercent.gameObject.SetActiveRecursively(false);
            XpLabelTitle.gameObject.SetActiveRecursively(false);
            labelXpValue.gameObject.SetActiveRecursively(false);
            labelXpNextValue.gameObject.SetActiveRecursively(false);
            sliderXp.gameObject.SetActiveRecursively(false);
            sliderXpFusion.gameObject.SetActiveRecursively(false);
            labelCostValue.gameObject.SetActiveRecursively(false);
            labelItemCost.gameObject.SetActiveRecursively(false);
            spriteCoin.gameObject.SetActiveRecursively(false);
		}
    }
    /// <summary>
    /// Out-of-range indexes are ignored; a valid index selects with a tick, as a click would.
    /// </summary>
    public void SelectCellAtIndex(int index)
    {
        if (index < 0 || index >= grid.visibleCells.Count) {
            return;
        }
        InventoryCell cell = grid.visibleCells[index];
        SelectCell(cell);
    }
    /// <summary>
    /// Matches by DB_ID and selects only the first visible match; a null item or an item with no
    /// visible match changes nothing.
    /// </summary>
    public void SelectItem(ItemDetails item)
    {	
		if (item == null) {
			return;
		}
		
        foreach (InventoryCell cell in grid.visibleCells) {
            if (cell.data.DB_ID == item.DB_ID) {
                SelectCell(cell);
                break;
            }
        }
    }
    public void RefreshVisibleCells()
    {
        if (null == grid) {
            return;
        }

        // A null entry ends the whole loop, so cells after it are not refreshed.
        foreach (InventoryCell cell in grid.visibleCells) {
            if(null == cell) {
                return;
            }
            cell.Refresh();
        }
    }
    /// <summary>
    /// Ignores null, destroyed or empty cells. It clears the New mark, updates the selection list
    /// if the cell is enabled, and moves the highlight. It then refreshes the info widgets,
    /// broadcasts "inventory_item_selected" and plays a sound. Disabled cells can still be
    /// highlighted and inspected but never enter the list.
    /// </summary>
    public void SelectCell(InventoryCell cell, bool p_tick = true)
    {
		if (!cell || cell.Empty) {
            return;
        }
		
		if (m_showClickItem) {
			Dbg.LogWarn("INVENTORY_PANEL : --> item : " + cell.data ,  Dbg.NBLogType.COMMON_WARNING);
		}
		
		if (cell.data.isNew) {
			Dbg.Log("Cell is new, and selected, try to disable the new label" , Dbg.NBLogType.COMMON_LOG);
			cell.data.isNew = false;
			cell.New = false;
			
			InventoryManager.Instance.RemoveFromNewItems(cell.data);
		}

        if (cell.Enable) {
                if (allowMultipleSelection) {
                    // Select multiple items.
                    if (p_tick) {
                        if (!cell.Checked) {
                            // With maxSelectedItems at 6, ticking a seventh cell returns here
                            // before the highlight and info change. Unticking is always allowed.
                            if (_selectedItems.Count >= maxSelectedItems) {
                                Dbg.LogWarn("You have selected 6 items", Dbg.NBLogType.COMMON_WARNING);
                                return;
                            }
                             _selectedItems.Add(cell);
                        } else {
                            _selectedItems.Remove(cell);
                        }

                        // Flipping after the list change keeps Checked equal to membership in
                        // _selectedItems.
                        cell.Checked = !cell.Checked;
                    }
                } else {
                    // Only single item can be selected.			
                    if (!cell.Selected) {
                        _selectedItems.Clear();
                        _selectedItems.Add(cell);
                    }
                }
            }

		// The previous cell is recorded only when the highlight actually moves; clicking the same
		// cell again keeps the older previous cell.
		if (_currSelectedCell != cell) {
			_prevSelectedCell = _currSelectedCell;
			if (_prevSelectedCell) {
				_prevSelectedCell.Selected = false;
			}
			_currSelectedCell = cell;
			_currSelectedCell.Selected = true;
		}
				
        UpdateItemInfo();
		
		Messenger<InventoryCell>.Invoke("inventory_item_selected" , cell);
		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_item_selection" , 0.5f);				
    }
    /// <summary>
    /// For each given cell, it finds the first grid cell with the same DB_ID among all cells,
    /// hidden ones included, and records it. Only active matches are greyed out. Calls add up until
    /// Reset, and in FUSION mode the first recorded cell becomes the base item.
    /// </summary>
    public void SetDisabledItems(List<InventoryCell> disabledItems)
    {
        if (null == disabledItems || 0 == disabledItems.Count)
            return;
        if (grid.visibleCells.Count <= 0)
            return;
        foreach (InventoryCell disCell in disabledItems) {
            foreach (InventoryCell gridCell in grid.cells) {
                // use DB_ID for distinguishing.
                if (gridCell.data.DB_ID == disCell.data.DB_ID) {
                    // Apply disabling effect ONLY if cell is not in Visual State
                    if (gridCell.gameObject.active)	{
                        gridCell.Enable = false;
                    }
                    
                    _disabledItems.Add(gridCell);
                    break;
                }
            }
        }
        UpdateItemInfo();
    }
    /// <summary>
    /// In multi-select mode, it ticks and adds every visible cell whose DB_ID matches, without the
    /// maxSelectedItems check that SelectCell applies. In single-select mode, it selects visible
    /// cells matching only the first given entry.
    /// </summary>
    public void SetSelectedItems(List<InventoryCell> selectedItems)
    {
        if (null == selectedItems || 0 == selectedItems.Count)
            return;
        if (grid.visibleCells.Count <= 0)
            return;

        if (allowMultipleSelection) {
            foreach (InventoryCell disCell in selectedItems) {
                foreach (InventoryCell gridCell in grid.visibleCells) {
                    if (gridCell.data.DB_ID == disCell.data.DB_ID) {
                        gridCell.Checked = true;
                        _selectedItems.Add(gridCell);
                    }
                }
            }
            UpdateItemInfo();
        } else {
            // select the first one.
            InventoryCell disCell = selectedItems[0];
            foreach (InventoryCell gridCell in grid.visibleCells) {
                // use DB_ID for distinguishing.
                if (gridCell.data.DB_ID == disCell.data.DB_ID) {
                    SelectCell(gridCell);
                }
            }
        }
    }
    public void SetDefaultSelectLimit()
    {
        maxSelectedItems = maxDefaultSelectedItems;
    }
    /// <summary>
    /// Lets a sell selection cover every displayed item, for example 35 when 35 slots are occupied.
    /// Without a manager, the current limit is kept.
    /// </summary>
    public void SetSellSelectLimit()
    {
        if (InventoryManager.Instance) {
            maxSelectedItems = InventoryManager.Instance.OccupiedSpaceOnDisplay;
            Dbg.Log("SetSellSelectLimit --- > Max size : " + maxSelectedItems , Dbg.NBLogType.COMMON_LOG);
        }
    }
    /// <summary>
    /// Empties the selection and then highlights the previously highlighted cell again without a
    /// tick, or the first visible cell if there is none.
    /// </summary>
    public void ClearSelectedItems()
    {
        _selectedItems.Clear();
        
        // do not set _currSelectedCell = _prevSelectedCell because _prevSelectedCell might be empty and null
        if (_prevSelectedCell && !_prevSelectedCell.Empty) {
            // In single-select mode this re-adds the previous cell to the now empty list, because
            // SelectCell adds a cell that is not currently highlighted.
            SelectCell(_prevSelectedCell, false);
        } else {
            SelectFirstActiveCell();
            if (allowMultipleSelection) {
                _selectedItems.Clear();
            }
        }
    }
    /// <summary>
    /// Hides every cell whose equipment cannot evolve, counting the ones left. Null or empty-data
    /// cells are skipped and stay active. If nothing is left it shows an info popup.
    /// </summary>
    private void HideNonEvolvableItems()
    {
		int Count = 0;
        foreach (InventoryCell cell in grid.cells) {
            ItemDetails item = cell.data;
            if (item == null || item == ItemManager.s_NULL_DATA)
			{
                continue;
			}
				

            bool canEvolve = item.equipment.canEvolve;
            if (!canEvolve) {
                cell.gameObject.SetActiveRecursively(false);
            } else {
				Count++;
			}
        }
		
        // Re-sorting after hiding lets the grid lay out the remaining active cells.
        grid.Sort(false);
		
		if (Count == 0) {
			UIPopupController.Instance.ShowOKPopupMSG("common_info", "character_inventory_noselectable", null, null);
		}
		
		Dbg.Log(Count + " ItemShown possible to evolve." , Dbg.NBLogType.COMMON_LOG);
    }
    /// <summary>
    /// Base items are always hidden. Essences are hidden when hideEssence is set, and equipped
    /// items when hideEquipped is set.
    /// </summary>
    private void HideNonFuseableItems(bool hideEssence, bool hideEquipped = false)
    {
        foreach (InventoryCell cell in grid.cells) {
            ItemDetails item = cell.data;
            if (item == null) {
                continue;
            }
            
            if (item.IsBaseItem || (hideEssence && item.IsEssence) || (hideEquipped && item.IsEquip)) {
                cell.gameObject.SetActiveRecursively(false);
            } 
        }
        grid.Sort(false);
    }
    /// <summary>
    /// Hides every cell that CanSell rejects and every equipped item, then re-sorts so the
    /// remaining cells are laid out.
    /// </summary>
    public void HideNonSellableItems()
    {
        foreach (InventoryCell cell in grid.cells) {
            if (null == cell) {
                continue;
            }
            
            bool canSell = CanSell(cell);

            // Equipment items are always hidden.
            if (!canSell || cell.data.IsEquip) {
                cell.gameObject.SetActiveRecursively(false);
            } 
        }
        grid.Sort(false);
    }
    /// <summary>
    /// A cell can be sold only if it and its data exist, it is not empty, and the item is not a
    /// base item.
    /// </summary>
    private bool CanSell(InventoryCell cell)
    {
        if(cell == null)
        {
            return false;
        }
        
        ItemDetails  itemDetail = cell.data;
        if (itemDetail == null)
        {
            return false;
        }
        
        return !cell.Empty && !itemDetail.IsBaseItem;
    }
    /// <summary>
    /// Fills m_itemInfo, the OK button, the cost label and the XP widgets from the highlighted cell
    /// and the current selection. With no highlighted cell, it shows empty item info and stops.
    /// </summary>
    private void UpdateItemInfo()
    {
        if (!_currSelectedCell)
        {
            m_itemInfo.ShowItem(ItemManager.s_NULL_DATA, false , false, false);
            return;
        }
        
        ItemDetails item = _currSelectedCell.data;

        m_itemInfo.ShowItem(item , false , true , false);
        // In FUSION mode XP is always shown; in other modes it is hidden for essences.
        bool showXp =	panelType == PanelType.FUSION ||
        				!item.IsEssence;

        if (panelType == PanelType.EQUIP || panelType == PanelType.INVENTORY) {
            //OK button (EQUIP and INVENTORY PANELS)
            buttonOk.isEnabled = !item.IsEssence;
            labelItemCost.gameObject.SetActiveRecursively(false);
            labelCostValue.gameObject.SetActiveRecursively(false);
            spriteCoin.gameObject.SetActiveRecursively(false);
        } else if (panelType == PanelType.SELL || panelType == PanelType.FUSION_BASEITEM || 
            			panelType ==PanelType.FUSION) {
            buttonOk.isEnabled = true;
        }

        sliderXp.gameObject.SetActiveRecursively(showXp);
        XpLabelTitle.gameObject.SetActiveRecursively(showXp);
        labelXpValue.gameObject.SetActiveRecursively(showXp);
        XpPercent.gameObject.SetActiveRecursively(showXp);
        labelXpNextValue.gameObject.SetActiveRecursively(showXp);
        
        // SELL shows the total price of the selection; for example, items costing 100, 250 and 50
        // give "400".
        if (panelType == PanelType.SELL) {
			int cost = 0;
			foreach (InventoryCell celC in _selectedItems) {
				cost += celC.data.Cost;
			}
            labelCostValue.text = cost + "";
        } else if (panelType == PanelType.FUSION) {
            InventoryCell bitem = null;
            int cost_per_item = 0; 
            int cost_used = 0;
            // The first disabled cell is the base item, and the cost is its Cost times the number
            // selected. For example, Cost 200 with 3 selected gives "600"; with no base item it
            // shows "0".
            if (_disabledItems.Count > 0) {            
                bitem = _disabledItems[0];
                cost_per_item = bitem.data.Cost;
                cost_used = cost_per_item * _selectedItems.Count;
            }
            labelCostValue.text = cost_used + "";
            
            if (allowMultipleSelection) {
                int xp = 0;
                float xpPercent = 0f;
                int xpToLevelUp = 0;
                int xp_essence = 0;
                
                if (bitem) {
                    xp = bitem.data.XP;
                    foreach (InventoryCell cell in _selectedItems) {
                        xp += cell.data.XPForFusion;
                    }
                    
                    // For example, a base item with XP 30 and xpToLevelUp 200, plus two selected
                    // items giving 40 each, gives xp 110. That is 0.55, so the label reads "55%"
                    // and "110/200", and sliderXp shows 30/200 = 0.15.
                    xpPercent = xp * 1f / bitem.data.fusion.xpToLevelUp;
                    xpToLevelUp = bitem.data.fusion.xpToLevelUp;
                    xp_essence = bitem.data.XP;
                }
                sliderXpFusion.sliderValue = xpPercent;
                XpPercent.text = string.Format("{0:0}%", xpPercent * 100f);
                labelXpNextValue.text = xp + "/" + xpToLevelUp;
                sliderXp.sliderValue = xp_essence * 1f / xpToLevelUp;
            }
        } else {
            labelCostValue.text = item.Cost.ToString();
        }

        // The condition reduces to single-select or SELL. It shows the highlighted item's own XP,
        // for example XPPercent 45 gives "45%" and slider 0.45, and it clears the fusion preview
        // slider.
        if (!allowMultipleSelection || (allowMultipleSelection && panelType == PanelType.SELL)) {
            XpPercent.text = item.XPPercent + "%";
            sliderXp.sliderValue = item.XPPercent / 100f;
            sliderXpFusion.sliderValue = 0f;
            labelXpNextValue.text = item.XP + "/" + item.fusion.xpToLevelUp;
        }
    }
    /// <summary>
    /// Called by a cell's UIButtonMessage with that cell's game object.
    /// </summary>
    private void OnItemSelected(GameObject source)
    {
		InventoryCell cell = source.GetComponent<InventoryCell>();
		SelectCell(cell);
    }
    /// <summary>
    /// Tells eventTarget the selection was cancelled, broadcasts "inventory_cancel" and plays the
    /// cancel sound.
    /// </summary>
    private void OnClose(bool _success = true)
    {
		ItemSelectEvent newEvent = new ItemSelectEvent();
		newEvent.eventType = ItemSelectEventType.ITEM_CANCEL;
		eventTarget.SendMessage("OnItemSelectEvent", newEvent, SendMessageOptions.DontRequireReceiver);	

		Messenger.Invoke("inventory_cancel");
		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_cancel" , 0.5f);	
    }
    /// <summary>
    /// Handles the four buttons by comparing the sender's game object. Cancel saves equipment and
    /// closes. OK sends the selection, possibly after a confirmation popup. Sort regroups the grid.
    /// Buy opens the bag-slot shop.
    /// </summary>
    private void OnButtonClick(GameObject source)
    {      
        if (source == buttonCancel.gameObject) {
            if (InventoryManager.Instance != null) {
                if (null != TutorialManager.Instance && TutorialManager.Instance.enabled && 
                    !TutorialManager.Instance.IsCompleted(Tutorial.State.Inventory)) {
					Dbg.Log("Change equipment in tutorial" , Dbg.NBLogType.COMMON_LOG);
                    // We are in tutorial and if doing dump save would put equipment data from inventory 
                    // back to server. This causes the first weapon or armor is unequiped in tutorial.  
                    InventoryManager.Instance.SaveEquipmentToServer(null, true);
                } else {
                    InventoryManager.Instance.SaveEquipmentToServer(null, false);
                }
            }
			OnClose();
            Messenger<PanelType>.Invoke("inventory_closed", panelType);
        } else if (source == buttonOk.gameObject) {
            // OK with nothing selected does nothing apart from a warning log.
            if (_selectedItems.Count == 0) {
                Dbg.LogWarn("No items are selected.",
                    Dbg.NBLogType.COMMON_WARNING);
                return;
            }
            
            ItemSelectEvent ise = new ItemSelectEvent();
            // The event gets its own copy of the list, so later changes to the panel's selection
            // don't alter it.
            ise.selectedItems = new List<InventoryCell>(_selectedItems);
            ise.multipleSelection = allowMultipleSelection;
            
            switch(panelType) {
            case PanelType.EVOLVE:
                ise.eventType = ItemSelectEventType.ITEM_EVOLVE;
                break;
            case PanelType.FUSION:
                ise.eventType = ItemSelectEventType.ITEM_FUSION;
                break;
            case PanelType.SELL:
                ise.eventType = ItemSelectEventType.ITEM_SELL;
                break;
            case PanelType.EQUIP:
            case PanelType.INVENTORY:
                ise.eventType = ItemSelectEventType.ITEM_EQUIP;
                // The notification shows the first selected item; Init leaves the list empty in
                // multi-select mode, so this relies on at least one selection, which the check
                // above ensures.
                ShowEquipNotification(ise.selectedItems[0].data);
                SingletonComponent<StageManager>.Instance.NeedUpdatePlayerTemp = true;		// Update Player data on next Demo
                break;
            // FUSION_BASEITEM sets no event type, so the event keeps the type ItemSelectEvent was
            // created with.
            default:
                break;
            }
            
            if (allowMultipleSelection && (ise.eventType == ItemSelectEventType.ITEM_FUSION || ise.eventType == ItemSelectEventType.ITEM_SELL)) {   
				int count = _selectedItems.Count;
				string header = string.Empty;
				string msg = string.Empty;

                m_showWarning = false;
                List<ItemDetails> equippedItems = new List<ItemDetails>();

				foreach(InventoryCell cell in _selectedItems) {
					// An item needs confirmation when it is equipped or of tier 3 or higher. The
					// event is stored so OnItemWarningYes can send it later.
					if (cell.data.IsEquip || cell.data.Tier >= 3) {
						equippedItems.Add(cell.data);
						m_showWarning = true;
						m_lastEvent = ise;
						switch (ise.eventType) {
						case ItemSelectEventType.ITEM_FUSION:
							header = "item_warning_header_fusion";
							break;
						case ItemSelectEventType.ITEM_SELL:
							// After the first flagged sell item, the type is already
							// ITEM_SELL_NO_POPUP, so later matches hit no case and the header
							// stays as set.
							ise.eventType = ItemSelectEventType.ITEM_SELL_NO_POPUP;
							header = "item_warning_header_sell";
							break;
						}
					}
				}

                // With a warning, the method returns here without "inventory_ok" or
                // "inventory_closed"; only the Yes callback sends the event, and No leaves the
                // panel open.
                if (m_showWarning) {
                    UIPopupController.Instance.ShowItemWarningPopup(header, msg, 
                                                                    equippedItems, count == 1, 
                                                                    new PopupCallback(OnItemWarningYes), 
                                                                    new PopupCallback(OnItemWarningNo), 
                                                                    null);
					SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_ok" , 0.5f);	
                    return;
                }
            }
			
			// Without a warning, listeners hear "inventory_ok" and "inventory_closed" before
			// eventTarget receives the event.
			Messenger<PanelType>.Invoke("inventory_ok", panelType);
			Messenger<PanelType>.Invoke("inventory_closed", panelType);
			
            eventTarget.SendMessage("OnItemSelectEvent", ise, SendMessageOptions.DontRequireReceiver);
			SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_ok" , 0.5f);	
        } else if (source == buttonSort.gameObject) {
			SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_ok" , 0.5f);	
		
            // These two buttons will be temporarily disabled to prevent
            // user from messing up the cell animation.
            if (buttonOk != null) {
                buttonOk.isEnabled = false;
            }
            if (buttonCancel != null) {
                buttonCancel.isEnabled = false;
            }
            buttonSort.isEnabled = false;

            // With no filter, the grid shuffles top categories; with a filter, it shuffles within
            // that category. The first cell is then highlighted again and excess marks redone,
            // because the order has changed.
            if (filter == Equipment.Part.Max) {
                grid.ShuffleTopCategory();
            } else {
                grid.ShuffleWithinCategory(filter);
            }
            
            if (buttonOk != null) {
                buttonOk.isEnabled = true;
            }

            SelectFirstActiveCell();
            
            MarkExcessCells();

            if (buttonCancel != null) {
                buttonCancel.isEnabled = true;
            }
            buttonSort.isEnabled = true;

            // Makes a later Refresh regroup by the current top category.
            m_isGrouped = true;
        } else if (source == buttonBuySlots.gameObject) {
			if (StoreManager.Instance != null) 
			{
				StoreManager.Instance.ShowBagSlotsShop(null);
			}
			SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_ok" , 0.5f);
        }
    }
	
	/// <summary>
	/// Replaces any earlier notification with a new instance parented to this panel at unit scale.
	/// Its label reads an element-specific color tag prefix, the localized item name, the end tag
	/// and the localized "equipped" text. A null item does nothing.
	/// </summary>
	public void ShowEquipNotification(ItemDetails p_item)
	{
		if (p_item == null) {
			return;
		}
		
		if (m_equipNotification) {
			GameObject.Destroy(m_equipNotification.gameObject);
		}
		
		// instantiate and attach
		m_equipNotification = GameObject.Instantiate(m_equipNotificationPrefab) as EquipNotification;                      
        if (m_equipNotification) {
		    m_equipNotification.transform.parent 		= transform;
            m_equipNotification.transform.localScale 	= Vector3.one;
			
			UILabel lbl = m_equipNotification.GetComponentInChildren<UILabel>();
			 
			string color = string.Empty;
			
			// An element with no case leaves the prefix empty, so the name is shown without a
			// color tag.
			switch (p_item.Element) {
            		
				case Element.Type.Earth:
					color = "[E]" + NBColorTags.TAG_GREEN;
					break;
				case Element.Type.Fire:
					color = "[F]" + NBColorTags.TAG_RED;
					break;
				case Element.Type.Lightning:
            		color = "[L][FFCC00]";
					break;
				case Element.Type.Metal:
            		color = "[M][FF00FF]";
					break;			
				case Element.Type.Water:
            		color = "[W][5998FF]";
					break;
			}
			
			string itemName 	= p_item.Name;
			string equippedText	= "equipped.";
			
				
			// Without the localization singleton, the raw item name and the built-in "equipped."
			// text are used.
			if (SingletonComponent<NBLocalization>.Instance) {
					
				equippedText 	= SingletonComponent<NBLocalization>.Instance.Get("inventory_equip_notification_label");
				itemName 		= SingletonComponent<NBLocalization>.Instance.Get(itemName);
			}	
			
			lbl.text = color + itemName + NBColorTags.TAG_END + " " + equippedText;
		}
		
	}
	
	/// <summary>
	/// Runs when the player confirms the warning popup. It marks player data for an update,
	/// broadcasts "inventory_ok" and sends the stored event. It does nothing if no event was
	/// stored.
	/// </summary>
	void OnItemWarningYes()
    {
		if (m_lastEvent == null) {
			return;
		}
		
		Dbg.LogWarn("++++ " + m_lastEvent.eventType + " --> "+ eventTarget.name, Dbg.NBLogType.COMMON_WARNING);
		
		if (StageManager.Instance != null) {
			StageManager.Instance.NeedUpdatePlayerTemp = true;		// Update Player data on next Demo
		}
		
		Messenger<InventoryPanel.PanelType>.Invoke("inventory_ok", panelType);
        eventTarget.SendMessage("OnItemSelectEvent" , m_lastEvent, SendMessageOptions.DontRequireReceiver);	
    }

    /// <summary>
    /// Declining leaves the panel open with the selection unchanged.
    /// </summary>
    void OnItemWarningNo()
    {
		
    }
}
