// Stand-in for the Unity engine's Random (UnityEngine); no engine on this machine.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_random = new System.Random();

        // Inclusive of both ends, as Unity's.
        public static float value
        {
            get { return (float)(s_random.Next(0, 16777217) / 16777216.0); }
        }

        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        // The upper bound is left out; equal or reversed bounds give min.
        public static int Range(int min, int max)
        {
            if (max <= min)
                return min;
            return s_random.Next(min, max);
        }
    }
}
