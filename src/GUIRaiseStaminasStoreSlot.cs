/*
 * Shows one store entry and reports clicks on it to the panel. SetValue fills the icon, name and
 * price from the stamina type, and the panel reads Type and Price back when the entry is clicked.
 * OnClick passes the click to onClicked only while AllowClick(true) is in effect. The UIWidget,
 * TweenPosition and TweenScale on the same GameObject are fetched on first use and cached.
 */
using System;
using UnityEngine;

public class GUIRaiseStaminasStoreSlot : MonoBehaviour, GUIIButton {
    public GUIPingpongScaleValue scaleVal;
    public UISprite profileImageSprite;
    public UILabel nameLabel;
    public UILabel priceLabel;
    private UIWidget slotWidget;
    private GUIRaiseStaminasStorePanel.StaminaType mType;
    private int mPrice;
    private bool isAllowClick;
    private bool isLocked;
    private TweenPosition mMover;
    private TweenScale mScaler;
    public Action<GUIRaiseStaminasStoreSlot> onClicked;

    /// <summary>
    /// Prices come from DataManager, and the price label replaces {price} with the grouped number,
    /// for example 2000 as "2,000".
    /// </summary>
    public void SetValue(GUIRaiseStaminasStorePanel.StaminaType _type) {
        mType = _type;
        string nameText = string.Empty;
        GUISpriteNameResident spriteNRes = GUISpriteNameResident.Instance;
        switch (_type) {
            case GUIRaiseStaminasStorePanel.StaminaType.Stage_Stamina:
                profileImageSprite.spriteName = spriteNRes.Store_Stage_Stamina_Icon;
                nameText = Localization.Get(LocalizeRuntimeMenu.Instance.blue_stamina_name);
                mPrice = DynamicSingleton<DataManager>.Instance.StaminaPrice;
                break;
            case GUIRaiseStaminasStorePanel.StaminaType.Leaderboard_Stamina:
                profileImageSprite.spriteName = spriteNRes.Store_Leaderboard_Stamina_Icon;
                nameText = Localization.Get(LocalizeRuntimeMenu.Instance.yellow_stamina_name);
                mPrice = DynamicSingleton<DataManager>.Instance.LeaderboardStaminaPrice;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        nameLabel.text = nameText;
        priceLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.price_ms)
            .Replace("{price}", mPrice.ToString("#,0"));
    }

    /// <summary>
    /// This runs on NGUI's OnClick message and does nothing while clicks are off or no handler is
    /// set.
    /// </summary>
    private void OnClick() {
        if (isAllowClick && onClicked != null) onClicked(this);
    }

    public void AllowClick(bool _isAllow) {
        isAllowClick = _isAllow;
    }

    /// <summary>
    /// It returns true only when the panel shows this widget and the object itself is active;
    /// activeSelf ignores inactive parents.
    /// </summary>
    public virtual bool VerifyInvisibility(UIPanel _panel) {
        if (slotWidget == null) slotWidget = gameObject.GetComponent<UIWidget>();
        return _panel.IsVisible(slotWidget) && gameObject.activeSelf;
    }

    public void Select() { }

    public void CancelSelected() { }

    /// <summary>
    /// Lock greys the slot out, and IsLocked makes the panel play the disc sound instead of
    /// starting a purchase.
    /// </summary>
    public void Lock() {
        isLocked = true;
        DropItem(true);
    }

    public void UnLocked() {
        isLocked = false;
        DropItem(false);
    }

    public bool IsLocked {
        get { return isLocked; }
    }

    public bool IsOnSelecting {
        get { return false; }
    }

    /// <summary>
    /// One colour, gray or white, is applied to the widget, the icon and both labels.
    /// </summary>
    public void DropItem(bool _isDrop) {
        if (slotWidget == null) slotWidget = gameObject.GetComponent<UIWidget>();
        Color color = _isDrop ? Color.gray : Color.white;
        slotWidget.color = color;
        profileImageSprite.color = color;
        nameLabel.color = color;
        priceLabel.color = color;
    }

    /// <summary>
    /// Earlier handlers are cleared and the tween is disabled then reset, so a second click
    /// restarts it from the beginning and only the newest callback runs.
    /// </summary>
    public void PlayOnceScaleOnTween(Action _callback = null) {
        if (mScaler == null) mScaler = gameObject.GetComponent<TweenScale>();
        if (mScaler.onFinished.Count > 0) mScaler.onFinished.Clear();
        EventDelegate.Callback call = () => { if (_callback != null) _callback(); };
        if (mScaler.enabled) mScaler.enabled = false;
        mScaler.duration = scaleVal.duration;
        mScaler.delay = scaleVal.delay;
        mScaler.animationCurve = scaleVal.curve;
        mScaler.from = scaleVal.from;
        mScaler.to = scaleVal.to;
        mScaler.enabled = true;
        mScaler.ResetToBeginning();
        mScaler.SetOnFinished(call);
    }

    #region  PROPERTIES

    /// <summary>
    /// The mover is looked up on first access and cached, and the panel uses it for the slide
    /// tweens.
    /// </summary>
    public TweenPosition Mover {
        get {
            if (mMover == null) mMover = gameObject.GetComponent<TweenPosition>();
            return mMover;
        }
    }

    public GUIRaiseStaminasStorePanel.StaminaType Type {
        get { return mType; }
    }

    public int Price {
        get { return mPrice; }
    }





    #endregion

}
