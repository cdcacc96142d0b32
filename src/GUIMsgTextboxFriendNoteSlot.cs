/*
 * Fills a friend slot in a message text box and forwards presses on its profile image to onPressed
 * with the shown FriendData; SetValueOnFriendNoteSlot must run first so the image button is found
 * and hooked.
 */
using System;
using UnityEngine;

public class GUIMsgTextboxFriendNoteSlot : GUIFriendBaseNoteSlotInfo
{
    private GUIPressImageOnStable2D btnImagePress;     //이미지에 부착된 버튼 동작스크립트

    public Action<FriendData> onPressed;   //events

    public void SetValueOnFriendNoteSlot(FriendData _friend, Sprite _image)
    {
        SetValue(_friend, _image);
        SetValueOnImageButton();
    }

    private void OnImagePress()     //image button 클릭 시 처리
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
            btnImagePress = profileImage2dSprite.GetComponent<GUIPressImageOnStable2D>();
        }

        btnImagePress.onPressed = () =>
        {
            OnImagePress();
        };
    }

    public void AllowClick(bool _isAllow)
    {
        // Null until the first SetValueOnFriendNoteSlot, in which case the call is ignored.
        if (btnImagePress != null)
        {
            btnImagePress.AllowClick(_isAllow);
        }
    }

}
