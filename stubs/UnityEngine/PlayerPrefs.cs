// Stand-in for UnityEngine.PlayerPrefs: typed key/value settings kept in a file under persistentDataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		const string FileName = "PlayerPrefs.json";

		// key -> [type, value]; type is "int", "float" or "string".
		static Dictionary<string, string[]> entries;
		static string loadedFrom;

		static Dictionary<string, string[]> Entries
		{
			get
			{
				string file = Path.Combine(Application.persistentDataPath, FileName);
				if (entries == null || loadedFrom != file)
				{
					entries = File.Exists(file)
						? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file))
						: new Dictionary<string, string[]>();
					loadedFrom = file;
				}
				return entries;
			}
		}

		static string Get(string key, string type)
		{
			string[] entry;
			return Entries.TryGetValue(key, out entry) && entry[0] == type ? entry[1] : null;
		}

		static void Set(string key, string type, string value)
		{
			Entries[key] = new[] { type, value };
			// Each set writes the whole file at once, while Unity keeps changes in memory until
			// Save is called or the application quits.
			Save();
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			string v = Get(key, "int");
			return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture);
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return Get(key, "string") ?? defaultValue;
		}

		public static void SetInt(string key, int value) { Set(key, "int", value.ToString(CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, "string", value ?? ""); }

		public static bool HasKey(string key) { return Entries.ContainsKey(key); }

		public static void Save()
		{
			File.WriteAllText(Path.Combine(Application.persistentDataPath, FileName), JsonSerializer.Serialize(Entries));
		}
	}
}
