/*
 * Drives an item-evolution screen with a base item slot, a preview slot showing the same item one
 * tier up, and a row of catalyst slots filled from the player's inventory. Selecting a base item
 * runs EvolveOf, which validates the item, fills the catalyst slots, builds the preview and
 * refreshes the XP and cost labels. The evolve button sends a request through
 * InventoryManager.Evolve. OnEvolveCallback then shows the level-up popup, and OnEvolveLevelupDone
 * clears the panel. m_lastEvolveEvent is shared across these steps and blocks a second request
 * while one is outstanding.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using UnityEngine;

public class EvolvePanel : NBUIMenuPanel {

	#region Public Member

	public    ItemInfo m_templateInfoItem;
	public    Transform m_baseItemStatsPosition;
	public		Transform m_resultItemStatsPosition;
	/// <summary>
	/// Both ItemInfo views are instantiated in Awake from m_templateInfoItem. The cell and data
	/// fields below are taken from them by UpdateMembers and go stale until it runs again.
	/// </summary>
	private   ItemInfo m_baseItemInfo;
	private   ItemInfo m_resultItemInfo;
	private   InventoryCell m_baseIC;
	private   InventoryCell m_resultIC;
	private   ItemDetails m_baseItem;
	private   ItemDetails m_resultItem;

	public    string m_noButton;
	public    string m_yesButton;

	// (For right pane)
	public    UILabel XpPercent;
	public    UILabel labelXpValue;
	public    UISlider sliderXp;
	public    UILabel labelCostValue;

	// (For left pane)
	public    InventoryCell m_template;
	public    Transform[] m_templateListPosition;
	/// <summary>
	/// One cell per entry of m_templateListPosition; slot i shows catalyst i of the base item.
	/// </summary>
	private 	List<InventoryCell> m_evolveList;
	private 	List<string> m_evolveListIDs;

	public    UIButton m_evolveButton;
	public    UISprite m_imageButton;
	public 		UILabel m_evolveLabel;
	/// <summary>
	/// Set true only by SetupTheEvolveList when every catalyst was found in the inventory;
	/// CanEvolve refuses while it is false.
	/// </summary>
	private   bool m_haveAllCatalyst = false;
	public    Component eventTarget;

	public 		CharacterInfoPanel m_characterInfoPanel;
	/// <summary>
	/// Catalyst item IDs of the current base item; their count also multiplies the base cost in
	/// CanEvolve and UpdateStats.
	/// </summary>
	private		List<string> m_catalysts = new List<string>();

	/// <summary>
	/// Makes Init run once per enable cycle; PublicReset and Reset clear it.
	/// </summary>
	private   bool _init = false;
	/// <summary>
	/// The selection event held back while the item warning popup is open, forwarded later by
	/// OnItemWarningYes.
	/// </summary>
	private   ItemSelectEvent m_lastItemEvent;
	/// <summary>
	/// Non-null from the evolve click until a failed callback, OnGiveup or OnEvolveLevelupDone
	/// clears it; while it is set, further evolve clicks are ignored.
	/// </summary>
	private   EvolveEvent m_lastEvolveEvent;
	private   int m_retryCount=0;

	#endregion

	#region properties

	/// <summary>
	/// Multiplies each slot anchor's local scale when the catalyst cells are created in Awake.
	/// </summary>
	public float m_itemRequiredScale = 1.0f;


	#endregion

	#region Unity System
	void OnEnable(){
		Init();
	}

	void OnDisable(){

  }

	/// <summary>
	/// Re-reads the cells and their data from both ItemInfo views. Call it after any ShowItem so
	/// that m_baseItem and m_resultItem match what is displayed.
	/// </summary>
	void UpdateMembers(){
		m_baseIC = m_baseItemInfo.InventoryCell;
		m_baseItem = m_baseIC.data;

		m_resultIC = m_resultItemInfo.InventoryCell;
		m_resultItem = m_resultIC.data;
	}

	/// <summary>
	/// Both info views are first parented to this panel, then cached, then moved under the parents
	/// of their stat anchors.
	/// </summary>
	void Awake(){

		// Result Info
		m_baseItemInfo = (ItemInfo)Instantiate(m_templateInfoItem, m_baseItemStatsPosition.position, m_baseItemStatsPosition.rotation);
		m_resultItemInfo = (ItemInfo)Instantiate(m_templateInfoItem, m_resultItemStatsPosition.position, m_resultItemStatsPosition.rotation);

		m_baseItemInfo.gameObject.layer = this.gameObject.layer;
		m_resultItemInfo.gameObject.layer = this.gameObject.layer;

		m_baseItemInfo.transform.parent = this.transform;
		m_resultItemInfo.transform.parent = this.transform;

    m_baseItemInfo.InventoryCell.m_size = InventoryCell.Size.Medium;
    m_resultItemInfo.InventoryCell.m_size = InventoryCell.Size.Medium;

    UpdateMembers();

		m_baseItemInfo.transform.parent = m_baseItemStatsPosition.transform.parent;
		m_resultItemInfo.transform.parent = m_resultItemStatsPosition.transform.parent;

		// Routes clicks on the base and preview cells to OnButtonClick on this object.
		UIButtonMessage tempMsg = m_baseIC.GetComponent("UIButtonMessage") as UIButtonMessage;
		tempMsg.target = this.gameObject;

		tempMsg = m_resultIC.GetComponent("UIButtonMessage") as UIButtonMessage;
		tempMsg.target = this.gameObject;

		// Evolve List
		m_evolveList = new List<InventoryCell>();
		foreach(Transform templateItemPos in m_templateListPosition){
			InventoryCell newItem = Instantiate(m_template, templateItemPos.position, templateItemPos.rotation) as InventoryCell;
			newItem.transform.parent = templateItemPos.parent;
			// Example: a slot anchor at scale 1 with m_itemRequiredScale 0.8 gives a cell at scale
			// 0.8.
			newItem.transform.localScale = templateItemPos.localScale * m_itemRequiredScale;
			newItem.SetLayerRecursively( this.gameObject.layer );

			// Declare script to the scene
			tempMsg = newItem.GetComponent("UIButtonMessage") as UIButtonMessage;
			tempMsg.target = this.gameObject;

			// Also add the inventory cell into equip member list.
			m_evolveList.Add(newItem);

			// make sure every inventory cell is init as NullItem.
			newItem.m_size = InventoryCell.Size.Small;
			// Slots start with the shared null item, which GetEvolveListData treats as the end of
			// the filled slots.
			newItem.data = ItemManager.s_NULL_DATA;
		}

		// The button stays disabled until CheckEvolve accepts a base item.
		DisableEvolution();
	}

  public override void OnPush() {
    PublicReset();
  }

	/// <summary>
	/// Unlike PublicReset, keeps m_baseItem and m_resultItem and shows them again, so only the
	/// slots and the button are cleared.
	/// </summary>
	public override void Reset () {
		m_baseIC.m_hidden = true;
		m_resultIC.m_hidden = true;

		m_baseIC.Empty = true;
		m_resultIC.Empty = true;

		foreach(InventoryCell cell in m_evolveList){
			cell.m_hidden = true;
			cell.Empty = true;
		}

		m_baseItemInfo.ShowItem(m_baseItem);
		m_resultItemInfo.ShowItem(m_resultItem);
		UpdateStats();

		DisableEvolution();

		_init = false;
	}

	#endregion

	#region Other other

	public void PublicReset() {
		m_baseIC.m_hidden = true;
		m_resultIC.m_hidden = true;

		m_baseIC.Empty = true;
		m_resultIC.Empty = true;

		foreach(InventoryCell cell in m_evolveList){
			cell.m_hidden = true;
			cell.Empty = true;
		}

		// Clearing the data makes UpdateStats take its zero branch.
		m_baseItem = ItemManager.s_NULL_DATA;
		m_resultItem = ItemManager.s_NULL_DATA;

		m_baseItemInfo.ShowItem(m_baseItem);
		m_resultItemInfo.ShowItem(m_resultItem);
		UpdateStats();

		DisableEvolution();

		_init = false;
	}

	/// <summary>
	/// Repeated enables without a reset do nothing. PublicReset inside clears _init, so the flag
	/// can only be set after it.
	/// </summary>
	private void Init(){
		if(_init){
			return;
		}
		PublicReset();

		// Disables all popup input, then after 0.3 seconds simulates a tap on the base cell, which
		// asks eventTarget to open base-item selection.
		UIPopupController.SetAllInputsEnabled(false);
		StartCoroutine(DoOpenInventory(0.3f));

		_init = true;
	}

	IEnumerator DoOpenInventory(float delay){
		yield return new WaitForSeconds(delay);
		OnButtonClick(m_baseIC.gameObject);
	}

	/// <summary>
	/// Checks currency first and catalysts second, so a player short on both sees only the currency
	/// popup. Example: base cost 50 with 3 catalysts needs 150. Pass false to check silently, as
	/// SetupTheEvolveList does.
	/// </summary>
	bool CanEvolve(bool _showPopUp=true){

		PlayerData playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();

		int cost = m_baseItem.Cost * m_catalysts.Count;

		if(!playerData.HasEnoughIGC(cost)){
			Dbg.LogWarn("Not Enough IGC.", Dbg.NBLogType.COMMON_WARNING);
			if(_showPopUp)
        UIPopupController.Instance.ShowOKPopupMSG("error_evolve", "not_enough_igc", new PopupCallback(OnPopUpClose), null);
			return false;
		}

		if(!m_haveAllCatalyst){
			Dbg.LogWarn("Doesn't have all the Catalysts.", Dbg.NBLogType.COMMON_WARNING);
			if(_showPopUp)
        UIPopupController.Instance.ShowOKPopupMSG("error_evolve", "not_all_catalysts", new PopupCallback(OnPopUpClose), null);
			return false;
		}

		return true;
	}

	/// <summary>
	/// Rejects a missing or non-equipment cell, a missing or base item, and an item whose equipment
	/// cannot evolve, showing a popup for the last two. Otherwise it enables the button before
	/// catalysts are checked, leaving CanEvolve on click as the final gate.
	/// </summary>
	bool CheckEvolve(InventoryCell _cell){

		 // Should not Null here!
		InventoryCell cell = _cell;
		if(cell == null || !cell.IsEquipment()){
			Dbg.LogError("The selected Item doesn't have inventoryCell script.", Dbg.NBLogType.COMMON_ERROR);
			return false;
		}

		ItemDetails details = cell.data;
		if(details == null || details.IsBaseItem){
			Dbg.LogWarn("Cannot evolve BaseItem.", Dbg.NBLogType.COMMON_WARNING);
			UIPopupController.Instance.ShowOKPopupMSG("Evolve failed", "Base item cannot evolve", new PopupCallback(OnPopUpClose), null);
			return false;
		}

		if(!details.equipment.canEvolve){
			Dbg.Log("This item cannot evolve.", Dbg.NBLogType.COMMON_LOG);
			UIPopupController.Instance.ShowOKPopupMSG("Evolve failed", "This item cannot evolve", new PopupCallback(OnPopUpClose), null);
			return false;
		}

		EnableEvolution();
		return true;
	}

	void DisableEvolution(){
		m_imageButton.spriteName = m_noButton;
		m_evolveLabel.alpha = 0.5f;
		m_evolveButton.isEnabled = false;
	}

	void EnableEvolution(){
		m_imageButton.spriteName = m_yesButton;
		m_evolveLabel.alpha = 1.0f;
		m_evolveButton.isEnabled = true;
	}

	void SetupTheEvolveList(){
		if(m_baseItem == null){
			return;
		}

		string debugMessage = String.Empty;

		m_catalysts = m_baseItem.equipment.catalysts;
		debugMessage += "This item has " + m_catalysts.Count + " catalysts.\n";
		// Leaves the slots as they were, but blocks evolution, when there are more catalysts than
		// slots.
		if(m_catalysts.Count > m_evolveList.Count){
			Dbg.LogWarn("More Catalyst found than slot for evolution. Cancel Evolution.", Dbg.NBLogType.COMMON_WARNING);
			m_haveAllCatalyst = false;
			DisableEvolution();
			return;
		}

		int i = 0, foundCount = 0;
		m_haveAllCatalyst = false;

		// Caches each ID's inventory list so repeated IDs draw from one list: each occurrence
		// takes the first remaining item and removes it. Example: catalysts A, A, B with one A and
		// one B owned put the owned A in slot 0, a newly created A shown disabled in slot 1, and B
		// in slot 2.
		Dictionary <string, List<ItemDetails>> itemDictionary = new Dictionary<string, List<ItemDetails>>();

		// find all required catalyst in inventory
		for(i=0; i<m_catalysts.Count; i++){
			string catalystItemID = m_catalysts[i];
			// An empty ID leaves its slot untouched and never adds to foundCount, so the catalyst
			// list can then never count as complete.
			if( catalystItemID == string.Empty ){ continue; }
			ItemDetails itemDetails = null;
			bool useFictional = false;

			List<ItemDetails> itemDatas = null;
			if( !itemDictionary.ContainsKey (catalystItemID) ) {
				itemDatas = InventoryManager.Instance.GetItemsByItemID(catalystItemID);
				itemDictionary.Add (catalystItemID, itemDatas);
			} else itemDatas = itemDictionary [catalystItemID];
			
			if( itemDatas != null && itemDatas.Count > 0 ) {
				itemDetails = itemDatas[0];
				itemDatas.RemoveAt(0);
			}else{
				// When none is owned, a fresh item with that ID is created only for display and
				// the slot is disabled.
				itemDetails = InventoryManager.Instance.CreateItem(catalystItemID);
				useFictional = true;
			}


			m_evolveList[i].data = itemDetails;
			m_evolveList[i].Enable = !useFictional;

      if( !useFictional ) {
				foundCount++;
				m_evolveList[i].Enable = true;
			}

			debugMessage += catalystItemID + "\n";
		}

		// set the empty slot for the rest
		for(; i<m_evolveList.Count; i++){
			m_evolveList[i].Empty = true;
		}

		// Evolution is enabled here only when every catalyst is owned and the player can pay;
		// otherwise the button keeps the state CheckEvolve left.
		if(foundCount == m_catalysts.Count){
			m_haveAllCatalyst = true;

			if( CanEvolve(false) ){
				// Evolution Ready!
				Dbg.LogWarn( " ** This item can Evolve ** ", Dbg.NBLogType.COMMON_WARNING);

				GetEvolveListData();

				EnableEvolution();
			}
		}
	}

	/// <summary>
	/// Collects the DB_IDs of the slots in order, stopping at the first slot that still holds the
	/// null item.
	/// </summary>
	void GetEvolveListData(){
		m_evolveListIDs = new List<string>();
		foreach(InventoryCell cell in m_evolveList){
			if(cell.data == ItemManager.s_NULL_DATA){
				break;
			}

			m_evolveListIDs.Add(cell.data.DB_ID);
		}
	}

	/// <summary>
	/// Previews the outcome by creating the base item's ID at Tier + 1; for example, tier 2 gives a
	/// tier 3 preview. UpdateMembers then points m_resultItem at the preview.
	/// </summary>
	void GetResult(){
		if(m_baseItem == null || m_resultIC == null){
			return;
		}

		int resultTier = m_baseItem.Tier + 1;

		ItemDetails resultItem = InventoryManager.Instance.CreateItem( m_baseItem.ItemID, resultTier );
		m_resultItemInfo.ShowItem(resultItem);
		UpdateMembers();

		m_resultIC.Enable = true;
	}

	/// <summary>
	/// Example: XPPercent 45 shows 45% and sets the slider to 0.45; base cost 50 with 2 catalysts
	/// shows 100. m_catalysts must already be set for the current base item.
	/// </summary>
	void UpdateStats(){
		if(m_baseItem == ItemManager.s_NULL_DATA){
			XpPercent.text = "0%";
			labelXpValue.text = string.Format( NBLocalization.Instance.Get("evolve_to_next_level_label"), 0 );
			sliderXp.sliderValue = 0f;

			labelCostValue.text = "0";
		}else{
			XpPercent.text = m_baseItem.XPPercent + "%";
			labelXpValue.text = string.Format( NBLocalization.Instance.Get("evolve_to_next_level_label"), m_baseItem.XPForFusion );
			sliderXp.sliderValue = (float)m_baseItem.XPPercent / 100.0f;

			int cost = m_baseItem.Cost * m_catalysts.Count;
			labelCostValue.text = cost + string.Empty;

		}
	}

	#endregion

	/// <summary>
	/// Order matters: the base view is updated and re-read before SetupTheEvolveList reads
	/// m_baseItem's catalysts, and UpdateStats runs last so the cost uses the new catalyst count.
	/// </summary>
	public bool EvolveOf(InventoryCell cell){

		if( !CheckEvolve(cell) ){
			return false;
		}
		m_baseItemInfo.ShowItem(cell.data);
		UpdateMembers();
		SetupTheEvolveList();
		GetResult();

		UpdateStats();

		return true;
	}

	#region UI Events
	private void OnPopUpClose() {
	}

	/// <summary>
	/// Handles taps from three sources: the base cell, the evolve button, and anything else, which
	/// is matched against the catalyst cells.
	/// </summary>
	void OnButtonClick(GameObject source){
		if( source == m_baseIC.gameObject ){
			EvolveEvent evolveEvent = new EvolveEvent();
			evolveEvent.type = EvolveEventType.SELECT_BASE;
			evolveEvent.baseCell = m_baseIC;

			// The receiver on eventTarget is optional; the call does nothing if no handler exists.
			eventTarget.SendMessage("OnEvolveEvent", evolveEvent, SendMessageOptions.DontRequireReceiver);

			SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_secondary_ui_tap" , 0.5f);
		}else if(source == m_evolveButton.gameObject){
      SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_evolution_activation" , 0.5f);

      // Click Again, skip
      if( m_lastEvolveEvent != null ) {
        return;
      }

      // With popups enabled, CanEvolve tells the player why evolving is refused.
      if( !CanEvolve() ) {
        Dbg.LogWarn("Can't evolve!", Dbg.NBLogType.COMMON_WARNING );
      }else{
        EvolveEvent evolveEvent = new EvolveEvent();

        evolveEvent.itemDetails = m_baseItem;
        evolveEvent.otherDetails = new List<ItemDetails>();
        evolveEvent.type = EvolveEventType.START_EVOLVE;

        // Only slots not marked Empty are sent as catalysts.
        foreach (InventoryCell cell in m_evolveList) {
          if(cell.Empty){
            continue;
          }

          evolveEvent.otherDetails.Add(cell.data);
        }

        // Stored before the request is sent so that the callback can fill in the result.
        m_lastEvolveEvent = evolveEvent;

        List<string> otherIDs = new List<string>();
        foreach(ItemDetails details in evolveEvent.otherDetails){
          otherIDs.Add(details.DB_ID);
        }

        InventoryManager.Instance.Evolve(evolveEvent.itemDetails.DB_ID, otherIDs, OnEvolveCallback);
      }
    }else{

      // Opens the stats popup for the tapped catalyst slot if it is visible.
      foreach(InventoryCell cell in m_evolveList){
        if(source == cell.gameObject && !cell.m_hidden){
          UIPopupController.Instance.ShowItemStats(cell.data, null);
          break;
        }
      }

      SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_secondary_ui_tap" , 0.5f);
    }
  }

  /// <summary>
  /// On failure m_lastEvolveEvent is cleared, so the evolve button can be used again. A null handle
  /// is reported with return code 0.
  /// </summary>
  private void OnEvolveCallback(ItemDetails _data, Services.ServiceHandle _handle, bool _regenerateCharacter) {
    // A null or null-item result counts as failure.
    if(_data == null || _data == ItemManager.s_NULL_DATA){
      Dbg.LogWarn(" --> Evolve Failed UICallback, message = " + ServiceCalls.ServiceCallUtils.GetErrorMessage(_handle), Dbg.NBLogType.COMMON_WARNING);

      if(_handle == null) {
        UIPopupController.Instance.ShowServerGenericError(null, 0);
      } else {
        UIPopupController.Instance.ShowServerGenericError(null, _handle.nReturnCode);
      }
      m_lastEvolveEvent = null;
      return;
    }

    m_lastEvolveEvent.resultItem = _data;
    m_lastEvolveEvent.regenerateCharacter = _regenerateCharacter;
    m_retryCount = 0;

    // The save-data progress flags are touched only once all tutorials are complete.
    if(TutorialManager.Instance != null && TutorialManager.Instance.IsCompleted(Tutorial.State.All)) {
      SaveData.MsData saveData = SaveData.Instance.GameData;
      bool hasChangedSaveData = false;

      if(!saveData.HasEvolvedAnItem) {
        saveData.HasEvolvedAnItem = true;
        hasChangedSaveData = true;
      }

      // Keeps the highest tier reached; for example, a stored 3 becomes 4 after evolving to tier
      // 4.
      if(m_lastEvolveEvent.resultItem.Tier > saveData.HighestEvolvedTier) {
        saveData.HighestEvolvedTier = m_lastEvolveEvent.resultItem.Tier;
        hasChangedSaveData = true;
      }

      if(hasChangedSaveData) {
        saveData.HasEvolvedAnItem = true;
      }
    }

    Dbg.LogWarn("last evolve event = "+m_lastEvolveEvent.otherDetails.Count, Dbg.NBLogType.COMMON_WARNING);
    // The popup's completion callback, OnEvolveLevelupDone, still reads m_lastEvolveEvent, so the
    // event is not cleared here.
    UIPopupController.Instance.ShowEvolveLevelup(m_lastEvolveEvent, OnEvolveLevelupDone);
  MainMenu.Instance.inventory.SetDirty();

    SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_evolution_complete" , 0.5f);
  }

  /// <summary>
  /// Resends the stored request with the same base and catalyst IDs; m_lastEvolveEvent must be set.
  /// </summary>
  private void OnRetry() {
		m_retryCount ++;
    List<string> otherIDs = new List<string>();
    foreach(ItemDetails details in m_lastEvolveEvent.otherDetails){
      otherIDs.Add(details.DB_ID);
    }

    InventoryManager.Instance.Evolve(m_lastEvolveEvent.itemDetails.DB_ID, otherIDs, OnEvolveCallback);
  }

  private void OnGiveup() {
    m_lastEvolveEvent = null;
  }

  /// <summary>
  /// PublicReset leaves m_lastEvolveEvent alone, so regenerateCharacter can still be read after it.
  /// The event is cleared last, which lets the evolve button work again.
  /// </summary>
  private void OnEvolveLevelupDone() {
    PublicReset();
    UIPopupController.Instance.HidePopup();

		if( m_lastEvolveEvent.regenerateCharacter ) {
			m_characterInfoPanel.RegenerateCharacter();
		}
    MainMenu.Instance.Refresh();
    m_lastEvolveEvent = null;
  }

	/// <summary>
	/// Only the first selected cell is tried as a base item. If EvolveOf accepts it and any
	/// catalyst slot holds equipment or an item of tier 3 or more, the event is held and a warning
	/// popup lists those items. In every other case, including when EvolveOf fails, the event goes
	/// to eventTarget straight away.
	/// </summary>
	void OnItemSelectEvent(ItemSelectEvent evt) {
		if(evt.selectedItems != null && evt.selectedItems.Count > 0) {
			InventoryCell cell = evt.selectedItems[0];
			if( EvolveOf(cell) ) {
				int count = m_evolveList.Count;
				string header = "item_warning_header_evolve";
				string footer = "item_warning_footer";
				bool warningNeeded = false;
				List<ItemDetails> warningList = new List<ItemDetails>();
				foreach (InventoryCell catalystCell in m_evolveList) {

					// A slot is skipped only when its item is both not equipment and below tier 3.
					// Example: a tier 2 non-equipment item is skipped, while a tier 3 one is
					// listed.
					if(!catalystCell.data.IsEquip && catalystCell.data.Tier < 3) continue;

					warningList.Add(catalystCell.data);
					m_lastItemEvent = evt;
					warningNeeded = true;
				}

				if(warningNeeded) {
					// The flag passed is true when there is exactly one catalyst slot.
					UIPopupController.Instance.ShowItemWarningPopup(header, footer, warningList, count == 1, OnItemWarningYes, OnItemWarningNo);
					return;
				}
			}
		}

		eventTarget.SendMessage("OnItemSelectEvent", evt, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Forwards the held selection to eventTarget once the player accepts the warning.
	/// </summary>
	void OnItemWarningYes() {
		eventTarget.SendMessage("OnItemSelectEvent", m_lastItemEvent, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Declining leaves the held event unsent.
	/// </summary>
	void OnItemWarningNo() {

	}
  #endregion

}
