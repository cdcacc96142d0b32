/*
 * Fills a detailed character slot from a Character: profile image, formatted stats, name, skill
 * text, instrument and genre sprites, level and bookmark. When the character is at max level,
 * PlayLevelMaxAlpha arms a blink that Update runs every frame. The blink fades both level labels
 * along a curve, alternates their colour each cycle and swaps their text between the level numbers
 * and "LV.MAX". StopLevelMaxAlpha ends the blink and restores the default colour.
 */
using UnityEngine;

[RequireComponent(typeof(GUITagStatusAnimation))]
public class GUICharacterBaseNoteSlotInfo : GUIBaseSlotInformation<Character>
{
    public UISprite slotSprite;
    public UISprite auraSlotSprite;
    public UISprite trueSlotSprite;
    public UISprite topTrueSlotSprite;
    public UILabel nameLabel;
    public UI2DSprite profileImage2dSprite;
    public UISprite bookmarkSprite;

    public UISprite typeGenreCircleSprite;
    public UISprite typeGenreSprite;

    public UILabel hpLabel;
    public UILabel atkLabel;
    public UILabel recLabel;
    public UILabel criLabel;
    public UILabel reputationLabel;
    public UILabel levelLabel;
    public UILabel maxLevelLabel;
    public UISprite skillDotSprite;

    public UILabel skillDescriptionLabel;

    public Transform tagSelect;
    public UISprite tagStatusSprite;
    public UILabel tagStatusLabel;

    public UISprite noneProfileSprite;
    public Transform statInfoPanels;
    public Transform emptyInfoPanels;
    public UILabel emptyMessageLabel;

    public InnerLevelMaxAlphaValue levelMaxVal;
    [System.Serializable]
    public class InnerLevelMaxAlphaValue
    {
        public float delay;
        [Range(0f, 1f)]
        public float from;
        [Range(0f, 1f)]
        public float toggle = 1f;
        /// <summary>
        /// Colour used on every second cycle, and the colour restored when the blink stops.
        /// </summary>
        public Color toggleDefault = Color.black;
        public float duration = 1.35f;
        public AnimationCurve curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        /// <summary>
        /// Once stops the blink at the end of its first cycle; any other style keeps cycling.
        /// </summary>
        public UITweener.Style style = UITweener.Style.Loop;
        [Range(0f, 1f)]
        public float to = 1f;
    }
    protected GUITagStatusAnimation tagAnimation;
    protected Character mCharacter;

    public int maxNameTextLength = 14;
    public int profileWidth = 118;
    public int profileHeight = 118;
    public int maxSkillDescriptionTextLength = 73;
    public int frontSpace = 3;

    /// <summary>
    /// mCharacter must be assigned before IsBookmark is set, because the IsBookmark setter writes
    /// back into mCharacter. Unlike the non-note slot, this path does not call ResetToBegin, so a
    /// blink left running by an earlier character keeps its state until SetLevel restarts or stops it.
    /// </summary>
    protected override void SetValue(Character _value, Sprite _image)
    {
        mCharacter = _value;
        SetProfileImage(_image);
        SetStatInfo(_value);
        SetCharacterName(_value);
        SetSkills(_value);
        SetValueOnMusicianType(_value.MusicianType, _value.Details.IsReleasedForm);
        SetValueOnGenreType(_value.Genre);
        SetLevel(_value);
        IsBookmark = _value.IsBookmark;
    }

    public override Character Value
    {
        get
        {
            return mCharacter;
        }
    }

    public override Sprite Image
    {
        get
        {
            return profileImage2dSprite.sprite2D;
        }
    }

    protected virtual void SetProfileImage(Sprite _image)
    {
        profileImage2dSprite.sprite2D = _image;
        profileImage2dSprite.SetDimensions(profileWidth, profileHeight);
    }

    protected virtual void SetCharacterName(Character _character)
    {
        // 문자열 길이제한
        nameLabel.text = GUILimitText.Get(_character.Name, maxNameTextLength, 3).ToUpper();
    }

    protected virtual void SetStatInfo(Character _character)
    {
        // "#,0" groups thousands and drops decimals, so 12345 shows as "12,345", with the
        // separator taken from the current culture.
        hpLabel.text = _character.Hp.ToString("#,0");
        atkLabel.text = _character.Atk.ToString("#,0");
        recLabel.text = _character.Rec.ToString("#,0");
        // "P0" multiplies by 100 and rounds to a whole percent, so 0.157 shows as 16 with the
        // culture's percent sign.
        criLabel.text = _character.Critical.ToString("P0");
        reputationLabel.text = _character.Star.ToString("#,0");
    }

    protected virtual void SetLevel(Character _character)
    {
        // At max level the texts set here are set again by PlayLevelMaxAlpha, and Update later
        // swaps them.
        if (_character.IsLevelMax)
        {
            maxLevelLabel.text = string.Empty;
            levelLabel.text = "LV.MAX";
            PlayLevelMaxAlpha(_character, _character.MusicianType);
        }
        else
        {
            // Stopping only when a blink is running restores the default colour. Without this, a
            // slot reused for a lower-level character would keep blinking.
            if (isPlayLevelmax)
            {
                StopLevelMaxAlpha(_character);
            }
            // For example, level 12 of 50 shows "LV.12" and "/ 50". The blink's swap in Update
            // writes "/50" with no space.
            maxLevelLabel.text = "/ " + _character.MaxLevel.ToString("#,0");
            levelLabel.text = "LV." + _character.Level.ToString("#,0");
        }
    }

    protected virtual void SetSkills(Character _character)
    {
        string _impositionBlank = string.Empty;

        // Builds frontSpace leading spaces; the default of 3 gives "   ". A value of zero or less
        // adds none.
        for(int _loop = 0; _loop < frontSpace; ++_loop)
        {
            _impositionBlank += " ";
        }

        string _backBlank = " ";

        if (_character.HasSkill)
        {
            // The padding and the trailing space are joined to the description before it is passed
            // to GUILimitText.Get, so they are part of the text the limit applies to.
            skillDescriptionLabel.text = GUILimitText.Get(_impositionBlank + _character.Skill.Description + _backBlank, maxSkillDescriptionTextLength, 3).ToUpper();
        }
        else
        {
            skillDescriptionLabel.text = string.Empty;
        }
    }

    protected virtual void ResetToBegin()
    {
        typeGenreCircleSprite.gameObject.SetActive(true);

        noneProfileSprite.gameObject.SetActive(false);
        tagStatusSprite.gameObject.SetActive(false);
        tagSelect.gameObject.SetActive(false);
        statInfoPanels.gameObject.SetActive(true);
        emptyInfoPanels.gameObject.SetActive(false);

        // The base StopLevelMaxAlpha does not read its argument, so this also works while
        // mCharacter is still null.
        StopLevelMaxAlpha(mCharacter);
    }

    protected virtual void CheckStatusTag()
    {
    }

    protected virtual void SetValueOnMusicianType(MusicalInstrument _type, bool isRelease = false)
    {
        // The release-form overlay is enlarged to 166x166 and shown. Otherwise it is set to
        // 144x146 and hidden.
        if (isRelease)
        {
            topTrueSlotSprite.SetDimensions(166, 166);
            topTrueSlotSprite.cachedGameObject.SetActive(true);
        }
        else
        {
            topTrueSlotSprite.SetDimensions(144, 146);
            topTrueSlotSprite.cachedGameObject.SetActive(false);
        }

        // An unlisted instrument throws here. That aborts SetValue after the image, stats, name
        // and skills are filled but before the genre, level and bookmark are set.
        switch (_type)
        {
            case MusicalInstrument.String:
                nameLabel.color = Color_String;
                skillDotSprite.color = Color_String;
                trueSlotSprite.spriteName = String_Slot;
                topTrueSlotSprite.spriteName = String_Slot_Release;
                typeGenreCircleSprite.spriteName = Type_Red_Circle;
                break;
            case MusicalInstrument.Keyboard:
                nameLabel.color = Color_Keyboard;
                skillDotSprite.color = Color_Keyboard;
                trueSlotSprite.spriteName = Keyboard_Slot;
                topTrueSlotSprite.spriteName = Keyboard_Slot_Release;
                typeGenreCircleSprite.spriteName = Type_Violet_Circle;
                break;
            case MusicalInstrument.Wind:
                nameLabel.color = Color_Wind;
                skillDotSprite.color = Color_Wind;
                trueSlotSprite.spriteName = Wind_Slot;
                topTrueSlotSprite.spriteName = Wind_Slot_Release;
                typeGenreCircleSprite.spriteName = Type_Blue_Circle;
                break;
            case MusicalInstrument.Percussion:
                nameLabel.color = Color_Percussion;
                skillDotSprite.color = Color_Percussion;
                trueSlotSprite.spriteName = Percussion_Slot;
                topTrueSlotSprite.spriteName = Percussion_Slot_Release;
                typeGenreCircleSprite.spriteName = Type_Green_Circle;
                break;
			case MusicalInstrument.Mystery:
				nameLabel.color = Color_Mystery;
				skillDotSprite.color = Color_Mystery;
				trueSlotSprite.spriteName = "Black Slot";
				topTrueSlotSprite.spriteName = Mystery_Slot_Release;
				typeGenreCircleSprite.spriteName = Type_Black_Circle;
                break;
            default:
                throw new System.ArgumentOutOfRangeException();
        }
    }

    protected virtual void SetValueOnGenreType(Genre _type)
    {
        switch (_type)
        {
            case Genre.None:
                typeGenreSprite.spriteName = Genre_None_Gold_Slot;
                break;
            case Genre.Rock:
                typeGenreSprite.spriteName = Genre_Rock_Slot;
                break;
            case Genre.Jazz:
                typeGenreSprite.spriteName = Genre_Pop_Slot;
                break;
            case Genre.Classic:
                typeGenreSprite.spriteName = Genre_Classic_Slot;
                break;
            case Genre.Country:
                typeGenreSprite.spriteName = Genre_Country_Slot;
                break;
            default:
                // Throwing here leaves the level and bookmark of the previous character on the
                // slot, because SetLevel and IsBookmark run after this call.
                throw new System.ArgumentOutOfRangeException();
        }
    }

    protected virtual void PlayLevelMaxAlpha(Character _character, MusicalInstrument _type)
    {
        // The colour is taken from GUISpriteNameResident.Instance. An unknown instrument throws
        // before isPlayLevelmax is set, so no blink starts.
        maxColour = Color.black;
        var _spriteRes = GUISpriteNameResident.Instance;
        switch (_type)
        {
            case MusicalInstrument.Mystery:
                maxColour = _spriteRes.Color_Mystery;
                break;
            case MusicalInstrument.String:
                maxColour = _spriteRes.Color_String;
                break;
            case MusicalInstrument.Percussion:
                maxColour = _spriteRes.Color_Percussion;
                break;
            case MusicalInstrument.Wind:
                maxColour = _spriteRes.Color_Wind;
                break;
            case MusicalInstrument.Keyboard:
                maxColour = _spriteRes.Color_Keyboard;
                break;
            default:
                throw new System.ArgumentOutOfRangeException();
        }

        maxLevelLabel.color = maxColour;
        levelLabel.color = maxColour;

        maxLevelLabel.text = string.Empty;
        levelLabel.text = "LV.MAX";
        maxLevelLabel.alpha = 1f;
        levelLabel.alpha = 1f;

        mStarted = false;
        mChanged = false;
        mColourChanged = false;
        // The curve output is scaled by this span. For example, from 0.2 and to 1 give 0.8, so
        // alpha runs from 0.2 up to 1.
        average = levelMaxVal.to - levelMaxVal.from;
        mCountTimes = 0f;

        isPlayLevelmax = true;
    }

    protected virtual void StopLevelMaxAlpha(Character _character)
    {
        maxLevelLabel.color = levelMaxVal.toggleDefault;
        levelLabel.color = levelMaxVal.toggleDefault; 

        isPlayLevelmax = false;
    }

    #region Info Interface
    private bool isBookmark = false;
    #endregion

    /// <summary>
    /// Gates Update: the blink advances only while this is true.
    /// </summary>
    private bool isPlayLevelmax = false;

    private float average = 0f;
    /// <summary>
    /// Position within the current cycle, from 0 upward; it is reset to 0 when it reaches 1.
    /// </summary>
    private float mCountTimes = 0f;
    /// <summary>
    /// False while the label should next switch to the level numbers; true while it should next
    /// switch back to "LV.MAX".
    /// </summary>
    private bool mStarted = false;
    /// <summary>
    /// Keeps the text swap to once per cycle, even though mCountTimes stays above toggle for many
    /// frames.
    /// </summary>
    private bool mChanged = false;
    /// <summary>
    /// Flips at the end of each cycle, so the colour alternates between maxColour and
    /// toggleDefault.
    /// </summary>
    private bool mColourChanged  = false;
    private Color maxColour = Color.black;

    protected virtual void Update()
    {
        if (isPlayLevelmax)
        {
            // With the default duration of 1.35, a 60 fps frame adds about 0.0123, so one cycle
            // takes about 1.35 seconds regardless of frame rate.
            mCountTimes += Time.deltaTime / levelMaxVal.duration;
            // With the default linear curve, from 0.2 and to 1, a cycle halfway through (0.5)
            // gives alpha 0.6.
            float _alpha = levelMaxVal.from + (average * levelMaxVal.curve.Evaluate(mCountTimes));
            var _colour = !mColourChanged ? maxColour : levelMaxVal.toggleDefault;
            _colour.a = _alpha;
            maxLevelLabel.color = _colour;
            levelLabel.color = _colour; 

            // Update reads mCharacter here, so mCharacter must be non-null while the blink runs.
            if (mCountTimes >= levelMaxVal.toggle && !mChanged)
            {
                // On the first swap the labels show "LV.n" and "/m"; on the next swap they show
                // "LV.MAX" with an empty max label, and so on alternately.
                string _maxLabelText = !mStarted ? "/" + mCharacter.MaxLevel.ToString("#,0") : string.Empty;
                string _textLabelText = !mStarted ? "LV." + mCharacter.Level.ToString("#,0") : "LV.MAX";
                maxLevelLabel.text = _maxLabelText;
                levelLabel.text = _textLabelText;
                mStarted = !mStarted;
                mChanged = true;

            }

            if (mCountTimes >= 1f)
            {
                // With Once, the first cycle's swap has already switched to the level numbers, so
                // the labels stay on "LV.n" and "/m" in toggleDefault colour once the blink stops.
                if (levelMaxVal.style == UITweener.Style.Once)
                {
                    StopLevelMaxAlpha(mCharacter);
                }

                // These resets also run after a Once stop, but they have no visible effect because
                // isPlayLevelmax is already false.
                mColourChanged = !mColourChanged;
                mChanged = false;
                mCountTimes = 0f;
            }
        }
    }

    public virtual bool IsBookmark
    {
        get
        {
            return isBookmark;
        }

        set
        {
            isBookmark = value;
            bookmarkSprite.gameObject.SetActive(isBookmark);

            // Writes the flag back onto the current Character, which throws while mCharacter is
            // null.
            mCharacter.IsBookmark = isBookmark;
        }
    }
}
