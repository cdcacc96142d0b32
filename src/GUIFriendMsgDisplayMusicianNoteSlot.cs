/*
 * Fills the base friend slot with a friend and image, hides the bookmark, and wires a press on the
 * profile image to raise onPressed with the friend only when that friend has shared data.
 */
using UnityEngine;

public class GUIFriendMsgDisplayMusicianNoteSlot : GUIFriendBaseNoteSlotInfo
{
	public System.Action<FriendData> onPressed;

	private GUIPressImageOnStable2D btnImagePress;

	// ----------------------------------------------------- //
	// GUI API //
	//------------------------------------------------------//

	public void SetValueOnFriendSlot(FriendData _friend, Sprite _image)
	{
		base.SetValue(_friend,_image);
		bookmarkSprite.gameObject.SetActive(false);
		SetValueOnImageButton();
	}

	// ----------------------------------------------------- //
	// Call Back Function //
	//------------------------------------------------------//

	private void OnImagePress()
	{ 
		if (onPressed != null)
		{ 
			onPressed(Value); 
		}
	}
	
	// ----------------------------------------------------- //
	// Private  Function //
	//------------------------------------------------------//
	private void SetValueOnImageButton()
	{
		// component //
		UIDragScrollView dragScrollView;
		
		// perpare componnt / value //
		dragScrollView = gameObject.GetComponent<UIDragScrollView>();
		// Without a UIDragScrollView nothing is wired and btnImagePress stays unset, so AllowClick
		// then does nothing.
		if (dragScrollView == null) 
		{ 
			return; 
		}

		if (btnImagePress == null)
		{
			// Init runs once, on the first wiring; later calls only swap the handler.
			btnImagePress = profileImage2dSprite.gameObject.GetComponent<GUIPressImageOnStable2D>();
			btnImagePress.Init();
		}
		
		if (Value.shared != null)
		{
			btnImagePress.onPressed = OnImagePress;
		}
		else
		{
			btnImagePress.onPressed = null;
		}
	}


	public void AllowClick(bool _isAllow)
	{
		if (btnImagePress != null)
		{
			btnImagePress.AllowClick(_isAllow);
		}
	}

	public bool VerifyIsInvisibility(UIPanel _panel)
	{
		// True only when this object is itself active and the panel reports slotSprite as visible.
		bool mIsIvisble =  gameObject.activeSelf && _panel.IsVisible(slotSprite);
		return mIsIvisble;
	}
}
