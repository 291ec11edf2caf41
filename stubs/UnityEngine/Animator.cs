// Stand-in for UnityEngine.Animator: keeps its parameters; a parameter change its controller maps to a clip plays that clip in game time (curves and events).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		public RuntimeAnimatorController runtimeAnimatorController;
		public float speed = 1f;

		Dictionary<string, bool> bools = new Dictionary<string, bool>();
		List<string> triggers = new List<string>();

		// The clip started by each parameter; the last started one is the current state.
		Dictionary<string, AnimationState> playing = new Dictionary<string, AnimationState>();
		AnimationState current;

		public void SetTrigger(string name)
		{
			if (!Begin(name, true) && !triggers.Contains(name)) triggers.Add(name);
		}

		public void SetBool(string name, bool value)
		{
			bool old;
			bools.TryGetValue(name, out old);
			bools[name] = value;
			if (old != value) Begin(name, value);
		}

		public bool GetBool(string name)
		{
			bool value;
			bools.TryGetValue(name, out value);
			return value;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			AnimatorStateInfo info = new AnimatorStateInfo();
			if (current != null)
			{
				info.stateName = current.name;
			}
			return info;
		}

		// Jumps to the named state's clip at the given normalized time; events from there on are still sent.
		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			if (runtimeAnimatorController == null) return;
			foreach (RuntimeAnimatorController.Transition t in runtimeAnimatorController.transitions)
			{
				if (StringToHash(t.clip.name) != stateNameHash && StringToHash("Base Layer." + t.clip.name) != stateNameHash) continue;
				AnimationState state = new AnimationState(t.clip, t.clip.name);
				state.Start(float.IsInfinity(normalizedTime) ? 0f : normalizedTime * t.clip.EndTime);
				playing[t.parameter] = state;
				current = state;
				return;
			}
		}

		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
			}
			return (int)~crc;
		}

		bool Begin(string parameter, bool value)
		{
			AnimationClip clip = runtimeAnimatorController == null ? null : runtimeAnimatorController.ClipFor(parameter, value);
			if (clip == null) return false;
			AnimationState state = new AnimationState(clip, clip.name);
			state.Start(0f);
			playing[parameter] = state;
			current = state;
			return true;
		}

		void Update()
		{
			var running = new List<KeyValuePair<string, AnimationState>>(playing);
			foreach (var pair in running)
			{
				pair.Value.Step(gameObject, Time.deltaTime * speed, WrapMode.Once);
				AnimationState now;
				if (!pair.Value.enabled && playing.TryGetValue(pair.Key, out now) && now == pair.Value)
					playing.Remove(pair.Key);
			}
		}
	}
}
