using UnityEngine;

/// <summary>
/// Plays a music track using the music manager on Start(). Useful in game scenes.
/// </summary>
public class PlayMusicOnStart : MonoBehaviour {
	public string m_music = string.Empty;

	public void Start () {
		// Does nothing when there is no SoundManager or no track name set in the inspector.
		if(SingletonComponent<SoundManager>.Instance != null && !string.IsNullOrEmpty(m_music)) {
			SingletonComponent<SoundManager>.Instance.PlayPlaylist(m_music, 0.5f);
		}
	}
}
