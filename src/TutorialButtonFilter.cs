/*
 * Accepts a UI target only when a pressable object is set and the target is that object or lies on
 * PopUpLayer.
 */
using UnityEngine;

public class TutorialButtonFilter : UIFilter
{
	private int m_popupLayer = LayerMask.NameToLayer("PopUpLayer");
	
	public GameObject m_pressable;		
	
	public override bool Accept(GameObject go)
	{
		if (m_pressable) 
		{
			if (m_pressable == go || (go && go.layer == m_popupLayer)) 
			{
				return true;
			}
		}
		return false;	
	}
}
