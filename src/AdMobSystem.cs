using UnityEngine;

/// <summary>
/// Ad display stub. It only notes whether it is running on Android.
/// </summary>
public class AdMobSystem : SingletonComponent<AdMobSystem>
{
	bool m_initilized = false;
	
	// Use this for initialization
	void Start ()
	{
		// Only Android sets the flag, so ShowAdMob does nothing on other platforms.
		if( Application.platform == RuntimePlatform.Android )
			m_initilized = true;
	}

	public void ShowAdMob()
	{
		if( m_initilized )
		{
		}
	}

	public void HideAdMob()
	{
	}

	// Update is called once per frame
	void Update () {
	
	}
}
