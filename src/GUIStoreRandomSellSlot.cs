/// <summary>
/// Randomsell Slot
/// </summary>

using System;
using UnityEngine;

/// <summary>
/// A random sell shop slot that shows an item's name, price and image. It greys itself out and
/// shows a sold-out mark once the item is bought, and reports clicks through onClicked while clicks
/// are allowed.
/// </summary>
public class GUIStoreRandomSellSlot : MonoBehaviour, GUIIButton
{
    public UIWidget slotWidget;
    public UI2DSprite item2dSprite;
    public UILabel nameLabel;
    public UILabel priceLabel;
    public Transform soldOutSprite;

    public GUIPingpongScaleValue scaleVal;

    private RandomShopItem mItem;
    private bool isAllowClick;
    private bool isLocked;
    private bool isOnSelecting;
    private bool isSoldOut;

    //Inner use
    private TweenScale mScaler;
    private TweenPosition myMoved;

    public Action<GUIStoreRandomSellSlot> onClicked;

    /// <summary>
    /// Hides the sold-out mark, then Sold or CancelSold sets the lock and tint from IsPurchased. It
    /// also caches the TweenScale used by PlayButtonScaleOnTween, so it must run before that
    /// method.
    /// </summary>
    public void SetValueOnRandomSellSlot(RandomShopItem _item, Sprite _image)
    {
        mItem = _item;
        soldOutSprite.gameObject.SetActive(false);

        nameLabel.text = _item.Name.ToUpper();
        priceLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.price_oz).Replace("{price}", _item.Price.ToString("#,0"));
        item2dSprite.sprite2D = _image;

        if (mScaler == null)
        {
            mScaler = this.gameObject.GetComponent<TweenScale>();
        }

        if (mItem.IsPurchased)
            Sold();
        else
            CancelSold();
    }

    /// <summary>
    /// Clicks are ignored until AllowClick(true) and whenever no handler is set.
    /// </summary>
    private void OnClick()
    {
        if (isAllowClick && onClicked != null)
            onClicked(this);
    }

    /// <summary>
    /// True only when the panel reports the widget visible and the slot's own object is active; the
    /// widget is looked up on first use.
    /// </summary>
    public bool VerifyVisibility(UIPanel _panel)
    {
        if (slotWidget == null)
        {
            slotWidget = this.GetComponent<UIWidget>();
        }

        return _panel.IsVisible(slotWidget) && transform.gameObject.activeSelf;
    }

    #region GUIIButton
    public void AllowClick(bool _isAllow)
    {
        isAllowClick = _isAllow;
    }

    public void Select()
    {
        isOnSelecting = true;
    }

    public void CancelSelected()
    {
        isOnSelecting = false;
    }

    /// <summary>
    /// Locking tints the whole slot gray and unlocking tints it back to white; neither changes
    /// isAllowClick.
    /// </summary>
    public void Lock()
    {
        this.isLocked = true;
        DropItem(true);
    }

    public void UnLocked()
    {
        this.isLocked = false;
        DropItem(false);
    }

    public bool IsLocked { get { return isLocked; } }
    public bool IsOnSelecting { get { return isOnSelecting; } }
    #endregion

    public void Sold()
    {
        this.isSoldOut = true;
        soldOutSprite.gameObject.SetActive(true);
        this.Lock();
    }

    public void CancelSold()
    {
        this.isSoldOut = false;
        soldOutSprite.gameObject.SetActive(false);
        this.UnLocked();
    }

    private void DropItem(bool _drop)
    {
        Color mColor = (_drop == true) ? Color.gray : Color.white;

        this.RecursiveDrop(this.transform, mColor);
    }

    /// <summary>
    /// Depth-first walk that sets the colour on every widget in the slot's hierarchy, the root
    /// included.
    /// </summary>
    private void RecursiveDrop(Transform _parent, Color _color)
    {
        UIWidget widget = _parent.gameObject.GetComponent<UIWidget>();

        if (widget != null)
        {
            widget.color = _color;
        }

        for (int i = 0; i < _parent.childCount; i++)
        {
            RecursiveDrop(_parent.GetChild(i), _color);
        }
    }

    /// <summary>
    /// Clears old finish callbacks, restarts the scale tween from scaleVal and runs _callback once
    /// it completes.
    /// </summary>
    public void PlayButtonScaleOnTween(Action _callback = null)
    {
        if (mScaler.onFinished.Count > 0) mScaler.onFinished.Clear();
        EventDelegate.Callback mTween = delegate
        {
            if (_callback != null) _callback();
        };

        mScaler.duration = scaleVal.duration;
        mScaler.delay = scaleVal.delay;
        mScaler.animationCurve = scaleVal.curve;
        mScaler.from = scaleVal.from;
        mScaler.to = scaleVal.to;
        mScaler.enabled = true;
        mScaler.ResetToBeginning();
        mScaler.SetOnFinished(mTween);
    }

    /// <summary>
    /// Looks up the TweenPosition on first access and caches it.
    /// </summary>
    public TweenPosition Mover
    {
        get
        {
            if (myMoved == null)
            {
                myMoved = this.GetComponent<TweenPosition>();
            }

            return myMoved;
        }
    }

    public RandomShopItem Item { get { return mItem; } }

    public Sprite Image { get { return item2dSprite.sprite2D; } }

    public bool IsSoldOut { get { return isSoldOut; } }


}
