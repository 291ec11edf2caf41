using UnityEngine;

/// <summary>
/// Inverse kinematics for a chain of parts.
/// </summary>
public static class IK {
	/// <summary>
	/// Cyclic coordinate descent. Link 0 is the part being dragged and endEffector the grabbed
	/// point on it; each later link is the parent of the one before, up to the last link that
	/// may move. For each link k: the world pivot where it meets its parent (jointPositions), the
	/// parent's connector direction and up (jointDirections, jointDirectionsUp), the link's own
	/// connector direction and up (connectionDirections, connectionDirectionsUp), the curve that
	/// limits the connection (splines, see SplineLimit) and whether the link carries the joint of
	/// the connection (jointToParent). Every pass turns each link about its pivot, together with
	/// the links below it, to bring endEffector toward target, within its limit. Stops once the
	/// end is within threshold of the target. The direction and position arrays are updated as
	/// the links turn.
	/// </summary>
	public static void ChainIK(Vector3 target, float threshold, Vector3 endEffector, Transform[] chain,
		Vector3[] jointPositions, Vector3[] jointDirections, Vector3[] connectionDirections, AnimationCurve[] splines,
		Vector3[] jointDirectionsUp, Vector3[] connectionDirectionsUp, bool[] jointToParent, int iterations)
	{
		if (chain == null || chain.Length == 0) return;
		int n = chain.Length;

		for (int it = 0; it < iterations; it++) {
			if ((endEffector - target).magnitude <= threshold) return;

			for (int k = 0; k < n; k++) {
				Vector3 pivot = jointPositions[k];
				Vector3 toEnd = endEffector - pivot;
				Vector3 toTarget = target - pivot;
				if (toEnd.sqrMagnitude < 1e-8f || toTarget.sqrMagnitude < 1e-8f) continue;

				Quaternion turn = Quaternion.FromToRotation(toEnd, toTarget);

				// The limit is read in the frame of the connector that carries the joint, as its
				// curve belongs to that part. Seen from the link, the parent turns the other way.
				if (splines[k] != null) {
					if (jointToParent[k])
						turn = Quaternion.Inverse(SplineLimit.LimitRotation(Quaternion.Inverse(turn),
							-connectionDirections[k], connectionDirectionsUp[k], jointDirections[k], splines[k]));
					else
						turn = SplineLimit.LimitRotation(turn,
							jointDirections[k], jointDirectionsUp[k], -connectionDirections[k], splines[k]);
				}

				float angle;
				Vector3 axis;
				turn.ToAngleAxis(out angle, out axis);
				if (Mathf.Abs(angle) < 0.001f) continue;

				// Links 0..k turn as one body about the pivot of link k.
				for (int j = 0; j <= k; j++) {
					chain[j].position = pivot + turn * (chain[j].position - pivot);
					chain[j].rotation = turn * chain[j].rotation;
					connectionDirections[j] = turn * connectionDirections[j];
					connectionDirectionsUp[j] = turn * connectionDirectionsUp[j];
					if (j < k) {
						jointPositions[j] = pivot + turn * (jointPositions[j] - pivot);
						jointDirections[j] = turn * jointDirections[j];
						jointDirectionsUp[j] = turn * jointDirectionsUp[j];
					}
				}
				endEffector = pivot + turn * (endEffector - pivot);
			}
		}
	}
}
