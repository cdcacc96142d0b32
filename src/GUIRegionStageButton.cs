/*
 * Fills one stage button in the region menu from a Stage, EventStage or SideStoryStage, and keeps
 * its labels and stone icons matched to that data. Each SetValue overload first stops any
 * countdown left from an earlier call and stores the stage in mValue. It then fills the name,
 * stamina and round labels and calls DisableStoneFilter, which reads mValue back as IStage, so
 * mValue must be set before that call. Only the event-stage overload shows timeLabel and starts
 * PlayEndTime, which checks the server clock once per frame and locks the button when time runs
 * out.
 */
using UnityEngine;
using System;
using System.Collections;

public class GUIRegionStageButton : GUIRegionBaseButton {

    // Label
    public UILabel staminaLabel;
    public UILabel roundLabel;
    public UILabel timeLabel;

    // StoneIcon
    public UISprite[] disbledStones;
    /// <summary>
    /// Sprite names that are written into the disbledStones slots; when Fix_Cost is used, it always
    /// takes the first slot, ahead of the stone sprite.
    /// </summary>
    private const string String_Stone = "Reg no red";
    private const string Percussion_Stone = "Reg no green";
    private const string Wind_Stone = "Reg no blue";
    private const string Keyboard_Stone = "Reg no violet";
    private const string Recover_Stone = "Reg no heart";
    private const string Fix_Cost = "Reg fix cost";

    // Countdown currently driving timeLabel, if any.
    private IEnumerator mEndTimeRoutine;

    /// <summary>
    /// Fills the button for a regular stage and hides the countdown label, because only event
    /// stages get an end time. Counts use the "#,0" format, so a stamina of 12000 shows as 12,000
    /// under comma grouping.
    /// </summary>
    public void SetValue(Stage _stage, GUIRegionMainPanel.DataStatus _status) {
        // Stops the countdown from an earlier SetValue, so a reused button never has two routines
        // writing timeLabel or locking it later.
        if (mEndTimeRoutine != null) { StopCoroutine(mEndTimeRoutine); mEndTimeRoutine = null; }
        // DisableStoneFilter below casts mValue to IStage, so this assignment must come first.
        mValue = _stage;
        this.buttonType = GUIRegionMainPanel.ButtonType.Stage;

        // Name
        this.nameLabel.text = _stage.Name.ToUpper();

        // Stamina
        this.staminaLabel.text = _stage.Stamina.ToString("#,0");

        // Round
        this.roundLabel.text = _stage.Rounds.ToString("#,0");

        // Time
        this.timeLabel.gameObject.SetActive(false);

        // Disk Icon
        this.DisableStoneFilter(_stage.ExcludeType);

        // Set Active
        this.Validation(_status);
    }
    
    //--------------------------------------- Tome ---------------------------------------//
    public void SetValue(EventStage _stage, GUIRegionMainPanel.DataStatus _status) {
        if (mEndTimeRoutine != null) { StopCoroutine(mEndTimeRoutine); mEndTimeRoutine = null; }
        mValue = _stage;
        this.buttonType = GUIRegionMainPanel.ButtonType.Stage;
        
        // Name
        this.nameLabel.text = _stage.Name.ToUpper();
        
        // Stamina
        this.staminaLabel.text = _stage.Stamina.ToString("#,0");
        
        // Round
        this.roundLabel.text = _stage.Rounds.ToString("#,0");
        
        // Disk Icon
        this.DisableStoneFilter(_stage.ExcludeType);

        // Set Active
        this.Validation(_status);
        
        // Time
        if (_stage.EventDetails.IsCompleted) {
            // Because the lock comes after Validation, the completed state is the last one applied
            // to the button.
            this.Lock();
        }

        this.timeLabel.gameObject.SetActive(true);
        // The routine is kept in mEndTimeRoutine before it starts, so the next SetValue call can
        // stop this exact instance.
        mEndTimeRoutine = this.PlayEndTime(_stage.EventDetails.EndTime);
        StartCoroutine(mEndTimeRoutine);
    }

    //--------------------------------------- Side Story ---------------------------------------//
    public void SetValue(SideStoryStage _stage, GUIRegionMainPanel.DataStatus _status)
    {
        if (mEndTimeRoutine != null) { StopCoroutine(mEndTimeRoutine); mEndTimeRoutine = null; }
        mValue = _stage;
        this.buttonType = GUIRegionMainPanel.ButtonType.Stage;

        // Name
        this.nameLabel.text = _stage.Name.ToUpper();

        // Stamina
        this.staminaLabel.text = _stage.Stamina.ToString("#,0");

        // Round
        this.roundLabel.text = _stage.Rounds.ToString("#,0");

        // Time
        this.timeLabel.gameObject.SetActive(false);

        // Disk Icon
        this.DisableStoneFilter(_stage.ExcludeType);

        // Set Active
        this.Validation(_status);
    }

    #region PlayEndTime()
    /// <summary>
    /// Counts down to _time, an absolute server time in milliseconds, and rewrites timeLabel every
    /// frame. Example: 90,061,000 ms left is 1 day, 1 hour, 1 minute and 1 second, so the label
    /// shows "1 D 01:01:01"; with less than a day left, only the "01:01:01" part appears.
    /// </summary>
    private IEnumerator PlayEndTime(long _time) {
        long cacheTime = _time;
        TimeSpan endTime = TimeSpan.FromMilliseconds(_time);
        bool mFinish = false;

        while (!mFinish) {
            // The remaining span is recomputed from Server.CurrentTimeMillis on each pass, so the
            // label follows the server clock and not the frame count.
            endTime = TimeSpan.FromMilliseconds(cacheTime - Server.CurrentTimeMillis);

            // Once the remaining time is zero or below, the flag ends the loop after this pass,
            // and this frame still formats and shows the span before yielding.
            if (endTime.TotalMilliseconds <= 0) {
                mFinish = true;
            }

            string frmTime = string.Format("{0:00}:{1:00}:{2:00}", endTime.Hours, endTime.Minutes, endTime.Seconds);

            if (endTime.Days > 0) {
                timeLabel.text = endTime.Days.ToString("#,0") + " D " + frmTime;
            }
            else {
                this.timeLabel.text = frmTime;
            }
            yield return null;
        }

        // After the loop, the label switches to the localized time-out text and the button is
        // locked.
        this.timeLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.stage_time_out);
        this.Lock();
    }
    #endregion

    /// <summary>
    /// Shows the stone icons for a stage's ExcludeType. None hides every slot, any other listed
    /// type fills slots from the front and hides the rest, and an unlisted value throws
    /// ArgumentOutOfRangeException. IsFixedCost is read from mValue, so a SetValue call must have
    /// stored the stage first.
    /// </summary>
    public void DisableStoneFilter(ExcludeType _type) {
        string[] stones = null;
        IStage iStage = (IStage)mValue;
        switch (_type) {
            case ExcludeType.None: {
                for (int i = 0; i < this.disbledStones.Length; ++i) {
                    disbledStones[i].gameObject.SetActive(false);
                }
                break;
            }
            case ExcludeType.Percussion: {
                // Fixed-cost stages get two icons, with the cost marker first.
                if (iStage.IsFixedCost) {
                    stones = new string[] { Fix_Cost, Percussion_Stone };
                }
                else {
                    stones = new string[] { Percussion_Stone };
                }
                break;
            }
            case ExcludeType.String: {
                if (iStage.IsFixedCost) {
                    stones = new string[] { Fix_Cost, String_Stone };
                }
                else {
                    stones = new string[] { String_Stone };
                }
                break;
            }
            case ExcludeType.Keyboard: {
                if (iStage.IsFixedCost) {
                    stones = new string[] { Fix_Cost, Keyboard_Stone };
                }
                else {
                    stones = new string[] { Keyboard_Stone };
                }
                break;
            }
            case ExcludeType.Wind: {
                if (iStage.IsFixedCost) {
                    stones = new string[] { Fix_Cost, Wind_Stone };
                }
                else {
                    stones = new string[] { Wind_Stone };
                }
                break;
            }
            case ExcludeType.Recover: {
                if (iStage.IsFixedCost) {
                    stones = new string[] { Fix_Cost, Recover_Stone };
                }
                else {
                    stones = new string[] { Recover_Stone };
                }
                break;
            }
            default: {
                throw new ArgumentOutOfRangeException();
            }
        }

        //Default
        if (_type != ExcludeType.None) {
            // Slots past the end of the built list are hidden. Example: Wind on a fixed-cost stage
            // with three slots puts Fix_Cost in slot 0 and Wind_Stone in slot 1, and hides slot 2;
            // with only one slot, Wind_Stone would not be shown.
            for (int i = 0; i < this.disbledStones.Length; ++i) {
                if (i < stones.Length) {
                    this.disbledStones[i].spriteName = stones[i];
                    this.disbledStones[i].gameObject.SetActive(true);
                }
                else {
                    this.disbledStones[i].gameObject.SetActive(false);
                }
            }
        }
    }
}
