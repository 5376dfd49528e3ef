/*
 * Makes a fire breath act as a monster attack by filling its collision data on each Emit. It
 * copies the monster's data, this object as attacker, a new MonsterAttack built from the monster's
 * current attack, and the damage multiplier.
 */
using UnityEngine;

[RequireComponent(typeof(MonsterCollisionData))]
public class DragonFireBreath : FireBreath {
    public Monster monster {
        get;
        set;
    }

    public Player player {
        get;
        set;
    }

	protected override void Awake() {
		base.Awake();
		this.m_collisionData = this.gameObject.GetComponent<MonsterCollisionData>();
		this.gameObject.tag = "Enemy";
	}

    public override void Emit(Transform p_root, Transform p_target) {
        base.Emit(p_root, p_target);
        // monster must be assigned before Emit is called.
        this.m_collisionData.attackerData = this.monster.Data;
		this.m_collisionData.attacker = this.gameObject;
        this.m_collisionData.attack = new MonsterAttack(this.monster.CurrentAttack);
        this.m_collisionData.attack.multiplier = this.m_damageMultiplier;
    }

    private MonsterCollisionData m_collisionData;
}
