using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Remembers the component of each type found on a GameObject, so objects taken from the pool again
/// are not searched again.
/// </summary>
public class ComponentCache : BaseMonoBehaviour
{
    private readonly Dictionary<KeyValuePair<GameObject, Type>, Component> components = new Dictionary<KeyValuePair<GameObject, Type>, Component>();

    public T GetComponentAndCache<T>(GameObject go) where T : Component
    {
        KeyValuePair<GameObject, Type> key = new KeyValuePair<GameObject, Type>(go, typeof(T));
        Component component;
        if (!components.TryGetValue(key, out component) || component == null)
        {
            component = go.GetComponent<T>();
            components[key] = component;
        }
        return (T)component;
    }
}
