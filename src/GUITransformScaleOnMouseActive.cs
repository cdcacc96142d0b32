/*
 * Drives a TweenScale that shrinks an element while the mouse is pressed and restores it on
 * release or click. Press and release calls retarget the same tween from the current localScale
 * and replace its finished callbacks each time. A click plays the release at once if the press
 * shrink has finished. Otherwise it first completes the shrink with finishCurve over a size-scaled
 * duration, then plays the release. Either way, OnFinished then raises onFinished and resets the
 * flags.
 */
using System;
using UnityEngine;

public class GUITransformScaleOnMouseActive : MonoBehaviour
{
    public TweenScale item;
    public Vector3 pressScale = new Vector3( 0.85f, 0.85f, 0.85f );
    public Vector3 releaseScale = new Vector3( 1.00f, 1.00f, 1.00f );
    public float pressDuration = 0.28f;
    public float releaseDuration = 0.28f;
    public float pressDelay;
    public float releaseDelay;
    public AnimationCurve pressCurve = new AnimationCurve( new Keyframe[] { new Keyframe( 0.00f, 0.00f ), new Keyframe( 1.00f, 1.00f ) } );
    public AnimationCurve releaseCurve = new AnimationCurve( new Keyframe[] { new Keyframe( 1.00f, 1.00f ), new Keyframe( 0.00f, 0.00f ) } );
    /// <summary>
    /// Keyframe tangents give slope 2 at the start and 0 at the end, an ease-out used only for
    /// finishing the shrink on a click.
    /// </summary>
    private AnimationCurve finishCurve = new AnimationCurve( new Keyframe[] { new Keyframe( 0.00f, 0.00f, 2.00f, 2.00f ), new Keyframe( 1.00f, 1.00f, 0.00f, 0.00f ) } );

    private bool isMousePressing;
    private bool isPressFinished;
    private bool isMouseReleasing = true;

    public Action onFinished;
    
    private void Update()
    {
    }

    public void OnGUIMousePress()
    {
        // Repeated presses are ignored until OnFinished clears isMousePressing.
        if ( isMousePressing == true )
            return;

        isMousePressing = true;
        isPressFinished = false;
        
        PlayOnTween( true );
    }
    
    public void OnGUIMouseRelease()
    {
        // isMouseReleasing starts true, and in this class only the IsMouseReleasing setter sets it
        // to false, so a caller must clear it before a release can play.
        if ( isMouseReleasing == true )
            return;
        
        isMouseReleasing = true;
        PlayOnTween( false );
    }

    public void OnGUIMouseClick()
    {
        if ( isPressFinished == true )
        {
            PlayOnTween( false, OnFinished );
        }
        else
        {
            item.enabled = false;

            float currentScaleY = item.transform.localScale.y;
            // Duration scales with the current size. At scale y 0.9, with releaseScale y 1 and
            // pressDuration 0.28, the factor is 0.9 and the finishing shrink takes 0.252 s.
            float differenceFactor = currentScaleY / releaseScale.y;
            float newPressDuration = pressDuration * differenceFactor;

            item.duration = newPressDuration;
            // This duration and curve stay on item; PlayScaleOnClicked uses them, and the next
            // PlayScaleOnTween overwrites them.
            item.animationCurve = finishCurve;

            PlayScaleOnClicked( new Action( delegate()
            {
                PlayOnTween( false, OnFinished );
            } ) );
        }
    }

    private void OnFinished()
    {
        if ( onFinished != null )
            onFinished.Invoke();

        isMousePressing = false;
        isMouseReleasing = true;
    }

    private void PlayOnTween( bool _isPress, Action _callback = null )
    {
        PlayScaleOnTween( _isPress, _callback );
    }

    private void PlayScaleOnTween( bool _isPress, Action _callback = null )
    {
        // Clearing old finished callbacks stops an earlier phase's callback from firing when this
        // tween ends.
        if ( item.onFinished.Count > 0 )
            item.onFinished.Clear();

        EventDelegate.Callback cb;

        if ( _isPress == true )
        {
            item.enabled = true;

            item.duration = pressDuration;
            item.delay = pressDelay;
            item.animationCurve = pressCurve;
            // Starting from the current scale lets an interrupted tween carry on from where it is,
            // without a jump.
            item.from = item.transform.localScale;
            item.to = pressScale;
            item.ResetToBeginning();

            cb = delegate()
            {
                // Marks the shrink as complete, so a later click skips the finishing shrink.
                isPressFinished = true;

                if ( _callback != null )
                    _callback.Invoke();
            };
        }
        else
        {
            item.enabled = true;

            item.duration = releaseDuration;
            item.delay = releaseDelay;
            item.animationCurve = releaseCurve;
            item.from = item.transform.localScale;
            item.to = releaseScale;
            item.ResetToBeginning();

            cb = delegate()
            {
                if ( _callback != null )
                    _callback.Invoke();
            };
        }

        item.AddOnFinished( cb );
    }

    /// <summary>
    /// Leaves duration and animationCurve as they are already set on item, which is why
    /// OnGUIMouseClick sets them first.
    /// </summary>
    private void PlayScaleOnClicked( Action _callback )
    {
        if ( item.onFinished.Count > 0 )
            item.onFinished.Clear();

        item.enabled = true;

        item.delay = 0.00f;
        item.from = item.transform.localScale;
        item.to = pressScale;
        item.ResetToBeginning();

        EventDelegate.Callback cb = delegate()
        {
            _callback.Invoke();
        };

        item.AddOnFinished( cb );
    }

    /// <summary>
    /// Lets callers reset the press guard from outside the class.
    /// </summary>
    public bool IsMousePressing 
    {
        get { return this.isMousePressing; }
        set { this.isMousePressing = value; }
    }

    public bool IsMouseReleasing
    {
        get { return this.isMouseReleasing; }
        set { this.isMouseReleasing = value; }
    }
}
