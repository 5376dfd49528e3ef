/*
 * Fades a CellColor's alpha in or out with coroutines and calls an optional callback when each
 * fade ends.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(CellColor))]
public class TweenFade : MonoBehaviour
{
	public float enterDuration = 0.5f;
	public float exitDuration = 0.5f;
	
	private CellColor m_window;
    public Callback OnFadeOutCB;
    public Callback OnFadeInCB;

    /// <summary>
    /// These flags stop OnEnter or OnExit from starting a second coroutine of the same kind. The
    /// callback is still replaced, so the running fade calls the newest one.
    /// </summary>
    bool isFadingIn = false;
    bool isFadingOut = false;
	
	void Awake()
	{
		m_window = GetComponent<CellColor>();
	}
	
	public void Init()
	{
		if(!m_window) {
			m_window = GetComponent<CellColor>();
		}
        
        m_window.alpha = 0.0f;
	}

    public void SetAlpha(float p_alpha)
    {
        if(m_window) {
            m_window.alpha = p_alpha;
        }
    }
	
	IEnumerator FadeIn(float duration)
	{
		float fadeTime = 0f;
		while(fadeTime <= duration) {
			yield return null;
			m_window.alpha = Mathf.Lerp(0f, 1f, fadeTime / duration);
			// Time advances by Time.fixedDeltaTime for each rendered frame, not by the frame's
			// real length; with 0.5 s and a 0.02 fixed step the fade takes about 26 frames.
			fadeTime += Time.fixedDeltaTime;
		}
		m_window.alpha = 1f;

        if(OnFadeInCB != null) {
            OnFadeInCB();
        }
        isFadingIn = false;
	}
	
	IEnumerator FadeOut(float duration)
	{
		float fadeTime = 0f;
		while(fadeTime <= duration) {
			yield return null;
			m_window.alpha = Mathf.Lerp(1f, 0f, fadeTime / duration);
			fadeTime += Time.fixedDeltaTime;
		}
		m_window.alpha = 0f;

        if(OnFadeOutCB != null) {
            OnFadeOutCB();
        }
        isFadingOut = false;
	}
	
	public void OnEnter(Callback cb = null)
	{
        OnFadeInCB = cb;
        if(!isFadingIn) {
            isFadingIn = true;
            StartCoroutine(FadeIn(enterDuration));
        }
	}
	
	public void OnExit(Callback cb = null)
	{
        OnFadeOutCB = cb;
        if(!isFadingOut) {
            isFadingOut = true;
            StartCoroutine(FadeOut(exitDuration));
        }
	}
    
    public float GetWindowAlpha()
    {
        return m_window.alpha;
    }
}
