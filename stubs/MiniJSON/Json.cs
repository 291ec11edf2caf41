// Stand-in for MiniJSON.Json: JSON to and from Dictionary<string, object>, List<object>, string, long, double, bool and null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		/// <summary>One member of a parsed object: the object holding it, its key and its value.</summary>
		public class EntryInfo
		{
			public object parent;
			public string key;
			public object value;
		}

		/// <summary>
		/// Objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;, whole numbers long,
		/// other numbers double. Invalid JSON gives null.
		/// </summary>
		public static object Deserialize(string json)
		{
			return Deserialize(json, null);
		}

		/// <summary>
		/// As Deserialize, and also appends to entries (when given) one EntryInfo per object member,
		/// in the order the keys appear in the text. Array elements are values, not entries.
		/// </summary>
		public static object Deserialize(string json, List<EntryInfo> entries)
		{
			if (json == null)
				return null;
			List<EntryInfo> found = entries == null ? null : new List<EntryInfo>();
			object result;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
					result = Convert(doc.RootElement, found);
			}
			catch (JsonException)
			{
				return null;
			}
			if (entries != null)
				entries.AddRange(found);
			return result;
		}

		private static object Convert(JsonElement element, List<EntryInfo> entries)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> table = new Dictionary<string, object>();
					foreach (JsonProperty property in element.EnumerateObject())
					{
						EntryInfo entry = null;
						if (entries != null)
						{
							entry = new EntryInfo { parent = table, key = property.Name };
							entries.Add(entry);
						}
						object value = Convert(property.Value, entries);
						table[property.Name] = value;
						if (entry != null)
							entry.value = value;
					}
					return table;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in element.EnumerateArray())
						list.Add(Convert(item, entries));
					return list;
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					string raw = element.GetRawText();
					long whole;
					if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && element.TryGetInt64(out whole))
						return whole;
					return double.Parse(raw, NumberStyles.Float, CultureInfo.InvariantCulture);
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		/// <summary>
		/// Dictionaries (Boo.Lang.Hash too) become objects, lists and arrays become arrays, numbers
		/// are written in the invariant culture, anything else as its string.
		/// </summary>
		public static string Serialize(object obj)
		{
			StringBuilder builder = new StringBuilder();
			SerializeValue(obj, builder);
			return builder.ToString();
		}

		private static void SerializeValue(object value, StringBuilder builder)
		{
			if (value == null)
				builder.Append("null");
			else if (value is string s)
				SerializeString(s, builder);
			else if (value is bool b)
				builder.Append(b ? "true" : "false");
			else if (value is IList list)
			{
				builder.Append('[');
				bool first = true;
				foreach (object item in list)
				{
					if (!first)
						builder.Append(',');
					SerializeValue(item, builder);
					first = false;
				}
				builder.Append(']');
			}
			else if (value is IDictionary dict)
			{
				builder.Append('{');
				bool first = true;
				foreach (DictionaryEntry e in dict)
				{
					if (!first)
						builder.Append(',');
					SerializeString(e.Key.ToString(), builder);
					builder.Append(':');
					SerializeValue(e.Value, builder);
					first = false;
				}
				builder.Append('}');
			}
			else if (value is char c)
				SerializeString(c.ToString(), builder);
			else if (value is float f)
				builder.Append(f.ToString("R", CultureInfo.InvariantCulture));
			else if (value is double || value is decimal)
				builder.Append(System.Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture));
			else if (value is int || value is uint || value is long || value is ulong
				|| value is short || value is ushort || value is byte || value is sbyte)
				builder.Append(((IFormattable)value).ToString(null, CultureInfo.InvariantCulture));
			else
				SerializeString(value.ToString(), builder);
		}

		private static void SerializeString(string s, StringBuilder builder)
		{
			builder.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': builder.Append("\\\""); break;
					case '\\': builder.Append("\\\\"); break;
					case '\b': builder.Append("\\b"); break;
					case '\f': builder.Append("\\f"); break;
					case '\n': builder.Append("\\n"); break;
					case '\r': builder.Append("\\r"); break;
					case '\t': builder.Append("\\t"); break;
					default:
						if (c >= ' ' && c <= '~')
							builder.Append(c);
						else
							builder.Append("\\u").Append(((int)c).ToString("x4"));
						break;
				}
			}
			builder.Append('"');
		}
	}
}
