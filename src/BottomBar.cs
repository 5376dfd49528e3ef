/*
 * Holds the main menu's bottom-row buttons, indexed by MainMenu.Menu values, and manages their
 * locked and enabled states. Start gives each button's UIButtonMessage its array index as id and
 * targets the MainMenu instance when one exists. Lock state always overrides an enable request.
 */
using UnityEngine;

public class BottomBar : MonoBehaviour {
	public BottomMenuButton[] m_buttons = new BottomMenuButton[8];
	
	void Awake(){
		// Turns off multi-touch for the whole application, not just this bar.
		Input.multiTouchEnabled = false;
		Dbg.Log("Disable multi touch");
	}
	
	
	void OnEnable(){
		HideUnusedButton();
	}
		
	void OnDisable(){

	}

	void Start () {
		for(int i0=0; i0<m_buttons.Length; ++i0) {
			UIButtonMessage msg = m_buttons[i0].GetComponent<UIButtonMessage>();
			msg.id = i0;
			if(MainMenu.Instance!=null)
				msg.target = MainMenu.Instance.gameObject;
		}
	}
	
	public void SetAllButtonsEnable(bool p_enable){
		for(int i0=0; i0<m_buttons.Length; ++i0) {
			// A locked button is always disabled, whatever p_enable says.
			m_buttons[i0].isEnabled = m_buttons[i0].isLocked?false:p_enable;	
		}	
	}
	
	public void SetButtonEnable(int p_index, bool p_enable){
		// Indices at or beyond the array length are ignored.
		if(p_index< m_buttons.Length){
			m_buttons[p_index].isEnabled = m_buttons[p_index].isLocked?false:p_enable;
		}
	}
	
	public void LockAllMenus(){
		for(int i0=0; i0<m_buttons.Length; ++i0) {
			m_buttons[i0].isLocked = true;
		}	
		
	}
	
	public void LockMenu(MainMenu.Menu menu){
		// The enum value is used directly as the array index.
		int id = (int)menu;
		m_buttons[id].isLocked = true;
	}
	
	public bool IsMenuLocked(MainMenu.Menu menu){
		int id = (int)menu;
		return m_buttons[id].isLocked;
	}
	
	public void UnlockMenu(MainMenu.Menu menu){
		int id = (int)menu;
		m_buttons[id].isLocked = false;
		
	}
	
	public void UnlockAllMenus(){
		for(int i0=0; i0<m_buttons.Length; ++i0) {
			m_buttons[i0].isLocked = false;
		}	
	}
	
	public void HideUnusedButton()
	{
		if( m_buttons.Length < 2 )
		{
			if ( null != m_buttons[2])
			{
				m_buttons[2].gameObject.SetActiveRecursively(false);
			}
			if ( null != m_buttons[3] )
			{
				m_buttons[3].gameObject.SetActiveRecursively(false);
			}
		}
	}
	
}
