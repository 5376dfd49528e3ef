/*
 * Boss AI for a wolf that moves between three phases with different attack, defence and speed.
 * While the wolf is interruptable, each LateUpdate lets the current phase check health or the
 * phase timer, and it may then launch a scripted Job coroutine, Exhaust or TriggerExtremeMode.
 * That coroutine clears interuptable, which makes Attack, FixedUpdate, LateUpdate and OnAnimEnded
 * skip the base AI, and the matching completion handler sets it again. m_phaseTimer bounds how
 * long Exhaust and Extreme last and is paused outside battle and during cutscenes, stuns and
 * pauses, while m_coroutineTimer caps each scripted wait at 20.
 */
using System;
using System.Collections;
using UnityEngine;

public class WolfAI : AIController
{
	public enum Phase
	{
		Normal,
		Exhaust,
		Extreme
	}

	/// <summary>
	/// These tuning values are shared by every WolfAI instance: the health fractions that trigger
	/// phases, the phase lengths given to the phase timer, the knockback speed passed to the
	/// player, and the angle beyond which dodge clips are favoured.
	/// </summary>
	public static float extremeHpPercent = 0.25f;

	public static float exhaustHpPercent = 0.5f;

	public static float extremeModeTime = 60f;

	public static float exhaustModeTime = 30f;

	public static float knockbackSpeed = 10f;

	public static float criticalAngle = 40f;

	private WolfAI.Phase m_phase;

	private float m_defaultMinAtk;

	private float m_defaultMaxAtk;

	private float m_defaultDef;

	private Transform m_headBone;

	private bool m_playerFinishKB;

	private NBTimer m_phaseTimer;

	private NBTimer m_coroutineTimer;

	private bool m_wasRage;

	private WolfSpecialFx m_fx;

	/// <summary>
	/// Cleared when an attack begins and set again on wind-down or idle; IsReadyToChangePhase
	/// requires it, so a scripted sequence does not start in the middle of an attack.
	/// </summary>
	private bool m_hitWindowPassed = true;

	private bool m_interuptable = true;

	private bool m_cutscenePlaying;

	private Job m_customSequence;

	/// <summary>
	/// This is the base speed multiplier: Normal uses it as is (1.5), Exhaust uses 0.75 times it
	/// (1.125) and Extreme 1.15 times it (1.725).
	/// </summary>
	private static readonly float speedModifier = 1.5f;

	/// <summary>
	/// Upper bound for each wait inside the scripted sequences; when m_coroutineTimer reaches zero
	/// the job is killed.
	/// </summary>
	private static readonly float maxCoroutineWaitTime = 20f;

	public WolfAI.Phase phase
	{
		get
		{
			return this.m_phase;
		}
	}

	public float phaseTime
	{
		get
		{
			return this.m_phaseTimer.Counter;
		}
	}

	public bool interuptable
	{
		get
		{
			return this.m_interuptable;
		}
		private set
		{
			Dbg.Log("WolfAI:interuptable " + value, Dbg.NBLogType.COMMON_LOG);
			this.m_interuptable = value;
		}
	}

	public bool wasRage
	{
		get
		{
			return this.m_wasRage;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		this.m_fx = base.gameObject.GetComponent<WolfSpecialFx>();
		this.m_headBone = TransformExtension.FindInHierarchy(base.transform, "Mob03 Head");
		// Both timers are added here in Awake, so they already exist when Start calls ChangePhase,
		// which resets the phase timer.
		this.m_phaseTimer = base.gameObject.AddComponent<NBTimer>();
		this.m_phaseTimer.IsRealtime = false;
		this.m_coroutineTimer = base.gameObject.AddComponent<NBTimer>();
		this.m_coroutineTimer.IsRealtime = false;
	}

	protected override void Start()
	{
		base.Start();
		// Base stats are captured once, so every phase scales from them instead of compounding
		// earlier changes.
		this.m_defaultMinAtk = this.m_monster.Data.MinAttack;
		this.m_defaultMaxAtk = this.m_monster.Data.MaxAttack;
		this.m_defaultDef = this.m_monster.Data.Def;
		this.ChangePhase(WolfAI.Phase.Normal);
	}

	public override void Attack()
	{
		if (!this.interuptable)
		{
			return;
		}
		base.Attack();
	}

	protected override void PrepareComboString(int p_comboCount)
	{
		// The special attack is allowed only in Extreme, and the flag is set before the base call
		// builds the combo.
		this.m_behavior.hasSpecialAttack = (this.m_phase == WolfAI.Phase.Extreme);
		base.PrepareComboString(p_comboCount);
	}

	protected override string DetermineAttackAnim(MonsterAttack.Type p_attackType)
	{
		string anim = string.Empty;
		// When the player is at least criticalAngle off to one side there is a 75% chance of a
		// dodge clip, Elusive_01 for positive angles and Elusive_02 for negative ones. At angle
		// 55, a roll of 0.3 gives Elusive_01, while a roll of 0.8 falls through to the base
		// choice.
		float roll = UnityEngine.Random.Range(0f, 1f);
		if (Mathf.Abs(this.m_playerAngle) >= WolfAI.criticalAngle && roll < 0.75f)
		{
			if (this.m_playerAngle >= 40f)
			{
				anim = "Elusive_01";
			}
			else if (this.m_playerAngle <= -40f)
			{
				anim = "Elusive_02";
			}
		}
		else
		{
			anim = base.DetermineAttackAnim(p_attackType);
		}
		return anim;
	}

	protected override MonsterDebugGUI InitDebugGUI()
	{
		return base.gameObject.AddComponent<WolfDebugGUI>();
	}

	private void UpdateCustomBehavior()
	{
		// No phase logic runs once the player is missing or has no health left.
		if (this.m_player == null || this.m_player.Data.Hp == 0f)
		{
			return;
		}
		switch (this.m_phase)
		{
		case WolfAI.Phase.Normal:
			this.UpdateNormalPhase();
			break;
		case WolfAI.Phase.Exhaust:
			this.UpdateExhaustPhase();
			break;
		case WolfAI.Phase.Extreme:
			this.UpdateExtremePhase();
			break;
		}
	}

	protected override void LateUpdate()
	{
		if (!this.interuptable)
		{
			return;
		}
		base.LateUpdate();
		if (this.m_player != null)
		{
			// This runs after animation has posed the skeleton, so the head yaw set here replaces
			// the animated one. The look angle is negated and clamped, so 60 becomes -25 and -10
			// becomes 10.
			float lookAngle = TransformExtension.GetLookAngle(base.transform, this.m_player.transform);
			Vector3 localEulerAngles = this.m_headBone.transform.localEulerAngles;
			localEulerAngles.y = Mathf.Clamp(-lookAngle, -25f, 25f);
			this.m_headBone.transform.localEulerAngles = localEulerAngles;
		}
		this.UpdateCustomBehavior();
	}

	protected virtual IEnumerator PeriodicUpdate()
	{
		StunLogic stunLogic = SingletonComponent<StunLogic>.Instance;
		// Started from OnDisable and stopped from OnEnable, this loop keeps the wolf idling while
		// the AI component is disabled: whenever nothing is playing and no stun is active it
		// restarts Idle_01. It can run because coroutines keep going on a disabled MonoBehaviour.
		while (!base.enabled)
		{
			if (stunLogic != null && !stunLogic.IsMonsterStunning() && !this.m_monster.AnimPlayer.IsPlaying)
			{
				this.m_monster.AnimPlayer.Play("Idle_01");
			}
			yield return null;
		}
		yield break;
	}

	private void UpdateNormalPhase()
	{
		// Extreme is checked first, so health that drops from above 0.5 straight to 0.2 skips
		// Exhaust.
		float hpPercent = this.m_monster.Data.HpPercent;
		if (hpPercent <= WolfAI.extremeHpPercent)
		{
			this.BecomeExtreme();
		}
		else if (hpPercent <= WolfAI.exhaustHpPercent)
		{
			this.BecomeExhaust();
		}
	}

	private void UpdateExhaustPhase()
	{
		// The wolf turns Extreme once the phase timer's counter reads zero, which normally happens
		// when the Exhaust countdown ends. If health reaches the extreme threshold before any
		// rage, the timer is also stopped here.
		if (!this.m_wasRage && this.m_monster.Data.HpPercent <= WolfAI.extremeHpPercent)
		{
			this.m_phaseTimer.Stop();
		}
		if (this.m_phaseTimer.Counter == 0f)
		{
			this.BecomeExtreme();
		}
	}

	private void UpdateExtremePhase()
	{
		// Extreme falls back to Exhaust once the Extreme countdown, started when the rage sequence
		// finishes, has run out and the wolf is free to change phase.
		if (this.IsReadyToChangePhase())
		{
			this.BecomeExhaust();
		}
	}

	protected override void FixedUpdate()
	{
		if (!this.interuptable)
		{
			return;
		}
		base.FixedUpdate();
	}

	public override void Pause(bool p_pause)
	{
		base.Pause(p_pause);
		// Both timers pause along with the AI, so phase lengths and the 20-second waits count only
		// unpaused time.
		this.m_coroutineTimer.Pause(p_pause);
		this.m_phaseTimer.Pause(p_pause);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// PeriodicUpdate is started by its string name in OnDisable, which is what lets this
		// string-based StopCoroutine stop it.
		base.StopCoroutine("PeriodicUpdate");
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		base.StartCoroutine("PeriodicUpdate");
	}

	protected override void OnAnimEnded(string p_anim)
	{
		if (!this.interuptable)
		{
			return;
		}
		base.OnAnimEnded(p_anim);
	}

	protected override void OnIdle()
	{
		if (this.interuptable)
		{
			base.OnIdle();
		}
		// This flag is set even while a scripted sequence blocks the base handler, because that
		// sequence waits on it through IsReadyToChangePhase.
		this.m_hitWindowPassed = true;
	}

	protected override void OnBeginAttack(MonsterAttack p_attack)
	{
		base.OnBeginAttack(p_attack);
		this.m_hitWindowPassed = false;
	}

	protected override void OnWindDown()
	{
		this.m_hitWindowPassed = true;
	}

	protected override void OnBattleStart()
	{
		base.OnBattleStart();
		// The phase timer runs only during battle and outside cutscenes and stuns; each handler
		// below pauses or resumes it.
		this.m_phaseTimer.Pause(false);
	}

	protected override void OnBattleEnd()
	{
		base.OnBattleEnd();
		this.m_phaseTimer.Pause(true);
	}

	protected override void OnCutsceneStart(CutsceneController.CutsceneType p_type)
	{
		base.OnCutsceneStart(p_type);
		this.m_phaseTimer.Pause(true);
		this.m_cutscenePlaying = true;
	}

	protected override void OnCutsceneEnd(CutsceneController.CutsceneType p_type)
	{
		base.OnCutsceneEnd(p_type);
		this.m_phaseTimer.Pause(false);
		this.m_cutscenePlaying = false;
	}

	protected override void OnStun()
	{
		base.OnStun();
		this.m_phaseTimer.Pause(true);
	}

	protected override void OnStunEnd()
	{
		base.OnStunEnd();
		this.m_phaseTimer.Pause(false);
	}

	private void OnRage()
	{
		// Nothing happens while a cutscene plays. Otherwise the player is forced idle, knocked
		// back and loses control, and m_playerFinishKB stays false until the knockback callback
		// fires. TriggerExtremeMode waits on that flag before it finishes its turn.
		if (this.m_cutscenePlaying)
		{
			return;
		}
		Dbg.Log("OnRage", Dbg.NBLogType.COMMON_LOG);
		MonsterAttack monsterAttack = new MonsterAttack();
		monsterAttack.multiplier = 0f;
		this.m_player.IsReady = true;
		this.m_player.Idle();
		this.m_player.KnockBack(WolfAI.knockbackSpeed, new VoidCallback(this.OnPlayerFinishKnockBack));
		PlayerController playerController = this.m_player.gameObject.GetComponent<PlayerController>();
		playerController.enabled = false;
		this.m_playerFinishKB = false;
		if (this.m_fx != null)
		{
			this.m_fx.SwapTexture(1);
			this.m_fx.EnableParticle("FX_Fire");
		}
		Messenger.Invoke("wolf_rage");
		SingletonComponent<BattleScreenUI>.Instance.ShowFeedbackFx(true, null);
	}

	private void OnPlayerFinishKnockBack()
	{
		this.m_playerFinishKB = true;
	}

	private void OnPhaseEnd()
	{
		this.m_comboList.Clear();
	}

	private void ChangePhase(WolfAI.Phase p_next)
	{
		switch (p_next)
		{
		case WolfAI.Phase.Normal:
			// Each case rewrites stats from the captured defaults, so switching phases many times
			// does not compound them.
			this.m_monster.Data.MinAttack = this.m_defaultMinAtk;
			this.m_monster.Data.MaxAttack = this.m_defaultMaxAtk;
			this.m_monster.Data.Def = this.m_defaultDef;
			this.m_monster.SpeedModifier = WolfAI.speedModifier;
			if (this.m_fx != null)
			{
				this.m_fx.SwapTexture(0);
			}
			break;
		case WolfAI.Phase.Exhaust:
			this.m_monster.Data.MinAttack = this.m_defaultMinAtk * 0.5f;
			this.m_monster.Data.MaxAttack = this.m_defaultMaxAtk * 0.5f;
			this.m_monster.Data.Def = this.m_defaultDef;
			this.m_monster.SpeedModifier = 0.75f * WolfAI.speedModifier;
			if (this.m_phase == WolfAI.Phase.Extreme)
			{
				// Leaving Extreme sets HpPercent back to extremeHpPercent (0.25), replacing the
				// 1.0 that Extreme set on entry.
				this.m_monster.Data.HpPercent = WolfAI.extremeHpPercent;
			}
			break;
		case WolfAI.Phase.Extreme:
			this.m_monster.Data.MinAttack = this.m_defaultMinAtk * 2f;
			this.m_monster.Data.MaxAttack = this.m_defaultMaxAtk * 2f;
			this.m_monster.Data.Def = this.m_defaultDef * 2f;
			this.m_monster.SpeedModifier = 1.15f * WolfAI.speedModifier;
			this.m_monster.Data.HpPercent = 1f;
			break;
		}
		this.m_phase = p_next;
		this.m_comboList.Clear();
		this.m_phaseTimer.Reset();
	}

	private void BecomeExhaust()
	{
		// The job is stored so the coroutine can kill itself through m_customSequence, and its
		// completion handler makes the wolf interruptable again.
		this.m_customSequence = new Job(this.Exhaust());
		this.m_customSequence.OnJobCompleted += new Action<bool>(this.OnFinishExhaustSequence);
		this.m_customSequence.Start();
	}

	private void BecomeExtreme()
	{
		this.m_customSequence = new Job(this.TriggerExtremeMode());
		this.m_customSequence.OnJobCompleted += new Action<bool>(this.OnFinishExtremeSequence);
		this.m_customSequence.Start();
	}

	private IEnumerator Exhaust()
	{
		// First the sequence waits until a phase change is allowed. It then switches to Exhaust
		// with a 30-second phase countdown and plays the fall-down clip. Any wait that outlasts
		// m_coroutineTimer kills the job.
		this.interuptable = false;
		Dbg.Log("Exhaust", Dbg.NBLogType.COMMON_LOG);
		this.m_coroutineTimer.CountDown(WolfAI.maxCoroutineWaitTime);
		while (!this.IsReadyToChangePhase())
		{
			if (this.m_coroutineTimer.Counter == 0f)
			{
				this.m_customSequence.Kill();
			}
			yield return null;
		}
		// If the player is dead, the sequence is killed here, before any phase change.
		if (this.m_player.Data.Hp == 0f)
		{
			this.m_customSequence.Kill();
			yield return null;
		}
		this.ChangePhase(WolfAI.Phase.Exhaust);
		string fallDownAnim = "Falldown_02";
		this.m_phaseTimer.CountDown(WolfAI.exhaustModeTime);
		this.m_monster.Fall(fallDownAnim);
		if (this.m_fx != null)
		{
			this.m_fx.SwapTexture(0);
		}
		this.m_coroutineTimer.CountDown(WolfAI.maxCoroutineWaitTime);
		while (this.m_monster.AnimPlayer.IsPlaying && this.m_monster.AnimPlayer.CurrentAnimName == fallDownAnim)
		{
			// Reaching the extreme threshold during the fall, before any rage, kills the sequence;
			// OnFinishExhaustSequence then stops the phase timer, just as UpdateExhaustPhase does
			// at that threshold.
			if ((!this.m_wasRage && this.m_monster.Data.HpPercent <= WolfAI.extremeHpPercent) || this.m_coroutineTimer.Counter == 0f)
			{
				this.m_customSequence.Kill();
			}
			yield return null;
		}
		yield break;
	}

	private IEnumerator TriggerExtremeMode()
	{
		this.interuptable = false;
		// m_wasRage is set at the very start, so even a sequence killed before the phase changes
		// stops later Exhaust phases from halting the timer at the health threshold.
		this.m_wasRage = true;
		this.m_monster.Invincible = true;
		this.m_comboList.Clear();
		this.m_phaseTimer.Reset();
		Dbg.Log("TriggerExtremeMode", Dbg.NBLogType.COMMON_LOG);
		this.m_coroutineTimer.CountDown(WolfAI.maxCoroutineWaitTime);
		while (!this.IsReadyToChangePhase())
		{
			if (this.m_coroutineTimer.Counter == 0f)
			{
				this.m_customSequence.Kill();
			}
			// With the player dead, the current non-looping clip is allowed to finish before the
			// sequence is killed.
			if (this.m_player.Data.Hp == 0f)
			{
				AnimationState monsterAnim = this.m_monster.AnimPlayer.CurrentAnim;
				while (monsterAnim != null && monsterAnim.wrapMode != WrapMode.Loop && this.m_monster.AnimPlayer.IsPlaying)
				{
					yield return null;
				}
				this.m_customSequence.Kill();
			}
			if (this.m_monster.CurrentState == Monster.State.Cutscene)
			{
				this.m_customSequence.Kill();
			}
			yield return null;
		}
		Dbg.Log("Ready to start extreme mode", Dbg.NBLogType.COMMON_LOG);
		// ChangePhase doubles attack and defence and sets HpPercent to 1. The monster then enters
		// the Cutscene state, and player input is disabled for the rage clip.
		this.ChangePhase(WolfAI.Phase.Extreme);
		this.m_monster.ChangeState(Monster.State.Cutscene);
		PlayerController pController = this.m_player.gameObject.GetComponent<PlayerController>();
		pController.enabled = false;
		this.m_monster.AnimPlayer.Play("Rage");
		this.m_coroutineTimer.CountDown(WolfAI.maxCoroutineWaitTime);
		while (this.m_monster.AnimPlayer.CurrentAnimName == "Rage" && this.m_monster.AnimPlayer.IsPlaying)
		{
			if (this.m_coroutineTimer.Counter == 0f)
			{
				this.m_customSequence.Kill();
			}
			yield return null;
		}
		SingletonComponent<BattleScreenUI>.Instance.ShowFeedbackFx(false, null);
		// When GetRelativeDirection with 10 is non-zero, the wolf turns toward the player and
		// waits for both its turn and the player's knockback to finish.
		if (0 != this.m_monster.GetRelativeDirection(this.m_player.transform.position, 10f))
		{
			this.m_monster.Turn(this.m_player.transform.position);
			Dbg.Log("Begin turn.", Dbg.NBLogType.COMMON_LOG);
			this.m_coroutineTimer.CountDown(WolfAI.maxCoroutineWaitTime);
			while (!this.m_playerFinishKB || this.m_monster.IsTurning())
			{
				if (this.m_coroutineTimer.Counter == 0f)
				{
					this.m_customSequence.Kill();
				}
				yield return null;
			}
			Dbg.Log("Finsihed turn.", Dbg.NBLogType.COMMON_LOG);
		}
		yield break;
	}

	private void OnFinishExhaustSequence(bool p_wasTerminated)
	{
		// A killed sequence stops the phase timer, the same step UpdateExhaustPhase takes at the
		// health threshold.
		this.interuptable = true;
		this.m_monster.Idle();
		if (p_wasTerminated)
		{
			this.m_phaseTimer.Stop();
		}
		Dbg.Log("Exhaust sequences have finished.", Dbg.NBLogType.COMMON_LOG);
	}

	private void OnFinishExtremeSequence(bool p_wasTerminated)
	{
		// Both invincibility and the lock are cleared here. After a kill, the checks below only
		// log which condition matches, and a kill before ChangePhase leaves the earlier phase in
		// place; from Normal, the health check then starts the sequence again on a later frame.
		// When the sequence completes instead, the 60-second Extreme countdown begins and calls
		// OnPhaseEnd when it ends, and it is paused at once if the player is already dead.
		this.m_monster.Invincible = false;
		this.interuptable = true;
		if (p_wasTerminated)
		{
			if (this.m_monster.CurrentState == Monster.State.Cutscene)
			{
				Dbg.Log("Extreme Mode sequence was terminated because cutscene is playing!", Dbg.NBLogType.COMMON_LOG);
			}
			else if (this.m_player.Data.Hp == 0f)
			{
				Dbg.Log("Extreme Mode sequence was terminated because player was already dead!", Dbg.NBLogType.COMMON_LOG);
			}
			else if (this.m_coroutineTimer.Counter == 0f)
			{
				Dbg.Log("Extreme Mode sequence was terminated because the timer was finished!", Dbg.NBLogType.COMMON_LOG);
			}
			else
			{
				Dbg.Log("Extreme Mode sequence was terminated without specific reason!", Dbg.NBLogType.COMMON_LOG);
			}
			if (this.m_monster.Data.Hp != 0f)
			{
				this.m_monster.AnimPlayer.Play("Idle_01");
			}
			SingletonComponent<BattleScreenUI>.Instance.ShowFeedbackFx(false, null);
		}
		else
		{
			Dbg.Log("Extreme sequences have finished.", Dbg.NBLogType.COMMON_LOG);
			this.m_phaseTimer.CountDown(WolfAI.extremeModeTime, "OnPhaseEnd");
			if (this.m_player.Data.Hp == 0f)
			{
				this.m_phaseTimer.Pause(true);
			}
		}
	}

	private bool IsReadyToChangePhase()
	{
		// All five conditions must hold: the component is enabled, the wolf is alive, it can go
		// idle, the phase timer reads zero, and no attack's hit window is open.
		return base.enabled && this.m_monster.Data.Hp > 0f && this.m_monster.CanBecomeIdle() && this.m_phaseTimer.Counter == 0f && this.m_hitWindowPassed;
	}
}
