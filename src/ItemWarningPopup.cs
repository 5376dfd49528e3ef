/*
 * Activates one warning panel for a set of items each time the object is enabled. Init hides every
 * entry of m_messages, then shows the entry whose index equals m_type. It fills that panel's tier
 * stars from the first item in m_items. For Tier3Up and Both, it also slides the panel's item
 * label sideways according to that item's maximum tier. Disabling calls Reset, which does nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public class ItemWarningPopup : MonoBehaviour {
	// Warning type
	public enum MessageType{
		Equipped, // Equipped
		Tier3Up, // Tier 3~4
		Both	// Both
	}
	
	// Public Members
	public NBUILocalize	m_labelHeader;
	public NBUILocalize	m_labelFooter;

	public UIButton	m_buttonYes;
	public UIButton m_buttonNo;
	
	/// <summary>
	/// Indexed by MessageType (0 Equipped, 1 Tier3Up, 2 Both), and every element must be assigned,
	/// since Init touches each one.
	/// </summary>
	public GameObject[] m_messages		= new GameObject[3];
	
	public GameObject m_eventTarget;
	
	public bool m_isSingleItem			= false;
	public List<ItemDetails> m_items;
	
	public MessageType	m_type			= MessageType.Equipped;
	
	void OnEnable(){
		Init ();
	}
	
	void OnDisable(){
		Reset ();
	}
	
	// Init settings
	void Init(){
		if(m_items == null)
			return;
		
		int _type	= (int)m_type;
		
		// Disable all warning UI
		for(int i = 0; i < m_messages.Length; i++)
			m_messages[i].SetActiveRecursively(false);
		
		// A type outside the array's range leaves every panel hidden.
		if(_type >= 0 && _type < m_messages.Length){
			m_messages[_type].SetActiveRecursively(true);
			
			// Find max tier
			int _maxTier		= 3;
			// The first item drives both the stars and the label offset, so m_items must hold at
			// least one element.
			ItemDetails _item	= m_items[0];
			
			foreach(ItemDetails item in m_items){
				if(item.Tier > _maxTier){
					_maxTier= item.Tier;
				}
			}
			
			// Generate tier UI
			TiersStars _tier	= m_messages[_type].GetComponentInChildren<TiersStars>();	
			
			if(_tier)
				_tier.SetTier(_item);
			
			// Offset max tier UI
			if(m_type == MessageType.Both || m_type == MessageType.Tier3Up){
				Transform _label		= m_messages[_type].transform.FindChild("Label (item)");
				
				if(_label != null){
					// Each tier above 3 moves the label 16 units right; for example, maxTier 5
					// gives x = 68 + 2 * 16 = 100 for Both, or -12 + 32 = 20 for Tier3Up.
					if(m_type == MessageType.Both)
						_label.localPosition	= new Vector3(68.0f + ((_item.equipment.maxTier - 3) * 16.0f), _label.localPosition.y, _label.localPosition.z);
					else
						_label.localPosition	= new Vector3(-12.0f + ((_item.equipment.maxTier - 3) * 16.0f), _label.localPosition.y, _label.localPosition.z);
				}
			}
		}
	}
	
	// Reset
	void Reset(){
	}
}
