/*
 * A flame that hurts the player by sending its own Ranged MonsterCollisionData as a
 * "player_get_hit" message. Each Burn copies the current damageMultiplier into that attack.
 */
using UnityEngine;

public class PlayerFlameLogic : FlameLogic
{
	protected override void Awake()
	{
		base.Awake();
		
		collisionData = gameObject.AddComponent<MonsterCollisionData>();
		((MonsterCollisionData)collisionData).attack.type = MonsterAttack.Type.Ranged;
	}
	
	
	public override void Burn(Callback p_onBurnOut = null)
	{
		base.Burn(p_onBurnOut);
		
		((MonsterCollisionData)collisionData).attack.multiplier = damageMultiplier;
	}
	
	protected override void DealFlameDamage()
	{
		Messenger<MonsterCollisionData>.Invoke("player_get_hit", (MonsterCollisionData)collisionData);
		
	}
}
