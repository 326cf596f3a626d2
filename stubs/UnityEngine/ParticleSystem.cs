// Stands in for Unity's ParticleSystem: plain play state by Time.time (Unity's defaults); nothing is drawn.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public float duration = 5f;
		public bool loop = true;
		public bool playOnAwake = true;
		public bool enableEmission = true;
		public float startLifetime = 5f;
		public float startSpeed = 5f;
		public float startSize = 1f;
		public Color startColor = Color.white;
		public float emissionRate = 10f;
		float playedAt = -1f, stoppedAt = -1f, lastEmit = float.MinValue;

		public bool isPlaying
		{
			get { return playedAt >= 0f && stoppedAt < 0f && (loop || Time.time < playedAt + duration); }
		}

		public bool isStopped { get { return !isPlaying; } }

		public void Play() { playedAt = Time.time; stoppedAt = -1f; }
		public void Play(bool withChildren) { Play(); }
		public void Stop() { if (isPlaying) stoppedAt = Time.time; }
		public void Stop(bool withChildren) { Stop(); }
		public void Clear() { playedAt = stoppedAt = -1f; lastEmit = float.MinValue; }
		public void Emit(int count) { if (count > 0) lastEmit = Time.time; }

		// Alive while emitting and until the last particles' lifetime has run out.
		public bool IsAlive()
		{
			float now = Time.time;
			if (now < lastEmit + startLifetime) return true;
			if (playedAt < 0f) return false;
			if (stoppedAt < 0f && loop) return true;
			float end = stoppedAt >= 0f ? stoppedAt : playedAt + duration;
			return now < end + startLifetime;
		}

		public bool IsAlive(bool withChildren) { return IsAlive(); }
	}
}
