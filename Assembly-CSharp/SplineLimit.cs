using UnityEngine;

/// <summary>
/// Joint limits as curves. A curve gives, for each direction round a connector's axis (degrees
/// from its up vector, 0 to 360), the largest bend in degrees the connection allows that way.
/// </summary>
public static class SplineLimit {
	public const float OPEN_BEND = 60f;
	public const float SLOT_BEND = 90f;

	/// <summary>
	/// Open bends every way, Closed only twists, TopOpen and BotOpen bend toward the up or down
	/// side, and Slot bends within the plane of its up vector.
	/// </summary>
	public static AnimationCurve GetDefaultSpline(SocketType type) {
		switch (type) {
			case SocketType.Closed:
				return Flat(0f);
			case SocketType.TopOpen:
				return new AnimationCurve(
					new Keyframe(0f, OPEN_BEND), new Keyframe(90f, 0f),
					new Keyframe(270f, 0f), new Keyframe(360f, OPEN_BEND));
			case SocketType.BotOpen:
				return new AnimationCurve(
					new Keyframe(0f, 0f), new Keyframe(90f, 0f), new Keyframe(180f, OPEN_BEND),
					new Keyframe(270f, 0f), new Keyframe(360f, 0f));
			case SocketType.Slot:
				return new AnimationCurve(
					new Keyframe(0f, SLOT_BEND), new Keyframe(45f, 0f), new Keyframe(135f, 0f),
					new Keyframe(180f, SLOT_BEND), new Keyframe(225f, 0f), new Keyframe(315f, 0f),
					new Keyframe(360f, SLOT_BEND));
			default:
				return Flat(OPEN_BEND);
		}
	}

	/// <summary>
	/// Limits a rotation that turns direction, seen in the frame of a connector with the given
	/// axis and up vector. The bend is the angle between axis and the turned direction. A turn
	/// that ends within the curve's limit, or that does not bend further than now, is kept;
	/// otherwise the largest part of it that stays within the limit is returned.
	/// </summary>
	public static Quaternion LimitRotation(Quaternion rotation, Vector3 axis, Vector3 up, Vector3 direction, AnimationCurve spline) {
		if (spline == null) return rotation;
		float bendNow = Vector3.Angle(axis, direction);
		if (Allowed(rotation, axis, up, direction, spline, bendNow)) return rotation;

		// Bisection on the share of the turn: lo is allowed, hi is not.
		float lo = 0f;
		float hi = 1f;
		for (int i = 0; i < 12; i++) {
			float mid = 0.5f * (lo + hi);
			if (Allowed(Quaternion.Slerp(Quaternion.identity, rotation, mid), axis, up, direction, spline, bendNow))
				lo = mid;
			else
				hi = mid;
		}
		return Quaternion.Slerp(Quaternion.identity, rotation, lo);
	}

	static bool Allowed(Quaternion rotation, Vector3 axis, Vector3 up, Vector3 direction, AnimationCurve spline, float bendNow) {
		Vector3 turned = rotation * direction;
		float bend = Vector3.Angle(axis, turned);
		// A small tolerance, so a connection resting on its limit can still twist.
		if (bend <= bendNow + 0.01f) return true;
		return bend <= spline.Evaluate(Azimuth(axis, up, turned));
	}

	/// <summary>
	/// The direction of v round axis in degrees from up, 0 to 360, turning from up toward
	/// axis x up.
	/// </summary>
	static float Azimuth(Vector3 axis, Vector3 up, Vector3 v) {
		Vector3 n = axis.normalized;
		Vector3 refDir = up - n * Vector3.Dot(up, n);
		Vector3 p = v - n * Vector3.Dot(v, n);
		if (refDir.sqrMagnitude < 1e-10f || p.sqrMagnitude < 1e-10f) return 0f;
		float angle = Mathf.Atan2(Vector3.Dot(Vector3.Cross(refDir, p), n), Vector3.Dot(refDir, p)) * Mathf.Rad2Deg;
		return angle < 0 ? angle + 360f : angle;
	}

	static AnimationCurve Flat(float bend) {
		return new AnimationCurve(new Keyframe(0f, bend), new Keyframe(360f, bend));
	}
}
