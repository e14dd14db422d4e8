// Stand-in for the Unity engine's Time, on the stand-in's simulated deterministic clock (engine API used by src/; not the engine's code).
namespace UnityEngine
{
	public static class Time
	{
		internal const double FrameDelta = 1.0 / 60.0;

		internal static double s_Time;
		internal static double s_DeltaTime;
		internal static double s_UnscaledTime;
		internal static double s_FixedTime;
		internal static double s_FixedDeltaTime = 0.02;
		internal static float s_TimeScale = 1f;
		internal static bool s_InFixedStep;
		internal static int s_FrameCount;

		public static float time
		{
			get { return (float)(s_InFixedStep ? s_FixedTime : s_Time); }
		}

		public static float deltaTime
		{
			get { return (float)(s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime); }
		}

		public static float unscaledTime
		{
			get { return (float)s_UnscaledTime; }
		}

		public static float realtimeSinceStartup
		{
			// This stub gives the simulated unscaled clock, whereas Unity gives real elapsed
			// seconds since startup.
			get { return (float)s_UnscaledTime; }
		}

		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = value; }
		}

		internal static void ResetClock()
		{
			s_Time = 0.0;
			s_DeltaTime = 0.0;
			s_UnscaledTime = 0.0;
			s_FixedTime = 0.0;
			s_FixedDeltaTime = 0.02;
			s_TimeScale = 1f;
			s_InFixedStep = false;
			s_FrameCount = 0;
		}
	}
}
