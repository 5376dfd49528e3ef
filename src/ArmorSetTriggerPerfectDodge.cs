/*
 * Counts perfect dodge starts while enabled and calls OnConditionMet when the count reaches
 * m_triggerCondition, then resets it; with the default 5, the fifth dodge fires and, for a
 * repeatable trigger, the tenth fires again.
 */
using UnityEngine;

public class ArmorSetTriggerPerfectDodge : ArmorSetTrigger 
{
	[SerializeField] protected int m_triggerCondition = 5;
	public int triggerCondition {get{return m_triggerCondition;}}

	private int m_count = 0;
	public int counter {get{return m_count;}}

	protected override void Awake()
	{
		base.Awake();

		Messenger<Player.DodgeDirection>.AddListener("perfect_dodge_start" , OnPerfectDodge);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		Messenger<Player.DodgeDirection>.RemoveListener("perfect_dodge_start" , OnPerfectDodge);
	}

	private void OnPerfectDodge(Player.DodgeDirection p_dir)
	{
		if(!enabled)
			return;

		++m_count;

		if(m_triggerCondition == m_count)
		{
			OnConditionMet();
			m_count = 0;
		}
	}
}
