/*
 * Self-slot form of the Wing Chicken armor set skill. Once the player's HP fraction drops to 0.18
 * or below, Update starts TriggerSkill, which waits for the player's animation component, flags
 * the skill and plays its cutscene; a failed cutscene clears the flag so the skill can trigger
 * again. After the skill's cutscene ends a weapon buff effect is attached, and from then on each
 * qualifying hit on the monster may ignite it. Message listeners are added in Awake and removed in
 * OnDestroy.
 */
using UnityEngine;
using System.Collections;

public class WingChickenArmorPlayerSkill : PlayerSkill, ArmorSetSkill {
	public PlayerBuffFx m_weaponBuffFxPrefab;

	private WingChickenArmorSkillLogic m_skillLogic;
	private bool m_isSkillTriggered = false;
	private bool m_isTriggerPending = false;
	private PlayerBuffFx m_buffFx;

	/// <summary>
	/// Ignite chance 12% per hit; burn multiplier 0.25 every 1 s for 6 s; explosion 9% of the
	/// monster's max HP; trigger at an HP fraction of 0.18 or less.
	/// </summary>
	private float m_igniteChance = 0.12f;
	private float m_flameDamageMul = 0.25f;
	private float m_duration = 6f;
	private float m_interval = 1f;
	private float m_explosionDamageMul = 0.09f;
	private float m_skillTriggerParam = 0.18f;

	public override SkillEnum.SelfSkill selfSkillType {
		get {
			return SkillEnum.SelfSkill.None;
		}
	}

	public SkillEnum.ArmorSetSkill armorSkillType {
		get {
			return SkillEnum.ArmorSetSkill.WingChicken;
		}
	}

	public bool skillTriggered {
		get {
			return m_isSkillTriggered;
		}
	}

	public override bool DoesCharacterHaveSkill(PlayerData p_data) {
		bool enabled = p_data.IsEquipingFullSet(GLOBAL.WINGCHICKEN_SETNAME);
		return enabled;
	}

	protected override void Awake() {
		base.Awake();

		Messenger<PlayerCollisionData>.AddListener("monster_get_hit", OnMonsterGetHit);
		Messenger<CutsceneController.CutsceneType>.AddListener("cutscene_end",OnCutsceneEnd );
	}

	protected override void OnDestroy() {
		base.OnDestroy();

		Messenger<PlayerCollisionData>.RemoveListener("monster_get_hit", OnMonsterGetHit);
		Messenger<CutsceneController.CutsceneType>.RemoveListener("cutscene_end",OnCutsceneEnd );
	}

	protected override void OnBattleReady() {
		base.OnBattleReady();

		if (!enabled) {
			return;
		}

		if (null == m_skillLogic) {
			m_skillLogic = gameObject.GetComponent<WingChickenArmorSkillLogic>();
		}

		if (null != monster && null != m_skillLogic) {
			m_skillLogic.enabled = true;
			m_skillLogic.explosionDamage = monster.Data.MaxHp * m_explosionDamageMul;
		}
	}

	protected void OnMonsterGetHit(PlayerCollisionData p_collisionData) {
		// Hits before the skill triggers never ignite.
		if (!enabled || !m_isSkillTriggered) {
			return;
		}

		// A hit while the monster is already burning does not restart the burn.
		if (null == m_skillLogic || m_skillLogic.isBurning) {
			return;
		}

		if (null == p_collisionData || p_collisionData.attack == null || p_collisionData.attack.type == PlayerAttack.Type.None) {
			return;
		}

		// CompareTo at or below zero means the roll is at most 0.12: a roll of 0.05 ignites, 0.3
		// does not.
		if (Random.Range(0f, 1f).CompareTo(m_igniteChance) <= 0) {
			m_skillLogic.Burn(monster.gameObject, player.Data, m_flameDamageMul, m_interval, m_duration);
			m_skillLogic.explosionDamage = monster.Data.MaxHp * m_explosionDamageMul;
		}
	}

	protected void OnCutsceneEnd( CutsceneController.CutsceneType p_cutscene) {
		if( !enabled ) {
			return;
		}
		if( p_cutscene != CutsceneController.CutsceneType.SKILL_WINGCHICKEN_ARMOR_SELF ) {
			return;
		}

		//attach weapon buff
		if( null != player && m_weaponBuffFxPrefab != null ) {
			m_buffFx = PlayerBuffFx.InstantiateFx( m_weaponBuffFxPrefab.gameObject , player , "Sword_Bone_01" , TransformAttachMode.PARENT_ORIGIN ) ;
		}
	}

	protected void Update() {
		if (null == player || player.Data == null || player.Data.Hp == 0f) {
			return;
		}

		// m_isTriggerPending stops Update from starting another coroutine on every frame while the
		// first one waits.
		if (!m_isSkillTriggered && !m_isTriggerPending && player.Data.HpPercent <= m_skillTriggerParam) {
			CutsceneController cutsceneController = SingletonComponent<CutsceneController>.Instance;
			if (null != cutsceneController && cutsceneController.enabled) {
				m_isTriggerPending = true;
				StartCoroutine(TriggerSkill());
			}
		}
	}

	private IEnumerator TriggerSkill() {
		while (!player.animation.enabled) {
			yield return null;
		}
		// Cleared before the HP check, so a later frame may start the trigger again.
		m_isTriggerPending = false;

		if (null == player || player.Data == null || player.Data.Hp == 0f) {
			yield break;
		}

		// Set before the cutscene plays so Update cannot retrigger; OnCutsceneFailed sets it back
		// to false.
		m_isSkillTriggered = true;
		StartCoroutine(SingletonComponent<CutsceneController>.Instance.PlayCutscene(
			CutsceneController.CutsceneType.SKILL_WINGCHICKEN_ARMOR_SELF, OnCutsceneFailed));
	}

	private void OnCutsceneFailed(CutsceneController.CutsceneType p_cutscene) {
		if (p_cutscene != CutsceneController.CutsceneType.SKILL_WINGCHICKEN_ARMOR_SELF) {
			return;
		}

		m_isSkillTriggered = false;
	}
}
