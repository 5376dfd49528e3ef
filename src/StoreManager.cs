/*
 * Runs the in-game store as a single component: it loads the server's store items, sells stamina,
 * battle points and bag slots for in-game currency through server purchases, and sells diamond
 * packs through the platform billing binding. Store items arrive through InitManager or the
 * ReEnableStore fetch; GetItems sorts them into the diamond list and the single stamina, battle
 * point and bag slot items. The diamond path starts in SelectedDiamond and continues in the
 * platform's purchaseStateChanged event. Each order is then checked by the server, and
 * ConfirmPurchase acknowledges it and moves on to the next queued order. The fields shared across
 * these steps are the current order, the receipt and JSON, the sold item's id and the stored popup
 * callbacks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Models;

public class StoreManager : SingletonComponent<StoreManager>
{
	/// <summary>
	/// Name of the parameter table read in GetItems, with the columns read from it; each row is
	/// looked up by a premium item's name.
	/// </summary>
	private static string ShopItemCSV = "ShopItem";
	private static string FreeDiamondColumn = "FREE_DIAMONDS";
	private static string PopularColumn = "MOST_POPULAR";
	private static string BestValueColumn = "BEST_VALUE";
	private static string PositionColumn = "POSITION";

#region Internal Structures

	/// <summary>
	/// The values are compared against ServerStoreItem.type in GetItems to decide which role each
	/// server item takes.
	/// </summary>
	public enum ShopItemType
	{
		Premium = 1,
		InGame = 2,
		BagSlot = 3,
		Stamina = 4,
		BattlePoint = 5,
	}

	/// <summary>
	/// Receives true once the store items were fetched, or false after the fetch retries run out.
	/// </summary>
	public delegate void CompletedCB(bool _succeed);

#endregion


#region Private Attributes

	// Default value.
	private const int m_defaultBagSlotIncrease = 5;
	private int m_defaultStaminaPrice = 5;
	private int m_defaultBattlePointPrice = 1;

	/// <summary>
	/// An empty string means no bag slot item has been found yet; GetItems and BuyBagSlots both
	/// test for this.
	/// </summary>
	private string m_bagSlotsID = string.Empty;
	private ServerStoreItem m_stamina;
	private ServerStoreItem m_battlePoint;
	private ServerStoreItem m_bagSlotsServer;

	/// <summary>
	/// The diamond cost worked out by InventoryExcess; OnInventoryExcessBuy compares it with the
	/// player's balance.
	/// </summary>
	private int m_numberOfDiamonds = 0;

	/// <summary>
	/// The server db_id of the item being bought. PurchaseAndroidOrder and RetryPurchase send it
	/// with the receipt so the server can credit the right pack.
	/// </summary>
	private string m_IDofSoldItem = string.Empty;

	private bool m_productReceived = false;
	/// <summary>
	/// The signature and signed data of the latest platform transaction. RetryPurchase sends the
	/// same pair again.
	/// </summary>
	private string m_receipt = "";
	private string m_json = "";

	private bool m_enableShop = true;

	private Services m_services;

	private PlayerData m_playerData;

	private List<string> m_productsId = new List<string>();

	private List<string> m_prices;
	private List<ServerStoreItem> m_storeItems;
	private List<ServerStoreItem> m_diamondItems;

	// Local data
	public struct ProductInfo
	{
		public string ProductIdentifier{ get; private set; }
		public string Title{ get; private set; }
		public string Description{ get; private set; }

		public string Price{ get; private set; }
		public string CurrencySymbol{ get; private set; }
	}

	private List<ProductInfo> m_productInfo;

	// Function ptr to call after shop is complete.
	private CompletedCB m_completeCB;

	// retry mechanism
	private int retryCount = 0;
	/// <summary>
	/// retryCount is used by OnGetStoreItemFailed, and the purchase paths reset it to 0. With a
	/// maximum of 5, a failed fetch is retried while the count is 0 through 5, so the seventh
	/// failure in a row gives up.
	/// </summary>
	private int retryCountMax = 5;

	private int retryProductID = 0;
	private int retryReceipt = 0;

	// Call when fail.
	private PopupCallback m_onFail;
	private PopupCallback m_onBack;
	private PopupCallback m_onDiamondBuy;

	// Callback for Inventory Excess.
	private PopupCallback m_onInventoryExcessPurchase;
	private PopupCallback m_onInventoryExcessCancel;

	// Callback to call after bag slot successfully purchased
	private PopupCallback m_onBagSlotBuySuccess;
	private PopupCallback m_onBagSlotBuyFail;

	// Bagslot buy amount
	private int m_bagSlotsToPurchase = 1;

	// To save the last diamond shop openning.
	private string m_lastHintMsg = string.Empty;
	/// <summary>
	/// The hint and minimum of the last diamond shop opened, so ShowPreviousDiamondsShop can reopen
	/// it with the same filter.
	/// </summary>
	private int m_lastMinimumDiamond = 1;

#endregion

#region Android Purchase Instances

	/// <summary>
	/// Orders parsed from one platform transaction. currentOrder is the one being validated, and a
	/// non-null currentOrder blocks new transactions.
	/// </summary>
	private List<AndroidIAPOrder> m_orders = new List<AndroidIAPOrder>();
	private AndroidIAPOrder currentOrder = null;

#endregion

#region Public properties
	public bool IsEnabled { get { return m_enableShop; } }
#endregion


#region Unity Functions

	/// <summary>
	/// The product info list is created here so SetDiamondsPrice can loop over it before any
	/// entries arrive.
	/// </summary>
	void Awake() {
		m_productInfo = new List<ProductInfo>();
	}

#endregion

// ############################################################
#region Public Functions

	public int BagSlotsPrice { get { return m_bagSlotsServer != null ? (int)m_bagSlotsServer.price : m_defaultBagSlotIncrease; } }
	/// <summary>
	/// Each of these price properties falls back to a default when the server sent no item of that
	/// type. The server price is cast to int, so any fractional part is dropped.
	/// </summary>
	public int StaminaPrice { get { return m_stamina != null ? (int) m_stamina.price : m_defaultStaminaPrice; } }
	public int BattlePointPrice { get { return m_battlePoint != null ? (int)m_battlePoint.price : m_defaultBattlePointPrice; } }

	/// <summary>
	/// The steps run in order: look up services and player data, split the given items, and then
	/// mark the shop enabled. A failure in GetItems would leave the shop in its earlier enabled
	/// state.
	/// </summary>
	public void InitManager(List<ServerStoreItem> _storeItems) {

		NBProfiler.BeginTask("[STORE_MANAGER][INIT_MANAGER]");

		m_services = SingletonComponent<Services>.Instance;

		if (SingletonComponent<PlayerDataManager>.Instance != null) {
			m_playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
		}

		m_storeItems = _storeItems;
		GetItems();
		RequestProductData();

		m_enableShop = true;

		Dbg.Log(" STORE : --> OnGetStoreItemSuccessful <--", Dbg.NBLogType.STORE);

		NBProfiler.EndTask("[STORE_MANAGER][INIT_MANAGER]");
	}

	public bool CanMakePayment ()
	{
		return ValladorPlatformBinding.IsPaymentSupported();
	}

	/// <summary>
	/// Starts a profiler task that is only ended in OnGetStoreItemSuccessful or after the last
	/// failed retry. If Services is missing, the shop is disabled and the callback is never
	/// invoked.
	/// </summary>
	public void ReEnableStore(CompletedCB _completeCB) {

		NBProfiler.BeginTask("[STORE_MANAGER][INIT_MANAGER]");

		m_completeCB = _completeCB;

		m_services = SingletonComponent<Services>.Instance;

		if (SingletonComponent<PlayerDataManager>.Instance != null) {
			m_playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
		}

		if (m_services != null) {
			m_services.GetStoreItems(
				new Services.ServiceHandle.ServiceCompleteCallback(OnGetStoreItemSuccessful),
				new Services.ServiceHandle.ServiceErrorCallback(OnGetStoreItemFailed)
			);
		}
		else {
			Dbg.LogError(" --> Disable Shop <-- ", Dbg.NBLogType.STORE);
			m_enableShop = false;
		}
	}

	public List<ServerStoreItem> Diamonds { get { return m_diamondItems; } }

	private void RequestProductData() {
		Dbg.Log("STORE : Requesting ProductData.", Dbg.NBLogType.STORE);
	}

	/// <summary>
	/// Joins product info to diamond items by product id and sets each label to the currency symbol
	/// followed by the price; for example, "$" and "0.99" give "$0.99". Items with no matching
	/// product keep their old label.
	/// </summary>
	private void SetDiamondsPrice() {

		if (!m_enableShop) {
			return;
		}

		string log = string.Empty;

		foreach ( ProductInfo info in m_productInfo)
		{
			string priceString = info.CurrencySymbol + info.Price;
			foreach (ServerStoreItem d in m_diamondItems) 
			{
				if ( info.ProductIdentifier == d.productId)
				{
					d.priceLabel = priceString;

					log = log + d.productId + " " + priceString;
				}
			}
		}

		m_productReceived = true;

		Dbg.LogWarn(" --> Shop Enable ?price Set : " + log, Dbg.NBLogType.STORE);
	}


	/// <summary>
	/// Only the first server item of the battle point, stamina and bag slot types is kept. These
	/// fields are not cleared here, so a later reload keeps the items found first. Premium items
	/// get their extra columns from the parameter table and are collected into a fresh diamond
	/// list, which is then sorted by position.
	/// </summary>
	private void GetItems() {
		string p_logString = string.Empty;

		m_diamondItems = new List<ServerStoreItem>(m_storeItems.Count);
		NBBinaryFormat shopItemParams = ParameterManager.Instance.GetParametersFor(ShopItemCSV);

		foreach (ServerStoreItem item in m_storeItems) {
			if (item.type == ((int) ShopItemType.BattlePoint)) {
				if (m_battlePoint == null) {
					m_battlePoint = item;
					Dbg.LogWarn(" Got the battle point ID : " + m_battlePoint.db_id, Dbg.NBLogType.STORE);
				}
			}
			if (item.type == ((int)ShopItemType.Stamina)) {
				if (m_stamina == null) {
					m_stamina = item;
					Dbg.LogWarn(" Got the stamina ID : " + m_stamina.db_id, Dbg.NBLogType.STORE);
				}
			}
			if (item.type == ((int)ShopItemType.BagSlot)) {
				if (m_bagSlotsID == string.Empty) {
					m_bagSlotsServer = item;
					m_bagSlotsID = item.db_id;
					Dbg.LogWarn(" Got the BagSlots ID : " + m_bagSlotsID, Dbg.NBLogType.STORE);
				}
			}
			if (item.type == ((int)ShopItemType.Premium)) 
			{
				item.freeDiamonds = shopItemParams.GetDataGeneric<int>(item.name, FreeDiamondColumn);
				item.popular = shopItemParams.GetDataGeneric<int>(item.name, PopularColumn) > 0;
				item.bestValue = shopItemParams.GetDataGeneric<int>(item.name, BestValueColumn) > 0;
				item.positionIndex = shopItemParams.GetDataGeneric<int> (item.name, PositionColumn);
				p_logString += item.db_id + "  " + item.productId + "\n";
				m_diamondItems.Add(item);
				m_productsId.Add(item.productId);
			}
		}

		m_diamondItems.Sort (SortDiamondItems);

		Dbg.Log("STORE : --> Got items from MSServer <-- " + p_logString, Dbg.NBLogType.STORE);
	}

	/// <summary>
	/// Orders null items first, then the rest by ascending positionIndex; items at positions 3, 1
	/// and 2 come out as 1, 2, 3. SelectedDiamond's index refers to this order.
	/// </summary>
	static int SortDiamondItems (ServerStoreItem p_item1, ServerStoreItem p_item2)
	{
		if (p_item1 == null)
		{
			if (p_item2 == null) return 0;
			else return -1;
		}
		
		if (p_item2 == null) return 1;

		return p_item1.positionIndex.CompareTo(p_item2.positionIndex);
	}

	/// <summary>
	/// The completion callback runs before m_enableShop is set back to true, so a caller that reads
	/// IsEnabled inside the callback sees the earlier value.
	/// </summary>
	void OnGetStoreItemSuccessful(Services.ServiceHandle _handle) {

		m_storeItems = (List<ServerStoreItem>)_handle.returnValue;

		GetItems();

		if (m_completeCB != null) {
			m_completeCB(true);
		}
		
		RequestProductData();
		

		m_enableShop = true;
		Dbg.Log(" STORE : --> OnGetStoreItemSuccessful <--", Dbg.NBLogType.STORE);

		NBProfiler.EndTask("[STORE_MANAGER][INIT_MANAGER]");
	}

	/// <summary>
	/// Each failure triggers a new fetch until the count passes the maximum. The final failure
	/// reports false, ends the profiler task and disables the shop.
	/// </summary>
	void OnGetStoreItemFailed(Services.ServiceHandle _handle, string _error) {
		if (retryCount <= retryCountMax) {
			if (m_services != null) {
				m_services.GetStoreItems(
				new Services.ServiceHandle.ServiceCompleteCallback(OnGetStoreItemSuccessful),
				new Services.ServiceHandle.ServiceErrorCallback(OnGetStoreItemFailed)
				);
			}
		}
		else {
			if (m_completeCB != null) {
				m_completeCB(false);
			}

			NBProfiler.EndTask("[STORE_MANAGER][INIT_MANAGER]");
			m_enableShop = false;
		}

		retryCount++;

		Dbg.LogError(" STORE : --> OnGetStoreItemFailed <-- " + ServiceCalls.ServiceCallUtils.GetErrorMessage(_handle), Dbg.NBLogType.STORE);
	}

#region Update PlayerData

	/// <summary>
	/// The returned character details are copied into the player data only when they carry a
	/// non-empty vallador_id. The main menu stats are then refreshed so the new balances show.
	/// </summary>
	void UpdatePlayerData(Services.ServiceHandle _handle) {
		PurchaseDetails details = (PurchaseDetails)_handle.returnValue;

		m_playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();

		if ( m_playerData != null ) {

			if (details.characterAccountDetails != null && details.characterAccountDetails.vallador_id != string.Empty) {
				details.characterAccountDetails.ToPlayerData(ref m_playerData);
			}

			if (null != MainMenu.Instance ) {
				MainMenu.Instance.RefreshPlayerStats();
			}
		}
	}

#endregion

#region Diamonds UI

	/// <summary>
	/// Set as m_onFail, so a failed platform purchase reopens the diamond shop with no hint and no
	/// minimum.
	/// </summary>
	void OnBuyDiamondFail() {
		ShowDiamondsShop(m_onDiamondBuy, m_onBack, null, 1);
	}

	public void ShowDiamondsShop(PopupCallback _onBuy = null, PopupCallback _onBack = null, string p_hintMsg = null, int p_minimumDiamond = 1) {

		// The checks run in order: payment support, then the IAP ban flag set by
		// HandleDiamondPurchaseFail, then the shop flag. Only the first two tell the player why
		// the shop stayed closed.
		if (!CanMakePayment())
		{
			UIPopupController.Instance.ShowOKPopupMSG("shop_header", "shop_diamonds_not_available", _onBack);
			return;
		}

		if ( SingletonComponent<PlayerDataManager>.Instance.GetPlayerData().m_userData.isBanFromIAP )
		{
			UIPopupController.Instance.ShowServerError("cancelled_purchase", _onBack, 706);
			return;
		}
		
		if (!m_enableShop) {
			return;
		}

		ShowAllDiamonds();

		// Hides the packs too small to cover the needed amount. For example, a minimum of 120
		// hides a 100-diamond pack and keeps a 150-diamond pack. ShowAllDiamonds first clears any
		// earlier hiding.
		if ( p_minimumDiamond > 1 ) {

			foreach ( ServerStoreItem d in m_diamondItems ) {

				if ( d.denomination < p_minimumDiamond ) {
					d.isHidden = true;
				}
			}
		}

		m_onDiamondBuy = _onBuy;
		m_onBack = _onBack;

		// The stored callbacks and the hint and minimum let later failure and retry handlers
		// reopen this same shop view.
		m_onFail = new PopupCallback(OnBuyDiamondFail);

		m_lastHintMsg = p_hintMsg;
		m_lastMinimumDiamond = p_minimumDiamond;

		UIPopupController.Instance.ShowDiamondShop(new PopupCallback(OnBack), p_hintMsg);
	}

	public void SelectedDiamond(int _index) {

		if (!m_enableShop) {
			return;
		}

		// The index refers to the list after SortDiamondItems has ordered it.
		if ( _index < 0 || _index >= m_diamondItems.Count ) {

			Dbg.LogError("Wrong item selected", Dbg.NBLogType.STORE);
			return;
		}

		ServerStoreItem item = m_diamondItems[_index];
		if ( !CanMakePayment() )
		{
			Dbg.LogWarn("Cannot make payment right now.", Dbg.NBLogType.STORE);
			return;
		}
		
		string productId = item.productId;
		string androidProductId = item.androidProductID;
		// The db_id is kept so that, once the platform reports the transaction, the server
		// receives the right item id.
		m_IDofSoldItem = item.db_id;

		UIPopupController.Instance.ShowLoadingPopup("shop_header", "shop_buying_item");
		Dbg.Log(" Purchasing product ... " + productId + " Android productID : " + androidProductId, Dbg.NBLogType.STORE);

		ValladorPlatformBinding.RequestPurchaseV3(androidProductId);
		
		// Set to 1 while a platform purchase is open. PurchaseSuccessful, PurchaseCancelled,
		// PurchaseFailed and the server purchase handlers set it back to 0.
		PlayerPrefs.SetInt("StoreManager.IsMakingPurchase", 1);
	}
#endregion

#region Diamonds Handlings

	/// <summary>
	/// Runs the caller's back callback at most once, because it is cleared right after the call.
	/// </summary>
	void OnBack() {
		UIPopupController.Instance.HideLoadingPopup(true);
		if (m_onBack != null) {
			m_onBack();
			m_onBack = null;
		}
		Dbg.Log(" --> Close Diamonds PopUp <-- ", Dbg.NBLogType.STORE);
	}

#endregion

#region Stamina UI

	public void ShowInsufficientStaminaShop() {
		ShowStaminaShop("dungeon_prompt_not_enough_stamina");
	}

	public void ShowStaminaShop(string hintMsg = null) {

		if (!m_enableShop) {
			return;
		}

		UIPopupController.Instance.ShowShopStamina(hintMsg, new PopupCallback(OnStaminaYes), new PopupCallback(OnStaminaNo));
	}

	/// <summary>
	/// Both auto-buy methods skip the confirmation popup and go straight to the purchase handler.
	/// </summary>
	public void AutoBuyStamina() {
		OnStaminaYes();
	}

	public void AutoBuyBattlePoint() {
		OnBattlePointYes();
	}

#endregion

#region Stamina Handlings
	/// <summary>
	/// Buys one stamina unit from the server with an empty receipt and JSON. The diamond path sends
	/// the platform receipt instead. Without Services, nothing is shown and no callback runs.
	/// </summary>
	void OnStaminaYes() {
		retryCount = 0;

		if (m_stamina == null) {
			Dbg.LogError("Stamina storeItem was not initialized.", Dbg.NBLogType.STORE);
			return;
		}

		if (m_services != null) {
			UIPopupController.Instance.ShowLoadingPopup("shop_header", "shop_buying_stamina");

			m_services.Purchase(
				m_services.ValladorId,
				m_services.DeviceId,
				m_stamina.db_id,
				string.Empty,
				1,
				string.Empty,
				new Services.ServiceHandle.ServiceCompleteCallback(OnBuyStaminaSuccess),
				new Services.ServiceHandle.ServiceErrorCallback(OnBuyStaminaFailed)
			);

			Dbg.Log(" --> Buying Stamina <-- ", Dbg.NBLogType.STORE);
		}
	}

	void OnStaminaNo() {
		Dbg.Log(" --> Close Stamina PopUp <-- ", Dbg.NBLogType.STORE);
	}

	/// <summary>
	/// Local notifications are cleared and registered again after the new stamina arrives, so they
	/// reflect the new value.
	/// </summary>
	void OnBuyStaminaSuccess(Services.ServiceHandle _handle) {
		UIPopupController.Instance.HideLoadingPopup(true);

		UpdatePlayerData(_handle);

		if ( m_playerData != null ) {
			int a = m_playerData.m_userData.stamina;
			Dbg.Log(" --> Buying stamina from server SUCCEED New stamina : " + a + " <-- ", Dbg.NBLogType.STORE);
		}

		if (SingletonComponent<NotifyManager>.Instance != null) {
			SingletonComponent<NotifyManager>.Instance.ClearLocalNotification(); 
			SingletonComponent<NotifyManager>.Instance.RegisterAllLocalNotifications();	
		}	

		UIPopupController.Instance.ShowShopStaminaSuccess();

	}

	/// <summary>
	/// A null handle only gets logged, and no popup is shown.
	/// </summary>
	void OnBuyStaminaFailed(Services.ServiceHandle _handle, string _error) {

		UIPopupController.Instance.HideLoadingPopup(true);
		Dbg.LogError("StoreManager::OnBuyStaminaFailed " + ServiceCalls.ServiceCallUtils.GetErrorMessage(_handle), Dbg.NBLogType.STORE);

		// If _handle is null, it's usually because we are unable to be connected to the Server.
		if (_handle != null) {
			if (_handle.IsNoInternet()) {
				UIPopupController.Instance.ShowNoNetMessage(null);
				return;
			}

			switch ((ServiceResponseCodes)_handle.nReturnCode) {
			// The false flag passed to the popup here is true in the not-enough-currency case
			// below.
			case ServiceResponseCodes.EXCEPTION_SHOP_MAX_STAMINA:	// Over limit
				
				UIPopupController.Instance.ShowShopStaminaFailed("shop_max_stamina", false);

				if (_handle != null && _handle.returnJson != null && _handle.returnJson.HasField("data")) {
					
					JSONObject data = _handle.returnJson["data"];
					if (data != null)
					{
						// Each value starts from the local settings or player data and is replaced
						// only by the fields the server's data object holds. The reset interval
						// and the current stamina are then pushed to the settings and the main
						// menu.
						float resetTime = GLOBAL.GAME_SETTINGS.stamina_reset_time;
						float nextStaminaIncrement = resetTime;
						int currentStamina = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData().m_userData.stamina;
						
						
						if (data.HasField("interval_increment")) {resetTime = (float)data["interval_increment"].n;}
						if (data.HasField("current_stamina"))	{currentStamina = (int)data["current_stamina"].n;}
						if (data.HasField("next_increment"))	{nextStaminaIncrement= (float)data["next_increment"].n;}
						Dbg.Log("new stamina values from server are - Interval_increment: " + resetTime + " current_stamina: " + currentStamina + " next_increment: " + nextStaminaIncrement, Dbg.NBLogType.COMMON_LOG);

						GLOBAL.GAME_SETTINGS.stamina_reset_time = resetTime;
						MainMenu.Instance.SetStaminaValue(currentStamina);
						MainMenu.Instance.SyncStaminaCountDown();
					}
				}
				break;
			case ServiceResponseCodes.EXCEPTION_NOT_ENOUGH_CURRENCY:	// Lack of Diamond
				UIPopupController.Instance.ShowShopStaminaFailed("shop_buy_stamina_failed", true);
				break;
			default:
				UIPopupController.Instance.ShowServerGenericError(null, _handle.nReturnCode);
				break;
			}
		}
	}

#endregion

#region BattlePoint UI

	public void ShowInsufficientBattlePointShop() {
		ShowBattlePointShop("dungeon_prompt_not_enough_battlepoint");
	}

	public void ShowBattlePointShop(string hintMsg = null) {

		if (!m_enableShop) {
			return;
		}

		UIPopupController.Instance.ShowShopBattlePoint(hintMsg, new PopupCallback(OnBattlePointYes), new PopupCallback(OnBattlePointNo));
	}

#endregion

#region BattlePoint Handlings

	/// <summary>
	/// Same flow as OnStaminaYes, but for the battle point item.
	/// </summary>
	void OnBattlePointYes() {
		retryCount = 0;

		if (m_battlePoint == null) {
			Dbg.LogError("BattlePoint storeItem was not initialized.", Dbg.NBLogType.STORE);
			return;
		}

		if (m_services != null) {
			UIPopupController.Instance.ShowLoadingPopup("shop_header", "shop_buying_battlepoint");

			m_services.Purchase(
				m_services.ValladorId,
				m_services.DeviceId,
				m_battlePoint.db_id,
				string.Empty,
				1,
				string.Empty,
				new Services.ServiceHandle.ServiceCompleteCallback(OnBuyBattlePointSuccess),
				new Services.ServiceHandle.ServiceErrorCallback(OnBuyBattlePointFailed)
			);

			Dbg.Log(" --> Buying BattlePoint <-- ", Dbg.NBLogType.STORE);
		}
	}
	
	void OnBattlePointNo() {
		Dbg.Log(" --> Close BattlePoint PopUp <-- ", Dbg.NBLogType.STORE);
	}

	/// <summary>
	/// The "battlepoints_update_points" message tells listeners to redraw after the player data has
	/// been updated.
	/// </summary>
	void OnBuyBattlePointSuccess(Services.ServiceHandle _handle) {
		UIPopupController.Instance.HideLoadingPopup(true);

		UpdatePlayerData(_handle);

		if ( m_playerData != null ) {
			int a = m_playerData.m_userData.shield;
			Dbg.Log(" --> Buying battle point from server SUCCEED New battle point : " + a + " <-- ", Dbg.NBLogType.STORE);
		}

		if (SingletonComponent<NotifyManager>.Instance != null) {
			SingletonComponent<NotifyManager>.Instance.ClearLocalNotification(); 
			SingletonComponent<NotifyManager>.Instance.RegisterAllLocalNotifications();	
		}	

		UIPopupController.Instance.ShowShopBattlePointSuccess();

		Messenger.Invoke("battlepoints_update_points");
	}

	void OnBuyBattlePointFailed(Services.ServiceHandle _handle, string _error) {
		
		UIPopupController.Instance.HideLoadingPopup(true);
		Dbg.LogError("StoreManager::OnBuyBattlePointFailed " + ServiceCalls.ServiceCallUtils.GetErrorMessage(_handle), Dbg.NBLogType.STORE);
		
		// If _handle is null, it's usually because we are unable to be connected to the Server.
		if (_handle != null) {
			if (_handle.IsNoInternet()) {
				UIPopupController.Instance.ShowNoNetMessage(null);
				return;
			}

			switch ((ServiceResponseCodes)_handle.nReturnCode) {
			// Besides the reset interval, this case writes the server's shield count and next
			// increment time into the player data, then broadcasts the update.
			case ServiceResponseCodes.EXCEPTION_STORE_MAX_SHIELDS:	// Over limit
				
				UIPopupController.Instance.ShowShopBattlePointFailed("shop_max_battlepoint", false);
				if (_handle != null && _handle.returnJson != null && _handle.returnJson.HasField("data")) {
					
					JSONObject data = _handle.returnJson["data"];
					if (data != null)
					{
						int resetTime = GLOBAL.GAME_SETTINGS.shields_reset_time;
						int nextPointIncrement = resetTime;
						int currentPoint = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData().m_userData.shield;
						if (data.HasField("interval_increment"))	{resetTime = (int)data["interval_increment"].n;}
						if (data.HasField("current_shields"))		{currentPoint = (int)data["current_shields"].n;}
						if (data.HasField("next_increment"))		{nextPointIncrement = (int) data["next_increment"].n;}
						
						Dbg.Log("new battle point values from server are - Interval_increment: " + resetTime + " current_shield: " + currentPoint + " next_increment: " + nextPointIncrement, Dbg.NBLogType.COMMON_LOG);
						
						GLOBAL.GAME_SETTINGS.shields_reset_time = resetTime;
						SingletonComponent<PlayerDataManager>.Instance.GetPlayerData().m_userData.shield = currentPoint;
						SingletonComponent<PlayerDataManager>.Instance.GetPlayerData().m_userData.timeNextShield = nextPointIncrement;
						Messenger.Invoke("battlepoints_update_points");
					}
				}
				break;

			case ServiceResponseCodes.EXCEPTION_NOT_ENOUGH_CURRENCY:	// Lack of Diamond
				UIPopupController.Instance.ShowShopBattlePointFailed("shop_buy_battlepoint_failed", true);
				break;
			default:
				UIPopupController.Instance.ShowServerGenericError(null, _handle.nReturnCode);
				break;
			}
		}
	}

#endregion

#region BagSlots UI

	/// <summary>
	/// The count goes back to 1 because InventoryExcess may have left a larger one. If one more
	/// increment would pass the slot limit, only a limit message is shown.
	/// </summary>
	public void ShowBagSlotsShop(PopupCallback p_customizedOnNoCb = null) {
		
		if (!m_enableShop) {
			return;
		}

		// Set back the value to default
		m_bagSlotsToPurchase = 1;
		if (SingletonComponent<InventoryManager>.Instance.MaxSpace + GLOBAL.GAME_SETTINGS.store_bag_slot_increase_amount > GLOBAL.GAME_SETTINGS.slot_limitation) {
			UIPopupController.Instance.ShowOKPopupMSG("common_info", "reach_slot_limitation");
		}
		else if(p_customizedOnNoCb != null) {
			UIPopupController.Instance.ShowShopBagSlots(new PopupCallback(OnBagSlotsYes), p_customizedOnNoCb);
		}
		else {
			UIPopupController.Instance.ShowShopBagSlots(new PopupCallback(OnBagSlotsYes), new PopupCallback(OnBagSlotsNo));
		}
	}

#endregion


#region BagSlots Handlings
	/// <summary>
	/// Buys m_bagSlotsToPurchase units of the bag slot item. The given callbacks are stored for the
	/// success and failure handlers, and any earlier ones are replaced.
	/// </summary>
	private void BuyBagSlots(PopupCallback _onBuy = null, PopupCallback _onFail = null) {

		retryCount = 0;

		if (m_bagSlotsID == string.Empty) {
			Dbg.LogError("BagSlot ID was not initialized.", Dbg.NBLogType.STORE);
			return;
		}

		m_onBagSlotBuySuccess = _onBuy;
		m_onBagSlotBuyFail = _onFail;

		if (m_services != null) {
			UIPopupController.Instance.ShowLoadingPopup("shop_header", "shop_buying_bagslots");

			m_services.Purchase(
				m_services.ValladorId,
				m_services.DeviceId,
				m_bagSlotsID,
				string.Empty,
				m_bagSlotsToPurchase,
				string.Empty,
				new Services.ServiceHandle.ServiceCompleteCallback(OnBuyBagSlotsSuccess),
				new Services.ServiceHandle.ServiceErrorCallback(OnBuyBagSlotsFailed)
			);

			Dbg.Log(" --> Buying BagSlots <-- ", Dbg.NBLogType.STORE);
		}
	}

	void AutoBuyBagSlots() {
		OnBagSlotsYes();
	}

	/// <summary>
	/// When the inventory view exists, UpdateSlotInfo is passed as the success callback. In that
	/// case OnBuyBagSlotsSuccess calls it instead of showing its own success popup.
	/// </summary>
	void OnBagSlotsYes() {

		// Null reference check
		if (MainMenu.Instance.inventory == null) {
			Dbg.LogWarn("The MainMenu.Instance.inventory is null, unable to update slot max number immediately", Dbg.NBLogType.COMMON_WARNING);
			BuyBagSlots();
		}
		else {
			BuyBagSlots(new PopupCallback(UpdateSlotInfo));
		}
	}

	void UpdateSlotInfo() {
		MainMenu.Instance.inventory.UpdateSlotsInfo();
	}

	void OnBagSlotsNo() {
		Dbg.Log(" --> Close Buy bag slots PopUp <-- ", Dbg.NBLogType.STORE);
	}

	/// <summary>
	/// The stored success callback replaces the default success popup.
	/// </summary>
	void OnBuyBagSlotsSuccess(Services.ServiceHandle _handle) {
		UIPopupController.Instance.HideLoadingPopup(true);

		UpdatePlayerData(_handle);

		InventoryManager inventory = SingletonComponent<InventoryManager>.Instance;

		Dbg.Log(" --> Buying Bag Slots from server SUCCEED" +
			"\nInventoryMgr : " + inventory.OccupiedSpace + "/" + inventory.MaxSpace
			, Dbg.NBLogType.STORE
		);

		if (m_onBagSlotBuySuccess != null) {
			Dbg.Log(" Callback for Bag Slots ", Dbg.NBLogType.STORE);
			m_onBagSlotBuySuccess();
		}
		else {
			UIPopupController.Instance.ShowShopBagSlotsSuccess();
		}
	}

	/// <summary>
	/// The caller's fail callback is given to the popups, or called directly for other errors. The
	/// generic failure popup appears only when no callback was stored. A null handle shows nothing.
	/// </summary>
	void OnBuyBagSlotsFailed(Services.ServiceHandle _handle, string _error) {

		UIPopupController.Instance.HideLoadingPopup(true);

		if (_handle != null) {

			if (_handle.IsNoInternet()) {
				UIPopupController.Instance.ShowNoNetMessage(m_onBagSlotBuyFail);
			}
			else {
				if (_handle.nReturnCode == (int)ServiceResponseCodes.EXCEPTION_NOT_ENOUGH_CURRENCY) {
					// AutoBuyBagSlots starts the purchase again through OnBagSlotsYes, keeping the
					// current m_bagSlotsToPurchase.
					UIPopupController.Instance.ShowShopBagSlotsFailed("not_enough_premium", new PopupCallback(AutoBuyBagSlots), m_onBagSlotBuyFail);
				}
				else if (_handle.nReturnCode == (int)ServiceResponseCodes.EXCEPTION_SHOP_MAX_BAGSLOTS) {
					UIPopupController.Instance.ShowOKPopupMSG("common_info", "reach_slot_limitation", m_onBagSlotBuyFail);
				}
				else {
					if (m_onBagSlotBuyFail != null) {
						m_onBagSlotBuyFail();
					}
					else {
						UIPopupController.Instance.ShowShopBagSlotsFailed("shop_buy_bagslots_failed", null);
					}
				}
			}
		}
	}
#endregion

#region Inventory Excess UI

	/// <summary>
	/// Works out how many bag slot units cover the needed space, clamped to the slot limit, and
	/// their diamond cost. It then asks the player to confirm.
	/// </summary>
	public void InventoryExcess(int _bagSlotsNeeded, PopupCallback _onPurchased, PopupCallback _onCancel) {

		if (!m_enableShop) {
			return;
		}

		int bagIncrement = GLOBAL.GAME_SETTINGS.store_bag_slot_increase_amount;

		// Set back to Default value if no key found in global
		if (bagIncrement == 0)
		{
			// Falls back to 5 when the setting reads 0, which also keeps the division below from
			// dividing by zero.
			bagIncrement = m_defaultBagSlotIncrease;
		}
		
		// Check if the remaining inventory space will not reach the limitation
		int futureMaxSpace = SingletonComponent<InventoryManager>.Instance.MaxSpace + _bagSlotsNeeded;
		// Example: with MaxSpace 40, 12 slots needed and a limit of 50, the future size 52 is over
		// the limit, so the need drops to 10.
		if (futureMaxSpace > GLOBAL.GAME_SETTINGS.slot_limitation) {
			_bagSlotsNeeded = GLOBAL.GAME_SETTINGS.slot_limitation - SingletonComponent<InventoryManager>.Instance.MaxSpace;
		}

		// Rounds up to whole units. With an increment of 5, a need of 10 gives 2 units, or 10
		// slots; a need of 11 gives 3 units, or 15 slots. The diamond cost is the unit count times
		// the server price.
		int numOfBagSlotsToBuy = Mathf.CeilToInt((float)_bagSlotsNeeded / bagIncrement);
		int bagSlotIncrease = numOfBagSlotsToBuy * bagIncrement;
		m_numberOfDiamonds = numOfBagSlotsToBuy * (int)m_bagSlotsServer.price;

		string rawMsg = SingletonComponent<NBLocalization>.Instance.Get("inventory_excess_content");
		// The localized text takes the slot increase as {0} and the diamond cost as {1}.
		string msg = string.Format(rawMsg, bagSlotIncrease, m_numberOfDiamonds);

		m_onInventoryExcessPurchase = _onPurchased;
		m_onInventoryExcessCancel = _onCancel;

		// Save the number of bag slots to purchase
		m_bagSlotsToPurchase = numOfBagSlotsToBuy;

		UIPopupController.Instance.ShowMediumPopupMSG(
			"inventory_excess_header",
			msg,
			new PopupCallback(OnInventoryExcessBuy),
			m_onInventoryExcessCancel);
	}

	/// <summary>
	/// When the balance is short, the diamond shop opens filtered to packs of at least the cost.
	/// OnInventoryExcessBuySuccess is the buy callback, so the bag purchase continues once diamonds
	/// arrive.
	/// </summary>
	void OnInventoryExcessBuy() {	// Continue to buy button handle
		
		// If user don't have enough diamond
		if (m_playerData.m_userData.premiumCurrency < m_numberOfDiamonds) {
			ShowDiamondsShop(new PopupCallback(OnInventoryExcessBuySuccess), m_onInventoryExcessCancel, "shop_buy_bagslots_failed", m_numberOfDiamonds);
		}
		else {	// Can buy straight away
			OnInventoryExcessBuySuccess();
		}
	}

	/// <summary>
	/// Uses the purchase and cancel callbacks stored by InventoryExcess, and the unit count it
	/// saved.
	/// </summary>
	void OnInventoryExcessBuySuccess() {
		BuyBagSlots(m_onInventoryExcessPurchase, m_onInventoryExcessCancel);
	}
#endregion

	public void ShowAllDiamonds() {
		foreach (ServerStoreItem d in m_diamondItems) {
			d.isHidden = false;
		}
	}

#endregion

	#region Android Billing Listeners
		/// <summary>
		/// Each handler added here is removed in OnDisable. Without the matching removal, a later
		/// re-enable would add them again and every event would be handled twice.
		/// </summary>
		void OnEnable () 
		{
			CanMakePayment();
			//link billing specific events
			ValladorPlatformManager.OnPurchaseStateChanged += purchaseStateChanged;
			ValladorPlatformManager.OnPurchaseUserCancelled += purchaseUserCancelled;
			ValladorPlatformManager.OnPurchaseItemUnavailable += purchaseItemUnavailable;
			ValladorPlatformManager.OnPurchaseOtherError += purchaseOtherError;
		}

		void OnDisable () 
		{
			//unlink billing specific events
			ValladorPlatformManager.OnPurchaseStateChanged -= purchaseStateChanged;
			ValladorPlatformManager.OnPurchaseUserCancelled -= purchaseUserCancelled;
			ValladorPlatformManager.OnPurchaseItemUnavailable -= purchaseItemUnavailable;
			ValladorPlatformManager.OnPurchaseOtherError -= purchaseOtherError;
		}

#endregion

	#region Handle Purchase outcome

	/// <summary>
	/// Clears m_onFail so a later failure does not reopen the diamond shop.
	/// </summary>
	private void PurchaseSuccessful() {
		PlayerPrefs.SetInt("StoreManager.IsMakingPurchase", 0);
		UIPopupController.Instance.HideLoadingPopup(true);
		UIPopupController.Instance.ShowOKPopupMSG("shop_header", "shop_purchase_succeed");
		m_onFail = null;

		Dbg.Log(" --> Purchase Successfull <-- ", Dbg.NBLogType.STORE);
	}

	/// <summary>
	/// Calls the stored back callback but does not clear it, unlike OnBack.
	/// </summary>
	private void PurchaseCancelled(string _error) {
		PlayerPrefs.SetInt("StoreManager.IsMakingPurchase", 0);
		UIPopupController.Instance.HideLoadingPopup(true);
		UIPopupController.Instance.ShowOKPopupMSG("shop_header", "shop_purchase_cancelled");

		if (m_onBack != null) {
			m_onBack();
		}
		Dbg.LogWarn(" --> Purchase Cancelled <-- " + _error, Dbg.NBLogType.COMMON_WARNING);
	}

	/// <summary>
	/// m_onFail was set by ShowDiamondsShop to OnBuyDiamondFail, so a failure reopens the diamond
	/// shop.
	/// </summary>
	private void PurchaseFailed(string _error) {
		PlayerPrefs.SetInt("StoreManager.IsMakingPurchase", 0);
		UIPopupController.Instance.HideLoadingPopup(true);
		UIPopupController.Instance.ShowOKPopupMSG("shop_error", "shop_purchase_failed");

		if (m_onFail != null) {
			m_onFail();
		}

		Dbg.LogError(" --> Purchase failed <-- " + _error, Dbg.NBLogType.COMMON_ERROR);
	}

#endregion

// ############################################################

#region Retry Purchase
	void RetryPurchase() {
		// Sends the stored item id, receipt and JSON again, with the same result handlers as the
		// first attempt.
		UIPopupController.Instance.ShowLoadingPopup("shop_header", "shop_buying_item");
		m_services.Purchase(
			m_services.ValladorId,
			m_services.DeviceId,
			m_IDofSoldItem,
			m_receipt,
			1,
			m_json,
			new Services.ServiceHandle.ServiceCompleteCallback(OnPurchaseSuccessful),
			new Services.ServiceHandle.ServiceErrorCallback(OnPurchaseFailed)
		);
	}

	void CancelRetryPurchase() {
		ShowPreviousDiamondsShop();
	}
#endregion

	/// <summary>
	/// The diamonds received are the change in premiumCurrency across SetCurrencies; for example,
	/// 100 before and 250 after shows 150. When MainMenu is missing, nothing changes and 0 is
	/// shown.
	/// </summary>
	public void ShowDiamondReceived(CurrencyDetails p_currencies, PopupCallback p_onBack = null)
	{
		if (p_currencies == null)
		{
			Dbg.LogWarn("No Currencies given.", Dbg.NBLogType.COMMON_WARNING);
			return;
		}

		if (m_playerData == null)
		{
			m_playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
		}

		int oldDiamonds = m_playerData.m_userData.premiumCurrency;

		if ( null != MainMenu.Instance ) {
			MainMenu.Instance.SetCurrencies(p_currencies);
		}

		int receivedDiamonds = m_playerData.m_userData.premiumCurrency - oldDiamonds;
		Dbg.Log("New Diamonds : " + m_playerData.m_userData.premiumCurrency + "\t\tDiamond Receive : " + receivedDiamonds, Dbg.NBLogType.COMMON_LOG);

		UIPopupController.Instance.ShowDiamondGot(receivedDiamonds, p_onBack);
	}

#region OnPurchase Handlings
	/// <summary>
	/// The balance is read before and after UpdatePlayerData to get the number of diamonds granted.
	/// ConfirmPurchase then acknowledges the order and starts the next queued one.
	/// </summary>
	void OnPurchaseSuccessful(Services.ServiceHandle _handle) {
		PlayerPrefs.SetInt("StoreManager.IsMakingPurchase", 0);
		int oldDiamonds = m_playerData.m_userData.premiumCurrency;

		UpdatePlayerData(_handle);

		int receivedDiamonds = m_playerData.m_userData.premiumCurrency - oldDiamonds;

		Dbg.Log("New Diamonds : " + m_playerData.m_userData.premiumCurrency + "\t\tDiamond Receive : " + receivedDiamonds, Dbg.NBLogType.COMMON_LOG);

		retryReceipt = 0;
		UIPopupController.Instance.HideLoadingPopup(true);
		UIPopupController.Instance.ShowDiamondGot(receivedDiamonds, m_onDiamondBuy);

		Dbg.Log("STORE :  --> Receipt validation from MSServer Done <-- ", Dbg.NBLogType.COMMON_LOG);

		ConfirmPurchase();
	}

	/// <summary>
	/// The three callbacks are retry, reopen the shop, and reopen the shop while keeping the stored
	/// receipt for a later retry.
	/// </summary>
	void OnPurchaseFailed(Services.ServiceHandle _handle, string _error) {
		PlayerPrefs.SetInt("StoreManager.IsMakingPurchase", 0);
	
		UIPopupController.Instance.HideLoadingPopup(true);
		
		Dbg.LogError("[StoreManager::OnPurchaseFailed] " + ServiceCalls.ServiceCallUtils.GetErrorMessage(_handle), Dbg.NBLogType.COMMON_ERROR);

		HandleDiamondPurchaseFail(_handle, new PopupCallback(RetryPurchase), new PopupCallback(ShowPreviousDiamondsShop), new PopupCallback(CancelRetryPurchase));
	}

	public void HandleDiamondPurchaseFail(Services.ServiceHandle p_handle, PopupCallback p_retry, PopupCallback p_cancel, PopupCallback p_cancel_n_save_receipt)
	{
		// Any character sent back in the payload is applied even on failure, so local balances
		// follow the server before an error shows.
		if (p_handle != null && p_handle.returnJson != null) {
			JSONObject payload = p_handle.returnJson.GetField("payload");
			if (payload != null){
				JSONObject characterJSON = payload.GetField("character");
				if (characterJSON != null) {
					CharacterAccountDetails characterAccountDetails = new CharacterAccountDetails();
					ServiceCalls.ServiceCallUtils.SetCharacterFromPayload(characterJSON, ref characterAccountDetails);
					//The character object returned in the purchase failed has the expense updated.
					SingletonComponent<PlayerDataManager>.Instance.SetPlayerData(characterAccountDetails);
				}
			}
		}

		// If _handle is null, it's usually because we are unable to be connected to the Server.
		if (p_handle == null) {
			// A null handle and a no-internet response both offer retry, with the cancel that
			// keeps the receipt.
			UIPopupController.Instance.ShowServerGenericErrorRetry(p_retry, p_cancel_n_save_receipt);
			return;
		}
		
		if (p_handle.IsNoInternet()) {
			UIPopupController.Instance.ShowNoNetRetry(p_retry, p_cancel_n_save_receipt);
			return;
		}
		
		// Checksum failures only allow cancelling. Expired or invalid receipts and unknown codes
		// offer a retry.
		switch (p_handle.nReturnCode) {
			
		case (int)ServiceResponseCodes.EXCEPTION_RECEIPT_INVALID_CHECKSUM:	// Hash check failed (Invalid receipt hash)
		// EXCEPTION_AMAZON_API (Amazon api specific error codes): ServiceResponseCodes has no such code
			UIPopupController.Instance.ShowOKPopupMSG("common_error", "receipt_hash_invalid", p_cancel);
			break;
			
		// EXCEPTION_STORE_DIAMOND_INVALID (Diamond value invalid): ServiceResponseCodes has no such code
		// EXCEPTION_STORE_RECEIPT_DUPLICATE (Invalid receipt (duplicated)): ServiceResponseCodes has no such code
		case (int)ServiceResponseCodes.EXCEPTION_RECEIPT_CHECKSUM_EXPIRED:	// Invalid receipt (expired)
		case (int)ServiceResponseCodes.EXCEPTION_STORE_INVALID_RECEIPT:	// Invalid receipt
			UIPopupController.Instance.ShowMediumPopupMSG("common_error", "receipt_verify_failed_retry", p_retry, p_cancel_n_save_receipt);
			break;
		
		// A cancelled diamond purchase is still acknowledged with the platform. The player is then
		// flagged as banned from IAP locally, so ShowDiamondsShop refuses to open afterwards.
		case (int)ServiceResponseCodes.EXCEPTION_DIAMOND_PURCHASE_CANCELED: 
			Dbg.LogWarn("We received a Failed Transaction, Validate it with GooglePlayApp anyway.", Dbg.NBLogType.COMMON_WARNING);
			ConfirmPurchase();
			UIPopupController.Instance.ShowServerError("cancelled_purchase", p_cancel, p_handle.nReturnCode);
			SingletonComponent<PlayerDataManager>.Instance.GetPlayerData().m_userData.isBanFromIAP = true;
			break;
		default:
			// Unknown error - Generic Error
			UIPopupController.Instance.ShowServerGenericErrorRetry(p_retry, p_cancel_n_save_receipt, p_handle.nReturnCode);
			break;
		}
	}

	/// <summary>
	/// Clearing currentOrder lets the next platform transaction be processed. Any orders left in
	/// m_orders are not continued from here.
	/// </summary>
	void ShowPreviousDiamondsShop() {
		currentOrder = null;
		ShowDiamondsShop(m_onDiamondBuy, m_onBack, m_lastHintMsg, m_lastMinimumDiamond);
	}

#endregion

	/// <summary>
	/// Returns the first diamond item whose Android product id matches, or null if there is no
	/// match or the list was never built.
	/// </summary>
	private ServerStoreItem GetServerItemFromProductID(string p_productID) {
		if ( m_diamondItems == null )
		{
			return null;
		}

		foreach ( ServerStoreItem d in m_diamondItems ) {
			if ( d.androidProductID == p_productID ) {
				return d;
			}
		}
		return null;
	}

	/// <summary>
	/// Reads productId from the first entry of the "orders" array. It returns an empty string for
	/// null JSON, missing or empty orders, or a missing field.
	/// </summary>
	private string GetProductIDFromJSONRecord(string p_json) {

		
		if ( p_json == null )
		{
			return string.Empty;
		}

		JSONObject jsonObj = new JSONObject(p_json);
		if ( jsonObj != null ) {
			JSONObject order = jsonObj.GetField("orders");
			if ( order != null && order.Count > 0 && !order.IsEmptyArray() ) {
				JSONObject j1 = order[0];
				string productId = j1.GetField("productId") != null ? j1.GetField("productId").str : string.Empty;		
				
				return productId;
			}
		}
		
		return string.Empty;
	}

#region Vallador Platform callback

	/// <summary>
	/// The current order works as the busy flag for the whole platform purchase flow.
	/// </summary>
	public bool IsMakingAndroidPurchase { get { return currentOrder != null; } }

	void purchaseStateChanged( GooglePaymentTransaction transaction) {

		Dbg.Log("STORE : purchased product: " + transaction , Dbg.NBLogType.COMMON_LOG);
		
		// While an order is being validated, new transactions are dropped rather than queued.
		if ( IsMakingAndroidPurchase )
		{
			Dbg.LogWarn("We are currently processing an order : " + currentOrder.productId + ". Please ignore all the incoming new purchaseStateChanged.", Dbg.NBLogType.COMMON_WARNING);
			return;
		}

		// The signed data becomes the JSON and the signature becomes the receipt, and both are
		// sent to the server for every order in this transaction.
		m_json = transaction.signedData;
		m_receipt = transaction.signature;

		// Fills m_orders from the signed data, then starts on its first entry.
		AndroidIAPOrder.GetOrdersFromJSON(m_json, ref m_orders);
		PurchaseAndroidOrder();
	}

	/// <summary>
	/// Takes the head of m_orders without removing it. ConfirmPurchase removes it after the server
	/// accepts it.
	/// </summary>
	private void PurchaseAndroidOrder() {
		
		if (m_orders == null || m_orders.Count <= 0 || m_orders[0] == null)
		{
			Dbg.LogError("Received empty orders from GooglePlay.", Dbg.NBLogType.STORE);
			currentOrder = null;
			return;
		}

		currentOrder = m_orders[0];
		ServerStoreItem item = GetServerItemFromProductID(currentOrder.productId);
		// An unknown product id or empty db_id clears currentOrder so later transactions are not
		// blocked. The order stays in m_orders.
		if (item !=  null && item.db_id != string.Empty) {
			m_IDofSoldItem = item.db_id;

			Dbg.Log("SUCCESS : " + item.db_id + " PID : " + currentOrder.productId, Dbg.NBLogType.STORE);

			UIPopupController.Instance.ShowLoadingPopup("shop_header", "shop_buying_item");
			m_services.Purchase(
				m_services.ValladorId, 
				m_services.DeviceId, 
				m_IDofSoldItem, 
				m_receipt, 
				1,
				m_json,	
				new Services.ServiceHandle.ServiceCompleteCallback(OnPurchaseSuccessful),
				new Services.ServiceHandle.ServiceErrorCallback(OnPurchaseFailed)
			);
		}
		else {
			Dbg.LogError("Could not recognise server Item DBID from google play json. PID : " + currentOrder.productId, Dbg.NBLogType.STORE);
			currentOrder = null;
		}
	}

	/// <summary>
	/// Acknowledges the current order with the platform, removes it, and processes the next one
	/// until the list is empty.
	/// </summary>
	private void ConfirmPurchase() {
		ValladorPlatformBinding.ConfirmPurchaseV3(currentOrder.originalJson);
		
		if ( IsMakingAndroidPurchase ) {
			m_orders.Remove(currentOrder);
			if ( m_orders.Count > 0 ) {
				Dbg.Log("Move to the next order : " + m_orders[0].productId, Dbg.NBLogType.COMMON_LOG);
				PurchaseAndroidOrder();
			}
			else {
				Dbg.Log("No More order to proceed.", Dbg.NBLogType.COMMON_LOG);
				currentOrder = null;
			}
		}
	}

	void purchaseSignatureVerifiedEvent( string signedData, string signature ) {
		Dbg.Log( "STORE : purchaseSignatureVerifiedEvent. signedData: " + signedData + ", signature: " + signature, Dbg.NBLogType.COMMON_LOG );
	}
	
	/// <summary>
	/// Each of these event handlers logs the platform event and passes it to the matching outcome
	/// handler, if there is one.
	/// </summary>
	void purchaseSucceededEvent( string productId ) {
		Dbg.Log("STORE : purchaseSucceededEvent: " + productId, Dbg.NBLogType.COMMON_LOG);
		PurchaseSuccessful();
	}
	
	void purchaseUserCancelled( string productId ) {
		Dbg.Log("STORE : purchaseCancelledEvent: " + productId, Dbg.NBLogType.COMMON_LOG);
		PurchaseCancelled(productId);
	}

	void purchaseItemUnavailable(string productId) {
		Dbg.LogError("STORE : purchaseItemUnavailable: " + productId, Dbg.NBLogType.COMMON_ERROR);
		PurchaseFailed(productId);
	}

	void purchaseOtherError(string productId) {
		Dbg.LogError("STORE : purchaseOtherError: " + productId, Dbg.NBLogType.COMMON_ERROR);
		PurchaseFailed(productId);
	}

	void purchaseRefundedEvent( string productId ) {
		Dbg.Log("STORE : purchaseRefundedEvent: " + productId, Dbg.NBLogType.COMMON_LOG);
	}

	void purchaseFailedEvent( string productId ) {
		Dbg.LogError("STORE : purchaseFailedEvent: " + productId, Dbg.NBLogType.COMMON_ERROR);
		PurchaseFailed(productId);
	}

	void transactionsRestoredEvent() {
		Dbg.Log( "STORE : transactionsRestoredEvent", Dbg.NBLogType.COMMON_LOG );
	}

	void transactionRestoreFailedEvent( string error ) {
		Dbg.LogError("STORE : transactionRestoreFailedEvent: " + error, Dbg.NBLogType.COMMON_ERROR);
	}

#endregion

	/// <summary>
	/// Returns true only when the player's unlocked pets are known and do not include this pet.
	/// Null shop data, or missing details or pet data, all give false.
	/// </summary>
	public bool IsValidPetShopData( ShopDataPet p_petShopData )
	{
		if ( p_petShopData == null )
		{
			return false;
		}

		if ( p_petShopData != null )
		{
			// Shop item is a pet
			PlayerData playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();

			// Check if the player already have the pet, Don't allow the purchase if the player already has the pet.
			bool validPetID = false;
			if ( playerData.details != null && playerData.details.unlockedPets != null )
			{
				validPetID = !playerData.details.unlockedPets.ContainsKey(p_petShopData.PetID);
			}
			
			return validPetID;
		}
		
		return false;
	}
}
