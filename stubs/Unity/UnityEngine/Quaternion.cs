// Stand-in for Unity's engine (UnityEngine): rotations (Quaternion).
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// A rotation. Euler angles are in degrees and applied as Unity does: about Z, then X, then Y.
	/// </summary>
	[Serializable]
	public struct Quaternion
	{
		public float x, y, z, w;

		const double Deg = 180.0 / Math.PI;

		public Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		public static Quaternion Euler(float x, float y, float z)
		{
			double hx = x / Deg / 2, hy = y / Deg / 2, hz = z / Deg / 2;
			double sx = Math.Sin(hx), cx = Math.Cos(hx), sy = Math.Sin(hy), cy = Math.Cos(hy), sz = Math.Sin(hz), cz = Math.Cos(hz);
			// qy * qx * qz written out.
			return new Quaternion(
				(float)(cy * sx * cz + sy * cx * sz),
				(float)(sy * cx * cz - cy * sx * sz),
				(float)(cy * cx * sz - sy * sx * cz),
				(float)(cy * cx * cz + sy * sx * sz));
		}

		public static Quaternion Euler(Vector3 euler) { return Euler(euler.x, euler.y, euler.z); }

		/// <summary>Degrees, each in 0..360; x is in 0..90 or 270..360. At gimbal lock z is 0.</summary>
		public Vector3 eulerAngles
		{
			get
			{
				double n = (double)x * x + (double)y * y + (double)z * z + (double)w * w;
				double s = n > 0 ? 2.0 / n : 0;
				// Entries of the rotation matrix R = Ry * Rx * Rz.
				double m00 = 1 - s * (y * y + z * z), m01 = s * (x * y - w * z), m02 = s * (x * z + w * y);
				double m10 = s * (x * y + w * z), m11 = 1 - s * (x * x + z * z), m12 = s * (y * z - w * x);
				double m22 = 1 - s * (x * x + y * y);
				double cx = Math.Sqrt(m10 * m10 + m11 * m11);
				double ex, ey, ez;
				if (cx > 1e-5)
				{
					ex = Math.Atan2(-m12, cx);
					ey = Math.Atan2(m02, m22);
					ez = Math.Atan2(m10, m11);
				}
				else
				{
					// Gimbal lock (x = +-90): only y - z or y + z is defined, so z is taken as 0.
					double sx = m12 < 0 ? 1.0 : -1.0;
					ex = sx * Math.PI / 2;
					ey = Math.Atan2(sx * m01, m00);
					ez = 0;
				}
				return new Vector3(Wrap(ex), Wrap(ey), Wrap(ez));
			}
			set
			{
				this = Euler(value);
			}
		}

		static float Wrap(double radians)
		{
			double d = radians * Deg % 360.0;
			float f = (float)(d < 0 ? d + 360.0 : d);
			return f >= 360f ? 0f : f;
		}

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			// v + w*t + u x t, where u is the vector part and t = 2 (u x v).
			float tx = 2f * (q.y * v.z - q.z * v.y), ty = 2f * (q.z * v.x - q.x * v.z), tz = 2f * (q.x * v.y - q.y * v.x);
			return new Vector3(
				v.x + q.w * tx + q.y * tz - q.z * ty,
				v.y + q.w * ty + q.z * tx - q.x * tz,
				v.z + q.w * tz + q.x * ty - q.y * tx);
		}

		public static bool operator ==(Quaternion a, Quaternion b) { return Dot(a, b) > 0.999999f; }
		public static bool operator !=(Quaternion a, Quaternion b) { return !(a == b); }

		public static float Dot(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

		public static Quaternion Inverse(Quaternion q)
		{
			float n = Dot(q, q);
			return n > 0f ? new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n) : q;
		}

		/// <summary>Angle in degrees between two rotations (0..180).</summary>
		public static float Angle(Quaternion a, Quaternion b)
		{
			float d = Math.Abs(Dot(a, b));
			return d > 0.999999f ? 0f : (float)(Math.Acos(Math.Min(d, 1f)) * 2.0 * Deg);
		}

		/// <summary>Spherical interpolation along the shorter path; t is clamped to 0..1.</summary>
		public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
		{
			t = Mathf.Clamp01(t);
			double d = Dot(a, b);
			if (d < 0)
			{
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
				d = -d;
			}
			double wa, wb;
			if (d > 0.9995)
			{
				wa = 1 - t;
				wb = t;
			}
			else
			{
				double th = Math.Acos(d), st = Math.Sin(th);
				wa = Math.Sin((1 - t) * th) / st;
				wb = Math.Sin(t * th) / st;
			}
			double rx = wa * a.x + wb * b.x, ry = wa * a.y + wb * b.y, rz = wa * a.z + wb * b.z, rw = wa * a.w + wb * b.w;
			double len = Math.Sqrt(rx * rx + ry * ry + rz * rz + rw * rw);
			return len > 0 ? new Quaternion((float)(rx / len), (float)(ry / len), (float)(rz / len), (float)(rw / len)) : identity;
		}

		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			Vector3 n = axis.normalized;
			if (n.sqrMagnitude == 0f)
			{
				return identity;
			}
			double h = angle / Deg / 2, s = Math.Sin(h);
			return new Quaternion((float)(n.x * s), (float)(n.y * s), (float)(n.z * s), (float)Math.Cos(h));
		}

		public static Quaternion LookRotation(Vector3 forward) { return LookRotation(forward, Vector3.up); }

		/// <summary>
		/// Rotation whose z axis is forward and whose y axis lies toward up. A zero forward gives
		/// identity; an up parallel to forward gives the shortest turn from z to forward.
		/// </summary>
		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
		{
			Vector3 f = forward.normalized;
			if (f.sqrMagnitude == 0f)
			{
				return identity;
			}
			Vector3 r = Vector3.Cross(upwards, f);
			if (r.sqrMagnitude < 1e-12f)
			{
				Vector3 axis = Vector3.Cross(Vector3.forward, f);
				if (axis.sqrMagnitude < 1e-12f)
				{
					return f.z > 0f ? identity : new Quaternion(0f, 1f, 0f, 0f);
				}
				return AngleAxis((float)(Math.Acos(Mathf.Clamp(f.z, -1f, 1f)) * Deg), axis);
			}
			r.Normalize();
			Vector3 u = Vector3.Cross(f, r);
			// Matrix with columns r, u, f to quaternion.
			double m00 = r.x, m01 = u.x, m02 = f.x, m10 = r.y, m11 = u.y, m12 = f.y, m20 = r.z, m21 = u.z, m22 = f.z;
			double tr = m00 + m11 + m22, qx, qy, qz, qw;
			if (tr > 0)
			{
				double s = Math.Sqrt(tr + 1) * 2;
				qw = s / 4; qx = (m21 - m12) / s; qy = (m02 - m20) / s; qz = (m10 - m01) / s;
			}
			else if (m00 > m11 && m00 > m22)
			{
				double s = Math.Sqrt(1 + m00 - m11 - m22) * 2;
				qw = (m21 - m12) / s; qx = s / 4; qy = (m01 + m10) / s; qz = (m02 + m20) / s;
			}
			else if (m11 > m22)
			{
				double s = Math.Sqrt(1 + m11 - m00 - m22) * 2;
				qw = (m02 - m20) / s; qx = (m01 + m10) / s; qy = s / 4; qz = (m12 + m21) / s;
			}
			else
			{
				double s = Math.Sqrt(1 + m22 - m00 - m11) * 2;
				qw = (m10 - m01) / s; qx = (m02 + m20) / s; qy = (m12 + m21) / s; qz = s / 4;
			}
			return new Quaternion((float)qx, (float)qy, (float)qz, (float)qw);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
		}
	}
}
