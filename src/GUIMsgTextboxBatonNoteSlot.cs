/*
 * Fills a baton slot in a message text box and marks it with an In_Band tag when the baton belongs
 * to a deck. SetValueOnBatonSlot sets the base value, hooks the profile image press to onPressed,
 * stores the deck number and then rebuilds the tag, which also updates IsInBand.
 */
using System;
using UnityEngine;

public class GUIMsgTextboxBatonNoteSlot : GUIBatonBaseNoteSlotInfo
{
    private GUIPressImageOnStable2D btnImagePress;     //이미지에 부착된 버튼 동작스크립트

    private int mDeck;

    public Action<Baton> onPressed;   //events

    public void SetValueOnBatonSlot(Baton _baton, Sprite _image, int _deck)
    {
        SetValue(_baton, _image);
        SetValueOnImageButton();

        // Stored before CheckStatusTag because the tag check reads mDeck.
        mDeck = _deck;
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

        // Plain assignment replaces any earlier handler, so calling SetValueOnBatonSlot again does
        // not stack press callbacks.
        btnImagePress.onPressed = () =>
        {
            OnImagePress();
        };
    }

    private bool isInBand;
    public bool IsInBand
    {
        get { return isInBand; }
    }
    protected override void CheckStatusTag()
    {
        if (tagAnimation == null)
        {
            tagAnimation = gameObject.GetComponent<GUITagStatusAnimation>();
            if (tagAnimation == null)
            {
                tagAnimation = gameObject.AddComponent<GUITagStatusAnimation>();
            }
            tagAnimation.InitSet(tagStatusSprite, tagStatusLabel);
        }

        tagAnimation.Clear();
        isInBand = false;
        int arrCnt = 0;

        // Zero means no deck filter, so membership in any deck counts; otherwise only the given
        // deck counts, e.g. Decks {2,3} gives the tag for mDeck 2 but not for mDeck 1.
        if (mDeck != 0)
        {
            if (Value.Decks.Count > 0 && Value.Decks.Contains(mDeck))
            {
                var tag = GUITagStatusType.In_Band;
                tagAnimation.tags[arrCnt] = tag;
                tagAnimation.spriteNames[arrCnt] = tagAnimation.getTagSpriteName(tag);
                isInBand = true;
                arrCnt++;
            }

        }
        else
        {
            if (Value.Decks.Count > 0)
            {
                var tag = GUITagStatusType.In_Band;
                tagAnimation.tags[arrCnt] = tag;
                tagAnimation.spriteNames[arrCnt] = tagAnimation.getTagSpriteName(tag);
                isInBand = true;
                arrCnt++;
            }
        }

        tagAnimation.Play();
    }
    public void AllowClick(bool _isAllow)
    {
        // btnImagePress is only looked up in SetValueOnImageButton, so before the first
        // SetValueOnBatonSlot this call does nothing.
        if (btnImagePress != null)
        {
            btnImagePress.AllowClick(_isAllow);
        }
    }

}
