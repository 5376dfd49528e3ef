using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using ServiceHandle = Services.ServiceHandle;
using ConnectionResults = Services.ConnectionResults;
using ServiceCalls;

/// <summary>
/// Options panel for the elemental draw event: plays single or batch draws and routes timeouts,
/// lost connections and low currency to retry or store flows.
/// </summary>
public class GachaElementOptionsPanel : GachaOptionPanel 
{		
	/// <summary>
	/// Helper class for the main element's color
	/// </summary>
	public static class ElementColor
	{
		/// <summary>
		/// Channels are 0-255 values divided by 255, since Unity's Color takes floats in 0..1; e.g.
		/// 236/255 is about 0.925.
		/// </summary>
		public static Color Fire = new Color( 236.0f / 255.0f, 0.0f, 0.0f );
		public static Color Metal = new Color( 57.0f / 255.0f, 28.0f / 255.0f, 190.0f / 255.0f );
		public static Color Water = new Color( 0.0f, 117.0f / 255.0f, 236.0f / 255.0f );
		public static Color Nature = new Color( 1.0f / 255.0f, 196.0f / 255.0f, 0.0f );
		public static Color Lightning = new Color( 1.0f, 198.0f / 255.0f, 0.0f );
	}

	/// <summary>
	/// Sets the transitioning state of this panel
	/// TryAgainLastGacha: play animation and access elements list, to the purchase screen and automatically retry the previous gacha
	/// TryAgainShowOptions: don't play animation and access elements list, to the purchase screen and return to the gacha options
	/// </summary>
	public enum ActionState 
	{
		Default,
		TryAgainLastGacha,
		TryAgainShowOptions
	};
	
	/// <summary>
	/// Used to keep track of the current option currently displayed (if any). The numerical values here are simply labels and don't mean anything
	/// </summary>
	public enum ElementOptions
	{
		/// <summary>
		/// NONE means no draw is in flight; Update only lets base input through while the option is
		/// NONE.
		/// </summary>
		NONE = -1,
		GACHA = 0,
		GACHA_10_1 = 1
	}
	
	// cameras
	[HideInInspector]public GameObject premiumCamera1;   // camera to aim yummies/creatures
	
	// transition animation
	[HideInInspector]public ActionState prevState = ActionState.Default;
	
	// states
	private ElementOptions m_currentOption = ElementOptions.NONE;
	/// <summary>
	/// Kept so a retry after the store or a failure can replay the same button through
	/// OnButtonClick.
	/// </summary>
	private GameObject m_lastButtonPressed = null;
	public UILabel m_labelFreeCounterSingle;
	public UILabel m_labelFreeCounterMulti;
	public UILabel m_labelDiamondCostSingle;
	public UILabel m_labelDiamondCostMulti;
	public UISprite m_spriteFreeBannerSingle;
	public UISprite m_spriteBackgroundSingle;
	public UISprite m_spriteBackgroundMulti;
	public UISprite m_spriteElementIconSingle;
	public UISprite m_spriteELementIconMulti;
	public UIButton m_buttonPlaySingle;
	public UIButton m_buttonPlayMulti;

	/// <summary>
	/// Not read anywhere in this class.
	/// </summary>
	private static Dictionary<string, int> element2icon;
	
	/// <summary>
	/// Resets the animation state and camera
	/// </summary>
	private void OnDisable()
	{
		// Clears prevState on disable, so a later enable takes the normal animated path unless a
		// caller sets another state in between.
		Reset();
	}
	private void OnEnable()
	{
		Init();
	}

	/// <summary>
	/// The camera receives "Reset" by message; with no receiver nothing happens.
	/// </summary>
	private void Reset()
	{
		if( premiumCamera1 )
		{
			premiumCamera1.SendMessage( "Reset",  null, SendMessageOptions.DontRequireReceiver );
		}
		prevState = ActionState.Default;
	}

	/// <summary>
	/// Order matters: the state branch reads prevState and may start a draw before the labels
	/// refresh, and m_currentOption is cleared only at the end.
	/// </summary>
	private void Init()
	{
		// hide all loading popups
		UIPopupController.Instance.HideLoadingPopup( true );		// disable all loading popups immediately

		// checking for which state we are in
		if( prevState == ActionState.Default )	// normal run
		{
			// Input stays off until DoAnimation calls EnableUI after the enter transition.
			UIPopupController.SetAllInputsEnabled( false );
			StartCoroutine( DoAnimation() );

			premiumCamera1.SendMessage( "PlayAnimation", null, SendMessageOptions.DontRequireReceiver );
		}

		// we are getting back from insufficient balance
		else
		{
			// Coming back from the store skips the camera path and snaps to its last node; this
			// throws if the camera has no iTweenPath or the path is empty.
			List< Vector3 > premGachaNodes = premiumCamera1.GetComponent< iTweenPath >().nodes;
			premiumCamera1.transform.position = premGachaNodes[ premGachaNodes.Count - 1 ];
			premiumCamera1.transform.rotation = GachaCave.Instance.premiumCamera2.transform.rotation;

			if( prevState == ActionState.TryAgainLastGacha )
			{
				// Replays the stored button; m_lastButtonPressed must already be set by an earlier
				// click.
				OnButtonClick( m_lastButtonPressed );
			}
		}

		UpdateBackgroundsAndIcons();

		// update
		UpdateGachacounter();
		UpdateGachaPrice();
		
		// reset
		m_currentOption = ElementOptions.NONE;
	}

	/// <summary>
	/// Colour and icon come from event id 5; an element outside the five names keeps white and
	/// still builds an "Icon_" sprite name.
	/// </summary>
	private void UpdateBackgroundsAndIcons()
	{
		GachaManager manager = GachaManager.Instance;
		if( manager )									// to avoid triggering nullexception when debugging
		{
			Models.GachaEventsInfo info = manager.GetEventById( 5 );
			string element = info.element;
			
			Color c = Color.white;
			switch( element )
			{
			case "fire":
				c = ElementColor.Fire;
				break;
			case "lightning":
				c = ElementColor.Lightning;
				break;
			case "metal":
				c = ElementColor.Metal;
				break;
			case "nature":
				c = ElementColor.Nature;
				break;
			case "water":
				c = ElementColor.Water;
				break;
			default:
				break;
			}

			// update gacha point background color
			if( m_spriteBackgroundSingle )
			{
				m_spriteBackgroundSingle.color = c;
			}
			if( m_spriteBackgroundMulti )
			{
				m_spriteBackgroundMulti.color = c;
			}
			
			// element icons
			string e_icon = "Icon_" + element;
			if( m_spriteElementIconSingle )
			{
				m_spriteElementIconSingle.spriteName = e_icon;	
			}
			if( m_spriteELementIconMulti )
			{
				m_spriteELementIconMulti.spriteName = e_icon;
			}
		}
	}
	
	private void UpdateGachacounter()
	{
		// hide the free counters and the free banner
		if( m_labelFreeCounterSingle )
		{
			// Hides the counter's parent object, not just the label, so any siblings under that
			// parent are hidden too.
			m_labelFreeCounterSingle.transform.parent.gameObject.SetActiveRecursively( false );
		}
		if( m_labelFreeCounterMulti )
		{
			m_labelFreeCounterMulti.transform.parent.gameObject.SetActiveRecursively( false );
		}
		if( m_spriteFreeBannerSingle )
		{
			m_spriteFreeBannerSingle.gameObject.SetActiveRecursively( false );
		}
	}
	
	public void UpdateDisplayDiamondCost( bool p_show )
	{
	}	

	private void UpdateGachaPrice()
	{
		GachaManager manager = GachaManager.Instance;
		if( !manager )
		{
			return;
		}
		
		if( m_labelDiamondCostSingle )
		{
			// Appending string.Empty turns the int price into text, e.g. 300 shows as "300".
			m_labelDiamondCostSingle.text = manager.SingleElementPrice + string.Empty;
		}
		if( m_labelDiamondCostMulti )
		{
			m_labelDiamondCostMulti.text = manager.MultiElementPrice + string.Empty;
		}
	}
	
	private void UpdatePremGachaFreeTex( bool p_show )
	{
	}
		
	protected override void Awake()
	{
		base.Awake();
		premiumCamera1 = GachaCave.Instance.premiumCamera1;
	}
	
	/// <summary>
	/// After the enter transition, snaps the back button to y -101 if it lies outside -102..-100,
	/// then turns UI input back on.
	/// </summary>
	private IEnumerator DoAnimation()
	{
		yield return new WaitForSeconds( enterTransitionDuration );
		
		// Fix back button pos if back button is still moving
		if( parentScreen.backButton.transform.localPosition.y > -100.0f || parentScreen.backButton.transform.localPosition.y < -102.0f )
		{
			Vector3 pos = parentScreen.backButton.transform.localPosition;
			pos.y = -101.0f;
			parentScreen.backButton.transform.localPosition = pos;
		}
		
		UIPopupController.Instance.EnableUI();
	}
	
	protected override void Start()
	{
	}

	private void OnButtonClick( GameObject p_source )
	{
		m_lastButtonPressed = p_source;
		
		// The back button stays hidden while a request runs; OnPlayGachaFail shows it again.
		parentScreen.backButton.SetActiveRecursively( false );
		UIButtonMessage btn_message = p_source.GetComponent< UIButtonMessage >();
		
		// play click sound
		SoundManager.Instance.PlayPlaylist( "list_ui_premium_currency_purchase", .5f );
		// The button's UIButtonMessage id must equal an ElementOptions value: 0 single, 1 batch;
		// any other id does nothing, with the back button already hidden.
		switch( ( ElementOptions )btn_message.id )
		{
		case ElementOptions.GACHA:
			m_currentOption = ElementOptions.GACHA;
			UIPopupController.Instance.ShowLoadingPopupNetWait( true );
			GachaManager.Instance.PlayElementSingleGacha( OnPlayGachaSuccess, OnPlayGachaFail, false );		// false for staging
			break;
		case ElementOptions.GACHA_10_1:
			m_currentOption = ElementOptions.GACHA_10_1;
			UIPopupController.Instance.ShowLoadingPopupNetWait( true );
			GachaManager.Instance.PlayElementMultiGacha( OnPlayGachaSuccess, OnPlayGachaFail, false );		// false for staging
			break;
		default:
			break;
		}
	}

	// ---------------------------------------------------------
	// CALLBACKS
	// ---------------------------------------------------------

	private void OnPlayGachaSuccess( ServiceHandle serviceHandle )
	{
		// Input stays off after success; the reveal flow on the parent screen has to handle the
		// rest.
		UIPopupController.Instance.HideLoadingPopup( false );			// allow time for the done popup to fade off
		UIPopupController.SetAllInputsEnabled( false );

		Models.GachaResult services = (Models.GachaResult)serviceHandle.returnValue;
		
		if( services.characterDetails != null )
		{		
			PlayerDataManager.Instance.SetPlayerData( services.characterDetails );
			
			MainMenu.Instance.SetCurrencies( services.characterDetails.currencies );
		}
		
		MainMenu.Instance.Refresh();
		MainMenu.Instance.inventory.SetDirty();
		

		MainMenu.Instance.EnableHeader( false );

		// multiple results need a longer delay before the reveal
		float delay = 0.5f;
		// More than one item needs 1.2 s before the reveal, a single item 0.5 s.
		if( services.items.Count > 1 )
		{
			delay = 1.2f;
		}

		StartCoroutine( DoRevealAnimation( delay ) );
	}
	
	private IEnumerator DoRevealAnimation( float delay )
	{
		yield return new WaitForSeconds( delay );
		
		// disable top and bottom bar here
		MainMenu.Instance.ShowTopAndBottomBar( false );
		
		// show youchii
		if( parentScreen )
		{
			parentScreen.SendMessage( "OnElementGachaPlaySuccess", null, SendMessageOptions.DontRequireReceiver );
		}
	}
	
	/// <summary>
	/// Timeouts and lost connections return early with a forced retry of the same draw type; all
	/// other cases restore the back button.
	/// </summary>
	private void OnPlayGachaFail( ServiceHandle serviceHandle )
	{
		UIPopupController.Instance.HideLoadingPopup( true );
		Dbg.LogWarn( "GachaElementOptionsPanel::OnPlayGachaFail: " + ServiceCalls.ServiceCallUtils.GetErrorMessage( serviceHandle ), Dbg.NBLogType.COMMON_WARNING );

		if ( serviceHandle != null )
		{
			if( serviceHandle.result == ConnectionResults.Timeout )
			{
				// The handle's runtime type picks which draw is retried; any handle other than
				// PlayMultiGacha is retried as single.
				if( serviceHandle is ServiceCalls.PlayMultiGacha )
				{
					UIPopupController.Instance.ShowTimeoutForceRetry( RetryMultiGacha );				// multi
				}
				else
				{
					UIPopupController.Instance.ShowTimeoutForceRetry( RetrySingleGacha );				// single
				}
				return;
			}
			else if( serviceHandle.IsNoInternet() )
			{
				if( serviceHandle is ServiceCalls.PlayMultiGacha )
				{
					UIPopupController.Instance.ShowNoNetForceRetry( RetryMultiGacha );					// multi
				}
				else
				{
					UIPopupController.Instance.ShowNoNetForceRetry( RetrySingleGacha );					// single
				}
				return;
			}
			else if( (ServiceResponseCodes)serviceHandle.nReturnCode == ServiceResponseCodes.EXCEPTION_NOT_ENOUGH_CURRENCY )
			{
				GotoPurchaseScreen();
			}
			else
			{
				// we don't have a case check for this yet! for now just show a popup
				UIPopupController.Instance.ShowOKPopupMSG(
					"common_prompt_gacha_failed_header",
					"[Error:" + serviceHandle.nReturnCode + "] " + NBLocalization.Instance.Get( "common_prompt_gacha_failed_content" ), null, null
				);
			}
		}
		parentScreen.backButton.SetActiveRecursively( true );

		// Fix back button pos if back button is still moving
		if( parentScreen.backButton.transform.localPosition.y > -100.0f || parentScreen.backButton.transform.localPosition.y < -102.0f )
		{
			Vector3 pos = parentScreen.backButton.transform.localPosition;
			pos.y = -101.0f;
			parentScreen.backButton.transform.localPosition = pos;
		}

		// A replayed draw that fails again falls back to Default and replays the enter transition.
		if ( prevState == ActionState.TryAgainLastGacha )
		{
			prevState = ActionState.Default;
			OnEnterTransition();
		}
	}
	private void OnRetryPlayLastGacha()
	{
		OnButtonClick( m_lastButtonPressed );
	}
	
	private void RetrySingleGacha()
	{
		UIPopupController.Instance.ShowLoadingPopupNetWait( true );
		// The extra true flag marks a retry, unlike the first call in OnButtonClick.
		GachaManager.Instance.PlayElementSingleGacha( OnPlayGachaSuccess, OnPlayGachaFail, false, true );		// false for staging
	}
	private void RetryMultiGacha()
	{
		UIPopupController.Instance.ShowLoadingPopupNetWait( true );
		GachaManager.Instance.PlayElementMultiGacha( OnPlayGachaSuccess, OnPlayGachaFail, false, true );		// false for staging
	}
	
	public void GotoPurchaseScreen()
	{
		if( StoreManager.Instance != null )
		{
			// Used only if either manager is missing.
			int diamondsCost = 1;	// Set a default diamonds cost of 1.
			
			GachaManager gachaManager = GachaManager.Instance;
			PlayerDataManager playerDataManager = PlayerDataManager.Instance;
			if( null != gachaManager && null != playerDataManager )
			{
				int gachaDiamondCost = gachaManager.PreviousGachaPrice;
				PlayerData playerdata = PlayerDataManager.Instance.GetPlayerData();
				// Shortfall equals last draw price minus premium currency held, e.g. price 300
				// with 120 held asks for 180.
				diamondsCost = gachaDiamondCost - playerdata.m_userData.premiumCurrency;
			}
			
			// Once the purchase succeeds the store calls OnRetryPlayLastGacha, which replays the
			// stored button.
			StoreManager.Instance.ShowDiamondsShop( OnRetryPlayLastGacha, null, "common_prompt_gacha_need_diamonds", diamondsCost );
			// Clearing the option lets Update pass input to base again while the store is open.
			m_currentOption = ElementOptions.NONE;
		}
		else
		{
			Dbg.LogError("StoreManager.Instance is null", Dbg.NBLogType.COMMON_ERROR);
		}
	}
	
	protected override void Update()
	{
		// if popup exists, enable back button mapper
		if( UIPopupController.Instance != null && UIPopupController.Instance.currentPopup != null )
		{
			// An open popup must be able to take the back key even while a draw runs.
			m_backButtonMapper.enabled = true;
		}
		// else if not play gacha or gacha multi, process input
		else if( m_currentOption == ElementOptions.NONE )
		{
			base.Update();
		}
		else
		{
			// A draw is in flight, so the back key is blocked until the option returns to NONE.
			m_backButtonMapper.enabled = false;
		}
	}
}
