using UnityEngine;

/// <summary>
/// Singleton that creates itself: Instance returns the live component of type T, or else
/// instantiates the Resources prefab named after T (which carries the inspector values), or makes a
/// GameObject named after T and adds one. Only the first instance stays; a later one destroys its
/// own GameObject when it wakes.
/// </summary>
public class DynamicSingleton<T> : BaseMonoBehaviour where T : BaseMonoBehaviour
{
    protected static T instance;

    public static T Instance
    {
        get
        {
            if (!InstanceExists)
            {
                GameObject prefab = Resources.Load<GameObject>(typeof(T).Name);
                T created = prefab != null
                    ? (Instantiate(prefab) as GameObject).GetComponent<T>()
                    : new GameObject(typeof(T).Name).AddComponent<T>();
                // Awake normally sets it already.
                if (instance == null)
                {
                    instance = created;
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// Looks for a live instance without creating one.
    /// </summary>
    public static bool InstanceExists
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(T)) as T;
            }
            return instance != null;
        }
    }

    public static void DestroyInstance()
    {
        if (InstanceExists)
        {
            Destroy(instance.gameObject);
            instance = null;
        }
    }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this as T;
        }
        if (instance == this)
        {
            OnAwake();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Called once, from the Awake of the instance that is kept.
    /// </summary>
    protected virtual void OnAwake()
    {
    }

    /// <summary>
    /// Subclasses overriding this must call base so the stale reference is cleared.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
