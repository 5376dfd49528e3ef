/*
 * Pushes the camera's field of view out by Amplitude and back as one half sine wave: m_rad climbs
 * from 0 to π at π / Period per second, so the peak comes at Period / 2 and the effect ends after
 * Period seconds.
 */
using UnityEngine;

public class CameraRecoilFx : CameraFx
{
	private float m_rad;

	private float m_angularVel;
	
	public float m_amplitude;
	public float Amplitude
	{
		get{ return m_amplitude; }
		set{ m_amplitude = value; }
	}

	private float m_startFov;
	
	public float Period
	{
		set
		{
			m_angularVel = Mathf.PI / value;
		}
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		m_type = (int)Type.FOV;
	}

	public override bool IsFinished ()
	{
		return m_rad >= Mathf.PI;
	}
	
	protected override void OnInterrupted ()
	{
		gameObject.camera.fov = m_startFov;
	}
	
	protected override void OnPlay ()
	{
		m_rad = 0f;
		m_startFov = gameObject.camera.fov;
	}
	
	protected override void OnUpdate (float p_deltaTime)
	{
		m_rad += m_angularVel * p_deltaTime;
		m_rad = Mathf.Min( m_rad, Mathf.PI );
		
		gameObject.camera.fov = m_startFov + Mathf.Sin( m_rad ) * m_amplitude;
	}
}
