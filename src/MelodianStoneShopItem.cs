/*
 * Shows one stone pack in the shop grid. SetValue stores the pack, picks an icon by list position,
 * fills the name and price labels and lays out the labels according to whether the pack has a
 * description. Taps reach onClicked only after the owner enables input with AllowClick. Lock and
 * UnLocked gray or restore the widgets and set the flag the owner reads through IsLocked.
 * PlayOnceScaleOnTween restarts the attached scale tween and runs a callback when it ends.
 */
using UnityEngine;

using System;

public class MelodianStoneShopItem : MonoBehaviour
{
    public GUIPingpongScaleValue scaleVal;

    public UITexture slotTexture;
    public UISprite profileImageSprite;
    public UIWidget massTexture;

    public UILabel nameLabel;
    public UILabel priceLabel;
    public UILabel specialItemLabel;

    public InnerAllPositionValue posit;

    /// <summary>
    /// Set by SetValue and exposed through Product, which the shop uses for purchase, stone count
    /// and description.
    /// </summary>
    MelodianStonePack mProduct;

    bool isAllowClick;
    bool isLocked;
    bool isOnSelecting;

    TweenScale mScaler;
    TweenPosition mMover;

    public Action<MelodianStoneShopItem> onClicked;

    public void SetValue(MelodianStonePack _product, int _index)
    {
        mProduct = _product;
        GUISpriteNameResident spriteName = GUISpriteNameResident.Instance;
        // Indexes 0 to 6 pick icons 1 to 7, and any higher index reuses icon 7; for example, the
        // ninth pack (index 8) shows icon 7.
        switch (_index)
        {
            case 0: profileImageSprite.spriteName = spriteName.Store_Melodian_1; break;
            case 1: profileImageSprite.spriteName = spriteName.Store_Melodian_2; break;
            case 2: profileImageSprite.spriteName = spriteName.Store_Melodian_3; break;
            case 3: profileImageSprite.spriteName = spriteName.Store_Melodian_4; break;
            case 4: profileImageSprite.spriteName = spriteName.Store_Melodian_5; break;
            case 5: profileImageSprite.spriteName = spriteName.Store_Melodian_6; break;
            case 6: profileImageSprite.spriteName = spriteName.Store_Melodian_7; break;
            default: profileImageSprite.spriteName = spriteName.Store_Melodian_7; break;
        }

        // For example, 1500 stones shows as 1,500 followed by the localized word.
        nameLabel.text = _product.MelodianStones.ToString("#,0") + " " + Localization.Get("Melodian");

        // Price is appended directly after the localized prefix, with no separator added here.
        priceLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.price) + _product.Price;

        CheckSpecialItem();
    }

    /// <summary>
    /// A non-empty Description marks the pack as special: the label shows the description and all
    /// three labels move to the hasSpecial positions set in the inspector. Otherwise they use the
    /// notSpecial positions and the label is hidden. The posit assignments near the end decide the
    /// final layout over the fixed vectors set earlier.
    /// </summary>
    void CheckSpecialItem()
    {
        Vector3 namePos = Vector3.zero;
        Vector3 pricePos = Vector3.zero;

        if (!string.IsNullOrEmpty(mProduct.Description))
        {
            namePos = new Vector3(-118, 19, 0);
            pricePos = new Vector3(-118, -7.5f, 0);

            specialItemLabel.text = mProduct.Description;
            specialItemLabel.gameObject.SetActive(true);
        }
        else
        {
            namePos = new Vector3(-118, 16, 0);
            pricePos = new Vector3(-118, -18, 0);

            specialItemLabel.text = "not have promotion";
            specialItemLabel.gameObject.SetActive(false);
        }

        nameLabel.transform.localPosition = namePos;
        priceLabel.transform.localPosition = pricePos;

        bool isSpecial = !string.IsNullOrEmpty(mProduct.Description);

        nameLabel.transform.localPosition = isSpecial ? posit.hasSpecial.namePosition : posit.notSpecial.namePosition;
        priceLabel.transform.localPosition = isSpecial ? posit.hasSpecial.pricePosition : posit.notSpecial.pricePosition;
        specialItemLabel.transform.localPosition = isSpecial ? posit.hasSpecial.specialPosition : posit.notSpecial.specialPosition;

        specialItemLabel.text = mProduct.Description;
        specialItemLabel.gameObject.SetActive(isSpecial);
    }

    void OnClick()
    {
        if (isAllowClick)
        {
            if (onClicked != null)
                onClicked(this);
        }
    }

    public void AllowClick(bool _isAllow)
    {
        isAllowClick = _isAllow;
    }

    /// <summary>
    /// Returns whatever _panel.IsVisible reports for slotTexture, so true means the slot texture is
    /// visible in that panel.
    /// </summary>
    public bool VerifyInvisibility(UIPanel _panel)
    {
        return _panel.IsVisible(slotTexture);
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
    /// Sets the flag the shop checks on tap and grays the slot through DropItem; UnLocked reverses
    /// both.
    /// </summary>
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

    public bool IsLocked { get { return isLocked; } }

    public bool IsOnSelecting { get { return isOnSelecting; } }

    /// <summary>
    /// Gray when dropped, white otherwise, applied to five widgets; specialItemLabel keeps its
    /// color.
    /// </summary>
    void DropItem(bool _drop)
    {
        Color color = _drop ? Color.gray : Color.white;
        slotTexture.color = color;
        profileImageSprite.color = color;
        massTexture.color = color;
        nameLabel.color = color;
        priceLabel.color = color;
    }

    /// <summary>
    /// Disabling the tween before reconfiguring and resetting it makes a repeated tap restart the
    /// pulse from scaleVal.from. SetOnFinished replaces any earlier handler, so only the latest
    /// callback runs.
    /// </summary>
    public void PlayOnceScaleOnTween(Action _callback = null)
    {
        if (mScaler == null)
        {
            mScaler = gameObject.GetComponent<TweenScale>();
        }

        if (mScaler.onFinished.Count > 0)
        {
            mScaler.onFinished.Clear();
        }

        EventDelegate.Callback finished = () =>
        {
            if (_callback != null)
                _callback();
        };

        if (mScaler.enabled != false)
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

        mScaler.SetOnFinished(finished);
    }

    public MelodianStonePack Product { get { return mProduct; } }

    /// <summary>
    /// Fetched from the same GameObject on first access and cached afterward.
    /// </summary>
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

    /// <summary>
    /// Label positions set in the inspector for each layout and read by CheckSpecialItem.
    /// </summary>
    [Serializable]
    public class InnerAllPositionValue
    {
        public InnerLabelPositionValue notSpecial;
        public InnerLabelPositionValue hasSpecial;
    }

    [Serializable]
    public class InnerLabelPositionValue
    {
        public Vector3 namePosition = Vector3.zero;
        public Vector3 pricePosition = Vector3.zero;
        public Vector3 specialPosition = Vector3.zero;
    }
}
