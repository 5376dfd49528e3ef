/*
 * Drives the title screen: it shows the stored ID and app version, waits for any key or touch,
 * cross-fades the camera and dragon fly animations, and loads the next scene behind a full-screen
 * loading popup once the dragon animation stops. Start disables the component, so Update runs only
 * after it is enabled again, and GoToMenu disables it again so the load is requested once per
 * enabling. If any animation reference is missing, a tap goes straight to GoToMenu.
 */
using UnityEngine;

public class TitleScreenUiReceiver : MonoBehaviour
{
	public string m_nextScreen = string.Empty;
	public float m_timeClickRestriction = 5.0f;
	
	/// <summary>
	/// touch text sprite
	/// </summary>
	public GameObject m_tapToContinueSprite = null;	
	
	bool m_isTapButtonAnimationRunning = false; 
	
	private float m_updatedTime = 0.0f;

	[SerializeField]
	private AnimationClip m_cameraAnimation;

	[SerializeField]
	private AnimationClip m_flyAnimation;

	[SerializeField]
	private Animation m_cameraAnimationComp;

	[SerializeField]
	private Animation m_dragonAnimComp;

	[SerializeField]
	private TitleDrangonAnimController dragonAnimController;
	
	[SerializeField] private UILabel m_valladorID;
	[SerializeField] private UILabel m_versionNumber;
	
	private float alphaValue = 0.0f;
	/// <summary>
	/// Set by the first tap; after that Update only waits for the dragon animation to finish
	/// instead of reading input.
	/// </summary>
	private bool m_clicked = false;
	
	public void Awake()
	{
		m_clicked = false;
		NBProfiler.PrintUsedHeap("[TITLE_SCREEN_HEAP_AT_AWAKE]");
		// Reset play music on start data
		PlayMusicOnStart playMusicOnStart = GetComponent<PlayMusicOnStart>();
		if(playMusicOnStart != null)
		{
			playMusicOnStart.m_music = "list_e_maintheme_music";
		}
	}

	void Start()
	{
		NBProfiler.EndTask("[LOAD_TITLE_SCREEN]");
		
		NBProfiler.BeginTask("[TITLE_SCREEN]");
		
		this.enabled = false;
		
		UpdateDisplayInfo ();
	}

	/// <summary>
	/// The argument is only a fallback: when save data exists and this is not the first run, the
	/// stored ID replaces it, so a caller cannot override a saved ID.
	/// </summary>
	public void UpdateDisplayInfo(string p_valladorID = "...")
	{
		// If Save data is available, set Vallador Id properly
		if( (null != SingletonComponent<SaveData>.Instance)
			&& false == SingletonComponent<SaveData>.Instance.GameData.IsFirstTimeToRun )
		{
			p_valladorID = SingletonComponent<SaveData>.Instance.GameData.ValladorId;
		}

		if( null != m_valladorID )
		{
			m_valladorID.text = "Vallador ID: " + p_valladorID;
			if(m_valladorID.gameObject.active == false)
			{
				m_valladorID.gameObject.SetActiveRecursively(true);
			}
		}
	
		if( null != m_versionNumber )
		{
			m_versionNumber.text = "App Version: " + GLOBAL.STORE_APP_VERSION;	
			if(m_versionNumber.gameObject.active == false)
			{
				m_versionNumber.gameObject.SetActiveRecursively(true);
			}
		}
	}
		
	void PlayFlyAnimation()
	{
		// Set before the reference check so that on later frames Update treats the fly animation
		// as started and goes to the menu once it stops playing.
		m_clicked = true;
			
		if( null == m_cameraAnimation 
			|| null == m_cameraAnimationComp
			|| null == m_flyAnimation
			|| null == m_dragonAnimComp )
		{
			Dbg.LogError("No animation given");
			
			// Animation does not exist... just go to next screen
			GoToMenu();
			return;
		}

		if(null != dragonAnimController)
		{
			dragonAnimController.enabled = false;
		}
			
		m_cameraAnimationComp.CrossFade(m_cameraAnimation.name);
		m_dragonAnimComp.CrossFade(m_flyAnimation.name);
	}

	void GoToMenu()
	{
		Dbg.Log("Go To Menu Start");
		
		NBProfiler.EndTask("[TITLE_SCREEN]");
		
		NBProfiler.BeginTask("[LOAD_MAINMENU_INIT]");
		AnalyticsManager.FirstInstallEvents("tut_titlecontinue");
		SoundManager soundManager = SingletonComponent<SoundManager>.Instance;

		// Sound, analytics, popup and scene loading are each skipped when their singleton is
		// missing, while the profiler task switch still happens.
		if (null != soundManager)
		{
			soundManager.StopTitleMusic();
			soundManager.StopMusic(true);
		}
		
		if (null != SingletonComponent<AnalyticsManager>.Instance)
		{
			SingletonComponent<AnalyticsManager>.Instance.StartPinger();
		} 
	
		if( null != UIPopupController.Instance )
		{
			UIPopupController.Instance.ShowFullScreenLoading( UIPopupController.LoadingScreenMode.FULLSCREEN_MONSTER_BLADE );
		}
		
		Dbg.Log(" Should Load Next Scene : " + m_nextScreen);
		
		if( null != SingletonComponent<GameManager>.Instance )
		{
			SingletonComponent<GameManager>.Instance.LoadScene(m_nextScreen, true, false);
				
		}
		
		this.enabled = false;
	}
	
	public void Update()
	{
		if( null != m_dragonAnimComp ) // Only for animation
		{
			// While the dragon object is inactive, Update returns before reading input or
			// advancing the tap-to-continue timer.
			if(!m_dragonAnimComp.gameObject.active)
			{
				return;
			}
			if( !m_dragonAnimComp.isPlaying && m_clicked ) // Animation is deactivated or finished
			{
				GoToMenu();
				return;
			}
			else if( m_dragonAnimComp.isPlaying && m_clicked )
			{
				return;
			}
		}
		
		// Input is read before the m_isTapButtonAnimationRunning guard, so taps still register
		// after the prompt animation has started.
		if( Input.anyKey || Input.touchCount > 0 )
		{
			PlayFlyAnimation();
			SingletonComponent<SoundManager>.Instance.PlayTitleTapSound();
		}
		
		

		if( m_isTapButtonAnimationRunning ) // Guard to prevent STOP function call; Animation is running
		{
			return;
		}
		
		m_updatedTime += Time.deltaTime;

		if ( m_updatedTime > 2.0f ) // Change the scale of dragon(Disable this for now)
		{
			alphaValue += Time.deltaTime;
			float tempDragonScale = 1.0f - alphaValue * 0.4f;
			if ( tempDragonScale < 0.0f )
			{
				tempDragonScale = 0.0f;
			}
		}

		// The flag set below makes this run only once; m_updatedTime counts only enabled frames
		// that get past the earlier returns, not the time since the scene loaded.
		if (m_updatedTime > 7.0f) // After 7 seconds after the scene being loaded, tap to continue animation will be played.
		{
			StartAnimationForTapToContinue();
			m_isTapButtonAnimationRunning = true;
			
			if( m_tapToContinueSprite != null )
			{
				m_tapToContinueSprite.SetActiveRecursively(true);
			}
		}					
	}
	
	public void StartAnimationForTapToContinue()
	{
		if (m_tapToContinueSprite != null)
		{
			// ScaleFrom with pingPong animates from this size to the sprite's current scale and
			// keeps looping back and forth between them.
			Vector3 scaleTo = new Vector3(385.0f, 48.0f, 0.0f);
			iTween.ScaleFrom(m_tapToContinueSprite, iTween.Hash("scale", scaleTo, "easeType", "easeInOutExpo", "loopType", "pingPong"));
		}
	}
}
