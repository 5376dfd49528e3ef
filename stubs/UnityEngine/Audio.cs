// Stand-in for the Unity engine's AudioSource and AudioClip (UnityEngine); no engine on this machine.
namespace UnityEngine
{
    // A clip holds no samples.
    public sealed class AudioClip : Object
    {
    }

    // Plays nothing; it keeps whether it would be playing: from Play (with a clip) until Stop.
    public sealed class AudioSource : Behaviour
    {
        bool m_playing;

        public AudioClip clip { get; set; }
        public float volume { get; set; }
        public float pitch { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; }
        public bool bypassEffects { get; set; }
        public float dopplerLevel { get; set; }

        public AudioSource()
        {
            volume = 1f;
            pitch = 1f;
            playOnAwake = true;
            dopplerLevel = 1f;
        }

        public bool isPlaying
        {
            get { return m_playing && clip != null; }
        }

        public void Play()
        {
            m_playing = true;
        }

        public void Stop()
        {
            m_playing = false;
        }
    }
}
