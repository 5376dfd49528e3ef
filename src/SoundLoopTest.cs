using UnityEngine;

public class SoundLoopTest : MonoBehaviour {

	private AudioSource[] m_musics;
	
	public AudioClip[] m_musicClips;
	
	private int m_currIndex;
	
	// Use this for initialization
	void Start () {
		
		// One looping AudioSource is added per clip, all on this object. m_musicClips must not be
		// empty, because OnGUI indexes it.
		m_musics = new AudioSource[m_musicClips.Length];
		
		for (int i = 0; i < m_musicClips.Length; i++) {
			
			
			m_musics[i] = gameObject.AddComponent<AudioSource>();
			m_musics[i].clip = m_musicClips[i];
			m_musics[i].loop = true;
			m_musics[i].name = m_musicClips[i].name;
		}
	}
	
	// Update is called once per frame
	void Update () {

		// A touch advances the track once when it begins, and the mouse advances once per click.
		// The first advance stops source 0 and plays source 1.
		if((Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began) || Input.GetMouseButtonDown(0)){
			
			m_musics[m_currIndex].Stop();
			
			m_currIndex += 1;	
			if(m_currIndex >= m_musics.Length){
				
				m_currIndex = 0;
			}
			m_musics[m_currIndex].Play();
		}
	}
	
	private void OnGUI() {
		
		GUI.Label(new Rect(0, Screen.height/2, Screen.width, 50), m_musicClips[m_currIndex].name + " is Playing.");
	}
}
