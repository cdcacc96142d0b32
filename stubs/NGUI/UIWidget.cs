// Stand-in for NGUI's widgets: UIRect, UIWidget, UIBasicSprite, UILabel, UISprite, UI2DSprite, UITexture,
// UIAtlas and UISpriteData (plain stand-in, nothing is drawn; widgets keep what is written to them).
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    [System.Serializable]
    public class AnchorPoint
    {
        public int absolute;
    }

    public AnchorPoint bottomAnchor = new AnchorPoint();
    public AnchorPoint topAnchor = new AnchorPoint();

    public GameObject cachedGameObject { get { return gameObject; } }

    public Transform cachedTransform { get { return transform; } }

    public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth;

    private UIPanel mPanel;

    public Color color { get { return mColor; } set { mColor = value; } }

    public override float alpha { get { return mColor.a; } set { mColor.a = value; } }

    public int depth { get { return mDepth; } set { mDepth = value; } }

    public int width { get { return mWidth; } set { mWidth = Mathf.Max(value, 2); } }

    public int height { get { return mHeight; } set { mHeight = Mathf.Max(value, 2); } }

    public Pivot pivot { get { return mPivot; } set { mPivot = value; } }

    /// <summary>The UIPanel this widget sits under (null when there is none).</summary>
    public UIPanel panel
    {
        get
        {
            if (mPanel == null) mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
            return mPanel;
        }
    }

    /// <summary>Fraction of the rectangle that lies left of and below the pivot.</summary>
    public Vector2 pivotOffset
    {
        get
        {
            int p = (int)mPivot;
            return new Vector2((p % 3) * 0.5f, 1f - (p / 3) * 0.5f);
        }
    }

    public void SetDimensions(int w, int h)
    {
        width = w;
        height = h;
    }

    /// <summary>
    /// Does nothing in this stub. NGUI's widgets snap their position and size to whole pixels here.
    /// </summary>
    public virtual void MakePixelPerfect()
    {
    }

    /// <summary>Corners of the rectangle in the widget's local space: bottom-left, top-left, top-right, bottom-right.</summary>
    public Vector3[] localCorners
    {
        get
        {
            Vector2 po = pivotOffset;
            float x0 = -po.x * mWidth;
            float y0 = -po.y * mHeight;
            float x1 = x0 + mWidth;
            float y1 = y0 + mHeight;
            return new Vector3[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
        }
    }

    /// <summary>Bounds of the widget's rectangle in relativeParent's space.</summary>
    public Bounds CalculateBounds(Transform relativeParent)
    {
        Vector3[] corners = localCorners;
        Vector3 min = Vector3.zero;
        Vector3 max = Vector3.zero;
        for (int i = 0; i < 4; ++i)
        {
            Vector3 v = transform.TransformPoint(corners[i]);
            if (relativeParent != null) v = relativeParent.InverseTransformPoint(v);
            min = i == 0 ? v : Vector3.Min(min, v);
            max = i == 0 ? v : Vector3.Max(max, v);
        }
        return new Bounds((min + max) * 0.5f, max - min);
    }

    protected virtual void OnEnable()
    {
        mPanel = null;
        if (panel != null) mPanel.widgets.Add(this);
    }

    protected virtual void OnDisable()
    {
        if (mPanel != null) mPanel.widgets.Remove(this);
    }
}

public class UIBasicSprite : UIWidget
{
    [SerializeField] protected float mFillAmount = 1f;

    public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}

public class UISprite : UIBasicSprite
{
    [SerializeField] private UIAtlas mAtlas;
    [SerializeField] private string mSpriteName;

    public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }

    public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
}

public class UI2DSprite : UIBasicSprite
{
    [SerializeField] private Sprite mSprite;

    public Sprite sprite2D { get { return mSprite; } set { mSprite = value; } }
}

public class UITexture : UIBasicSprite
{
    [SerializeField] private Texture mTexture;

    public Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
}

public class UILabel : UIWidget
{
    public enum Effect { None, Shadow }

    [SerializeField] private string mText = "";
    [SerializeField] private Font mTrueTypeFont;
    [SerializeField] private int mFontSize = 16;
    [SerializeField] private Effect mEffectStyle = Effect.None;
    [SerializeField] private Color mEffectColor = Color.black;
    [SerializeField] private Vector2 mEffectDistance = Vector2.one;

    public string text { get { return mText; } set { mText = value ?? ""; } }

    public Font trueTypeFont { get { return mTrueTypeFont; } set { mTrueTypeFont = value; } }

    public int fontSize { get { return mFontSize; } set { mFontSize = value; } }

    public Effect effectStyle { get { return mEffectStyle; } set { mEffectStyle = value; } }

    public Color effectColor { get { return mEffectColor; } set { mEffectColor = value; } }

    public Vector2 effectDistance { get { return mEffectDistance; } set { mEffectDistance = value; } }
}

public class UISpriteData
{
    public string name = "Sprite";
}

public class UIAtlas : MonoBehaviour
{
    [SerializeField] private List<UISpriteData> mSprites = new List<UISpriteData>();

    public List<UISpriteData> spriteList { get { return mSprites; } set { mSprites = value; } }

    public BetterList<string> GetListOfSprites()
    {
        BetterList<string> list = new BetterList<string>();
        foreach (UISpriteData sprite in mSprites) list.Add(sprite.name);
        return list;
    }
}
