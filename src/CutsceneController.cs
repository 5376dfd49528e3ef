/*
 * Plays one battle cutscene at a time through the PlayCutscene coroutine. Each CutsceneType value
 * is an index into m_cutscenePrefabs, and LoadCutscenePrefab adds the Cutscenes/ root to that path
 * and loads it from Resources. PlayCutscene first waits for the player and the monster to be ready
 * and fades to black. It then freezes battle systems (waiters, main camera, slow motion, skills)
 * and builds the prefab through InstantiateCutsceneObject with the cached player, monster and
 * friend wired in. When the CutscenePlayer disables itself, it restores everything. The monster is
 * only known after the battle_ready message, so that must fire before any cutscene is played.
 */
using UnityEngine;
using System.Collections;

public class CutsceneController : SingletonComponent<CutsceneController>
{
	#region Enums

	/// <summary>
	/// Values are used as array indexes into m_cutscenePrefabs, so both must keep the same order.
	/// The *_BEGIN, *_MAX and *_END members alias real entries to mark ranges. For example,
	/// DEATH_BULL is 5 + 1 = 6 because FRIEND_ASSIST_STUN is 5.
	/// </summary>
	public enum CutsceneType
	{
		NONE = -1,
		/// <summary>
		/// BEGIN and ATTACK share value 0, so the first prefab entry belongs to both names.
		/// </summary>
		FRIEND_ASSIST_CUTSCENE_BEGIN = 0,
		FRIEND_ASSIST_ATTACK = 0,
		FRIEND_ASSIST_MASSIVE_DAMAGE,
		FRIEND_ASSIST_CRITICAL_BUFF,
		FRIEND_ASSIST_DAMAGE_BUFF,
		FRIEND_ASSIST_HEAL,
		FRIEND_ASSIST_STUN,
		FRIEND_ASSIST_CUTSCENE_MAX = FRIEND_ASSIST_STUN,
		DEATH_CUTSCENE_BEGIN = FRIEND_ASSIST_CUTSCENE_MAX + 1,
		DEATH_BULL = DEATH_CUTSCENE_BEGIN,
		DEATH_TRICEP,
		DEATH_WOLF,
		DEATH_HYDRA,
		DEATH_LANDDRAGON,
		DEATH_WINGCHICKEN,
		DEATH_RAPTOR,
		DEATH_WINGSERPENT,
		DEATH_STONEDRAGON,
		DEATH_SHARK,
		DEATH_RHINO,
		DEATH_LIZARD,
		DEATH_MANTA_RAY,
		DEATH_EPICDRAGON,
		DEATH_CUTSCENE_MAX = DEATH_EPICDRAGON,
		INTRO_CUTSCENE_BEGIN = DEATH_CUTSCENE_MAX + 1,
		INTRO_BULL = INTRO_CUTSCENE_BEGIN,
		INTRO_TRICEP,
		INTRO_WOLF,
		INTRO_HYDRA,
		INTRO_LANDDRAGON,
		INTRO_WINGCHICKEN,
		INTRO_RAPTOR,
		INTRO_WINGSERPENT,
		INTRO_DODOBO,
		INTRO_STONEDRAGON,
		INTRO_SHARK,
		INTRO_LIZARD,
		INTRO_EPICDRAGON,
		INTRO_CUTSCENE_MAX = INTRO_EPICDRAGON,
		SKILL_WOLF_ARMOR_SELF = INTRO_CUTSCENE_MAX + 1,
		SKILL_WINGCHICKEN_ARMOR_SELF,
		SKILL_STONEDRAGON_ARMOR_SELF,
		SKILL_HYDRA_ARMOR_SELF,
		SKILL_DARKWOLF_ARMOR_SELF,
		SKILL_LANDDRAGON_ARMOR_SELF,
		SKILL_EPICDRAGON_ARMOR_SELF,

		/// <summary>
		/// SKILL_ARMOR_ASSIST_BEGIN gets its own value, 40, just after the seven self-armor entries
		/// (33 to 39), and SKILL_WOLF_ARMOR_FRIEND aliases it.
		/// </summary>
		SKILL_ARMOR_ASSIST_BEGIN,
		SKILL_WOLF_ARMOR_FRIEND = SKILL_ARMOR_ASSIST_BEGIN,
		SKILL_WINGCHICK_ARMOR_FRIEND,
		SKILL_STONEDRAGON_ARMOR_FRIEND,
		SKILL_HYDRA_ARMOR_FRIEND,
		SKILL_DARKWOLF_ARMOR_FRIEND,
		SKILL_LANDDRAGON_ARMOR_FRIEND,
		SKILL_EPICDRAGON_ARMOR_FRIEND,
		SKILL_ARMOR_ASSIST_END = SKILL_EPICDRAGON_ARMOR_FRIEND,

		EPICDRAGON_FINAL_PHASE = SKILL_ARMOR_ASSIST_END + 1,
		PLAYER_DEAD_EPICDRAGON,
		TUTORIAL1,

		/// <summary>
		/// MAX is 50, which is the number of real entries and the length m_cutscenePrefabs must
		/// have.
		/// </summary>
		MAX
	}

	#endregion

	#region Static Variables

	/// <summary>
	/// Holds one Resources path per CutsceneType value from 0 to MAX - 1, in enum order: friend
	/// assist, death, intro, self armor, friend armor, then the three single cutscenes.
	/// </summary>
	private static readonly string[] m_cutscenePrefabs = new string[]
	{
		"FriendAssists/Cutscene_Attack_Damage",
		"FriendAssists/Cutscene_Attack_Damage",
		"FriendAssists/Cutscene_Buff_Critical",
		"FriendAssists/Cutscene_Buff_Damage",
		"FriendAssists/Cutscene_Heal",
		"FriendAssists/Cutscene_Buff_Stun",
		
		"Monsters/Prefabs/Cutscene_MobDeath_S_Bull",
		"Monsters/Prefabs/Cutscene_MobDeath_S_Triceratops",
		"Monsters/Prefabs/Cutscene_MobDeath_M_Wolf",
		"Monsters/Prefabs/Cutscene_MobDeath_M_Hydra",
		"Monsters/Prefabs/Cutscene_MobDeath_L_LandDragon",
		"Monsters/Prefabs/Cutscene_MobDeath_M_ChickWing",
		"Monsters/Prefabs/Cutscene_MobDeath_S_Reptar",
		"Monsters/Prefabs/Cutscene_MobDeath_S_Mosquito",
		"Monsters/Prefabs/Cutscene_MobDeath_L_StoneDragon",
		"Monsters/Prefabs/Cutscene_MobDeath_M_Shark",
		"Monsters/Prefabs/Cutscene_MobDeath_S_Rhino",
		"Monsters/Prefabs/Cutscene_MobDeath_M_Lizard",
		"Monsters/Prefabs/Cutscene_MobDeath_S_MantaRay",
		"Monsters/Prefabs/Cutscene_BossDeath_Mob07_EpicDragon",
		
		"Monsters/Prefabs/Cutscene_BossIntro_Mob01_Bull",
		"Monsters/Prefabs/Cutscene_BossIntro_Mob02_Tricep",
		"Monsters/Prefabs/Cutscene_BossIntro_Mob03_Wolf",
		"Monsters/Prefabs/Cutscene_BossIntro_Mob05_Hydra",
		"Monsters/Prefabs/Cutscene_BossIntro_Mob06",
		"Monsters/Prefabs/Cutscene_BossIntro_Mob08_ChickWing",
		"Monsters/Prefabs/Cutscene_BossIntro_Mob09_Reptar",
		"Monsters/Prefabs/Cutscene_BossIntro_Mob10_Mosquito",
		"Monsters/Prefabs/Cutscene_BossIntro_Mob11_Dodobo",
		"Monsters/Prefabs/Cutscene_BossIntro_Mob12",
		"Monsters/Prefabs/Cutscene_BossIntro_Mob13_Shark",
		"Monsters/Prefabs/Cutscene_BossIntro_Mob15_Lizard",
		"Monsters/Prefabs/Cutscene_BossIntro_Mob07_EpicDragon",

		"Players/Cutscene_ ArmorAssit_Player (Wolf)",
		"Players/Cutscene_ ArmorAssit_Player (Wing_Chick)",
		"Players/Cutscene_ ArmorAssit_Player (StoneDrag)",
		"Players/Cutscene_ ArmorAssit_Player (Hydra)",
		"Players/Cutscene_ ArmorAssit_Player (DarkWolf)",
		"Players/Cutscene_ ArmorAssit_Player (LandDragon)",
		"Players/Cutscene_ ArmorAssit_Player (EpicDrag)",

		"FriendAssists/Cutscene_ ArmorAssit_Friend (Wolf)",
		"FriendAssists/Cutscene_ ArmorAssit_Friend (WingChick)",
		"FriendAssists/Cutscene_ ArmorAssit_Friend (StoneDragon)",
		"FriendAssists/Cutscene_ ArmorAssit_Friend (Hydra)",
		"FriendAssists/Cutscene_ ArmorAssit_Friend (DarkWolf)",
		"FriendAssists/Cutscene_ ArmorAssit_Friend (LandDrag)",
		"FriendAssists/Cutscene_ ArmorAssit_Friend (EpicDrag)",

		"Monsters/Prefabs/Cutscene_HillSplit_Mob07_EpicDragon",
		"Players/Cutscene_PlayerDead_Mob07_Epic",
		"Tutorial/Cutscene_Tutorial01"
	};

	private static readonly string m_cutscenePrefabRoot = "Cutscenes/";

	#endregion


	#region Variables

	private Player m_player;
	private Monster m_monster;
	private GameObject m_friend;

	private bool m_playing;

	public bool Playing { get { return m_playing; } }

	public  bool Pause { get; set; }

	/// <summary>
	/// Set just before instantiation, even if that fails, and left at that type after the cutscene
	/// ends.
	/// </summary>
	public CutsceneType CurrentPlayingType = CutsceneType.NONE;

	/// <summary>
	/// Multiplier on Time.timeScale while a cutscene plays. PlayCutscene resets it to 1 at the end,
	/// so a value set beforehand lasts for one cutscene only.
	/// </summary>
	public float globalTimeScale = 1f;

	/// <summary>
	/// Held state of the speed-up button, written by OnSpeedUpPressed and OnSpeedUpReleased and
	/// read every frame by PlayCutscene.
	/// </summary>
	private bool m_isSpeedUp = false;

	public GameObject m_speedUpBtn;
	#endregion

	#region Static Methods

	/// <summary>
	/// Inclusive range 20 to 32; enum CompareTo compares the underlying values.
	/// </summary>
	public static bool IsMobIntroCutscene(CutsceneType p_cutsceneType)
	{
		return p_cutsceneType.CompareTo(CutsceneType.INTRO_CUTSCENE_BEGIN) >= 0 && p_cutsceneType.CompareTo(CutsceneType.INTRO_EPICDRAGON) <= 0;
	}

	public static bool IsMobDeathCutscene(CutsceneType p_cutsceneType)
	{
		return p_cutsceneType.CompareTo(CutsceneType.DEATH_CUTSCENE_BEGIN) >= 0 && p_cutsceneType.CompareTo(CutsceneType.DEATH_EPICDRAGON) <= 0;
	}

	public static bool IsFriendAssistCutscene(CutsceneType p_cutsceneType)
	{
		// Covers 0 to 5 plus the friend-armor range 40 to 46. The self-armor skills 33 to 39 are
		// excluded, so InstantiateCutsceneObject leaves the friend's transform alone for them.
		return 
            (p_cutsceneType.CompareTo(CutsceneType.FRIEND_ASSIST_CUTSCENE_BEGIN) >= 0 
             && p_cutsceneType.CompareTo(CutsceneType.FRIEND_ASSIST_STUN) <= 0)
            || (p_cutsceneType.CompareTo(CutsceneType.SKILL_ARMOR_ASSIST_BEGIN) >= 0 
                && p_cutsceneType.CompareTo(CutsceneType.SKILL_EPICDRAGON_ARMOR_FRIEND) <= 0);
	}

	public static GameObject LoadCutscenePrefab(CutsceneType p_cutsceneType)
	{
		// Indexes the array directly, so the type must be in 0 to MAX - 1, and NONE (-1) would
		// throw. For example, DEATH_BULL (6) gives
		// Cutscenes/Monsters/Prefabs/Cutscene_MobDeath_S_Bull.
		string path = m_cutscenePrefabRoot + m_cutscenePrefabs[(int)p_cutsceneType];
		Dbg.Log("[CutsceneController] Instantiating: " + path, Dbg.NBLogType.COMMON_LOG);
		// Returns null if nothing is found at the path or the asset is not a GameObject; it only
		// loads, and the caller instantiates.
		return Resources.Load(path) as GameObject;
	}

	#endregion

	#region Monobehavior Methods

	private void Awake()
	{
		// Deactivates this object and all its children, then reactivates only this object, so the
		// children start inactive while the controller runs.
		gameObject.SetActiveRecursively(false);
		gameObject.active = true;
		Pause = false;
		// m_monster is filled only by this message; the listener is removed again in OnDestroy.
		Messenger.AddListener("battle_ready", OnBattleReady);
	}

	private void Start()
	{
		StageManager stageMgr = SingletonComponent<StageManager>.Instance;
		
		if(stageMgr != null)
		{
			m_player = stageMgr.PlayerObject.GetComponent<Player>();
			// Only the first friend object takes part in friend-assist cutscenes.
			m_friend = stageMgr.FriendObjects[0];
		}
	}

	private void OnDestroy()
	{
		Messenger.RemoveListener("battle_ready", OnBattleReady);
	}

	private void OnBattleReady()
	{
		m_monster = SingletonComponent<StageManager>.Instance.EnemyObject.GetComponent<Monster>();
	}

	#endregion

	private CutscenePlayer InstantiateCutsceneObject(CutsceneType p_cutsceneType)
	{
		// Rejects NONE and any value at or past MAX before indexing the prefab table. Every
		// failure below falls through to the warning and a null result.
		if (p_cutsceneType != CutsceneType.NONE && p_cutsceneType < CutsceneType.MAX)
		{
			GameObject cutsceneGo = LoadCutscenePrefab(p_cutsceneType);

			if (cutsceneGo != null)
			{
				GameObject instantiatedObject = (GameObject)Instantiate(cutsceneGo);
				if (instantiatedObject != null)
				{
					CutsceneSetup setup = instantiatedObject.AddComponent<CutsceneSetup>();
					if (setup != null)
					{
						if (IsFriendAssistCutscene(p_cutsceneType))
						{
							if (null != m_friend)
							{
								// For friend-assist prefabs, the friend is reset to the origin
								// with no rotation and unit scale before setup.
								m_friend.transform.position = Vector3.zero;
								m_friend.transform.rotation = Quaternion.identity;
								m_friend.transform.localScale = Vector3.one;
							}
						}
						// m_player and m_monster are dereferenced here, so Start and battle_ready
						// must already have run.
						setup.m_playerObject = m_player.gameObject;
						setup.m_enemyObject = m_monster.gameObject;
						setup.m_friendObject = m_friend;
						setup.PrepareCutsceneData();
					}
					// Parenting under the controller keeps the instance in its hierarchy until
					// PlayCutscene destroys it.
					instantiatedObject.transform.parent = transform;

					// Null if the prefab has no CutscenePlayer; PlayCutscene then skips playback
					// but still runs its restore steps.
					return instantiatedObject.GetComponent <CutscenePlayer>();
			}	}
		}

		Dbg.LogWarn("Unable to instantiate cutscene game-object of type: " + p_cutsceneType, Dbg.NBLogType.COMMON_WARNING);
		
		return null;
	}

	/// <summary>
	/// Must be run with StartCoroutine. p_onFailCallback is called only when the controller is
	/// disabled or the player reaches 0 HP before the cutscene starts. A call while another
	/// cutscene is playing, or with NONE, ends without calling it.
	/// </summary>
	public IEnumerator PlayCutscene(CutsceneType p_cutsceneType, System.Action <CutsceneType> p_onFailCallback = null)
	{
		if (false == enabled)
		{
			if (null != p_onFailCallback)
			{
				p_onFailCallback(p_cutsceneType);
			}

			yield break;
		}

		if (!m_playing && p_cutsceneType != CutsceneType.NONE)
		{
			Dbg.Log("Start yo play cutscene, time : " + System.DateTime.Now.ToString( "HH:mm:ss.ffffff"), Dbg.NBLogType.COMMON_LOG);

			m_playing = true;
			Dbg.Log("Cutscene Started: " + p_cutsceneType, Dbg.NBLogType.COMMON_LOG);


			// Skills stay off from here until the cutscene ends or the early-exit path on player
			// death turns them back on.
			BattleUtils.EnableSkills(false, this);

			// Wait until both player and monster are ready.
			bool playerReady = false;
			bool monsterReady = false;
			// Polls once per frame. Each side's controller is disabled as soon as that side
			// reports ready, so it stops acting while the other side is still awaited.
			while (!playerReady || !monsterReady)
			{
				if (!playerReady && m_player.CanPlayCutscene())
				{
					playerReady = true;
					PlayerController pc = m_player.GetComponent <PlayerController>();

					if (null != pc)
					{
						pc.enabled = false;
					}
				}

				if (!monsterReady && m_monster.CanPlayCutscene())
				{
					monsterReady = true;

					AIController ai = m_monster.GetComponent<AIController>();

					if (null != ai)
					{
						ai.enabled = false;
					}
				}
			
				yield return 0;

				// Checked after each frame of waiting, and PLAYER_DEAD_EPICDRAGON is exempt
				// because it is meant to play with the player at 0 HP. The abort turns skills back
				// on and re-enables only the controllers this loop disabled.
				if (m_player.Data.Hp == 0 && p_cutsceneType != CutsceneType.PLAYER_DEAD_EPICDRAGON)
				{
					Dbg.LogWarn("CutsceneController - Player was already dead!", Dbg.NBLogType.COMMON_WARNING);
					m_playing = false;

					BattleUtils.EnableSkills(true, this);

					if (playerReady)
					{
						PlayerController readyPc = m_player.GetComponent <PlayerController>();

						if (null != readyPc)
						{
							readyPc.enabled = true;
						}
					}

					if (monsterReady)
					{
						AIController readyAi = m_monster.GetComponent<AIController>();

						if (null != readyAi)
						{
							readyAi.enabled = true;
						}
					}

					if (null != p_onFailCallback)
					{
						p_onFailCallback(p_cutsceneType);
					}

					yield break;
				}
				else if (monsterReady && playerReady)
				{
					// Runs on the frame both sides are ready, after which the loop exits. Each
					// side is forced to Idle first and then into the Cutscene state.
					if (m_player.CurrentState != Player.State.Idle)
					{
						m_player.Idle();
					}
					m_player.ChangeState(Player.State.Cutscene);

					if (m_monster.CurrentState != Monster.State.Idle)
					{
						m_monster.Idle();
					}
					m_monster.ChangeState(Monster.State.Cutscene);
				}
			}

			// Fader out before cutscene
			FaderGui fader = SingletonComponent<FaderGui>.Instance;
			if(fader != null)
			{
				fader.FadeOut(Color.black, 0.5f);
				// Blocks until the screen is fully black before anything in the scene changes.
				while(fader.m_faderValue < 1.0f)
				{
					yield return 0;
				}
			}

			// Check monster cutscene, make sure the monster is visible
			if (IsMobIntroCutscene(p_cutsceneType) || IsMobDeathCutscene(p_cutsceneType))
			{
				// Intro and death cutscenes make the monster visible; death cutscenes also fade
				// each of its faders back to full alpha.
				m_monster.SetVisible(true);

				if (IsMobDeathCutscene(p_cutsceneType))
				{
					for (int i = 0; i < m_monster.Faders.Length; ++i)
					{
						if (null != m_monster.Faders[i])
						{
							m_monster.Faders[i].FadeFromCurrentAlpha(1.0f);
						}
					}
				}
			}

			// Boradcast message
			Messenger<CutsceneType>.Invoke(CutsceneMessage.CUTSCENE_START, p_cutsceneType);

			// Pause touch and pause all waiters
			Dbg.Log("CutsceneController.Waiter.PauseAll", Dbg.NBLogType.COMMON_LOG);
			Waiter.PauseAll(true);
			SlowMotionSystem slomo = SingletonComponent<SlowMotionSystem>.Instance;
			Camera mainCamera = Camera.mainCamera;
			if(mainCamera)
			{
				// The main camera stays off for the whole cutscene and is turned back on after it.
				mainCamera.enabled = false;
			}
			if (slomo != null)
			{
				slomo.Stop();
			}

			// Instantiate cutscene
			CutscenePlayer cutscene = InstantiateCutsceneObject(p_cutsceneType);
			
			CurrentPlayingType = p_cutsceneType;
			if (cutscene != null)
			{
				cutscene.Play();
				m_isSpeedUp = false;
				if (m_speedUpBtn != null && m_speedUpBtn.transform.parent) 
				{
					// Shows the whole parent subtree of the speed-up button, but only the button
					// itself is hidden after the loop.
					m_speedUpBtn.transform.parent.gameObject.SetActiveRecursively (true);
				}
				// Wait for cutscene to finish updating
				while(cutscene.enabled)
				{
					// While Pause is true the time scale is left as it is. Otherwise it is
					// recomputed every frame: globalTimeScale 1 with the button held gives 3, and
					// released gives 1.
					if (false == Pause)
					{
						float timeScale = 1.0f;

						if(m_isSpeedUp)
						{
							timeScale = 3.0f;
						}

						Time.timeScale = globalTimeScale * timeScale;
					}


					yield return 0;
				}
			}

			if (m_speedUpBtn != null)
			{
				m_speedUpBtn.SetActiveRecursively(false);
			}

			// Set monster to idle
			if (!IsMobDeathCutscene(p_cutsceneType))
			{
				// For death cutscenes, the monster is left in whatever state the cutscene ended in
				// instead of being set to Idle.
				m_monster.Idle();
			}

			m_player.Idle();

			// Destroy cutscene sequence
			CutsceneAnimSq playerCutscene = m_player.GetComponent<CutsceneAnimSq>();
			CutsceneAnimSq monsterCutscene = m_monster.GetComponent<CutsceneAnimSq>();
			if (playerCutscene != null)
			{
				// The CutsceneAnimSq components added to player and monster are removed so they do
				// not outlive the cutscene.
				Destroy(playerCutscene);
			}
			if (monsterCutscene != null)
			{
				Destroy(monsterCutscene);
			}

			// Resume all waiters and enable input again
			Waiter.PauseAll(false);
			if(mainCamera)
			{
				mainCamera.enabled = true;
			}
			BattleUtils.EnableSkills(true, this);

			// Resets both the live time scale and the multiplier to 1.
			Time.timeScale = globalTimeScale = 1;

			if (cutscene != null)
			{
				Destroy(cutscene.gameObject);
			}

			// Cleared before CUTSCENE_END is sent, so a listener that starts a new PlayCutscene is
			// not ignored.
			m_playing = false;
			
			// Clean up
			Messenger<CutsceneType>.Invoke(CutsceneMessage.CUTSCENE_END, p_cutsceneType);
			Dbg.Log("Cutscene Ended: " + p_cutsceneType +" time : " +  System.DateTime.Now.ToString( "HH:mm:ss.ffffff"), Dbg.NBLogType.COMMON_LOG);
		}
	}


	public void OnSpeedUpPressed()
	{
		m_isSpeedUp = true;
		// Shrinks the button to 80% as pressed feedback; m_speedUpBtn must be assigned before this
		// handler is called.
		m_speedUpBtn.transform.localScale = Vector3.one * 0.8f;
	}


	public void OnSpeedUpReleased()
	{
		m_isSpeedUp = false;
		m_speedUpBtn.transform.localScale = Vector3.one;
	}

	private void Update()
	{
	}
}
