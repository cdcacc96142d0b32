// Stand-in for NGUI's UIScrollView, UIGrid, UITable, UIDragScrollView and UIDragObject (plain stand-in,
// nothing is drawn): grids and tables lay out their active children; scroll views keep their values.
using System.Collections.Generic;
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public delegate void OnDragNotification();

    public UIScrollBar verticalScrollBar;
    public float momentumAmount = 35f;
    public OnDragNotification onDragFinished;

    protected Vector3 mMomentum = Vector3.zero;
    protected bool mDragging;

    public UIPanel panel { get { return GetComponent<UIPanel>(); } }

    public Vector3 currentMomentum { get { return mMomentum; } set { mMomentum = value; } }

    public bool isDragging { get { return mDragging; } }

    public void UpdateScrollbars()
    {
        UpdateScrollbars(true);
    }

    /// <summary>
    /// Does nothing here, while NGUI's sets the scroll bars from the content's bounds.
    /// </summary>
    public virtual void UpdateScrollbars(bool recalculateBounds)
    {
    }

    /// <summary>
    /// Only clears momentum here, while NGUI's also moves the content back to its start position.
    /// </summary>
    public void ResetPosition()
    {
        mMomentum = Vector3.zero;
    }
}

public class UIGrid : MonoBehaviour
{
    public enum Arrangement { Horizontal, Vertical }

    public Arrangement arrangement = Arrangement.Horizontal;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool hideInactive = true;
    public bool repositionNow;

    private void Start()
    {
        Reposition();
    }

    private void Update()
    {
        if (repositionNow)
        {
            repositionNow = false;
            Reposition();
        }
    }

    /// <summary>
    /// Places the children on cells of cellWidth by cellHeight, starting a new line after maxPerLine (0: never).
    /// </summary>
    public void Reposition()
    {
        int x = 0;
        int y = 0;
        foreach (Transform t in UITable.ChildList(transform, hideInactive))
        {
            float z = t.localPosition.z;
            t.localPosition = arrangement == Arrangement.Horizontal
                ? new Vector3(cellWidth * x, -cellHeight * y, z)
                : new Vector3(cellWidth * y, -cellHeight * x, z);
            if (++x >= maxPerLine && maxPerLine > 0)
            {
                x = 0;
                ++y;
            }
        }
    }
}

public class UITable : MonoBehaviour
{
    public delegate void OnReposition();

    public int columns;
    public Vector2 padding = Vector2.zero;
    public bool hideInactive = true;
    public bool repositionNow;
    public OnReposition onReposition;

    private void Start()
    {
        Reposition();
    }

    private void Update()
    {
        if (repositionNow)
        {
            repositionNow = false;
            Reposition();
        }
    }

    /// <summary>
    /// Lays the children out top-down in rows of `columns` cells (0: one row), each cell as large as the
    /// widgets in its column and row, then calls onReposition.
    /// </summary>
    public void Reposition()
    {
        List<Transform> children = ChildList(transform, hideInactive);
        int cols = columns > 0 ? columns : Mathf.Max(children.Count, 1);
        Bounds[] bounds = new Bounds[children.Count];
        float[] colWidth = new float[cols];
        float[] rowHeight = new float[(children.Count + cols - 1) / cols];
        for (int i = 0; i < children.Count; ++i)
        {
            bounds[i] = WidgetBounds(children[i]);
            colWidth[i % cols] = Mathf.Max(colWidth[i % cols], bounds[i].size.x);
            rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], bounds[i].size.y);
        }
        float y = 0f;
        for (int r = 0; r < rowHeight.Length; ++r)
        {
            float x = 0f;
            for (int c = 0; c < cols && r * cols + c < children.Count; ++c)
            {
                int i = r * cols + c;
                Transform t = children[i];
                t.localPosition = new Vector3(x + padding.x - bounds[i].min.x, y - padding.y - bounds[i].max.y, t.localPosition.z);
                x += colWidth[c] + padding.x * 2f;
            }
            y -= rowHeight[r] + padding.y * 2f;
        }
        if (onReposition != null) onReposition();
    }

    internal static List<Transform> ChildList(Transform parent, bool hideInactive)
    {
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < parent.childCount; ++i)
        {
            Transform t = parent.GetChild(i);
            if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
        }
        return list;
    }

    private static Bounds WidgetBounds(Transform child)
    {
        UIWidget[] widgets = child.GetComponentsInChildren<UIWidget>();
        if (widgets.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
        Bounds b = widgets[0].CalculateBounds(child);
        Vector3 min = b.min;
        Vector3 max = b.max;
        for (int i = 1; i < widgets.Length; ++i)
        {
            b = widgets[i].CalculateBounds(child);
            min = Vector3.Min(min, b.min);
            max = Vector3.Max(max, b.max);
        }
        return new Bounds((min + max) * 0.5f, max - min);
    }
}

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;
}

public class UIDragObject : MonoBehaviour
{
}
