/*
 * Floating number label that shows a start value and holds it for a quarter of the display period.
 * It then counts toward a final value while fading, and deactivates itself when its timer ends.
 * Timing comes from the queued animation's length and from an NBTimer added in Awake, whose
 * CountDown calls are given method names as strings.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
[RequireComponent(typeof(UILabel))]
public class DamageValue : MonoBehaviour
{
	protected UILabel m_lable;
	protected NBTimer m_timer;
	protected int m_finalValue;
	protected float m_displayTime;
	protected float m_countStep;
	protected float m_value;
	protected bool m_startCount;  //for increment text animation.
	protected float m_fadeStep;
	protected AnimationState m_playingAnim;
	protected float m_initialValueHoldTime = 0.3f;
	protected string m_prefix = string.Empty;
	
	public void Show(int p_value, int p_finalValue, Vector3 p_position, float p_period, Color p_color, string p_animation, string p_prefix)
	{	
		gameObject.SetActiveRecursively(true);
		
		if (p_animation != string.Empty)
		{
			animation.Stop();
			m_playingAnim = animation.CrossFadeQueued(p_animation, 0);
		}
		
		p_position.z = 0;
		m_prefix = p_prefix;
		m_value = p_value;
		m_lable.text = m_prefix + p_value.ToString();
		m_lable.transform.parent.position = p_position;
		m_lable.color = p_color;
		m_finalValue = p_finalValue;
		// Display time is the animation's length; the count and fade fill what remains after the
		// hold.
		m_displayTime = m_playingAnim.length;
		m_initialValueHoldTime = p_period * 0.25f;
		
		m_startCount = false;
		m_timer.CountDown(m_initialValueHoldTime, "OnFinishDisplayInitalValue");
    }
	
	protected void OnFinishDisplayInitalValue()
	{
		float countingTime = (m_displayTime - m_initialValueHoldTime);
		// Counting runs over half the remaining time. Example: a length of 1.0 and a period of 0.5
		// give a 0.125 s hold and 0.875 s left; counting from 10 to 50 then steps about 91 per
		// second and finishes in about 0.44 s.
		m_countStep = (m_finalValue - m_value)/(countingTime * 0.5f);
		m_startCount = true;
		m_fadeStep = (m_lable.color.a * 1.25f)/(countingTime);
		m_timer.CountDown(countingTime, "OnTimeUp");
	}
	
	protected void OnTimeUp()
	{
		gameObject.SetActiveRecursively(false);
	}
	
	/// <summary>
	/// Enabling or disabling the component while the object stays active resumes or pauses the
	/// timer and animation; the container's Pause relies on this.
	/// </summary>
	protected void OnEnable()
	{
		if (gameObject.active)
		{
			m_timer.Pause(false);
		}
		if (m_playingAnim != null)
		{
			m_playingAnim.enabled = true;
			m_playingAnim.speed = 1;
		}
	}
	
	protected void OnDisable()
	{
		if (gameObject.active)
		{
			m_timer.Pause(true);
		}
		if (m_playingAnim != null)
		{
			m_playingAnim.enabled = false;
			m_playingAnim.speed = 0;
		}
	}
	
	protected void Awake()
	{
		m_lable = gameObject.GetComponent<UILabel>() as UILabel;
		m_timer = gameObject.AddComponent<NBTimer>();
		m_timer.IsRealtime = false;		
	}
	
	protected void Update()
	{
		if (m_startCount)
		{
			m_value += m_countStep*Time.deltaTime;
			// Clamps to the final value from whichever side the count approaches, so it never
			// overshoots.
			if(m_countStep >= 0)
			{
				if (m_value >= m_finalValue)
				{
					m_value = m_finalValue;
				}
			}
			else
			{
				if (m_value < m_finalValue)
				{
					m_value = m_finalValue;
				}
			}
			
			if (m_timer.Ratio <= 0.25f)
			{
				Color c = m_lable.color;
				c.a -= m_fadeStep*Time.deltaTime;
				m_lable.color = c;
			}
			m_lable.text = m_prefix + ((int)m_value).ToString();
		}
	}
	
	
}
