/*
 * On the first request, creates the holder component on a new game object, and returns the
 * existing singleton afterwards. CleanUp closes the holder, which also destroys that object.
 */
using UnityEngine;

public static class InAppProductAdditionalRepositoryFactory
{

    public static InAppProductAdditionalRepository Get()
    {
        if (!Singleton<InAppProductAdditionalRepositoryHolder>.InstanceExists)
        {
            // The holder's Awake runs during AddComponent, so its repository is ready before
            // Instance is returned.
            GameObject singleton = new GameObject("InAppProductAdditionalRepositoryHolder");
            singleton.AddComponent<InAppProductAdditionalRepositoryHolder>();
        }
        return InAppProductAdditionalRepositoryHolder.Instance;
    }

    public static void CleanUp()
    {
        if (Singleton<InAppProductAdditionalRepositoryHolder>.InstanceExists)
        {
            Singleton<InAppProductAdditionalRepositoryHolder>.Instance.Close();
        }
    }

}
