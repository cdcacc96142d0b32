/*
 * Fills a compact character slot from a Character: profile image, instrument and genre sprites,
 * one panel of data below the portrait, a level label and the bookmark. SetValue first calls
 * ResetToBegin to stop any max-level blink left by the previous character. For a max-level
 * character, PlayLevelMaxAlpha arms a blink that Update runs every frame. The blink changes only
 * the level label's alpha and swaps its text between "MAX" and the level numbers. The bookmark
 * setter passes changes to the inventory through DataManager.
 */
using UnityEngine;

[RequireComponent(typeof(GUITagStatusAnimation))]
public class GUICharacterBaseSlotInfo : GUIBaseSlotInformation<Character>
{
    public UISprite slotSprite;
    public UISprite topSlotSprite;
	public UI2DSprite profileImage2dSprite;
    public UISprite bookmarkSprite;

    public UISprite typeGenreCircleSprite;
    public UISprite typeGenreSprite;

    public Transform defaultUnderPanels;
    public Transform reputationUnderPanels;
    public UILabel levelLabel;
    public UILabel displayLabel;
	public UILabel reputationLabel;

    public UISprite tagStausSprite;
    public UILabel tagStatusLabel;

    public UISprite noneProfileSprite;

    public InnerLevelMaxAlphaValue levelMaxVal;

    [System.Serializable]
    public class InnerLevelMaxAlphaValue
    {
        public float delay;
        [Range(0f, 1f)]
        public float from;
        [Range(0f, 1f)]
        public float toggle = 1f;
        public float duration = 1.35f;
        public AnimationCurve curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        public UITweener.Style style = UITweener.Style.Loop;
        [Range(0f, 1f)]
        public float to = 1f;
    }

    public int profileWidth = 124;
    public int profileHeight = 124;

    #region Info Interface
    private bool isBookmark = false;
    #endregion

    protected Character mCharacter;
    protected GUITagStatusAnimation tagAnimation;

    protected override void SetValue(Character _value, Sprite _image)
    {
        // Runs before mCharacter is replaced, so the blink of a reused slot stops before the new
        // character's level decides whether a new blink starts.
        ResetToBegin();

        mCharacter = _value;

        SetImage(_image);
        SetValueOnMusicainType(_value.MusicianType, _value.Details.IsReleasedForm);
        SetValueOnMusicainGenre(_value.Genre);
        // The filter is always Times here, so this path always shows the reputation panel with the
        // star count.
        DisplayUnderData(GUISortFilterTypes.Times, _value);
        SetLevel(_value);

        // mCharacter is already assigned, so this assignment also passes the character's own flag
        // to Inventory.SetBookmark.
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

    protected virtual void SetImage(Sprite _image)
    {
        profileImage2dSprite.sprite2D = _image;
        profileImage2dSprite.SetDimensions(profileWidth, profileHeight);
    }

    protected virtual void ResetToBegin()
    {
        noneProfileSprite.gameObject.SetActive(false);

        // The base StopLevelMaxAlpha does not read its argument, so the first call, made while
        // mCharacter is null, is fine.
        StopLevelMaxAlpha(mCharacter);
    }

    protected virtual void DisplayUnderData(GUISortFilterTypes _filter, Character _character)
    {
		string _reputationValue = null;

		_reputationValue = _character.Star.ToString("#,0");

        // Both panels are hidden first, so each listed filter leaves exactly one panel shown.
        defaultUnderPanels.gameObject.SetActive(false);
        reputationUnderPanels.gameObject.SetActive(false);

        switch (_filter)
        {
            case GUISortFilterTypes.Name:
                defaultUnderPanels.gameObject.SetActive(true);
                displayLabel.text = _character.Name.ToUpper();
                break;
            case GUISortFilterTypes.Sort:
                reputationUnderPanels.gameObject.SetActive(true);
                reputationLabel.text = _reputationValue;
                break;
            case GUISortFilterTypes.Times:
            case GUISortFilterTypes.Bookmark:
            case GUISortFilterTypes.Type:
            case GUISortFilterTypes.Genre:
            case GUISortFilterTypes.Reputation:
            case GUISortFilterTypes.Evolution:
                reputationUnderPanels.gameObject.SetActive(true);
                reputationLabel.text = _reputationValue;
                break;
            case GUISortFilterTypes.Hp:
                defaultUnderPanels.gameObject.SetActive(true);
                displayLabel.text = _character.Hp.ToString("#,0");
                break;
            case GUISortFilterTypes.Rec:
                defaultUnderPanels.gameObject.SetActive(true);
                displayLabel.text = _character.Rec.ToString("#,0");
                break;
            case GUISortFilterTypes.Atk:
                defaultUnderPanels.gameObject.SetActive(true);
                displayLabel.text = _character.Atk.ToString("#,0");
                break;
            case GUISortFilterTypes.Cri:
                defaultUnderPanels.gameObject.SetActive(true);
                // "#.%" multiplies by 100 with no decimals, so 0.157 gives "16%". Because # drops
                // a zero digit, 0 (or anything that rounds to 0) gives just "%".
                displayLabel.text = _character.Critical.ToString("#.%");
                break;
            case GUISortFilterTypes.Level:
				reputationUnderPanels.gameObject.SetActive(true);
                reputationLabel.text = _reputationValue;
                break;
            case GUISortFilterTypes.Facebook:
                defaultUnderPanels.gameObject.SetActive(true);
                displayLabel.text = "FB : Display";
                break;
            case GUISortFilterTypes.LevelPlayer:
                defaultUnderPanels.gameObject.SetActive(true);
                displayLabel.text = "FB : LevelPlayer";
                break;
			case GUISortFilterTypes.First:
			case GUISortFilterTypes.Last:
				defaultUnderPanels.gameObject.SetActive(true);
				// First and Last show the identifier from Details instead of a stat.
				displayLabel.text = _character.Details.uid;
				break;
            default:
                // An unlisted filter only logs, leaving both panels hidden.
                Debug.Log(_character.Name + " case not match!!");
                break;
        }
    }

    protected virtual void SetLevel(Character _character)
    {
        if (_character.IsLevelMax)
        {
            // This text lasts only until the next line: PlayLevelMaxAlpha replaces it with
            // "LV.MAX".
            levelLabel.text = "MAX";

            PlayLevelMaxAlpha(_character);
        }
        else
        {
            // For example, level 12 of 50 gives "LV.12/50".
            levelLabel.text = "LV." + _character.Level.ToString ("#,0") + "/"  + _character.MaxLevel.ToString ("#,0");
        }
    }

    protected virtual void SetValueOnMusicainType(MusicalInstrument _type, bool isReleaseForm = false)
    {
        if (isReleaseForm)
        {
            topSlotSprite.SetDimensions(166, 166);
            topSlotSprite.cachedGameObject.SetActive(true);
        }
        else
        {
            topSlotSprite.SetDimensions(144, 146);
            topSlotSprite.cachedGameObject.SetActive(false);
        }

        // An unlisted instrument throws. That stops SetValue before the genre, the data panel, the
        // level and the bookmark are set.
        switch (_type)
        {
            case MusicalInstrument.String:
                slotSprite.spriteName = String_Slot;
                topSlotSprite.spriteName = String_Slot_Release;
                typeGenreCircleSprite.spriteName = Type_Red_Circle;
                break;
            case MusicalInstrument.Percussion:
                slotSprite.spriteName = Percussion_Slot;
                topSlotSprite.spriteName = Percussion_Slot_Release;
                typeGenreCircleSprite.spriteName = Type_Green_Circle;
                break;
            case MusicalInstrument.Wind:
                slotSprite.spriteName = Wind_Slot;
                topSlotSprite.spriteName = Wind_Slot_Release;
                typeGenreCircleSprite.spriteName = Type_Blue_Circle;
                break;
            case MusicalInstrument.Keyboard:
                slotSprite.spriteName = Keyboard_Slot;
                topSlotSprite.spriteName = Keyboard_Slot_Release;
                typeGenreCircleSprite.spriteName = Type_Violet_Circle;
                break;
            case MusicalInstrument.Mystery:
				slotSprite.spriteName = "Black Slot";
				topSlotSprite.spriteName = Mystery_Slot_Release;
                typeGenreCircleSprite.spriteName = Type_Black_Circle;
                break;
            default:
                throw new System.ArgumentOutOfRangeException();
        }
    }

    protected virtual void SetValueOnMusicainGenre(Genre _genre)
    {
        switch (_genre)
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
                throw new System.ArgumentOutOfRangeException();
        }
    }

    protected virtual void CheckStatusTags()
    {
    }

    protected virtual void PlayLevelMaxAlpha(Character _character)
    {
        levelLabel.text = "LV.MAX";
        levelLabel.alpha = 1f;
        mStarted = false;
        mChanged = false;
        // The span the curve output is scaled by. For example, from 0.2 and to 1 give 0.8.
        average = levelMaxVal.to - levelMaxVal.from;
        mCountTimes = 0f;

        isPlayLevelmax = true;
    }

    protected virtual void StopLevelMaxAlpha(Character _character)
    {
        // Restores full alpha but leaves the text as the last swap set it.
        levelLabel.alpha = 1f;
        isPlayLevelmax = false;
    }

    /// <summary>
    /// Gates Update: the blink advances only while this is true.
    /// </summary>
    private bool isPlayLevelmax = false;

    private float average = 0f;
    /// <summary>
    /// Position within the current cycle, reset to 0 when it reaches 1.
    /// </summary>
    private float mCountTimes = 0f;
    /// <summary>
    /// False while the next swap shows the level numbers; true while it shows "MAX".
    /// </summary>
    private bool mStarted = false;
    /// <summary>
    /// Keeps the text swap to once per cycle.
    /// </summary>
    private bool mChanged = false;

    protected virtual void Update()
    {
        if (isPlayLevelmax)
        {
            // Dividing by duration makes one cycle last duration seconds whatever the frame rate;
            // with 1.35 at 60 fps, each frame adds about 0.0123.
            mCountTimes += Time.deltaTime / levelMaxVal.duration;
            // With the default linear curve, from 0.2 and to 1, halfway through a cycle gives
            // alpha 0.6.
            float _alpha = levelMaxVal.from + (average * levelMaxVal.curve.Evaluate(mCountTimes));
            levelLabel.alpha = _alpha;

            // Reads mCharacter, so a character must be set while the blink runs.
            if (mCountTimes >= levelMaxVal.toggle && !mChanged)
            {
                string _labelText = !mStarted ? "LV." + mCharacter.Level.ToString("#,0") + "/" + mCharacter.MaxLevel.ToString("#,0") : "MAX";
                levelLabel.text = _labelText;
                mStarted = !mStarted;
                mChanged = true;
            }

            if (mCountTimes >= 1f)
            {
                // With Once, the first cycle's swap has already shown "LV.n/m", so that text
                // remains at full alpha after the stop.
                if (levelMaxVal.style == UITweener.Style.Once)
                {
                    StopLevelMaxAlpha(mCharacter);
                }

                mChanged = false;
                mCountTimes = 0f;
            }
        }
    }

    #region Info Interface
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

            // A bookmark set before any character is assigned only changes the sprite.
            if (mCharacter != null)
            {
                DynamicSingleton<DataManager>.Instance.Inventory.SetBookmark(mCharacter, isBookmark);
            }
        }
    }
    #endregion
}
