/*
 * Assist-slot form of the Wing Chicken armor set skill: it wraps the friend's own assist skill and
 * adds a burn to it. On battle ready it enables the WingChickenArmorSkillLogic on the same object
 * and takes the first non-armor-set FriendAssistSkill that the friend qualifies for; that skill's
 * type and sprites are then reported as this one's. On trigger it runs that skill, or the base
 * attack when the type is Default, then starts the burn and sets the explosion damage from the
 * monster's max HP.
 */
using UnityEngine;

public class WingChickenArmorAssistSkill : FriendAssistNormalAttack, ArmorSetSkill {
	private WingChickenArmorSkillLogic m_skillLogic;
	private FriendAssistSkill m_friendAssistLogic;
	private bool m_skillTriggered = false;

	/// <summary>
	/// The friend's burn uses a 0.5 damage multiplier, ticking every 1 s for 12 s; the explosion
	/// deals 15% of max HP, so 10000 max HP gives 1500.
	/// </summary>
	private float m_flameDamageMul = 0.5f;
	private float m_duration = 12f;
	private float m_interval = 1f;
	private float m_explosionDamageMul = 0.15f;

	public override SkillEnum.AssistSkill assistSkillType {
		get {
			return (null != m_friendAssistLogic) ?
				m_friendAssistLogic.assistSkillType : SkillEnum.AssistSkill.None;
		}
	}

	public SkillEnum.ArmorSetSkill armorSkillType {
		get {
			return SkillEnum.ArmorSetSkill.WingChicken;
		}
	}

	public override string spriteName {
		get {
			if (!string.IsNullOrEmpty(m_spriteName)) {
				return m_spriteName;
			} else {
				return null != m_friendAssistLogic ? m_friendAssistLogic.spriteName : string.Empty;
			}
		}
	}

	public override string darkSpriteName {
		get {
			// The test is on m_spriteName, so m_darkSpriteName is only returned when the normal
			// sprite name is set.
			if (!string.IsNullOrEmpty(m_spriteName)) {
				return m_darkSpriteName;
			} else {
				return null != m_friendAssistLogic ? m_friendAssistLogic.darkSpriteName : string.Empty;
			}
		}
	}

	public bool skillTriggered {
		get {
			return m_skillTriggered;
		}
	}

	public override bool DoesCharacterHaveSkill(PlayerData p_data) {
		return p_data.IsEquipingFullSet(GLOBAL.WINGCHICKEN_SETNAME);
	}

	protected override void OnBattleReady() {
		base.OnBattleReady();

		if (!enabled) {
			return;
		}

		if (null == m_skillLogic) {
			m_skillLogic = gameObject.GetComponent<WingChickenArmorSkillLogic>();
		}

		if (null != m_skillLogic) {
			m_skillLogic.enabled = true;
		}

		SkillSystem system = SingletonComponent<SkillSystem>.Instance;

		if (system != null) {
			foreach (Skill logic in system.skills) {
				// Armor set skills are skipped so this skill is never chosen as its own wrapped
				// assist.
				if (logic == null || logic is ArmorSetSkill) {
					continue;
				}

				if (null != friendData && logic is FriendAssistSkill && logic.DoesCharacterHaveSkill(friendData)) {
					m_friendAssistLogic = (FriendAssistSkill)logic;
					break;
				}
			}
		}
	}

	public override void OnSkillTrigger() {
		if (null == m_skillLogic) {
			return;
		}

		// With no wrapped skill found, no assist attack runs and only the burn starts.
		if (null != m_friendAssistLogic) {
			if (m_friendAssistLogic.assistSkillType != SkillEnum.AssistSkill.Default) {
				m_friendAssistLogic.OnSkillTrigger();
			} else {
				base.OnSkillTrigger();
			}
		}

		// The burn is credited to the friend's data, not the player's.
		m_skillLogic.Burn(monster.gameObject, friendData, m_flameDamageMul, m_interval, m_duration);
		m_skillLogic.explosionDamage = monster.Data.MaxHp * m_explosionDamageMul;

		m_skillTriggered = true;
	}
}
