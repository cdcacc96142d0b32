using System;
using UnityEngine;

/// <summary>
/// The Facebook connect popup. Facebook sign-in is an outside service that is not part of this
/// client's build, so this plain stand-in opens, makes no connection and closes: OnConnectedFB and
/// OnBindNewUser never fire, and OnCloseFinished reports the popup closed as "not connected".
/// </summary>
public class ConnectFBManager : MonoBehaviour
{
    public Action OnConnectedFB;
    public Action OnBindNewUser;
    public Action OnCloseFinished;

    /// <summary>
    /// Opens the popup under root. Callers set the callbacks right after this returns; the popup
    /// closes on its first frame, after they are in place.
    /// </summary>
    public static ConnectFBManager ShowConnectFacebook(GameObject root, bool useBackdrop, bool scaleTransform)
    {
        GameObject go = new GameObject("ConnectFBManager");
        go.transform.parent = root.transform;
        go.layer = root.layer;
        return go.AddComponent<ConnectFBManager>();
    }

    private void Start()
    {
        Close();
    }

    private void Close()
    {
        if (OnCloseFinished != null)
            OnCloseFinished();

        Destroy(gameObject);
    }
}
