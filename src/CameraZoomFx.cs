/*
 * Eases the camera's field of view from its value at play to TargetFov with SmoothStep. m_time
 * rises by 1 / Period per second and is clamped at 1, and an interruption restores the starting
 * field of view.
 */
using UnityEngine;

public class CameraZoomFx : CameraFx
{

	private float m_step;
	
	public float m_targetFov;
	public float TargetFov
	{
		get{ return m_targetFov; }
		set{ m_targetFov = value; }
	}
	
	public float Period
	{
		set{ m_step = 1f / value; }
	}

	private float m_startFov;
	private float m_time;
	
	protected override void Awake()
	{
		base.Awake();
		
		m_type = (int)Type.FOV;
	}
	
	public override bool IsFinished ()
	{
		return m_time >= 1f;
	}
	
	protected override void OnInterrupted ()
	{
		gameObject.camera.fov = m_startFov;
	}
	
	protected override void OnPlay ()
	{
		m_startFov = gameObject.camera.fov;

		m_time = 0f;
	}
	
	protected override void OnUpdate (float p_deltaTime)
	{
		m_time += m_step * p_deltaTime;
		m_time = Mathf.Min( m_time, 1f );
		
		gameObject.camera.fov = Mathf.SmoothStep( m_startFov, m_targetFov, m_time );
	}
}
