// Stand-in for UnityEngine.ScriptableObject: a script object outside the scene, made by CreateInstance.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		// Runs Awake and OnEnable, as Unity does for a new instance.
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			var so = (T)Activator.CreateInstance(typeof(T), true);
			PlayerLoop.AddScriptable(so);
			PlayerLoop.Call(so, "Awake");
			PlayerLoop.Call(so, "OnEnable");
			return so;
		}
	}
}
