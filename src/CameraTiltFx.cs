/*
 * Rotates the camera's local rotation through three slerped phases. It goes from its starting
 * rotation to Euler(RiseUpAngle), then from wherever it is to Euler(FollowUpAngle), then back to
 * the rotation saved in OnPlay. Each phase runs m_time from 0 to 1 at its own step, and the period
 * properties set each step as 1 / period.
 */
using UnityEngine;

public class CameraTiltFx : CameraFx
{
	public Vector3 m_riseUpAngle = Vector3.zero;
	public Vector3 m_followAngle = Vector3.zero;

	public float m_riseUpStep;
	public float m_followStep;
	public float m_returnStep;
	
	private float m_time;
	
	public Vector3 RiseUpAngle
	{
		get{ return m_riseUpAngle; }
		set{ m_riseUpAngle = value; }
	}
	public Vector3 FollowUpAngle
	{
		get{ return m_followAngle; }
		set{ m_followAngle = value; }
	}
	
	public float RiseUpPeriod
	{
		get
		{
			float ret = 0f;
			// A zero step reads back as period 0 instead of dividing by zero.
			if( m_riseUpStep != 0f ) ret = 1f / m_riseUpStep;
			return ret;
		}
		set{ m_riseUpStep = 1f / value; }
	}
	public float FollowUpPeriod
	{
		get
		{
			float ret = 0f;
			if( m_followStep != 0f ) ret = 1f / m_followStep;
			return ret;
		}
		set{ m_followStep = 1f / value; }
	}
	public float ReturnPeriod
	{
		get
		{
			float ret = 0f;
			if( m_returnStep != 0f ) ret = 1 / m_returnStep;
			return ret;
		}
		set{ m_returnStep = 1f / value; }
	}
	
	private enum Phase{ RiseUp, Follow, Return }
	
	private Phase m_phase;
	
	private Quaternion m_originalRotation = Quaternion.identity;
	
	private Quaternion m_startRotation = Quaternion.identity;
	private Quaternion m_targetRotation = Quaternion.identity;
	
	protected override void Awake()
	{
		base.Awake();
		
		m_type = (int)Type.Rotation;
	}
	
	public override bool IsFinished ()
	{
		return m_phase == Phase.Return && m_time >= 1f;
	}
	
	protected override void OnUpdate (float p_deltaTime)
	{
		if( m_phase == Phase.RiseUp )
		{
			m_time += m_riseUpStep * p_deltaTime;
			// The Follow check below is a separate if, so the switching frame already advances the
			// follow phase, and leftover rise-up time is dropped.
			if( m_time >= 1f )
			{
				m_time = 0f ;
				m_startRotation = transform.localRotation;
				m_targetRotation = Quaternion.Euler( m_followAngle );
				m_phase = Phase.Follow; 
			}
		}
		if( m_phase == Phase.Follow )
		{
			m_time += m_followStep * p_deltaTime;
			if( m_time >= 1f )
			{
				m_time = 0f;
				m_startRotation = transform.localRotation;
				m_targetRotation = m_originalRotation;
				m_phase = Phase.Return;
			}
		}
		else if( m_phase == Phase.Return )
		{
			m_time += m_returnStep * p_deltaTime;
		}
		
		// Unity's Slerp clamps its parameter, so m_time overshooting 1 in the last Return frame
		// still lands exactly on the original rotation.
		transform.localRotation = Quaternion.Slerp( m_startRotation, m_targetRotation, m_time );
	}
	
	protected override void OnPlay ()
	{
		// The rise-up target is an absolute local rotation, not an offset from the starting one.
		m_targetRotation = Quaternion.Euler( m_riseUpAngle );
		
		m_originalRotation = m_startRotation = transform.localRotation;
		
		m_phase = Phase.RiseUp;
		m_time = 0f;
	}
	
	protected override void OnInterrupted ()
	{
		transform.localRotation = m_originalRotation;
	}
}
