// Stands in for Unity's PlayerPrefs: a JSON file under Application.persistentDataPath, written on every change.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, string[]> data;
		static string loadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, string[]> Data
		{
			get
			{
				string f = FilePath;
				if (data == null || loadedFrom != f)
				{
					loadedFrom = f;
					data = File.Exists(f) ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(f)) : new Dictionary<string, string[]>();
				}
				return data;
			}
		}

		static string Get(string key, string kind)
		{
			string[] v;
			return Data.TryGetValue(key, out v) && v[0] == kind ? v[1] : null;
		}

		static void Set(string key, string kind, string value)
		{
			Data[key] = new[] { kind, value };
			Save();
		}

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { string v = Get(key, "int"); return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture); }
		public static void SetInt(string key, int value) { Set(key, "int", value.ToString(CultureInfo.InvariantCulture)); }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { string v = Get(key, "float"); return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture); }
		public static void SetFloat(string key, float value) { Set(key, "float", value.ToString("R", CultureInfo.InvariantCulture)); }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key, "string") ?? defaultValue; }
		public static void SetString(string key, string value) { Set(key, "string", value); }
		public static bool HasKey(string key) { return Data.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Data.Remove(key)) Save(); }
		public static void DeleteAll() { Data.Clear(); Save(); }
		public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Data)); }

		internal static void Unload() { data = null; }
	}
}
