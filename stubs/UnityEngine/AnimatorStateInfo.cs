// Stand-in for UnityEngine.AnimatorStateInfo: what an Animator layer is playing (state hashes, normalized time, length).
namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal string stateName;
		internal float stateLength;
		internal float stateNormalizedTime;

		public int fullPathHash { get { return stateName == null ? 0 : Animator.StringToHash("Base Layer." + stateName); } }
		public int shortNameHash { get { return stateName == null ? 0 : Animator.StringToHash(stateName); } }
		public float normalizedTime { get { return stateNormalizedTime; } }
		public float length { get { return stateLength; } }

		public bool IsName(string name)
		{
			return stateName != null && (name == stateName || name == "Base Layer." + stateName);
		}
	}
}
