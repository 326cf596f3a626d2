using System;
using System.Globalization;
using System.Reflection;
using LitJson;

/// <summary>
/// Base of the saved-state records that the player state keeps in dictionaries and lists. Register
/// teaches LitJson to write T as the object of exactly the members it reads back (public fields
/// and settable properties), so computed properties such as TimeLeft are neither evaluated nor
/// saved, and to write DateTime values in round-trip form, so none loses its fraction of a second
/// or its kind.
/// </summary>
public class JsonDictionary<T>
{
	public static void Register()
	{
		JsonMapper.RegisterExporter<T>(Export);
		JsonMapper.RegisterExporter<DateTime>((DateTime value, JsonWriter writer) => writer.Write(value.ToString("o", CultureInfo.InvariantCulture)));
		JsonMapper.RegisterImporter<string, DateTime>((string value) => DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));
	}

	private static void Export(T value, JsonWriter writer)
	{
		writer.WriteObjectStart();
		foreach (PropertyInfo property in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
		{
			if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
			{
				writer.WritePropertyName(property.Name);
				JsonMapper.ToJson(property.GetValue(value, null), writer);
			}
		}
		foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			writer.WritePropertyName(field.Name);
			JsonMapper.ToJson(field.GetValue(value), writer);
		}
		writer.WriteObjectEnd();
	}
}
