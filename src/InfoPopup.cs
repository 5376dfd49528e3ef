/*
 * On each enable, shows or hides the close button according to m_showCloseButton; the yes and no
 * button fields are not read here.
 */
using UnityEngine;

public class InfoPopup : MonoBehaviour {
	
	
	
	[SerializeField]
	private UIButton m_closeButton;
	[SerializeField]
	private UIButton m_yesButton;	
	[SerializeField]
	private UIButton m_noButton;
	public bool m_showCloseButton;		
	
	// Use this for initialization
	void OnEnable () {	
		
		if( null != m_closeButton )
		{
			m_closeButton.gameObject.SetActiveRecursively( m_showCloseButton );
		}		
	}	
}
