/*
 * Judges left and right dodges against the monster's current attack. It tracks the active attack
 * from monster messages and clears it when the attack winds down or ends, when the player lands,
 * or when a cutscene starts. On each arrow press it checks zone and timing for success, then angle
 * and late timing for a perfect dodge, which starts a riposte. A riposte freezes the monster with
 * its AI off and disables the super attack, the friend skill and perfect blocks. It ends when the
 * monster takes non-special damage or the player finishes an attack, and may then stun the
 * monster.
 */
using UnityEngine;


public class DodgeSystem : SingletonComponent<DodgeSystem> {
    public static readonly float defaultPerfectDodgePeriod = 0.25f; // in seconds. Longer time perfect dodge is much easier to achieve.
    /// <summary>
    /// Mutable copy read by DetectPerfectDodge: the perfect window opens this many seconds before
    /// the end of the dodge window.
    /// </summary>
    public static float perfectDodgePeriod = defaultPerfectDodgePeriod;

    /// <summary>
    /// Forces IsDodgeSuccess to pass and also forces the Ripost result in OnUiButtonPressed.
    /// </summary>
    public static bool alwaysPerfectDodge = false;

    /// <summary>
    /// Only None, Normal and Ripost are assigned in this class; Focus is handled the same as
    /// Normal.
    /// </summary>
    public enum DodgeResult {
        None = -1,
        Normal,
        Focus,
        Ripost,
        Signature
    }

    protected virtual void Awake() {
        this.m_superTough = false;

        // The player object must exist when this wakes; the monster and its AI are looked up
        // later, on battle_ready.
        this.m_player = SingletonComponent<StageManager>.Instance.PlayerObject.GetComponent<Player>();

        Messenger.AddListener("battle_ready", OnBattleReady);
        Messenger.AddListener("battle_end", this.OnBattleEnd);
        Messenger.AddListener("player_land", this.OnPlayerLand);
        Messenger.AddListener("monster_attack_wind_down", this.OnMonsterWindDown);
        Messenger<MonsterAttack>.AddListener("monster_begin_atk", this.OnMonsterBeginAttack);
        Messenger<DamageData>.AddListener("monster_receive_dmg", this.OnMonsterReceiveDamage);
        Messenger<PlayerController.Button>.AddListener("battle_ui_button_pressed", this.OnUiButtonPressed);
        Messenger<CutsceneController.CutsceneType>.AddListener(CutsceneMessage.CUTSCENE_START, this.OnCutsceneStart);
        Messenger.AddListener("monster_end_atk", this.OnMonsterFinishAttack);
        Messenger<PlayerAttack>.AddListener("player_finish_atk", this.OnPlayerFinishAttack);
    }

    protected virtual void OnDestroy() {
        Messenger.RemoveListener("battle_ready", OnBattleReady);
        Messenger.RemoveListener("battle_end", this.OnBattleEnd);
        Messenger.RemoveListener("player_land", this.OnPlayerLand);
        Messenger.RemoveListener("monster_attack_wind_down", this.OnMonsterWindDown);
        Messenger<MonsterAttack>.RemoveListener("monster_begin_atk", this.OnMonsterBeginAttack);
        Messenger<DamageData>.RemoveListener("monster_receive_dmg", this.OnMonsterReceiveDamage);
        Messenger<PlayerController.Button>.RemoveListener("battle_ui_button_pressed", this.OnUiButtonPressed);
        Messenger<CutsceneController.CutsceneType>.RemoveListener(CutsceneMessage.CUTSCENE_START, this.OnCutsceneStart);
        Messenger.RemoveListener("monster_end_atk", this.OnMonsterFinishAttack);
        Messenger<PlayerAttack>.RemoveListener("player_finish_atk", this.OnPlayerFinishAttack);
    }

    /// <summary>
    /// The monster's body collider is turned on and the monster is held in Idle with its AI off, so
    /// the player can strike it; skills stay disabled until OnRipostAttackEnd.
    /// </summary>
    protected virtual void RipostDodgeLogic(Player.DodgeDirection p_dir) {
        Dbg.Log("Perfect Dodge!!", Dbg.NBLogType.COMMON_LOG);
        // play sound
        SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_player_perfect_dodge", 1f);
        this.m_player.RipostDodge(p_dir);
        this.EnableSkill(false);
        this.m_monster.bodyCollider.enabled = true;
        this.m_monster.ChangeState(Monster.State.Idle);
        this.m_monsterAI.enabled = false;
        this.m_ripostAttack = true;
    }

    protected virtual void StrafeLogic(Player.DodgeDirection p_dir) {
        Dbg.Log("Dodge!!", Dbg.NBLogType.COMMON_LOG);
        this.m_player.Strafe(p_dir);
        // play sound
        SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_player_roll", 0.5f);
    }

    protected bool IsDodgeSuccess(Player.DodgeDirection p_dodgeDir,
            MonsterAttack p_atk,
            MonsterAttackParameter p_atkParam,
            AnimationState p_atkAnim) {
        if (p_atk == null) {
            Dbg.LogWarn("DodgeSystem.IsDodgeSuccess. p_atk is null!", Dbg.NBLogType.COMMON_WARNING);
            return false;
        }

        // comboIndex is 1-based, and values outside the parameter arrays fail instead of indexing
        // past them.
        if (p_atk.comboIndex <= 0 ||
            p_atk.comboIndex > p_atkParam.damageWindows.Length ||
            p_atk.comboIndex > p_atkParam.dodgeWindowStart.Length ||
            p_atk.comboIndex > p_atkParam.dodgeWindowEnd.Length) {
            Dbg.LogWarn("Combo index is out of damage and/or dodge window parameter length.", Dbg.NBLogType.COMMON_WARNING);
            return false;
        }

        bool ret = false;
        int index = p_atk.comboIndex - 1;
        // None and Area zones never succeed here unless alwaysPerfectDodge is set; Center succeeds
        // in either direction, and other zones only when the zone's value is the dodge direction's
        // value plus one.
        if (p_atk.zone != MonsterAttack.Zone.None &&
            p_atk.zone != MonsterAttack.Zone.Area) {
            ret = p_atk.zone == MonsterAttack.Zone.Center ||
                p_atk.zone == ((MonsterAttack.Zone)p_dodgeDir + 1);
            // Window times are in seconds, divided by clip length to compare with normalizedTime;
            // for example, start 0.4 s, end 1.0 s and length 2 s give 0.2 to 0.5.
            float startTime = p_atkParam.dodgeWindowStart[index] / p_atkAnim.length;
            float endTime = p_atkParam.dodgeWindowEnd[index] / p_atkAnim.length;
            ret = ret && p_atkAnim.normalizedTime >= startTime &&
                p_atkAnim.normalizedTime <= endTime;
        }

        ret = ret || DodgeSystem.alwaysPerfectDodge;

        return ret;
    }

    protected bool DetectPerfectDodge(MonsterAttack p_atk, MonsterAttackParameter p_atkParam, AnimationState p_atkAnim) {
        if (null == this.m_monster || null == p_atk || null == p_atkParam || null == p_atkAnim) {
            return false;
        }
        if (p_atk.comboIndex <= 0 ||
            p_atk.comboIndex > p_atkParam.perfectDodgeWindowStart.Length ||
            p_atk.comboIndex > p_atkParam.dodgeWindowEnd.Length) {
            Dbg.LogWarn("Combo index is out of perfect dodge window parameter length.", Dbg.NBLogType.COMMON_WARNING);
            return false;
        }

        // Check for player angle to the monster
        float lookAngle = this.m_monster.transform.GetLookAngle(this.m_player.transform);
        float absLookAngle = Mathf.Abs(lookAngle);
        bool dodgeAngleToMonsterIsValid = false;
        // Give perfect dodge if player is directly in front of monster
        if (absLookAngle > 60f) {
            dodgeAngleToMonsterIsValid = false;
        }
        else if (Mathf.Abs(lookAngle) <= 7.5f) {
            dodgeAngleToMonsterIsValid = true;
        }
        else if (this.m_monsterAttack.zone == MonsterAttack.Zone.Left 
            && lookAngle >= 0 && lookAngle < 60) {
            dodgeAngleToMonsterIsValid = true;
        }
        else if (this.m_monsterAttack.zone == MonsterAttack.Zone.Right 
            && lookAngle <= 0 && lookAngle > -60) {
            dodgeAngleToMonsterIsValid = true;
        }

        int index = p_atk.comboIndex - 1;
        // Give perfect dodge only within certain period of dodge window!
        // At the same time, make sure that the dodge is already within a dodge period.
        float dodgeWindowPerfectStart = (p_atkParam.dodgeWindowEnd[index] - perfectDodgePeriod) / p_atkAnim.length;
        float dogeWindowNormalEnd = p_atkParam.dodgeWindowEnd[index] / p_atkAnim.length;
        return p_atkAnim.normalizedTime >= dodgeWindowPerfectStart
            && p_atkAnim.normalizedTime <= dogeWindowNormalEnd
            && dodgeAngleToMonsterIsValid;
    }

    protected void OnUiButtonPressed(PlayerController.Button p_button) {
        // Exactly zero stamina turns every button press into Exhaust, with no dodge.
        if (this.m_player.Stamina == 0f) {
            this.m_player.Exhaust();
            return;
        }
        if ((p_button != PlayerController.Button.LeftArrow &&
            p_button != PlayerController.Button.RightArrow) ||
            !this.m_player.CanStrafe()) {
            return;
        }

        Player.DodgeDirection strafeDir = 
            p_button == PlayerController.Button.LeftArrow ? 
            Player.DodgeDirection.Left : Player.DodgeDirection.Right;

        MonsterAttackParameter atkParam = null;
        bool isDodgeSuccess = false;
        // With no active attack the player still strafes, but the dodge cannot succeed.
        if (null != this.m_monsterAttack) {
            atkParam = m_monster.GetAttackParameter(this.m_monsterAttack.animationName);
            isDodgeSuccess = this.IsDodgeSuccess(strafeDir,
                                                 this.m_monsterAttack,
                                                 atkParam,
                                                 this.m_monster.AnimPlayer.CurrentAnim);
        }

        // Reset on every press so that an earlier Ripost result does not carry over.
        this.m_dodgeResult = DodgeSystem.DodgeResult.None;

        if (isDodgeSuccess) {
            bool isPerfectDodge = this.DetectPerfectDodge(this.m_monsterAttack, atkParam, this.m_monster.AnimPlayer.CurrentAnim);
            if (isPerfectDodge || DodgeSystem.alwaysPerfectDodge) {
                this.m_dodgeResult = DodgeSystem.DodgeResult.Ripost;
            }
            else {
                this.m_dodgeResult = DodgeSystem.DodgeResult.Normal;
            }
            // DodgeSuccess then stays true until a new attack begins, the attack ends, the player
            // lands or the riposte ends, and the first three leave it set while a riposte is
            // running.
            this.m_player.DodgeSuccess = true;
        }

        // A failed dodge still strafes; only Ripost takes a different path.
        switch(this.m_dodgeResult) {
        case DodgeSystem.DodgeResult.Ripost:
            RipostDodgeLogic(strafeDir);
            break;
        case DodgeSystem.DodgeResult.Normal:
        case DodgeSystem.DodgeResult.Focus:
            this.StrafeLogic(strafeDir);
            break;
        case DodgeSystem.DodgeResult.None:
            this.StrafeLogic(strafeDir);
            break;
        }

        // Stamina is charged for every strafe, whether it succeeds or not, unless m_superTough is
        // set.
        if (!this.m_superTough) {
            this.m_player.Stamina -= m_strafeStaminaCost;
        }
    }

    protected virtual void OnMonsterFinishAttack() {
        if (!this.m_ripostAttack) {
            this.m_player.DodgeSuccess = false;
        }
        this.m_monsterAttack = null;
    }

    protected virtual void OnPlayerLand() {
        // A Ripost result survives landing; only the next button press clears it.
        if (this.m_dodgeResult != DodgeSystem.DodgeResult.Ripost) {
            this.m_dodgeResult = DodgeSystem.DodgeResult.None;
            this.m_player.DodgeSuccess = false;
        }
        this.m_monsterAttack = null;
    }

    protected void OnPlayerGetHit(MonsterCollisionData p_collData) {
        if (this.m_ripostAttack) {
            this.m_monsterAI.enabled = true;
            this.m_ripostAttack = false;
        }
    }

    protected void OnMonsterBeginAttack(MonsterAttack p_attack) {
        this.m_monsterAttack = p_attack;
        if (!this.m_ripostAttack) {
            this.m_player.DodgeSuccess = false;
        }
    }

    protected void OnMonsterWindDown() {
        this.m_monsterAttack = null;
    }

    /// <summary>
    /// Special damage does not end the riposte, but any other damage to the monster does.
    /// </summary>
    protected void OnMonsterReceiveDamage(DamageData p_dmg) {
        if (this.m_ripostAttack && p_dmg.damageType != DamageType.Special) {
            this.OnRipostAttackEnd();
        }
    }

    protected virtual void OnBattleReady() {
        this.m_monster = SingletonComponent<StageManager>.Instance.EnemyObject.GetComponent<Monster>();
        this.m_monsterAI = SingletonComponent<StageManager>.Instance.EnemyObject.GetComponent<AIController>();
    }

    protected virtual void OnBattleEnd() {
        this.m_ripostAttack = false;
        this.EnableSkill(true);
    }

    protected virtual void OnCutsceneStart(CutsceneController.CutsceneType p_type) {
        this.m_monsterAttack = null;
    }

    /// <summary>
    /// A living monster in the Hit state gets its AI back only when the StunLogic coroutine calls
    /// back; in any other state it gets it back at once, and a dead monster's AI stays off.
    /// </summary>
    protected virtual void OnRipostAttackEnd() {
        if (null != this.m_monster && this.m_monster.Data.Hp > 0) {
            if (this.m_monster.CurrentState == Monster.State.Hit) {
                this.StartCoroutine(SingletonComponent<StunLogic>.Instance.StunMonsterAfterHit(this.m_stunTime, () => {
                    this.m_monsterAI.enabled = true;
                }));
            }
            else if (null != this.m_monsterAI) {
                this.m_monsterAI.enabled = true;
            }
        }
        this.EnableSkill(true);
        this.m_player.DodgeSuccess = false;
        this.m_ripostAttack = false;
    }

    protected virtual void OnPlayerFinishAttack(PlayerAttack p_attack) {
        if (this.m_ripostAttack) {
            this.OnRipostAttackEnd();
        }
    }

    protected virtual void Update() {
        // Keeps the frozen monster looping Idle_01 while the riposte waits for the player's
        // strike.
        if (this.m_ripostAttack && !this.m_monster.AnimPlayer.IsPlaying) {
            this.m_monster.AnimPlayer.Play("Idle_01");
        }
    }

    /// <summary>
    /// Switches the super attack, the friend skill (both keyed by this component) and
    /// BlockSystem.enablePerfectBlock together, so a perfect block cannot start during a riposte.
    /// </summary>
    private void EnableSkill(bool p_enable) {
        SuperAttackSystem superAtkSys = SingletonComponent<SuperAttackSystem>.Instance;
        if (null!=superAtkSys && null!=superAtkSys.superAttackLogic) {
            if (p_enable) {
                superAtkSys.superAttackLogic.data.EnableSkill(this);
            }
            else {
                superAtkSys.superAttackLogic.data.DisableSkill(this);
            }
        }
        SkillSystem skillSystem = SingletonComponent<SkillSystem>.Instance;
        if (null!=skillSystem && null!=skillSystem.friendSkill) {
            if (p_enable) {
                skillSystem.friendSkill.skillData.EnableSkill(this);
            }
            else {
                skillSystem.friendSkill.skillData.DisableSkill(this);
            }
        }

        BlockSystem.enablePerfectBlock = p_enable;
    }

    /// <summary>
    /// Stamina charged per strafe; unlike m_stunTime it is not public.
    /// </summary>
    protected float m_strafeStaminaCost = 0.26f;

    protected Monster m_monster = null;
    protected Player m_player = null;

    protected AIController m_monsterAI = null;
    protected MonsterAttack m_monsterAttack = null;
    protected bool m_ripostAttack = false;

    /// <summary>
    /// Seconds of stun given by StunLogic when a riposte ends while the monster is in Hit.
    /// </summary>
    public float m_stunTime = 4f;
    public bool m_superTough = false;

    protected DodgeSystem.DodgeResult m_dodgeResult = DodgeSystem.DodgeResult.None;
}
