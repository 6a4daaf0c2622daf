// Stand-in for the MiniJSON class the save code calls; it hands on to System.Text.Json.
using System.Collections;
using System.Text.Json;

public static class MiniJSON
{
	/// <summary>A JSON object becomes a Hashtable, an array an ArrayList; null when the text is not JSON.</summary>
	public static object JsonDecode(string json)
	{
		try
		{
			using (JsonDocument doc = JsonDocument.Parse(json))
				return Convert(doc.RootElement);
		}
		catch (JsonException)
		{
			return null;
		}
	}

	static object Convert(JsonElement e)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.Object:
				Hashtable table = new Hashtable();
				foreach (JsonProperty p in e.EnumerateObject()) table[p.Name] = Convert(p.Value);
				return table;
			case JsonValueKind.Array:
				ArrayList list = new ArrayList();
				foreach (JsonElement item in e.EnumerateArray()) list.Add(Convert(item));
				return list;
			case JsonValueKind.String: return e.GetString();
			case JsonValueKind.Number: return e.GetDouble();
			case JsonValueKind.True: return true;
			case JsonValueKind.False: return false;
			default: return null;
		}
	}

	public static string JsonEncode(object value)
	{
		if (value is Hashtable table)
		{
			var dict = new System.Collections.Generic.SortedDictionary<string, object>();
			foreach (DictionaryEntry entry in table) dict[entry.Key.ToString()] = entry.Value;
			return JsonSerializer.Serialize(dict);
		}
		return JsonSerializer.Serialize(value);
	}
}
