/*
 * Epic dragon armor assist that, at battle ready, borrows the friend's non-armor assist skill and
 * prepares a burn: a MonsterFlameLogic configured with monster-flagged attacker data built from
 * the friend, and a flame effect on the monster. On trigger it runs the borrowed assist, or the
 * normal attack when that assist's type is None, then starts both the burn logic and the flame
 * effect, with the effect's burn-out passed to the logic as its callback.
 */
using UnityEngine;

public class EpicDragonArmorAssistSkill : FriendAssistNormalAttack, ArmorSetSkill {
    #region Monobehaviour functions

    [SerializeField] MonsterFlameFx m_flameFxPrefab = null;

    FriendAssistSkill m_friendAssistLogic = null;
    MonsterFlameLogic m_flameLogic = null;
    MonsterFlameFx m_flameFx = null;
    bool m_skillTriggered = false;

    #endregion

    #region Variables

    [SerializeField] string m_setName = string.Empty;
    [SerializeField] float m_duration = 5f;
    [SerializeField] float m_damageInterval = 1f;
    
    #endregion

    #region Implementation

    public override SkillEnum.AssistSkill assistSkillType {
        get {
            if (m_friendAssistLogic != null) {
                return m_friendAssistLogic.assistSkillType;
            } else {
                return SkillEnum.AssistSkill.None;
            }
        }
    }

    /// <summary>
    /// Always EpicDragon, whatever is serialized on the object.
    /// </summary>
    public SkillEnum.ArmorSetSkill armorSkillType {
        get {
            return SkillEnum.ArmorSetSkill.EpicDragon;
        }
    }

    public override string spriteName {
        get {
            if (string.IsNullOrEmpty(m_spriteName)) {
                return m_friendAssistLogic != null ? m_friendAssistLogic.spriteName : string.Empty;
            }

            return m_spriteName;
        }
    }

    public override string darkSpriteName {
        get {
            if (string.IsNullOrEmpty(m_spriteName)) {
                return m_friendAssistLogic != null ? m_friendAssistLogic.darkSpriteName : string.Empty;
            }

            return m_darkSpriteName;
        }
    }

    #endregion

    #region Skill override functions

    protected override void OnBattleReady() {
        base.OnBattleReady();
        if (!enabled) {
            return;
        }

        SkillSystem skillSystem = SkillSystem.Instance;
        if (skillSystem != null) {
            foreach (Skill skill in skillSystem.skills) {
                // Armor set skills are skipped so the search cannot return this skill; the first
                // friend assist skill the friend has wins.
                if (skill == null || skill is ArmorSetSkill) { continue; }
                if (friendData != null && skill is FriendAssistSkill && skill.DoesCharacterHaveSkill(friendData)) {
                    m_friendAssistLogic = (FriendAssistSkill)skill;
                    break;
                }
            }
        }

        // Find the existing burn logic.
        if (null == m_flameLogic) {
            // Looked up only while the field is null, so later battle-ready calls reuse the same
            // burn logic.
            m_flameLogic = FlameLogic.FindOrCreateFlameLogic<MonsterFlameLogic>() as MonsterFlameLogic;
        }

        if (null != m_flameLogic && null != friendData) {
            // The attacker is a new PlayerData built from friendData, then marked as a monster and
            // given this monster's element.
            m_flameLogic.attackerData = new PlayerData(friendData);
			m_flameLogic.attackerData.m_isMonster = true;
			m_flameLogic.attackerData.MonsterElement = this.monster.Data.MonsterElement;
            m_flameLogic.damageInterval = m_damageInterval;
            m_flameLogic.duration = m_duration;
            m_flameLogic.dealDirectDamage = true;
            // Per-tick multiplier from friend level: level 20, interval 1 and duration 5 give 20 ×
            // 1 × 0.1 / 5 = 0.4, so a longer duration lowers each tick.
            m_flameLogic.damageMultiplier = friendData.Level * m_damageInterval * 0.1f / m_duration;
        }

        // Find the existing burn effect.
        if (null != monster && null == m_flameFx && null != m_flameFxPrefab) {
            m_flameFx = FlameFx.FindOrCreateFlameFx<MonsterFlameFx>(monster.gameObject, m_flameFxPrefab.gameObject);
            ShadowProjector shadowProjector = monster.gameObject.GetComponentInChildren<ShadowProjector>();
            if (null != shadowProjector) {
                // When the monster has a ShadowProjector child, the effect is parented to its
                // reference, and the zero local position then centers it there.
                m_flameFx.transform.parent = shadowProjector.m_reference;
            }
            m_flameFx.transform.localPosition = Vector3.zero;
            // The effect targets every skinned mesh renderer under the monster.
            m_flameFx.targetRenderers = monster.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
            m_flameFx.monster = monster.gameObject.GetComponent<Monster>();
        }
    }
    
    public override void OnSkillTrigger() {
        // With nothing borrowed, neither the assist nor the normal attack runs; only the burn
        // below can happen.
        if (m_friendAssistLogic != null ) {
            if (m_friendAssistLogic.assistSkillType != SkillEnum.AssistSkill.None)
            {
                m_friendAssistLogic.OnSkillTrigger();
            }
            else
            {
                base.OnSkillTrigger();
            }
        }

        // The burn starts only when both the logic and the effect exist.
        if (null != m_flameLogic && null != m_flameFx) {
            m_flameLogic.Burn(m_flameFx.OnBurnOut);
            m_flameFx.Burn();
        }

        m_skillTriggered = true;
    }

    #endregion

    #region ArmorSkill implementation

    public bool skillTriggered { get { return m_skillTriggered; } }

    public override bool DoesCharacterHaveSkill(PlayerData p_data) {
        // An empty set name never qualifies.
        bool setValid = !string.IsNullOrEmpty(m_setName) && p_data.IsEquipingFullSet(m_setName);
        return setValid;
    }

    #endregion
}
