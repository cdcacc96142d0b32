/*
 * Keeps a scene-wide pool of GameObjects instantiated from Resources paths, keyed by path. The
 * static GetObjectOnPath overloads go through a lazily found or created instance. Each first tries
 * to reactivate an inactive pooled object, and only on a miss loads the prefab, instantiates it
 * and records it under its path. Objects return to the pool only by being deactivated, and
 * destroying the pool destroys everything it created.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

// 功能描述：资源
public class ResourcesObjectPool : BaseMonoBehaviour
{
    static ResourcesObjectPool instance;
    public static ResourcesObjectPool Instance
    {
        get
        {
            // The scene is searched first, and a new GameObject holding the pool is built only
            // when none exists. OnDestroy clears the field, so the next call repeats this.
            if (instance == null)
            {
                instance = UnityEngine.Object.FindObjectOfType<ResourcesObjectPool>();
                if (instance == null)
                {
                    GameObject obj = new GameObject("ResourcesObjectPool");
                    instance = obj.AddComponent<ResourcesObjectPool>();
                }
            }
            return instance;
        }
    }
    Dictionary<string, List<GameObject>> pool = new Dictionary<string, List<GameObject>>();
    GameObject _GetObjectOnPath(string path)
    {
        GameObject obj = GetFromPool(path);
        if (obj == null)
        {
            // The prefab is loaded again on every pool miss. A missing path logs a warning, and
            // the method returns null.
            GameObject prefab = Resources.Load<GameObject>(path);
            if (prefab != null)
                return InstantiatePrefabAndPooled(path, prefab);
            else
                UnityEngine.Debug.LogWarning("resource not found, path:" + path);
        }
        return obj;
    }
    GameObject _GetObjectOnPath(string path, Vector3 position)
    {
        GameObject obj = GetFromPool(path, position);
        if (obj == null)
        {
            GameObject prefab = Resources.Load<GameObject>(path);
            if (prefab != null)
                return InstantiatePrefabAndPooled(path, prefab, position);
            else
                UnityEngine.Debug.LogWarning("resource not found, path:" + path);
        }
        return obj;
    }
    GameObject _GetObjectOnPath(string path, Vector3 position, Quaternion rotation)
    {
        GameObject obj = GetFromPool(path, position, rotation);

        if (obj == null)
        {
            GameObject prefab = Resources.Load<GameObject>(path);
            if (prefab != null)
                return InstantiatePrefabAndPooled(path, prefab, position, rotation);
            else
                UnityEngine.Debug.LogWarning("resource not found, path:" + path);
        }
        return obj;
    }

    GameObject GetFromPool(string path)
    {
        if (pool.ContainsKey(path))
        {
            // Returns the first entry that is still alive and inactive, activating it. Destroyed
            // entries fail the truth test and are skipped but stay in the list. Active entries
            // count as in use.
            for (int i = 0; i < pool[path].Count; i++)
            {
                if (pool[path][i] && !pool[path][i].activeSelf)
                {
                    GameObject obj = pool[path][i];
                    obj.SetActive(true);
                    return obj;
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Only the position is set on reuse, so a reused object keeps the rotation from its last use,
    /// while a newly instantiated one gets the prefab's rotation.
    /// </summary>
    GameObject GetFromPool(string path, Vector3 position)
    {
        GameObject obj = GetFromPool(path);
        if (obj != null)
        {
            obj.transform.position = position;
        }
        return obj;
    }
    GameObject GetFromPool(string path, Vector3 position, Quaternion rotation)
    {
        GameObject obj = GetFromPool(path, position);
        if (obj != null)
        {
            obj.transform.rotation = rotation;
        }
        return obj;
    }

    GameObject InstantiatePrefabAndPooled(string path, GameObject prefab, Vector3 position, Quaternion rotation)
    {
        // New instances are returned active and added to the pool, so they are not handed out
        // again until the caller deactivates them.
        if (!pool.ContainsKey(path))
            pool[path] = new List<GameObject>();

        GameObject obj = Instantiate(prefab, position, rotation) as GameObject;
        pool[path].Add(obj);
        return obj;
    }
    GameObject InstantiatePrefabAndPooled(string path, GameObject prefab)
    {
        // With no position given, a new instance takes the prefab's own position and rotation,
        // whereas the path-only GetFromPool leaves a reused object where it was.
        return InstantiatePrefabAndPooled(path, prefab, prefab.transform.position, prefab.transform.rotation);
    }
    GameObject InstantiatePrefabAndPooled(string path, GameObject prefab, Vector3 position)
    {
        return InstantiatePrefabAndPooled(path, prefab, position, prefab.transform.rotation);
    }

    #region 静态方法 通过路径查找资源
    public static GameObject GetObjectOnPath(string path)
    {
        return Instance._GetObjectOnPath(path);
    }
    public static GameObject GetObjectOnPath(string path, Vector3 position)
    {
        return Instance._GetObjectOnPath(path, position);
    }
    public static GameObject GetObjectOnPath(string path, Vector3 position, Quaternion rotation)
    {
        return Instance._GetObjectOnPath(path, position, rotation);
    }
    #endregion

    void OnDestroy()
    {
        foreach (string path in pool.Keys)
        {
            for (int j = 0; j < pool[path].Count; j++)
            {
                if (pool[path][j])
                {
                    Destroy(pool[path][j]);
                }
            }
        }
        instance = null;
    }
}
