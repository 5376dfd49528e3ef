/*
 * Once StartFadeOut is called, Update fades the attached AudioSource linearly from the music
 * volume read in Start down to zero over half a second.
 */
using UnityEngine;

public class TitleMusic : MonoBehaviour
{
	private float m_currTime = 0;
	private bool m_isFadeOut = false;
	private float m_fadeOutTime = 0.5f;
	private float m_originVolume = 0.5f;
	
	void Start ()
	{
		m_originVolume = SingletonComponent<SoundManager>.Instance.MusicVolume;
	}
	
	void Update ()
	{		
		if (!m_isFadeOut)
		{
			return;
		}
		
		m_currTime += Time.deltaTime;
		
		// Clamping keeps the volume at zero after the fade ends; e.g. an origin of 0.8 at 0.25 s
		// gives 0.8 - 0.8 * 0.5 = 0.4.
		if (m_currTime >= m_fadeOutTime)
		{			
			m_currTime = m_fadeOutTime;
		}
		
		float volume = m_originVolume - (m_originVolume * (m_currTime / m_fadeOutTime));
		
		AudioSource audioSource = GetComponent<AudioSource>();
		
		audioSource.volume = volume;
	}
	
	public void StartFadeOut ()
	{
		m_isFadeOut = true;
	}
}
