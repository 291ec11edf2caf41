// Stand-in for UnityEngine.Transform: the hierarchy and local/world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		Vector3 localPositionValue = Vector3.zero;
		Quaternion localRotationValue = Quaternion.identity;
		Vector3 localScaleValue = Vector3.one;
		internal Transform parentTransform;
		internal List<Transform> children = new List<Transform>();

		protected Transform() { }

		public Vector3 localPosition
		{
			get { return localPositionValue; }
			set { localPositionValue = value; }
		}

		public Quaternion localRotation
		{
			get { return localRotationValue; }
			set { localRotationValue = value; }
		}

		public Vector3 localScale
		{
			get { return localScaleValue; }
			set { localScaleValue = value; }
		}

		public Vector3 position
		{
			get { return parentTransform == null ? localPositionValue : parentTransform.TransformPoint(localPositionValue); }
			set { localPositionValue = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotationValue : parentTransform.rotation * localRotationValue; }
			set { localRotationValue = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 localEulerAngles
		{
			get { return localRotationValue.eulerAngles; }
			set { localRotationValue = Quaternion.Euler(value); }
		}

		// The scale in the world, as the product of the scales up the hierarchy.
		public Vector3 lossyScale
		{
			// Rotation is ignored, so under a rotated parent with uneven scale this differs from
			// Unity, which reads the scale off the world matrix.
			get { return parentTransform == null ? localScaleValue : Vector3.Scale(parentTransform.lossyScale, localScaleValue); }
		}

		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(localPositionValue, localRotationValue, localScaleValue);
				return parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
			}
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 p = localRotationValue * Vector3.Scale(localScaleValue, position) + localPositionValue;
			return parentTransform == null ? p : parentTransform.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 p = parentTransform == null ? position : parentTransform.InverseTransformPoint(position);
			p = Quaternion.Inverse(localRotationValue) * (p - localPositionValue);
			return new Vector3(Divide(p.x, localScaleValue.x), Divide(p.y, localScaleValue.y), Divide(p.z, localScaleValue.z));
		}

		static float Divide(float value, float scale) { return scale == 0f ? 0f : value / scale; }

		public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }

		public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }

		public void Rotate(Vector3 eulerAngles)
		{
			localRotationValue = localRotationValue * Quaternion.Euler(eulerAngles);
		}

		// Turns the transform by angle degrees about the world axis through point.
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform parent) { SetParent(parent, true); }

		// Keeps the world position, rotation and (as far as it can) scale unless worldPositionStays is false.
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == parentTransform) return;
			for (Transform p = parent; p != null; p = p.parentTransform)
				if (p == this)
				{
					Debug.LogError("Cannot make " + name + " a child of itself or of its own child.");
					return;
				}
			bool wasActive = gameObject.activeInHierarchy;
			Vector3 worldPosition = position, worldScale = lossyScale;
			Quaternion worldRotation = rotation;
			if (parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = parent;
			if (parent != null) parent.children.Add(this);
			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
				Vector3 s = parent == null ? Vector3.one : parent.lossyScale;
				localScaleValue = new Vector3(Divide(worldScale.x, s.x), Divide(worldScale.y, s.y), Divide(worldScale.z, s.z));
			}
			bool nowActive = gameObject.activeInHierarchy;
			if (nowActive && !wasActive) PlayerLoop.Activate(gameObject);
			else if (wasActive && !nowActive) PlayerLoop.Deactivate(gameObject);
		}

		// A direct child by name, or a path of names separated by '/'; inactive children count.
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform next = null;
				foreach (Transform child in t.children)
					if (child.name == part) { next = child; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		// The children in order, read by index as the enumeration goes (as Unity's enumerator does).
		public IEnumerator GetEnumerator() { return new ChildEnumerator(this); }

		sealed class ChildEnumerator : IEnumerator
		{
			readonly Transform outer;
			int index = -1;

			public ChildEnumerator(Transform outer) { this.outer = outer; }
			public object Current { get { return outer.children[index]; } }
			public bool MoveNext() { return ++index < outer.children.Count; }
			public void Reset() { index = -1; }
		}
	}
}
