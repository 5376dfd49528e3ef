/*
 * Last-stand armor set skill. On the player's first death it stops the fight, lets the death
 * animation finish with the player at 1 HP and invincible, then calls TriggerSkill;
 * PostCutsceneInitialization starts extreme mode with boosted attack, armor and attack speed for
 * 45 s of game time. When that time runs out, stats drop to an exhausted level and HP is set to
 * 10%. Baseline stats are captured on battle ready and every modifier multiplies those baselines.
 * A timer component added in OnEnable runs the countdown and is paused around battle end and
 * cutscenes, while the aura effect follows skillEffectOn.
 */
using UnityEngine ;
using System.Collections ;

public class WolfArmorPlayerSkill : ArmorSetPlayerSkill {
	[SerializeField]
	protected PlayerBuffFx		m_fxAuraPrefab ;
	[SerializeField] 
	protected bool				m_infiniteSkill ;

	/// <summary>
	/// Extreme mode multiplies attack by 1.8, armor by 12 and attack speed by 1.5; exhaustion
	/// multiplies all three by 0.5. A min attack of 100 becomes 180, then 50.
	/// </summary>
	[SerializeField] protected float m_extremeAtkMod = 1.8f;
	[SerializeField] protected float m_extremeDefMod = 12f;
	[SerializeField] protected float m_extremeSpdMod = 1.5f;

	[SerializeField] protected float m_exhaustMod = 0.5f;

	[SerializeField] protected float m_extremeModeTime = 45f;

	protected NBTimer m_timer ;
	protected float m_defaultMinAtk ;
	protected float m_defaultMaxAtk ;
	protected float m_defaultAtkSpeed = 1f ;
	/// <summary>
	/// armorMod of the first five equipment slots, so Equipments must hold at least five entries.
	/// </summary>
	protected float[] m_armors = new float[5];
	protected bool m_skillEffectOn ;
	protected PlayerBuffFx m_fxAura ;

	protected bool skillEffectOn {	
		get{
			return m_skillEffectOn ;
		}
		set{
			m_skillEffectOn = value ;
			// True spawns the aura on the player's spine bone; false destroys it.
			if( value ){
				if( null != m_fxAuraPrefab ){
					m_fxAura = PlayerBuffFx.InstantiateFx(m_fxAuraPrefab.gameObject,player,"Male_ Spine",TransformAttachMode.PARENT_ORIGIN) ;
				}
			} else {
				if( null != m_fxAura ){
					Destroy( m_fxAura.gameObject );
				}
			}
		}
	}
	
	protected override void Awake () {
		base.Awake () ;
		skillEffectOn = false ;
	}

	protected override void OnDestroy () {
		base.OnDestroy () ;
		if( skillEffectOn ){
			skillEffectOn=false;
		}
	}
	
	protected override void OnBattleReady () {
		base.OnBattleReady () ;
		// Baselines are only captured before the skill triggers, so boosted stats never become the
		// baseline.
		if (!enabled || m_skillTriggered) {
			return ;
		}
		if( null != player && player.Data != null ){ 
			m_defaultMinAtk = player.Data.MinAttack ;
			m_defaultMaxAtk = player.Data.MaxAttack ;
			m_defaultAtkSpeed = player.AttackSpeedModifier ;
			for( int i = 0 ; i < m_armors.Length ; i ++ ){
				m_armors[i] = player.Data.Equipments[i].armorMod ;
			}
		}else{
			// Without player data the skill marks itself spent and disables itself.
			m_skillTriggered = true;
			enabled = false ;
		}
	}

	protected virtual void OnEnable () {
		// A new timer is added on each enable and destroyed in OnDisable; not realtime, so it
		// follows Time.timeScale.
		m_timer = gameObject.AddComponent<NBTimer>() ;
		m_timer.Name = "Wolf Armor Set Timer" ;
		m_timer.IsRealtime = false ;

		Messenger.AddListener( "player_dead" , OnPlayerDead );
		Messenger.AddListener( "battle_start" , OnBattleStart );
		Messenger.AddListener( "battle_end" , OnBattleEnd );
		Messenger.AddListener( "battle_exit" , OnPlayerRetreat );
	}
	protected virtual void OnDisable () {
		if( null != m_timer ){
			Destroy (m_timer);
		}

		Messenger.RemoveListener( "player_dead" , OnPlayerDead );
		Messenger.RemoveListener( "battle_start" , OnBattleStart );
		Messenger.RemoveListener( "battle_end" , OnBattleEnd );
		Messenger.RemoveListener( "battle_exit" , OnPlayerRetreat );
	}
	protected void OnPlayerDead() { 
		if (!enabled) {
			return;
		}
		// Dying during extreme mode ends it and restores the baselines; the revive below only runs
		// while m_skillTriggered is false, so the skill revives at most once.
		if( skillEffectOn ) {
			skillEffectOn = false ;
			m_timer.Reset() ;
			SetPlayerStatModifier(1f, 1f, 1f) ;
		}
		if ( null != SingletonComponent<CutsceneController>.Instance && enabled && !m_skillTriggered) {
			StartCoroutine(TriggerExtremeMode());
		}
	}
	protected void OnBattleStart(){
		if (!enabled) {
			return;
		}
		// Resumes only when part of the countdown is left.
		if (null != m_timer && m_timer.Counter > 0f) {
			m_timer.Pause(false) ;
		}
		if( skillEffectOn ){
			SetPlayerStatModifier(m_extremeAtkMod,m_extremeDefMod,m_extremeSpdMod) ;
		}
	}
	protected virtual void OnBattleEnd(){
		if (!enabled) {
			return;
		}
		if (null != m_timer) {
			m_timer.Pause(true) ;
		}
		// Battle end restores baseline stats even during extreme mode; OnBattleStart applies the
		// boost again.
		SetPlayerStatModifier(1f,1f,1f) ;
	}
	protected void OnPlayerRetreat(){
		if (!enabled) {
			return;
		}
		SetPlayerStatModifier(1f,1f,1f) ;
	}
	protected override void PreCutsceneInitialization () {
		if (null != m_timer) {
			m_timer.Pause(true) ;
		}
		SingletonComponent<BattleScreenUI>.Instance.EnableBattleHudCamera() ;
	}
	protected override void PostCutsceneInitialization () {
		OnTriggerExtremeMode();
		if (null != m_timer && m_timer.Counter>0f) {
			m_timer.Pause(false) ;
		}
	}
	protected virtual void OnExtremeModeEnd(){
		skillEffectOn = false ;
		SetPlayerStatModifier(m_exhaustMod,m_exhaustMod,m_exhaustMod) ;
		// HpPercent is a fraction, so 0.1 is 10% of max HP.
		player.Data.HpPercent = 0.1f ;
	}

	protected IEnumerator TriggerExtremeMode(){
		Dbg.Log("SkillWolfArmor.TriggerExtremeMode()", Dbg.NBLogType.COMMON_LOG);
		SingletonComponent<BattleScreenUI>.Instance.DisableBattleHudCamera();
		player.ChangeState( Player.State.NoMore );

		// 1 HP keeps the player alive while invincibility and the disabled monster collider, AI
		// and battle manager keep anything from acting during the revive.
		player.Data.Hp = 1f ;

		PlayerPetrifiedLogic petrifiedLogic = FindObjectOfType(typeof(PlayerPetrifiedLogic)) as PlayerPetrifiedLogic ;
		if( petrifiedLogic!=null && petrifiedLogic.petrified ){
			petrifiedLogic.OnShattered() ;
		}

		player.Invincible = true;

		if( monster.collider != null ) {
			monster.collider.enabled = false;
		}
		monsterAI.enabled=false;

		BattleManager bmgr = SingletonComponent<BattleManager>.Instance;
		if( bmgr != null ){
			bmgr.enabled = false ;
		}

		// Waits a frame, then for the monster to be ready, then for the death animation to finish,
		// keeping the monster idling.
		yield return new WaitForEndOfFrame( );
		
		while( !monster.IsReady ) {
			yield return null;
		}
	
		while( player.AnimPlayer.IsPlaying && player.AnimPlayer.CurrentAnimName == "Death" ) {
			if ( !monster.AnimPlayer.IsPlaying) {
				monster.AnimPlayer.Play("Idle_01");
			}
			yield return null;
		}

		player.ChangeState(Player.State.Idle);

		player.fader.FadeFromCurrentAlpha( 1f , 0.5f , null );

		TriggerSkill() ;
	}
	protected virtual void OnTriggerExtremeMode(){
		skillEffectOn = true ;
		// Full HP and boosted stats; the monster collider, AI, battle manager and invincibility
		// set in TriggerExtremeMode are undone.
		player.Data.HpPercent = 1f ;
		SetPlayerStatModifier(m_extremeAtkMod,m_extremeDefMod,m_extremeSpdMod) ;
		m_skillTriggered = true ;
		if( monster.collider != null ) {
			monster.collider.enabled=true;
		}
		monsterAI.enabled=true;
		
		BattleManager bmgr = SingletonComponent<BattleManager>.Instance;
		if( bmgr != null ){
			bmgr.enabled = true ;
		}

		player.Invincible = false;

		// After m_extremeModeTime seconds of game time the timer calls OnExtremeModeEnd.
		m_timer.CountDown(m_extremeModeTime,OnExtremeModeEnd);
		SingletonComponent<BattleManager>.Instance.ChangeState(BattleManager.State.Battle) ;
	}

	/// <summary>
	/// Each stat is its baseline times the modifier, so calls never compound and (1,1,1) restores
	/// the baselines: max attack 200 with 1.8 gives 360.
	/// </summary>
	protected void SetPlayerStatModifier( float p_atkMod , float p_defMod , float p_spdMod ){
		if( !enabled ){
			return ;
		}
		if( null == player || player.Data == null ){
			return ;
		}
		player.Data.MinAttack = m_defaultMinAtk * p_atkMod ;
		player.Data.MaxAttack = m_defaultMaxAtk * p_atkMod ;
		player.AttackSpeedModifier = m_defaultAtkSpeed * p_spdMod ;
		for( int i = 0 ; i < m_armors.Length ; i ++ ){
			player.Data.Equipments[i].armorMod = m_armors[i]*p_defMod ;
		}
		// Armor is recalculated after the per-equipment modifiers change.
		player.Data.UpdateArmor();
	}
}
