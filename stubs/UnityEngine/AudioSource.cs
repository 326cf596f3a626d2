// Stands in for Unity's AudioSource: plain playing state by real time; no sound is made.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool mute;
		public bool playOnAwake = true;
		public bool ignoreListenerVolume;
		float startedAt = -1f;
		float pausedTime;

		float Elapsed { get { return (Time.realtimeSinceStartup - startedAt) * pitch; } }

		public bool isPlaying
		{
			get { return startedAt >= 0f && (loop || clip == null || Elapsed < clip.length); }
		}

		public float time
		{
			get
			{
				if (startedAt < 0f) return pausedTime;
				float t = Elapsed;
				return clip != null && clip.length > 0f && loop ? t % clip.length : t;
			}
			set { pausedTime = value; if (startedAt >= 0f) startedAt = Time.realtimeSinceStartup - value / pitch; }
		}

		public void Play()
		{
			if (clip == null) return;
			startedAt = Time.realtimeSinceStartup - pausedTime / pitch;
			pausedTime = 0f;
		}

		public void Pause()
		{
			if (startedAt < 0f) return;
			pausedTime = time;
			startedAt = -1f;
		}

		public void Stop()
		{
			startedAt = -1f;
			pausedTime = 0f;
		}

		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
	}
}
