/*
 * Base for super attacks: it tracks hits and damage to fill the momentum gauge and runs a shared
 * trigger flow around a subclass's PlayAttackSequences. The flow waits until the player can
 * attack, resets momentum, pauses combo recognition and broadcasts player_super_atk_begin. It then
 * runs the sequence, stuns or releases the monster, and broadcasts player_super_atk_end. Both
 * coroutines are started by name so that a battle exit can stop them by name. The static Playing
 * flag marks the flow from trigger until it or the battle ends.
 */
using UnityEngine;
using System.Collections;
using System;

public abstract class SuperAttack : BattleLogic
{
	[SerializeField]
	private SuperAttackData m_data;
	
	protected bool m_monsterHit = false;
	protected bool m_chargableAttack = false;
	
	public static bool Playing { get; private set; }
	
	public static bool infiniteSuper = false;
	
	public SuperAttackData data
	{
		get
		{
			return m_data;
		}
	}

	[SerializeField]
	private float m_figureOfEightMomentum = 0.1f;

	protected float figureOfEightMomentum
	{
		get
		{
			return m_figureOfEightMomentum;
		}
	}

	[SerializeField]
	private float m_nonFigureOfEightMomentum = 0.0255f;
	
	protected float nonFigureOfEightMomentum
	{
		get
		{
			return m_nonFigureOfEightMomentum;
		}
	}

	protected virtual void OnEnable()
	{
		Messenger.AddListener( "battle_exit", OnExitBattle );
		
		Messenger<PlayerCollisionData>.AddListener( "monster_get_hit",   OnMonsterGetHit );
		Messenger<DamageData>.AddListener( "monster_receive_dmg", OnMonsterReceiveDamage );
	}
	
	protected virtual void OnDisable()
	{
		Messenger.RemoveListener( "battle_exit", OnExitBattle );
		
		Messenger<PlayerCollisionData>.RemoveListener( "monster_get_hit",   OnMonsterGetHit );
		Messenger<DamageData>.RemoveListener( "monster_receive_dmg", OnMonsterReceiveDamage );
	}
	
	protected virtual void OnExitBattle()
	{
		// StopCoroutine with a string stops only coroutines started with that string, which is why
		// OnTrigger and TriggerSuperAttack start them by name.
		StopCoroutine( "TriggerSuperAttack" );
		StopCoroutine( "PlayAttackSequences" );
	}
	
	public virtual void PrebattleInit( PlayerData p_data ) {}

	protected override void OnBattleReady() {}
	
	protected override void OnBattleEnd()
	{
		base.OnBattleEnd();
		
		m_monsterHit = false;
		
		Playing = false;
	}
	
	public void OnTrigger()
	{
		if( enabled ) {
		
			StartCoroutine( "TriggerSuperAttack" );
		}
	}
	
	protected virtual void OnMonsterGetHit( PlayerCollisionData p_collisionData )
	{
		// Cleared on every hit, so momentum is charged only when the latest hit before a damage
		// message came from a Normal or Heavy attack.
		m_chargableAttack = false;
		
		if( null == p_collisionData || p_collisionData.attack == null ) {
			
			return;
		}
		
		if( p_collisionData.attack.type == PlayerAttack.Type.Super ) {
			
			m_monsterHit = true;
		}
		else if( p_collisionData.attack.type == PlayerAttack.Type.Normal
				 || p_collisionData.attack.type == PlayerAttack.Type.Heavy )
		{
			m_chargableAttack = true;
		}
	}
	
	protected virtual void OnMonsterReceiveDamage( DamageData p_damage )
	{
		// ChargeMomentum clears the flag, so one hit charges at most once.
		bool chargeMomentum = p_damage.damageType != DamageType.Block && m_chargableAttack;
		
		if( chargeMomentum ) {

			ChargeMomentum();
		}
		
		if( m_monsterHit && p_damage.damageType != DamageType.Block ) {
			
			// There will be too much of threat happening 
			// if we don't stop the monster when he gets hit during a wildcard.
			
			if( m_monster.IsTurning() ) {
				
				m_monster.StopTurn();
				m_monster.animation.Stop();
			}
			
			m_monsterAI.enabled = false;
		}
	}
	
	public void ChargeMomentum()
	{
		if( null == m_player ) {
			
			return;
		}
		
		if( m_player.FigureOfEight ) {
			
			// With the default values, 10 charges fill the gauge in figure-of-eight play and 40
			// otherwise, since 39 × 0.0255 = 0.9945 is still below 1.
			data.momentum += figureOfEightMomentum;
		}
		else {
			
			data.momentum += nonFigureOfEightMomentum;
		}
		
		m_chargableAttack = false;
	}
	
	public bool CanTriggerSuperAttack()
	{
		return m_player.Stamina > 0 &&
				m_player.CanBecomeIdle() && 
				( m_player.CurrentState == Player.State.Idle || 
				  m_player.CurrentState == Player.State.Attack );
	}
	
	protected virtual IEnumerator TriggerSuperAttack()
	{
		Dbg.Log( "TriggerSuperAttack", Dbg.NBLogType.COMMON_LOG );
		
		if( m_player == null || m_monster == null ) {
		
			yield break;
		}
	
		m_playerController.enabled = false;
		
		// Set before the wait so the flag covers the whole flow; each later exit path sets it
		// false again.
		Playing = true;
		
		while( !CanTriggerSuperAttack() || !m_player.CanAttack() ) {
		
			yield return null;
		}
		
		if( m_player.Data.Hp == 0 || m_monster.Data.Hp == 0 ) {
			
			Playing = false;
			
			yield break;
		}
		
		// Each trigger that gets past the wait and the HP check empties the gauge.
		data.momentum = 0f;
		
		m_player.IsReady = false;
		m_player.ComboRecognitionTimer.Pause( true );

		Messenger.Invoke( "player_super_atk_begin" );

		// Waits for the subclass sequence to finish before choosing between stun and release.
		yield return StartCoroutine( "PlayAttackSequences" );
		
		// make sure character won't become idle,  this must to be hunder
		// this check rather get into TriggerFailsafeStun over there
		if( m_player.CurrentState == Player.State.Attack ) {
	
			m_player.IsReady = true;
			
			if( null != SingletonComponent<StunLogic>.Instance && m_monster.Data.Hp > 0 ) {
				
				Action onFailed = delegate {
					
					m_monsterAI.enabled = true;
				};
				
				// onFailed re-enables the monster AI that was disabled when the super hit landed.
				StartCoroutine( SingletonComponent<StunLogic>.Instance.StunMonsterAfterHit( data.stunTime, onFailed ) );
			}
		}
		else {

			Dbg.Log( "Super Attack was interrupted.", Dbg.NBLogType.COMMON_LOG );
			
			// Make sure that the monster doesn't stay in turn mode forever.
			
			if( m_monster.Data.Hp > 0 ) {
				
				m_monsterAI.enabled = true;
				
				m_monster.Idle();
			}
		}

		m_player.ComboRecognitionTimer.Pause( false );
		
		m_monsterHit = false;
		
		Playing = false;
		
		Messenger.Invoke( "player_super_atk_end" );
		
		if( !m_player.IsMoving() && m_monster.Data.Hp > 0 ) {
			
			m_playerController.enabled = true;
		}
	}
	
	protected abstract IEnumerator PlayAttackSequences();
	
	protected override void Update()
	{
		if( null == m_monster || null == m_player ) {
			
			return;
		}
		
		if( infiniteSuper ) {
			
			data.momentum = 1f;
		}
		
		// While the monster is alive and was hit by a super, the Stun clip is replayed whenever
		// its animation player falls idle.
		if( m_monster.Data.Hp > 0 && m_monsterHit && m_monster != null && !m_monster.AnimPlayer.IsPlaying ) {

			m_monster.AnimPlayer.Play( "Stun" );
		}
	}
}
