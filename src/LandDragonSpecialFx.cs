/*
 * Handles the land dragon's animation-triggered effects. Each handler returns early while the
 * monster is in the Cutscene state; otherwise it spawns a prefab or moves and plays a preassigned
 * particle controller, and several also shake the camera by preset name. Public setters let other
 * code place the sand-sinking sign and the ground trail. Update also hides the monster's shadow
 * during the cutscene rake, snap and intro clips.
 */
using UnityEngine;

public class LandDragonSpecialFx : MonsterSpecialFx
{
    // Put all unique spawned FX gameOjbects here
    public GameObject m_fxGroundDigPrefab;
    public GameObject m_fxGroundShockWavePrefab;
    public GameObject m_fxGroundShockWaveSmallPrefab;
    public GameObject m_fxGroundTremorPrefab;
    public GameObject m_fxSandSinkingPrefab;
    public GameObject m_fxFullRakePrefab;
    public GameObject m_fxFootDustPrefab;

    // Put all special anim event-triggered FX particles here
    public ParticleSystemController m_fxGroundSnap;
    public ParticleSystemController m_fxGroundTrail;

    ParticleSystemController m_fxSandSinking;
    
    void OnEmerge()
    {
        // Plays the snap effect and stops the ground trail, the same steps OnSnap takes.
        if (m_monster.CurrentState == Monster.State.Cutscene)
            return;

        PlaySnapFx();

        if (m_fxGroundTrail != null)
            m_fxGroundTrail.Stop(true);
    }

    void OnEmergeDown()
    {
        if (m_monster.CurrentState == Monster.State.Cutscene)
            return;

        // The small shock wave is placed at the monster's pivot in world space.
        GameObject go = Instantiate(m_fxGroundShockWaveSmallPrefab) as GameObject;

        if (go != null)
        {
            go.transform.position = transform.position;
        }

        ShakeCamera("Emerge");
    }

    void OnStumbleDown()
    {
        if (m_monster.CurrentState == Monster.State.Cutscene)
            return;

        GameObject go = Instantiate(m_fxGroundShockWaveSmallPrefab) as GameObject;

        if (go != null)
        {
            go.transform.position = transform.position;
        }

        ShakeCamera("Drop");
    }

    void OnSlam()
    {
        if (m_monster.CurrentState == Monster.State.Cutscene)
            return;

        GameObject go = Instantiate(m_fxGroundShockWavePrefab) as GameObject;

        if (go != null)
        {
            go.transform.position = transform.position;
        }
        ShakeCamera("Slam");
    }

    void OnSnap()
    {
        if (m_monster.CurrentState == Monster.State.Cutscene)
            return;

        PlaySnapFx();
        
        if (m_fxGroundTrail != null)
            m_fxGroundTrail.Stop(true);
    }

    void OnRake()
    {
        if (m_monster.CurrentState == Monster.State.Cutscene)
            return;

        if (m_fxFullRakePrefab != null)
        {
            GameObject go = Instantiate(m_fxFullRakePrefab) as GameObject;

            if (go != null)
            {
                go.transform.parent = transform;
                // Parenting keeps the rake effect moving with the monster, and it starts 8 units
                // behind the pivot along the local axis.
                go.transform.localPosition = Vector3.forward * -8;
                // Looks at a point one unit ahead in local space, so the child's forward axis
                // matches the monster's.
                go.transform.LookAt(transform.TransformPoint(Vector3.forward)); // Face forward
            }
        }
    }

    void OnDive()
    {
        if (m_monster.CurrentState == Monster.State.Cutscene)
            return;

        GameObject go = Instantiate(m_fxGroundDigPrefab) as GameObject;

        if (go != null)
        {
            // Vector3.forward is the world axis here, so the dig effect sits 6.5 units toward
            // world -z whatever the monster's facing.
            go.transform.position = transform.position - Vector3.forward * 6.5f;
        }
        ShakeCamera("Emerge");
    }

    /// <summary>
    /// Only the true case acts, and false leaves any existing sign instances as they are.
    /// </summary>
    public void SetSignActive(bool active, Vector3 position)
    {
        if (active)
        {
            // The height is forced to 0.7 whatever y the caller passes.
            position.y = 0.7f;
            GameObject go = Instantiate(m_fxSandSinkingPrefab) as GameObject;

            if (go != null)
            {
                go.transform.position = position;
            }
        }
    }

    public void SetTrailActive(bool active)
    {
        if (m_fxGroundTrail != null)
            m_fxGroundTrail.Play();
    }

    public void SetTrailPosition(Vector3 position)
    {
        if (m_fxGroundTrail != null)
        {
            // The trail is pinned to a height of 0.1, and the parameter is a copy, so the caller's
            // vector is unchanged.
            position.y = 0.1f;
            m_fxGroundTrail.transform.position = position;
        }
    }

    void ShakeEmerge()
    {
        Shake(1, new Vector3(0.2f, 0.2f, 0.4f));
    }

    /// <summary>
    /// Builds shake data with the given duration, frequency 20 and amplitude (0.1, 0.1, 0.2), and
    /// sends it only when a battle camera is assigned.
    /// </summary>
    void Shake(float duration, Vector3 amplitude, float frequency = 20)
    {
        CameraShakeData data = new CameraShakeData();

        if (m_battleCamera != null && data != null)
        {
            // Assign shake data
            data.duration = duration;
            data.frequency = 20;
            data.amplitude = new Vector3(0.1f, 0.1f, 0.2f);

            // Send data to battle camera
            m_battleCamera.ShakeCamera(data);
        }
    }
    void PlaySnapFx()
    {
        if (m_fxGroundSnap != null)
        {
            m_fxGroundSnap.transform.position = transform.position + Vector3.forward * 3; // Since our pivot isn't at its body center, we need to do this
            m_fxGroundSnap.Play();
        }
    }

    protected override void Update()
    {
        // Override to disable monster shadow only during cutscene attack anims
        base.Update();

        // Shadow control applies only in the Cutscene state, and outside it only the base Update
        // runs.
        if (animation != null && m_monster != null && m_monster.CurrentState == Monster.State.Cutscene)   // Cutscene attacks
        {
            if (animation.IsPlaying(LandDragon.RAKE_ATK_ANIM) || animation.IsPlaying(LandDragon.SNAP_ATK_ANIM)
            || animation.IsPlaying("Intro"))
            {
                m_monster.EnableShadow(false);
            }
            else
            {
                // Restore shadow on other anims
                m_monster.EnableShadow(m_monster.IsVisibile());
            }

        }
    }
}
