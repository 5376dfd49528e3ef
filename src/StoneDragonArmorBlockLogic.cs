/*
 * A petrify block logic for the stone dragon armour. Its petrify check passes whenever
 * skillEnabled is set, or when a StoneDragon's current attack uses its petrify animation. Blocking
 * that attack normally makes the monster play a hit reaction.
 */
using UnityEngine;

public class StoneDragonArmorBlockLogic : PetrifyBlockLogic
{
	public static readonly float monsterShakeInterval = 3.0f;
	
	public bool skillEnabled { get; set; }
	
	bool m_isStoneDragonBattle;
	
	protected override void Awake()
	{
		base.Awake();
		
		skillEnabled = false;
	}
	
	public override void Init()
	{
		base.Init();
		
		// Every petrified monster shakes on the fixed 3-second interval.
		if (m_petrifiedLogic != null)
			m_petrifiedLogic.shakeInterval = monsterShakeInterval;
		
		m_isStoneDragonBattle = m_monster != null && m_monster is StoneDragon;
	}
	
	protected override bool IsPetrifyAttack(MonsterAttack p_attack)
	{
		// The p_attack argument is not used; only the skill flag and the monster's current attack
		// decide.
		return skillEnabled || IsStoneDragonPetrifyAttack();
	}
	
	protected override void OnNormalBlock(MonsterAttack p_attack)
	{
		if (m_isStoneDragonBattle)
		{
			StoneDragon stoneDragon = (StoneDragon)m_monster;
			
			if (stoneDragon.performingPetrifyAttack)
			{
				StartCoroutine(PlayMonsterHitReact());
			}
		}
		
		base.OnNormalBlock(p_attack);
	}
	
	private bool IsStoneDragonPetrifyAttack()
	{
		return m_isStoneDragonBattle && m_monster.CurrentAttack != null 
				&& m_monster.CurrentAttack.animationName == ((StoneDragon)m_monster).petrifyAttackAnimation;
	}
}
