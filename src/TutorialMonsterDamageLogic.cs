/*
 * While the tutorial monster AI is marked immortal, a hit that would kill the monster leaves it at
 * 1 HP instead; every other hit goes through the base damage logic.
 */
using UnityEngine;

public class TutorialMonsterDamageLogic : MonsterDamageLogic
{
    protected TutorialMonsterAi m_tutorialAI;

    protected override void OnBattleReady()
    {
        base.OnBattleReady();

        if (m_monsterAI is TutorialMonsterAi)
        {
            m_tutorialAI = m_monsterAI as TutorialMonsterAi;
        }
    }

    public override void DealDamageToMonster(DamageData p_damage)
    {
        if (m_tutorialAI)
        {
            // Example: with Hp 20, a finalDamage of 20 or more sets Hp to 1, while 19 is dealt
            // normally.
            if (m_tutorialAI != null && m_tutorialAI.isImmortal && p_damage.finalDamage >= m_monster.Data.Hp)
            {
                m_monster.Data.Hp = 1;
            }
            else
            {
                base.DealDamageToMonster(p_damage);
            }
        }
        else
        {
            base.DealDamageToMonster(p_damage);
        }
    }
}
