/*
 * Adjusts damage to the dragon. Special attacks are divided by the dragon's resistance to the
 * attacker's element. Before the final phase, a blow that would kill leaves the dragon at 1 HP,
 * switches the AI to FINAL and disables it.
 */
using UnityEngine;

public class EpicDragonDamageLogic : MonsterDamageLogic
{
    EpicDragonAI m_dragonAI;
    float m_nextPhaseHp;

    protected override void OnBattleReady()
    {
        base.OnBattleReady();

        if(null == m_dragonAI)
        {
            m_dragonAI = (EpicDragonAI)m_monsterAI;
        }
    }

    protected override void CalculateMonsterDamage()
    {
        base.CalculateMonsterDamage();

        if(m_collData.attack.type == PlayerAttack.Type.Special)
        {
            m_damage.finalDamage /= m_monster.Data.m_monsterData.resistances[(int)m_collData.attackerData.AttackElement];
        }
    }

    public override void DealDamageToMonster(DamageData p_damage)
    {
        DamageData damage = p_damage;

        if(m_dragonAI.phase != EpicDragonAI.Phase.FINAL)
        {
            int hp = (int)m_monster.Data.Hp;

            // For example, 30 HP and 45 damage become a 29-damage copy, leaving 1 HP; the caller's
            // DamageData is left unchanged.
            if(hp <= (int)p_damage.finalDamage)
            {
                damage = new DamageData(p_damage);
                damage.finalDamage = hp - 1;

                m_dragonAI.phase = EpicDragonAI.Phase.FINAL;
                m_dragonAI.enabled = false;
            }
        }

        base.DealDamageToMonster(damage);
    }

    protected override void BroadcastEvent()
    {
        bool isFireBall = m_collData.gameObject.GetComponent<EpicDragonFireBall>() != null;
        if(isFireBall)
        {
            m_damage.damageType = DamageType.Special;
        }

        base.BroadcastEvent();
    }
}
