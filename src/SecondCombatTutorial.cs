/*
 * Scripts the combat part of the tutorial across two battles, numbered 0 and 1. Battle, cutscene,
 * hit and damage messages each become a trigger string passed to TryAdvance, and some handlers
 * also log analytics events that depend on the battle number. The action methods freeze and resume
 * time, make the monster attack, cap the player's health, open the friend assist, give control
 * back in FreeBattle and send tutorial_completed at End. Awake prepares the slash hint and loads
 * the invisible-button prefab. Start gathers the player, monster and AI references and disables
 * the friend skill until DoEnableFriendAssist turns it back on. While time is frozen, a full
 * super-attack momentum is held at 0.95, and FreeBattle restores it through m_isSuperAttackFull.
 */
using UnityEngine;

using System;
using System.Collections;

public class SecondCombatTutorial : Tutorial
{
    private Player m_player = null;
    private PlayerController m_playerController = null;
    private Monster m_monster = null;
    private TutorialMonsterAi m_monsterAI = null;
    private TutorialSlashHint m_slashHint = null;
    /// <summary>
    /// Loaded once in Awake; each call to CreateInvisibleButton makes a fresh copy from it.
    /// </summary>
    private GameObject m_invisibleButtonPrefab = null;
    /// <summary>
    /// Created by CreateInvisibleButton when time is frozen and destroyed by AttackPlayer; it
    /// routes a tap anywhere on it to OnScreenTapped.
    /// </summary>
    private UIButtonMessage m_invisibleButton = null;
    /// <summary>
    /// Records that momentum was full when it was lowered to 0.95, so FreeBattle knows to put it
    /// back to 1.0.
    /// </summary>
    private bool m_isSuperAttackFull = false;
    private BattleScreenUI m_battleUI = null;
    /// <summary>
    /// Fetched in OnBattleInit, so it is null until the first battle_init message; the momentum
    /// code checks for null before using it.
    /// </summary>
    private SuperAttackData m_superData = null;

    protected override void OnEnable()
    {
        base.OnEnable();
        Messenger.AddListener("player_super_atk", OnPlayerSuper);
        Messenger.AddListener("battle_start_ui", OnBattleStartUI);
        Messenger.AddListener("battle_announce", OnBattleAnnounce);
        Messenger.AddListener("battle_init", OnBattleInit);
        Messenger.AddListener("battle_start", OnBattleStart);
        Messenger.AddListener("battle_end", OnBattleEnd);
        Messenger.AddListener("battle_exit", OnBattleExit);

        // As with the plain messages, every listener added here has a matching removal in
        // OnDisable with the same name and handler.
        Messenger<CutsceneController.CutsceneType>.AddListener(CutsceneMessage.CUTSCENE_START, OnCutsceneStart);
        Messenger<CutsceneController.CutsceneType>.AddListener(CutsceneMessage.CUTSCENE_END, OnCutsceneEnd);
        Messenger<PlayerCollisionData>.AddListener("monster_get_hit", OnMonsterGetHit);
        Messenger<DamageData>.AddListener("player_receive_dmg", OnPlayerReceivedDamage);
        Messenger.AddListener("tutorial_dungeon_end", OnTutorialDungeonEnd);

    }

    protected override void OnDisable()
    {
        base.OnDisable();
        Messenger.RemoveListener("player_super_atk", OnPlayerSuper);
        Messenger.RemoveListener("battle_start_ui", OnBattleStartUI);
        Messenger.RemoveListener("battle_announce", OnBattleAnnounce);
        Messenger.RemoveListener("battle_init", OnBattleInit);
        Messenger.RemoveListener("battle_start", OnBattleStart);
        Messenger.RemoveListener("battle_end", OnBattleEnd);
        Messenger.RemoveListener("battle_exit", OnBattleExit);

        Messenger<CutsceneController.CutsceneType>.RemoveListener(CutsceneMessage.CUTSCENE_START, OnCutsceneStart);
        Messenger<CutsceneController.CutsceneType>.RemoveListener(CutsceneMessage.CUTSCENE_END, OnCutsceneEnd);
        Messenger<PlayerCollisionData>.RemoveListener("monster_get_hit", OnMonsterGetHit);
        Messenger<DamageData>.RemoveListener("player_receive_dmg", OnPlayerReceivedDamage);
        Messenger.RemoveListener("tutorial_dungeon_end", OnTutorialDungeonEnd);
    }

    protected override void Awake()
    {
        base.Awake();
        GameObject slashHintPrefab = Resources.Load("Tutorial/Prefabs/Tutorial Slash Hint") as GameObject;
        Dbg.Assert(slashHintPrefab, "Missing reference.");

        GameObject slashHintObj = GameObject.Instantiate(slashHintPrefab) as GameObject;
        Dbg.Assert(slashHintObj, "Missing reference.");

        m_slashHint = slashHintObj.GetComponent<TutorialSlashHint>();
        Dbg.Assert(m_slashHint, "Missing reference.");
        Dbg.Assert(SingletonComponent<BattleScreenUI>.Instance, "Missing reference.");

        // Parented under the battle screen UI so the hint is drawn with the battle HUD; the scale
        // is reset after reparenting, and the hint stays hidden until a step shows it.
        m_slashHint.transform.parent = SingletonComponent<BattleScreenUI>.Instance.transform;
        m_slashHint.transform.localScale = Vector3.one;
        m_slashHint.Hide();

        m_invisibleButtonPrefab = Resources.Load("Tutorial/Prefabs/Invisible Button") as GameObject;
        Dbg.Assert(m_invisibleButtonPrefab, "Missing reference.");
    }

    private void CreateInvisibleButton()
    {
        if (!m_invisibleButtonPrefab)
        {
            return;
        }

        GameObject invisibleButtonObj = GameObject.Instantiate(m_invisibleButtonPrefab) as GameObject;
        Dbg.Assert(invisibleButtonObj, "Missing reference.");

        // Placing the button under the popup panel, on the popup controller's layer, lets the
        // popup UI draw it and receive its taps.
        invisibleButtonObj.transform.parent = UIPopupController.Instance.Panel;
        invisibleButtonObj.layer = UIPopupController.Instance.gameObject.layer;
        invisibleButtonObj.transform.localPosition = Vector3.zero;
        invisibleButtonObj.transform.localScale = Vector3.one;

        m_invisibleButton = invisibleButtonObj.GetComponent<UIButtonMessage>();
        Dbg.Assert(m_invisibleButton, "Missing reference.");

        // UIButtonMessage calls the method by name on the target object, so OnScreenTapped must
        // keep this exact name even though nothing in this class calls it directly.
        m_invisibleButton.target = this.gameObject;
        m_invisibleButton.functionName = "OnScreenTapped";
    }

    public override void Start()
    {
        base.Start();

        m_battleUI = SingletonComponent<BattleScreenUI>.Instance;
        Dbg.Assert(m_battleUI, "Missing reference.");

        m_player = SingletonComponent<StageManager>.Instance.PlayerObject.GetComponent<Player>();
        Dbg.Assert(m_player, "Missing reference.");

        m_playerController = m_player.GetComponent<PlayerController>();
        Dbg.Assert(m_playerController, "Missing reference.");

        m_monster = SingletonComponent<StageManager>.Instance.EnemyObject.GetComponent<Monster>();
        Dbg.Assert(m_monster, "Missing reference.");

        m_monsterAI = m_monster.GetComponent<TutorialMonsterAi>();
        Dbg.Assert(m_monsterAI, "Missing reference.");
        // The tutorial AI stays disabled until FreeBattle switches it on, so the monster acts only
        // when a step tells it to.
        m_monsterAI.enabled = false;
        m_monsterAI.isImmortal = false;

        if (null != m_battleUI)
        {
            m_battleUI.Initialize();

            Dbg.Assert(m_battleUI.m_assistButton, "Missing reference.");
            m_battleUI.ShowBattleUiButtons(true);

            m_battleUI.EnableAlertText = true;
        }

        // disable friend skill
        SkillSystem skillSystem = SingletonComponent<SkillSystem>.Instance;
        if (null != skillSystem && null != skillSystem.friendSkill)
        {
            // Passing this as the owner pairs with EnableSkill(this) in DoEnableFriendAssist.
            skillSystem.friendSkill.skillData.DisableSkill(this);
        }

        TutorialManager tutorialManager = SingletonComponent<TutorialManager>.Instance;
        if (null != tutorialManager)
        {
            // StartNextBattle turns dodge instructions off and FreeBattle turns them back on.
            tutorialManager.showDodgeInstructions = true;
        }
    }

    protected override void OnPopupClose()
    {
        base.OnPopupClose();
    }

    #region Callbacks
    private void OnPlayerAttack(PlayerAttack p_attack)
    {
        // The attack direction becomes part of the trigger, so each slash direction can be a
        // separate tutorial step; the hint is hidden only when that step actually advances.
        string triggerStr = "slash_" + p_attack.direction;
        Dbg.Log("TRIGGER ATTACK: " + triggerStr, Dbg.NBLogType.COMMON_LOG);
        if (TryAdvance(triggerStr))
        {
            m_slashHint.Hide();
        }
    }

    private void OnPlayerSuper()
    {
        string triggerStr = "super_move";

        TryAdvance(triggerStr);
    }

    private void OnPlayerSuperReady()
    {
        string triggerStr = "super_move_ready";

        TryAdvance(triggerStr);
    }

    private void OnBattleStartUI()
    {
        string triggerStr = "battle_start_ui";

        TryAdvance(triggerStr);
    }

    private void OnBattleAnnounce()
    {
        string triggerStr = "battle_announce";

        TryAdvance(triggerStr);

        DungeonManager dungeonMgr = SingletonComponent<DungeonManager>.Instance;
        if (null != dungeonMgr)
        {
            BattleStruct currBattle = SingletonComponent<DungeonManager>.Instance.GetCurrentBattle();
            if (currBattle != null)
            {
                int battleNum = currBattle.battleNumber;
                // Battle 0 and battle 1 each log a different analytics event; any other battle
                // number logs nothing.
                if (battleNum == 0)
                {
                    AnalyticsManager.FirstInstallEvents("tut_woodstorm");
                }
                else if (battleNum == 1)
                {
                    AnalyticsManager.FirstInstallEvents("tut_wingserpent");
                }
            }
        }
    }

    private void OnBattleInit()
    {
        if (SingletonComponent<DungeonManager>.Instance)
        {
            BattleStruct currBattle = SingletonComponent<DungeonManager>.Instance.GetCurrentBattle();
            if (currBattle != null)
            {
                int battleNum = currBattle.battleNumber;
                // Only the second battle advances the "battle_continue" step and sets the tutorial
                // music.
                if (battleNum == 1)
                {
                    TryAdvance("battle_continue");
                    
                    SingletonComponent<BattleManager>.Instance.m_tutorialMusic = "list_e_miniboss_music";
                }
            }
            
        }

        if (null != SingletonComponent<SuperAttackSystem>.Instance)
        {
            m_superData = SingletonComponent<SuperAttackSystem>.Instance.superAttackLogic.data;
            // The momentum-full callback fires OnPlayerSuperReady, which offers
            // "super_move_ready"; this handler adds it again on every battle_init message.
            m_superData.onMomentumFullCallback += OnPlayerSuperReady;
        }
    }
    
    private void OnPlayerReceivedDamage(DamageData p_damage)
    {
        // Any damage offers the trigger, but only the first hit that arrives while the step is
        // waiting advances it and logs the event.
        if (TryAdvance("player_hit"))
        {
            AnalyticsManager.FirstInstallEvents("tut_wingserpentattack");
        }
    }

    private void OnBattleStart()
    {
        TryAdvance("battle_start");
    }
    
    private void OnScreenTapped()
    {
        TryAdvance("click");
    }

    private void OnBattleEnd()
    {
        string triggerStr = "battle_end";

        TryAdvance(triggerStr);

        BattleManager battleMgr = SingletonComponent<BattleManager>.Instance;
        DungeonManager dungeonMgr = SingletonComponent<DungeonManager>.Instance;
        if (null != dungeonMgr && null != battleMgr)
        {
            BattleStruct currBattle = SingletonComponent<DungeonManager>.Instance.GetCurrentBattle();
            if (currBattle != null)
            {
                int battleNum = currBattle.battleNumber;
                // The end-of-battle analytics events are logged only when the player won.
                if (battleMgr.IsPlayerWin)
                {
                    if (battleNum == 0)
                    {
                        AnalyticsManager.FirstInstallEvents("tut_freebattle2_end");
                    }
                    else if (battleNum == 1)
                    {
                        AnalyticsManager.FirstInstallEvents("tut_freebattle3_end");
                    }
                }
            }
        }
    }

    private void OnBattleContinue(int battleNumber)
    {
        if (battleNumber == 0)
        {
            AnalyticsManager.FirstInstallEvents("tut_battleresult2");
        }
    }

    private void OnBattleExit()
    {
        string triggerStr = "battle_exit";

        if (TryAdvance(triggerStr))
        {
            AnalyticsManager.FirstInstallEvents("tut_battleresult3");
        }
    }

    private void OnCutsceneStart(CutsceneController.CutsceneType p_type)
    {
        if (CutsceneController.IsFriendAssistCutscene(p_type))
        {
            string triggerStr = "friend_assist";

            if (TryAdvance(triggerStr))
            {
                AnalyticsManager.FirstInstallEvents("tut_friendassist");
            }
        }
    }

    private void OnCutsceneEnd(CutsceneController.CutsceneType p_type)
    {   
        if (CutsceneController.IsFriendAssistCutscene(p_type))
        {
            string triggerStr = "friend_assist_end";

            TryAdvance(triggerStr);
        }
    }

    private void OnMonsterGetHit(PlayerCollisionData collisionData)
    {
        if (!m_monster)
        {
            return;
        }

        // Checked on every hit, for example HpPercent 0.48 offers the trigger while 0.6 does not;
        // TryAdvance decides whether the current step is waiting for it.
        if (m_monster.Data.HpPercent <= 0.5f)
        {
            TryAdvance("monster_health_half");
        }
    }

    private void OnTutorialDungeonEnd()
    {
        TryAdvance("dungeon_end");
    }
    #endregion

    #region Subtitles & Instructions
    public override void ShowSubtitle(Action p_action)
    {
        base.ShowSubtitle(p_action);
        // Only the pointer is hidden here, so an instruction already on screen stays visible under
        // the subtitle.
        TutorialManager.Instance.HidePointer();
    }

    private void ShowTapMonster(Action action)
    {
        HideSubtitle();
        TutorialManager.Instance.ShowInstruction(action.text, InstructionBox.Anchor.Bottom);
    }

    private void ShowSubtitleBattleContinue(Action p_action)
    {
        ShowSubtitle(p_action);
        // Puts the battle into State.None so the fight does not run while the subtitle plays.
        SingletonComponent<BattleManager>.Instance.ChangeState(BattleManager.State.None);

        // The enemy is read again from StageManager so the fields refer to the current monster and
        // not the one found in Start; its AIController is destroyed and a new TutorialMonsterAi is
        // added, and m_monsterAI is replaced.
        m_monster = SingletonComponent<StageManager>.Instance.EnemyObject.GetComponent<Monster>();
        Destroy(m_monster.GetComponent<AIController>());
        m_monsterAI = m_monster.gameObject.AddComponent<TutorialMonsterAi>();
    }

    private void StartNextBattle(Action p_action)
    {
        HideSubtitle();

        BattleManager battleMgr = SingletonComponent<BattleManager>.Instance;
        // Sends the battle back to Init to start the next fight, and the pause button is hidden
        // meanwhile.
        battleMgr.ChangeState(BattleManager.State.Init);
        if (null != m_battleUI)
        {
            m_battleUI.EnablePauseButton(false);
        }

        TutorialManager tutorialManager = SingletonComponent<TutorialManager>.Instance;
        if (null != tutorialManager)
        {
            tutorialManager.showDodgeInstructions = false;
        }
    }

    private void ShowInstructionFreezeTime(Action p_action)
    {
        if(p_action != null)
        {
            TutorialManager.Instance.ShowInstruction(p_action.text, InstructionBox.Anchor.Top);
        }

        // The invisible button catches a tap while the game is frozen, and the tap offers "click"
        // through OnScreenTapped.
        CreateInvisibleButton();

        // Momentum of 1.0 or more is lowered to 0.95 and flagged, for example 1.0 becomes 0.95
        // until FreeBattle restores 1.0; lower values are left alone.
        if (m_superData != null && m_superData.momentum >= 1.0f)
        {
            m_superData.momentum = 0.95f;
            m_isSuperAttackFull = true;
        }

        // A time scale of 0 freezes the battle until a later step, such as AttackPlayer or
        // FreeBattle, sets it back to 1.
        Time.timeScale = 0;
    }

    private void AttackPlayer(Action p_action)
    {
        HideInstruction();
        // Time is restored before the monster attacks, and the tap-catching button is removed so
        // it no longer blocks input.
        Time.timeScale = 1.0f;
        if (m_invisibleButton)
        {
            Destroy(m_invisibleButton.gameObject);
        }

        if (m_monsterAI)
        {
            m_monsterAI.Attack();
        }

        if (m_playerController)
        {
            // Player input stays off during the forced attack; DoEnableFriendAssist turns it back
            // on.
            m_playerController.enabled = false;
        }
    }

    private void DropPlayerHealthDelayTime(Action p_action)
    {
        // Caps health at half, for example 0.8 becomes 0.5 while 0.3 stays as it is.
        if (m_player && m_player.Data.HpPercent > 0.5f)
        {
            m_player.Data.HpPercent = 0.5f;
        }

        if (m_monsterAI)
        {
            // The monster stops attacking before the base DelayTime runs; FreeBattle allows
            // attacks again.
            m_monsterAI.allowAttack = false;
        }

        DelayTime(p_action);
    }

    private void DoNothing()
    {
        TutorialManager.Instance.HidePointer();
        TutorialManager.Instance.HideInstruction();
        HideSubtitle();
    }

    private void ShowFingerToFriendAssist(Action p_action)
    {
        HideSubtitle();
        StartCoroutine(DoEnableFriendAssist(p_action));
    }

    private IEnumerator DoEnableFriendAssist(Action p_action)
    {
        // Waits one frame before freezing time and showing the assist pointer.
        yield return null;

        if (SingletonComponent<FaderGui>.Instance)
        {
            // Lets the fader keep animating while the time scale is 0; FreeBattle switches this
            // back off.
            SingletonComponent<FaderGui>.Instance.ignoreTimeScale = true;
        }
        Time.timeScale = 0;

        // The player gets control and attacks back while time is frozen, so the assist button can
        // be pressed.
        m_playerController.enabled = true;
        m_playerController.AttackEnable = true;

        // enable friend skill
        SkillSystem skillSystem = SingletonComponent<SkillSystem>.Instance;
        if (null != skillSystem && null != skillSystem.friendSkill)
        {
            skillSystem.friendSkill.skillData.EnableSkill(this);
        }

        // Same momentum hold as in ShowInstructionFreezeTime, so FreeBattle can restore a full bar
        // later.
        if (m_superData != null && m_superData.momentum >= 1.0f)
        {
            m_superData.momentum = 0.95f;
            m_isSuperAttackFull = true;
        }

        if (null != m_battleUI)
        {
            // Enables both dodge buttons, indices 0 and 1, and the block button.
            m_battleUI.EnableDodgeButton(0, true);
            m_battleUI.EnableDodgeButton(1, true);
            m_battleUI.EnableBlockButton(true);
        }

        Vector3 fingerPos = Vector3.zero;

        if (null != m_battleUI)
        {
            // Uses a short 0.2 delay and no offset, so the pointer sits on the assist button
            // itself.
            TutorialManager.Instance.ShowPointerWithDelay(fingerPos, PointingHand.Direction.DownLeft,
                m_battleUI.m_assistButton.transform, 0.2f);
        }

        if (p_action != null)
        {
            TutorialManager.Instance.ShowInstruction(p_action.text, InstructionBox.Anchor.Top);
        }
    }
    
    private void EnableFriendAssistButton(Action action)
    {
        // Only hides the subtitle; the action is not used.
        HideSubtitle();
    }

    private void ShowSubtitleBattlePause(Action action)
    {
        ShowSubtitle(action);

        // Stops the battle flow by moving it to State.None while the subtitle is up.
        SingletonComponent<BattleManager>.Instance.ChangeState(BattleManager.State.None);
    }

    /// <summary>
    /// Undoes the earlier freezes: time, fader and momentum are restored, and then the battle
    /// manager, monster and AI run freely with attacks allowed.
    /// </summary>
    private void FreeBattle()
    {
        Time.timeScale = 1.0f;
        if (SingletonComponent<FaderGui>.Instance)
        {
            SingletonComponent<FaderGui>.Instance.ignoreTimeScale = false;
        }

        // Momentum goes back to 1.0 only if a freeze lowered it from full.
        if (m_isSuperAttackFull && m_superData != null)
        {
            m_superData.momentum = 1.0f;
        }

        SingletonComponent<TutorialManager>.Instance.EndSubtitle();

        SingletonComponent<TutorialManager>.Instance.showDodgeInstructions = true;

        SingletonComponent<BattleManager>.Instance.enabled = true;
        m_monster.enabled = true;
        m_monsterAI.enabled = true;
        m_monsterAI.isImmortal = false;
        // The assist button is refreshed one frame later through DoRefreshAssistButton.
        StartCoroutine(DoRefreshAssistButton());
        m_monsterAI.allowAttack = true;

        TutorialManager.Instance.HidePointer();

        if (null != m_battleUI)
        {
            m_battleUI.EnablePauseButton(true);
        }

        AnalyticsManager.FirstInstallEvents("tut_freebattle3");
    }

    private IEnumerator DoRefreshAssistButton()
    {
        yield return null;

        if (null != m_battleUI && null != m_battleUI.m_assistButton)
        {
            m_battleUI.m_assistButton.Refresh();
        }
    }

    private void BattleExit(Action action)
    {
        HideSubtitle();
        // Moving the battle manager to Exit ends the battle.
        SingletonComponent<BattleManager>.Instance.ChangeState(BattleManager.State.Exit);
        AnalyticsManager.FirstInstallEvents("tut_battleend3_loading");
    }

    private void End(Action action)
    {
        // Announces completion of the Combat2 stage of the tutorial; the action argument is not
        // used.
        Messenger<Tutorial.State>.Invoke("tutorial_completed", Tutorial.State.Combat2);
    }
    #endregion
}
