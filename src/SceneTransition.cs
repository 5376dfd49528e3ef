/**
 * Transits to other scene after customized time
 * */

using UnityEngine;

/// <summary>
/// Loads m_sceneToLoad once after m_secondsTillNextScene. The timer starts in Awake.
/// </summary>
public class SceneTransition : MonoBehaviour
{
    public float m_secondsTillNextScene = 5f;
    public string m_sceneToLoad = string.Empty;

    private float m_expire;
    private bool m_loadCalled;

    public void Awake ()
    {
        m_expire = Time.time + m_secondsTillNextScene;
        m_loadCalled = false;
    }

    public void Update()
    {
        if (Time.time < m_expire)
        {
            return;
        }

        // The flag stops the load from being requested again on every frame after the timer
        // expires.
        if (!m_loadCalled)
        {
            SingletonComponent<GameManager>.Instance.LoadScene(m_sceneToLoad, true, false); //has transition switched to true so the fade in effect will take effect
            m_loadCalled = true;
        }
    }
}
