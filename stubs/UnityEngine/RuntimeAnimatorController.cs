// Stand-in for UnityEngine.RuntimeAnimatorController: the scene's state machine reduced to which clip a parameter change plays.
using System.Collections.Generic;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
		internal sealed class Transition
		{
			public string parameter;
			public bool value;
			public AnimationClip clip;
		}

		internal readonly List<Transition> transitions = new List<Transition>();

		// Setting the parameter to the value (a trigger counts as true) plays the clip, whose
		// name is the state's name. Set up by whoever builds the scene, as the controller asset would.
		public void AddClip(string parameter, bool value, AnimationClip clip)
		{
			transitions.RemoveAll(t => t.parameter == parameter && t.value == value);
			transitions.Add(new Transition { parameter = parameter, value = value, clip = clip });
		}

		internal AnimationClip ClipFor(string parameter, bool value)
		{
			foreach (Transition t in transitions)
				if (t.parameter == parameter && t.value == value) return t.clip;
			return null;
		}
	}
}
