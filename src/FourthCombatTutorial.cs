/*
 * Drives a scripted combat tutorial from battle messages. OnEnable subscribes handlers that read
 * the current battle's number and either advance the tutorial sequence through TryAdvance or log
 * first-install analytics events, and OnDisable removes the same subscriptions. The remaining
 * private methods act on the battle itself: they halt and resume the BattleManager, start a 5f
 * countdown on the end timer and report completion.
 */
using System;
using UnityEngine;

public class FourthCombatTutorial : Tutorial
{
	private NBTimer m_endTimer;

	protected override void OnEnable()
	{
		base.OnEnable();
		// Keep this list matched with OnDisable, which removes each handler with a fresh delegate
		// for the same target and method; such delegates compare equal in C#.
		Messenger.AddListener("battle_init", new Callback(this.OnBattleInit));
		Messenger.AddListener("battle_announce", new Callback(this.OnBattleAnnounce));
		Messenger.AddListener("battle_intro", new Callback(this.OnBattleIntro));
		Messenger.AddListener("battle_end", new Callback(this.OnBattleEnd));
		Messenger.AddListener("battle_start_ui", new Callback(this.OnBattleStartUI));
		Messenger.AddListener("tutorial_dungeon_end", new Callback(this.OnTutorialDungeonEnd));
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		Messenger.RemoveListener("battle_init", new Callback(this.OnBattleInit));
		Messenger.RemoveListener("battle_announce", new Callback(this.OnBattleAnnounce));
		Messenger.RemoveListener("battle_intro", new Callback(this.OnBattleIntro));
		Messenger.RemoveListener("battle_end", new Callback(this.OnBattleEnd));
		Messenger.RemoveListener("battle_start_ui", new Callback(this.OnBattleStartUI));
		Messenger.RemoveListener("tutorial_dungeon_end", new Callback(this.OnTutorialDungeonEnd));
	}

	protected override void Awake()
	{
		base.Awake();
		this.m_endTimer = base.gameObject.AddComponent<NBTimer>();
		Dbg.Assert(this.m_endTimer, "Missing reference.");
	}

	public override void Start()
	{
		base.Start();
		// BattleScreenUI is initialized before its alert text flag is set. Dodge instructions
		// start switched on, and OnBattleAnnounce clears them when battle 1 is announced.
		SingletonComponent<BattleScreenUI>.Instance.Initialize();
		BattleScreenUI battleScreenUI = SingletonComponent<BattleScreenUI>.Instance;
		if (battleScreenUI != null)
		{
			battleScreenUI.EnableAlertText = true;
		}
		TutorialManager tutorialManager = SingletonComponent<TutorialManager>.Instance;
		tutorialManager.showDodgeInstructions = true;
	}

	private void OnBattleInit()
	{
		if (SingletonComponent<DungeonManager>.Instance)
		{
			BattleStruct currentBattle = SingletonComponent<DungeonManager>.Instance.GetCurrentBattle();
			if (currentBattle != null)
			{
				int battleNumber = currentBattle.battleNumber;
				// Only battle 1 moves the sequence on here. Other battle numbers, a missing
				// manager and a missing battle all do nothing.
				if (battleNumber == 1)
				{
					this.TryAdvance("battle_intro");
				}
			}
		}
	}

	private void OnBattleAnnounce()
	{
		DungeonManager dungeonManager = SingletonComponent<DungeonManager>.Instance;
		if (null != dungeonManager)
		{
			BattleStruct currentBattle = SingletonComponent<DungeonManager>.Instance.GetCurrentBattle();
			if (currentBattle != null)
			{
				int battleNumber = currentBattle.battleNumber;
				// Battle 0 logs tut_raptor. Battle 1 turns dodge instructions off and logs
				// tut_landdragon. Any other number does nothing.
				if (battleNumber != 0)
				{
					if (battleNumber == 1)
					{
						TutorialManager tutorialManager = SingletonComponent<TutorialManager>.Instance;
						tutorialManager.showDodgeInstructions = false;
						AnalyticsManager.FirstInstallEvents("tut_landdragon");
					}
				}
				else
				{
					AnalyticsManager.FirstInstallEvents("tut_raptor");
				}
			}
		}
	}

	private void OnBattleStartUI()
	{
		this.TryAdvance("battle_start_ui");
	}

	private void OnBattleReady()
	{
		int battleNumber = SingletonComponent<DungeonManager>.Instance.GetCurrentBattle().battleNumber;
		if (battleNumber == 1)
		{
			this.TryAdvance("battle_ready");
		}
	}

	private void OnBattleIntro()
	{
	}

	private void OnBattleEnd()
	{
		int battleNumber = SingletonComponent<DungeonManager>.Instance.GetCurrentBattle().battleNumber;
		if (battleNumber == 1)
		{
			this.TryAdvance("battle_end");
		}
		else if (battleNumber == 0)
		{
			BattleManager battleManager = SingletonComponent<BattleManager>.Instance;
			// For battle 0 the event is logged only when a BattleManager exists and reports a
			// player win.
			if (null != battleManager && battleManager.IsPlayerWin)
			{
				AnalyticsManager.FirstInstallEvents("tut_freebattle4_end");
			}
		}
	}

	private void OnBattleContinue(int battleNumber)
	{
		if (battleNumber != 0)
		{
			if (battleNumber == 1)
			{
			}
		}
		else
		{
			AnalyticsManager.FirstInstallEvents("tut_battleresult4");
		}
	}

	private void OnEndTimer()
	{
		this.TryAdvance("intro_movie_start");
	}

	private void OnTutorialDungeonEnd()
	{
		this.TryAdvance("dungeon_end");
	}

	private void DoNothing()
	{
		this.HideSubtitle();
	}

	private void StartBattle()
	{
		this.HideSubtitle();
		// Setting the Intro state resumes a battle that ShowSubtitlePauseBattleManager halted by
		// switching to State.None.
		SingletonComponent<BattleManager>.Instance.ChangeState(BattleManager.State.Intro);
	}

	private void ShowSubtitlePauseBattleManager(Tutorial.Action action)
	{
		this.ShowSubtitle(action);
		AnalyticsManager.FirstInstallEvents("tut_ochatalk");
		SingletonComponent<BattleManager>.Instance.ChangeState(BattleManager.State.None);
	}

	private void BattleEnd(Tutorial.Action action)
	{
		// The countdown is given the name OnEndTimer, which advances on intro_movie_start.
		// Meanwhile the music stops and the battle is halted in State.None.
		this.m_endTimer.CountDown(5f, "OnEndTimer");
		SingletonComponent<SoundManager>.Instance.StopMusic(true);
		AnalyticsManager.FirstInstallEvents("tut_death");
		SingletonComponent<BattleManager>.Instance.ChangeState(BattleManager.State.None);
	}

	private void BattleExit()
	{
		SingletonComponent<BattleManager>.Instance.EndLastBattle();
	}

	private void FourthCombatEnd()
	{
		AnalyticsManager.FirstInstallEvents("tut_deathloading");
	}

	private void End()
	{
		this.HideSubtitle();
		// Listeners of tutorial_completed receive State.Combat3 from this class.
		Messenger<Tutorial.State>.Invoke("tutorial_completed", Tutorial.State.Combat3);
	}
}
