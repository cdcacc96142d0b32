/*
 * Shows one musician in the hall grid, passing clicks and image presses up to the panel through
 * onClicked and onPressed only while clicks are allowed. SetValueOnMusicianSlot fills the base
 * display and picks the under-data from the saved sort key. It also wires the image press and
 * locks the slot when the character has no gallery entry. Locking and selection both tint the same
 * widgets gray or white, so whichever of them ran last decides the color. Bookmark display is
 * always suppressed.
 */
using System;
using UnityEngine;

public class GUIMoreShowViewHallMusicianSlot : GUICharacterBaseSlotNumerousInfo, GUIIButton
{
    private bool isAllowClick;
    private TweenScale mScaler;
    private GUIPressImageOnScrollView btnImagePress;

    private bool isOnSelecting;
    private bool isLocked;
    public Action<GUIMoreShowViewHallMusicianSlot> onClicked;
    public Action<Character> onPressed;

    private UIWidget[] mWidgets;

    public TweenScale Scaler
    {
        get { return this.mScaler; }
    }

    #region Action
    /// <summary>
    /// SetValueOnImageButton reads Value, so it runs after SetValue; the lock state is re-evaluated
    /// each time the panel refills the slot.
    /// </summary>
    public void SetValueOnMusicianSlot(Character _character, Sprite _image, UIPanel _view)
    {
        SetValue(_character, _image, _view);
        GUISortFilterTypes filter = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Musician_HallOfOrc_Sort_Key);
        DisplayUnderData(filter, _character);
        SetValueOnImageButton();
        if (mScaler == null)
        {
            mScaler = GetComponent<TweenScale>();
        }

        if (!InventoryFactory.Instance.Get().GalleryExists(_character.Details))
        {
            Lock();
        }
        else
        {
            UnLocked();
        }
    }

    #region Event Function
    private void OnClick()
    {
        if (isAllowClick && onClicked != null)
        {
            onClicked(this);
        }
    }

    private void OnImagePress()
    {
        if(isAllowClick && onPressed != null)
        {
            onPressed(Value);
        }
    }

    /// <summary>
    /// The press component gets the same flag, so long presses follow the same rule as clicks.
    /// </summary>
    public void AllowClick(bool _isAllow)
    {
        isAllowClick = _isAllow;

        if (btnImagePress != null)
        {
            btnImagePress.AllowClick(_isAllow);
        }
    }
    #endregion
    #endregion
    #region Data-Setting

    protected override void SetLevel(Character _character)
    { }

    /// <summary>
    /// Always reports false, and setting any value only hides the bookmark sprite.
    /// </summary>
    public override bool IsBookmark
    {
        get
        {
            return false;
        }
        set
        {
            bookmarkSprite.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// After the base display, the reputation panel is hidden and the default panel shows the
    /// character's uid.
    /// </summary>
    protected override void DisplayUnderData(GUISortFilterTypes _filter, Character _character)
    {
        base.DisplayUnderData(_filter, _character);
        reputationUnderPanels.gameObject.SetActive(false);
        displayLabel.text = _character.Details.uid.ToString();
        defaultUnderPanels.gameObject.SetActive(true);
    }
    protected override void ResetToBegin()
    {
    }

    /// <summary>
    /// The press component is fetched and initialised once; its handler is set only when the slot
    /// holds a value.
    /// </summary>
    private void SetValueOnImageButton()
    {
        if (btnImagePress == null)
        {
            btnImagePress = gameObject.GetComponent<GUIPressImageOnScrollView>();
            btnImagePress.Init();
        }

        if (Value != null)
        {
            btnImagePress.onPressed = OnImagePress;
        }
        else
        {
            btnImagePress.onPressed = null;
        }
    }
    #endregion

    #region Animation
    /// <summary>
    /// Clears earlier finish callbacks, then replays the scale tween from its start, so only the
    /// newest callback fires.
    /// </summary>
    public void PlayButtonScaleOnTween(System.Action _callback = null)
    {
        if (mScaler.onFinished.Count > 0)
        {
            mScaler.onFinished.Clear();
        }

        EventDelegate.Callback onFinishedCallback = () =>
        {
            if (_callback != null)
            {
                _callback();
            }
        };
        
        mScaler.enabled = true;
        mScaler.ResetToBeginning();

        mScaler.AddOnFinished(onFinishedCallback);
    }
    #endregion

    #region State+Animation
    public void Select()
    {
        DropItem(true);
        isOnSelecting = true;
    }

    public void CancelSelected()
    {
        DropItem(false);
        isOnSelecting = false;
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

    public bool IsLocked
    {
        get { return this.isLocked; }
    }

    public bool IsOnSelecting
    {
        get { return this.isOnSelecting; }
    }

    /// <summary>
    /// The widget array is built once on first use; true tints every widget gray and false tints it
    /// white.
    /// </summary>
    private void DropItem(bool _isDrop)
    {
        if (mWidgets == null)
        {
            mWidgets = new UIWidget[]
            {
                slotSprite, profileImage2dSprite, tagStatusLabel,
                tagStausSprite, typeGenreCircleSprite, typeGenreSprite
            };
        }

        if (_isDrop)
        {
            foreach (UIWidget widget in mWidgets)
            {
                widget.color = Color.gray;
            }
        }
        else
        {
            foreach (UIWidget widget in mWidgets)
            {
                widget.color = Color.white;
            }
        }
    }
    #endregion
}
