/*
 * Keeps the wolf alive until it has raged: a lethal hit before rage leaves it at 1 HP. Hit
 * reactions run only while its AI is interruptable.
 */
using UnityEngine;

public class WolfDamageLogic : MonsterDamageLogic
{
    private WolfAI m_wolfAI;

    protected override void OnBattleReady()
    {
        base.OnBattleReady();
        // This cast throws if the monster AI is not a WolfAI.
        m_wolfAI = (WolfAI)m_monsterAI;
    }

    public override void DealDamageToMonster(DamageData p_damage)
    {
        if (m_monster.Data.Hp <= p_damage.finalDamage && !m_wolfAI.wasRage)
        {
            m_monster.Data.Hp = 1;
        }
        else
        {
            base.DealDamageToMonster(p_damage);
        }
    }

    protected override void DetermineMonsterReaction()
    {
        if (m_wolfAI != null && m_wolfAI.interuptable)
        {
            base.DetermineMonsterReaction();
        }
    }
}
