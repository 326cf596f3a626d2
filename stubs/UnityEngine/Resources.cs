// Stands in for Unity's Resources: text assets, views (prefabs written as JSON, see DESIGN.md) and blank art
// placeholders, read from the folder Resources.RootPath (set by the host; default: the nearest "Resources" folder upward).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		static string root;
		static string[] manifest;
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		static readonly string[] textExtensions = { ".txt", ".json", ".csv", ".xml", ".bytes" };
		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		public static string RootPath { get { return root ?? (root = FindRoot()); } set { root = value; manifest = null; } }

		static string FindRoot()
		{
			for (DirectoryInfo d = new DirectoryInfo(Directory.GetCurrentDirectory()); d != null; d = d.Parent)
				if (Directory.Exists(Path.Combine(d.FullName, "Resources"))) return Path.Combine(d.FullName, "Resources");
			return Path.GetFullPath("Resources");
		}

		internal static void ClearCache() { cache.Clear(); manifest = null; }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = path + "|" + systemTypeInstance.FullName;
			Object o;
			if (cache.TryGetValue(key, out o) && !Object.IsNull(o)) return o;
			o = LoadNew(path, systemTypeInstance);
			// Each load of a text file builds a new TextAsset, because those are never cached.
			// Unity returns the same asset object for repeated loads of one path.
			if (!ReferenceEquals(o, null) && !(o is TextAsset)) cache[key] = o;
			return o;
		}

		/// <summary>
		/// Nothing is unloaded here, and the operation is done at once. Unity frees unreferenced
		/// assets over later frames.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }

		static Object LoadNew(string path, Type type)
		{
			string file = Path.Combine(RootPath, path);
			bool any = type == typeof(Object);
			if ((any || type == typeof(GameObject)) && File.Exists(file + ".json"))
			{
				GameObject g = View(path, file + ".json");
				if (g != null) return g;
			}
			if (any || type == typeof(TextAsset))
				foreach (string ext in textExtensions)
					if (File.Exists(file + ext)) return new TextAsset(File.ReadAllBytes(file + ext)) { name = Path.GetFileName(path) };
			Type found = ArtType(path);
			if (type == typeof(GameObject) || any && found == typeof(GameObject))
				return found == typeof(GameObject) ? new GameObject(Path.GetFileName(path), false) : null;
			if (type == typeof(TextAsset)) return null;
			if (any) type = found;
			if (type == typeof(Texture)) type = typeof(Texture2D);
			// A path with no file of its own still gives a blank object of the guessed art kind,
			// named after the path. Unity returns null for an asset that is not there.
			return type == null || !typeof(Object).IsAssignableFrom(type) ? null : Placeholder(type, path);
		}

		// The kind of art at a path, from a file there, from a line "path.ext" of ResourcesManifest.txt, or from its folder.
		static Type ArtType(string path)
		{
			string ext = null, dir = Path.GetDirectoryName(Path.Combine(RootPath, path));
			if (Directory.Exists(dir)) ext = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").Select(Path.GetExtension).FirstOrDefault();
			if (ext == null)
			{
				string m = Path.Combine(RootPath, "ResourcesManifest.txt");
				if (manifest == null) manifest = File.Exists(m) ? File.ReadAllLines(m) : new string[0];
				ext = manifest.Where(l => l.StartsWith(path + ".")).Select(l => Path.GetExtension(l.Trim())).FirstOrDefault();
			}
			// Art that is neither written nor listed: its kind from the game's folder for it.
			if (ext == null)
				switch (path.Split('/')[0].ToLowerInvariant())
				{
					case "audio": ext = ".wav"; break;
					case "icons": case "textures": ext = ".png"; break;
					case "materials": ext = ".mat"; break;
					case "animations": ext = ".anim"; break;
					case "prefabs": case "effects": ext = ".prefab"; break;
				}
			switch ((ext ?? "").ToLowerInvariant())
			{
				case ".png": case ".jpg": case ".jpeg": case ".tga": case ".psd": case ".tif": case ".tiff": case ".gif": case ".bmp": case ".exr": return typeof(Texture2D);
				case ".wav": case ".mp3": case ".ogg": case ".aif": case ".aiff": return typeof(AudioClip);
				case ".mat": return typeof(Material);
				case ".anim": return typeof(AnimationClip);
				case ".ttf": case ".otf": case ".fontsettings": return typeof(Font);
				case ".shader": return typeof(Shader);
				case ".prefab": return typeof(GameObject);
				default: return null;
			}
		}

		static Object Placeholder(Type type, string path)
		{
			Object o;
			try
			{
				try { o = (Object)Activator.CreateInstance(type, true); }
				catch (MissingMethodException) { o = (Object)RuntimeHelpers.GetUninitializedObject(type); }
			}
			catch (Exception) { return null; }
			o.name = Path.GetFileName(path);
			return o;
		}

		// A view: {"name", "active", "tag", "layer", "components": [{"type", "fields": {...}}], "children": [...]},
		// built into an inactive template outside the scene. A field that holds an object names a child by its path, or
		// another view by its Resources path (a prefab that this one points at).
		static GameObject View(string path, string file)
		{
			JsonElement e;
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
				e = doc.RootElement.Clone();
			if (e.ValueKind != JsonValueKind.Object || !(e.TryGetProperty("components", out _) || e.TryGetProperty("children", out _))) return null;
			List<KeyValuePair<Component, JsonElement>> fields = new List<KeyValuePair<Component, JsonElement>>();
			GameObject g = Build(e, null, Path.GetFileName(path), fields, new HashSet<Component>());
			foreach (KeyValuePair<Component, JsonElement> f in fields)
				foreach (JsonProperty p in f.Value.EnumerateObject()) SetMember(f.Key, p.Name, p.Value, g);
			return g;
		}

		static GameObject Build(JsonElement e, Transform parent, string defaultName, List<KeyValuePair<Component, JsonElement>> fields, HashSet<Component> claimed)
		{
			JsonElement v;
			GameObject g = new GameObject(e.TryGetProperty("name", out v) ? v.GetString() : defaultName, false);
			if (e.TryGetProperty("active", out v)) g.m_active = v.GetBoolean();
			if (e.TryGetProperty("tag", out v)) g.tag = v.GetString();
			if (e.TryGetProperty("layer", out v)) g.layer = v.GetInt32();
			if (parent != null) { g.transform.m_parent = parent; parent.children.Add(g.transform); }
			if (e.TryGetProperty("components", out v))
				foreach (JsonElement c in v.EnumerateArray())
				{
					string name = c.GetProperty("type").GetString();
					Type t = FindType(name);
					if (t == null) { Debug.LogError("View " + defaultName + ": no component type " + name); continue; }
					Component comp = t == typeof(Transform) ? g.transform : g.components.FirstOrDefault(x => x.GetType() == t && !claimed.Contains(x)) ?? g.AddComponent(t);
					claimed.Add(comp);
					JsonElement f;
					if (c.TryGetProperty("fields", out f)) fields.Add(new KeyValuePair<Component, JsonElement>(comp, f));
				}
			if (e.TryGetProperty("children", out v))
				foreach (JsonElement c in v.EnumerateArray()) Build(c, g.transform, "GameObject", fields, claimed);
			return g;
		}

		static Type FindType(string name)
		{
			Type t;
			if (types.TryGetValue(name, out t)) return t;
			Assembly stubs = typeof(Component).Assembly;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a.GetName().Name == "Game" ? 0 : 1))
			{
				if (a != stubs && !a.GetReferencedAssemblies().Any(r => r.Name == stubs.GetName().Name)) continue;
				Type[] all;
				try { all = a.GetTypes(); } catch (ReflectionTypeLoadException ex) { all = ex.Types.Where(x => x != null).ToArray(); }
				t = all.FirstOrDefault(x => (x.FullName == name || x.Name == name) && typeof(Component).IsAssignableFrom(x));
				if (t != null) break;
			}
			return types[name] = t;
		}

		static void SetMember(object target, string name, JsonElement value, GameObject root)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, Members);
				if (f != null) { f.SetValue(target, Convert(value, f.FieldType, root)); return; }
				PropertyInfo p = t.GetProperty(name, Members);
				if (p != null && p.CanWrite) { p.SetValue(target, Convert(value, p.PropertyType, root)); return; }
			}
			Debug.LogWarning("View: " + target.GetType().Name + " has no field " + name);
		}

		static object Convert(JsonElement v, Type type, GameObject root)
		{
			if (v.ValueKind == JsonValueKind.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				string p = v.GetString();
				Transform t = p == "." ? root.transform : root.transform.Find(p);
				// Not a child: another view, a prefab that this one points at.
				GameObject other = t == null && p.Contains("/") ? Load(p, typeof(GameObject)) as GameObject : null;
				if (other != null) return type == typeof(GameObject) ? (object)other : other.GetComponent(type);
				if (t == null) { Debug.LogWarning("View " + root.name + ": no child " + p); return null; }
				return type == typeof(GameObject) ? (object)t.gameObject : t.gameObject.GetComponent(type);
			}
			// Art written in the view, e.g. a clip with its length and events: {"name": ..., "length": ..., "events": [...]}.
			if (typeof(Object).IsAssignableFrom(type) && v.ValueKind == JsonValueKind.Object)
			{
				Object o = (Object)Activator.CreateInstance(type, true);
				foreach (JsonProperty p in v.EnumerateObject()) SetMember(o, p.Name, p.Value, root);
				return o;
			}
			if (typeof(Object).IsAssignableFrom(type)) return Load(v.GetString(), type);
			if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
			if (type == typeof(bool)) return v.GetBoolean();
			if (type.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString(), true) : Enum.ToObject(type, v.GetInt64());
			if (type.IsPrimitive || type == typeof(decimal))
				return System.Convert.ChangeType(v.ValueKind == JsonValueKind.Number ? (object)v.GetDecimal() : v.GetString(), type, CultureInfo.InvariantCulture);
			if (type.IsArray)
			{
				Array a = Array.CreateInstance(type.GetElementType(), v.GetArrayLength());
				int i = 0;
				foreach (JsonElement x in v.EnumerateArray()) a.SetValue(Convert(x, type.GetElementType(), root), i++);
				return a;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)Activator.CreateInstance(type);
				foreach (JsonElement x in v.EnumerateArray()) l.Add(Convert(x, type.GetGenericArguments()[0], root));
				return l;
			}
			if (v.ValueKind == JsonValueKind.Object && !typeof(IDictionary).IsAssignableFrom(type))
			{
				object o = Activator.CreateInstance(type, true);
				foreach (JsonProperty p in v.EnumerateObject()) SetMember(o, p.Name, p.Value, root);
				return o;
			}
			if (v.ValueKind == JsonValueKind.Array && type.IsValueType)
			{
				object o = Activator.CreateInstance(type);
				FieldInfo[] fs = type.GetFields(BindingFlags.Instance | BindingFlags.Public).OrderBy(f => f.MetadataToken).ToArray();
				int i = 0;
				foreach (JsonElement x in v.EnumerateArray()) if (i < fs.Length) { fs[i].SetValue(o, Convert(x, fs[i].FieldType, root)); i++; }
				return o;
			}
			return JsonSerializer.Deserialize(v.GetRawText(), type);
		}
	}
}
