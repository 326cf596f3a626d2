// Stands in for Unity's Material: shader properties kept in a dictionary; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		public Shader shader;
		public int renderQueue = 2000;
		Dictionary<string, object> values = new Dictionary<string, object>();

		public Material() { }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			renderQueue = source.renderQueue;
			values = new Dictionary<string, object>(source.values);
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

		// The common shaders' _Color and _MainTex are always there; other properties once set.
		public bool HasProperty(string property)
		{
			return property == "_Color" || property == "_MainTex" || values.ContainsKey(property);
		}

		T Get<T>(string key, T otherwise)
		{
			object v;
			return values.TryGetValue(key, out v) ? (T)v : otherwise;
		}

		public Color GetColor(string property) { return Get(property, Color.white); }
		public void SetColor(string property, Color value) { values[property] = value; }
		public float GetFloat(string property) { return Get(property, 0f); }
		public void SetFloat(string property, float value) { values[property] = value; }
		public Texture GetTexture(string property) { return Get<Texture>(property, null); }
		public void SetTexture(string property, Texture value) { values[property] = value; }
		public Vector2 GetTextureOffset(string property) { return Get(property + "#offset", Vector2.zero); }
		public void SetTextureOffset(string property, Vector2 value) { values[property + "#offset"] = value; }
		public Vector2 GetTextureScale(string property) { return Get(property + "#scale", new Vector2(1f, 1f)); }
		public void SetTextureScale(string property, Vector2 value) { values[property + "#scale"] = value; }
	}
}
