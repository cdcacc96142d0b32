/*
 * Wraps a phantom key entry in a sacrifice-list slot. The owner passes the key and image to the
 * base class Init, enables input with AllowClick, and then receives either the slot itself on a
 * click or its key on a press. Select and CancelSelected switch the highlight sprite and the
 * selection flag together.
 */
using System;
using UnityEngine;

public class GUISacrificePhantomkeyItemSlot : GUIBaseSacrificeItemInfo, GUIIButton
{
	public UISprite selectSprite;

	private bool isAllowClick;
	private bool isOnSelecting;

	public Action<GUISacrificePhantomkeyItemSlot> onClicked;
	public Action<PhantomKey> onPressed;

	public void SetValueOnSacrificeItemSlot(PhantomKey _phantomkey, Sprite _image)
    {
        Init(_phantomkey, _image);
    }

    void OnClick()
    {
        if (isAllowClick)
        {
            if (onClicked != null)
                onClicked(this);
        }
    }

    void OnItemPress()
    {
        if (isAllowClick)
        {
            if (onPressed != null)
                onPressed(Phantomkey);
        }
    }

	public void Select()
	{
		// The flag guard turns repeated calls into no-ops, which keeps the sprite and
		// isOnSelecting in step.
		if(!isOnSelecting)
		{
			selectSprite.gameObject.SetActive(true);
			isOnSelecting = true;
		}
	}

	public void CancelSelected()
	{
		if(isOnSelecting)
		{
			selectSprite.gameObject.SetActive(false);
			isOnSelecting = false;
		}
	}

	public bool RecheckOnGoodSlotSelected(PhantomKey _phantomkey)
	{
		// A null key, or one that does not Equals this slot's key, returns false and leaves the
		// highlight as it is; only a match selects the slot.
		if(_phantomkey != null)
		{
			if(_phantomkey.Equals(Phantomkey))
			{
				Select();
				return true;
			}
			else
			{
                return false;
            }
		}
		else
        {
            return false;
        }
	}

	public void AllowClick(bool _isAllow) { isAllowClick = _isAllow; }

	public void Lock()
    {
        //do nothing
    }

	public void UnLocked()
    {
        //do nothing
    }

	public bool IsLocked { get { return false; } }
	
	public bool IsOnSelecting { get { return isOnSelecting; } }
}
