// Stands in for Unity's ParticleSystem: plain play state by Time.time (Unity's defaults); nothing is drawn.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public float duration = 5f;
		public bool loop = true;
		public float startLifetime = 5f;
		public bool enableEmission = true;
		public Color startColor = Color.white;
		float playedAt = -1f, stoppedAt = -1f, lastEmit = float.MinValue;

		public void Play() { playedAt = Time.time; stoppedAt = -1f; }

		public void Stop()
		{
			if (playedAt >= 0f && stoppedAt < 0f && (loop || Time.time < playedAt + duration)) stoppedAt = Time.time;
		}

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
	}
}
