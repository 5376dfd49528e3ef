using UnityEngine;
using System;

/// <summary>
/// Battle screen User Interface class
/// </summary>
public class BattleScreenUI : SingletonComponent<BattleScreenUI>
{
	public enum Button
	{
		None = -1,
		DodgeLeft,
		DodgeRight,
		Block,
		AssistLeft,
		AssistRight,
		Pause,
	}
	
	public enum Popup
	{
		None = -1,
		Retry,
		Pause,
		Exit,
		Continue,
		PreNextBattle,
		Error,
	}

	public enum TextEffect
	{
		None = -1,
		Hit,
		Critical,
		Combo,
		ComboBonus,
		Dodge,
		Stun,
		Heal,
		Super,
		LifeSteal,
		MassiveDamage,
		PetSkill,
		PerfectDodge,
		PerfectBlock,
		BlockFailed,
		DodgeFailed,
		DamageBuff,
		CriticalBuff,
		Max,
	}
	
	public enum PostBattleText
	{
		None = -1,
		Perfect,
		Max,
	}
	
	public delegate void Callback();
	
	public enum Cooldown
	{
		None = -1,
		Dodge,
		Max,
	}
	
	const int m_retryMaxCount = 5;
	
	private Player m_player;
	private Monster m_enemy;
	private GameObject m_pressingBtn;
	private Button m_pressingBtnEnum = Button.None;
	private Button m_lastPressedBtnEnum = Button.None;
	
	public UIImageButton []  m_dodgeButtons = new UIImageButton[2];
	private bool m_dodgeEnable = true;
	private bool m_blockEnable = true;
	
	[SerializeField]
	private EncounterEnemyUi m_EncounterEnemyUi = null;

	// Buttons.
	public UIImageButton m_pauseButton;
	
	// FX.
	public UISpriteAnimation m_fxFeedback;
	public ParticleSystem m_focusRing;
	public UISprite m_screenFlashFx;
	private float m_flashDuration;
	private float m_lerp;
	private float m_lerpStep;
	private float m_lerpTime;
	private Color m_flashSrc = Color.white;
	private Color m_flashDst = Color.white;
	
	// Bars.
	public UIImageButton m_blockButton;
	public FriendAssistButton m_assistButton;
	public SuperButton m_superButton;
	public NameLabel m_friendName;
	public MomentumBar m_playerStaminaBar;
	
	// Battle Text FX.
	public float m_textDisplayTime;
	public float m_postBattleTextDisplayTime;
	public float m_textPopupTime = 0.15f;
	public float m_textFadeTime = 0.25f;
	public float m_friendAssistTextDisplayTime = 1.5f;
	public float m_normalDamageScale = 0.5f;
	public float m_heavyDamageScale = 0.8f;
	public float m_alertDelay = 0.3f;
	public float m_alertTextAlpha = 0.7f;
	private float m_alertDelayCounter;
	public BattleTextEffect m_textEffect;
	public BattleTextEffect [] m_comboTexts;
	//Transform to play the 'hit' annimation.
	public Transform m_comboTextRoot;
	public BattleTextEffect m_attackResultText;
	public BattleTextEffect m_atkOrDefAlert;
	private bool m_enableAlert = true;
	private BattleTextEffect m_showingPostBattleText;
	public BattleTextEffect [] m_postBattleTexts = new BattleTextEffect[(int) PostBattleText.Max];
	private TextEffect m_showingText = TextEffect.None;

	public Color [] m_comboTextColors;
	public float [] m_comboTextScales;

	// Battle UI Panels.
	public GameObject m_battleUiRoot;
	public GameObject m_battleUiButtonRoot;

	// Dodobo Hud.
	public GameObject m_dodoboHudRoot;
		
	// Monster Damage display.
	public GameObject m_enemyDamagePanel;
	public GameObject m_dodoboDamagePanel;
	
	// Popup.
	private Popup m_popupType = Popup.None;
	
	// Common variables.
	private Camera battleHudCamera;

	private PowerMove.MoveEnum m_powerMove = PowerMove.MoveEnum.None;

	float tempTimeScale;
	
	// Hold reference to the cinematic bars via FaderGui.
	private CinematicBar m_cinematicBar;

	// Player data manager and player data reference
	private PlayerDataManager m_playerDataManager = null;
	private PlayerData m_playerData = null;
	private Services m_services = null;
	private UInt32 m_retryRequestID = 0;
	
	public static bool disableInputsAfterFB = false;

	// property
	public Button PressingButton { get { return m_pressingBtnEnum; } }
	public NameLabel FriendLabel { get { return m_friendName; } }
	public bool EnableAlertText 
	{ 
		get { return m_enableAlert; }
		set 
		{ 
			m_enableAlert = value; 
			if (!m_enableAlert)
			{
				if (m_atkOrDefAlert.enabled)
				{
					m_atkOrDefAlert.Stop();
				}
			}
		}
	}
	
	/// <summary>
	/// Enable or disable pause button
	/// </summary>
	/// <param name="p_enable">Enable or disable</param>
	public void EnablePauseButton(bool p_enable)
	{
		if (null != m_pauseButton && null != m_pauseButton.collider)
		{
			m_pauseButton.collider.enabled = p_enable;
		}
	}

	#region Code executions
	
	private void Awake()
	{
		battleHudCamera = base.gameObject.transform.FindChild("Battle HUD Camera").GetComponent<Camera>();
		m_playerDataManager = SingletonComponent<PlayerDataManager>.Instance;
		
		if (m_playerDataManager != null)
		{
			m_playerData = m_playerDataManager.GetPlayerData();
		}
		
		m_services = SingletonComponent<Services>.Instance;
		// Alerts and the whole component stay off until "battle_ready" runs Initialize, which sets
		// enabled back to true.
		EnableAlertText = false;
		enabled = false;
		
		Messenger.AddListener("battle_ready", Initialize);
		Messenger.AddListener("battle_start", OnBattleStart);
		Messenger.AddListener("battle_end", OnBattleEnd);
		Messenger<Player.DodgeDirection>.AddListener("perfect_dodge_start", OnPerfectDodgeStart);
		Messenger<PlayerAttack>.AddListener("player_begin_atk", OnPlayerBeginAttack);
		Messenger<MonsterCollisionData>.AddListener("player_get_hit", OnPlayerGetHit);
		Messenger.AddListener("perfect_dodge_end", OnPerfectDodgeEnd);
		Messenger.AddListener("perfect_block", OnPerfectBlock);
		Messenger.AddListener("block_failed", OnBlockFailed);	
		Messenger<bool>.AddListener("enable_dodge", OnDodgeEnable);	
		Messenger<bool>.AddListener("enable_block", OnBlockEnable);		
		Messenger<CutsceneController.CutsceneType>.AddListener(CutsceneMessage.CUTSCENE_START, OnCutsceneStart);
		Messenger<CutsceneController.CutsceneType>.AddListener(CutsceneMessage.CUTSCENE_END, OnCutsceneEnd);
		Messenger.AddListener("monster_stun", OnMonsterStun);
		Messenger<DamageData>.AddListener("monster_receive_dmg", OnMonsterReceiveDamage);
		Messenger<PowerMove.MoveEnum>.AddListener("power_move", OnPowerMove);
		Messenger<SkillEnum.AssistSkill>.AddListener("friend_assist", OnTriggerFriendAssist);
	}

	void OnDestroy()
	{
		Messenger.RemoveListener("battle_ready", Initialize);
		Messenger.RemoveListener("battle_start", OnBattleStart);
		Messenger.RemoveListener("battle_end", OnBattleEnd);
		Messenger<Player.DodgeDirection>.RemoveListener("perfect_dodge_start", OnPerfectDodgeStart);
		Messenger<PlayerAttack>.RemoveListener("player_begin_atk", OnPlayerBeginAttack);
		Messenger<MonsterCollisionData>.RemoveListener("player_get_hit", OnPlayerGetHit);
		Messenger.RemoveListener("perfect_dodge_end", OnPerfectDodgeEnd);
		Messenger.RemoveListener("perfect_block", OnPerfectBlock);
		Messenger.RemoveListener("block_failed", OnBlockFailed);
		Messenger<bool>.RemoveListener("enable_dodge", OnDodgeEnable);	
		Messenger<bool>.RemoveListener("enable_block", OnBlockEnable);		
		Messenger<CutsceneController.CutsceneType>.RemoveListener(CutsceneMessage.CUTSCENE_START, OnCutsceneStart);
		Messenger<CutsceneController.CutsceneType>.RemoveListener(CutsceneMessage.CUTSCENE_END, OnCutsceneEnd);
		Messenger.RemoveListener("monster_stun", OnMonsterStun);
		Messenger<DamageData>.RemoveListener("monster_receive_dmg", OnMonsterReceiveDamage);
		Messenger<PowerMove.MoveEnum>.RemoveListener("power_move", OnPowerMove);
		Messenger<SkillEnum.AssistSkill>.RemoveListener("friend_assist", OnTriggerFriendAssist);
	}
	
	/// <summary>
	/// Initialize the battle screen UI.
	/// </summary>
	public void Initialize()
	{
		if (m_player == null)
		{
			RetrievePlayerData();
		}
		
		if (m_enemy == null)
		{
			RetrieveEnemyData();
		}
		
		if (m_fxFeedback == null)
		{
			Dbg.LogError("Feedback effect has not been specified", Dbg.NBLogType.COMMON_ERROR);
			m_popupType = Popup.Error;
			return;
		}
		
		m_fxFeedback.gameObject.SetActiveRecursively(false);
		
		if (m_screenFlashFx != null)
		{
			m_screenFlashFx.gameObject.SetActiveRecursively(false);
		}
		
		if (m_textEffect != null)
		{
			m_textEffect.Stop();
		}
		
		foreach (BattleTextEffect p_text in m_postBattleTexts)
		{
			p_text.Stop();
		}
		
		foreach (BattleTextEffect p_text in m_comboTexts)
		{
			p_text.Stop();
		}
		
		if (m_attackResultText != null)
		{
			m_attackResultText.Stop();
		}
		
		if (m_playerStaminaBar != null)
		{
			m_playerStaminaBar.SliderValue = 1.0f;
		}
		
		m_pressingBtn = null;
		m_pressingBtnEnum = Button.None;
		
		if (UIPopupController.Instance != null)
		{
			UIPopupController.Instance.HidePopup();
		}
		
		ShowFocusRing(false);
		
		Transform t_cinematicBar = base.gameObject.transform.FindInHierarchy("CinematicBar");
		if(t_cinematicBar != null)
		{
			m_cinematicBar = t_cinematicBar.GetComponent<CinematicBar>();
		}
		
		if (m_atkOrDefAlert != null)
		{
			m_atkOrDefAlert.Stop();
		}
		
		m_alertDelayCounter = 0.0f;
		m_popupType = Popup.None;
		enabled = true;
	}
	
	/// <summary>
	/// Retrieve the player character data.
	/// </summary>
	private void RetrievePlayerData()
	{
		StageManager p_stageMgr = SingletonComponent<StageManager>.Instance;
		
		if (p_stageMgr == null)
		{
			Dbg.LogError("Cannot find StageManager instance", Dbg.NBLogType.COMMON_ERROR);
			m_popupType = Popup.Error;
			return;
		}
		
		GameObject p_player = p_stageMgr.PlayerObject;
		
		if (p_player == null)
		{
			Dbg.LogError("Cannot find player game-object", Dbg.NBLogType.COMMON_ERROR);
			m_popupType = Popup.Error;
			return;
		}
		
		m_player = p_player.GetComponent<Player>();
	}
	
	/// <summary>
	/// Retrieve the enemy character data.
	/// </summary>
	private void RetrieveEnemyData()
	{
		StageManager p_stageMgr = SingletonComponent<StageManager>.Instance;
		
		if (p_stageMgr == null)
		{
			Dbg.LogError("Cannot find StageManager instance", Dbg.NBLogType.COMMON_ERROR);
			m_popupType = Popup.Error;
			return;
		}
		
		GameObject p_enemy = SingletonComponent<StageManager>.Instance.EnemyObject;
		
		if (p_enemy == null)
		{
			Dbg.LogError("Cannot find enemy game-object", Dbg.NBLogType.COMMON_ERROR);
			m_popupType = Popup.Error;
			return;
		}
		
		m_enemy = p_enemy.GetComponent<Monster>();
		
		if (p_enemy.GetComponent<Dodobo>() != null)
		{
			m_dodoboHudRoot.SetActiveRecursively(false);
		}
		else
		{
			m_dodoboHudRoot.SetActiveRecursively(false);
		}
				
		MonsterDamageDisplay monsterDmgDisplay = m_enemy.GetComponent<MonsterDamageDisplay>();
		
		// Dbg.Assert appears to return true on failure here, since ReStart runs only when the
		// component was found.
		if( !Dbg.Assert(monsterDmgDisplay != null, "BattleScreenUI.Initialize(), MonsterDamageDisplay is null") )
			monsterDmgDisplay.ReStart();
	}
	
	/// <summary>
	/// Is the dodge button enabled.
	/// </summary>
	/// <returns><c>true</c> if dodge is enabled, <c>false</c> otherwise</returns>
	public bool IsDodgeEnable()
	{
		if(m_dodgeButtons != null && m_dodgeButtons[0] != null)
		{
			return m_dodgeButtons[0].gameObject.active;
		}
		else
		{
			return false;
		}
	}
	
	/// <summary>
	/// Is this a pressed button.
	/// </summary>
	/// <returns><c>true</c>If pressed, <c>false</c> otherwise</returns>
	public bool IsPressing() 
	{
		return m_pressingBtnEnum != Button.None;
	}

	/// <summary>
	/// Display the battle UI.
	/// </summary>
	public void ShowBattleUi(bool p_show)
	{
		if (m_battleUiRoot != null)
		{
			Dbg.Log("ShowBattleUi: " + p_show, Dbg.NBLogType.COMMON_LOG);
			m_battleUiRoot.SetActiveRecursively(p_show);
			
			// A button disabled by an enable_block or enable_dodge event stays hidden even when
			// the whole UI is shown.
			if (!m_blockEnable)
			{
				ShowBlockButton(false);
			}
			else
			{
				ShowBlockButton(p_show);
			}

			if (!m_dodgeEnable)
			{
				ShowDodgeButton(false);
			}
			else
			{
				ShowDodgeButton(p_show);
			}
			
			if (m_fxFeedback != null)
			{
				m_fxFeedback.gameObject.SetActiveRecursively(false);
			}
			
			if (m_focusRing != null)
			{
				m_focusRing.Stop();
				m_focusRing.gameObject.SetActiveRecursively(false);
			}
			
			if (m_screenFlashFx != null)
			{
				m_screenFlashFx.gameObject.SetActiveRecursively(false);
			}
			
			if (m_EncounterEnemyUi != null)
			{
				ShowEnterEnemyUi(false);
			}
			
			if (m_atkOrDefAlert != null)
			{
				m_atkOrDefAlert.Stop();
			}
			
			if (m_textEffect != null)
			{
				m_textEffect.Stop();
			}
		}
	}
	
	/// <summary>
	/// Display only the battle UIs.
	/// </summary>
	/// <param name="p_show">To show or hide the UI</param>
	public void ShowBattleUiButtons(bool p_show)
	{
		Dbg.Log("ShowBattleUiButtons: " + p_show, Dbg.NBLogType.COMMON_LOG);
		
		if (!p_show)
		{
			UnpressedButton();
		}
		
		ShowDodgeButton(p_show);
		ShowBlockButton(p_show);
	}
	
	/// <summary>
	/// Display the dodge button.
	/// </summary>
	/// <param name="p_show">True to display the button</param>
	public void ShowDodgeButton(bool p_show)
	{
		// Hiding always works, but showing is refused while the control is disabled by event.
		if (!m_dodgeEnable && p_show)
		{
			return;
		}
		
		Dbg.Log("ShowDodgeButton: " + p_show, Dbg.NBLogType.COMMON_LOG);
		
		foreach(UIImageButton button in m_dodgeButtons)
		{
			if(button != null)
			{
				button.gameObject.SetActiveRecursively(p_show);
			}
		}
	}

	/// <summary>
	/// Display the block button.
	/// </summary>
	/// <param name="p_show">True to display</param>
	public void ShowBlockButton(bool p_show)
	{
		if (!m_blockEnable && p_show)
		{
			return;
		}
		
		if (m_blockButton != null)
		{
			m_blockButton.gameObject.SetActiveRecursively(p_show);
		}
	}
	
	/// <summary>
	/// Force release the pressed button and reset the state.
	/// </summary>
	public void UnpressedButton()
	{
		if (m_pressingBtn != null)
		{
			// Force releasing button (reset its state).
			if (m_pressingBtn.active)
			{
				m_pressingBtn.SendMessage("ResetButtonScale", SendMessageOptions.DontRequireReceiver);
			}
			
			m_pressingBtn = null;
			m_pressingBtnEnum = Button.None;
		}
	}

	/// <summary>
	/// Called when left dodge button pressed
	/// </summary>
	/// <param name="p_sender">The left dodge button</param>
	private void OnDodgeLeftBtnPressed(GameObject p_sender)
	{
		if (!enabled)
		{
			return;
		}
		
		if (m_popupType == Popup.None)
		{
			if(m_dodgeButtons[0].m_locked)
			{
				return;
			}
			OnBtnPressed(p_sender, Button.DodgeLeft, false);
		}
	}
	
	/// <summary>
	/// Called when right dodge button pressed
	/// </summary>
	/// <param name="p_sender">The right dodge button</param>
	private void OnDodgeRightBtnPressed(GameObject p_sender)
	{
		if (!enabled)
		{
			return;
		}
		
		if (m_popupType == Popup.None)
		{
			if(m_dodgeButtons[1].m_locked)
			{
				return;
			}
			OnBtnPressed(p_sender, Button.DodgeRight, false);
		}
	}

	/// <summary>
	/// Called when block button pressed
	/// </summary>
	/// <param name="p_sender">The front block button</param>
	private void OnBlockBtnPressed(GameObject p_sender)
	{
		if (!enabled)
		{
			return;
		}
		
		if (m_popupType == Popup.None)
		{
			if(m_blockButton.m_locked)
			{
				return;
			}
			OnBtnPressed(p_sender, Button.Block, true);
		}
	}
	
	/// <summary>
	/// Called when the right friend assist button pressed
	/// </summary>
	/// <param name="p_sender">The right friend assist button</param>
	private void OnAssistRightBtnPressed(GameObject p_sender)
	{
		// Only trigger friend assist if the friend assist script is enabled and the GameObject is activated
		if (!enabled || m_assistButton == null || !m_assistButton.gameObject.active || !m_assistButton.enabled)
		{
			return;
		}
		
		SkillSystem p_skillSys = SingletonComponent<SkillSystem>.Instance;
		
		if (m_popupType == Popup.None && p_skillSys != null)
		{
			p_skillSys.TriggerFriendAssistSkill();
		}
	}
	
	/// <summary>
	/// Called when the pause button was pressed
	/// </summary>
	/// <param name="p_sender">The pause button</param>
	private void OnPausetBtnPressed(GameObject p_sender)
	{
		if (!enabled)
		{
			return;
		}
		
		if (m_popupType == Popup.None)
		{
			OnBtnPressed(p_sender, Button.Pause, true);
			SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_event_notification_new", 0.5f);
		}
	}
	
	/// <summary>
	/// Calls when a button is pressed.
	/// </summary>
	/// <param name="p_button">The pressed button</param>
	/// <param name="p_buttonEnum">Enum type of pressed button</param>
	/// <param name="p_oneClick">If false, button will be released when the button is released; if true, button will be released after its finish click animation</param>
	private void OnBtnPressed(GameObject p_button, Button p_buttonEnum, bool p_oneClick)
	{
		// Presses are ignored while the HUD camera is off or a FaderGui fade is running, so no
		// button can latch during transitions.
		if (!enabled || !battleHudCamera.enabled || null != SingletonComponent<FaderGui>.Instance && SingletonComponent<FaderGui>.Instance.enabled)
		{
			return;
		}
		
		if (m_popupType == Popup.None)
		{	
			m_pressingBtn = p_button;
			m_pressingBtnEnum = p_buttonEnum;
			m_lastPressedBtnEnum = p_buttonEnum;
			
			// One-click buttons release when their click animation finishes; hold buttons release
			// only through OnBtnReleased or the touch check in LateUpdate.
			if (p_oneClick)
			{
				p_button.GetComponent<ButtonScale>().OnClicked(OnBtnFinishAnimateClicked);
			}
			else
			{
				p_button.GetComponent<ButtonScale>().OnPressed();
			}
		}
	}
	
	/// <summary>
	/// Calls when a button is released. It is paired with OnBtnPressed function.
	/// </summary>
	private void OnBtnReleased()
	{
		if (!enabled)
		{
			return;
		}
		
		UnpressedButton();
	}
	
	private void OnBtnFinishAnimateClicked(GameObject p_button)
	{
		// m_player must already be set by Initialize; a click that finishes before then throws
		// here.
		if (!enabled || m_player.IsDead())
		{
			return;
		}
		
		if (p_button == m_pauseButton.gameObject)//pause battle
		{
			bool canPause = true;
			if (SingletonComponent<DungeonManager>.Instance != null)
			{
				// Pausing is refused while the dungeon-end request is being sent.
				canPause = !SingletonComponent<DungeonManager>.Instance.IsSendingDungeonEnd;

			}
			if(canPause==true)
			{
				Pause(true);
			}
		}
		
		// Block is treated as held, so it keeps its pressed state after the animation; every other
		// button is released here.
		if (m_pressingBtnEnum != Button.Block)//block is hold on, not released
		{
			UnpressedButton();
		}
	}
	
	/// <summary>
	/// Generate a retry request ID, and save in this class.
	/// </summary>
	public uint GenerateNewRetryRequestID()
	{
		// Random.value can be 1.0, so the product can reach UInt32.MaxValue; the cast keeps it
		// within uint. The ID goes to the server as a decimal string.
		m_retryRequestID = (uint)(UnityEngine.Random.value * UInt32.MaxValue);
		return m_retryRequestID;
	}

	/// <summary>
	/// Tutorial retries restart the battle locally with no server call; every other retry first
	/// gets a fresh request ID.
	/// </summary>
	private void Retry()
	{
		if(SingletonComponent<TutorialManager>.Instance.enabled == true)
		{
			RetryBattle();
		}
		else
		{
			GenerateNewRetryRequestID();
			RetryMonetization();
		}
	}

	private void RetryMonetization()
	{
		if (m_services == null
			|| m_playerData == null
			|| SingletonComponent<BattleManager>.Instance == null
			|| SingletonComponent<DungeonManager>.Instance == null)
		{
			return;
		}
		
		string p_dungeonKey = SingletonComponent<DungeonManager>.Instance.DungeonKey;
		
		// The counter is converted to a zero-based index of the battle being retried and clamped
		// so it is never negative. Example: a counter of 3 sends index 2, and a counter of 0 sends
		// 0.
		int p_battleIndex = SingletonComponent<DungeonManager>.Instance.GetCurrentBattleCounter() - 1;
		if (p_battleIndex < 0)
		{
			p_battleIndex = 0;
		}
		
		UIPopupController.Instance.ShowLoadingPopupNetWait();
		
		// The fifth argument is 0 for this paid retry path and 1 for the friend-invite path in
		// SNSRetry; each path has its own success and failure callbacks.
		m_services.RetryBattle(m_services.ValladorId, m_services.DeviceId, p_dungeonKey, 
		                       p_battleIndex, 0, m_retryRequestID.ToString(),
		                       OnRetrySucceeded, OnRetryFailed);

	}

	public void OnSNSRetryFailed(Services.ServiceHandle _handle, string _error)
	{
		Dbg.LogError("[BattleScreenUI::OnSNSRetryFailed] "+ServiceCalls.ServiceCallUtils.GetErrorMessage(_handle), Dbg.NBLogType.COMMON_ERROR);
		UIPopupController.Instance.HideLoadingPopup();
		if (_handle == null)
		{
			UIPopupController.Instance.ShowServerGenericError(this.SNSRetry);
			return;
		}
		
		
		if(_handle.returnJson != null)
		{
			JSONObject dataObj = _handle.returnJson.GetField("data");
			if(dataObj != null)
			{
				// A positive next_warcry from the error payload is stored into the user data even
				// though the retry failed.
				int nextWarcry =  ServiceCalls.ServiceCallUtils.GetField<int>(dataObj, "next_warcry");
				
				if(nextWarcry > 0 && m_playerDataManager != null && m_playerDataManager.GetPlayerData() != null && m_playerDataManager.GetPlayerData().m_userData != null)		
				{
					m_playerDataManager.GetPlayerData().m_userData.timeNextWarcry = nextWarcry;
				}
			}
		}


		//depending on error type show appropriate popups
		if(_handle.IsNoInternet())
		{
			UIPopupController.Instance.ShowNoNetRetry(this.SNSRetry, this.OnGoBackToReviveMain);
		}
		else //any other return code
		{
			switch (_handle.nReturnCode)
			{
			// Code 915 currently gets the same generic popup as every other code.
			case 915:
			default:
				UIPopupController.Instance.ShowMediumPopupMSG("common_error","server_generic_error",this.SNSRetry,this.OnGoBackToReviveMain,this.OnGoBackToReviveMain);
				break;
			}

		}
	}

	public void OnSNSRetrySuccess(Services.ServiceHandle _handle)
	{
		this.OnRetrySucceeded(_handle);
	}

	public void SNSRetry()
	{
		if (m_services == null
			|| m_playerData == null
			|| SingletonComponent<BattleManager>.Instance == null
			|| SingletonComponent<DungeonManager>.Instance == null)
		{
			return;
		}
		
		string p_dungeonKey = SingletonComponent<DungeonManager>.Instance.DungeonKey;
		
		int p_battleIndex = SingletonComponent<DungeonManager>.Instance.GetCurrentBattleCounter() - 1;
		if (p_battleIndex < 0)
		{
			p_battleIndex = 0;
		}
		
		UIPopupController.Instance.ShowLoadingPopupNetWait();
		
		// Reuses m_retryRequestID without creating a new one, so a repeat after a failure sends
		// the same ID as the first attempt.
		m_services.RetryBattle(m_services.ValladorId, m_services.DeviceId, p_dungeonKey, 
		                       p_battleIndex, 1, m_retryRequestID.ToString(),
		                       OnSNSRetrySuccess, OnSNSRetryFailed);

	}
	
	/// <summary>
	/// Called when retry succeeded
	/// </summary>
	/// <param name="_handle">Connection service result</param>
	public void OnRetrySucceeded(Services.ServiceHandle _handle)
	{
		UIPopupController.Instance.HidePopup();

		if (m_playerData == null || m_playerData.m_userData == null)
		{
			Dbg.LogWarn("player data is null, try to get it from PlayerDataManager", Dbg.NBLogType.COMMON_WARNING);
			
			if (SingletonComponent<PlayerDataManager>.Instance != null)
			{
				m_playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
			}
		}
		
		if (m_playerData != null && m_playerData.m_userData != null)
		{
			string log = m_playerData.m_userData.ToString() + "\n";
			
			// The result is cast directly to CharacterAccountDetails and replaces the player data
			// before "retry_battle" is raised, so listeners see the updated currencies.
			Models.CharacterAccountDetails returnData = (Models.CharacterAccountDetails)_handle.returnValue;
			m_playerDataManager.SetPlayerData(returnData);
			
			Messenger.Invoke("retry_battle");
			
			log += "After : \n";
			// This logs m_playerData again after SetPlayerData, so the "after" line is correct
			// only if the manager updates that same object.
			log += m_playerData.m_userData.ToString() ;
			Dbg.Log("BATTLE_SCREEN_UI : --> Currencies Updated <--\n before : \n" + log, Dbg.NBLogType.COMMON_LOG);
		}
		else
		{	
			Dbg.LogWarn("player data is null", Dbg.NBLogType.COMMON_WARNING);
		}
	}

	private void RetryBattle()
	{
		Messenger.Invoke("retry_battle");
	}

	private void RetryPurchaseDiamond()
	{
		SingletonComponent<StoreManager>.Instance.ShowDiamondsShop(new PopupCallback(RetryBattle), new PopupCallback(OnGoBackToReviveMain), "death_retry_btn_need_diamond");
	}

	public void OnRetryFailed(Services.ServiceHandle _handle, string _error)
	{
		if (_handle != null)
		{
			if (_handle.result == Services.ConnectionResults.Timeout)
			{
				UIPopupController.Instance.HideLoadingPopup();
				UIPopupController.Instance.ShowTimeoutForceRetry(RetryMonetization);
			} 
			else 
			{
				if (_handle.IsNoInternet())
				{
					UIPopupController.Instance.HideLoadingPopup();
					UIPopupController.Instance.ShowNoNetForceRetry(RetryMonetization);
					
				} 
				else if (_handle.nReturnCode == 700)
				{
					UIPopupController.Instance.HideLoadingPopup();
					SingletonComponent<StoreManager>.Instance.ShowDiamondsShop(new PopupCallback(Retry), new PopupCallback(OnGoBackToReviveMain), "death_retry_btn_need_diamond");
				}
				else
				{
					UIPopupController.Instance.HideLoadingPopup();
					UIPopupController.Instance.ShowMediumPopupMSG("common_error", ServiceCalls.ServiceCallUtils.FormatMessage("common_prompt_nonet_retry", _handle), RetryMonetization, AbortBattle, null);
				}
			}
		}
	}
	
	//reset retry counter on battle scene
	public void ResetRetryCounter()
	{
		
	}
	
	/// <summary>
	/// Override OnYes in UIPopupController
	/// </summary>
	private void OnYesBtnPressed()
	{
		// Each handler works out the next popup state and writes it at the end. Every branch that
		// opens no new popup leaves the state as None, which enables the battle buttons again.
		Popup p_popupType = Popup.None;
		
		switch (m_popupType)
		{
		case Popup.Retry:
			Retry();
			break;
		case Popup.Exit:
			// Continuing from the give-up prompt goes back to the pause popup and does not resume
			// the battle.
			p_popupType = Popup.Pause;
			ShowPopup(p_popupType);
			break;
		case Popup.Pause:
			Pause(false);
			break;
		case Popup.Continue:
			SingletonComponent<BattleManager>.Instance.StartBattle();
			break;
		case Popup.Error:
			AbortBattle();
			break;
		default:
			Dbg.LogError("Invalid popup type: " + m_popupType, Dbg.NBLogType.COMMON_ERROR);
			break;
		}
		
		// This overwrites the m_popupType that ShowPopup set, with the same value for Exit and
		// Pause. For Retry it also resets to None any popup that Retry's failure handlers opened.
		m_popupType = p_popupType;
	}
	
	/// <summary>
	/// Override OnNo in UIPopupController
	/// </summary>
	private void OnNoBtnPressed()
	{
		if (!enabled)
		{
			return;
		}
		
		Popup p_popupType = Popup.None;
		
		switch (m_popupType)
		{
		case Popup.Exit:
			AbortBattle();
			break;
			
		case Popup.Retry:
			// When a give-up tip is shown, AbortBattle is passed as the subtitle's callback, so
			// the abort is deferred until the tip finishes.
			bool p_isOchaProgress = ShowOchaTipsBeforeGiveUp();
			if (!p_isOchaProgress)
				AbortBattle();
			break;
		case Popup.Pause:
		{
			p_popupType = Popup.Exit;
			ShowPopup(p_popupType);
			break;
		}
		default:
			Dbg.LogError("Invalid popup type: " + m_popupType, Dbg.NBLogType.COMMON_ERROR);
			break;
		}
		
		m_popupType = p_popupType;
	}
	
	/// <summary>
	/// Show tips in battle scene, default is tutorial tips.
	/// </summary>
	/// <returns>
	/// True is tips popup, otherwise false.
	/// If there is no tips on showing in this battle scene, it would be false.
	/// </returns>
	private bool ShowOchaTipsBeforeGiveUp()
	{
		if(!SingletonComponent<TutorialManager>.Instance)
			return false;
		
		TutorialDataRow row = SingletonComponent<TutorialManager>.Instance.GetRandomRowFromParameterData(Tutorial.State.PlayerGiveup);
		if(row == null)
			return false;
		
		
		string subtitleStr = (row.SubtitleKey);
		string subtitle = subtitleStr;
		if(SingletonComponent<NBLocalization>.Instance)
		{
			subtitle = SingletonComponent<NBLocalization>.Instance.Get(subtitleStr);
		}
		
		SingletonComponent<TutorialManager>.Instance.ShowSubtitle(subtitle, true, row.MascotAnim, row.MascotFacial, row.Sound, AbortBattle, true, false, true);
		return true;
	}

	private void OnGoToSNSRevive()
	{
		// Clears the popup state while the social retry popup is shown; declining returns to the
		// retry popup through OnGoBackToReviveMain.
		m_popupType = Popup.None;
		UIPopupController.Instance.ShowOnDeathRetryViaSNSPopup(SingletonComponent<NBLocalization>.Instance.Get("common_retry"), OnFBClick, OnGoBackToReviveMain);
	}

	
	private void OnGoBackToReviveMain()
	{
		ShowPopup(Popup.Retry);
	}
	
	private void OnFBClick()
	{
		SingletonComponent<SocialManager>.Instance.InviteFriend(null,new SocialManager.SocialCallback(OnFBLoginCallback),new SocialManager.SocialCallback(OnFBInviteFriendCallback));
	}
	
	/// <summary>
	/// Social login callback
	/// </summary>
	/// <param name="p_code">login/connection status</param>
	private void OnFBLoginCallback(ServiceResponseCodes p_code)
	{
		Dbg.Log("OnFBLoginCallback. ServiceResponseCodes: " + p_code, Dbg.NBLogType.COMMON_LOG);
		switch (p_code)
		{
		case ServiceResponseCodes.SUCCESS:
			{
				// After a social login succeeds, all inputs stay locked until the invite callback
				// enables them again.
				disableInputsAfterFB = true;
				UIPopupController.SetAllInputsEnabled(false);
			}
			break;
		
		case ServiceResponseCodes.FAILED:
			{
				// Update UI so player can retry
				UIPopupController.SetAllInputsEnabled(true);
				UIPopupController.Instance.EnableCurPopupButtons(true);
			}
			break;
		}
	}
	
	private void OnFBInviteFriendCallback(ServiceResponseCodes p_code)
	{
		Dbg.Log ("OnFBInviteFriendCallback. ServiceResponseCodes: "+p_code,Dbg.NBLogType.COMMON_LOG);
		UIPopupController.Instance.CloseCurrentPopup();
		UIPopupController.SetAllInputsEnabled(true);
		
		if (p_code == ServiceResponseCodes.SUCCESS)
		{
			SNSRetry();
		}
		else
		{
			UIPopupController.Instance.HideLoadingPopup();
			UIPopupController.Instance.ShowOKPopupMSG("common_error","warcry_facebook_error", this.OnGoBackToReviveMain,null);
		}
	}
	
	/// <summary>
	/// Exit the dungeon by changing the battle state to exit.
	/// </summary>
	public void AbortBattle()
	{
		BattleManager p_battleManager = SingletonComponent<BattleManager>.Instance;
		
		// Guards against starting the exit twice; time scale is restored first because the battle
		// may be paused at zero.
		if (null != p_battleManager && p_battleManager.state != BattleManager.State.Exit && p_battleManager.state != BattleManager.State.PostExit)
		{
			Time.timeScale = 1.0f;
			
			SingletonComponent<SoundManager>.Instance.StopMusic(true);
			SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_jingle_death_1", 0.5f);
			
			p_battleManager.ChangeState(BattleManager.State.Exit);
		}
	}

	private void OnEndDungeonSuccess(Services.ServiceHandle p_handle)
	{
		UIPopupController.Instance.HideLoadingPopup();
		SingletonComponent<LoadingTipsManager>.Instance.NextTipCategory = "GACHA_TIP";
		SingletonComponent<GameManager>.Instance.LoadScene("MainMenuInit");
	}
	
	private void OnEndDungeonFail(Services.ServiceHandle p_handle, string p_error)
	{
		UIPopupController.Instance.HideLoadingPopup();
		Dbg.LogError("OnEndDungeonFail code : "+ServiceCalls.ServiceCallUtils.GetErrorMessage(p_handle), Dbg.NBLogType.COMMON_ERROR);
		if (p_handle == null)
		{
			UIPopupController.Instance.ShowServerGenericError();
			return;
		}
		
		if (p_handle.IsNoInternet())
		{
			UIPopupController.Instance.ShowNoNetRetry(AbortBattle, GoBackToMainMenu);
		}
		else
		{
			UIPopupController.Instance.ShowMediumPopupMSG("common_error", ServiceCalls.ServiceCallUtils.FormatMessage("common_prompt_unableprogress", p_handle), AbortBattle, GoBackToMainMenu, null);
		}
	}
	
	/// <summary>
	/// Pause battle and display pause popup
	/// </summary>
	/// <param name="p_flag">Pause or resume battle</param>
	private void Pause(bool p_flag)
	{
		// The order matters: the popup is opened before time is frozen, and Waiter and
		// Time.timeScale are changed last, so resuming sets the scale back to exactly 1 rather
		// than to any earlier value.
		CameraFx.PausePlayingEffects(p_flag);
		
		// Only components on active objects are toggled, so a hidden effect is never switched back
		// on when the battle resumes.
		if (m_fxFeedback.gameObject.active)
		{
			m_fxFeedback.enabled = !p_flag;
		}
		
		if (m_textEffect != null && m_textEffect.gameObject.active)
		{
			m_textEffect.enabled = !p_flag;
		}
		
		if (m_playerStaminaBar != null)
		{
			m_playerStaminaBar.enabled = !p_flag;
		}
		
		if (p_flag)
		{
			if (m_focusRing.gameObject.active)
			{
				m_focusRing.Pause();
			}
			
			ShowPopup(Popup.Pause);
		}
		else
		{
			if (m_focusRing.gameObject.active)
			{
				m_focusRing.Play();
			}
		}
		
		Waiter.PauseAll(p_flag);
		Time.timeScale = p_flag ? 0.0f : 1.0f;
	}
	
	/// <summary>
	/// Show the pop-up on screen.
	/// </summary>
	/// <param name="p_type">Popup type definition</param>
	public void ShowPopup(Popup p_type)
	{
		if (!enabled)
		{
			return;
		}
		
		// The state is set before the controller is checked, so even when the controller is
		// missing, input stays blocked by the non-None popup state.
		m_popupType = p_type; 
		
		// Get reference for the UIPopupController, and show the necessary popup for each situation.
		UIPopupController p_controller = UIPopupController.Instance;
		
		if (p_controller == null)
		{
			Dbg.LogError("Missing instance of UIPopupController", Dbg.NBLogType.COMMON_ERROR);
			return;
		}
		
		switch (p_type)
		{
		case Popup.Retry:
			p_controller.ShowOnDeathRetryPopup(SingletonComponent<NBLocalization>.Instance.Get("common_retry"), OnYesBtnPressed, OnNoBtnPressed, OnGoToSNSRevive);
			break;
			
		case Popup.Pause:
		{
			bool p_tutorialInProgress = false;
			TutorialManager p_tutorialManager = SingletonComponent<TutorialManager>.Instance;
			
			if(null != p_tutorialManager && p_tutorialManager.enabled)
			{
				p_tutorialInProgress = true;
			}
			
			p_controller.ShowBattlePausePopup("pause_setting_title", OnYesBtnPressed, OnNoBtnPressed, null, p_tutorialInProgress, BattlePausePopup.PauseTab.COMBOS, BattlePausePopup.Mode.BATTLE_PAUSE);
		}
			break;
		case Popup.Exit:
			p_controller.ShowGenericPopupMSG("dungeon_give_up_popup_body", "dungeon_give_up_popup_continue", "dungeon_give_up_popup_give_up", OnYesBtnPressed, OnNoBtnPressed, null);
			break;
		
		case Popup.Continue:
			p_controller.ShowOKPopupMSG(string.Empty, "Continue Lah!", OnYesBtnPressed, null);
			break;
			
		case Popup.PreNextBattle:
			break;
		case Popup.Error:
			ShowErrorPopup("ERROR", "Error #37");
			break;
		}		
	}
	
	/// <summary>
	/// Show error pop-up on screen
	/// </summary>
	/// <param name="p_header">Error title</param>
	/// <param name="p_message">Error description</param>
	public void ShowErrorPopup(string p_header, string p_message)
	{
		m_popupType = Popup.Error;
		UIPopupController.Instance.ShowOKPopupMSG(p_header, p_message, OnYesBtnPressed, null);
		Dbg.LogError(p_header + ": " + p_message, Dbg.NBLogType.COMMON_ERROR);
	}
	
	#endregion
	
	#region Visual Effects.
	
	/// <summary>
	/// Show the player selection focus ring
	/// </summary>
	/// <param name="p_show">Whether to show the focus ring</param>
	public void ShowFocusRing(bool p_show)
	{
		ShowFocusRing(p_show, SingletonComponent<BattleManager>.Instance.BattleReferencePoint);
	}
	
	/// <summary>
	/// Show the player selection focus ring on specific positon
	/// </summary>
	/// <param name="p_show">Whether to show the focus ring</param>
	/// <param name="position">The position to show the focus ring</param>
	public void ShowFocusRing(bool p_show, Vector3 position)
	{	
		ButtonScale [] p_buttonScales = base.gameObject.GetComponentsInChildren<ButtonScale>();
		
		foreach (ButtonScale p_button in p_buttonScales)
		{
			p_button.Stop();
		}
		
		m_focusRing.gameObject.SetActiveRecursively(p_show);
		m_focusRing.transform.position = position;
		
		if (p_show)
		{
			m_focusRing.Play();
		}
	}
	
	/// <summary>
	/// Show pop-up or continuous on-screen FX.
	/// </summary>
	/// <param name="p_show">whether to show the FX</param>
	/// <param name="p_cameraFinishCallback">Camera finish callback.</param>
	public void ShowFeedbackFx(bool p_show, CameraFx.Callback p_cameraFinishCallback = null)
	{
		if (m_fxFeedback.gameObject.active == p_show)
		{
			return;
		}
		
		Dbg.Log("ShowFeedbackFx: " + p_show, Dbg.NBLogType.COMMON_LOG);
		UnpressedButton();
		m_fxFeedback.gameObject.SetActiveRecursively(p_show);
	}
	
	/// <summary>
	/// Shows a battle-text effect.
	/// </summary>
	/// <returns>Generated Text Effect</returns>
	/// <param name="p_text">Enum of the generated text</param>
	/// <param name="p_time">Specific display time</param>
	public BattleTextEffect ShowTextEffect(TextEffect p_text, float p_time = 0.0f)
	{
		// The display is priority-ordered by enum value: a text whose value is below the one still
		// showing is dropped, so a later TextEffect member outranks every earlier one. LateUpdate
		// clears m_showingText once m_textEffect disables itself, which reopens the slot to any
		// text.
		if (p_text <= TextEffect.None || p_text >= TextEffect.Max || m_showingText > p_text)
		{
			return null;
		}
		
		// Indexed by (int)TextEffect, so this list must keep the enum's order and hold one entry
		// per member below Max; inserting an enum member without a sprite here shifts every later
		// text or throws.
		string [] p_spriteNames = new string [] { "text_hit", 
			"text_critical", 
			"text_combo",
			"text_combo_bonus" ,
			"text_dodge" ,
			"text_stun" ,
			"text_heal" ,
			"text_super2",
			"text_life_steal",
			"text_massive_damage",
			"text_pet_skill",
			"text_superdodge",
			"text_perfect_block",
			"text_block_failed",
			"text_dodge_failed",
			"text_damagebuff",
			"text_criticalbuff"
		};
		
		if (m_textEffect != null)
		{
			// A time of exactly zero means "use the inspector default" m_textDisplayTime, so
			// callers cannot request a zero-length display.
			float p_duration = (p_time == 0.0f) ? m_textDisplayTime : p_time;
			
			m_textEffect.Sprite.spriteName = p_spriteNames[(int) p_text];
			m_textEffect.Sprite.MakePixelPerfect();
			m_textEffect.Show(p_duration, m_textPopupTime, m_textFadeTime);
			m_showingText = p_text;
		}
		
		return m_textEffect;
	}
	
	/// <summary>
	/// Shows the combo counter.
	/// </summary>
	/// <param name="p_hitText">Choice of hit-texts.</param>
	/// <param name="p_combo">Counter value.</param>
	public void ShowComboCounter(BattleTextEffect p_hitText, int p_combo, DamageType p_damageType)
	{
		if (m_player == null)
		{
			return;
		}
		
		string [] p_spriteNames = new string [] {"Text_combo_00", 
			"Text_combo_01",
			"Text_combo_02",
			"Text_combo_03",
			"Text_combo_04",
			"Text_combo_05",
			"Text_combo_06",
			"Text_combo_07",
			"Text_combo_08",
			"Text_combo_09"
		};
		
		// The combo display needs exactly four digit slots indexed by CounterDigit, and three
		// colours and scales ordered normal, weak, heavy; any other length skips the display
		// silently instead of indexing out of range.
		bool p_isValid = m_comboTexts != null && m_comboTexts.Length == 4 
		                 && m_comboTextColors != null && m_comboTextColors.Length == 3 
		                 && m_comboTextScales != null && m_comboTextScales.Length == 3;
		
		if (p_isValid)
		{			
			foreach (BattleTextEffect p_comboText in m_comboTexts)
			{
				if (p_comboText == null)
				{
					p_isValid = false;
					break;
				}
				
				p_comboText.Stop();
			}
		}
		
		// If the combo is valid, show display it.
		if (p_isValid)
		{
			string p_animName = null;
			Color p_color = Color.white;
			
			// Determine the type of display to show based on the damage type.
			switch (p_damageType)
			{
			case DamageType.Normal:
				p_animName = "ComboText_Normal";
				p_color = m_comboTextColors[0];
				break;
				
			case DamageType.Critical:
				p_animName = "ComboText_Heavy";
				p_color = m_comboTextColors[2];
				break;
				
			default:
				p_animName = "ComboText_Weak";
				p_color = m_comboTextColors[1];
				break;
			}
			
			// Only combos 2 to 99 are drawn, because there are just two digit sprites. Example: a
			// combo of 47 shows "4" in the Decimal slot and "7" in the Unit slot, while 1 or 100
			// hides the counter.
			if (p_combo > 1 && p_combo <= 99)
			{
				// An empty name keeps the sprite already set on the Symbol slot and only recolours
				// and shows it.
				SetupComboSprite(m_comboTexts[(int) CounterDigit.Symbol], string.Empty, p_color);
								
				int p_digit = p_combo % 10;
				SetupComboSprite(m_comboTexts[(int) CounterDigit.Unit], p_spriteNames[p_digit], p_color);
				
				if (p_combo >= 10)
				{
					p_digit = p_combo / 10;
					SetupComboSprite(m_comboTexts[(int) CounterDigit.Decimal], p_spriteNames[p_digit], p_color);
				}
				else
				{
					m_comboTexts[(int) CounterDigit.Decimal].gameObject.SetActiveRecursively(false);
				}
				
				// The Infinity slot is never switched on for a player without FigureOfEight; it
				// stays hidden only because all slots are stopped above first.
				if (m_player.FigureOfEight)
				{
					m_comboTexts[(int) CounterDigit.Infinity].gameObject.SetActiveRecursively(true);
				}
				
				// Play the 'hit' animation.
				if(m_comboTextRoot.animation != null)
				{
					m_comboTextRoot.animation.Rewind();
					m_comboTextRoot.animation.Play(p_animName, PlayMode.StopAll);
				}
			}
			else
			{
				HideComboCounter();
			}
		}
	}
	
	/// <summary>
	/// Setups the combo sprite animation.
	/// </summary>
	/// <param name="p_text">BattleText effect.</param>
	/// <param name="p_spriteName">Sprite name string.</param>
	/// <param name="p_color">Font color.</param>
	private void SetupComboSprite(BattleTextEffect p_text, string p_spriteName, Color p_color)
	{
		// Empty string means "keep the current sprite", which the Symbol slot relies on.
		p_text.Sprite.spriteName = p_spriteName != string.Empty ? p_spriteName : p_text.Sprite.spriteName;
		p_text.Sprite.color = p_color;
		p_text.gameObject.SetActiveRecursively(true);
	}
	
	/// <summary>
	/// Hides the combo counter.
	/// </summary>
	public void HideComboCounter()
	{
		foreach (BattleTextEffect p_comboText in m_comboTexts)
		{
			if (p_comboText != null)
			{
				p_comboText.Stop();
			}
		}
	}
	
	/// <summary>
	/// shows the player attack result.
	/// </summary>
	/// <param name="p_damageType">DamageType of the player.</param>
	public void ShowAttackResult(DamageType p_damageType)
	{
		if (m_attackResultText == null)
		{
			return;
		}
		
		float p_duration = m_player.ComboRecognitionTime;
		
		if (p_damageType == DamageType.Critical)
		{
			m_attackResultText.Sprite.spriteName = "text_great_hit";
			m_attackResultText.Show(p_duration, m_textPopupTime, m_textFadeTime);
		}
		else if (p_damageType != DamageType.Normal)
		{
			m_attackResultText.Sprite.spriteName = "text_good_hit";
			m_attackResultText.Show(p_duration, m_textPopupTime, m_textFadeTime);
		}
	}
	
	/// <summary>
	/// Shows power move text.
	/// </summary>
	/// <param name="p_move">P move.</param>
	public void ShowPowerMoveText(PowerMove.MoveEnum p_move)
	{
		string [] p_spriteNames = new string [] {"eagle_claw",
			"phoenix_talon",
			"viper_strike"
		};

		if (m_textEffect != null && p_move != PowerMove.MoveEnum.None)
		{
			// Indexed by (int)PowerMove.MoveEnum, so the move values must run 0, 1, 2 in this
			// order with None outside that range.
			m_textEffect.Sprite.spriteName = p_spriteNames[(int) p_move];
			m_textEffect.Show(m_textDisplayTime, m_textPopupTime, m_textFadeTime);
		}
	}
	
	/// <summary>
	/// show alert text
	/// </summary>
	/// <param name="p_sprite">The sprite name</param>
	public void ShowAlertText(string p_sprite)
	{
		m_atkOrDefAlert.Sprite.spriteName = p_sprite;
		m_atkOrDefAlert.Show(m_textDisplayTime, m_textPopupTime, m_textFadeTime, 1.0f, m_alertTextAlpha);
		m_alertDelayCounter = 0.0f;
	}

	/// <summary>
	/// Shows post battle text.
	/// </summary>
	/// <param name="p_text">Text Enum type</param>
	public void ShowPostBattleText(PostBattleText p_text)
	{
		if (p_text == PostBattleText.None)
		{
			return;
		}
		
		if (m_showingPostBattleText != null)
		{
			m_showingPostBattleText.Stop();
			m_showingPostBattleText = null;
		}
		
		// Indexed by (int)PostBattleText; the array is sized to Max, so only real members fit.
		if (m_postBattleTexts[(int) p_text] != null)
		{
			m_postBattleTexts[(int) p_text].Show(m_postBattleTextDisplayTime, 0.0f, 0.5f);
			m_showingPostBattleText = m_postBattleTexts[(int) p_text];
		}
	}
	
	/// <summary>
	/// Determines whether this post battle text is showing.
	/// </summary>
	/// <returns><c>true</c> if this instance is post battle text showing; otherwise, <c>false</c>.</returns>
	public bool IsPostBattleTextShowing()
	{
		foreach (BattleTextEffect p_text in m_postBattleTexts)
		{
			if (p_text.gameObject.active)
			{
				return true;
			}
		}
		
		return false;
	}

	#endregion
	
	#region Frame logics.
	
	/// <summary>
	/// Handle block button enable/disable event
	/// </summary>
	/// <param name="p_enable">true if you want to enable, false if you want to disable</param>
	private void OnBlockEnable(bool p_enable)
	{
		m_blockEnable = p_enable;
		ShowBlockButton(p_enable);
	}
	
	/// <summary>
	/// Handle dodge enable/disable event
	/// </summary>
	/// <param name="p_enable">true if you want to enable, false if you want to disable</param>
	private void OnDodgeEnable(bool p_enable)
	{
		m_dodgeEnable = p_enable;
		ShowDodgeButton(p_enable);
	}
	
	/// <summary>
	/// When battle start. Enable the battle buttons and reset the combo texts.
	/// </summary>
	private void OnBattleStart()
	{
		// Each new battle enables both controls again, undoing OnBattleEnd.
		m_blockEnable = true;
		m_dodgeEnable = true;
		ShowBattleUiButtons(true);
		
		HideComboCounter();
		
		if (m_attackResultText != null)
		{
			m_attackResultText.Stop();
		}
	}
	
	/// <summary>
	/// When battle end. Handle player takes full Hp related text.
	/// </summary>
	private void OnBattleEnd()
	{
		// The enemy reference is cleared only when it is defeated, so that the next battle_ready
		// fetches the new enemy; a surviving enemy is kept.
		if (m_enemy.Data.Hp == 0.0f)
		{
			m_enemy = null;
		}
		
		m_blockEnable = false;
		m_dodgeEnable = false;
		
		ShowFeedbackFx(false, null);
		ShowBattleUi(false);
		
		// Exact comparison: only a completely untouched player earns the Perfect text.
		if (m_player.Data.HpPercent == 1.0f)
		{
			ShowPostBattleText(PostBattleText.Perfect);
		}
		
		if (m_atkOrDefAlert != null)
		{
			m_atkOrDefAlert.Stop();
		}
	}

	/// <summary>
	/// Handle cutscene start event
	/// </summary>
	/// <param name="p_type"> Cutscene type </param>
	private void OnCutsceneStart(CutsceneController.CutsceneType p_type)
	{	
		ShowBattleUi(false);
		HideComboCounter();
	}

	/// <summary>
	/// Handle cutscene end event
	/// </summary>
	/// <param name="p_type"> Cutscene type </param>
	private void OnCutsceneEnd(CutsceneController.CutsceneType p_type)
	{	
		// Enable the battle UI except after the mob appearance / exit phase.
		if (!CutsceneController.IsMobIntroCutscene(p_type) && !CutsceneController.IsMobDeathCutscene(p_type))
		{
			ShowBattleUi(true);
		}
	}
	
	/// <summary>
	/// Handle skill triggered event
	/// </summary>
	/// <param name="p_skill"> Skill type </param>
	private void OnTriggerFriendAssist(SkillEnum.AssistSkill p_skill)
	{
		TextEffect p_textEffect = TextEffect.None;
		
		switch (p_skill)
		{
		case SkillEnum.AssistSkill.Heal:
			p_textEffect = TextEffect.Heal;
			break;
			
		case SkillEnum.AssistSkill.Default:
			p_textEffect = TextEffect.Hit;
			break;
			
		case SkillEnum.AssistSkill.MassiveDamage:
			p_textEffect = TextEffect.MassiveDamage;
			break;
			
		case SkillEnum.AssistSkill.BuffDamage:
			p_textEffect = TextEffect.DamageBuff;
			break;
			
		case SkillEnum.AssistSkill.BuffCritical:
			p_textEffect = TextEffect.CriticalBuff;
			break;
			
		default:
			break;
		}
		
		ShowTextEffect(p_textEffect, m_friendAssistTextDisplayTime);
	}
	
	/// <summary>
	/// Handle perfect dodge start event
	/// </summary>
	/// <param name="p_dir"> Perfect dodge direction </param>
	private void OnPerfectDodgeStart(Player.DodgeDirection p_dir)
	{
		ShowTextEffect(TextEffect.PerfectDodge, 1.0f);	
		ShowBattleUiButtons(false);
	}

	/// <summary>
	/// Handle perfect dodge end event
	/// </summary>
	private void OnPerfectDodgeEnd()
	{
		ShowBattleUiButtons(true);
	}
	
	/// <summary>
	/// Handle player begin attack event
	/// </summary>
	/// <param name="p_atk">Player attack object</param>
	private void OnPlayerBeginAttack(PlayerAttack p_atk)
	{
		if (p_atk.type != PlayerAttack.Type.PowerMove)
		{
			m_powerMove = PowerMove.MoveEnum.None;
		}
	}

	/// <summary>
	/// Handle player get hit event
	/// </summary>
	/// <param name="p_collisionData"> MonsterCollision data </param>
	private void OnPlayerGetHit(MonsterCollisionData p_collisionData)
	{
		// This event is triggered when the player gets hit. Any additional player receive hit logic goes here
		HideComboCounter();
		
		if (m_attackResultText != null)
		{
			m_attackResultText.Stop();
		}
		
		TutorialManager p_tutorialMgr = SingletonComponent<TutorialManager>.Instance;
		UIPopupController p_popupCtrl = UIPopupController.Instance;

		if (null != p_tutorialMgr && p_tutorialMgr.enabled && p_tutorialMgr.showDodgeInstructions && null != p_collisionData && null != p_collisionData.attack && null != p_popupCtrl)
		{
			MonsterAttack.Zone p_atkZone = p_collisionData.attack.zone;
			// A hint shows only when the player dodged toward the side being attacked, for example
			// a right dodge into a left-zone attack, while strafing; standing in block against an
			// all-zone attack gets the straight-attack hint instead.
			bool p_popUpLeftHint = p_atkZone == MonsterAttack.Zone.Left && m_lastPressedBtnEnum == Button.DodgeRight;
			bool p_popUpRightHint = p_atkZone == MonsterAttack.Zone.Right && m_lastPressedBtnEnum == Button.DodgeLeft;
			
			if (p_popUpLeftHint || p_popUpRightHint)
			{
				if (m_player.CurrentState == Player.State.Strafe)
				{
					// The game is frozen for the tutorial hint; OnDodgeHintClosed sets the scale
					// back to 1 and not to any earlier value.
					Time.timeScale = 0.0f;
					p_popupCtrl.ShowDodgeHintPopup(UIPopupController.DodgeHintType.Directions, OnDodgeHintClosed);	
				}
			}
			else if (p_atkZone == MonsterAttack.Zone.Center && m_player.CurrentState == Player.State.Block)
			{
				Time.timeScale = 0.0f;
				p_popupCtrl.ShowDodgeHintPopup(UIPopupController.DodgeHintType.StraightAttack, OnDodgeHintClosed);	
			}
		}
	}

	private void OnDodgeHintClosed()
	{
		Time.timeScale = 1.0f;
	}

	/// <summary>
	/// Handle perfect block event
	/// </summary>
	private void OnPerfectBlock()
	{
		ShowTextEffect(TextEffect.PerfectBlock, 1.0f);
	}
	
	/// <summary>
	/// Handle fail block event
	/// </summary>
	private void OnBlockFailed()
	{
		ShowTextEffect(TextEffect.BlockFailed, 0.0f);
	}
	
	/// <summary>
	/// Handle monster stun event
	/// </summary>
	private void OnMonsterStun()
	{
		ShowTextEffect(TextEffect.Stun, 1.0f);
	}
	
	/// <summary>
	/// Handle monster recieve damage event
	/// </summary>
	/// <param name="p_damage"> Damage Data </param>
	private void OnMonsterReceiveDamage(DamageData p_damage)
	{	
		// Special damage gets no flash, text or combo update.
		if (p_damage.damageType == DamageType.Special)
		{
			return;
		}
		
		Color p_normalColor = Color.white;
		Color p_specialColor = Color.white;
		
		// The flash runs from transparent white to 30% white and back, over 0.25 s.
		p_normalColor.a = 0.0f;
		p_specialColor.a = 0.3f;
		
		FlashScreen(p_normalColor, p_specialColor, 0.25f);
		
		if (m_powerMove != PowerMove.MoveEnum.None)
		{
			ShowPowerMoveText(m_powerMove);
		}
		else
		{
			switch (p_damage.damageType)
			{
			case DamageType.Critical:
				ShowTextEffect(TextEffect.Critical);
				break;
			}
		}
		
		ShowComboCounter(null, m_player.ComboCount, p_damage.damageType);
		ShowAttackResult(p_damage.damageType);
	}
	
	/// <summary>
	/// Handle power move triggered event
	/// </summary>
	/// <param name="p_move">Power move mode</param>
	private void OnPowerMove(PowerMove.MoveEnum p_move)
	{
		m_powerMove = p_move;
	}

	/// <summary>
	/// Create a screen flashing effect.
	/// </summary>
	/// <param name="p_fromColor">starting color</param>
	/// <param name="p_toColor">ending color</param>
	/// <param name="p_duration">Lerp period in seconds</param>
	public void FlashScreen(Color p_fromColor, Color p_toColor, float p_duration)
	{
		if (m_screenFlashFx == null)
		{
			Dbg.LogError("Screen flashing sprite was not provided.", Dbg.NBLogType.COMMON_ERROR);
			return;
		}

		m_flashSrc = p_fromColor;
		m_flashDst = p_toColor;
		m_flashDuration = p_duration;
		// The step is doubled because one flash runs source to target and then back: with a
		// duration of 0.25 s the step is 8 per second, so each leg takes 0.125 s and the two legs
		// fill the duration. A zero duration gives an infinite step and the flash ends on its
		// first frame.
		m_lerpStep = 2.0f / p_duration;
		m_lerp = 0.0f;
		m_lerpTime = 0.0f;
		
		m_screenFlashFx.color = m_flashSrc;
		m_screenFlashFx.gameObject.SetActiveRecursively(true);
	}
	
	#endregion
	
	#region MonoBehavior function.
	
	private bool IsPauseButtonEnabled()
	{
		return m_pauseButton.collider != null && m_pauseButton.collider.enabled;
	}
	
	/// <summary>
	/// Update UI every frame
	/// </summary>
	private void LateUpdate()
	{
		if (m_popupType == Popup.None)
		{	
			// pressed button release
			bool p_isTouching = (Input.touchCount > 0 && (Input.GetTouch(0).phase != TouchPhase.Ended));
			p_isTouching = p_isTouching || Input.GetMouseButton(0);
			if (m_pressingBtn != null && !p_isTouching)
			{
				UnpressedButton();
			}
			
			// The flash, stamina bar and alerts only advance while no popup is open, so a popup
			// freezes a flash at its current colour until it closes.
			if (m_screenFlashFx.gameObject.active)
			{
				m_lerp += m_lerpStep * Time.deltaTime;
				m_lerpTime += Time.deltaTime;
				m_screenFlashFx.color = Color.Lerp(m_flashSrc, m_flashDst, m_lerp);
				
				// After each completed leg the colours are swapped and the lerp restarts while
				// time remains; once m_lerpTime reaches the duration the sprite is hidden,
				// possibly while it still shows the target colour.
				if (m_lerp >= 1.0f)
				{
					if (m_lerpTime < m_flashDuration)
					{
						NBGeneric.Swap<Color>(ref m_flashSrc, ref m_flashDst);
						m_lerp = 0.0f;
					}
					else
					{
						// Disable when the animation ends.
						m_screenFlashFx.gameObject.SetActiveRecursively(false);
					}
				}
			}	

			if (m_player != null && m_playerStaminaBar != null)
            {
			    float p_playerStamina = m_player.Stamina;
			
			    //show a minimum of 5% stamina while recovering from dodge
			    if (p_playerStamina > 0 && p_playerStamina < 0.05f)
			    {
				    p_playerStamina = 0.05f;
			    }
			
			    m_playerStaminaBar.SliderValue = p_playerStamina;
            }
			
			if (m_enemy != null)
			{
				if (EnableAlertText)
				{
					UpdateAlertText();
				}
				else if (m_atkOrDefAlert.enabled)
				{
					m_atkOrDefAlert.Stop();
				}
			}
			
			// BattleTextEffect disables itself when its display ends; that is the signal used here
			// to reset the priority gate in ShowTextEffect.
			if (m_textEffect != null && !m_textEffect.enabled)
			{
				if (m_showingText != TextEffect.None)
				{
					m_showingText = TextEffect.None;
				}
			}
		}
	}

	/// <summary>
	/// Show the enter enemy use interface
	/// </summary>
	/// <param name="p_show">Wether to show the enter enemy UI</param>
	public void ShowEnterEnemyUi(bool p_show)
	{
		if (null != m_EncounterEnemyUi)
		{
			m_EncounterEnemyUi.gameObject.SetActiveRecursively(p_show);
		}
	}
	
	/// <summary>
	/// Called when back button pressed
	/// </summary>
	/// <returns>True if back button were processed successfully, otherwise false</returns>
	public bool OnBackButtonPressed()
	{
		BattleCompleteScreen p_screen = FindObjectOfType(typeof(BattleCompleteScreen)) as BattleCompleteScreen;
		
		// Do not consume phone back key before the battle UI is fully loaded, also ignore it if other filter(battle result / popup) was already applied 
		if (m_battleUiRoot == null || !m_battleUiRoot.active || UICamera.currentFilter != null || (null != p_screen && p_screen.gameObject.active))
		{
			return false;
		}
		
		if (m_popupType == Popup.None)
		{
			bool p_consumed = false;
			
			// During the encounter intro the back key only pauses and opens no popup, so it is
			// consumed without changing m_popupType.
			if (null != m_EncounterEnemyUi && m_EncounterEnemyUi.gameObject.active)// cutscene screen
			{
				Pause(true);// pause battle, not show any popup, it's enough to let user quit the app
				p_consumed = true;
			}
			else if (IsPauseButtonEnabled())// normal battle screen
			{
				ButtonScale p_scale = m_pauseButton.GetComponent<ButtonScale>();
				
				// The pause is only triggered when no ButtonScale animation is active, but the key
				// counts as consumed either way so the OS back action does not fire.
				if (null == p_scale || !p_scale.enabled)
				{
					OnPausetBtnPressed(m_pauseButton.gameObject);
				}
				
				p_consumed = true;
			}
			
			return p_consumed;
		}
		else if (m_popupType == Popup.Pause || m_popupType == Popup.Exit)// cutscene/battle pause popups, or exit battle popup
		{
			UIPopupController p_controller = UIPopupController.Instance;
			
			if (null != p_controller)
			{
				// Back on a pause or exit popup acts as that popup's Yes: resume from pause, or
				// return from give-up to pause.
				p_controller.SendMessage("OnYes", SendMessageOptions.DontRequireReceiver);
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Monster display been show and player pressed
	/// </summary>
	/// <returns>True if the encounter enemy UI reports that the user pressed on the monster</returns>
	public bool UserPressedOnMonster()
	{
		if (null != m_EncounterEnemyUi)
		{
			return m_EncounterEnemyUi.UserPressedOnMonster;
		}
		
		return false;
	}

	/// <summary>
	/// Reset the user pressed on monster flag
	/// </summary>
	public void ResetUserPressedOnMonsterFlag()
	{
		if (null != m_EncounterEnemyUi)
		{
			m_EncounterEnemyUi.ResetUserPressedOnMonsterFlag();
		}
	}

	public void SetMonsterName(string p_monsterName)
	{
		if (null != m_EncounterEnemyUi)
		{
			m_EncounterEnemyUi.SetMonsterName(p_monsterName);
		}
	}

	public void SetMonsterLevel(int p_level, int p_playerLevel, bool p_isBoss)
	{
		if (null != m_EncounterEnemyUi)
		{
			m_EncounterEnemyUi.SetMonsterLevel(p_level, p_playerLevel, p_isBoss);
		}
	}

	public void SetMonsterElement(Element.Type p_elementType)
	{
		if (null != m_EncounterEnemyUi)
		{
			m_EncounterEnemyUi.SetMonsterElement(p_elementType);
		}
	}


	public void DisableBattleHudCamera()
	{
		if(battleHudCamera != null)
		{
			battleHudCamera.enabled = false;
		}
	}

	public void EnableBattleHudCamera()
	{
		if(battleHudCamera != null)
		{
			battleHudCamera.enabled = true;
		}
	}

	public Transform GetBattleHudCameraTransform()
	{
		return battleHudCamera.transform;
	}

	//enable only single dodge button
	public void EnableDodgeButton(int index, bool p_enable)
	{
		// Only the upper bound is checked; a negative index throws.
		if(index < m_dodgeButtons.Length)
		{
			m_dodgeButtons[index].gameObject.SetActiveRecursively(p_enable);
		}
	}

	//enable only block button
	public void EnableBlockButton(bool p_enable)
	{
		m_blockButton.gameObject.SetActiveRecursively(p_enable);
	}

	public void EnableCinematicBar(bool p_enable, float fadeTime = 0.5f)
	{
		if(m_cinematicBar == null)
		{
			return;
		}
	
		if(p_enable)
		{		
			m_cinematicBar.FadeIn(fadeTime);
		}
		else
		{
			m_cinematicBar.FadeOut(fadeTime);
		}
	}
	
	/// <summary>
	/// Reset dodge buttons whose scale got stuck every frame
	/// </summary>
	private void Update()
	{
		// In case if the button scale stuck
		foreach(UIImageButton button in m_dodgeButtons)
		{
			if(button.transform.localScale != Vector3.one)
			{
				// Only buttons that are not currently held are reset, so a dodge held down keeps
				// its pressed scale.
				if (m_pressingBtn == null || (m_pressingBtn != (null) && m_pressingBtn != button.gameObject))
				{
					ButtonScale buttonScale = button.gameObject.GetComponent<ButtonScale>();
					if(buttonScale != null)
					{
						buttonScale.Stop();
					}
				}
			}
		}
	}
	
	private void OnExitIfStuck()
	{
		if(UIPopupController.Instance != null)
		{
			// The current scale is saved so that Unpause can restore it rather than forcing 1.
			tempTimeScale = Time.timeScale;
			Time.timeScale = 0f;
			UIPopupController.Instance.HidePopup();
			UIPopupController.Instance.ShowMediumPopupMSG("Exit", "Do you want to exit to main Menu?", GoBackToMainMenu, Unpause, null);
		}
	}

	private void UpdateAlertText()
	{
		if (m_player != null && m_enemy != null && m_player.Data.Hp > 0.0f && m_enemy.Data.Hp > 0.0f)
		{
			// "Attack now" is shown when the enemy is not attacking, or when it is in the
			// wind-down of the last hit of its combo and the player is not reeling from a hit.
			// Otherwise, during an attack, "defend now" is shown. Both are held back until
			// m_alertDelay has passed since the last alert.
			bool p_isEnemyAtkNow = (m_enemy.CurrentState != Monster.State.Attack || (m_enemy.CurrentAttack != null 
			                        && m_enemy.CurrentAttack.phase == MonsterAttack.Phase.WindDown
			                        && m_enemy.CurrentAttack.comboIndex == m_enemy.CurrentAttack.comboLength
			                        && m_player.CurrentState != Player.State.Hit));
			
			bool p_isEnemyAtkLater = (m_enemy.CurrentState == Monster.State.Attack);
			
			if (m_atkOrDefAlert != null)
			{
				m_alertDelayCounter += Time.deltaTime;
				
				if (m_alertDelayCounter >= m_alertDelay)
				{
					if (p_isEnemyAtkNow)
					{
						// The text is shown again only if the alert has stopped or holds the other
						// text, so the same alert is not restarted every frame.
						if (!m_atkOrDefAlert.enabled || m_atkOrDefAlert.Sprite.spriteName != "text_attack_now")
						{
							ShowAlertText("text_attack_now");
						}
					}
					else if (p_isEnemyAtkLater)
					{
						if (!m_atkOrDefAlert.enabled || m_atkOrDefAlert.Sprite.spriteName != "text_defend_now")
						{
							ShowAlertText("text_defend_now");
						}
					}	
				}
			}
		}
	}

	private void GoBackToMainMenu()
	{
		Time.timeScale = 1.0f;
		SingletonComponent<GameManager>.Instance.LoadScene("MainMenuInit");
	}

	private void Unpause()
	{
		Time.timeScale = tempTimeScale;
	}
	
	#endregion
}
