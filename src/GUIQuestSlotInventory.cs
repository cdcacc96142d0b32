using System;
using UnityEngine;

/// <summary>
/// One row of the quest item list: the item's picture, its set's name and description, and its
/// place in the set ("2/5").
/// </summary>
public class GUIQuestSlotInventory : MonoBehaviour
{
    public UIWidget slotWidget;
    public UISprite itemSprite;
    public UILabel nameLabel;
    public UILabel descriptionLabel;
    public UILabel countLabel;

    private bool isAllowClick;
    private TweenPosition mMoved;

    public Action<GUIQuestSlotInventory> onClicked;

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
    /// The name and description are localization keys of the item's set; the slot takes its
    /// owner's layer.
    /// </summary>
    public void SetValueOnQuest(QuestItem _item, int _itemsInSet, string _keyName, string _keyDescription, GameObject _owner)
    {
        itemSprite.spriteName = _item.imageName;
        nameLabel.text = Localization.Get(_keyName).ToUpper();
        descriptionLabel.text = Localization.Get(_keyDescription);
        countLabel.text = _item.id.ToString("#,0") + "/" + _itemsInSet.ToString("#,0");

        NGUITools.SetLayer(gameObject, _owner.layer);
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
