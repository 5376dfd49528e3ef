/*
 * Land Dragon armour-set skill that powers up the sword after perfect dodges once the set skill
 * has triggered. Its cutscene keeps the monster invincible, then attaches a glowing sword effect
 * and records each particle system's start size. Each perfect dodge adds a charge and grows the
 * particles. Against a boss, every charge multiplies attack power and arms a special attack;
 * otherwise, reaching the maximum charge arms a hit with huge direct damage. Attack-begin messages
 * apply the armed values, dodge end clears them, and getting hit resets charges and particle
 * sizes.
 */
using UnityEngine;

public class LandDragonArmorPlayerSkill : ArmorSetPlayerSkill {
    [SerializeField]
    protected float m_particleScaleFactor = 1.1f;
    [SerializeField]
    protected float m_powerUpPerCharge = 0.2f;
    [SerializeField]
    protected float m_basePower = 1.5f;
    [SerializeField]
    protected int m_maxCharge = 4;
    [SerializeField]
    protected PlayerBuffFx m_glowFxPrefab;
    [SerializeField]
    protected SelfDestroy m_geyserFxPrefab;

    protected ArmorSetTriggerPerfectDodge m_skillTriggerLogic;
    protected PlayerCollisionData m_playerCollisionData;
    protected PlayerBuffFx m_glowFx;
    protected float[] m_defaultParticleSizes;
    protected ParticleSystem[] m_fxParticles;
    protected bool m_specialAttack = false;
    protected bool m_bossBattle;
    protected int m_powerUpCharge;
    protected float m_power = 1;

    protected ArmorSetTriggerPerfectDodge skillTriggerLogic {
        get {
            if(null == m_skillTriggerLogic) {
                m_skillTriggerLogic = gameObject.GetComponent<ArmorSetTriggerPerfectDodge>();
            }

            return m_skillTriggerLogic;
        }
    }

    protected void OnEnable() {
        Messenger<PlayerAttack>.AddListener("player_begin_atk", OnPlayerBeginAttack);
        Messenger<Player.DodgeDirection>.AddListener("perfect_dodge_start", OnPerfectDodgeStart);
        Messenger.AddListener("perfect_dodge_end", OnPerfectDodgeEnd);
        Messenger<DamageData>.AddListener("monster_receive_dmg", OnMonsterReceiveDamage);
        Messenger<MonsterCollisionData>.AddListener("player_get_hit", OnPlayerGetHit);
    }

    protected void OnDisable() {
        Messenger<PlayerAttack>.RemoveListener("player_begin_atk", OnPlayerBeginAttack);
        Messenger<Player.DodgeDirection>.RemoveListener("perfect_dodge_start", OnPerfectDodgeStart);
        Messenger.RemoveListener("perfect_dodge_end", OnPerfectDodgeEnd);
        Messenger<DamageData>.RemoveListener("monster_receive_dmg", OnMonsterReceiveDamage);
        Messenger<MonsterCollisionData>.RemoveListener("player_get_hit", OnPlayerGetHit);
    }

    protected override void OnBattleReady() {
        base.OnBattleReady();

        if(null != player && null != player.SwordCollider && null == m_playerCollisionData) {
            m_playerCollisionData = player.SwordCollider.gameObject.GetComponent<PlayerCollisionData>();
        }

        // Boss status chooses between the compounding multiplier path and the fixed direct-damage
        // path.
        m_bossBattle = null != monster && monster.Data != null && monster.Data.m_monsterData.isBoss;
    }

    protected override void PreCutsceneInitialization() {
        if(null != monster) {
            monster.Invincible = true;
        }
    }

    protected override void PostCutsceneInitialization() {
        if(null != monster) {
            monster.Invincible = false;
        }

        Transform swordBone = player.transform.FindInHierarchy("Sword_Bone");
        if(null != m_glowFxPrefab && null != swordBone) {
            m_glowFx = PlayerBuffFx.InstantiateFx(m_glowFxPrefab.gameObject, player, "Sword_Bone", TransformAttachMode.RETAIN_LOCAL_TRANSFORM);
            m_fxParticles = m_glowFx.gameObject.GetComponentsInChildren<ParticleSystem>();

            if(m_fxParticles != null) {
                m_defaultParticleSizes = new float[m_fxParticles.Length];
                for(int i = 0; i < m_fxParticles.Length; i++) {
                    m_defaultParticleSizes[i] = m_fxParticles[i].startSize;
                }
            }
        }
    }

    private void OnPerfectDodgeStart(Player.DodgeDirection p_dir) {
        if(m_skillTriggered) {
            m_powerUpCharge++;
            for(int i = 0; i < m_fxParticles.Length; i++) {
                if(null != m_fxParticles[i]) {
                    // With the default scale of 1.1, two charges give a start size of default * (1
                    // + 2.2), which is 3.2 times the default.
                    m_fxParticles[i].startSize = m_defaultParticleSizes[i] * (1F + m_particleScaleFactor * m_powerUpCharge);
                }
            }

            if(m_bossBattle) {
                // Power compounds per dodge. With the defaults, the first charge multiplies it by
                // 1.5 + 0.2 = 1.7 and the second by 1.5 + 0.8 = 2.3, giving 3.91.
                m_power *= m_basePower + m_powerUpPerCharge * m_powerUpCharge * m_powerUpCharge;
                m_specialAttack = true;
            }
            else {
                // Outside boss fights the special attack arms only once the charge reaches
                // m_maxCharge, the fourth dodge by default.
                m_specialAttack = m_powerUpCharge >= m_maxCharge;
            }
        }
    }

    private void OnPerfectDodgeEnd() {
        if(skillTriggered && null != skillTriggerLogic && null != m_playerCollisionData) {
            // This clears whatever OnPlayerBeginAttack applied. At full charge the whole power-up
            // resets; below it, charge and power are kept and only the special attack is disarmed.
            m_playerCollisionData.directDamage = 0;
            m_playerCollisionData.attack.multiplier = 1F;
            if(m_powerUpCharge >= m_maxCharge) {
                ResetPowerUpCharge();
            }
            else {
                m_specialAttack = false;
            }
        }
    }

    private void OnPlayerBeginAttack(PlayerAttack p_attack) {
        if(m_specialAttack) {
            if(m_bossBattle) {
                // Bosses take the accumulated power as the multiplier, while other monsters take
                // 999999 direct damage at a multiplier of 1.
                m_playerCollisionData.attack.multiplier = m_power;
            }
            else {
                m_playerCollisionData.directDamage = 999999;
                m_playerCollisionData.attack.multiplier = 1F;
            }
        }
    }

    private void OnMonsterReceiveDamage(DamageData p_damage) {
        // At full charge each damage event spawns a geyser on the player and restores the particle
        // sizes, and the charge count is left as it is here.
        if(m_powerUpCharge >= m_maxCharge) {
            if(null != m_geyserFxPrefab) {
                SelfDestroy geyser = Instantiate(m_geyserFxPrefab) as SelfDestroy;
                if(null != geyser) {
                    geyser.transform.AttachTo(player.transform, TransformAttachMode.RETAIN_LOCAL_TRANSFORM);
                }
            }
            ResetParticleSize();
        }
    }

    private void OnPlayerGetHit(MonsterCollisionData p_collData) {
        if(!skillTriggered) {
            return;
        }

        // Taking a hit after the skill has triggered loses all charges and the accumulated power.
        ResetPowerUpCharge();
        ResetParticleSize();
    }

    private void ResetPowerUpCharge() {
        m_powerUpCharge = 0;
        m_power = 1F;
        m_specialAttack = false;
    }

    private void ResetParticleSize() {
        // Until the glow effect has been created there are no particles to restore.
        if(m_fxParticles == null) {
            return;
        }

        for(int i = 0; i < m_fxParticles.Length; i++) {
            if(null != m_fxParticles[i]) {
                m_fxParticles[i].startSize = m_defaultParticleSizes[i];
            }
        }
    }
}
