// Stand-in for Prime31.Utils: the plugin's logObject, which logs a value with its dictionaries and lists spelled out.
using System.Collections;
using System.Text;
using UnityEngine;

namespace Prime31
{
	public static class Utils
	{
		public static void logObject(object obj)
		{
			StringBuilder builder = new StringBuilder();
			Append(obj, builder);
			Debug.Log(builder.ToString());
		}

		private static void Append(object value, StringBuilder builder)
		{
			if (value == null)
				builder.Append("null");
			else if (value is string s)
				builder.Append('"').Append(s).Append('"');
			else if (value is IDictionary dict)
			{
				builder.Append('{');
				bool first = true;
				foreach (DictionaryEntry e in dict)
				{
					builder.Append(first ? " " : ", ").Append('"').Append(e.Key).Append("\": ");
					Append(e.Value, builder);
					first = false;
				}
				builder.Append(" }");
			}
			else if (value is IEnumerable list)
			{
				builder.Append('[');
				bool first = true;
				foreach (object item in list)
				{
					builder.Append(first ? " " : ", ");
					Append(item, builder);
					first = false;
				}
				builder.Append(" ]");
			}
			else
				builder.Append(value);
		}
	}
}
