// Stands in for Unity's legacy Animation: real bookkeeping of clips and their states, the default clip played when the
// object becomes active (playAutomatically), and the clips' events sent as the play passes them; nothing moves.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animation : Behaviour, IEnumerable
	{
		public AnimationClip clip;
		public AnimationClip[] clips = new AnimationClip[0];
		public bool playAutomatically = true;
		public WrapMode wrapMode;
		List<AnimationState> states;
		int statesOwner;

		// The states playing clips with events; their events are sent once a frame, after Update, as Unity samples.
		internal static readonly List<AnimationState> withEvents = new List<AnimationState>();

		internal static void RunEvents()
		{
			foreach (AnimationState s in withEvents.ToArray())
				if (!s.FireEvents()) withEvents.Remove(s);
		}

		// playAutomatically: the default clip starts when the object becomes active.
		internal void Activated()
		{
			if (enabled && playAutomatically && clip != null) Play(clip.name);
		}

		// The states of the default clip, and the listed clips (this object's own after a copy).
		List<AnimationState> States()
		{
			if (states == null || statesOwner != GetInstanceID())
			{
				List<AnimationState> old = states;
				states = new List<AnimationState>();
				statesOwner = GetInstanceID();
				if (old != null)
					foreach (AnimationState s in old)
						states.Add(new AnimationState(this, s.clip, s.name));
			}
			if (clip != null && Find(clip.name) == null) states.Add(new AnimationState(this, clip, clip.name));
			if (clips != null)
				foreach (AnimationClip c in clips)
					if (c != null && Find(c.name) == null) states.Add(new AnimationState(this, c, c.name));
			return states;
		}

		AnimationState Find(string name)
		{
			foreach (AnimationState s in states)
				if (s.name == name) return s;
			return null;
		}

		public AnimationState this[string name]
		{
			get { States(); return Find(name); }
		}

		public IEnumerator GetEnumerator() { return States().ToArray().GetEnumerator(); }

		public AnimationClip GetClip(string name)
		{
			AnimationState s = this[name];
			return s != null ? s.clip : null;
		}

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState s in States())
					if (s.enabled) return true;
				return false;
			}
		}

		public bool IsPlaying(string name)
		{
			AnimationState s = this[name];
			return s != null && s.enabled;
		}

		// As Unity's default PlayMode.StopSameLayer: others on the layer stop; a playing clip is not rewound.
		public bool Play(string animation)
		{
			AnimationState s = this[animation];
			if (s == null) return false;
			foreach (AnimationState o in states)
				if (o != s && o.layer == s.layer) o.Stop();
			s.Start();
			return true;
		}

		public bool Play()
		{
			return clip != null && Play(clip.name);
		}

		public void CrossFade(string animation) { Play(animation); }

		public void Blend(string animation, float targetWeight, float fadeLength)
		{
			AnimationState s = this[animation];
			if (s == null) return;
			if (targetWeight > 0f) s.Start();
		}

		// Starts when the playing clips on its layer have ended (never, if one of them loops).
		public AnimationState PlayQueued(string animation)
		{
			AnimationState s = this[animation];
			if (s == null) return null;
			float wait = 0f;
			foreach (AnimationState o in states)
			{
				if (o == s || o.layer != s.layer) continue;
				float r = o.Remaining();
				wait = r < 0f || wait < 0f ? -1f : System.Math.Max(wait, r);
			}
			if (wait == 0f) Play(animation);
			else s.StartAt(wait < 0f ? float.MaxValue : Time.time + wait);
			return s;
		}

		public void Stop()
		{
			foreach (AnimationState s in States()) s.Stop();
		}

		public void Stop(string name)
		{
			AnimationState s = this[name];
			if (s != null) s.Stop();
		}
	}
}
