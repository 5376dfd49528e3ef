/*
 * A tutorial that persists across scene loads and runs a dialog around a dungeon battle. It turns
 * battle-start UI, battle-exit and dungeon-cleared messages into trigger keys for TryAdvance. Its
 * step methods, invoked by name through DoAction, decide whether to show a subtitle or drop the
 * tutorial. Its OnEnable and OnDisable replace the base versions without calling them. End runs
 * the callback saved from the dungeon-cleared message, then destroys the object.
 */
using UnityEngine;
using System.Collections.Generic;

public class WingDragonDialog : Tutorial
{
	private System.Action m_dungeonClearedEndCallback;
	
    #region States
    protected override void OnEnable()
    {
        Messenger.AddListener("battle_start_ui", OnBattleStartUI);
        Messenger.AddListener("battle_exit", OnBattleExit);
        // This message carries a callback, which is kept until End runs it.
        Messenger< System.Action>.AddListener("dungeon_cleared_end", OnDungeonClearedEnd);
    }

    protected override void OnDisable()
    {
		Messenger.RemoveListener("battle_start_ui", OnBattleStartUI);
		Messenger.RemoveListener("battle_exit", OnBattleExit);
		Messenger<System.Action>.RemoveListener("dungeon_cleared_end", OnDungeonClearedEnd);
    }
	
	private void OnBattleStartUI()
	{
		TryAdvance("battle_start_ui");
	}
	
	private void OnBattleExit()
	{
		TryAdvance("battle_exit");
	}
	
	private void OnDungeonClearedEnd(System.Action p_callback)
	{
		m_dungeonClearedEndCallback = p_callback;
		TryAdvance("dungeon_cleared_end");
	}
    #endregion


    protected override void Awake()
    {
        // Keeps this object and its tutorial state alive through scene changes.
        DontDestroyOnLoad(gameObject);
    }

    public override void Start()
    {
        base.Start();
    }

    private void ShowSubtitleBattleExit(Action p_action)
    {
        BattleManager battleManager = SingletonComponent<BattleManager>.Instance;
        // Only a battle the player won shows the subtitle and returns the battle state to None.
        // Any other result removes the WingDragon tutorial.
        if (null != battleManager && battleManager.IsPlayerWin)
        {
            ShowSubtitle(p_action);
			SingletonComponent<BattleManager>.Instance.ChangeState( BattleManager.State.None );
			return;
        }
        SingletonComponent<TutorialManager>.Instance.RemoveTutorial(State.WingDragon);
    }

    void DoNothing()
    {
        HideSubtitle();
    }
    void ExitBattle()
    {
        HideSubtitle();
        SingletonComponent<BattleManager>.Instance.ChangeState(BattleManager.State.Exit);
    }

    private void ShowSubtitleHoldScreen(Action p_action)
    {
        DungeonManager dungeonManager       = SingletonComponent<DungeonManager>.Instance;
        InventoryManager inventoryManager   = SingletonComponent<InventoryManager>.Instance;
        // Shows the subtitle if any chest reward is an item whose set id contains
        // GLOBAL.FORESTSTRIDER_SETNAME. If no reward matches, or a manager is missing, the
        // tutorial is removed instead.
        if (null != dungeonManager && null != inventoryManager)
        {
            // find setName in rewards
            List<Models.ServerInventoryItem> rewards = dungeonManager.ChestRewards;
            foreach (var itemReward in rewards)
            {
                var itemDetail = inventoryManager.GetByDBID(itemReward.db_id);
                if (itemDetail != null)
                {
                    string itemSetId = itemDetail.equipment.setID;
                    if (itemSetId.Contains(GLOBAL.FORESTSTRIDER_SETNAME))
                    {
                        ShowSubtitle(p_action);
                        return;
                    }
                }
            }
        }
		
		SingletonComponent<TutorialManager>.Instance.RemoveTutorial(State.WingDragon);		
    }
    void End()
    {		
		HideSubtitle();
		
		if (null != m_dungeonClearedEndCallback)
		{
			// Runs the saved callback before Destroy, so the caller's flow resumes.
			m_dungeonClearedEndCallback();
		}
        Destroy(gameObject);
    }
}
