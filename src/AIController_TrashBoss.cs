/*
 * Extends the AI for a boss monster that plays special-attack effects through Monster_TrashBoss. A
 * non-boss monster just runs the base Start. For a boss, the triggers and the first behavior are
 * set up without creating the debug GUI, and the special-attack state is reset. Attack lifecycle
 * overrides start and clear the effects, and they turn a Roar into an area hit during the damage
 * window. Extra listeners for stun and perfect block also clear effects; a stun also disables the
 * AI.
 */
using UnityEngine;

public class AIController_TrashBoss : AIController 
{
	public enum eSPAttack
	{
		None = -1,
		Heavy = 0,
		Roar,
		Combo,
	}

	private eSPAttack m_CurrSPAttack;
	public eSPAttack CurrSPAttack { get { return m_CurrSPAttack; } }
	
	protected Monster_TrashBoss m_TrashBoss;

	protected override void Awake()
	{
		base.Awake();
		
		m_TrashBoss = GetComponent<Monster_TrashBoss>();
		
		Messenger.AddListener("monster_stun_begin", OnStun);
		Messenger.AddListener("perfect_block", OnPerfectBlock);
	}
	
	protected override void OnDestroy()
	{
		Messenger.RemoveListener("monster_stun_begin", OnStun);
		Messenger.RemoveListener("perfect_block", OnPerfectBlock);
		
		base.OnDestroy();
	}
	
	protected override void Start()
	{		
		bool bIsBoss = m_monster.Data.m_monsterData.isBoss;
		
		// 일반 트래쉬는 트래쉬 보스 컨트롤러로 동작할 수 없다.
		if( false == bIsBoss )
		{
			base.Start();
			return;
		}
		
		m_behaviorDB	= Singleton<MonsterBehaviorDB>.Instance;
		
		if (m_behaviorDB == null) {
			Dbg.LogWarn("m_behaviorDB is null.", Dbg.NBLogType.COMMON_WARNING);
		}
		
		m_triggers		= m_behaviorDB.GetTriggers(m_monster.Data.Level, m_monster.Data.m_monsterData.isBoss);
		
		UpdateBehavior(1.0f);
		
		m_CurrSPAttack	= eSPAttack.None;
	}
	
	private void Attack_Special_Heavy()
	{
	}
	
	/// <summary>
	/// Setting the zone to Area makes CanAttackReachPlayer succeed wherever the player stands; the
	/// collision data for this attack point then gets the attacker and the attack attached.
	/// </summary>
	private void Attack_Special_Roar()
	{
		m_currentAttack.type		= MonsterAttack.Type.Roar;
		m_currentAttack.zone		= MonsterAttack.Zone.Area;
		
		MonsterCollisionData cdata	= m_TrashBoss.GetAttackCollisonData(m_currentAttack.attackPoint);
		
		// Attach attack reference.
		cdata.attackerData			= m_monster.Data;
		cdata.attacker				= gameObject;
		cdata.attack				= m_currentAttack;
		
		if( null != m_TrashBoss )
		{
			m_TrashBoss.PlaySPAttackFX(Monster_TrashBoss.eSPAttackFX.Roar);		
		}		
	}
	
	private void Attack_Special_Combo()
	{
		if( null != m_TrashBoss )
		{
			m_TrashBoss.ClearSPAttackFX();
			m_TrashBoss.PlaySPAttackFX(Monster_TrashBoss.eSPAttackFX.Combo);			
		}		
	}
	
	public bool IsSpecialAttack(string p_animName)
	{
		return System.Array.IndexOf(m_monster.SpecialAttackAnimations, p_animName) >= 0;
	}

	/// <summary>
	/// The combo effect starts only when a special animation with more than one hit reaches
	/// comboIndex 1.
	/// </summary>
	protected override void OnBeginAttack(MonsterAttack p_attack) 
	{
		if (IsSpecialAttack(p_attack.animationName) == true && p_attack.comboLength > 1 && p_attack.comboIndex == 1) 
		{
			Attack_Special_Combo();
		}
		
		base.OnBeginAttack(p_attack);
	}
	
	protected override void OnDamageWindow() 
	{
		if (m_currentAttack != null && IsSpecialAttack(m_currentAttack.animationName)) {
			if (m_currentAttack.type == MonsterAttack.Type.Signature) {
				Attack_Special_Heavy();
			} else if (m_currentAttack.type == MonsterAttack.Type.Roar) {
				Attack_Special_Roar();
			}
		}

		base.OnDamageWindow();
	}

	protected override void OnWindDown() 
	{
		if( null != m_TrashBoss )
		{
			m_TrashBoss.ClearSPAttackFX();
		}
		
		base.OnWindDown();
	}

	/// <summary>
	/// Clears lingering effects, then runs the base idle handling.
	/// </summary>
	protected override void OnDead() 
	{
		if( null != m_TrashBoss )
		{
			m_TrashBoss.ClearSPAttackFX();
		}
		
		base.OnIdle();
	}

	protected override void OnStun() 
	{
		if( null != m_TrashBoss )
		{
			m_TrashBoss.ClearSPAttackFX();
		}
		
		base.OnStun();
	}

	protected void OnPerfectBlock() 
	{
		if( null != m_TrashBoss )
		{
			m_TrashBoss.ClearSPAttackFX();
		}
	}

	/// <summary>
	/// Turns off the boss's attackable flag while the special attack runs; OnSPAttack_Enable turns
	/// it back on.
	/// </summary>
	void OnSPAttack_Disable()
	{
		m_TrashBoss.SetAttackable(false);
	}

	void OnSPAttack_Enable()
	{
		m_TrashBoss.SetAttackable(true);
	}
}
