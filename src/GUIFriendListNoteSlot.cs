/*
 * Shows one friend row in the list and reports image clicks and presses through the onClicked and
 * onPressed callbacks. The owning panel reads Mover for its slide tweens and calls AllowClick to
 * gate input. The same TweenScale component plays both the press feedback and the shrink used when
 * a friend is removed.
 */
using System;
using UnityEngine;

/// <summary>
/// ----- Class for <see cref="GUIFriendListNoteSlot"/> -----
/// </summary>

public class GUIFriendListNoteSlot : GUIFriendBaseNoteSlotNumerousInfo, GUIIButton
{
	/// <summary>
	/// Settings copied onto the shared scaler when the removal tween plays.
	/// </summary>
	public GUIScaleOnceValue removeVal;

	private GUIPressImageOnScrollView btnImagePress;

	private TweenPosition mMover;

	private TweenScale mScaler;

	/// <summary>
	/// Starts false, so the slot ignores clicks until its owner enables them.
	/// </summary>
	private bool isAllowClick;

	private bool isOnSelecting;

	private bool isLocked;

	public bool IsLocked
	{
		get
		{
			return isLocked;
		}
	}

	public bool IsOnSelecting
	{
		get
		{
			return isOnSelecting;
		}
	}

	public TweenPosition Mover
	{
		get
		{
			return mMover;
		}
	}

	public Action<GUIFriendListNoteSlot> onClicked;

	public Action<FriendData> onPressed;

	/// <summary>
	/// Sets the value on friend slot.
	/// </summary>
	/// <param name="_friend">Friend.</param>
	/// <param name="_image">Image.</param>
	/// <param name="_view">View.</param>
	public void SetValueOnFriendSlot(FriendData _friend, Sprite _image, UIPanel _view, bool isNewFriendRequest=false)
	{
		// Scale is reset to one first, since a previous removal tween may have shrunk this slot.
		// The tween components are looked up once, on the first call.
		ResetToBegin();
		SetValue(_friend, _image, _view);
		if (mScaler == null)
		{
			mScaler = gameObject.GetComponent<TweenScale>();
		}
		if (mMover == null)
		{
			mMover = GetComponent<TweenPosition>();
		}
		bookmarkSprite.gameObject.SetActive(false);
		SetValueOnImageButton();

        // Check if it is a new friend request
        if (isNewFriendRequest)
        {
            if (tagAnimation != null)
                tagAnimation.Stop();
            CheckStatusTag();
        }
	}

	private void OnClick()
	{
		if (isAllowClick && onClicked != null)
		{
			onClicked(this);
		}
	}

	private void OnImagePress()
	{
		if (onPressed != null)
		{
			onPressed(Value);
		}
	}

	private void SetValueOnImageButton()
	{
		if (btnImagePress == null)
		{
			// The press component is set up once with the enclosing scroll view. Its handlers are
			// reassigned on every call because the slot can be refilled with another friend.
			UIScrollView scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
			btnImagePress = profileImage2dSprite.gameObject.GetComponent<GUIPressImageOnScrollView>();
			btnImagePress.Init(scrollView);
		}
		btnImagePress.onClicked = delegate
		{
			OnClick();
		};
		// The long-press profile action is wired only when the friend has shared data.
		if (Value.shared != null)
		{
			btnImagePress.onPressed = delegate
			{
				OnImagePress();
			};
		}
		else
		{
			btnImagePress.onPressed = null;
		}
	}

	protected override void ResetToBegin()
	{
		base.ResetToBegin();
		base.transform.localScale = Vector3.one;
	}

	public void AllowClick(bool _isAllow)
	{
		isAllowClick = _isAllow;
		if (btnImagePress != null)
		{
			btnImagePress.AllowClick(_isAllow);
		}
	}

	public bool VerifyIsInVisibility(UIPanel _panel)
	{
		// A slot counts as visible only if it is active and its sprite lies inside the panel's
		// clipped area.
		bool result = base.gameObject.activeSelf && _panel.IsVisible(slotSprite);
		return result;
	}

	public void PlayButtonScaleOnTween(Action _callback = null)
	{
		// This tween uses whatever from, to and timing the scaler currently holds; a removal
		// overwrites these values.
		if (mScaler.onFinished.Count > 0)
		{
			mScaler.onFinished.Clear();
		}
		EventDelegate.Callback callback = delegate
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		mScaler.enabled = true;
		mScaler.ResetToBeginning();
		mScaler.AddOnFinished(callback);
	}

	public void Select()
	{
		isOnSelecting = true;
		if (tagAnimation != null)
		{
			tagAnimation.Stop();
		}
	}

	public void CancelSelected()
	{
		isOnSelecting = false;
		if (tagAnimation != null)
		{
			tagAnimation.Play();
		}
	}

	public void Lock()
	{
	}

	public void UnLocked()
	{
	}

    protected override void CheckStatusTag()
    {
        base.CheckStatusTag();
        int tagIndex = 0;
        // The first tag is forced to the New status before the animation plays.
        tagAnimation.tags[tagIndex] = GUITagStatusType.New;
        tagAnimation.spriteNames[tagIndex] = tagAnimation.getTagSpriteName(GUITagStatusType.New);
        tagIndex++;
        tagAnimation.Play();
    }

	/// <summary>
	/// Removes the item.
	/// </summary>
	public void RemoveItem(Action _callback = null)
	{
		PlayRemoveScaleOnTween(delegate
		{
			// The slot is deactivated once it has shrunk, but it stays in its owner's array.
			transform.gameObject.SetActive(false);
			if (_callback != null)
			{
				_callback();
			}
		});
	}

	private void PlayRemoveScaleOnTween(Action _callback = null)
	{
		if (mScaler.onFinished.Count > 0)
		{
			mScaler.onFinished.Clear();
		}
		EventDelegate.Callback callback = delegate
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		mScaler.style = removeVal.style;
		mScaler.duration = removeVal.duration;
		mScaler.delay = removeVal.delay;
		mScaler.animationCurve = removeVal.curve;
		mScaler.from = removeVal.from;
		mScaler.to = removeVal.to;
		mScaler.enabled = true;
		mScaler.ResetToBeginning();
		// SetOnFinished replaces any earlier listener on the scaler.
		mScaler.SetOnFinished(callback);
	}
}
