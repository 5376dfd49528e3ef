/*
 * Drives the Hydra boss fight on top of the shared AI controller. It picks a difficulty tier from
 * health and shapes combo lists and attack animations around how many heads remain. When every
 * head is cut off, UpdateGlobal makes the monster fall and starts a five-second timer.
 * StartRecover then disables this AI while the recover roar runs, and OnFullyRecover re-enables it
 * with a forced combo opener. OnRage knocks the player back and runs them to their battle
 * position. The recover timer is paused whenever the component is disabled or a cutscene plays,
 * and reset on death.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class HydraAI : AIController
{
	/// <summary>
	/// Set in Awake by casting m_monster; it is null if the monster is not a Hydra.
	/// </summary>
	Hydra m_hydra;
	PlayerController m_playerController;
	/// <summary>
	/// One timer drives both the delayed StartRecover call and the one-second OnRageEnd call.
	/// </summary>
	NBTimer m_timer;
	/// <summary>
	/// Set on full recovery so the next combo opens with a combo attack; only DetermineAttackAnim
	/// clears it, when it substitutes a combo animation.
	/// </summary>
	bool m_comboAttack;

	protected override void Awake()
	{
		base.Awake();

		m_hydra = m_monster as Hydra;
		m_timer = gameObject.AddComponent<NBTimer>();
		m_timer.Name = "Recover Timer";
	}
	
	protected override void Start()
	{
		base.Start();
		gameObject.AddComponent<HydraDebugGUI>();
		
		m_playerController = ((Component) m_player).GetComponent<PlayerController>();
		
		mode = Mode.Normal;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	protected override MonsterDebugGUI InitDebugGUI()
	{
		return gameObject.AddComponent<HydraDebugGUI>();
	}

	protected override void FixedUpdate()
	{
		// Skipping the base tick while recovering keeps the AI from acting during the
		// fall-and-roar sequence.
		if (!m_hydra.IsRecovering)
		{
			base.FixedUpdate();
		}
	}

	void Update()
	{
		// Debug keys: keypad 0 to 3 set health to 100, 75, 50 or 25 percent; keypad 9, 7 and 8 cut
		// the left, right or middle head, and P cuts all three.
		if (Input.GetKeyDown(KeyCode.Keypad0))
		{
			m_monster.Data.HpPercent = 1.0f;
		}
		else if (Input.GetKeyDown(KeyCode.Keypad1))
		{
			m_monster.Data.HpPercent = 0.75f;
		}
		else if (Input.GetKeyDown(KeyCode.Keypad2))
		{
			m_monster.Data.HpPercent = 0.50f;
		}
		else if (Input.GetKeyDown(KeyCode.Keypad3))
		{
			m_monster.Data.HpPercent = 0.25f;
		}

		if (Input.GetKeyDown(KeyCode.Keypad9))
		{
			m_hydra.Heads[0].Hp = 0;
		}
		else if (Input.GetKeyDown(KeyCode.Keypad7))
		{
			m_hydra.Heads[1].Hp = 0;
		}
		else if (Input.GetKeyDown(KeyCode.Keypad8))
		{
			m_hydra.Heads[2].Hp = 0;
		}
		else if (Input.GetKeyDown(KeyCode.P))
		{
			for (int i = 0; i < 3; ++ i)
			{
				m_hydra.Heads[i].Hp = 0;
			}
		}
	}

	/// <summary>
	/// Each threshold includes its upper bound, so 0.6 falls in (0.5, 0.75] and gives Agressive
	/// with 5-hit combos and advance attacks only. Health of 0 or below, or above 1, switches to
	/// the DEAD behavior.
	/// </summary>
	protected override void UpdateBehavior(float p_hp)
	{
		if (p_hp > 0.0f && p_hp <= 0.25f)
		{
			m_mode = Mode.Extreme;
			m_behavior.comboCount = 7;
			m_behavior.hasAdvanceAttack = true;
			m_behavior.hasSpecialAttack = true;
		}
		else if (p_hp > 0.25f && p_hp <= 0.5f)
		{
			m_mode = Mode.Brutal;
			m_behavior.comboCount = 6;
			m_behavior.hasAdvanceAttack = true;
			m_behavior.hasSpecialAttack = true;
		}
		else if (p_hp > 0.5f && p_hp <= 0.75f)
		{
			m_mode = Mode.Agressive;
			m_behavior.comboCount = 5;
			m_behavior.hasAdvanceAttack = true;
			m_behavior.hasSpecialAttack = false;
		}
		else if (p_hp > 0.75f && p_hp <= 1.0f)
		{
			m_mode = Mode.Normal;
			m_behavior.comboCount = 4;
			m_behavior.hasAdvanceAttack = false;
			m_behavior.hasSpecialAttack = false;
		}
		else
		{
			ChangeBehavior("DEAD");
		}
	}

	protected override void UpdateGlobal()
	{
		base.UpdateGlobal();

		// A dead Hydra must not start recovering, so any pending recover countdown is dropped.
		if (m_monster.Data.Hp == 0f)
		{
			if (m_timer.Counter > 0f)
			{
				m_timer.Reset();
			}
			return;
		}

		// The Fall-state check stops this from firing again on every tick once the fall has begun.
		if (m_hydra.IsAllHeadCutOff() && m_hydra.CurrentState != Monster.State.Fall)
		{
			for (int i = 0 ; i < 3 ; ++ i)
			{
				// Disabling the heads pauses their regen timers, so they stay cut off until the
				// recovery sequence brings them back.
				m_hydra.Heads[i].enabled = false;
			}

			m_comboList.Clear();
			m_timer.CountDown(5f, "StartRecover");
			m_hydra.Fall("Falldown");
		}
	}

	protected override void PrepareComboString(int p_comboCount)
	{
		if (m_behavior.name == "DEAD")
		{
			return;
		}

		// Override combo string
		// For brutal and extreme mode, include signature attack
		bool specialAttack = m_behavior.hasSpecialAttack;
		// The base builder runs with special attacks off so it never inserts its own; the flag is
		// restored right after, so other code still sees the tier's setting.
		m_behavior.hasSpecialAttack = false;
		base.PrepareComboString(m_behavior.comboCount);
		m_behavior.hasSpecialAttack = specialAttack;

		switch (m_mode)
		{
		case Mode.Brutal:
		case Mode.Extreme:
			// In Brutal and Extreme, a coin flip turns the last hit of the combo into a signature
			// attack.
			if (Random.Range(0, 2) == 0)
			{
				m_comboList[m_comboList.Count - 1] = MonsterAttack.Type.Signature;
			}
			break;
		}

		if (m_comboAttack)
		{
			m_comboList[0] = MonsterAttack.Type.Combo;
		}
	}

	protected override string DetermineAttackAnim(MonsterAttack.Type p_attackType)
	{
		// Signature attacks use the special animation set only while all three heads are attached;
		// otherwise they fall through to the normal choice.
		if (p_attackType == MonsterAttack.Type.Signature && m_hydra.GetNumHeadLeft() == 3)
		{
			return m_monster.SpecialAttackAnimations.RandomElement();
		}
		
		string result = base.DetermineAttackAnim(p_attackType);
		
		bool shouldSkip = false;
		
		bool isComboAttack = System.Array.IndexOf(m_hydra.ComboAttackAnims, result) >= 0;
		// A pending combo opener forces a random combo animation and bypasses the
		// head-availability filter below.
		if (m_comboAttack && !isComboAttack)
		{
			result = m_hydra.ComboAttackAnims.RandomElement();
			m_comboAttack = false;
			shouldSkip = true;
		}
		
		if (!shouldSkip)
		{
			List<string> availableAttacks = m_hydra.GetAvailableAttacks();
			// An animation that needs a missing head is swapped for a random one that the
			// remaining heads can perform.
			if (availableAttacks.IndexOf(result) < 0)
			{
				result = availableAttacks.RandomElement();
			}
		}

		Dbg.Log("DetermineAttackAnim: " + result, Dbg.NBLogType.COMMON_LOG);
		
		return result;
	}

	protected override void _Attack(MonsterAttack p_attack)
	{
		// Signature attacks are rebuilt from scratch with knock speed 8 and a freshly chosen
		// animation; every other attack has its knock-back removed.
		if (p_attack.type == MonsterAttack.Type.Signature)
		{
			p_attack = CreateSignatureAttackData();
			p_attack.animationName = DetermineAttackAnim(p_attack.type);
		}
		else
		{
			p_attack.knockSpeed = 0f;
		}
		
		m_monster.Attack(p_attack, 1.0f);
	}

	protected override void RandomIdleTime(string p_callback = null)
	{
		// Idle time shrinks as speed rises. With idleBeforeAttack 3 and SpeedModifier 1.75, p1 is
		// 2 and p2 is 0.5, so the wait is 3.5 seconds. Mathf.Lerp clamps, so a speed of 1 gives 5
		// seconds and 2.5 or more gives 2.
		float p1 = m_monster.Data.m_monsterData.idleBeforeAttack - 1f;
		float p2 = (m_monster.SpeedModifier - 1f) / 1.5f;
		float range = Mathf.Lerp(p1 + 3f, p1, p2);
		m_idleTimer.CountDown(range, p_callback);
		Debug.Log("--------- RandomIdleTime: " + m_idleTimer.Counter);
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		// Resuming is skipped at zero health so a dead Hydra's timer stays stopped.
		if (m_monster.Data.Hp > 0.0f)
		{
			m_timer.Pause(false);
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		m_timer.Pause(true);
	}
	
	protected override void OnAnimEnded(string p_anim)
	{
		if (!m_hydra.IsRecovering)
		{
			base.OnAnimEnded(p_anim);
		}
	}

	protected override void OnWindDown()
	{
		// The attack ends only after the final hit of a combo, or when no attack is tracked.
		if ((m_currentAttack == null) || (m_currentAttack.comboIndex == m_currentAttack.comboLength))
		{
			base.OnFinishAttack();
		}
	}

	protected override void OnCutsceneStart(CutsceneController.CutsceneType p_type)
	{
		base.OnCutsceneStart(p_type);

		m_timer.Pause(true);
	}

	protected override void OnCutsceneEnd(CutsceneController.CutsceneType p_type)
	{
		base.OnCutsceneEnd(p_type);

		if (m_monster.Data.Hp > 0.0f)
		{
			m_timer.Pause(false);
		}
	}

	protected override void OnDead()
	{
		base.OnDead();
		m_timer.Reset();
	}

	MonsterAttack CreateSignatureAttackData()
	{
		MonsterAttack result = new MonsterAttack()
		{
			type = MonsterAttack.Type.Signature,
			knockSpeed = 8f,
		};
		return result;
	}

	void StartRecover()
	{
		// The AI stays disabled, with its timer paused by OnDisable, until OnFullyRecover
		// re-enables it.
		enabled = false;
		StartCoroutine(m_hydra.RecoverRoar());
	}

	void OnRage()
	{
		Dbg.Log("Hydra :: OnRage", Dbg.NBLogType.COMMON_LOG);
		
		// Player input stays off through the knock-back and the run back, and is restored only in
		// OnPlayerFinishReturn.
		m_player.IsReady = true;
		m_player.Idle();
		m_player.KnockBack(10f, OnPlayerFinishKnockBack);
		m_playerController.enabled = false;
		
		m_timer.CountDown(1f, "OnRageEnd");

		SingletonComponent<BattleScreenUI>.Instance.ShowFeedbackFx(true);
	}

	void OnRageEnd()
	{
		SingletonComponent<BattleScreenUI>.Instance.ShowFeedbackFx(false);
	}

	void OnFullyRecover()
	{
		m_comboAttack = true;
		enabled = true;
	}

	void OnPlayerFinishKnockBack()
	{
		// The target is the battle reference point moved back along the player's facing by the
		// reference distance.
		Vector3 position = SingletonComponent<BattleManager>.Instance.BattleReferencePoint - m_player.transform.forward * SingletonComponent<BattleManager>.Instance.BattleReferenceDistance;

		m_player.RunTo(position, 10f, OnPlayerFinishReturn);
	}

	void OnPlayerFinishReturn()
	{
		m_playerController.enabled = true;
		
		m_monster.Idle();
	}
}
