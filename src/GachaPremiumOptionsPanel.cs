using System;
using System.Collections;
using System.Collections.Generic;
using ServiceCalls;
using ServiceHandle = Services.ServiceHandle;
using ConnectionResults = Services.ConnectionResults;
using UnityEngine;

/// <summary>
/// GachaPremiumOptionsPanel class.
/// </summary>
public class GachaPremiumOptionsPanel : GachaOptionPanel
{
	/// <summary>
	/// The ActionState enumerations.
	/// </summary>
	public enum ActionState
	{
		Default,
		TryAgainLastGacha,
		TryAgainShowOptions,
	}

	/// <summary>
	/// The camera object used in this panel.
	/// </summary>
	public GameObject premiumCamera1;

	/// <summary>
	/// The event target.
	/// </summary>
	public GameObject eventTarget;

	/// <summary>
	/// The previous state.
	/// </summary>
	public ActionState prevState;

	/// <summary>
	/// The free gacha armour label.
	/// </summary>
	public UILabel m_freeGachaArmour;

	/// <summary>
	/// The free gacha weapon label.
	/// </summary>
	public UILabel m_freeGachaWeapon;

	/// <summary>
	/// The free premium banner.
	/// </summary>
	[SerializeField]
	private UISprite m_freeBanner;

	/// <summary>
	/// The costs of diamond.
	/// </summary>
	[SerializeField]
	private GameObject[] m_diamondCosts;

	/// <summary>
	/// The cost of diamond label.
	/// </summary>
	[SerializeField]
	private UILabel[] m_diamondCostLabel;

	/// <summary>
	/// The diamonds UI object for single gacha.
	/// </summary>
	[SerializeField]
	private GameObject m_diamondsSingle;

	/// <summary>
	/// The open text.
	/// </summary>
	[SerializeField]
	private UILabel m_openText;

	/// <summary>
	/// The single bonus label.
	/// </summary>
	[SerializeField]
	private UILabel m_singleBonusLabel;

	/// <summary>
	/// The multi bonus label.
	/// </summary>
	[SerializeField]
	private UILabel m_multiBonusLabel;

	/// <summary>
	/// The view collection multi button.
	/// </summary>
	[SerializeField]
	private GameObject m_viewCollectionMultiBtn;

	/// <summary>
	/// The view collection single button.
	/// </summary>
	[SerializeField]
	private GameObject m_viewCollectionSingleBtn;

	/// <summary>
	/// The m_last button pressed.
	/// </summary>
	private GameObject m_lastButtonPressed;

	/// <summary>
	/// The list of gacha UIButtonMesssages.
	/// </summary>
	private List<UIButtonMessage> m_uiButtonMessages = new List<UIButtonMessage>();

	private PremiumOptions m_currentOption = PremiumOptions.NONE;

	/// <summary>
	/// Raises the disable event.
	/// </summary>
	private void OnDisable()
	{
		// Disabling always clears prevState back to Default, so a retry state set before the panel
		// was hidden does not survive a later re-enable.
		Reset();
	}

	/// <summary>
	/// Enables the gacha button.
	/// </summary>
	/// <param name="p_enable"><c>true</c> if enabling gacha button; otherwise, <c>false</c>.</param>
	private void EnableGachaBtns(bool p_enable)
	{
		foreach (UIButtonMessage btn in m_uiButtonMessages)
		{
			btn.enabled = p_enable;
		}
	}

	/// <summary>
	/// Init this instance.
	/// </summary>
	private void Init()
	{
        UIPopupController.Instance.HideLoadingPopup(true);

        MainMenu.Instance.ShowBottomBar(false);

        // Only a fresh entry plays the camera fly-in and locks input; a retry state snaps the
        // camera to the end of its path and skips the intro.
        if (prevState == ActionState.Default)
        {
			UIPopupController.SetAllInputsEnabled(false);
            StartCoroutine(DoAnimation());
            premiumCamera1.SendMessage("PlayAnimation", null, SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            List<Vector3> Node = premiumCamera1.GetComponent<iTweenPath>().nodes;
            // Node is the camera's iTween path, so the last entry is where the fly-in animation
            // would have finished; an empty path would throw here.
            premiumCamera1.transform.position = Node[Node.Count - 1];
            premiumCamera1.transform.rotation = GachaCave.Instance.premiumCamera2.transform.rotation;
			
			// Retry if user is not enough currency(diamond)
			if (this.prevState == ActionState.TryAgainLastGacha)
			{
				// Replays the button stored by the previous click, so this relies on
				// m_lastButtonPressed having been set before the panel was re-enabled with
				// TryAgainLastGacha.
				OnButtonClick(this.m_lastButtonPressed);
			}
			else
			{
				// display popup if player got pass jewels
				GachaScreen.CheckForHolyDiamondsRewards();
			}
        }
		
		UpdateGachacounter();
		// Reset after any retry click above, so that Update returns to normal back-button handling
		// once the panel has settled.
		m_currentOption = PremiumOptions.NONE;
    }

	/// <summary>
	/// Updates the gacha counter.
	/// </summary>
	/// <returns>The gacha counter.</returns>
	private void UpdateGachacounter()
	{
        PlayerData currentPlayerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        int gacha = currentPlayerData.PremiumGachaCount;

        MainMenu.Instance.UpdateFreeTicketsCounter(this.m_freeGachaArmour, gacha, true);
        // The weapon counter is always shown as zero; only the premium gacha count feeds the
        // armour label and the free state.
        MainMenu.Instance.UpdateFreeTicketsCounter(this.m_freeGachaWeapon, 0, true);

        SetSinglePrice(gacha > 0);
		SetMultiPrice();
		UpdatePremGachaFreeTex(gacha > 0);
	}

	/// <summary>
	/// Updates the single gacha price display.
	/// </summary>
	/// <param name="p_free">If set to <c>true</c> show gacha price as free text</param>
	private void SetSinglePrice(bool p_free)
	{
		// Returns when fewer than two labels exist, because index 0 is the single price and index
		// 1 is the multi price.
		if (null == m_diamondCostLabel || m_diamondCostLabel.Length <= 1)
		{
			return;
		}

		UILabel lblDiamondCost = m_diamondCostLabel[0];
		// Dbg.Assert is treated as returning true when the check fails, so a missing label ends
		// the update early.
		if (Dbg.Assert(lblDiamondCost != null, "Missing reference."))
			return;

		int singlePrice = SingletonComponent<GachaManager>.Instance.SinglePremiumPrice;
		// A price of zero also counts as free, so a zero-cost single draw shows the "open free"
		// text even with no free tickets.
		bool showFreeText = p_free || (0 == singlePrice);

		lblDiamondCost.gameObject.SetActiveRecursively(!showFreeText);
		// The number is written even while hidden, so the label is already correct when the free
		// state ends.
		lblDiamondCost.text = Convert.ToString(singlePrice);

		if (null != m_diamondsSingle)
		{
			m_diamondsSingle.SetActiveRecursively(!showFreeText);
		}

		if (null != m_openText)
		{
			m_openText.gameObject.SetActiveRecursively(showFreeText);
			m_openText.text = SingletonComponent<NBLocalization>.Instance.Get("open_free_gacha");
		}
	}

	/// <summary>
	/// Updates the Multi gacha price display.
	/// </summary>
	private void SetMultiPrice()
	{
		if (null == m_diamondCostLabel || m_diamondCostLabel.Length <= 1)
		{
			return;
		}

		UILabel lblDiamondCost = m_diamondCostLabel[1];
		Dbg.Assert(lblDiamondCost != null, "Missing reference.");

		int multiCost = SingletonComponent<GachaManager>.Instance.MultiPremiumPrice;

		// A negative multi price leaves the previous text in place rather than showing a negative
		// number.
		if (lblDiamondCost != null && multiCost >= 0)
		{
			lblDiamondCost.text = Convert.ToString(multiCost);
		}
	}

	/// <summary>
	/// Updates the premium gacha free tex.
	/// </summary>
	/// <param name="p_show">Determine to show the texture or not.</param>
	private void UpdatePremGachaFreeTex(bool p_show)
	{
		if (m_freeBanner != null)
		{
			m_freeBanner.enabled = p_show;
		}
		else
		{
			Dbg.LogWarn("m_freeBanner is null, unable to show or hide it", Dbg.NBLogType.COMMON_WARNING);
		}
	}
	
	/// <summary>
	/// Do the animation and set player input enabled to enable defense player from exploit
	/// </summary>
	/// <returns>The animation.</returns>
	private IEnumerator DoAnimation()
	{
        yield return new WaitForSeconds(enterTransitionDuration);

        parentScreen.backButton.SetActiveRecursively(true);
        // Accepts any y from -102 to -100 and otherwise snaps it to -101; for example y = -90
        // becomes -101 and a warning is logged.
        if (parentScreen.backButton.transform.localPosition.y > -100f || parentScreen.backButton.transform.localPosition.y < -102f)
        {
            Vector3 pos = parentScreen.backButton.transform.localPosition;
            pos.y = -101f;
            parentScreen.backButton.transform.localPosition = pos;
            Dbg.LogWarn("The back button position is incorrect, move it to proper position", Dbg.NBLogType.COMMON_WARNING);
        }

        // Input was locked in Init for the length of the enter transition; it is unlocked only
        // here, after enterTransitionDuration has passed.
        UIPopupController.Instance.EnableUI();
	}

	/// <summary>
	/// Raises the button click event.
	/// </summary>
	/// <param name="source">Source.</param>
	private void OnButtonClick(GameObject source)
	{
		m_lastButtonPressed = source;

		// The back button stays hidden while a request is in flight; OnPlayGachaFail shows it
		// again, and the reveal path does not.
		parentScreen.backButton.SetActiveRecursively(false);

		UIButtonMessage btnMsg = source.GetComponent<UIButtonMessage>();
		
		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_premium_currency_purchase", 0.5f);
        // The button's numeric id is cast to PremiumOptions, so ids must match the enum values: 0
        // for a single draw, 1 for the 5+1 bundle.
        switch ((PremiumOptions)btnMsg.id) 
        {
            case PremiumOptions.GACHA:
				{
					m_currentOption = PremiumOptions.GACHA;
					EnableGachaBtns(false);
					
					// The first single draw passes the tutorial manager's enabled flag, while
					// retries also check that the gacha tutorial is not yet completed.
					bool doTutorial = false;
					if (SingletonComponent<TutorialManager>.Instance)
					{
						doTutorial = SingletonComponent<TutorialManager>.Instance.enabled;
					}

					UIPopupController.Instance.ShowLoadingPopupNetWait(true);
					SingletonComponent<GachaManager>.Instance.PlayPremiumSingleGacha(OnPlayGachaSuccess, OnPlayGachaFail, doTutorial, false);
				}
                break;
            case PremiumOptions.GACHA_5_1:
				m_currentOption = PremiumOptions.GACHA_5_1;
				EnableGachaBtns(false);
                UIPopupController.Instance.ShowLoadingPopupNetWait(true);
                SingletonComponent<GachaManager>.Instance.PlayPremiumMultiGacha(OnPlayGachaSuccess, OnPlayGachaFail, false, false);
                break;
            default:
                break;
        }
	}

	/// <summary>
	/// Callback when play gacha success
	/// </summary>
    private void OnPlayGachaSuccess(ServiceHandle serviceHandle)
    {
        UIPopupController.Instance.HideLoadingPopup(false);

        // Input stays locked from here until the reveal; the panel never unlocks it on this path.
        UIPopupController.SetAllInputsEnabled(false);

        Models.GachaResult result = (Models.GachaResult)serviceHandle.returnValue;
        
		// Update UI
		if (result.characterDetails != null)
		{
			// The new character details replace the stored player data before UpdateGachacounter
			// below reads PremiumGachaCount from it.
			SingletonComponent<PlayerDataManager>.Instance.SetPlayerData(result.characterDetails);
			MainMenu.Instance.SetCurrencies(result.characterDetails.currencies);
		}
		
		MainMenu.Instance.Refresh(100f);
		MainMenu.Instance.inventory.SetDirty();
		MainMenu.Instance.EnableHeader(false, string.Empty);
		
		// Check for achievement
		if (SingletonComponent<TutorialManager>.Instance != null)
		{
			if (SingletonComponent<TutorialManager>.Instance.IsCompleted(Tutorial.State.Fusion))
			{
				SaveData.MsData gameData = SingletonComponent<SaveData>.Instance.GameData;

				// One treasure is counted per returned item, so a 5+1 bundle adds every item it
				// returns.
				int count = result.items.Count;
				gameData.OpenPremiumTreasureCount = gameData.OpenPremiumTreasureCount + count;
				
				gameData.SaveAchievementData();
			}
		}

        UpdateGachacounter();
        
        float delay = 1.5f;

        //Send notification for UI Tutorial
        Messenger<PremiumOptions>.Invoke("gacha_premiumtype_selected", m_currentOption);

        StartCoroutine(DoRevealAnimation(delay));
    }
	
	/// <summary>
	/// Do the reveal animation.
	/// </summary>
	/// <param name="delay">delay.</param>
	private IEnumerator DoRevealAnimation(float delay)
	{
        yield return new WaitForSeconds(delay);

        MainMenu.Instance.ShowTopAndBottomBar(false);

		eventTarget.SendMessage("OnPremiumGachaPlaySuccess", null, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Retries the multi gacha.
	/// </summary>
	private void RetryMultiGacha()
	{
		UIPopupController.Instance.ShowLoadingPopupNetWait(true);
		// Retries pass true as the last argument, while the first request from a button passes
		// false.
		bool doTutorial = m_tutorialManager != null
							&& m_tutorialManager.enabled
							&& !m_tutorialManager.IsCompleted(Tutorial.State.Gacha);
		SingletonComponent<GachaManager>.Instance.PlayPremiumMultiGacha(OnPlayGachaSuccess, OnPlayGachaFail, doTutorial, true);
	}

	/// <summary>
	/// Retries the single gacha.
	/// </summary>
	private void RetrySingleGacha()
	{
		UIPopupController.Instance.ShowLoadingPopupNetWait(true);
		bool doTutorial = m_tutorialManager != null 
							&& m_tutorialManager.enabled 
							&& !m_tutorialManager.IsCompleted(Tutorial.State.Gacha);
		SingletonComponent<GachaManager>.Instance.PlayPremiumSingleGacha(OnPlayGachaSuccess, OnPlayGachaFail, doTutorial, true);
	}

	/// <summary>
	/// Callback when play gacha fail
	/// </summary>
	/// <param name="serviceHandle">Service handle.</param>
	private void OnPlayGachaFail(ServiceHandle serviceHandle)
	{
		// Buttons are re-enabled before any popup is shown, so the player can choose again after
		// dismissing it.
		EnableGachaBtns(true);
		UIPopupController.Instance.HideLoadingPopup(true);
		
		Dbg.LogWarn("GachaPremiumOptionsPanel::OnPlayGachaFail: " + ServiceCallUtils.GetErrorMessage(serviceHandle), Dbg.NBLogType.COMMON_WARNING);
		
		if (serviceHandle != null)
        {
            // A timeout returns early, so the back-button repair and the TryAgainLastGacha
            // handling below are skipped while the force-retry popup is shown.
            if (serviceHandle.result == ConnectionResults.Timeout)
            {
            	// The kind of the failed request decides which retry runs, so a failed bundle is
            	// retried as a bundle and not as a single draw.
            	if (serviceHandle is PlayMultiGacha)
				{
					UIPopupController.Instance.ShowTimeoutForceRetry(RetryMultiGacha);
				}
				else
				{
					UIPopupController.Instance.ShowTimeoutForceRetry(RetrySingleGacha);
				}
				return;
            }
            else if (serviceHandle.IsNoInternet())
            {
				if (serviceHandle is PlayMultiGacha)
				{
					UIPopupController.Instance.ShowNoNetForceRetry(RetryMultiGacha);
				}
				else
				{
					UIPopupController.Instance.ShowNoNetForceRetry(RetrySingleGacha);
				}
            } else {
                ServiceResponseCodes sr = (ServiceResponseCodes)serviceHandle.nReturnCode;
                switch (sr)
                {
                    case ServiceResponseCodes.EXCEPTION_NOT_ENOUGH_CURRENCY:
                        {
                            // The diamond shop offers OnRetryPlayLastGacha as its callback, which
                            // repeats the last button press after a purchase.
                            GotoPurchaseScreen();
                            // do nothing if not enough currency, because it will ask player to purchase
                        }
                        break;
                    default: 
					{
						UIPopupController.Instance.ShowOKPopupMSG(
																	"common_prompt_gacha_failed_header",
																	"[Error:" + serviceHandle.nReturnCode + "] " + SingletonComponent<NBLocalization>.Instance.Get("common_prompt_gacha_failed_content"),
																	null, null);
					} break;
                }
            }
        }

        // Move back Button to original position
        parentScreen.backButton.SetActiveRecursively(true);
        if (parentScreen.backButton.transform.localPosition.y > -100f || parentScreen.backButton.transform.localPosition.y < -102f)
        {
            Vector3 pos = parentScreen.backButton.transform.localPosition;
            pos.y = -101f;
            parentScreen.backButton.transform.localPosition = pos;
            Dbg.LogWarn("The back button position is incorrect, move it to proper position", Dbg.NBLogType.COMMON_WARNING);
        }

        // A retry that fails again drops back to Default and reruns the normal enter transition
        // instead of retrying without end.
        if (ActionState.TryAgainLastGacha == prevState)
        {
            prevState = ActionState.Default;
            OnEnterTransition();
        }
    }

	/// <summary>
	/// Called when the retry option is chosen for not enough dimond.
	/// </summary>
	private void OnRetryPlayLastGacha()
	{
		OnButtonClick(m_lastButtonPressed);
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	protected override void Update()
	{
		// Disable backbutton if diamond purchase popup is showing 
		if (null != UIPopupController.Instance && UIPopupController.Instance.currentPopup != null)
		{
			// While any popup is open the back-button mapper stays enabled so the popup can handle
			// the back key.
			m_backButtonMapper.enabled = true;
		}
		else if (m_currentOption == PremiumOptions.NONE)
		{
			// Base back-button behaviour only runs with no draw in progress; during a draw the
			// mapper is disabled below.
			base.Update();
		}
		else
		{
			m_backButtonMapper.enabled = false;
		}
	}
	
	/// <summary>
	/// The enumerations for the premium options.
	/// </summary>
	public enum PremiumOptions
	{
		NONE = -1,
		GACHA,
		GACHA_5_1,
	};

    /// <summary>
    /// Awake this instance.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        premiumCamera1 = GachaCave.Instance.premiumCamera1;
        
        // Each entry in buttons is expected to carry a UIButtonMessage; a missing one adds null
        // and EnableGachaBtns would then throw.
        foreach (GameObject btn in buttons)
        {
            UIButtonMessage uiBtnMsg = btn.GetComponent<UIButtonMessage>();
            m_uiButtonMessages.Add(uiBtnMsg);
        }
        
        SetBonusLabel(m_singleBonusLabel, 
            GLOBAL.GAME_SETTINGS.gacha_premium_single_hd_bonus_min, 
            GLOBAL.GAME_SETTINGS.gacha_premium_single_hd_bonus_max);
            
        SetBonusLabel(m_multiBonusLabel, 
            GLOBAL.GAME_SETTINGS.gacha_premium_multi_hd_bonus_min, 
            GLOBAL.GAME_SETTINGS.gacha_premium_multi_hd_bonus_max);
    }

	/// <summary>
	/// Sets the bonus label for premium gacha.
	/// </summary>
	/// <param name="p_label">The label to set.</param>
	/// <param name="p_min">Min holy diamond bonus.</param>
	/// <param name="p_max">Max holy diamond bonus.</param>
	private void SetBonusLabel(UILabel p_label, int p_min, int p_max)
	{
        if (null != p_label)
        {
            NBLocalization locInst = SingletonComponent<NBLocalization>.Instance;
            
            string content = string.Empty;

            if (null != locInst)
            {
                string msg = locInst.Get("gacha_premium_bonus");

                // The localized text takes min as {0} and max as {1}; with no localization
                // instance the label is cleared.
                content = string.Format(msg, p_min, p_max);
            }
            
            p_label.text = content;
        }
	}

	/// <summary>
	/// Start this instance.
	/// </summary>
	protected override void Start()
	{

	}

	/// <summary>
	/// Reset this instance.
	/// </summary>
	public override void Reset()
	{
		if (premiumCamera1)
		{
			premiumCamera1.SendMessage("Reset", null, SendMessageOptions.DontRequireReceiver);
		}

		prevState = ActionState.Default;
	}

	/// <summary>
	/// Do the on enter transition.
	/// </summary>
	public override void OnEnterTransition()
	{
		// TryAgainLastGacha skips the base transition, because Init has already placed the camera
		// and replays the last draw.
		if (ActionState.TryAgainLastGacha == prevState)
		{
		}
		else
		{
			base.OnEnterTransition();
		}
	}

	/// <summary>
	/// Handle OnEnable event
	/// </summary>
	public override void OnEnable()
	{
		Init();
		EnableGachaBtns(true);
	}

	/// <summary>
	/// Called when player do not have enough currency to play gacha.
	/// </summary>
	public void GotoPurchaseScreen()
	{
		if (null != SingletonComponent<StoreManager>.Instance)
		{
			// Defaults to 1 when either manager is missing, so the shop is still asked for a
			// positive shortfall.
			int diff = 1;
			
			GachaManager it = SingletonComponent<GachaManager>.Instance;
			PlayerDataManager pdm = SingletonComponent<PlayerDataManager>.Instance;
			
			if (null != it && null != pdm)
			{
				int prevGacha = it.PreviousGachaPrice;
				PlayerData pd = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
                // The shortfall is the last draw price minus the diamonds held; for example a
                // price of 300 with 120 held asks for 180.
                diff = prevGacha - pd.m_userData.premiumCurrency;
			}

			SingletonComponent<StoreManager>.Instance.ShowDiamondsShop(OnRetryPlayLastGacha, null, "common_prompt_gacha_need_diamonds", diff);
			// Clears the in-progress option so Update hands the back button back to base handling
			// while the shop is open.
			m_currentOption = PremiumOptions.NONE;
		}
		else
		{
			Dbg.LogError("StoreManager.Instance is null", Dbg.NBLogType.COMMON_ERROR);
		}
	}

	/// <summary>
	/// Called when player want to view full collection.
	/// </summary>
	public void OnFullSetViewDetailsClick()
	{	
		UIPopupController.Instance.ShowCollectionViewerPopup(GachaManager.GachaID.SetMulti, null);
	}

	/// <summary>
	/// Called when player want to view single collection.
	/// </summary>
	public void OnSingleSetViewDetailsClick()
	{
		UIPopupController.Instance.ShowCollectionViewerPopup(GachaManager.GachaID.PremiumSingle, null);
	}
}
