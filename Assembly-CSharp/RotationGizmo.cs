using System;
using UnityEngine;

/// <summary>
/// Three rings round a part, one per local axis, of unit diameter before scaling. Touching a ring
/// picks its axis; dragging then turns about that axis, and Move returns each step's rotation
/// for the poser to apply to the part.
/// </summary>
[Serializable]
public class RotationGizmo : MonoBehaviour
{
	// How close to a ring, on screen, a touch must land.
	public float touchDistanceCm = 0.6f;

	private const int RING_SEGMENTS = 48;
	// Below this, the ring is seen too nearly edge on to follow the finger in its plane.
	private const float EDGE_ON = 0.2f;

	private bool axisLocked;
	private Vector3 lockedAxis;

	private bool grabbed;
	private Vector3 axis;
	private Vector3 grabPoint;

	public virtual void Init()
	{
		grabbed = false;
	}

	/// <summary>
	/// Only the ring about the given world axis is offered from now on.
	/// </summary>
	public virtual void SetAxis(Vector3 axis)
	{
		axisLocked = true;
		lockedAxis = axis.normalized;
	}

	/// <summary>
	/// True when the finger lands on a ring, which then turns with the drag.
	/// </summary>
	public virtual bool Touch(Finger finger)
	{
		Vector3[] axes = axisLocked
			? new Vector3[] { lockedAxis }
			: new Vector3[] { transform.TransformDirection(Vector3.right).normalized,
				transform.TransformDirection(Vector3.up).normalized,
				transform.TransformDirection(Vector3.forward).normalized };

		float best = Util.CmToPixels(touchDistanceCm);
		grabbed = false;
		foreach (Vector3 a in axes)
		{
			Vector3 point;
			float d = ScreenDistanceToRing(a, finger.position, out point);
			if (d <= best)
			{
				best = d;
				grabbed = true;
				axis = a;
				grabPoint = point;
			}
		}
		if (grabbed)
			Mixpanel.LogRotationGizmoUsed();
		return grabbed;
	}

	/// <summary>
	/// The rotation the finger's last step makes about the grabbed axis; identity when no ring is
	/// held. The rings turn with it.
	/// </summary>
	public virtual Quaternion Move(Finger finger)
	{
		if (!grabbed)
			return Quaternion.identity;

		Camera cam = StateControl.editorCamera;
		Vector3 center = transform.position;
		float angle = 0;
		Ray ray = cam.ScreenPointToRay(finger.position);
		if (Mathf.Abs(Vector3.Dot(axis, ray.direction.normalized)) > EDGE_ON)
		{
			// The finger is followed in the ring's plane.
			Plane plane = new Plane(axis, center);
			Vector3 a = Util.GetPointInPlane(plane, finger.position - finger.deltaPosition) - center;
			Vector3 b = Util.GetPointInPlane(plane, finger.position) - center;
			angle = Mathf.Atan2(Vector3.Dot(Vector3.Cross(a, b), axis), Vector3.Dot(a, b)) * Mathf.Rad2Deg;
		}
		else
		{
			// Edge on, the drag along the ring's on-screen tangent at the grabbed point turns it;
			// t is the screen image of one radian.
			Vector3 radial = grabPoint - center;
			Vector3 tangent = Vector3.Cross(axis, radial);
			Vector2 s0 = cam.WorldToScreenPoint(grabPoint);
			Vector2 s1 = cam.WorldToScreenPoint(grabPoint + tangent);
			Vector2 t = s1 - s0;
			if (t.sqrMagnitude > 1)
				angle = Vector2.Dot(finger.deltaPosition, t) / t.sqrMagnitude * Mathf.Rad2Deg;
		}

		Quaternion rotation = Quaternion.AngleAxis(angle, axis);
		transform.rotation = rotation * transform.rotation;
		grabPoint = center + rotation * (grabPoint - center);
		return rotation;
	}

	public virtual void DestroyGizmo()
	{
		grabbed = false;
		Destroy(gameObject);
	}

	/// <summary>
	/// Screen distance from a point to the ring about a world axis, and the ring point nearest to
	/// it.
	/// </summary>
	private float ScreenDistanceToRing(Vector3 ringAxis, Vector2 position, out Vector3 nearest)
	{
		Camera cam = StateControl.editorCamera;
		Vector3 center = transform.position;
		float radius = (transform.TransformPoint(Vector3.right * 0.5f) - center).magnitude;

		// Two directions across the ring's plane.
		Vector3 e1 = Vector3.Cross(ringAxis, Mathf.Abs(ringAxis.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
		Vector3 e2 = Vector3.Cross(ringAxis, e1);

		float best = float.MaxValue;
		nearest = center;
		Vector3 prevWorld = center + e1 * radius;
		Vector2 prev = cam.WorldToScreenPoint(prevWorld);
		for (int i = 1; i <= RING_SEGMENTS; i++)
		{
			float u = i * 2f * Mathf.PI / RING_SEGMENTS;
			Vector3 world = center + (e1 * Mathf.Cos(u) + e2 * Mathf.Sin(u)) * radius;
			Vector2 cur = cam.WorldToScreenPoint(world);
			Vector2 seg = cur - prev;
			float s = seg.sqrMagnitude > 0 ? Mathf.Clamp01(Vector2.Dot(position - prev, seg) / seg.sqrMagnitude) : 0;
			float d = Vector2.Distance(position, prev + seg * s);
			if (d < best)
			{
				best = d;
				nearest = Vector3.Lerp(prevWorld, world, s);
			}
			prev = cur;
			prevWorld = world;
		}
		return best;
	}
}
