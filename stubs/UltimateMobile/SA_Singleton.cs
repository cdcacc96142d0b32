// Stand-in for Stan's Assets' SA_Singleton<T> and ISN_Singleton<T> (Ultimate Mobile; plain stand-in) and the
// platform managers that src names only as their type arguments.
using UnityEngine;

/// <summary>
/// The first read of instance creates a GameObject named after T with the T component on it.
/// </summary>
public abstract class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    public static T instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameObject(typeof(T).Name).AddComponent<T>();
            }
            return _instance;
        }
    }

    public static T Instance
    {
        get { return instance; }
    }

    /// <summary>False until instance is first read, and again once its object is destroyed.</summary>
    public static bool HasInstance
    {
        get { return _instance != null; }
    }
}

public abstract class ISN_Singleton<T> : SA_Singleton<T> where T : MonoBehaviour
{
}

public class AndroidInAppPurchaseManager : SA_Singleton<AndroidInAppPurchaseManager>
{
}

public class AndroidNotificationManager : SA_Singleton<AndroidNotificationManager>
{
}

public class IOSInAppPurchaseManager : ISN_Singleton<IOSInAppPurchaseManager>
{
}

public class IOSNotificationController : ISN_Singleton<IOSNotificationController>
{
}
