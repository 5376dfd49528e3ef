/*
 * Sends the shop menu's buttons to the screens that sell each resource. OnButtonClick plays a tap
 * sound and compares the sender with each button reference. Diamonds, bag slots, battle points and
 * stamina open StoreManager shops, while dragon points and holy diamonds open exchange panels
 * through MainMenu.
 */
using UnityEngine;

/// <summary>
/// Shop Panel.
/// </summary>
public class ShopPanel : NBUIMenuPanel
{
	public UIButton m_buyBagSlotsButton;
	public UIButton m_buyStaminaButton;
	public UIButton m_buyBattlePointsButton;
	public UIButton m_buyDragonPointsButton;
	public UIButton m_buyDiamondsButton;
	public UIButton m_buyHolyDiamondsButton;
	
	private StoreManager storeMgr = null;
	
	private void Awake()
	{
		// Without a StoreManager the component disables itself; the shop methods still check
		// storeMgr for null before using it.
		storeMgr = SingletonComponent<StoreManager>.Instance;
		
		if(storeMgr == null)
		{
			Dbg.LogError("Could not find StoreManager.", Dbg.NBLogType.COMMON_ERROR);
			this.enabled = false;
		}
	}
	
	private void OnButtonClick(GameObject p_sender)
	{
		if(null == p_sender)
		{
			return;
		}
		
		// The tap sound plays for any non-null sender, even one that matches no button.
		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_secondary_ui_tap", 0.5f);
		
		if(IsButtonPressed(m_buyDiamondsButton, p_sender))
		{
			OnBuyDiamonds();
		}
		else if(IsButtonPressed(m_buyDragonPointsButton, p_sender))
		{
			OnBuyDragonPoints();
		}
		else if(IsButtonPressed(m_buyHolyDiamondsButton, p_sender))
		{
			OnBuyHolyDiamonds();
		}
		else if(IsButtonPressed(m_buyBagSlotsButton, p_sender))
		{
			OnBuyBagSlots();
		}
		else if(IsButtonPressed(m_buyBattlePointsButton, p_sender))
		{
			OnBuyBattlePoint();
		}
		else if(IsButtonPressed(m_buyStaminaButton, p_sender))
		{
			OnBuyStamina();
		}
	}
	
	private bool IsButtonPressed(UIButton p_button, GameObject p_sender)
	{
		// An unassigned button never matches, so its branch is skipped.
		return null != p_button && p_button.gameObject == p_sender;
	}
	
	private void OnBuyDragonPoints()
	{
		MainMenu mainMenu = MainMenu.Instance;
		if(null != mainMenu)
		{
			// Exchange panels are opened through MainMenu, not StoreManager, and nothing happens
			// if MainMenu.Instance is null.
			mainMenu.ShowDragonPointsExchangePanel();
		}
	}
	
	private void OnBuyHolyDiamonds()
	{
		MainMenu mainMenu = MainMenu.Instance;
		if(null != mainMenu)
		{
			mainMenu.ShowHolyDiamondsExchangePanel();
		}
	}

	private void OnBuyBagSlots()
	{
		if(storeMgr != null)
		{
			storeMgr.ShowBagSlotsShop(null);
		}

		Dbg.Log(" -- OnBuyBagSlots Clicked -- ", Dbg.NBLogType.COMMON_LOG);
	}
	
	private void OnBuyDiamonds()
	{
		if(storeMgr != null)
		{
			storeMgr.ShowDiamondsShop(null, null, null, 1);
		}

		Dbg.Log(" -- OnBuyDiamonds Clicked -- ", Dbg.NBLogType.COMMON_LOG);
	}

	private void OnBuyStamina()
	{
		if(storeMgr != null)
		{
			storeMgr.ShowStaminaShop(null);
		}

		Dbg.Log(" -- OnBuyStamina Clicked -- ", Dbg.NBLogType.COMMON_LOG);
	}
	
	private void OnBuyBattlePoint()
	{
		if(storeMgr != null)
		{
			storeMgr.ShowBattlePointShop(null);
		}
		
		Dbg.Log(" -- OnBuyBattlePoint Clicked -- ", Dbg.NBLogType.COMMON_LOG);
	}
}
