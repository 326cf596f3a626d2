// Stands in for Unity's RuntimePlatform, NetworkReachability and SystemLanguage (the values the game names).
namespace UnityEngine
{
	public enum RuntimePlatform { Android, IPhonePlayer }

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public enum SystemLanguage { Chinese, English, French, German, Japanese, Korean, Portuguese, Russian, Spanish, Unknown }
}
