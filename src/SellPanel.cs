using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Opens the inventory for selling by messaging eventTarget, holds the chosen cells while the
/// confirm popup is up, and asks InventoryManager to sell them.
/// </summary>
public class SellPanel : NBUIMenuPanel
{
    #region EVENT HANDLERS

    public Component eventTarget;     

    #endregion
    /* Private members */
    bool _init = false;
    public InventoryPanel m_inventory;
    public CharacterInfoPanel m_characterInfoPanel;
    bool _first = true; // this panel will get _first enable event very early during game start-up. we want to ignore it.

    /* List of items to be processed when the Sell popup is answered */
    List< InventoryCell > _items = new List< InventoryCell >();

    public SellPanel()
    {
    }

    void OnEnable()
    {
        // The first enable comes before Start, and Start already calls Init, so only later enables
        // reopen the inventory.
        if ( _first )
        {
            _first = false;
        }
        else
        {
            Init();
        }
    }

    void OnDisable()
    {

    }

    /* Ignore OnEnable, because it will be triggered by Awake so we can't
     * control when Init is called */
    void Awake()
    {
        m_inventory = MainMenu.Instance.inventory;
    }

    void Start()
    {
        Init();
    }

    /// <summary>
    /// Clears the _init flag so the next Init call reopens the inventory; the cells themselves are
    /// left alone.
    /// </summary>
    public override void Reset()
    {
        // Only clear out our reference to the cells.
        _items.Clear();

        // Marks as initialized
        _init = false;
    }

    void Init()
    {
        // Guards against OnEnable and Start both opening the inventory in the same activation.
        if ( _init )
        {
            return;
        }

        // Input is turned off here and is never turned back on in this class; whatever handles
        // OPEN_INVENTORY has to restore it.
        UIPopupController.SetAllInputsEnabled(false);
        StartCoroutine(DoOpenInventory(0.0f));

        _init = true;
    }

    IEnumerator DoOpenInventory(float delay)
    {
        SellEvent evt = new SellEvent();
        evt.type = SellEventType.OPEN_INVENTORY;
        eventTarget.SendMessage("OnSellEvent", evt, SendMessageOptions.DontRequireReceiver);
        yield return null;
    }

    void Update()
    {
    }

    void OnItemSelectEvent( ItemSelectEvent evt )
    {
        // If close, close panel
        if (evt.eventType == ItemSelectEventType.ITEM_CANCEL)
        {
            // Reset runs before CLOSE_INVENTORY is sent, so a handler that reopens the panel at
            // once still gets a fresh Init.
            Reset();
            SellEvent sellEvt = new SellEvent();
            sellEvt.type = SellEventType.CLOSE_INVENTORY;
            eventTarget.SendMessage("OnSellEvent", sellEvt, SendMessageOptions.DontRequireReceiver);
            return;
        }

        // If select, go to confirm sell popup
        else if (evt.eventType == ItemSelectEventType.ITEM_SELL )
        {
            _items.Clear();
            _items.AddRange( evt.selectedItems );
            
            string msgHeader = SingletonComponent<NBLocalization>.Instance.Get("inventory_sell_header");
            string msgBody = SingletonComponent<NBLocalization>.Instance.Get("inventory_sell_desc");
            // The body text has a {0} placeholder for the number of selected items, for example
            // "Sell 3 items?".
            msgBody = string.Format(msgBody, _items.Count);
            UIPopupController.Instance.ShowMediumPopupMSG(msgHeader, msgBody, OnPopupYes, OnPopupNo, OnPopupClose);
            return;
        }
        else if ( evt.eventType == ItemSelectEventType.ITEM_SELL_NO_POPUP )
        {
            _items.Clear();
            _items.AddRange( evt.selectedItems );
            
            // Same path as a confirmed popup, so the empty-list check in OnPopupYes applies here
            // as well.
            OnPopupYes();
            return;
        }
    }

    /* Handles the Yes button of the confirm Sell popup */
    void OnPopupYes()
    {      
        Dbg.LogWarn( "SELLING = " + _items.Count + " items.", Dbg.NBLogType.COMMON_WARNING );

        // An empty selection sends nothing to the server and shows no loading popup.
        if ( _items.Count <= 0 )
        {
            // nothing to sell...
            return;
        }

        // Send Sell message to server
        SingletonComponent<InventoryManager>.Instance.SellItems( _items,
                              new InventoryManager.SellCallback( OnSellCallback ) );  

        // The loading popup stays up until OnSellCallback hides it, on success and on failure
        // alike.
        UIPopupController.Instance.ShowLoadingPopup( string.Empty, string.Empty, true );
    }

    /// <summary>
    /// _num is the count that was sold and _invalidItems the count the server refused; both feed
    /// the format strings.
    /// </summary>
    void OnSellCallback( bool _success, int _num, int _invalidItems, Services.ServiceHandle _handle, bool _regenerateCharacter )
    {
        UIPopupController.Instance.HideLoadingPopup(true);

        if ( _success )
        {
            string localizedKey = "equipment_sellsuccess_prompt";
            string msg = localizedKey;
            NBLocalization localization = SingletonComponent<NBLocalization>.Instance;
            if (null != localization)
            {
                // Without a localization instance the raw key is shown rather than a formatted
                // message.
                msg = string.Format(localization.Get(localizedKey), _num);
            }

            // Invalid item count is 0 , then show ok popup , no need to process too long
            if (0 == _invalidItems)
            {              
                UIPopupController.Instance.ShowOKPopupMSG("equipment_sellsuccess_prompt_header", msg, OnSoldPopupClose, null);
            }
            else
            {
                localizedKey = "equipment_sell_invaliditems_prompt";
                string invalidMsg = localizedKey;
                if (null != localization)
                {
                    invalidMsg = string.Format(localization.Get(localizedKey), _invalidItems);
                }

                UIPopupController.Instance.ShowOKPopupMSG("equipment_sellsuccess_prompt_header", msg + "\n" + invalidMsg, OnSoldPopupClose, null);
            }

            // Cells are removed only after a successful sale; on failure the inventory and the
            // selection stay unchanged.
            m_inventory.RemoveCells( _items );

            if ( _regenerateCharacter )
            {
                Dbg.Log (  "Sell an equipped item, need to regenerate character model" , Dbg.NBLogType.COMMON_LOG );
                if (MainMenu.Instance != null && MainMenu.Instance.m_sharedCharacterInfoPanel != null)
                {
                    MainMenu.Instance.m_sharedCharacterInfoPanel.ResetCharacterModel();
                }
            }
            else
            {
                Dbg.Log (  "No equipped item sold, no need to regenerate character model" , Dbg.NBLogType.COMMON_LOG );
            }

            // Cleared after RemoveCells has used the list, so the cells are gone before the
            // reference is dropped.
            _items.Clear();

            // Clear sell list after successful selling
            m_inventory.ClearSelectedItems();
        }
        else
        {
            // A null handle counts as no network, which also keeps the nReturnCode read below from
            // running on null.
            if ( _handle == null || _handle.IsNoInternet() )
            {
                UIPopupController.Instance.ShowNoNetMessage(OnSoldPopupClose);    
            }    
            else
            {
                ServiceResponseCodes code = ( ServiceResponseCodes )_handle.nReturnCode;

                // Show Popup: Generic Error
                UIPopupController.Instance.ShowOKPopupMSG( "common_error", 
                                              "[Error:" + _handle.nReturnCode.ToString() + "]" + SingletonComponent<NBLocalization>.Instance.Get("sell_bag_item_fail_desc"),
                                                          OnSoldPopupClose, null );
            }
        }
    }

    /* Clears the selected item list when the No button is clicked. */
    void OnPopupNo()
    {
        _items.Clear();
    }

    void OnPopupClose()
    {
    }

    void OnSoldPopupClose()
    {
    }
}
