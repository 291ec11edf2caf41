// Stand-in for UnityEngine.AnimationCurve: keys evaluated with cubic Hermite segments from their tangents, wrap modes at the ends.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	[Serializable]
	public class AnimationCurve
	{
		List<Keyframe> m_Keys = new List<Keyframe>();

		public WrapMode preWrapMode = WrapMode.ClampForever;
		public WrapMode postWrapMode = WrapMode.ClampForever;

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		public Keyframe[] keys
		{
			get { return m_Keys.ToArray(); }
			set
			{
				m_Keys = new List<Keyframe>(value ?? new Keyframe[0]);
				SortKeys();
			}
		}

		public int length { get { return m_Keys.Count; } }

		public Keyframe this[int index] { get { return m_Keys[index]; } }

		void SortKeys()
		{
			// OrderBy is stable, so keys at equal times keep their order.
			m_Keys = m_Keys.OrderBy(k => k.time).ToList();
		}

		public float Evaluate(float time)
		{
			int count = m_Keys.Count;
			if (count == 0) return 0f;
			if (count == 1) return m_Keys[0].value;
			Keyframe first = m_Keys[0], last = m_Keys[count - 1];
			float span = last.time - first.time;
			if (time < first.time)
			{
				if (span <= 0f) return first.value;
				if (preWrapMode == WrapMode.Loop) time = first.time + Mathf.Repeat(time - first.time, span);
				else if (preWrapMode == WrapMode.PingPong) time = first.time + Mathf.PingPong(time - first.time, span);
				else return first.value;
			}
			else if (time > last.time)
			{
				if (span <= 0f) return last.value;
				if (postWrapMode == WrapMode.Loop) time = first.time + Mathf.Repeat(time - first.time, span);
				else if (postWrapMode == WrapMode.PingPong) time = first.time + Mathf.PingPong(time - first.time, span);
				else return last.value;
			}
			int i = 0;
			while (i < count - 2 && time > m_Keys[i + 1].time) i++;
			return Hermite(time, m_Keys[i], m_Keys[i + 1]);
		}

		// Cubic Hermite between two keys; an infinite tangent makes the segment a step that holds
		// the first key's value.
		static float Hermite(float time, Keyframe k0, Keyframe k1)
		{
			float dx = k1.time - k0.time;
			if (dx <= 0f) return k1.value;
			float m0 = k0.outTangent * dx;
			float m1 = k1.inTangent * dx;
			if (float.IsInfinity(m0) || float.IsNaN(m0) || float.IsInfinity(m1) || float.IsNaN(m1)) return k0.value;
			float t = (time - k0.time) / dx;
			float t2 = t * t;
			float t3 = t2 * t;
			float a = 2f * t3 - 3f * t2 + 1f;
			float b = t3 - 2f * t2 + t;
			float c = t3 - t2;
			float d = -2f * t3 + 3f * t2;
			return a * k0.value + b * m0 + c * m1 + d * k1.value;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
			float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}
	}
}
