// Stands in for Unity's AssetBundle. A bundle file is opened if it exists; the bundles that ship with the game (in
// Application.streamingAssetsPath, inside the package on a phone) are always there. Art is not written, so a bundle's
// Load answers as Resources.Load does: a view written in Resources/ if there is one, else a blank placeholder.
namespace UnityEngine
{
	public class AssetBundle : Object
	{
		public static AssetBundle CreateFromFile(string path)
		{
			if (!System.IO.File.Exists(path) && !System.IO.Path.GetFullPath(path).StartsWith(Application.streamingAssetsPath)) return null;
			AssetBundle bundle = new AssetBundle();
			bundle.name = System.IO.Path.GetFileName(path);
			return bundle;
		}

		public Object Load(string name) { return Resources.Load(name); }
		public Object[] LoadAll() { return new Object[0]; }
		public void Unload(bool unloadAllLoadedObjects) { }
	}
}
