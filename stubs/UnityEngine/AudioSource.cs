// Stands in for Unity's AudioSource: plain playing state by real time; no sound is made.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public bool ignoreListenerVolume;
		float startedAt = -1f;
		float pausedAt;

		public bool isPlaying
		{
			get { return startedAt >= 0f && (loop || clip == null || Time.realtimeSinceStartup - startedAt < clip.length); }
		}

		// Play after Pause goes on from where it was.
		public void Play()
		{
			if (clip == null) return;
			startedAt = Time.realtimeSinceStartup - pausedAt;
			pausedAt = 0f;
		}

		public void Pause()
		{
			if (startedAt < 0f) return;
			pausedAt = Time.realtimeSinceStartup - startedAt;
			startedAt = -1f;
		}

		public void Stop()
		{
			startedAt = -1f;
			pausedAt = 0f;
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
	}
}
