// Stand-in for NGUI's SpringPanel and SpringPosition (plain stand-in, nothing is drawn): on the update after
// Begin the object jumps to the target and onFinished runs.
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
    public delegate void OnFinished();

    public Vector3 target = Vector3.zero;
    public float strength = 10f;
    public OnFinished onFinished;

    /// <summary>
    /// Moves the panel to the target; the clip offset moves the other way so the content's view follows.
    /// </summary>
    private void Update()
    {
        Vector3 offset = target - transform.localPosition;
        transform.localPosition = target;
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null) panel.clipOffset = new Vector2(panel.clipOffset.x - offset.x, panel.clipOffset.y - offset.y);
        UIScrollView scrollView = GetComponent<UIScrollView>();
        if (scrollView != null) scrollView.UpdateScrollbars(false);
        enabled = false;
        if (onFinished != null) onFinished();
    }

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        if (sp == null) sp = go.AddComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        sp.onFinished = null;
        sp.enabled = true;
        return sp;
    }
}

public class SpringPosition : MonoBehaviour
{
    public delegate void OnFinished();

    public Vector3 target = Vector3.zero;
    public float strength = 10f;
    public bool worldSpace;
    public OnFinished onFinished;

    private void Update()
    {
        if (worldSpace) transform.position = target;
        else transform.localPosition = target;
        enabled = false;
        if (onFinished != null) onFinished();
    }

    public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPosition sp = go.GetComponent<SpringPosition>();
        if (sp == null) sp = go.AddComponent<SpringPosition>();
        sp.target = pos;
        sp.strength = strength;
        sp.onFinished = null;
        sp.enabled = true;
        return sp;
    }
}
