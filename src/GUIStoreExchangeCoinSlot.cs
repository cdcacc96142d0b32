/*
 * Displays one coin exchange entry and reports clicks to its owner through onClicked, gated by
 * AllowClick. SetValue picks the sprite by the entry's Index and fills the coin and price labels.
 * Lock and UnLocked tint the slot gray or white and set IsLocked. The TweenPosition and TweenScale
 * on the same object are fetched lazily; the panel's slide drives the first, and
 * PlayOnceScaleOnTween drives the second.
 */
using UnityEngine;
using System;

public class GUIStoreExchangeCoinSlot : MonoBehaviour, GUIIButton
{
    public GUIPingpongScaleValue scaleVal;
    public UISprite profileImageSprite;
    public UILabel nameLabel;
	public UILabel priceLabel;

	private UIWidget slotWidget;
    private GUIExchangeMoneyData mExchange;
    private bool isAllowClick;
    private bool isLocked;

    private TweenPosition mMover;
    private TweenScale mScaler;

    public Action<GUIStoreExchangeCoinSlot> onClicked;

    public void SetValue(GUIExchangeMoneyData _data)
    {
        mExchange = _data;
        // Indices 0 to 4 map to Store_Coin_1 through Store_Coin_5. Index 5 and anything larger
        // reuse Store_Coin_5, and the default case also logs.
        switch (mExchange.Index)
        {
            case 0:
                profileImageSprite.spriteName = GUISpriteNameResident.Instance.Store_Coin_1;
                break;
            case 1:
                profileImageSprite.spriteName = GUISpriteNameResident.Instance.Store_Coin_2;
                break;
            case 2:
                profileImageSprite.spriteName = GUISpriteNameResident.Instance.Store_Coin_3;
                break;
            case 3:
                profileImageSprite.spriteName = GUISpriteNameResident.Instance.Store_Coin_4;
                break;
            case 4:
                profileImageSprite.spriteName = GUISpriteNameResident.Instance.Store_Coin_5;
                break;
			case 5:
				profileImageSprite.spriteName = GUISpriteNameResident.Instance.Store_Coin_5;
				break;
			default:
				profileImageSprite.spriteName = GUISpriteNameResident.Instance.Store_Coin_5;
				Debug.Log("case not match!!!");
				break;
        }
        nameLabel.text = mExchange.Coin.ToString("#,0") + " " + Localization.Get("Coin");
		// The {price} placeholder in the localized text is replaced by the price formatted with
		// group separators.
		priceLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.price_ms).Replace("{price}", mExchange.Price.ToString("#,0"));
    }

    /// <summary>
    /// Ignored until AllowClick(true), which the panel calls only after the entry slide completes
    /// or a dialog flow ends.
    /// </summary>
    private void OnClick()
    {
        if (isAllowClick && onClicked != null)
        {
            onClicked(this);
        }
    }

    public void AllowClick(bool _isAllow)
    {
        isAllowClick = _isAllow;
    }
    /// <summary>
    /// Returns true when the panel reports the widget visible and the object itself is active; the
    /// panel uses this to choose the exit movers.
    /// </summary>
    public virtual bool VerifyInvisibility(UIPanel _panel)
    {
        if (slotWidget == null)
        {
            slotWidget = gameObject.GetComponent<UIWidget>();
        }
        return _panel.IsVisible(slotWidget) && gameObject.activeSelf;
    }
    public void Select()
    {

    }
    public void CancelSelected()
    {

    }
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
	
    public bool IsLocked  { get { return isLocked; } }
    public bool IsOnSelecting { get { return false; } }
	
    /// <summary>
    /// Fetches the widget lazily as well, since Lock may be called before VerifyInvisibility.
    /// </summary>
    public void DropItem(bool _isDrop)
    {
        if (slotWidget == null)
        {
            slotWidget = gameObject.GetComponent<UIWidget>();
        }
        Color mColor = _isDrop ? Color.gray : Color.white;
        slotWidget.color = mColor;
        profileImageSprite.color = mColor;
        nameLabel.color = mColor;
		priceLabel.color = mColor;
    }
    /// <summary>
    /// Disabling a running tween and clearing its finish list restarts the bounce from the
    /// beginning, so only the newest callback fires.
    /// </summary>
    public void PlayOnceScaleOnTween(Action _callback = null)
    {
        if (mScaler == null)
        {
            mScaler = gameObject.GetComponent<TweenScale>();
        }
        if(mScaler.onFinished.Count > 0)
        {
            mScaler.onFinished.Clear();
        }
        EventDelegate.Callback mEvent = delegate
        {
            if (_callback != null)
            {
                _callback();
            }
        };
        if (mScaler.enabled)
        {
            mScaler.enabled = false;
        }
        mScaler.duration = scaleVal.duration;
        mScaler.delay = scaleVal.delay;
        mScaler.animationCurve = scaleVal.curve;
        mScaler.from = scaleVal.from;
        mScaler.to = scaleVal.to;
        mScaler.enabled = true;
        mScaler.ResetToBeginning();
        mScaler.SetOnFinished(mEvent);
    }

    public TweenPosition Mover
    {
        get
        {
            if (mMover == null)
            {
                mMover = gameObject.GetComponent<TweenPosition>();
            }
            return mMover;
        }
    }

    public GUIExchangeMoneyData ExchangeData { get { return mExchange; } }
}
