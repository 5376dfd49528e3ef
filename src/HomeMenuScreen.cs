/*
 * Home screen of the main menu. Each enable reruns Init, pushes the first menu panel and hides the
 * back button. Start borrows MainMenu's shared back button when none is assigned, hides it and
 * shows the top and bottom bars.
 */
using UnityEngine;

public class HomeMenuScreen : NBUIMenuScreen {
	
	[SerializeField] private AchievementBtn m_achievementBtn;
	
	// Use this for initialization
	public override void OnEnable(){
		base.OnEnable();
		
		Init();	
		
		// menuPanels needs at least one entry, because index 0 is read on every enable.
		PushPanel(menuPanels[0]);
		
		if(backButton != null)
		{
			backButton.gameObject.SetActiveRecursively(false);
		}
	}
	
	public override void OnDisable(){
		base.OnDisable();
	}
	
	void CallInit(bool _loaded = true){
		Init();	
	}
	
	public override void Start () {
		if(MainMenu.Instance != null){
			// backButton and m_backButton are both set from the shared button so they stay in
			// step.
			if(backButton == null && MainMenu.Instance.m_sharedBackButton != null){
				backButton = MainMenu.Instance.m_sharedBackButton.gameObject;
				m_backButton = MainMenu.Instance.m_sharedBackButton;
			}
			
			if(backButton != null){
				backButton.gameObject.SetActiveRecursively(false);
			}
			
			MainMenu.Instance.ShowTopAndBottomBar(true);
		}
	}
	
	protected override void Reset(){
		
	}
}
