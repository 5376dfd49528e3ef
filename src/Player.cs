/*
 * Runs the player fighter in battle as a state machine built on StateMachine: a static table feeds
 * the base transition table, ChangeState adds health rules, and OnEnter and OnExit switch
 * colliders, timers and readiness flags per state. Action methods such as the attacks, Block,
 * Strafe, SideStep, RipostDodge, RunTo and KnockBack change state and start clips through
 * NBAnimation. Animation events registered in InitAttackParameters under this class's callback
 * names, together with OnAnimEnded, move the state on. Update runs UpdateGlobal every frame for
 * stamina, exhaustion and a short queue of attack commands that fire when CanAttack allows. Awake
 * must run before Start and before the Data setter, because it creates the colliders, timers and
 * buffers they use, and FixedUpdate's Init pass caches the BattleManager that BeginJump reads.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Direction = PlayerAttack.Direction;

[RequireComponent(typeof(NBAnimation))]
public class Player : StateMachine
{
	/// <summary>
	/// Max is not a real state. Its integer value, 15, sizes the per-state array built in the
	/// constructor, so any new state must go before it and also get a row in m_transitionList.
	/// </summary>
	public enum State
	{
		None = -1,
		Init,
		Intro,
		Idle,
		Block,
		Dodge,
		SideStep,
		Strafe,
		RipostDodge,
		Exhaust,
		Hit,
		Attack,
		Stun,
		Death,
		NoMore,
		Cutscene,
		Max,
	}
	
	/// <summary>
	/// Left (0) and Right (1) also serve as indexes into strafeAnimations, so None (-1) must not
	/// reach Strafe.
	/// </summary>
	public enum DodgeDirection
	{
		None = -1,
		Left,
		Right,
	}
	
	/// <summary>
	/// The integer value indexes the four-entry name tables in PlayHitAnim and PlayHitHeavyAnim.
	/// </summary>
	public enum HitReact
	{
		Bottom,
		Top,
		Left,
		Right,
	}
	
	public enum ChargePose
	{
		None = -1,
		Top,
		Bottom,
		Left,
		Right,
		LeftTop,
		RightTop,
		LeftBottom,
		RightBottom,
	}
		
	/// <summary>
	/// Holds one row per State from Init to Cutscene, in enum order, because the constructor uses a
	/// row's position as that state's index. The base class's InitTransitionTable decides how each
	/// row is read. The rows line up with the changes made in this class: for example, the NoMore
	/// row holds only Death, and OnAnimEnded moves Death to NoMore.
	/// </summary>
	static Player.State[][] m_transitionList = new Player.State[][] 
	{
		/*Init*/         new Player.State[] {},
		/*Intro*/        new Player.State[] { State.Init, State.Idle },
		/*Idle*/         new Player.State[] { State.Init, State.Intro, State.Idle, State.Attack, State.Block, State.Strafe, State.RipostDodge, State.SideStep, State.Exhaust, State.Hit, State.Stun, State.Cutscene, State.NoMore },
		/*Block*/        new Player.State[] { Player.State.Idle, Player.State.Attack, Player.State.Strafe, Player.State.Hit },
		/*Dodge*/        new Player.State[] { State.Idle, State.Attack },
		/*SideStep*/     new Player.State[] { State.Idle, State.Attack, State.Strafe },
		/*Strafe*/       new Player.State[] { State.Idle, State.Attack, State.SideStep, State.Strafe },
		/*RipostDodge*/  new Player.State[] { State.Idle, State.Attack, State.SideStep, State.Strafe },
		/*Exhaust*/      new Player.State[] { State.Attack, State.Strafe, State.SideStep, State.Idle, State.Hit, State.Block },
		/*Hit*/          new Player.State[] { State.Idle, State.Attack, State.Block, State.Dodge, State.Strafe, State.SideStep, State.Exhaust },
		/*Attack*/       new Player.State[] { State.Idle, State.Attack, State.Block, State.Strafe, State.Cutscene },
		/*Stun*/         new Player.State[] { Player.State.Block },
		/*Death*/        new Player.State[] { State.Idle, State.Hit, State.Attack, State.Block, State.Dodge, State.Strafe, State.Exhaust, State.SideStep, State.Cutscene },
		/*NoMore*/       new Player.State[] { Player.State.Death },
		/*Cutscene*/     new Player.State[] { State.Init, State.Intro, State.Idle, State.Attack, State.Block, State.Strafe, State.SideStep, State.Exhaust, State.Hit, State.Stun },
	};

	public Player() : base()
	{
		// The array is sized by State.Max (15) and the table has 15 rows, so every slot gets a
		// list.
		List<Enum>[] list = new List<Enum>[(int)State.Max];
		for( int i=0; i<m_transitionList.Length; ++i)
		{
			list[i] = new List<Enum>();
			// Each State is boxed to Enum because the base transition table takes List<Enum>
			// entries.
			foreach (var s in m_transitionList[i])
				list[i].Add((Enum)s);
		}
		
		InitTransitionTable(list);
	}
	
	public override bool ChangeState(Enum p_next)
	{
		// Adds two health rules before the base check. While m_regenerateHpAndImmortal is set, a
		// request for Death returns false. With Hp at 0, a request for Idle or Attack returns
		// false, while Cutscene, Death and NoMore still go on to base.ChangeState.
		if (p_next.Equals(State.Death) && m_regenerateHpAndImmortal)
			return false;

		if (m_data.Hp == 0 &&
		    !p_next.Equals(State.Cutscene) && 
		    !p_next.Equals(State.Death) &&
		    !p_next.Equals(State.NoMore))
			return false;
		
		return base.ChangeState(p_next);
	}
	
	protected override void OnEnter(Enum p_previous, Enum p_current)
	{
		// Runs the entry side effects for the new state. States with no case here, such as Init,
		// Intro, Dodge, SideStep, Strafe and Stun, are entered with no change.
		switch ((State)p_current)
		{
		case State.Idle:
			// Entering Idle restores both readiness flags and body collision. It also clears the
			// dodge flag set through DodgeSuccess, so OnCollide reports the next hit. Finally it
			// sets the last attack's type back to None, the value PerformAttackSequence looks for
			// before it picks a type and damage multiplier.
			IsReady = true;
			m_readyToAttack = true;
					
			EnableCollision(true);
			m_dodgeSuccess = false;
			
			if (m_attack != null)
				m_attack.type = PlayerAttack.Type.None;
			
			break;
			
		case State.Attack:
			// Resets the combo countdown that OnExit starts when an attack ends. An attack begun
			// within m_comboTime (1.25 s) of the last one therefore keeps ComboCount and
			// m_comboMove going instead of reaching OnComboTimerEnd.
			m_comboRecognitionTimer.Reset();
			break;
			
		case State.Exhaust:
			EnableCollision(true);
			break;
			
		case State.Block:
			IsReady = false;
			EnableCollision(true);
			break;
			
		case State.Hit:
			IsReady = false;
			break;
			
		case State.RipostDodge:
			// The body collider stays off for the whole perfect dodge. Leaving RipostDodge, and
			// the end of PerformRipostDodge, turn it back on.
			EnableCollision(false);
			break;
			
		case State.Death:
			// Hp is forced to 0, so from here ChangeState accepts only Cutscene, Death or NoMore.
			// The animation player is re-enabled so the death clip plays even if it had been
			// switched off.
			m_data.Hp = 0;
			
			m_swordCollider.enabled = false;
			EnableCollision(false);
			
			m_anim.enabled = true;
			m_anim.Play(m_deadAnim);
			
			m_rotor.StopRotate();
			m_moveScript.StopMove();
			Messenger.Invoke("player_dead");
			break;
			
		case State.Cutscene:
			// A cutscene sets both readiness flags, so they do not block CanAttack or
			// CanBecomeIdle afterwards. It also halts any run or orbit in progress.
			IsReady = true;
			m_readyToAttack = true;
			
			m_moveScript.StopMove();
			m_orbit.StopOrbit();
			break;
			
		case State.NoMore:
			IsReady = true;
			break;
		}
	}
	
	protected override void OnExit(Enum p_current, Enum p_next)
	{
		switch ((State)p_current)
		{
		case State.Intro:
			// The body collider starts disabled from Awake, and leaving Intro is one of the points
			// that switches it on.
			EnableCollision(true);
			break;
		
		case State.Attack:
			// However an attack is left, the sword hit box is cleared and the figure-of-eight time
			// scale returns to 1. The countdown that follows calls OnComboTimerEnd if no new
			// attack enters Attack before it ends.
			m_readyToAttack = true;
			m_swordCollider.enabled = false;
			m_anim.TimeScale = 1.0f;
			
			// Start combo timer
			m_comboRecognitionTimer.CountDown(m_comboTime, OnComboTimerEnd);
			break;

		case State.SideStep:
		case State.Strafe:
			IsReady = true;
			m_orbit.StopOrbit();
			break;

		case State.RipostDodge:
			EnableCollision(true);
			// Undoes the pause set at the start of PerformRipostDodge, so the combo countdown does
			// not run down during the dodge.
			m_comboRecognitionTimer.Pause(false);
			break;

		case State.Block:
			Messenger.Invoke("player_finish_block");
			break;
			
		case State.Hit:
			IsReady = true;
			break;
		}
	}
	
	public new Player.State CurrentState 
	{
		// Hides the base property with a typed version. The cast relies on the base holding only
		// Player.State values.
		get { return (Player.State)base.CurrentState; }
	}
	
	public void Awake()
	{
		var mRenderer = gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
		// Skinned mesh bounds keep updating while off screen, so the model is not culled on stale
		// bounds during large animated moves.
		mRenderer.updateWhenOffscreen = true;
		
		// This component is required on the Game Object so we shouldn't be regrading what happens if it's not
		// found anyways
		m_anim = gameObject.GetComponent<NBAnimation>();
		
		// Init regeneration timer
		m_regenTimer = gameObject.AddComponent<NBTimer>();
		m_regenTimer.Name = "Regen Timer";
		
		// Init blocking timer
		m_blockTimer = gameObject.AddComponent<NBTimer>();
		m_blockTimer.Name = "Block Timer";
		
		// Init combo recognition timer
		m_comboRecognitionTimer = gameObject.AddComponent<NBTimer>();
		m_comboRecognitionTimer.Name = "Combo Timer";
		// Only this timer has IsRealtime turned off, so it counts in game time rather than real
		// time.
		m_comboRecognitionTimer.IsRealtime = false;
		
		// Detect body collision
		Transform mTransform = transform.FindInHierarchy("Male_ Spine1");
		// The body hit box is a trigger on the spine bone, so it follows the animated torso, and
		// CollisionDetector forwards its contacts to OnCollide. It starts disabled, and only
		// EnableCollision switches it afterwards.
		CollisionDetector mDetector = mTransform.gameObject.AddComponent<CollisionDetector>();
		mDetector.collisionCallback = OnCollide;
		
		BoxCollider mCollider = mTransform.gameObject.AddComponent<BoxCollider>();
		mCollider.center = new Vector3(-0.1f, 0.0f, 0.0f);
		mCollider.size = new Vector3(1.35f, 1.1f, 1.1f);
		mCollider.isTrigger = true;
		mCollider.gameObject.tag = "Player";
		mCollider.enabled = false;
		m_bodyCollider = mCollider;
		
		// Init sword collider
		mTransform = transform.FindInHierarchy("Sword_Bone");
		mCollider = mTransform.gameObject.AddComponent<BoxCollider>();
		mCollider.center = new Vector3(-2.0f, 0.0f, 0.0f);
		mCollider.size = new Vector3(3.0f, 0.3f, 0.3f);
		mCollider.gameObject.tag = "Player";
		mCollider.enabled = false;
		m_swordCollider = mCollider;

		// Holds the attack and attacker for the sword collider. PerformAttackSequence, RepelAttack
		// and the riposte overwrite its attack, and the Data setter fills attackerData.
		CollisionData mSwordCollisionData = m_swordCollider.gameObject.AddComponent<PlayerCollisionData>();
		mSwordCollisionData.attacker = gameObject;
		
		// Unity reports trigger and collision contacts only when one side has a Rigidbody. Making
		// it kinematic lets the sword follow the bone animation without physics pushing it.
		Rigidbody mRigidbody = mTransform.gameObject.AddComponent<Rigidbody>();
		mRigidbody.isKinematic = true;
		mRigidbody.useGravity = false;
		mRigidbody.angularDrag = 0.0f;
		mRigidbody.freezeRotation = true;
		mRigidbody.interpolation = RigidbodyInterpolation.None;
		mRigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
		
		// Weapon trail
		UnityEngine.Object objResource = Resources.Load("Prefabs/BattleView/TrailRenderer");
		GameObject objTrail = Instantiate(objResource) as GameObject;
		// The trail prefab is parented to the sword bone so it follows the blade. It stays
		// disabled until OnTrailStart runs with m_enableTrail set.
		objTrail.transform.parent = mTransform;
		m_swordTrail = objTrail.GetComponent<TrailRenderer>();
		m_swordTrail.enabled = false;
		
		// Init attack string
		m_atkString = new PlayerAttack[m_maxAtkCount];
		// Both buffers are sized once from m_maxAtkCount (default 5), so changing that field after
		// Awake does not resize them.
		m_atkExpTimes = new float[m_maxAtkCount];
		m_atkCount = 0;

		// Look component
		gameObject.AddComponent<SmoothLookAt>();
		
		m_moveScript = gameObject.AddComponent<CharacterMovement>();
		m_rotor = gameObject.AddComponent<Rotor>();
		m_orbit = gameObject.AddComponent<OrbitAroundTarget3D>();
		
		// Init fader
		m_fader = gameObject.AddComponent<ModelFader>();
		m_fader.fadeShader = Shader.Find("Mobile/Monster Slayer/Alpha Blend For Textured Faders");
			
		AttackSpeedModifier = 1.0f;
		DeadCutscene = CutsceneController.CutsceneType.NONE;
		// These four listeners are removed one for one in OnDestroy, so additions here need a
		// matching removal there.
		Messenger.AddListener("battle_start", OnBattleStart);	// Called when the player has entered the fighting area
		Messenger.AddListener("battle_end", OnBattleEnd);	// Called when monster has been defeated by player
		Messenger<CutsceneController.CutsceneType>.AddListener(CutsceneMessage.CUTSCENE_START, OnCutsceneStart);
		Messenger<CutsceneController.CutsceneType>.AddListener(CutsceneMessage.CUTSCENE_END, OnCutsceneEnd);
		
		// Init debug tool
		gameObject.AddComponent<PlayerDebugGUI>();
	}
	
    /// <summary>
    /// Start is called on the frame when a script is enabled just before
    /// any of the Update methods is called the first time.
    /// </summary>
    public void Start()
    {
		m_shadow = gameObject.GetComponentInChildren<ShadowProjector>();
		// Without a ShadowProjector, Start returns before InitAttackParameters. The clip events
		// that drive OnDamageWindow, OnWindDown, OnAttackEnd and the trail are then not registered
		// here.
		if (m_shadow == null )
		{
			Dbg.LogError("Player doesn't have 'ShadowProjector'.", Dbg.NBLogType.COMMON_ERROR);
			return;
		}
		
		InitAttackParameters();
    }

	private void OnDestroy()
	{
		Messenger.RemoveListener("battle_start", OnBattleStart);	// Called when the player has entered the fighting area
		Messenger.RemoveListener("battle_end", OnBattleEnd);	// Called when monster has been defeated by player
		Messenger<CutsceneController.CutsceneType>.RemoveListener(CutsceneMessage.CUTSCENE_START, OnCutsceneStart);
		Messenger<CutsceneController.CutsceneType>.RemoveListener(CutsceneMessage.CUTSCENE_END, OnCutsceneEnd);
	}
	
    public bool CanAttack()
    {
		// All four conditions must hold: Attack is reachable from the current state, the player is
		// ready, m_readyToAttack has been restored by OnAttackEnd or a state change, and Stamina
		// is above 0.
		return IsReachableFromCurrent(State.Attack) && IsReady && m_readyToAttack && Stamina > 0f;
    }
	
	public bool CanBecomeIdle()
	{
		var conditionAssemble = IsReachableFromCurrent(State.Idle) && IsReady;
		// Idle is also refused while CharacterMovement is still moving, so a run or knockback
		// finishes before idling.
		conditionAssemble = conditionAssemble && !m_moveScript.IsMoving();
		return conditionAssemble;
	}

	public bool CanPlayCutscene()
	{
		return IsReachableFromCurrent(State.Cutscene);
	}
	
	public bool CanStrafe()
	{
		// Either Strafe or RipostDodge must be reachable. The player must also be ready, standing
		// still and have stamina above 0.
		return (IsReachableFromCurrent(Player.State.Strafe) || IsReachableFromCurrent(Player.State.RipostDodge)) && 
			(Stamina > 0f && !IsMoving()) && IsReady;
	}
	
	public void Exhaust()
	{
		// UpdateGlobal calls this from Idle or Block when stamina runs out. The clip plays only if
		// the change is accepted.
		if ( ChangeState(State.Exhaust))
		{
			m_anim.Play("Exhaustion");
		}
	}
	

    /// <summary>
    /// This function is called every fixed framerate frame, if the MonoBehaviour is enabled.
    /// </summary>
    public void FixedUpdate()
    {
		// Copies the state into the public m_currentState field once per fixed step.
		m_currentState = this.CurrentState;
		
		switch (m_currentState)
		{
		case State.Init:
			// The first fixed step in Init with IsReady false caches BattleManager, which
			// BeginJump later reads, and starts the idle pose. Setting IsReady true stops this
			// block from running again.
			if (this.IsReady == false)
			{
				m_battleManager = SingletonComponent<BattleManager>.Instance;

				m_anim.Play("Idle");
				this.IsReady = true;
				m_readyToAttack = true;
			}
			break;
		}

    }
	
	
	public void EnableCollision(bool p_enable)
	{
		// Only the body trigger is switched here. The sword collider is handled by the attack
		// code.
		m_bodyCollider.enabled = p_enable;
	}
	
	public void PerformAttackSequence(PlayerAttack p_atk, float p_blendTime = 0.15f)
	{
		ChangeState(State.Attack);
		
		m_readyToAttack = false;
		m_swordCollider.enabled = false;
		float atkSpeed = 1.0f;

		// The figure of eight compares the previous attack's direction with the new one. It is
		// therefore false for the first attack after TakeDamage clears m_attack.
		m_figureOfEight = m_attack != null && PlayerAttack.IsFigureOfEight(m_attack.direction, p_atk.direction);
		
		// A clip is picked from m_comboMove only when the attack's animation name is empty. A
		// preset name is kept, and the combo move is left unchanged.
		if ( p_atk.animation == string.Empty)
		{
			// The move index picks the clip strength. Move 0 is light; 1 is normal; 2 is cool on a
			// figure of eight, else light; 3 is light; 4 is normal on a figure of eight, else
			// cool; 5 is cool on a figure of eight, else normal; 6 is cool and also adds 5 to
			// BattleManager.m_DamageToMonster.
			switch (m_comboMove)
			{
			case 0:
				// The direction's integer value indexes the eight-entry clip tables, so it must
				// lie between 0 and 7.
				p_atk.animation = m_lightAtkAnims[(int)p_atk.direction];
				break;

			case 1:
				p_atk.animation = m_atkAnims[(int)p_atk.direction];
				break;

			case 2:
				if( m_figureOfEight)
					p_atk.animation = m_coolAtkAnims[(int)p_atk.direction];
				else
					p_atk.animation = m_lightAtkAnims[(int)p_atk.direction];
				break;

			case 3:
				p_atk.animation = m_lightAtkAnims[(int)p_atk.direction];
				break;
				
			case 4:
				if( m_figureOfEight)
					p_atk.animation = m_atkAnims[(int)p_atk.direction];
				else
					p_atk.animation = m_coolAtkAnims[(int)p_atk.direction];
				break;

			case 5:
				if( m_figureOfEight)
				{
					p_atk.animation = m_coolAtkAnims[(int)p_atk.direction];
				}
				else
				{
					p_atk.animation = m_atkAnims[(int)p_atk.direction];
				}						
				break;
				
			case 6:
				p_atk.animation = m_coolAtkAnims[(int)p_atk.direction];
				SingletonComponent<BattleManager>.Instance.m_DamageToMonster += 5;
				break;

			default:
				p_atk.animation = m_atkAnims[(int)p_atk.direction];
				break;
			}
			
			// Shifting combo
			int maxCombo = 7;
			// Wraps 7 back to 1, so move 0 returns only after OnComboTimerEnd resets it. Starting
			// fresh, the moves run 0, 1, 2, 3, 4, 5, 6, then 1, 2 and so on.
			if (++m_comboMove >= maxCombo)
				m_comboMove = 1;
		}

		// When the caller has already set a type, both the damage scaling and the figure-of-eight
		// speed-up are skipped.
		if (p_atk.type == PlayerAttack.Type.None)
		{
			if (IsLightAttackAnimation(p_atk.animation))
			{
				// Light attack
				p_atk.multiplier *= 0.5f;
				p_atk.type = PlayerAttack.Type.Normal;
			}
			else if (IsNormalAttackAnimation(p_atk.animation))
			{
				if( m_figureOfEight)
					p_atk.multiplier *= 0.75f;
				else
					p_atk.multiplier *= 1.0f;

				// Normal attack
				p_atk.type = PlayerAttack.Type.Normal;
			}
			else
			{
				// Heavy attack
				if( !m_figureOfEight)
					p_atk.multiplier *= 1.25f;

				p_atk.type = PlayerAttack.Type.Heavy;
			}
			
			if( m_figureOfEight)
			{
				atkSpeed += m_figureOfEightSpeedModifier;
			}
		}
		
		// Example: a figure of eight with AttackSpeedModifier at 1 gives 1 + 0.2 = 1.2. Leaving
		// Attack sets the time scale back to 1.
		m_anim.TimeScale = atkSpeed * AttackSpeedModifier;
		
		// Stored so the next call can detect a figure of eight, and so OnDamageWindow can read the
		// clip name and combo index.
		m_attack = p_atk;

		// Update collision data
		PlayerCollisionData mSwordCollisionData = m_swordCollider.gameObject.GetComponent<PlayerCollisionData>();
		mSwordCollisionData.attack = p_atk;
		
		StartCoroutine(m_anim.PlaySequence(p_atk.animation, p_blendTime, 0.0f));
		Messenger<PlayerAttack>.Invoke("player_begin_atk", p_atk);
	}
	
	public void RepelAttack( Direction p_dir )
	{
		// Builds a Repel attack on the direction's cool clip with multiplier m_repelAtkModifier
		// (1.5) and starts that clip 0.2 s in. Unlike PerformAttackSequence, it leaves the combo
		// move, m_readyToAttack and the time scale untouched.
		ChangeState(State.Attack);

		// Create attack instance
		PlayerAttack mInstance = new PlayerAttack();
		mInstance.direction = p_dir;
		mInstance.type = PlayerAttack.Type.Repel;
		mInstance.animation = CoolAttacks[(int)p_dir];
		mInstance.multiplier = m_repelAtkModifier;
		
		m_attack = mInstance;

		// Update collision data
		PlayerCollisionData mSwordCollisionData = m_swordCollider.gameObject.GetComponent<PlayerCollisionData>();
		mSwordCollisionData.attack = mInstance;

		// Play animation
		float mBlendTime = 0.15f;
		m_anim.Play(mInstance.animation, mBlendTime);
		m_anim.CurrentAnim.time = 0.2f;
		Messenger<PlayerAttack>.Invoke("player_begin_atk", mInstance);
	}
	
	public void RegisterAttackCommand(PlayerAttack p_atk)
	{
		// Queues an attack with its own expiry of m_atkExpirationTime (0.65 s). Once m_maxAtkCount
		// entries are waiting, further commands are dropped. UpdateGlobal and OnAnimEnded take
		// commands from the front.
		if (m_atkCount < m_maxAtkCount)
		{
			m_atkString[m_atkCount] = p_atk;
			m_atkExpTimes[m_atkCount] = m_atkExpirationTime;
			++m_atkCount;
		}
	}
	
	public void ClearAttackList() 
	{
		// Resetting the count is enough: old entries stay in the arrays but are overwritten before
		// they are read again.
		m_atkCount = 0;
	}
	
	void PopAttackCommand()
	{
		// Removes the front entry by shifting the rest down one slot, which keeps the order and
		// each entry's pairing with its expiry time. Every call here happens with m_atkCount above
		// 0.
		for (int i = 0; i < m_atkCount - 1; ++i)
		{
			m_atkString[i] = m_atkString[i+1];
			m_atkExpTimes[i] = m_atkExpTimes[i+1];
		}
		
		--m_atkCount;
	}
	
	public bool IsLightAttackAnimation(string p_anim)
	{
		// Uses an exact, case-sensitive match against the static table. IsAttackAnimation combines
		// all four tables.
		foreach (string atk in m_lightAtkAnims)
		{
			if (atk == p_anim)
				return true;
		}
		
		return false;
	}

	public bool IsNormalAttackAnimation(string p_anim)
	{
		foreach (string atk in m_atkAnims)
		{
			if (atk == p_anim)
				return true;
		}
		
		return false;
	}
	
	public bool IsHeavyAttackAnimation(string p_anim)
	{
		foreach (string atk in m_heavyAtkAnims)
		{
			if (atk == p_anim)
				return true;
		}
		
		return false;
	}
	
	public bool IsCoolAttackAnimation(string p_anim)
	{
		foreach (string atk in m_coolAtkAnims)
		{
			if (atk == p_anim)
				return true;
		}
		
		return false;
	}
	
	public bool IsAttackAnimation(string p_anim)
	{
		return IsLightAttackAnimation(p_anim) || 
			IsNormalAttackAnimation(p_anim) || 
			IsHeavyAttackAnimation(p_anim) ||
			IsCoolAttackAnimation(p_anim);
	}
	
	public void Idle()
    {
		// Does nothing unless CanBecomeIdle passes. OnIdle is sent to other scripts on the object
		// without requiring a receiver.
		if( CanBecomeIdle())
		{
       		ChangeState(State.Idle);
        	m_anim.Play(m_idleAnim, 0.2f);
			SendMessage("OnIdle", SendMessageOptions.DontRequireReceiver);
		}
    }
	
	public IEnumerator DelayIdle(float p_seconds, bool p_forceReady)
	{
		yield return new WaitForSeconds(p_seconds);
		
		// p_forceReady lets the caller lift a false IsReady, so CanBecomeIdle can pass once the
		// delay is over.
		if (p_forceReady)
			IsReady = true;
		
		Idle();
	}
	
	public IEnumerator Revive()
	{
		m_anim.Play("Recovery");
		Messenger.Invoke("player_revived");
		
		Waiter mWaiter = new Waiter();
		// OnHeal is sent after the Waiter's 2.6 mark. The loop below then waits one fixed step at
		// a time until Recovery stops playing or another clip takes over.
		yield return StartCoroutine(mWaiter.WaitUntil(2.6f));
		
		// Update player's health
		SendMessage("OnHeal", m_data.MaxHp);
		
		while (m_anim.CurrentAnimName == "Recovery" && m_anim.IsPlaying)
		{
			yield return new WaitForFixedUpdate();
		}
		
		// The order matters: Hp is reset before Idle because ChangeState refuses every
		// non-cutscene state while Hp is 0. Stamina at 1 and IsReady set let CanBecomeIdle pass.
		m_data.ResetHp();
		Stamina = 1f;
		IsReady = true;
		Idle();
	}
	
	public void Init()
    {
        ChangeState(State.Init);
    }

	protected void InitAttackParameters()
	{
		m_attackParameterDB = Singleton<PlayerAttackParameterDB>.Instance;
		if (m_attackParameterDB == null)
		{
			Dbg.LogError("Player attack parameter database cannot be loaded.", Dbg.NBLogType.COMMON_ERROR);
			return;
		}
		
		// Lood attack parameter
		ParameterManager paraManager = SingletonComponent<ParameterManager>.Instance;
		NBBinaryFormat attackPattern = paraManager.GetParametersFor("MaleAttack");
		
		Dbg.Log("Initialize player attack parameters.", Dbg.NBLogType.COMMON_LOG);
		// Each row name in the MaleAttack table is a clip name. For each of the five event kinds,
		// every item in that row's cell becomes one event on the clip.
		foreach (string attackName in attackPattern.RowsNames)
		{
			// The two arrays are parallel: key i is the callback text for column i. Example: an
			// item p under DAMAGE_WINDOW becomes the event string [OnDamageWindow,void,,p] on that
			// clip, which ties the clip to OnDamageWindow in this class.
			string[] mAttackParameterKey = { "OnDamageWindow,void,,", "OnWindDown,void,,", "OnAttackEnd,void,,",
				"OnTrailStart,void,,", "OnTrailEnd,void,," };
			string[] mAttackParameterType = { "DAMAGE_WINDOW", "WIND_DOWN", "COMBO_END", "TRAIL_START", "TRAIL_END" };
			
			Dbg.Log("Initialize attack parameters for: " + attackName, Dbg.NBLogType.COMMON_LOG);
			for (int i = 0; i < mAttackParameterKey.Length; ++i)
			{
				for (int j = 0; j < paraManager.GetNumberItemInCell("MaleAttack", attackName, mAttackParameterType[i]); ++j)
				{
					string para = paraManager.GetParameter("MaleAttack", attackName, mAttackParameterType[i], j);
					m_anim.AddAnimEvent(attackName, "[" + mAttackParameterKey[i] + para + "]");
				}
			}
			
			if (null != m_anim[attackName])
			{
				// ClampForever holds the last frame after the clip ends, instead of looping or
				// snapping back.
				m_anim[attackName].wrapMode = WrapMode.ClampForever;
			}
		}
	}

	public bool IsBlocking()
	{
		return CurrentState == Player.State.Block;
	}
	
	public bool IsMinBlockPeriodEnded()
	{
		// Block starts this countdown with m_minBlockPeriod (0.5 s). The counter reads 0 once that
		// minimum time has passed.
		return (m_blockTimer.Counter == 0f);
	}
	
	public bool IsDead()
	{
		var mCurrent = CurrentState;
		return (mCurrent == State.Death || mCurrent == State.NoMore);
	}
	
	public void OnKnockBackEnd()
	{
		// Called by CharacterMovement when a knockback move ends. With Hp at 0, it enters Death
		// and jumps the death clip to 1.8 s. Otherwise it blends to Idle and runs the caller's end
		// callback. IsReady is set in either case.
		if (m_data.Hp == 0)
		{
			ChangeState(State.Death);
			m_anim.CurrentAnim.time = 1.8f;
		}
		else
		{
			m_anim.Play("Idle", 0.3f, true);
			if (m_finishMoveCallback != null)
				m_finishMoveCallback();
		}	
		
		IsReady = true;
	}
	
	public void OnAnimEnded(string p_anim)
	{
		// Moves the state on when a clip finishes. In Attack, the next queued command plays at
		// once, chaining Attack to Attack, and only an empty queue returns to Idle. Death moves on
		// to NoMore.
		switch (CurrentState)
		{
		case State.Attack:
			{
				Messenger<PlayerAttack>.Invoke("player_finish_atk", m_attack);
				if (m_atkCount > 0)
				{
					PerformAttackSequence(m_atkString[0]);
					PopAttackCommand();
				}
				else
				{
					Idle();
				}
			}
			break;
			
		case State.Strafe:
			Idle();
			break;
			
		case State.RipostDodge:
			Messenger<PlayerAttack>.Invoke("player_finish_atk", m_attack);
			Idle();
			break;
			
		case State.Death:
			ChangeState(State.NoMore);
			break;
			
		case State.Intro:
			Idle();
			break;
		}
	}
	
	void OnBattleStart()
	{
		EnableCollision(true);
	}
	
	void OnBattleEnd()
	{
		EnableCollision(false);
	}
	
	public void OnCutsceneStart(CutsceneController.CutsceneType p_type)
	{
		// Disabling the component stops Unity calling Update, FixedUpdate and LateUpdate for it,
		// so stamina, the attack queue and immortal regen pause for the cutscene.
		enabled = false;
		m_atkCount = 0;
		EnableCollision(false);
	}
	
	public void OnCutsceneEnd(CutsceneController.CutsceneType p_type)
	{
		// After a monster-death cutscene, the component stays disabled and body collision stays
		// off while the victory sequence plays.
		if (CutsceneController.IsMobDeathCutscene(p_type))
		{
			StartCoroutine(PlayWinningAnim());
		}
		else
		{
			EnableCollision(true);
			enabled = true;
		}
	}
	
	// Animation callback
	void OnDamageWindow()
	{
		// Each damage window in the clip takes the next entry in the database's directions for
		// that clip. Example: a clip with two directions uses comboIndex 0, then 1, over two
		// windows; a third window logs a warning and does not enable the sword.
		if (CurrentState == State.Attack && m_attack != null && m_attack.animation != null)
		{
			var atkParameter = m_attackParameterDB[m_attack.animation];
			if (atkParameter == null)
				return;
			
			if( m_attack.comboIndex < 0 || m_attack.comboIndex >= atkParameter.directions.Length )
			{
				Dbg.LogWarn("Combo index out of range: " + m_attack.comboIndex, Dbg.NBLogType.COMMON_WARNING);
				return;
			}
			
			m_attack.direction = m_attackParameterDB[m_attack.animation].directions[m_attack.comboIndex];
			m_swordCollider.enabled = true;
			++m_attack.comboIndex;
			++ComboCount;
			Messenger<PlayerAttack>.Invoke("player_damage_window", m_attack);
		}
	}
	
	void OnWindDown()
	{
		// Closes the damage window, so the sword is a live hit box only between OnDamageWindow and
		// this event.
		m_swordCollider.enabled = false;
	}
	
	void OnAttackEnd()
	{
		// Reopens CanAttack before the clip ends, so UpdateGlobal can launch a queued attack while
		// the current swing winds down.
		m_readyToAttack = true;
	}
	
	void OnTrailStart()
	{
		if (m_enableTrail)
		{
			// Trails appear only while m_enableTrail is set, and TakeDamage clears it.
			m_swordTrail.enabled = true;
		}
	}
	
	void OnTrailEnd()
	{
		m_swordTrail.enabled = false;	
	}
	/// <summary>
	/// Called when the body collider touches another collider.
	/// </summary>
	/// <param name="p_other">
	/// The collider that was touched.
	/// </param>
	void OnCollide(Collider p_other)
	{
		// Only enabled colliders tagged Enemy count. The enemy collider is then turned off, so
		// further contacts with it return early here.
		if (!p_other.enabled || p_other.gameObject.tag != "Enemy")
			return;
		
		p_other.enabled = false;
		
		// The hit is reported to listeners with the enemy's MonsterCollisionData unless a dodge
		// was flagged through DodgeSuccess. During Strafe, the UI shows whether the dodge failed
		// or succeeded.
		if (m_dodgeSuccess == false)
		{
			var mMonsterCollisionData = p_other.GetComponent<MonsterCollisionData>();
			Messenger<MonsterCollisionData>.Invoke("player_get_hit", mMonsterCollisionData);
			
			if (CurrentState == State.Strafe)
			{
				SingletonComponent<BattleScreenUI>.Instance
					.ShowTextEffect(BattleScreenUI.TextEffect.DodgeFailed);
			}
		}
		else
		{
			if (CurrentState == State.Strafe)
			{
				SingletonComponent<BattleScreenUI>.Instance.ShowTextEffect(BattleScreenUI.TextEffect.Dodge);
			}
		}
	}

	
	/// <summary>
	/// Player lands onto ground, stop orbitting about target.
	/// </summary>
	void OnLandOnGround()
	{
		// Also called at the end of PerformRipostDodge. Its name matches the clip event that
		// Strafe looks up to time its jump.
		m_orbit.StopOrbit();
		IsReady = true;
		Messenger.Invoke("player_land");
	}
	
	void OnJump()
	{
	}
	
	void OnMove()
	{
		// Any move discards the queued attacks.
		m_atkCount = 0;
	}
	
	void OnFinishRun()
	{
		// Runs RunTo's callback before idling. IsReady must be true first, or CanBecomeIdle
		// refuses.
		if (m_finishMoveCallback != null)
			m_finishMoveCallback();
		
		IsReady = true;
		Idle();
	}
	
	void OnComboTimerEnd()
	{
		// The combo timer ran out with no new attack, so the hit count and the move pattern start
		// over from move 0.
		ComboCount = 0;
		m_comboMove = 0;
	}
	
	public void PlayHitAnim(HitReact p_hit)
	{
		string[] HitAnimation =
		{
			"HitB", // bottom
			"HitR", // right
			"HitL", // left
			"HitT" // top
		};
		// The HitReact integer indexes the table, so only values 0 to 3 are valid.
		var currAnim = HitAnimation[(int)p_hit];
		m_anim.Play(currAnim);
	}
	
	public void PlayHitHeavyAnim(HitReact p_hit)
	{
		string[] HitHeavyAnimation =
		{
			"HitBHeavy", // bottom
			"HitRHeavy", // right
			"HitLHeavy", // left
			"HitTHeavy" // top
		};
		var currAnim = HitHeavyAnimation[(int)p_hit];
		m_anim.Play(currAnim);
	}
	
	/// <summary>
	/// Does the intro animation.
	/// </summary>
	public void PlayIntro()
	{
		// Intro is accepted only from the states its table row allows. The clip starts with no
		// blend.
		if ( ChangeState(State.Intro) )
			m_anim.Play("Intro", 0f);
	}
	
	public IEnumerator PlayWinningAnim()
	{
		m_atkCount = 0;
		
		// Entering Block clears IsReady, so it is forced back on to let CanBecomeIdle pass.
		if( CurrentState == State.Block )
		{
			IsReady = true;
		}
		
		while ( !CanBecomeIdle())
		{
			yield return null;
		}
		
		Idle();
		
		// Waits until the Idle blend reaches full weight, so VictoryPose starts from a settled
		// pose. The wait stops early if another clip takes over.
		while( m_anim.CurrentAnimName == "Idle" && m_anim.CurrentAnim != null && m_anim.CurrentAnim.weight < 1.0f)
		{
			yield return null;
		}
		
		yield return StartCoroutine(m_anim.PlayAndWait("VictoryPose"));
		m_anim.Play("Victory_Idle");
	}
	
	/// <summary>
	/// For '2D': SideStep sounds a lot like a dodge, but it's different. 
	/// 'Dodge' is to move in vertical direction relative to screen, 
	/// while 'Side Step' is to move player in horizontal direction relative to screen.
	/// </summary>
	public void SideStep(DodgeDirection p_dir)
	{
		// ChangeState is evaluated last, so the state changes only when the player is ready and
		// has stamina left.
		if (IsReady && Stamina > 0.0f && ChangeState(State.SideStep))
		{
			// Calculate the spinning direction
			var dist = (transform.position - SingletonComponent<BattleManager>.Instance.BattleReferencePoint).magnitude;
			if (dist > float.Epsilon)
			{
				string currAnim = string.Empty;
				float spinning = 0.0f;
				
				// Negative spinning means look at right.
				if (p_dir == DodgeDirection.Right)
				{
					spinning = -1.0f;
					currAnim = "SidestepR";
				}
				else
				{
					spinning = 1.0f;
					currAnim = "SidestepL";
				}
				
				// Calculate how much degree the player has spinned.
				var resultDegAngle = 
					(360.0f / (2.0f * Mathf.PI)) * (m_sideStepSpeed / (SingletonComponent<BattleManager>.Instance.BattleReferencePoint - transform.position).magnitude);
				
				m_orbit.Orbit(SingletonComponent<BattleManager>.Instance.BattleReferencePoint, spinning * resultDegAngle, -1f);
				m_anim.Play(currAnim);
			}
			else
			{
				Dbg.LogWarn("Player and monster are being too close.", Dbg.NBLogType.COMMON_WARNING);
				return;
			}
		}
	}
	
	public void Strafe(DodgeDirection p_dir)
	{
		if (CanStrafe() && ChangeState(State.Strafe))
		{
			// strafeAnimations is indexed by DodgeDirection: Left picks StrafeL, and Right picks
			// StrafeR.
			var currAnim = strafeAnimations[(int)p_dir];
			var eventName = "OnLandOnGround";
			
			// The jump time is when OnLandOnGround fires in clip seconds, divided by the clip
			// speed to give playback time. Example: an event at 0.6 s with speed 1.5 gives 0.4 s,
			// so the orbit ends as the landing event fires.
			var jumpTime = m_anim.GetEventTime(currAnim, eventName) / m_anim[currAnim].speed;
			BeginJump(p_dir, jumpTime);
			
			m_anim.Play(currAnim, 0.05f);
			Messenger<DodgeDirection>.Invoke("player_strafe", p_dir);
		}
	}
	
	public void RipostDodge(DodgeDirection p_dir)
	{
		if (IsReady && ChangeState(State.RipostDodge))
		{
			StartCoroutine(PerformRipostDodge(p_dir));
			Messenger<DodgeDirection>.Invoke("perfect_dodge_start", p_dir);
		}
	}
	
	IEnumerator PerformRipostDodge(DodgeDirection p_dir)
	{
		// Sequence: collision off and combo timer paused; the perfect-dodge clip plays; after a
		// wait, slow motion starts and the orbit jump begins (0.8 s on the left, 0.6 s on the
		// right); after another wait, a Ripost attack is armed on the sword; a last wait ends with
		// OnLandOnGround restoring readiness.
		IsReady = false;
		m_comboRecognitionTimer.Pause(true);
		EnableCollision(false);
		
		var mWaiter = new Waiter();
		if (p_dir == DodgeDirection.Left)
		{
			StartCoroutine(m_anim.PlaySequence("Dodge_Left_Perfect", 0.05f));
			yield return StartCoroutine(mWaiter.WaitUntil(0.25f));
			
			SingletonComponent<SlowMotionSystem>.Instance.LinearFade(10f, 0.4f);
			BeginJump(p_dir, 0.8f);
			yield return StartCoroutine(mWaiter.WaitUntil(1.1f));
		}
		else
		{
			StartCoroutine(m_anim.PlaySequence("Dodge_Right_Perfect", 0.05f));
			yield return StartCoroutine(mWaiter.WaitUntil(0.15f));
			
			SingletonComponent<SlowMotionSystem>.Instance.LinearFade(10f, 0.3f);
			BeginJump(p_dir, 0.6f);
			yield return StartCoroutine(mWaiter.WaitUntil(0.9f));
		}
		
		// Auto-hit when perfect dodge performed
		var mAttack = new PlayerAttack();
		mAttack.type = PlayerAttack.Type.Ripost;
		mAttack.direction = PlayerAttack.Direction.LeftToRight;
		mAttack.multiplier = m_ripostAtkModifier;
		mAttack.forceCleanHit = true;
		
		// The sword is enabled directly here rather than by OnDamageWindow, so this hit does not
		// depend on clip events.
		m_swordCollider.enabled = true;
		
		// Update collider data
		PlayerCollisionData mSwordCollisionData = m_swordCollider.gameObject.GetComponent<PlayerCollisionData>();
		mSwordCollisionData.attack = mAttack;
		
		++ComboCount;
		Messenger<PlayerAttack>.Invoke("player_begin_atk", mAttack);
		
		if (p_dir == DodgeDirection.Left)
		{
			yield return StartCoroutine(mWaiter.WaitUntil(0.4f));
		}
		else
		{
			yield return StartCoroutine(mWaiter.WaitUntil(0.6f));
		}
		
		OnLandOnGround();
		EnableCollision(true);
		Messenger.Invoke("perfect_dodge_end");
	}
	
	void BeginJump(DodgeDirection p_dir, float p_jumpTime)
	{
		// Calculate the spinning direction
		var dist = (transform.position - m_battleManager.BattleReferencePoint).magnitude;
		float spinning = 0.0f;
		
		// Avoid dividing by zero
		if (p_jumpTime == 0f)
			return;
		
		if (dist > float.Epsilon)
		{
			// Move at normal speed
			var moveSpeed = m_strafeDistance / p_jumpTime;
			
			// Negative spinning means look at right.
			spinning = (p_dir == DodgeDirection.Right) ? -1.0f : 1.0f;
			
			// Calculate how much degree the player has spinned.
			var resultDegAngle =
				(360.0f / (2.0f * Mathf.PI)) * (moveSpeed / dist);
			spinning *= resultDegAngle;
			
			m_orbit.Orbit(m_battleManager.BattleReferencePoint, spinning, p_jumpTime);
		}
		else
		{
			// Standing on the reference point leaves no radius. The player instead moves
			// BattleReferenceDistance to its right or left and turns to face the point over the
			// jump time. Here Right is +1 because it scales transform.right, not an orbit angle.
			spinning = p_dir == DodgeDirection.Right ? 1.0f : -1.0f;
			var farLeftOrRight = transform.right * spinning;
			var targetPos = transform.position + farLeftOrRight * m_battleManager.BattleReferenceDistance;
			var jumpSpeed = m_battleManager.BattleReferenceDistance / p_jumpTime;
			
			var fwd = (m_battleManager.BattleReferencePoint - targetPos).normalized;
			// I intend to set rotation directly instead linear interpolation
			m_moveScript.MoveTo(targetPos, jumpSpeed, 0f, 0f, null);
			m_rotor.BeginRotate(Quaternion.LookRotation(fwd), p_jumpTime, null);
		}
		
		IsReady = false;
		Messenger.Invoke("player_jump");
	}
	
	public void RefillHp(float p_life)
	{
		// Ignored once Hp is 0 or the state is Death or NoMore, so healing cannot bring the player
		// back; Revive resets Hp instead.
		if (m_data.Hp == 0f || IsDead())
			return;
		
		m_data.Hp += p_life;
		SendMessage("OnHeal", p_life, SendMessageOptions.DontRequireReceiver);
	}
	
	public void DrainLife(float p_life)
	{
		// Uses the same guard as RefillHp. p_life is added to Hp and reported as OnLifeSteal.
		if (m_data.Hp == 0f || IsDead())
			return;
		
		m_data.Hp += p_life;
		SendMessage("OnLifeSteal", p_life, SendMessageOptions.DontRequireReceiver);
	}
	
	public void TakeDamage(float p_dmg)
	{
		// Lowers Hp and cancels the attack, trail and queue, but changes no state itself.
		// OnKnockBackEnd is the place where Hp at 0 leads to Death.
		m_data.Hp -= p_dmg;

		// Reset player's attack
		m_attack = null;
		m_enableTrail = false;
		m_swordTrail.enabled = false;
		m_atkCount = 0;
	}
	
	public bool IsMoving()
	{
		return m_moveScript.IsMoving();
	}
	
	public void RunTo(Vector3 p_targetPos, float p_speed, VoidCallback p_endCallback = null)
	{
		// Refuses to run when there is no data or Hp is 0. Otherwise IsReady stays false until
		// OnFinishRun.
		if (Data == null || Data.Hp == 0f)
		{
			Dbg.LogWarn("Player was already dead. Cannot run.", Dbg.NBLogType.COMMON_WARNING);
			return;
		}
		
		IsReady = false;
		m_finishMoveCallback = p_endCallback;
		m_moveScript.MoveTo(p_targetPos, 0.0f, p_speed, 0.65f, OnFinishRun);
		StartCoroutine(PrepareToRun());
	}

	public void KnockBack( float p_speed, VoidCallback p_endCallback = null )
	{
		KnockBack(p_speed, -this.transform.forward, p_endCallback);
	}
	
	public void KnockBack ( float p_speed, Vector3 p_dir, VoidCallback p_endCallback = null )
	{
		string animName = "Knockback_01";
		// The usable clip time is the clip length minus 0.5 s, divided by the clip speed. Example:
		// a 2.5 s clip at speed 1 gives 2 s, and at p_speed 4 the distance is 4 × 2 / 2 + 0.5 =
		// 4.5.
		float aniLength = (animation[animName].length - 0.5f) / animation[animName].speed;
		float dist = ((p_speed * aniLength) / 2f) + 0.5f;
		Vector3 backPos = transform.position + p_dir.normalized * dist;
		
		m_finishMoveCallback = p_endCallback;

		m_anim.Play(animName);
		m_moveScript.MoveTo(backPos, p_speed, 1f, aniLength, OnKnockBackEnd);
		m_orbit.StopOrbit();
	}

	public void KnockTo(Vector3 p_targetPos, VoidCallback p_endCallback = null)
	{
		string animName = "Knockback_01";
		float aniLength = (animation[animName].length - 0.5f) / animation[animName].speed;
		float dist = (transform.position - p_targetPos).magnitude;
		// Inverts KnockBack's distance rule to get a speed. Example: 4.5 units over 2 s gives (4.5
		// - 0.5) × 2 / 2 = 4, the same speed KnockBack would use for that distance.
		float moveSpeed = ((dist - 0.5f) * 2f) / aniLength;
		
		m_finishMoveCallback = p_endCallback;

		m_anim.Play(animName);
		m_moveScript.MoveTo(p_targetPos, moveSpeed, 1f, aniLength, OnKnockBackEnd);
	}

    IEnumerator PrepareToRun()
    {
        // Movement is held off until the Idle clip is current; then the Run clip starts. RunTo has
        // already given CharacterMovement its target.
        m_moveScript.enabled = false;
        yield return StartCoroutine(WaitTilIdle());
        m_moveScript.enabled = true;
        m_anim.Play("Run");
    }
	
	// Blocking
	public void Block()
	{
		// Blocking needs a reachable Block state, readiness and stamina. The minimum block timer
		// restarts with every block.
		if( IsReachableFromCurrent(State.Block) && IsReady && Stamina > 0f )
		{
			ChangeState(State.Block);
			m_anim.Play(m_blockAnim, 0.15f);

			if (m_blockTimer != null)
				m_blockTimer.CountDown( m_minBlockPeriod );
			
			Messenger.Invoke("player_block");
		}
	}
	
	// This update is only overridden for 'State' class template, 
	// if you don't understand, 
	/// do not change this function.
    protected override void Update()
    {
        // UpdateGlobal runs first each frame and may change state, so the switch below sees the
        // state after it.
        UpdateGlobal();
        switch (CurrentState)
        {
        case State.Attack:
            UpdateAttack();
            break;
			
        case State.Block:
            UpdateBlock();
            break;
			
		case State.SideStep:
			UpdateSideStep();
			break;

		case State.Strafe:
			UpdateStrafe();
			break;

		case State.RipostDodge:
			UpdateRipostDodge();
			break;
		
		case State.Hit:
			UpdateHit();
        	break;
		}
    }
	
	private void LateUpdate()
	{
		// Immortal mode keeps Hp from staying at or below 0. Once Hp is at most 1 and the regen
		// timer is idle, OnRegen is scheduled m_regenDelay (3 s) later to fill Hp. Running in
		// LateUpdate places this after the frame's Update.
		if (m_regenerateHpAndImmortal)
		{
			if (m_data.Hp <= 0f)
				m_data.Hp = 1f;
			
			if (m_data.Hp <= 1f && m_regenTimer.Counter == 0f)
			{
				m_regenTimer.CountDown(m_regenDelay, "OnRegen");
			}
		}
	}
	
	void OnRegen()
	{
		m_data.HpPercent = 1f;
	}
	
	protected void UpdateGlobal()
	{
		// With stamina gone in Idle or Block, Exhaust is forced and the rest of this frame is
		// skipped, including regen and the attack queue.
		if (Stamina <= 0)
		{
			// Block and Idle animation is okay as well
			if ((CurrentState == State.Idle || CurrentState == State.Block))
			{
				Exhaust();
				return;
			}
		}
		
		// Exhaust ends once Stamina climbs back to m_exhaustRecovery (0.4). Example: from 0 at
		// 0.18 per second, that takes about 2.2 s.
		if (CurrentState == State.Exhaust && Stamina >= m_exhaustRecovery)
		{
			IsReady = true;
			Idle();
		}

		// Stamina refills in Idle, Exhaust and Hit at m_staminaRecharge per second, and at half
		// that rate during an attack whose clip is not a power move. The setter clamps the result
		// to between 0 and 1.
		bool incrementStamina = false;
		incrementStamina |= CurrentState == State.Idle || CurrentState == State.Exhaust || CurrentState == State.Hit;
		incrementStamina |= CurrentState == State.Attack && PowerMove.GetMoveEnum(m_anim.CurrentAnimName) == PowerMove.MoveEnum.None;
		
		if (incrementStamina)
		{
			float staminaRecharge = CurrentState == State.Attack ? 0.5f * m_staminaRecharge : m_staminaRecharge;
			Stamina += (staminaRecharge * Time.deltaTime);
		}
		
		// Attack expiration
		for (int i = 0; i < m_atkCount; ++i)
		{
			// Every queued entry ages by the frame time. An expired entry removes the front entry,
			// which is the oldest and first to expire as long as m_atkExpirationTime stays fixed.
			m_atkExpTimes[i] -= Time.deltaTime;
			if (m_atkExpTimes[i] <= 0f)
			{
				PopAttackCommand();
			}
		}
		
		// The front command fires as soon as CanAttack allows, which lets OnAttackEnd chain
		// attacks before the current clip ends.
		if (CanAttack() && m_atkCount > 0)
		{
			PerformAttackSequence(m_atkString[0]);
			PopAttackCommand();
		}

	}
	
	protected void UpdateAttack()
	{
	}
	
	protected void UpdateBlock()
	{
		// Restarts the block clip whenever nothing is playing, so the pose holds for the whole
		// block.
		if (!m_anim.IsPlaying)
			m_anim.Play("Block");
	}
	
	protected void UpdateSideStep()
	{
	}
	
	protected void UpdateStrafe()
	{
	}
	
	protected void UpdateRipostDodge()
	{
	}
	
	protected void UpdateHit()
	{
		if (m_anim.CurrentAnimName == "Tumble")
		{
			// In the Tumble clip, readiness returns at 73.8% of the clip, so the player can idle
			// before it ends. Otherwise Hit ends when no clip is playing.
			var gettingUpShift = 0.738f;
			if (m_anim.CurrentAnim.normalizedTime > gettingUpShift && !IsReady)
			{
				IsReady = true;
				Idle();
			}
		}
		
		if (!m_anim.IsPlaying)
		{
			IsReady = true;
			Idle();
		}
	}
	
	public IEnumerator WaitTilIdle()
	{
		// Checks once per frame, and never finishes if the Idle clip is never played.
		while (m_anim.CurrentAnimName != "Idle")
			yield return null;
	}
	
	public void SetVisible(bool p_visible)
	{
		var mRenderer = gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
		mRenderer.enabled = p_visible;
		
		// m_shadow is set in Start, so before Start only the mesh is toggled.
		if (m_shadow != null)
			m_shadow.gameObject.active = p_visible;
	}
	
	public bool IsVisible()
	{
		// Counts as visible only when the object's renderer is enabled and the fader alpha is
		// above 0.
		return gameObject.renderer.enabled && fader.currentAlpha > 0f;
	}

	/// <summary>
	/// Public copy of CurrentState, written each FixedUpdate; it stays None until the first fixed
	/// step.
	/// </summary>
	public State m_currentState = State.None;
	
	/// <summary>
	/// Multiplied into the animation time scale in each PerformAttackSequence. Awake sets it to 1.
	/// </summary>
	public float AttackSpeedModifier { get; set; }
	public bool IsPlayerRecovered = true;
	
	public UnityEngine.Collider SwordCollider
	{
		get { return m_swordCollider; }
	}
	
	public UnityEngine.Collider BodyCollider
	{
		get { return m_bodyCollider; }
	}
	
	public ModelFader fader
	{
		get { return m_fader; }
	}
	
	public CutsceneController.CutsceneType DeadCutscene { get; set; }
	
	public string IdleAnim
	{
		get { return m_idleAnim; }
		set { m_idleAnim = value; }
	}
	
	public string DeadAnim
	{
		get { return m_deadAnim; }
		set { m_deadAnim = value; }
	}

	public string BlockAnim
	{
		get { return m_blockAnim; }
		set { m_blockAnim = value; }
	}
	
	public PlayerData Data
	{
		get { return m_data; }
		// Also hands the data to the sword's collision data, so it needs Awake to have created the
		// sword collider first.
		set { 
			var swordCollisionData = m_swordCollider.gameObject.GetComponent<CollisionData>();
			swordCollisionData.attackerData = value;
			m_data = value;
		}
	}
	
	public bool IsReady
	{
		get { return m_ready; }
		set { m_ready = value; }
	}
	
	public bool IsReadyToAttack
	{
		get { return m_readyToAttack; }
	}
	
	public PlayerAttack CurrentAttack 
	{ 
		get { return m_attack; }
		set { m_attack = value; }
	}
	
	public bool FigureOfEight
	{
		get { return m_figureOfEight; }
	}
	
	public bool DodgeSuccess 
	{
		get { return m_dodgeSuccess; }
		set { m_dodgeSuccess = value; }
	}
	
	public NBAnimation AnimPlayer
	{
		get { return m_anim; }
	}
	
 	public float StrafeDistance
	{ 
		get { return m_strafeDistance; }
	}

	public float SideStepSpeed
	{ 
		get { return m_sideStepSpeed; }
	}

	public float Stamina
	{
		get { return m_stamina; }
		
		set {
			// Clamped to between 0 and 1; UpdateGlobal's checks and refill rely on that range.
			m_stamina = Mathf.Clamp01(value);
		}
	}
	
	public int ComboCount
	{
		get { 
			// Clamped to between 0 and 99 on both read and write, so the field is corrected even
			// if it was set directly.
			m_combo = Mathf.Clamp(m_combo, 0, 99);
			return m_combo; 
		}
		
		set { m_combo = Mathf.Clamp(value, 0, 99); }
	}
	
	public float ComboRecognitionTime
	{
		get { return m_comboTime; }
	}
	
	public NBTimer ComboRecognitionTimer
	{
		get { return m_comboRecognitionTimer;}
	}
	
	public bool Invincible
	{
		get { return m_invincible; }
		set { m_invincible = value; }
	}
	
	public static string[] LightAttacks
	{
		get { return m_lightAtkAnims; }
	}

	public static string[] NormalAttacks
	{
		get { return m_atkAnims; }
	}
	
	public static string[] HeavyAttacks
	{
		get { return m_heavyAtkAnims;}
	}
	
	public static string[] CoolAttacks
	{
		get { return m_coolAtkAnims; }
	}
	
	private BattleManager m_battleManager;
	
	private PlayerAttack m_attack;
	private bool m_ready = false;
	private bool m_readyToAttack = true;	// Ready for command-based attack
	public bool m_invincible = false;	// DEBUG
	private float m_regenDelay = 3f;
	
	/// <summary>
	/// When set, ChangeState refuses Death, and LateUpdate keeps Hp up and schedules OnRegen.
	/// </summary>
	public bool m_regenerateHpAndImmortal = false;
	private NBTimer m_regenTimer;
	
	private ShadowProjector m_shadow;
	protected ModelFader m_fader;
	private VoidCallback m_finishMoveCallback;
	
	// Attack command string
	private Rotor m_rotor;
	/// <summary>
	/// Holds queued attack commands, with the front at index 0. m_atkExpTimes holds each entry's
	/// remaining seconds at the same index, and m_atkCount says how many entries are live.
	/// </summary>
	public PlayerAttack[] m_atkString;
	public int m_maxAtkCount = 5;
	public float m_atkExpirationTime = 0.65f;
	private float[] m_atkExpTimes;
	private int m_atkCount;
	
	// Colliders
	private Collider m_bodyCollider;
	private Collider m_swordCollider;
	
	// Combo
	private int m_combo;	// Sequential effective attacks, including repel
	private int m_comboMove;	// move combo, do not ever break the sequence
	/// <summary>
	/// True when the last attack's direction formed a figure of eight with the one before. It
	/// affects clip choice, damage multiplier and attack speed.
	/// </summary>
	private bool m_figureOfEight;
	
	private NBTimer m_comboRecognitionTimer;
	private float m_comboTime = 1.25f;
	
	// Trails
	private bool m_enableTrail;
	private TrailRenderer m_swordTrail;
	
	// Parameters from DB
	private PlayerAttackParameterDB m_attackParameterDB;
	
	// Block timer
	private NBTimer m_blockTimer;
	private readonly float m_minBlockPeriod = 0.5f;
	
	// Repel
	private float m_repelAtkModifier = 1.5f;
	
	// Ripost
	private float m_ripostAtkModifier = 1.5f;
	
	// Dodge
	public float m_figureOfEightSpeedModifier = 0.2f;
	public float m_sideStepSpeed = 2.0f;
	public float m_strafeDistance = 5.0f;
	public string[] strafeAnimations = new string[] { "StrafeL", "StrafeR" };
	private bool m_dodgeSuccess = false;
	
	// Animation
	private NBAnimation m_anim;
	private string m_idleAnim = "Idle";
	private string m_deadAnim = "Death";
	private string m_blockAnim = "Block";
	
	// Stamina
	private float m_stamina = 1f;
	private float m_staminaRecharge = 0.18f;
	private float m_exhaustRecovery = 0.4f;
	
	// Data
	private PlayerData m_data;
	
	// Orbit for Strafe
	private OrbitAroundTarget3D m_orbit;
	
	protected CharacterMovement m_moveScript;
	
	/// <summary>
	/// All four tables list the same eight directions in the same order, so one direction index
	/// selects the matching clip in each.
	/// </summary>
	static string[] m_lightAtkAnims = { 
		"Att_Top_Light", "Att_Down_Light", "Att_Left_Light", "Att_Right_Light",
		"Att_Lefttop_Light", "Att_Righttop_Light", "Att_Leftdown_Light", "Att_Rightdown_Light"
	};

	static string[] m_atkAnims = { 
		"Att_Top", "Att_Down", "Att_Left", "Att_Right",
		"Att_Lefttop", "Att_Righttop", "Att_Leftdown", "Att_Rightdown"
	};

	static string[] m_heavyAtkAnims = {
		"Att_Top_Heavy", "Att_Down_Heavy", "Att_Left_Heavy", "Att_Right_Heavy",
		"Att_Lefttop_Heavy", "Att_Righttop_Heavy", "Att_Leftdown_Heavy", "Att_Rightdown_Heavy"
	};
	
	static string[] m_coolAtkAnims = {
		"Att_Top_Cool", "Att_Down_Cool", "Att_Left_Cool", "Att_Right_Cool",
		"Att_Lefttop_Cool", "Att_Righttop_Cool", "Att_Leftdown_Cool", "Att_Rightdown_Cool"
	};
}
