/*
 * Drives fade and loading-overlay transitions around scene loads through the FaderGui singleton.
 * OnLoadSceneBegin checks the scene being left, held in m_sceneToProcess, for transition
 * exemption, then stores the new target; an exempt scene skips the fade and calls OnFadeOutEnd
 * directly. OnFadeOutEnd shows the overlay unless the target is overlay-exempt, and OnLoadSceneEnd
 * fades in or, when exempt, hides the overlay at once.
 */
using UnityEngine;

public class LoadSceneCallbacks : MonoBehaviour
{
    public string[]		m_listOfIngameScenes;
    public string[]		m_scenesExemptedFromOverlays;
	public string[]		m_scenesExemptedFromTransitionEffects;
	
    /// <summary>
    /// Empty until the first load, so the first OnLoadSceneBegin tests exemption against an empty
    /// name.
    /// </summary>
    string				m_sceneToProcess = string.Empty;

    public void OnLoadSceneBegin(string p_scene)
    {
        string sceneCurrent = m_sceneToProcess;
        
        m_sceneToProcess = p_scene;
		
		if(IsExemptedFromTransitionEffects(sceneCurrent))
		{
			OnFadeOutEnd();
			return;
		}
		
		SingletonComponent<FaderGui>.Instance.FadeOut();
    }

    public void OnLoadSceneEnd(string p_scene)
    {
        m_sceneToProcess = p_scene;
		
		if(IsExemptedFromTransitionEffects(p_scene))
		{
			OnFadeInEnd();
			return;
		}		
    
		SingletonComponent<FaderGui>.Instance.FadeIn();
    }

    public void OnFadeInEnd()
    {
        if (SingletonComponent<FaderGui>.Instance)
            SingletonComponent<FaderGui>.Instance.HideLoadOverlay();
    }

    public void OnFadeOutEnd()
    {
        if (!IsExemptedFromOverlay(m_sceneToProcess))
        {
            if (SingletonComponent<FaderGui>.Instance)
                SingletonComponent<FaderGui>.Instance.ShowLoadOverlay();
        }
    }

    bool IsSpecialFade(string p_scene)
    {
        foreach (string scene in m_listOfIngameScenes)
        {
            if (scene == p_scene)
                return true;
        }

        return false;
    }

    bool IsExemptedFromOverlay(string p_scene)
    {
        foreach (string scene in m_scenesExemptedFromOverlays)
        {
            if (scene == p_scene)
                return true;
        }

        return false;
    }
	
	bool IsExemptedFromTransitionEffects(string p_scene)
	{
		// Matches by exact, case-sensitive string equality.
		foreach (string scene in m_scenesExemptedFromTransitionEffects)
		{
			if(scene == p_scene)
				return true;
		}
		
		return false;
	}
}
