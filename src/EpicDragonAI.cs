/*
 * Runs the AI for a boss dragon that moves between flying, ground and final phases, and switches
 * its attacks, idles, turning and fire effects by phase. Start enters the flying phase. Damage
 * taken while flying adds up until it passes a set share of max HP, which drops the dragon to the
 * ground and starts a rest timer. UpdateGlobal polls that timer and starts the Fly coroutine,
 * which suspends cutscenes and skills until the monster can idle and then takes off again. The
 * final phase swaps in a separate HP pool that OnBattleInit held back from the first bar. OnDead
 * restores the full max HP.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EpicDragonAI : AIController
{
	/// <summary>
	/// NONE is the state from construction until Start assigns FLYING.
	/// </summary>
	public enum Phase
	{
		NONE = -1,
		FLYING,
		GROUND,
		FINAL,
	}
	private const string PARAMETER_FILE = "Mob07Parameters";
	private const string LEVEL = "LEVEL";
	private const string RAPID_FIRE_CHANCE = "RAPID_FIRE_CHANCE";
	private const string FLYING_FLAME_THROWER_CHANCE = "FLYING_FLAME_THROWER_CHANCE";
	private const string GROUND_FLAME_THROWER_COMBO_TRIGGER = "GROUND_FLAME_THROWER_COMBO_TRIGGER";
	private const string FLYING_PHASE_HP = "FLYING_PHASE_HP";
	private const string FLYING_REST_TIME = "FLYING_REST_TIME";
	private const string FINAL_PHASE_HP = "FINAL_PHASE_HP";

	private static readonly float[] ms_phaseTriggers = new float[] { 1f, .92f, .15f };
	public static float[] PHASE_HP_TRIGGERS
	{
		get
		{
			return ms_phaseTriggers;
		}
	}

	[SerializeField] EpicDragonFireBall m_fireBallPrefab = null;
	[SerializeField] DragonFireBreath m_flyingFireBreath = null;
	[SerializeField] DragonFireBreath m_groundFireBreath = null;
	[SerializeField] float m_flyingIdleMin = .5f;
	[SerializeField] float m_flyingIdleMax = 2f;
	[SerializeField] float m_rapidFireChance = .65f;
	[SerializeField] float m_flameThrowerChance = .15f;
	[SerializeField] float m_flyingFireballRotatingSpeed = 10f;
	[SerializeField] float m_flyingFireBreathRotatingSpeed = 3f;
	[SerializeField] float m_groundFireBreathRotatingSpeed = 3f;
	[SerializeField] float m_fallingCollisionRadius = 9.5f;
	[SerializeField] float m_groundFireBreathComboHpTrigger = .3f;
	[SerializeField] float m_flyingHpPercent = .05f;
	[SerializeField] float m_flyingRestTime = 45f;
	[SerializeField] float m_finalPhaseHp = .25f;
	private bool m_interuptable = true;

	private NBTimer m_flyingRestTimer = null;
	private float m_damageReceived = 0f;
	private Phase m_phase = Phase.NONE;
	private float m_maxHp = 0f;
	private EpicDragon m_dragon = null;

	/// <summary>
	/// The setter has no same-value check, so assigning the current phase runs its side effects
	/// again. Each effect runs before the field is updated, then every phase change is broadcast to
	/// listeners.
	/// </summary>
	public Phase phase
	{
		get { return m_phase; }
		set
		{
			switch (value)
			{
				case Phase.FLYING:
					StartCoroutine(m_dragon.TakeOff());
					m_damageReceived = 0;
					break;
				case Phase.GROUND:
					m_flyingRestTimer.CountDown(m_flyingRestTime);
					break;
				// Enlarges the body collider for the fallen dragon and replaces the HP pool with
				// the final-phase amount that OnBattleInit withheld from max HP.
				case Phase.FINAL:
					((SphereCollider)m_monster.bodyCollider).radius = m_fallingCollisionRadius;
					m_monster.Data.MaxHp = m_finalPhaseHp;
					m_monster.Data.Hp = m_finalPhaseHp;
					break;
			}

			m_phase = value;
			Messenger<Phase>.Invoke("epicdragon_phase_change", value);
		}
	}

	#region Unity events

	protected override void Awake()
	{
		base.Awake();

		m_dragon = (EpicDragon)m_monster;

		// A per-instance countdown for the grounded rest. OnDisable pauses it and OnEnable resumes
		// it while in the ground phase.
		m_flyingRestTimer = gameObject.AddComponent<NBTimer>();
		m_flyingRestTimer.Name = "Flying Rest Timer";

		Messenger<DamageData>.AddListener("monster_receive_dmg", OnReceiveDamage);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		Messenger<DamageData>.RemoveListener("monster_receive_dmg", OnReceiveDamage);
	}

	protected override void Start()
	{
		base.Start();

		phase = Phase.FLYING;
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		if (phase == Phase.GROUND)
		{
			m_flyingRestTimer.Pause(false);
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		StopFireBreath();
		// m_interuptable is false only while Fly is running. Disabling mid-flight would otherwise
		// leave the cutscene controller switched off.
		if (!m_interuptable)
		{
			m_interuptable = true;

			if (null != SingletonComponent<CutsceneController>.Instance)
			{
				SingletonComponent<CutsceneController>.Instance.enabled = true;
			}
		}

		if (phase == Phase.GROUND)
		{
			m_flyingRestTimer.Pause(true);
		}
	}
	#endregion

	#region AIController methods implementation

	protected override void OnBattleInit()
	{
		base.OnBattleInit();

		DragonFireBreath[] list = gameObject.GetComponentsInChildren<DragonFireBreath>();
		for (int i = 0; i < list.Length; i++)
		{
			if (null != list[i])
			{
				list[i].player = m_player;
				list[i].monster = m_monster;
			}
		}

		LoadMonsterParameters();

		//To create falling animation
		m_maxHp = m_monster.Data.MaxHp;
		// For example, with MaxHp 2000 and a final-phase share of 25, LoadMonsterParameters gives
		// m_finalPhaseHp 500, so the first bar becomes 1500/1500. The falling phase then starts
		// with its own 500.
		m_monster.Data.MaxHp -= m_finalPhaseHp;
		m_monster.Data.Hp = m_monster.Data.MaxHp;
	}

	protected override void OnCutsceneStart(CutsceneController.CutsceneType p_type)
	{
		base.OnCutsceneStart(p_type);

		StopFireBreath();
	}

	protected override void OnCutsceneEnd(CutsceneController.CutsceneType p_type)
	{
		base.OnCutsceneEnd(p_type);

		if (null == m_monster)
			return;

		if (p_type == CutsceneController.CutsceneType.EPICDRAGON_FINAL_PHASE)
		{
			m_monster.AnimPlayer.Play("Glide_Idle");
		}
	}

	protected override void OnDead()
	{
		base.OnDead();

		// Puts back the max HP saved before the final-phase share was subtracted, and shows zero
		// HP.
		m_monster.Data.MaxHp = m_maxHp;
		m_monster.Data.Hp = 0;
	}

	protected override string DetermineAttackAnim(MonsterAttack.Type p_attackType)
	{
		string anim = string.Empty;
		if (phase == Phase.FLYING)
		{
			// The two chances are stacked on one roll. With rapid .65 and flamethrower .15, a roll
			// of .70 becomes .05 and picks the flamethrower, while .90 becomes .25 and falls
			// through to a single fireball.
			float random = Random.Range(0f, 1f);
			if (random < m_rapidFireChance)
			{
			    anim = "Flight_Att_Fireball_Rapid";
			}
			else
			{
				random -= m_rapidFireChance;
			    if (random < m_flameThrowerChance)
			    {
			        anim = "Flight_Att_FlameThrower";
			    }
			    else
			    {
			        anim = "Flight_Att_Fireball";
			    }
			}
		}
		else if (phase == Phase.FINAL)
		{
			anim = EpicDragon.GLIDE_ATTACK_ANIMS.RandomElement();
		}
		else
		{
			anim = base.DetermineAttackAnim(p_attackType);
		}

		return anim;
	}

	protected override void OnDamageWindow()
	{
		base.OnDamageWindow();
		if (m_monster.CurrentAttack == null)
			return;

		MonsterAttack attack = m_monster.CurrentAttack;
		if (EpicDragon.IsFireBreathAttack(attack))
		{
			Transform source = gameObject.transform.FindInHierarchy(attack.attackPoint);
			BreathFire(source, m_player.BodyCollider.transform);
		}
		else if (EpicDragon.IsFireBallAttack(attack))
		{
			SpitFireBall(m_monster.CurrentAttack);
		}
	}
	protected override void OnWindDown()
	{
		base.OnWindDown();

		if (m_monster.CurrentAttack == null)
			return;

		if (EpicDragon.IsFireBreathAttack(m_monster.CurrentAttack))
		{
			StopFireBreath();
		}
	}

	void OnReceiveDamage(DamageData p_damage)
	{
		if (phase == Phase.FLYING)
		{
			// Damage is added as a fraction of the reduced max HP. With MaxHp 1500 and a threshold
			// of .05, a total of 75 damage grounds the dragon, but only while its HP is still
			// greater than this hit's damage.
			m_damageReceived += p_damage.finalDamage / m_monster.Data.MaxHp;
			if (m_damageReceived >= m_flyingHpPercent && m_monster.Data.Hp > p_damage.finalDamage)
			{
				phase = Phase.GROUND;
			}
		}
	}

	protected override void OnFinishAttack()
	{
		base.OnFinishAttack();

		StopFireBreath();
	}

	protected override void RandomIdleTime(string p_callback)
	{
		if (phase == Phase.FLYING)
		{
			// Flying idles use their own serialized min/max range instead of the base class range.
			float time = Random.Range(m_flyingIdleMin, m_flyingIdleMax);
			m_idleTimer.CountDown(time, p_callback);
		}
		else
		{
			base.RandomIdleTime(p_callback);
		}
	}

	#endregion

	protected override void OnAnimEnded(string p_anim)
	{
		if (m_monster == null
			|| m_monster.CurrentState == Monster.State.Cutscene
			|| m_monster.Data == null
			|| m_monster.Data.Hp == 0f)
			return;

		// With the AI disabled, idle animations still resume when the player is dead or moving, so
		// the dragon does not freeze on its last frame.
		if (!enabled)
		{
			if (m_player.Data.Hp == 0
				|| m_player.IsMoving())
			{
				RandomIdleAnim(.3f);
			}

			return;
		}

		Monster.State state = m_monster.CurrentState;
		switch (state)
		{
		case Monster.State.Idle:
			if (NeedToPlayIdleAnim()
				&& !m_dragon.IsPlayingIdleAnimation())
			{
				RandomIdleAnim(.3f);
			}
			break;
		}
	}

	IEnumerator Fly()
	{
		// Takes off from the ground once the rest timer ends. If a cutscene is playing it gives up
		// at once, and UpdateGlobal will try again on a later frame.
		CutsceneController cutsceneController = SingletonComponent<CutsceneController>.Instance;
		if (null != cutsceneController)
		{
			if (cutsceneController.Playing)
				yield break;
			cutsceneController.enabled = false;
		}

		m_interuptable = false;
		m_monster.Invincible = true;
		BattleUtils.EnableSkills(false, this);

		// Pending combo attacks are cleared each frame so the monster can reach a state where it
		// is allowed to idle.
		while (!m_monster.CanBecomeIdle())
		{
			if (m_comboList.Count > 0)
			{
				m_comboList.Clear();
			}
			yield return null;
		}

		// The takeoff is skipped if the player died or the phase changed while waiting, but
		// invincibility, cutscenes and skills are still restored.
		if (m_player.Data.Hp > 0 && phase == Phase.GROUND)
		{
			m_monster.Idle();
			phase = Phase.FLYING;
		}
		m_monster.Invincible = false;

		if (null != cutsceneController)
		{
			cutsceneController.enabled = true;
		}

		BattleUtils.EnableSkills(true, this);

		m_interuptable = true;
	}

	void RandomIdleAnim(float p_fadeLength)
	{
		if (null != m_dragon && m_dragon.takingOff)
			return;

		if (phase == Phase.FLYING)
		{
			m_dragon.AnimPlayer.Play(EpicDragon.RandomFlyingIdleAnim(), p_fadeLength);
		}
		else if (phase == Phase.FINAL)
		{
			m_dragon.AnimPlayer.Play("Glide_Idle", p_fadeLength);
		}
		else
		{
			m_dragon.RandomIdleAnim(p_fadeLength, false);
		}
	}

	void SpitFireBall(MonsterAttack p_attack)
	{
		// Does nothing without a current attack or a prefab. If the attack point is not found, the
		// fireball keeps the prefab's spawn position.
		if (p_attack != null && null != m_fireBallPrefab)
		{
			EpicDragonFireBall fireBall = Instantiate(m_fireBallPrefab) as EpicDragonFireBall;

			Transform source = gameObject.transform.FindInHierarchy(p_attack.attackPoint);
			if (null != source)
			{
				fireBall.transform.position = source.position;
			}

			MonsterCollisionData data = fireBall.monsterCollisionData;
			data.attackerData = m_monster.Data;
			data.attacker = gameObject;
			data.attack = new MonsterAttack(m_monster.CurrentAttack);

			// The player position is moved into the dragon's local space and its local x is
			// zeroed, so the fireball aims straight along the dragon's facing at the player's
			// height and depth.
			Vector3 target = transform.InverseTransformPoint(m_player.BodyCollider.transform.position);
			target.x = 0;
			fireBall.target = transform.TransformPoint(target);
			fireBall.gameObject.tag = "Enemy";
		}
	}

	void BreathFire(Transform p_root, Transform p_target)
	{
		if (phase == Phase.FLYING
			&& null != m_flyingFireBreath)
		{
		   	m_flyingFireBreath.Emit(p_root, p_target);
		}
		else if (phase == Phase.GROUND
			&& null != m_groundFireBreath)
		{
			m_groundFireBreath.Emit(p_root, p_target);
		}
	}

	void StopFireBreath()
	{
		if (null != m_flyingFireBreath)
		{
			m_flyingFireBreath.Stop();
		}
		if (null != m_groundFireBreath)
		{
			m_groundFireBreath.Stop();
		}
	}

	protected override void UpdateGlobal()
	{
		if (!m_interuptable)
			return;

		if (phase == Phase.GROUND)
		{
			// A counter of zero means the rest countdown has run out. Fly then sets m_interuptable
			// false, which stops this branch from starting it again.
			if (m_flyingRestTimer.Counter == 0)
			{
				StartCoroutine(Fly());
			}
		}
		else if (phase == Phase.FINAL)
		{
			// In the final phase the dragon is pinned to its parent's origin and rotation every
			// update.
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
		}

		base.UpdateGlobal();
	}

	protected override void TrackPlayer()
	{
		if (phase != Phase.FINAL)
		{
			base.TrackPlayer();
		}
	}

	protected override void _TrackPlayerWhileAttacking(float p_trackablePeriod)
	{
		if (phase == Phase.FINAL)
			return;

		float angleMagnitude = Mathf.Abs(m_playerAngle);
		if (m_monster.CurrentAttack.animationName == "Flight_Att_FlameThrower"
			|| m_monster.CurrentAttack.animationName == "Att_FlameThrower")
		{
			// This guard also keeps the sign division below from dividing by zero.
			if (angleMagnitude > .001f)
			{
				float rotatingSpeed = 0f;
				if (phase == Phase.FLYING)
				{
					rotatingSpeed = EpicDragon.IsFireBallAttack(m_monster.CurrentAttack) ? m_flyingFireballRotatingSpeed : m_flyingFireBreathRotatingSpeed;
				}
				else
				{
					rotatingSpeed = EpicDragon.IsFireBallAttack(m_monster.CurrentAttack) ? m_flyingFireballRotatingSpeed : m_groundFireBreathRotatingSpeed;
				}

				// m_playerAngle divided by its magnitude is ±1, so each frame turns rotatingSpeed
				// × deltaTime degrees toward the player. For example, 3 × 0.02 gives 0.06 degrees.
				float movement = rotatingSpeed * Time.deltaTime * (m_playerAngle / Mathf.Abs(m_playerAngle));
				Vector3 euler = transform.eulerAngles;
				if (angleMagnitude < movement)
				{
					euler.y += m_playerAngle;
				}
				else
				{
					euler.y += movement;
				}

				if (euler.IsValidVector())
				{
					transform.eulerAngles = euler;
				}

				return;
			}
		}

		base._TrackPlayerWhileAttacking(p_trackablePeriod);
	}

	protected override bool ChangeBehavior(string newBehavior)
	{
		if (base.ChangeBehavior(newBehavior))
		{
			// The special combo is offered only outside the final phase once the HP fraction is at
			// or below the loaded trigger, such as .30 from a stored 30.
			if (phase != Phase.FINAL
				&& m_monster.Data.HpPercent <= m_groundFireBreathComboHpTrigger)
			{
				m_behavior.hasSpecialAttack = true;
			}
			else
			{
				m_behavior.hasSpecialAttack = false;
			}

			return true;
		}
		else
		{
			return false;
		}
	}

	protected void LoadMonsterParameters()
	{
		ParameterManager parameterManager = SingletonComponent<ParameterManager>.Instance;
		if (parameterManager == null)
			return;

		if (null == m_monster || m_monster.Data == null)
			return;
		NBBinaryFormat binaryFormat = parameterManager.GetParametersFor(PARAMETER_FILE);
		int monsterLevel = m_monster.Data.Level;
		// The chances, combo trigger and flying-damage share are stored as percents and scaled to
		// fractions. The rest time is used as stored.
		m_rapidFireChance = binaryFormat.GetDataGeneric<float>(monsterLevel, RAPID_FIRE_CHANCE) * .01f;
		m_flameThrowerChance = binaryFormat.GetDataGeneric<float>(monsterLevel, FLYING_FLAME_THROWER_CHANCE) * .01f;
		m_groundFireBreathComboHpTrigger = binaryFormat.GetDataGeneric<float>(monsterLevel, GROUND_FLAME_THROWER_COMBO_TRIGGER) * .01f;
		m_flyingHpPercent = binaryFormat.GetDataGeneric<float>(monsterLevel, FLYING_PHASE_HP) * .01f;
		m_flyingRestTime = binaryFormat.GetDataGeneric<float>(monsterLevel, FLYING_REST_TIME);
		m_finalPhaseHp = binaryFormat.GetDataGeneric<float>(monsterLevel, FINAL_PHASE_HP);
		// The final-phase HP is stored as a percent of the level's max HP and becomes an absolute
		// amount here, for example 25 × 2000 × 0.01 = 500.
		m_finalPhaseHp *= m_monster.Data.MaxHp * 0.01f;
	}
}
