/// <summary>
/// Menu Background 3D camera.
/// Added disable camera behavior when current screen is treasure screen
/// </summary>

using UnityEngine;

/// <summary>
/// Turns this camera off while the treasure screen is showing and back on for other screens.
/// </summary>
public class MenuBackground3DCamera : MonoBehaviour {
	
	// Reference of MainMenu instance
	MainMenu m_mainMenu;
	
	void Awake()
	{
		// Hide the component in editor for avoiding 
		// other component's references.
        enabled = false;
		Messenger<MainMenu.Menu>.AddListener("mainmenu_screen_enter", new Callback<MainMenu.Menu>(OnMenuChanged));
	}
	
	void OnDestroy()
	{
        // Removal passes a new delegate over the same method, which matches the one added in
        // Awake.
        Messenger<MainMenu.Menu>.RemoveListener("mainmenu_screen_enter", new Callback<MainMenu.Menu>(OnMenuChanged));
	}
	
	/// <summary>
	/// On menu change, the callback function.
	/// This is registered in Awake() and should be detroyed in ondestroy()
	/// </summary>
	/// <param name="p_menu">
	/// P_menu: The current mainmenu screen index
	/// <see cref="MainMenu.Menu"/>
	/// </param>
	void OnMenuChanged(MainMenu.Menu p_menu)
	{	
		// Validate the references
		// If not found for the first time, initialize it.
		if(null == this.gameObject.camera )
		{
			// Without a camera there is nothing to toggle, so the call is ignored.
			return;	// for some unknown reason, this method will get fire while scene is destroying
		}
		if(null == m_mainMenu)
		{
			// The main menu is looked up once and cached for later calls.
			m_mainMenu = FindObjectOfType(typeof(MainMenu)) as MainMenu;
		}
		
		// If current screen is treasure screen, then disable this camera. Otherwise, enable it
		if(p_menu == MainMenu.Menu.Treasure)
		{
            this.gameObject.camera.enabled = false;
		}
		else
		{
			// check is from treasure screen (In case main menu should be destroyed)
			if(null != m_mainMenu && m_mainMenu.currScreenIndex != 5)
			{
                this.gameObject.camera.enabled = true;
			}
        }
        
	}
}
