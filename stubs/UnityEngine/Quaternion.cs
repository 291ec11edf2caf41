// Stand-in for UnityEngine.Quaternion: rotations with Unity's Euler order (Z, then X, then Y), 0..360 eulerAngles and dot-based ==.
using System;
using System.Globalization;

namespace UnityEngine
{
	public struct Quaternion : IEquatable<Quaternion>
	{
		public const float kEpsilon = 0.000001f;

		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		public Vector3 eulerAngles
		{
			get { return ToEulerDegrees(this); }
			set { this = Euler(value); }
		}

		public static Quaternion Normalize(Quaternion q)
		{
			float mag = (float)Math.Sqrt(Dot(q, q));
			if (mag < Mathf.Epsilon) return identity;
			return new Quaternion(q.x / mag, q.y / mag, q.z / mag, q.w / mag);
		}

		public static float Dot(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

		public static Quaternion Inverse(Quaternion rotation)
		{
			return new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w);
		}

		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			Vector3 n = axis.normalized;
			double half = angle * Mathf.Deg2Rad * 0.5;
			float s = (float)Math.Sin(half);
			return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(half));
		}

		// Angle in degrees (0..360) and unit axis; a rotation of (almost) nothing gives the X axis.
		public void ToAngleAxis(out float angle, out Vector3 axis)
		{
			Quaternion q = Normalize(this);
			float wc = Mathf.Clamp(q.w, -1f, 1f);
			float rad = 2f * (float)Math.Acos(wc);
			if (Math.Abs(rad) <= 0.000001f)
			{
				axis = Vector3.right;
				angle = rad * Mathf.Rad2Deg;
				return;
			}
			float div = 1f / (float)Math.Sqrt(1f - wc * wc);
			axis = new Vector3(q.x * div, q.y * div, q.z * div);
			angle = rad * Mathf.Rad2Deg;
		}

		public static Quaternion Euler(float x, float y, float z)
		{
			return Euler(new Vector3(x, y, z));
		}

		public static Quaternion Euler(Vector3 euler)
		{
			double hx = euler.x * Mathf.Deg2Rad * 0.5;
			double hy = euler.y * Mathf.Deg2Rad * 0.5;
			double hz = euler.z * Mathf.Deg2Rad * 0.5;
			double cx = Math.Cos(hx), sx = Math.Sin(hx);
			double cy = Math.Cos(hy), sy = Math.Sin(hy);
			double cz = Math.Cos(hz), sz = Math.Sin(hz);
			// q = qY * qX * qZ: Z is applied first, then X, then Y.
			return new Quaternion(
				(float)(cy * sx * cz + sy * cx * sz),
				(float)(sy * cx * cz - cy * sx * sz),
				(float)(cy * cx * sz - sy * sx * cz),
				(float)(cy * cx * cz + sy * sx * sz));
		}

		static Vector3 ToEulerDegrees(Quaternion q)
		{
			double x = q.x, y = q.y, z = q.z, w = q.w;
			double m00 = 1 - 2 * (y * y + z * z);
			double m01 = 2 * (x * y - w * z);
			double m02 = 2 * (x * z + w * y);
			double m10 = 2 * (x * y + w * z);
			double m11 = 1 - 2 * (x * x + z * z);
			double m12 = 2 * (y * z - w * x);
			double m22 = 1 - 2 * (x * x + y * y);
			double sinX = Math.Max(-1.0, Math.Min(1.0, -m12));
			double ex = Math.Asin(sinX), ey, ez;
			if (Math.Abs(sinX) < 0.9999999)
			{
				ey = Math.Atan2(m02, m22);
				ez = Math.Atan2(m10, m11);
			}
			else
			{
				// Gimbal lock: Y and Z turn about the same axis, so all of it goes to Y.
				ey = Math.Atan2(sinX > 0 ? m01 : -m01, m00);
				ez = 0;
			}
			const double r2d = 180.0 / Math.PI;
			return MakePositive(new Vector3((float)(ex * r2d), (float)(ey * r2d), (float)(ez * r2d)));
		}

		static Vector3 MakePositive(Vector3 euler)
		{
			float negativeFlip = -0.0001f * Mathf.Rad2Deg;
			float positiveFlip = 360f + negativeFlip;
			for (int i = 0; i < 3; i++)
			{
				if (euler[i] < negativeFlip) euler[i] += 360f;
				else if (euler[i] > positiveFlip) euler[i] -= 360f;
			}
			return euler;
		}

		public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
		{
			Vector3 f = fromDirection.normalized;
			Vector3 t = toDirection.normalized;
			if (f == Vector3.zero || t == Vector3.zero) return identity;
			float d = Vector3.Dot(f, t);
			if (d >= 1f - kEpsilon) return identity;
			if (d <= -1f + kEpsilon)
			{
				// Opposite directions: half a turn about an axis perpendicular to the start, built
				// from the world axis the start leans on least.
				Vector3 pick;
				float ax = Math.Abs(f.x), ay = Math.Abs(f.y), az = Math.Abs(f.z);
				if (ax < ay) pick = ax < az ? Vector3.right : Vector3.forward;
				else pick = ay < az ? Vector3.up : Vector3.forward;
				Vector3 axis = Vector3.Cross(f, pick).normalized;
				return new Quaternion(axis.x, axis.y, axis.z, 0f);
			}
			Vector3 c = Vector3.Cross(f, t);
			float s = (float)Math.Sqrt((1f + d) * 2f);
			return Normalize(new Quaternion(c.x / s, c.y / s, c.z / s, s * 0.5f));
		}

		public static Quaternion LookRotation(Vector3 forward)
		{
			return LookRotation(forward, Vector3.up);
		}

		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
		{
			Vector3 zAxis = forward.normalized;
			// A zero forward gives the identity here with no log message, while Unity also logs
			// that the look rotation viewing vector is zero.
			if (zAxis == Vector3.zero) return identity;
			Vector3 xAxis = Vector3.Cross(upwards, zAxis);
			if (xAxis.sqrMagnitude < 1e-12f) return FromToRotation(Vector3.forward, zAxis);
			xAxis = xAxis.normalized;
			Vector3 yAxis = Vector3.Cross(zAxis, xAxis);
			return FromAxes(xAxis, yAxis, zAxis);
		}

		// Rotation whose matrix has the given columns (orthonormal).
		internal static Quaternion FromAxes(Vector3 xAxis, Vector3 yAxis, Vector3 zAxis)
		{
			double m00 = xAxis.x, m10 = xAxis.y, m20 = xAxis.z;
			double m01 = yAxis.x, m11 = yAxis.y, m21 = yAxis.z;
			double m02 = zAxis.x, m12 = zAxis.y, m22 = zAxis.z;
			double trace = m00 + m11 + m22;
			double qx, qy, qz, qw;
			if (trace > 0)
			{
				double s = Math.Sqrt(trace + 1.0) * 2;
				qw = 0.25 * s; qx = (m21 - m12) / s; qy = (m02 - m20) / s; qz = (m10 - m01) / s;
			}
			else if (m00 > m11 && m00 > m22)
			{
				double s = Math.Sqrt(1.0 + m00 - m11 - m22) * 2;
				qw = (m21 - m12) / s; qx = 0.25 * s; qy = (m01 + m10) / s; qz = (m02 + m20) / s;
			}
			else if (m11 > m22)
			{
				double s = Math.Sqrt(1.0 + m11 - m00 - m22) * 2;
				qw = (m02 - m20) / s; qx = (m01 + m10) / s; qy = 0.25 * s; qz = (m12 + m21) / s;
			}
			else
			{
				double s = Math.Sqrt(1.0 + m22 - m00 - m11) * 2;
				qw = (m10 - m01) / s; qx = (m02 + m20) / s; qy = (m12 + m21) / s; qz = 0.25 * s;
			}
			return Normalize(new Quaternion((float)qx, (float)qy, (float)qz, (float)qw));
		}

		// Normalised linear interpolation along the shorter way; t is clamped.
		public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
		{
			return LerpUnclamped(a, b, Mathf.Clamp01(t));
		}

		public static Quaternion LerpUnclamped(Quaternion a, Quaternion b, float t)
		{
			if (Dot(a, b) < 0f) b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			return Normalize(new Quaternion(
				a.x + (b.x - a.x) * t,
				a.y + (b.y - a.y) * t,
				a.z + (b.z - a.z) * t,
				a.w + (b.w - a.w) * t));
		}

		public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
		{
			return SlerpUnclamped(a, b, Mathf.Clamp01(t));
		}

		public static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
		{
			double dot = Dot(a, b);
			if (dot < 0)
			{
				dot = -dot;
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			}
			if (dot > 0.9999) return LerpUnclamped(a, b, t);
			double theta = Math.Acos(Math.Min(1.0, dot));
			double sinTheta = Math.Sin(theta);
			double wa = Math.Sin((1 - t) * theta) / sinTheta;
			double wb = Math.Sin(t * theta) / sinTheta;
			return Normalize(new Quaternion(
				(float)(a.x * wa + b.x * wb),
				(float)(a.y * wa + b.y * wb),
				(float)(a.z * wa + b.z * wb),
				(float)(a.w * wa + b.w * wb)));
		}

		public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
		{
			return new Quaternion(
				lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
				lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
				lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
				lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
		}

		public static Vector3 operator *(Quaternion rotation, Vector3 point)
		{
			float x = rotation.x * 2f, y = rotation.y * 2f, z = rotation.z * 2f;
			float xx = rotation.x * x, yy = rotation.y * y, zz = rotation.z * z;
			float xy = rotation.x * y, xz = rotation.x * z, yz = rotation.y * z;
			float wx = rotation.w * x, wy = rotation.w * y, wz = rotation.w * z;
			return new Vector3(
				(1f - (yy + zz)) * point.x + (xy - wz) * point.y + (xz + wy) * point.z,
				(xy + wz) * point.x + (1f - (xx + zz)) * point.y + (yz - wx) * point.z,
				(xz - wy) * point.x + (yz + wx) * point.y + (1f - (xx + yy)) * point.z);
		}

		public static bool operator ==(Quaternion lhs, Quaternion rhs) { return Dot(lhs, rhs) > 1f - kEpsilon; }
		public static bool operator !=(Quaternion lhs, Quaternion rhs) { return !(lhs == rhs); }

		public override bool Equals(object other) { return other is Quaternion && Equals((Quaternion)other); }
		public bool Equals(Quaternion other) { return x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w); }
		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1); }
		public override string ToString()
		{
			CultureInfo c = CultureInfo.InvariantCulture;
			return "(" + x.ToString("F1", c) + ", " + y.ToString("F1", c) + ", " + z.ToString("F1", c) + ", " + w.ToString("F1", c) + ")";
		}
	}
}
