/*
 * Runs a scripted first battle in which the player must slash, dodge left, dodge right, block and
 * use the super attack before fighting freely. Combat events arrive through Messenger and are
 * turned into action keys such as "slash_<direction>" or "button_Block", which are passed to
 * TryAdvance. The action methods set up each step, usually by freezing the scene with
 * Time.timeScale = 0; the matching event handler sets it back to 1 when the right input arrives.
 * Start needs StageManager's player and enemy objects, and it adds animation events that call
 * OnFreezeAttack partway through two monster attack clips. Dodge and block drills run
 * PerformAttack, which makes the monster face the player, go idle and attack, and then unlocks a
 * single button.
 */
using System;
using System.Collections;
using UnityEngine;

// First Combat Tutorial Script
// Explains the following to players:
// - How to Slash?
// - How to Dodge?
// - How to Block?
// - How to use the Super Attack?


public class FirstCombatTutorial : Tutorial
{
	/// <summary>
	/// Picks the monster attack animation and the one button that PerformAttack unlocks; Block uses
	/// the same animation as DodgeLeft.
	/// </summary>
	public enum Task
	{
		DodgeLeft,
		DodgeRight,
		Block
	}

	private Player m_player;
	private PlayerController m_playerController;
	private Monster m_monster;
	private TutorialMonsterAi m_monsterAI;
	private TutorialSlashHint m_slashHint;
	/// <summary>
	/// Set by OnFreezeAttack and cleared when WaitForMonsterAttack begins; that loop ends once this
	/// is true.
	/// </summary>
	private bool m_isTimeToDodge;
	private bool m_isDodgeTutorial;
	/// <summary>
	/// Set in OnPlayerSuperReady even when its TryAdvance fails, so DoFillSuperGauge can send
	/// "super_move_ready" again later.
	/// </summary>
	private bool m_isSuperReady;
	/// <summary>
	/// While true, a successful slash disables the player controller; ShowSlashBRightToTLeft clears
	/// it, and from then on the stun loops give control back.
	/// </summary>
	private bool m_disableControlAfterAttack;
	private NBTimer m_endTimer;
	/// <summary>
	/// The first two slashes are counted only when they advance a step; after that, slashes are
	/// counted only while time is not frozen and only if they are not Repel or Ripost.
	/// </summary>
	private int m_slashCount;
	private BattleScreenUI m_battleUI;
	private SuperAttackData m_superData;
	/// <summary>
	/// Latest attack from "monster_begin_atk"; its attack point names the collider that the block
	/// step enlarges.
	/// </summary>
	private MonsterAttack m_currentAttack;

	// [ Initialization ------------------------------------------------------]
	protected override void OnEnable()
	{
		base.OnEnable();
		// Each subscription has a matching removal in OnDisable with the same event name and
		// handler, so handlers fire only while this component is enabled.
		Messenger<PlayerAttack>.AddListener("player_begin_atk", OnPlayerAttack);
		Messenger.AddListener("player_block", OnPlayerBlock);
		Messenger.AddListener("battle_start", OnBattleStart);
		Messenger.AddListener("battle_end", OnBattleEnd);
		Messenger.AddListener("battle_exit", OnBattleExit);
		Messenger.AddListener("perfect_block", OnPerfectBlock);
		Messenger<MonsterCollisionData>.AddListener("player_get_hit", OnPlayerGetHit);
		Messenger<Player.DodgeDirection>.AddListener("perfect_dodge_start", OnPlayerStrafe);
		Messenger.AddListener("player_super_atk_begin", OnPlayerSuper);
		Messenger.AddListener("player_super_atk_end", OnPlayerSuperEnd);
		Messenger<SkillEnum.AssistSkill>.AddListener("friend_assist", OnFriendAssist);
		Messenger<bool>.AddListener("player_controller_enabled", OnPlayerControllerEnabled);
		Messenger.AddListener("monster_stun", OnMonsterStun);
		Messenger.AddListener("tutorial_dungeon_end", OnTutorialDungeonEnd);
		Messenger<MonsterAttack>.AddListener("monster_begin_atk", OnMonsterBeginAttack);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		Messenger<PlayerAttack>.RemoveListener("player_begin_atk", OnPlayerAttack);
		Messenger.RemoveListener("player_block", OnPlayerBlock);
		Messenger.RemoveListener("battle_start", OnBattleStart);
		Messenger.RemoveListener("battle_end", OnBattleEnd);
		Messenger.RemoveListener("battle_exit", OnBattleExit);
		Messenger.RemoveListener("perfect_block", OnPerfectBlock);
		Messenger<MonsterCollisionData>.RemoveListener("player_get_hit", OnPlayerGetHit);
		Messenger<Player.DodgeDirection>.RemoveListener("perfect_dodge_start", OnPlayerStrafe);
		Messenger.RemoveListener("player_super_atk_begin", OnPlayerSuper);
		Messenger.RemoveListener("player_super_atk_end", OnPlayerSuperEnd);
		Messenger<SkillEnum.AssistSkill>.RemoveListener("friend_assist", OnFriendAssist);
		Messenger<bool>.RemoveListener("player_controller_enabled", OnPlayerControllerEnabled);
		Messenger.RemoveListener("monster_stun", OnMonsterStun);
		Messenger.RemoveListener("tutorial_dungeon_end", OnTutorialDungeonEnd);
		Messenger<MonsterAttack>.RemoveListener("monster_begin_atk", OnMonsterBeginAttack);
	}

	protected override void Awake()
	{
		base.Awake();
		// The BattleScreenUI singleton must already exist here, because the hint is parented to
		// it.
		var go = Resources.Load("Tutorial/Prefabs/Tutorial Slash Hint") as GameObject;
		Dbg.Assert(go, "Missing reference.");

		var go2 = Instantiate(go) as GameObject;
		Dbg.Assert(go2, "Missing reference.");

		m_slashHint = go2.GetComponent<TutorialSlashHint>();
		Dbg.Assert(m_slashHint, "Missing reference.");

		Dbg.Assert(SingletonComponent<BattleScreenUI>.Instance, "Missing reference.");
		// Assigning transform.parent keeps the world scale, so the local scale is reset to one
		// under the UI.
		m_slashHint.transform.parent = SingletonComponent<BattleScreenUI>.Instance.transform;
		m_slashHint.transform.localScale = Vector3.one;
		m_slashHint.Hide();

		m_endTimer = gameObject.AddComponent<NBTimer>();
		Dbg.Assert(m_endTimer, "Missing reference.");
	}

	public override void Start()
	{
		base.Start();
		Dbg.Assert(SingletonComponent<StageManager>.Instance, "Missing reference.");
		Dbg.Assert(SingletonComponent<StageManager>.Instance.PlayerObject
			&& SingletonComponent<StageManager>.Instance.EnemyObject, "Missing reference.");

		m_player = SingletonComponent<StageManager>.Instance.PlayerObject.GetComponent<Player>();
		m_monster = SingletonComponent<StageManager>.Instance.EnemyObject.GetComponent<Monster>();
		m_monsterAI = m_monster.GetComponent<TutorialMonsterAi>();
		Dbg.Assert(m_monster, "Missing reference.");
		Dbg.Assert(m_monsterAI, "Missing reference.");
		Dbg.Assert(m_player, "Missing reference.");
		// The monster AI does not attack on its own until FreeBattle sets allowAttack to true.
		m_monsterAI.allowAttack = false;
		m_monsterAI.m_eventTarget = gameObject;

		m_playerController = m_player.GetComponent<PlayerController>();
		Dbg.Assert(m_playerController, "Missing reference.");
		m_player.SetVisible(true);
		// Input stays off until ShowSlashBLeftToTRight turns the controller back on.
		m_player.GetComponent<PlayerController>().enabled = false;
		m_player.m_regenerateHpAndImmortal = true;

		m_monster.SetVisible(true);
		// Turned back on in FreeBattle.
		m_monster.hasDeathCutscene = false;

		m_battleUI = SingletonComponent<BattleScreenUI>.Instance;
		if (null != m_battleUI)
		{
			m_battleUI.EnableBattleHudCamera();
			m_battleUI.ShowBattleUi(true);
			m_battleUI.Initialize();
			
			// All three buttons start with their targets off; each drill in PerformAttack turns on
			// only the target of its own button.
			m_battleUI.m_dodgeButtons[0].target.enabled = false;
			m_battleUI.m_dodgeButtons[1].target.enabled = false;
			m_battleUI.m_blockButton.target.enabled = false;
		}

		SingletonComponent<BattleManager>.Instance.ClearBattleScore();
		SingletonComponent<BattleManager>.Instance.m_monsterHp = m_monster.Data.Hp;
		SingletonComponent<BattleManager>.Instance.enabled = true;
		SingletonComponent<BattleManager>.Instance.ChangeState(BattleManager.State.Battle);
		if (null != m_battleUI)
		{
			m_battleUI.EnablePauseButton(false);
			m_battleUI.EnableAlertText = false;
		}

		// Super Attack
		m_superData = (null != SingletonComponent<SuperAttackSystem>.Instance
			&& null != SingletonComponent<SuperAttackSystem>.Instance.superAttackLogic)
		? SingletonComponent<SuperAttackSystem>.Instance.superAttackLogic.data
		: null;

		// The super skill stays disabled until ShowSubtitlePointToSuper. A full momentum gauge
		// calls OnPlayerSuperReady. If there is no SuperAttackSystem, m_superData is null and both
		// steps are skipped.
		if (m_superData != null)
		{
			m_superData.DisableSkill(this);

			m_superData.onMomentumFullCallback += OnPlayerSuperReady;
		}

		// Friend Assist
		SkillSystem skillSystem = SingletonComponent<SkillSystem>.Instance;
		if (null != skillSystem && null != skillSystem.friendSkill)
		{
			skillSystem.friendSkill.skillData.DisableSkill(this);
		}

		// Block toggle
		PlayerAttackLogic.m_blockSlashEnabled = false;
		// Static flags changed here (block slash, and later perfect dodge and perfect block) are
		// only reset in FreeBattle.
		m_disableControlAfterAttack = true;
		SingletonComponent<TutorialManager>.Instance.showDodgeInstructions = false;

		// freeze timing
		if (null != m_monster)
		{
			// These are the same two clips that PerformAttack plays, so every scripted attack hits
			// OnFreezeAttack.
			string[] animations = new string[] {"Att_Righttop", "Att_Lefttop"};
			foreach (string animName in animations)
			{
				AnimationState animState = m_monster.animation[animName];
				if (null != animState)
				{
					AnimationEvent animEvent = new AnimationEvent();
					animEvent.functionName = "OnFreezeAttack";

					MonsterAttackParameter attackParam = m_monster.GetAttackParameter(animName);
					float eventTime = 0f;
					if (attackParam != null)
					{
						// The event time is 20% of the way from the perfect dodge window start to
						// the dodge window end. For example, a start of 0.5 and an end of 1.0 give
						// 0.1 + 0.8 = 0.9. With no attack parameter, the event fires at time 0.
						eventTime = (attackParam.perfectDodgeWindowStart[0] * 0.2f) + (attackParam.dodgeWindowEnd[0] * 0.8f);
					}
					animEvent.time = eventTime;
					animState.clip.AddEvent(animEvent);
				}
			}
		}
	}

	/// <summary>
	/// The flag is inverted into m_locked, so passing false locks both dodge buttons and the block
	/// button.
	/// </summary>
	private void EnableBattleUIButtons(bool p_enable)
	{
		bool enable = !p_enable;
		if (null != m_battleUI)
		{
			m_battleUI.m_dodgeButtons[0].m_locked = enable;
			m_battleUI.m_dodgeButtons[1].m_locked = enable;
			m_battleUI.m_blockButton.m_locked = enable;
		}
	}

	private void EnablePlayerAttack(bool p_enable)
	{
		if (m_playerController)
		{
			m_playerController.AttackEnable = p_enable;
		}
	}

	protected override void OnPopupClose()
	{
		base.OnPopupClose();
	}

	////////////////////////////////////////////////////////////////////////////
	/// Trigger actions.
	private void OnPlayerGetHit(MonsterCollisionData p_collData)
	{
		// Unfreeze the wait time
		if (null != m_monsterAI && m_monsterAI.allowAttack) { return; }
		Time.timeScale = 1f;
	}

	private void OnPlayerAttack(PlayerAttack p_attack)
	{
		// The direction enum is turned into text, so the key is "slash_" followed by the enum
		// member name.
		string direction = "slash_" + p_attack.direction;
		Dbg.Log("TRIGGER ATTACK: " + direction, Dbg.NBLogType.COMMON_LOG);
		bool advanced = TryAdvance(direction);
		if (advanced)
		{
			if (m_disableControlAfterAttack)
			{
				m_playerController.enabled = false;
			}

			m_slashHint.Hide();
			SingletonComponent<TutorialManager>.Instance.HideInstruction();
			Time.timeScale = 1f;

			++m_slashCount;
			if (m_slashCount == 1)
			{
				AnalyticsManager.FirstInstallEvents("tut_slash1");
			}
			else if (m_slashCount == 2)
			{
				AnalyticsManager.FirstInstallEvents("tut_slash2");
			}
		}
		else 
		{
			// If the directional key is not expected, a plain "slash" key is tried. If that also
			// fails while time is frozen, the player is reset to idle and ready, so the wrong
			// slash is thrown away.
			bool slash = TryAdvance("slash");
			if (!slash)
			{
				if (Time.timeScale.Equals(0f))
				{
					m_player.IsReady = true;
					m_player.Idle();
				}
				else 
				{
					// Log slash3 and slash4
					// But repel and ripost has to be ignored
					if (p_attack.type != PlayerAttack.Type.Repel
						&& p_attack.type != PlayerAttack.Type.Ripost)
					{
						++m_slashCount;
						if (m_slashCount == 3)
						{
							AnalyticsManager.FirstInstallEvents("tut_slash3");
						}
						else if (m_slashCount == 4)
						{
							AnalyticsManager.FirstInstallEvents("tut_slash4");
						}
					}
				}
			}
		}
	}

	private void OnPlayerStrafe(Player.DodgeDirection p_dir)
	{
		// Produces "button_Left" or "button_Right" from the enum name. On success, time resumes,
		// control is taken away and all buttons are locked again.
		string action = "button_" + p_dir;
		Dbg.Log("TRIGGER BUTTON: " + action, Dbg.NBLogType.COMMON_LOG);
		bool success = TryAdvance(action);
		if (success)
		{
			Time.timeScale = 1f;
			m_playerController.enabled = false;
			SingletonComponent<TutorialManager>.Instance.HidePointer();
			SingletonComponent<TutorialManager>.Instance.HideInstruction();
			EnableBattleUIButtons(false);

			if (p_dir == Player.DodgeDirection.Left)
			{
				AnalyticsManager.FirstInstallEvents("tut_dodgeleft");
			}
			else if (p_dir == Player.DodgeDirection.Right)
			{
				AnalyticsManager.FirstInstallEvents("tut_dodgeright");
			}
		}
	}

	private void OnPlayerBlock()
	{
		string action = "button_Block";
		bool success = TryAdvance(action);
		if (success)
		{
			AnalyticsManager.FirstInstallEvents("tut_block");
			Time.timeScale = 1f;
		}
	}

	private void OnPerfectBlock()
	{
		string action = "perfect_block";
		bool success = TryAdvance(action);
		if (success)
		{
			EnableBattleUIButtons(false);

            // Halves the attack point radius, undoing the doubling in PerformAttack's Block case
            // (2 × 0.5 = 1). The found collider must be a SphereCollider.
            if (m_currentAttack != null)
            {
                SphereCollider sphereCollider = m_monster.transform.FindInHierarchy(m_currentAttack.attackPoint).
                        gameObject.collider as SphereCollider;
                sphereCollider.radius *= 0.5f;
            }
		}
	}

	private void OnBattleStart()
	{
		// Buttons and attacks stay locked at battle start; the scripted steps unlock them one at a
		// time.
		EnableBattleUIButtons(false);
		EnablePlayerAttack(false);

		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_e_battle_music", 0.5f);
	}

	private void OnBattleEnd()
	{
		BattleManager battleManager = SingletonComponent<BattleManager>.Instance;
		if (null != battleManager && battleManager.IsPlayerWin)
		{
			AnalyticsManager.FirstInstallEvents("tut_freebattle1end");
		}
	}

	private void OnBattleExit()
	{
		string action = "battle_exit";
		bool success = TryAdvance(action);
		if (success)
		{
			AnalyticsManager.FirstInstallEvents("tut_battleresult");
		}
	}

	private void OnPlayerSuper()
	{
		string action = "super_move";
		bool success = TryAdvance(action);
		if (success)
		{
			AnalyticsManager.FirstInstallEvents("tut_super");
		}
	}

	private void OnPlayerSuperReady()
	{
		string action = "super_move_ready";
		bool success = TryAdvance(action);
		// The block button is locked and any held button is released once the gauge is full,
		// whether or not the step advanced.
		m_battleUI.m_blockButton.m_locked = true;
		m_battleUI.UnpressedButton();
		m_isSuperReady = true;
	}

	private void OnPlayerSuperEnd()
	{
		string action = "super_move_end";
		bool success = TryAdvance(action);
	}

	private void OnFriendAssist(SkillEnum.AssistSkill p_skill)
	{
		string action = "friend_assist";
		bool success = TryAdvance(action);
	}

	private void OnPlayerControllerEnabled(bool val)
	{
	}

	private void OnMonsterStun()
	{
	}

	private void OnMonsterBeginAttack(MonsterAttack p_attack)
	{
		m_currentAttack = p_attack;
	}

	private void OnTutorialDungeonEnd()
	{
		TryAdvance("dungeon_end");
	}

	private void OnFreezeAttack()
	{
		// Called by the animation events added in Start. It freezes the attack at its dodge point
		// and lets WaitForMonsterAttack finish.
		Time.timeScale = 0f;
		m_isTimeToDodge = true;
	}

	////////////////////////////////////////////////////////////////////////////
	/// Action Delegates
	public override void DoAction(Action action)
	{
		base.DoAction(action);
	}

	public override void ShowSubtitle(Action action)
	{
		base.ShowSubtitle(action);
		// Player input is off while any subtitle is shown.
		if (m_playerController)
		{
			m_playerController.enabled = false;
		}
		SingletonComponent<TutorialManager>.Instance.HidePointer();
	}

	private void ShowSlashBLeftToTRight(Action action)
	{
		// First slash step: attacks and control are enabled, the hint is shown and time is frozen
		// until OnPlayerAttack accepts the matching slash.
		EnablePlayerAttack(true);
		m_playerController.enabled = true;
		SingletonComponent<TutorialManager>.Instance.EndSubtitle();

		m_monsterAI.enabled = true;
		m_monsterAI.allowAttack = false;
		m_slashHint.m_direction = PlayerAttack.Direction.TopRightToBottomLeft;
		m_slashHint.Show(true);

		SingletonComponent<TutorialManager>.Instance.ShowInstruction(action.text, InstructionBox.Anchor.Top);
		Time.timeScale = 0f;
	}

	private void ShowSlashBRightToTLeft(Action action)
	{
		SingletonComponent<TutorialManager>.Instance.EndSubtitle();
		m_playerController.enabled = true;
		m_monsterAI.enabled = true;
		m_monsterAI.allowAttack = false;
		m_slashHint.m_direction = PlayerAttack.Direction.TopLeftToBottomRight;
		m_slashHint.Show(true);

		SingletonComponent<TutorialManager>.Instance.ShowInstruction(action.text, InstructionBox.Anchor.Top);
		Time.timeScale = 0f;
		// From here on, slashes no longer disable the controller.
		m_disableControlAfterAttack = false;
	}

	private void ShowTapLeftDodge(Action action)
	{
		SingletonComponent<TutorialManager>.Instance.EndSubtitle();
		// This static flag stays true until FreeBattle resets it.
		DodgeSystem.alwaysPerfectDodge = true;
		StartCoroutine(PerformAttack(Task.DodgeLeft, action.text));
	}

	private void ShowTapRightDodge(Action action)
	{
		SingletonComponent<TutorialManager>.Instance.EndSubtitle();
		DodgeSystem.alwaysPerfectDodge = true;
		StartCoroutine(PerformAttack(Task.DodgeRight, action.text));
	}

	private void ShowTapBlock(Action action)
	{
		SingletonComponent<TutorialManager>.Instance.EndSubtitle();
		BlockSystem.alwaysPerfectBlock = true;
		StartCoroutine(PerformAttack(Task.Block, action.text));

		if (null != m_battleUI)
		{
			m_battleUI.EnableAlertText = true;
		}
	}

	private void FillSuperGauge()
	{
		StartCoroutine(DoFillSuperGauge());
	}

	private IEnumerator DoFillSuperGauge()
	{
		m_playerController.enabled = false;
		// WaitForSeconds uses scaled time, so this wait does not end while Time.timeScale is 0.
		yield return new WaitForSeconds(2.0f);
		m_playerController.enabled = true;
		// If the gauge has already reported full, the step key is sent again; otherwise momentum
		// is set straight to 1.0.
		if (m_isSuperReady)
		{
			TryAdvance("super_move_ready");
		}
		else
		{
			SingletonComponent<SuperAttackSystem>.Instance.superAttackLogic.data.momentum = 1.0f;
		}
	}

	private void ShowSubtitlePointToSuper(Action action)
	{
		SingletonComponent<TutorialManager>.Instance.EndSubtitle();
		Vector3 fingerPos = new Vector3();
		if (null != m_battleUI)
		{
			SingletonComponent<TutorialManager>.Instance.ShowPointerWithDelay(
				fingerPos,
				PointingHand.Direction.DownLeft,
				m_battleUI.m_superButton.transform,
				0.2f);
		}
		SingletonComponent<TutorialManager>.Instance.ShowInstruction(action.text, InstructionBox.Anchor.Top);

		// Time stays frozen until the super attack begins; the super skill is enabled just before
		// that so the button works.
		Time.timeScale = 0f;

		if (m_superData != null)
		{
			m_superData.EnableSkill(this);
		}

		m_slashHint.Hide();
	}

	private void DoNothing()
	{
		SingletonComponent<TutorialManager>.Instance.HidePointer();
		SingletonComponent<TutorialManager>.Instance.HideInstruction();
	}

	private void BeforeFreeBattle(Action action)
	{
		SingletonComponent<TutorialManager>.Instance.ShowInstruction(action.text, InstructionBox.Anchor.Top);
		// Cleared just before free battle starts.
		m_monsterAI.m_eventTarget = null;
	}

	/// <summary>
	/// Undoes everything Start locked: alerts, pause, death cutscene, AI attacks, the static block
	/// and dodge flags, the controller and the buttons. It then broadcasts "tutorial_free_battle",
	/// which FirstCombatTutorialAi listens for.
	/// </summary>
	private void FreeBattle()
	{
		if (null != m_battleUI)
		{
			m_battleUI.EnableAlertText = true;
			m_battleUI.EnablePauseButton(true);
		}

		SingletonComponent<TutorialManager>.Instance.EndSubtitle();
		m_slashHint.Hide();

		SingletonComponent<TutorialManager>.Instance.HideInstruction();
		SingletonComponent<TutorialManager>.Instance.showDodgeInstructions = true;
		m_monster.hasDeathCutscene = true;
		SingletonComponent<BattleManager>.Instance.enabled = true;
		m_monsterAI.allowAttack = true;

		PlayerAttackLogic.m_blockSlashEnabled = true;
		BlockSystem.alwaysPerfectBlock = false;
		DodgeSystem.alwaysPerfectDodge = false;
		m_playerController.enabled = true;

		EnableBattleUIButtons(true);
		EnablePlayerAttack(true);

		AnalyticsManager.FirstInstallEvents("tut_freebattle1");
		
		Messenger.Invoke("tutorial_free_battle");
	}

	private void ShowSubtitleBattlePause(Action action)
	{
		ShowSubtitle(action);
		// Switching BattleManager to the None state stops the battle while the subtitle is shown.
		SingletonComponent<BattleManager>.Instance.ChangeState(BattleManager.State.None);
	}

	private void OnEndTimer()
	{
		UIPopupController.Instance.EnableUI();
	}

	private void BattleExit()
	{
		HideSubtitle();
		SingletonComponent<BattleManager>.Instance.ChangeState(BattleManager.State.Exit);
	}

	private void End()
	{
		AnalyticsManager.FirstInstallEvents("tut_battleend1_loading");

		// Reports this tutorial as finished, using the Combat1 state.
		Messenger<Tutorial.State>.Invoke("tutorial_completed", Tutorial.State.Combat1);
	}

	////////////////////////////////////////////////////////////////////////////
	/// Helper methods
	private IEnumerator WaitForMonsterTurning()
	{
		// While the monster is stunned, control is given back (once slashes no longer disable it),
		// so the player can keep hitting.
		while (m_monster.AnimPlayer.CurrentAnimName == "Stun")
		{
			if (!m_disableControlAfterAttack && !m_playerController.enabled)
			{
				m_playerController.enabled = true;
			}
			yield return new WaitForFixedUpdate();
		}
		// Turns again after each turn ends, until GetRelativeDirection with a tolerance of 10
		// returns 0.
		while (true)
		{
			while (m_monster.IsTurning())
			{
				yield return new WaitForFixedUpdate();
			}
			if (m_monster.GetRelativeDirection(m_player.transform.position, 10.0f) != 0)
			{
				m_monster.Turn(m_player.transform.position);
			}
			else
			{
				break;
			}
		}		
	}

	private IEnumerator WaitForMonsterIdle()
	{
		while (m_monster.CurrentState != Monster.State.Idle)
		{
			// Asks for Idle on every fixed update until the state change sticks.
			m_monster.ChangeState(Monster.State.Idle);
			yield return new WaitForFixedUpdate();
		}
	}

	private IEnumerator WaitForMonsterAttack(string p_anim)
	{
		m_isTimeToDodge = false;
		// Checked once per frame. While the monster is stunned, it waits. While the wrong
		// animation plays, it starts a Weak attack with the requested animation and turns off
		// player collision and control. While the right animation plays, it exits once
		// OnFreezeAttack has fired.
		while(true)
		{
			if (m_monster.AnimPlayer.CurrentAnimName == "Stun")
			{
				if (!m_disableControlAfterAttack && !m_playerController.enabled)
				{
					m_playerController.enabled = true;
				}
			}
			else if (m_monster.AnimPlayer.CurrentAnimName != p_anim)
			{
				MonsterAttack attack = new MonsterAttack();
				attack.type = MonsterAttack.Type.Weak;
				attack.animationName = p_anim;
				m_monster.Attack(attack, 0.3f);
				m_player.EnableCollision(false);
				m_playerController.enabled = false;
			}
			else if (m_isTimeToDodge)
			{
				break;
			}

			yield return null;
		}
	}

	private IEnumerator PerformAttack(Task p_task, string p_message = "Empty")
	{
		m_playerController.enabled = false;
		string anim = string.Empty;
		switch (p_task)
		{
			case Task.DodgeLeft:
				anim = "Att_Righttop";
				break;

			case Task.DodgeRight:
				anim = "Att_Lefttop";
				break;

			case Task.Block:
				anim = "Att_Righttop";
				break;

			default:
				anim = "Att_Righttop";
				break;
		}
		// Order matters: the monster must face the player and be idle before the attack is forced,
		// or the freeze event would fire mid-turn.
		yield return StartCoroutine(WaitForMonsterTurning());
		yield return StartCoroutine(WaitForMonsterIdle());
		yield return StartCoroutine(WaitForMonsterAttack(anim));
		// Time is frozen at the dodge point here. The unlocked button's handler (OnPlayerStrafe or
		// OnPlayerBlock) unfreezes it.
		m_slashHint.Hide();
		m_playerController.enabled = true;

		switch (p_task)
		{
			case Task.DodgeLeft:
			{
				if (null != m_battleUI)
				{
					m_battleUI.m_dodgeButtons[0].m_locked = false;
					m_battleUI.m_dodgeButtons[1].m_locked = true;
					m_battleUI.m_blockButton.m_locked = true;
					m_battleUI.m_dodgeButtons[0].target.enabled = true;

					Vector3 fingerPos = Vector3.zero;
					SingletonComponent<TutorialManager>.Instance.ShowPointerWithDelay(
						fingerPos,
						PointingHand.Direction.DownLeft,
						m_battleUI.m_dodgeButtons[0].transform,
						0.2f);
					SingletonComponent<TutorialManager>.Instance.ShowInstruction(p_message, InstructionBox.Anchor.Top);
				}
				break;
			}

			case Task.DodgeRight:
			{
				if (null != m_battleUI)
				{
					m_battleUI.m_dodgeButtons[0].m_locked = true;
					m_battleUI.m_dodgeButtons[1].m_locked = false;
					m_battleUI.m_blockButton.m_locked = true;
					m_battleUI.m_dodgeButtons[1].target.enabled = true;

					Vector3 fingerPos = Vector3.zero;
					SingletonComponent<TutorialManager>.Instance.ShowPointerWithDelay(
						fingerPos,
						PointingHand.Direction.DownRight,
						m_battleUI.m_dodgeButtons[1].transform,
						0.2f);
					SingletonComponent<TutorialManager>.Instance.ShowInstruction(p_message, InstructionBox.Anchor.Top);
				}
				break;
			}

			case Task.Block:
			{
				if (null != m_battleUI)
				{
					m_battleUI.m_dodgeButtons[0].m_locked = true;
					m_battleUI.m_dodgeButtons[1].m_locked = true;
					m_battleUI.m_blockButton.m_locked = false;
					m_battleUI.m_blockButton.target.enabled = true;

					Vector3 fingerPos = Vector3.zero;
					SingletonComponent<TutorialManager>.Instance.ShowPointerWithDelay(
						fingerPos,
						PointingHand.Direction.DownRight,
						m_battleUI.m_blockButton.transform,
						0.2f);
					SingletonComponent<TutorialManager>.Instance.ShowInstruction(p_message, InstructionBox.Anchor.Top);

                    if (m_currentAttack != null)
                    {
                        SphereCollider attackPoint = m_monster.transform.FindInHierarchy(m_currentAttack.attackPoint).
                            gameObject.collider as SphereCollider;
                        // The larger hit sphere makes the blocked hit land; OnPerfectBlock halves
                        // it back.
                        attackPoint.radius *= 2f;
                    }
				}
				break;
			}
		}
	}
}
