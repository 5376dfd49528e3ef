// Stand-in for the Unity engine's ParticleSystem and legacy particles (UnityEngine); no engine on this machine.
namespace UnityEngine
{
    // Keeps whether it plays; no particles are made, so the count stays 0.
    public sealed class ParticleSystem : Component
    {
        /// <summary>
        /// The system starts as playing whatever playOnAwake says, and startDelay has no effect. In
        /// Unity, a system with playOnAwake false stays stopped until Play is called.
        /// </summary>
        bool m_playing = true;
        bool m_paused;

        public bool playOnAwake { get; set; }
        public bool enableEmission { get; set; }
        public float startDelay { get; set; }
        public float startSize { get; set; }

        public ParticleSystem()
        {
            playOnAwake = true;
            enableEmission = true;
            startSize = 1f;
        }

        public bool isPlaying { get { return m_playing && !m_paused; } }

        public int particleCount { get { return 0; } }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_playing = true;
                ps.m_paused = false;
            }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_playing = false;
                ps.m_paused = false;
            }
        }

        public void Pause(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
                ps.m_paused = ps.m_playing;
        }

        public void Clear(bool withChildren = true)
        {
        }

        // Unity leaves a simulated system paused.
        public void Simulate(float t, bool withChildren = true, bool restart = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_playing = true;
                ps.m_paused = true;
            }
        }

        public bool IsAlive(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.m_playing)
                    return true;
            }
            return false;
        }

        ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>() : new ParticleSystem[] { this };
        }
    }

    public struct Particle
    {
        public Vector3 position { get; set; }
        public float rotation { get; set; }
        public float size { get; set; }
    }

    // Keeps its settings; emits no particles.
    public class ParticleEmitter : Component
    {
        public bool emit { get; set; }
        public float minEmission { get; set; }
        public float maxEmission { get; set; }
        public float minEnergy { get; set; }
        public float maxEnergy { get; set; }
        public float maxSize { get; set; }

        public ParticleEmitter()
        {
            emit = true;
            minEmission = 50f;
            maxEmission = 50f;
            minEnergy = 3f;
            maxEnergy = 3f;
            maxSize = 0.1f;
        }

        public Particle[] particles
        {
            get { return new Particle[0]; }
        }

        public int particleCount
        {
            get { return particles.Length; }
        }

        public void Emit()
        {
        }

        public void ClearParticles()
        {
        }
    }

    public class ParticleAnimator : Component
    {
        public float sizeGrow { get; set; }
    }
}
