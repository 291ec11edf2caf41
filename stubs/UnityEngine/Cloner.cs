// Stand-in for the copying inside UnityEngine.Object.Instantiate: every field copied by reflection,
// references into the copied hierarchy pointed at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// Types whose values are copied as they are (no Object references, nothing mutable to duplicate).
		static readonly Dictionary<Type, bool> plain = new Dictionary<Type, bool>();

		public static Object Clone(Object original)
		{
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			if (source == null)
			{
				Object copy = original.ShallowCopy();
				map[original] = copy;
				CopyFields(original, copy, typeof(Object), map, false);
				copy.name = original.name + "(Clone)";
				if (copy is ScriptableObject so) PlayerLoop.AddScriptable(so);
				return copy;
			}
			CloneHierarchy(source, map);
			return (Object)map[original];
		}

		public static Object Clone(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null) return Clone(original);
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			CloneHierarchy(source, map, position, rotation);
			return (Object)map[original];
		}

		// The root copy is at the top of the scene, keeping the original's local position, rotation
		// and scale (or taking the given position and rotation); then Awake/OnEnable run if active.
		static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map, Vector3? position = null, Quaternion? rotation = null)
		{
			var pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CreateCopies(source, map, pairs);
			foreach (var pair in pairs)
				CopyFields(pair.Key, pair.Value, typeof(Component), map, true);
			Transform t = root.transform;
			t.parentTransform = null;
			root.name = source.name + "(Clone)";
			if (position.HasValue) t.localPosition = position.Value;
			if (rotation.HasValue) t.localRotation = rotation.Value;
			if (root.activeSelf) PlayerLoop.Activate(root);
			return root;
		}

		static GameObject CreateCopies(GameObject source, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			var copy = new GameObject(source.name, PlayerLoop.BuildingPrefabs);
			copy.tag = source.tag;
			copy.layer = source.layer;
			copy.activeSelfValue = source.activeSelfValue;
			map[source] = copy;
			foreach (Component c in source.components)
			{
				Component made = c is Transform ? copy.transform : PlayerLoop.CreateComponent(c.GetType(), copy);
				map[c] = made;
				pairs.Add(new KeyValuePair<Component, Component>(c, made));
			}
			foreach (Transform child in source.transform.children)
				CreateCopies(child.gameObject, map, pairs);
			return copy;
		}

		// Copies the fields declared below the stop type (the bookkeeping of Object and Component stays the
		// copy's own). A component keeps its own (constructor's) value where the original holds an instance
		// of a class that Unity could not serialize either (a thread, a plain helper object...). Of a
		// script's fields only the serialized ones are copied (public or [SerializeField], not
		// [NonSerialized], not delegates or dictionaries), as Unity's Instantiate does; the engine's own
		// components copy all their state.
		static void CopyFields(object from, object to, Type stop, Dictionary<object, object> map, bool keepUnserializable)
		{
			for (Type t = from.GetType(); t != null && t != stop; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (keepUnserializable && t.Assembly != typeof(Object).Assembly && !Serialized(f)) continue;
					object value = f.GetValue(from);
					if (keepUnserializable && value != null && !Copyable(value.GetType())) continue;
					f.SetValue(to, Copy(value, map));
				}
		}

		static bool Serialized(FieldInfo f)
		{
			return (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && !f.IsInitOnly
				&& !typeof(Delegate).IsAssignableFrom(f.FieldType) && !typeof(IDictionary).IsAssignableFrom(f.FieldType);
		}

		static bool Copyable(Type t)
		{
			return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)
				|| t.IsArray || IsCollection(t) || (t.IsSerializable && !IsFramework(t));
		}

		static bool IsCollection(Type t)
		{
			return (typeof(IDictionary).IsAssignableFrom(t) || typeof(IList).IsAssignableFrom(t)) && t.GetConstructor(Type.EmptyTypes) != null;
		}

		static object Copy(object value, Dictionary<object, object> map)
		{
			if (value == null) return null;
			object done;
			if (value is Object obj) return map.TryGetValue(obj, out done) ? done : obj;
			Type type = value.GetType();
			if (IsPlain(type)) return value;
			if (type.IsValueType)
			{
				// A fresh box of the struct; its fields are copied in place.
				value = RuntimeHelpers.GetObjectValue(value);
				for (Type t = type; t != null && t != typeof(ValueType); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(Fields))
						f.SetValue(value, Copy(f.GetValue(value), map));
				return value;
			}
			if (map.TryGetValue(value, out done)) return done;
			if (value is Delegate d) return CopyDelegate(d, map);
			if (value is Array array)
			{
				var copy = (Array)array.Clone();
				map[value] = copy;
				if (!IsPlain(type.GetElementType()))
					foreach (int[] index in Indices(array))
						copy.SetValue(Copy(array.GetValue(index), map), index);
				return copy;
			}
			if (value is IDictionary dict && IsCollection(type))
			{
				var copy = (IDictionary)Activator.CreateInstance(type);
				map[value] = copy;
				foreach (DictionaryEntry e in dict) copy.Add(Copy(e.Key, map), Copy(e.Value, map));
				return copy;
			}
			if (value is IList list && IsCollection(type))
			{
				var copy = (IList)Activator.CreateInstance(type);
				map[value] = copy;
				foreach (object item in list) copy.Add(Copy(item, map));
				return copy;
			}
			if (type.IsSerializable && !IsFramework(type))
			{
				object copy = RuntimeHelpers.GetUninitializedObject(type);
				map[value] = copy;
				CopyFields(value, copy, null, map, false);
				return copy;
			}
			return value; // anything else is shared: the copy holds the same reference
		}

		// A delegate bound to an object of the copied hierarchy is bound to its copy instead.
		static Delegate CopyDelegate(Delegate d, Dictionary<object, object> map)
		{
			Delegate result = null;
			foreach (Delegate part in d.GetInvocationList())
			{
				object target;
				Delegate one = part.Target is Object o && map.TryGetValue(o, out target)
					? Delegate.CreateDelegate(part.GetType(), target, part.Method)
					: part;
				result = Delegate.Combine(result, one);
			}
			map[d] = result;
			return result;
		}

		static IEnumerable<int[]> Indices(Array array)
		{
			if (array.Length == 0) yield break;
			var index = new int[array.Rank];
			for (int r = 0; r < index.Length; r++) index[r] = array.GetLowerBound(r);
			while (true)
			{
				yield return (int[])index.Clone();
				int k = index.Length - 1;
				while (k >= 0 && ++index[k] > array.GetUpperBound(k))
				{
					index[k] = array.GetLowerBound(k);
					k--;
				}
				if (k < 0) yield break;
			}
		}

		static bool IsFramework(Type t)
		{
			string n = t.Assembly.GetName().Name;
			return t.Assembly == typeof(object).Assembly || n.StartsWith("System", StringComparison.Ordinal) || n.StartsWith("Microsoft", StringComparison.Ordinal);
		}

		// Plain: primitives, enums, strings, and structs made only of plain fields (Vector3, Color...).
		static bool IsPlain(Type t)
		{
			lock (plain)
			{
				bool result;
				if (plain.TryGetValue(t, out result)) return result;
				plain[t] = true; // a struct that contains itself indirectly is plain until shown otherwise
				result = ComputePlain(t);
				plain[t] = result;
				return result;
			}
		}

		static bool ComputePlain(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t.IsPointer) return true;
			if (!t.IsValueType) return false;
			for (Type b = t; b != null && b != typeof(ValueType); b = b.BaseType)
				foreach (FieldInfo f in b.GetFields(Fields))
					if (!IsPlain(f.FieldType)) return false;
			return true;
		}
	}
}
