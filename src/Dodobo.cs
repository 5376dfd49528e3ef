/*
 * Implements a timed Dodobo monster that pays gold per hit. A 30-second NBTimer is created paused
 * and only runs between OnBattleStart and OnBattleEnd; cutscenes and player death pause it. The
 * HUD panel is found lazily and kept hidden until battle start. Each TakeDamage adds MoneyPerHit
 * to a running total, which is pushed to the HUD and handed to BattleManager at battle end. When
 * the countdown hits zero, hp is forced to zero if Death is reachable.
 */
using UnityEngine;

public class Dodobo : Monster {
	const float kLifetime = 30f;

	private float m_lifeTime = kLifetime;
	private DodoboHUD m_hud;
	private bool m_battleStart = false;

	private bool m_bIsGold = false;
	public bool IsGold
	{
		set
		{
			m_bIsGold = value;
		}
		
		get
		{
			return m_bIsGold;
		}
	}

	private int m_goldGet = 0;
	/// <summary>
	/// Gold Dodobos give their level per hit, and others give level / 1.5 truncated, so level 10
	/// gives 6 and level 1 gives 0. It returns 0 while no data is loaded.
	/// </summary>
	public int MoneyPerHit
	{
		get
		{
			if(m_data != null)
			{
				if(m_bIsGold)
					return Data.Level;
				
				return (int)((float)Data.Level / 1.5f);
			}
			return 0;
		}
	}

	private NBTimer m_timeLimit;
	
	protected override void Awake()
	{
		base.Awake();

		// Starts paused so no time runs out before OnBattleStart calls CountDown.
		m_timeLimit = gameObject.AddComponent<NBTimer>();
		m_timeLimit.Name = "Dodobo Timer";
		m_timeLimit.Pause(true);
		
		Messenger.AddListener("player_dead", OnPlayerDead);
	}
	
	protected override void Start()
	{
		base.Start();
		hasDeathCutscene = false;
		
		// The jingle plays here only without an intro cutscene.
		if (!hasIntroCutscene)
			SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_jingle_dodobo_1", 0.5f);
	}
	
		
	protected override void OnDestroy() {
		base.OnDestroy();
		Messenger.RemoveListener("player_dead", OnPlayerDead);
	}
	
	protected override void FixedUpdate()
	{
		base.FixedUpdate();
		
		// Searches again on every fixed step until a DodoboHUD is found, then hides it so it first
		// appears at battle start.
		if(m_hud == null)
		{
			BattleScreenUI battleScreen = SingletonComponent<BattleScreenUI>.Instance;
			if (battleScreen != null) {
				Transform hudPanel = battleScreen.transform.FindInHierarchy("DodoboHUD_Panel");
				if (hudPanel != null) {
					m_hud = hudPanel.gameObject.GetComponent<DodoboHUD>();
					if(m_hud != null) {
						m_hud.gameObject.SetActiveRecursively(false);
					}
				}
			}
		}
	}
	
	protected override void UpdateGlobal() {
		base.UpdateGlobal();
		
		if(m_battleStart)
		{
			if(m_hud != null && m_hud.gameObject.active)
			m_hud.UpdateCountdownTime(m_timeLimit.Counter);
			
			// The counter must equal exactly 0, and hp is zeroed only when the state machine
			// allows entering Death.
			if(m_timeLimit.Counter == 0 && IsReachableFromCurrent(Monster.State.Death))
				Data.Hp = 0;
		}
	}

	protected override void OnEnter(System.Enum p_current, System.Enum p_next)
	{
		if(p_next.Equals(Monster.State.Death))
		{
			m_timeLimit.Reset();
		}
		base.OnEnter(p_current, p_next);
	}
	
	public override void TakeDamage(float p_damage) {
		base.TakeDamage( p_damage );
		
		// Gold accrues after base damage handling, on every call regardless of the damage amount.
		int moneyShouldGet = MoneyPerHit;
		m_goldGet += moneyShouldGet;
		if(m_hud != null)
			m_hud.UpdateMoney(m_goldGet);
	}
	
	public override bool PlayHitAnim(PlayerAttack.Direction p_dir) {
		string[] anims = {"React_01", "React_02"};
		m_anim.Play(anims.RandomElement(), 0.3f, true);
		return true;
	}
	
	public override bool PlayHitHeavyAnim(PlayerAttack.Direction p_dir) {
		return PlayHitAnim(p_dir);
	}
	
	protected override void OnBattleStart()
	{
		base.OnBattleStart();

		if(m_hud != null)
		{
			m_hud.gameObject.SetActiveRecursively(true);
			m_hud.StartCountDown(this);
			m_hud.UpdateMoney(m_goldGet);
		}
		
		// m_battleStart gates the timeout check in UpdateGlobal and the resume in OnCutsceneEnd.
		m_timeLimit.CountDown(m_lifeTime);
		m_timeLimit.Pause(false);
		m_battleStart = true;
	}
	
	protected override void OnCutsceneStart(CutsceneController.CutsceneType p_type) {
		base.OnCutsceneStart(p_type);
		
		m_timeLimit.Pause(true);
		
		// The intro cutscene leaves the HUD visibility as it is.
		if(m_hud != null && p_type != CutsceneController.CutsceneType.INTRO_DODOBO)
		{
			m_hud.gameObject.SetActiveRecursively(false);
		}
	}
	
	protected override void OnCutsceneEnd(CutsceneController.CutsceneType p_type) {
		base.OnCutsceneEnd(p_type);
		
		// Resumes only after the battle has started, so an intro cutscene ending does not start
		// the countdown early.
		if(m_battleStart)
			m_timeLimit.Pause(false);
		
		if(m_hud != null && p_type != CutsceneController.CutsceneType.INTRO_DODOBO)
		{
			m_hud.gameObject.SetActiveRecursively(true);
		}
	}
	
	private void OnPlayerDead()
	{
		m_timeLimit.Pause(true);
	}

	protected override void OnBattleEnd()
	{
		base.OnBattleEnd();
		
		m_timeLimit.Pause(true);
		
		if(m_hud != null)
		{
			m_hud.gameObject.SetActiveRecursively(false);
		}
		
		// Publishes the gold total for this battle to BattleManager.
		SingletonComponent<BattleManager>.Instance.m_dodoboIgcBattle = m_goldGet;
		
		m_battleStart = false;
	}
	
	public float GetDodoboLifeTime()
	{
		return m_timeLimit.Counter;
	}
}
