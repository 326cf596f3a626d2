// Stands in for Unity's Time: advanced by EngineLoop.Step.
namespace UnityEngine
{
	public static class Time
	{
		internal static double now, real;

		public static float time { get { return (float)now; } }
		public static float deltaTime { get; internal set; }
		public static float realtimeSinceStartup { get { return (float)real; } }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static int frameCount { get; internal set; }

		internal static void Reset()
		{
			now = real = 0;
			deltaTime = 0f;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
			frameCount = 0;
		}
	}
}
