using UnityEngine;
using System.Collections;

public class LandDragonAI : AIController {

	// Phase for the fight with dragon.
	// One will transit to next phase when certain conditions has reached.
	// For example, when monsternear hp has dropped to certain level.
	public enum Phase{
		None,		// None, don't know
		Calm,		// Monster is too weak, only perform normal attacks
		Underground,	// Monster is diving
		Aggressive,	// Monster will try to rise
		BodySlam,	// Monster will attempt to slam the player
	}

	// Phases of attack. Subclass needed because of variable name rules.
	public class Underground {
		public enum Phase : int {
			None,
			GroundTrail,
			AttackWait,
			AttackSign,
			Attack,
			Rest,
		}
	};


	// Will go to underground when health is below this percentage
	private float m_phaseCalmHpThreshold = 0.75f;

	// Stun time after failed body slam
	private float m_stunTime = 5f;

	// Duration of underground
	private float m_phaseUndergroundDuration = 30f;

	// Duration of aggressive
	private float m_phaseAggressiveDuration = 30f;

	// Interruptable flag
	private bool m_interuptable = true;

	// Ground trail length (hard-coded)
	// If not, this timing should be the same as the animation...
	private float m_trailDuration = 2.5f;
	private float m_trailMaxAngle = 80f; 					// trail will go this angle away 
	private float m_trailMinRadius = 5f; 					// trail will be generated using radius value between min and max radius
	private float m_trailMaxRadius = 13.5f;

	public LandDragonGeyserAttack[] m_geyserAttacks;		// Array of geyser attacks

	// Internal myself
	private LandDragonAI.Phase m_phase;
	private LandDragonAI.Underground.Phase m_attackPhase;

	// Battle cam for normal battle
	private BattleCamera m_battleCamera;

	// Original position in the battlemap
	private Vector3 m_originalPosition;

	// Position just before it goes to ground
	private Vector3 m_beforeDivingPosition;

	// Position in previous frame
	private Vector3 m_prevPosition;

	// "Slam" hit ?
	private bool m_slamHit = false;

	// Default min attac
	private float m_defaultMinAttack;

	// Default max attack
	private float m_defaultMaxAttack;

	// Default speed
	private float m_defaultAgility;

	// Effect holder script
	private LandDragonSpecialFx m_vfx;

	// Attack type (ground trail attack)
	private int m_attackType = 0;

	// Direction to attack
	private int m_attackDirection = 1;

	// Rake time (ground trail, method 1)
	private float m_rakeTime = 0f;
	private float m_waitTime = 0f;
	private float m_signTime = 0f;
	private float m_restTime = 0f;

	// Rake duration
	private float m_rakeDuration = 3f;
	private float m_waitDuration = 2f;
	private float m_signDuration = 0.5f;
	private float m_restDuration = 2f;
	private float m_geyserDuration = 0f;

	// Geyser attack container
	private MonsterAttack m_undergroundAttack;

	// Timer of current Phase
	private NBTimer m_phaseTimer;

	// Trail time (ground trail, method 2)
	private float m_trailTime = 0f;
	private float m_trailMinAngle = 0f;
	private Vector3 m_trailPosition = Vector3.zero;

	// Reference to the dragon
	private LandDragon m_dragon;

	// Position to snap
	private Vector3 m_snapPosition = Vector3.zero;

	protected override void Awake()
	{
		base.Awake();

		// Get the effect holder script
		m_vfx = GetComponent<LandDragonSpecialFx>();

		// Get battlecam object
		GameObject tmpObj = GameObject.Find("Camera_Root");
		if(tmpObj != null){
			m_battleCamera = tmpObj.GetComponent<BattleCamera>();
		}

		// Phase timer instance default initialization
		m_phaseTimer = gameObject.AddComponent<NBTimer>();

		// Messege
		Messenger.AddListener("player_dead",OnPlayerDead);
		Messenger<MonsterCollisionData>.AddListener("player_get_hit",OnPlayerHit);
	}

	// Use this for initialization
	protected override void Start () {
		base.Start();

		// Initialize reference to dragon
		m_dragon = (LandDragon)m_monster;

		// Somewhere in battle area
		m_originalPosition = this.transform.position;

		// Save default attacks
		m_defaultMinAttack = m_monster.Data.MinAttack;
		m_defaultMaxAttack = m_monster.Data.MaxAttack;
		m_defaultAgility = m_monster.Data.Agi;

		// Set start phase
		phase = LandDragonAI.Phase.Calm;
	}

	// Enable
	protected override void OnEnable(){
		base.OnEnable();
		m_phaseTimer.Pause(false);
	}

	// Disable
	protected override void OnDisable(){
		base.OnDisable();
		m_phaseTimer.Pause(true);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		// Unregister
		Messenger.RemoveListener("player_dead",OnPlayerDead);
		Messenger<MonsterCollisionData>.RemoveListener("player_get_hit",OnPlayerHit);
	}

	// Stops the phase timer when the player is hit outside the arena, and registers a slam hit.
	private void OnPlayerHit(MonsterCollisionData p_collData){

		// Only when phase is underground
		if(phase == Phase.Underground){
			// Uses the distance from the world origin, so the arena is taken to be centred at the
			// origin. The underground countdown stops early only if it is still running.
			if(m_player.transform.position.sqrMagnitude >= BattleManager.squaredArenaRadius){
				if(m_phaseTimer.Counter > 0){
					m_phaseTimer.Stop();
				}
			}
		}
		// Slam attack
		else if(phase == Phase.BodySlam){
			if(p_collData.attack != null){
				if(p_collData.attack.animationName == LandDragon.SLAM_ATK_ANIM){
					m_slamHit = true;
				}
			}
		}
	}

	// Player dead method
	private void OnPlayerDead(){
		// Both branches run before the script is disabled below, because coroutines on this
		// component keep running when it is disabled.
		if(m_phase == Phase.Underground){

			// Wait until attack finish and get up
			StartCoroutine(WaitTilAttackFinishThenEmerge());
		}
		else if(m_phase == Phase.BodySlam){
			StartCoroutine(DiveToOrigin());
		}

		// Disable ai script
		enabled = false;
	}
	
	// Method called when phase count has reached the end.
	private void OnPhaseTimerEnd(){
		switch(phase){
		case Phase.Underground:
			StartCoroutine(BecomeAggressive());
			break;
		case Phase.Aggressive:
			StartCoroutine(PerformBodySlam());
			break;
		}
	}

	// Method called when player has finished knocking back
	private void OnPlayerFinishKnockBack(){
		SingletonComponent<BattleScreenUI>.Instance.ShowBattleUiButtons(true);
		m_player.transform.LookAt(transform.position);
		m_player.Idle();
	}

	// Method called when diving is finished
	private void OnDiveEnd(){
		if(phase == Phase.Underground){
			m_beforeDivingPosition = transform.position;
			
			m_phaseTimer.CountDown(m_phaseUndergroundDuration,OnPhaseTimerEnd);

			m_comboList.Clear();
			
			m_monster.Idle();
			m_monster.collider.enabled = false;
			
			// Switch to top camera and re-enable cutscene controller
			m_battleCamera.InterpolateCamera("Top Camera", 1.0f, true, null);
			SingletonComponent<CutsceneController>.Instance.enabled = true;
		}
	}
	
	// Method called whe emerge is finished
	private void OnEmergeDown(){

		Dbg.Log("OnEmergeDown");

		// Tell monster to be ready for attack
		if(m_monster.CurrentState != Monster.State.Intro){
			m_monster.Idle();
			m_monster.Invincible = false;
			m_idleTimer.CountDown(2.5f);

			// If player's already knocked down, pause idle timer
			if(m_player.Data.Hp == 0f){
				m_idleTimer.Pause(true);
			}
		}
		
		// For normal phase
		if(phase == Phase.Aggressive){
			m_phaseTimer.CountDown(m_phaseAggressiveDuration,OnPhaseTimerEnd);
			if(m_player.Data.Hp == 0f){
				m_phaseTimer.Pause(true);
			}
		}
	}

	// Method called when an animation begins
	private void OnAnimBegin(string p_anim){
		if(!enabled){
			return;
		}

		// Start the jump of the body slam
		if(p_anim == LandDragon.SLAM_ATK_ANIM){
			StartCoroutine("DoJump");
		}
	}

	// Hide feedback effect
	private void OnStopFeedbackFX(){
		SingletonComponent<BattleScreenUI>.Instance.ShowFeedbackFx(false, null);
	}

	// Method called when an animation has ended
	protected override void OnAnimEnded(string p_anim){
		// The end of the "Dive" animation is ignored entirely; the dive completion is handled
		// separately.
		if(p_anim != "Dive"){

			// Player is dead and dragon is above ground, go back to idle
			if(m_player != null && m_dragon != null && m_player.Data.Hp == 0f && !m_dragon.fullyUnderGround){
				m_dragon.AnimPlayer.Play("Idle_01");
			}

			if(!enabled){
				return;
			}

			if(p_anim == LandDragon.SLAM_ATK_ANIM){
				OnJumpEnd();
			}
			else if(!m_dragon.diving){
				base.OnAnimEnded(p_anim);
			}
		}
	}

	// Battle start
	protected override void OnBattleStart(){
		base.OnBattleStart();

		Dbg.Log("Monster Phase Before Start: " + phase);

		// The timer restarts only when it has already run out, so an Aggressive phase that was
		// interrupted reaches the slam 2 seconds after battle restarts.
		if(phase == Phase.Aggressive && Mathf.Approximately(m_phaseTimer.Counter, 0f)){
			m_phaseTimer.CountDown(2f,OnPhaseTimerEnd);
		}
		else if(phase == Phase.BodySlam){
			// A slam that was pending when battle paused is not resumed; the dragon goes back
			// underground instead.
			phase = Phase.Underground;
		}

		Dbg.Log("Monster Phase After Started: " + phase);

		if(m_dragon != null){
			Dbg.Log("Fully Undergound: " + m_dragon.fullyUnderGround);
		}
	}

	// Cutscene end
	protected override void OnCutsceneEnd(CutsceneController.CutsceneType p_type){
		base.OnCutsceneEnd(p_type);

		if(phase == Phase.BodySlam){
			phase = Phase.Underground;
		}
	}

	// Stun end
	protected override void OnStunEnd(){
		if(phase == Phase.BodySlam){
			phase = Phase.Underground;
		}
		else{
			base.OnStunEnd();
		}
	}

	// Stuck end
	protected override void OnStuckEnd(){
		if(phase == Phase.BodySlam){
			phase = Phase.Underground;
		}
		else{
			// Calls the base stun handler rather than a stuck handler.
			base.OnStunEnd();
		}
	}

	// Body slam jump has finished
	protected void OnJumpEnd(){
		StopCoroutine("DoJump");

		m_dragon.slamming = false;
		m_dragon.Idle();

		// If not hit, stun the monster
		if(!m_slamHit){
			StunLogic stunLogic = SingletonComponent<StunLogic>.Instance;
			if(stunLogic != null){
				stunLogic.StunMonster(m_stunTime,"Stumble_Idle");
			}
		}
		else{
			
			// There is some reaction to the player when he is hit
			// so wait until that anim is done end then dive
			if(m_player.Data.Hp > 0f){
				// If player not dead, dive
				StartCoroutine(WaitThenDive());
			}
		}

		// Cleared on every jump end so the next slam starts as a miss.
		m_slamHit = false;	// Since this can be shared
		m_monster.Invincible = false;

		// Notify
		Messenger.Invoke(LandDragonEvent.LAND_DRAGON_FINISH_JUMP);
	}

	// Tell the monster to emerge
	public void Emerge(){
		
		// Enable collider
		m_monster.collider.enabled = true;
		
		// Clear combo
		m_comboList.Clear();
		
		// Change camera
		m_battleCamera.InterpolateCamera("Fighting Camera", 1.0f, true, null);
		
		// Back to original location
		BattleManager bm = SingletonComponent<BattleManager>.Instance;
		Vector3 p = m_originalPosition;
		transform.position = p;
		bm.BattleReferencePoint = p;
		transform.LookAt(m_player.transform.position);
		
		// emerge
		m_dragon.Emerge();
	}
	
	// Method supplemental for transition from underground to aggressive
	private IEnumerator BecomeAggressive(){

		// Wait until last attack is performed.
		Dbg.Log("Wait until attack finish.");
		// Waits for Rest, so the switch to Aggressive happens only between attack cycles and never
		// in the middle of one.
		while(attackPhase != LandDragonAI.Underground.Phase.Rest){
			yield return null;
		}
		attackPhase = LandDragonAI.Underground.Phase.None;
		m_comboList.Clear();

		// Stop trail
		m_vfx.SetTrailActive(false);

		// Wait until monster can go to idle state.
		Dbg.Log("Wait until can be idle.");
		// Also waits while the script is disabled, for example during a dive or a jump.
		while(!m_monster.CanBecomeIdle() || !enabled){
			yield return null;
		}
		
		Debug.Log("Aggressive");
		phase = Phase.Aggressive;
	}

	// Method to perform slam attack
	private IEnumerator PerformBodySlam(){
		// Clear stuff first
		m_comboList.Clear();
		m_interuptable = false;


		Dbg.Log("Wait until can be idle.");
		while(!m_dragon.CanJump() || !enabled){
			yield return null;
		}

		// Disable monster's AI so it doesn't update during jump (we need to access controller)
		enabled = false;

		if(m_player.Data.Hp == 0){
			Dbg.Log("Player died before doing body-slam");
			yield break;
		}
		m_dragon.Idle();					// Tell the dragon to be idle first so it can be locked on
		enabled = true;						// Re-enable ai control because the control will be given to this next time

		Dbg.Log("Body Slam Attack!");
		MonsterAttack attack = new MonsterAttack();
		attack.type = MonsterAttack.Type.Ranged;
		attack.animationName = LandDragon.SLAM_ATK_ANIM;
		m_dragon.Attack(attack, 0.3f);
		Debug.Log("Body Slam");
		
		// Setting the phase resets slamming to false, so the phase is set first.
		phase = Phase.BodySlam;
		// Set after Attack, so UpdateIdle under BodySlam does not re-trigger the attack while the
		// slam runs.
		m_dragon.slamming = true;			//This needs to be true already
		m_interuptable = true;
	}

	// Method called when player is hit by the body slam: wait until the player
	// recovers then go back to the ground.
	private IEnumerator WaitThenDive(){

		//( when player is hit ) by the dragon
		while(m_player.CurrentState == Player.State.Hit){
			yield return null;
		}

		// Dive to ground
		phase = Phase.Underground;
	}

	// Check if can go to next phase
	protected override void UpdateGlobal()
	{
		// Check Concrete
		if(phase == Phase.Calm){
			if(m_monster.Data.HpPercent <= m_phaseCalmHpThreshold){
				phase = Phase.Underground;
			}
		}

		// Check always perform at the end
		base.UpdateGlobal();
	}

	protected override void LateUpdate()
	{
		// When no attack is current, base.LateUpdate is skipped as well.
		if(m_currentAttack != null){
			if(m_currentAttack.animationName == LandDragon.SLAM_ATK_ANIM ||
				m_currentAttack.animationName == LandDragon.SNAP_ATK_ANIM ||
				m_currentAttack.animationName == LandDragon.RAKE_ATK_ANIM){

				//For body-slam to work, don't update until the last frame
				//for snap-attack to work, don't update until the last frame

			}
			else{
				base.LateUpdate();
			}
		}
	}

	// Controls the idling state of dragon
	protected override void UpdateIdle()
	{
		if(phase == Phase.Underground){
			// Just started idling, have him dive down
			if(m_monster.AnimPlayer.CurrentAnim == null){
				
				// Dive is queued to play now and jumped to its end. An attack is issued right away
				// while the dive is still settling.
				AnimationState animState = base.animation.PlayQueued("Dive",QueueMode.PlayNow);
				animState.normalizedTime = 1f; // Backwards
				
				// Testing attack
				Attack();

				return;
			}

			if(m_monster.AnimPlayer.CurrentAnim == null)
				return;

			// If the dragon hasn't start diving yet
			if(!m_dragon.diving || !m_dragon.fullyUnderGround){
				return;
			}
			
			// A new underground attack starts only when the idle timer is empty and the current
			// clip loops or has stopped.
			if(m_idleTimer.Counter == 0) {

				WrapMode wrapMode = m_monster.AnimPlayer.CurrentAnim.wrapMode;
				bool canBecomeIdle = (wrapMode == WrapMode.Loop || m_monster.AnimPlayer.IsPlaying == false);
				if(canBecomeIdle){
					Attack();
				}
			}
			else if(m_playerDir != (int)MonsterController.Dir.Comp) {
				if(!m_monster.IsTurning()){
					m_monster.Turn(m_player.transform.position);
				}
			}
		}
		// When monster is performing slam successfully and will fall down
		else if(phase == Phase.BodySlam){
			
			if(!m_dragon.slamming){
				
				// Get angle befoe attack
				float ang = TransformExtension.GetLookAngle(transform, m_player.transform.position);
				
				// Check if should turn before completing idle state
				if(m_monster.IsTurning() == false){
					float angle90 = Mathf.Abs(ang);
					// Turns until the player is within 10 degrees before attacking.
					if(angle90 > 10f){
						m_monster.Turn(m_player.transform.position);
					}
					else{
						Attack();
					}
				}
			}
		}
		else{
			if(m_monster.AnimPlayer.CurrentAnimName != "Emerge"){
				base.UpdateIdle();
			}
		}
	}

	public override void Attack()
	{
		if(phase == Phase.Calm || phase == Phase.Aggressive){
			base.Attack();
		}
		// Phase: Underground
		else if(phase == Phase.Underground){		

			PrepareSignatureComboString();

			// Safety check
			if(m_comboList.Count == 0){
				return;
			}

			MonsterAttack attack = new MonsterAttack();
			attack.type = m_comboList[0];
			// Always true here, because an empty list has already returned above.
			if(m_comboList.Count > 0){
				m_comboList.RemoveAt(0);
			}

			string animName = string.Empty;
			if(attack.type == MonsterAttack.Type.Ranged){
				animName = LandDragon.RAKE_ATK_ANIM; // Ground Trail
			}
			else if(attack.type == MonsterAttack.Type.Signature){
				animName = LandDragon.SNAP_ATK_ANIM; // Snapping Earth attack
			}
			
			if(animName != string.Empty){
				attack.animationName = animName;
				if(m_monster.ChangeState(Monster.State.Attack)){
					m_currentAttack = attack;
					attackPhase = Underground.Phase.GroundTrail;
				}
			}
		}
		// Phase: Ready to rise
		else if(phase == Phase.BodySlam){

		}
	}
	
	// On entering next attack phase
	private void OnEnterAttackPhase(LandDragonAI.Underground.Phase p_next){
		switch(p_next){
		case Underground.Phase.GroundTrail: 		// Leave ground trail
			// Picks between the rake (0) and the snap trail (1) with equal odds.
			m_attackType = Random.Range(0,2);
			float duration = 0f;
			
			// Method 1
			if(m_attackType == 0){
				m_rakeTime = 0f;
				duration = m_rakeDuration;
				m_currentAttack = CreateAttackFromAnimInfo(LandDragon.RAKE_ATK_ANIM,MonsterAttack.Type.Ranged);

				// Animation direction
				transform.LookAt(m_player.transform);
				Vector3 dir = Vector3.right * m_attackDirection * 4f + Vector3.forward*3f;
				Vector3 forw = transform.TransformPoint(dir);
				transform.LookAt(forw);
				
				// Update this for max damage window
				m_monster.AnimPlayer.Play(LandDragon.RAKE_ATK_ANIM);
				// The rake duration is replaced by the clip length, so the GroundTrail timer ends
				// together with the animation. The value stays changed for later rakes.
				m_rakeDuration = m_monster.AnimPlayer.CurrentAnim.length;
			}
			// Method 2
			else{
				m_trailTime = 0f;
				duration = m_trailDuration;
				// The snap trail alternates its side each time.
				m_attackDirection = -m_attackDirection;
				m_currentAttack = CreateAttackFromAnimInfo(LandDragon.SNAP_ATK_ANIM,MonsterAttack.Type.Heavy);

				// Start trail
				m_vfx.SetTrailActive(true);
			}

			// Geyser duration
			if(m_geyserAttacks != null){
				// Geysers fire after a quarter of the attack time less half a second. With the 2.5
				// second trail this is (2.5 - 0.5) / 4 = 0.5 seconds.
				m_geyserDuration = (duration-0.5f)/4f;
			}
			break;
		case Underground.Phase.AttackSign:
			m_signTime = 0f;

			// Stop trail
			m_vfx.SetTrailActive(false);

			// Snapping mark
			if(m_attackType == 1){

				// Save position to snap
				m_snapPosition = m_player.transform.position;
				m_vfx.SetSignActive(true, m_snapPosition);

			}			
			break;
		case Underground.Phase.AttackWait:
			m_waitTime = 0f;

			if(m_attackType == 0){ 
				m_waitDuration = 0.5f;
			}
			else if(m_attackType == 1){ // Snap
				m_waitDuration = 0.2f;
			}
			break;		
		case Underground.Phase.Attack:
			
			// Ground trail
			if(m_attackType == 0){
				m_currentAttack.type = MonsterAttack.Type.Ranged;
				m_currentAttack.animationName = LandDragon.RAKE_ATK_ANIM;

				// Direction that the attack will attack
				m_attackDirection = -m_attackDirection;
				// The direction is flipped before use, so consecutive rakes alternate sides. The
				// dragon is placed 7 units back along its facing so that it rakes through the
				// player's side point.
				Vector3 dir = m_player.transform.TransformPoint(Vector3.right*-m_attackDirection);
				transform.LookAt(dir);
				transform.position = dir - transform.forward * 7f;

				m_monster.Attack(m_currentAttack,0f);
			}
			// Snapping attack
			else if(m_attackType == 1){
				transform.position = m_snapPosition;
				m_currentAttack.type = MonsterAttack.Type.Signature;
				m_currentAttack.animationName = LandDragon.SNAP_ATK_ANIM;
				m_monster.Attack(m_currentAttack,0f);
			}
			break;
		case Underground.Phase.Rest:{
			// Returns to the spot where the dive ended before the next cycle.
			transform.position = m_beforeDivingPosition;
			m_restTime = 0f;
		}
			break;
		default:
			break;
		}
	}
	
	// On exiting prvious attack phase
	private void OnExitAttackPhase(LandDragonAI.Underground.Phase p_prev){
		switch(p_prev){
		}
	}



	// Same as before, but compressed certain functions to not have to take so much space
	protected override void UpdateAttack(){
		// Monster is underground
		if(phase == Phase.Underground){

			switch(m_attackPhase)
			{
				// Ground trail
			case Underground.Phase.GroundTrail:
				
				if(m_attackType == 0){
					m_rakeTime += Time.deltaTime;		
					
					// Move forward slowly
					transform.Translate(Vector3.forward*Time.deltaTime*5f);
					
					if(m_rakeTime >= m_rakeDuration){
						attackPhase = Underground.Phase.AttackSign;
					}
				}
				else if(m_attackType == 1){
					
					// Point to player first
					transform.LookAt(m_player.transform);
					
					// Method 2						
					m_trailTime += Time.deltaTime;
					// normalTime runs from 0 to 1 over m_trailDuration. Angle and radius are
					// lerped, and Lerp clamps them, so the trail stops at 80 degrees and 13.5
					// units.
					float normalTime = (m_trailTime)/m_trailDuration;
					
					// Has angle
					float ang = Mathf.Lerp(m_trailMinAngle,m_trailMaxAngle,normalTime);
					
					// Has radius
					float radius = Mathf.Lerp(m_trailMinRadius,m_trailMaxRadius,normalTime);
					
					// Position
					float arad = ang*Mathf.Deg2Rad;
					// Sin goes to z and cos to x, so the angle is measured from the dragon's right
					// side toward its forward side. A negative direction mirrors the trail to the
					// left.
					float zPos = Mathf.Sin(arad) * radius;
					float xPos = Mathf.Cos(arad) * radius;
					
					// Mirror
					if(m_attackDirection < 0){
						xPos = -xPos;
					}
					
					// Apply								
					m_trailPosition.x = xPos;
					m_trailPosition.z = zPos;
					m_trailPosition.y = 0;
					m_trailPosition = transform.TransformPoint(m_trailPosition);
					
					// Show trail position
					m_vfx.SetTrailPosition(m_trailPosition);

					// Get next phase
					if(normalTime >= 1f){
						attackPhase = Underground.Phase.AttackSign;
					}
				}			
				break;
			case Underground.Phase.AttackSign:
				m_signTime +=Time.deltaTime;
				if(m_signTime >= m_signDuration){
					attackPhase = Underground.Phase.AttackWait;
				}
				break;		
			case Underground.Phase.AttackWait:
				m_waitTime += Time.deltaTime;
				if(m_waitTime >= m_waitDuration){
					attackPhase = Underground.Phase.Attack;
				}
				break;		
			case Underground.Phase.Attack:
				// Rake attack
				if(m_attackType == 0){
					// Move towards
					transform.Translate(Vector3.forward*Time.deltaTime*5f);
				}
				
				// The Attack phase ends when the animation stops.
				if(!m_monster.AnimPlayer.IsPlaying){
					attackPhase = Underground.Phase.Rest;
				}
				break;		
			case Underground.Phase.Rest:
				m_restTime += Time.deltaTime;
				if(m_restTime >= m_restDuration){
					attackPhase = Underground.Phase.GroundTrail;
				}
				break;		
			default:
				break;				
			}

			// Geyser attack
			if(m_geyserDuration > 0){
				m_geyserDuration -= Time.deltaTime;
				if(m_geyserDuration <= 0){

					// Position of player
					Vector3 pPos = m_player.transform.position;
					
					// Vector from dragon to player
					Vector3 vec = pPos - transform.position;
					
					// Rotation
					float ang = Mathf.Rad2Deg * (m_player.StrafeDistance/vec.magnitude);
					Quaternion quat = Quaternion.AngleAxis(ang,Vector3.up);
					Vector3 pos1 = transform.position + (quat * vec);
					quat = Quaternion.AngleAxis(-ang,Vector3.up);
					Vector3 pos2 = transform.position + (quat*vec);
					int rand = Random.Range(0,2);

					// Index 0 always erupts under the player. Indices 1 and 2 erupt on either
					// side, at 0.75 and 1.5 seconds, in a random order. The array needs at least
					// three entries.
					m_geyserAttacks[0].Explode(pPos,0f);

					// Explode all
					if(rand == 0){
						m_geyserAttacks[1].Explode(pos1,0.75f);
						m_geyserAttacks[2].Explode(pos2,1.50f);
					}
					else{
						m_geyserAttacks[1].Explode(pos2,0.75f);
						m_geyserAttacks[2].Explode(pos1,1.50f);
					}
					
					// Stop count
					m_geyserDuration = 0;
				}
			}
		}
		// When ready to rise
		else if(phase == Phase.BodySlam){
		}
		// Monster is not underground
		else{

			TrackPlayerWhileAttacking();
		}
	}

	// Dive
	private IEnumerator DoDive(){
		enabled = false;

		// Disable cutscene controller so that it 
		//will not look at anywhere other that the monster
		SingletonComponent<CutsceneController>.Instance.enabled = false;
		
		// Wait until the dragon can go underground
		StunLogic stunLogic = SingletonComponent<StunLogic>.Instance;
		// The || binds after the &&, so the wait lasts while diving is impossible or while a stun
		// is active.
		while(!m_dragon.CanDive() || stunLogic != null && stunLogic.IsMonsterStunning())
		{
			yield return null;
		}

		// Check if the player is not yet dead (when dragon is in calm phase it could still die)
		if(!m_player.IsDead()){
			// Immortal dragon spotted!
			enabled = true;
			m_monster.Invincible = true;
			m_dragon.Dive();
		}
	}

	// Jump
	private IEnumerator DoJump(){
		m_monster.Invincible = true;
		
		Messenger.Invoke(LandDragonEvent.LAND_DRAGON_JUMP);
		
		// Turn to player's last position before it gets out of sight
		Rotor rotor = m_dragon.GetComponent<Rotor>();
		
		// Wait until the body-slam is in the last phase
		while(m_monster.CurrentAttack != null && m_monster.CurrentAttack.phase.CompareTo(MonsterAttack.Phase.DamageWindow) < 0)
		{
			if(rotor != null){
				rotor.BeginRotate(m_player.transform.position,0.5f);
			}
			yield return null;
		}
		
		// Dragon could have been knocked off during last phase of body-slamp attack, so while setting
		// to invincilbe, it would break.
		// Stop turning when no longer performing the body slam
		if(m_monster.CurrentState != Monster.State.Attack || m_monster.AnimPlayer.CurrentAnimName != LandDragon.SLAM_ATK_ANIM){
			m_monster.StopTurn();
			yield break;
		}
		
		// Add feedback
		SingletonComponent<BattleManager>.Instance.BattleReferencePoint = m_player.transform.position;
		SingletonComponent<BattleScreenUI>.Instance.ShowFeedbackFx(true);
		
		// Put delay in this
		Invoke("OnStopFeedbackFX",2f);
		
		// Move to calculated distance
		CharacterMovement moveScript = m_monster.GetComponent<CharacterMovement>();
		Dbg.Log("m_dragon jump to: " + SingletonComponent<BattleManager>.Instance.BattleReferencePoint);
		
		// Get info
		MonsterAttackParameter attackParam = m_monster.AttackParameterDB[LandDragon.SLAM_ATK_ANIM];
		float dist = (transform.position - SingletonComponent<BattleManager>.Instance.BattleReferencePoint).magnitude;
		// Jump time is the gap between the first damage window and the following window, scaled by
		// playback speed. With a gap of 1.2 at speed 2, the jump lasts 0.6 seconds, and a 9 unit
		// distance gives a speed of 15.
		float jumpTime = (attackParam.windownWindows[0] - attackParam.damageWindows[0])/m_monster.AnimPlayer.CurrentAnim.speed;
		
		// Speed
		float speed =  dist/jumpTime;
		
		moveScript.MoveTo(SingletonComponent<BattleManager>.Instance.BattleReferencePoint,speed,speed,0f,OnJumpEnd);
	}

	private IEnumerator WaitTilAttackFinishThenEmerge(){

		// This one checks if the dragon is null cause dragon controller does not handle that
		if(m_dragon == null)
			yield break;

		m_dragon.IsReady = false;

		// Wait until attack are over
		while(m_dragon.CurrentState == Monster.State.Attack && m_dragon.AnimPlayer.IsPlaying){
			yield return null;
		}

		// Wait until dived
		if(m_dragon.fullyUnderGround){
			phase = Phase.Aggressive;		// To further call anims
		}
		else{
			// Writes the field directly so the setter's Emerge is skipped while the dragon is
			// still above ground; the setter path is used only once it is fully under ground.
			m_phase = Phase.Aggressive;		// To just change phase
		}

		while(m_dragon.diving){
			yield return true;
		}

		// Validate
		m_dragon.IsReady = true;
	}

	// Dive and come back up at the origin
	private IEnumerator DiveToOrigin(){
		m_dragon.IsReady = false;

		// Dive down
		m_dragon.Dive();

		// Wait
		Waiter waiter = new Waiter();
		yield return StartCoroutine(waiter.WaitUntil(4f, false));

		// Original position
		m_dragon.transform.position = Vector3.zero;
		if(SingletonComponent<BattleManager>.Instance != null){
			SingletonComponent<BattleManager>.Instance.BattleReferencePoint = m_dragon.transform.position;
		}

		// Emerge
		m_dragon.Emerge();
		while(m_dragon.diving){
			yield return true;
		}

		// Close slam
		m_dragon.slamming = false;		// This is turned in underground state though.

		m_dragon.IsReady = true;
	}

	protected override void PrepareComboString(int p_comboCount){
		switch(phase){
		case Phase.Calm:
			PrepareNormalComboString();
			break;
		case Phase.Underground:
			PrepareSignatureComboString();
			break;
		case Phase.Aggressive:
			PrepareNormalComboString();
			break;
		case Phase.BodySlam:
			m_comboList.Clear();
			break;			//Do nothing. attacks will be called automatically
		}
	}

	private void PrepareNormalComboString(){
		m_comboList.Clear();

		// A normal combo has 1 to 3 hits, each one Light or Medium with equal odds.
		int comboCount = Random.Range(1, 4);
		for(int i=0;i<comboCount;i++){
			int i2 = Random.Range(0,2);
			m_comboList.Add(i2 == 0 ? MonsterAttack.Type.Weak:MonsterAttack.Type.Heavy);
		}
	}

	private void PrepareSignatureComboString(){
		m_comboList.Clear();

		int mixLen = 1;
		for(int i=0;i<mixLen;i++){
			int r = Random.Range(0,2);
			m_comboList.Add(r==0 ? MonsterAttack.Type.Ranged : MonsterAttack.Type.Signature);
		}
	}

	private MonsterAttack CreateAttackFromAnimInfo(string animName,MonsterAttack.Type attackType){
		
		MonsterAttack attack = new MonsterAttack();
		attack.animationName = animName;
		attack.type = attackType;
		attack.knockSpeed = 0f;
		
		return attack;
	}


	/// <summary>
	/// Setting this property is not a plain store: Calm restores default stats, Underground doubles
	/// attack and starts the dive coroutine, Aggressive teleports and emerges. Every set also
	/// clears slam hit, combo list and slamming, and broadcasts LAND_DRAGON_PHASE_CHANGE, even when
	/// the value is unchanged.
	/// </summary>
	public LandDragonAI.Phase phase{
		get{
			return m_phase;
		}
		set{
			Dbg.Log ("Changing Phase From: " + m_phase + ", To: " + value);

			m_phase = value;
			switch(m_phase){
			case Phase.Calm:
				
				// Restore original attack
				m_monster.Data.MinAttack = m_defaultMinAttack;
				m_monster.Data.MaxAttack = m_defaultMaxAttack;
				m_monster.Data.Agi = m_defaultAgility;
				
				// Speed
				m_monster.SpeedModifier = 1.5f;
				break;
			case Phase.Underground:
				
				m_monster.Data.MinAttack = m_defaultMinAttack * 2;
				m_monster.Data.MaxAttack = m_defaultMaxAttack * 2;
				
				StartCoroutine(DoDive());
				break;
			case Phase.Aggressive:
				Emerge();
				break;
			case Phase.BodySlam:
				break;
			}

			// Reset attack condition
			m_slamHit = false;
			m_interuptable = true;
			// The setter reads m_dragon, so it must not run before Start has assigned it.
			m_dragon.slamming = false;
			m_comboList.Clear();

			Dbg.Log("m_slamHit: " + m_slamHit);
			Dbg.Log("m_interuptable: " + m_interuptable);
			Dbg.Log("m_dragon.slamming: " + m_dragon.slamming);

			// Notify
			Messenger<LandDragonAI.Phase>.Invoke(LandDragonEvent.LAND_DRAGON_PHASE_CHANGE,value);		
		}
	}

	public LandDragonAI.Underground.Phase attackPhase{
		get{
			return m_attackPhase;
		}
		set{
			OnExitAttackPhase(m_attackPhase);
			m_attackPhase = value;
			OnEnterAttackPhase(m_attackPhase);
		}
	}

	public NBTimer phaseTimer{
		get{
			return m_phaseTimer;
		}
	}

	public NBTimer idleTimer{
		get{
			return m_idleTimer;
		}
	}
}
