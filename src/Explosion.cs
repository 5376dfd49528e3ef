/*
 * A delayed hit on the monster. Explode starts a countdown of m_delay seconds. When it ends, the
 * prepared collision data is sent as monster_get_hit with a damage rolled from the set value, and
 * then the optional callback runs. The countdown pauses while the object is disabled.
 */
using UnityEngine;

[RequireComponent(typeof(CollisionData))]
public class Explosion : MonoBehaviour
{
    [SerializeField] float m_delay = 1f;

    float m_minDamage;
    float m_maxDamage;
    NBTimer m_explodeTime;

    PlayerCollisionData m_collData;

    Callback m_explodeCb;

    public PlayerData attackerData
    {
        set
        {
            if(null != m_collData)
            {
                m_collData.attackerData = value;
            }
        }
    }

    /// <summary>
    /// Setting 100 stores a range of 90 to 110; each read rolls a new value.
    /// </summary>
    public float damage
    {
        get
        {
            return Random.Range(m_minDamage, m_maxDamage);
        }
        set
        {
            m_minDamage = 0.9f * value;
            m_maxDamage = 1.1f * value;
        }
    }

#region MonoBehaviour Functions
    void Awake()
    {
        m_explodeTime = gameObject.AddComponent<NBTimer>();
        m_explodeTime.Name = "Explosion Timer";

        m_collData = gameObject.GetComponent<PlayerCollisionData>();

        m_collData.attack = new PlayerAttack();
        m_collData.attack.type = PlayerAttack.Type.Skill;
        m_collData.attack.direction = PlayerAttack.Direction.BottomToTop;
        m_collData.attack.interuptAnimation = true;
        m_collData.attack.multiplier = 1f;

        // Ignores armour; direct damage stays zero until the timer ends.
        m_collData.ignoreArmour = true;
        m_collData.directDamage = 0f;
    }

    void OnEnable()
    {
        if(m_explodeTime.Counter > 0)
        {
            m_explodeTime.Pause(false);
        }
    }

    void OnDisable()
    {
        if(m_explodeTime.Counter > 0)
        {
            m_explodeTime.Pause(true);
        }
    }
#endregion

    public void Explode(Callback p_callback = null)
    {
        m_explodeCb = p_callback;
        m_explodeTime.CountDown(m_delay, OnTimerEnd);
    }

    void OnTimerEnd()
    {
        m_collData.attack.type = PlayerAttack.Type.Skill;
        m_collData.directDamage = damage;

        Messenger<PlayerCollisionData>.Invoke("monster_get_hit", m_collData);

        if(null != m_explodeCb)
        {
            m_explodeCb();
        }
    }
}
