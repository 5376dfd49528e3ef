/*
 * Against the EpicDragon only, limits armour set skills in the final phase. At battle start it
 * collects and caches the skill system's ArmorSetSkill entries, disables itself when there are
 * none, and replays the last phase it received. When the final phase arrives, each armour set
 * skill stays enabled only if it has already triggered. The phase listener is tied to enable and
 * disable, so turning the component off also stops phase handling.
 */
using System.Collections.Generic;

public class DisableArmorSkillsInEpicDragonBattle : BattleLogic {
    protected override void OnBattleStart() {
        base.OnBattleStart();

        // Against any other monster the component keeps its current enabled state and does nothing
        // more.
        if (!(this.m_monster is EpicDragon)) {
            return;
        }

        SkillSystem skillSystem = SingletonComponent<SkillSystem>.Instance;
        // The list is built once and reused in later battles.
        if (this.m_armourSetSkills == null && null != SingletonComponent<SkillSystem>.Instance) {
            List<Skill> armourSetSkillList = new List<Skill>();
            for (int i = 0; i < skillSystem.playerSkills.Length; ++i) {
                if (skillSystem.playerSkills[i] is ArmorSetSkill) {
                    armourSetSkillList.Add(skillSystem.playerSkills[i]);
                }
            }
            this.m_armourSetSkills = armourSetSkillList.ToArray();
        }

        if (this.m_armourSetSkills.Length == 0) {
            this.enabled = false;
        }
        else if (!this.enabled) {
            this.enabled = true;
        }

        // Replays the stored phase, so a FINAL phase that arrived before this battle start is
        // applied again.
        this.OnPhaseChange(this.m_phase);
    }

    protected override void OnBattleEnd() {
        base.OnBattleEnd();
    }

    private void OnEnable() {
        Messenger<EpicDragonAI.Phase>.AddListener("epicdragon_phase_change", this.OnPhaseChange);
    }

    private void OnDisable() {
        Messenger<EpicDragonAI.Phase>.RemoveListener("epicdragon_phase_change", this.OnPhaseChange);
    }

    private void OnPhaseChange(EpicDragonAI.Phase p_phase) {
        if (p_phase == EpicDragonAI.Phase.FINAL) {
            for (int i = 0; i < this.m_armourSetSkills.Length; i++) {
                ArmorSetSkill skill = (ArmorSetSkill)this.m_armourSetSkills[i];
                // For example, a skill that has not triggered yet is switched off for the rest of
                // the fight, and one that has triggered stays on.
                this.m_armourSetSkills[i].enabled = skill.skillTriggered;
            }
        }
        this.m_phase = p_phase;
    }

    private Skill[] m_armourSetSkills = null;
    private EpicDragonAI.Phase m_phase = EpicDragonAI.Phase.NONE;
}
