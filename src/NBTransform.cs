using UnityEngine;


/// <summary>
/// Transform data for serialization.
/// </summary>
public class NBTransform
{
	private Vector3		m_position;
	private Quaternion	m_rotation;
	private Vector3		m_scale;

	/// <summary>
	/// Gets or sets the position.
	/// </summary>
	public Vector3 Position	{ get { return m_position; } set { m_position = value; } }
	/// <summary>
	/// Gets or sets the rotation.
	/// </summary>
	public Quaternion Rotation	{ get { return m_rotation; } set { m_rotation = value; } }
	/// <summary>
	/// Gets or sets the scale.
	/// </summary>
	public Vector3 Scale	{ get { return m_scale; } set { m_scale = value; } }

	/// <summary>
	/// Sets the rotation from a Vector4.
	/// </summary>
	public void SetRotation(Vector4 p_rotation)
	{
		// Components are copied as given, without normalizing.
		m_rotation.x = p_rotation.x;
		m_rotation.y = p_rotation.y;
		m_rotation.z = p_rotation.z;
		m_rotation.w = p_rotation.w;
	}

	/// <summary>
	/// Copies the specified transforms data to this instance.
	/// </summary>
	public void CopyFromTransform(Transform p_transform)
	{
		// A null source leaves the stored values unchanged.
		if (null == p_transform)
		{ return; }

		// Position and rotation are taken in world space but scale is local; CopyToTransform
		// mirrors this, so reparenting between copy and restore changes the resulting size.
		m_position = p_transform.position;
		m_rotation = p_transform.rotation;
		m_scale = p_transform.localScale;
	}

	/// <summary>
	/// Copies the specified transforms data to this instance.
	/// </summary>
	public void CopyFromTransform(NBTransform p_nbTransform)
	{
		if (null == p_nbTransform)
		{ return; }

		m_position = p_nbTransform.Position;
		m_rotation = p_nbTransform.Rotation;
		m_scale = p_nbTransform.Scale;
	}

	/// <summary>
	/// Copies this object's transform data to the specified target transform.
	/// </summary>
	public void CopyToTransform(Transform p_transform)
	{
		// A null target is a no-op.
		if (null == p_transform)
		{ return; }
		
		p_transform.position = m_position;
		p_transform.rotation = m_rotation;
		p_transform.localScale = m_scale;
	}
}
