// Stand-in for MiniJSON: JSON text to and from Dictionary<string,object>, List<object>, string,
// long (whole numbers), double, bool and null, handing the parsing on to System.Text.Json.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		// Null for null or text that is not JSON.
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
					return Read(doc.RootElement);
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object Read(JsonElement e)
		{
			switch (e.ValueKind)
			{
				// A duplicate key throws ArgumentException, which is not caught. MiniJSON instead
				// keeps the last value.
				case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => Read(p.Value));
				case JsonValueKind.Array: return e.EnumerateArray().Select(Read).ToList();
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number: return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		public static string Serialize(object obj)
		{
			StringBuilder sb = new StringBuilder();
			Write(obj, sb);
			return sb.ToString();
		}

		static void Write(object value, StringBuilder sb)
		{
			switch (value)
			{
				case null: sb.Append("null"); break;
				case string s: sb.Append(JsonSerializer.Serialize(s)); break;
				case bool b: sb.Append(b ? "true" : "false"); break;
				case IDictionary d:
					sb.Append('{');
					bool first = true;
					foreach (DictionaryEntry entry in d)
					{
						if (!first) sb.Append(',');
						first = false;
						Write(entry.Key.ToString(), sb);
						sb.Append(':');
						Write(entry.Value, sb);
					}
					sb.Append('}');
					break;
				case IEnumerable list:
					sb.Append('[');
					bool head = true;
					foreach (object item in list)
					{
						if (!head) sb.Append(',');
						head = false;
						Write(item, sb);
					}
					sb.Append(']');
					break;
				case float f: sb.Append(f.ToString("R", CultureInfo.InvariantCulture)); break;
				case double dbl: sb.Append(dbl.ToString("R", CultureInfo.InvariantCulture)); break;
				case char c: Write(c.ToString(), sb); break;
				default:
					if (value.GetType().IsPrimitive || value is decimal) sb.Append(((System.IConvertible)value).ToString(CultureInfo.InvariantCulture));
					else Write(value.ToString(), sb);
					break;
			}
		}
	}
}
