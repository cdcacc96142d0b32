// Stand-in for NGUI's UICamera, UIRoot, UIAnchor, UIEventListener and UIButton (plain stand-in, nothing is
// drawn and no touches are read; a host or test sends OnClick to a GameObject to press it).
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    private static readonly List<UICamera> list = new List<UICamera>();

    /// <summary>The Camera of the first enabled UICamera.</summary>
    public static Camera mainCamera
    {
        get { return list.Count > 0 ? list[0].GetComponent<Camera>() : null; }
    }

    private void OnEnable()
    {
        list.Add(this);
    }

    private void OnDisable()
    {
        list.Remove(this);
    }
}

public class UIRoot : MonoBehaviour
{
    /// <summary>Every enabled UIRoot.</summary>
    public static List<UIRoot> list = new List<UIRoot>();

    public int manualHeight = 720;

    private void OnEnable()
    {
        list.Add(this);
    }

    private void OnDisable()
    {
        list.Remove(this);
    }
}

public class UIAnchor : MonoBehaviour
{
    public enum Side { BottomLeft, BottomRight, Center }

    public Camera uiCamera;
    public Side side = Side.Center;
    public Vector2 relativeOffset = Vector2.zero;
}

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);

    public VoidDelegate onClick;

    private void OnClick()
    {
        if (onClick != null) onClick(gameObject);
    }

    /// <summary>The listener on the object, added when there is none.</summary>
    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null) listener = go.AddComponent<UIEventListener>();
        return listener;
    }
}

public class UIButton : MonoBehaviour
{
    public List<EventDelegate> onClick = new List<EventDelegate>();

    private void OnClick()
    {
        if (enabled) EventDelegate.Execute(onClick);
    }
}
