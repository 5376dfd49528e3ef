/*
 * Drives a two-layer health bar from a PlayerData's HpPercent. Each LateUpdate compares the
 * current percent with the last one. On a loss the foreground jumps to the new value while the
 * background is only given it as a target; on a gain the roles swap. Assigning WatchingData snaps
 * both sliders to the current value, and the slider setters and enable hooks keep the sliders'
 * enabled state in step with this component.
 */
using UnityEngine;

public class DamageBarBehavior : MonoBehaviour
{
	/// <summary>
	/// Positive health below this fraction is shown at this value so a sliver stays visible; zero
	/// stays zero.
	/// </summary>
	protected static float m_smallHealth = 0.0275f;
	
	public SliderSmoothExpand ForegroundSlider
	{
		set
		{
			m_foregroundSlider = value;
			if (m_foregroundSlider != null)
			{
				m_foregroundSlider.enabled = true;
			}
		}
	}
	public SliderSmoothExpand BackgroundSlider
	{
		set
		{
			m_backgroundSlider = value;
			if (m_backgroundSlider != null)
			{
				m_backgroundSlider.enabled = true;
			}
		}
	}
	
	protected SliderSmoothExpand m_foregroundSlider;
	protected SliderSmoothExpand m_backgroundSlider;
	protected PlayerData m_watchingData;
	/// <summary>
	/// Last shown percent, after the small-health clamp.
	/// </summary>
	protected float m_prevValue;
	
	public PlayerData WatchingData
	{
		get
		{
			return m_watchingData;
		}
		set
		{
			m_watchingData = value;
			if (value == null)
			{
				return;
			}
			m_prevValue = m_watchingData.HpPercent;
			float smallestValue;
			if (m_foregroundSlider != null)
			{
				smallestValue = m_prevValue;
				m_foregroundSlider.TargetSliderValue = smallestValue;
				m_foregroundSlider.SliderValue = smallestValue;
			}
			if (m_backgroundSlider != null)
			{
				smallestValue = m_prevValue;
				m_backgroundSlider.TargetSliderValue = smallestValue;
				m_backgroundSlider.SliderValue = smallestValue;
			}
		}
	}
	
	protected virtual void Awake()
	{
	}
	
	protected virtual void OnDestroy()
	{
	}
	
	protected virtual void OnEnable()
	{
		if (m_foregroundSlider != null)
		{
			m_foregroundSlider.enabled = true;
		}
		if (m_backgroundSlider != null)
		{
			m_backgroundSlider.enabled = true;
		}
	}
	protected virtual void OnDisable()
	{
		if (m_foregroundSlider != null)
		{
			m_foregroundSlider.enabled = false;
		}
		if (m_backgroundSlider != null)
		{
			m_backgroundSlider.enabled = false;
		}
	}

    protected virtual void LateUpdate()
    {
        if (m_watchingData == null    || 
            m_foregroundSlider == null || 
            m_backgroundSlider == null)
        {
            return;
        }
        float percent = m_watchingData.HpPercent;
        if (percent.CompareTo(m_smallHealth) < 0 && percent > 0f) 
		{ 
			percent = m_smallHealth; 
		}
        
		// Example: with a previous value of 0.5 and health falling to 0.3, the foreground's value
		// and target become 0.3, and the background's target becomes 0.3 while its value stays at
		// 0.5.
		bool hasValueChanged = Mathf.Abs(m_prevValue - percent) > SliderSmoothExpand.epsilon;
		
		if (hasValueChanged)
        {
            float smallestValue;
            // These branches compare with the raw HpPercent, while m_prevValue holds the clamped
            // value.
            if (m_prevValue > m_watchingData.HpPercent)
			{
                SliderSmoothExpand temp = m_backgroundSlider;
                smallestValue = percent;
                m_foregroundSlider.TargetSliderValue = smallestValue;
                m_foregroundSlider.SliderValue = smallestValue;
                temp.TargetSliderValue = smallestValue;
			}
			else if(m_prevValue < m_watchingData.HpPercent)
			{
                SliderSmoothExpand temp = m_foregroundSlider;
                smallestValue = percent;
                m_backgroundSlider.TargetSliderValue = smallestValue;
                m_backgroundSlider.SliderValue = smallestValue;
                temp.TargetSliderValue = smallestValue;
			}
        }
        m_prevValue = percent;
    }
}
