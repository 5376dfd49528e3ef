/*
 * Destroys its GameObject once its effects finish. Start gathers child particle systems and legacy
 * emitters; if there are none, it schedules destruction after m_duration and disables itself.
 * Otherwise Update checks each frame and destroys the object when no active child is still alive
 * or emitting.
 */
using UnityEngine;

public class SelfDestroy : MonoBehaviour {

	public	float	m_duration	= 1.0f;
	
    ParticleSystem[] m_particlesSystem;
    ParticleEmitter[] m_legacyEmitters;

	// Use this for initialization
	void Start () {
		m_particlesSystem	= this.gameObject.GetComponentsInChildren<ParticleSystem>();
        m_legacyEmitters    = this.gameObject.GetComponentsInChildren<ParticleEmitter>();
        // GetComponentsInChildren returns an empty array rather than null, so the Length checks
        // decide which path is taken.
        if ((m_particlesSystem != null && m_particlesSystem.Length > 0) || (m_legacyEmitters != null && m_legacyEmitters.Length > 0))
            this.enabled		= true;
        else 
        {
            Destroy(this.gameObject, m_duration);
            this.enabled		= false;
        }

	}
	
	// Update is called once per frame
	void Update () 
	{
		if (m_particlesSystem == null && m_legacyEmitters == null)
        {
			Destroy (this.gameObject);
			return;
		}

        bool active = false;
        if(m_particlesSystem != null){
            foreach (ParticleSystem pSystem in m_particlesSystem) {
                if(pSystem != null && pSystem.gameObject.active && pSystem.IsAlive())
                {
                    active = true;
                    break;
                }
            }
        }
        
        if(m_legacyEmitters != null){
            foreach (ParticleEmitter lEmitter in m_legacyEmitters) {
                // Legacy emitters count while emitting or still holding particles.
                if(lEmitter != null && lEmitter.gameObject.active && 
                        (lEmitter.emit || lEmitter.particleCount > 0))
                {
                    active = true;
                    break;
                }
            }
        }
        // A single live system or emitter keeps the object for another frame, while destroyed
        // (null) children are skipped.
        if(!active)
            Destroy(this.gameObject);
	}
}
