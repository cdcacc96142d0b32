/*
 * Serializable buff setup: an id, a template and one parameter list per phantom key level, with
 * parameters picking the list that matches phantomKeyLevel.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BuffConfig
{
    public int id;
    public BuffTemplate template;
    public List<List<ConfigParameter>> parameterSets;
    public List<ConfigParameter> parameters
    {
        get
        {
            if (parameterSets != null && parameterSets.Count > 0)
            {
                // Level is 1-based. With 3 sets, level 2 returns index 1, and level 5 logs an
                // error and falls back to the last set. A null or empty parameterSets yields a new
                // empty list.
                if (parameterSets.Count >= phantomKeyLevel)
                {
                    return parameterSets[phantomKeyLevel - 1];
                }

                Debug.LogError("phantom key level exceed limit");
                return parameterSets[parameterSets.Count - 1];
            }

            return new List<ConfigParameter>(0);
        }
    }
    public int phantomKeyLevel = 1;
}
