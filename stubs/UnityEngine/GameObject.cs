// Stand-in for Unity's UnityEngine.GameObject (plain stand-in): components, tag, layer, activation and
// the Find helpers over the stand-in scene. A GameObject made with the constructor is in the scene;
// one made by EngineHost.NewPrefab is an asset (never active in the hierarchy, no messages).
using System;
using System.Reflection;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool isPrefabAsset;
        readonly Transform ownTransform;
        string tagName = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            ownTransform = new Transform();
            ownTransform.owner = this;
            components.Add(ownTransform);
            Engine.Register(this);
        }

        public Transform transform
        {
            get { return ownTransform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public int layer { get; set; }

        public string tag
        {
            get { return tagName; }
            set { tagName = value ?? "Untagged"; }
        }

        public bool activeSelf
        {
            get { return activeSelfFlag; }
        }

        /// <summary>Active itself and all its parents, and in the scene (prefab assets never are).</summary>
        public bool activeInHierarchy
        {
            get
            {
                if (!activeSelfFlag || isDestroyed)
                {
                    return false;
                }
                Transform parent = ownTransform.parent;
                return parent == null ? !isPrefabAsset : parent.gameObject.activeInHierarchy;
            }
        }

        /// <summary>Active itself and all its parents, whether in the scene or in a prefab asset.</summary>
        internal bool ActiveChain
        {
            get
            {
                Transform parent = ownTransform.parent;
                return activeSelfFlag && (parent == null || parent.gameObject.ActiveChain);
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            activeSelfFlag = value;
            Engine.ActiveMaybeChanged(this, was);
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.isDestroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            Collect(typeof(T), false, true, list);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return (T)(object)GetComponentInChildren(typeof(T));
        }

        public Component GetComponentInChildren(Type type)
        {
            List<Component> list = new List<Component>();
            Collect(type, true, false, list);
            return list.Count > 0 ? list[0] : null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            Collect(typeof(T), true, includeInactive, list);
            return list.ToArray();
        }

        /// <summary>Components of the type here and (when deep) in the children, depth first, in order.
        /// Inactive children are skipped unless includeInactive; the object itself always counts when not deep.</summary>
        void Collect<T>(Type type, bool deep, bool includeInactive, List<T> list)
        {
            if (deep && !includeInactive && !ActiveChain)
            {
                return;
            }
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.isDestroyed)
                {
                    list.Add((T)(object)c);
                }
            }
            if (deep)
            {
                foreach (Transform child in ownTransform.children)
                {
                    child.gameObject.Collect(type, true, includeInactive, list);
                }
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>Adds the component (and first whatever its [RequireComponent] names), then runs Awake and OnEnable when active.</summary>
        public Component AddComponent(Type componentType)
        {
            return AddComponent(componentType, null);
        }

        /// <summary>Two components that require each other are both added once.</summary>
        Component AddComponent(Type componentType, Type requiredBy)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (req.m_Type0 != null && req.m_Type0 != componentType && req.m_Type0 != requiredBy && GetComponent(req.m_Type0) == null)
                {
                    AddComponent(req.m_Type0, componentType);
                }
            }
            if (componentType == typeof(Transform))
            {
                return ownTransform;
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            Engine.Attach(this, c);
            Engine.ComponentAdded(c);
            return c;
        }

        /// <summary>Calls the named method (with no argument, or with the value when it takes one) on every
        /// MonoBehaviour of this object, as NGUI's UICamera does to deliver OnClick and OnPress.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
            {
                MethodInfo one = Messages.Find(mb.GetType(), methodName, 1);
                MethodInfo none = Messages.Find(mb.GetType(), methodName, 0);
                if (value != null && one != null)
                {
                    Messages.Call(mb, one, new object[] { value });
                }
                else if (none != null)
                {
                    Messages.Call(mb, none, null);
                }
            }
        }

        public AudioSource audio
        {
            get { return GetComponent<AudioSource>(); }
        }

        public Camera camera
        {
            get { return GetComponent<Camera>(); }
        }

        public Renderer renderer
        {
            get { return GetComponent<Renderer>(); }
        }

        public ParticleSystem particleSystem
        {
            get { return GetComponent<ParticleSystem>(); }
        }

        /// <summary>The first active scene object with that name; "a/b" finds child b of an active a, "/a" a root only.</summary>
        public static GameObject Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            bool rootOnly = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy || go.name != parts[0] || (rootOnly && go.transform.parent != null))
                {
                    continue;
                }
                if (parts.Length == 1)
                {
                    return go;
                }
                Transform found = go.transform.Find(string.Join("/", parts, 1, parts.Length - 1));
                if (found != null && found.gameObject.activeInHierarchy)
                {
                    return found.gameObject;
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        /// <summary>The first active scene object with the tag.</summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (go.activeInHierarchy && go.tagName == tag)
                {
                    return go;
                }
            }
            return null;
        }
    }
}
