// Stand-in for Unity's engine (UnityEngine): vector math (Vector2, Vector3).
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>A 2D vector; converts to and from Vector3 (z dropped or set to 0).</summary>
	public struct Vector2
	{
		public float x, y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
		public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
	}

	/// <summary>A 3D vector in Unity's left-handed space: x right, y up, z forward.</summary>
	[Serializable]
	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public Vector3(float x, float y) : this(x, y, 0f) { }

		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
		public static Vector3 down { get { return new Vector3(0f, -1f, 0f); } }
		public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
		public static Vector3 back { get { return new Vector3(0f, 0f, -1f); } }
		public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
		public static Vector3 left { get { return new Vector3(-1f, 0f, 0f); } }

		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return x;
					case 1: return y;
					case 2: return z;
					default: throw new IndexOutOfRangeException("Invalid Vector3 index!");
				}
			}
			set
			{
				switch (index)
				{
					case 0: x = value; break;
					case 1: y = value; break;
					case 2: z = value; break;
					default: throw new IndexOutOfRangeException("Invalid Vector3 index!");
				}
			}
		}

		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

		public Vector3 normalized
		{
			get
			{
				float m = magnitude;
				return m > 1e-5f ? this / m : zero;
			}
		}

		public void Normalize()
		{
			this = normalized;
		}

		public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }

		public static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		/// <summary>Unsigned angle in degrees (0..180); 0 when either vector is near zero.</summary>
		public static float Angle(Vector3 from, Vector3 to)
		{
			double d = Math.Sqrt((double)from.sqrMagnitude * to.sqrMagnitude);
			if (d < 1e-15)
			{
				return 0f;
			}
			double c = Math.Max(-1.0, Math.Min(1.0, Dot(from, to) / d));
			return (float)(Math.Acos(c) * (180.0 / Math.PI));
		}

		public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }

		/// <summary>Linear interpolation with t clamped to 0..1.</summary>
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}

		/// <summary>
		/// Turns current's direction toward target's by at most maxRadiansDelta (along the great
		/// circle) and moves its length toward target's by at most maxMagnitudeDelta.
		/// </summary>
		public static Vector3 RotateTowards(Vector3 current, Vector3 target, float maxRadiansDelta, float maxMagnitudeDelta)
		{
			float curMag = current.magnitude, tgtMag = target.magnitude;
			if (curMag < 1e-5f || tgtMag < 1e-5f)
			{
				// No direction to turn: move straight toward the target.
				Vector3 diff = target - current;
				float dist = diff.magnitude;
				return dist <= maxMagnitudeDelta || dist == 0f ? target : current + diff / dist * maxMagnitudeDelta;
			}
			Vector3 a = current / curMag, b = target / tgtMag;
			float dot = Mathf.Clamp(Dot(a, b), -1f, 1f);
			float angle = (float)Math.Acos(dot);
			float mag = Math.Abs(tgtMag - curMag) <= maxMagnitudeDelta ? tgtMag : curMag + Math.Sign(tgtMag - curMag) * maxMagnitudeDelta;
			if (angle <= maxRadiansDelta)
			{
				return b * mag;
			}
			// Unit vector perpendicular to a in the a-b plane (any perpendicular when opposite).
			Vector3 perp = b - a * dot;
			if (perp.sqrMagnitude < 1e-12f)
			{
				perp = Cross(a, Math.Abs(a.x) < 0.9f ? right : up);
			}
			perp.Normalize();
			return (a * (float)Math.Cos(maxRadiansDelta) + perp * (float)Math.Sin(maxRadiansDelta)) * mag;
		}

		public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator *(float d, Vector3 a) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

		/// <summary>Approximate, as Unity: squared distance below 1e-10.</summary>
		public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).sqrMagnitude < 1e-10f; }
		public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

		public override bool Equals(object other)
		{
			return other is Vector3 v && x.Equals(v.x) && y.Equals(v.y) && z.Equals(v.z);
		}

		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
		}
	}
}
