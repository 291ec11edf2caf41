// Stand-in for UnityEngine.Resources: TextAssets from the Resources folder, prefabs the scene registered, blank placeholders for missing textures and sprites.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		/// <summary>The folder holding the data files; an asset's name is its file name less the last extension.</summary>
		public static string RootPath = Path.Combine(AppContext.BaseDirectory, "Resources");

		static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
		static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>();

		/// <summary>Makes an asset the scene provides (a prefab) loadable under the path.</summary>
		public static void Register(string path, Object asset)
		{
			registered[path] = asset;
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object asset;
			if (registered.TryGetValue(path, out asset) && asset != null && systemTypeInstance.IsInstanceOfType(asset))
				return asset;
			if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
			{
				string file = FindFile(path);
				if (file != null)
					return new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
			}
			if (systemTypeInstance == typeof(Texture2D) || systemTypeInstance == typeof(Sprite))
				return Placeholder(path, systemTypeInstance);
			return null;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			return LoadAll(path, typeof(T)).Cast<T>().ToArray();
		}

		/// <summary>Every asset of the type in the folder and its subfolders, in path order.</summary>
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			var found = new SortedDictionary<string, Object>(StringComparer.Ordinal);
			string folder = path.Trim('/');
			if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
			{
				string dir = Path.Combine(RootPath, folder);
				if (Directory.Exists(dir))
				{
					foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
					{
						string rel = Path.GetRelativePath(RootPath, file).Replace('\\', '/');
						found[rel] = new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
					}
				}
			}
			foreach (var entry in registered)
			{
				bool inside = folder.Length == 0 || entry.Key == folder || entry.Key.StartsWith(folder + "/", StringComparison.Ordinal);
				if (inside && entry.Value != null && systemTypeInstance.IsInstanceOfType(entry.Value))
					found[entry.Key] = entry.Value;
			}
			return found.Values.ToArray();
		}

		public static void UnloadUnusedAssets()
		{
		}

		// The file for an asset path: same folder, same name once the last extension is dropped.
		static string FindFile(string path)
		{
			string dir = Path.Combine(RootPath, Path.GetDirectoryName(path) ?? "");
			string assetName = Path.GetFileName(path);
			if (!Directory.Exists(dir) || assetName.Length == 0)
				return null;
			string[] files = Directory.GetFiles(dir);
			Array.Sort(files, StringComparer.Ordinal);
			foreach (string file in files)
			{
				if (Path.GetFileNameWithoutExtension(file) == assetName)
					return file;
			}
			return null;
		}

		// A blank texture or sprite, made once per path and type.
		static Object Placeholder(string path, Type type)
		{
			string key = type.Name + ":" + path;
			Object made;
			if (placeholders.TryGetValue(key, out made) && made != null)
				return made;
			made = type == typeof(Sprite) ? new Sprite() : (Object)new Texture2D(16, 16);
			made.name = Path.GetFileName(path);
			placeholders[key] = made;
			return made;
		}
	}
}
