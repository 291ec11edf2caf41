// Stand-in for the Unity player loop: runs frames (Start, Update, coroutines, LateUpdate, OnGUI,
// end-of-frame destruction), sends the application messages, and keeps the scene's registries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		/// <summary>Game time of one frame.</summary>
		public const float FrameSeconds = 1f / 30f;

		/// <summary>While true, new GameObjects are prefabs: assets outside the scene that get no
		/// messages and are not found by Find or FindObjectsOfType; instantiating one gives a scene object.</summary>
		public static bool BuildingPrefabs { get; set; }

		static readonly List<GameObject> scene = new List<GameObject>();
		static readonly List<Component> scripts = new List<Component>();     // scene components with frame or application messages
		static readonly List<Component> unstarted = new List<Component>();   // those of them not yet started
		static readonly List<ScriptableObject> scriptables = new List<ScriptableObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
		static bool inEndOfFrame;

		static readonly string[] scriptMessages = { "Start", "Update", "LateUpdate", "OnGUI", "OnApplicationFocus", "OnApplicationQuit" };
		static readonly Type[] noArgs = Type.EmptyTypes, boolArg = { typeof(bool) };
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
		static readonly Dictionary<Type, PropertyInfo> isDoneProperties = new Dictionary<Type, PropertyInfo>();

		/// <summary>One frame: time steps; Start (once, for scripts not yet started); Update; coroutines
		/// waiting on null, WaitForSeconds, a Coroutine or a WWW; LateUpdate; OnGUI; coroutines waiting
		/// on WaitForEndOfFrame; the destructions that are due; then Input.EndFrame().</summary>
		public static void RunFrame()
		{
			Time.frameCount++;
			Time.time = (float)(Time.frameCount * (double)FrameSeconds);
			Time.realtimeSinceStartup = Time.time;
			Time.deltaTime = FrameSeconds;

			RunStarts();
			foreach (Component c in scripts.ToArray())
				if (Running(c)) Call(c, "Update");
			ResumeCoroutines(false);
			foreach (Component c in scripts.ToArray())
				if (Running(c)) Call(c, "LateUpdate");
			foreach (Component c in scripts.ToArray())
				if (Running(c)) Call(c, "OnGUI");
			inEndOfFrame = true;
			ResumeCoroutines(true);
			inEndOfFrame = false;
			RunDestroys();
			Input.EndFrame();
		}

		public static void SendApplicationFocus(bool focus) { SendToAll("OnApplicationFocus", focus); }
		public static void SendApplicationQuit() { SendToAll("OnApplicationQuit"); }

		/// <summary>Destroys every scene object and ScriptableObject (with OnDisable/OnDestroy), clears
		/// the registries, coroutines and pending destructions, and sets Time back to the start.</summary>
		public static void Reset()
		{
			foreach (GameObject go in scene.ToArray())
				if (go.transform.parentTransform == null) DestroyNow(go);
			foreach (ScriptableObject so in scriptables.ToArray()) DestroyNow(so);
			scene.Clear();
			scripts.Clear();
			unstarted.Clear();
			scriptables.Clear();
			coroutines.Clear();
			pendingDestroy.Clear();
			BuildingPrefabs = false;
			Time.frameCount = 0;
			Time.time = 0f;
			Time.realtimeSinceStartup = 0f;
			Time.deltaTime = FrameSeconds;
		}

		static void RunStarts()
		{
			bool any = true;
			while (any)
			{
				any = false;
				foreach (Component c in unstarted.ToArray())
				{
					if (c.destroyed || !c.awoken || !c.IsEnabled || !c.owner.activeInHierarchy) continue;
					c.started = true;
					unstarted.Remove(c);
					any = true;
					Call(c, "Start");
				}
			}
		}

		static bool Running(Component c) { return !c.destroyed && c.started && c.IsEnabled && c.owner.activeInHierarchy; }

		static void SendToAll(string message, params object[] args)
		{
			foreach (Component c in scripts.ToArray())
				if (!c.destroyed && c.awoken && c.owner.activeInHierarchy) Call(c, message, args);
		}

		// Registries.

		internal static List<GameObject> SceneObjects() { return scene; }

		internal static void AddGameObject(GameObject go) { scene.Add(go); }

		internal static void AddScriptable(ScriptableObject so) { scriptables.Add(so); }

		internal static Component CreateComponent(Type type, GameObject go)
		{
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
				throw new ArgumentException("AddComponent asked for " + type + ", which is not a component type.");
			var c = (Component)Activator.CreateInstance(type, true);
			c.owner = go;
			go.components.Add(c);
			if (!go.isPrefab && Array.Exists(scriptMessages, m => Method(type, m) != null))
			{
				scripts.Add(c);
				unstarted.Add(c);
			}
			c.Initialize();
			return c;
		}

		// Active objects' GameObjects and components of the type, then ScriptableObjects, in creation order.
		internal static List<Object> FindAll(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in scene)
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.components)
					if (type.IsInstanceOfType(c)) found.Add(c);
			}
			foreach (ScriptableObject so in scriptables)
				if (type.IsInstanceOfType(so)) found.Add(so);
			return found;
		}

		/// <summary>Loads a scene as Unity does: every given root is active before any Awake runs, then
		/// each active object gets Awake and OnEnable.</summary>
		public static void LoadScene(IList<GameObject> roots)
		{
			foreach (GameObject go in roots) go.activeSelfValue = true;
			foreach (GameObject go in roots)
				if (go.activeInHierarchy) Activate(go);
		}

		// Activation: Awake once, then OnEnable if enabled, through the newly active hierarchy.

		internal static void Activate(GameObject go)
		{
			if (go.isPrefab) return;
			foreach (Component c in go.components.ToArray()) Awaken(c);
			foreach (Transform child in go.transform.children.ToArray())
				if (child.gameObject.activeSelfValue) Activate(child.gameObject);
		}

		internal static void Awaken(Component c)
		{
			if (c.destroyed || c.owner.isPrefab || !c.owner.activeInHierarchy) return;
			if (!c.awoken)
			{
				c.awoken = true;
				Call(c, "Awake");
			}
			if (!c.enableSent && c.IsEnabled && !c.destroyed && c.owner.activeInHierarchy)
			{
				c.enableSent = true;
				Call(c, "OnEnable");
			}
		}

		internal static void Deactivate(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				Disable(c);
				if (c is MonoBehaviour mb) StopCoroutines(mb);
			}
			foreach (Transform child in go.transform.children.ToArray())
				if (child.gameObject.activeSelfValue) Deactivate(child.gameObject);
		}

		internal static void Disable(Component c)
		{
			if (!c.enableSent) return;
			c.enableSent = false;
			Call(c, "OnDisable");
		}

		// Destruction.

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		static void RunDestroys()
		{
			while (true)
			{
				var due = pendingDestroy.FindAll(p => p.Value <= Time.time);
				if (due.Count == 0) return;
				pendingDestroy.RemoveAll(p => p.Value <= Time.time);
				foreach (var p in due) DestroyNow(p.Key);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			switch (obj)
			{
				case GameObject go:
					if (go.activeInHierarchy) Deactivate(go);
					Transform own = go.transform;
					if (own.parentTransform != null)
					{
						own.parentTransform.children.Remove(own);
						own.parentTransform = null;
					}
					DestroyTree(go);
					break;
				case Transform t:
					Debug.LogError("Destroying the transform component of '" + t.name + "' is not allowed.");
					break;
				case Component c:
					Disable(c);
					DestroyComponent(c);
					c.owner.components.Remove(c);
					break;
				case ScriptableObject so:
					Call(so, "OnDisable");
					Call(so, "OnDestroy");
					scriptables.Remove(so);
					so.destroyed = true;
					break;
				default:
					obj.destroyed = true;
					break;
			}
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray()) DestroyComponent(c);
			foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
			go.destroyed = true;
			scene.Remove(go);
		}

		static void DestroyComponent(Component c)
		{
			if (c.awoken) Call(c, "OnDestroy");
			if (c is MonoBehaviour mb) StopCoroutines(mb);
			scripts.Remove(c);
			unstarted.Remove(c);
			c.destroyed = true;
		}

		// Coroutines.

		internal static void StartCoroutine(Coroutine co)
		{
			coroutines.Add(co);
			Step(co);
		}

		// Runs the routine up to its next yield and notes what it waits for.
		static void Step(Coroutine co)
		{
			while (!co.done)
			{
				bool more;
				try { more = co.routine.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogError(e);
					more = false;
				}
				if (!more)
				{
					Finish(co);
					return;
				}
				object y = co.routine.Current;
				co.waitingFor = null;
				co.atEndOfFrame = false;
				co.readyTime = 0f;
				co.readyFrame = Time.frameCount + 1;
				if (y is Coroutine nested)
				{
					if (nested.done) continue;   // already finished: go straight on
					co.waitingFor = nested;
					nested.waiters.Add(co);
				}
				else if (y is WaitForSeconds wait)
					co.readyTime = Time.time + wait.seconds;
				else if (y is WaitForEndOfFrame)
				{
					co.atEndOfFrame = true;
					co.readyFrame = inEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
				}
				else if (y != null && IsDoneProperty(y.GetType()) != null)
					co.waitingFor = y;
				return;
			}
		}

		static void Finish(Coroutine co)
		{
			co.done = true;
			coroutines.Remove(co);
			Coroutine[] waiting = co.waiters.ToArray();
			co.waiters.Clear();
			foreach (Coroutine w in waiting)
			{
				if (w.done) continue;
				w.waitingFor = null;
				Step(w);
			}
		}

		static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done || co.atEndOfFrame != endOfFrame || co.waitingFor is Coroutine) continue;
				if (Time.frameCount < co.readyFrame || Time.time < co.readyTime) continue;
				if (co.waitingFor != null && !(bool)IsDoneProperty(co.waitingFor.GetType()).GetValue(co.waitingFor)) continue;
				Step(co);
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine co in coroutines.ToArray())
				if (co.owner == (object)owner)
				{
					co.done = true;
					coroutines.Remove(co);
				}
		}

		static PropertyInfo IsDoneProperty(Type type)
		{
			PropertyInfo p;
			if (!isDoneProperties.TryGetValue(type, out p))
			{
				p = type.GetProperty("isDone", BindingFlags.Public | BindingFlags.Instance);
				if (p != null && p.PropertyType != typeof(bool)) p = null;
				isDoneProperties[type] = p;
			}
			return p;
		}

		// Messages, found by reflection on the object's class and its bases (public or private).

		static MethodInfo Method(Type type, string message)
		{
			var key = new KeyValuePair<Type, string>(type, message);
			MethodInfo m;
			if (methods.TryGetValue(key, out m)) return m;
			Type[] args = message == "OnApplicationFocus" ? boolArg : noArgs;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
			methods[key] = m;
			return m;
		}

		internal static void Call(Object target, string message, params object[] args)
		{
			MethodInfo m = Method(target.GetType(), message);
			if (m != null) Invoke(target, m, args);
		}

		// A script error is logged and the frame goes on, as in Unity; a returned IEnumerator runs as a coroutine.
		static void Invoke(Object target, MethodInfo m, object[] args)
		{
			object result;
			try { result = m.Invoke(target, args.Length == 0 ? null : args); }
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException ?? e);
				return;
			}
			if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
		}

		// SendMessage: every script of the object with a method of the name taking the value (or nothing).
		internal static void Send(GameObject go, string methodName, object value, bool hasValue, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is MonoBehaviour) || c.destroyed) continue;
				MethodInfo m = MessageMethod(c.GetType(), methodName, value, hasValue);
				if (m == null) continue;
				received = true;
				Invoke(c, m, m.GetParameters().Length == 0 ? new object[0] : new[] { value });
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		static MethodInfo MessageMethod(Type type, string name, object value, bool hasValue)
		{
			MethodInfo withoutArg = null;
			for (Type t = type; t != null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0 && withoutArg == null) withoutArg = m;
					if (ps.Length == 1 && hasValue)
					{
						Type p = ps[0].ParameterType;
						if (value == null ? !p.IsValueType : p.IsInstanceOfType(value)) return m;
					}
				}
			return withoutArg;
		}
	}
}
