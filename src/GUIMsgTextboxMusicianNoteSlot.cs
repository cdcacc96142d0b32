/*
 * Fills a musician slot in a message text box: SetValueOnMusicianSlot sets the base value, hooks
 * the profile image press to onPressed, stores the deck and rebuilds the status tags. The tags
 * show Feat when this character equals the one DataManager returns as shared, and In_Band for deck
 * membership, and the same checks set IsOnFeat and IsInBand. At maximum level the level label is
 * recolored by instrument type.
 */
using System;
using UnityEngine;

public class GUIMsgTextboxMusicianNoteSlot : GUICharacterBaseNoteSlotInfo
{
    private GUIPressImageOnStable2D btnImagePress;     //이미지에 부착된 버튼 동작스크립트

    private bool isInBand;
    private bool isOnFeat;
    private int mDeck;

    public Action<Character> onPressed;   //events

    public void SetValueOnMusicianSlot(Character _character, Sprite _image, int _deck)
    {
        SetValue(_character, _image);
        SetValueOnImageButton();

        // Must be set before CheckStatusTag, which reads it.
        this.mDeck = _deck;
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

        // Assignment rather than += so repeated setup keeps a single handler.
        btnImagePress.onPressed = () =>
        {
            OnImagePress();
        };
    }

    public void AllowClick(bool _isAllow)
    {
        if (btnImagePress != null)
        {
            btnImagePress.AllowClick(_isAllow);
        }
    }

    protected override void SetLevel(Character _character)
    {
        base.SetLevel(_character);

        // Runs after the base level display, so the instrument color is the last color written to
        // levelLabel.
        if (_character.IsLevelMax)
        {   //레벨 max일 경우 무슨 악기인지에 따라 이펙트 변경
            GUISpriteNameResident uiNameResident = GUISpriteNameResident.Instance;

            switch (_character.MusicianType)
            {
                case MusicalInstrument.String:
                    levelLabel.color = uiNameResident.Color_String;
                    break;
                case MusicalInstrument.Keyboard:
                    levelLabel.color = uiNameResident.Color_Keyboard;
                    break;
                case MusicalInstrument.Wind:
                    levelLabel.color = uiNameResident.Color_Wind;
                    break;
                case MusicalInstrument.Percussion:
                    levelLabel.color = uiNameResident.Color_Percussion;
                    break;
                case MusicalInstrument.Mystery:
                    levelLabel.color = uiNameResident.Color_Mystery;
                    break;
                // An instrument type not listed here throws, so a new MusicalInstrument value
                // needs its own case.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    protected override void CheckStatusTag()
    {
        // The tag component is found or added once and reused on later calls.
        if (tagAnimation == null)
        {
            tagAnimation = gameObject.GetComponent<GUITagStatusAnimation>();
            if (tagAnimation == null)
            {
                tagAnimation = gameObject.AddComponent<GUITagStatusAnimation>();
            }
            tagAnimation.tagSprite = tagStatusSprite;
            tagAnimation.statusLabel = tagStatusLabel;
        }

        // Clear resets the previous tags; arrCnt is the next free index in tags and spriteNames,
        // so Feat, when present, takes index 0 and In_Band index 1.
        tagAnimation.Clear();
        int arrCnt = 0;

        isInBand = false;
        isOnFeat = false;
        Character featChar = DynamicSingleton<DataManager>.Instance.GetSharedCharacter();
        if (featChar != null && featChar.Equals(Value))
        {
            var tag = GUITagStatusType.Feat;
            tagAnimation.tags[arrCnt] = tag;
            tagAnimation.spriteNames[arrCnt] = tagAnimation.getTagSpriteName(tag);
            isOnFeat = true;
            arrCnt++;
        }

        // Zero accepts any deck; a nonzero deck must be in Value.Decks, e.g. Decks {4} gives the
        // tag for mDeck 4 or 0 but not for 5.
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

    public bool IsInBand
    {
        get { return isInBand; }
    }
    public bool IsOnFeat
    {
        get { return isOnFeat; }
    }
}
