using UnityEngine;
using ServiceCalls;
using Models;

// this is the base class for UI panels invoked from the gacha menu panel
public class GachaOptionPanel : StandardMenuPanel 
{
	#region members
	protected BackButtonMapping m_backButtonMapper;
	protected TutorialManager m_tutorialManager;
	#endregion
	
	#region mono behaviour

	protected override void Awake()
	{
		base.Awake();
		
		m_backButtonMapper = FindObjectOfType( typeof( BackButtonMapping ) ) as BackButtonMapping;
		m_tutorialManager = TutorialManager.Instance;
	}

	/// <summary>
	/// Sets the back key and back button from the panel's animation state each frame.
	/// </summary>
	protected override void Update()
	{
		base.Update();

		if( m_tutorialManager != null ) 
		{
			// While a tutorial runs, the back button is left exactly as the tutorial set it.
			if  ( m_tutorialManager.enabled && m_tutorialManager.IsAnyTutorialExisting() ) 
			{
				return;
			}
		}
		
		// disable back button mapper while the panel animates, restore it afterwards
		if( m_backButtonMapper != null && parentScreen.backButton != null ) 
		{
			// Both checks also compare the mapper state, so each switch happens once per change
			// instead of every frame.
			if( animation.isPlaying && m_backButtonMapper.enabled )
			{
				m_backButtonMapper.enabled = false;
				parentScreen.backButton.SetActiveRecursively( false );
			}
			else if( !animation.isPlaying && !m_backButtonMapper.enabled )
			{
				m_backButtonMapper.enabled = true;
				parentScreen.backButton.SetActiveRecursively( true );
			}
		}
	}
	#endregion
}
