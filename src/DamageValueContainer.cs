/*
 * Pools the DamageValue labels found among the children in Start and hides them. Each display
 * request goes to the first inactive label, placed at the reference transform projected from the
 * battle camera into UI screen space. Pause and HideAllDamageValue act only on labels that are
 * currently active.
 */
using UnityEngine;

// Base class for displaying text on player when a certain event occurs.
public class DamageValueContainer : MonoBehaviour
{
	public float m_displayTime = 0.5f;
	public Camera m_uiCam;
	public Camera UiCam
	{
		set
		{
			m_uiCam = value;
		}
	}
	public Camera BattleCamera
	{
		protected get;
		
		set;
	}
	
	public Transform m_referencePosition;
	public Transform ReferencePosition
	{
		set
		{
			m_referencePosition = value;
		}
	}
	protected DamageValue[] m_damageValueScripts;
	
	public void Pause(bool p_flag)
	{
		foreach(DamageValue comp in m_damageValueScripts)
		{
			if(comp.gameObject.active)
			{
				// Toggling enabled rather than active freezes the label's timer and animation
				// through its own enable hooks.
				comp.enabled = !p_flag;
			}
		}
	}
	
	protected void DisplayDamage(int p_value, int p_finalValue, Color p_color, string p_animation, string p_prefix)
	{
		if (m_referencePosition == null)
		{
			Dbg.LogError("Reference position has not been specified", Dbg.NBLogType.COMMON_ERROR);
			return;
		}
		Vector3 position = UiUtils.GetScreenPos(m_referencePosition.position, BattleCamera, m_uiCam);
		DamageValue currentLabel = null;
		foreach (DamageValue n in m_damageValueScripts)
		{
			if (!n.gameObject.active)
			{
				currentLabel = n;
				break;
			}
		}
		if (currentLabel != null)
		{
			// The pool does not grow; when every label is busy, the request is dropped with a
			// warning.
			currentLabel.Show(p_value, p_finalValue, position, m_displayTime, p_color, p_animation, p_prefix);
		}
		else
		{
			Dbg.LogWarn("There is no DamageValue text available. Try to add new DamageValue game-object or decrease the text display period", Dbg.NBLogType.COMMON_WARNING);
		}

	}
	public virtual void HideAllDamageValue()
	{
		if (m_damageValueScripts != null)
		{
			foreach(DamageValue label in m_damageValueScripts)
			{
				if(label != null && label.gameObject != null && label.gameObject.active )
				{
					label.gameObject.SetActiveRecursively(false);
				}
			}
		}
		else
		{
			Dbg.LogWarn("m_damageValueScripts is null, unable to hide them", Dbg.NBLogType.COMMON_WARNING);	
		}
	}
	
	protected virtual void Start()
	{
		// Called without including inactive children, so only labels active at this point join the
		// pool.
		m_damageValueScripts = transform.GetComponentsInChildren<DamageValue>();
		foreach(DamageValue comp in m_damageValueScripts)
		{
			comp.gameObject.SetActiveRecursively(false);
		}		
	}
}
