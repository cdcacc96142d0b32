/*
 * A toggleable genre ball for the sort UI. SetOnGenreBall picks the sprite for a Genre and applies
 * the starting disabled look. Once AllowClick(true) has been called, each click flips the disabled
 * state and passes the new state to onClicked. The disabled look is a gray sprite tint plus the
 * visible cancelBall overlay. PlayButtonScaleOnTween restarts the TweenScale on the same
 * GameObject with the scaleVal settings, and GetTween lazily fetches the TweenPosition that
 * callers use to move the ball.
 */
using System;
using UnityEngine;


public class GUIGenreBallSortButton : MonoBehaviour, GUIIPingPongButton
{
    public GUIPingpongScaleValue scaleVal;
    public UISprite genreBallSprite;
    public UIWidget cancelBall;

    public Action<GUIGenreBallSortButton, bool> onClicked;

    private Genre          myType;
    private bool           isDisabled   = false;
    /// <summary>
    /// Starts false, so clicks are ignored until AllowClick(true) is called.
    /// </summary>
    private bool           isAllowClick = false;

    private TweenPosition myTween;
    private TweenScale    mScaler;

    public void SetOnGenreBall(Genre _type, bool _isDisable = false)
    {
        myType = _type;

        SetValueOnGenreType(_type);
        OnBallDisabled(_isDisable);
    }

    public void OnBallDisabled(bool _isDisable)
    {
        isDisabled = _isDisable;
        cancelBall.gameObject.SetActive(_isDisable);

        Color targetColor = (_isDisable == true ? Color.gray : Color.white);
        genreBallSprite.color = targetColor;
    }

    private void OnClick()
    {
        if(isAllowClick) {
            // The state is toggled before onClicked runs, so the handler receives the state after
            // the click: clicking an enabled ball reports true, meaning it is now disabled.
            OnBallDisabled(!isDisabled);

            if (onClicked != null)
                onClicked(this, isDisabled);
        }
    }

    public void AllowClick(bool _isAllow)
    {
        isAllowClick = _isAllow;
    }
	
    /// <summary>
    /// Genre values other than Rock, Country, Classic and Jazz leave spriteName as it was.
    /// </summary>
    private void SetValueOnGenreType(Genre _type)
    {
        GUISpriteNameResident spriteNameReisdent = GUISpriteNameResident.Instance;

        //  Spite 셋팅
        if (_type == Genre.Rock)     genreBallSprite.spriteName = spriteNameReisdent.Sort_Genre_Rock_Ball;
        if (_type == Genre.Country)  genreBallSprite.spriteName = spriteNameReisdent.Sort_Genre_Country_Ball;
        if (_type == Genre.Classic)  genreBallSprite.spriteName = spriteNameReisdent.Sort_Genre_Classic_Ball;
        if (_type == Genre.Jazz)     genreBallSprite.spriteName = spriteNameReisdent.Sort_Genre_Pop_Ball;  /// 가제로 팝 슬롯
    }

    /// <summary>
    /// Requires a TweenScale on this GameObject, which is cached on first use. Old finish handlers
    /// are cleared so only _callback runs when this play ends.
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

        mScaler.duration       = scaleVal.duration;
        mScaler.delay          = scaleVal.delay;
        mScaler.animationCurve = scaleVal.curve;

        mScaler.from = scaleVal.from;
        mScaler.to   = scaleVal.to;

        mScaler.enabled = true;
        // ResetToBeginning makes the tween start again from 'from', even if a previous scale is
        // still running.
        mScaler.ResetToBeginning();
        mScaler.SetOnFinished(callback);
    }

    public Genre MyType
    {
        get { return myType; }
    }

    public bool IsDisabled
    {
        get { return isDisabled; }
    }

    public TweenPosition GetTween {
        get {
            if (myTween == null)
                myTween = GetComponent<TweenPosition>();
            return myTween;
        }
    }
}
