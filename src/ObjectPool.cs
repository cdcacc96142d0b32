using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pool of scene objects keyed by prefab name. Objects handed back with PoolObject are kept inactive
/// under the pool and handed out again, active, by GetObjectForType; new ones are instantiated from
/// objectPrefabs, and Start stocks defaultBufferAmount of each.
/// </summary>
public class ObjectPool : BaseMonoBehaviour
{
    private static ObjectPool current;

    public GameObject[] objectPrefabs = new GameObject[0];
    public int defaultBufferAmount = 3;

    private readonly Dictionary<string, List<GameObject>> pooled = new Dictionary<string, List<GameObject>>();

    /// <summary>
    /// The live pool; an empty one is created when there is none.
    /// </summary>
    public static ObjectPool instance
    {
        get
        {
            if (current == null)
            {
                current = FindObjectOfType<ObjectPool>();
                if (current == null)
                {
                    current = new GameObject("ObjectPool").AddComponent<ObjectPool>();
                }
            }
            return current;
        }
    }

    private void Start()
    {
        foreach (GameObject prefab in objectPrefabs)
        {
            for (int i = 0; i < defaultBufferAmount; i++)
            {
                PoolObject(Create(prefab));
            }
        }
    }

    /// <summary>
    /// A pooled object of that name, or with onlyPooled false a new one; null when there is neither.
    /// </summary>
    public GameObject GetObjectForType(string objectType, bool onlyPooled)
    {
        List<GameObject> list;
        if (pooled.TryGetValue(objectType, out list))
        {
            if (list.Count > 0)
            {
                GameObject obj = list[list.Count - 1];
                list.RemoveAt(list.Count - 1);
                obj.transform.parent = null;
                obj.SetActive(true);
                return obj;
            }
        }
        if (onlyPooled)
        {
            return null;
        }
        foreach (GameObject prefab in objectPrefabs)
        {
            if (prefab != null && prefab.name == objectType)
            {
                return Create(prefab);
            }
        }
        Debug.LogWarning("ObjectPool has no prefab named " + objectType);
        return null;
    }

    public GameObject GetObjectForType(string objectType, bool onlyPooled, Vector3 position)
    {
        GameObject obj = GetObjectForType(objectType, onlyPooled);
        if (obj != null)
        {
            obj.transform.position = position;
        }
        return obj;
    }

    /// <summary>
    /// Deactivates the object and keeps it for the next GetObjectForType of its name.
    /// </summary>
    public void PoolObject(GameObject obj)
    {
        List<GameObject> list;
        if (!pooled.TryGetValue(obj.name, out list))
        {
            list = new List<GameObject>();
            pooled.Add(obj.name, list);
        }
        obj.SetActive(false);
        obj.transform.parent = transform;
        list.Add(obj);
    }

    private static GameObject Create(GameObject prefab)
    {
        GameObject obj = (GameObject)Instantiate(prefab);
        // Pooled under the prefab's name, without Unity's "(Clone)".
        obj.name = prefab.name;
        return obj;
    }
}
