/*
 * Base for every battle skill. It starts disabled, and when battle_ready is broadcast it looks up
 * the player, player controller, monster and monster AI from the StageManager for subclasses to
 * use. Subclasses decide through DoesCharacterHaveSkill whether a character's data grants them.
 */
using UnityEngine;

public abstract class Skill : MonoBehaviour
{
	protected Player player { get; private set; }
	protected Monster monster { get; private set; }
	protected PlayerController playerController { get; private set; }
	protected AIController monsterAI { get; private set; }
	
	// ============================================================================
	// Unity overrides
	protected virtual void Awake()                                                                {
		// SkillSystem enables only the skills a character has. The battle_ready listener still
		// fires while the skill is disabled, so subclasses check enabled themselves.
		enabled = false;

    Messenger.AddListener("battle_ready", OnBattleReady);
	}
	
	protected virtual void OnDestroy()                                                            {
    Messenger.RemoveListener("battle_ready", OnBattleReady);
	}
  
  // ============================================================================
	// Methods
	protected virtual void OnBattleReady()                                                        {
		StageManager stageMgr = SingletonComponent<StageManager>.Instance;
		if(stageMgr == null)                                                                        return;
		
		GameObject playerObj = stageMgr.PlayerObject;
		if (playerObj != null)
		{
			// The player and controller are kept once found, while the monster and AI are fetched
			// again on every battle_ready, so a new enemy object is picked up.
			if (player == null)
			{
				player = playerObj.GetComponent<Player>();
			}
			if (playerController == null)
			{
				playerController = playerObj.GetComponent<PlayerController>();
			}
		}
		
		GameObject monsterObj = stageMgr.EnemyObject;
		if (monsterObj != null)
		{
			monster = monsterObj.GetComponent<Monster>();
			monsterAI = monsterObj.GetComponent<AIController>();
		}
  }
  
	public abstract bool DoesCharacterHaveSkill(PlayerData p_data);
}
