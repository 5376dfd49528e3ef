/*
 * Tutorial damage logic that keeps the monster alive until the "tutorial_free_battle" message
 * arrives, by capping any blow that would bring it to zero HP.
 */
using UnityEngine;

public class FirstCombatTutorialMonsterDamageLogic : TutorialMonsterDamageLogic
{
    bool m_isFreeBattle = false;

    protected override void Awake()
    {
        base.Awake();

        Messenger.AddListener("tutorial_free_battle", OnTutorialFreeBattle);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        Messenger.RemoveListener("tutorial_free_battle", OnTutorialFreeBattle);
    }

    void OnTutorialFreeBattle()
    {
        m_isFreeBattle = true;
    }

    public override void DealDamageToMonster(DamageData p_damage)
    {
        // A hit that would kill is cut to Hp - 1: with 50 HP, damage of 80 or exactly 50 becomes
        // 49, leaving 1 HP.
        if ((m_isFreeBattle == false) && m_monster.Data.Hp <= p_damage.finalDamage) {
            p_damage.finalDamage = m_monster.Data.Hp - 1.0f;
        }
        base.DealDamageToMonster(p_damage);
    }
}
