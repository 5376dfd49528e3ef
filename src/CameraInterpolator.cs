/*
 * Moves the camera from the position, rotation and field of view it has when play begins to the
 * stored targets, in either local or world space. CameraFx calls OnPlay after the delay to record
 * the start values. OnUpdate then advances m_lerp each frame by Speed times the frame time until
 * IsFinished sees it reach 1. Its type sets all three flags and it cannot be interrupted, so any
 * overlapping effect is blocked from starting while it plays.
 */
using UnityEngine;

public class CameraInterpolator : CameraFx
{	
	private Vector3 m_startPos = Vector3.zero;
	private Vector3 m_targetPos = Vector3.zero;
	
	private Quaternion m_startRot = Quaternion.identity;
	private Quaternion m_targetRot = Quaternion.identity;

	private float m_startFov;
	private float m_targetFov;

	private float m_lerp;
	private float m_step;
	
	private bool m_transformLocal;
	
	public Vector3 TargetPos
	{
		get{ return m_targetPos; }
	}
	public Quaternion TargetRot
	{
		get{ return m_targetRot; }
	}
	public Transform TargetTransform
	{
		// Reads local or world values depending on TransformLocal at the moment of assignment, so
		// set TransformLocal first.
		set
		{
			if( m_transformLocal )
			{
				m_targetPos = value.localPosition;
				m_targetRot = value.localRotation;
			}
			else
			{
				m_targetPos = value.position;
				m_targetRot = value.rotation;
			}
		}
	}
	public float TargetFov
	{
		get{ return m_targetFov; }
		set{ m_targetFov = value;	}
	}
	
	/// <summary>
	/// Fraction of the move covered per second: Speed 0.5 takes two seconds.
	/// </summary>
	public float Speed
	{
		get{ return m_step; }
		set{ m_step = value; }
	}
	
	public bool TransformLocal
	{
		get{ return m_transformLocal; }
		set{ m_transformLocal = value; }
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		// Other effects that touch position, rotation or FOV can't start while this one plays.
		interuptable = false;
		
		m_type = (int)Type.Position | 
			(int)Type.Rotation |
			(int)Type.FOV;
	}
	
	public override bool IsFinished()
	{
		return m_lerp >= 1f;
	}
	
	protected override void OnInterrupted ()
	{
		// Interruption snaps to the targets rather than back to the start values.
		if( m_transformLocal )
		{
			transform.localPosition = m_targetPos;
			transform.localRotation = m_targetRot;
		}
		else
		{
			transform.position = m_targetPos;
			transform.rotation = m_targetRot;
		}
		camera.fov = m_targetFov;
	}
	
	protected override void OnPlay ()
	{
		// Save start infomation of transformation.
		if( m_transformLocal )
		{
			m_startPos = transform.localPosition;
			m_startRot = transform.localRotation;
		}
		else
		{
			m_startPos = transform.position;
			m_startRot = transform.rotation;
		}

		m_startFov = camera.fov;
		
		m_lerp = 0f;
		
		Dbg.Log(ToString() ,Dbg.NBLogType.COMMON_LOG);
	}
	
	protected override void OnUpdate (float p_deltaTime)
	{
		m_lerp += m_step * p_deltaTime;
		// Clamping keeps the final frame exactly on the targets; with Speed 0.5 and 0.1 s frames,
		// m_lerp grows 0.05 per frame and reaches 1 after 20 frames.
		m_lerp = Mathf.Min( m_lerp, 1f );
		
		// Position and rotation part.
		if( m_transformLocal )
		{
			transform.localPosition = Vector3.Lerp( m_startPos, m_targetPos, m_lerp );
			transform.localRotation = Quaternion.Slerp( m_startRot, m_targetRot, m_lerp );
		}
		else
		{
			transform.position = Vector3.Lerp( m_startPos, m_targetPos, m_lerp );
			transform.rotation = Quaternion.Slerp( m_startRot, m_targetRot, m_lerp );
		}
		
		// FOV part.
		camera.fov = Mathf.Lerp( m_startFov, m_targetFov, m_lerp );
	}

    public override string ToString()
    {
        return string.Format("[CameraInterpolator: TargetPos={0}, TargetRot={1}, TargetFov={2}, Speed={3}, TransformLocal={4}, StartPos={5}, StartRot={6}, StartFov={7}]", TargetPos, TargetRot, TargetFov, Speed, TransformLocal, m_startPos, m_startRot, m_startFov);
    }
}
