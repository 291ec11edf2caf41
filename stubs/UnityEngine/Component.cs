// Stand-in for UnityEngine.Component and UnityEngine.Behaviour: a part of a GameObject, found by type.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject owner;
		internal bool awoken, started, enableSent;

		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner.transform; } }

		public string tag
		{
			get { return owner.tag; }
			set { owner.tag = value; }
		}

		internal override string GetName() { return owner.name; }
		internal override void SetName(string value) { owner.name = value; }

		// Engine components that must set themselves up when added override this: it runs right
		// after the GameObject is set and before Awake.
		protected internal virtual void Initialize() { }

		internal virtual bool IsEnabled { get { return true; } }

		public T GetComponent<T>() { return owner.GetComponent<T>(); }
		public Component GetComponent(Type type) { return owner.GetComponent(type); }
		public Component GetComponent(string type) { return owner.GetComponent(type); }
		public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
		public Component GetComponentInChildren(Type type) { return owner.GetComponentInChildren(type); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return owner.GetComponentsInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return owner.GetComponentsInChildren(type, includeInactive); }
	}

	public class Behaviour : Component
	{
		bool enabledValue = true;

		// Enabling or disabling on an active GameObject sends OnEnable or OnDisable.
		public bool enabled
		{
			get { return enabledValue; }
			set
			{
				if (enabledValue == value) return;
				enabledValue = value;
				if (owner != null && owner.activeInHierarchy)
				{
					if (value) PlayerLoop.Awaken(this);
					else PlayerLoop.Disable(this);
				}
			}
		}

		internal override bool IsEnabled { get { return enabledValue; } }
	}
}
