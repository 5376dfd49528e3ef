/*
 * Displays one promo code entry in a grid and forwards code submissions. Assigning data fills the
 * header, an item preview for item rewards, the localized validity range and the description.
 * Clicking send passes the typed code and the entry's ID to m_sendCallback. The preview
 * InventoryCell is created on first use and reused when data is reassigned.
 */
using UnityEngine;
using Models;

public class PromoCodeCell : NBUIGridCell<PromoCodeData> {
	public InventoryCell m_inventoryCellPrefab;
	
	public UILabel	m_headerLabel;
	public UILabel	m_itemNameLabel;
	public UILabel	m_validDateLabel;
	public UILabel	m_infoLabel;
	public UIInput	m_codeInput;
	
	public UIButton	m_sendButton;
	
	public Transform          m_inventoryCellSlot;
	
	public System.Action<string, string> m_sendCallback;
	
	protected InventoryCell m_inventoryCell;
	
	public override	PromoCodeData	data{
		set {
			m_data = value;
			
			// Null data is stored, but the labels keep their earlier content.
			if (m_data == null) {
				return;
			}
			
			SetHeader(m_data.name);
			// Non-item rewards leave any earlier preview and item name label untouched.
			if (m_data.type == RewardsType.ITEM) {
				SetItem(m_data.rewardsValue, m_data.tier);
			}
			SetValidDate(m_data.startTime, m_data.endTime);
			SetInfo(m_data.description);
		}
	}
	
	// Event
	private void OnLocalizationChanged(UILabel p_label){
		// When the input's own label is relocalized, its new text becomes the input's default
		// text.
		if((this.m_codeInput != null && p_label != null) &&
			p_label == this.m_codeInput.label
		){
			this.m_codeInput.defaultText	= p_label.text;
		}
	}

	private void OnButtonClick(GameObject p_sender) {
		// All five references must be present; otherwise the click does nothing.
		if(null != m_sendButton && p_sender == m_sendButton.gameObject && null != m_sendCallback && null != m_codeInput && null != m_data) {
			m_sendCallback(m_codeInput.text, m_data.ID);
		}
	}
	
	private void SetHeader(string p_text) {
		if(null == m_headerLabel) {
			return;
		}
		m_headerLabel.text = p_text;
	}
	
	private void SetItem(string p_itemId, int p_tier = -1) {
		ItemDetails item = null;
		InventoryManager manager = InventoryManager.Instance;
		if(null != manager) {
			// Tier defaults to -1 when the caller gives none. If the manager is missing, item
			// stays null and the overload below returns without change.
			item = manager.CreateItem(p_itemId, p_tier, -1);
		}
		SetItem(item);
	}
	
	private void SetItem(ItemDetails p_item) {
		if(null == p_item || null == m_inventoryCellPrefab) {
			return;
		}
		
		if(null == m_inventoryCell) {
			m_inventoryCell = Instantiate(m_inventoryCellPrefab) as InventoryCell;
			if(null != m_inventoryCellSlot) {
				// Position and scale are copied from the slot's local values, so the slot should
				// sit directly under this cell for the preview to land on it.
				m_inventoryCell.transform.parent = this.transform;
				m_inventoryCell.transform.localPosition = m_inventoryCellSlot.transform.localPosition;
				m_inventoryCell.transform.localScale = m_inventoryCellSlot.transform.localScale;
			}
		}
		
		if(null != m_inventoryCell) {
			m_inventoryCell.data = p_item;
		}

		if(null != m_itemNameLabel) {
			NBLocalization localizationManager = NBLocalization.Instance;
			if(null != localizationManager) {
				// The localized item name fills {0} of the localized format.
				string format = localizationManager.Get("promo_code_reward_label");
				string itemName = localizationManager.Get(p_item.Name);
				string itemNameLabel = string.Format(format, itemName);
				m_itemNameLabel.text = itemNameLabel;				
			}
		}
	}
	
	private void SetValidDate(System.DateTime p_start, System.DateTime p_end) {
		NBLocalization localizationManager = NBLocalization.Instance;
		if(null != localizationManager) {
			string format = localizationManager.Get("promo_code_valid_date");
			// The start prints as year/month/day without zero padding, and the end adds 24-hour
			// time; they fill {0} and {1} of the localized format.
			string startDate = p_start.ToString("yyyy/M/d");
			string endDate = p_end.ToString("yyyy/M/d HH:mm");
			string dateValid = string.Format(format, startDate, endDate);
			SetValidDate(dateValid);
		}
	}
	
	private void SetValidDate(string p_text) {
		if(null == m_validDateLabel) {
			return;
		}
		m_validDateLabel.text = p_text;
	}
	
	private void SetInfo(string p_text) {
		if(null == m_infoLabel) {
			return;
		}
		m_infoLabel.text = p_text;
	}
}
