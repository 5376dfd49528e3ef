/*
 * Switches a tab button between selected and unselected looks. Setting m_Tabbed swaps the sprite
 * name and the label color, and it logs a warning for each reference that is unassigned.
 */
using UnityEngine;

public class PauseTabBtn : MonoBehaviour {
	// Public Members
	[SerializeField] private UISprite			m_tabTexture;
	[SerializeField] private UILabel			m_tabLabel;
	
	[SerializeField]	private Color		m_tabbedColor;
	[SerializeField]	private Color		m_untabbedColor;
	
	// Property
	public bool m_Tabbed{
        get {return m_tabbed;}
        set {
			// The visuals are reapplied on every assignment, even when the value is unchanged.
			m_tabbed = value;
			if(m_tabTexture != null){
				m_tabTexture.spriteName	= (m_tabbed) ? "pause/btn_tab_down" : "pause/btn_tab";
			}else {
				Dbg.LogWarn("m_tabTexture is null, please assign the link", Dbg.NBLogType.COMMON_WARNING);
			}
			if (m_tabLabel != null) {
				m_tabLabel.color		= (m_tabbed) ? m_tabbedColor : m_untabbedColor;
			} else {
				Dbg.LogWarn("m_tabLabel is null, please assign the link", Dbg.NBLogType.COMMON_WARNING);
			}
		}
    }
	
	// Private members
	private bool m_tabbed;
}
