// Stands in for Unity's AnimationEvent: a message that a clip sends to its object when its play passes the time.
namespace UnityEngine
{
	public class AnimationEvent
	{
		public float time;
		public string functionName;
	}
}
