// Stand-in for UnityEngine.GameObject: name, tag, layer, active state, components, lookups and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal readonly bool isPrefab;     // an asset outside the scene (PlayerLoop.BuildingPrefabs)
		internal bool activeSelfValue = true;
		readonly Transform transformComponent;

		/// <summary>
		/// Any string can be set as the tag here; Unity rejects a tag that is not defined in its
		/// tag manager.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }

		public GameObject(string name) : this(name, PlayerLoop.BuildingPrefabs) { }

		internal GameObject(string name, bool prefab)
		{
			this.name = name;
			isPrefab = prefab;
			if (!prefab) PlayerLoop.AddGameObject(this);
			transformComponent = (Transform)PlayerLoop.CreateComponent(typeof(Transform), this);
		}

		public Transform transform { get { return transformComponent; } }
		public GameObject gameObject { get { return this; } }

		public bool activeSelf { get { return activeSelfValue; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transformComponent; t != null; t = t.parentTransform)
					if (!t.gameObject.activeSelfValue) return false;
				return true;
			}
		}

		// Activation runs Awake (first time) and OnEnable through the hierarchy; deactivation OnDisable.
		public void SetActive(bool value)
		{
			if (activeSelfValue == value) return;
			bool was = activeInHierarchy;
			activeSelfValue = value;
			bool now = activeInHierarchy;
			if (now && !was) PlayerLoop.Activate(this);
			else if (was && !now) PlayerLoop.Deactivate(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (req.m_Type0 != null && GetComponent(req.m_Type0) == null)
					AddComponent(req.m_Type0);
			Component c = PlayerLoop.CreateComponent(componentType, this);
			if (activeInHierarchy) PlayerLoop.Awaken(c);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
				if (c is T found) return found;
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in components)
				if (c.GetType().Name == type) return c;
			return null;
		}

		public T GetComponentInChildren<T>()
		{
			foreach (Component c in InChildren(false))
				if (c is T found) return found;
			return default(T);
		}

		public Component GetComponentInChildren(Type type)
		{
			foreach (Component c in InChildren(false))
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var found = new List<T>();
			foreach (Component c in InChildren(includeInactive))
				if (c is T t) found.Add(t);
			return found.ToArray();
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			var found = new List<Component>();
			foreach (Component c in InChildren(includeInactive))
				if (type.IsInstanceOfType(c)) found.Add(c);
			var result = (Component[])Array.CreateInstance(typeof(Component).IsAssignableFrom(type) ? type : typeof(Component), found.Count);
			found.CopyTo(result);
			return result;
		}

		// This object's components then its children's, depth first; inactive ones only when asked.
		IEnumerable<Component> InChildren(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			foreach (Component c in components.ToArray()) yield return c;
			foreach (Transform child in transformComponent.children.ToArray())
				foreach (Component c in child.gameObject.InChildren(includeInactive))
					yield return c;
		}

		// The first active object of the name; a name with '/' is a path of names down the hierarchy.
		public static GameObject Find(string name)
		{
			string[] path = name.Split('/');
			foreach (GameObject go in PlayerLoop.SceneObjects())
			{
				if (!go.activeInHierarchy) continue;
				Transform t = go.transform;
				int i = path.Length - 1;
				while (i >= 0 && t != null && t.name == path[i]) { t = t.parentTransform; i--; }
				if (i < 0 || (i == 0 && path[0].Length == 0 && t == null)) return go;
			}
			return null;
		}

		/// <summary>
		/// Any tag string is accepted here, so a tag that is not defined gives null in this stub,
		/// unlike Unity, which throws for a tag missing from its tag manager.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in PlayerLoop.SceneObjects())
				if (go.tag == tag && go.activeInHierarchy) return go;
			return null;
		}

		// Calls the named method on every script of this object, by reflection.
		public void SendMessage(string methodName) { PlayerLoop.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { PlayerLoop.Send(this, methodName, value, true, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { PlayerLoop.Send(this, methodName, value, true, options); }
		public void SendMessage(string methodName, SendMessageOptions options) { PlayerLoop.Send(this, methodName, null, false, options); }
	}
}
