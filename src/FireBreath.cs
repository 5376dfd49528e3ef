/*
 * Flame-breath hitbox whose trigger collider is switched on and off by a cooldown timer to pace
 * damage. Emit starts the particles and arms the collider after m_timeToTarget. Each trigger with
 * an object sharing the target's tag turns the collider off again and restarts the timer with the
 * clamped damage interval. Stop only disables the component, and OnDisable does the actual
 * teardown of timer, particles and collider.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(BoxCollider))]
public class FireBreath : MonoBehaviour
{
    protected Transform m_root;
    protected Transform m_target;

    protected GameObject m_flameThrowerFx;

    protected NBTimer m_coolDownTimer;
    protected float m_coolDownTime;
    protected ParticleSystem[] m_flameParticles;

    [SerializeField] protected float m_damageInterval = 0.8f;
    [SerializeField] protected float m_minDamageInterval = 0.3f;
    [SerializeField] protected float m_timeToTarget = 0.7f;
    [SerializeField] protected float m_damageMultiplier = 0.2f;

    protected bool m_emitting = true;

    public bool isEmitting { get { return m_emitting; } }
	
    protected virtual void Awake()
    {
        m_flameParticles = gameObject.GetComponentsInChildren<ParticleSystem>();
        StopFlame();

        m_coolDownTimer = gameObject.AddComponent<NBTimer>();
        m_coolDownTimer.Name = "Fire Breath Cool Down";

        rigidbody.isKinematic = true;
        rigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;
        collider.enabled = false;

        m_emitting = false;
    }

    protected virtual void OnEnable()
    {
        if (!m_emitting) {
            StopFlame();
        }
    }

    protected virtual void OnDisable()
    {
        if (null != m_coolDownTimer) {
            m_coolDownTimer.Stop();
        }
        StopFlame();
        collider.enabled = false;
        m_emitting = false;
    }

    public virtual void Emit(Transform p_root, Transform p_target)
    {
        m_root = p_root;
        m_target = p_target;
        // Keeps the repeat interval between m_minDamageInterval and 2 seconds: 0.8 stays 0.8, 0.1
        // becomes 0.3, and 3 becomes 2.
        m_coolDownTime = Mathf.Clamp(m_damageInterval, m_minDamageInterval, 2.0f);

        // The first hit is only possible after m_timeToTarget, when OnCoolDownFinished enables the
        // collider.
        m_coolDownTimer.CountDown(m_timeToTarget, OnCoolDownFinished);

        EmitFlame();
        collider.enabled = false;
        // Set before enabling the component so OnEnable does not stop the flame that was just
        // started.
        m_emitting = true;

        enabled = true;
    }

    public virtual void Stop()
    {
        enabled = false;
    }

    protected virtual void OnTriggerEnter(Collider p_other)
    {
        // Comparing tags rather than the object itself lets any collider with the target's tag
        // take the hit.
        if (p_other.tag == m_target.tag) {
            collider.enabled = false;
            m_coolDownTimer.CountDown(m_coolDownTime, OnCoolDownFinished);
        }
    }

    protected void OnCoolDownFinished()
    {
        collider.enabled = true;
    }

    protected virtual void Update()
    {
    }

    protected void EmitFlame()
    {
        if (m_flameParticles == null) {
            return;
        }

        for (int i = 0; i < m_flameParticles.Length; ++i) {
            if (null != m_flameParticles[i]) {
                m_flameParticles[i].Play();
            }
        }
    }

    protected void StopFlame()
    {
        if (m_flameParticles == null) {
            return;
        }

        for (int i = 0; i < m_flameParticles.Length; ++i) {
            if (null != m_flameParticles[i]) {
                m_flameParticles[i].Stop(true);
            }
        }
    }
}
