/*
 * Makes the tutorial monster unkillable by hits from friend 0 and killable by any other attacker,
 * setting this before the base class applies the damage.
 */
using UnityEngine;

public class SecondCombatTutorialMonsterDamageLogic : TutorialMonsterDamageLogic
{
    public override void DealDamageToMonster(DamageData p_damage)
    {
        StageManager sm = SingletonComponent<StageManager>.Instance;

        // The monster can't die from hits by the first friend
        if (sm != null && p_damage.attacker == sm.GetFriendData(0))
        {
            m_tutorialAI.isImmortal = true;
        }
        else
        {
            m_tutorialAI.isImmortal = false;
        }

        base.DealDamageToMonster(p_damage);
    }
}
