// Stand-in for the Unity engine's Screen and Resolution (UnityEngine); no engine on this machine.
namespace UnityEngine
{
    public struct Resolution
    {
    }

    public static class Screen
    {
        static int s_width = 960;
        static int s_height = 640;

        public static int width { get { return s_width; } }
        public static int height { get { return s_height; } }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_width = width;
            s_height = height;
        }
    }
}
