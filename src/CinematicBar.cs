/*
 * Slides a top and bottom letterbox bar in or out over a set time. FadeIn or FadeOut activates the
 * object, restarts the clock and picks a direction. Each Update then turns elapsed time into a
 * fraction from 0 to 1 and moves the bars by that fraction of m_offset. The object is deactivated
 * once a fade-out completes.
 */
using UnityEngine;

public class CinematicBar : MonoBehaviour
{
	private enum BarState
	{
		NONE,
		FADEIN,
		FADEOUT,
		MAX
	}

	public UISprite m_topBar;

	public UISprite m_bototmBar;

	public float m_offset = 50f;

	public float m_fadeInTime = 0.5f;

	public float m_fadeOutTime = 0.5f;

	private float m_currTime;

	private CinematicBar.BarState m_state;

	private void Awake()
	{
		this.m_state = CinematicBar.BarState.NONE;
		if (this.m_topBar != null)
		{
			this.m_topBar.transform.localPosition = Vector3.zero;
		}
		if (this.m_bototmBar != null)
		{
			this.m_bototmBar.transform.localPosition = Vector3.zero;
		}
	}

	public void FadeIn(float fadeTime)
	{
		base.gameObject.SetActiveRecursively(true);
		this.m_currTime = 0f;
		this.m_state = CinematicBar.BarState.FADEIN;
		this.m_fadeInTime = fadeTime;
	}

	public void FadeOut(float fadeTime)
	{
		base.gameObject.SetActiveRecursively(true);
		this.m_currTime = 0f;
		this.m_state = CinematicBar.BarState.FADEOUT;
		this.m_fadeOutTime = fadeTime;
	}

	public void Update()
	{
		if (this.m_state == CinematicBar.BarState.NONE)
		{
			return;
		}
		this.m_currTime += Time.deltaTime;
		float barFraction = 0f;
		if (this.m_state == CinematicBar.BarState.FADEIN)
		{
			if (this.m_currTime > this.m_fadeInTime)
			{
				// Clamping the clock makes the last frame land exactly on the end fraction, 1 for
				// a fade-in and 0 for a fade-out, before the state drops back to NONE.
				this.m_currTime = this.m_fadeInTime;
				this.m_state = CinematicBar.BarState.NONE;
			}
			// A zero or negative fade time jumps straight to fully shown instead of dividing by
			// zero.
			barFraction = (this.m_fadeInTime > 0f) ? (this.m_currTime / this.m_fadeInTime) : 1f;
		}
		else
		{
			if (this.m_currTime > this.m_fadeOutTime)
			{
				this.m_currTime = this.m_fadeOutTime;
				this.m_state = CinematicBar.BarState.NONE;
				base.gameObject.SetActiveRecursively(false);
			}
			barFraction = (this.m_fadeOutTime > 0f) ? (1f - this.m_currTime / this.m_fadeOutTime) : 0f;
		}
		// The bars move in opposite directions, the top one down and the bottom one up: with
		// m_offset 50 and a fraction of 0.5 they sit at y -25 and +25.
		this.m_topBar.transform.localPosition = new Vector3(0f, -(barFraction * this.m_offset), 0f);
		this.m_bototmBar.transform.localPosition = new Vector3(0f, barFraction * this.m_offset, 0f);
	}
}
