using UnityEngine;

/// <summary>
/// Only the sprite follows the tabbed state.
/// </summary>
public class PauseComboTabBtn : MonoBehaviour {
	// Public Members
	[SerializeField] private UISprite	m_tabTexture;
	
	// Property
	public bool m_Tabbed{
        get {return m_tabbed;}
        set { 
			// The sprite changes only when the value changes. Since m_tabbed starts true, setting
			// true first leaves the sprite as authored.
			if(m_tabbed != value){
				m_tabbed = value;
				
				m_tabTexture.spriteName	= (m_tabbed) ? "pause/btn_tab_down" : "pause/btn_tab";
			}
		}
    }
	
	// Private members
	private bool m_tabbed = true;
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
}
