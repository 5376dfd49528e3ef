// Stand-in for Unity's UnityEngine.Handheld; no device here: vibrations are counted.
namespace UnityEngine
{
    public static class Handheld
    {
        public static int VibrateCount;

        public static void Vibrate()
        {
            VibrateCount++;
        }
    }
}
