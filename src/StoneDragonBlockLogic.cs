using UnityEngine;

/// <summary>
/// Sets petrify duration and armour modifier from the StoneDragon monster. The cast throws
/// InvalidCastException for any other monster. Attacks animated "Att_Petrified" count as petrify
/// attacks, and blocking one plays the monster's hit reaction.
/// </summary>
public class StoneDragonBlockLogic : PetrifyBlockLogic
{
	public override void Init ()
	{
		base.Init();
		StoneDragon monster = (StoneDragon)m_monster;
		duration = monster.petrifyDuration;
		armourMod = monster.petrifiedArmourMod;
	}
	
	protected override bool IsPetrifyAttack(MonsterAttack p_attack)
	{
		bool petrifyAttack = p_attack != null && p_attack.animationName == "Att_Petrified";
		return petrifyAttack;
	}
	
	protected override void OnNormalBlock(MonsterAttack p_attack)
	{
		StoneDragon monster = (StoneDragon)m_monster;
		
		if (monster.performingPetrifyAttack)
		{
			StartCoroutine(PlayMonsterHitReact());
		}
		
		base.OnNormalBlock(p_attack);
	}
}
