/*
 * Fills a phantom key slot in a message text box, forwarding image presses to onPressed and
 * showing status tags. SetValueOnPhantomkeySlot stores the deck before CheckStatusTag so the band
 * check uses it. Tags are No_Soul when durability is empty and In_Band for deck membership; only
 * the latter sets IsInBand.
 */
using System;
using UnityEngine;

public class GUIMsgTextboxPhantomkeyNoteSlot : GUIPhantomkeyBaseNoteSlotInfo
{
    private GUIPressImageOnStable2D btnImagePress;    // 이미지에 부착된 버튼 동작스크립트
    private int mDeck;

    public Action<PhantomKey> onPressed;    // events

    public void SetValueOnPhantomkeySlot(PhantomKey _phantomkey, Sprite _image, int _deck)
    {
        SetValue(_phantomkey, _image);
        SetValueOnImageButton();

        mDeck = _deck;
        CheckStatusTag();
    }

    private void OnImagePress()     // image button 클릭 시 처리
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

        // Replaces the previous handler so each setup leaves one callback.
        btnImagePress.onPressed = () =>
        {
            OnImagePress();
        };
    }



    public void AllowClick(bool _isAllow)
    {
        // Stays null until the first SetValueOnPhantomkeySlot, so earlier calls are ignored.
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

        // Tags are rebuilt from index 0 on every call; arrCnt counts the filled entries.
        tagAnimation.Clear();
        isInBand = false;
        int arrCnt = 0;

        // Checked first, so when both conditions hold No_Soul sits at index 0 and In_Band at index
        // 1.
        if (Value.IsDurabilityEmpty)
        {
            var tag = GUITagStatusType.No_Soul;
            tagAnimation.tags[arrCnt] = tag;
            tagAnimation.spriteNames[arrCnt] = tagAnimation.getTagSpriteName(tag);
            arrCnt++;
        }

        // A deck of zero means any deck membership counts; otherwise Value.Decks must contain
        // mDeck, e.g. Decks {1,2} with mDeck 3 gives no band tag.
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

}
