/*
 * Life steal for the Hydra fight that drains only once all the Hydra's heads are cut off. Each
 * monster hit refreshes a flag from the Hydra, and received-damage events reach the base
 * life-steal logic only while the value read at the latest hit is true.
 */
using UnityEngine;

public class HydraLifeStealLogic : LifeStealLogic {
    private Hydra m_hydra;

    private bool m_allHeadCutOff;

    protected override void Awake() {
        base.Awake();

        Messenger<PlayerCollisionData>.AddListener("monster_get_hit", OnMonsterGetHit);
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        
        Messenger<PlayerCollisionData>.RemoveListener("monster_get_hit", OnMonsterGetHit);
    }

    protected override void OnBattleReady() {
        base.OnBattleReady();
        // The cast requires the battle's monster to be a Hydra.
        m_hydra = (Hydra)monster;
    }

    protected void OnMonsterGetHit(PlayerCollisionData p_collData) {
        if(null != m_hydra) {
            m_allHeadCutOff = m_hydra.IsAllHeadCutOff();
        }
    }

    protected override void OnMonsterReceiveDamage(DamageData p_dmg) {
        if(m_allHeadCutOff) {
            base.OnMonsterReceiveDamage(p_dmg);
        }
    }
}
