// Stand-in for the SimpleJSON Unity plug-in: a small JSON tree (JSONNode and kin), parsed via System.Text.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace SimpleJSON
{
	/// <summary>
	/// A JSON value. Looking up a missing key or index gives a node that equals null and reads as
	/// empty, and comparing a node with a string compares its Value.
	/// </summary>
	public abstract class JSONNode
	{
		public virtual JSONNode this[string key]
		{
			get { return JSONMissing.Node; }
			set { throw new InvalidOperationException("Not a JSON object: " + GetType().Name); }
		}

		public virtual JSONNode this[int index]
		{
			get { return JSONMissing.Node; }
			set { throw new InvalidOperationException("Not a JSON array or object: " + GetType().Name); }
		}

		public virtual int Count { get { return 0; } }
		public virtual string Value { get { return string.Empty; } }

		public int AsInt
		{
			get
			{
				string s = Value;
				if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) return i;
				return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) && Math.Abs(d) < int.MaxValue ? (int)d : 0;
			}
		}

		public float AsFloat
		{
			get { return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0f; }
		}

		/// <summary>True for "true" (any case) or a nonzero number.</summary>
		public bool AsBool
		{
			get
			{
				string s = Value;
				if (string.Equals(s, "true", StringComparison.OrdinalIgnoreCase)) return true;
				return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) && d != 0;
			}
		}

		public JSONArray AsArray { get { return this as JSONArray; } }
		public JSONClass AsObject { get { return this as JSONClass; } }

		public virtual void Add(string key, JSONNode item)
		{
			throw new InvalidOperationException("Cannot add to " + GetType().Name);
		}

		public virtual void Add(JSONNode item) { Add(string.Empty, item); }

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			Write(sb);
			return sb.ToString();
		}

		internal abstract void Write(StringBuilder sb);

		internal static void Write(StringBuilder sb, JSONNode node)
		{
			if (node == null) sb.Append("null");
			else node.Write(sb);
		}

		internal static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default:
						if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
						else sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}

		public static implicit operator JSONNode(string s) { return s == null ? null : new JSONData(s); }
		public static implicit operator string(JSONNode d) { return d == null ? null : d.Value; }

		/// <summary>Null equals a missing node; a string compares with Value; otherwise reference equality.</summary>
		public static bool operator ==(JSONNode a, object b)
		{
			bool aNull = a is null || a is JSONMissing;
			if (b is string s) return !aNull && a.Value == s;
			bool bNull = b is null || b is JSONMissing;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(JSONNode a, object b) { return !(a == b); }

		public override bool Equals(object obj) { return this == obj; }
		public override int GetHashCode() { return base.GetHashCode(); }

		/// <summary>Parses JSON text; null or blank text gives null, malformed text throws JsonException.</summary>
		public static JSONNode Parse(string aJSON)
		{
			if (string.IsNullOrWhiteSpace(aJSON)) return null;
			JsonDocumentOptions options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
			using (JsonDocument doc = JsonDocument.Parse(aJSON, options))
			{
				return Convert(doc.RootElement);
			}
		}

		static JSONNode Convert(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					JSONClass obj = new JSONClass();
					foreach (JsonProperty p in e.EnumerateObject()) obj.Add(p.Name, Convert(p.Value));
					return obj;
				case JsonValueKind.Array:
					JSONArray arr = new JSONArray();
					foreach (JsonElement item in e.EnumerateArray()) arr.Add(Convert(item));
					return arr;
				case JsonValueKind.String: return new JSONData(e.GetString());
				case JsonValueKind.Number: return new JSONData(e.GetRawText(), JSONData.Kind.Number);
				case JsonValueKind.True: return new JSONData(true);
				case JsonValueKind.False: return new JSONData(false);
				default: return new JSONData("null", JSONData.Kind.Null);
			}
		}
	}

	/// <summary>A JSON object; keys keep their insertion order.</summary>
	public class JSONClass : JSONNode
	{
		readonly List<KeyValuePair<string, JSONNode>> items = new List<KeyValuePair<string, JSONNode>>();

		int IndexOf(string key) { return items.FindIndex(p => p.Key == key); }

		public override JSONNode this[string key]
		{
			get
			{
				int i = IndexOf(key);
				return i < 0 ? JSONMissing.Node : items[i].Value;
			}
			set { Add(key, value); }
		}

		/// <summary>The i-th value in insertion order; missing when out of range.</summary>
		public override JSONNode this[int index]
		{
			get { return index < 0 || index >= items.Count ? JSONMissing.Node : items[index].Value; }
			set { items[index] = new KeyValuePair<string, JSONNode>(items[index].Key, value); }
		}

		public override int Count { get { return items.Count; } }

		/// <summary>Adds the key, or replaces its value in place when it already exists.</summary>
		public override void Add(string key, JSONNode item)
		{
			key = key ?? string.Empty;
			int i = IndexOf(key);
			if (i < 0) items.Add(new KeyValuePair<string, JSONNode>(key, item));
			else items[i] = new KeyValuePair<string, JSONNode>(key, item);
		}

		public string Key(int i) { return items[i].Key; }

		internal override void Write(StringBuilder sb)
		{
			sb.Append('{');
			for (int i = 0; i < items.Count; i++)
			{
				if (i > 0) sb.Append(',');
				WriteString(sb, items[i].Key);
				sb.Append(':');
				Write(sb, items[i].Value);
			}
			sb.Append('}');
		}
	}

	/// <summary>What a missing key or index gives: it equals null, and reads as empty and zero.</summary>
	class JSONMissing : JSONNode
	{
		internal static readonly JSONMissing Node = new JSONMissing();

		internal override void Write(StringBuilder sb) { sb.Append("null"); }
	}

	/// <summary>A JSON array.</summary>
	public class JSONArray : JSONNode
	{
		readonly List<JSONNode> list = new List<JSONNode>();

		/// <summary>The element; missing when out of range. Setting out of range appends.</summary>
		public override JSONNode this[int index]
		{
			get { return index < 0 || index >= list.Count ? JSONMissing.Node : list[index]; }
			set
			{
				if (index < 0 || index >= list.Count) list.Add(value);
				else list[index] = value;
			}
		}

		public override int Count { get { return list.Count; } }

		/// <summary>Appends; the key is ignored.</summary>
		public override void Add(string key, JSONNode item) { list.Add(item); }

		internal override void Write(StringBuilder sb)
		{
			sb.Append('[');
			for (int i = 0; i < list.Count; i++)
			{
				if (i > 0) sb.Append(',');
				Write(sb, list[i]);
			}
			sb.Append(']');
		}
	}

	/// <summary>
	/// A JSON string, number, bool or null. Value is its text; ToString quotes strings only.
	/// </summary>
	public class JSONData : JSONNode
	{
		internal enum Kind { String, Number, Bool, Null }

		readonly string text;
		readonly Kind kind;

		internal JSONData(string text, Kind kind)
		{
			this.text = text;
			this.kind = kind;
		}

		public JSONData(string aData) : this(aData ?? string.Empty, Kind.String) { }
		public JSONData(float aData) : this(aData.ToString("R", CultureInfo.InvariantCulture), Kind.Number) { }
		public JSONData(double aData) : this(aData.ToString("R", CultureInfo.InvariantCulture), Kind.Number) { }
		public JSONData(int aData) : this(aData.ToString(CultureInfo.InvariantCulture), Kind.Number) { }
		public JSONData(bool aData) : this(aData ? "true" : "false", Kind.Bool) { }

		public override string Value { get { return text; } }

		internal override void Write(StringBuilder sb)
		{
			// NaN and infinities are not JSON numbers, so they are written as strings.
			bool quoted = kind == Kind.String || (kind == Kind.Number
				&& !(double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) && double.IsFinite(d)));
			if (quoted) WriteString(sb, text);
			else sb.Append(text);
		}
	}

	/// <summary>Entry points: parsing, and vectors as three-number arrays.</summary>
	public static class JSON
	{
		public static JSONNode Parse(string aJSON) { return JSONNode.Parse(aJSON); }

		public static JSONArray ToArray(UnityEngine.Vector3 v)
		{
			JSONArray a = new JSONArray();
			a.Add(new JSONData(v.x));
			a.Add(new JSONData(v.y));
			a.Add(new JSONData(v.z));
			return a;
		}
	}
}
