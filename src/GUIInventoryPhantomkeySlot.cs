using System;
using UnityEngine;

/// <summary>
/// A phantom key slot in the inventory list. It shows status tags and, in sell mode, a greyed
/// "selected" state with a coin; it is never lockable.
/// </summary>
public class GUIInventoryPhantomkeySlot : GUIPhantomkeyBaseSlotNumerousInfo, GUIIButton
{
    public UISprite coinSprite;

    private bool isAllowClick;
    private TweenScale mScaler;
    private GUIPressImageOnScrollView btnImagePress;

    private bool isInBand;
    private bool isOnSelecting;

    public Action<GUIInventoryPhantomkeySlot> onClicked;
    public Action<PhantomKey> onPressed;

    private UIWidget[] mWidgets;

    public void SetValueOnPhantomkeySlot(PhantomKey _phantomkey, Sprite _image, UIPanel _view)
    {
        SetValue(_phantomkey, _image, _view);

        // The text under the slot follows the saved inventory sort choice.
        GUISortFilterTypes filter = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Phantomkey_Inventory_Sort_Key);
        DisplayUnderData(filter, _phantomkey);

        SetValueOnImageButton();

        // The scaler is looked up once and reused when the slot is rebound.
        if (mScaler == null)
        {
            mScaler = GetComponent<TweenScale>();
        }

        // A reused slot may still be selected from an earlier key.
        if (tagAnimation != null)
        {
            tagAnimation.Stop();
            // This also clears the grey tint and coin left from an earlier sell selection.
            CancelSelected();
        }

        CheckStatusTags();
    }

    private void OnClick()
    {
        if (isAllowClick && onClicked != null)
            onClicked(this);
    }

    private void OnImagePress()
    {
        if (isAllowClick && onPressed != null)
            onPressed(Value);
    }

    public void AllowClick(bool _isAllow)
    {
        isAllowClick = _isAllow;

        if (btnImagePress != null)
        {
            btnImagePress.AllowClick(_isAllow);
        }
    }

    private void SetValueOnImageButton()
    {
        if (btnImagePress == null)
        {
            btnImagePress = gameObject.GetComponent<GUIPressImageOnScrollView>();
            // Init runs only the first time the press handler is found. Later binds only swap
            // onPressed.
            btnImagePress.Init();
        }

        btnImagePress.onPressed = OnImagePress;
    }

    public void PlayButtonScaleOnTween(Action _callback = null)
    {
        if (mScaler.onFinished.Count > 0)
        {
            mScaler.onFinished.Clear();
        }

        EventDelegate.Callback onCallback = () =>
        {
            if (_callback != null)
            {
                _callback();
            }
        };

        mScaler.enabled = true;
        mScaler.ResetToBeginning();
        mScaler.AddOnFinished(onCallback);
    }

    /// <summary>
    /// Tags fill from index 0: In_Band (any deck), New, then No_Soul.
    /// </summary>
    protected override void CheckStatusTags()
    {
        base.CheckStatusTags();

        // At most three tags are written, so tagAnimation's arrays need room for three.
        int countTag = 0;
        isInBand = false;

        if (Value.Decks.Count > 0)
        {
            GUITagStatusType type = GUITagStatusType.In_Band;
            tagAnimation.tags[countTag] = type;
            tagAnimation.spriteNames[countTag] = tagAnimation.getTagSpriteName(type);
            // IsInBand reports any deck membership found here.
            isInBand = true;
            countTag++;
        }

        if (Value.IsNew)
        {
            GUITagStatusType type = GUITagStatusType.New;
            tagAnimation.tags[countTag] = type;
            tagAnimation.spriteNames[countTag] = tagAnimation.getTagSpriteName(type);
            countTag++;
        }

        if (Value.IsDurabilityEmpty)
        {
            GUITagStatusType type = GUITagStatusType.No_Soul;
            tagAnimation.tags[countTag] = type;
            tagAnimation.spriteNames[countTag] = tagAnimation.getTagSpriteName(type);
            countTag++;
        }

        tagAnimation.Play();
    }

    public void Select()
    {
        DropItem(true);
        // Tags stop while selected so they do not cycle over the greyed slot. CancelSelected plays
        // them again.
        tagAnimation.Stop();
        coinSprite.gameObject.SetActive(true);
        isOnSelecting = true;
    }

    public void CancelSelected()
    {
        DropItem(false);
        coinSprite.gameObject.SetActive(false);
        tagAnimation.Play();
        isOnSelecting = false;
    }

    /// <summary>
    /// A phantom key slot is never lockable, so Lock and UnLocked do nothing.
    /// </summary>
    public void Lock() { }
    public void UnLocked() { }
    public bool IsLocked { get { return false; } }

    public bool IsOnSelecting { get { return isOnSelecting; } }

    public bool IsInBand { get { return isInBand; } }

    private void DropItem(bool _isDrop)
    {
        if (mWidgets == null)
        {
            // The widget list is built on the first tint and reused afterwards.
            mWidgets = new UIWidget[]
            {
                slotSprite,
                profileImage2dSprite,
                tagStatusLabel,
                tagStausSprite,
                typeGenreCircleSprite,
                typeGenreSprite,
                levelLabel,
            };
        }

        Color color = _isDrop ? Color.gray : Color.white;
        foreach (UIWidget _widget in mWidgets)
        {
            _widget.color = color;
        }

        // The coin stays white against the greyed widgets.
        coinSprite.color = Color.white;
    }
}
