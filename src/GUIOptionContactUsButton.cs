using System;
using UnityEngine;

/// <summary>
/// One row of the contact-us menu: shows the topic's name and reports clicks through onClicked.
/// </summary>
public class GUIOptionContactUsButton : MonoBehaviour
{
    public UIWidget slotWidget;
    public UILabel nameLabel;

    private GUIOptionContactUsPanel.MenuType menuType;
    private bool isAllowClick;
    private TweenPosition mMoved;

    public Action<GUIOptionContactUsButton> onClicked;

    public GUIOptionContactUsPanel.MenuType MenuType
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
    public void SetValueOnContacUsMenu(GUIOptionContactUsPanel.MenuType _type)
    {
        menuType = _type;
        nameLabel.text = Localization.Get(_type.ToString());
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
