/*
 * Keeps the player's bag as a dictionary of item details keyed by server database id, filled from
 * server item lists and changed locally when fuse, evolve and bulk-sell requests sent through the
 * Services singleton succeed. Each request caches its base item, id list, cost and caller callback
 * in fields, and the matching success or failure handler reads them back. Only one request of each
 * kind can be pending at a time, because a second request overwrites the cache. Items marked new
 * and collection ids marked new are saved to PlayerPrefs as indexed keys plus a count key.
 * InitManager must run first: it resolves the singletons, rebuilds the base items and fills the
 * bag, and only then do the loaded flag and the restored new-item state become valid.
 */
using ServiceCalls;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Manager Item in user bag( Inventory)
/// Contain callback for all calls except for equip and unequip
/// </summary>
public class InventoryManager : SingletonComponent<InventoryManager>
{
    #region CallBack Definition

    /// <summary>
    /// Certain actions, after they're done, need to be returned to caller method
    /// A callback of this type is used for these actions
    /// </summary>
    /// <param name="_successful"></param>
    /// <param name="_serverMsg"></param>
    public delegate void SuccessfulCallback(bool _successful, string _serverMsg);

    /// <summary>
    /// Callback for UI
    /// </summary>
    /// <param name="_itemData"></param>
    /// <param name="_serverMsg"></param>
    public delegate void CallbackForUI(ItemDetails _itemData, string _serverMsg);

    /// <summary>
    /// Callback for UI
    /// </summary>
    /// <param name="_itemData"></param>
    /// <param name="_handle"></param>
    /// <param name="_regenerateCharacter">True : need to regenerate the player character. Warning ASYNC</param>
    public delegate void FuseEvolveCallBack(ItemDetails _itemData, Services.ServiceHandle _handle, bool _regenerateCharacter);

    /// <summary>
    ///  Callback for selling items
    /// </summary>
    /// <param name="_numSold">Number of items sold</param>
    /// <param name="_handle">Handle to pass down the error</param>
    public delegate void SellCallback(bool _success, int _numSold, int _numInvalid, Services.ServiceHandle _handle, bool _regenerateCharacter);
    /// <summary>
    /// Callback for saving equipment
    /// </summary>
    /// <param name="_success"></param>
    public delegate void SaveEquipOnServer(bool _success);

    #endregion

    /// <summary>
    /// These references are null until CheckInputs runs from InitManager, so most methods assume
    /// InitManager has already succeeded.
    /// </summary>
    private PlayerData m_playerData = null;
    private PlayerDataManager m_playerDataMgr = null;
    private ItemManager m_itemManager = null;
    private Services m_services = null;

    /// <summary>
    /// The inventory. The server key is used for lookup,
    /// </summary>
    /// Use GetByDBID to get from inside this dictionary
    private Dictionary<string, ItemDetails> m_inventory = new Dictionary<string, ItemDetails>();

    /// <summary>
    /// Copies of the user data's inventory sizes, refreshed by UpdateBagSpace each time the space
    /// properties are read.
    /// </summary>
    private int m_maxSpace = 0;
    private int m_occupiedSpace = 0;
    private int m_currentPage = 0;  // Current page, zero based
    private int m_pages = 0;
    /// <summary>
    /// Total currency cost of the pending fuse or evolve, computed by SetCost, subtracted from Igc
    /// by the success handler and then reset to 0.
    /// </summary>
    private int m_cost = 0;

    // Cache, use this in callback
    private ItemDetails m_tempItem = null;
    /// <summary>
    /// Database ids sent in the latest fuse, evolve or sell request; for selling, entry i is paired
    /// with the server's return code at index i.
    /// </summary>
    private List<string> m_tempItemList = null;
    /// <summary>
    /// Used once: FillInventory or OnFillPlayerInventoryFailed invokes it and then sets it back to
    /// null.
    /// </summary>
    private SuccessfulCallback m_refreshCallback = null;
    private SellCallback m_sellCallbackNum = null;
    private FuseEvolveCallBack m_fuseEvolveCallback = null;
    private SaveEquipOnServer m_saveEquipmentOnServer = null;

    /// <summary>
    /// Random id created for each fuse or sell request; the retry methods send this same value
    /// again instead of making a new one.
    /// </summary>
    private uint m_nRequestId;

    //All items which player got new, the list will be cleared after player enter store to see new item
    private List<ItemDetails> m_newItems = null;

    //All items which string id is new, the list will be cleared after player enter the inventory screen
    private List<ItemDetails> m_newNameItems = null;

    // Base item for equipping in all part
    private List<ItemDetails> m_baseItems = new List<ItemDetails>();

    // Items which created for showing in special places
    private List<ItemDetails> m_temporaryItems = new List<ItemDetails>();

    // All collection item id for storing data of new collections into player prefs
    // This data is different from m_newItems as user might have multiple same items with different string ids
    private HashSet<string> m_newCollectionItems = new HashSet<string>();
    /// <summary>
    /// Holds collection ids for items that ItemManager classifies as special by id and tier;
    /// m_newCollectionItems holds the normal ones.
    /// </summary>
    private HashSet<string> m_newSpecialCollectionItems = new HashSet<string>();

    // flag for telling whether there is item added or removed when open Inventory, do not store into player prefs to avoid client get stuck
    private bool m_newCollectionItemsDirty = false;

    // flag for telling whether there is item added or removed when open Inventory, do not store into player prefs to avoid client get stuck
    private bool m_newItemsListDirty = false;

    // if the inventory is Loaded.
    private bool m_isLoaded = false;

    /// <summary>
    /// Completion callback for the next atlas load, invoked by SetVisual or SetEquipmentVisual
    /// after the sprites are assigned.
    /// </summary>
    private ItemVisualManager.CompletedCB m_onVisualLoaded = null;

    /// <summary>
    /// Check input components.
    /// If something wrong return false
    /// </summary>
    /// <returns></returns>
    private bool CheckInputs()
    {
        // Resolves each dependency in turn and stops at the first null, so the fields after that
        // point keep their old values.
        m_playerDataMgr = SingletonComponent<PlayerDataManager>.Instance;
        if (m_playerDataMgr == null)
        {
            return false;
        }
        // Player data comes from the manager just fetched, so it is checked only after the manager
        // is known to exist.
        m_playerData = m_playerDataMgr.GetPlayerData();
        if (m_playerData == null)
        {
            return false;
        }
        m_itemManager = SingletonComponent<ItemManager>.Instance;
        if (m_itemManager == null)
        {
            return false;
        }

        m_playerDataMgr = SingletonComponent<PlayerDataManager>.Instance;
        if (m_playerDataMgr == null)
        {
            return false;
        }

        // Services is needed for every server call in this class, so a missing instance stops
        // initialisation here.
        m_services = SingletonComponent<Services>.Instance;
        if (m_services == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Clear cache data for callbacks
    /// </summary>
    private void ResetCallBacksData()
    {
        // Only the sell and refresh callbacks and the cached items are cleared; the fuse/evolve
        // and equipment-save callbacks keep their values.
        m_tempItem = null;
        m_tempItemList = null;
        m_sellCallbackNum = null;
        m_refreshCallback = null;
    }

    /// <summary>
    /// Init player bag from server items
    /// </summary>
    public void InitManager(List<Models.ServerInventoryItem> _serverInventoryItems, SuccessfulCallback p_callback)
    {
        // On a failed check the component disables itself and returns, so p_callback is never
        // invoked and the bag stays unloaded.
        if (!CheckInputs())
        {
            base.enabled = false;
            return;
        }

        // Clears the dictionary, temporary items and the loaded flag so that no entries from an
        // earlier fill survive the refill.
        Unload();
        ResetCallBacksData();
        // Base slots must exist before FillInventory, because it writes base items into them by
        // part index.
        CreateBaseItems();

        m_currentPage = 1;

        PlayerData playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        m_maxSpace = playerData.m_userData.inventoryMaxSize;
        m_occupiedSpace = playerData.m_userData.inventoryUsedSize;
        // Integer division plus one, for example 45 used slots with MaxPagination 20 gives 45 / 20
        // = 2, then 3 pages; exactly 40 also gives 3.
        m_pages = (m_occupiedSpace / m_services.MaxPagination) + 1;

        // Stored so that FillInventory, called just below, can report success and then clear it.
        m_refreshCallback = p_callback;

        FillInventory(_serverInventoryItems);
        // Collection markers are restored after the fill; the new-item markers are restored inside
        // FillInventory once the loaded flag is set.
        LoadNewCollectionItemsFromPlayerPrefs();
    }


    /// <summary>
    /// Builds five placeholder slots, one per equipment part indexed by the part's integer value,
    /// each holding ItemManager.s_NULL_DATA until FillInventory finds that part's base item.
    /// </summary>
    private void CreateBaseItems()
    {
        m_baseItems.Clear();
        for (int i = 0; i < 5; ++i)
        {
            m_baseItems.Add(ItemManager.s_NULL_DATA);
        }
    }

    private void UpdateBagSpace()
    {
        // If user data is missing, the previous cached sizes stay as they were.
        if (m_playerData == null || m_playerData.m_userData == null)
            return;

        m_maxSpace = m_playerData.m_userData.inventoryMaxSize;
        m_occupiedSpace = m_playerData.m_userData.inventoryUsedSize;
    }
    /// <summary>
    /// Parse Item from server to inventory
    /// </summary>
    public void FillInventory(List<Models.ServerInventoryItem> _serverInventoryItem)
    {
        List<Models.ServerInventoryItem> itemList = _serverInventoryItem;
        System.Text.StringBuilder logsb = new System.Text.StringBuilder();

        logsb.Append(" -- server Page : " + m_currentPage + " with itemCount : " + itemList.Count + " -- \n");

        for (int i = 0; i < itemList.Count; i++)
        {
            // p_isNew is false, so items loaded from the server are not marked new and do not
            // touch the collection sets; a null or pet entry comes back as s_NULL_DATA.
            ItemDetails item = AddItemFromServer(itemList[i], false);
            logsb.AppendLine(item.ItemID);

            if (item.IsBaseItem)
            {
                // The part value is used directly as an index into the five base slots, so it must
                // lie in 0 to 4.
                int partIndex = (int)item.equipment.part;
                m_baseItems[partIndex] = item;
                Dbg.Log("Base item Set for part : " + item.equipment.part, Dbg.NBLogType.INVENTORY);
            }
        }
        Dbg.Log(logsb.ToString(), Dbg.NBLogType.INVENTORY);
        logsb = null;

        // The refresh callback fires once per fill and is then dropped, so a later fill with no
        // new callback reports to nobody.
        if (m_refreshCallback != null)
        {
            m_refreshCallback(true, string.Empty);
        }
        m_refreshCallback = null;

        PrintInventory();

        // Must be set before LoadNewItemsState, which returns at once while the bag is not marked
        // loaded.
        m_isLoaded = true;

        LoadNewItemsState();
    }

    public void OnFillPlayerInventory(Services.ServiceHandle _handle)
    {
        // The handle's returnValue is cast to the server item list and passed straight to the same
        // fill path used by InitManager.
        FillInventory((List<Models.ServerInventoryItem>)_handle.returnValue);
    }

    public void OnFillPlayerInventoryFailed(Services.ServiceHandle _handle, string _errorString)
    {
        // The dictionary and the loaded flag are left unchanged; only the pending refresh callback
        // is told of the failure, with the error string.
        Dbg.LogError("Could not retreive player inventory from server. Need to assign default inventory. NOT DONE!ErrMsg: " + _errorString + " - " + ServiceCalls.ServiceCallUtils.GetErrorMessage(_handle), Dbg.NBLogType.INVENTORY);
        if (m_refreshCallback != null)
        {
            m_refreshCallback(false, _errorString);
        }
        m_refreshCallback = null;
    }

    /// <summary>
    /// Relies on the state that Fuse cached: m_tempItem as the base, m_tempItemList as the consumed
    /// materials, and m_cost.
    /// </summary>
    private void OnFuseSuccess(Services.ServiceHandle _handle)
    {
        Models.FusionResult result = (Models.FusionResult)_handle.returnValue;
        bool equipment = false;

        // Remove consumed items from bag
        Remove(m_tempItem.DB_ID);
        foreach (string dbId in m_tempItemList)
        {
            // Ids that are no longer in the bag are skipped; GetByDBID returns null for them.
            ItemDetails itemToFusion = GetByDBID(dbId);
            if (itemToFusion == null)
            {
                continue;
            }

            if (itemToFusion.IsEquip)
            {
                equipment = true;
                // An equipped material is swapped for its part's base item before it is removed,
                // so the player is never left wearing a deleted item.
                UnequipItemFromPlayer(itemToFusion.equipment.part);
            }

            Remove(dbId);

            m_playerData.m_userData.inventoryUsedSize--;

            // Clamped at zero so that a stale count cannot go negative.
            if (m_playerData.m_userData.inventoryUsedSize <= 0)
            {
                m_playerData.m_userData.inventoryUsedSize = 0;
            }
        }

        // Added as not new; if the server marks the item as equipped, AddItemFromServer equips it.
        ItemDetails itemObtained = AddItemFromServer(result.item, false);

        // Modify player's igc
        m_playerData.Igc -= m_cost;

        // m_tempItem still holds the removed base's details, so its equipped flag decides whether
        // the fused result takes its slot.
        if (m_tempItem.IsEquip)
        {
            equipment = true;
            m_playerData.Equip(itemObtained);
        }

        SingletonComponent<PlayerDataManager>.Instance.SetPlayerData(result.characterDetails);

        // Call UI callback, UI will then update itself.
        if (m_fuseEvolveCallback != null)
        {
            // equipment is true when any equipped item was replaced, which tells the UI to
            // regenerate the character.
            m_fuseEvolveCallback(itemObtained, _handle, equipment);
        }
        m_cost = 0;
    }

    /// <summary>
    /// Timeout and no-internet errors show a forced-retry popup wired to RetryFusion and return
    /// without calling the UI, so the cached base, list and request id must stay intact until the
    /// retry.
    /// </summary>
    private void OnFuseFailed(Services.ServiceHandle _handle, string _error)
    {
        // For timeout and Noinet, just show popup and wait for retry
        if (_handle != null && _handle.result == Services.ConnectionResults.Timeout)
        {
            UIPopupController.Instance.HideLoadingPopup();
            UIPopupController.Instance.ShowTimeoutForceRetry(new PopupCallback(RetryFusion));
            return;
        }

        if (_handle != null && _handle.IsNoInternet())
        {
            UIPopupController.Instance.HideLoadingPopup();
            UIPopupController.Instance.ShowNoNetForceRetry(new PopupCallback(RetryFusion));
            return;
        }

        // Update character data from payload of newly-return character (may be sanctioned)
        if (_handle != null && _handle.returnJson != null)
        {
            // For other errors, a character object inside the response payload is parsed and
            // applied as the new player data before the UI hears of the failure.
            JSONObject payload = _handle.returnJson.GetField("payload");
            if (payload != null)
            {
                JSONObject character = payload.GetField("character");
                if (character != null)
                {
                    Models.CharacterAccountDetails newCharacter = new Models.CharacterAccountDetails();
                    ServiceCalls.ServiceCallUtils.SetCharacterFromPayload(character, ref newCharacter);
                    SingletonComponent<PlayerDataManager>.Instance.SetPlayerData(newCharacter);
                }
            }
        }

        if (m_fuseEvolveCallback != null)
        {
            // A null item and a false regenerate flag tell the UI that nothing changed in the bag.
            m_fuseEvolveCallback(null, _handle, false);
        }
    }

    #region Evolve

    /// <summary>
    /// Unlike fusion, the base is unequipped first and the evolved item is added as new, so it
    /// raises the badge and may add a collection marker; it is equipped only if the server marks it
    /// equipped.
    /// </summary>
    private void OnEvolveSuccess(Services.ServiceHandle _handle)
    {
        Models.ServerInventoryItem serverItem = (Models.ServerInventoryItem)_handle.returnValue;
        bool equipment = false;

        if (m_tempItem.IsEquip)
        {
            equipment = true;
            UnequipItemFromPlayer(m_tempItem.equipment.part);
        }

        Remove(m_tempItem.DB_ID);

        StringBuilder sb = new StringBuilder();
        foreach (string dbId in m_tempItemList)
        {
            ItemDetails itemToEvolve = GetByDBID(dbId);
            if (itemToEvolve == null)
            {
                continue;
            }

            // Only equipment that is currently worn is reverted to the base item for its part.
            if (itemToEvolve.IsEquipment && itemToEvolve.IsEquip)
            {
                equipment = true;
                UnequipItemFromPlayer(itemToEvolve.equipment.part);
            }

            // Collected for the log line below before the entry is removed from the dictionary.
            sb.AppendLine(dbId + "  " + itemToEvolve.ToString());
            Remove(dbId);

            m_playerData.m_userData.inventoryUsedSize--;

            if (m_playerData.m_userData.inventoryUsedSize <= 0)
            {
                m_playerData.m_userData.inventoryUsedSize = 0;
            }
        }


        // p_isNew is left at its default of true here, unlike the fusion result.
        ItemDetails itemObtained = AddItemFromServer(serverItem);

        // Modify player's igc
        m_playerData.Igc -= m_cost;

        // temporary set to refresh all and update the character in town, this make the client halted.
        if (MainMenu.Instance != null)
        {
            // The main menu is refreshed so that the town view picks up the changed bag and
            // currency.
            MainMenu.Instance.Refresh(10000.0f);
        }
        else
        {
            Dbg.LogWarn("The main menu instance is null, cannot refresh the UI", Dbg.NBLogType.COMMON_WARNING);
        }

        Dbg.Log(" ****** Evolution Successful ****** base item : \n" + m_tempItem + " with list : " + sb.ToString() + "\n obtain -> \n" + itemObtained, Dbg.NBLogType.INVENTORY);
        sb = null;

        if (m_fuseEvolveCallback != null)
        {
            m_fuseEvolveCallback(itemObtained, _handle, equipment);
        }
        m_cost = 0;

    }

    /// <summary>
    /// Evolve failures have no retry popup and do not update the character; the UI receives a null
    /// item and the handle.
    /// </summary>
    private void OnEvolveFailed(Services.ServiceHandle _handle, string _error)
    {

        // Call UI callback there
        if (m_fuseEvolveCallback != null)
        {
            m_fuseEvolveCallback(null, _handle, false);
        }
        Dbg.LogError(" ****** Evolution Failed ****** ", Dbg.NBLogType.INVENTORY);
    }

    #endregion

    #region Bulk Sell

    /// <summary>
    /// Pairs each server return code with the id at the same index in m_tempItemList; for example
    /// ids a, b, c with codes ok, missing, other give one sold and two invalid, remove a and b
    /// locally, and keep c.
    /// </summary>
    private void OnMultiSellSuccess(Services.ServiceHandle _handle)
    {
        Models.MultipleSell result = (Models.MultipleSell)_handle.returnValue;
        int numSold = 0;
        int numInvalid = 0;
        bool isEquip = false;

        StringBuilder sb = new StringBuilder();
        sb.AppendLine(" ** Multi Sell Successful **");

        for (int i = 0; i < result.returnCode.Count; i++)
        {
            // Prevent crash when server and client are out of sync
            if (i >= m_tempItemList.Count)
            {
                Dbg.LogError("The m_tempItemList doesn't have the same size as the one return from server. Force Refresh Server.", Dbg.NBLogType.INVENTORY);
                break;
            }

            string dbId = m_tempItemList[i];
            int returnCode = result.returnCode[i];
            if (returnCode == Models.MultipleSell.okCode || returnCode == Models.MultipleSell.missingCode)
            {
                // A missing code counts as invalid but the item is still removed locally, since
                // the server reports it as gone.
                if (returnCode == Models.MultipleSell.okCode)
                {
                    numSold++;
                }
                else
                {
                    numInvalid++;
                }

                sb.AppendLine(dbId + " with return code : " + returnCode);
                ItemDetails itemToSell = GetByDBID(dbId);
                if (itemToSell == null)
                {
                    // An id the server accepted but the bag no longer holds is counted and
                    // skipped.
                    continue;
                }

                if (itemToSell.IsEquipment && itemToSell.IsEquip)
                {
                    isEquip = true;
                    UnequipItemFromPlayer(itemToSell.equipment.part);
                }

                // Removed directly from the dictionary; the used-size counter is lowered just
                // after.
                m_inventory.Remove(dbId);

                m_playerData.m_userData.inventoryUsedSize--;

                if (m_playerData.m_userData.inventoryUsedSize <= 0)
                {
                    m_playerData.m_userData.inventoryUsedSize = 0;
                }


            }
            else
            {
                numInvalid++;
            }
        }


        if (result.characterDetails != null)
        {
            // The returned character details replace the player data, which carries the currencies
            // changed by the sale.
            m_playerDataMgr.SetPlayerData(result.characterDetails);
            if (result.characterDetails.currencies != null)
            {
                sb.AppendLine(result.characterDetails.currencies.social.ToString());
                sb.AppendLine(result.characterDetails.currencies.premium.ToString());
                sb.AppendLine(result.characterDetails.currencies.ingame.ToString());
            }
        }

        Dbg.LogWarn(sb.ToString(), Dbg.NBLogType.INVENTORY);
        sb = null;

        // Temporary refresh all item in bags for update player currencies.
        if (MainMenu.Instance != null)
        {
            MainMenu.Instance.Refresh(10000.0f);
        }

        if (m_sellCallbackNum != null)
        {
            // On success the handle is passed as null; isEquip becomes the regenerate flag, true
            // if any sold item was being worn.
            m_sellCallbackNum(true, numSold, numInvalid, null, isEquip);
        }
    }

    /// <summary>
    /// Follows the same pattern as OnFuseFailed: timeout and no-internet show a forced retry
    /// through RetrySellItems and return, and the cached id list and request id must stay set for
    /// it.
    /// </summary>
    private void OnMultiSellFailed(Services.ServiceHandle _handle, string _error)
    {
        // For timeout and Noinet, just show popup and wait for retry
        if (_handle != null && _handle.result == Services.ConnectionResults.Timeout)
        {
            UIPopupController.Instance.HideLoadingPopup();
            UIPopupController.Instance.ShowTimeoutForceRetry(new PopupCallback(RetrySellItems));
            return;
        }

        if (_handle != null && _handle.IsNoInternet())
        {
            UIPopupController.Instance.HideLoadingPopup();
            UIPopupController.Instance.ShowNoNetForceRetry(new PopupCallback(RetrySellItems));
            return;
        }

        // Update character data from payload of newly-return character (may be sanctioned)
        if (_handle != null && _handle.returnJson != null)
        {
            JSONObject payload = _handle.returnJson.GetField("payload");
            if (payload != null)
            {
                JSONObject character = payload.GetField("character");
                if (character != null)
                {
                    Models.CharacterAccountDetails newCharacter = new Models.CharacterAccountDetails();
                    ServiceCalls.ServiceCallUtils.SetCharacterFromPayload(character, ref newCharacter);
                    SingletonComponent<PlayerDataManager>.Instance.SetPlayerData(newCharacter);
                }
            }
        }

        if (m_sellCallbackNum != null)
        {
            // The caller receives failure with zero counts and the handle; the bag is not changed.
            m_sellCallbackNum(false, 0, 0, _handle, false);
        }
        StringBuilder sb = new StringBuilder();
        foreach (string dbId in m_tempItemList)
        {
            sb.AppendLine(dbId);
        }

        Dbg.LogError(" ****** Sell Failed ****** items : \n" + sb.ToString() + ":\n" + _error, Dbg.NBLogType.INVENTORY);
        sb = null;
    }

    #endregion

    /// <summary>
    /// The callback is invoked and cleared, and the loading popup is hidden, only when a callback
    /// was registered.
    /// </summary>
    private void OnUpdateInventorySuccess(Services.ServiceHandle _handle)
    {
        Dbg.Log(" ---------------- Equipped Item Saved on Server  ---------------- ", Dbg.NBLogType.INVENTORY);
        if (m_saveEquipmentOnServer != null)
        {
            m_saveEquipmentOnServer(true);
            m_saveEquipmentOnServer = null;
            UIPopupController.Instance.HideLoadingPopup();
        }
    }

    private void OnUpdateInventoryFailed(Services.ServiceHandle _handle, string _error)
    {
        Dbg.LogError("Could not update equipment Error : \n" + _error + " - " + ServiceCalls.ServiceCallUtils.GetErrorMessage(_handle), Dbg.NBLogType.INVENTORY);
        if (m_saveEquipmentOnServer != null)
        {
            // The field is cleared before the callback runs, so a callback that starts a new save
            // can register its own callback without it being erased here.
            SaveEquipOnServer callback = m_saveEquipmentOnServer;
            m_saveEquipmentOnServer = null;
            callback(false);
            UIPopupController.Instance.HideLoadingPopup();
        }
    }

    /// <summary>
    /// Convert inventory cell to String List
    /// </summary>
    /// <param name="_cellList"></param>
    /// <returns></returns>
    private List<string> InventoryCellToIDS(List<InventoryCell> _cellList)
    {
        // Keeps the cells' order, which matters for selling because server return codes are
        // matched by index.
        List<string> idList = new List<string>();
        foreach (InventoryCell cell in _cellList)
        {
            idList.Add(cell.data.DB_ID);
        }
        return idList;
    }

    /// <summary>
    /// Remove an item from inventory
    /// </summary>
    /// <param name="_db_id"></param>
    private void Remove(string _db_id)
    {
        // Removes only the dictionary entry; the callers adjust inventoryUsedSize themselves.
        m_inventory.Remove(_db_id);
    }

    private void PrintInventory()
    {
    }

    private void WarnIfNotLoaded()
    {
        if (!IsLoaded)
        {
            Dbg.LogWarn("The inventory is not Loaded", Dbg.NBLogType.INVENTORY);
        }
    }

    #region Getter / Setter
    /// <summary>
    /// Get fully Loaded inventory
    /// </summary>
    public Dictionary<string, ItemDetails> GetInventory
    {
        get
        {
            if (!IsLoaded)
            {
                Dbg.LogWarn("Inventory is not loaded.", Dbg.NBLogType.INVENTORY);
            }
            // Returns the manager's own dictionary, so changes made by callers change the bag
            // itself; it is returned even when not loaded.
            return m_inventory;
        }
    }

    public int OccupiedSpace
    {
        get
        {
            // Re-reads both sizes from player data on each access, so the value follows server
            // updates to the user data.
            UpdateBagSpace();
            return m_occupiedSpace;
        }

    }

    public int MaxSpace
    {
        get
        {
            UpdateBagSpace();
            return m_maxSpace;
        }
    }

    public bool isMaxSpaceLimitReached
    {
        // True once the bag's maximum size has reached the slot limit in the game settings.
        get { return MaxSpace >= GLOBAL.GAME_SETTINGS.slot_limitation; }
    }

    public int OccupiedSpaceOnDisplay
    {
        get
        {
            // Bad server, remove 5 base item
            return OccupiedSpace - GLOBAL.NUM_BASE_ITEMS;
        }
    }

    public int MaxSpaceOnDisplay
    {
        get
        {
            // Bad server, remove 5 base item
            return MaxSpace - GLOBAL.NUM_BASE_ITEMS;
        }
    }

    #endregion

    //=====================================Manage Local Inventory Content =========================

    /// <summary>
    /// Get an item by DBID
    /// </summary>
    public ItemDetails GetByDBID(string _db_id)
    {
        // TryGetValue overwrites the initial value with null when the key is absent, so a missing
        // id returns null, and callers test for null.
        ItemDetails item = ItemManager.s_NULL_DATA;
        if (!m_inventory.TryGetValue(_db_id, out item))
        {
            Dbg.LogWarn("Could not find item in inventory : " + _db_id + "\tLoaded : " + IsLoaded, Dbg.NBLogType.INVENTORY);
        }
        return item;
    }

    /// <summary>
    /// Get an item by ID
    /// </summary>
    public ItemDetails GetByItemID(string _itemID)
    {
        // Case-insensitive linear scan over all items; the first match in dictionary order wins,
        // and a miss returns s_NULL_DATA rather than null.
        string normalizedItemId = _itemID.ToLower();
        foreach (ItemDetails item in m_inventory.Values)
        {
            if (item.ItemID.ToLower() == normalizedItemId)
            {
                return item;
            }
        }
        Dbg.LogWarn("Could not find any item in inventory with itemID : " + _itemID + "\t\tLoaded : " + IsLoaded, Dbg.NBLogType.INVENTORY);
        return ItemManager.s_NULL_DATA;
    }

    /// <summary>
    /// Get an item by ID
    /// </summary>
    public List<ItemDetails> GetItemsByItemID(string p_itemID)
    {
        // Same case-insensitive match as GetByItemID, but collects every copy; an empty list means
        // no match.
        List<ItemDetails> items = new List<ItemDetails>();
        string normalizedItemId = p_itemID.ToLower();
        foreach (ItemDetails item in m_inventory.Values)
        {
            if (item.ItemID.ToLower() == normalizedItemId)
            {
                items.Add(item);
            }
        }
        return items;
    }

    /// <summary>
    /// Add item when retrieve items
    /// </summary>
    /// <param name="_serverInventoryItem"></param>
    /// <returns></returns>
    public ItemDetails AddItemFromServer(Models.ServerInventoryItem _serverInventoryItem, bool p_isNew = true)
    {
        // Null and pet entries are rejected with s_NULL_DATA and never enter the bag.
        if (_serverInventoryItem == null || _serverInventoryItem.isPet)
        {
            Dbg.LogError("Try to add a null or pet item to inventory. Return.", Dbg.NBLogType.COMMON_ERROR);
            return ItemManager.s_NULL_DATA;
        }
        ItemDetails item = m_itemManager.CreateItemDetails(_serverInventoryItem);
        if (item == null || item == ItemManager.s_NULL_DATA)
        {
            return ItemManager.s_NULL_DATA;
        }

        // Remove first, avoid duplicate of DBID
        if (m_inventory.ContainsKey(_serverInventoryItem.db_id))
        {
            m_inventory.Remove(_serverInventoryItem.db_id);
        }

        if (p_isNew)
        {
            if (m_newItems == null)
            {
                m_newItems = new List<ItemDetails>();
            }

            // New items are tracked for the inventory badge, and the dirty flag makes
            // SaveNewItemsState rewrite PlayerPrefs.
            m_newItems.Add(item);
            Messenger.Invoke("town_update_badge"); // for update inventory badge.
            item.isNew = true;

            m_newItemsListDirty = true;

            // Add new name item to list
            if (!IsInInventoryItemId(_serverInventoryItem.item_id))
            {
                if (m_newNameItems == null)
                {
                    m_newNameItems = new List<ItemDetails>();
                }
                m_newNameItems.Add(item);
                Dbg.Log("[Info] Item : " + _serverInventoryItem.item_id + " is a new name item, add to list", Dbg.NBLogType.INVENTORY);
            }
            else
            {
                Dbg.Log("[Info] Item : " + _serverInventoryItem.item_id + " is NOT a new name item, add to list", Dbg.NBLogType.INVENTORY);
            }

            // Check the new collection item and sending to collection button
            if (m_playerData != null && m_playerData.AddArmorToCollection(_serverInventoryItem))
            {
                string itemId = _serverInventoryItem.item_id;
                string collectionId = _serverInventoryItem.collectionId;
                var _itemMgr = SingletonComponent<ItemManager>.Instance;
                if (null != _itemMgr)
                {
                    if (_itemMgr.IsSpecialItem(itemId, _serverInventoryItem.tier))
                    {
                        if (m_newSpecialCollectionItems != null)
                        {
                            m_newSpecialCollectionItems.Add(collectionId);
                            m_newCollectionItemsDirty = true;
                        }
                    }
                    else if (_itemMgr.IsNormalItem(itemId, _serverInventoryItem.tier))
                    {
                        if (m_newCollectionItems != null)
                        {
                            m_newCollectionItems.Add(collectionId);
                            m_newCollectionItemsDirty = true;
                        }
                    }
                }
            }
        }
        // The entry is added last, after any new-item bookkeeping, under the server database id.
        m_inventory.Add(_serverInventoryItem.db_id, item);

        // Items the server reports as equipped are put on the player immediately, which is how
        // loaded equipment and fused results reach their slots.
        if (_serverInventoryItem.isEquip && m_playerData != null)
        {
            m_playerData.Equip(item);
        }

        return item;
    }

    /// <summary>
    /// Create a temporary item, will not add to inventory
    /// </summary>
    /// <param name="_itemID"></param>
    /// <param name="_tier"></param>
    /// <returns></returns>
    public ItemDetails CreateItem(string _itemID, int _tier = -1, int _baseLevel = -1)
    {
        // The item is not added to the dictionary and does not count toward bag space; it is kept
        // in m_temporaryItems so that FreeTempItems can unload its visuals.
        ItemDetails itemDt = m_itemManager.CreateItemDetails(_itemID, _tier, _baseLevel);
        if (itemDt == null)
        {
            return ItemManager.s_NULL_DATA;
        }

        m_temporaryItems.Add(itemDt);

        return itemDt;
    }

    /// <summary>
    /// Retrieve an item from its itemID
    /// Create a new one if it does not exist in the inventory
    /// For previous backward compatibility
    /// </summary>
    /// <param name="_itemID"></param>
    /// <param name="_tier"></param>
    /// <returns></returns>
    public ItemDetails GetOrCreate(string _itemID, out bool _created, int _tier = -1)
    {
        // Returns the first owned copy found by case-insensitive lookup; otherwise it builds a
        // temporary item and sets _created to true.
        ItemDetails itemDt = GetByItemID(_itemID);
        _created = false;
        if (itemDt == null || itemDt == ItemManager.s_NULL_DATA)
        {
            itemDt = CreateItem(_itemID, _tier);
            Dbg.LogWarn(" ---- > You don't have this item in your inventory. Create it ... <----- " + itemDt, Dbg.NBLogType.INVENTORY);
            _created = true;
        }
        return itemDt;
    }

    /// <summary>
    /// Clean memory.
    /// </summary>
    public void FreeTempItems()
    {
        // Each temporary item's visuals are unloaded before the list is emptied.
        foreach (ItemDetails item in m_temporaryItems)
        {
            item.UnloadVisual();
        }
        m_temporaryItems.Clear();
    }

    /// <summary>
    /// Get Temp item from Temp item lists.
    /// Get for pet
    /// </summary>
    public ItemDetails GetTempItem(string _itemID)
    {
        // Unlike GetByItemID this match is case-sensitive, and it searches only temporary items.
        foreach (ItemDetails item in m_temporaryItems)
        {
            if (_itemID == item.ItemID)
            {
                return item;
            }
        }
        Dbg.LogError("Could not find Temporary Item : " + _itemID, Dbg.NBLogType.INVENTORY);
        return ItemManager.s_NULL_DATA;
    }

    #region Fuse Action
    /// <summary>
    /// fuse base item with _fusionList, update the inventory according to changes
    /// send packet to server, calc new equipment, remove old ones, get new images
    /// </summary>
    public void Fuse(string _base_db_id, List<InventoryCell> _fusionList, FuseEvolveCallBack _callbackForUI)
    {
        // Converts the cells to database ids in order and delegates to the id-based overload.
        Fuse(_base_db_id, InventoryCellToIDS(_fusionList), _callbackForUI);
    }

    /// <summary>
    /// Send fusion request to server
    /// </summary>
    public void Fuse(string _base_db_id, List<string> _fusionListID, FuseEvolveCallBack _callbackForUI)
    {
        // The cache is overwritten before the null check, so even a failed lookup replaces any
        // previously pending list and callback.
        m_tempItem = GetByDBID(_base_db_id);
        m_tempItemList = _fusionListID;
        m_fuseEvolveCallback = _callbackForUI;

        // GetByDBID returns null for an unknown id, so this path reports failure to the UI without
        // contacting the server.
        if (m_tempItem == null)
        {
            if (m_fuseEvolveCallback != null)
            {
                m_fuseEvolveCallback(null, null, false);
            }
            return;
        }

        // Cost is the base item's Cost times the number of materials, for example 100 with three
        // materials gives 300.
        SetCost(_base_db_id, _fusionListID.Count);

        // Random.value lies between 0 and 1, so the scaled value covers the unsigned range before
        // the cast.
        m_nRequestId = (uint)(UnityEngine.Random.value * uint.MaxValue);
        // The tutorial flag is sent as true only while a TutorialManager exists, is enabled, and
        // has not completed the fusion step.
        if (SingletonComponent<TutorialManager>.Instance != null
            && SingletonComponent<TutorialManager>.Instance.enabled
            && !SingletonComponent<TutorialManager>.Instance.IsCompleted(Tutorial.State.Fusion))
        {
            Dbg.Log("Tutorial fusion", Dbg.NBLogType.COMMON_LOG);
            m_services.FusionStart(m_services.ValladorId, m_services.DeviceId, _base_db_id, _fusionListID, m_nRequestId.ToString(), OnFuseSuccess, OnFuseFailed, true);  // Send request to server
        }
        else
        {
            m_services.FusionStart(m_services.ValladorId, m_services.DeviceId, _base_db_id, _fusionListID, m_nRequestId.ToString(), OnFuseSuccess, OnFuseFailed, false);  // Send request to server
        }
    }

    /// <summary>
    /// Resends the cached base id, material list and the same request id, with the same tutorial
    /// check, then shows the loading popup again.
    /// </summary>
    private void RetryFusion()
    {
        if (SingletonComponent<TutorialManager>.Instance != null
            && SingletonComponent<TutorialManager>.Instance.enabled
            && !SingletonComponent<TutorialManager>.Instance.IsCompleted(Tutorial.State.Fusion))
        {
            m_services.FusionStart(m_services.ValladorId, m_services.DeviceId, m_tempItem.DB_ID, m_tempItemList, m_nRequestId.ToString(), OnFuseSuccess, OnFuseFailed, true);
        }
        else
        {
            m_services.FusionStart(m_services.ValladorId, m_services.DeviceId, m_tempItem.DB_ID, m_tempItemList, m_nRequestId.ToString(), OnFuseSuccess, OnFuseFailed, false);
        }
        UIPopupController.Instance.ShowLoadingPopup(string.Empty, string.Empty, true);
    }

    #endregion

    #region Evolve Action

    public void Evolve(string _base_db_id, List<InventoryCell> _evolveList, FuseEvolveCallBack _callbackForUI)
    {
        Evolve(_base_db_id, InventoryCellToIDS(_evolveList), _callbackForUI);
    }

    /// <summary>
    /// Send evolve request to server
    /// </summary>
    public void Evolve(string _base_db_id, List<string> _evolveListID, FuseEvolveCallBack _callbackForUI)
    {
        // Same caching and null handling as Fuse; only the base id goes to the server, while the
        // list is used locally for cost and for removal on success.
        m_tempItem = GetByDBID(_base_db_id);
        m_tempItemList = _evolveListID;
        m_fuseEvolveCallback = _callbackForUI;

        if (m_tempItem == null)
        {
            Dbg.LogError("Could not find item to evolve in inventory.", Dbg.NBLogType.INVENTORY);
            if (m_fuseEvolveCallback != null)
            {
                m_fuseEvolveCallback(null, null, false);
            }
            return;
        }

        SetCost(_base_db_id, _evolveListID.Count);

        // Evolve sends no request id, unlike fuse and sell.
        m_services.Evolve(m_services.ValladorId, m_services.DeviceId, _base_db_id, OnEvolveSuccess, OnEvolveFailed);  // Send request to server
    }

    #endregion

    /// <summary>
    /// Set cost for action 
    /// </summary>
    /// <param name="_base_db_id"></param>
    /// <param name="_count"></param>
    private void SetCost(string _base_db_id, int _count)
    {
        // Callers have already checked that the base exists, so baseItemData is not null here.
        ItemDetails baseItemData = GetByDBID(_base_db_id);
        m_cost = 0;
        m_cost = baseItemData.Cost;
        m_cost *= _count;
    }

    #region Sell Action

    public void SellItems(List<InventoryCell> _itemIds, SellCallback _sellCallback)
    {
        SellItems(InventoryCellToIDS(_itemIds), _sellCallback);
    }
    /// <summary>
    /// Sell todays items!
    /// </summary>
    public void SellItems(List<string> _itemIDS, SellCallback _sellCallback)
    {
        // Caches the ids in order for OnMultiSellSuccess, which matches them against the server
        // codes by index.
        m_tempItemList = _itemIDS;
        m_sellCallbackNum = _sellCallback;

        // Each new sell gets a fresh request id; only RetrySellItems reuses it.
        m_nRequestId = (uint)(UnityEngine.Random.value * uint.MaxValue);
        m_services.MultiSellItem(m_services.ValladorId, m_services.DeviceId, _itemIDS, m_nRequestId.ToString(), OnMultiSellSuccess, OnMultiSellFailed);
    }

    private void RetrySellItems()
    {
        // Resends the cached ids with the same request id after a timeout or no-internet popup.
        m_services.MultiSellItem(m_services.ValladorId, m_services.DeviceId, m_tempItemList, m_nRequestId.ToString(), OnMultiSellSuccess, OnMultiSellFailed);
        UIPopupController.Instance.ShowLoadingPopup(string.Empty, string.Empty, true);
    }

    #endregion

    //=======================================User Manager Actions ===================================
    /// <summary>
    /// Unequip from playerdata, take effect visually.
    /// </summary>
    /// <param name="p_part"></param>
    public void UnequipItemFromPlayer(Equipment.Part p_part)
    {
        if (m_playerData != null)
        {
            // The part's integer value selects its base item; a part outside the list leaves the
            // equipment unchanged, and a part never filled by FillInventory equips the s_NULL_DATA
            // placeholder.
            int index = (int)p_part;
            if (index >= 0 && index < m_baseItems.Count)
            {
                m_playerData.Equip(m_baseItems[index]);
            }
        }

        Dbg.Log(" --> Revert to base item for part : " + p_part + " with item\n" + m_baseItems[(int)p_part], Dbg.NBLogType.INVENTORY);
    }

    /// <summary>
    /// Save equipment that is in Player.Equipment to server
    /// </summary>
    public void SaveEquipmentToServer(SaveEquipOnServer _cb = null, bool p_isTutorial = false)
    {
        // Requires exactly five equipment slots, each holding an item; any check that fails calls
        // the callback with false right away and sends nothing.
        m_saveEquipmentOnServer = _cb;
        if (m_playerData.Equipments.Length != 5)
        {
            Dbg.LogError("The local equipment is wrong. Do not send to server.", Dbg.NBLogType.INVENTORY);
            if (m_saveEquipmentOnServer != null)
            {
                m_saveEquipmentOnServer(false);
                m_saveEquipmentOnServer = null;
            }
            return;
        }
        List<string> dbID = new List<string>();
        foreach (Equipment.Data equip in m_playerData.Equipments)
        {
            if (equip.itemDetails == null)
            {
                Dbg.LogError("This equipItem is null. Do not update the server.", Dbg.NBLogType.INVENTORY);
                if (m_saveEquipmentOnServer != null)
                {
                    m_saveEquipmentOnServer(false);
                    m_saveEquipmentOnServer = null;
                }
                return;
            }
            // Database ids are collected in slot order, one per equipment part.
            dbID.Add(equip.itemDetails.DB_ID);
        }
        m_services.UpdateInventory(m_services.ValladorId, m_services.DeviceId, dbID, OnUpdateInventorySuccess, OnUpdateInventoryFailed, p_isTutorial);
    }

    /// <summary>
    /// Set the callback used when the inventory is refreshed
    /// </summary>
    public void RefreshFromServer(SuccessfulCallback _refreshInventory = null)
    {
        // Only stores the callback; the next FillInventory or fill failure invokes it and clears
        // it.
        m_refreshCallback = _refreshInventory;
    }

    public bool CanEvolve(string _db_id)
    {
        // Unknown ids give false, and base items are never evolvable; otherwise the equipment's
        // own flag decides.
        ItemDetails idata = GetByDBID(_db_id);
        if (idata == null)
        {
            return false;
        }

        if (idata.IsBaseItem)
        {
            Dbg.LogWarn("Cannot evolve BaseItem : " + _db_id, Dbg.NBLogType.INVENTORY);
            return false;
        }
        return idata.equipment.canEvolve;
    }

    public bool CanBeSold(string _db_id)
    {
        ItemDetails idata = GetByDBID(_db_id);
        if (idata == null)
        {
            return false;
        }
        // Every owned item except a base item can be sold; unknown ids give false.
        return !idata.IsBaseItem;
    }

    //Remove from newitems before sending to store, only called when one item is new and user enters the store from inbattle result screen
    public void RemoveFromNewItems(ItemDetails p_item)
    {
        if (m_newItems == null || p_item == null)
        {
            Dbg.LogWarn("Could not remove new Item.", Dbg.NBLogType.INVENTORY);
            return;
        }

        // Removed by reference; the dirty flag makes the next SaveNewItemsState rewrite the saved
        // list.
        m_newItems.Remove(p_item);
        Messenger.Invoke("town_update_badge"); // for update inventory badge.

        m_newItemsListDirty = true;
    }

    // Remove the new collection item, because it is already visible in the collection screen
    public void RemoveFromNewCollectionItems(ItemDetails p_item)
    {
        if (p_item == null || p_item.serverData == null)
        {
            return;
        }

        // The normal set is checked first, then the special one; the dirty flag is set even when
        // the id was in neither.
        string collectionId = p_item.serverData.collectionId;
        if (m_newCollectionItems != null && m_newCollectionItems.Contains(collectionId))
        {
            m_newCollectionItems.Remove(collectionId);
        }
        else if (m_newSpecialCollectionItems != null && m_newSpecialCollectionItems.Contains(collectionId))
        {
            m_newSpecialCollectionItems.Remove(collectionId);
        }

        m_newCollectionItemsDirty = true;
    }

    // Clear all new collection items and sync the result to player prefs.
    // this will be called after counting the number of new collection items, e.g. when message box is shown or collection screen is accessed
    public void ClearNewCollectionItemsFromPlayerPrefs()
    {
        ClearNewCollectionItemsFromPlayerPrefs(false);
        ClearNewCollectionItemsFromPlayerPrefs(true);
    }

    public void ClearNewCollectionItemsFromPlayerPrefs(bool p_special)
    {
        // Keys follow the pattern itemcollections.new.<normal|special>.<index>, with the number of
        // entries under the .count key.
        string collectonType = (p_special) ? "special" : "normal";
        int newItemCount = PlayerPrefs.GetInt("itemcollections.new." + collectonType + ".count");
        for (int i = 0; i < newItemCount; ++i)
        {
            string key = "itemcollections.new." + collectonType + "." + i;
            PlayerPrefs.DeleteKey(key);
        }
        PlayerPrefs.SetInt("itemcollections.new." + collectonType + ".count", 0);
    }

    // Save all new collection item data into player prefs.
    public void SaveNewCollectionItemsToPlayerPrefs()
    {
        // Nothing is written unless a collection set changed since the last save.
        if (!m_newCollectionItemsDirty)
        {
            return;
        }

        SaveNewCollectionItemsToPlayerPrefs(m_newCollectionItems);
        SaveNewCollectionItemsToPlayerPrefs(m_newSpecialCollectionItems, true);

        m_newCollectionItemsDirty = false;
    }

    public void SaveNewCollectionItemsToPlayerPrefs(ICollection<string> p_collection, bool p_special = false)
    {
        if (p_collection == null)
        {
            return;
        }

        string collectonType = (p_special) ? "special" : "normal";
        // clearing the remaining items in player prefs, those items are removed from collection hash set during gameplay
        int oldNumItems = PlayerPrefs.GetInt("itemcollections.new." + collectonType + ".count");
        int newNumItems = p_collection.Count;
        // Stale keys past the new size are deleted when the set shrank; for example an old count
        // of 5 and a new size of 3 deletes indexes 3 and 4 and overwrites 0 to 2.
        int numRemovalItems = newNumItems - oldNumItems;
        if (numRemovalItems < 0)
        {
            for (int i = newNumItems; i < oldNumItems; ++i)
            {
                string key = "itemcollections.new." + collectonType + "." + i;
                PlayerPrefs.DeleteKey(key);
            }
        }

        int counter = 0;
        foreach (string item in p_collection)
        {
            // Indexes follow the set's enumeration order; only membership is read back by
            // LoadNewCollectionItemsFromPlayerPrefs.
            PlayerPrefs.SetString("itemcollections.new." + collectonType + "." + counter, item);
            ++counter; // the actual number of p_collection
        }
        PlayerPrefs.SetInt("itemcollections.new." + collectonType + ".count", counter);
    }

    // Check if the collection item is new or not
    public bool IsNewCollectionItem(string p_collectionId)
    {
        // An id counts as new if either the normal or the special set holds it.
        if (m_newCollectionItems != null && m_newCollectionItems.Contains(p_collectionId))
        {
            return true;
        }
        else if (m_newSpecialCollectionItems != null && m_newSpecialCollectionItems.Contains(p_collectionId))
        {
            return true;
        }
        return false;
    }

    public int GetNewCollectionItemsTotal()
    {
        int counter = GetNewCollectionItemsCount(false);
        int specialCounter = GetNewCollectionItemsCount(true);
        return counter + specialCounter;
    }

    public int GetNewCollectionItemsCount(bool p_special)
    {
        // Returns the size of the chosen set, or 0 when no set is available.
        if (p_special && m_newSpecialCollectionItems != null)
        {
            return m_newSpecialCollectionItems.Count;
        }
        else if (m_newCollectionItems != null)
        {
            return m_newCollectionItems.Count;
        }
        return 0;
    }

    public void LoadNewCollectionItemsFromPlayerPrefs()
    {
        LoadNewCollectionItemsFromPlayerPrefs(m_newCollectionItems, false);
        LoadNewCollectionItemsFromPlayerPrefs(m_newSpecialCollectionItems, true);
    }

    public void LoadNewCollectionItemsFromPlayerPrefs(ICollection<string> p_collection, bool p_special)
    {
        if (p_collection == null)
        {
            return;
        }

        // The set is rebuilt from PlayerPrefs, and saved empty strings are skipped.
        p_collection.Clear();
        string collectonType = (p_special) ? "special" : "normal";
        int newNumItems = PlayerPrefs.GetInt("itemcollections.new." + collectonType + ".count");
        for (int i = 0; i < newNumItems; ++i)
        {
            string key = "itemcollections.new." + collectonType + "." + i;
            string item = PlayerPrefs.GetString(key, string.Empty);
            if (item != string.Empty)
            {
                p_collection.Add(item);
            }
        }
    }

    //Save new items to bag state, called before entering main menu
    public void SaveNewItemsState()
    {
        // Returns early when no new-item list exists or nothing changed, and in those cases the
        // collection sets are not saved either.
        if (m_newItems == null)
        {
            return;
        }

        if (!m_newItemsListDirty)
        {
            return;
        }

        int oldSizeList = PlayerPrefs.GetInt("InventoryManager.m_newItems.Count");
        int newSizeList = m_newItems.Count;
        int numRemovedItems = newSizeList - oldSizeList;
        // Same shrink rule as the collection save: keys from the new size up to the old count are
        // deleted, and the rest are rewritten as database ids.
        if (numRemovedItems < 0)
        {
            for (int i = newSizeList; i < oldSizeList; ++i)
            {
                string key1 = "InventoryManager.m_newItems[" + i + "]";
                PlayerPrefs.DeleteKey(key1);
            }
        }

        int counter = 0;
        foreach (ItemDetails item in m_newItems)
        {
            PlayerPrefs.SetString("InventoryManager.m_newItems[" + counter + "]", item.DB_ID);
            ++counter; // the actual item count
        }
        PlayerPrefs.SetInt("InventoryManager.m_newItems.Count", counter);
        Dbg.Log(">>>>>>>>> Saving new items state = " + counter + " new items", Dbg.NBLogType.INVENTORY);
        m_newItemsListDirty = false;

        // Collection markers are saved together with the new-item list, each guarded by its own
        // dirty flag.
        SaveNewCollectionItemsToPlayerPrefs();
    }

    //Load new item state when game launched
    public void LoadNewItemsState()
    {
        // Needs a loaded bag, because saved database ids are resolved against the dictionary.
        if (m_inventory == null || !IsLoaded)
        {
            return;
        }

        int newSizeList = PlayerPrefs.GetInt("InventoryManager.m_newItems.Count");
        Dbg.Log(">>>>>>>>> Loading new items state = " + newSizeList + " new items", Dbg.NBLogType.INVENTORY);
        if (m_newItems != null)
        {
            m_newItems.Clear();
            Messenger.Invoke("town_update_badge");  // for update the badge when load save data. 
        }
        else if (newSizeList > 0)
        {
            // The list is created only when saved entries exist; with a null list and a count of 0
            // the loop below does nothing.
            m_newItems = new List<ItemDetails>();
        }

        for (int i = 0; i < newSizeList; i++)
        {
            string key1 = "InventoryManager.m_newItems[" + i + "]";
            string dbId = PlayerPrefs.GetString(key1);
            // Saved ids no longer in the bag are skipped; for example three saved ids with one
            // item since sold restore two, and the saved count stays at 3 until the next save.
            if (m_inventory.ContainsKey(dbId))
            {
                ItemDetails item = m_inventory[dbId];
                item.isNew = true;
                m_newItems.Add(item);
                Messenger.Invoke("town_update_badge");
            }
        }
    }

    public List<ItemDetails> GetNewItems()
    {
        // Returns the manager's own list, which is null until an item is marked new or saved state
        // is loaded.
        return m_newItems;
    }

    public int GetNumOfNewItems()
    {
        if (m_newItems == null)
        {
            Dbg.Log("GetNumOfNewItems, count : 0, null", Dbg.NBLogType.COMMON_LOG);
            return 0;
        }

        Dbg.Log("GetNumOfNewItems, count : " + m_newItems.Count, Dbg.NBLogType.COMMON_LOG);
        return m_newItems.Count;
    }
    // Check whether the server id is new or not
    public bool IsNewItem(string p_itemId)
    {
        // Compares item ids with case-sensitive equality, so any copy of a new item makes this
        // true.
        if (m_newItems == null)
        {
            return false;
        }

        foreach (ItemDetails item in m_newItems)
        {
            if (item.ItemID == p_itemId)
            {
                return true;
            }
        }

        return false;
    }

    // Check whether the item is new or not
    public bool IsNewNameItem(string p_itemId)
    {
        if (m_newNameItems != null)
        {
            foreach (ItemDetails item in m_newNameItems)
            {
                if (item.ItemID == p_itemId)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public bool IsInInventoryDbId(string p_dbId)
    {
        ItemDetails item = GetByDBID(p_dbId);
        // Both checks are needed because GetByDBID returns null, not s_NULL_DATA, for unknown ids.
        return item != null && ItemManager.s_NULL_DATA != item;
    }
    public bool IsInInventoryItemId(string p_itemId)
    {
        // GetByItemID returns s_NULL_DATA on a miss and logs a warning, so every negative answer
        // also writes a log line.
        return ItemManager.s_NULL_DATA != GetByItemID(p_itemId);
    }

    public void ClearNewNameItems()
    {
        if (m_newNameItems != null)
        {
            m_newNameItems.Clear();
        }
    }

    public bool IsLoaded
    {
        get { return m_isLoaded; }
    }

    public void LoadVisual(ItemVisualManager.CompletedCB _visualLoaded = null)
    {
        // The callback waits until every atlas is loaded and SetVisual has assigned sprites to all
        // items in the bag.
        m_onVisualLoaded = _visualLoaded;
        SingletonComponent<ItemVisualManager>.Instance.LoadAllAtlas(SetVisual);
    }

    public void LoadEquipVisual(ItemVisualManager.CompletedCB _visualLoaded = null)
    {
        m_onVisualLoaded = _visualLoaded;
        // Collects the background atlas of each equipped item, skipping empty slots; when loading
        // completes, SetVisual refreshes every item in the bag.
        List<string> atlasList = new List<string>();
        foreach (Equipment.Data eData in m_playerData.Equipments)
        {
            if (eData.itemDetails == null)
            {
                Dbg.LogError("No item for this part !!! : " + eData, Dbg.NBLogType.COMMON_ERROR);
                continue;
            }
            atlasList.Add(eData.itemDetails.BGAtlasName);
        }
        SingletonComponent<ItemVisualManager>.Instance.LoadAtlasList(atlasList, SetVisual);
        atlasList.Clear();
        atlasList = null;
    }

    private void SetEquipmentVisual(bool _loaded = true)
    {
        // Uses each equipped item's current background sprite, whereas SetVisual uses each item's
        // original background sprite.
        foreach (Equipment.Data eData in m_playerData.Equipments)
        {
            ItemDetails item = eData.itemDetails;
            if (eData.itemDetails == null)
            {
                Dbg.LogError("No item for this part !!! : " + eData, Dbg.NBLogType.COMMON_ERROR);
                continue;
            }
            m_itemManager.SetItemVisual(item, item.BGSpriteName, item.Element);
        }
        if (m_onVisualLoaded != null)
        {
            m_onVisualLoaded(_loaded);
        }
    }

    private void SetVisual(bool _loaded = true)
    {
        // Applies each item's original background sprite and element, then reports the load result
        // to the stored callback.
        foreach (ItemDetails item in m_inventory.Values)
        {
            m_itemManager.SetItemVisual(item, item.OriginalBGSprite, item.Element);
        }
        if (m_onVisualLoaded != null)
        {
            m_onVisualLoaded(_loaded);
        }
    }

    public void UnloadAllVisual()
    {
        // Atlases are unloaded first, then each item's visuals, then the temporary items through
        // FreeTempItems.
        SingletonComponent<ItemVisualManager>.Instance.UnloadAllAtlas();
        foreach (ItemDetails item in m_inventory.Values)
        {
            item.UnloadVisual();

        }
        FreeTempItems();
    }

    /// <summary>
    /// Clear all and set false to isLoaded, inventory need to be init next time to be used.
    /// </summary>
    public void Unload()
    {
        // The new-item lists and base slots are not cleared here; InitManager rebuilds the base
        // slots and LoadNewItemsState rebuilds the new-item list after the next fill.
        m_inventory.Clear();
        FreeTempItems();
        m_isLoaded = false;
    }
}
