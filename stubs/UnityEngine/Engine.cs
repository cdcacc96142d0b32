// Stand-in for the Unity engine's player loop (plain stand-in, internal): the scene registry, message
// dispatch by reflection, activation, deferred destruction and the frame step that EngineHost exposes.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Finds and calls message methods (private or public, on the class or a base class).</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int parameterCount)
        {
            (Type, string, int) key = (type, name, parameterCount);
            MethodInfo found;
            if (cache.TryGetValue(key, out found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == parameterCount && !m.IsGenericMethodDefinition)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            cache[key] = found;
            return found;
        }

        /// <summary>Calls the method; an exception is logged and doesn't stop the loop. A returned
        /// IEnumerator (Start, OnEnable ...) is run as a coroutine.</summary>
        internal static object Call(MonoBehaviour target, MethodInfo method, object[] args)
        {
            object result;
            try
            {
                result = method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
            // Any returned IEnumerator becomes a coroutine here, even one from Awake or OnEnable,
            // which Unity does not run as a coroutine but reports as a script error.
            if (result is System.Collections.IEnumerator && !target.isDestroyed)
            {
                return target.StartCoroutine((System.Collections.IEnumerator)result);
            }
            return result;
        }

        internal static void Send(MonoBehaviour target, string name)
        {
            MethodInfo m = Find(target.GetType(), name, 0);
            if (m != null)
            {
                Call(target, m, null);
            }
        }
    }

    internal static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<GameObject> dontDestroyOnLoad = new List<GameObject>();
        sealed class PendingDestroy
        {
            internal Object target;
            internal float due;
        }
        static readonly List<PendingDestroy> pendingDestroys = new List<PendingDestroy>();
        internal static bool inStep;
        internal static bool pastEndOfFrame;

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        /// <summary>Live GameObjects that are in the scene (not prefab assets), in creation order.</summary>
        internal static List<GameObject> SceneObjects()
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in objects)
            {
                if (!go.isDestroyed && !go.transform.root.gameObject.isPrefabAsset)
                {
                    list.Add(go);
                }
            }
            return list;
        }

        /// <summary>Active scene objects, or components of active scene objects, of the type.</summary>
        internal static List<Object> FindObjects(Type type)
        {
            List<Object> list = new List<Object>();
            foreach (GameObject go in SceneObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    list.Add(go);
                }
                foreach (Component c in go.components)
                {
                    if (type.IsInstanceOfType(c) && !c.isDestroyed)
                    {
                        list.Add(c);
                    }
                }
            }
            return list;
        }

        internal static void Attach(GameObject go, Component c)
        {
            c.owner = go;
            go.components.Add(c);
            if (c is MonoBehaviour)
            {
                behaviours.Add((MonoBehaviour)c);
            }
        }

        /// <summary>Awake then OnEnable for a component just added to an active object.</summary>
        internal static void ComponentAdded(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && c.gameObject.activeInHierarchy)
            {
                AwakeAndEnable(mb);
            }
        }

        static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Messages.Send(mb, "Awake");
            }
            if (mb.enabledFlag && !mb.onEnableSent && !mb.isDestroyed && mb.gameObject.activeInHierarchy)
            {
                mb.onEnableSent = true;
                Messages.Send(mb, "OnEnable");
            }
        }

        static void Disable(MonoBehaviour mb)
        {
            if (mb.onEnableSent)
            {
                mb.onEnableSent = false;
                Messages.Send(mb, "OnDisable");
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || mb.isDestroyed || !mb.awoken || !mb.gameObject.activeInHierarchy)
            {
                return;
            }
            if (mb.enabledFlag)
            {
                AwakeAndEnable(mb);
            }
            else
            {
                Disable(mb);
            }
        }

        /// <summary>After SetActive or a parent change: Awake/OnEnable on what became active, OnDisable
        /// (and stopped coroutines) on what became inactive.</summary>
        internal static void ActiveMaybeChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive)
            {
                return;
            }
            if (now)
            {
                Activate(go);
            }
            else
            {
                Deactivate(go);
            }
        }

        static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.isDestroyed && go.activeInHierarchy)
                {
                    AwakeAndEnable(mb);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                Activate(child.gameObject);
            }
        }

        static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null)
                {
                    Disable(mb);
                    Coroutines.StopAll(mb);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelfFlag)
                {
                    Deactivate(child.gameObject);
                }
            }
        }

        internal static void Destroy(Object obj, float t)
        {
            if ((object)obj == null || obj.isDestroyed)
            {
                return;
            }
            PendingDestroy p = new PendingDestroy();
            p.target = obj;
            p.due = Time.time + t;
            pendingDestroys.Add(p);
        }

        internal static void RunDueDestroys()
        {
            foreach (PendingDestroy p in pendingDestroys.ToArray())
            {
                if (Time.time >= p.due)
                {
                    pendingDestroys.Remove(p);
                    DestroyNow(p.target);
                }
            }
        }

        /// <summary>Destroys now: OnDisable, then OnDestroy (for what was awoken), children too.
        /// Prefab assets are refused, as in Unity.</summary>
        internal static void DestroyNow(Object obj)
        {
            DestroyNow(obj, false);
        }

        static void DestroyNow(Object obj, bool allowAssets)
        {
            if ((object)obj == null || obj.isDestroyed)
            {
                return;
            }
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            GameObject owner = go ?? (comp == null ? null : comp.gameObject);
            if (!allowAssets && owner != null && owner.transform.root.gameObject.isPrefabAsset)
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            if (go != null)
            {
                List<GameObject> tree = new List<GameObject>();
                CollectTree(go, tree);
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        if (c is MonoBehaviour)
                        {
                            Disable((MonoBehaviour)c);
                        }
                    }
                }
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        DestroyComponent(c, false);
                    }
                    g.isDestroyed = true;
                    objects.Remove(g);
                    dontDestroyOnLoad.Remove(g);
                }
                go.transform.DetachFromParent();
            }
            else if (comp != null)
            {
                if (comp is Transform)
                {
                    Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
                    return;
                }
                if (comp is MonoBehaviour)
                {
                    Disable((MonoBehaviour)comp);
                }
                DestroyComponent(comp, true);
            }
            else
            {
                obj.isDestroyed = true;
            }
        }

        static void DestroyComponent(Component c, bool remove)
        {
            if (c.isDestroyed)
            {
                return;
            }
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                Coroutines.StopAll(mb);
                Invokes.Cancel(mb, null);
                if (mb.awoken)
                {
                    Messages.Send(mb, "OnDestroy");
                }
                behaviours.Remove(mb);
            }
            c.isDestroyed = true;
            if (remove)
            {
                c.gameObject.components.Remove(c);
            }
        }

        static void CollectTree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.transform.children)
            {
                CollectTree(child.gameObject, list);
            }
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component)
            {
                go = ((Component)target).gameObject;
            }
            if (go != null && !go.isDestroyed)
            {
                go = go.transform.root.gameObject;
                if (!dontDestroyOnLoad.Contains(go))
                {
                    dontDestroyOnLoad.Add(go);
                }
            }
        }

        internal static void DestroyAll()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.transform.parent == null)
                {
                    DestroyNow(go, true);
                }
            }
            objects.Clear();
            behaviours.Clear();
            dontDestroyOnLoad.Clear();
            pendingDestroys.Clear();
            Coroutines.running.Clear();
            Invokes.Clear();
        }

        static bool Runs(MonoBehaviour mb)
        {
            return !mb.isDestroyed && mb.started && mb.onEnableSent && mb.enabledFlag && mb.gameObject.activeInHierarchy;
        }

        /// <summary>One frame: Start for new behaviours, Update, invokes and coroutines, LateUpdate,
        /// end-of-frame coroutines, then the destroys that are due.</summary>
        internal static void Step()
        {
            Time.Advance();
            WWW.WaitForRequestsInFlight();
            inStep = true;
            pastEndOfFrame = false;
            try
            {
                bool any = true;
                while (any)
                {
                    any = false;
                    foreach (MonoBehaviour mb in behaviours.ToArray())
                    {
                        if (!mb.started && !mb.isDestroyed && mb.onEnableSent && mb.gameObject.activeInHierarchy)
                        {
                            mb.started = true;
                            any = true;
                            Messages.Send(mb, "Start");
                        }
                    }
                }
                // FixedUpdate and OnGUI are never sent in this loop, unlike Unity, which calls
                // FixedUpdate on its fixed timestep and OnGUI for GUI events.
                foreach (MonoBehaviour mb in behaviours.ToArray())
                {
                    if (Runs(mb))
                    {
                        Messages.Send(mb, "Update");
                    }
                }
                Invokes.RunDue();
                Coroutines.RunDue(false);
                foreach (MonoBehaviour mb in behaviours.ToArray())
                {
                    if (Runs(mb))
                    {
                        Messages.Send(mb, "LateUpdate");
                    }
                }
                pastEndOfFrame = true;
                Coroutines.RunDue(true);
                RunDueDestroys();
            }
            finally
            {
                inStep = false;
                Input.EndFrame();
            }
        }

        internal static void SendApplicationPause(bool paused)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.isDestroyed || !mb.gameObject.activeInHierarchy)
                {
                    continue;
                }
                MethodInfo m = Messages.Find(mb.GetType(), "OnApplicationPause", 1);
                if (m != null && m.GetParameters()[0].ParameterType == typeof(bool))
                {
                    Messages.Call(mb, m, new object[] { paused });
                }
                else
                {
                    Messages.Send(mb, "OnApplicationPause");
                }
            }
        }
    }
}
