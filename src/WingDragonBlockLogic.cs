/*
 * While the flame is on the player, lets its repeating burn hit (Heavy, multiplier 0.05) bypass
 * block handling. Other hits go to the base.
 */
using UnityEngine;

public class WingDragonBlockLogic : BlockSystem
{
	protected override void OnPlayerGetHit(MonsterCollisionData p_collData)
	{
        WingDragon monster = (m_monster as WingDragon);
        if (monster.isFlameOnPlayer && null != p_collData && p_collData.attack.type == MonsterAttack.Type.Heavy &&
            Mathf.Approximately(0.05f, p_collData.attack.multiplier))
            return;

        base.OnPlayerGetHit(p_collData);
	}
}
