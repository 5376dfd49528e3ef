/*
 * Swaps the player's generic life steal for the Hydra-specific one during this battle and restores
 * it on destruction. When both components are found, the Hydra component takes the generic one's
 * enabled state and the generic one is switched off. m_hasLifeSteal remembers that state for
 * OnDestroy.
 */
using UnityEngine;

public class HydraBattle : BattleLogic
{
    private bool m_hasLifeSteal = false;
    private SkillSystem m_skillSystem;

    protected override void OnBattleReady()
    {
        base.OnBattleReady();
        
        m_skillSystem = SingletonComponent<SkillSystem>.Instance;

        HydraLifeStealLogic p_hydraLifeSteal = gameObject.GetComponent<HydraLifeStealLogic>() as HydraLifeStealLogic;
        
        //因為動態導入的原因，clear stage AR時需要重查看lifesteal
        if (null != m_skillSystem) {
            LifeStealLogic p_lifeSteal = 
                m_skillSystem.gameObject.GetComponentInChildren<LifeStealLogic>() as LifeStealLogic;
            if (null != p_lifeSteal && null != p_hydraLifeSteal) {
                m_hasLifeSteal = p_lifeSteal.enabled;
                if(m_hasLifeSteal)
                    p_lifeSteal.enabled = false;
            }
        }

        // Without a generic life-steal component, m_hasLifeSteal stays false and the Hydra
        // component is disabled.
        p_hydraLifeSteal.enabled = m_hasLifeSteal;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        
        if (null != m_skillSystem) {
            LifeStealLogic p_lifeSteal = 
                m_skillSystem.gameObject.GetComponentInChildren<LifeStealLogic>() as LifeStealLogic;
            if (null != p_lifeSteal && m_hasLifeSteal) {
                p_lifeSteal.enabled = true;
            }
        }
    }
}
