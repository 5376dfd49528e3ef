// Stand-in for the Unity engine's Time (UnityEngine); no engine on this machine.
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_time;
        internal static double s_realtime;
        internal static int s_frameCount;
        internal static bool s_inFixedStep;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// The value is only stored in this stub, while in Unity a nonzero value makes time advance
        /// by 1/captureFramerate each frame.
        /// </summary>
        public static int captureFramerate { get; set; }

        public static float time { get { return (float)s_time; } }
        public static float realtimeSinceStartup { get { return (float)s_realtime; } }
        public static int frameCount { get { return s_frameCount; } }

        public static float deltaTime
        {
            get { return s_inFixedStep ? fixedDeltaTime : EngineLoop.FrameStep * timeScale; }
        }
    }
}
