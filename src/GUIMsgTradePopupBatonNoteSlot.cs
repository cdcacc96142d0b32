/*
 * Shows a baton in a trade popup with its stats and option values hidden behind question marks,
 * forwarding image presses to onPressed. SetValueOnBatonSlot runs setup, the placeholder stats,
 * the placeholder option text and then the tag rebuild, which adds an Option tag when the baton
 * has a fixed option or any options.
 */
using System;
using UnityEngine;

public class GUIMsgTradePopupBatonNoteSlot : GUIBatonBaseNoteSlotInfo
{
    private GUIPressImageOnStable2D btnImagePress;     //이미지에 부착된 버튼 동작스크립트

    public Action<Baton> onPressed;   //events

    public void SetValueOnBatonSlot(Baton _baton, Sprite _image)
    {
        SetValue(_baton, _image);
        SetValueOnImageButton();
        SetStatInfo(_baton);
        // SetOption runs before CheckStatusTag, so BatonOption, which receives optionLabel, is
        // called after the placeholder text is written.
        SetOption(_baton);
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

    protected override void SetStatInfo(Baton _baton)
    {
        // The override ignores _baton and writes placeholders, so no real stat reaches the popup.
        hpLabel.text = "?";
        recLabel.text = "?";
        atkLabel.text = "?";
        criLabel.text = "?";
        reputationLabel.text = "?";
    }

    protected override void SetOption(Baton _baton)
    {
        optionLabel.text = "(? OPTION)";
        // Activated here regardless of the baton, so the placeholder is shown even when no Option
        // tag follows.
        optionLabel.gameObject.SetActive(true);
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
        int arrCnt = 0;

        // A fixed option gives the tag even when Options is empty; otherwise at least one entry in
        // Options is needed.
        if (Value.HasFixedOption)
        {
            tagAnimation.BatonOption(Value, optionLabel);
            var tag = GUITagStatusType.Option;
            tagAnimation.tags[arrCnt] = tag;
            tagAnimation.spriteNames[arrCnt] = tagAnimation.getTagSpriteName(tag);
            arrCnt++;
        }
        else
        {
            if (Value.Options.Length > 0)
            {
                tagAnimation.BatonOption(Value, optionLabel);
                var tag = GUITagStatusType.Option;
                tagAnimation.tags[arrCnt] = tag;
                tagAnimation.spriteNames[arrCnt] = tagAnimation.getTagSpriteName(tag);
                arrCnt++;
            }
        }

        tagAnimation.Play();
    }

    public void AllowClick(bool _isAllow)
    {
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
}
