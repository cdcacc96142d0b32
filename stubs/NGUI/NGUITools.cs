// Stand-in for NGUI's NGUITools (plain stand-in, nothing is drawn and no sound is played): the hierarchy
// helpers that src calls.
using UnityEngine;

public static class NGUITools
{
    /// <summary>Instantiates the prefab as a child of parent, reset to the parent's origin and given its layer.</summary>
    public static GameObject AddChild(this GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab) as GameObject;
        if (go != null && parent != null)
        {
            Transform t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

    /// <summary>Sets the layer of the object and of everything below it.</summary>
    public static void SetLayer(this GameObject go, int layer)
    {
        go.layer = layer;
        Transform t = go.transform;
        for (int i = 0; i < t.childCount; ++i) SetLayer(t.GetChild(i).gameObject, layer);
    }

    /// <summary>The topmost object of the hierarchy the object is in.</summary>
    public static GameObject GetRoot(GameObject go)
    {
        Transform t = go.transform;
        while (t.parent != null) t = t.parent;
        return t.gameObject;
    }

    /// <summary>The T on the object or on its nearest parent that has one.</summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        return go == null ? null : FindInParents<T>(go.transform);
    }

    public static T FindInParents<T>(Transform trans) where T : Component
    {
        for (Transform t = trans; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null) return comp;
        }
        return null;
    }

    /// <summary>Plays nothing: the stand-in has no audio output.</summary>
    public static AudioSource PlaySound(AudioClip clip, float volume)
    {
        return null;
    }

    /// <summary>A random int from min to max, both included.</summary>
    public static int RandomRange(int min, int max)
    {
        if (min == max) return min;
        return Random.Range(min, max + 1);
    }
}
