using UnityEngine;

/// <summary>
/// Plays a music track using the independent/non-stop sound handler. Useful in the title scene.
/// </summary>
public class PlayMusicIndependentlyOnStart : MonoBehaviour {
	private AudioSource m_soundHandle;
	public string m_titleMusic = string.Empty;

	public void Start () {
		// Keep the handle so OnDestroy can stop this track when the object goes away.
		m_soundHandle = SingletonComponent<SoundManager>.Instance.PlayMusicIndependently("TitleMusic", m_titleMusic, true);
	}

	public void OnDestroy () {
		// Unity objects test false once destroyed, so an already torn-down source is skipped.
		if(m_soundHandle) {
			m_soundHandle.Stop();
		}
	}
}
