/*
 * Runs a delayed ground-geyser hit for the land dragon. Awake fills the MonsterCollisionData as a
 * signature attack owned by the parent object. Explode stores a position and starts a timer, and
 * the timer's callback starts a coroutine that plays the particles, spawns the legacy particle
 * copies and opens the collider for a short window. While particles play, Update keeps the object
 * pinned at the stored position, and once they stop it shuts the collider.
 */
using UnityEngine;
using System.Collections;

public class LandDragonGeyserAttack : MonoBehaviour
{
    /// <summary>
    /// Sentinel that Update compares the stored position against before pinning the object there.
    /// </summary>
    static readonly Vector3 m_invalidPos = new Vector3(float.NaN, float.NaN, float.NaN);
    Vector3 m_explosionPos = Vector3.zero;

    ParticleSystemController m_particleSystem;
    MonsterCollisionData m_collData;
    NBTimer m_delayTimer;
    public GameObject[] m_legacyParticles;

    void Awake()
    {
        m_particleSystem = gameObject.GetComponent<ParticleSystemController>();
        m_collData = gameObject.GetComponent<MonsterCollisionData>();
        // The timer is only created here, so Explode must not run before Awake.
        m_delayTimer = gameObject.AddComponent<NBTimer>();

        m_collData.attack = new MonsterAttack();
        m_collData.attack.type = MonsterAttack.Type.Signature;
        m_collData.attack.multiplier = 0.6f;
        m_collData.attack.animationName = LandDragon.GEYSER_ATK_ANIM;
        // A parent transform is required, and the attack is credited to the parent's object.
        m_collData.attacker = transform.parent.gameObject;

        if (m_legacyParticles != null)
        {
            foreach (GameObject go in m_legacyParticles)
            {
                // Legacy entries act as templates: they stay hidden and are only cloned at the
                // explosion position when the geyser fires.
                go.SetActiveRecursively(false);
            }
        }
    }

    public void Explode(Vector3 p_pos, float p_delay)
    {
        Dbg.Log("Explode, Position: " + p_pos + ", Delay: " + p_delay, Dbg.NBLogType.COMMON_LOG);

        gameObject.active = true;
        m_explosionPos = p_pos;
        m_delayTimer.CountDown(p_delay, OnDelayEnd);
    }

    void OnDelayEnd()
    {
        StartCoroutine(ActivateGeyserExplosion());
    }

    IEnumerator ActivateGeyserExplosion()
    {
        Dbg.Log("Exploding", Dbg.NBLogType.COMMON_LOG);

        m_particleSystem.Play();
		
		if (m_legacyParticles != null)
		{
	        foreach (GameObject go in m_legacyParticles)
	        {
	            if (go == null)
	                continue;

	            GameObject newGo = Instantiate(go, m_explosionPos, Quaternion.identity) as GameObject;
	            newGo.SetActiveRecursively(true);
	            go.SetActiveRecursively(false);
	        }
		}

        Waiter waiter = new Waiter();
        // The collider turns on after the 1.2 wait and off again after a further 0.5, which gives
        // the attack its hit window.
        yield return StartCoroutine(waiter.WaitUntil(1.2f, false));
        gameObject.collider.enabled = true;

        yield return StartCoroutine(waiter.WaitUntil(0.5f, false));
        gameObject.collider.enabled = false;
    }

    void Update()
    {
        if (m_particleSystem.IsPlaying())
        {
            if (m_explosionPos == m_invalidPos)
            {
                m_particleSystem.Stop(true);
                Dbg.LogWarn("Invalid explosion position.", Dbg.NBLogType.COMMON_WARNING);
            }
            else
            {
                transform.position = m_explosionPos;
                transform.rotation = Quaternion.identity;
            }
        }
        else if (gameObject.collider.enabled)
        {
            gameObject.collider.enabled = false;
        }
    }
}
