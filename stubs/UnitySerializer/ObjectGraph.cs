// Stand-in for Unity Serializer's object graph format (own format, JSON through System.Text.Json): every reference
// value carries its runtime type and an id, so shared references and cycles come back as they were.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Serialization
{
	/// <summary>A saved field or property, chosen by the rules of [SerializeAll], [SerializeThis] and [DoNotSerialize].</summary>
	internal class Member
	{
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly Dictionary<Type, List<Member>> cache = new Dictionary<Type, List<Member>>();
		static readonly Dictionary<Type, ISpecialist> specialists = new Dictionary<Type, ISpecialist>();

		public string Key;
		public Type Type;
		public FieldInfo Field;
		public PropertyInfo Property;
		public ISpecialist Specialist;

		public bool TryGet(object target, out object value)
		{
			try
			{
				value = Field != null ? Field.GetValue(target) : Property.GetValue(target);
				return true;
			}
			catch (TargetInvocationException)
			{
				value = null;
				return false;
			}
		}

		public void Set(object target, object value)
		{
			if (Field != null) Field.SetValue(target, value);
			else Property.SetValue(target, value);
		}

		/// <summary>
		/// Structs, framework types and [SerializeAll] classes: every instance field. Other classes: public fields,
		/// public properties with a setter, and [SerializeThis] fields. Never [DoNotSerialize] members, delegates,
		/// or members that the engine's own base classes (MonoBehaviour and up) declare.
		/// </summary>
		public static List<Member> Of(Type type)
		{
			lock (cache)
			{
				List<Member> list;
				if (!cache.TryGetValue(type, out list)) cache[type] = list = Collect(type);
				return list;
			}
		}

		static List<Member> Collect(Type type)
		{
			var list = new List<Member>();
			bool all = type.IsValueType || IsFramework(type) || type.IsDefined(typeof(SerializeAllAttribute), true);
			var keys = new HashSet<string>();
			for (Type t = type; t != null && t != typeof(object) && (t == type || t.Namespace != "UnityEngine"); t = t.BaseType)
			{
				foreach (var f in t.GetFields(Declared))
				{
					if ((all || f.IsPublic || f.IsDefined(typeof(SerializeThisAttribute), true)) && !Skipped(f, f.FieldType) && !SkippedBackingField(f))
						Add(list, keys, f.Name, t, f, f.FieldType);
				}
				if (all) continue;
				foreach (var p in t.GetProperties(Declared))
				{
					if (p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null && p.GetSetMethod(true) != null
						&& !Skipped(p, p.PropertyType) && !list.Any(m => m.Property != null && m.Property.Name == p.Name))
						Add(list, keys, p.Name, t, p, p.PropertyType);
				}
			}
			return list;
		}

		static void Add(List<Member> list, HashSet<string> keys, string name, Type declaring, MemberInfo info, Type type)
		{
			var m = new Member { Key = keys.Add(name) ? name : declaring.Name + "." + name, Type = type };
			m.Field = info as FieldInfo;
			m.Property = info as PropertyInfo;
			var attr = info.GetCustomAttribute<SpecialistAttribute>(true);
			if (attr != null)
			{
				if (!specialists.TryGetValue(attr.Type, out m.Specialist))
					specialists[attr.Type] = m.Specialist = (ISpecialist)Activator.CreateInstance(attr.Type, true);
			}
			list.Add(m);
		}

		static bool Skipped(MemberInfo info, Type type)
		{
			return info.IsDefined(typeof(DoNotSerializeAttribute), true) || HoldsDelegates(type);
		}

		static bool HoldsDelegates(Type type)
		{
			if (typeof(Delegate).IsAssignableFrom(type)) return true;
			if (type.IsArray) return HoldsDelegates(type.GetElementType());
			return type.IsGenericType && type.GetGenericArguments().Any(HoldsDelegates);
		}

		/// <summary>The backing field of an auto-property marked [DoNotSerialize].</summary>
		static bool SkippedBackingField(FieldInfo f)
		{
			if (!f.Name.StartsWith("<") || !f.Name.EndsWith(">k__BackingField")) return false;
			var p = f.DeclaringType.GetProperty(f.Name.Substring(1, f.Name.IndexOf('>') - 1), Declared);
			return p != null && p.IsDefined(typeof(DoNotSerializeAttribute), true);
		}

		public static bool IsFramework(Type type)
		{
			return type.Namespace != null && (type.Namespace == "System" || type.Namespace.StartsWith("System."));
		}
	}

	/// <summary>
	/// Writes values as JSON. A reference value is {"$id", "$t" (runtime type), and "$f" (members), "$items" (and
	/// "$dims" for arrays) or "$keys"/"$values"}; a second sight of it is {"$ref"}. A plain value whose runtime type
	/// is not the declared one is {"$t", "$v"}. Unity objects and delegates are written as null.
	/// </summary>
	internal class GraphWriter
	{
		internal static readonly JsonSerializerOptions Deep = new JsonSerializerOptions { MaxDepth = 100000, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		readonly Dictionary<object, int> ids = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);

		/// <summary>Full name and assembly name, generic arguments named the same way.</summary>
		public static string TypeName(Type type)
		{
			string name = type.IsGenericType
				? type.GetGenericTypeDefinition().FullName + "[" + string.Join(",", type.GetGenericArguments().Select(a => "[" + TypeName(a) + "]")) + "]"
				: type.FullName;
			return name + ", " + type.Assembly.GetName().Name;
		}

		public JsonNode Write(object value, Type declared)
		{
			if (value == null || value is Delegate || value is UnityEngine.Object || value is IntPtr || value is Pointer) return null;
			declared = Nullable.GetUnderlyingType(declared) ?? declared;
			Type type = value.GetType();
			if (type.IsValueType || value is string || value is Type)
			{
				JsonNode plain = WriteValue(value, type);
				return type == declared ? plain : new JsonObject { ["$t"] = TypeName(type), ["$v"] = plain };
			}
			int id;
			if (ids.TryGetValue(value, out id)) return new JsonObject { ["$ref"] = id };
			id = ids.Count + 1;
			ids[value] = id;
			var node = new JsonObject { ["$id"] = id, ["$t"] = TypeName(type) };
			if (type.IsArray)
			{
				var array = (Array)value;
				var dims = new JsonArray();
				for (int d = 0; d < array.Rank; d++) dims.Add(array.GetLength(d));
				node["$dims"] = dims;
				node["$items"] = WriteItems(array, type.GetElementType());
			}
			else if (Collections.IsCollection(type) && value is IDictionary)
			{
				Type[] kv = Collections.ItemTypes(type);
				var keys = new JsonArray();
				var values = new JsonArray();
				foreach (DictionaryEntry e in (IDictionary)value)
				{
					keys.Add(Write(e.Key, kv[0]));
					values.Add(Write(e.Value, kv[1]));
				}
				node["$keys"] = keys;
				node["$values"] = values;
			}
			else if (Collections.IsCollection(type))
			{
				node["$items"] = WriteItems((IEnumerable)value, Collections.ItemTypes(type)[0]);
			}
			else
			{
				node["$f"] = WriteMembers(value, type);
			}
			return node;
		}

		JsonArray WriteItems(IEnumerable items, Type declared)
		{
			var array = new JsonArray();
			foreach (object item in items) array.Add(Write(item, declared));
			return array;
		}

		public JsonObject WriteMembers(object target, Type type)
		{
			var fields = new JsonObject();
			foreach (var m in Member.Of(type))
			{
				object v;
				if (!m.TryGet(target, out v)) continue;
				fields[m.Key] = m.Specialist != null ? Write(m.Specialist.Serialize(v), typeof(object)) : Write(v, m.Type);
			}
			return fields;
		}

		JsonNode WriteValue(object value, Type type)
		{
			if (value is Type) return JsonValue.Create(TypeName((Type)value));
			if (value is string || value is char) return JsonValue.Create(value.ToString());
			if (value is bool) return JsonValue.Create((bool)value);
			if (type.IsEnum) return JsonValue.Create(Convert.ToInt64(value, CultureInfo.InvariantCulture));
			if (type.IsPrimitive || value is decimal)
			{
				// Numbers keep their exact text; NaN and the infinities are not JSON numbers, so they go as strings.
				string text = value is float ? ((float)value).ToString("R", CultureInfo.InvariantCulture)
					: value is double ? ((double)value).ToString("R", CultureInfo.InvariantCulture)
					: Convert.ToString(value, CultureInfo.InvariantCulture);
				return char.IsDigit(text[text.Length - 1]) ? JsonNode.Parse(text) : JsonValue.Create(text);
			}
			return new JsonObject { ["$f"] = WriteMembers(value, type) };
		}
	}

	/// <summary>Reads what GraphWriter wrote, building new objects, and keeps the order in which objects were completed.</summary>
	internal class GraphReader
	{
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		readonly Dictionary<int, object> refs = new Dictionary<int, object>();
		readonly List<IDeserialized> completed = new List<IDeserialized>();

		public static Type Resolve(string name)
		{
			Type type;
			lock (types)
			{
				if (!types.TryGetValue(name, out type)) types[name] = type = Type.GetType(name, true);
			}
			return type;
		}

		public static JsonNode Parse(string json)
		{
			return JsonNode.Parse(json, null, new JsonDocumentOptions { MaxDepth = 100000 });
		}

		public object Read(JsonNode node, Type declared)
		{
			if (node == null) return declared.IsValueType && Nullable.GetUnderlyingType(declared) == null ? Activator.CreateInstance(declared) : null;
			declared = Nullable.GetUnderlyingType(declared) ?? declared;
			var obj = node as JsonObject;
			JsonNode r, t, v;
			if (obj != null && obj.TryGetPropertyValue("$ref", out r)) return refs[(int)r];
			if (obj != null && obj.TryGetPropertyValue("$t", out t))
			{
				Type type = Resolve((string)t);
				return obj.TryGetPropertyValue("$v", out v) ? ReadValue(v, type) : ReadObject(obj, type);
			}
			return ReadValue(node, declared);
		}

		object ReadObject(JsonObject node, Type type)
		{
			int id = (int)node["$id"];
			if (type.IsArray)
			{
				int[] lengths = node["$dims"].AsArray().Select(d => (int)d).ToArray();
				Array array = Array.CreateInstance(type.GetElementType(), lengths);
				refs[id] = array;
				JsonArray items = node["$items"].AsArray();
				var index = new int[lengths.Length];
				for (int k = 0; k < items.Count; k++)
				{
					// Items were written in row-major order: the last index runs fastest.
					for (int d = lengths.Length - 1, rest = k; d >= 0; rest /= lengths[d], d--) index[d] = rest % lengths[d];
					array.SetValue(Read(items[k], type.GetElementType()), index);
				}
				return array;
			}
			object target = Create(type);
			refs[id] = target;
			if (node.ContainsKey("$keys"))
			{
				Type[] kv = Collections.ItemTypes(type);
				var dict = (IDictionary)target;
				JsonArray keys = node["$keys"].AsArray(), values = node["$values"].AsArray();
				for (int i = 0; i < keys.Count; i++) dict[Read(keys[i], kv[0])] = Read(values[i], kv[1]);
			}
			else if (node.ContainsKey("$items"))
			{
				Type itemType = Collections.ItemTypes(type)[0];
				var items = node["$items"].AsArray().Select(n => Read(n, itemType)).ToList();
				Collections.Fill(target, items);
			}
			else
			{
				Restore(target, type, node["$f"].AsObject());
				return target;
			}
			Done(target);
			return target;
		}

		object ReadValue(JsonNode node, Type type)
		{
			if (typeof(Type).IsAssignableFrom(type)) return Resolve((string)node);
			if (type == typeof(string)) return (string)node;
			if (type == typeof(bool)) return (bool)node;
			if (type == typeof(char)) return ((string)node)[0];
			string text = node.GetValueKind() == JsonValueKind.String ? (string)node : node.ToJsonString();
			if (type.IsEnum) return Enum.ToObject(type, long.Parse(text, CultureInfo.InvariantCulture));
			if (type.IsPrimitive || type == typeof(decimal)) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
			object boxed = RuntimeHelpers.GetUninitializedObject(type);
			RestoreMembers(boxed, type, node["$f"].AsObject());
			return boxed;
		}

		/// <summary>Sets the saved members of an object that already exists, and counts it as completed.</summary>
		public void Restore(object target, Type type, JsonObject fields)
		{
			RestoreMembers(target, type, fields);
			Done(target);
		}

		void RestoreMembers(object target, Type type, JsonObject fields)
		{
			foreach (var m in Member.Of(type))
			{
				JsonNode n;
				if (!fields.TryGetPropertyValue(m.Key, out n)) continue;
				m.Set(target, m.Specialist != null ? m.Specialist.Deserialize(Read(n, typeof(object))) : Read(n, m.Type));
			}
		}

		void Done(object target)
		{
			if (target is IDeserialized) completed.Add((IDeserialized)target);
		}

		/// <summary>Calls Deserialized() on every restored object, inner objects before the ones that hold them.</summary>
		public void CallDeserialized()
		{
			foreach (var d in completed) d.Deserialized();
		}

		/// <summary>Through the parameterless constructor, public or not, else without any constructor.</summary>
		static object Create(Type type)
		{
			var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (ctor != null)
			{
				try
				{
					return ctor.Invoke(null);
				}
				catch (TargetInvocationException)
				{
				}
			}
			return RuntimeHelpers.GetUninitializedObject(type);
		}
	}

	/// <summary>The framework's collections, saved by their items rather than their fields.</summary>
	internal static class Collections
	{
		public static bool IsCollection(Type type)
		{
			return Member.IsFramework(type) && typeof(IEnumerable).IsAssignableFrom(type) && type != typeof(string)
				&& (typeof(IDictionary).IsAssignableFrom(type) || typeof(IList).IsAssignableFrom(type) || Adder(type) != null);
		}

		/// <summary>Key and value types of a dictionary, else the item type; object where the type does not say.</summary>
		public static Type[] ItemTypes(Type type)
		{
			foreach (var i in type.GetInterfaces())
			{
				if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>)) return i.GetGenericArguments();
			}
			if (typeof(IDictionary).IsAssignableFrom(type)) return new[] { typeof(object), typeof(object) };
			foreach (var i in type.GetInterfaces())
			{
				if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>)) return i.GetGenericArguments();
			}
			return new[] { typeof(object) };
		}

		static MethodInfo Adder(Type type)
		{
			foreach (var i in type.GetInterfaces())
			{
				if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>)) return i.GetMethod("Add");
			}
			return type.GetMethod("Enqueue") ?? type.GetMethod("Push");
		}

		public static void Fill(object collection, List<object> items)
		{
			if (collection is IList)
			{
				foreach (var item in items) ((IList)collection).Add(item);
				return;
			}
			MethodInfo add = Adder(collection.GetType());
			// A stack enumerates from its top, so it is pushed back bottom first.
			if (add.Name == "Push") items.Reverse();
			foreach (var item in items) add.Invoke(collection, new[] { item });
		}
	}
}
