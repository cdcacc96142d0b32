// Stand-in for the SimpleJSON library (JSON.Parse and the JSONNode tree); System.Text.Json does the parsing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJSON
{
	/// <summary>
	/// A node of a parsed JSON tree. A missing key gives a node that equals null and whose As* give defaults;
	/// writing to such a node (AsInt, Add, an indexer) creates it in its parent.
	/// </summary>
	public class JSONNode : IEnumerable
	{
		public virtual JSONNode this[string aKey]
		{
			get { return new JSONLazyCreator(this, aKey); }
			set { }
		}

		public virtual JSONNode this[int aIndex]
		{
			get { return new JSONLazyCreator(this, null); }
			set { }
		}

		public virtual string Value
		{
			get { return ""; }
			set { }
		}

		public virtual int Count
		{
			get { return 0; }
		}

		public virtual IEnumerable<JSONNode> Children
		{
			get { yield break; }
		}

		public virtual void Add(string aKey, JSONNode aItem)
		{
		}

		public void Add(JSONNode aItem)
		{
			Add(null, aItem);
		}

		/// <summary>Missing keys and JSON nulls.</summary>
		internal virtual bool IsNull
		{
			get { return false; }
		}

		public virtual int AsInt
		{
			// A fraction is cut toward zero here ("1.9" gives 1). SimpleJSON's int.TryParse gives
			// 0 for such text.
			get { return (int)AsLong; }
			set { Set(new JSONData(value)); }
		}

		public virtual long AsLong
		{
			get
			{
				long v;
				if (long.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v)) return v;
				return (long)AsDouble;
			}
			set { Set(new JSONData(value)); }
		}

		public virtual float AsFloat
		{
			get { return (float)AsDouble; }
			set { Set(new JSONData(value)); }
		}

		public virtual double AsDouble
		{
			get
			{
				double v;
				return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0.0;
			}
			set { Set(new JSONData(value)); }
		}

		public virtual bool AsBool
		{
			get
			{
				bool v;
				if (bool.TryParse(Value, out v)) return v;
				double d;
				// Numeric text counts as false when zero in this stub. SimpleJSON gives true for
				// any non-empty text that is not "true" or "false", "0" included.
				if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d != 0;
				return !string.IsNullOrEmpty(Value);
			}
			set { Set(new JSONData(value)); }
		}

		public virtual JSONArray AsArray
		{
			get { return this as JSONArray; }
		}

		/// <summary>Gives this node a new value; JSONData changes in place, a missing node is created.</summary>
		internal virtual void Set(JSONData value)
		{
		}

		public IEnumerator GetEnumerator()
		{
			return GetItems();
		}

		protected virtual IEnumerator GetItems()
		{
			return Children.GetEnumerator();
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			Write(sb);
			return sb.ToString();
		}

		internal virtual void Write(StringBuilder sb)
		{
			sb.Append("null");
		}

		internal static void WriteString(StringBuilder sb, string s)
		{
			sb.Append(JsonSerializer.Serialize(s, StringOptions));
		}

		static readonly JsonSerializerOptions StringOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public string SaveToBase64()
		{
			// This is Base64 of the UTF-8 JSON text. SimpleJSON encodes its own binary format
			// here, so strings made by one do not load in the other.
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(ToString()));
		}

		public static JSONNode LoadFromBase64(string aBase64)
		{
			return Parse(Encoding.UTF8.GetString(Convert.FromBase64String(aBase64)));
		}

		/// <summary>Empty text gives null; text that is not JSON throws.</summary>
		public static JSONNode Parse(string aJSON)
		{
			if (string.IsNullOrWhiteSpace(aJSON)) return null;
			var options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
			using (var doc = JsonDocument.Parse(aJSON, options))
			{
				return FromElement(doc.RootElement);
			}
		}

		static JSONNode FromElement(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					var obj = new JSONClass();
					foreach (var p in e.EnumerateObject()) obj[p.Name] = FromElement(p.Value);
					return obj;
				case JsonValueKind.Array:
					var arr = new JSONArray();
					foreach (var item in e.EnumerateArray()) arr.Add(FromElement(item));
					return arr;
				case JsonValueKind.String:
					return new JSONData(e.GetString());
				case JsonValueKind.Number:
					return new JSONData(e.GetRawText(), true);
				case JsonValueKind.True:
					return new JSONData(true);
				case JsonValueKind.False:
					return new JSONData(false);
				default:
					return new JSONNull();
			}
		}

		public static implicit operator JSONNode(string s)
		{
			return new JSONData(s);
		}

		public static implicit operator string(JSONNode d)
		{
			return (d == null) ? null : d.Value;
		}

		public static bool operator ==(JSONNode a, object b)
		{
			if (ReferenceEquals(a, b)) return true;
			if (b == null) return ReferenceEquals(a, null) || a.IsNull;
			if (ReferenceEquals(a, null)) return b is JSONNode && ((JSONNode)b).IsNull;
			return false;
		}

		public static bool operator !=(JSONNode a, object b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return this == obj;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	/// <summary>A JSON array; foreach yields its JSONNode items.</summary>
	public class JSONArray : JSONNode
	{
		readonly List<JSONNode> list = new List<JSONNode>();

		public override JSONNode this[int aIndex]
		{
			get
			{
				if (aIndex < 0 || aIndex >= list.Count) return new JSONLazyCreator(this, null);
				return list[aIndex];
			}
			set
			{
				if (aIndex < 0 || aIndex >= list.Count) list.Add(value);
				else list[aIndex] = value;
			}
		}

		public override JSONNode this[string aKey]
		{
			get { return new JSONLazyCreator(this, null); }
			set { list.Add(value); }
		}

		public override int Count
		{
			get { return list.Count; }
		}

		public override IEnumerable<JSONNode> Children
		{
			get { return list; }
		}

		public override void Add(string aKey, JSONNode aItem)
		{
			list.Add(aItem);
		}

		internal override void Write(StringBuilder sb)
		{
			sb.Append('[');
			for (int i = 0; i < list.Count; i++)
			{
				if (i > 0) sb.Append(',');
				OrNull(list[i]).Write(sb);
			}
			sb.Append(']');
		}

		internal static JSONNode OrNull(JSONNode n)
		{
			return ReferenceEquals(n, null) ? new JSONNull() : n;
		}
	}

	/// <summary>A JSON object; foreach yields KeyValuePair&lt;string, JSONNode&gt;.</summary>
	public class JSONClass : JSONNode
	{
		readonly Dictionary<string, JSONNode> dict = new Dictionary<string, JSONNode>();

		public override JSONNode this[string aKey]
		{
			get
			{
				JSONNode n;
				return aKey != null && dict.TryGetValue(aKey, out n) ? n : new JSONLazyCreator(this, aKey);
			}
			set { dict[aKey ?? Guid.NewGuid().ToString()] = value; }
		}

		public override JSONNode this[int aIndex]
		{
			get
			{
				if (aIndex < 0 || aIndex >= dict.Count) return new JSONLazyCreator(this, null);
				return new List<JSONNode>(dict.Values)[aIndex];
			}
			set
			{
				if (aIndex < 0 || aIndex >= dict.Count) Add(null, value);
				else dict[new List<string>(dict.Keys)[aIndex]] = value;
			}
		}

		public override int Count
		{
			get { return dict.Count; }
		}

		public override IEnumerable<JSONNode> Children
		{
			get { return dict.Values; }
		}

		public override void Add(string aKey, JSONNode aItem)
		{
			this[aKey] = aItem;
		}

		protected override IEnumerator GetItems()
		{
			return dict.GetEnumerator();
		}

		internal override void Write(StringBuilder sb)
		{
			sb.Append('{');
			bool first = true;
			foreach (var kv in dict)
			{
				if (!first) sb.Append(',');
				first = false;
				WriteString(sb, kv.Key);
				sb.Append(':');
				JSONArray.OrNull(kv.Value).Write(sb);
			}
			sb.Append('}');
		}
	}

	/// <summary>A string, number or bool. Numbers keep their text, so As* read "12" and 12 alike.</summary>
	public class JSONData : JSONNode
	{
		string data;
		bool raw;

		public JSONData(string aData)
		{
			data = aData;
		}

		internal JSONData(string aData, bool isRaw)
		{
			data = aData;
			raw = isRaw;
		}

		public JSONData(int aData) : this(aData.ToString(CultureInfo.InvariantCulture), true) { }
		public JSONData(long aData) : this(aData.ToString(CultureInfo.InvariantCulture), true) { }
		public JSONData(float aData) : this(aData.ToString("R", CultureInfo.InvariantCulture), true) { }
		public JSONData(double aData) : this(aData.ToString("R", CultureInfo.InvariantCulture), true) { }
		public JSONData(bool aData) : this(aData ? "true" : "false", true) { }

		public override string Value
		{
			get { return data; }
			set { data = value; raw = false; }
		}

		internal override void Set(JSONData value)
		{
			data = value.data;
			raw = value.raw;
		}

		internal override void Write(StringBuilder sb)
		{
			double d;
			// A raw value that is not a JSON literal (NaN, Infinity) is written as a string.
			if (raw && (data == "true" || data == "false" || double.TryParse(data, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && !double.IsNaN(d) && !double.IsInfinity(d)))
				sb.Append(data);
			else
				WriteString(sb, data);
		}
	}

	/// <summary>JSON null: equals null like a missing key.</summary>
	public class JSONNull : JSONNode
	{
		internal override bool IsNull
		{
			get { return true; }
		}
	}

	/// <summary>What a missing key or index gives: equals null, reads as defaults, and creates itself in its parent when written.</summary>
	internal class JSONLazyCreator : JSONNode
	{
		JSONNode parent;
		readonly string key;

		public JSONLazyCreator(JSONNode aParent, string aKey)
		{
			parent = aParent;
			key = aKey;
		}

		internal override bool IsNull
		{
			get { return true; }
		}

		T Create<T>(T node) where T : JSONNode
		{
			if (parent != null)
			{
				if (key == null) parent.Add(node);
				else parent[key] = node;
				parent = null;
			}
			return node;
		}

		internal override void Set(JSONData value)
		{
			Create(value);
		}

		public override string Value
		{
			get { return ""; }
			set { Create(new JSONData(value)); }
		}

		public override JSONNode this[string aKey]
		{
			get { return new JSONLazyCreator(this, aKey); }
			set { Create(new JSONClass())[aKey] = value; }
		}

		public override JSONNode this[int aIndex]
		{
			get { return new JSONLazyCreator(this, null); }
			set { Create(new JSONArray()).Add(value); }
		}

		public override void Add(string aKey, JSONNode aItem)
		{
			if (aKey == null) Create(new JSONArray()).Add(aItem);
			else Create(new JSONClass()).Add(aKey, aItem);
		}

		public override JSONArray AsArray
		{
			get { return Create(new JSONArray()); }
		}
	}

	public static class JSON
	{
		public static JSONNode Parse(string aJSON)
		{
			return JSONNode.Parse(aJSON);
		}
	}
}
