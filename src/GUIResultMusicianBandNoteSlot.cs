/*
 * Shows one musician's slot on a result screen and animates its experience bar across a list of
 * level-up records, one record per level passed through. SetValueOnMusicianSlot must run first: it
 * stores the records, fills the labels from the first one and colours the slot by instrument type.
 * StartCountExp then runs the ExpCounting coroutine, which walks mIndex forward and plays a sound,
 * scale tween and power stat animation on each gained level. Skip may cut in at any moment and
 * jump to the last record. Both paths share mIndex, isLevelMax and isSkiped, so onCountFinished
 * fires only once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// OnLevelup fetches this component with GetComponent, so requiring it keeps that lookup from
/// coming back null.
/// </summary>
[RequireComponent(typeof(GUIResultBandPowerStatAnimation))]
public class GUIResultMusicianBandNoteSlot : GUICharacterBaseNoteSlotInfo
{
    /// <summary>
    /// Seconds spent filling the bar for each level record, since ExpCounting advances its progress
    /// by deltaTime divided by this value.
    /// </summary>
    public float expCountDuration = 1f;
    public UISprite expSlotSprite;
    public UILabel expLabel;
    public UILabel expPercentLabel;
    public TweenScale levelScaler;
    public GUILevelupTextPlus levelupTextPlus;
    public AudioClip levelUpSound;

    /// <summary>
    /// Raised when counting ends: at the end of ExpCounting, from Skip, or straight from
    /// StartCountExp for a slot already at max level.
    /// </summary>
    public Action onCountFinished;


    private MusicalInstrument mSlotType;
    /// <summary>
    /// Each record's bar runs from oldExp to exp out of nextLevelExp. Record 0 is the starting
    /// level, and later records are the levels reached.
    /// </summary>
    private List<CharacterLevelUpInfo> myLevelsupInfo;
    private int mIndex;
    /// <summary>
    /// Index of the last record; ExpCounting stops once mIndex passes it.
    /// </summary>
    private int mFinalIndex;
    private bool isLevelMax;
    /// <summary>
    /// Sum of bar fractions gained over all records, worked out in GetFinalExp.
    /// </summary>
    private float finalExp;
    /// <summary>
    /// Set once by Skip and never cleared. It makes ExpCounting leave its loop without raising
    /// onCountFinished a second time.
    /// </summary>
    private bool isSkiped;
    public bool playPowerStatAnimation = true;

    private TweenPosition mMover;

    private GUIResultBandPowerStatAnimation powerStateAnimation;


    /// <summary>
    /// A null list means the character is already at max level. Otherwise the list needs at least
    /// one entry, because record 0 is read directly.
    /// </summary>
    public void SetValueOnMusicianSlot(MusicalInstrument _slotType, Character _character, Sprite _image, List<CharacterLevelUpInfo> _levelupInfo)
    {
        mSlotType = _slotType;

        SetValue(_character, _image);

        // mSlotType is stored first because SetValueOnLevelMax colours the level label from it.
        SetValueOnMusicianType(_slotType, _character.Details.IsReleasedForm);

        if (_levelupInfo == null)
        {
            SetValueOnLevelMax();
        }
        else
        {
            myLevelsupInfo = _levelupInfo;
            mIndex = 0;
            mFinalIndex = myLevelsupInfo.Count - 1;

            var tempLevelupInfo = myLevelsupInfo[mIndex];
            // For example, oldExp 300 with nextLevelExp 1200 gives 0.25, shown as "300/1,200" and
            // "25%" with the bar a quarter full.
            float tempExpPercent = (float)tempLevelupInfo.oldExp / (float)tempLevelupInfo.nextLevelExp;

            expLabel.text = tempLevelupInfo.oldExp.ToString("#,0") + "/" + tempLevelupInfo.nextLevelExp.ToString("#,0");
            expPercentLabel.text = tempExpPercent.ToString("P0");
            expSlotSprite.fillAmount = tempExpPercent;

            maxLevelLabel.text = "/" + mCharacter.MaxLevel.ToString("#,0");
            levelLabel.text = "LV." + tempLevelupInfo.level.ToString("#,0");

            // Worked out here, after the records are stored and while isLevelMax is still false
            // for this slot.
            finalExp = GetFinalExp();


            Debug.Log("Result Slot: " + _character.Name + " oldExp: " + tempLevelupInfo.oldExp +
                " Exp: " + tempLevelupInfo.exp + " nextExp: " + tempLevelupInfo.nextLevelExp);

            Debug.Log(mCharacter.Name + " final EXP: " + finalExp);
        }

        skillDotSprite.gameObject.SetActive(false);
        skillDescriptionLabel.gameObject.SetActive(false);
        bookmarkSprite.gameObject.SetActive(false);
    }

    /// <summary>
    /// Adds up each record's (exp - oldExp) / nextLevelExp. Records 300→1200 of 1200 and 0→600 of
    /// 1500 give 0.75 + 0.4 = 1.15. Returns 0 at max level.
    /// </summary>
    private float GetFinalExp()
    {
        float tempFinalExp = 0;

        if (!isLevelMax)
        {
            foreach (var item in myLevelsupInfo)
            {
                float tempExp = (float)(item.exp - item.oldExp) / (float)item.nextLevelExp;
                tempFinalExp += tempExp;
            }
        }

        return tempFinalExp;
    }

    /// <summary>
    /// Fills the bar and MAX texts and colours the level label by slot type. Setting isLevelMax
    /// ends the ExpCounting loop and makes StartCountExp finish at once. An unknown type throws
    /// before the flag is set.
    /// </summary>
    private void SetValueOnLevelMax()
    {
        maxLevelLabel.text = string.Empty;
        levelLabel.text = "LV.MAX";
        expLabel.text = "MAX/MAX";
        expPercentLabel.text = "100%";
        expSlotSprite.fillAmount = 1;

        GUISpriteNameResident tempresident = GUISpriteNameResident.Instance;

        switch (mSlotType)
        {
            case MusicalInstrument.String:
                levelLabel.color = tempresident.Color_String;
                break;
            case MusicalInstrument.Percussion:
                levelLabel.color = tempresident.Color_Percussion;
                break;
            case MusicalInstrument.Wind:
                levelLabel.color = tempresident.Color_Wind;
                break;
            case MusicalInstrument.Keyboard:
                levelLabel.color = tempresident.Color_Keyboard;
                break;
            case MusicalInstrument.Mystery:
                levelLabel.color = tempresident.Color_Mystery;
                break;
            case (MusicalInstrument)0:
                throw new ArgumentOutOfRangeException();
            default:
                throw new ArgumentOutOfRangeException();
        }

        isLevelMax = true;
    }

    private void PlayLevelupSound()
    {
        NGUITools.PlaySound(levelUpSound, SoundSettingManager.SFXVolume);
    }

    /// <summary>
    /// Release forms get a visible 166x166 top sprite, and other forms a hidden 144x146 one. Each
    /// instrument type then picks its name colour, slot sprite, genre circle and exp tube.
    /// </summary>
    protected override void SetValueOnMusicianType(MusicalInstrument _type, bool isRelease)
    {
        GUISpriteNameResident tempNameResident = GUISpriteNameResident.Instance;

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

        switch (_type)
        {
            case MusicalInstrument.String:

                nameLabel.color = tempNameResident.Color_String;
                skillDotSprite.color = tempNameResident.Color_String;
                trueSlotSprite.spriteName = String_Slot;
                typeGenreCircleSprite.spriteName = tempNameResident.Type_Red_Circle;
                expSlotSprite.spriteName = tempNameResident.Result_String_Exp_Tube;

                topTrueSlotSprite.spriteName = String_Slot_Release;
                break;

            case MusicalInstrument.Keyboard:

                nameLabel.color = tempNameResident.Color_Keyboard;
                skillDotSprite.color = tempNameResident.Color_Keyboard;
                trueSlotSprite.spriteName = Keyboard_Slot;
                typeGenreCircleSprite.spriteName = tempNameResident.Type_Violet_Circle;
                expSlotSprite.spriteName = tempNameResident.Result_Keyboard_Exp_Tube;

                topTrueSlotSprite.spriteName = Keyboard_Slot_Release;
                break;

            case MusicalInstrument.Wind:

                nameLabel.color = tempNameResident.Color_Wind;
                skillDotSprite.color = tempNameResident.Color_Wind;
                trueSlotSprite.spriteName = Wind_Slot;
                typeGenreCircleSprite.spriteName = tempNameResident.Type_Blue_Circle;
                expSlotSprite.spriteName = tempNameResident.Result_Wind_Exp_Tube;

                topTrueSlotSprite.spriteName = Wind_Slot_Release;
                break;

            case MusicalInstrument.Percussion:

                nameLabel.color = tempNameResident.Color_Percussion;
                skillDotSprite.color = tempNameResident.Color_Percussion;
                trueSlotSprite.spriteName = Percussion_Slot;
                typeGenreCircleSprite.spriteName = tempNameResident.Type_Green_Circle;
                expSlotSprite.spriteName = tempNameResident.Result_Percussion_Exp_Tube;

                topTrueSlotSprite.spriteName = Percussion_Slot_Release;
                break;

            case MusicalInstrument.Mystery:

                nameLabel.color = tempNameResident.Color_Mystery;
                skillDotSprite.color = tempNameResident.Color_Mystery;
                trueSlotSprite.spriteName = "Black Slot";
                typeGenreCircleSprite.spriteName = tempNameResident.Type_Black_Circle;
                expSlotSprite.spriteName = tempNameResident.Result_Black_Exp_Tube;

                topTrueSlotSprite.spriteName = Mystery_Slot_Release;
                break;

            case (MusicalInstrument)0:
                throw new ArgumentOutOfRangeException();
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Run from the level-up tween callback to colour the level label by instrument type.
    /// </summary>
    private void SetLevelLabelColor(MusicalInstrument _type)
    {
        GUISpriteNameResident tempNameResident = GUISpriteNameResident.Instance;

        switch (_type)
        {
            case MusicalInstrument.String:
                levelLabel.color = tempNameResident.Color_String;
                break;
            case MusicalInstrument.Keyboard:
                levelLabel.color = tempNameResident.Color_Keyboard;
                break;
            case MusicalInstrument.Wind:
                levelLabel.color = tempNameResident.Color_Wind;
                break;
            case MusicalInstrument.Percussion:
                levelLabel.color = tempNameResident.Color_Percussion;
                break;
            case MusicalInstrument.Mystery:
                levelLabel.color = tempNameResident.Color_Mystery;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    #region OverrideMethod

    /// <summary>
    /// Left empty; in this slot the level labels are written from the level-up records instead.
    /// </summary>
    protected override void SetLevel(Character _character)
    {
        //none
    }

    #endregion

    #region Public Method

    /// <summary>
    /// At max level there is nothing to animate, so the finish callback fires right away.
    /// </summary>
    public void StartCountExp()
    {
        if (!isLevelMax)
        {
            StartCoroutine(ExpCounting());
            return;
        }
        else
        {
            OnCountFinished();
        }
    }

    /// <summary>
    /// Guarded by isSkiped, so a second call does nothing. It shows the final record's values
    /// directly, and ExpCounting exits at its next loop check.
    /// </summary>
    public void Skip()
    {
        if (!isSkiped)
        {
            isSkiped = true;

            if (!isLevelMax)
            {
                var tempInfo = myLevelsupInfo[mFinalIndex];

                float expPercent = (float)tempInfo.exp / (float)tempInfo.nextLevelExp;

                expLabel.text = tempInfo.exp.ToString("#,0")
                    + "/" + tempInfo.nextLevelExp.ToString("#,0");
                // Rounding down first keeps a value like 0.999 from showing as 100% before the bar
                // is actually full.
                expPercentLabel.text = EnhancedMath.RoundDown(expPercent, 2).ToString("P0");
                expSlotSprite.fillAmount = expPercent;

                if (tempInfo.level >= mCharacter.MaxLevel)
                {
                    SetValueOnLevelMax();
                }
                else
                {
                    maxLevelLabel.text = "/" + mCharacter.MaxLevel.ToString("#,0");
                    levelLabel.text = "LV." + tempInfo.level.ToString("#,0");
                }

                // When levels were gained but not yet shown, one level-up effect plays with mIndex
                // already at the final record.
                if (mIndex < mFinalIndex)
                {
                    mIndex = mFinalIndex;
                    OnLevelup();
                }
            }

            OnCountFinished();
        }
    }

    #endregion

    #region Private Method

    /// <summary>
    /// Each frame lerps between the current record's start and end fractions. With duration 1 and
    /// record 300→1200 of 1200, the bar goes from 0.25 to 1.0 over about a second. When progress
    /// reaches 1, it moves to the next record, plays the level-up, and either stops at max level or
    /// restarts progress at 0.
    /// </summary>
    private IEnumerator ExpCounting()
    {
        float mCountTime = 0;

        while (!isSkiped && !isLevelMax)
        {
            var currentInfo = myLevelsupInfo[mIndex];

            float start = (float)currentInfo.oldExp / (float)currentInfo.nextLevelExp;
            float end = (float)currentInfo.exp / (float)currentInfo.nextLevelExp;

            mCountTime += Time.deltaTime / expCountDuration;

            float target = Mathf.Lerp(start, end, mCountTime);

            // The shown count is rebuilt from the fraction (nextLevelExp × target), not from the
            // raw experience values.
            expLabel.text = (currentInfo.nextLevelExp * target).ToString("#,0") +
                "/" + currentInfo.nextLevelExp.ToString("#,0");
            expPercentLabel.text = EnhancedMath.RoundDown(target, 2).ToString("P0");
            expSlotSprite.fillAmount = target;

            if (mCountTime >= 1)
            {
                // Passing the last record ends the loop and leaves the bar at that record's end
                // value.
                if (++mIndex > mFinalIndex)
                {
                    break;
                }

                OnLevelup();

                if (myLevelsupInfo[mIndex].level >= mCharacter.MaxLevel)
                {
                    SetValueOnLevelMax();
                    break;
                }

                maxLevelLabel.text = "/" + mCharacter.MaxLevel.ToString("#,0");
                levelLabel.text = "LV." + myLevelsupInfo[mIndex].level.ToString("#,0");

                mCountTime = 0;
            }

            yield return null;
        }

        // After a skip, Skip has already raised the callback.
        if (!isSkiped)
        {
            OnCountFinished();
        }
    }

    /// <summary>
    /// The sound plays at once; the rest waits until the scale tween finishes. mIndex is read when
    /// the tween finishes, not when it was queued. The level label is recoloured only while mIndex
    /// is below 2. The power stat animation compares record 0 with the current record.
    /// </summary>
    private void OnLevelup()
    {
        PlayLevelupSound();

        PlayLevelScaleOnTween(() =>
        {
            levelupTextPlus.Play();

            if (mIndex < 2)
                SetLevelLabelColor(mSlotType);

			if (playPowerStatAnimation)
			{
				if (powerStateAnimation == null)
					powerStateAnimation = gameObject.GetComponent<GUIResultBandPowerStatAnimation>();
				powerStateAnimation.Execute(myLevelsupInfo[0], myLevelsupInfo[mIndex]);
			}
        });
    }

    /// <summary>
    /// Clearing earlier handlers means only the latest level-up's callback runs when the restarted
    /// tween finishes.
    /// </summary>
    private void PlayLevelScaleOnTween(Action _callback = null)
    {
        if (levelScaler.onFinished.Count > 0)
            levelScaler.onFinished.Clear();
        EventDelegate.Callback CallBack = () =>
        {
            if (_callback != null)
                _callback();
        };
        levelScaler.enabled = true;
        levelScaler.ResetToBeginning();

        levelScaler.AddOnFinished(CallBack);
    }

    private void OnCountFinished()
    {
        if (onCountFinished != null)
        {
            onCountFinished();
        }
    }

    #endregion

    #region Properties

    public bool IsLevelMax
    {
        get { return isLevelMax; }
    }

    /// <summary>
    /// Looks up the TweenPosition on the first read and caches it for later reads.
    /// </summary>
    public TweenPosition Mover
    {
        get
        {
            if (mMover == null)
            {
                mMover = transform.gameObject.GetComponent<TweenPosition>();
            }
            return mMover;
        }
    }

    /// <summary>
    /// Zero for a slot that started at max level, since GetFinalExp is not reached on that path.
    /// </summary>
    public float FinalExp
    {
        get { return finalExp; }
    }

    public MusicalInstrument SlotType
    {
        get { return mSlotType; }
    }
    #endregion

}
