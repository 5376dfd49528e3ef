/*
 * Pools particle effects, keeping four instances per FxType. EmitSlash plays the first inactive
 * instance at a position and direction, and Update deactivates finished ones so they can be
 * reused.
 */
using System;
using UnityEngine;

public class SlashEffectEmitter : MonoBehaviour
{
	public enum FxType
	{
		CleanHit,
		GrazeHit,
		GuardHit,
		CriticalHit,
		Max,
	}

	public ParticleSystemController[] m_effectTemplates;
	
	public ParticleSystemController[,] m_effects;
	private int m_effectListSize = 4;

	private void Awake()
	{
		// Rows are FxType values and columns are pool slots, so m_effectTemplates must be ordered
		// by FxType.
		m_effects = new ParticleSystemController[(int)FxType.Max, m_effectListSize];		
	}
	
	private void Start()
	{
		for (int i = 0; i < (int)FxType.Max; ++i)
		{
			// A missing template logs an error and stops setup, so no later FxType rows are
			// filled.
			if (m_effectTemplates[i] == null)
			{
				Debug.LogError("Some of slash fx templates have not been provied");
				return;
			}
			
			// The template itself is slot 0; slots 1 to 3 are clones parented to this emitter and
			// start stopped and inactive.
			m_effects[i,0] = m_effectTemplates[i];
			for (int j = 1; j < m_effectListSize; ++j)
			{
				m_effects[i,j] = Instantiate(m_effectTemplates[i]) as ParticleSystemController;
				m_effects[i,j].transform.parent = this.transform;
				m_effects[i,j].Stop(true);
				m_effects[i,j].gameObject.SetActiveRecursively(false);				
			}
						
			m_effectTemplates[i].gameObject.SetActiveRecursively(false);
		}
	}

	public void StopAllFX()
	{
		foreach(ParticleSystemController ps in m_effects)
		{
			ps.Stop(true);
			ps.gameObject.SetActiveRecursively(false);
		}
	}


	public void EmitSlash(FxType p_type, Vector3 pos, Vector3 dir)
	{
		if( enabled == false )
		{
			return;
		}
		int type = (int)p_type;
		for (int i = 0; i < m_effectListSize; ++i)
		{			
			// An inactive instance is taken as free. When all four of a type are playing, a
			// warning is logged and nothing plays.
			if (! m_effects[type,i].gameObject.active)
			{
				dir.Normalize();
				m_effects[type,i].transform.position = pos;
				// The effect's up axis points opposite the slash direction.
				m_effects[type,i].transform.up = -dir;
				m_effects[type,i].gameObject.SetActiveRecursively(true);
				m_effects[type,i].Play();
				
				return;
			}
		}
		Dbg.LogWarn("There's no avialable slash fx. FX Type: " + p_type, Dbg.NBLogType.COMMON_WARNING);
	}

	private void Update()
	{
		for (int i = 0; i < (int)FxType.Max; ++i)
		{
			for (int j = 0; j < m_effectListSize; ++j)
			{
				ParticleSystemController ps = m_effects[i,j];
				
				if (ps.gameObject.active && ! ps.IsAlive())
				{
					ps.gameObject.SetActiveRecursively(false);
				}
			}
		}
	}
}
