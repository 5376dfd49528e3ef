/*
 * Drives the treasure (gacha) menu screen: a small state machine over a stack of menu panels,
 * where each ScreenState value doubles as the index of its panel in menuPanels. Button clicks on
 * the home panel start server calls through GachaManager, and their success callbacks push chest
 * or option states, switch the active cave camera and update counters, while failure callbacks
 * show retry or error popups. Every state change goes through the currState property, which also
 * toggles the back-button mapper and refreshes the holy diamonds widgets. OnEnable runs Init and
 * subscribes to point updates, and OnDisable undoes both through Reset and the matching
 * unsubscribe.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ServiceCalls;
using ServiceHandle = Services.ServiceHandle;
using ConnectionResults = Services.ConnectionResults;
using Models;

public class GachaScreen : NBUIMenuScreen
{
	/// <summary>
	/// Values are used as button ids read from UIButtonMessage.id and as button indices on the home
	/// panel: FRIENDSHIP is 0, PREMIUM is 1, ELEMENT is 2.
	/// </summary>
	public enum Choice
	{
		FRIENDSHIP,
		PREMIUM,
		ELEMENT,
	}
	
    public enum PremiumOptions
    {
        WEAPON,
        WEAPON_BUNDLE,
        ARMOR,
        ARMOR_BUNDLE
    }

    /// <summary>
    /// Apart from NONE, each value is the index of its panel in menuPanels (HOME is 0, SOCIAL_CHEST
    /// is 1, and so on), so casting GetCurrentPanelIndex() back to this enum only works while the
    /// panel array keeps that order.
    /// </summary>
    private enum ScreenState
    {
        NONE = -1,
        HOME,
        SOCIAL_CHEST,
        PREMIUM_OPTIONS,
        PREMIUM_CHEST,
        ELEMENT_OPTIONS
    }
    /// <summary>
    /// NONE means no panel has been pushed; Reset writes this field directly so that the setter's
    /// side effects do not run while the screen is being torn down.
    /// </summary>
    private ScreenState _currState = ScreenState.NONE;
    /// <summary>
    /// Assigning here runs side effects on every change: on HOME the back button is hidden, the
    /// home buttons are re-enabled and the counters refreshed; on any other real state the
    /// back-button mapper is switched off; in all cases the holy diamonds display is recomputed for
    /// the new state.
    /// </summary>
    private GachaScreen.ScreenState currState
    {
        get { return _currState; }
        set
        {
            _currState = value;
            if (_currState == ScreenState.HOME)
            {
                backButton.SetActiveRecursively(false);
                // Do not allow to select options when tutorial play not completed
                if (m_tutorialManager != null && m_tutorialManager.enabled && !m_tutorialManager.IsCompleted(Tutorial.State.Gacha))
                {}
                else if (menuPanels[(int)ScreenState.HOME] != null && menuPanels[(int)ScreenState.HOME] is StandardMenuPanel)
                {
                    // Reached only when no unfinished Gacha tutorial step is running; while that
                    // step is pending, the empty branch above leaves the home buttons as the
                    // tutorial set them.
                    menuPanels[(int)ScreenState.HOME].EnableButton((int)Choice.FRIENDSHIP, true);
                    menuPanels[(int)ScreenState.HOME].EnableButton((int)Choice.PREMIUM, true);
                }
                UpdateRedIconNum();

                if (m_backButtonMapper != null)
                {
                    m_backButtonMapper.enabled = true;
                }
            }
            else if (_currState != ScreenState.NONE && m_backButtonMapper != null)
            {
                // Leaving HOME hands back handling to this screen's own OnBack, except that Update
                // can turn the mapper on again while a chest is shown.
                m_backButtonMapper.enabled = false;
            }

            // refresh UI for holy diamond stuff
            RefreshHDDisplay();
        }
    }

    [HideInInspector]
    public GameObject premiumCamera1;
    [HideInInspector]
    public GameObject premiumCamera2;
    [HideInInspector]
    public GameObject socialCamera;
    [HideInInspector]
    public GameObject premiumSection;
    [HideInInspector]
    public GameObject socialSection;
    [SerializeField]
    private Camera m_petCamera;
    [SerializeField]
    private UILabel m_socialPoint;
    public UILabel m_premiumCounter;
    public UILabel m_socialCounter;
    public GameObject m_socialPointIconOnCommonGachaBtn;
    public UILabel m_socialPointsCost;
    public UISprite m_freeBannerOnCommonGachaBtn;
    public UIAtlas m_uiAtlasRef;

    private GameObject _currentCamera = null;
    private int m_retry;
    private int m_retryMax = 5;
    private Services m_services;

    public UIButton m_holyDiamondsExchangeButton = null;
    public UILabel m_holyDiamondsCurrentLabel = null;
    public UIButton m_freeDiamondBtn = null;
    public UILabel m_freeDiamondLbl = null;

    private BackButtonMapping m_backButtonMapper = null;
    private GachaMenuPanel m_gachaMenuPanel = null;
    private TutorialManager m_tutorialManager = null;

    private int _lastButtonId = 0;

    /// <summary>
    /// Shows the holy diamonds exchange button, the current diamonds label and the free diamond
    /// button only on the HOME and PREMIUM_OPTIONS states and only when the tutorial manager is
    /// disabled; for example, in PREMIUM_CHEST all three parents are deactivated.
    /// </summary>
    private void RefreshHDDisplay()
    {
        // display stuff on home, premium options page only
        bool showComponents = (ScreenState.HOME == _currState || ScreenState.PREMIUM_OPTIONS == _currState);
        // TutorialManager.Instance is dereferenced without a null check here, so this method
        // expects the manager to exist.
        showComponents &= !TutorialManager.Instance.enabled;

        if (null != m_holyDiamondsExchangeButton)
        {
            Transform parentOfHDExchBtn = m_holyDiamondsExchangeButton.transform.parent;
            if (null != parentOfHDExchBtn)
            {
                parentOfHDExchBtn.gameObject.SetActiveRecursively(showComponents);
                if (showComponents)
                {
                    // w/a workaround the camera assigned to UIAnchor in editor is not good.
                    UIAnchor uiAnchor = parentOfHDExchBtn.GetComponent<UIAnchor>();
                    if (null != uiAnchor)
                    {
                        // Rebinds the anchor to whichever UICamera renders the "UI" layer, so the
                        // button is positioned against the live UI camera rather than the one
                        // stored on the anchor.
                        UICamera uiCam = UICamera.FindCameraForLayer(LayerMask.NameToLayer("UI"));
                        if (null != uiCam)
                        {
                            uiAnchor.uiCamera = uiCam.cachedCamera;
                        }
                    }
                }
            }
        }

        if (showComponents)
        {
            PlayerDataManager pdManager = PlayerDataManager.Instance;
            PlayerData pData = (null == pdManager) ? null : pdManager.GetPlayerData();

            // update HD available
            if (null != m_holyDiamondsCurrentLabel && null != pData && null != pData.details)
            {
                // The localized string is used as a format with the diamond count as its single
                // argument.
                int holyDiamonds = pData.details.currencies.holyDiamonds;
                m_holyDiamondsCurrentLabel.text = string.Format(NBLocalization.Instance.Get("holydiamonds_you_have_label"), holyDiamonds);
            }
        }

        // show free diamond button
        if (null != m_freeDiamondBtn && null != m_freeDiamondBtn.transform.parent)
        {
            // Visibility follows the same rule as the exchange button, but the label text below is
            // set whether or not it is shown.
            m_freeDiamondBtn.transform.parent.gameObject.SetActiveRecursively(showComponents);
        }

        if (null != m_freeDiamondLbl)
        {
            m_freeDiamondLbl.text = NBLocalization.Instance.Get("metaps_description_label");
        }
    }

    /// <summary>
    /// Names read from PlayerPrefs by CheckForGiftSenders; ShowGiftPopup removes one entry per
    /// popup shown.
    /// </summary>
    private List<string> m_friendNames = new List<string>();

    /// <summary>
    /// Picks a language-specific replacement for the treasure atlas and caches the cave cameras and
    /// sections from GachaCave before Init needs them in OnEnable.
    /// </summary>
    void Awake()
    {
        if (m_uiAtlasRef != null)
        {
            // Any language not listed, including English, falls to the default atlas path.
            string language = SingletonComponent<SaveData>.Instance.GameData.Language;
            switch(language)
            {
            case "Japanese":
                m_uiAtlasRef.replacement = LoadUIAtlas("UI/Atlas/UI_ATLAS_MM_TREASURE_Prefab_JP");
                break;
            case "Chinese_s":
                m_uiAtlasRef.replacement = LoadUIAtlas("UI/Atlas/UI_ATLAS_MM_TREASURE_Prefab_CHS");
                break;
            case "Chinese_t":
                m_uiAtlasRef.replacement = LoadUIAtlas("UI/Atlas/UI_ATLAS_MM_TREASURE_Prefab_CHT");
                break;
            case "Korean":
                m_uiAtlasRef.replacement = LoadUIAtlas("UI/Atlas/UI_ATLAS_MM_TREASURE_Prefab_KR");
                break;
            case "English":
            default:
                m_uiAtlasRef.replacement = LoadUIAtlas("UI/Atlas/UI_ATLAS_MM_TREASURE_Prefab");
                break;
            }

            // LoadUIAtlas returns null when a localized prefab is missing, so a failed localized
            // load falls back to the default atlas.
            if(m_uiAtlasRef.replacement == null)
            {
                m_uiAtlasRef.replacement = LoadUIAtlas("UI/Atlas/UI_ATLAS_MM_TREASURE_Prefab");
            }
        }

        premiumCamera1 = GachaCave.Instance.premiumCamera1;
        premiumCamera2 = GachaCave.Instance.premiumCamera2;
        socialCamera = GachaCave.Instance.socialCamera1;
        premiumSection = GachaCave.Instance.premiumCave;
        socialSection = GachaCave.Instance.socialCave;
		
        m_tutorialManager = TutorialManager.Instance;
		
		// Can be null when no BackButtonMapping exists in the scene; most uses below check for
		// that, but Update and the chest paths assume it.
		m_backButtonMapper = (BackButtonMapping)FindObjectOfType(typeof(BackButtonMapping));
    }

    /// <summary>
    /// While a chest is on screen, lets the back-button mapper follow popups: it is enabled when a
    /// popup is open and the mapper always asks for exit confirmation, and disabled when no popup
    /// is open and it does not. Tutorials suspend this entirely.
    /// </summary>
    void Update()
    {
        if (m_tutorialManager != null && m_tutorialManager.enabled && m_tutorialManager.IsAnyTutorialExisting())
        {
            return;
        }

        if (_currState == ScreenState.PREMIUM_CHEST || _currState == ScreenState.SOCIAL_CHEST)
        {
            if (UIPopupController.Instance != null)
            {
                if (UIPopupController.Instance.currentPopup != null && m_backButtonMapper.alwaysShowExitConfirmation)
                {
                    m_backButtonMapper.enabled = true;
                }
                else if (UIPopupController.Instance.currentPopup == null && !m_backButtonMapper.alwaysShowExitConfirmation)
                {
                    m_backButtonMapper.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Runs from OnEnable each time the screen is shown; it must run before any PushState because
    /// it wires the back button and caches the gacha panel that EnableGachaButtons uses.
    /// </summary>
    protected override void Init()
    {
        // tmp init shared back button from MainMenu
        if (MainMenu.Instance != null && backButton == null && MainMenu.Instance.m_sharedBackButton != null)
        {
            // Only borrows MainMenu's shared back button when none was assigned, so a button set
            // on this screen takes precedence.
            backButton = MainMenu.Instance.m_sharedBackButton.gameObject;
            m_backButton = MainMenu.Instance.m_sharedBackButton;
        }

        if (backButton)
        {
            UIButtonMessage bmsg = backButton.GetComponent<UIButtonMessage>();
            // Routes the back button's click message to this object, where OnButtonClick treats it
            // as OnBack.
            bmsg.target = this.gameObject;
            backButton.gameObject.SetActiveRecursively(false);
        }

        // Gift popups are queued before HOME is pushed, so they appear over the home panel.
        CheckForGiftSenders();
        
        CheckForHolyDiamondsRewards();

        PushState(ScreenState.HOME);
        if (MenuBackground3D.Instance != null)
        {
            MenuBackground3D.Instance.HideBackground();
            MenuBackground3D.Instance.m_camera.gameObject.SetActiveRecursively(false);
        }

        // Defaults to the social camera only on the first Init; Reset switches to the social
        // camera as well, so later shows start from it too.
        if (_currentCamera == null)
        {
            SwitchCamera(socialCamera);
        }

        if (m_socialPointsCost != null)
        {
            // A negative SocialGachaPrice is treated as not yet known and the global
            // points-per-ticket setting is shown instead.
            if (null != GachaManager.Instance && GachaManager.Instance.SocialGachaPrice >= 0)
            {
                m_socialPointsCost.text = GachaManager.Instance.SocialGachaPrice.ToString();
            }
            else
            {
                m_socialPointsCost.text = GLOBAL.GAME_SETTINGS.social_points_per_ticket.ToString();
            }
        }

        if (menuPanels[0] != null)
        {
            // Index 0 is the HOME panel; the cast leaves m_gachaMenuPanel null if that panel is
            // not a GachaMenuPanel, which EnableGachaButtons tolerates.
            m_gachaMenuPanel = menuPanels[0] as GachaMenuPanel;
        }
        // Lowers quality while the screen is open; Reset restores High when it closes.
        GameManager.qualitySetting = GameManager.QualitySetting.Mid;
    }

    /// <summary>
    /// Called from OnDisable; empties the panel stack, hides both caves and restores the top and
    /// bottom bars, quality and back-button mapper that Init and the chest states changed.
    /// </summary>
    protected override void Reset()
    {
        if (null != MainMenu.Instance)
        {
            MainMenu.Instance.ShowTopAndBottomBar(true);
        }

        ClearStack();
        // Written through the field, not the property, so the setter does not toggle buttons or
        // the mapper during teardown.
        _currState = ScreenState.NONE;
        
        socialSection.SetActiveRecursively(false);
        premiumSection.SetActiveRecursively(false);
        SwitchCamera(socialCamera);
        
        GameManager.qualitySetting = GameManager.QualitySetting.High;
        if (null != m_backButtonMapper && !m_backButtonMapper.enabled)
        {
            m_backButtonMapper.enabled = true;
        }
    }

    /// <summary>
    /// Back from the option panels replays the camera intro in reverse and pops to HOME; back from
    /// a chest skips any intermediate panels and goes straight Home.
    /// </summary>
    private void OnBack()
    {
        if (_currState == ScreenState.PREMIUM_OPTIONS || _currState == ScreenState.ELEMENT_OPTIONS)
        {
            UIPopupController.SetAllInputsEnabled(false);
            // Switches to premiumCamera1 before sending the reverse animation so that the enabled
            // camera is the one animating.
            SwitchCamera(premiumCamera1);
            premiumCamera1.SendMessage("PlayAnimationReverse", null, SendMessageOptions.DontRequireReceiver);
            currentPanel.OnExitTransition();
            backButton.SetActiveRecursively(false);
            MainMenu.Instance.ShowBottomBar(true);
            // The pop uses transitions, so currState is only updated later in OnPopPanelExit.
            PopState();
        }
        else if (_currState == ScreenState.PREMIUM_CHEST || _currState == ScreenState.SOCIAL_CHEST)
        {
            Home();
        }
        else
        {
            PopState();
        }
    }

    /// <summary>
    /// Does nothing when already on HOME; otherwise restores the treasure header that the chest
    /// callbacks hide before delegating to the base class.
    /// </summary>
    public override void Home()
    {
        if (_currState == ScreenState.HOME)
        {
            return;
        }

        if (MainMenu.Instance)
            MainMenu.Instance.EnableHeader(true, "treasure_header");

        base.Home();
    }

    /// <summary>
    /// Counters are shown only on HOME; elsewhere they are passed false so MainMenu can hide them.
    /// </summary>
    public override void UpdateRedIconNum()
    {
        UpdatePremiumCounter(_currState == ScreenState.HOME);
        UpdateSocialCounter(_currState == ScreenState.HOME);
    }

    /// <summary>
    /// Ignores a push to the current state or to a state with no panel slot (NONE is -1, so it is
    /// always rejected), and only commits currState when the base class accepts the panel.
    /// </summary>
    private void PushState(ScreenState nextState)
    {
        if (_currState == nextState) return;
        int loc = (int)nextState;
        if (loc < 0 || loc >= menuPanels.Length) return;
        if (PushPanelWithTransitions(menuPanels[loc]))
        {
            currState = nextState;
        }
    }

    /// <summary>
    /// With transitions, the new state is read in OnPopPanelExit once the top panel has left;
    /// without them, PopPanel completes at once, so the state is read immediately.
    /// </summary>
    private void PopState(bool useTransitions = true)
    {
        if (useTransitions)
        {
            PopPanelWithTransitions(true, OnPopPanelExit, OnPopPanelEnter);
        }
        else
        {
            PopPanel();
            // This local shadows the property, so the next line must use this.currState to run the
            // setter.
            ScreenState currState = (ScreenState)GetCurrentPanelIndex();
            this.currState = currState;
        }
    }

    /// <summary>
    /// Derives the state from whichever panel is now current, which relies on the panel-index
    /// ordering of ScreenState.
    /// </summary>
    private void OnPopPanelExit()
    {
        ScreenState currState = (ScreenState)GetCurrentPanelIndex();
        this.currState = currState;
    }

    /// <summary>
    /// Re-enables popup UI once the revealed panel has finished entering.
    /// </summary>
    private void OnPopPanelEnter()
    {
        UIPopupController.Instance.EnableUI();
    }

    /// <summary>
    /// Returns null and logs an error when the resource is missing or is not a GameObject; a
    /// GameObject without a UIAtlas component also yields null.
    /// </summary>
    UIAtlas LoadUIAtlas(string p_path)
    {
        UIAtlas result = null;
        GameObject atlasObj = Resources.Load(p_path) as GameObject;
        if (atlasObj != null)
        {
            result = atlasObj.GetComponent<UIAtlas>();
        }
        else
        {
            Dbg.LogError("Unable to load: " + p_path + " as UIAtlas", Dbg.NBLogType.COMMON_ERROR);
        }
        return result;
    }

    /// <summary>
    /// Reads the free premium count from player data each call; MainMenu decides how the badge
    /// looks for the count and visibility given.
    /// </summary>
    private void UpdatePremiumCounter(bool p_show)
    {
        PlayerData playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        int count = playerData.PremiumGachaCount;
        Dbg.Log(" You Have " + count + " Free Premium Gacha.");

        MainMenu.Instance.UpdateFreeTicketsCounter(m_premiumCounter, count, p_show);
    }

    private void UpdateSocialCounter(bool p_show)
    {
        PlayerData playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        int count = playerData.SocialGachaCount;
        Dbg.Log(" You Have " + count + " Free Social Gacha.");
        MainMenu.Instance.UpdateFreeTicketsCounter(m_socialCounter, count, p_show);
        // The free banner shows when at least one free social ticket exists, and the cost text is
        // cleared in that same case; in this file only Init writes the cost text back.
        UpdateSocialGachaFreeTex(playerData.FreeSocialGachaTicketCount > 0);
        UpdateSocialCostIcon(playerData.FreeSocialGachaTicketCount <= 0);
        UpdateSocialPoints();
    }

    private void UpdateSocialGachaFreeTex(bool p_show)
    {
        Dbg.LogEx("UpdateSocialGachaFreeText, show: {0}", Dbg.NBLogType.GACHA, new string[] { p_show.ToString() });
        m_freeBannerOnCommonGachaBtn.enabled = p_show;
    }

    /// <summary>
    /// p_show false clears the cost label; p_show true leaves whatever text is already there.
    /// </summary>
    private void UpdateSocialCostIcon(bool p_show)
    {
        Dbg.LogEx("UpdateSocialCostIcon, show: {0}", Dbg.NBLogType.GACHA, new string[] { p_show.ToString() });
        if(!p_show)
        {
            m_socialPointsCost.text = string.Empty;
        }
    }

    /// <summary>
    /// Shows the player's social currency; when the label is not wired it only logs a warning.
    /// </summary>
    private void UpdateSocialPoints()
    {
        if (null != m_socialPoint)
        {
            PlayerData playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
            if (playerData != null)
            {
                m_socialPoint.text = playerData.m_userData.socialCurrency.ToString();
            }
        }
        else
        {
            Dbg.LogWarn("m_socialPoint is null, unable to update the social point text");
        }
    }

    /// <summary>
    /// Disables the Camera found under the previous root and enables the one under the new root;
    /// passing the same object is a no-op, and a null new root leaves no gacha camera enabled.
    /// </summary>
    private void SwitchCamera(GameObject newCamera)
    {
        if (_currentCamera == newCamera)
        {
            return;
        }
        if (_currentCamera != null)
        {
            _currentCamera.GetComponentInChildren<Camera>().enabled = false;
        }
        _currentCamera = newCamera;
        if (_currentCamera != null)
        {
            _currentCamera.GetComponentInChildren<Camera>().enabled = true;
        }
    }

    // Widgets in inspector do this
    void OnButtonClick(GameObject source)
    {
        // The back, exchange and free-diamond buttons are matched by object and return early, so
        // only gacha buttons reach the id switch and the confirm sound.
        if (source == backButton)
        {
            OnBack();
            SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_cancel", .5f);
            return;
        }
        else if (null != m_holyDiamondsExchangeButton && m_holyDiamondsExchangeButton.gameObject == source)
        {
            MainMenu mmScreen = MainMenu.Instance;
            if (null != mmScreen)
            {
                mmScreen.ShowHolyDiamondsExchangePanel();
            }

            return;
        }
        else if (null != m_freeDiamondBtn && m_freeDiamondBtn.gameObject == source)
        {
            // Opens the free diamond offer wall; no state change or sound follows.
            Metaps.LaunchOfferWall();
            return;
        }

        // Every other source is expected to carry a UIButtonMessage whose id is a Choice value.
        UIButtonMessage msg = source.GetComponent<UIButtonMessage>();

        // Gacha choices are acted on only from HOME; clicks in other states still play the confirm
        // sound below.
        if (currState == ScreenState.HOME)
        {

			switch ((Choice)msg.id)
            {
                case Choice.FRIENDSHIP:
                    PlaySingleSocial();
                    break;
                case Choice.PREMIUM:
                    EnableGachaButtons(false);
                    UIPopupController.Instance.ShowLoadingPopupNetWait();
                    // Premium first refreshes gacha events; only OnRefreshPremiumGachaSuccess
                    // moves to PREMIUM_OPTIONS, and the fail path re-enables the buttons disabled
                    // above.
                    SingletonComponent<GachaManager>.Instance.RefreshGachaEvents(OnRefreshPremiumGachaSuccess, OnRefreshPremiumGachaFail);
                    break;
                default:
                    break;
            }
        }
        SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_ok", .5f);
    }

    void PlaySingleSocial()
    {
        TutorialManager tutorialManager = TutorialManager.Instance;
        bool isTutorialMode = (null != tutorialManager && tutorialManager.enabled);

        PlayerData playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        int numSocialGacha = playerData.SocialGachaCount;

        if (!isTutorialMode && numSocialGacha > 1)
        {
            // The multi option is capped at ten draws: with 25 tickets the label offers 10, with 3
            // tickets it offers 3.
            int max = Mathf.Min(10, numSocialGacha);

            string localizeKey = "gacha_social_claim_multi_label";
            string localizedStr = localizeKey;
            // Without a localization instance, the raw key is shown as the label text.
            if (null != NBLocalization.Instance)
            {
                string localizedFormat = NBLocalization.Instance.Get(localizeKey);
                localizedStr = string.Format(localizedFormat, max);
            }

            UIPopupController.Instance.ShowMediumPopupMSG("common_prompt_gacha_social_multi_header", "common_prompt_gacha_social_multi",
                                                          localizedStr, "gacha_social_claim_single_label",
                                                          OnSocialClaimSingle, OnSocialClaimMulti, OnSocialClaimCancel);
        }
        else
        {
            // Tutorial mode, or holding one or no ticket, skips the choice popup and draws once.
            OnSocialClaimSingle();
        }
    }

    /// <summary>
    /// Disables the gacha buttons for the duration of the request; success moves to the chest and
    /// failure paths re-enable them or offer a retry.
    /// </summary>
    void OnSocialClaimSingle()
    {
        EnableGachaButtons(false);
        UIPopupController.Instance.ShowLoadingPopupNetWait();

        // Flags the draw as the tutorial draw only while the tutorial is running and its Gacha
        // step is not yet completed.
        bool isTutorialGacha = (m_tutorialManager != null) &&
                               (m_tutorialManager.enabled) &&
                               (!m_tutorialManager.IsCompleted(Tutorial.State.Gacha));

        SingletonComponent<GachaManager>.Instance.PlaySocialGacha(
							OnPlaySocialGachaSuccess, OnPlaySocialGachaFail, isTutorialGacha);
    }

    /// <summary>
    /// Unlike the single path, the loading popup is shown inside PlayMultiSocial.
    /// </summary>
    void OnSocialClaimMulti()
    {
        EnableGachaButtons(false);
        PlayMultiSocial();
    }

    /// <summary>
    /// Dismissing the choice popup leaves the buttons and state untouched.
    /// </summary>
    void OnSocialClaimCancel()
    {}

    void PlayMultiSocial()
    {
        UIPopupController.Instance.ShowLoadingPopupNetWait();

        bool isTutorialGacha = (m_tutorialManager != null) &&
                               (m_tutorialManager.enabled) &&
                               (!m_tutorialManager.IsCompleted(Tutorial.State.Gacha));

        SingletonComponent<GachaManager>.Instance.PlaySocialMultiGacha(
								OnPlayMultiSocialGachaSuccess, OnPlaySocialGachaFail, isTutorialGacha);
    }

    /// <summary>
    /// Same request as OnSocialClaimSingle but passes an extra true argument, used for the retries
    /// offered by OnPlaySocialGachaFail.
    /// </summary>
    void RetrySingleSocialGacha()
    {
        EnableGachaButtons(false);
        UIPopupController.Instance.ShowLoadingPopupNetWait();

        bool isTutorialGacha = (m_tutorialManager != null) &&
                               (m_tutorialManager.enabled) &&
                               (!m_tutorialManager.IsCompleted(Tutorial.State.Gacha));
        
        SingletonComponent<GachaManager>.Instance.PlaySocialGacha(
							OnPlaySocialGachaSuccess, OnPlaySocialGachaFail, isTutorialGacha, true);
    }

    /// <summary>
    /// Multi counterpart of RetrySingleSocialGacha, also passing the extra true argument.
    /// </summary>
    void RetryMultiSocialGacha()
    {
        UIPopupController.Instance.ShowLoadingPopupNetWait();

        bool isTutorialGacha = (m_tutorialManager != null) &&
                               (m_tutorialManager.enabled) &&
                               (!m_tutorialManager.IsCompleted(Tutorial.State.Gacha));

        SingletonComponent<GachaManager>.Instance.PlaySocialMultiGacha(
							OnPlayMultiSocialGachaSuccess, OnPlaySocialGachaFail, isTutorialGacha, true);
    }

    /// <summary>
    /// Success path for a single social draw: validates the response, updates currencies and
    /// inventory, records the achievement count, shows the chest for the first item's tier, then
    /// pushes SOCIAL_CHEST.
    /// </summary>
    void OnPlaySocialGachaSuccess(ServiceHandle serviceHandle)
    {
        if (null == serviceHandle)
        {
            UIPopupController.Instance.HideLoadingPopup();
            UIPopupController.Instance.ShowServerGenericError(null);
            return;
        }

        // Any missing singleton or the social cave aborts before inputs are disabled, leaving the
        // screen as it was apart from the hidden loading popup.
        if (null == UIPopupController.Instance
            || null == MainMenu.Instance
            || null == socialSection
            || null == GachaCave.Instance)
        {
            UIPopupController.Instance.HideLoadingPopup();
            Dbg.LogError("OnPlaySocialGachaSuccess null instance found");
            return;
        }

        // Broadcasts the chosen option to listeners before the cave is activated.
        Messenger<Choice>.Invoke("gacha_menu_selected", Choice.FRIENDSHIP);

        UIPopupController.Instance.HideLoadingPopup();
        UIPopupController.SetAllInputsEnabled(false);
        socialSection.SetActiveRecursively(true);

        // returnValue is expected to hold a Models.GachaResult.
        Models.GachaResult gachaResult = (Models.GachaResult)serviceHandle.returnValue;
        if (gachaResult == null)
        {
            Dbg.LogError("OnPlaySocialGachaSuccess result is null");
            return;
        }

        if (gachaResult.characterDetails != null)
        {
            MainMenu.Instance.SetCurrencies(gachaResult.characterDetails.currencies);
        }

        // Marks the inventory stale so newly won items are reloaded.
        MainMenu.Instance.inventory.SetDirty();

        MainMenu.Instance.EnableHeader(false, string.Empty);
        if (gachaResult.items.Count > 0)
        {
			// Let process count of social gacha for achievement
            if(m_tutorialManager != null && m_tutorialManager.IsCompleted(Tutorial.State.All))
            {
				// Counted only once every tutorial is completed, so tutorial draws do not count
				// toward the achievement.
				SaveData.MsData saveData = SingletonComponent<SaveData>.Instance.GameData;
				saveData.OpenSocialTreasureCount += 1;
				saveData.SaveAchievementData();
			}

			// The chest shown reflects the tier of the first item only.
			int tier = gachaResult.items[0].tier;
			GachaCave.Instance.ShowChest(tier, GachaScreen.Choice.FRIENDSHIP);
        }

        // Passes true even though the state is not HOME yet, so the counters stay visible with the
        // reduced ticket count.
        UpdateSocialCounter(true);

        // Pushed after the cave is set up, and the social camera is switched on last.
        PushState(ScreenState.SOCIAL_CHEST);
        SwitchCamera(socialCamera);

        SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_social_gacha_intro", .5f);
    }

    /// <summary>
    /// Multi-draw counterpart of OnPlaySocialGachaSuccess; it skips the null checks and credits 10
    /// openings toward the achievement count.
    /// </summary>
    void OnPlayMultiSocialGachaSuccess(ServiceHandle serviceHandle)
    {
        UIPopupController.Instance.HideLoadingPopup();
        UIPopupController.SetAllInputsEnabled(false);
        socialSection.SetActiveRecursively(true);

        Models.GachaResult gachaResult = (Models.GachaResult)serviceHandle.returnValue;

        if (gachaResult.characterDetails != null)
        {
            MainMenu.Instance.SetCurrencies(gachaResult.characterDetails.currencies);
        }

        MainMenu.Instance.inventory.SetDirty();

        MainMenu.Instance.EnableHeader(false, string.Empty);

        if (gachaResult.items.Count > 0)
        {
			// Let process count of social gacha for achievement
            if(m_tutorialManager != null && m_tutorialManager.IsCompleted(Tutorial.State.All))
            {
				SaveData.MsData saveData = SingletonComponent<SaveData>.Instance.GameData;
				saveData.OpenSocialTreasureCount += 10;
				saveData.SaveAchievementData();
			}

			int tier = gachaResult.items[0].tier;
			GachaCave.Instance.ShowChest(tier, GachaScreen.Choice.FRIENDSHIP);
        }

        UpdateSocialCounter(true);

        PushState(ScreenState.SOCIAL_CHEST);
        SwitchCamera(socialCamera);

        SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_social_gacha_intro", .5f);
    }

    /// <summary>
    /// Chooses the recovery for a failed social draw: timeouts and lost connections force a retry
    /// of the same kind of draw, detected by whether the handle is a PlayMultiGacha, while server
    /// errors show a message.
    /// </summary>
    void OnPlaySocialGachaFail(ServiceHandle serviceHandle)
    {
        UIPopupController.Instance.HideLoadingPopup();
        Dbg.LogWarn("GachaScreen::OnPlayGachaFail: " + ServiceCallUtils.GetErrorMessage(serviceHandle));

        // A null handle gives a generic error, and its callback re-enables the gacha buttons.
        if (serviceHandle == null)
        {
            UIPopupController.Instance.ShowServerGenericError(() => EnableGachaButtons());
            return;
        }

        if (serviceHandle.result == ConnectionResults.Timeout)
        {
            if (serviceHandle is PlayMultiGacha)
            {
                UIPopupController.Instance.ShowTimeoutForceRetry(RetryMultiSocialGacha);
            }
            else
            {
                UIPopupController.Instance.ShowTimeoutForceRetry(RetrySingleSocialGacha);
            }
        }
        else if (serviceHandle.IsNoInternet())
        {
            if (serviceHandle is PlayMultiGacha)
            {
                UIPopupController.Instance.ShowNoNetForceRetry(RetryMultiSocialGacha);
            }
            else
            {
                UIPopupController.Instance.ShowNoNetForceRetry(RetrySingleSocialGacha);
            }
        }
        else
        {
            // nReturnCode is interpreted as a ServiceResponseCodes value; not enough currency only
            // reports the problem, and any other code shows the numeric code before the localized
            // text.
            switch ((ServiceResponseCodes)serviceHandle.nReturnCode)
            {
            case ServiceResponseCodes.EXCEPTION_NOT_ENOUGH_CURRENCY:
				UIPopupController.Instance.ShowOKPopupMSG("common_prompt_social_gacha_failed_header",
														  "not_enough_social_ticket",
                                                          () => EnableGachaButtons());
                break;

            default:
                // Confirming this popup calls RetrySingleSocialGacha; declining re-enables the
                // buttons.
                UIPopupController.Instance.ShowMediumPopupMSG("common_prompt_social_gacha_failed_header",
                                                              "[Error:" + serviceHandle.nReturnCode + "] " + NBLocalization.Instance.Get("common_prompt_social_gacha_failed_content"),
                                                              RetrySingleSocialGacha, () => EnableGachaButtons());
                break;
            }
        }
    }

    /// <summary>
    /// Defaults to enabling; does nothing when Init found no GachaMenuPanel at index 0.
    /// </summary>
    void EnableGachaButtons(bool p_enable=true)
    {
        if (m_gachaMenuPanel != null)
        {
            m_gachaMenuPanel.EnableGachaBtns(p_enable);
        }
    }

    /// <summary>
    /// A null handle is treated like a lost connection and offers a retry; any other failure shows
    /// a generic error with the server return code.
    /// </summary>
    void OnRefreshSocialGachaFail(ServiceHandle serviceHandle)
    {
        UIPopupController.Instance.HideLoadingPopup();
        Dbg.LogWarn("OnRefreshSocialGachaFail: " + ServiceCallUtils.GetErrorMessage(serviceHandle));

        if (serviceHandle == null || serviceHandle.IsNoInternet())
        {
            // Network unavailable
			UIPopupController.Instance.ShowSmallPopupMSG("common_prompt_nonet_retry", OnRefreshSocialGachaFailPopupYes);
        }
        else
        {            
            UIPopupController.Instance.ShowServerGenericError(null, serviceHandle.nReturnCode);
        }
    }

    /// <summary>
    /// After a refresh succeeds, updates the social points and continues into the normal claim
    /// flow.
    /// </summary>
    void OnRefreshSocialGachaSuccess(ServiceHandle serviceHandle)
    {
        SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_social_gacha_selection", .5f);
        UpdateSocialPoints();
        PlaySingleSocial();
    }

    /// <summary>
    /// Each accept reissues the refresh, so retries continue until it succeeds or the player
    /// declines.
    /// </summary>
    void OnRefreshSocialGachaFailPopupYes()
    {
        Debug.LogError("OnRefreshSocialGachaFailPopupYes This is called!");
        UIPopupController.Instance.ShowLoadingPopupNetWait();
        SingletonComponent<GachaManager>.Instance.RefreshGachaEvents(OnRefreshSocialGachaSuccess, OnRefreshSocialGachaFail);
    }

    /// <summary>
    /// Started from OnEnable after a promotion; the 0.8 second wait lets the screen finish opening
    /// before the premium refresh starts.
    /// </summary>
    IEnumerator DelayGotoEpicGacha()
    {
        yield return new WaitForSeconds(0.8f);
        GotoEpicGacha();
    }

    /// <summary>
    /// Refreshes events without disabling buttons; the success callback then opens PREMIUM_OPTIONS
    /// as after a normal premium click.
    /// </summary>
    void GotoEpicGacha()
    {
        Dbg.Log("GotoEpicGacha");

        SingletonComponent<GachaManager>.Instance.RefreshGachaEvents(OnRefreshPremiumGachaSuccess, OnRefreshPremiumGachaFail);
    }

    /// <summary>
    /// Returns to HOME, waits for the home panel's animation clip to finish, then replays a premium
    /// click so the normal premium path runs.
    /// </summary>
    IEnumerator JumpToEpicTreasures()
    {
        // We're already in the treasure options
        if (currState == ScreenState.PREMIUM_OPTIONS)
        {
            // Ends immediately when the premium options are already shown.
            yield break;
        }

        // go back to the treasure menu first
        Home();

        // If the home panel is not a GachaMenuPanel, nothing further happens after Home().
        GachaMenuPanel panel = menuPanels[(int)ScreenState.HOME] as GachaMenuPanel;
        if (null != panel)
        {
            UIPopupController.Instance.ShowLoadingPopupNetWait();
            
            if (null != panel.animation && null != panel.animation.clip)
            {
                // The wait length is the clip length, so a panel with no clip continues on the
                // same frame.
                yield return new WaitForSeconds(panel.animation.clip.length);
            }

            // forward to epic gacha
            OnButtonClick(panel.buttons[(int)GachaScreen.Choice.PREMIUM]);
        }


    }

    /// <summary>
    /// Reissues the premium refresh with the same callbacks, so the retry popup can repeat.
    /// </summary>
    void OnRefreshPremiumGachaFailPopupYes()
    {
        UIPopupController.Instance.ShowLoadingPopupNetWait();
        SingletonComponent<GachaManager>.Instance.RefreshGachaEvents(OnRefreshPremiumGachaSuccess, OnRefreshPremiumGachaFail);
    }

    /// <summary>
    /// Records on the premium options panel whether to repeat the last draw or show the options
    /// again, then pops the chest panel at once so currState becomes PREMIUM_OPTIONS without
    /// waiting for a transition.
    /// </summary>
    void OnGachaPremiumTryAgain(bool again)
    {
        // Assumes the panel at PREMIUM_OPTIONS is a GachaPremiumOptionsPanel; its name is read on
        // the next line.
        GachaPremiumOptionsPanel premOptPanel = menuPanels[(int)ScreenState.PREMIUM_OPTIONS] as GachaPremiumOptionsPanel;
        Dbg.Log("panel = " + premOptPanel.name + ", again " + again);

        if (again)
        {
            premOptPanel.prevState = GachaPremiumOptionsPanel.ActionState.TryAgainLastGacha;
        }
        else
        {
            premOptPanel.prevState = GachaPremiumOptionsPanel.ActionState.TryAgainShowOptions;

            backButton.gameObject.SetActiveRecursively(true);
            // Any local y outside the range -102 to -100 is snapped to -101; a value inside that
            // range is left as it is.
            if (backButton.transform.localPosition.y > -100 ||
                backButton.transform.localPosition.y < -102)
            {
                Vector3 position = backButton.transform.localPosition;
                position.y = -101;
                backButton.transform.localPosition = position;
            }

            if (MainMenu.Instance)
                MainMenu.Instance.EnableHeader(true, "treasure_header");


        }
        MainMenu.Instance.ShowTopBar(true);
        // The pop runs after prevState is set, so the panel sees the chosen action as it becomes
        // current again.
        PopState(false);
    }

    /// <summary>
    /// Shows the premium cave, then moves to PREMIUM_CHEST and its camera.
    /// </summary>
    void OnPremiumGachaPlaySuccess()
    {
        premiumSection.SetActiveRecursively(true);
        PushState(ScreenState.PREMIUM_CHEST);
        SwitchCamera(premiumCamera2);
    }

    /// <summary>
    /// Moves the gift sender names stored in PlayerPrefs into m_friendNames, removes them from
    /// PlayerPrefs, and starts the popup chain.
    /// </summary>
    void CheckForGiftSenders()
    {
        m_services = SingletonComponent<Services>.Instance;
        if (m_services == null)
        {
            return;
        }

        PlayerData playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        if (playerData == null)
        {
            return;
        }

        // This check only logs; the gift names are read whatever the free premium count is.
        if (playerData.m_userData.freePremiumGacha == 0)
        {
            Dbg.Log("You don't need to Call GetGiftSenders ?? Do it anyway for now. PlayerData freeGacha : " + playerData.m_userData.freePremiumGacha);
        }

        // Resets the retry counter each time the screen initialises.
        m_retry = 0;

        m_friendNames.Clear();
        // Stored as a count key plus one indexed key per name, for example a count of 2 with keys
        // for index 0 and index 1.
        int count = PlayerPrefs.GetInt("PlayerDataManager.gifts.Count");
        for (int i = 0; i < count; ++i)
        {
            string key = "PlayerDataManager.gifts[" + i + "]";
            string fName = PlayerPrefs.GetString(key);
            // Each key is deleted as it is read so a name is only shown once.
            PlayerPrefs.DeleteKey(key);
            m_friendNames.Add(fName);
        }
        // Zeroing the count means a later read finds no entries even before Save runs.
        PlayerPrefs.SetInt("PlayerDataManager.gifts.Count", 0);

        ShowGiftPopup();
        // Saved after the first popup is requested, so the deletions reach disk in the same call.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Shows the first queued name and passes itself as the OK callback, so each dismissal shows
    /// the next name; with two names queued, two popups appear in order and the chain ends when the
    /// list is empty.
    /// </summary>
    void ShowGiftPopup()
    {
        if (m_friendNames == null || m_friendNames.Count == 0)
        {
            return;
        }
        string msg = m_friendNames[0] + "!";
        string content = SingletonComponent<NBLocalization>.Instance.Get("social_gotagift_content");
        string body = string.Format(content, msg);
        UIPopupController.Instance.ShowOKPopupMSG("social_gotagift_header", body, ShowGiftPopup);
        // Removed after the popup is built, since the message already holds the name.
        m_friendNames.RemoveAt(0);
    }

    /// <summary>
    /// Subscribes before Init so holy diamonds updates during initialisation refresh the display.
    /// </summary>
    public override void OnEnable()
    {
		Messenger<int>.AddListener("exchange_update_points", OnHolyDiamondsUpdated);

        Init();
        // The promotion flag is cleared first so the jump to the premium options happens only once
        // per promotion.
        if (GachaManager.Instance != null && GachaManager.Instance.IsFromPromotion)
        {
            GachaManager.Instance.IsFromPromotion = false;
            UIPopupController.Instance.ShowLoadingPopupNetWait();
            NBUIMenuScreen screen = MainMenu.Instance.currScreen;
            // The delayed jump starts only when MainMenu reports this screen as current, although
            // the loading popup above is shown either way.
            if (screen is GachaScreen)
            {
                StartCoroutine(DelayGotoEpicGacha());
            }
        }

        // Runs again at the end because Init's state changes may have happened before the tutorial
        // or player data were ready.
        RefreshHDDisplay();
    }

    /// <summary>
    /// Unsubscribes from the same message OnEnable subscribes to, so handlers do not pile up across
    /// enable cycles.
    /// </summary>
    public override void OnDisable()
    {
		Messenger<int>.RemoveListener("exchange_update_points", OnHolyDiamondsUpdated);

        Reset();
        // Clears the base-class transition tracking and restores input in case the screen was
        // disabled mid-transition.
        _currentPanelInTransition = null;
        inputEnabled = true;
    }

	/// <summary>
	/// The point value is ignored; the label re-reads the total from player data.
	/// </summary>
	private void OnHolyDiamondsUpdated(int p_points)
	{
        RefreshHDDisplay();
	}

    /// <summary>
    /// Opens the premium options: inputs stay disabled until the panel transition re-enables them,
    /// and the broadcast tells listeners PREMIUM was chosen.
    /// </summary>
    public void OnRefreshPremiumGachaSuccess(ServiceHandle serviceHandle)
    {
        UIPopupController.Instance.HideLoadingPopup();
        UIPopupController.SetAllInputsEnabled(false);
        PushState(ScreenState.PREMIUM_OPTIONS);
        SwitchCamera(premiumCamera1);

        SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_premium_gacha_selection", .5f);
        Messenger<Choice>.Invoke("gacha_menu_selected", Choice.PREMIUM);
    }

    /// <summary>
    /// Re-enables the buttons before any popup, then offers a retry on lost connection or a null
    /// handle, or a generic error with the return code otherwise.
    /// </summary>
    public void OnRefreshPremiumGachaFail(ServiceHandle serviceHandle)
    {
        UIPopupController.Instance.HideLoadingPopup();
        EnableGachaButtons(true);
        Dbg.LogWarn("OnRefreshSocialGachaFail: " + ServiceCallUtils.GetErrorMessage(serviceHandle));

        if (serviceHandle == null || serviceHandle.IsNoInternet())
        {
            // Network unavailable
			UIPopupController.Instance.ShowSmallPopupMSG("common_prompt_nonet_retry", OnRefreshPremiumGachaFailPopupYes);
        }
        else
        {
            // Network available, but something went wrong    
            UIPopupController.Instance.ShowServerGenericError(null, serviceHandle.nReturnCode);
        }
    }

	/// <summary>
	/// Static so it can run without a screen instance; it shows the reward popup whenever
	/// GachaManager holds a positive last reward and the tutorial manager is not enabled.
	/// </summary>
	public static void CheckForHolyDiamondsRewards()
	{		
		// do not check for pending rewards during tutorial
		TutorialManager tutorialManager = TutorialManager.Instance;
		if (null != tutorialManager && tutorialManager.enabled)
		{
			return;
		}

		GachaManager gManager = GachaManager.Instance;

		// get the last rewards granted
		UIPopupController uiPopupCtrlr = UIPopupController.Instance;

		PlayerDataManager pdManager = PlayerDataManager.Instance;
		PlayerData pData = (null == pdManager ? null : pdManager.GetPlayerData());

		if (null != gManager && null != uiPopupCtrlr && null != pData)
		{
			int lastReward = gManager.lastHolyDiamondsRewards;
			// Zero or negative rewards show nothing.
			if (lastReward > 0)
			{
				int totalHD = pData.details.currencies.holyDiamonds;
				// The popup receives both the amount granted and the player's current total.
				uiPopupCtrlr.ShowHolyDiamondsPopup(HolyDiamondsPopup.Type.REWARD, lastReward, totalHD);
			}
		}
	}
}
