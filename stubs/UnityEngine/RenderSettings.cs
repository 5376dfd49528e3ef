// Stand-in for the Unity engine's RenderSettings, SystemInfo and Profiler (UnityEngine); no engine on this machine.
namespace UnityEngine
{
    public enum FogMode
    {
        Linear = 1,
        Exponential = 2,
        ExponentialSquared = 3
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static FogMode fogMode { get; set; }
        public static float fogDensity { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
        public static Color ambientLight { get; set; }
        public static float haloStrength { get; set; }
        public static float flareStrength { get; set; }
        public static Material skybox { get; set; }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// This stub gives the machine's network name, while Unity gives the device's hardware
        /// model.
        /// </summary>
        public static string deviceModel { get { return System.Environment.MachineName; } }
    }

    public static class Profiler
    {
        public static bool enabled { get; set; }
    }
}
