/*
 * Burn-and-explode logic shared by both Wing Chicken skills, starting disabled until a skill
 * enables it. While enabled it listens for battle ready, perfect block and cutscene start. On
 * battle ready it gets the monster flame logic and creates a flame effect sized by the enemy's
 * weight group and attached to the enemy. Burn sets the flame logic's damage values and starts the
 * logic and the effect; a perfect block during a burn spawns an explosion carrying
 * explosionDamage, ends the damage burn, and shakes the camera when the explosion calls back.
 */
using System;
using UnityEngine;

public class WingChickenArmorSkillLogic : MonoBehaviour {
	public FlameFx m_smallFlameFxPrefab;
	public FlameFx m_largeFlameFxPrefab;
	public Explosion m_explosionPrefab;
	private GameObject m_explosion;

	/// <summary>
	/// Set by the owning skills from the monster's max HP; read when a perfect block spawns the
	/// explosion.
	/// </summary>
	public float explosionDamage {
		get;
		set;
	}

	private MonsterFlameLogic m_flameLogic;
	private MonsterFlameFx m_flameFx;
	private BattleCamera m_battleCamera;
	private CameraShakeData m_shakeData;

	public bool isBurning {
		get {
			return null != m_flameFx && m_flameFx.enabled;
		}
	}

	private void Awake() {
		m_battleCamera = FindObjectOfType(typeof(BattleCamera)) as BattleCamera;
		// Listeners are only added in OnEnable, so messages reach this component after a skill
		// enables it.
		enabled = false;
	}

	private void OnBattleReady() {
		if (null == m_flameLogic) {
			m_flameLogic = FlameLogic.FindOrCreateFlameLogic<MonsterFlameLogic>() as MonsterFlameLogic;
		}

		StageManager stageManager = SingletonComponent<StageManager>.Instance;
		// The flame effect is created once, and only when both prefabs are assigned.
		if (null != stageManager && null != stageManager.EnemyObject
			&& null == m_flameFx && null != m_smallFlameFxPrefab && null != m_largeFlameFxPrefab) {
			string weightGroup = stageManager.EnemyObject.GetComponent<Monster>().weightGroup;
			// A weight group of "s", in any case, gets the small flame; every other value gets the
			// large one.
			GameObject flameFxPrefab = weightGroup.Equals("s", StringComparison.OrdinalIgnoreCase) ? m_smallFlameFxPrefab.gameObject : m_largeFlameFxPrefab.gameObject;

			m_flameFx = FlameFx.FindOrCreateFlameFx<MonsterFlameFx>(stageManager.EnemyObject, flameFxPrefab);
			ShadowProjector shadowProjector = stageManager.EnemyObject.GetComponentInChildren<ShadowProjector>();
			if (null != shadowProjector) {
				m_flameFx.transform.parent = shadowProjector.m_reference;
			}
			// Zeroed relative to the shadow projector reference when one exists, otherwise
			// relative to the parent FindOrCreateFlameFx gave it.
			m_flameFx.transform.localPosition = Vector3.zero;
			m_flameFx.targetRenderers = stageManager.EnemyObject.GetComponentsInChildren<SkinnedMeshRenderer>();
			m_flameFx.monster = stageManager.EnemyObject.GetComponent<Monster>();
		}
	}

	private void OnEnable() {
		Messenger.AddListener("battle_ready", OnBattleReady);
		Messenger.AddListener("perfect_block", OnPerfectBlock);
		Messenger<CutsceneController.CutsceneType>.AddListener("cutscene_start", OnCutsceneStart);
	}

	private void OnDisable() {
		Messenger.RemoveListener("battle_ready", OnBattleReady);
		Messenger.RemoveListener("perfect_block", OnPerfectBlock);
		Messenger<CutsceneController .CutsceneType>.RemoveListener("cutscene_start",OnCutsceneStart );
	}

	private void OnCutsceneStart( CutsceneController.CutsceneType p_cutscene ) {
		if( m_explosion!= null ) {
			// Any live explosion and flame effect are removed so they do not show during the
			// cutscene.
			DestroyImmediate( m_explosion );
		}

		if( m_flameFx!= null ) {
			m_flameFx.OnBurnOut();
		}
	}

	public void Burn(GameObject p_target, PlayerData p_attackerData, float p_damageMul, float p_interval, float p_duration) {
		// Does nothing until OnBattleReady has created the effect and found the flame logic.
		if (null == m_flameFx || null == m_flameLogic) {
			return;
		}

		m_flameLogic.attackerData = p_attackerData;
		m_flameLogic.damageMultiplier = p_damageMul;
		m_flameLogic.duration = p_duration;
		m_flameLogic.damageInterval = p_interval;
		// m_flameFx.OnBurnOut is handed to the flame logic as its callback.
		m_flameLogic.Burn(m_flameFx.OnBurnOut);
		m_flameFx.Burn();
	}

	protected void OnPerfectBlock() {
		// Explodes only while the flame logic component is enabled.
		if (null == m_flameLogic || !m_flameLogic.enabled || null == m_explosionPrefab || null == m_flameFx) {
			return;
		}

		// A new explosion replaces the stored reference, so cutscene start destroys only the
		// latest one.
		m_explosion = Instantiate(m_explosionPrefab.gameObject) as GameObject;
		m_explosion.transform.parent = m_flameFx.transform.parent;
		m_explosion.transform.localPosition = Vector3.zero;

        m_shakeData = m_explosion.GetComponent<CameraShakeData>();

        Explosion explosion = m_explosion.GetComponent<Explosion>();
		if (null != explosion) {
			explosion.attackerData = m_flameLogic.attackerData;
			explosion.damage = explosionDamage;
			explosion.Explode(OnExplode);
		}

        // The damage burn ends here; the flame effect is restarted and then put out in OnExplode
        // when the explosion calls back.
        m_flameLogic.OnBurnOut();
        m_flameFx.Burn();
    }

    protected void OnExplode() {
        m_flameFx.OnBurnOut();
        m_battleCamera.ShakeCamera(m_shakeData);
    }
}
