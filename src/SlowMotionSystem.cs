/*
 * Slows global time and then returns it to normal. Time.timeScale becomes 1/p_scale, and the
 * component runs Update only until the period ends, then resets the scale to 1 and calls the end
 * callback.
 */
using UnityEngine;

public class SlowMotionSystem : SingletonComponent<SlowMotionSystem>
{
	private float m_period;
	private float m_lerpStep;

	private VoidCallback m_endCallback;

	private void Start()
	{
		// Disabled until SlowTheTime or LinearFade is called, so Update does not count down.
		this.enabled = false;
	}

	public void SlowTheTime(float p_scale, float p_period, VoidCallback p_endCallback = null)
	{
		Time.timeScale = 1.0f / p_scale;
		m_period = p_period;
		m_lerpStep = 0.0f;

		m_endCallback = p_endCallback;
		this.enabled = true;
	}
	
	public void LinearFade(float p_scale, float p_period, VoidCallback p_endCallback = null)
	{
		Time.timeScale = 1.0f / p_scale;
		m_period = p_period;
		// Example: p_scale 4 gives timeScale 0.25; over a period of 2 the step is 0.375 per
		// unscaled second, raising timeScale back to about 1 by the end.
		m_lerpStep = (1.0f - Time.timeScale) / p_period;
		
		m_endCallback = p_endCallback;
		this.enabled = true;
	}

	public void Stop()
	{
		m_period = 0.0f;
		m_lerpStep = 0.0f;
		Time.timeScale = 1.0f;
		this.enabled = false;
		
		if (m_endCallback != null)
		{
			m_endCallback();
		}
	}

	private void Update()
	{
		// skip the fade while the time is paused.
		if( Time.timeScale.Equals(0.0f) )
			return;

		// Dividing scaled deltaTime by timeScale gives unscaled seconds, so the period and fade
		// follow real time.
		m_period -= Time.deltaTime/Time.timeScale;
		Time.timeScale += Time.deltaTime/Time.timeScale * m_lerpStep;

		if (m_period <= 0.0f)
		{
			Stop();
		}
	}
}
