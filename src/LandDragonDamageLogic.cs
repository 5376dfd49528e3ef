/*
 * Filters damage handling for the land dragon: hits are ignored while it is fully underground, and
 * a hit reaction is only chosen for Ripost or Super attacks while it is not diving.
 */
using UnityEngine;

public class LandDragonDamageLogic : MonsterDamageLogic
{
    private LandDragon m_dragon;

    protected override void OnBattleReady()
    {
        base.OnBattleReady();
        m_dragon = (LandDragon)m_monster;
    }

    protected override void OnMonsterGetHit(PlayerCollisionData p_collData)
    {
        if (!m_dragon.fullyUnderGround) {
            base.OnMonsterGetHit(p_collData);
        }
    }

    protected override void DetermineMonsterReaction()
    {
        PlayerAttack p_attack = m_collData.attack;
        bool canBreak = p_attack.type == PlayerAttack.Type.Ripost || p_attack.type == PlayerAttack.Type.Super;

        // Any other attack type, or any attack during a dive, produces no reaction here.
        if (!m_dragon.diving && canBreak) {
            base.DetermineMonsterReaction();
        }
    }
}
