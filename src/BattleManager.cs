/*
 * Runs one battle scene as a state machine. Awake builds the stage, player, friend and camera and
 * subscribes to messages; Start calls StartBattle, which creates the monster and its battle-logic
 * prefab and enters Init. ChangeState first runs the leaving actions of the current state, then
 * stores the new state and runs its entering actions. Update polls the current state each frame,
 * and LateUpdate turns the m_battleEnd flag into the BattleEnd transition. The usual path is Init,
 * Intro, BattleAnouncement, Battle, BattleEnd, PostBattle; a retry loops through StartNextBattle,
 * and Exit hands off to DungeonManager.EndDungeon, whose callbacks load the menu or offer a retry.
 */
using System;
using System.Collections;
using UnityEngine;
using ServiceCalls;

public class BattleManager : SingletonComponent<BattleManager>
{
	/// <summary>
	/// Distance between player and monster along the battle axis. InitMonster sets it from the
	/// monster's z, and ResetPlayerAndMonsterTransform places the player at minus this value on z.
	/// </summary>
	public float BattleReferenceDistance
	{
		get
		{
			return m_battleReferenceDist;
		}

		// Only the magnitude is kept, so a monster spawned at z = -8 still gives a distance of 8.
		set
		{
			m_battleReferenceDist = Mathf.Abs(value);
		}
	}

	public Vector3 BattleReferencePoint
	{
		get
		{
			return m_battleReferencePoint;
		}
		set
		{
			m_battleReferencePoint = value;
		}
	}

	public enum State
	{
		None = -1,
		Init,				// Initializing values for next battle
		BattleAnouncement,  // "Battle #" is being said.
		Intro,				// The intro part of the battle
		Battle,				// Start of battle - the actual action part of the battle
		BattleEnd,			// Battle just ended - initial killing animation that doesn't involve player and cheering
		Outro,				// Cutscene playing at the end of the battle - it's non-interactable part of the battle
		PostBattle,			// Showing battle results etc.
		Tutorial,			// Start tutorial for tutorial battle
		StartNextBattle,	// Moves player to the proper position for the next battle.
		Exit,				// Ends battle and transition back to dungeon select
		PostExit,			// Switch to mini loading and unloads battle levels.
		Error
	}

	public State state
	{
		get
		{
			return m_state;
		}
	}

	/// <summary>
	/// Set true in UpdateBattle when the monster's HP reaches zero, and set false when the player's
	/// HP reaches zero or when Init is entered; it selects the win or loss branch in BattleEnd,
	/// PostBattle and EndDungeon.
	/// </summary>
	public bool IsPlayerWin
	{
		get
		{
			return m_playerWin;
		}
	}

	/// <summary>
	/// Resets the per-battle score inputs on every Init entry. m_battleTimeAll and m_PowerMoveScore
	/// are not touched here.
	/// </summary>
	public void ClearBattleScore()
	{
		m_DamageToMonster = 0.0f;
		m_monsterHp = 0.0f;
		m_battleScore = 0.0f;
		m_TimeScore = 0.0f;
	}

	public static readonly float arenaRadius = 22f;			// the arena radius
	/// <summary>
	/// Precomputed square of the radius: 22 * 22 = 484.
	/// </summary>
	public static readonly float squaredArenaRadius = arenaRadius * arenaRadius;

	private bool m_playerWin = false;
	/// <summary>
	/// Becomes true after the player's intro animation has played once. Later non-cutscene intros
	/// in the same scene only interpolate the camera.
	/// </summary>
	private bool m_playPlayerIntro = false;
	private State m_state = State.None;
	private Vector3 m_battleReferencePoint = Vector3.zero;
	/// <summary>
	/// Name of the playlist started last. PlayMusicByMonster and the tutorial-music branch compare
	/// against it so the same track is not restarted between battles.
	/// </summary>
	private string m_lastMusicName = string.Empty;
	/// <summary>
	/// Quality setting captured in Awake and written back in OnDestroy, so auto-detection during
	/// the battle does not outlive the scene.
	/// </summary>
	private GameManager.QualitySetting m_qualitySetting = GameManager.QualitySetting.Mid;
	
	[SerializeField] private SuperAttackSystem m_superAttackPrefab;

	private Player m_player;
	private Monster m_enemy;
	private PlayerController m_playerController;
	private AIController m_enemyAI;
	private GameObject[] m_friends;
	private BattleStruct m_battleData;
	/// <summary>
	/// Instance of the battle-logic prefab picked in InitBattleLogic. It is destroyed together with
	/// the monster in DestroyMonster.
	/// </summary>
	private GameObject m_battleLogic;
	/// <summary>
	/// Set by UpdateBattle when the fight is decided, read by LateUpdate to enter BattleEnd, and
	/// cleared each time Battle is entered.
	/// </summary>
	private bool m_battleEnd = false;
	private float m_battleReferenceDist = 0f;
	public int RetryCost = 1;

	// Data for calculating Dungeon Score - begin.
	public bool IsRepeatedTutorialBattle = false;		// true if it's repeated tutorial, which make the score 0
	/// <summary>
	/// Holds the last finalDamage reported through monster_receive_dmg. ProcessEndBattleData
	/// overwrites it with the monster's MaxHp before scoring a win.
	/// </summary>
	public float m_DamageToMonster = 0.0f;
	
	//Fixed monster starting hp
	public float m_monsterHp = 0.0f;
	/// <summary>
	/// Medal computed from the battle rating in ProcessEndBattleData. Its integer value is appended
	/// to the Ms:Medals preference.
	/// </summary>
	public LeaderboardManager.MEDAL_RANK m_medal;
	
	/// <summary>
	/// Score of the last won battle. It is also added to LeaderboardManager.m_TotalScore.
	/// </summary>
	public float m_battleScore = 0.0f;
	public float m_TimeScore = 0.0f;
	/// <summary>
	/// Seconds spent in the Battle state; UpdateBattle adds Time.deltaTime each frame. Only a win
	/// resets it, when BattleEnd is left, so time from a lost attempt carries into the retry.
	/// </summary>
	public float m_battleTimeAll = 0.0f;
	public float m_PowerMoveScore = 0.0f;

	public float m_DamageToPlayer = 0.0f;
	// Data for calculating Dungeon Score - end.
	
	public int m_dodoboIgcBattle = 0;

	/// <summary>
	/// Tutorial music to play at the beginning of the battle.
	/// </summary>
	public string m_tutorialMusic = null;

	private BattleCamera m_cameraController;
	public bool m_disableAI;
	public bool m_playerInvincible;
	public bool m_monsterInvincible;
	/// <summary>
	/// Read from the Ms:ItemProgress preference in Awake, with 0 if the key is absent.
	/// </summary>
	public float progressBarProgressTargetValue;

	/// <summary>
	/// Builds everything that outlives a single battle: the super-attack singleton, the stage, the
	/// player, the friend and the camera. The monster is not created here; StartBattle creates it
	/// from Start. Event dungeons take their data from CurrentDungeonEvent rather than
	/// CurrentDungeon.
	/// </summary>
	public void Awake()
	{
		// Creates the SuperAttackSystem from the serialized prefab only when no instance exists
		// yet, so a surviving instance is reused.
		if (null == SingletonComponent<SuperAttackSystem>.Instance)
		{
			Instantiate(m_superAttackPrefab);
		}

		m_qualitySetting = GameManager.qualitySetting;
		GameManager.autoDetectQualitySetting = true;

		StageManager stageManager = SingletonComponent<StageManager>.Instance;
		DungeonManager dungeonManager = SingletonComponent<DungeonManager>.Instance;
		DungeonDbStruct currentDungeonDb = dungeonManager.CurrentDungeon;
		if (dungeonManager.BattleType == Battle.Type.DungeonEvent)
		{
			currentDungeonDb = dungeonManager.CurrentDungeonEvent;
		}
		Dbg.Log("Inializing battle. Dungeon: " + currentDungeonDb.id + " Number of Fight: " + currentDungeonDb.battleCount, Dbg.NBLogType.COMMON_LOG);
		stageManager.SetStage(currentDungeonDb.stage);

		// Touching the singleton is what builds the monster behavior database before any monster
		// is created.
		MonsterBehaviorDB behaviorDb = Singleton<MonsterBehaviorDB>.Instance;
		if (behaviorDb != null)
		{
			Dbg.Log("Finished initializing monster behavior database", Dbg.NBLogType.COMMON_LOG);
		}

		// The player must exist before the camera is parented to it below, and before InitMonster
		// and the reset helpers use m_player.
		InitPlayer();
		InitFriend();

		m_cameraController = GameObject.Find("Camera_Root").GetComponent<BattleCamera>();
		m_cameraController.gameObject.SetActiveRecursively(true);
		// The camera rig follows the player from here on, because it is a child of the player's
		// transform.
		m_cameraController.transform.parent = m_player.transform;

		SingletonComponent<BattleScreenUI>.Instance.ShowBattleUi(false);
		SingletonComponent<BattleTextDisplay>.Instance.gameObject.SetActiveRecursively(false);

		progressBarProgressTargetValue = PlayerPrefs.GetFloat("Ms:ItemProgress", 0f);
		SingletonComponent<LeaderboardManager>.Instance.m_TotalScore = 0f;
		SingletonComponent<LeaderboardManager>.Instance.m_TotalMaxScore = 0f;

		// Each listener added here has a matching RemoveListener in OnDestroy. The two lists must
		// be kept in step so no handler outlives this object.
		Messenger<DamageData>.AddListener("monster_receive_dmg", OnMonsterReceivedDamage);
		Messenger<CutsceneController.CutsceneType>.AddListener(CutsceneMessage.CUTSCENE_START, OnCutsceneStart);
		Messenger<CutsceneController.CutsceneType>.AddListener(CutsceneMessage.CUTSCENE_END, OnCutsceneEnd);
		Messenger<bool>.AddListener("battle_pause", OnPause);
		Messenger.AddListener("retry_battle", OnRetryBattle);
	}

	private void Start()
	{
		// Hides the loading screens that covered the scene load.
		if (null != UIPopupController.Instance)
		{
			UIPopupController.Instance.HideFullScreenLoading();
			UIPopupController.Instance.HideLoadingPopup(true);
		}

		// A tutorial battle whose tutorial state is already completed is flagged as a repeat.
		if (null != SingletonComponent<TutorialManager>.Instance &&
			SingletonComponent<TutorialManager>.Instance.enabled &&
			SingletonComponent<TutorialManager>.Instance.IsCompleted(SingletonComponent<TutorialManager>.Instance.currentState))
		{
			Dbg.Log("User played this tutorial before, show the gold and exp 0", Dbg.NBLogType.COMMON_LOG);
			IsRepeatedTutorialBattle = true;
		}
		else
		{
			IsRepeatedTutorialBattle = false;
		}

		// The first combat tutorial starts with the main camera off; OnCutsceneEnd turns it back
		// on when the TUTORIAL1 cutscene ends.
		if (SingletonComponent<TutorialManager>.Instance.enabled &&
			SingletonComponent<TutorialManager>.Instance.currentState == Tutorial.State.Combat1)
		{
			m_cameraController.MainCameraNode.camera.enabled = false;
		}

		// StartBattle ends in ChangeState(Init), so the state machine is running before the
		// fade-in coroutine starts.
		StartBattle();
		StartCoroutine(DoFadeIn());
	}

	private IEnumerator DoFadeIn()
	{
		// WaitForSeconds uses scaled time, so a changed Time.timeScale stretches or shortens this
		// delay.
		yield return new WaitForSeconds(0.5f);
		SingletonComponent<FaderGui>.Instance.FadeIn();
	}

	private void OnDestroy()
	{
		// Puts back the quality setting saved in Awake and turns off auto-detection again.
		GameManager.qualitySetting = m_qualitySetting;
		GameManager.autoDetectQualitySetting = false;

		Messenger<DamageData>.RemoveListener("monster_receive_dmg", OnMonsterReceivedDamage);
		Messenger<CutsceneController.CutsceneType>.RemoveListener(CutsceneMessage.CUTSCENE_START, OnCutsceneStart);
		Messenger<CutsceneController.CutsceneType>.RemoveListener(CutsceneMessage.CUTSCENE_END, OnCutsceneEnd);
		Messenger<bool>.RemoveListener("battle_pause", OnPause);
		Messenger.RemoveListener("retry_battle", OnRetryBattle);

		// Unloads the stage only if its manager still exists, since it may already be gone during
		// scene teardown.
		if (null != SingletonComponent<StageManager>.Instance)
		{
			SingletonComponent<StageManager>.Instance.UnloadStage();
		}
	}

	private void InitPlayer()
	{
		// On failure OnError moves the battle to Error and disables this component, and the early
		// return leaves m_playerController unset.
		m_player = SingletonComponent<StageManager>.Instance.CreatePlayer();
		if (null == m_player)
		{
			OnError("Failed to create player on the scene.");
			return;
		}

		m_player.Init();
		m_playerController = m_player.gameObject.GetComponent<PlayerController>();
	}

	private void InitMonster()
	{
		// Reads the current battle of the dungeon from DungeonManager. Its monsterId picks both
		// the monster data and, later, the music.
		m_battleData = SingletonComponent<DungeonManager>.Instance.GetCurrentBattle();
		Dbg.Log("Commencing Battle: " + m_battleData.battleNumber, Dbg.NBLogType.COMMON_LOG);
		Dbg.Log("Monster ID: " + m_battleData.monsterId, Dbg.NBLogType.COMMON_LOG);

		DbPlayerDataStruct monsterData = SingletonComponent<PlayerDataManager>.Instance.GetMonsterDbData(m_battleData.monsterId);
		m_enemy = SingletonComponent<StageManager>.Instance.CreateMonster(monsterData);
		if (null == m_enemy)
		{
			OnError("Failed to create monster on the scene.");
			return;
		}

		m_enemy.enabled = true;
		m_enemy.Init();
		// The monster stays hidden until ShowEnemyEnterUi makes it visible during Intro.
		m_enemy.SetVisible(false);
		m_enemyAI = m_enemy.gameObject.GetComponent<AIController>();

		// Only a Dodobo-class monster whose data species is exactly Dodobo is marked gold. Other
		// species that share the class keep the default.
		if (m_enemy is Dodobo)
		{
			Dodobo dodobo = (Dodobo)m_enemy;
			DbPlayerDataStruct dodoboData = SingletonComponent<PlayerDataManager>.Instance.GetMonsterDbData(m_battleData.monsterId);
			if (dodoboData.species == MonsterSpecies.Dodobo)
			{
				dodobo.IsGold = true;
			}
		}

		// The spawn position fixes the battle axis. For example, a monster at (0,0,12) gives
		// distance 12, and the player is later placed at (0,0,-12).
		BattleReferenceDistance = m_enemy.transform.position.z;
		m_battleReferencePoint = m_enemy.transform.position;
	}

	private void InitFriend()
	{
		StageManager stageManager = SingletonComponent<StageManager>.Instance;
		// Only friend slot 0 is created and used. ChangeState reads m_friends[0] when Init is
		// left.
		stageManager.CreateFriend(0);
		m_friends = stageManager.FriendObjects;
		if (null == m_friends[0])
		{
			Dbg.LogWarn("Failed to create allies on the scene. Do you have dummy friend?", Dbg.NBLogType.COMMON_WARNING);
			return;
		}

		BattleScreenUI battleScreenUi = SingletonComponent<BattleScreenUI>.Instance;
		PlayerData friendData = stageManager.GetFriendData(0);
		GameObject friendLabel = GameObject.Find("FriendLabel");
		if (null != battleScreenUi && null != battleScreenUi.FriendLabel && friendData != null && null != friendLabel)
		{
			// The label's local offset is shifted by the friend's world position, then the label
			// is attached to the head bone so it follows the friend.
			friendLabel.transform.position += m_friends[0].transform.position;
			friendLabel.transform.parent = TransformExtension.FindInHierarchy(m_friends[0].transform, "Male_ Head");
			battleScreenUi.FriendLabel.CharacterName = friendData.Name;
			battleScreenUi.FriendLabel.ReferencePoint = friendLabel.transform;
			battleScreenUi.FriendLabel.UiCam = Camera.mainCamera;
		}
	}

	public void DestroyMonster()
	{
		// Does nothing if the monster is already gone. The battle-logic object is destroyed with
		// the monster so the next StartBattle can create a new pair.
		if (null != m_enemy)
		{
			SingletonComponent<StageManager>.Instance.DestroyMonster(m_enemy);
			Destroy(m_battleLogic);
			m_enemy = null;
		}
	}

	private void ShowEnemyEnterUi()
	{
		if (null != SingletonComponent<BattleScreenUI>.Instance)
		{
			SingletonComponent<BattleScreenUI>.Instance.ShowEnterEnemyUi(true);
			SingletonComponent<BattleScreenUI>.Instance.SetMonsterName(m_enemy.Data.Name);
			// The third argument is true when the monster id contains BOSS.
			SingletonComponent<BattleScreenUI>.Instance.SetMonsterLevel(m_enemy.Data.Level,
																		m_player.Data.Level,
																		m_enemy.Data.m_monsterData.monsterId.Contains("BOSS"));
			SingletonComponent<BattleScreenUI>.Instance.SetMonsterElement(m_enemy.Data.MonsterElement);
			m_enemy.SetVisible(true);
			// Shows the enemy entry UI and the monster only when BattleScreenUI exists. Without it
			// the monster stays hidden.
			Messenger.Invoke("battle_start_ui");
		}
	}

	/// <summary>
	/// This initialize method is used to overrided monster intro cutscene when the
	/// monster's default intro should be used.
	/// </summary>
	private void PlayIntro()
	{
		// Broadcast before either branch, so listeners see battle_intro whether or not a cutscene
		// follows.
		Messenger.Invoke("battle_intro");

		// With an intro cutscene, the coroutine shows the enemy entry UI when the cutscene ends.
		// Otherwise it is shown at once at the end of this method.
		if (m_enemy.hasIntroCutscene)
		{
			StartCoroutine(PlayMonsterIntroCutscene());
		}
		else
		{
			if(!m_playPlayerIntro)
			{
				m_player.PlayIntro();
				m_playPlayerIntro = true;
				m_cameraController.ChangeCamera(BattleCamera.s_battleCameraName);
			}
			else
			{
				m_cameraController.InterpolateCamera(BattleCamera.s_battleCameraName, 
													 2.5f, false, null);
			}

			// A monster whose PlayIntro returns false is put into Wait for 0.3 s. UpdateIntro
			// needs the monster in Wait before the player can tap it.
			if (!m_enemy.PlayIntro())
			{
				m_enemy.Wait(0.3f);
			}

			ShowEnemyEnterUi();
		}
	}

	/// <summary>
	/// Resets the arena to fixed coordinates: the monster at the origin turned 180° about y, the
	/// player at (0,0,-distance) facing forward, and the reference point at the origin. The
	/// cutscene handlers call it on every cutscene start and end.
	/// </summary>
	public void ResetPlayerAndMonsterTransform()
	{
		m_enemy.transform.position = Vector3.zero;
		m_enemy.transform.rotation = Quaternion.Euler(new Vector3(0.0f, 180.0f, 0.0f));

		m_player.transform.position = new Vector3 (0.0f, 0.0f, -m_battleReferenceDist);
		m_player.transform.rotation = Quaternion.identity;

		m_battleReferencePoint = Vector3.zero;
	}

	/// <summary>
	/// Returns the point on the line from the reference point through the player that lies at the
	/// reference distance. Example: reference (0,0,0), player at (0,0,-3), distance 10 gives
	/// (0,0,-10). If the player stands on the reference point, the normalized direction is zero and
	/// the result is the reference point itself.
	/// </summary>
	public Vector3 GetPlayerStartPosition()
	{
		Vector3 dir = (m_player.transform.position - m_battleReferencePoint).normalized;
		return m_battleReferencePoint + dir * m_battleReferenceDist;
	}

	// --------------------------------------------------------------------------------
	//	Functions
	// --------------------------------------------------------------------------------
	private void OnError(string p_errorMsg)
	{
		// Shows the error popup, moves to Error, which deactivates player and monster and disables
		// this component, then logs the message.
		SingletonComponent<BattleScreenUI>.Instance.ShowErrorPopup("ERROR", p_errorMsg);

		ChangeState(State.Error);
		Dbg.LogError(p_errorMsg, Dbg.NBLogType.COMMON_ERROR);
	}
	
	/// <summary>
	/// Leaving actions run while m_state still holds the old state; m_state is then replaced before
	/// the entering actions. A nested ChangeState made from an entering action (Intro to Tutorial,
	/// StartNextBattle to BattleAnouncement) therefore runs the leaving actions of the state just
	/// entered. When the nested call returns, the outer case goes on with its remaining lines.
	/// </summary>
	public void ChangeState(State p_next)
	{
		Dbg.Log("BattleManager: changing from state " + m_state + " to " + p_next, Dbg.NBLogType.COMMON_LOG);
		
		switch(m_state)
		{
		case State.None:
			break;
			
		case State.Init:
			// Leaving Init hides the friend and signals battle_ready.
			if(null != m_friends[0])
			{
				m_friends[0].SetActiveRecursively( false );
			}
			Messenger.Invoke("battle_ready");
			break;
			
		case State.Intro:
			m_player.Idle();
			break;
			
		case State.Battle:
			break;
			
		case State.BattleAnouncement:
			// Leaving the announcement shows the battle UI, raises the leaderboard's highest
			// monster level if this one is higher, and adds the monster's HP to the running HP
			// total.
			SingletonComponent<BattleScreenUI>.Instance.ShowBattleUi(true);
			
			if (m_enemy.Data.m_monsterData.level > SingletonComponent<LeaderboardManager>.Instance.m_highestMonsterLevel)
				SingletonComponent<LeaderboardManager>.Instance.m_highestMonsterLevel = m_enemy.Data.m_monsterData.level;
			
			SingletonComponent<LeaderboardManager>.Instance.m_TotoalMonsterHp += m_enemy.Data.Hp;
			
			break;
			
		case State.BattleEnd:
			// Only a win scores time: m_battleTimeAll is truncated to whole seconds, so 47.9 s is
			// scored as 47. The timer is then reset for the next battle.
			if (m_playerWin)
			{
				SingletonComponent<LeaderboardManager>.Instance.PrintBattleScore();
				float timeScore = SingletonComponent<LeaderboardManager>.Instance.CalculateTimeScore(
					m_enemy.Data.m_monsterData.monsterId, (int)m_battleTimeAll);
				SingletonComponent<BattleManager>.Instance.m_TimeScore = timeScore;
				SingletonComponent<LeaderboardManager>.Instance.m_TotalTimeScore += timeScore;
				Dbg.Log("[Info] The accum time score: " + 
				        SingletonComponent<LeaderboardManager>.Instance.m_TotalTimeScore, Dbg.NBLogType.COMMON_LOG);
				m_battleTimeAll = 0.0f;
			}
			break;
		}
		
		// Set to next state
		m_state = p_next;
		switch(p_next)
		{
		// Error stops the manager: with enabled false, Update and LateUpdate no longer run.
		case State.Error:
			if(null != m_player)
			{
				m_player.gameObject.SetActiveRecursively( false );
			}
			
			if(null != m_enemy)
			{
				m_enemy.gameObject.SetActiveRecursively( false );
			}
			
			enabled = false;
			break;
			
		// Entering Battle clears the end flag, sets the player's stamina to 1 and re-enables the
		// player, the monster and the player controller. LateUpdate stops disabling the controller
		// only while the state is Battle.
		case State.Battle:
			m_battleEnd	= false;
			m_player.enabled = true;
			m_player.Stamina = 1;
			m_enemy.enabled = true;
			if(null != m_playerController)
			{
				m_playerController.enabled = true;
			}
			
			m_cameraController.ChangeCamera(BattleCamera.s_battleCameraName);

			Messenger.Invoke("battle_start");
			break;
			
		// Input and AI are turned off at once so neither side can act after the outcome is
		// decided.
		case State.BattleEnd:
			m_player.ClearAttackList();
			
			if (null != m_playerController)
				m_playerController.enabled = false;
			if (null != m_enemyAI)
				m_enemyAI.enabled = false;
			
			m_cameraController.InterpolateCamera(BattleCamera.s_battleCameraName,
												 1f, false, null);
			
			Messenger.Invoke("battle_end");
			
			// Only a won last battle switches the music to the victory jingle.
			if (m_playerWin && SingletonComponent<DungeonManager>.Instance.IsLastBattle ())
			{
				SingletonComponent<SoundManager>.Instance.StopMusic(true);
				SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_jingle_victory_1", 0.5f);
			}
			break;
			
		case State.PostBattle:
			Dbg.Log("Change to PostBattle, time : " + System.DateTime.Now.ToString("HH:mm:ss.ffffff"), Dbg.NBLogType.COMMON_LOG);
			CameraFx.StopPlayingEffects();

			// A loss only shows the retry popup. The retry_battle message then leads to
			// OnRetryBattle, and the monster is kept.
			if (!m_playerWin)
			{
				SingletonComponent<BattleScreenUI>.Instance.ShowPopup(BattleScreenUI.Popup.Retry);
			}
			else
			{
				DungeonManager dungeonManager = SingletonComponent<DungeonManager>.Instance;
				// Called before Ms:Medals is read below, so the medal of this battle is already in
				// the string.
				EndBattleData endBattleData = ProcessEndBattleData();
				string m_medalStr = PlayerPrefs.GetString("Ms:Medals", string.Empty);
				// Ms:Medals is a list of ranks each followed by '|', so splitting leaves an empty
				// last element that the loop skips. Example: "2|0|" splits into "2","0","" and
				// gives {2,0}; an empty string gives an empty array.
				string[] medalSplit = m_medalStr.Split( new char[]{'|'} );
				int[] medalRank = new int[medalSplit.Length-1];
				
				for(int i = 0; i < medalSplit.Length-1;i ++)
				{
					medalRank[i] = int.Parse(medalSplit[i]);
				}

				int intBP_Original = (int)SingletonComponent<LeaderboardManager>.Instance.m_TotalScore;
				UIPopupController.Instance.ShowBattleClearScreen(endBattleData,
														         medalRank,
														         (int)m_DamageToMonster,
														         (int)SingletonComponent<LeaderboardManager>.Instance.m_CurrentBattleTakenDamage,
																 SingletonComponent<LeaderboardManager>.Instance.m_battleTime,
																 (int)SingletonComponent<LeaderboardManager>.Instance.CalculatePowerMoveScore(m_enemy.Data.Level),
														         (int)SingletonComponent<LeaderboardManager>.Instance.m_TotalScore,
																 intBP_Original,
																 (SingletonComponent<TutorialManager>.Instance.enabled || endBattleData.totalNumBattle == endBattleData.numBattle));
	
				//track dungeon currency
				SingletonComponent<DungeonManager>.Instance.m_dodoboIgcDungeon += m_dodoboIgcBattle;
				Dbg.LogEx("Dodobo Currency in battle:{0} ,In Dungeon: {1}", Dbg.NBLogType.COMMON_LOG, m_dodoboIgcBattle.ToString(), SingletonComponent<DungeonManager>.Instance.m_dodoboIgcDungeon.ToString());
				m_dodoboIgcBattle = 0;
	
				//track dungeon score;
				dungeonManager.m_dungeonCompScore = SingletonComponent<LeaderboardManager>.Instance.CalculateDungeonScore(SingletonComponent<PlayerDataManager>.Instance.GetPlayerData().Level);
	
				int XPGained = dungeonManager.GetGainedXP();
				int currXP = dungeonManager.m_originalExp;
				Dbg.Log("XPGained: "+ XPGained +" and currXP: "+ currXP, Dbg.NBLogType.COMMON_LOG);
	
				// The won monster is destroyed here; StartNextBattle and the retry path work on
				// the existing m_enemy, so a new monster must come from StartBattle.
				DestroyMonster();
				m_enemy = null;
			}
			break;

		case State.Init:

			// The score inputs are reset before battle_init is broadcast, so listeners start from
			// zeros.
			ClearBattleScore();
			SingletonComponent<LeaderboardManager>.Instance.ClearPreviousBattleParams();

			m_playerWin = false;
			m_dodoboIgcBattle = 0;
			// Cleared just before battle_init, so the tutorial-music branch below runs only if a
			// battle_init listener sets m_tutorialMusic.
			m_tutorialMusic = null;
			
			Messenger.Invoke("battle_init");
			
			// The first combat tutorial plays its ambience playlist. Otherwise the tutorial track
			// or the monster's music plays unless it is already the last music started.
			if (SingletonComponent<TutorialManager>.Instance.enabled && 
				SingletonComponent<TutorialManager>.Instance.currentState == Tutorial.State.Combat1)
			{
				SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_e_tutorial_ambience", 0.5f);
			}
		    else if (m_tutorialMusic != null)
			{
				if (m_lastMusicName != m_tutorialMusic)
				{
					SingletonComponent<SoundManager>.Instance.PlayPlaylist(m_tutorialMusic, 0.5f);
				}

				m_lastMusicName = m_tutorialMusic;
			}
			else
			{
				PlayMusicByMonster();
			}
			break;
			
		case State.Intro:
			bool isCharaSelected = false;
			
			// The first combat tutorial goes to the Tutorial state instead of playing the intro.
			// That nested ChangeState runs Intro's leaving action (player Idle) before the
			// PlayerPrefs lines below.
			if(SingletonComponent<TutorialManager>.Instance.enabled && 
				SingletonComponent<TutorialManager>.Instance.currentState == Tutorial.State.Combat1 &&
				!isCharaSelected)
			{
				ChangeState(State.Tutorial);
			}
			else
			{
				PlayIntro();
			}

			// Set last dungeon user visited and save it.
			PlayerPrefs.SetString("Ms:LastVisitDungeon", SingletonComponent<DungeonManager>.Instance.CurrentDungeon.element.ToString());
			PlayerPrefs.Save();

			break;
			
		case State.BattleAnouncement:
			
			// Cache the starting monster HP
			m_monsterHp = m_enemy.Data.Hp;

			// Show the battle start-er.
			DungeonDbStruct currentDungeonDb = SingletonComponent<DungeonManager>.Instance.CurrentDungeon;
			if (SingletonComponent<DungeonManager>.Instance.BattleType == Battle.Type.DungeonEvent)
			{
				currentDungeonDb = SingletonComponent<DungeonManager>.Instance.CurrentDungeonEvent;
			}
			// The display number is one more than battleNumber (battleNumber 0 shows as battle 1
			// of battleCount). OnFinishAnnounce moves to Battle when the text is done.
			SingletonComponent<BattleTextDisplay>.Instance.Show(m_battleData.battleNumber + 1,
															    currentDungeonDb.battleCount,
															    m_battleData.isBoss,
															    OnFinishAnnounce);
			
			Messenger.Invoke("battle_announce");
			break;

		case State.StartNextBattle:
			// If the player is 0.01 units or more from the start position, the player runs there
			// at speed 10 and OnPlayerReachMonster then enters BattleAnouncement. Otherwise the
			// announcement starts at once.
			Vector3 pos = GetPlayerStartPosition();
			if((pos - m_player.transform.position).magnitude >= 0.01f)
			{
				m_player.RunTo(pos, 10.0f, OnPlayerReachMonster);
			}
			else
			{
				ChangeState(State.BattleAnouncement);
			}
			break;
		case State.Tutorial:
			// Only the first combat tutorial plays the TUTORIAL1 cutscene on entering Tutorial.
			if(SingletonComponent<TutorialManager>.Instance.currentState == Tutorial.State.Combat1)
			{
				AnalyticsManager.FirstInstallEvents ("tut_ochastart");
				StartCoroutine(SingletonComponent<CutsceneController>.Instance.PlayCutscene(CutsceneController.CutsceneType.TUTORIAL1, null));
			}

			break;
		case State.Exit:
			// Characters with HP left return to idle; dead ones keep their death pose. Controllers
			// are turned off in both cases.
			if(null != m_player)
			{
				if(m_player.Data.Hp != 0f)
				{
					m_player.AnimPlayer.Play( "Idle" );
				}
				
				if(null != m_playerController)
				{
					m_playerController.enabled = false;
				}
			}
			
			if(null != m_enemy)
			{
				if(m_enemy.Data.Hp != 0f)
				{
					m_enemy.AnimPlayer.Play("Idle_01");
				}
				
				if(null != m_enemyAI)
				{
					m_enemyAI.enabled = false;
				}
			}
			// UpdateExit runs on the next Update while the state is Exit and sends the dungeon end
			// to the server.
			Messenger.Invoke("battle_exit");
			break;
		}
	}
	
	/// <summary>
	/// Scores a won battle and stores its rating. The damage part is forced to the monster's MaxHp,
	/// then the battle score and maximum score are added to the leaderboard totals. The rating is
	/// score divided by maximum; the medal from it and the rating itself are appended, each
	/// followed by '|', to Ms:Medals and Ms:BattleScores. Example: score 900 against a maximum of
	/// 1200 gives rating 0.75.
	/// </summary>
	public EndBattleData ProcessEndBattleData()
	{
		//calculate score
		//battle score
		
		m_DamageToMonster = m_enemy.Data.MaxHp;
		LeaderboardManager lbm = SingletonComponent<LeaderboardManager>.Instance;
		m_battleScore = CalculateBattleScore(m_player.Data.Level,
		                                     m_enemy.Data.Level);
		lbm.m_TotalScore += m_battleScore;
		
		Dbg.Log("[Info] The battle score: " + m_battleScore + 
		        " ,current total score: " + lbm.m_TotalScore, Dbg.NBLogType.COMMON_LOG);
		//battle max score
		float maxBattleScore = GetBattleMaxScore(m_enemy.Data.Level);
		lbm.m_TotalMaxScore += maxBattleScore;
		
		//rating
		float rating = m_battleScore / maxBattleScore;
		//medal
		string m_medalStr = PlayerPrefs.GetString("Ms:Medals", string.Empty);;
		m_medal = SingletonComponent<LeaderboardManager>.Instance.CalculateMedalRank(rating);
		m_medalStr += ((int)m_medal).ToString() + "|";
		PlayerPrefs.SetString("Ms:Medals", m_medalStr);
		Dbg.LogEx("Set medals in local : {0}", Dbg.NBLogType.COMMON_LOG, m_medalStr);
		Dbg.Log("[Info] Get rating: " + rating.ToString(), Dbg.NBLogType.COMMON_LOG);
		string m_battleScoresStr = PlayerPrefs.GetString("Ms:BattleScores", string.Empty);;
		PlayerPrefs.SetString("Ms:BattleScores", m_battleScoresStr + rating.ToString() + "|" );
		//end battle data
		EndBattleData data = new EndBattleData();
		data.monsterLevel = m_enemy.Data.Level;
		data.playerLevel = m_player.Data.Level;
		data.score = (int)m_battleScore;
		data.scorePerc = rating;
		
		DungeonManager dungeonManager = SingletonComponent<DungeonManager>.Instance;
		if (dungeonManager != null)
		{
			if (dungeonManager.BattleType == Battle.Type.DungeonEvent)
			{
				data.totalNumBattle = dungeonManager.CurrentDungeonEvent.battleCount;
			}
			else
			{
				data.totalNumBattle = dungeonManager.CurrentDungeon.battleCount;
			}
			// The counter is shown one higher, so counter 2 gives numBattle 3. PostBattle compares
			// numBattle with totalNumBattle to tell the last battle.
			data.numBattle = dungeonManager.GetCurrentBattleCounter() + 1;
		}
		else
		{
			Dbg.Assert(false, "something screwed up, DungeonManager.Instance MIA");
			data.totalNumBattle = 0;
		}
		
		return data;
	}

	/// <summary>
	/// Reaches Exit through ChangeState. The end-dungeon failure popups use it as their retry
	/// action.
	/// </summary>
	public void EndLastBattle()
	{
		ChangeState(State.Exit);
	}

	// --------------------------------------------------------------------------------
	//	Updates
	// --------------------------------------------------------------------------------
	private void Update()
	{
		//Don't Update while cutscene is on
		if (SingletonComponent<CutsceneController>.Instance.Playing==true)
			return;
		
		// The whole dispatch is skipped while a cutscene plays, so no state advances during
		// cutscenes. BattleAnouncement, StartNextBattle and PostExit have no per-frame work;
		// callbacks move them on.
		switch(m_state)
		{
		case State.Battle:
			UpdateBattle();
			break;
			
		case State.BattleEnd:
			UpdateBattleEnd();
			break;

		case State.PostBattle:
			UpdatePostBattle();
			break;
			
		case State.Init:
			UpdateInit();
			break;
			
		case State.Tutorial:
			UpdateTutorial();
			break;
			
		case State.Intro:
			UpdateIntro();
			break;
			
		case State.Exit:
			UpdateExit();
			break;
		}
	}

	/// <summary>
	/// Runs after every Update, so the flag set in UpdateBattle turns into BattleEnd in the same
	/// frame. Outside Battle it switches off player input and monster AI each frame, whichever
	/// component turned them on.
	/// </summary>
	private void LateUpdate()
	{
		if (m_state == State.Battle)
		{
			if (m_battleEnd)
			{
				ChangeState(State.BattleEnd);
			}
		}
		else
		{
			if (null != m_playerController && m_playerController.enabled)
			{
				m_playerController.enabled = false;
			}

			// If monster is not in battle state, disable its controller.
			// This prevents zombie input-polling.
			if (null != m_enemyAI && m_enemyAI.enabled)
			{
				m_enemyAI.enabled = false;
			}
		}
	}

	// --------------------------------------------------------------------------------
	//	Update specific state
	// --------------------------------------------------------------------------------
	private void UpdateTutorial()
	{
	}
	
	private void UpdateInit()
	{
		// Init is left only when both player and monster report IsReady.
		bool isReady = m_player.IsReady;
		isReady &= m_enemy.IsReady;
		if (isReady)
		{
			ChangeState(State.Intro);
		}
	}
	
	private void UpdateIntro()
	{
		// The tap on the monster counts only once the player is Idle and the monster is in Wait,
		// that is after both intros have finished.
		if(m_player.CurrentState.Equals(Player.State.Idle) && m_enemy.CurrentState.Equals(Monster.State.Wait))
		{
			if(SingletonComponent<BattleScreenUI>.Instance.UserPressedOnMonster())
			{
				SoundManager.Instance.PlayPlaylist( "list_ui_event_notification_new", 0.5f );
				
				SingletonComponent<BattleScreenUI>.Instance.ResetUserPressedOnMonsterFlag();
				
				SingletonComponent<BattleScreenUI>.Instance.ShowEnterEnemyUi(false);
				
				ChangeState(State.BattleAnouncement);
			}
		}
	}
	
	private void UpdateBattle()
	{
		//Don't Update while cutscene is on
		if (SingletonComponent<CutsceneController>.Instance.Playing==true)
			return;
		
		// If both reach zero HP in the same frame, the player is given 1 HP, and the monster-death
		// branch below decides the battle as a win.
		if(m_player.Data.Hp == 0 && m_enemy.Data.Hp == 0)
		{
			m_player.Data.Hp = 1;
		}

		m_battleTimeAll += Time.deltaTime;
		
		// For the check of whether the battle is ended.
		// We use the if statement instead. Notice that there are two
		// states the battle can end with. The state is determined by
		// whether or not the player wins. We have found that using
		// if statement introduce less state-transition bug.
		if (m_enemy.Data.Hp == 0)
		{
			if (m_enemy.hasDeathCutscene)
			{
				StartCoroutine(PlayMonsterDeadCutscene());
			}
			else
			{
				
				DungeonManager dungeonManager = SingletonComponent<DungeonManager>.Instance;
				if (dungeonManager != null && dungeonManager.IsLastBattle())
				{
					StartCoroutine( m_player.PlayWinningAnim() );
				}
				else if (m_player.IsBlocking())
				{
					m_player.IsReady = true;
					m_player.Idle();
				}
				
				m_enemy.AnimPlayer.enabled = true;
	
				m_enemy.AnimPlayer.Play("Death");
				m_enemy.ChangeState(Monster.State.Death);
			}
			m_battleEnd = true;
			m_playerWin = true;
		}
		else if(m_player.Data.Hp == 0)
		{			
			m_playerWin = false;
			
			// A player death cutscene ends the battle at once. Without one, the player is first
			// moved to Death, and only a later frame that sees Death or NoMore sets the end flag.
			if(m_player.DeadCutscene != CutsceneController.CutsceneType.NONE)
			{
				StartCoroutine(PlayPlayerDeadCutscene());
				m_battleEnd = true;
			}
			else if( m_player.CurrentState != Player.State.Death && m_player.CurrentState != Player.State.NoMore )
			{
				// Give it one frame for player to play running anim.
				if( !m_player.IsMoving() || m_player.AnimPlayer.CurrentAnimName == "Run" )
				{
					m_player.ChangeState( Player.State.Death );
				}
			}
			else
			{
				m_battleEnd = true;
			}
		}
	}
	
	private void UpdateBattleEnd()
	{
		
		// This is A LITTLE less hacky.
		bool battleEnd = m_playerWin && (m_enemy == null || m_enemy.CurrentState == Monster.State.NoMore);
		battleEnd |= (!m_playerWin && m_player.CurrentState == Player.State.NoMore);
		
		battleEnd &= !(SingletonComponent<BattleScreenUI>.Instance.IsPostBattleTextShowing());

		if (battleEnd )
		{
			Dbg.Log("ChangeState to PostBattle, time : " + System.DateTime.Now.ToString("HH:mm:ss.ffffff"), Dbg.NBLogType.COMMON_LOG);
			ChangeState( State.PostBattle );
		}
	}
	
	private void UpdatePostBattle()
	{
		// Do nothing here. Let the PostBattle UI interact with the user instead autonomously start the Exit State.
	}
	
	private void UpdateExit()
	{
		// Runs once per Exit entry, because ChangeState(PostExit) below takes the manager out of
		// Exit. If DungeonManager is missing, the state stays Exit and this returns every frame.
		UIPopupController.Instance.HideLoadingPopup (true);

		DungeonManager dungeonManager = SingletonComponent<DungeonManager>.Instance;
		if (dungeonManager == null)
		{
			return;	// u done goof'd
		}

		// Inform the server that we won.
		UIPopupController.Instance.ShowLoadingPopupNetWait(true);
		ChangeState (State.PostExit);
		// The server result comes back through OnEndDungeonSuccess or OnEndDungeonFail, which hide
		// the net-wait popup shown above.
		dungeonManager.EndDungeon (m_playerWin, OnEndDungeonSuccess, OnEndDungeonFail);

		// After the dungeon with reference TUTORIAL_3 ends, the daily bonus is flagged and
		// requested if DailyManager exists.
		if (m_battleData.dungeonRef == "TUTORIAL_3")
		{
			Dbg.Log ("It's the last tutorial dungeon, then we should show the daily bonus popup", Dbg.NBLogType.COMMON_LOG);
			if (SingletonComponent<DailyManager>.Instance != null)
			{
				SingletonComponent<DailyManager>.Instance.NeedToShowDialyBonusAfterTutorial = true;
				SingletonComponent<DailyManager>.Instance.DailyBonus ();
			}
		}
	}

	// ------------------------------------
	// Initialization
	// ------------------------------------
	public void StartBattle()
	{	
		// Creates the monster, prepares the camera and battle logic for it, puts both characters
		// at their reset positions and enters Init. InitMonster must come first, because every
		// later step reads m_enemy.
		InitMonster();
		
		m_cameraController.InitForCurrentBattle();
		InitBattleLogic();
		
		ResetPlayerAndMonsterTransform();
		ChangeState(State.Init);
	}

	private void InitBattleLogic()
	{
		UnityEngine.Object prefab = null;
		// The order of these checks decides the prefab. Monster classes listed before the tutorial
		// checks get their own logic even in a tutorial, EpicDragon only when no tutorial combat
		// state matches, and everything else gets the generic prefab.
		if(m_enemy is Bull || m_enemy is BullBoss)
		{
			prefab = Resources.Load("Prefabs/BattleView/BullBattleLogic_Prefab");
		}
		else if(m_enemy is SharkBoss)
		{
			prefab = Resources.Load("Prefabs/BattleView/SharkBattleLogic_Prefab");
		}
		else if(m_enemy is Wolf)
		{
			prefab = Resources.Load("Prefabs/BattleView/WolfBattleLogic_Prefab");
		}
		else if(m_enemy is LandDragon)
		{
			prefab = Resources.Load("Prefabs/BattleView/LandDragonBattleLogic_Prefab");
		}
		else if(m_enemy is StoneDragon)
		{
			prefab = Resources.Load("Prefabs/BattleView/StoneDragonBattleLogic_Prefab");
		}
		else if(m_enemy is Hydra)
		{
			prefab = Resources.Load("Prefabs/BattleView/HydraBattleLogic_Prefab");
		}
		else if(m_enemy is WingDragon)
		{
			prefab = Resources.Load("Prefabs/BattleView/WingDragonBattleLogic_Prefab");
		}
		else if(SingletonComponent<TutorialManager>.Instance.enabled && SingletonComponent<TutorialManager>.Instance.currentState == Tutorial.State.Combat1)
		{
			prefab = Resources.Load("Tutorial/Prefabs/FirstCombatTutorialLogic_Prefab");
		}
		else if(SingletonComponent<TutorialManager>.Instance.enabled && SingletonComponent<TutorialManager>.Instance.currentState == Tutorial.State.Combat2)
		{
			prefab = Resources.Load("Tutorial/Prefabs/SecondCombatTutorialLogic_Prefab");
		}
		else if (m_enemy is EpicDragon)
		{
			prefab = Resources.Load("Prefabs/BattleView/EpicDragonBattleLogic_Prefab");
		}
		else
		{
			prefab = Resources.Load("Prefabs/BattleView/BattleLogic_Prefab");
		}

		// Resources.Load returns null for a missing resource, and then no battle-logic object is
		// created.
		if(null != prefab)
		{
			m_battleLogic = Instantiate(prefab) as GameObject;
			m_battleLogic.name = "BattleLogic";
		}
	}

	/// <summary>
	/// Waits for the player's revive coroutine, then moves the existing player toward the start
	/// position through StartNextBattle.
	/// </summary>
	private IEnumerator PlayReviveAnim()
	{
		yield return StartCoroutine(m_player.Revive());
		
		ChangeState(State.StartNextBattle);
	}
	
	private IEnumerator PlayMonsterIntroCutscene()
	{
		Dbg.Log( "PlayMonsterIntroCutscene", Dbg.NBLogType.COMMON_LOG );
		CutsceneController cutsceneController = SingletonComponent<CutsceneController>.Instance;
		// Without a CutsceneController the coroutine ends before ShowEnemyEnterUi, so the monster
		// stays hidden.
		if( null == cutsceneController )
		{
			yield break;
		}

		CutsceneController.CutsceneType cutsceneType = CutsceneController.CutsceneType.NONE;
		
		MonsterSpecies species = m_enemy.Data.m_monsterData.species;
		// Species that share a cutscene fall through to one case. A species not listed keeps NONE,
		// which is passed to PlayCutscene unchanged.
		switch (species)
		{
		case MonsterSpecies.Dodobo:
		case MonsterSpecies.Bobodo:
			cutsceneType = CutsceneController.CutsceneType.INTRO_DODOBO;
			break;
		case MonsterSpecies.LandDragon:
			cutsceneType = CutsceneController.CutsceneType.INTRO_LANDDRAGON;
			break;
		case MonsterSpecies.StoneDragon:
			cutsceneType = CutsceneController.CutsceneType.INTRO_STONEDRAGON;
			break;
		case MonsterSpecies.WingChicken:
			cutsceneType = CutsceneController.CutsceneType.INTRO_WINGCHICKEN;
			break;
		case MonsterSpecies.Hydra:
			cutsceneType = CutsceneController.CutsceneType.INTRO_HYDRA;
			break;
		case MonsterSpecies.Wolf:
			cutsceneType = CutsceneController.CutsceneType.INTRO_WOLF;
			break;
		case MonsterSpecies.Bull:
		case MonsterSpecies.Rhino:
			cutsceneType = CutsceneController.CutsceneType.INTRO_CUTSCENE_BEGIN;
			break;
		case MonsterSpecies.WingSerpent:
		case MonsterSpecies.MantaRay:
			cutsceneType = CutsceneController.CutsceneType.INTRO_WINGSERPENT;
			break;
		case MonsterSpecies.Raptor:
			cutsceneType = CutsceneController.CutsceneType.INTRO_RAPTOR;
			break;
		case MonsterSpecies.Tricep:
			cutsceneType = CutsceneController.CutsceneType.INTRO_TRICEP;
			break;
		case MonsterSpecies.Shark:
			cutsceneType = CutsceneController.CutsceneType.INTRO_SHARK;
			break;
		case MonsterSpecies.Lizard:
			cutsceneType = CutsceneController.CutsceneType.INTRO_LIZARD;
			break;
		case MonsterSpecies.EpicDragon:
			cutsceneType = CutsceneController.CutsceneType.INTRO_EPICDRAGON;
			break;
		}
		
		m_player.Idle();
		
		
		yield return StartCoroutine(SingletonComponent<CutsceneController>.Instance.PlayCutscene(cutsceneType));
		
		// Time scale is put back to normal and the monster is put into Wait with no delay, which
		// together with an idle player lets UpdateIntro accept the tap.
		Time.timeScale = 1.0f;
		m_enemy.Wait(0.0f);
		m_cameraController.ChangeCamera(BattleCamera.s_battleCameraName);
		
		ShowEnemyEnterUi();
	}
	
	private IEnumerator PlayMonsterDeadCutscene()
	{
		Dbg.Log ("PlayMonsterDeadCutscene", Dbg.NBLogType.COMMON_LOG);
		Waiter waiter = new Waiter();
		float waitTime = 0.8f;
		// Slows time for 0.8 s before the death cutscene. The Waiter is called with false as its
		// second argument.
		SingletonComponent<SlowMotionSystem>.Instance.SlowTheTime(0.4f, waitTime);
		
		yield return StartCoroutine(waiter.WaitUntil(waitTime, false));
		
		CutsceneController.CutsceneType cutsceneType = CutsceneController.CutsceneType.NONE;

		MonsterSpecies species = m_enemy.Data.m_monsterData.species;
		switch (species)
		{
		case MonsterSpecies.Bull:
			cutsceneType = CutsceneController.CutsceneType.DEATH_CUTSCENE_BEGIN;
			break;
		case MonsterSpecies.Tricep:
			cutsceneType = CutsceneController.CutsceneType.DEATH_TRICEP;
			break;
		case MonsterSpecies.Wolf:
			cutsceneType = CutsceneController.CutsceneType.DEATH_WOLF;
			break;
		case MonsterSpecies.Hydra:
			cutsceneType = CutsceneController.CutsceneType.DEATH_HYDRA;
			break;
		case MonsterSpecies.LandDragon:
			cutsceneType = CutsceneController.CutsceneType.DEATH_LANDDRAGON;
			break;
		case MonsterSpecies.WingChicken:
			cutsceneType = CutsceneController.CutsceneType.DEATH_WINGCHICKEN;
			break;
		case MonsterSpecies.Raptor:
			cutsceneType = CutsceneController.CutsceneType.DEATH_RAPTOR;
			break;
		case MonsterSpecies.WingSerpent:
			cutsceneType = CutsceneController.CutsceneType.DEATH_WINGSERPENT;
			break;
		case MonsterSpecies.StoneDragon:
			cutsceneType = CutsceneController.CutsceneType.DEATH_STONEDRAGON;
			break;
		case MonsterSpecies.Shark:
			cutsceneType = CutsceneController.CutsceneType.DEATH_SHARK;
			break;
		case MonsterSpecies.Rhino:
			cutsceneType = CutsceneController.CutsceneType.DEATH_RHINO;
			break;
		case MonsterSpecies.Lizard:
			cutsceneType = CutsceneController.CutsceneType.DEATH_LIZARD;
			break;
		case MonsterSpecies.MantaRay:
			cutsceneType = CutsceneController.CutsceneType.DEATH_MANTA_RAY;
			break;
		case MonsterSpecies.EpicDragon:
			cutsceneType = CutsceneController.CutsceneType.DEATH_EPICDRAGON;
			break;
		}
		
		// Only species with a listed death cutscene play one. The others go straight on to the
		// reset.
		if (cutsceneType != CutsceneController.CutsceneType.NONE)
		{
			yield return StartCoroutine(SingletonComponent<CutsceneController>.Instance.PlayCutscene(cutsceneType));
		}
		Time.timeScale = 1.0f;
		
		// Reset player and monster position for next battle
		m_player.transform.position = Vector3.zero;
		m_player.transform.rotation = Quaternion.identity;

		m_enemy.transform.position.Set(0.0f, 0.0f, BattleReferenceDistance);
		m_enemy.transform.rotation.SetLookRotation(-Vector3.forward);

		// After the positions are reset, the monster enters Death, which UpdateBattleEnd waits on
		// until it reaches NoMore.
		ResetPlayerAndMonsterTransform();
		m_enemy.ChangeState(Monster.State.Death);
	}
	
	private IEnumerator PlayPlayerDeadCutscene()
	{
		Dbg.Log ("PlayPlayerDeadCutscene", Dbg.NBLogType.COMMON_LOG);
		
		Waiter waiter = new Waiter();
		
		// Uses a shorter 0.4 s slow-down than the monster death.
		float waitTime = 0.4f;
		SingletonComponent<SlowMotionSystem>.Instance.SlowTheTime(0.4f, waitTime);
		
		yield return StartCoroutine(waiter.WaitUntil(waitTime, false));

		yield return StartCoroutine(SingletonComponent<CutsceneController>.Instance.PlayCutscene(m_player.DeadCutscene));
		
		Time.timeScale = 1.0f;

		// Reset player and monster position for next battle
		m_player.transform.position = Vector3.zero;
		m_player.transform.rotation = Quaternion.identity;

		m_enemy.transform.position.Set(0.0f, 0.0f, BattleReferenceDistance);
		m_enemy.transform.rotation.SetLookRotation(-Vector3.forward);

		ResetPlayerAndMonsterTransform();
		m_player.ChangeState(Player.State.Death);
		// Jumps the current animation to its end, so the death pose holds when the cutscene ends.
		m_player.AnimPlayer.CurrentAnim.time = m_player.AnimPlayer.CurrentAnim.length;
	}

	/*
	 * Get notification when the monster take damage
	 * */
	private void OnMonsterReceivedDamage(DamageData p_damage)
	{
		// Stores only the final damage of the latest hit, not a sum. A value approximately equal
		// to 999999 is stored as 0.
		if (Mathf.Approximately(p_damage.finalDamage, 999999f))
			m_DamageToMonster = 0;
		else
			m_DamageToMonster = p_damage.finalDamage;
	}
	
	/*
	 * Called when a powermove is succeeded
	 * */
	private void OnPowerMoveSuccess()
	{
		// Adds the configured multiplier once per successful power move.
		m_PowerMoveScore += GLOBAL.GAME_SETTINGS.power_move_score_multiplier;
	}
	
	
	/// <summary>
	/// Callback used by SlowMotionSystem to end sloe-mo time effects.
	/// </summary>
	public void OnSlomoEnded()
	{
		Time.timeScale = 1.0f;
	}

	public void OnVulnerableTimeEnded()
	{
	}
	
	private void OnPause(bool p_flag)
	{
	}
	
	private void OnCutsceneStart(CutsceneController.CutsceneType p_type)
	{
		// Both ends of every cutscene put player and monster back on their fixed start points, so
		// cutscene movement does not carry into play.
		ResetPlayerAndMonsterTransform();
	}
	
	private void OnCutsceneEnd(CutsceneController.CutsceneType p_type)
	{
		ResetPlayerAndMonsterTransform();
		if(p_type == CutsceneController.CutsceneType.TUTORIAL1)
		{
			// Turns back on the main camera that Start turned off for the first combat tutorial.
			m_cameraController.MainCameraNode.camera.enabled = true;
		}
	}
	
	/// <summary>
	/// This will be called for last battle when player win the battle. Warning: The endDungeon
	/// may not actually end the dungeon.
	/// </summary>
	private void OnEndDungeonSuccess(Services.ServiceHandle p_handle = null)
	{		
		// Only Dungeon battles update saved progress. LastAct is raised to the parsed act index if
		// that is higher; for DUNGEON_171 it is set one past the act. An unparsable act skips both
		// updates.
		UIPopupController.Instance.HideLoadingPopup (true);

		bool needSaveGameData = false;
		SaveData.MsData gameData = SingletonComponent<SaveData>.Instance.GameData;
		DungeonManager dungeonManager = SingletonComponent<DungeonManager>.Instance;
		if (dungeonManager.BattleType == Battle.Type.Dungeon)
		{
			int actIndex = 0;
			bool parseSuccess = int.TryParse(dungeonManager.CurrentDungeon.act, out actIndex);
			if (parseSuccess)
			{
				if (gameData.LastAct < actIndex)
				{
					gameData.LastAct = actIndex;
					needSaveGameData = true;
				}
				
				if (dungeonManager.CurrentDungeon.id == "DUNGEON_171")
				{
					gameData.LastAct = (actIndex + 1);
					needSaveGameData = true;
				}
			}
			// check if the city is newly finished
			if (dungeonManager.HasDungeonComplete ())	// only if the user won the battle
			{
				int temp = 0;
				string numText = dungeonManager.CurrentDungeon.id.Replace ("DUNGEON_", string.Empty);
				if (NBGeneric.TryParse<int> (numText, out temp))
				{
					if (temp > 0 && ((temp % 3) == 0))
					{
						Dbg.Log ("[Info] The dungeon index is power of 3, it's the last dungeon of a City", Dbg.NBLogType.COMMON_LOG);
						int cityIndex = temp / 3;
						if (!gameData.IsCityDone (cityIndex - 1))
						{
							gameData.SetIsCityDone (cityIndex - 1, true);
							needSaveGameData = true;
						}
					}
				}
				
			} else {
				Dbg.Log("Player lose or exit the dungeon, no need to update the achievement progress", Dbg.NBLogType.COMMON_LOG);
			}

		}
		else if (dungeonManager.BattleType == Battle.Type.DungeonEvent)
		{
			// event dungeon id is different with normal one, so no need to update
		}

		if (needSaveGameData)
		{
			gameData.SaveAchievementData ();
		}

		GameManager g = SingletonComponent<GameManager>.Instance;
		TutorialManager temp_tutorial_manager = SingletonComponent<TutorialManager>.Instance;
		
		// An active tutorial is left to listeners of tutorial_dungeon_end; otherwise the main menu
		// is loaded.
		if(temp_tutorial_manager && temp_tutorial_manager.enabled)
		{
			Messenger.Invoke("tutorial_dungeon_end");
		}
		else if (g != null)
		{
			g.LoadScene("MainMenuInit", true, false);
		}
	}

	private void OnEndDungeonFail(Services.ServiceHandle p_handle, string p_error)
	{
		Dbg.LogWarn ("Failed to end dungeon: " + ServiceCallUtils.GetErrorMessage (p_handle), Dbg.NBLogType.COMMON_WARNING);
		UIPopupController.Instance.HideLoadingPopup (true);

		// Timeout and no-internet failures force a retry through EndLastBattle. Other failures
		// also offer OnIgnoreEndDungeon, which loads the main menu.
		if (p_handle == null)
		{
			UIPopupController.Instance.ShowMediumPopupMSG ("common_error", "server_generic_error", EndLastBattle, OnIgnoreEndDungeon);
		}
		else if (p_handle.result == Services.ConnectionResults.Timeout)
		{
			UIPopupController.Instance.ShowTimeoutForceRetry(EndLastBattle);
		}
		else if (p_handle.IsNoInternet())
		{
			UIPopupController.Instance.ShowNoNetForceRetry(EndLastBattle);
		}
		else
		{
			UIPopupController.Instance.ShowMediumPopupMSG ("common_error", "common_prompt_unableprogress", EndLastBattle, OnIgnoreEndDungeon);
		}
	}

	private void OnRetryBattle()
	{
		// Revival ends in StartNextBattle. The monster music is restarted only if another track is
		// now the last one started.
		StartCoroutine( PlayReviveAnim() );
		PlayMusicByMonster();
	}

	private void OnIgnoreEndDungeon()
	{
		SingletonComponent<GameManager>.Instance.LoadScene("MainMenuInit", true, false);
	}
	
	/// <summary>
	/// Callback used by BattleTextDisplay finish displaying the battle-start text.
	/// </summary>
	private void OnFinishAnnounce()
	{
		ChangeState(State.Battle);
	}
	
	private void OnPlayerReachMonster()
	{
		ChangeState(State.BattleAnouncement);
	}
	
	private void OnCameraFinishedInterpolate()
	{
		// Acts only while the state is still Intro, replaying PlayIntro.
		switch(m_state)
		{
		case State.Intro:
			PlayIntro();

			break;
		}
	}
	
	/// <summary>
	/// Score is damage dealt minus damage taken plus time score, with damage taken floored at 0,
	/// plus the specials score. Example: 500 - 120 + 80 = 460 before specials. A player more than 5
	/// levels above the monster scores 0 (16 against 10), and a negative base returns 0 without the
	/// specials.
	/// </summary>
	public float CalculateBattleScore(int p_playerLevel, int p_monsterLevel)
	{
		Dbg.Log( string.Format( "[Info] Player level: {0}, monster level: {1}, player max hp: {2}, player hp: {3}",
		                        p_playerLevel, p_monsterLevel, m_player.Data.MaxHp, m_player.Data.Hp ),
		        Dbg.NBLogType.COMMON_LOG);
		
		float defence = SingletonComponent<LeaderboardManager>.Instance.m_CurrentBattleTakenDamage;
		if (defence < 0)
			defence = 0;
		Dbg.Log ("[Info] ATK : " + m_DamageToMonster + ", DEF: " + defence + ", TIME score: " + m_TimeScore,
		         Dbg.NBLogType.COMMON_LOG);
		
		if (p_playerLevel - p_monsterLevel > 5)
		{
			Dbg.Log("[Info] The player level is too high, socre 0", Dbg.NBLogType.COMMON_LOG);
			return 0f;
		}
		
		float score = m_DamageToMonster
			- defence
				+ m_TimeScore;
		if (score < 0)
		{
			return 0f;
		}
		
		//Points for special moves!
		score += SingletonComponent<LeaderboardManager>.Instance.CalculateSpecialsScore(p_monsterLevel);
		
		return score;
	}
	
	/// <summary>
	/// Calculate the highest possible score of a monster while considering the monster level
	/// and the amount of special moves.
	/// </summary>
	/// <param name='monsterLevel'>
	/// Monster level.
	/// </param>
	/// <returns>The highest possible score</returns>
	public float GetBattleMaxScore(int monsterLevel = 1)
	{
		// Maximum is the HP cached at announcement plus the monster's maximum time score plus
		// expected specials times the multiplier times the level. Example: with a ratio of 0.25,
		// level 10 expects ceil(2.5) = 3 specials, so 3 × multiplier × 10 is added. If
		// BattleAnouncement has not run, m_monsterHp is 0.
		float maxScore = m_monsterHp
			+ SingletonComponent<LeaderboardManager>.Instance.MaxTimeScore(m_enemy.Data.m_monsterData.monsterId);

		int expectedSpecials = Mathf.CeilToInt (monsterLevel * GLOBAL.GAME_SETTINGS.expected_specials_ratio);
		maxScore += expectedSpecials * GLOBAL.GAME_SETTINGS.multiplier_specials * monsterLevel;
		
		Dbg.Log (string.Format("[Info] Max score of monster {0} is : {1}",
		          m_enemy.Data.m_monsterData.monsterId, maxScore),
		          Dbg.NBLogType.COMMON_LOG);
		return maxScore;
	}
	
	private void PlayMusicByMonster()
	{
		DbPlayerDataStruct data = SingletonComponent<PlayerDataManager>.Instance.GetMonsterDbData(m_battleData.monsterId);
		string musicFileName = Singleton<MonsterFactory>.Instance.GetBgm(data.name);
		// The same playlist is not restarted when consecutive battles use the same music.
		if(musicFileName == m_lastMusicName)
		{
			return;
		}
		else
		{
			SoundManager.Instance.PlayPlaylist(musicFileName, 0.5f);
			m_lastMusicName = musicFileName;
		}
	}

}
