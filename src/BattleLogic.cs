using UnityEngine;

/// <summary>
/// This base class starts disabled and is only enabled by Init, which OnBattleReady calls.
/// </summary>
public class BattleLogic : MonoBehaviour
{
	/* protected variables */

	// player
	protected Player				m_player;
	protected Monster				m_monster;
	protected PlayerController		m_playerController;
	protected AIController			m_monsterAI;
	
	/* virtual functions */
	protected virtual void Awake()
	{
		// Battle messages
		Messenger.AddListener("battle_ready", OnBattleReady);
		Messenger.AddListener("battle_start", OnBattleStart);
		Messenger.AddListener("battle_end", OnBattleEnd);
		Messenger<bool>.AddListener("battle_pause", OnPause);
		
		// Cut scene messages
		Messenger<CutsceneController.CutsceneType>.AddListener(CutsceneMessage.CUTSCENE_START, OnCutsceneStart);
		Messenger<CutsceneController.CutsceneType>.AddListener(CutsceneMessage.CUTSCENE_END, OnCutsceneFinish);
		
		enabled = false;
	}
	
	protected virtual void Start()
	{
	}
	
	public virtual void Init()
	{
		// If there is no StageManager, Init returns before enabling, so Update and LateUpdate
		// never run.
		StageManager stageManager = SingletonComponent<StageManager>.Instance;
		if(stageManager == null)
		{
			// Must be executed in test code.
			return;
		}
		
		GameObject playerObj = stageManager.PlayerObject;
		if(playerObj != null)
		{
			// The player references are cached after the first lookup, but the monster references
			// are looked up again on every Init.
			if(m_player == null)
			{
				m_player = playerObj.GetComponent<Player>();
			}
			if(m_playerController == null)
			{
				m_playerController = playerObj.GetComponent<PlayerController>();
			}
		}
		
		GameObject enemyObj = stageManager.EnemyObject;
		if(enemyObj != null)
		{
			m_monster = enemyObj.GetComponent<Monster>();
			m_monsterAI = enemyObj.GetComponent<AIController>();
		}
		
		enabled = true;
	}
	
	protected virtual void OnDestroy()
	{
		Messenger.RemoveListener("battle_ready", OnBattleReady);
		Messenger.RemoveListener("battle_start", OnBattleStart);
		Messenger.RemoveListener("battle_end", OnBattleEnd);
		Messenger<bool>.RemoveListener("battle_pause", OnPause);
		Messenger<CutsceneController.CutsceneType>.RemoveListener(CutsceneMessage.CUTSCENE_START, OnCutsceneStart);
		Messenger<CutsceneController.CutsceneType>.RemoveListener(CutsceneMessage.CUTSCENE_END, OnCutsceneFinish);
	}
	
	/// <summary>
	/// This event is fired when intro cutscene is about to be shown. This kind of event WOULD NOT be fired immediately at starting battle,
	/// but the timing could be different each cutscene or event.
	/// 
	/// This event fired BEFORE "CUTSCENE_START" event.
	/// 
	/// @see BattleScene
	/// </summary>
	protected virtual void OnBattleReady()
	{
        Init();
	}
	
	/// <summary>
	/// This event is fired at starting battle. This kind of event WOULD NOT be fired immediately at starting battle,
	/// but the timing could be different each cutscene or event.
	/// 
	/// @see BattleScene
	/// </summary>
	protected virtual void OnBattleStart()
	{
	}
	
	
	/// <summary>
	/// This event is fired at ending battle. This kind of event WOULD NOT be fired immediately at starting battle,
	/// but the timing could be different each cutscene or event.
	/// 
	/// @see BattleScene
	/// </summary>
	protected virtual void OnBattleEnd()
	{
	}
	
	protected virtual void OnCutsceneStart(CutsceneController.CutsceneType p_type)
	{
	}
	
	protected virtual void OnCutsceneFinish(CutsceneController.CutsceneType p_type)
	{
	}

	protected virtual void OnPause(bool p_flag)
	{
	}
	
	protected virtual void Update ()
	{
		
	}
	
	protected virtual void LateUpdate()
	{
	}
}
