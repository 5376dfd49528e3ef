/*
 * Moves a slider toward a target value after a short delay. Setting TargetSliderValue records the
 * direction. Update then waits m_timeDelayToMove seconds and steps the slider each frame, at a
 * fixed rate or at an accelerating one capped at m_maxExpandRate. Once the slider reaches or
 * passes the target it snaps to it and goes idle.
 */
using UnityEngine;

[RequireComponent(typeof(UISlider))]
public class SliderSmoothExpand : MonoBehaviour
{
	#region Instance Members
	protected UISlider m_slider;
	protected float m_nextTime;
	protected float m_expandRate;
	protected float m_expandAccel;
	/// <summary>
	/// +1 or -1 while moving and 0 when idle; Update does nothing at 0.
	/// </summary>
	protected float m_sign;
	protected bool m_expanding;

	protected float m_timeDelayToMove = 0.3f;
	protected float m_maxExpandRate = 4f * 0.1f;
	protected float m_defaultExpandAccel = 2f * 0.1f;
	protected float m_targetSliderValue = 1f;
	#endregion

	#region Properties
	public float ExpandAccel
	{
		set { m_expandAccel = value; }
	}

	public float SliderValue
	{
		get
		{
			if(null == m_slider)
				return 0f;
			
			return m_slider.sliderValue;
		}

		set
		{
			if (null != m_slider)
			{
				m_slider.sliderValue = value;
			}
		}
	}

	public float TargetSliderValue
	{
		get { return m_targetSliderValue; }
		set
		{
			m_targetSliderValue = value;
			BeginUpdate();
		}
	}

	public float TimeDelayToMove
	{
		set { m_timeDelayToMove = value; }
	}
	#endregion

	#region MonoBehaviour Implementation
	protected virtual void Awake()
	{
		m_slider = gameObject.GetComponent<UISlider>();	
	}

	protected void BeginUpdate()
	{
		// Equal values give -1, so the slider steps down once and is then snapped back to the
		// target. Awake must have run, since m_slider is read directly.
		float sliderDiff = m_targetSliderValue - m_slider.sliderValue;
		m_sign = sliderDiff > 0f ? 1f : -1f;
	}

	public static readonly float epsilon = 1e-6f;

	protected virtual void Update()
	{
		if (0 != m_sign)
		{
			if (!m_expanding)
			{
				m_nextTime += Time.deltaTime;
				if (m_nextTime >= m_timeDelayToMove)
				{
					m_nextTime = 0f;
					m_expandRate = 0f;
					// With no acceleration the rate starts at the 0.4 per second cap; otherwise it
					// starts at 0 and grows. For example, going from 1.0 to 0.6 at the cap takes 1
					// second after the 0.3 second delay.
					if (m_expandAccel.Equals(0))
					{
						m_expandRate = m_maxExpandRate;
					}
					m_expanding = true;
				}
			}
			else
			{
				float deltaSliderValue = m_expandRate * m_sign * Time.deltaTime;
                bool isPositive = (m_sign > 0);
				SliderValue += deltaSliderValue;
				
				if (!m_expandAccel.Equals(0))
				{
					m_expandRate += m_expandAccel * Time.deltaTime;
					m_expandRate = Mathf.Max(m_expandRate, -m_maxExpandRate);
					m_expandRate = Mathf.Min(m_expandRate, m_maxExpandRate);
				}

				
				
				bool bReset=false;
				
				// Overshoot is corrected by writing the target directly.
				if (isPositive && SliderValue >= m_targetSliderValue)
					bReset = true;
				
				if (!isPositive && SliderValue <= m_targetSliderValue)
					bReset = true;
				
				if (bReset)
				{
					m_slider.sliderValue = m_targetSliderValue;
					m_expanding = false;
					m_nextTime = 0f;
					m_expandRate = 0f;
					m_sign = 0;

				}
			}
		}
	}
	#endregion
}
