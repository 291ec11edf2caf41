// Stand-in for Prime31.Utils: the plugin's logObject, which logs a value as JSON (through MiniJSON).
using UnityEngine;

namespace Prime31
{
	public static class Utils
	{
		public static void logObject(object obj)
		{
			Debug.Log(MiniJSON.Json.Serialize(obj));
		}
	}
}
