/*
 * Shows the details of one armor set: name, tier, element, collection progress, descriptions, one
 * inventory cell per equipment part and combined stats. SetArmor fills the labels, places each
 * item in the cell for its part, and equips every item on a dummy PlayerData whose final values
 * feed the stat labels. Viewing the set also clears its items from the inventory's new-collection
 * list and its own new flag. Clicking an item cell opens the item stats popup through
 * OnButtonClick.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ArmorCollectionsDetail : MonoBehaviour
{
	public InventoryCell		m_inventoryCellPrefab;
	
	public TiersStars			m_tiers;

	// labels
	public NBUILocalize			m_nameLabel;
	public UISprite				m_elementSprite;
	public UILabel				m_healthLabel;
	public UILabel				m_damageLabel;
	public UILabel				m_armorLabel;
	public UILabel				m_criticalLabel;
	
	public Transform			m_itemCellsRoot;
	public Transform[]			m_itemSlots;
	
	public NBUILocalize			m_bonusDescriptionLabel;
	public UILabel				m_collectNumLabel;
	public UISlider				m_collectSlider;

	public UIButton				m_claimButton;
	public NBUILocalize			m_descriptionLabel;
	
	private ArmorSet			m_armor;
	private ArmorCollectionsScreen m_screen;
	private PlayerData			m_playerData;

	/// <summary>
	/// Indexed by a part's position in s_itemCellsOrder, so cells are created lazily per part and
	/// kept for later sets.
	/// </summary>
	private InventoryCell[]		m_itemCells = new InventoryCell[5]; /* display 5 cells total */
	/// <summary>
	/// Maps each part to its slot index: Weapon is 0, Helm 1, Shoulder 2, Chest 3, Pants 4.
	/// </summary>
	private static Equipment.Part[]   s_itemCellsOrder = new Equipment.Part[] 	{
																				Equipment.Part.Weapon,
																				Equipment.Part.Helm, 
																				Equipment.Part.Shoulder, 
																				Equipment.Part.Chest, 
																				Equipment.Part.Pants,
																				};
	void OnEnable()
	{
		Init();
	}
	
	void Init()
	{
		if( null != m_claimButton )
		{
			// The claim button is hidden each time the detail view is enabled.
			m_claimButton.gameObject.SetActiveRecursively( false );
		}
	}
	
	void Awake()
	{
	}
		
	public void SetArmor( ArmorSet p_armor )
	{
		m_armor = p_armor;
		// A null set is stored but returns before any label changes, so the previous set stays on
		// screen.
		if( m_armor == null )
			return;
				
		SetName( m_armor.name );
		SetCompleteCount( m_armor.count, m_armor.maxCount );
		SetTier( m_armor.tier, m_armor.maxTier );
		SetElementType( m_armor.elementType );
		SetCompleteCount( m_armor.count, m_armor.maxCount );
		SetDescription( m_armor.description );
		SetBonusDescription( m_armor.bonusDescription );
		
		// The dummy player is created once and reused for later sets; its three base attributes
		// are zeroed and the critical formula is switched off.
		if( null == m_playerData )
		{
			m_playerData = new PlayerData();
			m_playerData.CharacterType = CharacterType.Dummy;
			m_playerData.ApplyCriticalFormula = false;
			m_playerData.Str = 0;
			m_playerData.Con = 0;
			m_playerData.Agi = 0;
		}
		
		InventoryManager inv = SingletonComponent<InventoryManager>.Instance;
		
		IEnumerator<ItemDetails> slots = m_armor.GetItemsEnumerator(); 
		if( slots != null )
		{
			while( slots.MoveNext() )
			{
				ItemDetails item = slots.Current;
				
				SetItem( item );
				
				// update equipment status
				if( null != inv )
				{
					m_playerData.Equip( item );
					inv.RemoveFromNewCollectionItems( item );
					m_armor.isNew = false;
				}
			}
		}
		
		UpdateStats();
	}
	
	public PlayerData GetPlayerData()
	{
		return m_playerData;
	}
	
	void SetItem( ItemDetails p_item )
	{
		// The item's part selects its slot, so a Helm item goes to cell 1 and is placed at
		// m_itemSlots[1].
		int itemIndex = System.Array.IndexOf( s_itemCellsOrder, p_item.equipment.part );
		
		if( itemIndex < m_itemSlots.Length && itemIndex < m_itemCells.Length )
		{
			if( null == m_itemCells[itemIndex] )
			{
				m_itemCells[itemIndex] = Instantiate( m_inventoryCellPrefab ) as InventoryCell;
				m_itemCells[itemIndex].transform.parent = m_itemCellsRoot;
				m_itemCells[itemIndex].transform.localPosition = m_itemSlots[itemIndex].transform.localPosition;
				m_itemCells[itemIndex].transform.localScale = m_itemSlots[itemIndex].transform.localScale;
				
				UIButtonMessage msg = m_itemCells[itemIndex].GetComponent<UIButtonMessage>();
				// Pointing the cell's button message at this object is what routes clicks to
				// OnButtonClick.
				msg.target = gameObject;
			}
			
			if( null != m_itemCells[itemIndex] )
			{
				// Data and enabled state are written on every call, so a reused cell shows the
				// current set's item.
				m_itemCells[itemIndex].data = p_item;
				m_itemCells[itemIndex].Enable = p_item.isEnabled;
			}
		}
	}
	
	void SetName( string p_name )
	{
		if( null != m_nameLabel )
		{
			m_nameLabel.Key = p_name;
		}
	}
	
	void SetCompleteCount( int p_count, int p_maxCount )
	{
		float value = 0;
		if( p_maxCount != 0 )
		{
			// Three of five collected gives 0.6 on the slider and "3/5" on the label; a maximum of
			// 0 leaves the slider at 0.
			value = p_count * 1.0f / p_maxCount;
		}
		
		if( null != m_collectSlider )
		{
			m_collectSlider.sliderValue = value;
		}
		
		if( null != m_collectNumLabel )
		{
			m_collectNumLabel.text = p_count + "/" + p_maxCount;
		}
	}
	
	void SetTier( int p_tier, int p_maxTier )
	{
		if( null != m_tiers )
		{
			m_tiers.SetTier( p_tier, p_maxTier );
		}
	}
	
	void SetElementType( Element.Type p_type )
	{
		if( null != m_elementSprite )
		{
			string elementIcon = string.Empty;
			if ( GLOBAL.s_elementIconMap.TryGetValue( p_type, out elementIcon ) )
			{
				m_elementSprite.spriteName = elementIcon;
			}
		}
	}
	
	void SetDescription( string p_text )
	{
		if( null != m_descriptionLabel )
		{
			m_descriptionLabel.Key = p_text;
		}
	}
	
	void SetBonusDescription( string p_text )
	{
		if( null != m_bonusDescriptionLabel )
		{
			m_bonusDescriptionLabel.Key = p_text;
		}
	}
	
	void UpdateStats()
	{
		if( m_playerData == null ) return;
		
		// Final values must be computed before the labels read them, otherwise they show stale
		// numbers.
		m_playerData.ComputeFinalValues();
		if( null != m_healthLabel )
			m_healthLabel.text = Mathf.CeilToInt(m_playerData.MaxHp).ToString();
		
		if( null != m_damageLabel )
			m_damageLabel.text = Mathf.CeilToInt(m_playerData.MinAttack).ToString() + " - " + Mathf.CeilToInt(m_playerData.MaxAttack).ToString();
		
		if( null != m_armorLabel )
			m_armorLabel.text = Mathf.CeilToInt(m_playerData.Def) + "";
		
		if( null != m_criticalLabel )
			m_criticalLabel.text = string.Format( "{0:0.00}%", m_playerData.CriticalChance );
	}
	
	/// <summary>
	/// Private, yet still reached because UIButtonMessage calls the method by name on its target
	/// object.
	/// </summary>
	private void OnButtonClick( GameObject p_sender )
	{
		if( null != p_sender )
		{
			UIPopupController s_controller = UIPopupController.Instance;
			InventoryCell cell = p_sender.GetComponent<InventoryCell>();
			if( null != cell && null != s_controller )
			{
				s_controller.ShowItemStats( cell.data, null, true );
			}
		}
	}
}
