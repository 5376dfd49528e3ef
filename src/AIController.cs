/*
 * Drives a monster's combat decisions on each physics step. FixedUpdate picks a behavior from HP
 * triggers, refreshes the player's angle and side, refills a queue of attack types once idle time
 * has run out, and then dispatches on the monster's state to idle, attack or hit handling. Attack
 * takes the front of that queue, turns it into an animation name and its parameters, and either
 * hands it to the Monster or falls back to idling while facing the player. Battle, stun, stuck and
 * cutscene messages switch the component's enabled flag, which gates attacking; every listener
 * added in Awake is removed in OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIController : MonoBehaviour {
	/// <summary>
	/// Largest turn target in degrees for both idle and attack tracking; in UpdateIdle a player at
	/// or beyond this angle blocks attacking.
	/// </summary>
	protected static readonly float playerAngleMax  = 130.0f;
	/// <summary>
	/// Rotation speed cap for attack tracking: 130 / 0.4 = 325 degrees per second.
	/// </summary>
	protected static readonly float maxRotSpeed     = playerAngleMax / 0.4f;

	protected Player					m_player;
	protected Monster					m_monster;
	protected MonsterAttack				m_currentAttack;
	protected NBAnimation				m_anim;
	protected NBTimer					m_idleTimer;

	protected MonsterBehavior			m_behavior 		= new MonsterBehavior();
	/// <summary>
	/// Returns the current AI behavior.
	/// </summary>
	public MonsterBehavior CurrentBehavior {
		get {return m_behavior;}
	}

	/// <summary>
	/// Queue of attack types for the current combo; PickAttackCommand consumes the front, and
	/// UpdateGlobal refills it only when it is empty.
	/// </summary>
	protected List<MonsterAttack.Type>	m_comboList 	= new List<MonsterAttack.Type>();
	public List<MonsterAttack.Type>	ComboList {
		get{return m_comboList;}
	}

	protected MonsterBehaviorDB			m_behaviorDB;
	protected MonsterBehavior.Trigger[]	m_triggers;

	protected string[]					m_swipeLeftAnims;
	protected string[]					m_swipeRightAnims;
	
	/// <summary>
	/// Returns the idle timer.
	/// </summary>
	/// <value>The idle timer.</value>
	public NBTimer IdleTimer {
		get {return m_idleTimer;}
	}
	
	public bool m_enableSpecialAttack					= true;
	protected float m_idleTrackingTime					= 1.0f;

	/// <summary>
	/// Returns the parameter of attack queued for execution at the next cycle.
	/// </summary>
	/// <value>Attack parameter.</value>
	public MonsterAttackParameter CurrentAttackParam	{get; protected set;}
	/// <summary>
	/// Signed look angle from the monster to the player, refreshed every step in UpdateGlobal;
	/// DetermineAttackAnim maps positive values to Right and negative ones to Left.
	/// </summary>
	public float m_playerAngle;
	/// <summary>
	/// Side of the player from GetRelativeDirection with a 15 degree band; 0 lets both Left and
	/// Right zones reach in CanAttackReachPlayer and stops TrackPlayerWhileIdling from turning.
	/// </summary>
	protected int m_playerDir;

	protected virtual void Awake() {
		m_monster   	= gameObject.GetComponent<Monster>();

		// The countdown runs on its own component, and callers pass the method to call at zero by
		// name, for example "OnIdleTimeEnd".
		m_idleTimer 	= gameObject.AddComponent<NBTimer>();
		m_idleTimer.Name		= "Idle Time";

		m_anim 			= GetComponentInChildren<NBAnimation>();
		CurrentAttackParam	= null;

		Messenger.AddListener("battle_init", 			OnBattleInit);
		Messenger.AddListener("battle_start", 			OnBattleStart);
		Messenger.AddListener("battle_end", 			OnBattleEnd);
		Messenger.AddListener("monster_stun_end", 		OnStunEnd);
		Messenger.AddListener("monster_stuck_end", 		OnStuckEnd);

		Messenger<CutsceneController.CutsceneType>.AddListener(CutsceneMessage.CUTSCENE_START,	OnCutsceneStart);
		Messenger<CutsceneController.CutsceneType>.AddListener(CutsceneMessage.CUTSCENE_END, 	OnCutsceneEnd);

		// Starts inactive so FixedUpdate does nothing until the battle_start message sets enabled
		// back to true.
		enabled = false;
	}

	protected virtual void Start() {
		m_behaviorDB		= Singleton<MonsterBehaviorDB>.Instance;

		// Triggers depend on level and boss flag; UpdateBehavior(1.0f) picks a behavior before the
		// first FixedUpdate supplies the real HP percent.
		m_triggers			= m_behaviorDB.GetTriggers(m_monster.Data.Level, m_monster.Data.m_monsterData.isBoss);
		
		UpdateBehavior(1.0f);

		MonsterDebugGUI gui = InitDebugGUI();
		// The debug GUI is kept active only in the scene named "BattleView".
		if (gui != null && Application.loadedLevelName != "BattleView") {
			gui.enabled		= false;
		}
	}

	protected virtual void OnDestroy() {
		Messenger.RemoveListener("battle_init", 		OnBattleInit);
		Messenger.RemoveListener("battle_start", 		OnBattleStart);
		Messenger.RemoveListener("battle_end", 			OnBattleEnd);
		Messenger.RemoveListener("monster_stun_end", 	OnStunEnd);
		Messenger.RemoveListener("monster_stuck_end", 	OnStuckEnd);

		Messenger<CutsceneController.CutsceneType>.RemoveListener(CutsceneMessage.CUTSCENE_START,	OnCutsceneStart);
		Messenger<CutsceneController.CutsceneType>.RemoveListener(CutsceneMessage.CUTSCENE_END, 	OnCutsceneEnd);	
	}
	
	/// <summary>
	/// Chooses an animation for one attack type from the player's angle. Signature uses the special
	/// list; 60 or more takes the left swipe list if one is set, otherwise 10 or more uses the
	/// Right zone; -60 or less takes the right swipe list if set, otherwise -10 or less uses Left;
	/// anything between -10 and 10 uses Zone.None. For example, 75 degrees with no left swipe list
	/// gives a Right zone animation.
	/// </summary>
	protected virtual string DetermineAttackAnim(MonsterAttack.Type p_attackType) {

		float collisionAngle		= transform.GetLookAngle(m_player.transform);
		string attackAnim	= string.Empty;

		Dbg.Log("BeginAttack: " + p_attackType + ". Angle between player and enemy: " + collisionAngle, Dbg.NBLogType.COMMON_LOG);

		if (p_attackType == MonsterAttack.Type.Signature) {
			// Let the monster initiate his signature attack
			attackAnim	= NBContainerUtil.RandomElement(m_monster.SpecialAttackAnimations);
		}
		else if (collisionAngle >= 60.0f && m_swipeLeftAnims != null) {
			attackAnim	= NBContainerUtil.RandomElement(m_swipeLeftAnims);
		}
		else if (collisionAngle >= 10.0f) {
			attackAnim	= m_monster.RandomAttackAnimation(p_attackType, MonsterAttack.Zone.Right);
		}
		else if (collisionAngle <= -60.0f && m_swipeRightAnims != null) {
			attackAnim 	= NBContainerUtil.RandomElement(m_swipeRightAnims);
		}
		else if (collisionAngle <= -10.0f) {
			attackAnim	= m_monster.RandomAttackAnimation(p_attackType, MonsterAttack.Zone.Left);
		}
		else {
			attackAnim	= m_monster.RandomAttackAnimation(p_attackType, MonsterAttack.Zone.None);
		}

		// critical patch - if the templated animation doesnt exist backoff to normal attack
		bool isAdvanceAttack = System.Array.IndexOf(m_monster.AdvanceAttackAnimations, attackAnim) >= 0;
		bool isSpecialAttack = System.Array.IndexOf(m_monster.SpecialAttackAnimations, attackAnim) >= 0;
		// A null result, or an advance or special animation that the current behavior does not
		// allow, is swapped for a random normal attack; a Signature pick is also replaced when
		// hasSpecialAttack is false.
		if (attackAnim == null || (isAdvanceAttack && !m_behavior.hasAdvanceAttack) || (isSpecialAttack && !m_behavior.hasSpecialAttack)) {
			attackAnim	= NBContainerUtil.RandomElement(m_monster.NormalAttackAnimations);
		}

		return attackAnim;
	}

	/// <summary>
	/// Refills the combo queue with p_comboCount attack types; while the behavior is named "DEAD"
	/// the old queue is kept unchanged.
	/// </summary>
	protected virtual void PrepareComboString(int p_comboCount) {
		if (m_behavior.name == "DEAD") {
			return;
		}

		m_comboList.Clear();

		for (int i = 0; i < p_comboCount; i ++) {
			MonsterAttack.Type attackType 		= MonsterAttack.Type.None;
			int attackIndex						= 0;

			// Throw a dice to determine the attack type
			do {
				attackType 	= MonsterAttack.RandomAttack(m_behavior.hasSpecialAttack);
				attackIndex++;

				/// Avoid ranged or roar attacks; retry up to 10 times.
				bool excludeSpecialAttack		= attackType == MonsterAttack.Type.Ranged || attackType == MonsterAttack.Type.Roar;
				if (!excludeSpecialAttack)		break;
			} while (attackIndex < 10);

			m_comboList.Add(attackType);
		}
	}

	/// <summary>
	/// Returns null on an empty queue; the front entry is removed only after its animation has been
	/// chosen.
	/// </summary>
	protected virtual MonsterAttack PickAttackCommand() {
		if (m_comboList.Count == 0) {
			return null;
		}
			
		MonsterAttack attack 	= new MonsterAttack();
		attack.animationName	= DetermineAttackAnim(m_comboList[0]);
		m_comboList.RemoveAt(0);
		return attack;
	}

	/// <summary>
	/// Runs the next queued attack. A disabled AI drops the whole queue, and an empty queue sends
	/// the monster to Idle.
	/// </summary>
	public virtual void Attack() {
		if (!enabled) {
			Dbg.LogWarn("Unable to commence an attack. The " + GetType() + " component was disabled.", Dbg.NBLogType.COMMON_WARNING);
			m_comboList.Clear();
			return;
		}

		MonsterAttack attack 	= PickAttackCommand();
		if (attack == null) {
			Dbg.LogWarn("Unable to commence an attack. Attack command is null.", Dbg.NBLogType.COMMON_WARNING);
			m_monster.Idle();
			return;
		}

		bool isAttackable							= false;
		CurrentAttackParam							= m_monster.AttackParameterDB[attack.animationName];

		// The attack counts as reachable if any of its first comboCount zones can hit the player,
		// so zones must hold at least comboCount entries. A missing parameter leaves it
		// unreachable.
		if (CurrentAttackParam != null) {
			
			for (int j = 0; j < CurrentAttackParam.comboCount; j ++) {
				isAttackable							|= CanAttackReachPlayer(CurrentAttackParam.zones[j]);
			}
		}
		
		// Unreachable attacks and empty animation names are not played; TrackPlayer idles and
		// calls OnIdleTimeEnd after 1 to 2 seconds.
		if (!isAttackable || string.IsNullOrEmpty(attack.animationName)) {
			attack 							= null;

			TrackPlayer();
		}
		else {
			_Attack(attack);
		}
	}


	protected virtual void _Attack(MonsterAttack p_attack) {
		m_monster.Attack(p_attack, 0.3f);
	}

	/// <summary>
	/// The tracking code reads m_currentAttack, so attack tracking only happens between this call
	/// and the point where the field is cleared.
	/// </summary>
	protected virtual void OnBeginAttack(MonsterAttack p_attack) {
		m_currentAttack			= p_attack;
	}
	
	protected virtual void OnDamageWindow() {
	}

	protected virtual void OnWindDown() {
		
	}

	/// <summary>
	/// While enabled, the next combo hit starts straight away if any remain; otherwise the monster
	/// goes back to Idle.
	/// </summary>
	protected virtual void OnFinishAttack() {

		m_currentAttack			= null;

		if (!enabled) {
			return;
		}

		if (m_comboList.Count > 0) {
			Attack();
		} else {
			m_monster.Idle();
		}
	}

	protected void OnExitAttack() {
		m_currentAttack			= null;
	}

	protected virtual MonsterDebugGUI InitDebugGUI() {
		return gameObject.AddComponent<MonsterDebugGUI>();
	}

	// Change current behavior.
	protected virtual bool ChangeBehavior(string newBehavior) {	
		if (m_behavior == null || m_behavior.name != newBehavior) {
			
			if (m_behavior != null) {
				Dbg.LogWarn("Monster changed behavior from: " + m_behavior.name + " to: " + newBehavior, Dbg.NBLogType.COMMON_WARNING);
			}
			else {
				Dbg.LogWarn("Monster changed behavior to: " + newBehavior, Dbg.NBLogType.COMMON_WARNING);
			}
			
			m_behavior 				= Singleton<MonsterBehaviorDB>.Instance.GetBehavior(newBehavior);

			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Accepts only Left or Right and stores its own copy of the list, so later changes to the
	/// caller's array do not affect it.
	/// </summary>
	protected void AssignSwipeAttackAnim(MonsterAttack.Zone p_direction, string[] p_list) {
		if (p_direction != MonsterAttack.Zone.Left && p_direction != MonsterAttack.Zone.Right) {
			Dbg.LogWarn("Invalid attack direction", Dbg.NBLogType.COMMON_WARNING);
			return;
		}
		
		string[] animList			= new string[p_list.Length];
		for (int i = 0; i < p_list.Length; i ++) {
			animList[i]				= p_list[i];
		}

		if (p_direction == MonsterAttack.Zone.Left) {
			m_swipeLeftAnims		= animList;
		} else {
			m_swipeRightAnims		= animList;
		}
	}
	

	/// <summary>
	/// Starts the monster's idle period before its next attack.
	/// </summary>
	protected virtual void RandomIdleTime(string p_callback = null) {
		// The wait comes from the monster data's idleBeforeAttack; p_callback is passed on to the
		// timer.
		m_idleTimer.CountDown(m_monster.Data.m_monsterData.idleBeforeAttack, p_callback);
		
		Dbg.Log("RandomIdleTime: " + m_idleTimer.Counter, Dbg.NBLogType.COMMON_LOG);
	}
	
	/// <summary>
	/// Starts idling towards player's direction. Calls OnIdleTimeEnd if time ended.
	/// </summary>
	protected virtual void TrackPlayer() {
		m_monster.Idle();
		// With m_idleTrackingTime at 1.0 the countdown lasts between 1.0 and 2.0 seconds.
		m_idleTimer.CountDown( Random.Range(m_idleTrackingTime, m_idleTrackingTime + 1.0f), "OnIdleTimeEnd");
	}
	
	/// <summary>
	/// Turns only when the player is outside the center band, no turn is already running and the
	/// animation component is active; for example, -150 degrees gives a -130 degree turn.
	/// </summary>
	protected virtual void TrackPlayerWhileIdling() {
		if (m_playerDir != 0 && !m_monster.IsTurning() && animation.enabled) {
			m_playerAngle		= Mathf.Clamp(m_playerAngle, -playerAngleMax, playerAngleMax);
			m_monster.Turn(m_playerAngle);
		}
	}
	
	protected virtual void TrackPlayerWhileAttacking() {

		// Return when current animation could not be fetched.
		float currentAnimTime 		= 0.0f;
		
		if (m_monster.AnimPlayer.CurrentAnim != null) {
			currentAnimTime			= m_monster.AnimPlayer.CurrentAnim.time;
		} else {
			return;
		}

		// Tracking only happens inside a tracking window of the current attack's parameters.
		int trackableWindowIndex	= GetCurrentTrackableWindow(currentAnimTime);
		if (trackableWindowIndex == -1) {
			return;
		}
		
		if (CanAttackReachPlayer(m_currentAttack.zone)) {
			
			// The period is the time left until the window's end; for example, window 0.2 to 0.6
			// at time 0.4 gives 0.2 seconds.
			float trackabkePeriod		= Mathf.Abs(CurrentAttackParam.endTrackingWindows[trackableWindowIndex] - currentAnimTime);
			// Very short periods are skipped, since the angle is divided by this period to get a
			// rotation speed.
			if (trackabkePeriod <= 0.01f) {
				return;
			}
			
			_TrackPlayerWhileAttacking(trackabkePeriod);
		}
	}

	protected virtual void _TrackPlayerWhileAttacking(float p_trackabkePeriod) {
		float playerAngle			= Mathf.Clamp(m_playerAngle, -playerAngleMax, playerAngleMax);
		// The sign comes from the clamped angle before the 15 degree override below, and an angle
		// of zero counts as positive.
		float playerDirection		= playerAngle < 0.0f ? -1.0f : 1.0f;

		// Clamp the target angle to 15 degrees if player is not on the attack zone.
		if (m_playerDir == 0 && Mathf.Abs(m_playerAngle) > 15.0f) {
			playerAngle				= m_playerAngle > 0.0f ? 15.0f : -15.0f;
		}
		
		// Clamp rotation speed
		float rotationSpeed			= playerAngle / p_trackabkePeriod;
		// Example: 100 degrees over 0.2 seconds is 500 degrees per second, over the cap of 325, so
		// the target becomes 325 * 0.2 = 65 degrees. The angle is limited to the cap times the period.
		if (Mathf.Abs(rotationSpeed) > maxRotSpeed) {
			playerAngle				= maxRotSpeed * p_trackabkePeriod * playerDirection;				
		}

		// Without a Rotor component no rotation happens at all.
		Rotor r						= m_monster.GetComponent<Rotor>();
		if (r != null) {
			r.BeginRotate(playerAngle, p_trackabkePeriod);
		}
	}

	/// <summary>
	/// Returns the index of the first window that contains p_animTime, with both ends inclusive.
	/// Missing attack, animation or parameters, or start and end arrays of different lengths, give
	/// -1. For example, starts [0.1, 0.5] and ends [0.3, 0.8] at time 0.5 give 1.
	/// </summary>
	protected int GetCurrentTrackableWindow(float p_animTime) {
		if (m_currentAttack == null || m_monster.AnimPlayer.CurrentAnim == null ||
		    CurrentAttackParam == null) {
			return -1;
		}
		
		if (CurrentAttackParam.startTrackingWindows.Length != CurrentAttackParam.endTrackingWindows.Length) {
			return -1;
		}
		
		int size					= CurrentAttackParam.startTrackingWindows.Length;
		for (int i = 0; i < size; i ++) {
			if (p_animTime >= CurrentAttackParam.startTrackingWindows[i] && p_animTime <= CurrentAttackParam.endTrackingWindows[i]) {
				return i;
			}
		}
		
		return -1;
	}

	/// <summary>
	/// Area always reaches and None never does; Center always reaches; Left needs m_playerDir of 0
	/// or less and Right needs 0 or more, so with m_playerDir 1 only Right, Center and Area reach.
	/// </summary>
	protected bool CanAttackReachPlayer(MonsterAttack.Zone p_attackZone) {

		bool canReach				= true;
		if (p_attackZone != MonsterAttack.Zone.Area) {
			canReach				= p_attackZone != MonsterAttack.Zone.None && 
										 (m_playerDir <= 0 && p_attackZone == MonsterAttack.Zone.Left ||
										  m_playerDir >= 0 && p_attackZone == MonsterAttack.Zone.Right ||
										  p_attackZone == MonsterAttack.Zone.Center);
		}

		return canReach;
	}

	/// <summary>
	/// Refuses to enable when the monster's HP is 0 or OnBattleInit has not yet cached the player,
	/// so battle_init must come before battle_start. The idle timer stays paused during a cutscene.
	/// </summary>
	protected virtual void OnEnable() {
		if (m_monster.Data.Hp == 0) {
			Dbg.LogWarn("Cannot enable MonsterAI after dead.", Dbg.NBLogType.COMMON_WARNING);
			enabled					= false;
			return;
		}

		if (m_player == null) {
			Dbg.LogWarn("Player was not successfully initialized.", Dbg.NBLogType.COMMON_WARNING);
			enabled					= false;
			return;
		}	
		
		if (m_monster.CurrentState != Monster.State.Cutscene) {
			m_idleTimer.Pause(false);
		}
	}

	/// <summary>
	/// Any queued combo is dropped, so a re-enabled AI starts a fresh one.
	/// </summary>
	protected virtual void OnDisable() {
		m_idleTimer.Pause( true);
		m_comboList.Clear();
	}

	/// <summary>
	/// A dead player makes the monster wait; otherwise a new idle countdown starts only when none
	/// is running (counter at 0).
	/// </summary>
	protected virtual void OnIdle() {
		if (!enabled) {
			return;
		}
		if (m_player != null && m_player.Data.Hp <= 0.0f) {
			m_monster.Wait(0.3f);
			return;
		}

		m_currentAttack			= null;
		
		if (m_idleTimer.Counter == 0.0f) {			
			RandomIdleTime("OnIdleTimeEnd");
		}
	}
	
	protected virtual void OnDead() {
		Dbg.LogWarn("OnDead", Dbg.NBLogType.COMMON_WARNING);

		enabled					= false;
	}

	protected virtual void OnStun() {
		Dbg.Log("OnStun", Dbg.NBLogType.COMMON_LOG);
		enabled					= false;
	}

	/// <summary>
	/// Re-enables the AI with an empty queue so that it resumes from Idle.
	/// </summary>
	protected virtual void OnStunEnd() {
		Dbg.Log("OnStunEnd", Dbg.NBLogType.COMMON_LOG);
		enabled					= true;
		m_comboList.Clear();

		m_monster.Idle();
	}

	/// <summary>
	/// Uses m_player, so it depends on OnBattleInit having run.
	/// </summary>
	protected virtual void OnStuckEnd() {
		m_monster.ChangeState(Monster.State.Idle);
		m_monster.Recover(m_player.transform.position);
	}

	/// <summary>
	/// Unpausing sets enabled to true, which runs the OnEnable checks again.
	/// </summary>
	public virtual void Pause(bool p_pause) {
		animation.enabled 			= !p_pause;									// This is actually the script controlling animation on the Test Dummy
		m_monster.AnimPlayer.enabled = !p_pause;							// This is actually the script controlling animation on the real monster
		m_monster.enabled			= !p_pause;
		m_monster.StopTurn();
		enabled						= !p_pause;
	}

	/// <summary>
	/// Only an enabled AI stops its idle timer component here.
	/// </summary>
	protected virtual void OnTauntBegan() {
		if (!enabled) {
			return;
		}
		m_idleTimer.enabled			= false;
	}

	protected virtual void OnWait() {
		enabled						= false;
	}

	protected virtual void OnExitWait() {
		enabled						= true;
	}

	protected virtual void OnHit() {
	}

	protected virtual void OnIdleTimeEnd() {

	}

	/// <summary>
	/// Caches the player from StageManager and keeps the AI off until battle_start.
	/// </summary>
	protected virtual void OnBattleInit() {
		enabled						= false;
		m_player					= SingletonComponent<StageManager>.Instance.PlayerObject.GetComponent<Player>();
	}
	
	protected virtual void OnBattleStart() {
		enabled						= true;
	}

	/// <summary>
	/// Clears the countdown and queue so that the next battle starts fresh.
	/// </summary>
	protected virtual void OnBattleEnd() {
		m_idleTimer.Reset();
		m_comboList.Clear();
		enabled						= false;
	}

	protected virtual void OnCutsceneStart(CutsceneController.CutsceneType p_type) {
		Dbg.Log("aicontroller.OnCutsceneStart", Dbg.NBLogType.COMMON_LOG);
		enabled						= false;
	}
	
	protected virtual void OnCutsceneEnd(CutsceneController.CutsceneType p_type) {
		// Monster cutscene death wont trigger combat sequence.
		if (!CutsceneController.IsMobDeathCutscene(p_type) && p_type != CutsceneController.CutsceneType.TUTORIAL1) {
			enabled					= true;
		}
	}

	/// <summary>
	/// Ignores the event when the monster is missing, in a cutscene, without data or dead. A
	/// disabled AI falls back to "Idle_01" when the player is dead or moving. An enabled idle
	/// monster plays another random idle only while the idle countdown is still running.
	/// </summary>
	protected virtual void OnAnimEnded(string p_anim) {

		if (m_monster == null || m_monster.CurrentState == Monster.State.Cutscene || m_monster.Data == null || m_monster.Data.Hp == 0) {
			return;
		}

		if (!enabled) {
			if (m_player.Data.Hp == 0 || m_player.IsMoving()) {
				m_monster.AnimPlayer.Play("Idle_01");
			}
			return;
		}
		
		Monster.State curState		= m_monster.CurrentState;
	
		switch (curState) {
			case Monster.State.Idle:
			if (NeedToPlayIdleAnim()) {
				m_monster.RandomIdleAnim(0.3f, false);
			}
			break;
		}
	}

	protected virtual bool NeedToPlayIdleAnim() {
		return IdleTimer.Counter > 0;
	}

	/// <summary>
	/// HP 0 disables the AI, but the rest of this step still runs. The behavior is updated before
	/// UpdateGlobal so that combo sizes and attack flags come from the current HP band.
	/// </summary>
	protected virtual void FixedUpdate() {
		if (m_monster.Data.Hp == 0) {
			enabled					= false;
		}		
		
		UpdateBehavior(m_monster.Data.HpPercent);
		UpdateGlobal();
		
		switch(m_monster.CurrentState) {
		case Monster.State.Idle:
			UpdateIdle();
			break;
		case Monster.State.Attack:
			UpdateAttack();
			break;
		case Monster.State.Hit:
			UpdateHit();
			break;
		}
	}

	protected virtual void LateUpdate() {
	}
	
	protected virtual void UpdateGlobal() {
		// Update player location
		if (m_player != null) {
			m_playerAngle			= transform.GetLookAngle(m_player.transform);
			m_playerDir				= m_monster.GetRelativeDirection(m_playerAngle, 15.0f);
		}

		// The queue is refilled only outside the Attack state, with no countdown running and an
		// empty queue.
		if (m_monster.CurrentState != Monster.State.Attack && m_idleTimer.Counter == 0.0f && m_comboList.Count == 0) {			
			// The integer Random.Range excludes its upper bound, so comboCount 4 gives 1 to 3
			// attacks.
			int comboCount			= Random.Range(1, m_behavior.comboCount);
			PrepareComboString(comboCount);
		}
	}
	
	/// <summary>
	/// Attacks once the countdown is done, the player is inside ±130 degrees and the current
	/// animation loops or nothing is playing; otherwise it keeps turning toward the player.
	/// </summary>
	protected virtual void UpdateIdle() {
		bool overMaxAngle			= Mathf.Abs(m_playerAngle) >= playerAngleMax;
		
		if (m_idleTimer.Counter == 0.0f && !overMaxAngle) {
			AnimationState monAnim 	= m_monster.AnimPlayer.CurrentAnim;
			bool canAttack			= monAnim != null && monAnim.wrapMode == WrapMode.Loop || !m_monster.AnimPlayer.IsPlaying;

			if (canAttack) {
				Attack();
				return;
			}
		}
		
		TrackPlayerWhileIdling();
	}

	protected virtual void UpdateAttack() {
		TrackPlayerWhileAttacking();
	}

	/// <summary>
	/// Once the hit animation has finished, the remaining combo continues, or the monster idles.
	/// </summary>
	protected virtual void UpdateHit() {
		if (!m_monster.AnimPlayer.IsPlaying) {
			if (m_comboList.Count > 0) {
				Attack();
			} else {
				m_monster.Idle();
			}
		}
	}

	/// <summary>
	/// Picks the first trigger whose parameter is at or above p_hp, so trigger order matters:
	/// thresholds 0.3 then 1.0 with HP 0.5 select the second. When nothing matches, the triggers
	/// and an error are logged and the behavior stays as it was.
	/// </summary>
	protected virtual void UpdateBehavior(float p_hp) {

		string targetBehavior		= string.Empty;
		foreach (MonsterBehavior.Trigger trigger in m_triggers) {
			if (p_hp <= trigger.parameter) {
				targetBehavior		= trigger.behavior;
				break;
			}
		}
		
		if (targetBehavior == string.Empty) {
			foreach (MonsterBehavior.Trigger trigger in m_triggers) {
				Dbg.Log(trigger.ToString(), Dbg.NBLogType.COMMON_LOG);
			}
			
			Dbg.Log("Monster HP: " + p_hp, Dbg.NBLogType.COMMON_LOG);
			Dbg.LogError("Invalid monster behavior.", Dbg.NBLogType.COMMON_ERROR);
		}
		else {
			ChangeBehavior(targetBehavior);
		}
	}
}
