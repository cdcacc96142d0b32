/*
 * Shows a deck's four instrument powers, HP and recovery, plus a bonus value for each, in NGUI
 * labels, and keeps no numbers of its own. Each property writes formatted text to its label, and
 * reading it back strips the group separators and parses that text. Init finds the component in
 * the scene and zeroes both sets of values. SetPowers and the SetFinalPower overloads fill the
 * labels from a PlayerStatusCalculator and restyle them by comparing values. PlayPowersAnimation
 * and PlayExtraPowersAnimation then run coroutines that count each base value toward base plus
 * bonus and each bonus toward zero.
 */
using UnityEngine;
using System.Collections;

public class GUIDetailDeckData : MonoBehaviour
{
    /// <summary>
    /// Timing for the counting coroutines: the wait in seconds before counting starts, and the
    /// seconds a count takes to go from its start value to its end value.
    /// </summary>
    [System.Serializable]
    public class InnerAnimationValue
    {
        public float delay;
        public float duration = 1.25f;
    }

    /// <summary>
    /// Copied into a label's TweenScale on every PlayPowerScaleOnTween call; with the defaults, the
    /// label grows from normal size to 1.35 times normal over 0.38 seconds.
    /// </summary>
    [System.Serializable]
    public class InnerPowerScaleValue
    {
        public float delay;
        public AnimationCurve curve;
        public float duration = 0.38f;

        public Vector3 from = new Vector3(1f, 1f, 1f);
        public Vector3 to = new Vector3(1.35f, 1.35f, 1.35f);
    }

    public InnerAnimationValue animationValue;
    public InnerPowerScaleValue powerScaleVal;

    public UILabel stringPowerLabel;
    public UILabel stringExtraPowerLabel;
    public UILabel percussionPowerLabel;
    public UILabel percussionExtraPowerLabel;
    public UILabel windPowerLabel;
    public UILabel windExtraPowerLabel;
    public UILabel keyboardPowerLabel;
    public UILabel keyboardExtraPowerLabel;
    public UILabel hpLabel;
    public UILabel hpExtraLabel;
    public UILabel recoveryLabel;
    public UILabel recoveryExtraLabel;

    /// <summary>
    /// defaultColor is for unchanged values, lessColor for negative or decreased values,
    /// powerMoreColor for increased base values and extraPowerMoreColor for positive bonuses.
    /// </summary>
    public Color defaultColor = new Color(0.141f, 0.102f, 0.102f, 1f);
    public Color lessColor = new Color(1f, 0.035f, 0.059f, 1f);
    public Color powerMoreColor = new Color(0.063f, 0.479f, 0.243f, 1f);
    public Color extraPowerMoreColor = new Color(0.137f, 1f, 0.161f, 1f);

    /// <summary>
    /// ComparationValue applies this effect, its color and its offset to a label whose value
    /// changed in either direction.
    /// </summary>
    public UILabel.Effect powerMoreEffect = UILabel.Effect.Shadow;
    public Color powerMoreEffectColor = new Color(0f, 0f, 0f, 1f);
    public Vector2 powerMoreEffectVector = new Vector2(2f, 1f);

    /// <summary>
    /// ComparationValue uses maxFontSize for changed values and defaultFontSize for unchanged ones.
    /// </summary>
    public int defaultFontSize = 16;
    public int maxFontSize = 18;

    /// <summary>
    /// Returns the instance found by the scene search, after it writes 0 to every base label and
    /// hides every bonus label. If no instance is found, data is null and ResetPowers throws a
    /// NullReferenceException.
    /// </summary>
    public static GUIDetailDeckData Init()
    {
        GUIDetailDeckData data = (GUIDetailDeckData)FindObjectOfType(typeof(GUIDetailDeckData));

        data.ResetPowers();
        data.ResetExtraPower();

        return data;
    }

    /// <summary>
    /// The label text is the only storage, so the getter throws FormatException whenever the text
    /// is not a whole number. The setter formats with "#,0", so 1234 becomes "1,234". It sets
    /// lessColor only for negative values; for zero or positive values the color stays at whatever
    /// ComparationValue or an earlier call left.
    /// </summary>
    public int StringPower
    {
        get
        {
            string val = RemoveCommas(stringPowerLabel.text);
            return int.Parse(val);
        }
        set
        {
            if (value < 0)
            {
                stringPowerLabel.color = lessColor;
            }

            stringPowerLabel.text = value.ToString("#,0");
        }
    }

    /// <summary>
    /// Same text-backed pattern as StringPower, using the percussion label.
    /// </summary>
    public int PercussionPower
    {
        get
        {
            string val = RemoveCommas(percussionPowerLabel.text);
            return int.Parse(val);
        }
        set
        {
            if (value < 0)
            {
                percussionPowerLabel.color = lessColor;
            }

            percussionPowerLabel.text = value.ToString("#,0");
        }
    }

    public int WindPower
    {
        get
        {
            string val = RemoveCommas(windPowerLabel.text);
            return int.Parse(val);
        }
        set
        {
            if (value < 0)
            {
                windPowerLabel.color = lessColor;
            }

            windPowerLabel.text = value.ToString("#,0");
        }
    }

    public int KeyboardPower
    {
        get
        {
            string val = RemoveCommas(keyboardPowerLabel.text);
            return int.Parse(val);
        }
        set
        {
            if (value < 0)
            {
                keyboardPowerLabel.color = lessColor;
            }

            keyboardPowerLabel.text = value.ToString("#,0");
        }
    }

    /// <summary>
    /// Same pattern for HP; a negative value turns the label red and it stays red until
    /// ComparationValue restyles it.
    /// </summary>
    public int HP
    {
        get
        {
            string val = RemoveCommas(hpLabel.text);
            return int.Parse(val);
        }
        set
        {
            if (value < 0)
            {
                hpLabel.color = lessColor;
            }

            hpLabel.text = value.ToString("#,0");
        }
    }

    public int Recovery
    {
        get
        {
            string val = RemoveCommas(recoveryLabel.text);
            return int.Parse(val);
        }
        set
        {
            if (value < 0)
            {
                recoveryLabel.color = lessColor;
            }

            recoveryLabel.text = value.ToString("#,0");
        }
    }

    /// <summary>
    /// A zero bonus writes "0" and hides the label, so the getter still parses 0. A positive bonus
    /// gets a '+' prefix and extraPowerMoreColor, so 1500 shows as "+1,500", which int.Parse reads
    /// back as 1500. A negative bonus keeps its minus sign and gets lessColor. Any nonzero value
    /// shows the label again.
    /// </summary>
    public int ExtraStringPower
    {
        get
        {
            string val = RemoveCommas(stringExtraPowerLabel.text);
            return int.Parse(val);
        }
        set
        {
            if (value == 0)
            {
                stringExtraPowerLabel.text = "0";
                stringExtraPowerLabel.gameObject.SetActive(false);

                return;
            }

            if (value >= 0)
            {
                stringExtraPowerLabel.text = "+" + value.ToString("#,0");
                stringExtraPowerLabel.color = extraPowerMoreColor;
            }
            else
            {
                stringExtraPowerLabel.text = value.ToString("#,0");
                stringExtraPowerLabel.color = lessColor;
            }

            stringExtraPowerLabel.gameObject.SetActive(true);
        }
    }

    public int ExtraPercussionPower
    {
        get
        {
            string val = RemoveCommas(percussionExtraPowerLabel.text);
            return int.Parse(val);
        }
        set
        {
            if (value == 0)
            {
                percussionExtraPowerLabel.text = "0";
                percussionExtraPowerLabel.gameObject.SetActive(false);

                return;
            }

            if (value >= 0)
            {
                percussionExtraPowerLabel.text = "+" + value.ToString("#,0");
                percussionExtraPowerLabel.color = extraPowerMoreColor;
            }
            else
            {
                percussionExtraPowerLabel.text = value.ToString("#,0");
                percussionExtraPowerLabel.color = lessColor;
            }

            percussionExtraPowerLabel.gameObject.SetActive(true);
        }
    }

    public int ExtraWindPower
    {
        get
        {
            string val = RemoveCommas(windExtraPowerLabel.text);
            return int.Parse(val);
        }
        set
        {
            if (value == 0)
            {
                windExtraPowerLabel.text = "0";
                windExtraPowerLabel.gameObject.SetActive(false);

                return;
            }

            if (value >= 0)
            {
                windExtraPowerLabel.text = "+" + value.ToString("#,0");
                windExtraPowerLabel.color = extraPowerMoreColor;
            }
            else
            {
                windExtraPowerLabel.text = value.ToString("#,0");
                windExtraPowerLabel.color = lessColor;
            }

            windExtraPowerLabel.gameObject.SetActive(true);
        }
    }

    public int ExtraKeyboardPower
    {
        get
        {
            string val = RemoveCommas(keyboardExtraPowerLabel.text);
            return int.Parse(val);
        }
        set
        {
            if (value == 0)
            {
                keyboardExtraPowerLabel.text = "0";
                keyboardExtraPowerLabel.gameObject.SetActive(false);

                return;
            }

            if (value >= 0)
            {
                keyboardExtraPowerLabel.text = "+" + value.ToString("#,0");
                keyboardExtraPowerLabel.color = extraPowerMoreColor;
            }
            else
            {
                keyboardExtraPowerLabel.text = value.ToString("#,0");
                keyboardExtraPowerLabel.color = lessColor;
            }

            keyboardExtraPowerLabel.gameObject.SetActive(true);
        }
    }

    public int ExtraHP
    {
        get
        {
            string val = RemoveCommas(hpExtraLabel.text);
            return int.Parse(val);
        }
        set
        {
            if (value == 0)
            {
                hpExtraLabel.text = "0";
                hpExtraLabel.gameObject.SetActive(false);

                return;
            }

            if (value >= 0)
            {
                hpExtraLabel.text = "+" + value.ToString("#,0");
                hpExtraLabel.color = extraPowerMoreColor;
            }
            else
            {
                hpExtraLabel.text = value.ToString("#,0");
                hpExtraLabel.color = lessColor;
            }

            hpExtraLabel.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Same visibility and sign rules as ExtraStringPower, applied to the recovery bonus label.
    /// </summary>
    public int ExtraRecovery
    {
        get
        {
            string val = RemoveCommas(recoveryExtraLabel.text);
            return int.Parse(val);
        }
        set
        {
            if (value == 0)
            {
                recoveryExtraLabel.text = "0";
                recoveryExtraLabel.gameObject.SetActive(false);

                return;
            }

            if (value >= 0)
            {
                recoveryExtraLabel.text = "+" + value.ToString("#,0");
                recoveryExtraLabel.color = extraPowerMoreColor;
            }
            else
            {
                recoveryExtraLabel.text = value.ToString("#,0");
                recoveryExtraLabel.color = lessColor;
            }

            recoveryExtraLabel.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// "#,0" formatting uses the current culture's group separator, so that separator is removed
    /// along with literal commas. For example, "12,345" becomes "12345", and in a culture whose
    /// separator is a period, "12.345" becomes "12345" as well.
    /// </summary>
    public string RemoveCommas(string _val)
    {
        return _val.Replace(",", string.Empty).Replace(System.Globalization.NumberFormatInfo.CurrentInfo.NumberGroupSeparator, string.Empty);
    }

    /// <summary>
    /// Removes every '+' and '-', so "-1,200" becomes "1,200" and the sign is lost.
    /// </summary>
    public string RemoveSymbol(string _val)
    {
        return _val.Replace("+", string.Empty).Replace("-", string.Empty);
    }

    /// <summary>
    /// Each label shows "0" afterwards, but a red color left by an earlier negative value stays,
    /// because the setter changes color only for negatives.
    /// </summary>
    public void ResetPowers()
    {
        StringPower = 0;
        PercussionPower = 0;
        WindPower = 0;
        KeyboardPower = 0;
        HP = 0;
        Recovery = 0;
    }

    /// <summary>
    /// Shows all six bonus labels, including zero-valued ones that then display "0";
    /// CloseExtraPower hides all six. Neither method changes any text.
    /// </summary>
    public void ShowExtraPower()
    {
        ManageLabels(true);
    }

    public void CloseExtraPower()
    {
        ManageLabels(false);
    }

    /// <summary>
    /// Each bonus setter hides its label when given 0, so this both zeroes and hides every bonus.
    /// </summary>
    public void ResetExtraPower()
    {
        ExtraStringPower = 0;
        ExtraPercussionPower = 0;
        ExtraWindPower = 0;
        ExtraKeyboardPower = 0;
        ExtraHP = 0;
        ExtraRecovery = 0;
    }

    private void ManageLabels(bool _show)
    {
        stringExtraPowerLabel.gameObject.SetActive(_show);
        percussionExtraPowerLabel.gameObject.SetActive(_show);
        windExtraPowerLabel.gameObject.SetActive(_show);
        keyboardExtraPowerLabel.gameObject.SetActive(_show);
        hpExtraLabel.gameObject.SetActive(_show);
        recoveryExtraLabel.gameObject.SetActive(_show);
    }

    /// <summary>
    /// Base values are written first, then the bonuses, which show or hide their own labels.
    /// SetPowersDefaultForm then puts every base label back in the neutral style, which also
    /// replaces a lessColor set by a negative value.
    /// </summary>
    public void SetPowers(PlayerStatusCalculator _calculator)
    {
        StringPower = _calculator.GetPower(MusicalInstrument.String);
        PercussionPower = _calculator.GetPower(MusicalInstrument.Percussion);
        WindPower = _calculator.GetPower(MusicalInstrument.Wind);
        KeyboardPower = _calculator.GetPower(MusicalInstrument.Keyboard);
        HP = _calculator.Hp;
        Recovery = _calculator.Rec;

        ExtraStringPower = _calculator.GetExtraPower(MusicalInstrument.String);
        ExtraPercussionPower = _calculator.GetExtraPower(MusicalInstrument.Percussion);
        ExtraWindPower = _calculator.GetExtraPower(MusicalInstrument.Wind);
        ExtraKeyboardPower = _calculator.GetExtraPower(MusicalInstrument.Keyboard);
        ExtraHP = _calculator.ExtraHp;
        ExtraRecovery = _calculator.ExtraRec;

        SetPowersDefaultForm();
    }

    /// <summary>
    /// Comparing 0 with 0 always takes the equal branch of ComparationValue: default color, no
    /// effect and the default font size.
    /// </summary>
    public void SetPowersDefaultForm()
    {
        ComparationValue(hpLabel, 0, 0);
        ComparationValue(stringPowerLabel, 0, 0);
        ComparationValue(windPowerLabel, 0, 0);
        ComparationValue(recoveryLabel, 0, 0);
        ComparationValue(percussionPowerLabel, 0, 0);
        ComparationValue(keyboardPowerLabel, 0, 0);
    }

    /// <summary>
    /// Writes the final values without restyling, so each label keeps its earlier style unless a
    /// value is negative, which turns it red.
    /// </summary>
    public void SetFinalPower(PlayerStatusCalculator _calculator)
    {
        StringPower = _calculator.GetFinalPower(MusicalInstrument.String);
        PercussionPower = _calculator.GetFinalPower(MusicalInstrument.Percussion);
        WindPower = _calculator.GetFinalPower(MusicalInstrument.Wind);
        KeyboardPower = _calculator.GetFinalPower(MusicalInstrument.Keyboard);
        HP = _calculator.FinalHp;
        Recovery = _calculator.FinalRec;
    }

    /// <summary>
    /// Styles each label by comparing the base calculator's final value with the final
    /// calculator's, then writes the final calculator's values. For example, 1200 against 1500
    /// gives green, a larger font and a scale pulse; 1500 against 1200 gives red and a larger font.
    /// Because the text is written after the styling, a negative final value ends up red even if it
    /// went up.
    /// </summary>
    public void SetFinalPower(PlayerStatusCalculator _baseCalculator, PlayerStatusCalculator _finalCalculator)
    {
        var types = new[] { MusicalInstrument.String, MusicalInstrument.Percussion, MusicalInstrument.Wind, MusicalInstrument.Keyboard };
        for (int i = 0; i < types.Length; ++i)
        {
            FinalPowerFilter(types[i], _baseCalculator, _finalCalculator);
        }

        ComparationValue(hpLabel, _baseCalculator.FinalHp, _finalCalculator.FinalHp);
        ComparationValue(recoveryLabel, _baseCalculator.FinalRec, _finalCalculator.FinalRec);

        SetFinalPower(_finalCalculator);
    }

    /// <summary>
    /// Maps an instrument to its base label; any other enum value throws
    /// ArgumentOutOfRangeException. A new instrument needs a case here and an entry in the caller's
    /// array.
    /// </summary>
    private void FinalPowerFilter(MusicalInstrument _type, PlayerStatusCalculator _baseCalculator,
        PlayerStatusCalculator _finalCalculator)
    {
        UILabel label;

        switch (_type)
        {
            case MusicalInstrument.String:
                label = stringPowerLabel;
                break;
            case MusicalInstrument.Percussion:
                label = percussionPowerLabel;
                break;
            case MusicalInstrument.Wind:
                label = windPowerLabel;
                break;
            case MusicalInstrument.Keyboard:
                label = keyboardPowerLabel;
                break;
            default:
                throw new System.ArgumentOutOfRangeException();
        }

        ComparationValue(label, _baseCalculator.GetFinalPower(_type), _finalCalculator.GetFinalPower(_type));
    }

    /// <summary>
    /// A decrease gets the same effect and font size as an increase but is colored red and gets no
    /// scale pulse. An equal value clears the effect and restores the default font size, leaving
    /// effectColor and effectDistance as they were.
    /// </summary>
    private void ComparationValue(UILabel _label, int _base, int _final)
    {
        if (_final > _base)
        {
            _label.color = powerMoreColor;
            _label.effectStyle = powerMoreEffect;
            _label.effectColor = powerMoreEffectColor;
            _label.effectDistance = powerMoreEffectVector;
            _label.fontSize = maxFontSize;
            PlayPowerScaleOnTween(_label);
        }
        else if (_final < _base)
        {
            _label.color = lessColor;
            _label.effectStyle = powerMoreEffect;
            _label.effectColor = powerMoreEffectColor;
            _label.effectDistance = powerMoreEffectVector;
            _label.fontSize = maxFontSize;
        }
        else
        {
            _label.color = defaultColor;
            _label.effectStyle = UILabel.Effect.None;
            _label.fontSize = defaultFontSize;
        }
    }

    /// <summary>
    /// Reads each base value and bonus from the label text and counts base toward base plus bonus;
    /// there is no callback, and the bonus labels are not touched. Each coroutine first yields on
    /// its delay, so calling this and PlayExtraPowersAnimation in the same frame makes both read
    /// the original texts.
    /// </summary>
    public void PlayPowersAnimation()
    {
        PowerAnimation(hpLabel, HP, HP + ExtraHP);
        PowerAnimation(recoveryLabel, Recovery, Recovery + ExtraRecovery);
        PowerAnimation(stringPowerLabel, StringPower, StringPower + ExtraStringPower);
        PowerAnimation(windPowerLabel, WindPower, WindPower + ExtraWindPower);
        PowerAnimation(percussionPowerLabel, PercussionPower, PercussionPower + ExtraPercussionPower);
        PowerAnimation(keyboardPowerLabel, KeyboardPower, KeyboardPower + ExtraKeyboardPower);
    }

    /// <summary>
    /// Each bonus counts down to 0, and the callback writes the final value through the property,
    /// which sets the text to "0" and hides the label.
    /// </summary>
    public void PlayExtraPowersAnimation()
    {
        ExtraPowerAnimation(hpExtraLabel, ExtraHP, val => { ExtraHP = val; });
        ExtraPowerAnimation(recoveryExtraLabel, ExtraRecovery, val => { ExtraRecovery = val; });
        ExtraPowerAnimation(stringExtraPowerLabel, ExtraStringPower, val => { ExtraStringPower = val; });
        ExtraPowerAnimation(windExtraPowerLabel, ExtraWindPower, val => { ExtraWindPower = val; });
        ExtraPowerAnimation(percussionExtraPowerLabel, ExtraPercussionPower, val => { ExtraPercussionPower = val; });
        ExtraPowerAnimation(keyboardExtraPowerLabel, ExtraKeyboardPower, val => { ExtraKeyboardPower = val; });
    }

    public void PowerAnimation(UILabel _label, int _start, int _end, System.Action<int> _callback = null)
    {
        StartCoroutine(PowerCounting(_label, _start, _end, _callback));
    }

    public void ExtraPowerAnimation(UILabel _label, int _val, System.Action<int> _callback = null)
    {
        StartCoroutine(ExtraPowerCounting(_label, _val, _callback));
    }

    /// <summary>
    /// Each frame countTime rises by deltaTime divided by the duration. The loop runs while
    /// countTime is at most 1, and Lerp clamps t to 1, so the last frame shows exactly _end. For
    /// example, counting from 1000 to 1300 over 1.25 seconds shows 1150 at about 0.625 seconds. The
    /// value is floored, and the callback receives the final value, which equals _end.
    /// </summary>
    IEnumerator PowerCounting(UILabel _label, int _start, int _end, System.Action<int> _callback = null)
    {
        yield return new WaitForSeconds(animationValue.delay);

        float countTime = 0f;
        int target = 0;
        while (countTime <= 1f)
        {
            countTime += (Time.deltaTime / animationValue.duration);
            float vals = Mathf.Lerp(_start, _end, countTime);
            target = Mathf.FloorToInt(vals);
            _label.text = target.ToString("#,0");
            yield return null;
        }

        // Only a value that actually changed gets the scale pulse at the end of the count.
        if (_start != _end)
        {
            PlayPowerScaleOnTween(_label);
        }

        if (_callback != null)
        {
            _callback(target);
        }
    }

    /// <summary>
    /// Counts _val toward 0 on the same timing as PowerCounting. A '+' is added whenever the
    /// floored value is at least 0, so a count from -300 shows "-151" at the halfway point (Lerp
    /// gives -150.5) and "+0" on its last frame.
    /// </summary>
    IEnumerator ExtraPowerCounting(UILabel _label, int _val, System.Action<int> _callback = null)
    {
        yield return new WaitForSeconds(animationValue.delay);

        float countTime = 0f;
        int target = 0;
        while (countTime <= 1f)
        {
            countTime += (Time.deltaTime / animationValue.duration);
            float vals = Mathf.Lerp(_val, 0, countTime);
            target = Mathf.FloorToInt(vals);

            var findMarking = target >= 0 ? "+" : string.Empty;
            _label.text = findMarking + target.ToString("#,0");
            yield return null;
        }

        if (_callback != null)
        {
            _callback(target);
        }
    }

    /// <summary>
    /// Reuses the label's TweenScale or adds one, then applies the current settings.
    /// ResetToBeginning makes each call replay the pulse from 'from' instead of continuing a
    /// running pulse.
    /// </summary>
    private void PlayPowerScaleOnTween(UILabel _label)
    {
        var addComp = _label.GetComponent<TweenScale>();
        if (addComp == null)
        {
            addComp = _label.gameObject.AddComponent<TweenScale>();
        }
        addComp.enabled = true;

        addComp.duration = powerScaleVal.duration;
        addComp.delay = powerScaleVal.delay;

        addComp.animationCurve = powerScaleVal.curve;
        addComp.from = powerScaleVal.from;
        addComp.to = powerScaleVal.to;

        addComp.ResetToBeginning();
    }

    /// <summary>
    /// Looks up the component on every access and returns null if this object has no TweenPosition.
    /// </summary>
    public TweenPosition Mover
    {
        get { return GetComponent<TweenPosition>(); }
    }

    /// <summary>
    /// True unless some base or bonus value is positive, so all zeros or all negatives count as
    /// empty. It parses all twelve labels, so any text that is not a whole number throws.
    /// </summary>
    public bool IsEmptyPowerState
    {
        get
        {
            var result = true;

            var powerArray = new[] { StringPower, ExtraStringPower, WindPower, ExtraWindPower, PercussionPower, ExtraPercussionPower, KeyboardPower, ExtraKeyboardPower,
                HP, ExtraHP, Recovery, ExtraRecovery };

            foreach (var power in powerArray)
            {
                if (power > 0)
                {
                    result = false;
                    break;
                }
            }

            return result;
        }
    }
}
