// Stand-in for the Mobile Movie Texture plug-in (MobileMovieTexture); no decoding here: a movie plays for `length` seconds of game time, then finishes.
using System;
using UnityEngine;

public class MobileMovieTexture : MonoBehaviour
{
    public string Path;
    public float length;
    public Action<MobileMovieTexture> onFinished;

    private bool m_isPlaying;
    private float m_time;

    public bool isPlaying
    {
        get { return m_isPlaying; }
    }

    public void Play()
    {
        Debug.Log("[MobileMovieTexture] Play " + Path);
        m_isPlaying = true;
        m_time = 0f;
    }

    public void Stop()
    {
        m_isPlaying = false;
    }

    void Update()
    {
        if (!m_isPlaying)
        {
            return;
        }
        m_time += Time.deltaTime;
        if (m_time >= length)
        {
            m_isPlaying = false;
            if (onFinished != null)
            {
                onFinished(this);
            }
        }
    }
}
