// Stand-in for UnityEngine.AnimatorStateInfo: what an Animator layer is playing (its state's hash).
namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal string stateName;

		public int fullPathHash { get { return stateName == null ? 0 : Animator.StringToHash("Base Layer." + stateName); } }
	}
}
