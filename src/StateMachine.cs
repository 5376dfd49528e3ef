/*
 * Base MonoBehaviour for enum-driven state machines with a boolean transition table. ChangeState
 * moves between states only along allowed edges and calls OnExit on the old state and OnEnter on
 * the new one, which subclasses override. The first state is always accepted.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class StateMachine : MonoBehaviour
{
	protected Enum				m_state;
	protected Enum				m_prevState;

	bool[,]						m_transitionTable;
	
	public Enum CurrentState {
		get { return m_state; }
	}
	
	public Enum PreviousState {
		get { return m_prevState; }
	}

	/// <summary>
	/// Entry i lists the states that may move into state i. For example, p_transitList[2] = {0, 1}
	/// allows 0 to 2 and 1 to 2. State values outside 0 to Length-1 are ignored.
	/// </summary>
	protected void InitTransitionTable(List<Enum>[] p_transitList)
	{		
		if(p_transitList == null)
		{
			Debug.LogError("p_transitList cannot be null");
			return;
		}
		
		int stateCount = p_transitList.Length;
		m_transitionTable = new bool[stateCount, stateCount];

		for(int i=0; i<stateCount; i++)
		{
			for(int j=0; j<stateCount; j++)
			{
				m_transitionTable[i,j] = false;
			}
		}
		
		for(int i=0; i<stateCount; i++)
		{
			foreach(Enum stateObj in p_transitList[i])
			{
				int state = Convert.ToInt32(stateObj);
				if(state >= 0 && state < stateCount)
				{
					// The row is the source state and the column is the target, which is how
					// IsReachable reads the table.
					m_transitionTable[state,i] = true;
				}
			}			
		}
	}
	
	public bool IsReachable(Enum p_source, Enum p_target)
	{
		int src = Convert.ToInt32(p_source);
		int des = Convert.ToInt32(p_target);
		
		// A source outside the table counts as reachable to anything, while a target outside it is
		// refused.
		if(src < 0 || src >= m_transitionTable.GetLength(0))
		{
			return true;
		}
		
		if(des < 0 || des >= m_transitionTable.GetLength(1))
		{
			return false;
		}
		
		return m_transitionTable[Convert.ToInt32(p_source),Convert.ToInt32(p_target)];
	}
	
	public bool IsReachableFromCurrent(Enum p_target)
	{
		if(m_state == null)
			return false;
		
		return m_transitionTable[Convert.ToInt32(m_state),Convert.ToInt32(p_target)];
	}
	
	public virtual bool ChangeState(Enum p_next)
	{
		// With no current state yet, any state is accepted and OnExit is skipped.
		if(m_state == null || IsReachable(m_state, p_next))
		{
			if(m_state != null)
				OnExit(m_state, p_next);
	
			// The previous state is recorded before the switch, so OnEnter receives both the old
			// and the new state.
			m_prevState = m_state;
			m_state = p_next;
			OnEnter(m_prevState, m_state);
			return true;
		}
		else
		{
			Dbg.LogWarn("Cannot change from "+m_state+" to "+p_next+".", Dbg.NBLogType.COMMON_WARNING);
			return false;
		}
	}
	
	protected virtual void OnEnter(Enum p_previous, Enum p_current)
	{
	}
	
	protected virtual void OnExit(Enum p_current, Enum p_next)
	{
	}

	public void DumpTransitionTable()
	{
		for(int i=0; i<m_transitionTable.GetLength(0); i++)
		{
			string line = string.Empty;
			for(int j=0; j<m_transitionTable.GetLength(1); j++)
				line += m_transitionTable[i,j]+" ";
			Debug.Log(line);
		}
	}
	
	protected virtual void Update() {}
}
