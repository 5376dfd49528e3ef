/*
 * Spawns the life steal particle prefab under this object, with local position and rotation
 * zeroed, and replays it on demand.
 */
using UnityEngine;

public class PlayerLifeStealFx : MonoBehaviour {
	
	private ParticleSystemController m_particle;

	void Awake()
	{
		Object p = Resources.Load("FX/Prefabs/FX_LifeSteal");			
		GameObject go = Instantiate(p) as GameObject;
		
		go.transform.parent = transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		
		m_particle = go.GetComponent<ParticleSystemController>();
			
		m_particle.Stop();
	}
	
	/// <summary>
	/// Stops a running effect before playing so repeated calls restart it.
	/// </summary>
	public void Play()
	{
		if (m_particle.IsPlaying())
		{
			m_particle.Stop();
		}

		m_particle.Play();
	}
}
