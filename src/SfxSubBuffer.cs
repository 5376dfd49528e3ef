/*
 * Pools several AudioSource components for one clip on a single new GameObject, so that
 * overlapping plays of the same sound can run side by side. Play hands out the sources in
 * round-robin order and advances only when it actually starts one. It also stamps the caller's
 * time, which GetLastTimeUsed returns. CollectGarbage destroys the GameObject together with every
 * source.
 */
using UnityEngine;

using ServiceCalls;

public class SfxSubBuffer
{
    private float m_timeLastUsed;
    private int m_lastIndex;
    
    private GameObject m_gameObject;
    private AudioSource[] m_audioSource;
    private int m_sourceCount;
    
    /// <summary>
    /// Creates p_sourceCount sources, and the count must be at least 1 because Play reads index 0
    /// without a check.
    /// </summary>
    public SfxSubBuffer(string p_identifier, int p_sourceCount, AudioClip p_soundClip)
    {
        m_lastIndex = 0;
        m_timeLastUsed = 0.0f;

        m_sourceCount = p_sourceCount;
        
        m_gameObject = new GameObject(p_identifier);
        m_audioSource = new AudioSource[p_sourceCount];

        // Parents under the SoundManager object only when one exists; otherwise the buffer stays
        // at the scene root.
        if (SingletonComponent<SoundManager>.Instance.GetGameObj())
            { m_gameObject.transform.parent = SingletonComponent<SoundManager>.Instance.GetGameObj().transform; }
		
        for (int index = 0; index < p_sourceCount; ++index)
        {
            m_audioSource[index] = m_gameObject.AddComponent<AudioSource>();
            m_audioSource[index].clip = p_soundClip;
            m_audioSource[index].volume = 1.0f;
            m_audioSource[index].pitch = 1.0f;
            m_audioSource[index].bypassEffects = false;
            m_audioSource[index].playOnAwake = false;
            m_audioSource[index].dopplerLevel = 0.0f;
        }
    }

    /// <summary>
    /// Unlike the first constructor, places the sources at p_where, does not parent under
    /// SoundManager and leaves dopplerLevel at its default.
    /// </summary>
    public SfxSubBuffer(string p_identifier, int p_sourceCount, AudioClip p_soundClip, Transform p_where)
    {
        m_lastIndex = 0;
        m_timeLastUsed = 0.0f;

        m_sourceCount = p_sourceCount;
        
        m_gameObject = new GameObject(p_identifier);
        m_audioSource = new AudioSource[p_sourceCount];
        
        for (int index = 0; index < p_sourceCount; ++index)
        {
            m_audioSource[index] = m_gameObject.AddComponent<AudioSource>();
            m_audioSource[index].clip = p_soundClip;
            m_audioSource[index].volume = 1.0f;
            m_audioSource[index].pitch = 1.0f;
            m_audioSource[index].bypassEffects = false;
            m_audioSource[index].playOnAwake = false;

            m_audioSource[index].transform.parent = p_where;
            m_audioSource[index].transform.position = p_where.position;
        }
    }
    
    public void CollectGarbage()
    {
        if (m_gameObject)
        {
            // Destroying the GameObject removes all its AudioSources, and clearing the field makes
            // a second call do nothing.
            Object.Destroy(m_gameObject);
            m_gameObject = null;
        }
    }
    
    public AudioSource Play(float p_timeNow)
    {
        // The time is recorded even when the call returns early without starting playback.
        m_timeLastUsed = p_timeNow;
        
        AudioSource currentAudioSource = m_audioSource[m_lastIndex];

        // A busy source is returned as is and the index does not move. For example, with 3 sources
        // where source 0 is still playing, every call keeps returning source 0 until it finishes.
        if (currentAudioSource.isPlaying)
            { return currentAudioSource; }
        
        currentAudioSource.Play();
        m_lastIndex++;
        
        // Wraps the index, so with 3 sources the play order is 0, 1, 2, 0.
        if (m_lastIndex >= m_sourceCount)
            { m_lastIndex = 0; }
        
        return currentAudioSource;
    }

    public bool StopMusicOnStart()
    {
        // Reads the source at the current index, which after a successful Play is the next one in
        // rotation rather than the one just started.
        AudioSource currentAudioSource = m_audioSource[m_lastIndex];

        if (currentAudioSource == null)
            { return false; }

        if (currentAudioSource.isPlaying)
        {
            currentAudioSource.Stop();
            return true;
        }
        return false;
    }
    
    public float GetLastTimeUsed()
    {
        return m_timeLastUsed;
    }
}
