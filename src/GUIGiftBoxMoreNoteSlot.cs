/*
 * Shows one gift box entry in a list. SetValue fills the image, title, a name with the formatted
 * quantity and a new-item tag, and clicks reach onClicked only while AllowClick(true) is in
 * effect. One TweenScale plays both the press scale animation and the removal animation, replacing
 * its finish callbacks each time. RemoveItem deactivates the slot once its tween ends.
 */
using System;

using UnityEngine;

public class GUIGiftBoxMoreNoteSlot : MonoBehaviour, GUIIButton {
  public GUIPingpongScaleValue scaleVal;
  public GUIScaleOnceValue removeVal;

  public System.Action<GUIGiftBoxMoreNoteSlot> onClicked;

  public UI2DSprite profileImage2dSprite;
  public UILabel titleNameLabel;
  public UILabel nameLabel;
  public Transform statusTag;
  GiftBox mGiftBox;

  TweenPosition mMover;
  TweenScale mScaler;

  bool isAllowClick;
  bool isLocked;

  bool isNewItem;

  public void SetValue(GiftBox _giftBox, Sprite _image, bool _isNewItem) {
    mGiftBox = _giftBox;
    isNewItem = _isNewItem;
    profileImage2dSprite.sprite2D = _image;
    titleNameLabel.text = _giftBox.Title.ToUpper();
    string _name = _giftBox.Name;

    // For ITEM, COINS, CHIPS and DIAMONDS the quantity is appended with thousands separators. For
    // example, name Coins with Number 12500 becomes COINS X 12,500 after ToUpper.
    if (_giftBox.Type == GiftBoxType.ITEM) {
      ItemGiftBox _item = _giftBox as ItemGiftBox;
      _name = _giftBox.Name + " x " + _item.Number.ToString("#,0");
    }
    if (_giftBox.Type == GiftBoxType.COINS) {
      CoinGiftBox _item = _giftBox as CoinGiftBox;
      _name = _giftBox.Name + " x " + _item.Number.ToString("#,0");
    }
    if (_giftBox.Type == GiftBoxType.CHIPS) {
      ChipGiftBox _item = _giftBox as ChipGiftBox;
      _name = _giftBox.Name + " x " + _item.Number.ToString("#,0");
    }
    if (_giftBox.Type == GiftBoxType.DIAMONDS) {
      DiamondGiftBox _item = _giftBox as DiamondGiftBox;
      _name = _giftBox.Name + " x " + _item.Number.ToString("#,0");
    }
    statusTag.gameObject.SetActive(_isNewItem);
    nameLabel.text = _name.ToUpper();
  }

  /// <summary>
  /// Only isAllowClick gates the click; isLocked is reported through IsLocked but not checked here.
  /// </summary>
  void OnClick() {
    if (isAllowClick) {
      if (null != onClicked) {
        onClicked(this);
      }
    }
  }

  UIWidget slotWidget;
  public bool VerifyVisibility(UIPanel _panel) {
    if (null == slotWidget) {
      slotWidget = GetComponent<UIWidget>();
    }

    // Verify Visibility
    if (_panel.IsVisible(slotWidget)
        && transform.gameObject.activeSelf) {
      return true;
    }

    return false;
  }

  public void AllowClick(bool _isAllow) {
    isAllowClick = _isAllow;
  }

  #region GUIButtonInterface
  public void Select() {

  }

  public void CancelSelected() {

  }

  public void Lock() {
    isLocked = true;
  }

  public void UnLocked() {
    isLocked = false;
  }

  public bool IsLocked {
    get { return isLocked; }
  }

  public bool IsOnSelecting {
    get { return false; }
  }

  public void PlayButtonScaleOnTween(System.Action _callback = null) {
    if (null == mScaler) {
      mScaler = gameObject.GetComponent<TweenScale>();
    }

    // Clear old event callback
    if (mScaler.onFinished.Count > 0) {
      mScaler.onFinished.Clear();
    }

    EventDelegate.Callback _call = new EventDelegate.Callback(
      delegate() {
        if (null != _callback) {
          _callback();
        }
      });

    mScaler.duration = scaleVal.duration;
    mScaler.delay = scaleVal.delay;
    mScaler.animationCurve = scaleVal.curve;
    mScaler.from = scaleVal.from;
    mScaler.to = scaleVal.to;

    // Play on tween
    mScaler.enabled = true;
    // ResetToBeginning restarts from scaleVal.from, and the new callback is attached afterwards,
    // so it fires at the end of this run.
    mScaler.ResetToBeginning();

    mScaler.SetOnFinished(_call);
  }

  public void RemoveItem(System.Action _callback = null) {
    // The slot is deactivated before the caller's callback runs, so the callback sees it inactive
    // and VerifyVisibility returns false for it.
    PlayRemoveScaleOnTween(delegate {
      transform.gameObject.SetActive(false);

      if (null != _callback) {
        _callback();
      }
    });
  }

  void PlayRemoveScaleOnTween(System.Action _callback = null) {
    if (null == mScaler) {
      mScaler = gameObject.GetComponent<TweenScale>();
    }

    // Clear old event callback
    if (mScaler.onFinished.Count > 0) {
      mScaler.onFinished.Clear();
    }

    EventDelegate.Callback _call = new EventDelegate.Callback(
      delegate() {
        if (null != _callback) {
          _callback();
        }
      });

    // style is assigned only here, so after a removal the TweenScale keeps removeVal.style for
    // later press animations.
    mScaler.style = removeVal.style;
    mScaler.duration = removeVal.duration;
    mScaler.delay = removeVal.delay;
    mScaler.animationCurve = removeVal.curve;
    mScaler.from = removeVal.from;
    mScaler.to = removeVal.to;

    // Play on tween
    mScaler.enabled = true;
    mScaler.ResetToBeginning();

    mScaler.SetOnFinished(_call);
  }
  #endregion

  public TweenPosition Mover {
    get {
      if (null == mMover) {
        mMover = GetComponent<TweenPosition>();
      }
      return mMover;
    }
  }

  public GiftBox MyGiftBox { get { return mGiftBox; } }

  public Sprite Image { get { return profileImage2dSprite.sprite2D; } }

  public bool IsNewItem { get { return isNewItem; } }
}
