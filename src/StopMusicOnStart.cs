/*
 * Stops the SoundManager's music once, when Start runs.
 */
using UnityEngine;

public class StopMusicOnStart : MonoBehaviour {
	public void Start () {
		SingletonComponent<SoundManager>.Instance.StopMusic(false);
	}
}
