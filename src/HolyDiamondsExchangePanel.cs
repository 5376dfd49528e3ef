/*
 * Shows the holy-diamond exchange shop and carries out purchases from it. Enabling the panel
 * requests the shop list from Services, adds a locally built Lucky Gacha entry and fills the grid
 * with the valid entries, whose buttons send clicks back to OnButtonClick. Picking an entry asks
 * for confirmation. Confirming either plays the Lucky Gacha through GachaManager or sends an
 * exchange request tagged with a random request ID, and the results update player data, the
 * inventory and the balance label. Timeouts and lost connections offer forced retries that reuse
 * the stored selection and request ID.
 */
using System.Collections.Generic;
using Models;
using ServiceCalls;
using UnityEngine;

public class HolyDiamondsExchangePanel : NBUIMenuPanel
{
	public DragonPointsExchangeGrid m_grid;
	public UILabel m_currentPointsLabel;
	public UIButton m_closeButton;
	public UIButton m_openTreasureButton;
	
	/// <summary>
	/// Taken from MainMenu.Instance in Awake; used for the inventory overlay and the gacha page.
	/// </summary>
	private MainMenu m_main;
	/// <summary>
	/// Set in OnButtonClick and read later by the confirmation, gacha, retry and failure paths, so
	/// it must stay set until those callbacks finish.
	/// </summary>
	private DragonPointsExchangeCell m_selectedCell;
	/// <summary>
	/// Generated once for each confirmed exchange and reused by RetryExchange, so a retried request
	/// carries the same ID as the first one.
	/// </summary>
	private uint m_requestId;
	
	void OnEnable()
	{
		Init();
	}
	
	void OnDisable()
	{
		Reset();
		// The panel object is destroyed every time it is disabled, so each opening builds a new
		// panel and runs Init again.
		Destroy(gameObject);
	}
	
	private void Init()
	{
		if(null != m_main)
		{
			m_main.ShowInventoryOverlay(true);
		}
		
		// Shows the balance already held in player data right away, before the shop request
		// returns.
		UpdateCurrentHolyDiamonds();
		
		UIPopupController.Instance.ShowLoadingPopupNetWait(true);
		
		Services svc = SingletonComponent<Services>.Instance;
		
		svc.GetHolyShop(svc.ValladorId, svc.DeviceId, new Services.ServiceHandle.ServiceCompleteCallback(OnGetDataSuccess), new Services.ServiceHandle.ServiceErrorCallback(OnGetDataFail));
	}
	
	public override void PreHidePanel()
    {
    }
	
	private void UpdateCurrentHolyDiamonds()
	{
		PlayerDataManager playerDataMgr = SingletonComponent<PlayerDataManager>.Instance;
		if(null != playerDataMgr && null != m_currentPointsLabel)
		{
			PlayerData pData = playerDataMgr.GetPlayerData();
			if(pData != null && pData.details != null && pData.details.currencies != null)
			{
				int holyD = pData.details.currencies.holyDiamonds;
				m_currentPointsLabel.text = holyD + string.Empty;
				// Also sends the balance on the exchange_update_points message so other listeners
				// can refresh.
				Messenger<int>.Invoke("exchange_update_points", holyD);
			}
		}
	}
	
	private void OnGetDataSuccess(Services.ServiceHandle p_handle)
	{
		UIPopupController.Instance.HideLoadingPopup(true);
		
		if(null == p_handle)
		{
			return;
		}
		
		// If the return value is not a List<ShopData>, this is null: AddLuckyGacha then returns at
		// once and the grid is left as it was.
		List<ShopData> shopData = p_handle.returnValue as List<ShopData>;
		
		// The Lucky Gacha entry is added after the server entries, so it comes last in the grid.
		AddLuckyGacha(ref shopData);
		
		if(null != m_grid && null != shopData)
		{
			m_grid.Clear();
			
			int total = shopData.Count;
			for(int i = 0; i < total; i++)
			{
				ShopData item = shopData[i];
				// Invalid entries are skipped, so the grid can hold fewer cells than the list has
				// entries.
				if(!item.IsValid)
				{
					continue;
				}
				m_grid.AddData(item);
				
				DragonPointsExchangeCell newCell = m_grid.AddCell(0, 0);
				
				if(null != newCell)
				{
					// Sends the cell's exchange clicks to this object, where OnButtonClick
					// recognizes the cell by its DragonPointsExchangeCell component.
					newCell.SetExchangeButtonMessageTarget(gameObject);
				}
			}
			
			// total includes the added gacha entry, so the balance is refreshed even when the
			// server list was empty.
			if(total > 0)
			{
				UpdateCurrentHolyDiamonds();
			}
		}
	}
	
	private void AddLuckyGacha(ref List<ShopData> p_shopData)
	{
		if(null == p_shopData)
		{
			return;
		}
		
		GachaManager gachaMgr = SingletonComponent<GachaManager>.Instance;
		
		if(null == gachaMgr)
		{
			return;
		}
		
		// The price and ID of this entry come from GachaManager's event data, not from the shop
		// response.
		GachaEventsInfo gachaData = gachaMgr.GetEventById((int)GachaManager.GachaID.LuckyGacha); // Lucky Gacha
		
		int gachaId = -1;
		NBGeneric.TryParse(gachaData.id, out gachaId);
		
		string title = SingletonComponent<NBLocalization>.Instance.Get("lucky_gacha_title");
		string description = SingletonComponent<NBLocalization>.Instance.Get("lucky_gacha_description");
		
		ShopData data;
		
		// The entry is priced in holy diamonds (CurrencyEnum.HD), with the event price cast to
		// int.
		data = new ShopDataGacha(gachaData.id, title, description, (int)gachaData.price, CurrencyEnum.HD, -1, gachaId, 1);
		
		p_shopData.Add(data);
	}
	
	private void OnGetDataFail(Services.ServiceHandle p_handle, string p_errorMessage)
	{
		UIPopupController.Instance.HideLoadingPopup(true);
		
		// A missing handle gets the generic server error. Otherwise, a lost connection gets the
		// no-network message and any other failure gets a server error showing the return code.
		if(null == p_handle)
		{
			UIPopupController.Instance.ShowServerGenericError(new PopupCallback(OnFailPopupClosed), 0);
		}
		else if(p_handle.IsNoInternet())
		{
			UIPopupController.Instance.ShowNoNetMessage(new PopupCallback(OnFailPopupClosed));
		}
		else
		{
			int retCode = null == p_handle ? 0 : p_handle.nReturnCode;
			UIPopupController.Instance.ShowServerError("holydiamonds_getdata_fail", new PopupCallback(OnFailPopupClosed), retCode);
		}
		
		// After any of these popups, the panel's show flag is cleared.
		show = false;
	}
	
	private void Reset()
	{
		if(null != m_main)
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
		// Clicks are told apart by sender: first the close and treasure buttons, then exchange
		// cells, then inventory cells, where a tap only shows item stats.
		if(null != m_closeButton && m_closeButton.gameObject == p_sender)
		{
			OnClose();
		}
		else if(null != m_openTreasureButton && m_openTreasureButton.gameObject == p_sender)
		{
			// The show flag is cleared first; the gacha page opens only if a MainMenu was found.
			show = false;
			
			if(null != m_main)
			{
				SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_ok", 0.5f);
				m_main.ShowGachaPage(true);
			}
		}
		else
		{
			m_selectedCell = p_sender.GetComponent<DragonPointsExchangeCell>();
			
			if(null != m_selectedCell)
			{
				SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_ok", 0.5f);
				
				// The arguments are the item title, its price and the [HD] tag, so the localized
				// shop_exchange text uses placeholders 0 to 2.
				string message = string.Format(SingletonComponent<NBLocalization>.Instance.Get("shop_exchange"), m_selectedCell.data.Title, m_selectedCell.data.Price, "[HD]");
				// Only the yes callback is wired; declining leaves the selection in place and
				// sends nothing.
				UIPopupController.Instance.ShowMediumPopupMSG("holydiamonds_exchange_panel_header", message, new PopupCallback(OnExchangeYes), null, null);
			}
			else
			{
				InventoryCell itemCell = p_sender.GetComponent<InventoryCell>();
				if(null != itemCell)
				{
					SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_secondary_ui_tap", 0.5f);
					UIPopupController.Instance.ShowItemStats(itemCell.data, null, true, true);
				}
			}
		}
	}
	
	private void OnExchangeYes()
	{
		Services svc = SingletonComponent<Services>.Instance;
		
		if(null != svc && null != m_selectedCell)
		{
			// Show loading popup.
			UIPopupController.Instance.ShowLoadingPopupNetWait(true);
			
			// For a playable gacha, PlayGacha sends the gacha request itself; only in every other
			// case is the exchange request sent here.
			bool isTreasure = PlayGacha();
			
			if(!isTreasure)
			{
				// Random.value lies between 0 and 1, so scaling it by uint.MaxValue spreads the ID
				// over the whole unsigned range.
				m_requestId = (uint)(Random.value * uint.MaxValue);
				svc.ExchangeHolyDiamonds(svc.ValladorId, svc.DeviceId, m_selectedCell.data.ID, m_requestId.ToString(), new Services.ServiceHandle.ServiceCompleteCallback(OnExchangeSuccess), new Services.ServiceHandle.ServiceErrorCallback(OnExchangeFail));
			}
		}
	}
	
	private bool PlayGacha()
	{
		if(null == m_selectedCell || m_selectedCell.data == null)
		{
			// Not a gacha.
			return false;
		}
		
		if(m_selectedCell.data.Reward != RewardsType.GACHA)
		{
			// Not a gacha.
			return false;
		}
		
		ShopDataGacha data = m_selectedCell.data as ShopDataGacha;
		
		// Only gacha entries whose ID is not -1 are played. Returning false in any other case
		// sends the caller down the normal exchange path.
		if(data.GachaID != -1)
		{
			GachaManager gachaMgr = SingletonComponent<GachaManager>.Instance;
			
			if(null == gachaMgr)
			{
				// Not enough data to create the gacha.
				return false;
			}
			
			// The failure lambda adapts the one-argument gacha callback to OnExchangeFail, whose
			// error message then defaults to empty.
			gachaMgr.PlayLuckyGacha(new GachaManager.GachaCallback(ReceiveGachaItem), new GachaManager.GachaCallback(p_handle => OnExchangeFail(p_handle)));
			
			return true;
		}
		
		return false;
	}
	
	private void ReceiveGachaItem(Services.ServiceHandle p_handle)
	{
		UIPopupController.Instance.HideLoadingPopup(true);
		
		if(null == p_handle || null == m_selectedCell)
		{
			return;
		}
		
		// The received item is read from GachaManager, not from the handle.
		ItemDetails itemReceived = SingletonComponent<GachaManager>.Instance.GetLastItemResult();
		
		if(itemReceived == null)
		{
			return;
		}
		
		UIPopupController.Instance.ShowPromoClaimPopup(itemReceived, null, null, null);
		
		UpdateCurrentHolyDiamonds();
		
		MainMenu mainMenu = MainMenu.Instance;
		if(null != mainMenu)
		{
			// After a reward, both success paths ask MainMenu to check for excess items and pass
			// OnLockedInTown as the callback.
			mainMenu.CheckExcessItem(new PopupCallback(OnLockedInTown), null);
		}
	}
	
	private void OnExchangeSuccess(Services.ServiceHandle p_handle)
	{
		UIPopupController.Instance.HideLoadingPopup(true);
		
		if(null == p_handle)
		{
			return;
		}
		
		if(null != SingletonComponent<PlayerDataManager>.Instance)
		{
			CommonRewards commonRewards = p_handle.returnValue as CommonRewards;
			
			if (commonRewards != null)
			{
				// A pet reward is registered locally and shown with the cell's custom sprite. Any
				// other reward is treated as an item, and AddItem shows its own claim popup.
				if (commonRewards.pet != null)
				{
					Singleton<PetSetup>.Instance.GetExtraInfo(ref commonRewards.pet);
					AddPet(commonRewards.pet);
					UIPopupController.Instance.ShowPromoClaimPopup(null, commonRewards, m_selectedCell.GetCustomSprite(), null);
				}
				else
				{
					AddItem(commonRewards.item);
				}
			}
			
			if (commonRewards != null)
			{
				// The returned currencies go to SetCurrency before UpdateCurrentHolyDiamonds below
				// reads the balance.
				SingletonComponent<PlayerDataManager>.Instance.SetCurrency(commonRewards.currencies);
			}
		}
		
		UpdateCurrentHolyDiamonds();
		
		MainMenu mainMenu = MainMenu.Instance;
		if(null != mainMenu)
		{
			mainMenu.CheckExcessItem(new PopupCallback(OnLockedInTown), null);
		}
	}
	
	private void AddPet(PetDetails p_pet)
	{
		if(null == SingletonComponent<PlayerDataManager>.Instance)
		{
			return;
		}
		
		PlayerData pData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
		
		if(pData.details == null)
		{	
			return;
		}
		
		// A pet that is already unlocked is left unchanged. A new pet becomes the active one only
		// when activePet is empty.
		if(!pData.details.unlockedPets.ContainsKey(p_pet.m_petId))
		{
			pData.details.unlockedPets.Add(p_pet.m_petId, p_pet);
			
			if(pData.details.activePet == string.Empty)
			{
				pData.details.activePet = p_pet.m_petId;
			}
		}
	}
	
	private void AddItem(ServerInventoryItem p_item)
	{
		InventoryManager inventoryMgr = SingletonComponent<InventoryManager>.Instance;
		
		if(null != inventoryMgr)
		{
			ServerInventoryItem itemReceived =  p_item;
			
			ItemDetails item = inventoryMgr.AddItemFromServer(itemReceived, true);
			
			UIPopupController.Instance.ShowPromoClaimPopup(item, null, null, null);
		}
		
		if(null != SingletonComponent<PlayerDataManager>.Instance)
		{
			PlayerData pData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
			// Each added item raises the used inventory size by one, and the inventory view is
			// then marked dirty.
			pData.m_userData.inventoryUsedSize++;	
		}
		
		MainMenu.Instance.inventory.SetDirty();
	}
	
	private void OnLockedInTown()
	{
		// Unity's overloaded null check is true here once the panel is destroyed, as OnDisable
		// does, so a late popup callback leaves it alone.
		if(null != this && null != gameObject)
		{
			show = false;
		}
	}
	
	private void RetryGacha()
	{
		GachaManager gachaMgr = SingletonComponent<GachaManager>.Instance;
		gachaMgr.PlayLuckyGacha(new GachaManager.GachaCallback(ReceiveGachaItem), new GachaManager.GachaCallback(p_handle => OnExchangeFail(p_handle)), true);
	}
	
	private void RetryExchange()
	{
		Services svc = SingletonComponent<Services>.Instance;
		// Sends the exchange again for the same selected cell, using the stored m_requestId.
		svc.ExchangeHolyDiamonds(svc.ValladorId, svc.DeviceId, m_selectedCell.data.ID, m_requestId.ToString(), new Services.ServiceHandle.ServiceCompleteCallback(OnExchangeSuccess), new Services.ServiceHandle.ServiceErrorCallback(OnExchangeFail));
	}
	
	private void OnExchangeFail(Services.ServiceHandle p_handle, string p_errorMessage = "")
	{
		UIPopupController.Instance.HideLoadingPopup(true);
		
		if(null == p_handle)
		{
			UIPopupController.Instance.ShowServerGenericError(new PopupCallback(OnFailPopupClosed), 0);
		}
		else if(p_handle.result == Services.ConnectionResults.Timeout)
		{
			// Show Retry Popup
			if(p_handle is ExchangeHolyDiamonds)
			{
				// The handle's type picks the retry: an ExchangeHolyDiamonds handle retries the
				// exchange, and any other handle is treated as coming from the gacha.
				UIPopupController.Instance.ShowTimeoutForceRetry(new PopupCallback(RetryExchange));
			}
			else
			{
				UIPopupController.Instance.ShowTimeoutForceRetry(new PopupCallback(RetryGacha));
			}
		}
		else if(p_handle.IsNoInternet())
		{
			if(p_handle is ExchangeHolyDiamonds)
			{
				UIPopupController.Instance.ShowNoNetForceRetry(new PopupCallback(RetryExchange));
			}
			else
			{
				UIPopupController.Instance.ShowNoNetForceRetry(new PopupCallback(RetryGacha));
			}
		}
		else
		{
			int retCode = null == p_handle ? 0 : p_handle.nReturnCode;
			
			// Return code 700 opens the holy-diamonds warning with the selected price and the
			// current balance, each 0 when unavailable. For example, a price of 300 with 120 held
			// passes cost 300 and current 120.
			if(retCode == 700)
			{
				int cost = 0;
				int current = 0;
				
				if(null != m_selectedCell && m_selectedCell.data != null)
				{
					cost =  m_selectedCell.data.Price;
				}
				
				PlayerDataManager playerDataMgr = SingletonComponent<PlayerDataManager>.Instance;
				if(null != playerDataMgr)
				{
					PlayerData pData = playerDataMgr.GetPlayerData();
					if(pData != null && pData.details != null && pData.details.currencies != null)
					{
						current = pData.details.currencies.holyDiamonds;
					}
				}
				
				UIPopupController.Instance.ShowHolyDiamondsPopup(HolyDiamondsPopup.Type.WARNING, cost, current, new PopupCallback(OnTreasure), null);
			}
			else
			{
				 UIPopupController.Instance.ShowServerError("holydiamonds_exchange_fail", new PopupCallback(OnFailPopupClosed), retCode);
			}
		}
	}
	
	private void OnTreasure()
	{
		// Callback of that warning popup; it only clears the show flag.
		show = false;
	}
	
	private void OnFailPopupClosed()
	{
	}
}
