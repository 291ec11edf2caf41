// Stand-in for UnityEngine.Object: fake null, names and ids, Instantiate, Destroy, FindObjectsOfType.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
	public class Object
	{
		static int lastId;

		int instanceId = Interlocked.Increment(ref lastId);
		string objectName = "";
		internal bool destroyed;

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName() { return objectName; }
		internal virtual void SetName(string value) { objectName = value; }

		public int GetInstanceID() { return instanceId; }

		// Unity's fake null: a destroyed object compares equal to null and is false.
		static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNull(x), yNull = IsNull(y);
			if (xNull || yNull) return xNull && yNull;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) { return !(x == y); }

		public static implicit operator bool(Object exists) { return !IsNull(exists); }

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object)) return false;
			return this == (Object)other;
		}

		public override int GetHashCode() { return instanceId; }

		public override string ToString() { return destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

		// Instantiate: a deep copy; for a GameObject or Component, of the whole GameObject and its children.

		public static Object Instantiate(Object original)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			return Cloner.Clone(original);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			return Cloner.Clone(original, position, rotation);
		}

		// Destroy takes effect at the end of the frame (or after t seconds of game time).
		public static void Destroy(Object obj, float t = 0f)
		{
			if (IsNull(obj)) return;
			PlayerLoop.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
		{
			if (IsNull(obj)) return;
			PlayerLoop.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			// There is one scene and it is never unloaded: nothing to keep.
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = PlayerLoop.FindAll(type);
			var result = (Object[])Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), found.Count);
			found.CopyTo(result);
			return result;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return PlayerLoop.FindAll(typeof(T)).ConvertAll(o => (T)o).ToArray();
		}

		public static Object FindObjectOfType(Type type)
		{
			List<Object> found = PlayerLoop.FindAll(type);
			return found.Count > 0 ? found[0] : null;
		}

		// The first step of copying a plain Object (a Material, a Texture2D...); Cloner deep-copies its fields after.
		internal Object ShallowCopy()
		{
			var copy = (Object)MemberwiseClone();
			copy.instanceId = Interlocked.Increment(ref lastId);
			return copy;
		}
	}
}
