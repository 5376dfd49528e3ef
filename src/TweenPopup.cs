/*
 * Pops a CellColor window in and out by fading its alpha and tweening its scale together, starting
 * from the zero scale and alpha that Init sets.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(CellColor))]
public class TweenPopup : MonoBehaviour
{
	public float enterDuration = 0.5f;
	public float exitDuration = 0.5f;
	
	private CellColor m_window;
	private PopupCallback m_onExit;
	
	void Awake()
	{
		m_window = GetComponent<CellColor>();
	}
	
	public void Init()
	{
		if(!m_window) {
			m_window = GetComponent<CellColor>();
		}
		
		transform.localScale = Vector3.zero;
        m_window.alpha = 0f;
	}
	
	IEnumerator FadeIn(float duration)
	{
		float fadeTime = 0f;
		float startTime = Time.realtimeSinceStartup;
		while(fadeTime <= duration) {
			yield return null;
			m_window.alpha = Mathf.Lerp(0f, 1f, fadeTime / duration);
			// Elapsed time is measured in real time, so the fade keeps its speed even when
			// Time.timeScale is zero.
			fadeTime = Time.realtimeSinceStartup - startTime;
		}
		m_window.alpha = 1f;
	}
	
	IEnumerator FadeOut(float duration)
	{
		float fadeTime = 0f;
		float startTime = Time.realtimeSinceStartup;
		while(fadeTime <= duration) {
			yield return null;
			m_window.alpha = Mathf.Lerp(1f, 0f, fadeTime / duration);
			fadeTime = Time.realtimeSinceStartup - startTime;
		}
		m_window.alpha = 0f;
		
		if(m_onExit != null) {
			m_onExit();
		}
	}
	
	public void OnEnter()
	{
		StartCoroutine(FadeIn(enterDuration));
		TweenScale.Begin(gameObject, enterDuration, Vector3.one);
	}
	
	public void OnExit(PopupCallback p_onExit)
	{
		m_onExit = p_onExit;
		StartCoroutine(FadeOut(exitDuration));
		// The window shrinks to 0.2 scale while fading out; m_onExit runs when the fade ends, not
		// when the scale tween does.
		TweenScale.Begin(gameObject, exitDuration, Vector3.one * 0.2f);
	}
}
