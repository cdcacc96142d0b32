/*
 * Displays one promotion pack row: its name, price, an optional description label and an image
 * fetched by URL. Clicks are forwarded to onClicked only while clicking is allowed. The panel
 * calls SetValue, then later LoadRequestImage. It reads Mover for slide tweens and Product for
 * purchases. Lock and UnLocked tint every widget in the row and set the IsLocked flag that the
 * panel checks on click.
 */
using UnityEngine;
using System;

public class GUIPromotionStoreSlot : MonoBehaviour, GUIIButton, GUIIPingPongButton {

    public Action<GUIPromotionStoreSlot> onClicked;

    public GUIPingpongScaleValue scaleVal;

    public UITexture promoteTexture;
    public UILabel nameLabel;
    public UILabel priceLabel;
    public UILabel specialItemLabel;

    private PromotionPack mProduct;
    private TweenScale mScaler;
    private TweenPosition mMover;

    /// <summary>
    /// False by default, so clicks are ignored until the panel calls AllowClick(true) after its
    /// entry tween.
    /// </summary>
    private bool isAllowClick;

    private bool isLocked;

    private bool isOnSelecting;

    UIWidget mSlotWidget;

    public void SetValue(PromotionPack _item)
    {
        mProduct = _item;

        // Clears the texture so a rebound slot does not show the previous pack's image while the
        // new one loads.
        promoteTexture.mainTexture = null;
        nameLabel.text = _item.Name;
        priceLabel.text = _item.Price;

        CheckSpecialItem();
    }

    public void LoadRequestImage(Action _callback)
    {
        LoadPromoteImage(mProduct.ImageUrl, _callback);
    }

    private void LoadPromoteImage(string _url, Action _callback)
    {
        // An empty URL calls the callback at once. After a fetch error, or if the slot was
        // destroyed meanwhile (Unity's null check on this), the callback is not called.
        if (String.IsNullOrEmpty(_url))
        {
            Debug.Log("image url is empty");

            if (_callback != null)
            {
                _callback();
            }
            return;
        }

        DataManager.Instance.GetImage(_url, (string _error, Texture2D _img) =>
        {
            if (this != null)
            {
                if (_error == null)
                {
                    promoteTexture.mainTexture = _img;
                    promoteTexture.MakePixelPerfect();

                    if (_callback != null)
                    {
                        _callback();
                    }
                }
            }
        });
    }

    private void CheckSpecialItem()
    {
        // The description doubles as the special-item text; the label is shown only when it is
        // non-empty.
        bool isHasSpecial = !String.IsNullOrEmpty(mProduct.Description);

        specialItemLabel.text = mProduct.Description;
        specialItemLabel.gameObject.SetActive(isHasSpecial);
    }

    private void OnClick()
    {
        if (isAllowClick)
        {
            if (onClicked != null)
            {
                onClicked(this);
            }
        }
    }

    public bool VerifyVisibility(UIPanel _panel)
    {
        if (mSlotWidget == null)
        {
            mSlotWidget = GetComponent<UIWidget>();
        }

        // Both conditions must hold: the widget lies within the panel's visible area and the
        // GameObject itself is active.
        return _panel.IsVisible(mSlotWidget) && gameObject.activeSelf;
    }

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


    //locked status
    public void Lock()
    {
        isLocked = true;

        DropItem(true);
    }

    public void UnLocked()
    {
        isLocked = false;

        DropItem(false);
    }

    public bool IsLocked
    {
        get
        {
            return isLocked;
        }
    }

    public bool IsOnSelecting
    {
        get
        {
            return isOnSelecting;
        }
    }
    //---------------

    private void DropItem(bool _drop)
    {
        Color _color = _drop ? Color.gray : Color.white;

        RecursiveDrop(transform, _color);
    }

    /// <summary>
    /// Walks the hierarchy depth-first from this slot, tinting every UIWidget found, including one
    /// on the slot itself.
    /// </summary>
    private void RecursiveDrop(Transform _parent, Color _color)
    {
        UIWidget _widget = _parent.gameObject.GetComponent<UIWidget>();

        if (_widget != null)
        { 
            _widget.color = _color;
        }

        for (int i = 0; i < _parent.childCount; i++)
        {
            RecursiveDrop(_parent.GetChild(i), _color);
        }
    }

    //-----------------------
    public void PlayButtonScaleOnTween(Action _callback = null)
    {
        // The TweenScale is looked up lazily and reused. Clearing its handlers and calling
        // SetOnFinished leaves only this call's callback, which runs after one from-to scale.
        if (mScaler == null)
        {
            mScaler = gameObject.GetComponent<TweenScale>();
        }

        if (mScaler.onFinished.Count > 0)
        {
            mScaler.onFinished.Clear();
        }

        EventDelegate.Callback _onFinish = () =>
        {
            if (_callback != null)
            {
                _callback();
            }
        };

        mScaler.duration = scaleVal.duration;
        mScaler.delay = scaleVal.delay;
        mScaler.animationCurve = scaleVal.curve;
        mScaler.from = scaleVal.from;
        mScaler.to = scaleVal.to;
        mScaler.enabled = true;
        mScaler.ResetToBeginning();
        mScaler.SetOnFinished(_onFinish);
    }

    public TweenPosition Mover
    {
        get
        {
            if (mMover == null)
            {
                mMover = GetComponent<TweenPosition>();
            }

            return mMover;
        }
    }

    public PromotionPack Product
    {
        get
        {
            return mProduct;
        }
    }
}
