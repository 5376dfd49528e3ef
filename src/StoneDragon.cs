/*
 * Holds petrify-attack tuning values as read-only properties and pairs each attack animation with
 * a weak or heavy type. Without a death cutscene, death ends once the first fader has switched off
 * or the timer counter reaches zero.
 */
using UnityEngine;
using System.Collections.Generic;

public class StoneDragon : Monster
{
	[SerializeField] string m_petrifyAttackAnimation = "Att_Petrified";
	/// <summary>
	/// length of time (in seconds) player has to do button presses to recover from petrify attack (loops)
	/// should match length of attack animation
	/// </summary>
	[SerializeField] float m_petrifyDuration = 10;
	[SerializeField] float m_petrifyShakeDuration = 3; // duration when causing nearby statues to shake
	[SerializeField] float m_petrifiedArmourMod = 1.3f;
	[SerializeField] float m_saveTimePerTap = 3;
	[SerializeField] float m_maxSaveTime = 5;
	private List<KeyValuePair<string, MonsterAttack.Type>> m_attackAnimationSets = null;
	public string petrifyAttackAnimation
	{
		get
		{
			return m_petrifyAttackAnimation;
		}
	}
	
	public float petrifyDuration
	{
		get
		{
			return m_petrifyDuration;
		}
	}
	
	public float petrifyShakeDuration
	{
		get
		{
			return m_petrifyShakeDuration;
		}
	}
	
	public float petrifiedArmourMod
	{
		get
		{
			return m_petrifiedArmourMod;
		}
	}
	
	public float saveTimePerTap
	{
		get
		{
			return m_saveTimePerTap;
		}
	}
	
	public float maxSaveTime
	{
		get
		{
			return m_maxSaveTime;
		}
	}
	
	public bool performingPetrifyAttack
	{
		get
		{
			// True only while an attack is in progress and its animation name matches the petrify
			// animation; with no current attack it is false.
			return (m_currentAttack != null) && (m_currentAttack.animationName == petrifyAttackAnimation);
		}
	}
	
	public List<KeyValuePair<string, MonsterAttack.Type>> attackAnimationSets
	{
		get
		{
			return m_attackAnimationSets;
		}
	}
	protected override void InitAttackAnimations ()
	{
		base.InitAttackAnimations ();
		// Dropping this name from the first group keeps it out of the weak entries built below.
		m_attackAnimations[0].Remove("Att_Up");
		// A new list is built on each call, with weak entries first and then heavy, each in group
		// order; for groups {A, Att_Up} and {B} it holds (A, Weak), (B, Heavy).
		m_attackAnimationSets = new List<KeyValuePair<string, MonsterAttack.Type>>();
		foreach(string weakAttack in m_attackAnimations[0])
		{
			Dbg.Log("Adding weak attack: " + weakAttack, Dbg.NBLogType.COMMON_LOG);
			m_attackAnimationSets.Add(new KeyValuePair<string, MonsterAttack.Type>(weakAttack, MonsterAttack.Type.Weak));
		}
		foreach(string heavyAttack in m_attackAnimations[1])
		{
			Dbg.Log("Adding heavy attack: " + heavyAttack, Dbg.NBLogType.COMMON_LOG);
			m_attackAnimationSets.Add(new KeyValuePair<string, MonsterAttack.Type>(heavyAttack, MonsterAttack.Type.Heavy));
		}
	}
	
	protected override void UpdateDeath ()
	{
		if(hasDeathCutscene)
		{
			base.UpdateDeath ();
		}
		else
		{
			// Only the first fader is checked; with no faders this stays false, so the state
			// changes only once the timer counter reaches zero.
			bool l_doneFading = m_faders != null ? !m_faders[0].enabled : false;
			
			if(m_timer.Counter == 0)
			{
				Dbg.LogWarn("Monster death sequences did not finish playing properly.", Dbg.NBLogType.COMMON_WARNING);
				l_doneFading = true;
			}
			
			if(l_doneFading)
			{
				ChangeState(State.NoMore);
			}
		}
	}
}
