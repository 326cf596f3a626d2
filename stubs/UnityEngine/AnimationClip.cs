// Stands in for Unity's AnimationClip: a named placeholder with a length in seconds, a wrap mode and its events.
namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length = 1f;
		public WrapMode wrapMode;
		public AnimationEvent[] events = new AnimationEvent[0];
	}
}
