/*
 * Gives each subclass type T a lazily resolved static reference to the T in the scene. Instance
 * and InstanceExists search with FindObjectOfType while the cache is empty, and OnDestroy clears
 * it.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class Singleton<T> : BaseMonoBehaviour where T : BaseMonoBehaviour
{
    protected static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                FindInstance();
                if (instance == null)
                {
                    // No object is created here, so callers get null after this warning.
                    // InstanceExists makes the same check without logging.
                    Debug.LogWarning("An instance of " + typeof(T) +
                       " is needed in the scene, but there is none.");
                }
            }
            return instance;
        }
    }
    static void FindInstance()
    {
        instance = FindObjectOfType(typeof(T)) as T;
    }
    public static bool InstanceExists
    {
        get
        {
            if (instance == null)
            {
                FindInstance();
            }
            return (instance != null);
        }
    }

    protected virtual void OnDestroy()
    {
        instance = null;
    }
}
