/*
 * Runs the dragon-point exchange screen. On enable it shows the inventory overlay, broadcasts the
 * current points and requests the shop from Services; on success it fills the grid with valid
 * entries and routes each cell's clicks here. Clicking a cell asks for confirmation, then sends an
 * exchange request with a random request id. A successful exchange grants the pet or item, applies
 * the returned currencies and broadcasts the new balance to all cells. Timeouts and lost
 * connections retry with the same id, and disabling the panel hides the overlay and destroys the
 * panel's GameObject.
 */
using UnityEngine;

public class DragonPointsExchangePanel : NBUIMenuPanel
{
    public DragonPointsExchangeGrid m_grid;
    public UIButton m_closeButton;
    public UIButton m_huntButton;
    public UILabel m_currentPointsLabel;

    /// <summary>
    /// Cell whose exchange button was last clicked; OnExchangeYes, RetryExchange and the pet claim
    /// popup read it.
    /// </summary>
    private DragonPointsExchangeCell m_selectedCell;
    [SerializeField] private NBUILocalize m_expiryDateLabel;
    private MainMenu m_main;

    /// <summary>
    /// Expiry taken from the shop data, compared with TimeUtil.GetUnixEpochTime() and read as
    /// seconds; 0 means none is known, and SetTime then does nothing.
    /// </summary>
    private long m_expiryDate;
    /// <summary>
    /// Random id drawn once per confirmed exchange and sent again unchanged by RetryExchange.
    /// </summary>
    private uint m_requestId;

    private void OnEnable()
    {
        Init();
    }

    private void OnDisable()
    {
        Reset();
        // The panel destroys itself when disabled, so every opening starts from a fresh instance
        // with a new data request.
        Destroy(gameObject);
    }

    private void Init()
    {
        if (null != m_main)
        {
            m_main.ShowInventoryOverlay(true);
        }

        // No cells exist yet at this point; the balance is broadcast again after the grid is built
        // in OnGetDataSuccess.
        UpdateCurrentDragonPoints();

        // The loading popup is hidden by whichever of the two callbacks runs.
        UIPopupController.Instance.ShowLoadingPopupNetWait(true);
        Services l_services = SingletonComponent<Services>.Instance;
        l_services.GetDragonShop(l_services.ValladorId, l_services.DeviceId,
            new Services.ServiceHandle.ServiceCompleteCallback(OnGetDataSuccess),
            new Services.ServiceHandle.ServiceErrorCallback(OnGetDataFail));
    }

    public override void PreHidePanel()
    {
        // hook
    }

    private void UpdateCurrentDragonPoints()
    {
        PlayerDataManager l_playerDataManager = SingletonComponent<PlayerDataManager>.Instance;
        if (null != l_playerDataManager && null != m_currentPointsLabel)
        {
            PlayerData l_playerData = l_playerDataManager.GetPlayerData();
            if (null != l_playerData && null != l_playerData.details && null != l_playerData.details.currencies)
            {
                int l_dragonPoints = l_playerData.details.currencies.dragonPoints;
                m_currentPointsLabel.text = l_dragonPoints + string.Empty;
                Messenger<int>.Invoke("exchange_update_points", l_dragonPoints);
            }
        }
    }

    private void SetTime()
    {
        if (0 == m_expiryDate)
        {
            return;
        }

        if (null != m_expiryDateLabel)
        {
            string l_lblBaseKey = SingletonComponent<NBLocalization>.Instance.Get("dragon_point_expiry_date");
            // Example: 100000 seconds left gives 1 day, 3 hours and 46 minutes, and the 40
            // leftover seconds are dropped.
            long l_timer = m_expiryDate - TimeUtil.GetUnixEpochTime();
            if (l_timer < 0)
            {
                return;
            }
            System.TimeSpan l_timeSpan = new System.TimeSpan(0, 0, (int)l_timer);

            if (l_timeSpan.Days < 0 || l_timeSpan.Hours < 0 || l_timeSpan.Minutes < 0)
            {
                return;
            }

            string l_day = SingletonComponent<NBLocalization>.Instance.Get("leaderboard_timer_day");
            string l_hour = SingletonComponent<NBLocalization>.Instance.Get("leaderboard_timer_hour");
            string l_min = SingletonComponent<NBLocalization>.Instance.Get("leaderboard_timer_minute");
            // The localized prefix is followed by days, hours and minutes, each with its localized
            // unit, and the result is written to the label's Key.
            m_expiryDateLabel.Key = string.Format(l_lblBaseKey + "{0}{1} {2}{3} {4}{5}", 
                l_timeSpan.Days, l_day, l_timeSpan.Hours, l_hour, l_timeSpan.Minutes, l_min);

            // With under one minute left, the locally held dragon points are set to 0; no server
            // call is made here.
            if (0 >= l_timeSpan.Days && 0 >= l_timeSpan.Hours && 0 >= l_timeSpan.Minutes)
            {
                if (null == SingletonComponent<PlayerDataManager>.Instance)
                {
                    return;
                }
                PlayerData l_playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
                if (null == l_playerData.details)
                {
                    return;
                }
                l_playerData.details.currencies.dragonPoints = 0;
                Dbg.Log("Dragon points expired!", Dbg.NBLogType.COMMON_LOG);
                return;
            }
        }
    }

    #region get dragon shop data
    private void OnGetDataSuccess(Services.ServiceHandle p_handle)
    {
        UIPopupController.Instance.HideLoadingPopup(true);
        if (null == p_handle)
        {
            return;
        }

        Models.DragonShop l_data = p_handle.returnValue as Models.DragonShop;
        if (null == l_data)
        {
            return;
        }
        // The expiry is stored before SetTime runs, because SetTime returns early while it is 0.
        m_expiryDate = l_data.ExpiryDate;
        SetTime();
        System.Collections.Generic.List<Models.ShopData> l_shopData = l_data.ShopData;
        if (null != m_grid && null != l_shopData)
        {
            // Old cells are removed before refilling, so a repeated response does not duplicate
            // entries.
            m_grid.Clear();
            int l_count = l_shopData.Count;
            for (int i = 0; i < l_count; ++i)
            {
                Models.ShopData l_item = l_shopData[i];
                // Invalid entries get neither data nor a cell, so the grid's data and its cells
                // stay in step.
                if (!l_item.IsValid)
                {
                    continue;
                }

                m_grid.AddData(l_item);
                DragonPointsExchangeCell l_cell = m_grid.AddCell();
                if (null != l_cell)
                {
                    // Each cell then forwards its clicks to this panel's OnButtonClick.
                    l_cell.SetExchangeButtonMessageTarget(this.gameObject);
                }
            }

            // l_count also counts skipped entries; the broadcast lets the new cells colour their
            // prices and grey their pet buttons against the current balance.
            if (0 < l_count)
            {
                UpdateCurrentDragonPoints();
            }
        }
    }

    private void OnGetDataFail(Services.ServiceHandle p_handle, string p_errorMessage)
    {
        UIPopupController.Instance.HideLoadingPopup(true);

        // A null handle gets a generic error, a lost connection the no-network message, and
        // anything else a server error with the returned code; in every case the panel is hidden,
        // with no retry.
        if (null == p_handle)
        {
            UIPopupController.Instance.ShowServerGenericError(new PopupCallback(OnFailPopupClosed));
        }
        else if (p_handle.IsNoInternet())
        {
            UIPopupController.Instance.ShowNoNetMessage(new PopupCallback(OnFailPopupClosed));
        }
        else
        {
            int l_errorCode = (null == p_handle) ? 0 : (int)p_handle.nReturnCode;
            UIPopupController.Instance.ShowServerError("dragonpoints_getdata_fail", new PopupCallback(OnFailPopupClosed), l_errorCode);
        }
        show = false;
    }
    #endregion

    private void Reset()
    {
        if (null != m_main)
        {
            m_main.ShowInventoryOverlay(false);
        }
    }

    private void Awake()
    {
        m_main = MainMenu.Instance;
    }

    private void OnClose()
    {
        SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_cancel", 0.5f);
        show = false;
    }

    private void OnButtonClick(GameObject p_sender)
    {
        // Senders are checked in order: close button, hunt button, then a shop cell (its exchange
        // button is reported as the cell), and finally an inventory cell.
        if (null != m_closeButton && m_closeButton.gameObject == p_sender)
        {
            OnClose();
        }
        else if (null != m_huntButton && m_huntButton.gameObject == p_sender)
        {
            // The hunt button hides this panel and opens the event page, unless the current
            // screen's panel is a FriendSelectPanel.
            show = false;
            MainMenu l_main = MainMenu.Instance;
            if (null != l_main && null != l_main.currScreen && !(l_main.currScreen.currentPanel is FriendSelectPanel))
            {
                SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_ok", 0.5f);
                l_main.ShowEventPage();
            }
        }
        else
        {
            m_selectedCell = p_sender.GetComponent<DragonPointsExchangeCell>();
            if (null != m_selectedCell)
            {
                SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_ok", 0.5f);
                if (null != UIPopupController.Instance)
                {
                    // The localized "shop_exchange" format receives the title, the price and the
                    // "[DP]" tag as arguments 0 to 2; only confirming calls OnExchangeYes.
                    string l_message = string.Format(SingletonComponent<NBLocalization>.Instance.Get("shop_exchange"), m_selectedCell.data.Title,
                        m_selectedCell.data.Price, "[DP]");
                    UIPopupController.Instance.ShowMediumPopupMSG("dragonpoints_exchange_panel_header", l_message,
                        new PopupCallback(OnExchangeYes), null, null);
                }
            }
            else // was clicking on the item
            {
                InventoryCell l_cell = p_sender.GetComponent<InventoryCell>();
                if (null != l_cell)
                {
                    SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_secondary_ui_tap", 0.5f);
                    ItemEnum.Skill l_skill = l_cell.data.skill.type;
                    // Items with a ghoul weapon or ghoul armour skill open their stats with the
                    // popup buttons turned off.
                    bool l_canUseButtons = ItemEnum.Skill.ARMOUR_GHOUL != l_skill && ItemEnum.Skill.WEAPON_GHOUL != l_skill;
                    UIPopupController.Instance.ShowItemStats(l_cell.data, null, true, l_canUseButtons);
                }
            }
        }
    }

    private void OnExchangeYes()
    {
        Services l_services = SingletonComponent<Services>.Instance;
        if (null != l_services && null != m_selectedCell)
        {
            UIPopupController.Instance.ShowLoadingPopupNetWait(true);
            // Random.value lies between 0 and 1, so the id spans 0 to uint.MaxValue.
            m_requestId = (uint)(Random.value * uint.MaxValue);
            l_services.ExchangeDragonPoints(l_services.ValladorId, l_services.DeviceId, m_selectedCell.data.ID, m_requestId.ToString(),
                new Services.ServiceHandle.ServiceCompleteCallback(OnExchangeSuccess),
                new Services.ServiceHandle.ServiceErrorCallback(OnExchangeFail));
        }
    }

    #region exchange until success
    private void OnExchangeSuccess(Services.ServiceHandle p_handle)
    {
        // Refreshes the expiry label, which may zero the local points if under a minute remains.
        SetTime();
        UIPopupController.Instance.HideLoadingPopup(true);
        if (null == p_handle)
        {
            return;
        }

        if (null != SingletonComponent<PlayerDataManager>.Instance)
        {
            Models.CommonRewards l_commonRewards = p_handle.returnValue as Models.CommonRewards;
            if (null != l_commonRewards)
            {
                if (null != l_commonRewards.pet)
                {
                    // GetExtraInfo fills in the pet by reference before it is added and shown; the
                    // claim popup reuses the selected cell's pet sprite.
                    Singleton<PetSetup>.Instance.GetExtraInfo(ref l_commonRewards.pet);
                    AddPet(l_commonRewards.pet);
                    UIPopupController.Instance.ShowPromoClaimPopup(null, l_commonRewards, m_selectedCell.GetCustomSprite());
                }
                else
                {
                    // Any reward without a pet is treated as an item.
                    AddItem(l_commonRewards.item);
                }
            }
            // Runs only when the return value is CommonRewards.
            if (null != l_commonRewards)
            {
                SingletonComponent<PlayerDataManager>.Instance.SetCurrency(l_commonRewards.currencies);
            }
        }

        // Broadcasting the new balance recolours every cell's price and re-checks the pet buttons.
        UpdateCurrentDragonPoints();

        MainMenu l_mainMenu = MainMenu.Instance;
        if (null != l_mainMenu)
        {
            // CheckExcessItem receives OnLockedInTown, which hides this panel if it is called.
            l_mainMenu.CheckExcessItem(new PopupCallback(OnLockedInTown));
        }
    }

    private void AddPet(Models.PetDetails p_pet)
    {
        if (null == SingletonComponent<PlayerDataManager>.Instance)
        {
            return;
        }

        PlayerData l_playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        if (null == l_playerData.details)
        {
            return;
        }

        // A pet that is already unlocked is left as it is; a new pet also becomes the active pet
        // when none is set.
        if (false == l_playerData.details.unlockedPets.ContainsKey(p_pet.m_petId))
        {
            l_playerData.details.unlockedPets.Add(p_pet.m_petId, p_pet);
            if (l_playerData.details.activePet == string.Empty)
            {
                l_playerData.details.activePet = p_pet.m_petId;
            }
        }
    }

    private void AddItem(Models.ServerInventoryItem p_item)
    {
        InventoryManager l_inventoryManager = SingletonComponent<InventoryManager>.Instance;
        if (null != l_inventoryManager)
        {
            Models.ServerInventoryItem l_serverInventoryItem = p_item;
            // The server item becomes ItemDetails through InventoryManager and is shown in the
            // claim popup; the used inventory size then grows by one and the inventory view is
            // marked dirty.
            ItemDetails l_itemDetails = l_inventoryManager.AddItemFromServer(l_serverInventoryItem, true);
            UIPopupController.Instance.ShowPromoClaimPopup(l_itemDetails);
        }
        if (null != SingletonComponent<PlayerDataManager>.Instance)
        {
            PlayerData l_playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
            l_playerData.m_userData.inventoryUsedSize++;
        }
        MainMenu.Instance.inventory.SetDirty();
    }

    private void OnLockedInTown()
    {
        show = false;
    }

    private void OnExchangeFail(Services.ServiceHandle p_handle, string p_errorMessage)
    {
        SetTime();
        UIPopupController.Instance.HideLoadingPopup(true);

        if (null == p_handle)
        {
            UIPopupController.Instance.ShowServerGenericError(new PopupCallback(OnFailPopupClosed));
        }
        else if (p_handle.result == Services.ConnectionResults.Timeout)
        {
            UIPopupController.Instance.ShowTimeoutForceRetry(new PopupCallback(RetryExchange));
        }
        else if (p_handle.IsNoInternet())
        {
            UIPopupController.Instance.ShowNoNetRetry(new PopupCallback(RetryExchange));
        }
        else
        {
            int l_errorCode = (null == p_handle) ? 0 : (int)p_handle.nReturnCode;
            // Return code 700 gets the not-enough-points message, and every other code gets the
            // generic exchange failure.
            if (700 == l_errorCode)
            {
                UIPopupController.Instance.ShowServerError("dragonpoints_exchange_not_enough", new PopupCallback(OnFailPopupClosed), l_errorCode);
            }
            else
            {
                UIPopupController.Instance.ShowServerError("dragonpoints_exchange_fail", new PopupCallback(OnFailPopupClosed), l_errorCode);
            }
        }
    }

    private void RetryExchange()
    {
        Services l_services = SingletonComponent<Services>.Instance;
        // Sends the same item id and request id as the first attempt, with the same callbacks, so
        // a retry can itself fail and be retried.
        l_services.ExchangeDragonPoints(l_services.ValladorId, l_services.DeviceId, m_selectedCell.data.ID, m_requestId.ToString(),
                new Services.ServiceHandle.ServiceCompleteCallback(OnExchangeSuccess),
                new Services.ServiceHandle.ServiceErrorCallback(OnExchangeFail));
    }
    #endregion

    private void OnFailPopupClosed()
    {
        // nothing here atm
    }
}
