using UnityEngine;

/// <summary>
/// Base of the project's components.
/// </summary>
public class BaseMonoBehaviour : MonoBehaviour
{
    /// <summary>
    /// Returns the first live component that implements the interface T, or null when there is none.
    /// </summary>
    public static T FindObjectOfInterface<T>() where T : class
    {
        foreach (GameObject go in FindObjectsOfType(typeof(GameObject)))
        {
            T found = go.GetInterfaceComponent<T>();
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }
}
