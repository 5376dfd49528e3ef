/*
 * Plays the intro movie, then leaves for the next scene when the movie ends or the player skips
 * it. Without a MovieManager child, it leaves after one second instead. Update records a click or
 * touch start, and FixedUpdate uses that flag to show or hide the skip button. MoveToNextScene
 * stops the movie and waits until it no longer plays. It then loads MainMenuInit if a name is
 * saved, or NameInput if not.
 */
using UnityEngine;
using System.Collections;

public class IntroMovie : MonoBehaviour
{
	enum SkipState
	{
		Playing,
		ShowButton,
		SkipNow,
	}

	MovieManager movieManager;
	
	SkipState skipState = SkipState.Playing;	
	public GameObject m_SkipButton;
	/// <summary>
	/// Update sets this flag and FixedUpdate clears it, so a tap is kept until the next physics
	/// step even when several frames pass in between.
	/// </summary>
	bool m_isTouched = false;
	
	IEnumerator Start()
	{
		if ( m_SkipButton != null )
		{
			m_SkipButton.active = false;
		}
		movieManager = GetComponentInChildren<MovieManager>();
		
		// With a movie manager, Update and StopMovie decide when to leave, so the one-second wait
		// below runs only when there is no movie.
		if ( movieManager != null )
			yield break;
	
		yield return new WaitForSeconds( 1 );
		
		StartCoroutine( MoveToNextScene() );
	}
	
	void Update()
	{
		if ( Input.GetMouseButtonDown( 0 ) || ( Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Began ) )
			m_isTouched = true;
		
		if ( movieManager == null )
			return;
		
		if ( !movieManager.IsMoviePlaying() )
		{
			if ( movieManager.IsLoaded )
			{
				StartCoroutine( MoveToNextScene() );
			}
		}
	}
	
	void FixedUpdate()
	{
		if ( movieManager == null )
			return;
		
		if ( m_isTouched )
		{
			m_isTouched = false;
			// A tap in Playing shows the button, and a tap in any other state hides it, so
			// successive taps switch the button on and off.
			if ( skipState == SkipState.Playing )
			{
				skipState = SkipState.ShowButton;
				if ( m_SkipButton != null )
				{
					m_SkipButton.active = true;
				}
			}
			else
			{
				skipState = SkipState.Playing;
				if ( m_SkipButton != null )
				{
					m_SkipButton.active = false;
				}
			}
		}	
	}
	
	public void StopMovie()
	{
		StartCoroutine( MoveToNextScene() );
	}
	
	public IEnumerator MoveToNextScene()
	{
		Dbg.Log( "MoveToNextScene", Dbg.NBLogType.COMMON_LOG );
		
		if ( movieManager != null )
		{
			movieManager.Stop( true );
		}
		
		// Polls once per frame until the stop takes effect; with no manager, or a movie that is
		// not loaded, the loop ends at once.
		while ( movieManager != null && movieManager.IsLoaded && movieManager.IsMoviePlaying() )
		{
			yield return null;
		}
		
		if (SingletonComponent<SaveData>.Instance.GameData.IsNameGiven())//If a name is given, go to the 'Main Menu'.
		{
			Dbg.Log( "MoveToNextScene:MainMenuInit", Dbg.NBLogType.COMMON_LOG );
			SingletonComponent<GameManager>.Instance.LoadScene("MainMenuInit");
		}
		else//A name is not given. Go to the 'Name Input'.
		{
			Dbg.Log( "MoveToNextScene:NameInput", Dbg.NBLogType.COMMON_LOG );
			SingletonComponent<GameManager>.Instance.LoadScene("NameInput");

			if (UIPopupController.Instance != null)
	        {
	        	UIPopupController.Instance.HideFullScreenLoading();
	        }
		}
	}
}
