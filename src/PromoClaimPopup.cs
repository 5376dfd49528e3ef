/*
 * Shows a claimed promo reward in one of two modes. Item rewards are drawn in an InventoryCell
 * instantiated once in Awake. Pet rewards are drawn with reward and frame sprites over a black
 * sprite. Each setter hides the other mode's visuals and points the name label's localization key
 * at the reward's name.
 */
using UnityEngine;
using Models;

public class PromoClaimPopup : MonoBehaviour {
	public InventoryCell m_inventoryCellPrefab;
	public Transform m_itemTransform;
	
	public UILabel	m_itemName;
	
	[SerializeField]
	private UISprite m_rewardSprite;
	[SerializeField]
	private UISprite m_backgroundRewardSprite;
	[SerializeField]
	private UISprite m_blackSprite;
	
	protected InventoryCell m_cell;
	
	private void Awake() {
		m_cell = Instantiate(m_inventoryCellPrefab) as InventoryCell;
		if(null != m_itemTransform) {
			// Parenting the cell to the slot's parent means the slot's local position lands in the
			// same space; scale is reset to one.
			m_cell.transform.parent = m_itemTransform.parent;
			m_cell.transform.localPosition = m_itemTransform.localPosition;
			m_cell.transform.localScale = Vector3.one;
		}
	}
	
	public void SetItemDetails(ItemDetails p_data) {
		if(null == m_cell) {
			return;
		}
		
		// The three sprites are hidden only when all of them are assigned.
		if(null != m_rewardSprite && null != m_blackSprite && null != m_backgroundRewardSprite) {
			m_rewardSprite.gameObject.SetActiveRecursively(false);
			m_backgroundRewardSprite.gameObject.SetActiveRecursively(false);
			m_blackSprite.gameObject.SetActiveRecursively(false);
		}
		
		m_cell.gameObject.SetActiveRecursively(true);
		m_cell.data = p_data;
		if(null != m_itemName) {
			NBUILocalize localize = m_itemName.GetComponent<NBUILocalize>();
			if(null != localize) {
				localize.Key = p_data.Name;
			}
		}
	}
	
	public void SetCommonReward(CommonRewards p_reward, UISprite p_sprite)
	{
		// Nothing changes unless the reward carries a pet and every sprite, including the passed
		// one, is present.
		if(p_reward.pet != null && null != m_rewardSprite && null != p_sprite && null != m_backgroundRewardSprite && null != m_blackSprite) {

			m_rewardSprite.gameObject.SetActiveRecursively(true);
			m_backgroundRewardSprite.gameObject.SetActiveRecursively(true);
			m_blackSprite.gameObject.SetActiveRecursively(true);
			
			m_rewardSprite.enabled = true;
			m_backgroundRewardSprite.enabled = true;
			m_blackSprite.enabled = true;
			
			if(null != m_cell) {
				m_cell.gameObject.SetActiveRecursively(false);
			}
			
			PetDetails pet = p_reward.pet;
						
			// Both pet sprites borrow the passed sprite's atlas, so that atlas must contain the
			// pet's icon and frame names.
			m_rewardSprite.atlas = p_sprite.atlas;
			m_rewardSprite.spriteName = pet.PetIconPath;
			
			m_backgroundRewardSprite.atlas = p_sprite.atlas;
			m_backgroundRewardSprite.spriteName = pet.PetFrameName;

			if(null != m_itemName) {
				NBUILocalize localize = m_itemName.GetComponent<NBUILocalize>();
				if(null != localize) {
					localize.Key = pet.Name;
				}
			} 
		} 
	}
		
	
}
