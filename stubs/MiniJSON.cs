// Stand-in for MiniJSON, handing on to System.Text.Json: objects come back as
// Dictionary<string,object>, arrays as List<object>, whole numbers as long and others as double.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MiniJSON
{
	public static class Json
	{
		static readonly JsonSerializerOptions options = new JsonSerializerOptions {
			Converters = { new JsonStringEnumConverter() },
			Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
		};

		/// <summary>The value of a JSON text, or null when it is not JSON.</summary>
		public static object Deserialize(string json)
		{
			try {
				using JsonDocument doc = JsonDocument.Parse(json);
				return Value(doc.RootElement);
			} catch (JsonException) {
				return null;
			}
		}

		static object Value(JsonElement e)
		{
			switch (e.ValueKind) {
			case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => Value(p.Value));
			case JsonValueKind.Array: return e.EnumerateArray().Select(Value).ToList();
			case JsonValueKind.String: return e.GetString();
			case JsonValueKind.Number: return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
			case JsonValueKind.True: return true;
			case JsonValueKind.False: return false;
			default: return null;
			}
		}

		/// <summary>Numbers, strings, lists and dictionaries as JSON; an enum as its name.</summary>
		public static string Serialize(object obj) => JsonSerializer.Serialize(obj, options);
	}
}
