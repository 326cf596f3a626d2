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
		readonly System.Collections.Generic.List<AnimationEvent> due = new System.Collections.Generic.List<AnimationEvent>();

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

		internal void Start() { Advance(); playing = true; startAt = -1f; Watch(); }
		internal void StartAt(float when) { Advance(); startAt = when; Watch(); }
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
				Passed(t, t + (now - last) * speedValue);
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

		// A clip with events is checked every frame while it plays (Animation.RunEvents).
		void Watch()
		{
			if (clip != null && clip.events.Length > 0 && !Animation.withEvents.Contains(this)) Animation.withEvents.Add(this);
		}

		// The events whose time the play passed from one time to the other, looped clips counted round.
		void Passed(float from, float to)
		{
			if (clip == null || clip.events.Length == 0) return;
			float len = length;
			if (wrapMode == WrapMode.ClampForever) to = System.Math.Max(0f, System.Math.Min(len, to));
			if (to == from) return;
			float lo = System.Math.Min(from, to), hi = System.Math.Max(from, to);
			bool loops = (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong) && len > 0f;
			foreach (AnimationEvent e in clip.events)
				for (int k = loops ? (int)System.Math.Floor(lo / len) : 0; k <= (loops ? (int)System.Math.Floor(hi / len) : 0); k++)
				{
					float at = e.time + k * len;
					// The end of a clip that is not looped counts as passed once the play reaches it.
					bool end = !loops && at == (to >= from ? len : 0f);
					if (to >= from ? at >= from && (at < to || end && at <= to) : at <= from && (at > to || end && at >= to)) due.Add(e);
				}
		}

		// Sends the events passed since the last frame; false once nothing more can come.
		internal bool FireEvents()
		{
			if (Object.IsNull(owner)) return false;
			Advance();
			AnimationEvent[] now = due.ToArray();
			due.Clear();
			foreach (AnimationEvent e in now)
				if (!Object.IsNull(owner) && owner.gameObject.activeInHierarchy) owner.gameObject.SendMessage(e.functionName);
			return playing || startAt >= 0f;
		}
	}
}
