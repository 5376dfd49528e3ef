/*
 * Shows the splash screen, plays its music at 0.5, and loads m_sceneToLoad once
 * m_secondsTillNextScene seconds have passed.
 */
using UnityEngine;

/// <summary>
/// Controller for the 'Vallador splash screen'.
/// </summary>
public class SplashValladorScene : MonoBehaviour
{
    ///////////////////
    // PUBLIC ACCESS
    public float m_secondsTillNextScene = 5.0f;
    public string m_sceneToLoad = string.Empty;
    // PUBLIC ACCESS END

    float m_expire;
    bool m_loadCalled;

    void Awake()
    {
        // The deadline is fixed in Awake, so a later change to the delay has no effect. For
        // example, Awake at time 2.0 with a delay of 5.0 gives 7.0.
        m_expire = Time.time + m_secondsTillNextScene;
        m_loadCalled = false;
    }

    void Start()
    {
        if (SingletonComponent<SoundManager>.Instance)
        {
            SingletonComponent<SoundManager>.Instance.PlayPlaylist("VALLADOR_MUSIC", 0.5f);
        }
    }

    void Update()
    {
        // Wait.
        if (Time.time < m_expire)
            return;

        // Update keeps running after the deadline, so this flag keeps the scene from being loaded
        // on every later frame.
        if (m_loadCalled == false)
        {
            SingletonComponent<GameManager>.Instance.LoadScene(m_sceneToLoad, true, false);
            m_loadCalled = true;
        }
    }
}
