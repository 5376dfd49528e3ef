/*
 * Runs the epic dragon fight on top of the shared battle logic, reacting to Messenger events from
 * the dragon AI. Take-off knocks the player back and moves to the flying camera. A change from
 * flying back to ground runs Land, which freezes both sides, waits for them to settle, walks the
 * player back, then returns the camera, control and skills. The final phase lands the dragon if
 * needed and plays a cutscene. When that cutscene ends, a prefab scene is built, the player gets
 * falling animations and a countdown starts; at zero it sets the player's HP to zero. The death
 * cutscenes put the saved animations back.
 */
using UnityEngine;
using System.Collections;

public class EpicDragonBattle : BattleLogic
{
    /// <summary>
    /// Camera name given to BattleCamera for the airborne phase; OnBattleStart also compares it
    /// with CurrentCamera.
    /// </summary>
    const string FLYING_CAMERA = "Epic Dragon Flying Camera";
    /// <summary>
    /// Player animations for the final falling fight; the originals are saved in the m_default
    /// fields first and put back by either death cutscene.
    /// </summary>
    const string FALLING_IDLE_ANIM = "Falling_Idle_Fight";
    const string FALLING_DEATH_ANIM = "Falling_Death";
    const string FALLING_BLOCK_ANIM = "Falling_Block";
    /// <summary>
    /// How far behind the reference point the player is knocked at take-off; it also becomes the
    /// battle reference distance while the dragon is airborne.
    /// </summary>
    [SerializeField] float m_takeOffKnockDistance = 25f;
    [SerializeField] GameObject m_finalPhaseSetupPrefab;
    [SerializeField] float m_finalPhaseTimeLimit = 60f;
    [SerializeField] UILabel m_timerLabel;

    /// <summary>
    /// Last phase seen by OnPhaseChange, kept so that a change to GROUND starts a landing only when
    /// it comes from FLYING.
    /// </summary>
    EpicDragonAI.Phase m_phase = EpicDragonAI.Phase.NONE;
    /// <summary>
    /// Reference distance saved at take-off and put back in Land before the player walks back.
    /// </summary>
    float m_defaultBattleDistance;
    string m_defaultIdleAnim = string.Empty;
    string m_defaultDeadAnim = string.Empty;
    string m_defaultBlockAnim = string.Empty;
    BattleCamera m_battleCamera;
    Camera m_mainCamera;
    PlayerSpecialFx m_playerFx;
    EpicDragon m_dragon;
    EpicDragonAI m_dragonAI;
    GameObject m_finalPhaseSetup;
    NBTimer m_finalPhaseTimer;
    /// <summary>
    /// Last whole-second value written to the timer label, so the text is only rebuilt when the
    /// shown number changes.
    /// </summary>
    int m_counter;
    /// <summary>
    /// Main camera field of view saved when the final-phase camera overrides it;
    /// DestroyFinalPhaseScene puts it back.
    /// </summary>
    float m_defaultFov;

#region BattleLogic Inheritance
    protected override void Awake()
    {
        base.Awake();

        // The main camera is reached through the battle camera's node; with no BattleCamera in the
        // scene, m_mainCamera stays null.
        m_battleCamera = (BattleCamera)FindObjectOfType(typeof(BattleCamera));
        if(null != m_battleCamera)
        {
            m_mainCamera = m_battleCamera.MainCameraNode.gameObject.camera;
        }

        // The timer is added at runtime and reused for every final phase; OnBattleEnd resets it.
        m_finalPhaseTimer = gameObject.AddComponent<NBTimer>();
        m_finalPhaseTimer.Name = "Final Phase Timer";
        // The label stays hidden until the final-phase cutscene finishes and the countdown starts.
        m_timerLabel.gameObject.SetActiveRecursively(false);

        // Each listener added here is removed in OnDestroy with the same name and handler, so
        // these handlers are not left registered on a destroyed component.
        Messenger<EpicDragonAI.Phase>.AddListener("epicdragon_phase_change", OnPhaseChange);
        Messenger.AddListener("epicdragon_take_off", OnDragonTakeOff);
        Messenger.AddListener("epicdragon_landing", OnDragonLanding);
        Messenger<bool>.AddListener("enable_dodge", OnDodgeEnable);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        Messenger<EpicDragonAI.Phase>.RemoveListener("epicdragon_phase_change", OnPhaseChange);
        Messenger.RemoveListener("epicdragon_take_off", OnDragonTakeOff);
        Messenger.RemoveListener("epicdragon_landing", OnDragonLanding);
        Messenger<bool>.RemoveListener("enable_dodge", OnDodgeEnable);
    }

    protected override void OnBattleReady()
    {
        base.OnBattleReady();

        if(null == m_playerFx)
        {
            m_playerFx = m_player.GetComponent<PlayerSpecialFx>();
        }

        if(null == m_dragon)
        {
            // The as cast yields null when the monster is not an EpicDragon, which makes
            // OnBattleStart return early and LateUpdate disable the component.
            m_dragon = m_monster as EpicDragon;
        }

        if(null == m_dragonAI)
        {
            m_dragonAI = m_monsterAI as EpicDragonAI;
        }
    }

    protected override void OnBattleStart()
    {
        base.OnBattleStart();

        if(null == m_dragon || null == m_dragonAI)
        {
            return;
        }

        // A battle that starts mid-fight resumes the current phase: while flying, the flying
        // camera is applied and unlocked; in the final phase, the final sequence starts.
        if(m_dragonAI.phase == EpicDragonAI.Phase.FLYING)
        {
            if(m_dragon.flying)
            {
                if(null != m_battleCamera)
                {
                    // If the flying camera is already current, it is interpolated to over 2
                    // seconds; otherwise it is switched to directly.
                    if(m_battleCamera.CurrentCamera == FLYING_CAMERA)
                    {
                        m_battleCamera.InterpolateCamera(FLYING_CAMERA, 2f, true);
                    }
                    else
                    {
                        m_battleCamera.ChangeCamera(FLYING_CAMERA);
                    }
                    // OnBattleEnd locks the camera when the battle ends mid-flight, and this
                    // unlocks it again.
                    m_battleCamera.Lock = false;
                }
            }
        }
        else if(m_dragonAI.phase == EpicDragonAI.Phase.FINAL)
        {
            StartCoroutine(StartFinalBattlePhase());
        }
    }

    void OnPhaseChange(EpicDragonAI.Phase p_phase)
    {
        // Player input and skills go off for the flight; Land turns them back on.
        if(p_phase == EpicDragonAI.Phase.FLYING)
        {
            if(null != m_playerController)
            {
                m_playerController.enabled = false;
            }
            BattleUtils.EnableSkills(false, this);
        }
        else if(p_phase == EpicDragonAI.Phase.GROUND && m_phase == EpicDragonAI.Phase.FLYING)
        {
            StartCoroutine(Land());
        }
        else if(p_phase == EpicDragonAI.Phase.FINAL)
        {
            StartCoroutine(StartFinalBattlePhase());
        }

        m_phase = p_phase;
    }

    void OnDragonTakeOff()
    {
        BattleManager battleMgr = SingletonComponent<BattleManager>.Instance;
        // The player's rest spot lies BattleReferenceDistance units behind the reference point
        // along the player's facing. For example, point (0,0,0), forward (0,0,1) and distance 5
        // give (0,0,-5); being within 0.001 of it means the player is standing at rest.
        Vector3 targetPos = battleMgr.BattleReferencePoint - m_player.transform.forward * battleMgr.BattleReferenceDistance;
        float dist = Vector3.Distance(targetPos, m_player.transform.position);
        // Saved before BattleReferenceDistance is overwritten below, so Land can put it back.
        m_defaultBattleDistance = SingletonComponent<BattleManager>.Instance.BattleReferenceDistance;

        // The knock-back happens only for a living player who is standing still at the rest spot;
        // otherwise only the camera and the tilt change.
        if(null != m_player && null != m_player.Data && m_player.Data.Hp != 0 && dist < 0.001f && !m_player.IsMoving())
        {
            // The target lies m_takeOffKnockDistance units behind the reference point, along the
            // player's backward direction.
            Vector3 IntializedKnockBackPosition = battleMgr.BattleReferencePoint - m_player.transform.forward * m_takeOffKnockDistance;
            m_player.KnockTo(IntializedKnockBackPosition, OnPlayerFinishKnockBack);
            // The dragon AI is paused during the knock-back and turned back on in
            // OnPlayerFinishKnockBack.
            m_monsterAI.enabled = false;

            // While airborne, the reference distance equals the knock distance (25 by default), so
            // later rest-spot checks use the farther spot.
            SingletonComponent<BattleManager>.Instance.BattleReferenceDistance = m_takeOffKnockDistance;
        }

        if(null != m_battleCamera)
        {
            m_battleCamera.InterpolateCamera(FLYING_CAMERA, 2f, true);
        }

        // Sword swing tilt stays off while the dragon flies; OnDragonLanding turns it back on.
        m_playerFx.enableSwordSwingTilt = false;
    }

    void OnDragonLanding()
    {
        if(null != m_battleCamera)
        {
            m_battleCamera.InterpolateCamera(BattleCamera.s_battleCameraName, 2f, true);
        }

        m_playerFx.enableSwordSwingTilt = true;
    }

    /// <summary>
    /// KnockTo calls this when the knock-back ends. It gives back input, readiness and the AI, and
    /// turns on the cutscene controller that the intro cutscene turned off.
    /// </summary>
    void OnPlayerFinishKnockBack()
    {
        m_playerController.enabled = true;
        m_player.IsReady = true;
        m_player.Idle();
        m_monsterAI.enabled = true;

        if(SingletonComponent<CutsceneController>.Instance != null)
        {
            SingletonComponent<CutsceneController>.Instance.enabled = true; 
        }
    }

    protected override void OnBattleEnd()
    {
        base.OnBattleEnd();

        // If the battle ends mid-flight, the camera stays on the flying view and is locked below;
        // OnBattleStart unlocks it.
        if(null != m_dragonAI && m_dragonAI.phase == EpicDragonAI.Phase.FLYING && null != m_battleCamera)
        {
            m_battleCamera.InterpolateCamera(FLYING_CAMERA, 2f, true);
        }

        if(null != m_finalPhaseTimer)
        {
            // The final-phase countdown is reset and its label hidden below, whatever the phase.
            m_finalPhaseTimer.Reset();
        }

        switch(m_dragonAI.phase)
        {
        case EpicDragonAI.Phase.FLYING:
            if(null != m_battleCamera)
            {
                m_battleCamera.Lock = true;
            }
            break;
        }

        if(null != m_timerLabel)
        {
            m_timerLabel.gameObject.SetActiveRecursively(false);
        }
    }

    protected override void OnCutsceneStart(CutsceneController.CutsceneType p_type)
    {
        base.OnCutsceneStart(p_type);

        // Any cutscene that starts during the final phase stops gliding and takes down the falling
        // scene, returning the player, dragon and camera to their normal transforms.
        switch(m_dragonAI.phase)
        {
        case EpicDragonAI.Phase.FINAL:
            m_dragon.gliding = false;
            DestroyFinalPhaseScene();
            break;
        }
    }

    protected override void OnCutsceneFinish(CutsceneController.CutsceneType p_type)
    {
        switch(p_type)
        {
        // Sets up the falling fight. Player and dragon are parented into the prefab scene, dodging
        // is disabled, the animations are swapped, and a countdown of m_finalPhaseTimeLimit
        // seconds (60 by default) starts.
        case CutsceneController.CutsceneType.EPICDRAGON_FINAL_PHASE:
            SetupFinalPhaseScene();

            if(null != m_playerController)
            {
                m_playerController.DodgeEnable = false;
            }

            // Defaults are saved before they are overwritten, so the death cutscenes can put them
            // back.
            m_defaultIdleAnim = m_player.IdleAnim;
            m_defaultDeadAnim = m_player.DeadAnim;
            m_defaultBlockAnim = m_player.BlockAnim;

            m_player.IdleAnim = FALLING_IDLE_ANIM;
            m_player.DeadAnim = FALLING_DEATH_ANIM;
            m_player.BlockAnim = FALLING_BLOCK_ANIM;

            m_player.Idle();
            m_finalPhaseTimer.CountDown(m_finalPhaseTimeLimit, OnFallingTimerEnd);

            m_timerLabel.gameObject.SetActiveRecursively(true);
            // With the default 60-second limit, LateUpdate sees 60 differ from 0 and writes the
            // first label value.
            m_counter = 0;
            m_dragon.gliding = true;

            BattleUtils.EnableSkills(false, this);
            break;
        // After the intro, the cutscene controller is turned off; OnPlayerFinishKnockBack and
        // StartFinalBattlePhase turn it back on.
        case CutsceneController.CutsceneType.INTRO_EPICDRAGON:
            if(SingletonComponent<CutsceneController>.Instance != null)
            {
                SingletonComponent<CutsceneController>.Instance.enabled = false;
            }
            break;
        // Either death cutscene ends the falling fight: the animations go back to the saved
        // defaults and the player's death cutscene is cleared.
        case CutsceneController.CutsceneType.PLAYER_DEAD_EPICDRAGON:
        case CutsceneController.CutsceneType.DEATH_EPICDRAGON:
            m_player.IdleAnim = m_defaultIdleAnim;
            m_player.DeadAnim = m_defaultDeadAnim;
            m_player.BlockAnim = m_defaultBlockAnim;
            m_player.DeadCutscene = CutsceneController.CutsceneType.NONE;

            BattleUtils.EnableSkills(true, this);
            break;
        }

        // The main camera is enabled after every cutscene, whatever its type.
        m_mainCamera.enabled = true;
    }
#endregion

#region ScriptBase Inheritance
    protected override void LateUpdate()
    {
        // Without a dragon and its AI the component disables itself, which stops further
        // LateUpdate calls.
        if(null == m_dragon || null == m_dragonAI)
        {
            enabled = false;
            return;
        }


        if(m_timerLabel.gameObject.active)
        {
            // The counter is cut to whole seconds, so 42.7 shows as 42, and the text is rebuilt
            // only when that number changes.
            int counter = (int)m_finalPhaseTimer.Counter;
            if(counter != m_counter)
            {
                m_timerLabel.text = counter.ToString();
                m_counter = counter;
            }
        }
    }
#endregion

    /// <summary>
    /// Both sides are frozen and the player made invincible, then both are brought to idle and the
    /// player walks back to the restored distance. The camera eases back while the dragon lands,
    /// and control and skills return only after both are idle again.
    /// </summary>
    IEnumerator Land()
    {
        if(null == m_player || null == m_playerController || null == m_monster || null == m_monsterAI)
        {
            yield break;
        }

        m_playerController.enabled = false;
        m_monsterAI.enabled = false;

        // Invincibility lasts through the whole landing and is cleared on both exits below.
        m_player.Invincible = true;

        yield return StartCoroutine(WaitUntilCharactersReady());

        //check if the player is dead
        if(0 == m_player.Data.Hp)
        {
            Dbg.LogWarn("EpicDragonBattle - Player was already dead!", Dbg.NBLogType.COMMON_WARNING);
            m_player.Invincible = false;
            yield break;
        }

        // Puts back the distance saved at take-off, so the walk-back target is the normal battle
        // spot.
        SingletonComponent<BattleManager>.Instance.BattleReferenceDistance = m_defaultBattleDistance;
        yield return StartCoroutine(MovePlayerBackOnLanding());

        // This coroutine is not waited on, so the camera eases back while the dragon's landing
        // plays.
        StartCoroutine(InterpolateCameraOnLanding());

        yield return StartCoroutine(m_dragon.Land());
        // Both characters are brought to idle again after the dragon lands, before control
        // returns.
        yield return StartCoroutine(WaitUntilCharactersReady());

        m_playerController.enabled = true;
        m_monsterAI.enabled = true;
        m_player.Invincible = false;

        m_player.Idle();
        m_monster.Idle();

        BattleUtils.EnableSkills(true, this);
    }

    /// <summary>
    /// Finds the return spot the same way as take-off, now using the restored distance. It waits
    /// only until the player is idle and then starts the run; it does not wait for the run to end.
    /// </summary>
    IEnumerator MovePlayerBackOnLanding()
    {
        BattleManager bm = SingletonComponent<BattleManager>.Instance;
        Vector3 returnPos = bm.BattleReferencePoint - m_player.transform.forward * bm.BattleReferenceDistance;

        float dist = Vector3.Distance(returnPos, m_player.transform.position);

        // don't move player if dead. They'll fall on the ground
        if(null != m_player && null != m_player.Data && m_player.Data.Hp != 0 && dist > 0.001f)
        {
            Dbg.Log("Waiting player to return", Dbg.NBLogType.COMMON_LOG);

            // Polls once per frame, so RunTo is issued only when the player is idle.
            while(Player.State.Idle != m_player.CurrentState)
            {
                yield return null;
            }

            m_player.RunTo(returnPos, 10f);
        }
    }

    /// <summary>
    /// Eases the main camera's local pose to zero position and identity rotation over 0.8 seconds.
    /// At 0.4 s, lerp is 0.5 and the pose is halfway; Lerp and Slerp clamp values past 1, so the
    /// last frame lands exactly.
    /// </summary>
    IEnumerator InterpolateCameraOnLanding()
    {
        if(null == m_mainCamera)
        {
            yield break;
        }

        float lerp = 0f, time = 0f, lerpTime = 0.8f;
        Vector3 beginPos = m_mainCamera.transform.localPosition;
        Quaternion beginRot = m_mainCamera.transform.localRotation;

        while(lerp < 1f)
        {
            time += Time.deltaTime;
            lerp = time / lerpTime;

            m_mainCamera.transform.localPosition = Vector3.Lerp(beginPos, Vector3.zero, lerp);
            m_mainCamera.transform.localRotation = Quaternion.Slerp(beginRot, Quaternion.identity, lerp);
            
            yield return null;
        }
    }

    /// <summary>
    /// Polls each frame and idles each character once it can become idle. Each flag latches, so
    /// Idle is called once per character. The loop stops early when the player's HP is zero and
    /// leaves that case to the caller's own HP check.
    /// </summary>
    IEnumerator WaitUntilCharactersReady()
    {
        bool playerReady = false, monsterReady = false;

        while(!playerReady || !monsterReady)
        {
            if(!playerReady && m_player.CanBecomeIdle())
            {
                m_player.Idle();
                playerReady = true;
            }
            if(!monsterReady && m_monster.CanBecomeIdle())
            {
                m_monster.Idle();
                monsterReady = true;
            }

            if(0 == m_player.Data.Hp)
            {
                yield break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Turns the cutscene controller on and lands a flying dragon first. It then starts the
    /// final-phase cutscene without waiting for it; OnCutsceneFinish builds the falling scene when
    /// that cutscene ends.
    /// </summary>
    IEnumerator StartFinalBattlePhase()
    {
        SingletonComponent<CutsceneController>.Instance.enabled = true;

        if(m_dragon.flying)
        {
            yield return StartCoroutine(Land());
        }

        StartCoroutine(SingletonComponent<CutsceneController>.Instance.PlayCutscene(CutsceneController.CutsceneType.EPICDRAGON_FINAL_PHASE));
        // A death in the final phase plays the dragon death cutscene, whose finish puts the
        // default animations back.
        m_player.DeadCutscene = CutsceneController.CutsceneType.PLAYER_DEAD_EPICDRAGON;
    }

    /// <summary>
    /// Player and dragon are parented to the children tagged Player and Enemy. The main camera
    /// copies the prefab camera's position, rotation and field of view, and the prefab camera is
    /// disabled.
    /// </summary>
    void SetupFinalPhaseScene()
    {
        if(null == m_finalPhaseSetupPrefab)
        {
            return;
        }

        m_finalPhaseSetup = Instantiate(m_finalPhaseSetupPrefab) as GameObject;
        if(null != m_finalPhaseSetup)
        {
            Transform playerTransform = m_finalPhaseSetup.transform.FindInHierarchy(CompareTag, "Player");
            if(null != playerTransform)
            {
                m_player.transform.AttachTo(playerTransform, TransformAttachMode.PARENT_ORIGIN);
            }

            Transform monsterTransform = m_finalPhaseSetup.transform.FindInHierarchy(CompareTag, "Enemy");
            if(null != monsterTransform)
            {
                m_monster.transform.AttachTo(monsterTransform, TransformAttachMode.PARENT_ORIGIN);
            }
            
            Camera mainCamera = m_finalPhaseSetup.GetComponentInChildren<Camera>();
            if(null != mainCamera)
            {
                // The default field of view is saved only when a prefab camera is found;
                // DestroyFinalPhaseScene puts it back.
                m_defaultFov = m_mainCamera.fov;
                m_mainCamera.transform.position = mainCamera.transform.position;
                m_mainCamera.transform.rotation = mainCamera.transform.rotation;
                m_mainCamera.fov = mainCamera.fov;

                mainCamera.enabled = false;
            }

            m_playerFx.enableSwordSwingTilt = false;
        }
    }

    /// <summary>
    /// Undoes SetupFinalPhaseScene and does nothing when no scene was built. The battle manager
    /// then resets positions, and the prefab instance is destroyed.
    /// </summary>
    void DestroyFinalPhaseScene()
    {
        if(null == m_finalPhaseSetup)
        {
            return;
        }

        // Unparenting must come before Destroy; otherwise the player and dragon would be destroyed
        // along with the prefab instance as its children.
        m_player.transform.parent = null;
        m_monster.transform.parent = null;

        m_mainCamera.transform.localPosition = Vector3.zero;
        m_mainCamera.transform.localRotation = Quaternion.identity;
        m_mainCamera.fov = m_defaultFov;

        m_playerFx.enableSwordSwingTilt = true;

        BattleManager battleMgr = SingletonComponent<BattleManager>.Instance;
        if(null != battleMgr)
        {
            battleMgr.ResetPlayerAndMonsterTransform();
        }

        Destroy(m_finalPhaseSetup);
    }

    /// <summary>
    /// Test passed to FindInHierarchy: true only when the tag argument is a string equal to the
    /// transform's tag; any other type gives false.
    /// </summary>
    bool CompareTag(Transform p_current, object p_tag)
    {
        if(!(p_tag is string))
        {
            return false;
        }

        return (p_current.tag == (string)p_tag);
    }

    /// <summary>
    /// Runs when the final-phase countdown reaches zero. It sets the player's HP to zero, which the
    /// HP checks in this class treat as dead, and hides the label.
    /// </summary>
    void OnFallingTimerEnd()
    {
        if(null != m_player)
        {
            m_player.Data.Hp = 0f;
        }

        if(null != m_timerLabel)
        {
            m_timerLabel.gameObject.SetActiveRecursively(false);
        }
    }

    /// <summary>
    /// A request to turn dodging back on during the final phase is overridden at once, so dodging
    /// stays off for the falling fight. Requests to turn it off are left as they are.
    /// </summary>
    void OnDodgeEnable(bool p_enable)
    {
        if(null == m_dragonAI || null == m_playerController)
        {
            return;
        }

        if(p_enable && m_dragonAI.phase == EpicDragonAI.Phase.FINAL)
        {
            m_playerController.DodgeEnable = false;
        }
    }
}
