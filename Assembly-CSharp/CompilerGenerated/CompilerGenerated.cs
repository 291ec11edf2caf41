using UnityEngine;

namespace CompilerGenerated
{
	/// <summary>
	/// A purchase result: the kit and whether it was bought. PurchaseCallback is this same type.
	/// </summary>
	public delegate void bl(string kitId, bool success);

	/// <summary>
	/// Makes a curve from a start time and value to an end time and value, such as
	/// AnimationCurve.Linear or AnimationCurve.EaseInOut.
	/// </summary>
	public delegate AnimationCurve bw(float timeStart, float valueStart, float timeEnd, float valueEnd);
}
