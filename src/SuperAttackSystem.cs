/*
 * Singleton that owns every SuperAttack component on its object and forwards the trigger message
 * to the active one. DefaultSuperAttack starts active, and on Awake each attack gets PrebattleInit
 * with the player's data. ChangeSuperAttack swaps which attack is enabled. The active attack is
 * initialised on battle_ready, and the whole object is destroyed on battle exit.
 */
using UnityEngine;
using System;

public class SuperAttackSystem : SingletonComponent<SuperAttackSystem>
{
	private SuperAttack   m_activeSuperLogic = null;
	private SuperAttack[] m_superAttackLogics = null;

	public  SuperAttack superAttackLogic
	{
		get
		{
			return m_activeSuperLogic;
		}
	}
	
	public void ChangeSuperAttack( Type p_superAttack )
	{
		if( typeof( SuperAttack ).IsAssignableFrom( p_superAttack ) ) {
		
			// The sate of current super attack is already at the state of the target.
			
			if( null != m_activeSuperLogic && p_superAttack == m_activeSuperLogic.GetType() ) {
				
				return;
			}
			
			if( NBContainerUtil.IsNullOrEmpty( m_superAttackLogics ) ) {
				
				return;
			}
			
			for( int i = 0; i < m_superAttackLogics.Length; ++i ) {
				
				if( null != m_superAttackLogics[i] && p_superAttack == m_superAttackLogics[i].GetType() ) {
					
					// Only the active attack is enabled, so only it subscribes its OnEnable
					// message listeners.
					m_activeSuperLogic.enabled    = false;
					m_superAttackLogics[i].enabled = true;
					
					m_superAttackLogics[i].Init();
					
					m_activeSuperLogic = m_superAttackLogics[i];
					
					return;
				}
			}
		}
		else {
		}
	}
	
	
	private void Awake()
	{
		m_superAttackLogics = gameObject.GetComponents<SuperAttack>();
		
		m_activeSuperLogic = gameObject.GetComponent<DefaultSuperAttack>();
		m_activeSuperLogic.enabled = true;
		
		if( null != SingletonComponent<PlayerDataManager>.Instance ) {
			
			PlayerData playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();

			for( int i = 0; i < m_superAttackLogics.Length; ++i ) {
				
				// Every attack, enabled or not, receives the player data here.
				m_superAttackLogics[i].PrebattleInit( playerData );
			}
		}

		Messenger.AddListener( "battle_ready", OnBattleReady );
		Messenger.AddListener( "player_super_atk", OnTriggerSuperAttack );
		Messenger.AddListener( "battle_exit", OnExitBattle );
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		Messenger.RemoveListener( "battle_ready", OnBattleReady );
		Messenger.RemoveListener( "player_super_atk", OnTriggerSuperAttack );
		Messenger.RemoveListener( "battle_exit", OnExitBattle );
	}
	
	private void OnBattleReady()
	{
		if( null != m_activeSuperLogic ) {
			
			m_activeSuperLogic.Init();
		}
	}
	
	private bool m_enableSkill = true;

	private void OnTriggerSuperAttack()
	{
		if( m_enableSkill && null != m_activeSuperLogic ) {

			// Ignored when no attack is active; OnTrigger also does nothing if that attack is
			// disabled.
			m_activeSuperLogic.OnTrigger();
		}
	}

	private void OnExitBattle()
	{
		Destroy( gameObject );
	}
}
