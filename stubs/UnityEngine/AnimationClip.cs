// Stand-in for UnityEngine.AnimationClip: float curves bound to members of the object (or a child) and events; sampled and fired for real.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		sealed class CurveBinding
		{
			public string path;
			public Type type;
			public string propertyName;
			public AnimationCurve curve;
		}

		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		readonly List<CurveBinding> bindings = new List<CurveBinding>();
		readonly List<AnimationEvent> eventList = new List<AnimationEvent>();

		public WrapMode wrapMode = WrapMode.Default;

		public AnimationClip() { }

		// The last key time over all curves.
		public float length
		{
			get
			{
				float end = 0f;
				foreach (CurveBinding b in bindings)
					if (b.curve.length > 0) end = Mathf.Max(end, b.curve[b.curve.length - 1].time);
				return end;
			}
		}

		// Kept in time order; an event at a time already used goes after the ones there.
		public void AddEvent(AnimationEvent evt)
		{
			int i = 0;
			while (i < eventList.Count && eventList[i].time <= evt.time) i++;
			eventList.Insert(i, evt);
		}

		// A null curve removes the binding.
		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
		{
			bindings.RemoveAll(b => b.path == (relativePath ?? "") && b.type == type && b.propertyName == propertyName);
			if (curve != null)
				bindings.Add(new CurveBinding { path = relativePath ?? "", type = type, propertyName = propertyName, curve = curve });
		}

		// Flips the sign of rotation keys that lie on the far side of the previous key, so the
		// per-component curves take the short way.
		public void EnsureQuaternionContinuity()
		{
			var groups = new Dictionary<string, AnimationCurve[]>();
			foreach (CurveBinding b in bindings)
			{
				string member, sub;
				Split(b.propertyName, out member, out sub);
				if (sub == null || MemberName(member) != "localRotation") continue;
				int c = "xyzw".IndexOf(sub, StringComparison.Ordinal);
				if (sub.Length != 1 || c < 0) continue;
				string key = b.path + "|" + b.type.FullName + "|" + member;
				AnimationCurve[] curves;
				if (!groups.TryGetValue(key, out curves)) groups[key] = curves = new AnimationCurve[4];
				curves[c] = b.curve;
			}
			foreach (AnimationCurve[] curves in groups.Values)
			{
				if (Array.IndexOf(curves, null) >= 0) continue;
				int n = curves[0].length;
				if (curves[1].length != n || curves[2].length != n || curves[3].length != n) continue;
				Keyframe[][] keys = new Keyframe[4][];
				for (int c = 0; c < 4; c++) keys[c] = curves[c].keys;
				for (int i = 1; i < n; i++)
				{
					float dot = 0f;
					for (int c = 0; c < 4; c++) dot += keys[c][i - 1].value * keys[c][i].value;
					if (dot >= 0f) continue;
					for (int c = 0; c < 4; c++)
					{
						Keyframe k = keys[c][i];
						keys[c][i] = new Keyframe(k.time, -k.value, -k.inTangent, -k.outTangent);
					}
				}
				for (int c = 0; c < 4; c++) curves[c].keys = keys[c];
			}
		}

		// When playback of the clip is over: its last key or its last event, whichever is later.
		internal float EndTime
		{
			get
			{
				float end = length;
				if (eventList.Count > 0) end = Mathf.Max(end, eventList[eventList.Count - 1].time);
				return end;
			}
		}

		// Writes every curve's value at the given time into the bound members.
		public void SampleAnimation(GameObject go, float time)
		{
			var values = new Dictionary<KeyValuePair<object, MemberInfo>, object>();
			var order = new List<KeyValuePair<object, MemberInfo>>();
			foreach (CurveBinding b in bindings)
			{
				object target = Target(go, b.path, b.type);
				if (target == null) continue;
				string member, sub;
				Split(b.propertyName, out member, out sub);
				MemberInfo m = FindMember(target.GetType(), MemberName(member));
				if (m == null) continue;
				var key = new KeyValuePair<object, MemberInfo>(target, m);
				object boxed;
				if (!values.TryGetValue(key, out boxed))
				{
					boxed = GetValue(target, m);
					order.Add(key);
				}
				float v = b.curve.Evaluate(time);
				if (sub == null)
				{
					object converted = Convert(v, MemberType(m));
					if (converted != null) boxed = converted;
				}
				else if (boxed != null)
				{
					MemberInfo s = FindMember(boxed.GetType(), sub);
					object converted = s == null ? null : Convert(v, MemberType(s));
					if (converted != null) SetValue(boxed, s, converted);
				}
				values[key] = boxed;
			}
			foreach (var key in order)
			{
				object value = values[key];
				if (value == null) continue;
				if (value is Quaternion) value = Quaternion.Normalize((Quaternion)value);
				SetValue(key.Key, key.Value, value);
			}
		}

		// Sends the events with from < time <= to (from <= time when includeFrom).
		internal void FireEvents(GameObject go, float from, float to, bool includeFrom)
		{
			foreach (AnimationEvent e in eventList.ToArray())
			{
				bool after = includeFrom ? e.time >= from : e.time > from;
				if (after && e.time <= to && go != null) Deliver(go, e);
			}
		}

		// The argument is picked by the receiver's parameter type, as Unity does.
		static void Deliver(GameObject go, AnimationEvent e)
		{
			Type parameter = null;
			bool found = false;
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is MonoBehaviour)) continue;
				for (Type t = c.GetType(); t != null && !found; t = t.BaseType)
					foreach (MethodInfo mi in t.GetMethods(Members | BindingFlags.DeclaredOnly))
					{
						if (mi.Name != e.functionName) continue;
						ParameterInfo[] ps = mi.GetParameters();
						if (ps.Length > 1) continue;
						parameter = ps.Length == 1 ? ps[0].ParameterType : null;
						found = true;
						break;
					}
				if (found) break;
			}
			object arg = null;
			if (parameter == typeof(string)) arg = e.stringParameter;
			else if (parameter == typeof(float)) arg = e.floatParameter;
			else if (parameter == typeof(int)) arg = e.intParameter;
			else if (parameter == typeof(AnimationEvent)) arg = e;
			else if (parameter != null && typeof(Object).IsAssignableFrom(parameter)) arg = e.objectReferenceParameter;
			if (arg != null) go.SendMessage(e.functionName, arg, e.messageOptions);
			else go.SendMessage(e.functionName, e.messageOptions);
		}

		static object Target(GameObject go, string path, Type type)
		{
			GameObject node = go;
			if (!string.IsNullOrEmpty(path))
			{
				Transform child = go.transform.Find(path);
				if (child == null) return null;
				node = child.gameObject;
			}
			if (type == typeof(GameObject)) return node;
			if (type == typeof(Transform)) return node.transform;
			Component c = node.GetComponent(type);
			return c == null ? null : c;
		}

		static void Split(string propertyName, out string member, out string sub)
		{
			int dot = propertyName.IndexOf('.');
			if (dot < 0)
			{
				member = propertyName;
				sub = null;
			}
			else
			{
				member = propertyName.Substring(0, dot);
				sub = propertyName.Substring(dot + 1);
			}
		}

		// Serialized names ("m_LocalPosition") map to the script names ("localPosition").
		static string MemberName(string name)
		{
			if (name.StartsWith("m_", StringComparison.Ordinal) && name.Length > 2)
				return char.ToLowerInvariant(name[2]) + name.Substring(3);
			return name;
		}

		/// <summary>
		/// Takes a writable property with no index parameters before a field of the same name,
		/// public or not, walking from the type up through its base types. Unity instead binds a
		/// curve to serialized data: a script's serialized fields, or a built-in component's own
		/// properties. A curve that reaches a script's C# property, or a field that is not
		/// serialized, is therefore applied here but not in Unity.
		/// </summary>
		static MemberInfo FindMember(Type type, string name)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				PropertyInfo p = t.GetProperty(name, Members | BindingFlags.DeclaredOnly);
				if (p != null && p.CanWrite && p.GetIndexParameters().Length == 0) return p;
				FieldInfo f = t.GetField(name, Members | BindingFlags.DeclaredOnly);
				if (f != null) return f;
			}
			return null;
		}

		static Type MemberType(MemberInfo m)
		{
			return m is PropertyInfo ? ((PropertyInfo)m).PropertyType : ((FieldInfo)m).FieldType;
		}

		static object GetValue(object target, MemberInfo m)
		{
			PropertyInfo p = m as PropertyInfo;
			if (p != null) return p.CanRead ? p.GetValue(target) : null;
			return ((FieldInfo)m).GetValue(target);
		}

		static void SetValue(object target, MemberInfo m, object value)
		{
			PropertyInfo p = m as PropertyInfo;
			if (p != null) p.SetValue(target, value);
			else ((FieldInfo)m).SetValue(target, value);
		}

		// Null for a member that is not a number or a bool: such a binding is left alone.
		static object Convert(float v, Type type)
		{
			if (type == typeof(float)) return v;
			if (type == typeof(double)) return (double)v;
			if (type == typeof(int)) return (int)Math.Round(v);
			if (type == typeof(bool)) return v > 0.5f;
			return null;
		}
	}
}
