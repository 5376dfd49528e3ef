/*
 * Shakes this transform around its starting local position for a set duration. Play picks a random
 * target offset within the amplitude; Update then moves out and back along a half sine wave, picks
 * a new target each time the wave ends, and optionally shrinks the amplitude so it fades to zero
 * by the end. Disabling always puts the transform back at its start.
 */
using UnityEngine;

public class ShakeFx : MonoBehaviour
{
	[SerializeField]
	private float m_frequency = 0.0f;
	
	[SerializeField]
	private Vector3 m_amplitude = Vector3.zero; // amount of shaking magnitude
	
	private Vector3 m_currentAmplitude = Vector3.zero;
	private Vector3 m_variant = Vector3.zero ;
	
	[SerializeField]
	private float m_duration = 0.0f;
	
	[SerializeField]
	private bool m_smoothFade = true;
	
	private float m_rad = 0.0f;
	private float m_angleStep = 0.0f;
	
	private float m_time = 0.0f;
	
	private float m_timeSinceLastRand = 0.0f;
	
	private Vector3 m_startPos = Vector3.zero;
	
	private Vector3 m_targetPos = Vector3.zero;
	
	public Vector3 Amplitude
	{
		get { return m_amplitude; }
		set { m_amplitude = value; }
	}
	
	public float Duration
	{
		get { return m_duration; }
		set { m_duration = value; }
	}
	
	public float Frequency
	{
		get { return m_frequency; }
		// The angle covers pi radians per swing, so one swing lasts 1/frequency seconds; frequency
		// 4 gives 0.25 s.
		set { m_frequency = value; m_angleStep = m_frequency*Mathf.PI; }
	}
	
	public bool SmoothFade
	{
		get { return m_smoothFade; }
		set { m_smoothFade = value; }
	}
	
	void Awake()
	{
		enabled = false;
		
		m_startPos = transform.localPosition;
	}
	
	void RandomNextPos()
	{
		m_targetPos.x = Random.Range(-m_currentAmplitude.x, m_currentAmplitude.x);
		m_targetPos.y = Random.Range(-m_currentAmplitude.y, m_currentAmplitude.y);
		m_targetPos.z = Random.Range(-m_currentAmplitude.z, m_currentAmplitude.z);
	}
	
	public bool IsFinished() { return (m_time >= m_duration); }
	
	void OnEnable()
	{
		// Runs the setter again so a value set in the inspector also updates m_angleStep.
		Frequency = m_frequency;
	}
	
	void OnDisable()
	{
		transform.localPosition = m_startPos;
		transform.localRotation = Quaternion.identity;
	}
	
	/// <summary>
	/// Play this shake Fx
	/// </summary>
	public void Play()
	{
		m_time = 0.0f;
		m_timeSinceLastRand = 0.0f;
		
		transform.localPosition = m_startPos;
		
		// Amplitude lost per second, so the fade reaches zero at the end; amplitude (2,0,0) over 1
		// s loses 2 per second.
		m_variant = m_amplitude / m_duration;
		m_currentAmplitude = m_amplitude;

		RandomNextPos();
		
		enabled = true;
	}
	
	protected void Update()
	{
		float dt = Time.deltaTime;
		
		// skip shaking if the time is paused.
		if( Time.timeScale.Equals(0.0f) )
			return;
		
		// Undoes the time scale so the shake speed ignores slow motion; 0.008 s at scale 0.5
		// becomes 0.016 s.
		dt /= Time.timeScale;
		
		m_rad += m_angleStep * dt;
		// Clamping at pi makes the sine end at zero, so the swing lands back on the start
		// position.
		m_rad = Mathf.Min(m_rad, Mathf.PI);
		
		Vector3 pos = transform.localPosition;
		
		float sinRad = Mathf.Sin(m_rad);
		pos.x = m_startPos.x + sinRad * m_targetPos.x;
		pos.y = m_startPos.y + sinRad * m_targetPos.y;
		pos.z = m_startPos.z + sinRad * m_targetPos.z;

		transform.localPosition = pos;
		
		m_time += dt;
		m_timeSinceLastRand += dt;

		if(m_rad >= Mathf.PI)
		{
			if(m_smoothFade)
			{
				// Shrinks by the time this swing took; at a fade rate of 2 per second, a 0.25 s
				// swing loses 0.5.
				m_currentAmplitude -= m_variant * m_timeSinceLastRand;
			}
			
			// reset to the starting point when about to shake to another direction
			transform.localPosition = m_startPos;
			
			m_rad = 0.0f;
			m_timeSinceLastRand = 0.0f;
			RandomNextPos();
		}
		
		if(IsFinished())
		{
			transform.localPosition = m_startPos;
			
			enabled = false;
		}
	}
}
