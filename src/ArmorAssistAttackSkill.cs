/*
 * Armor-set attack skill that, once the battle is ready, borrows the first non-armor friend assist
 * skill owned by friend slot 0 and forwards its assist type, sprites and trigger to it. When the
 * borrowed assist is MassiveDamage, this skill's own collision data carries the friend's assist
 * value as direct damage instead of forwarding. OnBattleReady has to run before OnSkillTrigger or
 * the properties are useful; until then the assist type reads None and an unset sprite name reads
 * empty.
 */
using UnityEngine;

// This skill uses friend assists.
public class ArmorAssistAttackSkill : FriendAssistNormalAttack, ArmorSetSkill {
    #region Monobehaviour functions

    protected override void OnBattleReady() {
        base.OnBattleReady();

        if (!enabled) {
            return;
        }

        SkillSystem skillSystem = SkillSystem.Instance;
		StageManager stageManager = StageManager.Instance;

		PlayerData playerData = null;
		if(stageManager != null) {
			playerData = stageManager.GetFriendData(0);
		}

        if (enabled && skillSystem != null) {
            foreach (Skill skill in skillSystem.skills) {
                // Armor set skills are skipped so the search can never return this skill or
                // another armor set skill.
                if (skill == null || skill is ArmorSetSkill) {
                    continue;
                }

                // With no friend data the condition is false for every skill, so nothing is
                // borrowed; otherwise the first match in skill system order wins.
                if (playerData != null && skill is FriendAssistSkill && skill.DoesCharacterHaveSkill(playerData)) {
                    m_friendAssistLogic = (FriendAssistSkill)skill;
                    break;
                }
            }

            // Only MassiveDamage changes the collision data: direct damage becomes the friend's
            // assist value and the attack multiplier is set to 1.0.
            if (m_friendAssistLogic != null && m_friendAssistLogic.assistSkillType == SkillEnum.AssistSkill.MassiveDamage) {
                m_collData.directDamage = playerData.FriendAssistValue;
                m_collData.attack.multiplier = 1.0f;
            }
        }
    }

    #endregion

    #region Variables


    protected FriendAssistSkill m_friendAssistLogic = null;
    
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

    public SkillEnum.ArmorSetSkill armorSkillType {
        get {
            return m_armorSkill;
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

	#region ArmorSetSkill implementation
	protected bool m_skillTriggered = false;
	public bool skillTriggered { get { return m_skillTriggered; } }
	
	[SerializeField] protected string m_armourSetName = string.Empty;
    [SerializeField] protected SkillEnum.ArmorSetSkill m_armorSkill = SkillEnum.ArmorSetSkill.None;

    public override void OnSkillTrigger()
    {
        base.OnSkillTrigger();

        if(m_friendAssistLogic != null)
        {
            // MassiveDamage is not forwarded because its effect already lives in m_collData from
            // OnBattleReady, and None means there is nothing to forward.
            if (m_friendAssistLogic.assistSkillType != SkillEnum.AssistSkill.MassiveDamage 
                && m_friendAssistLogic.assistSkillType != SkillEnum.AssistSkill.None)
            {
                m_friendAssistLogic.OnSkillTrigger();
            }
        }

        // Set even when nothing was borrowed; skillTriggered reports it to armor set users.
        m_skillTriggered = true;
    }

	/// <summary>
	/// The owner qualifies only while wearing the full set named by m_armourSetName.
	/// </summary>
	public override bool DoesCharacterHaveSkill(PlayerData p_data){ return p_data.IsEquipingFullSet(m_armourSetName); }

	#endregion

}
