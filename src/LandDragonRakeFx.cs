/*
 * Slides a particle effect along its local forward axis at a speed of distance divided by
 * duration, then stops every child particle system once that duration has passed.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class LandDragonRakeFx : MonoBehaviour
{
    public float m_duration = 2;
    public float m_distance = 16;

    float m_rakeTime;
    float m_speed;
    ParticleSystem[] m_particles;

    void Awake()
    {
        m_particles = GetComponentsInChildren<ParticleSystem>();
    }

    void Start()
    {
        // With the defaults, 16 / 2 gives 8 units per second, so the object covers 16 units before
        // stopping.
        m_speed = m_distance / m_duration;
    }

    void StopParticles()
    {
        foreach (ParticleSystem pSys in m_particles)
        {
            if (pSys != null)
            {
                pSys.Stop();
            }
        }
    }

    void Update()
    {
        if (m_rakeTime > m_duration)
        {
            StopParticles();
            return;
        }

        m_rakeTime += Time.deltaTime;
        transform.Translate(Vector3.forward * Time.deltaTime * m_speed);
    }
}
