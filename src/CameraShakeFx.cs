/*
 * CameraShakeData only holds shake settings and disables itself on Awake. CameraShakeFx offsets
 * the camera's local position in repeated half-sine bumps, each toward a random point within the
 * current amplitude on each axis. It returns to the start position between bumps and when the
 * duration ends.
 */
using UnityEngine;

public class CameraShakeData : MonoBehaviour
{
	public float frequency;
	public float duration;
	public float delay;
	public string referenceName = string.Empty;
	
	public Vector3 amplitude = Vector3.zero;
	
	public bool smoothFade = true;
	
	void Awake()
	{
		enabled = this.enabled = false;
	}
}

public class CameraShakeFx : CameraFx
{
	public float m_frequency;
	public float m_duration;
	
	private float m_rad;
	private float m_angleStep;
	private float m_time;
	private float m_timeSinceLastRand;
	
	public Vector3 m_amplitude = Vector3.zero;
	private Vector3 m_currentAmplitude = Vector3.zero;
	
	private Vector3 m_variant = Vector3.zero;
	
	public bool m_smoothFade = true;
	
	public Vector3 Amplitude
	{
		get{ return m_amplitude; }
		set{ m_amplitude = value; }
	}
	public float Duration
	{
		get{ return m_duration; }
		set{ m_duration = value; }
	}
	public float Frequency
	{
		get{ return m_frequency; }
		set
		{
			m_frequency = value;
			// One bump runs m_rad from 0 to π, so it lasts 1 / frequency seconds.
			m_angleStep = m_frequency * Mathf.PI;
		}
	}
	public bool SmoothFade
	{
		get{ return m_smoothFade; }
		set{ m_smoothFade = value; }
	}

	private Vector3 m_startPos = Vector3.zero;
	private Vector3 m_targetPos = Vector3.zero;

	protected override void Awake()
	{
		base.Awake();

		m_type = (int)Type.Position;
	}

	private void RandomNextPos()
	{
		m_targetPos.x = Random.Range( -m_currentAmplitude.x, m_currentAmplitude.x );
		m_targetPos.y = Random.Range( -m_currentAmplitude.y, m_currentAmplitude.y );
		m_targetPos.z = Random.Range( -m_currentAmplitude.z, m_currentAmplitude.z );
	}
	
	public override bool IsFinished ()
	{
		return m_time >= m_duration;
	}

	void OnEnable()
	{
		// Recomputes m_angleStep from the serialized frequency, since assigning the field directly
		// skips the setter.
		Frequency = m_frequency;	// for Editor
	}

	protected override void OnInterrupted ()
	{
		transform.localPosition = m_startPos;
	}
	
	protected override void OnPlay ()
	{
		m_time = 0f;
		m_timeSinceLastRand = 0f;

		m_startPos = transform.localPosition;

		// Amplitude lost per second, so a smooth fade reaches zero at the end of the duration.
		m_variant = m_amplitude / m_duration;
		
		m_currentAmplitude = m_amplitude;
		RandomNextPos();
	}
	
	protected override void OnUpdate (float p_deltaTime)
	{
		m_rad += m_angleStep * p_deltaTime;
		m_rad = Mathf.Min( m_rad, Mathf.PI );
		
		Vector3 tmpPos = transform.localPosition;
		float ret = Mathf.Sin(m_rad);
		tmpPos.x = m_startPos.x + ret * m_targetPos.x;
		tmpPos.y = m_startPos.y + ret * m_targetPos.y;
		tmpPos.z = m_startPos.z + ret * m_targetPos.z;
		
		transform.localPosition = tmpPos;
		
		m_time += p_deltaTime;
		m_timeSinceLastRand += p_deltaTime;
		if( m_rad >= Mathf.PI )
		{
			if( m_smoothFade )
			{
				// Example: amplitude (1,0,0), duration 2 and frequency 4 give 0.25 s bumps, each
				// cutting x by 0.125, so x reaches 0 after 8 bumps.
				m_currentAmplitude -= m_variant * m_timeSinceLastRand;
			}
			transform.localPosition = m_startPos;
			m_rad = 0f;
			
			m_timeSinceLastRand = 0f;
			RandomNextPos();
		}
		// Restores the start position on the last frame, since the final bump may end part-way
		// through.
		if( IsFinished() ) 
		{
			transform.localPosition = m_startPos;
		}
	}
}
