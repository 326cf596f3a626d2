// Stands in for Unity's AssetBundle: a bundle file is opened if it exists but holds no assets.
namespace UnityEngine
{
	public class AssetBundle : Object
	{
		public static AssetBundle CreateFromFile(string path)
		{
			if (!System.IO.File.Exists(path)) return null;
			AssetBundle bundle = new AssetBundle();
			bundle.name = System.IO.Path.GetFileName(path);
			return bundle;
		}

		public Object Load(string name) { return null; }
		public Object[] LoadAll() { return new Object[0]; }
		public void Unload(bool unloadAllLoadedObjects) { }
	}
}
