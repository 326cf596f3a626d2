// Stands in for Unity's Application: folders set by the host, the Android platform, the phone's language, level loading
// and quitting.
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		static string persistent, cache, streaming, data;

		static string Folder(string path, string fallback, bool create)
		{
			path = path ?? Path.GetFullPath(fallback);
			if (create) Directory.CreateDirectory(path);
			return path;
		}

		public static string persistentDataPath { get { return Folder(persistent, "PersistentData", true); } set { persistent = value; } }
		public static string temporaryCachePath { get { return Folder(cache, "Cache", true); } set { cache = value; } }
		public static string streamingAssetsPath { get { return Folder(streaming, "StreamingAssets", false); } set { streaming = value; } }
		public static string dataPath { get { return Folder(data, "Data", false); } set { data = value; } }

		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
		// The phone's language is the machine's (LANG=fr_FR.UTF-8 is French); Unknown for one that SystemLanguage doesn't name.
		public static SystemLanguage systemLanguage { get; set; } = Language(CultureInfo.CurrentUICulture);

		static SystemLanguage Language(CultureInfo culture)
		{
			while (culture.Parent.Name != "") culture = culture.Parent;
			SystemLanguage language;
			return System.Enum.TryParse(culture.EnglishName, out language) ? language : SystemLanguage.Unknown;
		}
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static bool isEditor { get { return false; } }

		public static string loadedLevelName { get; internal set; } = "";
		public static int loadedLevel { get; internal set; }

		// Scenes are not written: the load (next frame) destroys what DontDestroyOnLoad did not keep and sends OnLevelWasLoaded.
		public static AsyncOperation LoadLevelAsync(string levelName) { return Scene.LoadLevel(levelName); }

		public static void Quit() { EngineLoop.Quit(); }
	}
}
