// Stands in for Unity's AnimationState: a clip's play state; time runs on with Time.time while it plays.
namespace UnityEngine
{
	public class AnimationState
	{
		internal Animation owner;
		public string name;
		public AnimationClip clip;
		public int layer;
		WrapMode mode;
		bool playing;
		float t, speedValue = 1f, last, startAt = -1f;

		internal AnimationState(Animation owner, AnimationClip clip, string name)
		{
			this.owner = owner;
			this.clip = clip;
			this.name = name;
		}

		public float length { get { return clip != null ? clip.length : 0f; } }

		public WrapMode wrapMode
		{
			get
			{
				if (mode != WrapMode.Default) return mode;
				if (owner.wrapMode != WrapMode.Default) return owner.wrapMode;
				return clip != null && clip.wrapMode != WrapMode.Default ? clip.wrapMode : WrapMode.Once;
			}
			set { mode = value; }
		}

		public float speed { get { return speedValue; } set { Advance(); speedValue = value; } }
		public float time { get { Advance(); return t; } set { Advance(); t = value; } }
		public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
		public bool enabled { get { Advance(); return playing; } set { Advance(); playing = value; startAt = -1f; } }

		// Remaining seconds of play, or -1 when it never ends by itself.
		internal float Remaining()
		{
			Advance();
			if (!playing) return 0f;
			if (wrapMode != WrapMode.Once || speedValue == 0f) return -1f;
			return speedValue > 0f ? (length - t) / speedValue : t / -speedValue;
		}

		internal void Start() { Advance(); playing = true; startAt = -1f; }
		internal void StartAt(float when) { Advance(); startAt = when; }
		internal void Stop() { Advance(); playing = false; t = 0f; startAt = -1f; }

		void Advance()
		{
			float now = Time.time;
			if (startAt >= 0f && now >= startAt)
			{
				playing = true;
				t = 0f;
				last = startAt;
				startAt = -1f;
			}
			if (playing && now > last)
			{
				t += (now - last) * speedValue;
				WrapMode w = wrapMode;
				if (w == WrapMode.ClampForever)
					t = System.Math.Max(0f, System.Math.Min(length, t));
				else if (w == WrapMode.Once && (speedValue > 0f ? t >= length : speedValue < 0f && t <= 0f))
				{
					playing = false;
					t = 0f;
				}
			}
			last = now;
		}
	}
}
