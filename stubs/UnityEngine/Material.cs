// Stands in for Unity's Material: shader properties kept in a dictionary; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps property values by name, and the Material(Material) constructor copies them;
	/// HasProperty ignores the shader, unlike Unity, which answers from the shader's own
	/// properties.
	/// </summary>
	public class Material : Object
	{
		public Shader shader;
		public int renderQueue = 2000;
		Dictionary<string, object> values = new Dictionary<string, object>();

		public Material() { }

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			renderQueue = source.renderQueue;
			values = new Dictionary<string, object>(source.values);
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return Get<Texture>("_MainTex", null); } set { values["_MainTex"] = value; } }
		public Vector2 mainTextureOffset { get { return Get("_MainTex#offset", Vector2.zero); } set { values["_MainTex#offset"] = value; } }

		// The common shaders' _Color and _MainTex are always there; other properties once set.
		public bool HasProperty(string propertyName)
		{
			return propertyName == "_Color" || propertyName == "_MainTex" || values.ContainsKey(propertyName);
		}

		T Get<T>(string key, T otherwise)
		{
			object v;
			return values.TryGetValue(key, out v) ? (T)v : otherwise;
		}

		public Color GetColor(string propertyName) { return Get(propertyName, Color.white); }
		public void SetColor(string propertyName, Color color) { values[propertyName] = color; }
		public void SetFloat(string propertyName, float value) { values[propertyName] = value; }
	}
}
