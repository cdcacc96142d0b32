using System;
using UnityEngine;

/// <summary>
/// One item stack in the misc inventory list: icon and count, reporting clicks through onClicked.
/// </summary>
public class GUIMiscInventorySlot : GUIBaseItemMiniSlotInfo
{
    public UIWidget slotWidget;

    private bool isAllowClick;
    private TweenPosition mMoved;

    public Action<GUIMiscInventorySlot> onClicked;

    public TweenPosition GetMoved
    {
        get
        {
            if (mMoved == null)
                mMoved = GetComponent<TweenPosition>();
            return mMoved;
        }
    }

    public void SetValueOnMiscSlot(ItemGroup _item, Sprite _image)
    {
        SetValueOnItemMiniSlot(_item, _image);
    }

    private void OnClick()
    {
        if (isAllowClick && onClicked != null)
            onClicked(this);
    }

    public void AllowClick(bool _isAllow)
    {
        isAllowClick = _isAllow;
    }

    /// <summary>
    /// Visible when it lies inside the panel's clip area and its GameObject is active.
    /// </summary>
    public bool VerifyVisibility(UIPanel _panel)
    {
        return _panel.IsVisible(slotWidget) && gameObject.activeSelf;
    }
}
