/*
 * Routes player damage to one of the Hydra's heads. OnMonsterGetHit picks m_damageHead from the
 * attack type, the attacker's angle to the monster's facing and the slash direction.
 * DealDamageToMonster then uses that choice: no head means the hit is blocked, a single head takes
 * all of it, and some attack types split it over the remaining heads. Head indices 0, 1 and 2 are
 * treated as left, right and middle. Once every head is cut off, or while the Hydra recovers,
 * normal monster damage applies.
 */
using UnityEngine;

public class HydraDamageLogic : MonsterDamageLogic
{
    private Hydra m_hydra;
    private HydraHead.HeadEnum m_damageHead = HydraHead.HeadEnum.None;

    /// <summary>
    /// Attackers within 20 degrees of the facing count as in front, those between 20 and 90 degrees
    /// as on a side, and those beyond 90 as behind.
    /// </summary>
    private float m_centerAngle = 20.0f;
    private float m_criticalAngle = 90.0f;

    protected override void OnBattleReady()
    {
        base.OnBattleReady();
        m_hydra = (Hydra)m_monster;
    }

    protected override void OnMonsterGetHit(PlayerCollisionData p_collData)
    {
        base.OnMonsterGetHit(p_collData);

        if (p_collData.attack.type == PlayerAttack.Type.Skill) {
            // Skills resolve to Max instead of a side, so the None check never turns them into a
            // block.
            m_damageHead = HydraHead.HeadEnum.Max;
        }
        else {
            Transform p_attackerTrans = p_collData.attacker.transform;
            float p_angle = TransformExtension.GetLookAngle(m_monster.transform, p_attackerTrans.position);
            float p_absAngle = Mathf.Abs(p_angle);
            Dbg.Log("[Info] Attack angle: " + p_absAngle, Dbg.NBLogType.COMMON_LOG);
            
            m_damageHead = HydraHead.HeadEnum.None;
            
            // For example, an attacker at -45 degrees has an absolute angle of 45, inside the side
            // band, so the cross product picks the side.
            if (p_absAngle > m_centerAngle && p_absAngle < m_criticalAngle) {
                Vector3 p_crossResult = Vector3.Cross(m_monster.transform.forward, p_attackerTrans.position - m_monster.transform.position);
		
                // The sign of the cross product tells which side the attacker is on, and a
                // positive value counts as the right.
                if(p_crossResult.y > 0.0f)
    		{
                    if(!m_hydra.Heads[1].IsCutOff) // 右
    			    m_damageHead = HydraHead.HeadEnum.Right;
                    else if(!m_hydra.Heads[2].IsCutOff) // 中
    			    m_damageHead = HydraHead.HeadEnum.Middle;
    		}
    		else
    		{ 
                    if(!m_hydra.Heads[0].IsCutOff) // 左
    			    m_damageHead = HydraHead.HeadEnum.Left;
                    else if(!m_hydra.Heads[2].IsCutOff) // 中
    			    m_damageHead = HydraHead.HeadEnum.Middle;
    		}
            }
            else if(p_absAngle <= m_centerAngle) {
                // In front, the angle cannot tell the side, so the slash direction decides:
                // strokes starting from the left go to AttackFromRightSide, and strokes starting
                // from the right go to AttackFromLeftSide.
                PlayerAttack.Direction attackDir = p_collData.attack.direction;

                if(attackDir == PlayerAttack.Direction.LeftToRight ||
                   attackDir == PlayerAttack.Direction.TopLeftToBottomRight ||
                   attackDir == PlayerAttack.Direction.BottomLeftToTopRight) {
                    AttackFromRightSide();
                }
                else if(attackDir == PlayerAttack.Direction.RightToLeft ||
                        attackDir == PlayerAttack.Direction.TopRightToBottomLeft ||
                        attackDir == PlayerAttack.Direction.BottomRightToTopLeft) {
                    AttackFromLeftSide();
                }
                else { // 三個方向都有可能。且確實方向已經無法判定
                    if(!m_hydra.Heads[2].IsCutOff)
                        m_damageHead = HydraHead.HeadEnum.Middle;
                }
            }
            else {
                // Behind the monster the head stays None, so DealDamageToMonster turns the hit
                // into a zero-damage block.
                Dbg.Log("[Info] Attack from the back", Dbg.NBLogType.COMMON_LOG);
            }
        }
    }

    protected override DamageBarBehavior AddDamageBarComponent()
    {
        return gameObject.AddComponent<HydraDamageBar>();
    }

    public override void DealDamageToMonster(DamageData p_damage)
    {
        if (m_hydra.IsAllHeadCutOff() || m_hydra.IsRecovering) {
            base.DealDamageToMonster(p_damage);
        }
        else if (m_damageHead == HydraHead.HeadEnum.None) {
            p_damage.damageType = DamageType.Block;
            // Both raw and final damage are zeroed so the hit registers as a block.
            p_damage.rawDamage = p_damage.finalDamage = 0.0f;
        }
        else {
            // A missing collision record also counts as an all-heads hit.
            bool p_dealAllHeads = null == m_collData || 
                m_collData.attack.type == PlayerAttack.Type.Special || 
                m_collData.attack.type == PlayerAttack.Type.Ripost || 
                m_collData.attack.type == PlayerAttack.Type.Repel;
            p_dealAllHeads |= DamageType.Special == p_damage.damageType;
            if(p_dealAllHeads) {
                // Damage is split evenly over the surviving heads: 90 damage with two heads left
                // gives 45 to each.
                float p_eachHeadDamage = p_damage.finalDamage / m_hydra.GetNumHeadLeft();
                for(int i = 0; i < 3; i++)
                {
                    if(!m_hydra.Heads[i].IsCutOff) {
                        m_hydra.AttackOnHead((HydraHead.HeadEnum)i, p_eachHeadDamage);	
                    }
                }
            }
            else {
                m_hydra.AttackOnHead(m_damageHead, p_damage.finalDamage);
                // Reset after use so the next hit must pick a head again rather than reuse this
                // one.
                m_damageHead = HydraHead.HeadEnum.None;
            }
        }
    }

    protected override void DetermineMonsterReaction()
    {
        // No hit reaction is chosen while the Hydra is recovering.
        if (!m_hydra.IsRecovering) {
            base.DetermineMonsterReaction();
        }
    }

    private void AttackFromRightSide()
    {
        Dbg.Log("[Info] Attack from monster's right side", Dbg.NBLogType.COMMON_LOG);
        // Falls back from the right head to the middle one, and to None when both are cut off.
        if (m_hydra.Heads[1].IsCutOff){
            if (!m_hydra.Heads[2].IsCutOff)		
                m_damageHead = HydraHead.HeadEnum.Middle;
            else
                m_damageHead = HydraHead.HeadEnum.None;
        }else{
            m_damageHead = HydraHead.HeadEnum.Right;
        }
    }

    private void AttackFromLeftSide()
    {
        Dbg.Log("[Info] Attack from monster's left side", Dbg.NBLogType.COMMON_LOG);
        if (m_hydra.Heads[0].IsCutOff){
            if (!m_hydra.Heads[2].IsCutOff)		
                m_damageHead = HydraHead.HeadEnum.Middle;
            else
                m_damageHead = HydraHead.HeadEnum.None;
        }else{
            m_damageHead = HydraHead.HeadEnum.Left;
        }
    }
}
