/*
 * A dragon projectile that only sets a flag on trigger entry and explodes in the next LateUpdate.
 * Exploding spawns the effect, hides the ball, destroys it after half a second and plays a sound.
 */
using UnityEngine;

public class EpicDragonFireBall : Projectile
{
    [SerializeField] protected SelfDestroy m_explosionPrefab;

    SoundManager m_soundMgr;
    /// <summary>
    /// Looked up lazily and cached once found.
    /// </summary>
    SoundManager soundMgr
    {
        get
        {
            if(null == m_soundMgr)
            {
                m_soundMgr = SingletonComponent<SoundManager>.Instance;
            }
            return m_soundMgr;
        }
    }

    public bool playExplosion
    {
        get;
        set;
    }

    public void Explode()
    {
        if(null != m_explosionPrefab)
        {
            SelfDestroy explosion = Instantiate(m_explosionPrefab) as SelfDestroy;
            if(null != explosion)
            {
                explosion.transform.position = transform.position;
                explosion.transform.rotation = transform.rotation;
            }
        }

        Destroy(gameObject, 0.5f);
        gameObject.SetActiveRecursively(false);

        if(null != soundMgr)
        {
            soundMgr.PlaySoundFx("list_explosion");
        }
    }

#region Projectile Inheritance
    protected override void _OnTriggerEnter(Collider p_other)
    {
        playExplosion = true;
    }
#endregion

#region MonoBehaviour Functions
    protected void LateUpdate()
    {
        // The block logic clears this flag on a perfect block, so a deflected fireball keeps
        // flying instead of exploding.
        if(playExplosion)
        {
            Explode();
        }
    }
#endregion
}
