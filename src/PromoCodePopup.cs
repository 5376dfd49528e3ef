/*
 * Lists the enabled promo codes from DailyManager in a grid and sends a claimed code to the server
 * through Services. Each grid cell calls OnClaimPromoCode with a code and an id. An empty code
 * shows an error at once; any other code shows a loading popup that stays up until the success or
 * fail callback runs. On success the returned item goes into local inventory and a claim popup is
 * shown, while closing an error popup reopens this popup through MainMenu.
 */
using UnityEngine;
using Models;

public class PromoCodePopup : MonoBehaviour
{
    [SerializeField] private UIButton m_closeButton;
    [SerializeField] private PromoCodeGrid m_grid;
    private UIPopupController m_popupController;

    private void OnEnable()
    {
        // Unity runs Awake before the first OnEnable, so m_popupController is already cached here.
        // The keyboard is turned on each time the popup is shown, and OnDisable turns it back off.
        Init();
    }

    private void OnDisable()
    {
        Reset();
    }

    private void Init()
    {
        if (null != m_popupController)
        {
            m_popupController.EnableKeyboard(true);
        }
    }

    private void Reset()
    {
        if (null != m_popupController)
        {
            m_popupController.EnableKeyboard(false);
        }
    }

    private void Awake()
    {
        // Cached once. If no controller instance exists, the popup still runs but skips every
        // keyboard, loading and message call.
        m_popupController = UIPopupController.Instance;
    }

    private void Start()
    {
        DailyManager dailyManager = SingletonComponent<DailyManager>.Instance;
        // A missing grid, manager or list leaves the grid empty.
        if (null != m_grid && null != dailyManager && null != dailyManager.m_promoCodeDatas)
        {
            int count = dailyManager.m_promoCodeDatas.Count;
            for (int i = 0; i < count; ++i)
            {
                PromoCodeData pcData = dailyManager.m_promoCodeDatas[i];

                // Null entries and entries that fail IsPromoEnable are skipped, so the grid can
                // hold fewer cells than the list. Only the entries that are shown have their isNew
                // flag cleared.
                if (null != pcData && pcData.IsPromoEnable())
                {
                    // Each shown entry gets its data item and then its cell, both in list order,
                    // and the cell size arguments are zero.
                    m_grid.AddData(pcData);

                    PromoCodeCell pcCell = m_grid.AddCell(0f, 0f);

                    if (null != pcCell)
                    {
                        // The cell's send action now reports the entered code and the promo id
                        // back to this popup.
                        pcCell.m_sendCallback = OnClaimPromoCode;
                    }

                    // make is as not new
                    pcData.isNew = false;
                }
            }
        }
    }

    private void OnClaimPromoCode(string p_code, string p_id)
    {
        // Only an exact empty string takes the error path, and a null code falls through to the
        // send branch. The window is dismissed with OnYes first, and closing the error reopens it.
        if (p_code == string.Empty)
        {
            if (null != m_popupController)
            {
                m_popupController.SendMessage("OnYes", SendMessageOptions.DontRequireReceiver);
                // show error message
                m_popupController.ShowOKPopupMSG("common_error", "promo_claim_empty_code",
                    new PopupCallback(OnFailPopupClosed), null);
            }
        }
        else
        {
            // send code to web
            Services services = SingletonComponent<Services>.Instance;
            if (null != services)
            {
                if (null != m_popupController)
                {
                    // Only OnClaimPromoCodeSuccess or OnClaimPromoCodeFail hides this loading
                    // popup. If Services is missing, nothing is sent and no loading popup appears.
                    m_popupController.ShowLoadingPopupNetWait(true);
                }

                // The player's ValladorId and DeviceId are sent along with the promo id from the
                // cell and the entered code.
                services.SendPromoCode(services.ValladorId, services.DeviceId, p_id, p_code,
                    OnClaimPromoCodeSuccess, OnClaimPromoCodeFail);
            }
        }
    }

    private void OnButtonClick(GameObject p_sender)
    {
        // Only a click from the close button's own GameObject closes the window, and other senders
        // are ignored.
        if (null != m_closeButton && p_sender == m_closeButton.gameObject)
        {
            CloseWindow();
        }
    }

    private void CloseWindow()
    {
        // hide popup
        if (null != m_popupController)
        {
            // DontRequireReceiver stops Unity from logging an error when no component on the
            // controller handles OnClose.
            m_popupController.SendMessage("OnClose", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Only the single item in the reward is added; a null reward hides the loading popup and
    /// returns.
    /// </summary>
    private void OnClaimPromoCodeSuccess(Services.ServiceHandle p_handle)
    {
        // response from web server
        CommonRewards claim = (CommonRewards)p_handle.returnValue;

        // With no reward, only the loading popup is hidden. The window stays open and no error is
        // shown.
        if (null == claim)
        {
            if (null != m_popupController)
            {
                m_popupController.HideLoadingPopup();
            }
            return;
        }

        // only handle one item now
        ServerInventoryItem itemData = claim.item;

        InventoryManager inventoryMgr = SingletonComponent<InventoryManager>.Instance;

        if (null != inventoryMgr)
        {
            // upsert local data
            ItemDetails item = inventoryMgr.AddItemFromServer(itemData, true);

            // AddItemFromServer returns ItemManager.s_NULL_DATA when the item could not be added,
            // which selects the error branch.
            if (item != ItemManager.s_NULL_DATA)
            {
                // increase inventory used size
                PlayerDataManager pdMgr = SingletonComponent<PlayerDataManager>.Instance;

                if (null != pdMgr)
                {
                    // The used-size counter goes up by exactly one, matching the single item
                    // handled.
                    ++pdMgr.GetPlayerData().m_userData.inventoryUsedSize;
                }

                // set inventory dirty
                MainMenu.Instance.inventory.SetDirty();

                // show item popup
                if (null != m_popupController)
                {
                    m_popupController.HideLoadingPopup();
                    // hide self window
                    m_popupController.SendMessage("OnYes", SendMessageOptions.DontRequireReceiver);

                    // Closing the claim popup runs OnSuccessPopupClosed, which hands over to
                    // MainMenu.CheckExcessItem instead of reopening this window.
                    m_popupController.ShowPromoClaimPopup(item, null, null, OnSuccessPopupClosed);
                }
            }
            else
            {
                // failed to add one
                if (null != m_popupController)
                {
                    m_popupController.HideLoadingPopup();
                    // hide self window
                    m_popupController.SendMessage("OnYes", SendMessageOptions.DontRequireReceiver);
                    // show error message
                    string strErr = SingletonComponent<NBLocalization>.Instance.Get("promo_claim_add_item_failed");
                    // Unlike the empty-code error, this message key is localized here before it is
                    // passed on. Closing the message reopens the promo code popup.
                    m_popupController.ShowOKPopupMSG("common_error", strErr, new PopupCallback(OnFailPopupClosed), null);
                }
            }
        }
        else if (null != m_popupController)
        {
            // Without an InventoryManager, the only visible effect is that the loading popup goes
            // away, and the window stays open.
            m_popupController.HideLoadingPopup();
        }
    }

    private void OnClaimPromoCodeFail(Services.ServiceHandle p_handle, string p_errorMessage)
    {
        if (null != m_popupController)
        {
            // The window is dismissed before any error popup is shown, and each error popup
            // reopens it on close.
            m_popupController.SendMessage("OnYes", SendMessageOptions.DontRequireReceiver);

            // A missing handle gives a generic server error and a no-internet handle gives the
            // offline message. Any other failure shows the invalid-code message with the server's
            // return code.
            if (null == p_handle)
            {
                m_popupController.ShowServerGenericError(OnFailPopupClosed);
            }
            // no internet check
            else if (p_handle.IsNoInternet())
            {
                m_popupController.ShowNoNetMessage(OnFailPopupClosed);
            }
            else
            {
                int resultCode = (null == p_handle) ? 0 : p_handle.nReturnCode;
                m_popupController.ShowServerError("promo_claim_invalid_code", OnFailPopupClosed, resultCode);
            }

            m_popupController.HideLoadingPopup(); 
        }
    }

    /// <summary>
    /// callback for error popup
    /// </summary>
    private void OnFailPopupClosed()
    {
        MainMenu mainMenu = MainMenu.Instance;

        if (null != mainMenu)
        {
            // Reopens the promo code popup so another code can be tried after an error is
            // dismissed.
            mainMenu.ShowPromoCodePopup();
        }
    }

    private void OnSuccessPopupClosed()
    {
        MainMenu mainMenu = MainMenu.Instance;

        if (null != mainMenu)
        {
            // show promo List
            mainMenu.CheckExcessItem(null, null);
        }
    }
}
