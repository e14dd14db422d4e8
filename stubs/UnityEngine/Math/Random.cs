// Stand-in for the Unity engine's Random (engine API used by src/; not the engine's code).
// Deterministic: the same fixed seed at start and after every Player.Reset().

namespace UnityEngine
{
    public static class Random
    {
        const int Seed = 12345;

        static System.Random s_random = new System.Random(Seed);

        static Random()
        {
            Player.OnReset += Reset;
        }

        internal static void Reset()
        {
            s_random = new System.Random(Seed);
        }

        // Upper bound excluded; min when max <= min.
        public static int Range(int min, int max)
        {
            return max > min ? min + s_random.Next(max - min) : min;
        }

        // Both bounds included.
        public static float Range(float min, float max)
        {
            float t = (float)(s_random.Next() / (double)(int.MaxValue - 1));
            return min + (max - min) * t;
        }
    }
}
