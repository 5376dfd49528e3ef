/*
 * Spawns the heal particle prefab under this object, kept stopped until a heal plays it.
 */
using UnityEngine;

public class PlayerHealFx : MonoBehaviour {
	
	private ParticleSystemController m_particle;

	void Awake()
	{
		Object p = Resources.Load("FX/Prefabs/FX_Heal");
		GameObject go = Instantiate(p) as GameObject;
		go.transform.parent = transform;
		go.transform.localPosition = Vector3.zero;
		m_particle = go.GetComponent<ParticleSystemController>();
		m_particle.Stop();
	}
	
	/// <summary>
	/// Stopping a running effect first makes each heal restart the particles from the beginning.
	/// </summary>
	void OnHeal(float p_hp)
	{
		if (m_particle.IsPlaying())
		{
			m_particle.Stop();
		}
			
		m_particle.Play();
	}
}
