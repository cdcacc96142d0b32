/*
 * Shows a musician in a trade popup and forwards presses on its profile image to onPressed with
 * the shown Character. It takes no deck, and its status check only hides the tag sprite rather
 * than building any tags.
 */
using System;
using UnityEngine;

public class GUIMsgTradePopupMusicianNoteSlot : GUICharacterBaseNoteSlotInfo
{
    private GUIPressImageOnStable2D btnImagePress;     //이미지에 부착된 버튼 동작스크립트

    public Action<Character> onPressed;   //events

    public void SetValueOnMusicianSlot(Character _character, Sprite _image)
    {
        SetValue(_character, _image);
        SetValueOnImageButton();
        CheckStatusTag();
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
        // Ignored until SetValueOnMusicianSlot has found the image button.
        if (btnImagePress != null)
        {
            btnImagePress.AllowClick(_isAllow);
        }
    }

    bool isInBand;
    public bool IsInBand
    {
        get { return isInBand; }
    }

    bool isOnFeat;
    public bool IsOnFeat
    {
        get { return isOnFeat; }
    }

    protected override void CheckStatusTag()
    {
        // The override hides the tag sprite and builds no tags, so no Feat or In_Band marker is
        // displayed for this slot.
        tagStatusSprite.gameObject.SetActive(false);
    }
}
