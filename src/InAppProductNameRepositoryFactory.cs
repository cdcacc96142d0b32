/*
 * On the first request, creates the name holder on a new game object and returns the same
 * singleton afterwards. CleanUp closes the holder and destroys that object.
 */
using UnityEngine;

public static class InAppProductNameRepositoryFactory
{

    public static InAppProductNameRepository Get()
    {
        if (!Singleton<InAppProductNameRepositoryHolder>.InstanceExists)
        {
            GameObject singleton = new GameObject("InAppProductNameRepositoryHolder");
            singleton.AddComponent<InAppProductNameRepositoryHolder>();
        }
        return InAppProductNameRepositoryHolder.Instance;
    }

    public static void CleanUp()
    {
        if (Singleton<InAppProductNameRepositoryHolder>.InstanceExists)
        {
            Singleton<InAppProductNameRepositoryHolder>.Instance.Close();
        }
    }

}
