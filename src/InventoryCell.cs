/*
 * Drives one inventory grid cell from an ItemDetails record. Assigning data or calling Refresh
 * rebuilds the cell's look in ShowCell: hide the tracked children, then re-enable only what the
 * item (or the shared empty record) needs, then draw tier stars. Awake must run first because it
 * fills the child list that HideChildren walks and sets the empty record. The currency, pet and
 * double-loot flags change how an empty cell is shown, and the Show* helpers change sprites
 * directly without going through ShowCell.
 */
using System.Collections.Generic;
using UnityEngine;

public class InventoryCell : NBUIGridCell<ItemDetails>
{
	#region Public Members

	public enum Size
	{
		Small = 0,
		Medium = 1,
		Large = 2,
	}
	
	public UISprite m_disableSprite;
	public UISprite m_emptySprite;
	public UISprite m_bgSprite;
	public UISprite m_itemSprite;
	public UISprite m_elementSprite;
	public UISprite m_equippedSprite;
	public UISprite m_excessSprite;
	public UISprite m_selectedSprite;
	public UISprite m_newSprite;
	public UISprite m_igcSprite;
	public UILabel m_label;
	public UILabel m_igcNum;
	public UICheckbox m_checkbox;
	/// <summary>
	/// Picks which element sprite variant the data setter uses; any value other than Small or Large
	/// falls to the medium variant.
	/// </summary>
	public InventoryCell.Size m_size = InventoryCell.Size.Medium;
	public UISprite[] m_tiersStars;

	public bool m_ShowIgc { get; set; }
	public bool m_ShowPet { get; set; }
	public bool m_ShowDoubleLoot { get; set; }
	public bool m_neverEmpty = false;

	private CharacterElement m_characterElement;
	private List<GameObject> m_children = new List<GameObject>();
	
	public override ItemDetails data
	{
		set 
		{
			// A null record is refused and logged with no change, so callers clear a cell through
			// Empty = true, which assigns the shared empty record instead.
			if (value == null)
			{
				Dbg.LogError("Cant set null data to cell. use Empty = true." , Dbg.NBLogType.COMMON_ERROR); 
				return;
			}
			m_data = value;
			// For the shared empty record only the currency number is hidden and ShowCell runs, so
			// sprites, m_hidden and the currency and pet flags keep their earlier values.
			if (m_data != ItemManager.s_NULL_DATA)
			{
				// A real item clears the currency and pet modes set by ShowIgc, ShowPgc or
				// callers, so ShowCell draws the item rather than a reward icon.
				m_ShowIgc = false;
				m_ShowPet = false;
				m_itemSprite.atlas = m_data.BGAtlas;
				m_itemSprite.spriteName = m_data.BGSpriteName;
				bool showElement = true;
				if (showElement)
				{
					switch(m_size)
					{
					case Size.Small:
						m_elementSprite.spriteName = m_data.ElementSpriteSmall;
						break;
						
					case Size.Large:
						m_elementSprite.spriteName = m_data.ElementSprite;
						break;
						
					default:
						m_elementSprite.spriteName = m_data.ElementSpriteMedium;
						break;
					}
				}
				else
				{
					m_elementSprite.enabled = false;
				}
				
				// Assigning a real item un-hides a cell that was hidden, since ShowCell returns
				// early while m_hidden is true.
				m_hidden = false;
				
				if (m_data.IsEquipment)
				{
					// Cached for GetCharacterElement, GetCategory and IsEquipment; non-equipment
					// items leave it null.
					m_characterElement = m_data.equipment.characterElement;
				}
				else
				{
					m_characterElement = null;
				}
			}
			m_igcNum.gameObject.SetActiveRecursively(false); // Hiden IGC by default 

			ShowCell();
        }
	} 

	public bool m_hidden = false;
	
	public bool Enable
	{
		get 
		{
			// A null record reads as disabled; after Awake the record is the shared empty record,
			// not null.
			if (m_data == null)
				return false;
			else
				return m_data.isEnabled;
		}
		
		set
		{
			if (m_data != null)
			{
				m_data.isEnabled = value;
				// The overlay is the inverse of the flag: disabling shows the grey-out sprite.
				m_disableSprite.gameObject.active = !value;
			}
		}
	}
	
	public bool Selected
	{
		get 
		{
			if (m_data == null)
				return false;
			else
				return m_data.isSelected;
		}
		
		set
		{
			if (m_data != null)
			{
				m_data.isSelected = value;
				m_selectedSprite.gameObject.active = value;
			}
		}
	}
	
	public bool Checked
	{
		get 
		{
			// Reads false whenever the checkbox object is inactive, whatever its checked state.
			return m_checkbox.gameObject.active && m_checkbox.isChecked;
		}
		set
		{
			m_checkbox.isChecked = value;
		}
	}	
	public bool Empty
	{
		get 
		{
			return (m_data == ItemManager.s_NULL_DATA);
		}
		
		set
		{
			// Only true does anything; Empty = false leaves the current data unchanged.
			if (value)
			{
				data = ItemManager.s_NULL_DATA;
			}
		}
	}
	
	public bool Excess
	{
		get 
		{
			return m_excessSprite.gameObject.active;
		}
		
		set
		{
			m_excessSprite.gameObject.active = value;
		}
	}

	public bool New
	{
		get 
		{
			return m_newSprite.gameObject.active;
		}
		
		set
		{
			m_newSprite.gameObject.active = value;
			Dbg.LogEx("Set iventory cell, item {0}, label:new to {1}", Dbg.NBLogType.COMMON_LOG, data.ItemID, value.ToString());
		}
	}
	
	public CharacterElement GetCharacterElement()
	{
		if (m_characterElement == null)
			Dbg.LogWarn("No CharacterElement for this Inventory Cell.", Dbg.NBLogType.COMMON_WARNING);
		
		return m_characterElement;
	}
	
	public string GetCategory()
	{
		if (m_characterElement != null)
		{
			return m_characterElement.category;
		}
		
		return string.Empty;
	}

	public  Equipment.Part category
	{
		// With no character element an empty string is passed to Equipment.FromString.
		get { return Equipment.FromString(GetCategory());  }
	}
	
	public bool IsEquipment()
	{
		// Both checks must pass; a real item that is not equipment also fails and logs an error.
		bool isEquip = (m_data != ItemManager.s_NULL_DATA);
		bool hasChar = (m_characterElement != null);
		bool result = (isEquip && hasChar);
		
		if (!result)
			Dbg.LogError("This is an invalid Cell.", Dbg.NBLogType.COMMON_ERROR);
		
		return result;
	}
	#endregion Public Members
	
	#region MonoBehaviour
	
	protected override void Awake()
	{
		base.Awake();
		
		// Only assigned widgets are tracked, and the disable overlay starts inactive so new cells
		// do not look greyed out.
		if (m_disableSprite)
		{
			m_children.Add(m_disableSprite.gameObject);
			m_disableSprite.gameObject.SetActive(false);
		}
		if (m_emptySprite)
			m_children.Add(m_emptySprite.gameObject);
		if (m_bgSprite)
			m_children.Add(m_bgSprite.gameObject);
		if (m_itemSprite)
			m_children.Add(m_itemSprite.gameObject);
		if (m_elementSprite)
			m_children.Add(m_elementSprite.gameObject);
		if (m_equippedSprite)
			m_children.Add(m_equippedSprite.gameObject);
		if (m_excessSprite)
			m_children.Add(m_excessSprite.gameObject);
		if (m_label)
			m_children.Add(m_label.gameObject);
		if (m_checkbox)
			m_children.Add(m_checkbox.gameObject);
		if (m_selectedSprite)
			m_children.Add(m_selectedSprite.gameObject);
		if (m_newSprite)
			m_children.Add(m_newSprite.gameObject);
		
		// Starts the cell as empty, so Empty reads true before any data is assigned.
		m_data = ItemManager.s_NULL_DATA;
	}
	void OnEnable()
	{
		ShowCell();
	}
	void OnDisable()
	{
		foreach (var star in m_tiersStars)
		{
			// Stars are null-checked here, while HideChildren and EnableChildren use them
			// unchecked.
			if (null != star)
			{
				star.gameObject.SetActiveRecursively(false);
			}
		}
	}

	protected override void Start()
	{
		base.Start();
	}	
	#endregion MonoBehaviour
	
	#region Public Methods
	public void SetLayerForAllChildren(int layer)
	{
		gameObject.layer = layer;
		foreach (var child in m_children)
		{
			child.layer = layer;
		}
	}	
	public void HideChildren()
	{
		// Only objects gathered in Awake are hidden; the currency sprite and number are not in the
		// list and keep the state set at the top of ShowCell.
		foreach(GameObject child in m_children)
		{
			child.SetActiveRecursively(false);
		}
		foreach (var star in m_tiersStars)
		{
			star.gameObject.SetActiveRecursively(false);
		}
	}
	public void EnableChildren(bool p_enable)
	{
		// Toggles the widget components without changing which objects are active, unlike
		// HideChildren.
		m_disableSprite.enabled = p_enable;
		m_emptySprite.enabled = p_enable;
		m_bgSprite.enabled = p_enable;
		m_itemSprite.enabled = p_enable;
		m_elementSprite.enabled = p_enable;
		m_equippedSprite.enabled = p_enable;
		m_excessSprite.enabled = p_enable;
		m_selectedSprite.enabled = p_enable;
		m_newSprite.enabled = p_enable;
		m_igcSprite.enabled = p_enable;
		m_label.enabled = p_enable;
		m_igcNum.enabled = p_enable;
		m_checkbox.enabled = p_enable;
		foreach(var star in m_tiersStars)
		{
			star.enabled = p_enable;
		}
	}
	private void  HideAllExcept()
	{
		// Leaves the background, item and element sprites as they are.
		m_disableSprite.gameObject.active = false;
		m_emptySprite.gameObject.active = false;
		m_equippedSprite.gameObject.active = false;
		m_excessSprite.gameObject.active = false;
		m_selectedSprite.gameObject.active = false;
		m_newSprite.gameObject.active = false;
		m_igcSprite.gameObject.active = false;
		m_label.gameObject.active = false;
		m_igcNum.gameObject.active = false;
		m_checkbox.gameObject.SetActiveRecursively (false);
	}
	
	public void Refresh()
	{
		ShowCell();
	}

	private void ShowCell()
	{
		// Handled before HideChildren because these two objects are not in m_children and would
		// otherwise never be reset.
		if (m_ShowIgc)
		{
			m_igcSprite.gameObject.active = true;
			m_igcNum.gameObject.active = true;
		}
		else
		{
			m_igcSprite.gameObject.active = false;
			m_igcNum.gameObject.active = false;
		}
		
		
		
		HideChildren();
		// A hidden cell stays blank apart from the currency widgets above.
		if (m_hidden) return;

		if (m_data == ItemManager.s_NULL_DATA)
		{
			m_characterElement = null;
			// Plain empty cells show the empty sprite; in pet mode the item and element sprites
			// show instead, and in currency mode nothing else is shown.
			if ( !m_ShowIgc && !m_ShowPet)
			{
				m_emptySprite.gameObject.active = true;
			}
			else
			{
				if (m_ShowPet)
				{
					m_itemSprite.gameObject.active = true;
					bool showElement = true;
					m_elementSprite.gameObject.active = showElement;
				}
				m_emptySprite.gameObject.active = false;
			}
			// Keeps the element sprite, set by ShowDoubleLoot, visible on an empty cell.
			if(m_ShowDoubleLoot)
			{
				bool showElement = true;
				m_elementSprite.gameObject.active = showElement;
			}
			return;
		}
			
		if (m_data != null)
		{
			m_bgSprite.gameObject.active = true;
			m_itemSprite.gameObject.active = true;
			m_excessSprite.gameObject.active = m_data.IsExcess;
			bool showElement = true;
			m_elementSprite.gameObject.active = showElement;
			m_selectedSprite.gameObject.active = m_data.isSelected;
			
			if(m_data.IsEquipment)
			{
				m_equippedSprite.gameObject.active = m_data.IsEquip;
				m_label.gameObject.active = true;
				// A level of zero or below is shown as LVL1, so level 0 and level 1 read the same.
				if (m_data.Level <= 0)
					m_label.text = "LVL1";
				else
					m_label.text = "LVL" + m_data.Level.ToString();
			}
			
			// Goes through the property so the disable overlay, hidden by HideChildren, is shown
			// again.
			if (!m_data.isEnabled)
				Enable = false;
		}
		
		ShowTierStars();
	}
	
	private void ShowTierStars()
	{
		var itemCategory = data.Category;
		// Loot items get no stars, so the stars stay hidden from HideChildren.
		if (itemCategory == ItemEnum.Category.LOOT)
		{
			return;
		}
		
		// Example: maxTier 3, Tier 2, five star widgets gives stars 0 and 1 filled, star 2 empty,
		// and stars 3 and 4 left hidden.
		for (var i = 0; i < data.equipment.maxTier; i++)
		{
			if (i < m_tiersStars.Length)
			{
				m_tiersStars[i].gameObject.SetActiveRecursively(true);
				m_tiersStars[i].enabled = true;
				if (i < data.Tier)
				{
					m_tiersStars[i].spriteName = "star";
				}
				else
				{
					m_tiersStars[i].spriteName = "no_star";
				}
			}
		}
		
		// Stars past maxTier were already deactivated by HideChildren; this also turns off their
		// sprite component.
		for (var i = data.equipment.maxTier; i < m_tiersStars.Length; i++)
		{
			m_tiersStars[i].enabled = false;
		}
	}

	public void ShowIgc(int p_gold, float p_iconPosY = -50f, float p_descTextPosY = -122f)
	{
		// Setting the flag makes later ShowCell calls keep the currency widgets active; Empty =
		// false here changes nothing.
		m_ShowIgc = true;
		Empty = false;

		// Example: 99 gives the single coin, 100 through 1000 the small pile, 1001 or more the
		// stack.
		if (p_gold < 100)
		{
			m_igcSprite.spriteName = "currency/icon_gold_one";
		}
		else if (p_gold >= 100 && p_gold <= 1000)
		{
			m_igcSprite.spriteName = "currency/icon_gold_few";
		}
		else
		{
			m_igcSprite.spriteName = "currency/icon_gold_stack";
		}
		m_igcNum.transform.localPosition = new Vector3(0, p_descTextPosY, -13);
		// The localized text is used as a format string with the amount as its first argument.
		m_igcNum.text = string.Format(SingletonComponent<NBLocalization>.Instance.Get("{0} reward_gold"), p_gold.ToString());
		m_igcNum.gameObject.SetActiveRecursively(true);
		
		m_igcSprite.transform.localPosition = new Vector3(0, p_iconPosY, -12);
		m_igcSprite.gameObject.SetActiveRecursively(true);
	}
	public void ShowPgc(int p_amount, float p_iconPosY = -50f, float p_descTextPosY = -122f)
	{
		// Uses the same currency flag and widgets as ShowIgc, so a real item assigned later clears
		// both modes.
		m_ShowIgc = true;
		Empty = false;

		m_igcSprite.spriteName = "currency/icon_diamond_one";
		m_igcNum.transform.localPosition = new Vector3(0, p_descTextPosY, -13);
		m_igcNum.text = string.Format(SingletonComponent<NBLocalization>.Instance.Get("{0} shop_buy_diamonds_button"), p_amount.ToString());
		m_igcNum.gameObject.SetActiveRecursively(true);
		m_igcSprite.transform.localPosition = new Vector3(0, p_iconPosY, -12);
		m_igcSprite.gameObject.SetActiveRecursively(true);
	}
	
	public void ShowDoubleXp(UIAtlas p_atlas)
	{
		m_emptySprite.atlas = p_atlas;
		m_emptySprite.spriteName = "double_xp";

	}
	public void ShowDoubleLoot(UIAtlas p_atlas)
	{
		m_elementSprite.atlas = p_atlas;
		m_elementSprite.spriteName = "double_loot";
		bool showElement = true;
		m_elementSprite.gameObject.SetActiveRecursively(showElement);
		m_elementSprite.enabled = showElement;
		
		m_emptySprite.atlas = p_atlas;
		m_emptySprite.spriteName = "double_loot_2";
		// Moves and resizes the empty sprite, and no shown code puts it back, so later empty
		// states reuse this layout.
		m_emptySprite.transform.localPosition = new Vector3(0, -42, 0);
		m_emptySprite.transform.localScale = new Vector3(117, 53, 1);
	}
	
	public void ShowSocialGacha(UIAtlas p_atlas)
	{
		m_emptySprite.atlas = p_atlas;
		m_emptySprite.spriteName = "common_treasure_icon";
	}
	public void ShowPremGacha(UIAtlas p_atlas)
	{
		m_emptySprite.atlas = p_atlas;
		m_emptySprite.spriteName = "epic_treasure_icon";
	}
	
	#endregion Public Methods
}
