using UnityEngine;

/// <summary>
/// Shop List.
/// </summary>
public class ShopListPopup : MonoBehaviour
{
	// store scroll panel
	public UIDraggablePanel m_scrollPanel;
	
	void Start ()
	{
		if(m_scrollPanel != null)
		{
			// Passing false moves the list back inside its bounds without the spring animation.
			m_scrollPanel.RestrictWithinBounds(false);
		}
	}
}
