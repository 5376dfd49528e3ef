/*
 * Turns each frame's player input into combat actions for the Player component on the same object.
 * LateUpdate reads three sources in a fixed order. First comes the battle UI's pressed button,
 * which drives side-steps and blocking. Next is the Pointer's touch state, which builds a swipe
 * and broadcasts an attack direction through Messenger once the swipe is long enough. Last come
 * keyboard keys mapped to the same directions. Battle, death and cutscene messages switch the
 * component on and off, and OnEnable/OnDisable reset the shared input and player state both ways.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    /* Public Members */
    public enum Button
    {
        /// <summary>
        /// None is the released state; the press/hold/release checks compare each frame's button
        /// against it.
        /// </summary>
        None = -1,
        LeftArrow,
        RightArrow,
        Shield
    }

    /// <summary>
    /// Duration handed to the attack recognition timer's CountDown each time an attack direction is
    /// emitted.
    /// </summary>
    public float m_inputSensitivity = 0.25f;
    public float m_heavyAtkRecognitionTime = 0.25f;

    public bool DodgeEnable 
    {
        get { return m_enableDodge; }
        set 
        {
            m_enableDodge = value;
            // Broadcasts on every assignment, even when the value is unchanged.
            Messenger<bool>.Invoke("enable_dodge", value);
        }
    }

    public bool BlockEnable
    {
        get { return m_enableBlock; }
        set
        {
            m_enableBlock = value;
            Messenger<bool>.Invoke("enable_block", value);
        }
    }

    public bool AttackEnable
    {
        get { return m_enableAttack; }
        set 
        {
            m_enableAttack = value;
            // Each skill system is looked up independently and skipped if absent, so toggling
            // attacks still works when only one of them exists.
            SuperAttackSystem superSys = SingletonComponent<SuperAttackSystem>.Instance;
            if (null != superSys && null != superSys.superAttackLogic)
            {
                if (m_enableAttack)
                {
                    superSys.superAttackLogic.data.EnableSkill(this);
                }
                else
                {
                    superSys.superAttackLogic.data.DisableSkill(this);
                }
            }
            SkillSystem skillSys = SingletonComponent<SkillSystem>.Instance;
            if (null != skillSys && null != skillSys.friendSkill)
            {
                if (m_enableAttack)
                {
                    skillSys.friendSkill.skillData.EnableSkill(this);
                }
                else
                {
                    skillSys.friendSkill.skillData.DisableSkill(this);
                }
            }
        }
    }

    public Pointer Pointer 
    {
        get { return m_pointer; }
    }

    /* Private Members */
    // Reference
    private Player m_player;
    private BattleManager m_battleManager;

    // Components
    private NBTimer m_atkRecognitionTimer;

    // Input Related Variable
    private float m_atkHoldTime = 0;
    /// <summary>
    /// Added in Awake, so it already exists in OnEnable, which Unity runs before Start.
    /// </summary>
    private Pointer m_pointer;

    // Swipe Related Variable
    private Vector2 m_swipeVec = Vector2.zero;
    /// <summary>
    /// Configured in pixels but squared in Start, so at runtime these hold squared lengths for
    /// comparison with sqrMagnitude.
    /// </summary>
    public float m_minRecognitionDistance = 40.0f;
    public float m_maxRecognitionDistance = 60.0f;
    public float m_smallMoveDistance = 5.0f;
    private float m_stationaryTime = 0;
    public float m_maxStationaryTime = 0.1f;

    // Button Related Variable
    private Button m_prevButtonState = Button.None;
    private Button m_currButtonState = Button.None;

    private bool m_isInputConsume = false;
    private bool m_enableDodge = true;
    private bool m_enableBlock = true;
    private bool m_enableAttack = true;
    
    private void Awake()
    {
        // Both components are created here rather than looked up, so this object owns its own
        // Pointer and timer.
        m_pointer = gameObject.AddComponent<Pointer>();
        m_atkRecognitionTimer = gameObject.AddComponent<NBTimer>();

        // Each listener registered here is removed in OnDestroy with the same handler, so the
        // pairs must be edited together.
        Messenger.AddListener("player_dead", OnDead);
        Messenger.AddListener("battle_init", OnPause);
        Messenger.AddListener("battle_start", OnUnpause);
        Messenger.AddListener("battle_end", OnPause);
        Messenger<CutsceneController.CutsceneType>.AddListener(CutsceneMessage.CUTSCENE_START, OnCutsceneStart);
        Messenger<CutsceneController.CutsceneType>.AddListener(CutsceneMessage.CUTSCENE_END, OnCutsceneEnd);
    }

    private void Start()
    {
        m_player = gameObject.GetComponent<Player>();
        m_pointer.m_id = 0;
        // Squaring lets the checks skip a square root: the default 40 becomes 1600, so a swipe of
        // (30, 30) with sqrMagnitude 1800 qualifies. Start runs once, so the squaring is not
        // repeated.
        m_minRecognitionDistance *= m_minRecognitionDistance;
        m_maxRecognitionDistance *= m_maxRecognitionDistance;
        m_smallMoveDistance *= m_smallMoveDistance;
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener("player_dead", OnDead);
        Messenger.RemoveListener("battle_init", OnPause);
        Messenger.RemoveListener("battle_start", OnUnpause);
        Messenger.RemoveListener("battle_end", OnPause);
        Messenger<CutsceneController.CutsceneType>.RemoveListener(CutsceneMessage.CUTSCENE_START, OnCutsceneStart);
        Messenger<CutsceneController.CutsceneType>.RemoveListener(CutsceneMessage.CUTSCENE_END, OnCutsceneEnd);
    }

    private PlayerAttack.Direction EvaluateAttack(Vector2 p_pointerMoveVec)
    {
        PlayerAttack.Direction attackDir;

        // Atan2 returns degrees in (-180, 180], with negative y giving negative angles. Eight 60-
        // or 30-degree bands pick the direction. For example, (0, -1) gives -90, which is
        // TopToBottom, and (1, 0) gives 0, which is LeftToRight.
        var angle = Mathf.Atan2(p_pointerMoveVec.y, p_pointerMoveVec.x) * Mathf.Rad2Deg;
        if (-165 < angle && angle <= -105)
        {
            attackDir = PlayerAttack.Direction.TopRightToBottomLeft;
        }
        else if (-105 < angle && angle <= -75)
        {
            attackDir = PlayerAttack.Direction.TopToBottom;
        }
        else if (-75 < angle && angle <= -15)
        {
            attackDir = PlayerAttack.Direction.TopLeftToBottomRight;
        }
        else if (-15 < angle && angle <= 15)
        {
            attackDir = PlayerAttack.Direction.LeftToRight;
        }
        else if (15 < angle && angle <= 75)
        {
            attackDir = PlayerAttack.Direction.BottomLeftToTopRight;
        }
        else if (75 < angle && angle <= 105)
        {
            attackDir = PlayerAttack.Direction.BottomToTop;
        }
        else if (105 < angle && angle <= 165)
        {
            attackDir = PlayerAttack.Direction.BottomRightToTopLeft;
        }
        else
        {
            attackDir = PlayerAttack.Direction.RightToLeft;
        }

        return attackDir;
    }

    private void InterpretPointerMoved()
    {
        // With attacks disabled this returns before the reset below, so the swipe and timers keep
        // accumulating and the gesture stays unconsumed.
        if (m_enableAttack == false)
        {
            return;
        }

        Messenger<PlayerAttack.Direction>.Invoke("attack_swipe_interpreted", EvaluateAttack(m_swipeVec.normalized));

        // Reset Variables & Timers
        m_stationaryTime = 0.0f;
        m_atkHoldTime = 0.0f;
        m_swipeVec = Vector2.zero;
        // Marks the touch as used, so one press yields at most one attack until an Up state clears
        // the flag.
        m_isInputConsume = true;
        m_atkRecognitionTimer.CountDown(m_inputSensitivity);
    }

    private void InterpretPointerInput()
    {
        // No touch is active, so every counter is left as it was.
        if (m_pointer.m_state == Pointer.State.None)
        {
            return;
        }

        // Down
        if (m_pointer.m_state == Pointer.State.Down)
        {
            // A new touch starts a fresh swipe.
            m_swipeVec = Vector2.zero;
        }
        // Held
        else if (m_pointer.m_state == Pointer.State.Held)
        {
            // Grows on every Held frame and is cleared only on release or after an attack fires,
            // so it counts total hold time rather than a still period.
            m_stationaryTime += Time.deltaTime;
            m_atkHoldTime += Time.deltaTime;
            // Held(Stationary) - Input not consumed yet
            if((!m_isInputConsume) && 
                m_stationaryTime >= m_maxStationaryTime &&
                m_swipeVec.sqrMagnitude >= m_minRecognitionDistance)
            {
                InterpretPointerMoved();
            }
        }
        // Moved
        else if (m_pointer.m_state == Pointer.State.Move)
        {
            // Per-frame moves whose squared length is at or below the squared threshold (default
            // 5, so 25) are dropped as jitter and never added to the swipe.
            if (m_pointer.MoveVector.sqrMagnitude > m_smallMoveDistance)
            {
                m_swipeVec += m_pointer.MoveVector;
            }
            
            // Fires as soon as the accumulated swipe reaches the minimum length, at most once per
            // touch because of the consumed flag.
            if (m_swipeVec.sqrMagnitude >= m_minRecognitionDistance && m_isInputConsume == false)
            {
                InterpretPointerMoved();
            }           
        }
        // Up / None(already released)
        else if (m_pointer.m_state == Pointer.State.Up || m_pointer.m_state == Pointer.State.None)
        {
            m_stationaryTime = 0.0f;
            m_atkHoldTime = 0.0f;
            // 강제 입력 초기화
            m_isInputConsume = false;
        }
    }

    private void InterpretKeyboardInput()
    {
        if (m_enableAttack == false)
        {
            return;
        }
        PlayerAttack.Direction atkDir = PlayerAttack.Direction.None;
        // Because of the else-if chain, only the first matching key pressed this frame is used.
        // Keyboard attacks ignore the pointer's consumed flag.
        if (Input.GetKeyDown("x"))
        {
            atkDir = PlayerAttack.Direction.BottomToTop;
        }
        else if (Input.GetKeyDown("w"))
        {
            atkDir = PlayerAttack.Direction.TopToBottom;
        }
        else if (Input.GetKeyDown("d"))
        {
            atkDir = PlayerAttack.Direction.RightToLeft;
        }
        else if (Input.GetKeyDown("a"))
        {
            atkDir = PlayerAttack.Direction.LeftToRight;
        }
        else if (Input.GetKeyDown("q"))
        {
            atkDir = PlayerAttack.Direction.TopLeftToBottomRight;
        }
        else if (Input.GetKeyDown("e"))
        {
            atkDir = PlayerAttack.Direction.TopRightToBottomLeft;
        }
        else if (Input.GetKeyDown("z"))
        {
            atkDir = PlayerAttack.Direction.BottomLeftToTopRight;
        }
        else if (Input.GetKeyDown("c"))
        {
            atkDir = PlayerAttack.Direction.BottomRightToTopLeft;
        }

        if (atkDir != PlayerAttack.Direction.None)
        {
            m_atkRecognitionTimer.CountDown(m_inputSensitivity);
            Messenger<PlayerAttack.Direction>.Invoke("attack_swipe_interpreted", atkDir);
        }
    }

    private bool IsButtonPressed()
    {
        // These three checks compare this frame's button with the previous frame's, as recorded in
        // InterpretButtonInput, so they are valid only after it updates both states.
        return (m_prevButtonState == Button.None && m_currButtonState != Button.None);
    }

    private bool IsButtonReleased()
    {
        return (m_prevButtonState != Button.None && m_currButtonState == Button.None);
    }

    private bool IsButtonHeld()
    {
        return (m_prevButtonState != Button.None && m_currButtonState != Button.None);
    }

    private static bool IsDodgeButton(Button p_button)
    {
        return (p_button == Button.LeftArrow || 
                p_button == Button.RightArrow);
    }
    
    private void InterpretButtonInput()
    {
        // Read without a null check, so a BattleScreenUI instance must exist while this component
        // is enabled.
        BattleScreenUI.Button readyBtn = SingletonComponent<BattleScreenUI>.Instance.PressingButton;

        // Saved before overwriting so the press, hold and release checks can see the transition.
        m_prevButtonState = m_currButtonState;

        if (readyBtn == BattleScreenUI.Button.DodgeLeft)
        {
            m_currButtonState = Button.LeftArrow;
        }
        else if (readyBtn == BattleScreenUI.Button.DodgeRight)
        {
            m_currButtonState = Button.RightArrow;
        }
        else if (readyBtn == BattleScreenUI.Button.Block)
        {
            m_currButtonState = Button.Shield;
        }
        else
        {
            m_currButtonState = Button.None;
        }
        
        // DodgeLeft
        // DodgeRight
        if (m_enableDodge && (m_currButtonState == Button.LeftArrow || m_currButtonState == Button.RightArrow))
        {
            // Requires IsButtonHeld, so the side-step starts on the second consecutive frame the
            // button is down, not on the press frame. The Player must also accept the SideStep
            // transition and allow strafing.
            if (IsButtonHeld() && m_player.IsReachableFromCurrent(Player.State.SideStep) && m_player.CanStrafe())
            {
                Player.DodgeDirection eDodgeDir = (m_currButtonState == Button.LeftArrow) ? 
                                                    Player.DodgeDirection.Left : Player.DodgeDirection.Right;
                m_player.SideStep(eDodgeDir);
            }
        }
        // Block
        else if (m_enableBlock == true && 
            m_currButtonState == Button.Shield && IsButtonHeld() &&
            !m_player.IsBlocking() &&
            m_player.IsMinBlockPeriodEnded())
        {
            // 공격중 막기 누르면 공격 큐 비우고, 막기 준비 상태로 변경해줌.
            if (m_player.CurrentState == Player.State.Attack)
            {
                // True when there is no current attack or its type is neither Ripost nor Special.
                // Only then is IsReady set before blocking.
                bool m_IsHeavyOrSpcNorRip = m_player.CurrentAttack == null || 
                                          (m_player.CurrentAttack.type != PlayerAttack.Type.Ripost && 
                                           m_player.CurrentAttack.type != PlayerAttack.Type.Special && 
                                           m_player.CurrentAttack.type != PlayerAttack.Type.Ripost);
                if (m_IsHeavyOrSpcNorRip)
                    m_player.IsReady = true;
            }
            m_player.Block();
        }

        // Fires once per press, on the frame the button goes from None to a value, whether or not
        // the dodge or block was allowed.
        if (IsButtonPressed())
        {
            Messenger<Button>.Invoke("battle_ui_button_pressed", m_currButtonState);
        }

        // 상태 회귀
        bool isStatePreserved = (m_player.CurrentState == Player.State.SideStep &&
                               (!IsDodgeButton(m_currButtonState)));
        isStatePreserved = isStatePreserved || (m_currButtonState != Button.Shield && m_player.IsBlocking() && m_player.IsMinBlockPeriodEnded());
        if (isStatePreserved)
        {
            m_player.IsReady = true;
            m_player.Idle();
        }
    }

    private void FixedUpdate()
    {
        // Looked up again on every physics step until the singleton returns a non-null instance.
        if (m_battleManager == null)
        {
            m_battleManager = SingletonComponent<BattleManager>.Instance;
        }
    }
    
    private void LateUpdate()
    {
        // LateUpdate runs after every component's Update in the frame. Buttons are handled before
        // pointer and keyboard, so dodge or block requests are issued before any attack message in
        // the same frame.
        InterpretButtonInput();
        InterpretPointerInput();
        InterpretKeyboardInput();
    }

    private void OnIdle()
    {
    }

    private void OnMove()
    {
    }

    private void OnFinishMove()
    {
    }

    private void OnDead()
    {
        // Disabling triggers OnDisable, which turns off all actions and resets the input state.
        enabled = false;
    }

    private void OnPause()
    {
        enabled = false;
    }

    private void OnUnpause()
    {
        enabled = true;
    }

    private void OnCutsceneStart(CutsceneController.CutsceneType p_type)
    {
        enabled = false;
    }

    private void OnCutsceneEnd(CutsceneController.CutsceneType p_type)
    {
        // Mob intro and death cutscenes leave the controller disabled until another handler, such
        // as the battle_start message, enables it again.
        if (CutsceneController.IsMobIntroCutscene(p_type) || CutsceneController.IsMobDeathCutscene(p_type))
        {
            // Do Nothing
        }
        else
        {
            enabled = true; 
        }
    }

    private void OnEnable()
    {
        Dbg.Log("Enabled PlayerController", Dbg.NBLogType.COMMON_LOG);
        AttackEnable = true;
        BlockEnable = true;
        DodgeEnable = true;
        m_pointer.enabled = true;
        // On the first enable, which runs before Start, m_player has not been fetched yet, so this
        // guard skips it.
        if (m_player != null)
        {
            m_player.IsReady = true;
        }
        OnEnableOrDisable();
    }

    private void OnDisable()
    {
        Dbg.Log("Disabled PlayerController", Dbg.NBLogType.COMMON_LOG);
        // Goes through the setters so listeners and the skill systems also see every action
        // switched off.
        AttackEnable = false;
        BlockEnable = false;
        DodgeEnable = false;
        m_pointer.enabled = false;
        OnEnableOrDisable();
    }

    private void OnEnableOrDisable()
    {
        if (m_player != null)
        {
            m_player.ClearAttackList();
            // Any side-step or block in progress is ended so the Player does not keep that state
            // across the toggle.
            if (m_player.CurrentState == Player.State.SideStep || m_player.IsBlocking())
            {
                m_player.IsReady = true;
                m_player.Idle();
            }
        }
        m_pointer.Reset();
        // Both states are cleared together so the next frame cannot see a stale press, hold or
        // release transition.
        m_currButtonState = m_prevButtonState = Button.None;
        // Reports the component's enabled value after the change: true from OnEnable, false from
        // OnDisable.
        Messenger<bool>.Invoke("player_controller_enabled", enabled);
    }
}
