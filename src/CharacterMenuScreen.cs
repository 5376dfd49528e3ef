/*
 * Runs the character menu as a stack of panels indexed by ScreenState and routes events from its
 * child panels (bag, sell, fusion, evolve, item select, equipment cell) into the shared inventory
 * panel that MainMenu holds. Button clicks turn a Menu id into a ScreenState and push that panel,
 * and the back button either returns to the home page or pops the stack. Each push and pop sets
 * currState, whose setter updates the back button, the header, the bars and the star placement.
 * The new-item counter is refreshed on a return to HOME and whenever the inventory closes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;



public class CharacterMenuScreen : NBUIMenuScreen
{
	/// <summary>
	/// These values double as indexes into menuPanels, so their order must match the panel array;
	/// PushState ignores any value outside the array.
	/// </summary>
	public enum ScreenState
	{
		HOME,
		CHARACTER,
		BAG,
		FUSION,
		EVOLVE,
        SELL
    }
    private ScreenState _currState;


	/// <summary>
	/// Cast from the clicked button's UIButtonMessage id, so button ids must follow this order. The
	/// numbers differ from ScreenState: Menu.CHARACTER is 0 while ScreenState.CHARACTER is 1, and
	/// COLLECTION has no panel.
	/// </summary>
	public enum Menu
	{
		CHARACTER,
		BAG,
		FUSION,
		EVOLVE,
        SELL,
        COLLECTION
	}
    /// <summary>
    /// The state picked by the latest button click; OnButtonClick pushes it only when it differs
    /// from currState.
    /// </summary>
    private ScreenState m_selectedState;


    [SerializeField]
    private GameObject m_particleEffects;
    [SerializeField]
    private GameObject m_localBackground;
    [SerializeField]
    private UILabel m_NewItemCounter;// new item number rednote
    [SerializeField]
    private UIBadge m_armorCollectionBadge;
	/// <summary>
	/// The setter applies the chrome for each state. For example, CHARACTER disables the bottom
	/// bar, passes false to MoveHeaderToTop and moves the back button to y -46, while HOME, BAG and
	/// SELL hide the back button.
	/// </summary>
	private ScreenState currState 
	{
		get
		{
			return _currState;
		}
		set
		{
			_currState = value;

			if (null != backButton)
			{
            if (_currState == ScreenState.HOME || _currState == ScreenState.BAG || _currState == ScreenState.SELL)
			{
				// backButton can be missing when MainMenu has no shared back button, so it is
				// checked first.
				backButton.SetActiveRecursively(false);
			}
			else
			{
				backButton.SetActiveRecursively(true);
			}
			}

			// These defaults stand for BAG and SELL, which set no header name, so the header is
			// disabled and the back button sits at y -101.
			string headerSpriteName = string.Empty;
			bool showStars = true;
			bool showBottomBar = true;
			float backBtnPosY = -101f;

			switch (_currState)
			{
				case ScreenState.HOME:
					headerSpriteName = "character_header";
                    // Only HOME refreshes the armor collection badge, and only when both the
                    // manager and the badge exist.
                    InventoryManager inventoryManager = SingletonComponent<InventoryManager>.Instance;
                    if (null != inventoryManager && null != m_armorCollectionBadge)
                    {
                        int newItemsTotal = inventoryManager.GetNewCollectionItemsTotal();
                        m_armorCollectionBadge.SetNumber(newItemsTotal);
                    }
					break;
				case ScreenState.CHARACTER:
					headerSpriteName = "equipment_header";
					showStars = false;
					showBottomBar = false;
					backBtnPosY = -46f;
					break;
				case ScreenState.EVOLVE:
					headerSpriteName = "evolve_header";
					break;
				case ScreenState.FUSION:
					headerSpriteName = "fusion_header";
					break;
                case ScreenState.SELL:
                break;
			}

            if (null != backButton)
			{
				backButton.transform.SetLocalY(backBtnPosY);
			}

			MainMenu mainMenu = MainMenu.Instance;
			if (mainMenu != null)
			{
				// An empty sprite name disables the header instead of showing a blank one.
				mainMenu.EnableHeader(!String.IsNullOrEmpty(headerSpriteName), headerSpriteName);
				mainMenu.ShowTopAndBottomBar(showBottomBar);
				mainMenu.MoveHeaderToTop(showStars);
			}
		}
	}


	/// <summary>
	/// Each enable runs Init, which pushes HOME again.
	/// </summary>
	public override void OnEnable()
	{
		base.OnEnable();

		Init();
	}


	/// <summary>
	/// Hides the shared back button and the local background, since other screens may show the same
	/// button.
	/// </summary>
	public override void OnDisable()
	{
		base.OnDisable();

		if (backButton != null)
		{
			backButton.SetActiveRecursively(false);
		}
		EnableBackground(false);
	}


	void CallInit(bool _loaded = true)
	{
		Init();
	}


	/// <summary>
	/// A jump state that MainMenu requested is pushed once and then reset to HOME, so it does not
	/// repeat on the next Start.
	/// </summary>
	public override void Start()
	{
		// jump to the corresponding UI panel when the scene get focus
		if (MainMenu.Instance.CharacterMenuScreenJumpToState != ScreenState.HOME)
		{
			PushState(MainMenu.Instance.CharacterMenuScreenJumpToState);
			MainMenu.Instance.CharacterMenuScreenJumpToState = ScreenState.HOME;
			return;
		}
	}


	/// <summary>
	/// Takes over MainMenu's shared back button when this screen has none and points its
	/// UIButtonMessage at this object, so back clicks reach OnButtonClick. It then pushes HOME,
	/// marks the inventory dirty and hides the default 3D background.
	/// </summary>
	protected override void Init()
	{
		// Fix the back button null pointer problem
		EnableBackground(false);
		if (MainMenu.Instance != null && backButton == null && MainMenu.Instance.m_sharedBackButton != null)
		{
			backButton = MainMenu.Instance.m_sharedBackButton.gameObject;
			m_backButton = MainMenu.Instance.m_sharedBackButton;
		}
		if (backButton)
		{
			UIButtonMessage btnComponent = backButton.GetComponent<UIButtonMessage>();
			// The result is used unchecked, so the back button object must carry a
			// UIButtonMessage.
			btnComponent.target = this.gameObject;
		}
		
		PushState(ScreenState.HOME);
		
		if (MainMenu.Instance != null && MainMenu.Instance.inventory != null)
		{
			MainMenu.Instance.inventory.SetDirty();
		}
		
		if (MenuBackground3D.Instance != null)
		{
			MenuBackground3D.Instance.ShowDefaultBackGround(false);
		}
	}


	/// <summary>
	/// Clears the whole panel stack.
	/// </summary>
	protected override void Reset()
	{
		ClearStack();
	}
	
	
	/// <summary>
	/// Skips base.Home when the screen is already on HOME.
	/// </summary>
	public override void Home()
	{
		if (currState == ScreenState.HOME)
		{
			return;
		}
		
		base.Home();
	}


	/// <summary>
	/// Checks the range first; SELL is 5, for example, so it needs menuPanels.Length of at least 6.
	/// The panel is pushed before currState changes, and only a HOME push refreshes the red
	/// counters.
	/// </summary>
	void PushState(ScreenState nextState)
	{
		int s = (int)nextState;

		if (s < 0 || s >= menuPanels.Length)
		{
			return;
		}
		
		PushPanel(menuPanels[s]);
		currState = nextState;
        if (nextState == ScreenState.HOME)
        {
             UpdateRedIconNum();
        }
    }

	/// <summary>
	/// The state is rebuilt from the index of the panel now on top, which relies on panel order
	/// matching ScreenState.
	/// </summary>
	void PopState()
	{
		PopPanel(true);

		int menu = GetCurrentPanelIndex();
		ScreenState state = (ScreenState)menu;
		currState = state;
	}


	/// <summary>
	/// The back button goes to OnBack. For any other button, m_selectedState starts at currState,
	/// so an id that no case matches leads to no push.
	/// </summary>
	void OnButtonClick(GameObject source)
	{
        if (source == backButton)
		{
            OnBack();

            // add SFX
            SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_cancel");
        } 
		else 
		{
			UIButtonMessage btnComponent = source.GetComponent<UIButtonMessage>();

            m_selectedState = currState;
			Menu buttonMenu = (Menu)btnComponent.id;
			switch (buttonMenu)
			{
                // COLLECTION returns early, so it neither changes state nor pushes a panel.
                case Menu.COLLECTION:
                    // add SFX
                    SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_secondary_ui_tap");
                    MainMenu.Instance.ShowArmorCollections();
					return;

		        case Menu.CHARACTER:
					m_selectedState = ScreenState.CHARACTER;
					
					// Clears the character info panel's data before it is pushed.
					CharacterInfoPanel panel = menuPanels[(int)ScreenState.CHARACTER] as CharacterInfoPanel;
					if (null != panel)
					{
						panel.SetData(null);
					}
					//show and push immediately
                    break;

		        case Menu.BAG:
                    m_selectedState = ScreenState.BAG;
		            break;

		        case Menu.FUSION:
                    m_selectedState = ScreenState.FUSION;
		            break;

	            case Menu.EVOLVE:
                    m_selectedState = ScreenState.EVOLVE;
		            break;
                case Menu.SELL:
                    m_selectedState = ScreenState.SELL;
                    break;
            }


			//after characterinfo shows up, don't kill it so show immediately to avoid second loading
			if (m_selectedState != currState)
			{
				// A click on the current state's button does nothing. Otherwise the choice is
				// broadcast before the panel is pushed.
				Messenger<CharacterMenuScreen.Menu>.Invoke("character_menu_selected", buttonMenu);

				PushSelectedPanel();

                // add SFX
                SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_secondary_ui_tap");
			}
		}
	}
	
	
	/// <summary>
	/// The loading popup is hidden before the push so it does not appear over the new panel.
	/// </summary>
	void PushSelectedPanel()
	{
		//prevent the loading popup to pop up after showing the next panel
		UIPopupController.Instance.HideLoadingPopup(true);

		PushState(m_selectedState);
	}


	/// <summary>
	/// Sets up MainMenu's shared inventory panel before showing it. The parent panel becomes the
	/// event target, and comparing it by reference with menuPanels picks the panelType; a parent
	/// that matches none keeps the previous panelType.
	/// </summary>
	public void ShowInventory(bool show, bool multipleSelection, 
		bool isFusionBase = false, NBUIMenuPanel parent = null, bool allowFilter = false, Equipment.Part filter = Equipment.Part.Weapon)
	{
		if (show)
		{
			InventoryPanel inventoryPanel = MainMenu.Instance.inventory;
			inventoryPanel.allowMultipleSelection = multipleSelection;
			inventoryPanel.eventTarget = parent;
			// The default limit is set first so that only SELL replaces it with the sell limit.
			inventoryPanel.SetDefaultSelectLimit();

			if (parent == menuPanels[(int)ScreenState.BAG])
			{
				inventoryPanel.panelType = InventoryPanel.PanelType.INVENTORY;
			}
			else if (parent == menuPanels[(int)ScreenState.CHARACTER])
			{
				inventoryPanel.panelType = InventoryPanel.PanelType.EQUIP;
			}
			else if (parent == menuPanels[(int)ScreenState.FUSION])
			{
				if (isFusionBase)
				{
					inventoryPanel.panelType = InventoryPanel.PanelType.FUSION_BASEITEM;
				}
				else
				{
					inventoryPanel.panelType = InventoryPanel.PanelType.FUSION;
				}
			}
			else if (parent == menuPanels[(int)ScreenState.EVOLVE])
			{
				inventoryPanel.panelType = InventoryPanel.PanelType.EVOLVE;
			}
            else if (parent == menuPanels[(int)ScreenState.SELL])
            {
                inventoryPanel.panelType = InventoryPanel.PanelType.SELL;
                inventoryPanel.SetSellSelectLimit();
            }

			// With allowFilter false the filter is Equipment.Part.Max; with true and Part.Weapon
			// it is Weapon.
			inventoryPanel.filter = allowFilter ? filter : Equipment.Part.Max;

			MainMenu.Instance.ShowInventory(true);
		}
		else
		{
			MainMenu.Instance.ShowInventory(false);
		}
	}


	/// <summary>
	/// If the screen was entered from the home page, back goes to the home page; otherwise it pops
	/// one panel. The flag is cleared either way.
	/// </summary>
	void OnBack()
	{
		if (MainMenu.Instance.m_parentSceneIsHomepage)
		{
			MainMenu.Instance.ShowHomePage();
			MainMenu.Instance.m_parentSceneIsHomepage = false;
		}
		else
		{
			PopState();
			MainMenu.Instance.m_parentSceneIsHomepage = false;
		}
	}


	/// <summary>
	/// OPEN_INVENTORY uses the top panel as the parent. CLOSE_INVENTORY pops, hides the inventory
	/// and updates the new-item counter. EQUIP_ITEM refreshes the list, reselects the equipped item
	/// and resets the shared character model.
	/// </summary>
	void OnBagEvent(BagEvent evt)
	{
		if (evt.type == BagEventType.OPEN_INVENTORY)
		{
			NBUIMenuPanel currentPanelParent = currentPanel;
			ShowInventory(true, false, false, currentPanelParent, false, Equipment.Part.Weapon);
		}
		else if (evt.type == BagEventType.CLOSE_INVENTORY)
		{
			// The pop comes before the inventory is hidden, so the state and chrome revert first.
			PopState();
			ShowInventory(false, false, false, null, false, Equipment.Part.Weapon);
			//update new icon number
			if (MainMenu.Instance != null)
			{
                if (null != SingletonComponent<InventoryManager>.Instance)
                {
                    MainMenu.Instance.UpdateHintCounter(m_NewItemCounter, SingletonComponent<InventoryManager>.Instance.GetNumOfNewItems().ToString());
                }
                else
                {
                    // With no InventoryManager, the counter's parent object is hidden instead of
                    // showing a stale number.
                    m_NewItemCounter.cachedTransform.parent.gameObject.SetActiveRecursively(false);
                    Dbg.LogError("InventoryManager.Instance is null, unable to update the number, disable the m_NewItemCounter", Dbg.NBLogType.COMMON_ERROR);
                }
			}
			else
			{
				Dbg.LogError("MainMenu.Instance  is null, do nothing", Dbg.NBLogType.COMMON_ERROR);
			}
		}
		else if (evt.type == BagEventType.EQUIP_ITEM)
		{
			InventoryPanel inventoryPanel = MainMenu.Instance.inventory;
			inventoryPanel.Refresh();
			if (evt.item != null)
			{
				// Reselects the equipped item after Refresh rebuilds the list.
				inventoryPanel.SelectItem(evt.item);
			}
			
			// if inventory is full, need to update the whole list
			inventoryPanel.MarkExcessCells();
			
			if (MainMenu.Instance != null && MainMenu.Instance.m_sharedCharacterInfoPanel != null)
			{
				MainMenu.Instance.m_sharedCharacterInfoPanel.ResetCharacterModel();
			}
		}
	}


	/// <summary>
	/// The sell flow opens the inventory with multiple selection and closes it the same way as the
	/// bag flow; warning and confirm need no action here.
	/// </summary>
	void OnSellEvent(SellEvent evt)
	{
		switch (evt.type)
		{
			case SellEventType.OPEN_INVENTORY:
                {
                    // Multiple selection on; with the sell panel as parent, ShowInventory also
                    // applies the sell selection limit.
                    ShowInventory(true, true, false, currentPanel, false, Equipment.Part.Weapon);
                    InventoryPanel ip = MainMenu.Instance.inventory;
                    if (null != ip)
                    {
                        ip.RefreshCheckbox();
                    }
                }
				break;

			case SellEventType.CLOSE_INVENTORY:
                PopState();
                ShowInventory(false, false, false, null, false, Equipment.Part.Weapon);
				//update new icon number
				if (MainMenu.Instance != null)
				{
					if (null != SingletonComponent<InventoryManager>.Instance)
					{
						MainMenu.Instance.UpdateHintCounter(m_NewItemCounter, SingletonComponent<InventoryManager>.Instance.GetNumOfNewItems().ToString());
					}
					else
					{
						m_NewItemCounter.cachedTransform.parent.gameObject.SetActiveRecursively(false);
						Dbg.LogError("InventoryManager.Instance is null, unable to update the number, disable the m_NewItemCounter",Dbg.NBLogType.COMMON_ERROR);
					}
				}
				else
				{
					Dbg.LogError("MainMenu.Instance  is null, do nothing", Dbg.NBLogType.COMMON_ERROR);
				}
                break;
            case SellEventType.SELL_ITEMS_WARNING:
                break;
            case SellEventType.SELL_ITEMS_CONFIRM:
                break;
		}
	}


	/// <summary>
	/// SELECT_BASE opens a single-select list typed FUSION_BASEITEM and preselects the current
	/// base, or passes an empty list when there is none. SELECT_ITEMS opens a multi-select list,
	/// disables the base cell so it cannot be a material, and preselects the existing materials.
	/// </summary>
	void OnFusionEvent(FusionEvent evt)
	{
		switch (evt.eventType)
		{
		case FusionEventType.SELECT_BASE:
			ShowInventory(true, false, true, currentPanel, false, Equipment.Part.Weapon);
			InventoryPanel inventory = MainMenu.Instance.inventory;
			List<InventoryCell> baseCellList = new List<InventoryCell>();
			if (evt.baseCell != null)
			{
				baseCellList.Add(evt.baseCell);				
			}
			inventory.SetSelectedItems(baseCellList);
			break;
			
		case FusionEventType.SELECT_ITEMS:
			ShowInventory(true, true, false, currentPanel, false, Equipment.Part.Weapon);
			InventoryPanel p = MainMenu.Instance.inventory;
			
			List<InventoryCell> disabledItems = new List<InventoryCell>();
			if (evt.baseCell != null)
			{
				disabledItems.Add(evt.baseCell);
			}
			
			p.SetDisabledItems(disabledItems);
			
			p.SetSelectedItems(evt.materialCells);
			p.RefreshCheckbox();
			break;
			
		case FusionEventType.START_FUSION:
			break;
			
		case FusionEventType.RESULT:
			break;
		}
	}
	
	
	/// <summary>
	/// Opens a single-select list with isFusionBase false, so the evolve panel as parent gives type
	/// EVOLVE, and preselects the base cell when there is one.
	/// </summary>
	void OnEvolveEvent(EvolveEvent evt)
	{
		switch (evt.type)
		{
			case EvolveEventType.SELECT_BASE:
				ShowInventory(true, false, false, currentPanel, false, Equipment.Part.Weapon);
				InventoryPanel inventory = MainMenu.Instance.inventory;
				List<InventoryCell> baseCellList = new List<InventoryCell>();
				if (evt.baseCell != null)
				{
					baseCellList.Add(evt.baseCell);				
				}
				inventory.SetSelectedItems(baseCellList);
				break;
				
			case EvolveEventType.START_EVOLVE:
				break;
			case EvolveEventType.RESULT:
				break;
		}
	}
	
	/// <summary>
	/// Sell selections are ignored here and left to OnSellEvent. Every other selection closes the
	/// inventory, and a cancel also refreshes the new-item counter.
	/// </summary>
	void OnItemSelectEvent(ItemSelectEvent evt) 
	{
		if (evt.eventType == ItemSelectEventType.ITEM_SELL || evt.eventType == ItemSelectEventType.ITEM_SELL_NO_POPUP)
		{
			//do nothing and wait for onsellevent
			return;
		}


		if (evt.eventType == ItemSelectEventType.ITEM_CANCEL)
		{
            //  fix the red notation
            MainMenu mainMenu = MainMenu.Instance;
            InventoryManager inventoryMgr = SingletonComponent<InventoryManager>.Instance;
            if ((UnityEngine.Object)null != mainMenu)
            {
                if ((UnityEngine.Object)null != inventoryMgr)
                {
                    // While the inventory is still shown, the counter is left unchanged.
                    if (MainMenu.Instance.inventory.show)
                    {
                    }
                    else
                    {
                        mainMenu.UpdateHintCounter(m_NewItemCounter, inventoryMgr.GetNumOfNewItems().ToString());
                    }

                }
                else if ((null != m_NewItemCounter) &&
                        (null != m_NewItemCounter.cachedTransform))
                {
                    m_NewItemCounter.cachedTransform.parent.gameObject.SetActiveRecursively(false);
                }
            }
        }

        ShowInventory(false, false, false, null, false, Equipment.Part.Weapon);
	}

    /// <summary>
    /// Opens the inventory filtered to the tapped equipment part.
    /// </summary>
    void OnEquipmentCellEvent(EquipmentCellEvent evt)
    {
        ShowInventory(true, false, false, currentPanel, true, evt.partType);
    }


	/// <summary>
	/// Each object is toggled only when it is assigned.
	/// </summary>
	public void EnableBackground(bool enable)
	{
		if (m_particleEffects)
		{
			m_particleEffects.SetActiveRecursively(enable);
		}
		if (m_localBackground)
		{
			m_localBackground.SetActiveRecursively(enable);
		}
	}
	
	/// <summary>
	/// Refreshes MainMenu's own counter first, then sets this screen's counter text from
	/// InventoryManager's new-item count, hiding it when there is no manager.
	/// </summary>
	public override void UpdateRedIconNum()
	{
		//rednote fix
		if(MainMenu.Instance != null)
		{
            MainMenu.Instance.UpdateNewItemCounter();

			if(null != SingletonComponent<InventoryManager>.Instance)
			{
				MainMenu.Instance.UpdateHintCounter(m_NewItemCounter, SingletonComponent<InventoryManager>.Instance.GetNumOfNewItems().ToString());
			}
			else
			{
				m_NewItemCounter.cachedTransform.parent.gameObject.SetActiveRecursively(false);
				Dbg.LogError("InventoryManager.Instance is null, unable to update the number, disable the m_NewItemCounter",Dbg.NBLogType.COMMON_ERROR);
			}
		}
		else
		{
			Dbg.LogError("MainMenu.Instance is null, do nothing", Dbg.NBLogType.COMMON_ERROR);
		}
	}


    /// <summary>
    /// Hides the fourth button (index 3) of the HOME panel when that panel is a StandardMenuPanel,
    /// so its buttons array needs at least four entries.
    /// </summary>
    public override void StandardPanelOnEnablePostProcess()
    {
        if ((null != menuPanels[(int)ScreenState.HOME]) &&
            (menuPanels[(int)ScreenState.HOME] is StandardMenuPanel))
        {
            StandardMenuPanel panel = 
                menuPanels[(int)ScreenState.HOME] as StandardMenuPanel;
            if ((null != panel.buttons[3]))
            {
                panel.buttons[3].SetActiveRecursively(false);
            }
        }
    }

	void StartFlyInAnimation()
	{
	}
	
	void OnEndFlyInAnimation()
	{
	}


	void StartFlyOutAnimation()
	{
	}
	
	void OnEndFlyOutAnimation()
	{
	}
}
