/*
 * Fills a compact phantom key slot: portrait, level, slot frame, a line of data under the slot and
 * the bookmark mark. SetValue resets the slot, stores the key and runs the setters. The line under
 * the slot is drawn with GUISortFilterTypes.Times, which falls to the durability branch. At max
 * level, PlayLevelMaxAlpha arms state that Update uses to pulse the level label and swap its text
 * between M and the number, and setting IsBookmark saves the flag through the DataManager
 * inventory once a key is stored.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(GUITagStatusAnimation))]
public class GUIPhantomkeyBaseSlotInfo : GUIBaseSlotInformation<PhantomKey> {
    public UISprite slotSprite;
    public UISprite topSlotSprite;

    public UI2DSprite profileImage2dSprite;
    public UISprite bookmarkSprite;
    public UISprite typeGenreCircleSprite;
    public UISprite typeGenreSprite;

    public UILabel levelLabel;

    // default under label
    public Transform defaultUnderPanels;

    // sort exp under label
    public Transform reputationUnderPanels;

    // field display panel
    public UILabel displayLabel;
    public UILabel reputationLabel;

    public UISprite tagStausSprite;
    public UILabel tagStatusLabel;

    public UISprite noneProfileSprite;
    public InnerLevelMaxAlphaValue levelMaxVal;

    public int profileWidth = 120;
    public int profileHeight = 120;

    private bool isBookmark;

    /// <summary>
    /// Set by SetValue after ResetToBegin; Update reads its Level and the IsBookmark setter passes
    /// it to the inventory.
    /// </summary>
    protected PhantomKey mPhantomkey;
    protected GUITagStatusAnimation tagAnimation;
    /// <summary>
    /// Pulse state: mCountTimes is cycle progress from 0 to 1, mStarted picks the next text and
    /// mChanged allows one swap per cycle.
    /// </summary>
    private bool isPlayLevelmax;
    private float average;
    private float mCountTimes;
    private bool mStarted;
    private bool mChanged;

    // methods
    protected override void SetValue(PhantomKey _value, Sprite _image) {
        ResetToBegin();
        mPhantomkey = _value;

        SetImage(_image);

        SetLevel(_value);
        SetSlotSprite(_value.IsLevelMax);

        DisplayUnderData(GUISortFilterTypes.Times, _value);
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

    /// <summary>
    /// The base frame is always the phantom key sprite. Max level adds the top overlay at 166 by
    /// 166; otherwise the overlay is hidden at 144 by 146.
    /// </summary>
    protected virtual void SetSlotSprite(bool isLevelMax) {
        slotSprite.spriteName = Phantomkey_Slot;

        if (isLevelMax) {
            topSlotSprite.SetDimensions(166, 166);
            topSlotSprite.cachedGameObject.SetActive(true);

            topSlotSprite.spriteName = Phantomkey_Slot_Max;

        } else {
            topSlotSprite.SetDimensions(144, 146);
            topSlotSprite.cachedGameObject.SetActive(false);
        }
    }

    public virtual void SetImage(Sprite _image) {
        profileImage2dSprite.sprite2D = _image;
        profileImage2dSprite.SetDimensions(profileWidth, profileHeight);
    }

    protected virtual void SetLevel(PhantomKey _phantomkey) {
        if (_phantomkey.IsLevelMax) {
            levelLabel.text = "M";
            PlayLevelMaxAlpha(_phantomkey);
        } else {
            levelLabel.text = _phantomkey.Level.ToString("#,0");
        }
    }

    protected virtual void ResetToBegin() {
        noneProfileSprite.gameObject.SetActive(false);
        StopLevelMaxAlpha(mPhantomkey);
    }

    /// <summary>
    /// Name shows the uppercased name, First and Last show the EnemyUid, and any other filter shows
    /// durability over maximum, e.g. 7 and 20 as 7/20. The default panel is always shown and the
    /// reputation panel hidden.
    /// </summary>
    protected virtual void DisplayUnderData(GUISortFilterTypes _filter, PhantomKey _phantomkey) {
        defaultUnderPanels.gameObject.SetActive(true);
        reputationUnderPanels.gameObject.SetActive(false);

        switch (_filter) {
            case GUISortFilterTypes.Name:
                displayLabel.text = _phantomkey.Name.ToUpper();
                break;
            case GUISortFilterTypes.First:
            case GUISortFilterTypes.Last:
                displayLabel.text = _phantomkey.EnemyUid;
                break;
            default:
                displayLabel.text = _phantomkey.Durability.ToString("#,0") + "/" + _phantomkey.MaxDurability.ToString("#,0");
                break;
        }
    }

    /// <summary>
    /// Gets or adds the GUITagStatusAnimation and binds it on the first call only; every call
    /// clears the tag.
    /// </summary>
    protected virtual void CheckStatusTags() {
        if (tagAnimation == null) {
            tagAnimation = base.gameObject.GetComponent<GUITagStatusAnimation>();

            if (tagAnimation == null) {
                tagAnimation = base.gameObject.AddComponent<GUITagStatusAnimation>();
            }

            tagAnimation.InitSet(tagStausSprite, tagStatusLabel);
        }

        tagAnimation.Clear();
    }

    /// <summary>
    /// Resets the cycle state and sets average to to minus from, 1 with the defaults, then lets
    /// Update run.
    /// </summary>
    protected virtual void PlayLevelMaxAlpha(PhantomKey _phantomkey) {
        mStarted = false;
        mChanged = false;
        average = levelMaxVal.to - levelMaxVal.from;
        mCountTimes = 0;

        levelLabel.text = "M";

        isPlayLevelmax = true;
    }

    protected virtual void StopLevelMaxAlpha(PhantomKey _phantomkey) {
        levelLabel.alpha = 1;
        isPlayLevelmax = false;
    }

    /// <summary>
    /// Alpha is from plus average times the curve at the current progress. With the default toggle
    /// of 1, the text swap falls on the frame where progress reaches 1, just before the wrap, so
    /// the number and M alternate once per cycle.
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

            if (mCountTimes >= 1) {
                if (levelMaxVal.style == UITweener.Style.Once) {
                    StopLevelMaxAlpha(mPhantomkey);
                }

                mChanged = false;
                mCountTimes = 0;
            }
        }
    }

    /// <summary>
    /// The bookmark mark and the inventory save change together; before any key is stored, only the
    /// mark changes.
    /// </summary>
    public virtual bool IsBookmark {
        get { return isBookmark; }
        set {
            isBookmark = value;
            bookmarkSprite.gameObject.SetActive(isBookmark);

            if (mPhantomkey != null) {
                DynamicSingleton<DataManager>.Instance.Inventory.SetBookmark(mPhantomkey, isBookmark);
            }
        }
    }

    /// <summary>
    /// Pulse settings as in the note slots, with toggle defaulting to 1 so the text swaps at the
    /// end of each cycle.
    /// </summary>
    [Serializable]
    public class InnerLevelMaxAlphaValue {
        public float delay;

        [Range(0, 1)]
        public float from;

        [Range(0, 1)]
        public float toggle = 1;

        public float duration = 1.35f;
        public AnimationCurve curve = new AnimationCurve(new Keyframe[] { new Keyframe(0, 0), new Keyframe(1, 1) });

        public UITweener.Style style = UITweener.Style.Loop;


        [Range(0, 1)]
        public float to = 1;
    }
}
