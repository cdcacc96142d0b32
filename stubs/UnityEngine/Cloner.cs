// Stand-in for Unity's Object.Instantiate (internal): clones a GameObject hierarchy with its components,
// copying each component's instance fields and pointing references inside the source hierarchy at the
// clone's matching objects, as Unity does.
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>A GameObject (or a component's GameObject) is cloned into the scene as "&lt;name&gt;(Clone)",
        /// then Awake/OnEnable run on its active components; any other object is copied.</summary>
        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            if ((object)original == null || original.isDestroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceGo = original as GameObject;
            if (sourceGo == null && original is Component)
            {
                sourceGo = ((Component)original).gameObject;
            }
            if (sourceGo == null)
            {
                Object copy = original.CloneAsset();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneTree(sourceGo, null, map);
            foreach (KeyValuePair<Object, Object> kv in map)
            {
                if (kv.Key is Component && !(kv.Key is Transform))
                {
                    CopyFields(kv.Key, kv.Value, typeof(Component), map);
                    if (kv.Value is ParticleSystem)
                    {
                        ((ParticleSystem)kv.Value).Instantiated();
                    }
                }
            }
            clone.name = sourceGo.name + "(Clone)";
            Transform t = clone.transform;
            t.localScale = sourceGo.transform.localScale;
            t.position = position ?? sourceGo.transform.position;
            t.rotation = rotation ?? sourceGo.transform.rotation;
            clone.SetActive(sourceGo.activeSelf);
            return map[original];
        }

        /// <summary>Builds the clone inactive (so no message runs before the fields are copied).</summary>
        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name);
            go.activeSelfFlag = parent == null ? false : source.activeSelfFlag;
            go.layer = source.layer;
            go.tag = source.tag;
            go.hideFlags = source.hideFlags;
            map[source] = go;
            map[source.transform] = go.transform;
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.isDestroyed)
                {
                    continue;
                }
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                Engine.Attach(go, copy);
                if (c is Behaviour)
                {
                    ((Behaviour)copy).enabledFlag = ((Behaviour)c).enabledFlag;
                }
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                CloneTree(child.gameObject, go.transform, map);
            }
            return go;
        }

        /// <summary>Copies the fields declared below the stop type; delegates, readonly and [NonSerialized]
        /// fields keep the new object's own values.</summary>
        static void CopyFields(object source, object target, Type stopAt, Dictionary<Object, Object> map)
        {
            for (Type t = source.GetType(); t != null && t != stopAt && t != typeof(Behaviour) && t != typeof(MonoBehaviour)
                && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(InstanceFields))
                {
                    // Unity copies only serialized fields (public or [SerializeField]) and leaves
                    // private ones at the new object's initial values; here private fields are
                    // copied too.
                    if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType))
                    {
                        continue;
                    }
                    f.SetValue(target, CopyValue(f.GetValue(source), map, 0));
                }
            }
        }

        /// <summary>Engine objects are remapped into the clone, and so is each target of a delegate (as a
        /// serialized callback names its target); arrays, lists, dictionaries and [Serializable]
        /// classes are copied deeply; other references are shared.</summary>
        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null)
            {
                return null;
            }
            Object engineObject = value as Object;
            if ((object)engineObject != null)
            {
                Object mapped;
                return map.TryGetValue(engineObject, out mapped) ? mapped : value;
            }
            Delegate call = value as Delegate;
            if (call != null)
            {
                Delegate[] calls = call.GetInvocationList();
                for (int i = 0; i < calls.Length; i++)
                {
                    Object target = calls[i].Target as Object;
                    Object mapped;
                    if ((object)target != null && map.TryGetValue(target, out mapped))
                    {
                        calls[i] = Delegate.CreateDelegate(call.GetType(), mapped, calls[i].Method);
                    }
                }
                return Delegate.Combine(calls);
            }
            Type type = value.GetType();
            if (type.IsValueType || value is string || depth > 16)
            {
                return value;
            }
            Array array = value as Array;
            if (array != null)
            {
                Array copy = (Array)array.Clone();
                if (!type.GetElementType().IsPrimitive && array.Rank == 1)
                {
                    for (int i = 0; i < copy.Length; i++)
                    {
                        copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                    }
                }
                return copy;
            }
            if (type.IsGenericType && type.GetConstructor(Type.EmptyTypes) != null)
            {
                // Unity does not serialize dictionaries, so its clone gets the field's initial
                // value; here the entries are copied.
                IDictionary dict = value as IDictionary;
                if (dict != null)
                {
                    IDictionary copy = (IDictionary)Activator.CreateInstance(type);
                    foreach (DictionaryEntry e in dict)
                    {
                        copy[CopyValue(e.Key, map, depth + 1)] = CopyValue(e.Value, map, depth + 1);
                    }
                    return copy;
                }
                IList list = value as IList;
                if (list != null)
                {
                    IList copy = (IList)Activator.CreateInstance(type);
                    foreach (object item in list)
                    {
                        copy.Add(CopyValue(item, map, depth + 1));
                    }
                    return copy;
                }
            }
            if ((type.Attributes & TypeAttributes.Serializable) != 0 && !IsFrameworkType(type))
            {
                object copy = RuntimeHelpers.GetUninitializedObject(type);
                CopyAllFields(value, copy, map, depth + 1);
                return copy;
            }
            return value;
        }

        /// <summary>Types of the .NET libraries (other than the collections above) are shared, not copied.</summary>
        static bool IsFrameworkType(Type type)
        {
            string assembly = type.Assembly.GetName().Name;
            return assembly.StartsWith("System") || assembly == "mscorlib" || assembly == "netstandard";
        }

        static void CopyAllFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = source.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(InstanceFields))
                {
                    object v = f.GetValue(source);
                    f.SetValue(target, f.IsNotSerialized ? v : CopyValue(v, map, depth));
                }
            }
        }
    }
}
