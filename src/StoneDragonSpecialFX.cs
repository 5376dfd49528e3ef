/*
 * Creates the stone dragon's particle effects once in Awake and plays them on demand: two eye-gaze
 * instances attached to the head, and one shattered effect reused for every explosion.
 */
using UnityEngine;

/// <summary>
/// Special FX of the stone dragon AI
/// </summary>
public class StoneDragonSpecialFX : MonsterSpecialFx {
	public GameObject m_fxEyeGazePrefab;
	public GameObject m_fxShatteredPrefab;
	
	private ParticleSystemController m_fxRightEyeGaze;
	private ParticleSystemController m_fxLeftEyeGaze;
	
	private ParticleSystemController m_fxShattered;
	
	private Transform m_head;
	
	protected override void Awake ()
	{
		m_head = transform.FindInHierarchy("Mob12 Head");
		
		// The two gaze instances differ only in local z, -0.3 and 0.3, placing one on each side of
		// the head.
		GameObject fxLeftEyeGaze = Instantiate( m_fxEyeGazePrefab ) as GameObject;
		fxLeftEyeGaze.transform.parent = m_head;
		fxLeftEyeGaze.transform.localPosition = new Vector3( -0.47f, 0.57f, -0.3f );
		m_fxLeftEyeGaze = fxLeftEyeGaze.GetComponent<ParticleSystemController>();
		
		GameObject fxRightEyeGaze = Instantiate( m_fxEyeGazePrefab ) as GameObject;
		fxRightEyeGaze.transform.parent = m_head;
		fxRightEyeGaze.transform.localPosition = new Vector3( -0.47f, 0.57f, 0.3f );
		m_fxRightEyeGaze = fxRightEyeGaze.GetComponent<ParticleSystemController>();
		
		GameObject fxShattered = Instantiate( m_fxShatteredPrefab ) as GameObject;
		m_fxShattered = fxShattered.GetComponent<ParticleSystemController>();
		
		base.Awake();
	}
	
	private void OnEyeGaze()
	{
		// Unity's bool conversion of a Transform also treats a destroyed head as missing; with no
		// head, neither gaze effect plays.
		if( !m_head )
		{
			return;
		}
		
		// NOTE: play gaze FX on right nd left side to fix the 'blocked by spear/shield' issue
		if( m_fxRightEyeGaze )
		{
			m_fxRightEyeGaze.Play();
		}
		
		if( m_fxLeftEyeGaze )
		{
			m_fxLeftEyeGaze.Play();
		}
	}
	
	public void OnExplode( Vector3 position )
	{
		// The single shattered instance is moved on each call, so a second explosion reuses the
		// same effect instead of creating another.
		m_fxShattered.transform.position = position;
        m_fxShattered.Play();
	}
}
