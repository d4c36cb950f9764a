// Stand-in for MiniJSON's Json: parses JSON text (with the trailing commas and comments the game's .rdlevel files may hold) through System.Text.Json into Dictionary<string, object> / List<object> / string / int (long when too big) / double / bool / null.
using System.Collections.Generic;
using System.Text.Json;

public static class Json
{
	static readonly JsonDocumentOptions options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip, MaxDepth = 256 };

	public static object Deserialize(string json)
	{
		using JsonDocument doc = JsonDocument.Parse(json.TrimStart('\uFEFF'), options);
		return ToObject(doc.RootElement);
	}

	static object ToObject(JsonElement e)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.Object:
				var dict = new Dictionary<string, object>();
				foreach (JsonProperty p in e.EnumerateObject())
					dict[p.Name] = ToObject(p.Value);
				return dict;
			case JsonValueKind.Array:
				var list = new List<object>(e.GetArrayLength());
				foreach (JsonElement item in e.EnumerateArray())
					list.Add(ToObject(item));
				return list;
			case JsonValueKind.String: return e.GetString();
			case JsonValueKind.Number:
				if (e.TryGetInt32(out int i)) return i;
				if (e.TryGetInt64(out long l)) return l;
				return e.GetDouble();
			case JsonValueKind.True: return true;
			case JsonValueKind.False: return false;
			default: return null;
		}
	}
}
