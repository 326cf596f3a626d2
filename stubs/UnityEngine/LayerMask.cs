// Stands in for Unity's LayerMask: the mask value and the layer names (Unity's built-in ones; the project's own get free layers from 8 up, in the order first asked).
namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", null, null, null,
			null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null };
		public int value;

		public static implicit operator int(LayerMask m) { return m.value; }
		public static implicit operator LayerMask(int i) { LayerMask m = new LayerMask(); m.value = i; return m; }

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			int free = -1;
			for (int i = 0; i < names.Length; i++)
			{
				if (names[i] == layerName) return i;
				if (names[i] == null && i >= 8 && free < 0) free = i;
			}
			if (free >= 0) names[free] = layerName;
			return free;
		}
	}
}
