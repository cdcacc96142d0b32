/*
 * Slides a detail sheet between moveVal.start and moveVal.end, either with a tween or by the user
 * dragging it. Init must run first, since it caches the sprite and drag components that OnPress,
 * OnSpringFinish and LateUpdate read. A click opens the sheet when dragging is enabled and closes
 * it otherwise. A drag and release springs it to end or start by how far its right edge reached
 * across the container. AllowClick turns clicks and dragging off together while a tween or spring
 * runs and back on when it ends.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(UIDragObject))]
[RequireComponent(typeof(TweenPosition))]
public class GUIFullcardDetailPaperDraggable : MonoBehaviour
{
    public TweenPosition mover;
    public GUIMoveValue moveVal;

    public UIPanel container;
    public UISprite arrowSprite;


    //===============
    //UNITY
    //===============
    UIDragObject drager;
    UIWidget uiSprite;
    bool isPress = false;
    bool mStarted = false;

    /// <summary>
    /// Fraction of the container width the sheet's right edge must reach on release to snap open.
    /// </summary>
    public float minimumRelativeMove = 0.85f;
    bool isAllowClick = false;

    Action onInsideStartFinished;
    public Action onStartFinished;
    public Action onCloseFinished;

    public void Init()
    {
        this.uiSprite = this.GetComponent<UISprite>();
        this.drager = this.GetComponent<UIDragObject>();

        this.mover.transform.localPosition = moveVal.start;

        if (this.transform.gameObject.activeSelf == false)
            this.transform.gameObject.SetActive(true);
    }

    /// <summary>
    /// OnClick, OnPress and OnDrag are NGUI event messages sent to this object.
    /// </summary>
    void OnClick()
    {
        if (this.isAllowClick == false)
            return;

        if (this.mStarted == false)
        {
            if (Draggable == true)
            {
                AllowClick(false);
                PlayOnTween(true);
            }
            else
            {
                AllowClick(false);
                PlayOnTween(false);
            }
        }
    }

    void OnPress(bool _isPress)
    {
        if (_isPress)
        {
            if (this.isPress == false)
            {
                this.isPress = true;
                // Reset on every new press so only a drag in this press counts as a move.
                this.mStarted = false;
            }
        }
        else
        {
            this.isPress = false;

            // A press and release with no drag leaves mStarted false, so OnClick handles it
            // instead.
            if (this.mStarted)
            {
                float x;

                if (this.RelativeDraggableRightBound >= this.minimumRelativeMove)
                    x = moveVal.end.x;
                else
                    x = moveVal.start.x;

                AllowClick(false);
                // Springs only along x with strength 13, keeping the current y.
                SpringPosition.Begin(this.uiSprite.cachedGameObject, new Vector3(x, this.uiSprite.cachedTransform.localPosition.y, 0f), 13f).onFinished = this.OnSpringFinish;
            }
        }
    }

    void OnDrag(Vector2 _delta)
    {
        if (this.mStarted == false)
            this.mStarted = true;
    }

    void OnSpringFinish()
    {
        this.AllowClick(true);

        // Settled at start, the ratio is below the threshold and dragging stays on; settled at end
        // it is above, so dragging is off and a click closes the sheet.
        if (RelativeDraggableRightBound <= minimumRelativeMove)
            Draggable = true;
        else
            Draggable = false;
    }

    public void AllowClick(bool _isAllow)
    {
        this.isAllowClick = _isAllow;
        // Draggable shares this flag, so blocking clicks also stops dragging.
        this.Draggable = _isAllow;
    }

    public void FadeIn(Action _callback = null)
    {
        // A null callback keeps any earlier pending one.
        if(_callback != null)
            this.onInsideStartFinished = _callback;

        PlayOnTween(true);
    }

    public void FadeOut()
    {
        PlayOnTween(false);
    }

    void PlayOnTween(bool _isFadeIn)
    {
        if (_isFadeIn)
        {
            PlayMoveOnTween(true, this.OnStartFinished);
        }
        else
        {
            PlayMoveOnTween(false, this.OnCloseFinished);
        }
    }

    void PlayMoveOnTween(bool _isFadeIn, Action _callback = null)
    {
        //RESET
        if (this.mover.onFinished.Count > 0)
            this.mover.onFinished.Clear();

        EventDelegate.Callback onFinish = () =>
        {
            if (_callback != null)
                _callback();
        };

        if (_isFadeIn)
        {
            this.mover.enabled = true;

            this.mover.duration = this.moveVal.durationIn;
            this.mover.delay = this.moveVal.delayIn;
            this.mover.animationCurve = this.moveVal.curveIn;
            this.mover.from = this.moveVal.start;
            this.mover.to = this.moveVal.end;
            // ResetToBeginning puts the tween back at its from position, so it plays fully even
            // after an earlier tween ended elsewhere.
            this.mover.ResetToBeginning();
        }
        else
        {
            this.mover.enabled = true;

            this.mover.duration = this.moveVal.durationOut;
            this.mover.delay = this.moveVal.delayOut;
            this.mover.animationCurve = this.moveVal.curveOut;
            this.mover.from = this.moveVal.end;
            this.mover.to = this.moveVal.start;
            this.mover.ResetToBeginning();
        }

        this.mover.AddOnFinished(onFinish);

    }

    /// <summary>
    /// The inner callback runs once and is then cleared, so a later open does not repeat it.
    /// </summary>
    void OnStartFinished()
    {
        if (this.onInsideStartFinished != null)
        {
            this.onInsideStartFinished();
            this.onInsideStartFinished = null;
        }

        this.AllowClick(true);
        // Once open, the sheet takes a click to close but cannot be dragged.
        this.Draggable = false;

        if (this.onStartFinished != null)
            this.onStartFinished();
    }

    void OnCloseFinished()
    {
        if (this.onCloseFinished != null)
            this.onCloseFinished();

        this.AllowClick(true);
        this.Draggable = true;
    }

    //==========================================
    //Property
    //==========================================
    float RelativeDraggableRightBound
    {
        get
        {
            // Right edge measured from the container's left side: with a container 1000 wide,
            // sprite 400 wide and x of 200, pos is 500 + 200 + 200 = 900, ratio 0.9, which is
            // above 0.85, so a release snaps to end.
            float pos = this.container.width / 2f + this.uiSprite.cachedTransform.localPosition.x + this.uiSprite.width / 2f;
            return pos / container.width;
        }
    }

    bool Draggable
    {
        get
        {
            return this.drager.enabled;
        }
        set
        {
            this.drager.enabled = value;
        }
    }

    void LateUpdate()
    {
        // The arrow fades as the sheet moves right; at ratio 0.9 its alpha is 0.1.
        this.arrowSprite.alpha = 1f - this.RelativeDraggableRightBound;
    }
}
