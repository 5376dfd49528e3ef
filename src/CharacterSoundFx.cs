/*
 * Its private PlaySoundFx plays a named playlist at 0.5 through the SoundManager singleton, when
 * one exists.
 */
using UnityEngine;

public class CharacterSoundFx : MonoBehaviour
{
	public CharacterSoundFx()
	{
	}

	private void PlaySoundFx(string p_sfxPlaylist)
	{
		if (SingletonComponent<SoundManager>.Instance != null)
		{
			SingletonComponent<SoundManager>.Instance.PlayPlaylist(p_sfxPlaylist, 0.5f);
		}
	}
}
