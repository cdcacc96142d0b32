/*
 * Popup showing how one genre fares against its neighbours. FadeIn(Genre) resets the panel, fills
 * the title and two matchup labels, dims the other genre widgets and, after a short coroutine
 * wait, plays a scale and alpha fade-in; when the scale ends, the two neighbouring genres pulse
 * and clicks are enabled. OK or the backdrop disables input and fades out, and the fade-out's end
 * fires the close callbacks, hides the panel and resets colours and the OK button. Tutorial opens
 * play only the scale and park btnOk in mSavedBtnOk until the next FadeIn(Genre).
 */
using System.Collections;
using UnityEngine;

public class GUIFullcardGenreStatPanel : GUIBaseFadePanel
{
    //vars
    //------------------------------------------

    public InnerGenreColourValue[] colours;

    public TweenScale mainScaler;
    public TweenAlpha mainAlpher;
    public GUIScaleValue mainScaleVal;
    public GUIAlphaValue mainAlphaVal;

    /// <summary>
    /// Pulse settings for genre widgets: dimmed widgets rest at from, and the two pulsing ones
    /// ping-pong between from and to.
    /// </summary>
    public InnerColorValue genreColorVal;
    public InnerGenreTween[] genreWidgets;

    public GUIOnMouse2dArea btnOk;
    private TweenScale btnOkScaler;
    private GUIOnMouse2dArea mSavedBtnOk;
    public GUIOnButtonItemSelected btnBackdrop;

    public UILabel titleNameLabel;
    public UILabel topDescNameLabel;
    public UILabel topDescValueLabel;
    public UILabel bottomDescNameLabel;
    public UILabel bottomDescValueLabel;

    public UILabel winLabel;
    public UILabel loseLabel;

    private Genre mGenre;
    //------------------------------------------

    [System.Serializable]
    public class InnerColorValue
    {
        public float delay = 0;
        public AnimationCurve curve;
        public Color from = Color.white;
        public Color to = Color.gray;
        public float duration = 0.55f;
    }

    [System.Serializable]
    public class InnerGenreTween
    {
        public Genre genre;
        public TweenColor tween;
    }

    [System.Serializable]
    public class InnerGenreColourValue
    {
        public Genre genre;
        public Color color = Color.white;
    }

    public void FadeIn(Genre _genre)
    {
        mGenre = _genre;
        // Restores the OK button a tutorial open removed, so SetValueOnOkButton has a button to
        // wire.
        if (btnOk == null) { btnOk = mSavedBtnOk; }
        SetValueOnStart();
    }

    public void FadeOut()
    {
        AllowClick(false);
        PlayOnTween(false);
        if (headTitle != null) { headTitle.FadeOut(); }
    }

    public void FadeInTutorial()
    {
        gameObject.SetActive(true);
        // Only the scale tween plays, with no finish callback, so the labels, alpha and click
        // wiring of a normal open are skipped.
        PlayMainScaleOnTween(true, null);
        if (btnOk != null) { mSavedBtnOk = btnOk; }
        // With btnOk null, OnCloseFinished skips the OK button reset.
        btnOk = null;
    }

    public void FadeOutTutorial()
    {
        PlayOnTween(false);
    }

    protected override string FadeIn(string _msg)
    {
        //Data Streaming!
        PlayOnTween(true);
        return _msg;
    }

    protected override void OnHeadDiscButtonClick()
    {
        
    }

    protected override void OnMainmapButtonClick()
    {
       
    }

    public override void AllowClick(bool _isAllow)
    {
        // Unity reports a destroyed component as equal to null, so this guards calls that arrive
        // after the panel is destroyed.
        if (this == null) { return; }
        btnBackdrop.AllowClick(_isAllow);
        btnOk.AllowClick(_isAllow);
    }

    protected override void SetValueOnStart()
    {
        // Falls back to a new "GUI Sound" object when no shared GUIMainSound instance exists,
        // since the click handlers call mySound.
        mySound = GUIMainSound.Instance;
        if (mySound == null)
        {
            var soundObj = new GameObject("GUI Sound");
            mySound = soundObj.AddComponent<GUIMainSound>();
        }

        // Starting at the tween's start scale and zero alpha keeps the panel from showing its
        // final look before the fade-in.
        mainScaler.transform.localScale = mainScaleVal.start;
        mainAlpher.gameObject.GetComponent<UIRect>().alpha = 0;

        SetValueOnOkButton();

        //set title
        string _gName = Localization.Get(mGenre.ToString());
        // The localized title template has its "{genre}" placeholder replaced by the localized
        // genre name.
        titleNameLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.genre_title).Replace("{genre}", _gName);

        DropItems();
        SetLabels();

        transform.gameObject.SetActive(true);
        // After 0.035 seconds the coroutine calls FadeIn(string), which starts the opening tweens.
        StartCoroutine(WaitForDataStreaming(0.035f));
    }

    private void SetLabels()
    {
        // Example for Rock: winLabel shows the attack text, the localized Country name and
        // GenreWeakpoint(Rock, Country) as a whole-number percent (0.25 shows as 25%), coloured
        // with Country's entry; loseLabel does the same for Jazz.
        winLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.attack) + " " + Localization.Get(LoseMe(mGenre).ToString()) + "  " + LoseMyGenre(mGenre).ToString("P0");
        winLabel.color = getColor(LoseMe(mGenre));

        loseLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.attack) + " " + Localization.Get(WinMe(mGenre).ToString()) + "  " + WinMyGenre(mGenre).ToString("P0");
        loseLabel.color = getColor(WinMe(mGenre));
    }

    protected override IEnumerator WaitForDataStreaming(float _time)
    {
        yield return new WaitForSeconds(_time);
        FadeIn("edit..11/11/58");
    }

    private void DropItems()
    {
        // Every widget except the chosen genre's is reset to genreColorVal.from; the chosen one
        // keeps the colour it last had.
        for (int i = 0; i < genreWidgets.Length; i++)
        {
            if (genreWidgets[i].genre != mGenre)
            {
                genreWidgets[i].tween.GetComponent<UIWidget>().color = genreColorVal.from;
            }
        }
    }

    /// <summary>
    /// Picks the two genres next to mGenre in the cycle Rock, Jazz, Classic, Country, the same ones
    /// WinMe and LoseMe return, and starts their pulse; for Classic that is Jazz and Country.
    /// </summary>
    private void VerifyAlternativeLife()
    {
        // Room for two tweens, so genreWidgets must hold at most one entry per genre.
        TweenColor[] _tweens = new TweenColor[2];
        int _count = 0;
        switch (mGenre)
        {
            case Genre.Rock:
                foreach (InnerGenreTween _item in genreWidgets)
                {
                    if (_item.genre == Genre.Jazz || _item.genre == Genre.Country)
                    {
                        _tweens[_count] = _item.tween;
                        _count ++;
                    }
                }
                break;
            case Genre.Jazz:
                foreach (InnerGenreTween _item in genreWidgets)
                {
                    if (_item.genre == Genre.Rock || _item.genre == Genre.Classic)
                    {
                        _tweens[_count] = _item.tween;
                        _count++;
                    }
                }
                break;
            case Genre.Classic:
                foreach (InnerGenreTween _item in genreWidgets)
                {
                    if (_item.genre == Genre.Jazz || _item.genre == Genre.Country)
                    {
                        _tweens[_count] = _item.tween;
                        _count++;
                    }
                }
                break;
            case Genre.Country:
                foreach (InnerGenreTween _item in genreWidgets)
                {
                    if (_item.genre == Genre.Rock || _item.genre == Genre.Classic)
                    {
                        _tweens[_count] = _item.tween;
                        _count++;
                    }
                }
                break;
            default:
                Debug.Log("case not match!!");
                break;
        }

        PlayGenreColorOnTween(_tweens);
    }

    /// <summary>
    /// LoseMe and WinMe are inverse steps around the cycle Rock, Jazz, Classic, Country: LoseMe
    /// steps back (Rock gives Country) and WinMe steps forward (Rock gives Jazz); None maps to None
    /// and any other value throws.
    /// </summary>
    private Genre LoseMe(Genre _genre)
    {
        switch (_genre)
        {
            case Genre.None:
                return Genre.None;
            case Genre.Rock:
                return Genre.Country;
            case Genre.Jazz:
                return Genre.Rock;
            case Genre.Classic:
                return Genre.Jazz;
            case Genre.Country:
                return Genre.Classic;
            default:
                throw new System.ArgumentOutOfRangeException();
        }
    }

    private Genre WinMe(Genre _genre)
    {
        switch (_genre)
        {
            case Genre.None:
                return Genre.None;
            case Genre.Rock:
                return Genre.Jazz;
            case Genre.Jazz:
                return Genre.Classic;
            case Genre.Classic:
                return Genre.Country;
            case Genre.Country:
                return Genre.Rock;
            default:
                throw new System.ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Both rates come from FunctionBeta.GenreWeakpoint with the given genre first and the
    /// neighbouring genre second.
    /// </summary>
    private float LoseMyGenre(Genre _genre)
    {
        return FunctionBeta.GenreWeakpoint(_genre, LoseMe(_genre));
    }

    private float WinMyGenre(Genre _genre)
    {
        return FunctionBeta.GenreWeakpoint(_genre, WinMe(_genre));
    }

    /// <summary>
    /// Returns the first matching entry in colours, or white when the genre has none.
    /// </summary>
    private Color getColor(Genre _genre)
    {
        Color _color = Color.white;
        foreach (InnerGenreColourValue _item in colours)
        {
            if (_item.genre == _genre)
            {
                _color = _item.color;
                break;
            }
        }
        return _color;
    }

    private void SetValueOnOkButton()
    {
        // The scaler is looked up once; the handlers below are assigned with =, so reopening the
        // panel replaces them rather than stacking.
        if (btnOkScaler == null) { btnOkScaler = btnOk.GetComponent<TweenScale>(); }
        UIWidget wOk = btnOk.GetComponent<UIWidget>();

        // The OK widget turns gray on a press inside its area and white again on
        // onMouseDownOutSideArea or onMouseUp; a release inside triggers OnOkButtonClick.
        btnOk.onMouseDownInArea = () =>
        {
            wOk.color = Color.gray;
        };
        btnOk.onMouseDownOutSideArea = () =>
        {
            wOk.color = Color.white;
        };
        btnOk.onMouseUp = () =>
        {
            wOk.color = Color.white;
        };

        btnOk.onMouseUpInArea = OnOkButtonClick;
    }

    protected override void PlayOnTween(bool _isFadeIn)
    {
        if (_isFadeIn)
        {
            // Only the scale tween carries a callback, so its duration decides when the open or
            // close counts as finished.
            PlayMainScaleOnTween(true, OnStartFinished);
            PlayMainAlphaOnTween(true);
        }
        else
        {
            PlayMainScaleOnTween(false, OnCloseFinished);
            PlayMainAlphaOnTween(false);
        }
    }

    private void PlayMainScaleOnTween(bool _isFadeIn,System.Action _callback = null)
    {
        // Clearing old handlers stops OnStartFinished from firing again when the same tweener is
        // reused for closing.
        if (mainScaler.onFinished.Count > 0) { mainScaler.onFinished.Clear(); }
        EventDelegate.Callback _tmp = new EventDelegate.Callback(() =>
        {
            if (_callback != null) { _callback(); }
        });

        if (_isFadeIn)
        {
            mainScaler.duration = mainScaleVal.durationIn;
            mainScaler.delay = mainScaleVal.delayIn;
            mainScaler.animationCurve = mainScaleVal.curveIn;
            // Opening goes from mainScaleVal.start to full size; closing goes from full size to
            // mainScaleVal.end.
            mainScaler.from = mainScaleVal.start;
            mainScaler.to = Vector3.one;
            mainScaler.enabled = true;
            mainScaler.ResetToBeginning();
        }
        else
        {
            mainScaler.duration = mainScaleVal.durationOut;
            mainScaler.delay = mainScaleVal.delayOut;
            mainScaler.animationCurve = mainScaleVal.curveOut;
            mainScaler.from = Vector3.one;
            mainScaler.to = mainScaleVal.end;
            mainScaler.enabled = true;
            mainScaler.ResetToBeginning();
        }

        mainScaler.SetOnFinished(_tmp);
    }

    private void PlayMainAlphaOnTween(bool _isFadeIn)
    {
        // Alpha mirrors the scale tween, start to 1 or 1 to end, without a finish callback.
        if (_isFadeIn)
        {
            mainAlpher.enabled = true;
            mainAlpher.duration = mainAlphaVal.durationIn;
            mainAlpher.delay = mainAlphaVal.delayIn;
            mainAlpher.animationCurve = mainAlphaVal.curveIn;
            mainAlpher.from = mainAlphaVal.start;
            mainAlpher.to = 1;
            mainAlpher.ResetToBeginning();
        }
        else
        {
            mainAlpher.enabled = true;
            mainAlpher.duration = mainAlphaVal.durationOut;
            mainAlpher.delay = mainAlphaVal.delayOut;
            mainAlpher.animationCurve = mainAlphaVal.curveOut;
            mainAlpher.from = 1;
            mainAlpher.to = mainAlphaVal.end;
            mainAlpher.ResetToBeginning();
        }
    }

    private void PlayGenreColorOnTween(TweenColor[] _tweens)
    {
        for (int i = 0; i < _tweens.Length; i++)
        {
            _tweens[i].enabled = true;
            _tweens[i].duration = genreColorVal.duration;
            _tweens[i].delay = genreColorVal.delay;
            _tweens[i].animationCurve = genreColorVal.curve;
            // PingPong keeps each widget cycling between from and to until StopGenreColor disables
            // it.
            _tweens[i].style = UITweener.Style.PingPong;
            _tweens[i].from = genreColorVal.from;
            _tweens[i].to = genreColorVal.to;
        }
    }

    private void PlayOkButtonScaleOnTween(System.Action _callback = null)
    {
        // Uses the duration and values already set on the OK button's TweenScale; adding after the
        // clear leaves _callback as its single handler.
        if (btnOkScaler.onFinished.Count > 0) { btnOkScaler.onFinished.Clear(); }
        EventDelegate.Callback _tmp = new EventDelegate.Callback(() =>
        {
            if (_callback != null) { _callback(); }
        });

        btnOkScaler.enabled = true;
        btnOkScaler.AddOnFinished(_tmp);
    }

    /// <summary>
    /// The argument is unused; every genre tween is stopped, its widget set to genreColorVal.to and
    /// rewound, and the chosen genre keeps that colour on the next open.
    /// </summary>
    private void StopGenreColor(TweenColor _tween)
    {
        for (int i = 0; i < genreWidgets.Length; i++)
        {
            genreWidgets[i].tween.enabled = false;
            genreWidgets[i].tween.GetComponent<UIWidget>().color = genreColorVal.to;
            genreWidgets[i].tween.ResetToBeginning();
        }
    }

    protected override void OnStartFinished()
    {
        StartCoroutine(FFPS_Finished());
    }

    protected override IEnumerator FFPS_Finished()
    {
        // The backdrop is wired only after the frame ends and the pulse starts, and input is
        // enabled last, after onStartFinished has run.
        yield return new WaitForEndOfFrame();
        VerifyAlternativeLife();
        btnBackdrop.onClick = OnBackdropClick;
        if (onStartFinished != null) { onStartFinished(); }
        AllowClick(true);
    }

    protected override void OnCloseFinished()
    {
        // External close callbacks run before the panel is deactivated and its colours and OK
        // button are reset.
        if (onCloseFinished != null) { onCloseFinished(); }
        if (onInsideCloseFinished != null) { onInsideCloseFinished(); }
        transform.gameObject.SetActive(false);
        StopGenreColor(null);
        // btnOk is null after a tutorial open, so the OK reset is skipped then.
        if (btnOk != null)
        {
            btnOk.GetComponent<UIWidget>().color = Color.white;
            btnOk.Reset();
            btnOkScaler.ResetToBeginning();
        }
    }

    /// <summary>
    /// Input is disabled first so another click cannot start a second close; the backdrop fades out
    /// at once.
    /// </summary>
    private void OnBackdropClick()
    {
        AllowClick(false);
        mySound.CancelPlaySound(true);
        FadeOut();
    }

    private void OnOkButtonClick()
    {
        AllowClick(false);
        mySound.CancelPlaySound(true);
        // The fade-out starts only after the OK button's scale tween finishes.
        PlayOkButtonScaleOnTween(() =>
        {
            FadeOut();
        });
    }
}
