// Stand-in for UnityEngine.Plane: unit normal and distance from the origin (points p with Dot(normal, p) + distance = 0).
namespace UnityEngine
{
	public struct Plane
	{
		Vector3 m_Normal;
		float m_Distance;

		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			m_Normal = inNormal.normalized;
			m_Distance = -Vector3.Dot(m_Normal, inPoint);
		}
		public Plane(Vector3 inNormal, float d)
		{
			m_Normal = inNormal.normalized;
			m_Distance = d;
		}

		public Vector3 normal
		{
			get { return m_Normal; }
			set { m_Normal = value; }
		}
		public float distance
		{
			get { return m_Distance; }
			set { m_Distance = value; }
		}

		// enter is the distance along the ray; it is negative when the plane lies behind the ray
		// (the result is then false) and 0 when the ray runs parallel to it.
		public bool Raycast(Ray ray, out float enter)
		{
			float vdot = Vector3.Dot(ray.direction, m_Normal);
			float ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
			if (Mathf.Approximately(vdot, 0f))
			{
				enter = 0f;
				return false;
			}
			enter = ndot / vdot;
			return enter > 0f;
		}

		public override string ToString()
		{
			return "(normal:" + m_Normal + ", distance:" + m_Distance.ToString("F1", System.Globalization.CultureInfo.InvariantCulture) + ")";
		}
	}
}
