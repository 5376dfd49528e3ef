using UnityEngine;

/// <summary>
/// Cutscene script that used for activating sound playback event in Unity's win plugin.
/// DO NOT USE THIS IN MOBILE VERSION PLZ.
/// </summary>
public class CutsceneSoundSq : CutsceneSq 
{
	/// <summary>
	/// An array storing sound names, the array length should be same as CutsceneSq's sequence times
	/// </summary>
	public string[]	m_soundNames;

	/// <summary>
	/// Check if this component is properly initialized
	/// </summary>
	/// <returns>
	/// True if all properties are ready; otherwise, return false
	/// </returns>
	public override bool CanPlay ()
	{
		// Each sequence step needs its own sound name, so the two arrays must be the same length.
		return base.CanPlay ()
			&& m_soundNames != null
			&& m_sequenceTime.Length == m_soundNames.Length;
	}

	/// <summary>
	/// Iterate to next state.
	/// </summary>
	/// <param name="p_index">
	/// The sequence index that used for frame synchronization <see cref="System.Int32"/>
	/// </param>
	protected override void PlayNextSequence(int p_index)
	{
		base.PlayNextSequence(p_index);
		
		if(SoundManager.Instance)
		{
			// m_soundNames[p_index] relies on CanPlay having checked the array lengths; the
			// playlist is skipped when no SoundManager exists.
			SoundManager.Instance.PlayPlaylist(m_soundNames[p_index], 0.5f);
		}
	}
	
	/// <summary>
	/// Sound effect playback hook; currently does nothing.
	/// </summary>
	private void PlaySoundFx()
	{
		
	}
}
