// Stands in for Unity's AnimationClip: a named placeholder with a length in seconds and a wrap mode.
namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length = 1f;
		public WrapMode wrapMode;
	}
}
