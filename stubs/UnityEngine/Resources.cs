// Stand-in for Unity's UnityEngine.Resources and TextAsset: a path (no extension) loads, in this order,
// an asset the host registered (EngineHost.NewPrefab / RegisterResource), or a TextAsset from a file
// under the resources folder (any text-like extension; case-insensitive match). Anything else is null,
// as a missing asset is in Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;

        internal TextAsset(byte[] data)
        {
            this.data = data;
        }

        /// <summary>A text asset made at run time (Unity 2017's constructor); a host registers it with RegisterResource.</summary>
        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text))
        {
        }

        public string text
        {
            get
            {
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }

        public byte[] bytes
        {
            get { return data; }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, List<Object>> registered = new Dictionary<string, List<Object>>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, TextAsset> textCache = new Dictionary<string, TextAsset>(StringComparer.OrdinalIgnoreCase);
        static readonly HashSet<string> notText = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".meta", ".png", ".jpg", ".jpeg", ".psd", ".tga", ".gif", ".bmp", ".tif", ".tiff", ".exr", ".wav", ".mp3",
            ".ogg", ".aif", ".aiff", ".prefab", ".mat", ".anim", ".controller", ".unity", ".asset", ".shader", ".fbx", ".ttf", ".otf"
        };

        internal static void Reset()
        {
            registered.Clear();
            textCache.Clear();
        }

        internal static void Register(string path, Object asset)
        {
            List<Object> list;
            if (!registered.TryGetValue(path, out list))
            {
                list = new List<Object>();
                registered[path] = list;
            }
            list.Add(asset);
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null)
            {
                return null;
            }
            List<Object> list;
            if (registered.TryGetValue(path, out list))
            {
                foreach (Object o in list)
                {
                    Object match = Match(o, systemTypeInstance);
                    if (match != null)
                    {
                        return match;
                    }
                }
            }
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                return LoadText(path);
            }
            return null;
        }

        /// <summary>The asset itself when it has the type, or a component of that type on a prefab.</summary>
        static Object Match(Object asset, Type type)
        {
            if (asset.isDestroyed)
            {
                return null;
            }
            if (type.IsInstanceOfType(asset))
            {
                return asset;
            }
            GameObject go = asset as GameObject;
            if (go != null && typeof(Component).IsAssignableFrom(type))
            {
                return go.GetComponent(type);
            }
            return null;
        }

        static TextAsset LoadText(string path)
        {
            TextAsset cached;
            if (textCache.TryGetValue(path, out cached))
            {
                return cached;
            }
            string file = FindFile(path);
            if (file == null)
            {
                return null;
            }
            TextAsset asset = new TextAsset(File.ReadAllBytes(file));
            asset.name = Path.GetFileNameWithoutExtension(file);
            textCache[path] = asset;
            return asset;
        }

        /// <summary>The file under the resources folder for "dir/name" (any text extension), matched case-insensitively.</summary>
        static string FindFile(string path)
        {
            string dir = Application.ResourcesFolder;
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
            {
                return null;
            }
            string[] parts = path.Replace('\\', '/').Trim('/').Split('/');
            for (int i = 0; i < parts.Length - 1; i++)
            {
                dir = FindEntry(Directory.GetDirectories(dir), parts[i], false);
                if (dir == null)
                {
                    return null;
                }
            }
            return FindEntry(Directory.GetFiles(dir), parts[parts.Length - 1], true);
        }

        static string FindEntry(string[] entries, string name, bool file)
        {
            Array.Sort(entries, StringComparer.Ordinal);
            string loose = null;
            foreach (string e in entries)
            {
                string entryName = file ? Path.GetFileNameWithoutExtension(e) : Path.GetFileName(e);
                if (file && notText.Contains(Path.GetExtension(e)))
                {
                    continue;
                }
                if (entryName == name)
                {
                    return e;
                }
                if (loose == null && string.Equals(entryName, name, StringComparison.OrdinalIgnoreCase))
                {
                    loose = e;
                }
            }
            return loose;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            Object[] all = LoadAll(path, typeof(T));
            T[] result = new T[all.Length];
            for (int i = 0; i < all.Length; i++)
            {
                result[i] = (T)all[i];
            }
            return result;
        }

        /// <summary>Registered assets at or under the path, then the text files in that folder.</summary>
        static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            List<Object> result = new List<Object>();
            string prefix = path.Trim('/');
            foreach (KeyValuePair<string, List<Object>> kv in registered)
            {
                string key = kv.Key.Trim('/');
                if (prefix.Length == 0 || string.Equals(key, prefix, StringComparison.OrdinalIgnoreCase)
                    || key.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (Object o in kv.Value)
                    {
                        Object match = Match(o, systemTypeInstance);
                        if (match != null)
                        {
                            result.Add(match);
                        }
                    }
                }
            }
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                string dir = Application.ResourcesFolder;
                foreach (string part in prefix.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    dir = dir == null || !Directory.Exists(dir) ? null : FindEntry(Directory.GetDirectories(dir), part, false);
                }
                if (dir != null && Directory.Exists(dir))
                {
                    string[] files = Directory.GetFiles(dir);
                    Array.Sort(files, StringComparer.Ordinal);
                    foreach (string f in files)
                    {
                        if (!notText.Contains(Path.GetExtension(f)))
                        {
                            string name = Path.GetFileNameWithoutExtension(f);
                            result.Add(LoadText(prefix.Length == 0 ? name : prefix + "/" + name));
                        }
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Unlike Unity, nothing is unloaded; the operation returned stands for work that never
        /// happens.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation();
        }
    }
}
