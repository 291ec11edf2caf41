// Stand-in for UnityEngine.Events (UnityAction, UnityEvent, UnityEvent<T0>): listener lists invoked in the order added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	// Serializable as in Unity, so Instantiate gives a copy its own listener list.
	[Serializable]
	public abstract class UnityEventBase
	{
		internal List<Delegate> m_Calls = new List<Delegate>();
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call)
		{
			m_Calls.Add(call);
		}

		public void Invoke()
		{
			foreach (Delegate d in m_Calls.ToArray())
				((UnityAction)d)();
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call)
		{
			m_Calls.Add(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach (Delegate d in m_Calls.ToArray())
				((UnityAction<T0>)d)(arg0);
		}
	}
}
