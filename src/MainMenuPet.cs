/*
 * Plays idle animations on a menu pet. Start plays "Idle_Happy_01" once and disables the
 * component. While the component is enabled, Update picks a random clip from the list whenever
 * nothing is playing, the clip has ended or the timer has run out.
 */
using UnityEngine;

public class MainMenuPet : MonoBehaviour {
	
	NBTimer 			m_randomTimer;
	[SerializeField] string[] m_animationList;
	AnimationState m_playingAnim;
	Animation	m_anim;
	string m_playingClip = string.Empty;
	public float m_randomMin = 2.0f;
	public float m_randomMax = 3.5f;
	
	// Use this for initialization
	void Start () {
		m_anim = GetComponentInChildren<Animation>();
		if(null != m_anim)
		{
			m_anim.clip = null;
			m_anim.playAutomatically = false;
			m_anim.Play("Idle_Happy_01");
		}
		
		this.enabled = false;
	}
	
	void RandomIdleAnim(bool p_firstTime)
	{
		if( null == m_anim || m_animationList == null) return;
		
		int animCount = m_animationList.Length;
		if(animCount <= 0) return;
		
		int selection = Random.Range(0, animCount);
		string selectedAnim = m_animationList[selection];
		
		// The previous clip's state is fetched only after the first run, when m_playingClip names
		// a real clip.
		AnimationState oldAnim = !p_firstTime ? m_anim[m_playingClip] : null;
		
		m_playingAnim = m_anim.CrossFadeQueued(selectedAnim, 0.3f, QueueMode.PlayNow);
		// A non-looping clip gets an endless timer, so the switch waits for its end. A looping
		// clip switches after a random time between m_randomMin and m_randomMax, for example 2.7
		// seconds.
		if(m_anim[selectedAnim].wrapMode != WrapMode.Loop )
		{
			m_randomTimer.CountDown(float.MaxValue);
		}
		else
		{
			float time = Random.Range(m_randomMin, m_randomMax);
			m_randomTimer.CountDown(time);
		}
		
		m_playingClip = selectedAnim;
	}
	
	void Update() {
		
		if( null == m_playingAnim || m_playingAnim.normalizedTime >= 1 || m_randomTimer.Counter == 0)
		{
			RandomIdleAnim(false);
		}
		
	}
}
