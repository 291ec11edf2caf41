// Stand-in for UnityEngine.Animation (legacy): named clips played in game time, sampled into the object, with their events sent.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animation : Behaviour
	{
		public WrapMode wrapMode = WrapMode.Default;

		List<AnimationState> states = new List<AnimationState>();

		public AnimationState this[string name]
		{
			get
			{
				foreach (AnimationState s in states)
					if (s.name == name) return s;
				return null;
			}
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			states.RemoveAll(s => s.name == newName);
			states.Add(new AnimationState(clip, newName));
		}

		// Stops the other clips; a clip already playing goes on from where it is.
		public bool Play(string animation)
		{
			AnimationState state = this[animation];
			if (state == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return false;
			}
			foreach (AnimationState s in states)
				if (s != state) s.enabled = false;
			if (!state.enabled) state.Start(0f);
			return true;
		}

		void Update()
		{
			WrapMode fallback = wrapMode == WrapMode.Default ? WrapMode.Once : wrapMode;
			foreach (AnimationState s in states.ToArray())
				if (s.enabled) s.Step(gameObject, Time.deltaTime, fallback);
		}
	}
}
