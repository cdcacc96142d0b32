/*
 * Fills a friend list slot from FriendData: the friend's name and player level always, then either
 * the shared Character's stats, portrait, skill, instrument colours and genre, or an empty "NOT
 * SHARE MUSICIAN" panel when nothing is shared. SetValue runs ResetToBegin first because the share
 * and empty paths each switch only some panels and rely on the defaults it restores. When the
 * shared character is at max level, PlayLevelMaxAlpha arms per-frame state that Update uses to
 * pulse the level labels' alpha, alternate their colour each cycle and swap "LV.MAX" with the
 * numeric level. StopLevelMaxAlpha ends that loop and restores the default label colour.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(GUITagStatusAnimation))]
public class GUIFriendBaseNoteSlotInfo : GUIBaseSlotInformation<FriendData> {
    public UISprite slotSprite;
    public UISprite auraSlotSprite;
    public UISprite trueSlotSprite;
    public UISprite topTrueSlotSprite;

    // data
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

    // none data
    public Transform emptyInfoPanels;
    public UILabel emptyMessageLabel;
    public Transform musicianLevelInfoPanels;
    public Transform userLevelInfoPanels;
    public UILabel userNameLabel;
    public UILabel userLevelLabel;
    public InnerLevelMaxAlphaValue levelMaxVal;

    /// <summary>
    /// Last FriendData passed to SetValue; Update reads its shared character for the numeric level
    /// text, and Update only runs after the share path has started the pulse.
    /// </summary>
    protected FriendData mFriend;

    public int maxNameTextLength = 14;
    /// <summary>
    /// Portrait size applied on every SetImage, so a sprite of any source size is shown at 118 by
    /// 118 by default.
    /// </summary>
    public int profileWidth = 118;
    public int profileHeight = 118;
    public int maxSkillDescriptionTextLength = 73;
    /// <summary>
    /// Number of spaces SetSkills puts before the skill description; the spaces are passed to
    /// GUILimitText.Get together with the description text.
    /// </summary>
    public int frontSpace = 3; // 시작 간격

    private bool isBookmark;

    protected GUITagStatusAnimation tagAnimation;
    /// <summary>
    /// True while Update drives the max-level pulse; set only by PlayLevelMaxAlpha and cleared by
    /// StopLevelMaxAlpha.
    /// </summary>
    private bool isPlayLevelmax;
    /// <summary>
    /// Alpha span, to minus from, cached when the pulse starts; with the defaults 0 and 1 it is 1,
    /// so the curve value becomes the alpha directly.
    /// </summary>
    private float average;
    /// <summary>
    /// Progress through the current cycle as a fraction of levelMaxVal.duration, set back to 0 when
    /// it reaches 1.
    /// </summary>
    private float mCountTimes;
    /// <summary>
    /// mStarted tells which text the next swap shows: false gives the numeric level, true restores
    /// LV.MAX. mChanged limits the swap to once per cycle, and mColourChanged flips each cycle
    /// between maxColour and levelMaxVal.toggleDefault.
    /// </summary>
    private bool mStarted;
    private bool mChanged;
    private bool mColourChanged;

    /// <summary>
    /// Instrument colour chosen by PlayLevelMaxAlpha, used on the first pulse cycle and on every
    /// second cycle after it.
    /// </summary>
    private Color maxColour = Color.black;

    // methods
    protected override void SetValue(FriendData _value, Sprite _image) {
        mFriend = _value;
        ResetToBegin();
        SetUsername(_value);
        SetLevel(_value);

        if (_value.shared != null) {
            SetValueOnShareInfo(_value.shared, _image);
        } else {
            SetValueOnShareEmpty();
        }
    }

    public override FriendData Value {
        get {
            return mFriend;
        } 
    }

    public override Sprite Image {
        get {
            return profileImage2dSprite.sprite2D;
        } 
    }

    /// <summary>
    /// Stats use thousands separators, so 12345 shows as 12,345, and Critical uses the percent
    /// format with no decimals, so 0.25 shows as 25%. isBookmark is taken from the character here.
    /// </summary>
    protected virtual void SetValueOnShareInfo(Character _character, Sprite _image) {
        hpLabel.text = _character.Hp.ToString("#,0");
        atkLabel.text = _character.Atk.ToString("#,0");
        recLabel.text = _character.Rec.ToString("#,0");
        criLabel.text = _character.Critical.ToString("P0");
        reputationLabel.text = _character.Star.ToString("#,0");
        SetShareName(_character);
        SetImage(_image);
        SetSkills(_character);
        SetValueOnMusicianType(_character.MusicianType, _character.Details.IsReleasedForm);
        SetValueOnGenreType(_character.Genre);
        SetLevel(_character);
        isBookmark = _character.IsBookmark;
    }

    protected virtual void SetShareName(Character _character) {
        nameLabel.text = GUILimitText.Get(_character.Name, maxNameTextLength).ToUpper();
    }

    protected virtual void SetImage(Sprite _image) {
        profileImage2dSprite.sprite2D = _image;
        profileImage2dSprite.SetDimensions(profileWidth, profileHeight);
    }

    /// <summary>
    /// Empty path: hides the portrait and genre badge, shows the placeholder sprite and empty
    /// panel, and swaps the stat panels out. isBookmark is cleared because there is no character to
    /// bookmark.
    /// </summary>
    protected virtual void SetValueOnShareEmpty() {
        nameLabel.text = "EMPTY";
        profileImage2dSprite.sprite2D = null;
        profileImage2dSprite.enabled = false;

        noneProfileSprite.gameObject.SetActive(true);
        bookmarkSprite.gameObject.SetActive(false);
        typeGenreCircleSprite.gameObject.SetActive(false);
        emptyMessageLabel.text = "NOT SHARE MUSICIAN";

        trueSlotSprite.spriteName = Gold_Slot;

        emptyInfoPanels.gameObject.SetActive(true);
        statInfoPanels.gameObject.SetActive(false);

        isBookmark = false;
    }

    /// <summary>
    /// Restores the default visibility before every SetValue. StopLevelMaxAlpha also resets both
    /// level label colours to levelMaxVal.toggleDefault. SetLevel's non-max branch relies on that,
    /// because it writes only text.
    /// </summary>
    protected virtual void ResetToBegin() {
        profileImage2dSprite.enabled = true;
        bookmarkSprite.gameObject.SetActive(false);
        emptyInfoPanels.gameObject.SetActive(false);
        typeGenreCircleSprite.gameObject.SetActive(true);
        musicianLevelInfoPanels.gameObject.SetActive(true);
        statInfoPanels.gameObject.SetActive(true);
        noneProfileSprite.gameObject.SetActive(false);
        userLevelInfoPanels.gameObject.SetActive(true);
        userLevelLabel.gameObject.SetActive(false);

        if (mFriend != null) {
            StopLevelMaxAlpha(mFriend.shared);
        }
    }

    /// <summary>
    /// At max level the static text is written here and again by PlayLevelMaxAlpha, which also
    /// starts the pulse. Otherwise the two labels show, for example, LV.45 and /80.
    /// </summary>
    protected virtual void SetLevel(Character _character) {
        if (_character.IsLevelMax) {
            maxLevelLabel.text = string.Empty;
            levelLabel.text = "LV.MAX";

            PlayLevelMaxAlpha(_character, _character.MusicianType);
        } else {
            maxLevelLabel.text = "/" + _character.MaxLevel.ToString("#,0");
            levelLabel.text = "LV." + _character.Level.ToString("#,0");
        }
    }

    /// <summary>
    /// Level of the friend's account, e.g. LV.12, kept apart from the shared character's level.
    /// </summary>
    protected virtual void SetLevel(FriendData _friend) {
        userLevelLabel.text = "LV." + _friend.level.ToString("#,0");
    }

    /// <summary>
    /// The name colour marks whether this account is a game friend, using colours from the
    /// GUISpriteNameResident singleton.
    /// </summary>
    protected virtual void SetUsername(FriendData _friend) {
        GUISpriteNameResident resident = GUISpriteNameResident.Instance;

        if (_friend.isFriend) {
            userNameLabel.color = resident.Color_Game_Friend;
        } else {
            userNameLabel.color = resident.Color_Not_Friend;
        }

        userNameLabel.text = _friend.username;
    }

    /// <summary>
    /// Builds the padding from frontSpace, so 3 gives three spaces, and uppercases the limited
    /// result. Without a skill the label is emptied, so text from earlier data does not remain.
    /// </summary>
    protected virtual void SetSkills(Character _character) {
        string space = string.Empty;
        for (int i = 0; i < frontSpace; i++) {
            space += " ";
        }

        if (_character.HasSkill) {
            skillDescriptionLabel.text = GUILimitText.Get(space + _character.Skill.Description, maxSkillDescriptionTextLength).ToUpper();
            return;
        }

        skillDescriptionLabel.text = string.Empty;
    }

    /// <summary>
    /// Fetches the GUITagStatusAnimation once, adding one only if GetComponent finds none, and
    /// binds it to the tag sprite and label on that first call. Every call then clears the tag.
    /// </summary>
    protected virtual void CheckStatusTag() {
        if (tagAnimation == null) {
            tagAnimation = base.gameObject.GetComponent<GUITagStatusAnimation>();

            if (tagAnimation == null) {
                tagAnimation = base.gameObject.AddComponent<GUITagStatusAnimation>();
            }

            tagAnimation.InitSet(tagStatusSprite, tagStatusLabel);
        }

        tagAnimation.Clear();
    }

    /// <summary>
    /// Released forms show the top overlay at 166 by 166; other forms hide it and size it 144 by
    /// 146. Each instrument sets the name and skill-dot colour, both slot sprites and the circle
    /// badge together. An instrument without a case throws ArgumentOutOfRangeException, so a new
    /// enum value needs a case here and in PlayLevelMaxAlpha.
    /// </summary>
    protected virtual void SetValueOnMusicianType(MusicalInstrument _type, bool isRelease) {
        if (isRelease) {
            topTrueSlotSprite.SetDimensions(166, 166);
            topTrueSlotSprite.cachedGameObject.SetActive(true);
        } else {
            topTrueSlotSprite.SetDimensions(144, 146);
            topTrueSlotSprite.cachedGameObject.SetActive(false);
        }

        switch (_type) {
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
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Maps each genre to its badge sprite; a genre without a case throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    protected virtual void SetValueOnGenreType(Genre _type) {
        switch (_type) {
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
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Takes the instrument colour from the GUISpriteNameResident singleton, paints both level
    /// labels with it at full alpha and writes LV.MAX. It then resets the cycle state, so Update
    /// starts at progress 0 and its first text swap goes to the numeric level.
    /// </summary>
    protected virtual void PlayLevelMaxAlpha(Character _character, MusicalInstrument _type) {
        Debug.Log("start toggle");
        maxColour = Color.black;

        GUISpriteNameResident resident = GUISpriteNameResident.Instance;

        switch (_type) {
            case MusicalInstrument.Mystery:
                maxColour = resident.Color_Mystery;
                break;
            case MusicalInstrument.String:
                maxColour = resident.Color_String;
                break;
            case MusicalInstrument.Percussion:
                maxColour = resident.Color_Percussion;
                break;
            case MusicalInstrument.Wind:
                maxColour = resident.Color_Wind;
                break;
            case MusicalInstrument.Keyboard:
                maxColour = resident.Color_Keyboard;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        maxLevelLabel.color = maxColour;
        levelLabel.color = maxColour;

        maxLevelLabel.text = string.Empty;
        levelLabel.text = "LV.MAX";

        maxLevelLabel.alpha = 1;
        levelLabel.alpha = 1;

        mStarted = false;
        mChanged = false;
        mColourChanged = false;
        average = levelMaxVal.to - levelMaxVal.from;
        mCountTimes = 0;
        isPlayLevelmax = true;
    }

    /// <summary>
    /// Ends the pulse by clearing isPlayLevelmax and setting both level labels to
    /// levelMaxVal.toggleDefault, including that colour's alpha. The label text is left as last
    /// written.
    /// </summary>
    protected virtual void StopLevelMaxAlpha(Character _character) {
        maxLevelLabel.color = levelMaxVal.toggleDefault;
        levelLabel.color = levelMaxVal.toggleDefault;

        isPlayLevelmax = false;
    }

    /// <summary>
    /// Each frame adds deltaTime over duration to the progress, so with 1.35 seconds a 30 ms frame
    /// adds about 0.022. Alpha is from plus average times the curve at that progress: with from 0,
    /// to 1 and the default linear curve, progress 0.5 gives alpha 0.5.
    /// </summary>
    protected virtual void Update() {
        if (isPlayLevelmax) {
            mCountTimes += Time.deltaTime / levelMaxVal.duration;

            float a = levelMaxVal.from + (average * levelMaxVal.curve.Evaluate(mCountTimes));
            // The colour alternates per cycle between the instrument colour and toggleDefault, and
            // its alpha is replaced by the pulse value.
            Color color = !mColourChanged ? maxColour : levelMaxVal.toggleDefault;
            color.a = a;
            maxLevelLabel.color = color;
            levelLabel.color = color;

            // Once progress passes toggle, the text swaps once per cycle: first to /max and the
            // bare level, e.g. /80 and 80, then on the next cycle back to an empty max label and
            // LV.MAX. This check runs before the wrap below, so with the default toggle of 1 the
            // swap lands on the frame that ends the cycle.
            if (mCountTimes >= levelMaxVal.toggle && !mChanged) {
                string maxLevelText = !mStarted ? "/" + mFriend.shared.MaxLevel.ToString("#,0") : string.Empty;
                string levelText = !mStarted ? mFriend.shared.Level.ToString("#,0") : "LV.MAX";

                maxLevelLabel.text = maxLevelText;
                levelLabel.text = levelText;

                mStarted = !mStarted;
                mChanged = true;
            }

            // At the end of a cycle, style Once stops the pulse. The colour flag still flips, the
            // swap is re-armed and progress restarts at 0, and any overshoot past 1 is dropped.
            if (mCountTimes >= 1) {
                if (levelMaxVal.style == UITweener.Style.Once) {
                    StopLevelMaxAlpha(mFriend.shared);
                }

                mColourChanged = !mColourChanged;

                mChanged = false;
                mCountTimes = 0;
            }
        }
    }

    /// <summary>
    /// Setting this changes only the stored flag; SetValue fills it from the shared character or
    /// clears it on the empty path.
    /// </summary>
    public virtual bool IsBookmark {
        get { return isBookmark; }
        set { isBookmark = value; }
    }

    /// <summary>
    /// Inspector settings for the max-level pulse. Alpha runs from from to to along curve over
    /// duration seconds, and the text swaps at fraction toggle of each cycle. Style Once stops
    /// after one cycle, any other style repeats, and toggleDefault is both the alternate colour and
    /// the resting label colour.
    /// </summary>
    [Serializable]
    public class InnerLevelMaxAlphaValue {
        public float delay;

        [Range(0, 1)]
        public float from;

        [Range(0, 1)]
        public float toggle = 1;

        public Color toggleDefault = Color.black;

        public float duration = 1.35f;
        public AnimationCurve curve = new AnimationCurve(new Keyframe[] { new Keyframe(0, 0), new Keyframe(1, 1) });

        public UITweener.Style style = UITweener.Style.Loop;


        [Range(0, 1)]
        public float to = 1;
    }
}
