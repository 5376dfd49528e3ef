/*
 * Serializable skill settings for a super attack, with sprite names, a stun time and a momentum
 * gauge that is held only in memory and reported through callbacks.
 */
using UnityEngine;
using System;

[Serializable]
public class SuperAttackData : SkillData
{
	private float m_momentum = 0;
	
	[SerializeField]
	private string m_frameSprite = string.Empty;

    [SerializeField]
    private string m_glowSprite  = string.Empty;
    
	[SerializeField]
	private string m_sliderSprite = string.Empty;
	
	[SerializeField]
	private float m_stunTime = 4f;
	
	public string frameSprite
	{
		get
		{
			return m_frameSprite;
		}
	}

    public string glowSprite
    {
        get
        {
            return m_glowSprite;
        }
    }

	public string sliderSprite
	{
		get
		{
			return m_sliderSprite;
		}
	}

	public float stunTime
	{
		get
		{
			return m_stunTime;
		}
	}
	
	public float momentum
	{
		get
		{
			return m_momentum;
		}
		
		set
		{
			float previousMomentum = m_momentum;
			
			m_momentum = value;
			
			// Clamped to 0..1. The full callback fires only on crossing to full: 0.95 plus 0.1
			// clamps to 1 and fires, while setting 1 again when already full does not. The update
			// callback fires on every set.
			m_momentum = Mathf.Clamp01( m_momentum );
			
			if( previousMomentum < 1f && m_momentum >= 1f )  {
				
				if( null != onMomentumFullCallback ) {
				
					onMomentumFullCallback();
				}
			}
			
			if( null != onMomentumUpdateCallback ) {
			
				onMomentumUpdateCallback( m_momentum );
			}
		}
	}
	
	public Action	  onMomentumFullCallback { get; set; }
	public Action<float> onMomentumUpdateCallback { get; set; }		
}
