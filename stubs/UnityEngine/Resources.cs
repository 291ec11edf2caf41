// Stand-in for UnityEngine.Resources: TextAssets from the Resources folder, prefabs the scene registered, blank placeholders for missing art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Resources
	{
		/// <summary>The folder holding the data files; an asset's name is its file name less the last extension.</summary>
		public static string RootPath = Path.Combine(AppContext.BaseDirectory, "Resources");

		static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
		static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>();
		static readonly string[] artTypes = { "Texture2D", "Texture", "AudioClip", "Material", "Sprite", "Font" };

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
			if (Array.IndexOf(artTypes, systemTypeInstance.Name) >= 0 && systemTypeInstance.Namespace == "UnityEngine")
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

		// A blank asset of an art type, made once per path and type through any constructor (or static Create) that works.
		static Object Placeholder(string path, Type type)
		{
			if (type.IsAbstract || type.Name == "Texture")
				type = typeof(Resources).Assembly.GetType("UnityEngine.Texture2D") ?? type;
			string key = type.FullName + ":" + path;
			Object cached;
			if (placeholders.TryGetValue(key, out cached) && cached != null)
				return cached;
			string assetName = Path.GetFileName(path);
			var makers = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.Cast<MethodBase>()
				.Concat(type.GetMethods(BindingFlags.Static | BindingFlags.Public).Where(m => m.Name == "Create" && m.ReturnType == type))
				.OrderBy(m => m.IsPublic ? 0 : 1).ThenBy(m => m.GetParameters().Length);
			foreach (MethodBase maker in makers)
			{
				ParameterInfo[] ps = maker.GetParameters();
				var args = new object[ps.Length];
				for (int i = 0; i < ps.Length; i++)
				{
					Type p = ps[i].ParameterType;
					if (p == typeof(int)) args[i] = 16;
					else if (p == typeof(float)) args[i] = 16f;
					else if (p == typeof(string)) args[i] = assetName;
					else if (p.IsValueType) args[i] = Activator.CreateInstance(p);
					else if (p.Name == "Texture2D" || p.Name == "Texture") args[i] = Placeholder(path, p);
					else args[i] = null;
				}
				try
				{
					var made = (Object)(maker is ConstructorInfo ctor ? ctor.Invoke(args) : maker.Invoke(null, args));
					if (made == null)
						continue;
					made.name = assetName;
					placeholders[key] = made;
					return made;
				}
				catch (TargetInvocationException) { }
				catch (ArgumentException) { }
			}
			return null;
		}
	}
}
