// Stand-in for Unity's engine (UnityEngine): Mathf, Random, Color, Ray, Keyframe, AnimationCurve.
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>Float math helpers, behaving as Unity's.</summary>
	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Infinity = float.PositiveInfinity;
		public const float NegativeInfinity = float.NegativeInfinity;
		public const float Deg2Rad = PI * 2f / 360f;
		public const float Rad2Deg = 1f / Deg2Rad;
		public static readonly float Epsilon = float.Epsilon;

		public static float Abs(float f) { return Math.Abs(f); }
		public static int Abs(int value) { return Math.Abs(value); }
		/// <summary>1 for zero and positive values, -1 for negative ones.</summary>
		public static float Sign(float f) { return f >= 0f ? 1f : -1f; }
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static float Tan(float f) { return (float)Math.Tan(f); }
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
		public static float Asin(float f) { return (float)Math.Asin(f); }
		public static float Acos(float f) { return (float)Math.Acos(f); }

		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }

		public static float Min(params float[] values)
		{
			if (values.Length == 0) return 0f;
			float m = values[0];
			for (int i = 1; i < values.Length; i++) if (values[i] < m) m = values[i];
			return m;
		}

		public static int Min(params int[] values)
		{
			if (values.Length == 0) return 0;
			int m = values[0];
			for (int i = 1; i < values.Length; i++) if (values[i] < m) m = values[i];
			return m;
		}

		public static float Max(params float[] values)
		{
			if (values.Length == 0) return 0f;
			float m = values[0];
			for (int i = 1; i < values.Length; i++) if (values[i] > m) m = values[i];
			return m;
		}

		public static int Max(params int[] values)
		{
			if (values.Length == 0) return 0;
			int m = values[0];
			for (int i = 1; i < values.Length; i++) if (values[i] > m) m = values[i];
			return m;
		}

		public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
		public static int Clamp(int value, int min, int max) { return value < min ? min : value > max ? max : value; }
		public static float Clamp01(float value) { return value < 0f ? 0f : value > 1f ? 1f : value; }
		/// <summary>Linear interpolation with t clamped to 0..1.</summary>
		public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }

		public static float Floor(float f) { return (float)Math.Floor(f); }
		/// <summary>Rounds halves to even, as Unity (System.Math.Round).</summary>
		public static float Round(float f) { return (float)Math.Round(f); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
		public static int RoundToInt(float f) { return (int)Math.Round(f); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }

		public static bool Approximately(float a, float b)
		{
			return Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), Epsilon * 8f);
		}
	}

	/// <summary>Random numbers from one shared System.Random; InitState reseeds it.</summary>
	public static class Random
	{
		static System.Random rng = new System.Random();

		/// <summary>
		/// A seed starts System.Random's sequence, so the numbers that follow differ from those
		/// Unity gives for the same seed.
		/// </summary>
		public static void InitState(int seed) { rng = new System.Random(seed); }

		/// <summary>min inclusive, max exclusive; min when max &lt;= min.</summary>
		public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }

		/// <summary>Both ends inclusive.</summary>
		public static float Range(float min, float max) { return min + (max - min) * value; }

		/// <summary>0..1, both inclusive.</summary>
		public static float value { get { return rng.Next(0x1000001) / (float)0x1000000; } }

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f) return v;
				}
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = insideUnitSphere;
					if (v.sqrMagnitude > 1e-4f) return v.normalized;
				}
			}
		}
	}

	/// <summary>RGBA colour, components 0..1.</summary>
	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public Color(float r, float g, float b) : this(r, g, b, 1f) { }

		public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
		public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
		public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
		public static Color green { get { return new Color(0f, 1f, 0f, 1f); } }
		public static Color blue { get { return new Color(0f, 0f, 1f, 1f); } }
		public static Color cyan { get { return new Color(0f, 1f, 1f, 1f); } }
		public static Color yellow { get { return new Color(1f, 0.921568632f, 0.0156862754f, 1f); } }
		public static Color clear { get { return new Color(0f, 0f, 0f, 0f); } }
		public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }

		/// <summary>
		/// Components are compared exactly here, whereas Unity's Color == treats colours whose
		/// components differ only by a tiny amount as equal.
		/// </summary>
		public static bool operator ==(Color x, Color y) { return x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a; }
		public static bool operator !=(Color x, Color y) { return !(x == y); }

		public override bool Equals(object other)
		{
			return other is Color c && r.Equals(c.r) && g.Equals(c.g) && b.Equals(c.b) && a.Equals(c.a);
		}

		public override int GetHashCode() { return HashCode.Combine(r, g, b, a); }

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
		}
	}

	/// <summary>A half-line; the direction is kept normalized.</summary>
	public struct Ray
	{
		Vector3 m_Origin, m_Direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			m_Origin = origin;
			m_Direction = direction.normalized;
		}

		public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
		public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }

		public Vector3 GetPoint(float distance) { return m_Origin + m_Direction * distance; }
	}

	public struct Keyframe
	{
		public Keyframe(float time, float value)
		{
			this.time = time;
			this.value = value;
		}

		public float time { get; set; }
		public float value { get; set; }
	}

	/// <summary>
	/// A curve through keyframes, evaluated linearly between the keys in time order (tangents are
	/// not modelled) and held at the end values outside them.
	/// </summary>
	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys;

		public AnimationCurve() : this(new Keyframe[0])
		{
		}

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys ?? new Keyframe[0];
		}

		public float Evaluate(float time)
		{
			if (keys == null || keys.Length == 0)
			{
				return 0f;
			}
			// The nearest keys at or before and at or after time; the arrays need not be sorted.
			int lo = -1, hi = -1;
			for (int i = 0; i < keys.Length; i++)
			{
				float t = keys[i].time;
				if (t <= time && (lo < 0 || t >= keys[lo].time)) lo = i;
				if (t >= time && (hi < 0 || t < keys[hi].time)) hi = i;
			}
			if (lo < 0 && hi < 0) return keys[0].value;
			if (lo < 0) return keys[hi].value;
			if (hi < 0) return keys[lo].value;
			Keyframe a = keys[lo], b = keys[hi];
			if (b.time <= a.time) return a.value;
			return a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
		}
	}
}
