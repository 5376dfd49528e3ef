/*
 * A Tutorial subclass that scripts the third combat lesson. While enabled, it turns battle-start,
 * battle-end and power-move messages into trigger keys for TryAdvance, so the action table decides
 * which step runs next. Its step methods are invoked by name through DoAction's SendMessage. Start
 * leaves the enemy AI disabled and unable to die until FreeBattle enables attacks and mortality.
 */
using UnityEngine;

public class ThirdCombatTutorial : Tutorial
{
	private Monster			m_monster;
	private TutorialMonsterAi	m_monsterAI;

	protected override void OnEnable()
	{
		base.OnEnable();
		Messenger.AddListener("battle_start", OnBattleStart);		
		Messenger.AddListener("battle_end", OnBattleEnd);
		// Each listener added here is removed in OnDisable, so a disabled tutorial never advances.
		Messenger<PowerMove.MoveEnum>.AddListener("power_move", OnPowerMove);
	}
	
	protected override void OnDisable()
	{
		base.OnDisable();
		Messenger.RemoveListener("battle_start", OnBattleStart);		
		Messenger.RemoveListener("battle_end", OnBattleEnd);
        Messenger<PowerMove.MoveEnum>.RemoveListener("power_move", OnPowerMove);
	}
	
	public override void Start()
    {
        base.Start();
		// Requires the stage's enemy object to carry Monster and TutorialMonsterAi components; the
		// lines that follow use both results.
		m_monster = SingletonComponent<StageManager>.Instance.EnemyObject.GetComponent<Monster>();
		m_monsterAI = m_monster.GetComponent<TutorialMonsterAi>();
		
		//Player input
		SingletonComponent<BattleManager>.Instance.enabled = true;
		// The monster stays passive and cannot be killed until ShowGestures or FreeBattle changes
		// these flags.
		m_monsterAI.enabled = false;
		m_monsterAI.isImmortal = true;
		
		SingletonComponent<BattleScreenUI>.Instance.Initialize();
		// The battle buttons stay hidden until ShowGestures or FreeBattle shows them again.
		SingletonComponent<BattleScreenUI>.Instance.ShowBattleUiButtons(false);
		SingletonComponent<BattleManager>.Instance.ChangeState( BattleManager.State.Battle );
	}
	
	private void OnPowerMove(PowerMove.MoveEnum p_move)
	{
		string key = Tutorial.TriggerEvent.PowerMove;
		// The move type is ignored, so any power move counts as the trigger.
		TryAdvance(key);		
	}
	
	private void OnBattleStart()
	{
		// This is a literal key, so the table rows must use the exact text "battle_start".
		string key = "battle_start";
		TryAdvance(key);
	}
	
	private void OnBattleEnd()
	{
        string key = Tutorial.TriggerEvent.BattleEnd;
		TryAdvance(key);
	}

    public override void ShowSubtitle(Action action)
    {
        base.ShowSubtitle(action);
    }
	
	/// <summary>
	/// Runs through SendMessage when an action names it. It lets the monster act but not attack,
	/// and adds the component that pulses the block button.
	/// </summary>
	private void ShowGestures(Tutorial.Action action)
    {
        SingletonComponent<TutorialManager>.Instance.EndSubtitle();
		SingletonComponent<BattleScreenUI>.Instance.ShowBattleUiButtons(true);
		m_monsterAI.enabled = true;
		m_monsterAI.allowAttack = false;
		gameObject.AddComponent<TutorialPowerMoveHint>();
	}
	
	private void FreeBattle()
	{
		// Removes the hint component that ShowGestures added, then gives the player full battle
		// control and lets the monster attack and die.
		Destroy(GetComponent<TutorialPowerMoveHint>());
		SingletonComponent<TutorialManager>.Instance.EndSubtitle();
		SingletonComponent<BattleScreenUI>.Instance.ShowBattleUiButtons(true);
		SingletonComponent<BattleManager>.Instance.enabled = true;
		m_monsterAI.enabled = true;
		m_monsterAI.isImmortal = false;		
		m_monsterAI.allowAttack = true;
	}
	
	private void ThirdCombatEnd()
    {
		// Reports completion using the Combat3 flag.
		Messenger<Tutorial.State>.Invoke("tutorial_completed", Tutorial.State.Combat3);
	}
}
