/*
 * Before each render, turns the horizontal plane y = m_groundHeight, scaled by the soft-particle
 * factor, into clip space and publishes it to shaders as _GroundPlane.
 */
using UnityEngine;

[RequireComponent( typeof(Camera) )]
public class FakeSoftParticleCamera : MonoBehaviour
{
	public float m_groundHeight;
	public float m_globalSoftParticleFactor = 1f;
	
	void OnPreRender()
	{
		Matrix4x4 ViewProjInv = ( camera.projectionMatrix * camera.worldToCameraMatrix );
		Vector4 PlaneEq = ViewProjInv.transpose.inverse * new Vector4( 0, m_globalSoftParticleFactor, 0, -m_globalSoftParticleFactor * m_groundHeight );
		Shader.SetGlobalVector( "_GroundPlane", PlaneEq );
	}
}
