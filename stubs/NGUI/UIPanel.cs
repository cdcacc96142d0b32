// Stand-in for NGUI's UIPanel and UIDrawCall (plain stand-in, nothing is drawn): a panel keeps its values,
// lists its widgets and tells whether a widget lies inside its clip region.
using UnityEngine;

public class UIPanel : UIRect
{
    public enum RenderQueue { Automatic, StartAt }

    /// <summary>Every enabled panel.</summary>
    public static BetterList<UIPanel> list = new BetterList<UIPanel>();

    public BetterList<UIWidget> widgets = new BetterList<UIWidget>();
    public BetterList<UIDrawCall> drawCalls = new BetterList<UIDrawCall>();
    public RenderQueue renderQueue = RenderQueue.Automatic;
    public int startingRenderQueue = 3000;

    [SerializeField] private float mAlpha = 1f;
    [SerializeField] private int mDepth;
    [SerializeField] private UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
    [SerializeField] private Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
    [SerializeField] private Vector2 mClipOffset = Vector2.zero;

    public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }

    public int depth { get { return mDepth; } set { mDepth = value; } }

    public UIDrawCall.Clipping clipping { get { return mClipping; } set { mClipping = value; } }

    /// <summary>Clip rectangle: x, y centre and z, w size, in the panel's local space before clipOffset.</summary>
    public Vector4 baseClipRegion { get { return mClipRange; } set { mClipRange = value; } }

    public Vector2 clipOffset { get { return mClipOffset; } set { mClipOffset = value; } }

    public float width { get { return mClipping != UIDrawCall.Clipping.None ? mClipRange.z : Screen.width; } }

    /// <summary>
    /// True unless the panel clips and the widget's rectangle lies wholly outside the clip region.
    /// </summary>
    public bool IsVisible(UIWidget w)
    {
        if (mClipping == UIDrawCall.Clipping.None || w == null) return true;
        float cx = mClipRange.x + mClipOffset.x;
        float cy = mClipRange.y + mClipOffset.y;
        float hw = mClipRange.z * 0.5f;
        float hh = mClipRange.w * 0.5f;
        Bounds b = w.CalculateBounds(transform);
        return b.max.x >= cx - hw && b.min.x <= cx + hw && b.max.y >= cy - hh && b.min.y <= cy + hh;
    }

    public void SetDirty()
    {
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

public class UIDrawCall : MonoBehaviour
{
    public enum Clipping { None = 0, AlphaClip = 2 }
}
