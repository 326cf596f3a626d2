// Stands in for Unity's AudioClip: a named placeholder with a length in seconds.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length = 1f;
	}
}
