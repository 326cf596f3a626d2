// Stands in for JsonWriter.WritePropertyValue(object), which the LitJson build that the game shipped with had
// and LitJson 0.19.0 lacks: writes the value as JSON through LitJson's own mapper. In the global namespace, so
// that callers that name LitJson's types in full, without a using line, find it.
using LitJson;

public static class JsonWriterExtensions
{
	public static void WritePropertyValue(this JsonWriter writer, object value)
	{
		JsonMapper.ToJson(value, writer);
	}
}
