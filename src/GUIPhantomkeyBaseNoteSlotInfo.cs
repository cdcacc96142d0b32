/*
 * Fills a phantom key note slot with the key's portrait, name, level, buff descriptions,
 * durability and bookmark state. SetValue stores the key and calls ResetToBegin to restore default
 * visibility and stop any running level pulse, then each setter writes its part. At max level,
 * SetLevel shows the top overlay and PlayLevelMaxAlpha arms state that Update uses to pulse the
 * level label's alpha and swap its text between M and the level number. The IsBookmark setter
 * writes back into the stored PhantomKey, so mPhantomkey must be set before it runs.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(GUITagStatusAnimation))]
public class GUIPhantomkeyBaseNoteSlotInfo : GUIBaseSlotInformation<PhantomKey> {
    public UISprite slotSprite;
    public UISprite topSlotSprite;
    public UISprite auraSlotSprite;

    public UI2DSprite profileImage2dSprite;
    public UISprite bookmarkSprite;
    public UILabel nameLabel;
    public UILabel positiveBuffDetailLabel;
    public UILabel negativeBuffDetailLabel;
    public UILabel levelLabel;
    public UILabel durabilityLabel;
    public UILabel maxDurabilityLabel;
    public UISprite typeGenreCircleSprite;
    public UISprite typeGenreSprite;
    public Transform tagSelect;
    public UISprite tagStatusSprite;
    public UILabel tagStatusLabel;
    public UISprite noneProfileSprite;
    public Transform statInfoPanels;

    // none data
    public Transform emptyInfoPanels;
    public UILabel emptyMessageLabel;
    public InnerLevelMaxAlphaValue levelMaxVal;


    /// <summary>
    /// Key shown in this slot; the IsBookmark setter writes to it and Update reads its Level.
    /// </summary>
    protected PhantomKey mPhantomkey;

    public int maxNameTextLength = 14;
    public int profileWidth = 120;
    public int profileHeight = 120;
    public int maxBuffDescriptionTextLength = 73;
    /// <summary>
    /// Number of spaces SetBuffs puts before each buff line, including the fallback text.
    /// </summary>
    public int frontSpace = 3; // 시작 간격

    private bool isBookmark;

    protected GUITagStatusAnimation tagAnimation;
    /// <summary>
    /// Pulse state shared by PlayLevelMaxAlpha, StopLevelMaxAlpha and Update. mCountTimes runs from
    /// 0 to 1 per cycle, mStarted picks the next text and mChanged allows one swap per cycle.
    /// </summary>
    private bool isPlayLevelmax;
    private float average;
    private float mCountTimes;
    private bool mStarted;
    private bool mChanged;

    // methods
    protected override void SetValue(PhantomKey _value, Sprite _image) {
        mPhantomkey = _value;
        ResetToBegin();
        SetImage(_image);
        SetPhantomkeyName(_value);
        SetLevel(_value);
        SetBuffs(_value);
        SetDurability(_value);
        SetValueOnGenreType(_value);
        IsBookmark = _value.IsBookmark;
    }

    public override PhantomKey Value {
        get {
            return mPhantomkey;
        }
    }

    public override Sprite Image {
        get {
            return profileImage2dSprite.sprite2D;
        } 
    }

    protected virtual void SetImage(Sprite _image) {
        profileImage2dSprite.sprite2D = _image;
        profileImage2dSprite.SetDimensions(profileWidth, profileHeight);
    }

    protected virtual void SetPhantomkeyName(PhantomKey _phantomkey) {
        nameLabel.text = GUILimitText.Get(_phantomkey.Name, maxNameTextLength).ToUpper();
    }

    /// <summary>
    /// Max level shows the 166 by 166 top overlay and starts the pulse with M as text. Otherwise
    /// the overlay is hidden at 144 by 146 and the level is shown with separators, e.g. 1234 as
    /// 1,234.
    /// </summary>
    protected virtual void SetLevel(PhantomKey _phantomkey) {
        if (_phantomkey.IsLevelMax) {
            topSlotSprite.SetDimensions(166, 166);
            topSlotSprite.cachedGameObject.SetActive(true);

            topSlotSprite.spriteName = Phantomkey_Slot_Max;
            levelLabel.text = "M";

            PlayLevelMaxAlpha(_phantomkey);
        } else {
            topSlotSprite.SetDimensions(144, 146);
            topSlotSprite.cachedGameObject.SetActive(false);

            levelLabel.text = _phantomkey.Level.ToString("#,0");
        }
    }

    /// <summary>
    /// A missing buff gets the padded localized for_consume text instead, which skips the length
    /// limit and uppercasing. Both labels are always left active.
    /// </summary>
    protected virtual void SetBuffs(PhantomKey _phantomkey) {
        string space = string.Empty;
        for (int i = 0; i < frontSpace; i++) {
            space += " ";
        }

        if (_phantomkey.PositiveBuff != null) {
            positiveBuffDetailLabel.text = GUILimitText.Get(space + _phantomkey.PositiveBuff.Description, maxBuffDescriptionTextLength).ToUpper();
            positiveBuffDetailLabel.gameObject.SetActive(true);
        } else {
            positiveBuffDetailLabel.text = space + Localization.Get(LocalizeRuntimeMenu.Instance.for_consume);
            positiveBuffDetailLabel.gameObject.SetActive(true);
        }

        if (_phantomkey.NegativeBuff != null) {
            negativeBuffDetailLabel.text = GUILimitText.Get(space + _phantomkey.NegativeBuff.Description, maxBuffDescriptionTextLength).ToUpper();
            negativeBuffDetailLabel.gameObject.SetActive(true);
        } else {
            negativeBuffDetailLabel.text = space + Localization.Get(LocalizeRuntimeMenu.Instance.for_consume);
            negativeBuffDetailLabel.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Shows e.g. 3 and /10; an empty key hides only the current value and leaves the /max label.
    /// </summary>
    protected virtual void SetDurability(PhantomKey _phantomkey) {
        durabilityLabel.text = _phantomkey.Durability.ToString("#,0");
        maxDurabilityLabel.text = "/" + _phantomkey.MaxDurability.ToString("#,0");

        if (_phantomkey.IsDurabilityEmpty) {
            durabilityLabel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Restores default visibility for a reused slot and stops any pulse; StopLevelMaxAlpha does
    /// not read its argument.
    /// </summary>
    protected virtual void ResetToBegin() {
        auraSlotSprite.gameObject.SetActive(false);
        noneProfileSprite.gameObject.SetActive(false);
        tagStatusSprite.gameObject.SetActive(false);
        tagSelect.gameObject.SetActive(false);
        profileImage2dSprite.gameObject.SetActive(true);
        statInfoPanels.gameObject.SetActive(true);
        durabilityLabel.gameObject.SetActive(true);
        emptyInfoPanels.gameObject.SetActive(false);

        StopLevelMaxAlpha(mPhantomkey);
    }

    /// <summary>
    /// Every key gets the same genre sprite, whatever its data.
    /// </summary>
    protected virtual void SetValueOnGenreType(PhantomKey _phantomkey) {
        GUISpriteNameResident resident = GUISpriteNameResident.Instance;

        typeGenreSprite.spriteName = resident.Genre_None_Black_Slot;
    }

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
    /// Resets the cycle state and sets average to to minus from, which is 1 with the defaults;
    /// Update starts at progress 0.
    /// </summary>
    protected virtual void PlayLevelMaxAlpha(PhantomKey _phantomkey) {
        mStarted = false;
        mChanged = false;
        average = levelMaxVal.to - levelMaxVal.from;
        mCountTimes = 0;

        levelLabel.text = "M";

        isPlayLevelmax = true;
    }

    /// <summary>
    /// Returns the label to full alpha and stops Update; the text stays as last written.
    /// </summary>
    protected virtual void StopLevelMaxAlpha(PhantomKey _phantomkey) {
        levelLabel.alpha = 1;
        isPlayLevelmax = false;
    }

    /// <summary>
    /// Only the alpha pulses here. With the default toggle of 0.5 and duration of 1.35, the text
    /// swaps to the level number at about 0.675 seconds and back to M at the same point of the next
    /// cycle.
    /// </summary>
    protected virtual void Update() {
        if (isPlayLevelmax) {
            mCountTimes += Time.deltaTime / levelMaxVal.duration;

            float a = levelMaxVal.from + (average * levelMaxVal.curve.Evaluate(mCountTimes));
            levelLabel.alpha = a;

            if (mCountTimes >= levelMaxVal.toggle && !mChanged) {
                string level = !mStarted ? mPhantomkey.Level.ToString("#,0") : "M";
                levelLabel.text = level;

                mStarted = !mStarted;
                mChanged = true;
            }

            // Style Once stops after one cycle; any other style restarts progress at 0 and re-arms
            // the swap.
            if (mCountTimes >= 1) {
                if (levelMaxVal.style == UITweener.Style.Once) {
                    StopLevelMaxAlpha(mPhantomkey);
                }

                mChanged = false;
                mCountTimes = 0;
            }
        }
    }

    public bool IsBookmark {
        get {
            return isBookmark;
        }

        set {
            isBookmark = value;
            bookmarkSprite.gameObject.SetActive(isBookmark);

            mPhantomkey.IsBookmark = isBookmark;
        }
    }

    /// <summary>
    /// Inspector settings: alpha goes from from to to along curve over duration seconds, the text
    /// swaps at fraction toggle of each cycle, and style Once stops after a single cycle.
    /// </summary>
    [Serializable]
    public class InnerLevelMaxAlphaValue {
        public float delay;

        [Range(0, 1)]
        public float from;

        [Range(0, 1)]
        public float toggle = 0.5f;

        public float duration = 1.35f;
        public AnimationCurve curve = new AnimationCurve(new Keyframe[] { new Keyframe(0, 0), new Keyframe(1, 1) });

        public UITweener.Style style = UITweener.Style.Loop;


        [Range(0, 1)]
        public float to = 1;
    }
}
