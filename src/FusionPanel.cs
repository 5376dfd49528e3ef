/*
 * Runs a fusion screen where one base item levels up by using up to five material items. Tapping
 * the base or a material slot sends OnFusionEvent to eventTarget so another screen can pick items.
 * The picks come back through OnItemSelectEvent and are applied a frame later by SetBaseCell or
 * SetMaterialCells. Each change reruns CanFuse to set the fuse button and UpdateBaseInfo to
 * refresh stats, cost and XP. Tapping fuse stores the request in m_lastFusionEvent and calls
 * InventoryManager.Fuse. OnFuseCallback then shows either the level-up popup, whose close runs
 * OnFusionLevelupDone, or an error popup that leads to OnGiveup.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Message payload sent through SendMessage to the owning screen; which fields are filled depends
/// on eventType, and the result fields are set only once the server answers a fusion.
/// </summary>
public class FusionEvent
{
	public FusionEventType eventType;
	public InventoryCell baseCell;
	public List<InventoryCell> materialCells;
    
    //For Level up purposes
    public ItemDetails resultItem;
    public ItemDetails baseItem;
    public List<ItemDetails> otherItems;
    public bool regenerateCharacter;
}

public class FusionPanel : NBUIMenuPanel
{
    /// <summary>
    /// Placeholder slot buttons; Awake places material cell i at buttonMaterials[i], so there must
    /// be at least as many buttons as itemCells.
    /// </summary>
    public GameObject[] buttonMaterials = new GameObject[6] ;
    public GameObject buttonBase;
    public Transform m_cellsRoot;
    public InventoryCell cellPrefab;


    public InventoryCell baseCell;
    /// <summary>
    /// Filled by Awake with prefab copies; the array length fixes how many materials one fusion can
    /// take.
    /// </summary>
    public InventoryCell[] itemCells = new InventoryCell[5];

    public TiersStars tiersTemplate;
    public Transform tiersTransform;

    private GameObject tiersDisplayObj;
    private TiersStars tiersDisplay;

    public UISprite healthItemLabel;
    public UISprite armourItemLabel;
    public UISprite attackItemLabel;
    public UISprite critItemLabel;
    public UILabel itemTitle;
    public UILabel healthItemValue;
    public UILabel armourItemValue;
    public UILabel attackItemValue;
    public UILabel critItemValue;
    public UILabel currentLevelItemValue;

    public UILabel percentage;
    public UILabel sellValue;
    public UISlider percentageBar;

    public UILabel currentXp;
    public UISlider m_sliderFusionXp;
    public UISprite m_spriteMax;
    public UIButton buttonAction;

    public Component eventTarget;
    public CharacterInfoPanel m_characterInfoPanel;

    /// <summary>
    /// Holds the in-flight fusion request; while it is non-null further fuse taps are ignored, and
    /// it is cleared in OnFusionLevelupDone or OnGiveup.
    /// </summary>
    FusionEvent m_lastFusionEvent = null;
    int m_retryCount = 0;
    private BackButtonMapping m_backButtonMapper;


	public override void OnPush()
    {
	}

	public override void OnPop()
    {
	}

	/// <summary>
	/// Init runs on enable and Reset on disable, so hiding the panel drops the current base and
	/// materials.
	/// </summary>
	void OnEnable()
	{
		Init();
	}

	void OnDisable()
	{
		Reset();
	}

	/// <summary>
	/// Hides and empties the base and every material cell, greys out the fuse button and redraws
	/// the zeroed stats. It then turns the slot placeholder sprites back on; the base placeholder
	/// is turned on only when the base cell holds no data.
	/// </summary>
	public override void Reset()
    {
        if(null != baseCell)
        {
            baseCell.m_hidden = true;
            baseCell.Empty = true;
        }

        foreach(InventoryCell ic in itemCells)
        {
            ic.m_hidden = true;
            ic.Empty = true;
        }

        SetFuseButtonEnabled(false);


        UpdateBaseInfo();

        UISprite background = buttonBase.GetComponentInChildren<UISprite>();
        if(background != null)
        {
            if (baseCell.data == null)
            {
                background.enabled = true;
            }
            else
            {
                Dbg.Log("Something is still on the base cell, no need to enable the background",Dbg.NBLogType.COMMON_LOG);
            }
        }

        
        foreach(GameObject matButton in buttonMaterials)
        {
            UISprite background2 = matButton.GetComponentInChildren<UISprite>();
            if (background2 != null)
            {
                background2.enabled = true;
            }
        }

    }

    /// <summary>
    /// Waits one frame before resetting so the reset runs after anything else the current frame
    /// does.
    /// </summary>
    IEnumerator DoReset()
    {
        yield return null;
        Reset();
    }

    /// <summary>
    /// isEnabled is set before the sprite lookup, so the button still changes state when its sprite
    /// is missing. When enabled it turns green and pulses between scale 1 and 1.1 every 0.5 s. When
    /// disabled it turns grey, stops any scale tween and restores scale 1.
    /// </summary>
    void SetFuseButtonEnabled(bool p_enabled)
    {
        UISprite buttonActionSprite = buttonAction.GetComponentInChildren<UISprite>();
        buttonAction.isEnabled = p_enabled;

        if (buttonActionSprite == null)
        {
            Dbg.LogWarn("Cannot find image for buttonAction", Dbg.NBLogType.COMMON_WARNING);
            return;
        }

        if(p_enabled)
        {
            if (buttonActionSprite != null)
            {
                buttonActionSprite.spriteName = "buttons/green_btn";
            }

            //Setup tween
            TweenScale ts = TweenScale.Begin(buttonAction.gameObject, 0.5f, Vector3.one * 1.1f);
            ts.from = Vector3.one;
            ts.method = UITweener.Method.EaseIn;
            ts.style = UITweener.Style.PingPong;
        }
        else
        {
            if (buttonActionSprite != null)
            {
                buttonActionSprite.spriteName = "buttons/grey_btn";
            }
            TweenScale ts = buttonAction.GetComponent<TweenScale>();

            if (ts)
            {
                ts.enabled = false;
                buttonAction.transform.localScale = Vector3.one;
            }
        }
    }

    /// <summary>
    /// Makes the tier display and all item cells from prefabs. The base cell sits over buttonBase
    /// at scale 1.3 and each material cell over its button at 0.72, all at z -10. Their button
    /// messages go to this object, so taps reach OnButtonClick, and their drag components are
    /// removed.
    /// </summary>
    void Awake ()
    {
        tiersDisplayObj = (GameObject)Instantiate(tiersTemplate.gameObject, tiersTransform.position, tiersTransform.rotation);
        tiersDisplayObj.transform.parent = tiersTransform.parent;
        tiersDisplay = tiersDisplayObj.GetComponent<TiersStars>();
        tiersDisplay.SetEmptyTier();

        // Set on the prefab before cloning so every copy starts hidden.
        cellPrefab.m_hidden = true;

		baseCell = Instantiate(cellPrefab) as InventoryCell;

		baseCell.transform.parent = m_cellsRoot;
        Vector3 v = buttonBase.transform.localPosition;
        v.z = -10;
        baseCell.transform.localPosition = v;
		baseCell.transform.localScale = Vector3.one * 1.3f;
        baseCell.SetLayerForAllChildren (gameObject.layer);

        UIButtonMessage message = baseCell.GetComponent<UIButtonMessage>();
        message.target = gameObject;
        Destroy(baseCell.GetComponent<UIDragPanelContents>());
		for(int i = 0; i<itemCells.Length; i++)
        {
            itemCells[i] = Instantiate(cellPrefab) as InventoryCell;

            itemCells[i].transform.parent = m_cellsRoot;
            v = buttonMaterials[i].transform.localPosition;
            v.z = -10;
            itemCells[i].transform.localPosition = v;
            itemCells[i].transform.localScale = Vector3.one * 0.72f;


			itemCells[i].SetLayerForAllChildren (gameObject.layer);

            message = itemCells[i].GetComponent<UIButtonMessage>();
            message.target = gameObject;
            Destroy(itemCells[i].GetComponent<UIDragPanelContents>());
		}
		m_spriteMax.enabled = false;

        m_backButtonMapper = GameObject.FindObjectOfType(typeof(BackButtonMapping)) as BackButtonMapping;
    }

    void Start ()
    {
	}

    /// <summary>
    /// Does nothing unless Awake has made the base cell and that cell is empty; then it hides all
    /// cells and clears the tiers, button and stats.
    /// </summary>
    void Init()
    {
        if (null == baseCell)
            return;

		if(baseCell.Empty)
		{
            baseCell.m_hidden = true;
            
            for(int i = 0; i<itemCells.Length; i++)
            {
                itemCells[i].m_hidden = true;
            }

            if(tiersDisplay != null)
            {
                tiersDisplay.SetEmptyTier();
            }

            SetFuseButtonEnabled(false);

		    UpdateBaseInfo();

            UISprite background = buttonBase.GetComponentInChildren<UISprite>();
            if(background != null)
            {
                background.enabled = true;
            }

        }
    }

    /// <summary>
    /// After the delay it acts as if the base cell was tapped, which asks the owner to open base
    /// selection.
    /// </summary>
    IEnumerator DoOpenInventory(float delay)
    {
        yield return new WaitForSeconds(delay);
        OnButtonClick(baseCell.gameObject);
    }

	void Update ()
    {

    }

    /// <summary>
    /// Puts the item in the large base cell and empties any material slot holding the same DB_ID,
    /// so one item cannot be both base and material. It then rechecks CanFuse for the button and
    /// redraws the stats.
    /// </summary>
    public void SetBaseCell(ItemDetails data)
    {
        baseCell.m_size = InventoryCell.Size.Large;
		baseCell.data = data;
        baseCell.m_hidden = false;
        baseCell.Empty = false;

        foreach(InventoryCell c in itemCells)
        {
            if(c.Empty)
            {
                continue;
            }
            if (c.data.DB_ID == baseCell.data.DB_ID)
            {
                c.m_hidden = true;
                c.Empty = true;
            }
        }

        string failReason = string.Empty;
        SetFuseButtonEnabled(CanFuse(out failReason));

        UpdateBaseInfo();
    }

    /// <summary>
    /// A null cell empties the base; otherwise the source cellIndex is copied and the base
    /// placeholder sprite hidden before the data is applied.
    /// </summary>
    public void SetBaseCell(InventoryCell cell)
    {
        if (cell == null)
        {
            baseCell.Empty = true;
            return;
        }

        baseCell.cellIndex = cell.cellIndex;

        
        UISprite background = buttonBase.GetComponentInChildren<UISprite>();
        if(background != null)
        {
            background.enabled = false;
        }

        SetBaseCell(cell.data);
    }

    /// <summary>
    /// With an empty base every field shows zero, "0/0" and no tiers. With a base it shows that
    /// item's stats and the combined XP of base plus materials.
    /// </summary>
    void UpdateBaseInfo()
    {
        if(baseCell.Empty)
        {
            itemTitle.text = string.Empty;
            
            healthItemValue.text = string.Empty ;
            armourItemValue.text = string.Empty;
            
            currentLevelItemValue.text = string.Empty;

            percentage.text = "0%";
            sellValue.text = "0";
            percentageBar.sliderValue = 0;

            m_sliderFusionXp.sliderValue = 0;
            currentXp.text = string.Empty;
            currentXp.text = "0/0";

            healthItemValue.text = "0";
            armourItemValue.text = "0";
            attackItemValue.text = "0";
            critItemValue.text = "0.00%";

            m_spriteMax.enabled = false;

            tiersDisplay.SetEmptyTier();
            return;
        }

        ItemDetails data = baseCell.data ;

        itemTitle.text = NBLocalization.Instance.Get(data.Name);
		
        tiersDisplay.SetTier(data);


        int hp = Mathf.RoundToInt(data.itemTypeWithSkill.hp);
        int armour = Mathf.RoundToInt(data.itemTypeWithSkill.armour);
        int dmgMin = Mathf.RoundToInt(data.itemTypeWithSkill.minDamage);
        int dmgMax = Mathf.RoundToInt(data.itemTypeWithSkill.maxDamage);
        float crit = data.itemTypeWithSkill.critical;
        
        // Weapons show a "+" on positive hp and armour, and armour shows one on positive attack
        // and crit. Armour shows only minimum damage; other items show "min-max".
        healthItemValue.text = ((data.IsWeapon && hp > 0) ? "+" : string.Empty) + hp;
        armourItemValue.text = ((data.IsWeapon && armour > 0) ? "+" : string.Empty) + armour;
        attackItemValue.text = ((data.IsArmour && dmgMin > 0) ? "+" : string.Empty) + dmgMin + ((data.IsArmour) ? string.Empty : "-" + dmgMax);
        critItemValue.text = ((data.IsArmour && crit > 0) ? "+" : string.Empty) + string.Format("{0:0.00}%", crit);

        // Only non-empty cells with data add their XPForFusion and count toward the cost.
        int xp = 0;
        int count = 0;
        foreach (var val in itemCells)
        {
            if (!val.Empty)
            {
                if (val.data != null)
                {
                    xp += val.data.XPForFusion;
                    count++;
                }
            }
        }

        xp += data.XP;

        // Same formula as CalculateFusionCost: for example a base Cost of 50 with 3 materials
        // shows 150.
        sellValue.text = (data.Cost * count) + "";

        // Example: base XP 40 plus materials 30 and 50 against xpToLevelUp 100 shows "120/100" and
        // "120%", and the fusion slider is clamped to 1.
        currentXp.text = xp + "/" + data.fusion.xpToLevelUp;
        float sliderXp = ((float)xp) / ((float)(data.fusion.xpToLevelUp));
        percentage.text = string.Format("{0:0}%", sliderXp * 100 );
        // This bar uses only the base item's own XP, not the materials' XP.
        percentageBar.sliderValue = (float) (data.XP * 1.0f / (data.fusion.xpToLevelUp)); 
                                 
        // update current level
        currentLevelItemValue.text = "LVL " + data.Level + "/" + data.MaxLevelInTier;

        m_sliderFusionXp.sliderValue = sliderXp > 1 ? 1 : sliderXp;

        // The MAX sprite shows only when the item is at its tier's level cap and its XP is full.
        m_spriteMax.enabled = (data.Level >= data.MaxLevelInTier && data.IsMaxXP);
    }

	/// <summary>
	/// Each material costs the base item's Cost, so the total is Cost times the number of filled
	/// material cells that hold data.
	/// </summary>
	public int CalculateFusionCost()
	{
		int count = 0;
		foreach (var val in itemCells) {
			if (!val.Empty) {
				if (val.data != null) {
					count++;
				}
			}
		}
		
		ItemDetails data = baseCell.data;
		return data.Cost * count;
	}


    /// <summary>
    /// Checks run in this order: gold first, so a cost above the player's Igc always fails with the
    /// gold reason. Next, fusion is allowed when at least one material is set, the base data is not
    /// ItemManager.s_NULL_DATA (compared by reference), and the base can still gain a level or XP.
    /// Otherwise a base DB_ID of "-5" gives the no-base reason and anything else the max-level
    /// reason.
    /// </summary>
    public bool CanFuse(out string p_reason)
    {
        PlayerData playerData = PlayerDataManager.Instance.GetPlayerData();
        int playerIGC = playerData.Igc;

        int cost = CalculateFusionCost();

        if (cost > playerIGC)
        {
            p_reason = "fusion_not_enough_gold_header";
            return false;
        }


        int count = 0;
        for (int i = 0; i < itemCells.Length; i++)
        {
            if (!itemCells[i].Empty)
            {
                count++;
            }
        }

        if (count > 0 && (object)baseCell.data != (object)ItemManager.s_NULL_DATA)
        {
            if (baseCell.data.Level < baseCell.data.MaxLevelInTier || !baseCell.data.IsMaxXP)
            {
                p_reason = string.Empty;
                return true;
            }
        }

        if ("-5" == baseCell.data.DB_ID)
        {
            p_reason = "fusion_no_base_item";
            return false;
        }

        p_reason = "fusion_max_level_desc";

		return false;
    }

    /// <summary>
    /// Empties every material cell, then fills the first numCell from the selection in order. For
    /// example 7 picked cells fill only the first 5 slots. The placeholder sprites of filled slots
    /// are hidden and those of the remaining buttons shown. Any CanFuse failure reason is shown as
    /// a popup.
    /// </summary>
    public void SetMaterialCells(List<InventoryCell> cells)
    {
        int numCell = Mathf.Clamp(cells.Count, 0, itemCells.Length);

        for (int i = 0; i < itemCells.Length; i++)
        {
            itemCells[i].m_hidden = true;
            itemCells[i].Empty = true;
        }

        for (int i = 0; i < numCell; i++)
        {
            itemCells[i].m_hidden = false;
            itemCells[i].m_size = InventoryCell.Size.Small;
            itemCells[i].data = cells[i].data;
            itemCells[i].cellIndex = cells[i].cellIndex;

            UISprite background = buttonMaterials[i].GetComponentInChildren<UISprite>();
            if (background != null)
            {
                background.enabled = false;
            }
        }

        for (int i = numCell; i < buttonMaterials.Length; i++)
        {
            UISprite background = buttonMaterials[i].GetComponentInChildren<UISprite>();
            if (background != null)
            {
                background.enabled = true;
            }
        }

        string failReason = string.Empty;
        SetFuseButtonEnabled(CanFuse(out failReason));

        if (!string.IsNullOrEmpty(failReason))
        {
            Dbg.Log("Need to disable the start fusion button", Dbg.NBLogType.COMMON_LOG);

            if (UIPopupController.Instance != null)
            {
                UIPopupController.Instance.ShowOKPopupMSG("common_info",
                    failReason);
            }
        }

        UpdateBaseInfo();
    }

    public void SetCurrentXP(float _newXP)
    {
        currentXp.text = _newXP.ToString();
    }

    /// <summary>
    /// eventTarget falls back to parentScreen when unset. The base cell asks for base selection,
    /// the fuse button starts a fusion, and any other source (a material cell) opens material
    /// selection or explains why it can't.
    /// </summary>
    void OnButtonClick(GameObject source)
    {
		if (!eventTarget)
			eventTarget = parentScreen;

		if(source == baseCell.gameObject)
		{
			FusionEvent evt = new FusionEvent();
			evt.baseCell = baseCell.Empty ? null : baseCell;
			evt.eventType = FusionEventType.SELECT_BASE;
			
			eventTarget.SendMessage("OnFusionEvent", evt, SendMessageOptions.DontRequireReceiver);
            Messenger.Invoke("fusion_select_base");
            SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_secondary_ui_tap", 0.5f);
		}
        else if(source == buttonAction.gameObject)
        {
            // Ignores the tap while a request is still pending, so one fusion is never sent twice.
            if (m_lastFusionEvent != null)
            {
                return;
            }
            if (baseCell.Empty)
            {
                Dbg.LogWarn("Base item is empty, cant FUSE!", Dbg.NBLogType.COMMON_WARNING);
                return;
            }
            int count = 0;
            foreach (var val in itemCells)
            {
                if (!val.Empty)
                {
                    count++;
                }
            }

            if (count == 0)
            {
                Dbg.LogWarn("Materials are empty, cant FUSE!", Dbg.NBLogType.COMMON_WARNING);
                return;
            }

            // A loading popup and a disabled back button stay up until OnFuseCallback answers. The
            // materials are sent as DB_IDs taken from non-empty cells in slot order.
            UIPopupController.Instance.ShowLoadingPopup(string.Empty, string.Empty, true);
            FusionEvent evt = new FusionEvent();
            evt.eventType = FusionEventType.START_FUSION;
            evt.baseItem = baseCell.data;
            evt.otherItems = new List<ItemDetails>();
            List<string> materials = new List<string>();
            foreach (InventoryCell c in itemCells)
            {
                if(!c.Empty)
                {
                    evt.otherItems.Add(c.data);
                    materials.Add(c.data.DB_ID);
                }
            }
            m_lastFusionEvent = evt;
            if (null != m_backButtonMapper)
            {
                m_backButtonMapper.enabled = false;
            }

            InventoryManager.Instance.Fuse(evt.baseItem.DB_ID, materials, OnFuseCallback);
            SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_ok", 0.5f);
        }
		else
		{
            // Material selection opens only when a real base exists that can still level up. An
            // absent base or a DB_ID of "-5" gets the no-base popup; otherwise the max-level popup
            // is shown.
            if (baseCell.data != null && baseCell.data.DB_ID != "-5" && (baseCell.data.Level < baseCell.data.MaxLevelInTier || !baseCell.data.IsMaxXP))
            {
                Dbg.Log("Base item level is still able to level up", Dbg.NBLogType.COMMON_LOG);
                ShowMaterialSelectionInventory();
            }
            else if (baseCell.data == null || baseCell.data.DB_ID == "-5")
            {
                Dbg.Log("There is no base item, just show the inventory", Dbg.NBLogType.COMMON_LOG);
                if (null != UIPopupController.Instance)
                {
                    UIPopupController.Instance.ShowOKPopupMSG("common_info", "fusion_no_base_item");
                }
            }
            else
            {
                Dbg.Log("Base item level reaches max level, unable to level up", Dbg.NBLogType.COMMON_LOG);

                if (UIPopupController.Instance != null && NBLocalization.Instance != null)
                {
                    UIPopupController.Instance.ShowOKPopupMSG("fusion_max_level", "fusion_max_level_desc");
                }
            }

            SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_secondary_ui_tap", 0.5f);
        }
    }

    /// <summary>
    /// Sends the base cell and the currently filled material cells so the selection screen can
    /// start from them.
    /// </summary>
    void ShowMaterialSelectionInventory()
    {
        FusionEvent evt = new FusionEvent();
        evt.eventType = FusionEventType.SELECT_ITEMS;
        evt.baseCell = baseCell;
        
        evt.materialCells = new List<InventoryCell>();
        
        foreach(InventoryCell c in itemCells)
        {
            if(!c.Empty)
            {
                evt.materialCells.Add(c);
            }
        }
        
        Messenger.Invoke("fusion_select_material");
        eventTarget.SendMessage("OnFusionEvent", evt,SendMessageOptions.DontRequireReceiver);
        Dbg.Log("ShowMaterialSelectionInventory()", Dbg.NBLogType.COMMON_LOG);
    }

    /// <summary>
    /// Runs when the level-up popup closes: it clears the panel, puts the returned item in as the
    /// new base, refreshes the main menu, clears the pending request and turns the back button back
    /// on.
    /// </summary>
    void OnFusionLevelupDone()
    {
        Reset();
        SetBaseCell(m_lastFusionEvent.resultItem);
        UIPopupController.Instance.HidePopup();
        MainMenu.Instance.Refresh(10000);
        m_lastFusionEvent = null;
        if (null != m_backButtonMapper)
        {
            m_backButtonMapper.enabled = true;
        }

        Messenger.Invoke("fusion_done");

    }

    /// <summary>
    /// Counts as success only when an item came back and a request is still pending. It stores the
    /// result, counts the success for achievements once all tutorials are done, and shows the
    /// level-up popup. It also marks the inventory dirty. On failure a null handle or no-internet
    /// result shows the no-net popup, and other errors show a formatted server message; both close
    /// into OnGiveup.
    /// </summary>
    void OnFuseCallback(global::ItemDetails item, Services.ServiceHandle _handle, bool _regenerateCharacter)
    {
        if(item != null && m_lastFusionEvent != null)
        {
            m_lastFusionEvent.resultItem = item;
            m_lastFusionEvent.regenerateCharacter = _regenerateCharacter;

            //Achievement Hooks
            if (SingletonComponent<TutorialManager>.Instance.IsCompleted(Tutorial.State.All))
            {
                SingletonComponent<SaveData>.Instance.GameData.FusionSuccessCount++;
                SingletonComponent<SaveData>.Instance.GameData.SaveAchievementData(); 
            }

            m_retryCount = 0;
            UIPopupController.Instance.HideLoadingPopup(true);
            UIPopupController.Instance.ShowFusionLevelup(m_lastFusionEvent,new PopupCallback(OnFusionLevelupDone));
            SetFuseButtonEnabled(false);

            MainMenu.Instance.inventory.SetDirty();

            Messenger.Invoke("fusion_start");
        }
        else
        {
            UIPopupController.Instance.HideLoadingPopup(true);
            Dbg.LogWarn(" --> Fusion Failed UICallback <-- " + ServiceCalls.ServiceCallUtils.GetErrorMessage(_handle), Dbg.NBLogType.COMMON_WARNING);
            if (_handle == null || _handle.IsNoInternet())
            {
                UIPopupController.Instance.ShowNoNetMessage(new PopupCallback(OnGiveup));
            }
            else
            {
                UIPopupController.Instance.ShowOKPopupMSG(
                    "common_error",
                    ServiceCalls.ServiceCallUtils.FormatMessage("server_generic_error", _handle),
                    new PopupCallback(OnGiveup));
            }

            if (null != m_backButtonMapper)
            {
                m_backButtonMapper.enabled = true;
            }
        }
    }

    /// <summary>
    /// Resends the stored request with the same base and material IDs, counting the attempt in
    /// m_retryCount.
    /// </summary>
    void OnRetry()
    {
        m_retryCount++;
        List<string> materials = new List<string>();
        foreach (ItemDetails c in m_lastFusionEvent.otherItems)
        {
            materials.Add(c.DB_ID);
        }
        InventoryManager.Instance.Fuse(m_lastFusionEvent.baseItem.DB_ID, materials, OnFuseCallback);
    }

    /// <summary>
    /// Clears the pending request so the fuse button accepts taps again.
    /// </summary>
    void OnGiveup()
    {
        m_lastFusionEvent = null;
        UIPopupController.Instance.HideLoadingPopup(true);
    }

    public void ForceReset()
    {
        StartCoroutine(DoReset());
    }
    public void ForceResetAndSetBaseCell(InventoryCell cell)
    {
        StartCoroutine(DoResetAndSetBaseCell(cell));
    }

    /// <summary>
    /// The cell's data is read before the one-frame wait, so changes made to the cell during that
    /// frame don't alter what gets set.
    /// </summary>
    IEnumerator DoResetAndSetBaseCell(InventoryCell cell)
    {
        ItemDetails data = cell.data;
        yield return null;
        Reset();
        SetBaseCell(data);
    }

    /// <summary>
    /// Copies the list before waiting a frame, so the caller can clear or reuse its list without
    /// changing which materials are applied.
    /// </summary>
    IEnumerator DoSetMaterialCells(List<InventoryCell> cells)
    {
        List<InventoryCell> temp = new List<InventoryCell>(cells);
        yield return null;
        SetMaterialCells(temp);
    }

    IEnumerator DoSetBaseCell(InventoryCell cell)
    {
        yield return null;
        SetBaseCell(cell);
    }

    /// <summary>
    /// An ITEM_FUSION pick with one selection becomes the base and a multiple selection becomes the
    /// materials, each applied a frame later. Every event, cancels included, is passed on to
    /// eventTarget.
    /// </summary>
    void OnItemSelectEvent(ItemSelectEvent evt)
    {
		if (evt.eventType == ItemSelectEventType.ITEM_CANCEL)
		{
		}
		else if (evt.eventType == ItemSelectEventType.ITEM_FUSION)
		{
			if (!evt.multipleSelection)
			{
				StartCoroutine (DoSetBaseCell (evt.selectedItems [0]));
			}
			else
			{
				StartCoroutine (DoSetMaterialCells (evt.selectedItems));
			}
		}

		if (!eventTarget)
			eventTarget = parentScreen;

		eventTarget.SendMessage("OnItemSelectEvent", evt, SendMessageOptions.DontRequireReceiver);
    }
}
