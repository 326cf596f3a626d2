// Stands in for Unity's player loop: the host advances frames, waits for conditions and resets the engine between runs.
using System;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
	public static class EngineLoop
	{
		public static bool QuitRequested { get; internal set; }

		// Web requests started and not yet answered.
		public static bool RequestsPending { get { return WWW.pending > 0; } }

		// Scenes are not written: a host or test makes the objects that a level holds when the level loads.
		public static Action<string> LevelLoading;

		static double fixedTime;

		// One frame: level loads, pending Starts, FixedUpdate (once per fixedDeltaTime of game time passed, as Unity
		// does, at most 20), Update, invokes and coroutines, animation events, LateUpdate, end of frame, then the
		// destroys that are due.
		public static void Step(float deltaTime)
		{
			Time.frameCount++;
			Time.deltaTime = deltaTime * Time.timeScale;
			Time.now += Time.deltaTime;
			Time.real += deltaTime;
			Scene.RunLoads();
			Scene.RunStarts();
			float frameDelta = Time.deltaTime;
			for (int i = 0; i < 20 && Time.fixedDeltaTime > 0f && fixedTime + Time.fixedDeltaTime <= Time.now + 1e-6; i++)
			{
				fixedTime += Time.fixedDeltaTime;
				Time.deltaTime = Time.fixedDeltaTime;
				Scene.Each("FixedUpdate");
				Scene.ResumeRoutines(Scene.Fixed);
			}
			if (fixedTime + Time.fixedDeltaTime <= Time.now) fixedTime = Time.now;
			Time.deltaTime = frameDelta;
			Scene.Each("Update");
			Scene.RunInvokes();
			Scene.ResumeRoutines(Scene.Update);
			Animation.RunEvents();
			Scene.Each("LateUpdate");
			Scene.ResumeRoutines(Scene.EndOfFrame);
			Scene.RunDestroys();
			Scene.Compact();
			Input.EndFrame();
		}

		// Steps frames at the clock's pace, as a device does, until the condition holds or maxSeconds of wall-clock time
		// have passed.
		public static bool RunUntil(Func<bool> condition, float deltaTime, float maxSeconds)
		{
			Stopwatch sw = Stopwatch.StartNew();
			for (double played = deltaTime; !condition(); played += deltaTime)
			{
				if (sw.Elapsed.TotalSeconds >= maxSeconds) return false;
				Step(deltaTime);
				Thread.Sleep(TimeSpan.FromSeconds(Math.Max(0, played - sw.Elapsed.TotalSeconds)));
			}
			return true;
		}

		// Destroys every object (DontDestroyOnLoad ones too) without messages and starts time and level afresh.
		public static void Reset()
		{
			Scene.Clear();
			Time.Reset();
			fixedTime = 0;
			Input.Reset();
			Application.loadedLevelName = "";
			Application.loadedLevel = 0;
			Resources.ClearCache();
			PlayerPrefs.Unload();
			QuitRequested = false;
			LevelLoading = null;
		}

		public static void Quit()
		{
			Scene.Broadcast("OnApplicationQuit", null, false);
			QuitRequested = true;
		}

		public static void SendPause(bool paused) { Scene.Broadcast("OnApplicationPause", paused, true); }
	}
}
