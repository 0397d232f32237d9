// Stand-in for UnityEngine.Time: a fixed 1/60 s frame clock scaled by timeScale; no real time.
namespace UnityEngine
{
	public static class Time
	{
		static float s_LevelLoad;
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float realtimeSinceStartup => unscaledTime;
		public static float timeSinceLevelLoad => time - s_LevelLoad;
		public static float timeScale { get; set; } = 1;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static int frameCount { get; private set; }

		/// <summary>
		/// Unity caps deltaTime at maximumDeltaTime; this stub never reads that limit and takes
		/// each step whole.
		/// </summary>
		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt; unscaledTime += dt;
			deltaTime = dt * timeScale; time += deltaTime;
		}
		internal static void LevelLoaded() => s_LevelLoad = time;
		internal static void ResetClock() { frameCount = 0; deltaTime = unscaledDeltaTime = time = unscaledTime = s_LevelLoad = 0; timeScale = 1; }
	}
}
