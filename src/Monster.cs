/*
 * Runs an enemy through a state machine whose current state decides which animations play, which
 * colliders are live and which messages go out. Awake collects renderers, faders, attack colliders
 * and helper components, and the Data setter derives the combat numbers. While in Init, each
 * Update tries to build the idle list and, from a CSV parameter table, the attack lists and the
 * animation events that call OnWindUp, OnDamageWindow and OnWindDown. An attack passes from
 * Attack() through m_pendingAttack into m_currentAttack as those events fire, and Messenger and
 * SendMessage report each step. Death fades the model and then settles in NoMore, where it is
 * hidden.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Monster : StateMachine
{
	public enum State
	{
		None = -1,
		Init,
		Intro,
		Idle,
		Block,
		Hit,
		Attack,
		Fall,
		Stuck,
		Wait,
		Death,
		NoMore,
		Cutscene,
		Max
	};
    /// <summary>
    /// Jagged table handed to the base StateMachine through InitTransitionTable, which decides how
    /// the rows are read. It has twelve rows, one for each value from 0 up to State.Max minus one,
    /// and the constructor copies row i into slot i. Editing a row changes which ChangeState calls
    /// the base class accepts.
    /// </summary>
    protected static State[][] m_transitionList =
        {
            new State[]{}, // None
            new State[]{State.Init}, // Init
            new State[]{  State.Init, 
                          State.Intro, 
                          State.Idle, 
                          State.Block, 
                          State.Hit, 
                          State.Attack, 
                          State.Fall, 
                          State.Wait,
                          State.Cutscene}, // Intro
            new State[]{State.Idle}, // Idle
            new State[]{State.Idle, 
                        State.Attack, 
                        State.Hit,
                        State.Wait}, // Block
            new State[]{State.Idle, 
                        State.Attack, 
                        State.Hit,
                        State.Cutscene}, // Hit
            new State[]{State.Idle, 
                        State.Block, 
                        State.Attack, 
                        State.Hit,
                        State.Wait}, // Attack
            new State[]{State.Attack}, // Fall
            new State[]{State.Init, 
                        State.Intro, 
                        State.Idle, 
                        State.Attack, 
                        State.Hit}, // Stuck
            new State[]{State.Idle, 
                        State.Attack,
                        State.Hit,
                        State.Stuck,
                        State.Wait, 
                        State.Fall,
                        State.Cutscene}, // Wait
            new State[]{State.Death}, // Dying
            new State[]{  State.Init, 
                          State.Intro, 
                          State.Idle, 
                          State.Block, 
                          State.Hit, 
                          State.Attack, 
                          State.Fall, 
                          State.Wait,
                          State.Death,
                          State.NoMore,
                          State.Cutscene}, // Dead
        };

    public Monster() : base()
    {
        // InitTransitionTable takes lists of System.Enum, so each State is copied into a
        // List<System.Enum>. The array is sized State.Max (12), which matches the table's row
        // count, so every slot is filled and no index overflows.
        List<System.Enum>[] transList = new List<System.Enum>[(int)State.Max];

        for( int i = 0; i < m_transitionList.Length; ++i )
        {
            transList[i] = new List<System.Enum>();

            foreach( State state in m_transitionList[i] )
            {
                transList[i].Add(state);
            }
        }

        InitTransitionTable(transList);
        // Both start at None, so OnEnter's first call can receive a null previous value, which it
        // maps back to None.
        m_state = m_prevState = State.None;
    }

    /// <summary>
    /// Refuses every change until Data is assigned. Once Hp is zero or below, only Cutscene, Death
    /// and NoMore are allowed, so a dead monster cannot be sent back to Idle or Attack. A negative
    /// Hp triggers this lock too.
    /// </summary>
    override public bool ChangeState(System.Enum p_next)
    {
        if( m_data == null )
        {
            return false;
        }

        if( m_data.Hp <= 0.0f
            && false == p_next.Equals(State.Cutscene)
            && false == p_next.Equals(State.Death)
            && false == p_next.Equals(State.NoMore) )
        {
            return false;
        }

        return base.ChangeState(p_next);
    }

    /// <summary>
    /// Runs after the base class accepts a change. Only Hit, Cutscene, Death, NoMore and Intro have
    /// entry work here, and every other state enters with no side effect.
    /// </summary>
    override protected void OnEnter(System.Enum p_previous, System.Enum p_current)
    {
        State current = (State)(p_current);
        State previous = null == p_previous ? State.None : (State)p_previous;
        switch( current )
        {
        case State.Hit:
            // Any turn in progress stops at once when the monster is hit.
            m_rotor.StopRotate();
            break;
        case State.Cutscene:
            // Awake disables the MonsterFoot colliders, and Intro and Cutscene are the only states
            // that turn them back on here.
            EnableFootCollision(true);
            break;
        case State.Death:
            // Resetting m_fading makes UpdateDeath wait for the death animation to stop before it
            // starts its own fade, even if Fade() ran earlier.
            m_fading = false;
            // Rage is cleared through the field, so the 0 to 1 clamp of the RagePoint setter is
            // not involved.
            m_ragePoint = 0.0f;
            if( collider != null )
            {
                collider.enabled = false;
            }
            float fadeTime = m_fadeSpeed > 0.0f ? 1.0f / m_fadeSpeed : 0.0f; // fade speed shouldn't be 0
            float deadTime = m_anim.RemainingPlayTime + fadeTime + 1.0f; // 1 sec buffer to make sure fade is finished
            Dbg.LogEx("Wait Time: {0}", Dbg.NBLogType.COMMON_LOG, deadTime.ToString());
            // The countdown is a fallback deadline for UpdateDeath. For example, with 1.5 s of
            // animation left and the default fade speed of 0.5, the fade takes 2 s, so the
            // deadline is 1.5 + 2 + 1 = 4.5 s.
            m_timer.CountDown(deadTime);
            SendMessage("OnDead", SendMessageOptions.DontRequireReceiver);
            break;
        case State.NoMore:
            // Hides every skinned renderer and the shadow, but the GameObject stays active.
            SetVisible(false);
            break;
		case State.Intro:
			EnableFootCollision(true);
			break;
        }
    }

    /// <summary>
    /// Clean-up for the state being left, run before the next state's OnEnter.
    /// </summary>
    override protected void OnExit(System.Enum p_current, System.Enum p_next)
    {
        State current = (State)p_current;

        switch( current )
        {
        case State.Init:
            if( collider != null )
            {
                // Awake disabled the root collider, so it only turns on once the monster leaves
                // Init. Entering Death disables it again.
                collider.enabled = true;
            }
            break;
        // Leaving Attack by any path, including being hit in the middle of a swing, resets the
        // combo data and turns off every attack collider, so a stale damage window cannot stay
        // live.
        case State.Attack:
            // Clear previous attack
            m_currentAttack.type = MonsterAttack.Type.None;
            m_currentAttack.phase = MonsterAttack.Phase.None;
            m_currentAttack.comboIndex = 0;
            m_currentAttack.comboLength = 0;
            DisableAllAttackPoints();
            SendMessage("OnExitAttack", SendMessageOptions.DontRequireReceiver);
            Messenger.Invoke("monster_end_atk");
            break;
        case State.Wait:
            SendMessage("OnExitWait", SendMessageOptions.DontRequireReceiver);
            break;
        }
    }

    public State CurrentState
    {
        get
        {
            return (State)(base.CurrentState);
        }
    }

    //---------------------------------------------------------
    // EXPOSED ATTRIBUTE
    //---------------------------------------------------------
 
#region EXPOSED ATTRIBUTES
    // misc
    public string weightGroup = string.Empty;

    /// <summary>
    /// The attack whose phases are running. OnWindUp fills it, OnDamageWindow and OnWindDown
    /// advance it, and OnExit and OnFinishAttack clear it.
    /// </summary>
    protected MonsterAttack m_currentAttack = new MonsterAttack();
    /// <summary>
    /// Holds the knock speed and animation name given to Attack() until the clip's wind-up event
    /// copies them into m_currentAttack. Every call to Attack returns this same instance.
    /// </summary>
    protected MonsterAttack m_pendingAttack = new MonsterAttack();

    public bool m_canSnap = true;
    /// <summary>
    /// Name of the parameter table read by InitAttackAnimations. If it is left empty, no attack
    /// lists are built and an error is logged.
    /// </summary>
    public string m_attackParametersCSV = string.Empty;

    // Advanced Combat
    protected float m_attackSpeed = 1.0f;
    /// <summary>
    /// The Data setter combines these two as base + difficulty * mod. With difficulty 3, for
    /// example, 0.7 + 3 * 0.1 gives an attack speed of 1.0.
    /// </summary>
    protected float m_anticipationTimeBase = 0.7f;
    protected float m_anticipationTimeMod = 0.1f;
    /// <summary>
    /// Stays at 1.0 unless the Data setter finds a positive difficulty.
    /// </summary>
    protected float m_anticipationTime = 1.0f;
    protected float m_rageGainFactor = 0.15f;
    protected float m_rageLossFactor = 0.05f;
    protected float m_speedModifier = 1.0f;

    // Render
    public float m_fadeSpeed = 0.5f;

    /// <summary>
    /// Assigning a non-null value derives the stats that depend on it, and null is ignored. The
    /// setter reads CollisionData from each attack point, so it relies on Awake having filled
    /// m_attackPoints. ChangeState refuses every change until this is set.
    /// </summary>
    public PlayerData Data
    {
        get{return m_data;}
        set
        {
            if( value != null )
            {
                m_data = value;
                
                float baseAtk = m_data.Atk;
                // Gives a ±5 band around Atk. For example, Atk 20 gives MinAttack 15 and MaxAttack
                // 25.
                m_data.MinAttack = baseAtk - 5.0f;
                m_data.MaxAttack = baseAtk + 5.0f;

                foreach( Collider atk in m_attackPoints )
                {
                    CollisionData data = atk.gameObject.GetComponent<CollisionData>();
                    // Awake only keeps colliders that carry CollisionData, so each attack point
                    // found here has the component to write into.
                    data.attackerData = value;
                }

                m_attackSpeed = m_anticipationTimeBase + value.m_monsterData.difficulty * m_anticipationTimeMod;
                m_speedModifier = value.m_monsterData.attackAnimSpeed;
                
                // Boss monsters get both the intro and the death cutscene flags, and non-boss
                // monsters have both cleared.
                hasIntroCutscene = hasDeathCutscene = value.m_monsterData.isBoss;

                if( value.m_monsterData.difficulty > 0.0f )                 
                {
                    // The cast happens before the division, so a whole-number Agi still divides as
                    // a float. For example, Agi 35 gives 0.5 + 0.5 = 1.0.
                    m_anticipationTime = 0.5f + (float)value.Agi / 70;
                }
            }
        }
    }

    public bool IsReady
    {
        get{return m_ready;}
        set{m_ready = value;} // Should only be used by InitState
    }

    public NBAnimation AnimPlayer
    {
        get{return m_anim;}
    }

    public List<string>[] AttackAnimations
    {
        get{return m_attackAnimations;}
    }

    public string[] NormalAttackAnimations
    {
        get{return m_normalAttacks;}
    }

    public string[] AdvanceAttackAnimations
    {
        get{return m_advanceAttacks;}
    }

    public string[] SpecialAttackAnimations
    {
        get{return m_specialAttacks;}
    }

    public MonsterAttackParameterDB AttackParameterDB
    {
        get{return m_attackParameterDB;}
    }

    public float RagePoint
    {
        get
        {
            // Reads are capped at 1 but not floored, while writes through the setter are clamped
            // to the range 0 to 1.
            return Mathf.Min(m_ragePoint, 1.0f);
        }
        
        set
        {
            m_ragePoint = Mathf.Clamp(value, 0.0f, 1.0f);
        }
    }

    public float SpeedModifier
    {
        get{return m_speedModifier;}
        set{m_speedModifier = value;}
    }

    public bool Invincible
    {
        get{return m_invincible;}
        set{m_invincible = value;}
    }

    public float AttackSpeed
    {
        // Multiplies the difficulty-based speed by the per-monster animation speed. For example,
        // 1.0 * 1.2 gives 1.2.
        get{return m_attackSpeed * m_speedModifier;}
    }

    public float AnticipationSpeed
    {
        get{return m_anticipationTime;}
    }

    public MonsterAttack CurrentAttack
    {
        get{return m_currentAttack;}
    }

    public ModelFader[] Faders
    {
        get{return m_faders;}
    }

    public Collider bodyCollider
    {
        get
        {
            // Prefers the collider of the serialized detector. Without one, it falls back to the
            // collider on this GameObject.
            if( null != m_bodyCollider )
            {
                return m_bodyCollider.collider;
            }
            return collider;
        }
    }
    #endregion


    //---------------------------------------------------------
    // SERIALIZED ATTRIBUTE
    //---------------------------------------------------------
#region SERIALIZABLE ATTRIBUTES
    protected PlayerData m_data;
    protected BattleManager m_battleManager;

    // flags
    protected bool m_ready = false;

    protected ShadowProjector m_shadow = null;

    protected SkinnedMeshRenderer[] m_renderers = null;

	public bool hasDeathCutscene = false;
	public bool hasIntroCutscene = false;

    protected NBTimer m_timer;

    // Animation

    protected string[] m_normalAttacks;
    protected string[] m_advanceAttacks;
    protected string[] m_specialAttacks;
    protected string[] m_allAttacks;
    protected List<string>[] m_attackAnimations;
    protected MonsterAttackParameterDB m_attackParameterDB = null;

    // Attack Collider
    protected Collider[] m_attackPoints;

    public bool m_invincible = false;

    protected float m_ragePoint = 0.0f;
    public bool m_canRage = true;

    protected NBAnimation m_anim;
    protected string[] m_idleAnimations = null;

    // States
    public State m_currentState = State.None;

    protected ModelFader[] m_faders = null;
    protected bool m_fading = false;
    #endregion

    #region COMPONENT ATTRIBUTE
    [SerializeField]
    protected CollisionDetector m_bodyCollider;
    protected Rotor m_rotor = null;
    protected CharacterMovement m_moveScript = null;
    #endregion

    //---------------------------------------------------------
    // PRIVATE FUNCTION
    //---------------------------------------------------------
    #region UNITY FUNCTION
    virtual protected void Awake()
    {
        // Keeps animations, and so the animation events that drive attacks, running while the
        // monster is off screen. The renderer setting below keeps skinned bounds updating for the
        // same reason.
        animation.cullingType = AnimationCullingType.AlwaysAnimate;

        m_renderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach( SkinnedMeshRenderer meshRnd in m_renderers )
        {
            meshRnd.updateWhenOffscreen = true;
        }
            
        m_faders = gameObject.GetComponentsInChildren<ModelFader>();

        m_anim = gameObject.GetComponent<NBAnimation>();

        // ANIMATION
        m_attackAnimations = new List<string>[(int)MonsterAttack.Type.Max];
        // One list per MonsterAttack.Type value, all empty until InitAttackAnimations fills them.
        for( int attackType = 0; attackType < (int)MonsterAttack.Type.Max; ++attackType )
        {
            m_attackAnimations[attackType] = new List<string>();
        }

        // Get Attack Collider
        Collider[] colliders = gameObject.GetComponentsInChildren<Collider>(true);
        List<Collider> atkColliders = new List<Collider>();
        foreach( Collider collider in colliders )
        {
            // Foot colliders are checked first, so any collider tagged MonsterFoot is disabled and
            // never becomes an attack point.
            if( collider.gameObject.tag == "MonsterFoot" )
            {
                collider.enabled = false;
            }
            // Ignore Collider on the same object
            else if( collider != gameObject.collider )
            {   
                // Ignore any non attack collider
                CollisionData data = collider.gameObject.GetComponent<CollisionData>();
                // Only colliders that carry CollisionData count as attack points. All others are
                // left unchanged.
                if( data == null )
                {
                    continue;
                }
                data.attacker = gameObject;
                atkColliders.Add(collider);

                Rigidbody rigidbody ;
                if( ( rigidbody = collider.gameObject.rigidbody ) != null )
                {
                    // Attack colliders follow the animated bones, so physics must not move them.
                    // Continuous detection helps fast swings register their hits.
                    rigidbody.isKinematic = true;
                    rigidbody.useGravity = false;
                    rigidbody.angularDrag = 0.0f;
                    rigidbody.interpolation = RigidbodyInterpolation.None;
                    rigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;
                }
                // Retagging the collider to Enemy happens after the tag check above, so the same
                // collider is never read as a foot later.
                collider.gameObject.tag = "Enemy";
            }
        }
        m_attackPoints = atkColliders.ToArray();
        // Attack colliders start off and are turned on only during a damage window.
        DisableAllAttackPoints();

        if( gameObject.collider != null )
        {
            // Stays off until OnExit of Init enables it.
            gameObject.collider.enabled = false;
        }

        // ROTATION
        m_moveScript = gameObject.AddComponent<CharacterMovement>();
        m_rotor = gameObject.AddComponent<Rotor>();

        // TIMER
        m_timer = gameObject.AddComponent<NBTimer>();
        m_timer.Name = "General";

        // MESSAGE
        Messenger.AddListener("battle_start", OnBattleStart);
        Messenger.AddListener("battle_end", OnBattleEnd);
        Messenger<CutsceneController.CutsceneType>.AddListener(CutsceneMessage.CUTSCENE_START, OnCutsceneStart);
        Messenger<CutsceneController.CutsceneType>.AddListener(CutsceneMessage.CUTSCENE_END, OnCutsceneEnd);

        // SHADOW
        m_shadow = gameObject.GetComponentInChildren<ShadowProjector>();
        if( m_shadow == null )
        {
            Dbg.LogError("This monster doesn't have 'ShadowProjector'.", Dbg.NBLogType.COMMON_ERROR);
            // The timer and message listeners are already set up above, so returning early here
            // leaves only the shadow missing.
            return;
        }
    }

    virtual protected void Start()
    {
    }

    virtual protected void OnDestroy()
    {
        // Announces the destruction before the listeners are removed.
        Messenger.Invoke("monster_destroy");

        // MESSAGE
        Messenger.RemoveListener("battle_start", OnBattleStart);
        Messenger.RemoveListener("battle_end", OnBattleEnd);
        Messenger<CutsceneController.CutsceneType>.RemoveListener(CutsceneMessage.CUTSCENE_START, OnCutsceneStart);
        Messenger<CutsceneController.CutsceneType>.RemoveListener(CutsceneMessage.CUTSCENE_END, OnCutsceneEnd);
    }

    virtual protected List<string> RetreiveIdleAnimList()
    {
        List<string> list = new List<string>();

        // Collects every clip whose name starts with Idle, which includes Idle_01, the clip Turn,
        // Recover and UpdateInit rely on.
        foreach( string animName in m_anim.AnimationList )
        {
            if( animName.StartsWith("Idle") == true )
            {
                list.Add(animName);
            }
        }
                
        return list;
    }

    virtual protected bool InitIdleAnimationList()
    {
        // Returns false while NBAnimation has not built its list yet. UpdateInit then simply tries
        // again on the next frame.
        if( m_anim.AnimationList == null )
        {
            Dbg.LogWarn("Animation list not yet ready");
            return false;
        }

        m_idleAnimations = RetreiveIdleAnimList().ToArray();

        return true;
    }
    #endregion

    //---------------------------------------------------------
    // HELPER
    //---------------------------------------------------------
    // visibility
    public void SetVisible( bool p_visible )
    {
        if( m_renderers != null )
        {
            foreach( SkinnedMeshRenderer render in m_renderers )
            {
                if( render != null )
                {
                    Dbg.Log(render.gameObject + " is visible: " + p_visible);
                    // Only renderers are toggled, and the GameObject stays active.
                    render.enabled = p_visible;
                }
            }
        }
        EnableShadow(p_visible);
    }
    public bool IsVisibile()
    {
        // Reports false if the renderer array was never gathered or if any non-null renderer is
        // disabled. An empty array counts as visible.
        bool visible = true;
        if( m_renderers != null )
        {
            foreach( SkinnedMeshRenderer render in m_renderers )
            {
                if( render == null )
                {
                    continue;
                }
                if( render.enabled == false )
                {
                    visible = false;
                    break;
                }
            }
        }
        else
        {
            visible = false;
        }
        return visible;
    }
    public void EnableShadow( bool p_enable )
    {
        if( m_shadow != null )
        {
            m_shadow.enabled = p_enable;
        }
    }
    public virtual MonsterCollisionData EnableAttackPoint( string p_pointName, bool p_enable )
    {
        // Only the first collider with a matching name is toggled. The MonsterCollisionData
        // returned can be null if that object lacks it, and the method returns null when no name
        // matches.
        foreach( Collider point in m_attackPoints )
        {
            if( point.name == p_pointName )
            {
                point.enabled = p_enable;
                return point.gameObject.GetComponent<MonsterCollisionData>();
            }
        }
		return null;
    }
    public void DisableAllAttackPoints()
    {
        foreach( Collider point in m_attackPoints )
        {
            point.enabled = false;
        }
    }
    public void EnableFootCollision( bool p_enable )
    {
        // The search includes inactive children. Nothing changes when the root has no collider,
        // because the check below needs one.
        Collider[] colliders = gameObject.GetComponentsInChildren<Collider>(true);
        foreach( Collider collider in colliders )
        {
            if( gameObject.collider != null  &&
                (collider != gameObject.collider) 
                && collider.gameObject.tag == "MonsterFoot" )
            {
                collider.enabled = p_enable;
            }
        }
    }
    //---------------------------------------------------------

    //---------------------------------------------------------
    // Event, Messages
    //---------------------------------------------------------
    virtual public bool IsBlocking()
    {
        return (m_currentState == State.Block);
    }

    virtual public void Block()
    {
        if( ChangeState(State.Block) == true )
        {
            TryPlayAnim("Block");
            SendMessage ("OnBlock", SendMessageOptions.DontRequireReceiver);
        }
    }
    
    /// <summary>
    /// This method is used to check if the monster is ready to become Idle
    /// </summary>
    /// <returns>true when monster is ready to become idle</returns>
    virtual public bool CanBecomeIdle()
    {
        // The && binds tighter than the ||, so the animation test passes if a looping clip is
        // current or nothing is playing at all. It must also be possible to reach Idle from the
        // current state.
        bool becomeIdle = IsReachableFromCurrent(State.Idle)
                            && (m_anim.CurrentAnim != null && m_anim.CurrentAnim.wrapMode == WrapMode.Loop
                                || m_anim.IsPlaying == false );
        return becomeIdle;
    }

    virtual public bool CanPlayCutscene()
    {
        return IsReachableFromCurrent(State.Cutscene) && animation.enabled;
    }
	
    virtual public bool CanStun()
    {
        // Reads m_data directly, so it needs Data to be assigned.
        bool stunnable = CurrentState != State.Cutscene && m_data.Hp > 0;
        return stunnable;
    }

    //---------------------------------------------------------
    virtual public void Idle()
    {
        if( ChangeState(State.Idle) == true )
        {
            Dbg.LogWarn("Idle");
            // A stumble pose plays Recovery instead of a random idle, so the monster visibly gets
            // up.
            if( m_anim.CurrentAnimName == "Stumble_Idle" )
            {
                m_anim.Play("Recovery");
            }
            else
            {
                // A random idle with a 0.4 s fade. It may be a clip that does not loop.
                RandomIdleAnim (0.4f, false);
            }
            SendMessage ("OnIdle", SendMessageOptions.DontRequireReceiver);
        }
    }

    public void Init()
    {
        ChangeState(State.Init);
    }

    /// <summary>
    /// An empty name falls back to the Fall clip, and a missing Fall clip falls back to a random
    /// idle through TryPlayAnim.
    /// </summary>
    virtual public void Fall( string p_fallAnim = "" )
    {
        if( ChangeState(State.Fall) == true )
        {
            if( p_fallAnim != string.Empty )
            {
                m_anim.Play(p_fallAnim);
            }
            else
            {
                TryPlayAnim("Fall");
            }
            SendMessage ("OnFall", SendMessageOptions.DontRequireReceiver);
        }
    }

    public bool IsDead()
    {
        return CurrentState == State.Death || CurrentState == State.NoMore;
    }
	
    public void Stuck()
    {
        if( ChangeState(State.Stuck) == true )
        {
            // TryPlayAnim starts a random idle when SAtkFail is missing, and the SAtkStun attempt
            // then replaces it.
            if( !TryPlayAnim("SAtkFail") )
            {
                TryPlayAnim("SAtkStun");
            }
        }
    }

    /// <summary>
    /// No clamp at zero. ChangeState's dead lock applies once Hp ends up at zero or below.
    /// </summary>
    virtual public void TakeDamage( float p_damage  )
    {
        // Damage is subtracted straight from the shared PlayerData, so negative damage raises Hp.
        m_data.Hp -= p_damage;
    }

    public bool Taunt()
    {
        // Plays only when a Taunt clip exists, Idle can be reached and the monster is not already
        // taunting. The state itself does not change.
        if( m_anim["Taunt"] != null 
            && IsReachableFromCurrent(State.Idle)
            && m_anim.CurrentAnimName != "Taunt")
        {
            Dbg.Log("Taunt");
            m_anim.Play("Taunt", 0.1f);

            SendMessage ("OnTaunt", SendMessageOptions.DontRequireReceiver);
            return true;
        }
        return false;
    }

    virtual public bool PlayIntro()
    {
        if( ChangeState(State.Intro) == true )
        {
            if( m_anim["Intro"] != null )
            {
                // Sample applies the first frame at once, so the monster does not show its
                // previous pose for a frame. Returns false when the state change is refused or
                // there is no Intro clip, and in that second case the state still becomes Intro.
                m_anim.Play("Intro", 0.0f, true);
                m_anim.animation.Sample();
				return true;
            }
            return false;
        }
		return false;
    }

    // Idle
    virtual public void RandomIdleAnim( float p_fadeLength, bool p_loop )
    {
        // Needs InitIdleAnimationList to have run, because m_idleAnimations is null before then.
        string animName = m_idleAnimations[Random.Range(0, m_idleAnimations.Length)];
        if( p_loop == true )
        {
            int safetyNet = 0;
            // With p_loop set, looping clips get up to ten checks, with a new random draw after
            // each miss. After ten misses a warning is logged and the last drawn name plays
            // unchecked.
            for( safetyNet = 0; safetyNet < 10; ++safetyNet )
            {
                if( m_anim[animName].wrapMode == WrapMode.Loop)
                {
                    break;
                }
                animName = m_idleAnimations[Random.Range(0, m_idleAnimations.Length)];
            }
            if( safetyNet == 10)
            {
                Dbg.LogWarn("Failed to randomize idle animation.");
            }
        }

        m_anim.Play(animName, p_fadeLength);
    }

    virtual public bool IsPlayingIdleAnimation()
    {
        // Matches the current clip name against the idle list gathered during Init.
        return System.Array.IndexOf(m_idleAnimations, m_anim.CurrentAnimName) >= 0;
    }

    virtual public bool PlayHitAnim( PlayerAttack.Direction p_dir)
    {
        // Indexed by the numeric value of PlayerAttack.Direction, so the entry order must follow
        // that enum. Up to the first four entries, each name appears twice after that.
        string[] hitAnimationList = 
        {
            "Hit_Up",
             "Hit_Down",
             "Hit_Right",
             "Hit_Left",
             "Hit_Right",
             "Hit_Left",
             "Hit_Right",
             "Hit_Left"
        };
        string animName = PickHitAnimation(p_dir, hitAnimationList);
        if( animName == string.Empty)
        {
            return false;
        }
        // Runs the clip through NBAnimation's PlaySequence coroutine instead of a plain Play.
        StartCoroutine ( m_anim.PlaySequence(animName, 0.06f, 0.0f));
        return true;
    }

    virtual public bool PlayHitHeavyAnim( PlayerAttack.Direction p_dir)
    {
        string[] hitAnimationList = 
        {
             "Hit_Up_Heavy",
             "Hit_Down_Heavy",
             "Hit_Right_Heavy",
             "Hit_Left_Heavy",
             "Hit_Right_Heavy",
             "Hit_Left_Heavy",
             "Hit_Right_Heavy",
             "Hit_Left_Heavy"
        };
        string animName = PickHitAnimation(p_dir, hitAnimationList);
        if( animName == string.Empty)
        {
            return false;
        }
        StartCoroutine ( m_anim.PlaySequence(animName, 0.06f, 0.0f));
        return true;
    }

    /// <summary>
    /// Falls back in list order when the clip for the direction is missing. For example, if
    /// Hit_Down is absent but Hit_Up exists, Hit_Up is used. Returns an empty string for
    /// Direction.None or when no clip in the list exists, and the callers then return false.
    /// </summary>
    protected string PickHitAnimation( PlayerAttack.Direction p_dir, string[] p_animList)
    {
        string animName = string.Empty;
        if( p_dir == PlayerAttack.Direction.None )
        {
            Dbg.LogWarn("Invalid attack direction.");
        }
        else
        {
            animName = p_animList[(int)p_dir];
            if( m_anim[animName] == null )
            {
                animName = string.Empty;
                foreach( string item in p_animList )
                {
                    if( m_anim[item] != null )
                    {
                        animName = item;
                        break;
                    }
                }
            }
        }
        return animName;
    }

    virtual public void PlayStumbleAnim()
    {
        if( !TryPlayAnim("Stumble") )
        {
            // Without a Stumble clip, TryPlayAnim first starts a random idle, which the hit
            // animation then replaces.
            PlayHitAnim( PlayerAttack.Direction.TopToBottom );
        }
    }
    
    public void PlayStuckAnim ()
    {
        TryPlayAnim("SAtkStun");
        SendMessage ("OnStuck", SendMessageOptions.DontRequireReceiver);
    }

    public bool TryPlayAnim( string p_animName )
    {
        return TryPlayAnim( p_animName, 0.3f );
    }
    
    public bool TryPlayAnim( string p_animName, float p_fadeLength )
    {
        // When the clip is missing, a random idle with a 0.3 s fade is played instead and false is
        // returned. Callers can chain attempts on the result, but each miss still starts an idle.
        if( (bool)m_anim[p_animName] == true)
        {
            m_anim.Play( p_animName, p_fadeLength );
            return true;
        }
        RandomIdleAnim(0.3f, false);
        return false;
    }

    public void Fade( float p_from, float p_to )
    {
        if( m_faders != null && m_faders.Length > 0 )
        {
            foreach( ModelFader fader in m_faders )
            {
                fader.Fade(p_from, p_to, m_fadeSpeed);
            }
        }

        // Set even when there are no faders. OnEnter for Death clears it again.
        m_fading = true;
    }

    public void ChangeTexture( string p_path )
    {
        // Loads the texture from a Resources path. Each renderer's main texture is then replaced
        // through its own material.
        Texture boss = Resources.Load(p_path) as Texture;
        if( boss == null )
        {
            Dbg.LogError("Invalid texture path: " + p_path, Dbg.NBLogType.COMMON_ERROR);
            return;
        }
        foreach( SkinnedMeshRenderer rend in m_renderers )
        {
            rend.material.SetTexture("_MainTex", boss);
        }
    }

    //---------------------------------------------------------
    // UPDATE FUNCTION
    //---------------------------------------------------------
    virtual protected void FixedUpdate()
    {
        m_currentState = CurrentState; // DEBUG
    }

    /// <summary>
    /// Only Idle, Intro, Hit, Death and Init get a per-frame hook, and UpdateGlobal runs first in
    /// every state. Disabling the component, as OnCutsceneStart does, stops this dispatch.
    /// </summary>
    override protected void Update()
    {
        UpdateGlobal();

        switch( CurrentState )
        {
        case State.Idle:
            UpdateIdle();
            break;
        case State.Intro:
            UpdateIntro();
            break;
        case State.Hit:
            UpdateHit();
            break;
		case State.Death:
			UpdateDeath();
			break;
        case State.Init:
            UpdateInit();
            break;
        }
    }

    virtual protected void UpdateGlobal()
    {
    }

    virtual protected void UpdateInit()
    {
        // Once ready, Init does nothing more. Leaving Init is up to other code.
        if( m_ready )
        {
            return;
        }

        m_battleManager = SingletonComponent<BattleManager>.Instance;

        if( !InitIdleAnimationList() )
        {
            return;
        }

        // Attack lists are built after the idle list, so the fallback idles in TryPlayAnim have
        // clips to pick from. Advanced and special attacks are only listed if Data is already set.
        InitAttackAnimations();
        m_ready = true;

        if( hasIntroCutscene == false )
        {
            RandomIdleAnim(0.0f, true);
        }
        else
        {
            // Monsters with an intro cutscene start on the fixed Idle_01 clip instead of a random
            // looping idle.
            m_anim.Play("Idle_01", 0.0f);
        }

        m_anim.animation.Sample();
    }

    virtual protected void UpdateIntro()
    {
        // Each frame the monster is held facing 180° of world yaw, and the default clip is
        // restarted if it stops.
        Quaternion rotation = Quaternion.Euler(new Vector3(0.0f, 180.0f, 0.0f));
        transform.rotation = rotation;

        if( animation.isPlaying == false)
        {
            animation.Play();
        }
    }

    virtual protected void UpdateIdle()
    {
    }

    virtual protected void UpdateHit()
    {
    }

    virtual protected void UpdateDeath()
    {
        bool death = false;
        // fade first then finish
        bool faded = true;

        // With faders, the death sequence has two phases. It waits for the current animation to
        // stop and then starts fading every fader to alpha 0. After that, it waits until every
        // non-null fader reads exactly 0.
        if( m_faders != null && m_faders.Length > 0 )
        {
            if( m_fading == true)
            {
                for( int idx = 0; idx < m_faders.Length; ++idx )
                {
                    if( null != m_faders[idx] )
                    {
                        faded &= m_faders[idx].currentAlpha == 0.0f;
                    }
                }
                death = faded;
            }
            else if( m_anim.IsPlaying == false )
            {
                for( int idx = 0; idx < m_faders.Length; ++idx )
                {
                    if( null != m_faders[idx] )
                    {
                        m_faders[idx].FadeFromCurrentAlpha(0.0f, m_fadeSpeed);
                    }
                }
                m_fading = true;
            }
        }
        else
        {
            death &= m_anim.IsPlaying == false;
        }

        // When the timer armed on entering Death reads 0, the monster moves to NoMore whatever the
        // fade state. ChangeState lets NoMore through even with Hp at zero.
        if( m_timer.Counter == 0.0f )
        {
            Dbg.LogWarn("Monster death sequences did not finish playing properly.");
            death = true;
        }
        if( death == true)
        {
            ChangeState(State.NoMore);
        }
    }

    //---------------------------------------------------------
    // EVENT : Move, Orientation
    //---------------------------------------------------------
    /// <summary>
    /// NOTE: Mostly play animation
    /// </summary>
    public void Wait ( float p_fadeTime = 0.3f )
    {
        if( ChangeState(State.Wait) == true )
        {
            // Loops a random idle. OnAnimEnded draws another looping idle each time one ends while
            // in Wait.
            RandomIdleAnim(p_fadeTime, true);


            SendMessage ("OnWait", SendMessageOptions.DontRequireReceiver);
        }
    }

    public IEnumerator WaitTilIdle()
    {
        // Any clip whose name contains Idle ends the wait, including Stumble_Idle.
        while( !m_anim.CurrentAnimName.Contains("Idle") )
        {
            yield return null; // check every frame
        }
    }


    //---------------------------------------------------------
    // EVENT : Attack
    //---------------------------------------------------------
    public MonsterAttack.Zone GetAttackDirection( string p_atkAnim, int p_comboIndex )
    {
        MonsterAttack.Zone zone = MonsterAttack.Zone.None;
        // p_comboIndex is zero-based here and is checked against comboCount, so an index outside
        // the range returns Zone.None. The comboIndex that OnWindUp stores is one-based.
        MonsterAttackParameter para = m_attackParameterDB[p_atkAnim];
        if( para != null )
        {
            if( p_comboIndex < para.comboCount && p_comboIndex >= 0 )
            {
                zone = para.zones[p_comboIndex];
            }
        }
        return zone;
    }
    public string RandomAttackAnimation( MonsterAttack.Type p_type, MonsterAttack.Zone p_direction )
    {
        // None and Max are not real attack types and give an empty name.
        if( p_type == MonsterAttack.Type.None || p_type == MonsterAttack.Type.Max )
        {
            return string.Empty;
        }

        List<string> candidate = m_attackAnimations[(int)p_type];
        List<string> chosen = new List<string>();
        if( (p_type == MonsterAttack.Type.Weak || p_type == MonsterAttack.Type.Heavy)
            && p_direction != MonsterAttack.Zone.None && p_direction != MonsterAttack.Zone.Max )
        {
            foreach( string item in candidate )
            {
                MonsterAttackParameter atkInfo = m_attackParameterDB[item];
                // Weak and Heavy attacks are filtered on the zone of their first combo step only.
                // Other types, or a zone of None or Max, use the whole list for the type.
                if( atkInfo != null && atkInfo.zones[0] == p_direction )
                {
                    chosen.Add(item);
                }                        
            }
        }
        else
        {
            chosen = candidate;
        }

        if( chosen.Count == 0 )
        {
            // If nothing matches, the Weak list is used as a fallback.
            chosen = m_attackAnimations[(int)MonsterAttack.Type.Weak];
        }
        return NBContainerUtil.RandomElement(chosen);
    }

    public float GetAttackSpeed( string p_anim )
    {
        // Combines the clip's own speed with the difficulty-based attack speed and the speed
        // modifier. For example, 1.0 * 1.0 * 1.2 gives 1.2.
        return animation[p_anim].speed * m_attackSpeed * m_speedModifier;
    }

    public bool IsAttacking()
    {
        return m_currentState == State.Attack;
    }
    
    virtual public MonsterAttack Attack( MonsterAttack p_attack, float p_fadeTime = 0.3f )
    {
        if( ChangeState(State.Attack) )
        {
            // Plays at a fixed 30 fps rate. The clip's events then drive OnWindUp, OnDamageWindow
            // and OnWindDown.
            m_anim.PlayFixedFrameRate(p_attack.animationName, p_fadeTime, 30.0f);
            m_pendingAttack.knockSpeed = p_attack.knockSpeed;
            m_pendingAttack.animationName = p_attack.animationName;
            return m_pendingAttack;
        }
        // Returns null when the Attack state is refused, for example while Hp is zero or below.
        return null;
    }

    virtual protected void InitAttackAnimations()
    {
        // get parameter from parameter file
        if( m_attackParametersCSV == string.Empty )
        {
            Dbg.LogError("Attack parameter database is not provided.");
            return;
        }
        ParameterManager pm = SingletonComponent<ParameterManager>.Instance;
        // Loads the parameter data on first use, so the calls below can read cells.
        if( pm.IsDataInitialized == false )
        {
            pm.InitManager();
        }

        NBBinaryFormat csvFile = pm.GetParametersFor(m_attackParametersCSV);
        m_attackParameterDB = new MonsterAttackParameterDB( m_attackParametersCSV );

        List<string> normalAtk = new List<string>();
        List<string> advAtk = new List<string>();
        List<string> specialAtk = new List<string>();
        List<string> allAtk = new List<string>();
        foreach( string attackName in csvFile.RowsNames )
        {
            int comboLength = pm.GetNumberItemInCell(m_attackParametersCSV, attackName, "ATTACK_TYPE");
            MonsterAttackParameter attackInfo = m_attackParameterDB[attackName];

            string atkpara = pm.GetParameter(m_attackParametersCSV, attackName, "ATTACK_TYPE");
            string attackType = pm.GetParameter(m_attackParametersCSV, attackName, "TYPE");
            string nonPrefixedAttackType = string.Empty;
            int atkLevel = -1;
            // A TYPE of A_Attack_N marks an advanced attack of level N - 1, so A_Attack_1 checks
            // advanceAtkAbility[0]. If parsing fails, TryParse leaves 0, which becomes -1 and is
            // skipped.
            if( attackType.Contains("A_Attack") )
            {
                nonPrefixedAttackType = attackType.Replace("A_Attack_", string.Empty);
                atkLevel = -1;
                int.TryParse( nonPrefixedAttackType, out atkLevel );
                atkLevel--;
                if( atkLevel < 0)
                {
                    continue; // invalid id. skip List insertion.
                }
                // Without Data, or when the level is disabled, the row is skipped entirely. It
                // gets no list entry and no animation events.
                if( m_data == null || m_data.m_monsterData.advanceAtkAbility[atkLevel] == false )
                {
                    continue ;
                }
                advAtk.Add( attackName );
            }
            else if( attackType.Contains("SP_Attack") || atkpara.Contains("Signature") )
            {
                nonPrefixedAttackType = attackType.Replace("SP_Attack_", string.Empty);
                atkLevel = -1;
                // A Signature value in ATTACK_TYPE always uses level 0 of specialAtkAbility,
                // whatever number the TYPE holds.
                if( atkpara.Contains("Signature") )
                {
                    atkLevel = 0;
                }
                else
                {
                    int.TryParse( nonPrefixedAttackType, out atkLevel );
                    atkLevel--;
                }
                if( atkLevel < 0)
                {
                    continue; // invalid id. skip List insertion.
                }
                if( m_data == null || m_data.m_monsterData.specialAtkAbility[atkLevel] == false )
                {
                    continue ;
                }
                specialAtk.Add( attackName );
            }
            else
            {
                normalAtk.Add( attackName );
            }

            allAtk.Add(attackName);

            // One pass per combo step, comboLength being the number of items in the ATTACK_TYPE
            // cell. Step i reads item i of the ATTACK_TYPE, DIRECTION and timing cells.
            for( int i = 0; i < comboLength; ++i )
            {
                string subAtkpara = pm.GetParameter(m_attackParametersCSV, attackName, "ATTACK_TYPE", i);
                string subAttackType = pm.GetParameter(m_attackParametersCSV, attackName, "DIRECTION", i);
                MonsterAttack.Type atkT = MonsterAttack.GetTypeFromString(subAtkpara);
                MonsterAttack.Zone atkZ = MonsterAttack.GetZoneFromString(subAttackType);

                // A row without a matching clip stays in the name arrays above but gets no type
                // list entry and no events.
                if( m_anim[attackName] == null )
                {
                    continue;
                }

                if( i == 0 )
                {
                    // Only step 0 files the clip. A single-step attack, or one whose first step is
                    // Signature, goes under its own type, and any longer combo goes under Combo.
                    // ClampForever holds the last frame until another clip replaces it.
                    if( comboLength == 1 || atkT == MonsterAttack.Type.Signature )
                    {
                        m_attackAnimations[(int)atkT].Add(attackName);
                    }
                    else
                    {
                        m_attackAnimations[(int)MonsterAttack.Type.Combo].Add(attackName);
                    }

                    m_anim[attackName].wrapMode = WrapMode.ClampForever;
                }
                string[] attackCallBack = 
                {
                    "OnWindUp,string," ,
                    "OnDamageWindow,void,,",
                    "OnWindDown,void,,"
                };
                string[] attackCallBackParam = 
                {
                    "WIND_UP" ,
                    "DAMAGE_WINDOW",
                    "WIND_DOWN"
                };
                for( int idx = 0; idx < attackCallBack.Length; ++idx )
                {
                    string func = pm.GetParameter(m_attackParametersCSV, attackName, attackCallBackParam[idx], i);
                    if( idx == 0 )
                    {
                        // Puts the attack description in front of the wind-up cell value. For
                        // example, type X, direction Y, step i = 1 of 3 gives X_Y_2_3. OnWindUp
                        // splits this on underscores and expects four parts, so the type and
                        // direction text must not contain one.
                        func = subAtkpara + "_" + subAttackType + "_" + (i + 1) + "_" + comboLength + "," + func;
                    }
                    // The text after each callback prefix comes from that step's WIND_UP,
                    // DAMAGE_WINDOW or WIND_DOWN cell, and NBAnimation's AddAnimEvent interprets
                    // the assembled string.
                    string evt = "[" + attackCallBack[idx] + func + "]";
                    m_anim.AddAnimEvent(attackName, evt);
                }
                if( attackInfo != null )
                {
                    // Dodge window events are added only when the parameter DB has the attack, and
                    // they use the values stored for step i.
                    m_anim.AddAnimEvent(attackName, "[OnPerfectDodgeWindowStart,void,,"  + attackInfo.perfectDodgeWindowStart[i] + "]");
                    m_anim.AddAnimEvent(attackName, "[OnDodgeWindowStart,void,,"  + attackInfo.dodgeWindowStart[i] + "]");
                    m_anim.AddAnimEvent(attackName, "[OnDodgeWindowEnd,void,,"  + attackInfo.dodgeWindowEnd[i] + "]");
                }
            }
        }
        m_normalAttacks = normalAtk.ToArray();
        m_advanceAttacks = advAtk.ToArray();
        m_specialAttacks = specialAtk.ToArray();
        m_allAttacks = allAtk.ToArray();
    }

    protected void RemoveAttackAnimations( string[] p_attacks )
    {
        List<string> normalAtk = new List<string>(m_normalAttacks);
        List<string> advAtk = new List<string>(m_advanceAttacks);
        List<string> specialAtk = new List<string>(m_specialAttacks);
        List<string> allAtk = new List<string>(m_allAttacks);
        for( int idx = 0; idx < p_attacks.Length; ++idx )
        {
            // List.Remove deletes only the first occurrence, so a name listed twice in one array
            // keeps one copy.
            normalAtk.Remove(p_attacks[idx]);
            advAtk.Remove(p_attacks[idx]);
            specialAtk.Remove(p_attacks[idx]);
            allAtk.Remove(p_attacks[idx]);
        }

        for( int idx = 0; idx < m_attackAnimations.Length; ++idx )
        {
            List<string> tmp = m_attackAnimations[idx];
            for( int j = 0; j < p_attacks.Length; ++j )
            {
                tmp.Remove(p_attacks[j]);
            }
        }
        m_normalAttacks = normalAtk.ToArray();
        m_advanceAttacks = advAtk.ToArray();
        m_specialAttacks = specialAtk.ToArray();
        m_allAttacks = allAtk.ToArray();
    }

    virtual protected void OnWindUp( string p_attack  )
    {
        // Animation events can still fire after the monster has left Attack. The guard stops them
        // from starting a phase.
        if( CurrentState != State.Attack )
        {
            return;
        }

        // Attack name parsing
        string[] infoList = p_attack.Split(new char[] {'_'});
        if( infoList.Length != 4 )
        {
            Dbg.LogError("Invalid attack information");
        }

        m_currentAttack.type = MonsterAttack.GetTypeFromString(infoList[0]);
        m_currentAttack.zone = MonsterAttack.GetZoneFromString(infoList[1]);
        m_currentAttack.phase = MonsterAttack.Phase.WindUp;
        // Both numbers are one-based in the event string, so comboIndex runs from 1 to
        // comboLength.
        m_currentAttack.comboIndex = int.Parse(infoList[2]);
        m_currentAttack.comboLength = int.Parse(infoList[3]);        
        m_currentAttack.knockSpeed = m_pendingAttack.knockSpeed;
        m_currentAttack.animationName = m_pendingAttack.animationName;

        MonsterAttackParameter attackParam = m_attackParameterDB[m_currentAttack.animationName];
        // The one-based index is turned back into a zero-based position. For example, comboIndex 2
        // picks attackPoints[1] when there are at least two entries.
        if( attackParam != null && attackParam.attackPoints.Length >= m_currentAttack.comboIndex)
        {
            m_currentAttack.attackPoint = attackParam.attackPoints[m_currentAttack.comboIndex-1];
        }

        // Predefined Attack Multiplier
        switch( m_currentAttack.type )
        {
        case MonsterAttack.Type.Heavy:
            m_currentAttack.multiplier = 1.5f;
            break;
        case MonsterAttack.Type.Signature:
            m_currentAttack.multiplier = 2.5f;
            break;
        default:
            m_currentAttack.multiplier = 1.0f;
            break;
        }

        // Every collider stays off through the wind-up. OnDamageWindow later enables only the one
        // named in attackPoint.
        DisableAllAttackPoints();

        SendMessage ("OnBeginAttack", m_currentAttack, SendMessageOptions.DontRequireReceiver);
        Messenger<MonsterAttack>.Invoke("monster_begin_atk", m_currentAttack);
    }

    /// <summary>
    /// Reached through SendMessage from OnAnimEnded when an attack clip ends while in Attack. It
    /// clears only the type and phase.
    /// </summary>
    virtual protected void OnFinishAttack()
    {
        m_currentAttack.type = MonsterAttack.Type.None;
        m_currentAttack.phase = MonsterAttack.Phase.None;
    }

    virtual protected void OnDamageWindow()
    {
        if( CurrentState != State.Attack )
        {
            return;
        }

        if( m_currentAttack != null )
        {
            m_currentAttack.phase = MonsterAttack.Phase.DamageWindow;
            // The collider's MonsterCollisionData gets a reference to m_currentAttack, so whatever
            // reads it sees the same object OnWindUp filled.
            MonsterCollisionData atkCollider = EnableAttackPoint(m_currentAttack.attackPoint, true);
            if( atkCollider != null )
            {
                atkCollider.attack = m_currentAttack;
            }
        }
        Messenger.Invoke("monster_damage_window");
    }

    virtual protected void OnWindDown()
    {
        if( CurrentState != State.Attack )
        {
            return;
        }

        if( m_currentAttack != null )
        {
            // Both records are marked WindDown with type None, so the pending data cannot be read
            // as a live attack.
            m_currentAttack.type = MonsterAttack.Type.None;
            m_currentAttack.phase = MonsterAttack.Phase.WindDown;
            m_pendingAttack.type = MonsterAttack.Type.None;
            m_pendingAttack.phase = MonsterAttack.Phase.WindDown;
            // Turns off only the collider for this step. OnExit for Attack turns off all of them.
            EnableAttackPoint(m_currentAttack.attackPoint, false);
        }
        Messenger.Invoke("monster_attack_wind_down");
        SendMessage("OnAttackWindDown", m_currentAttack, SendMessageOptions.DontRequireReceiver);
    }

    virtual protected void OnPerfectDodgeWindowStart()
    {
        Messenger.Invoke("perfect_dodge_window_start");
    }

    virtual protected void OnDodgeWindowStart()
    {
        Messenger.Invoke("dodge_window_start");
    }

    virtual protected void OnDodgeWindowEnd()
    {
        Messenger.Invoke("dodge_window_end");
    }

    protected void OnStunEnd()
    {
        // Goes through Idle(), so the transition rules and the dead lock in ChangeState still
        // apply.
        Idle();
    }

    public MonsterAttackParameter GetAttackParameter( string p_attackAnim )
    {
        return m_attackParameterDB[p_attackAnim];
    }

    //---------------------------------------------------------
    // Orientation
    //---------------------------------------------------------
    public bool IsTurning()
    {
        return m_rotor.IsRotating();
    }

    virtual public void Turn( float p_angle )
    {
        string animName = GetOrientAnimation( p_angle );
        float orientTime = 1.0f;

        // If the turn clip is missing, Idle_01 plays and the turn lasts 1 s. Otherwise the
        // rotation lasts exactly as long as the clip, so both end together.
        if( animation[animName] == null )
        {
            animName = "Idle_01"; // this makes sure that there always be animation
        }
        else
        {
            orientTime = animation[animName].length;
        }

        m_anim.Play( animName );
        m_rotor.BeginRotate(p_angle, orientTime, OnFinishOrient);
    }

    public void Turn( Vector3 p_lookTarget )
    {
        float relAngle = transform.GetLookAngle( p_lookTarget );
        Turn ( relAngle );
    }

    virtual public string GetOrientAnimation( float p_angle )
    {
        string animName = string.Empty;
        // A negative look angle selects the left-turn clip and any other angle the right-turn
        // clip, with 0 counting as right.
        if( p_angle < 0.0f)
        {
            animName = "OrientLeft";
        }
        else
        {
            animName = "OrientRight";
        }

        return animName;
    }

    public string GetOrientAnimation ( Vector3 p_lookTarget )  
    {  
        return GetOrientAnimation ( transform.GetLookAngle(p_lookTarget) );  
    }  

    public void Recover( Vector3 p_lookTarget )
    {
        Dbg.Log("Recover");
        string animName = GetRecoverAnimation(p_lookTarget);
        float recoverTime = 1.0f;
        if( animation[animName] == null )
        {
            animName = "Idle_01"; // this makes sure that there always be animation
        }
        else
        {
            recoverTime = animation[animName].length;
        }

        m_anim.Play(animName);
        // This overload of BeginRotate turns toward the target point, not by an angle.
        m_rotor.BeginRotate( p_lookTarget, recoverTime, OnFinishOrient );

        SendMessage ("OnRecover", SendMessageOptions.DontRequireReceiver);
    }

    public string GetRecoverAnimation ( Vector3 p_lookTarget )
    {
        float relAngle = transform.GetLookAngle(p_lookTarget);

        string animName = string.Empty;
        if( relAngle < 0.0f )
        {
            animName = "SRecoverL";
        }
        else
        {
            animName = "SRecoverR";
        }        
        return animName;
    }

    public int GetRelativeDirection( Vector3 p_target, float p_forwardAngle )
    {
        float lookAngle = transform.GetLookAngle ( p_target );
        return GetRelativeDirection ( lookAngle, p_forwardAngle );
    }

    public int GetRelativeDirection( float p_lookAngle, float p_forwardAngle )
    {
        int ret = 0;
        // Three-way split around a forward cone. With p_forwardAngle 30, for example, an angle of
        // -45 gives -1, 10 gives 0 and 40 gives 1. Exactly ±30 counts as forward.
        if( p_lookAngle < -p_forwardAngle ) 
        {
            ret = -1;
        }
        else if( p_lookAngle > p_forwardAngle )
        {
            ret = 1;
        }
        return ret;
    }

    public void StopTurn()
    {
        Dbg.Log("monster.StopTurn");
        m_rotor.StopRotate ();
    }

    virtual protected void OnFinishOrient()
    {
        string curAnim = m_anim.CurrentAnimName;
        // Returns to idle only if a turn or recover clip is still playing, so an animation that
        // started during the turn is not cut off.
        if( curAnim.Contains("Orient") == true || curAnim.Contains("Recover") == true )
        {
            RandomIdleAnim ( 0.3f, false );
        }
    }

    public void RunTo( Vector3 p_targetPos, float p_speed, VoidCallback p_endCallback = null )
    {
        TryPlayAnim("Run");
        m_moveScript.MoveTo(p_targetPos, 0.0f, p_speed, 0.65f, p_endCallback);
    }

    virtual protected void OnEnable()
    {
    }

    virtual protected void OnDisable()
    {
    }

    // notification or messages
    virtual protected void OnBattleStart()
    {
        // The component is re-enabled before Idle so that Update dispatch and OnAnimEnded work
        // again.
        enabled = true;
        Idle();
    }

    virtual protected void OnBattleEnd()
    {
    }

    virtual protected void OnCutsceneStart( CutsceneController.CutsceneType p_type )
    {
        // disable mob if doing cutscene
        Dbg.Log("monster.OnCutsceneStart");
        // Disabling the component stops Update and makes OnAnimEnded return early, and StopTurn
        // stops any rotation in progress.
        enabled = false;

        // stop moving before playing cutscene
        StopTurn();
    }

    virtual protected void OnCutsceneEnd( CutsceneController.CutsceneType p_type )
    {
        enabled = true;
    }

    virtual protected void OnTriggerEnter( Collider p_other )
    {
        // Colliders that are already disabled are ignored. Each Player collider reports one hit
        // and is then disabled, so it cannot report again until something re-enables it.
        if( p_other.enabled == false  )
        {
            return;
        }

        if( p_other.gameObject.tag == "Player" )
        {
            PlayerCollisionData col = p_other.GetComponent<PlayerCollisionData>();
            Messenger<PlayerCollisionData>.Invoke("monster_get_hit", col);
            p_other.enabled = false;
        }
    }

	virtual protected void OnAnimBegin( string p_anim )
	{
	}

    virtual protected void OnAnimEnded( string p_anim )
    {
        State curState = CurrentState;

        // The stumble-to-Stumble_Idle step runs before the enabled check, so it happens even
        // during a cutscene.
        if( p_anim == "Stumble" && null != animation["Stumble_Idle"] )
        {
            m_anim.Play("Stumble_Idle");
            return;
        }

        if( enabled == false )
        {
            return;
        }

        switch( curState )
        {
        case State.Attack:
            // This SendMessage call passes no DontRequireReceiver option. OnFinishAttack is
            // defined on this class, so the message has a receiver.
            SendMessage( "OnFinishAttack" );
            break;
        case State.Idle:
            break;
        case State.Wait:
            RandomIdleAnim(0.3f, true);
            break;
        case State.Stuck:
            if( p_anim == "SAtkFail" )
            {
                TryPlayAnim("SAtkStun");
            }
            break;
        case State.Intro:
            // Once the intro clip ends, the monster moves to Wait, which is allowed only if the
            // transition table permits it.
            Wait(0.3f);
            break;
        }
    }
}
