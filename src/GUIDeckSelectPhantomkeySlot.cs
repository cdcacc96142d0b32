using System;
using UnityEngine;

/// <summary>
/// One grid cell. It shows either a phantom key or the empty "none" choice.
/// </summary>
public class GUIDeckSelectPhantomkeySlot : GUIPhantomkeyBaseSlotNumerousInfo
{
    private bool isAllowClick;
    private TweenScale mScaler;
    private GUIPressImageOnScrollView btnImagePress;

    private bool isInBand;
    private bool isEmptySlot;

    public Action<GUIDeckSelectPhantomkeySlot> onClicked;
    public Action<PhantomKey> onPressed;

    public void SetValueOnPhantomkeySlot(PhantomKey _phantomkey, Sprite _image, UIPanel _view)
    {
        // The reset runs first because slots are reused across sorts, so flags and visuals from
        // the previous card must be cleared.
        ResetToBegin();

        if (_phantomkey != null)
        {
            SetValue(_phantomkey, _image, _view);

            // The saved sort key also chooses what is displayed under the card, so it must be
            // stored before slots are refilled.
            GUISortFilterTypes filter = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Phantomkey_Deck_Sort_Key);
            DisplayUnderData(filter, _phantomkey);

            // The tag animation is created lazily once. Reused slots stop it and clear it instead,
            // so tags from the previous card don't linger.
            if (tagAnimation == null)
            {
                tagAnimation = GetComponent<GUITagStatusAnimation>();
                if (tagAnimation == null)
                {
                    tagAnimation = gameObject.AddComponent<GUITagStatusAnimation>();
                }

                tagAnimation.tagSprite = tagStausSprite;
                tagAnimation.statusLabel = tagStatusLabel;
            }
            else
            {
                tagAnimation.Stop();
                tagAnimation.Clear();
            }

            CheckStatusTags();
        }
        else
        {
            // The key is cleared explicitly so that Value reads null, which SetValueOnImageButton
            // relies on to disable press.
            mPhantomkey = null;
            SetValue(_view);
            SetValueOnEmptySlot();
        }

        SetValueOnImageButton();

        if (mScaler == null)
        {
            mScaler = GetComponent<TweenScale>();
        }
    }

    private void OnClick()
    {
        if (!isAllowClick)
        {
            return;
        }

        if (onClicked != null)
        {
            onClicked(this);
        }
    }

    private void OnImagePress()
    {
        if (!isAllowClick)
        {
            return;
        }

        if (onPressed != null)
        {
            onPressed(Value);
        }
    }

    public void AllowClick(bool _isAllow)
    {
        isAllowClick = _isAllow;

        if (btnImagePress != null)
        {
            btnImagePress.AllowClick(_isAllow);
        }
    }

    protected override void DisplayUnderData(GUISortFilterTypes _filter, PhantomKey _phantomkey)
    {
        base.DisplayUnderData(_filter, _phantomkey);
    }

    private void SetValueOnImageButton()
    {
        if (btnImagePress == null)
        {
            btnImagePress = gameObject.GetComponent<GUIPressImageOnScrollView>();
            // This assumes the prefab carries GUIPressImageOnScrollView. Init runs once, on first
            // fetch.
            btnImagePress.Init();
        }

        // Long-pressing the empty slot does nothing because it has no card to preview.
        if (Value != null)
        {
            btnImagePress.onPressed = OnImagePress;
        }
        else
        {
            btnImagePress.onPressed = null;
        }
    }

    private void SetValueOnEmptySlot()
    {
        bookmarkSprite.gameObject.SetActive(false);
        profileImage2dSprite.sprite2D = null;
        profileImage2dSprite.enabled = false;
        noneProfileSprite.gameObject.SetActive(true);
        displayLabel.text = "none";

        defaultUnderPanels.gameObject.SetActive(true);
        reputationUnderPanels.gameObject.SetActive(false);

        typeGenreCircleSprite.gameObject.SetActive(false);
        levelLabel.text = string.Empty;

        isEmptySlot = true;
    }

    protected override void ResetToBegin()
    {
        isInBand = false;
        isEmptySlot = false;

        profileImage2dSprite.enabled = true;
        noneProfileSprite.gameObject.SetActive(false);

        reputationUnderPanels.gameObject.SetActive(false);
        typeGenreCircleSprite.gameObject.SetActive(true);
    }

    /// <summary>
    /// The callback fires when the scale tween ends. Earlier callbacks are dropped, so a repeated
    /// tap triggers only one action.
    /// </summary>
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

    protected override void CheckStatusTags()
    {
        base.CheckStatusTags();

        // countTag packs the shown tags at the front of the arrays: a card that is both in the
        // band and out of soul uses indices 0 and 1.
        int countTag = 0;
        isInBand = false;

        // In_Band is set from the deck the scene loader currently has selected, not from any
        // stored deck field.
        if(Value.Decks.Count > 0 && Value.Decks.Contains(DynamicSingleton<SceneLoader>.Instance.SelectedDeck))
        {
            GUITagStatusType type = GUITagStatusType.In_Band;

            tagAnimation.tags[countTag] = type;
            tagAnimation.spriteNames[countTag] = tagAnimation.getTagSpriteName(type);
            isInBand = true;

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

    public bool IsInBand
    {
        get
        {
            return isInBand;
        }
    }

    public bool IsEmptySlot
    {
        get
        {
            return isEmptySlot;
        }
    }
}
