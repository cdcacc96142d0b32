// Stand-in for iTween's iTweenPath component (global): a named list of nodes that iTween.GetPath finds
// among the enabled paths by their current pathName.
using System;
using System.Collections.Generic;
using UnityEngine;

public class iTweenPath : MonoBehaviour
{
    private static readonly List<iTweenPath> paths = new List<iTweenPath>();

    public string pathName = "";
    public List<Vector3> nodes = new List<Vector3>() { Vector3.zero, Vector3.zero };

    public int nodeCount
    {
        get { return nodes.Count; }
    }

    private void OnEnable()
    {
        if (!paths.Contains(this))
        {
            paths.Add(this);
        }
    }

    private void OnDisable()
    {
        paths.Remove(this);
    }

    /// <summary>The nodes of the enabled path named requestedName, or null when there is none.</summary>
    public static Vector3[] GetPath(string requestedName)
    {
        foreach (iTweenPath path in paths)
        {
            if (path != null && string.Equals(path.pathName, requestedName, StringComparison.OrdinalIgnoreCase))
            {
                return path.nodes.ToArray();
            }
        }
        Debug.LogWarning("iTweenPath: no enabled path is named " + requestedName);
        return null;
    }
}
