using System;
using UnityEngine;

/// <summary>
/// This class moves a projectile in a straight line towards its target,
/// so that it arrives after the configured time to target.
/// 
/// It reports collisions and its own destruction through callbacks.
/// </summary>
[RequireComponent(typeof(MonsterCollisionData))]
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(SphereCollider))]
[RequireComponent(typeof(PlayerCollisionData))]
public class Projectile : MonoBehaviour
{
	
	/// <summary>
	/// on begin. Called by Unity engine
	/// </summary>
	/// <access>protected</access>
    protected virtual void Start()
    {
        // The projectile is destroyed after m_selfDestroyTime seconds even if it never hits
        // anything.
        Destroy(gameObject, m_selfDestroyTime);
    }
	
	
	/// <summary>
	/// on the destroy. Called by Unity engine
	/// </summary>
	/// <access>protected</access>
    protected virtual void OnDestroy()
    {
        if (onDestroyCallback != null)
            onDestroyCallback(this);
    }
	
	
	/// <summary>
	/// on the fixed update. Called by Unity engine
	/// </summary>
	/// <access>protected</access>
    protected virtual void FixedUpdate()
    {
        // Moves by position rather than through the Rigidbody, at a constant velocity set by the
        // target setter.
        transform.position += m_velocity * Time.fixedDeltaTime;
    }

	
    void OnTriggerEnter(Collider p_other)
    {
        // Ignores colliders sharing this object's tag, so a projectile does not hit its own side.
        if (p_other == null || !p_other.enabled || p_other.gameObject.tag == gameObject.tag)
        {
            return;
        }

        _OnTriggerEnter(p_other);

        if (onCollideCallback != null)
            onCollideCallback(p_other);
    }


    protected virtual void _OnTriggerEnter(Collider p_other)
    {

    }

    //lifetime of projectile in sec
    [SerializeField]
    protected float m_selfDestroyTime = 10.0f;
    //for projectile runtime
    protected PlayerCollisionData m_playerCollisionData;
    //for player-collision runtime
    protected MonsterCollisionData m_monsterCollisionData;
	// The time before the projectile reaches its target
	// In seconds
	[SerializeField]
	protected float m_timeToTarget = 0.5f;
	// Velocity for the projectile	
	protected Vector3 m_velocity = Vector3.zero;
	// Target for the projectile to hit
	protected Vector3 m_target = Vector3.zero;

	// Callback triggered when projectile is destroyed
	public Action<Projectile> onDestroyCallback
	{
		get;
		set;
	}

	// Callback triggered when projectile collides with a target
	public Action<Collider> onCollideCallback
	{
		get;
		set;
	}

	// Target for the projectile
    public Vector3 target
    {
        protected get { return m_target; }
        // Set the target after placing the projectile, since speed comes from the current
        // position; 10 units with m_timeToTarget 0.5 gives a speed of 20 units per second.
        set
        {
            m_target = value;
            //calc velocity from timeToTarget
            Vector3 travelVec = m_target - transform.position;
            float travelSpeed = travelVec.magnitude / m_timeToTarget;
            transform.forward = travelVec.normalized;
            m_velocity = transform.forward * travelSpeed;
        }
    }

    /// <summary>
    /// player-object collision data
    /// </summary>
    /// <value>The player collision data.</value>
    public PlayerCollisionData playerCollisionData
    {
        get
        {
            if (null == m_playerCollisionData)
            {
                m_playerCollisionData = gameObject.GetComponent<PlayerCollisionData>();
            }
            return m_playerCollisionData;
        }
    }
    /// <summary>
    /// monster-object collision data
    /// </summary>
    /// <value>The monster collision data.</value>
    public MonsterCollisionData monsterCollisionData
    {
        get
        {
            if (null == m_monsterCollisionData)
            {
                m_monsterCollisionData = gameObject.GetComponent<MonsterCollisionData>();
            }
            return m_monsterCollisionData;
        }
    }

	

}
