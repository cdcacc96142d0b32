using System;
using UnityEngine;

/// <summary>
/// One row of the option menu: shows the menu's name and reports clicks through onClicked unless
/// locked.
/// </summary>
public class GUIOptionMenuButton : MonoBehaviour
{
    public UIWidget slotWidget;
    public UILabel nameLabel;

    private GUIOptionMenuPanel.MenuType menuType;
    private bool isAllowClick;
    private bool isLocked;
    private TweenPosition mMoved;

    public Action<GUIOptionMenuButton> onClicked;

    public GUIOptionMenuPanel.MenuType MenuType
    {
        get { return menuType; }
    }

    public TweenPosition GetMoved
    {
        get
        {
            if (mMoved == null)
                mMoved = GetComponent<TweenPosition>();
            return mMoved;
        }
    }

    /// <summary>
    /// The label is the localized text keyed by the menu type's name.
    /// </summary>
    public void SetValueOnMenu(GUIOptionMenuPanel.MenuType _type)
    {
        menuType = _type;
        nameLabel.text = Localization.Get(_type.ToString());
    }

    private void OnClick()
    {
        if (isAllowClick && !isLocked && onClicked != null)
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

    /// <summary>
    /// A locked button is greyed and ignores clicks.
    /// </summary>
    public void LockMenu()
    {
        isLocked = true;
        DropItem(true);
    }

    public void UnLockMenu()
    {
        isLocked = false;
        DropItem(false);
    }

    private void DropItem(bool _isDrop)
    {
        Color color = _isDrop ? Color.gray : Color.white;
        slotWidget.color = color;
        nameLabel.color = color;
    }
}
