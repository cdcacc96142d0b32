/*
 * A toggleable instrument-type ball for the sort UI, built the same way as the genre ball.
 * SetOnMusicianTypeBall stores the MusicalInstrument, chooses its sprite and applies the starting
 * disabled look. Clicks are ignored until AllowClick(true) is called. After that, each click flips
 * the disabled state, updates the gray tint and the cancelBall overlay, and passes the new state
 * to onClicked. PlayButtonScaleOnTween replays the TweenScale on the same GameObject using
 * scaleVal, and GetTween lazily returns the TweenPosition that callers use to move the ball.
 */
using System;
using UnityEngine;


public class GUISortBallTypeButton : MonoBehaviour , GUIIPingPongButton
{
    public GUIPingpongScaleValue scaleVal;
    public UISprite              ballSprite;
    public UIWidget              cancelBall;

    public Action<GUISortBallTypeButton, bool> onClicked;

    private MusicalInstrument myType;
    private bool isDisabled   = false;
    private bool isAllowClick = false;

    private TweenPosition myTween;
    private TweenScale    mScaler;

    public void SetOnMusicianTypeBall(MusicalInstrument _type, bool _isDisable)
    {
        myType = _type;

        SetValueOnMusicianype(_type);
        BallDisabled(_isDisable);
    }

    /// <summary>
    /// Disabled means a grayed sprite plus a visible cancel mark; IsDisabled reads this same flag.
    /// </summary>
    public void BallDisabled(bool _isDisable)
    {
        isDisabled = _isDisable;
        cancelBall.gameObject.SetActive(_isDisable);

        Color targetColor = (_isDisable == true ? Color.gray : Color.white);
        ballSprite.color  = targetColor;
    }

    private void OnClick()
    {
        if (isAllowClick)
        {
            // The state flips before onClicked so the handler sees the value after the click; for
            // example, an enabled ball reports true.
            BallDisabled(!isDisabled);

            if (onClicked != null)
                onClicked(this, isDisabled);
        }
    }

    public void AllowClick(bool _isAllow)
    {
        isAllowClick = _isAllow;
    }

    private void SetValueOnMusicianype(MusicalInstrument _type)
    {
        GUISpriteNameResident spriteNameReisdent = GUISpriteNameResident.Instance;

        //  Spite 셋팅
        switch (_type)
        {
            case MusicalInstrument.String:
                ballSprite.spriteName = spriteNameReisdent.Sort_String_Ball;
                break;
            case MusicalInstrument.Percussion:
                ballSprite.spriteName = spriteNameReisdent.Sort_Percussion_Ball;
                break;
            case MusicalInstrument.Wind:
                ballSprite.spriteName = spriteNameReisdent.Sort_Wind_Ball;
                break;
            case MusicalInstrument.Keyboard:
                ballSprite.spriteName = spriteNameReisdent.Sort_Keyboard_Ball;
                break;
            case MusicalInstrument.Mystery:
                ballSprite.spriteName = spriteNameReisdent.Sort_Mystery_Ball;
                break;
            // Unknown instruments fall back to the Mystery sprite and log a message, so every type
            // assigns some sprite rather than keeping the previous one.
            default:
                ballSprite.spriteName = spriteNameReisdent.Sort_Mystery_Ball;
                Debug.Log("case not match");
                break;
        }
    }

    /// <summary>
    /// Needs a TweenScale component on this GameObject, looked up once and cached. The supplied
    /// callback is wrapped because TweenScale takes an EventDelegate.Callback, and it runs when the
    /// scale finishes.
    /// </summary>
    public void PlayButtonScaleOnTween(Action _callback = null)
    {
        if (mScaler == null)
            mScaler = gameObject.GetComponent<TweenScale>();

        if (mScaler.onFinished.Count > 0)
            mScaler.onFinished.Clear();

        EventDelegate.Callback callback = delegate {

            if (_callback != null)
                _callback();

        };

        mScaler.duration = scaleVal.duration;
        mScaler.delay = scaleVal.delay;
        mScaler.animationCurve = scaleVal.curve;

        mScaler.from = scaleVal.from;
        mScaler.to = scaleVal.to;

        mScaler.enabled = true;
        mScaler.ResetToBeginning();
        mScaler.SetOnFinished(callback);
    }

    public MusicalInstrument MyType
    {
        get { return myType; }
    }

    public bool IsDisabled
    {
        get { return isDisabled; }
    }

    public TweenPosition GetTween
    {
        get
        {
            if (myTween == null)
                myTween = GetComponent<TweenPosition>();

            return myTween;
        }
    }

}
