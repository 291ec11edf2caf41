// Stand-in for UnityEngine.AnimationState: one clip's playback (time, speed, wrap mode) inside an Animation or Animator.
using System;

namespace UnityEngine
{
	[Serializable]
	public sealed class AnimationState
	{
		public string name;
		public AnimationClip clip;
		public float time;
		public float speed = 1f;
		public bool enabled;
		public WrapMode wrapMode = WrapMode.Default;

		// True until the first step after a (re)start, so events at the start time fire too.
		internal bool fresh;

		internal AnimationState(AnimationClip clip, string name)
		{
			this.clip = clip;
			this.name = name;
			wrapMode = clip.wrapMode;
		}

		internal void Start(float atTime)
		{
			enabled = true;
			time = atTime;
			fresh = true;
		}

		// Advances by deltaTime (times speed), samples the clip into the object and sends the events
		// passed on the way. A clip that does not loop or clamp stops at its end.
		internal void Step(GameObject go, float deltaTime, WrapMode defaultWrap)
		{
			if (!enabled) return;
			WrapMode mode = wrapMode != WrapMode.Default ? wrapMode : defaultWrap;
			float end = clip.EndTime;
			float from = time;
			bool includeFrom = fresh;
			fresh = false;
			time += deltaTime * speed;
			if ((mode == WrapMode.Loop || mode == WrapMode.PingPong) && end > 0f)
			{
				while (time >= end)
				{
					clip.FireEvents(go, from, end, includeFrom);
					time -= end;
					from = 0f;
					includeFrom = true;
				}
				clip.SampleAnimation(go, time);
				clip.FireEvents(go, from, time, includeFrom);
				return;
			}
			if (time >= end)
			{
				clip.SampleAnimation(go, end);
				if (mode != WrapMode.ClampForever)
				{
					enabled = false;
					time = 0f;
				}
				clip.FireEvents(go, from, end, includeFrom);
				return;
			}
			clip.SampleAnimation(go, time);
			clip.FireEvents(go, from, time, includeFrom);
		}
	}
}
