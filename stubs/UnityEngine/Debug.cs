// Stand-in for the Unity engine's Debug (UnityEngine); no engine on this machine.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// Always true here, while Unity gives false in non-development player builds.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }

        public static void Log(object message)
        {
            Console.Out.WriteLine(message == null ? "Null" : message.ToString());
        }

        public static void LogWarning(object message)
        {
            Console.Out.WriteLine("[Warning] " + (message == null ? "Null" : message.ToString()));
        }

        public static void LogError(object message)
        {
            Console.Out.WriteLine("[Error] " + (message == null ? "Null" : message.ToString()));
        }
    }
}
