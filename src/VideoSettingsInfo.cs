/*
 * Sizes the game window to a chosen aspect ratio and can letterbox or pillarbox the attached
 * camera. Awake caches the Camera on the same GameObject, which Start later needs for its
 * viewport. When m_enable is false, Start only logs the current screen size. Otherwise it picks
 * the expected ratio, takes a starting size from the screen or the inspector, derives a new width
 * and height, sets the resolution, and can shrink the camera viewport rect. Every step appends to
 * one log string, which is written at the end.
 */
using UnityEngine;

public class VideoSettingsInfo : MonoBehaviour
{
	// if m_enable is false, I just show Screen size and aspectRatio
	public bool m_enable = true;
	
	public int m_portraitScreenWidth = 320;
	public int m_portraitScreenHeight = 480;
	
	public bool m_fullScreenMode;
	
	public DesiredAspectRatio m_desiredAspectRatio = DesiredAspectRatio.SixteenToTen;
	
	// if m_useBuiltInResolution is disabled, I will force to use m_portraitScreenWidth x m_portraitScreenHeight
	public bool m_useBuiltInResolution;
	
	// Decide to use smaller side of 2
	public bool m_useSmallSideAsReference;
	public bool m_showBlackBorders;
	
	/// <summary>
	/// Stays 1.6 if the enum value matches none of the switch cases in Start.
	/// </summary>
	private float m_expectedAspectRatio = 1.600f; // Default
	
	private int m_startWidth;
	private int m_startHeight;
	
	private Camera m_cameraComponent;
	private Resolution[] m_resolutions;
	
	private int m_screenWidth;
	private int m_screenHeight;
	private float m_currentAspectRatio;
	
	private float m_defaultWidth;
	private float m_defaultHeight;
	
	private float m_windowAspectRatio;
	private float m_scaleHeight;
	
	public void Awake()
	{
		this.m_cameraComponent = this.gameObject.GetComponent<Camera>();
		
		this.m_screenWidth = m_portraitScreenWidth;
		this.m_screenHeight = m_portraitScreenHeight;
	}
	
	public void Start()
	{
		string log = string.Empty;
		
		if (!m_enable)
		{
			log += "Screen Resolution(WxH) : " + Screen.width + "x" + Screen.height + "\n";
			log += "Aspect Ratio : " + (Screen.width / (Screen.height * 1.0f)) + "\n";
			Dbg.Log(log, Dbg.NBLogType.COMMON_LOG);
			return;
		}
		
		switch (m_desiredAspectRatio)
		{
		case DesiredAspectRatio.SixteenToTen:
			this.m_expectedAspectRatio = 16.0f / 10.0f;
			Dbg.Log("AspectRatio 16:10", Dbg.NBLogType.COMMON_LOG);
			break;
			
		case DesiredAspectRatio.TenToSixteen:
			this.m_expectedAspectRatio = 10.0f / 16.0f;
			Dbg.Log("AspectRatio 10:16", Dbg.NBLogType.COMMON_LOG);
			break;
		
		case DesiredAspectRatio.TwoToThree:
			this.m_expectedAspectRatio = 2.0f/3.0f;
			Dbg.Log("AspectRatio 2:3", Dbg.NBLogType.COMMON_LOG);
			break;
		
		case DesiredAspectRatio.ThreeToTwo:
			this.m_expectedAspectRatio = 3.0f/2.0f;
			Dbg.Log("AspectRatio 3:2", Dbg.NBLogType.COMMON_LOG);
			break;
		}
		
		// Use Original Resolution or Given Resolution
		if (this.m_useBuiltInResolution)
		{
			this.m_startWidth = Screen.width;
			this.m_startHeight = Screen.height;
			Dbg.Log("Use BuiltIn Screen Resolution", Dbg.NBLogType.COMMON_LOG);
		}
		else
		{
			// The inspector width and height are swapped here, so the default 320x480 gives a
			// 480x320 start and a 1.5 ratio.
			this.m_startWidth = m_portraitScreenHeight;
			this.m_startHeight = m_portraitScreenWidth;
			Dbg.Log("Use Given Resolution", Dbg.NBLogType.COMMON_LOG);
		}
		this.m_windowAspectRatio = (this.m_startWidth / (this.m_startHeight * 1.0f));
		
		log += "Screen Resolution(WxH) : " + m_startWidth + "x" + m_startHeight + "\n";
		log += "starting AspectRatio : " + m_windowAspectRatio + "\n";
		
		// Width takes the longer side; for a 480x320 start that is 480, and the else branch below
		// gives height (int)(480 / 1.6) = 300.
		m_screenWidth = this.m_startWidth;
		if (m_screenWidth < m_startHeight)
		{
			m_screenWidth = m_startHeight;
		}
		
		if (this.m_useSmallSideAsReference) // 극단적으로 긴 모니터인 경우 Width 를 폭이 좁은걸 참조하고 height는 expectedRatio로 계산
		{
			this.m_screenHeight = Mathf.Min(this.m_startWidth, this.m_startHeight);
			// For a 1920x1080 start at 16:10, the height is 1080 and the width is (int)(1080 *
			// 1.6) = 1728.
			this.m_screenWidth = (int)((this.m_screenHeight * this.m_expectedAspectRatio));
		}
		else
		{
			this.m_screenHeight = (int)((this.m_screenWidth / this.m_expectedAspectRatio));
		}
		
		// Move the actual Screen(Game Window) size to the expected ratio size
		Screen.SetResolution(this.m_screenWidth, this.m_screenHeight, false);
		
		this.m_windowAspectRatio = (this.m_screenWidth / (this.m_screenHeight * 1.0f));
		
		log += "NEW Screen Resolution(WxH) : " + this.m_screenWidth + "x" + this.m_screenHeight + "\n";
		log += "New AspectRatio : " + this.m_windowAspectRatio + "\n";
        
		// Show Black Borders (Letter Boxing or Pilar Boxing)
		if(this.m_showBlackBorders)
		{
			// Compares the starting ratio, not the new one, with the expected ratio; a 1024x768
			// start at 16:10 gives 1.333 / 1.6 = 0.833.
			this.m_scaleHeight = ((this.m_startWidth / (this.m_startHeight * 1.0f)) / this.m_expectedAspectRatio);
			log += "ScaleHeight : " + this.m_scaleHeight + "\n";
			
			// Letter Boxing
			if (this.m_scaleHeight < 1.0f)
			{
				Rect rect = this.m_cameraComponent.rect;
				
				rect.width = 1.0f;
				rect.height = this.m_scaleHeight;
				rect.x = 0;
				// Centres the viewport vertically; for a scale of 0.833, each bar takes 0.083 of
				// the height at top and bottom.
				rect.y = (1.0f - this.m_scaleHeight) / 2.0f;
				
				this.m_cameraComponent.rect = rect;
			}
			// Pilar Boxing
			else
			{
				// For a 1920x1080 start at 16:10, scaleHeight is 1.111, so the viewport is 0.9
				// wide and starts at x 0.05.
				var scaleWidth = 1 / this.m_scaleHeight;
				
				Rect rect = this.m_cameraComponent.rect;
				
				rect.width = scaleWidth;
				rect.height = 1;
				rect.x = (1.0f - scaleWidth) / 2.0f;
				rect.y = 0;
				
				this.m_cameraComponent.rect = rect;
			}
		}
		log += "Rect : " + this.m_cameraComponent.rect + "\n";
		Dbg.Log(log, Dbg.NBLogType.COMMON_LOG);
	}
}
