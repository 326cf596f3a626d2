// Stands in for Unity's AudioListener: the global volume only.
namespace UnityEngine
{
	public class AudioListener : Behaviour
	{
		public static float volume = 1f;
	}
}
