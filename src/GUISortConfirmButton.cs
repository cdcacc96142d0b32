/*
 * A confirm button that slides in and out of the sort panel and fires onClicked after a press and
 * release on it. FadeIn derives a depth level of 1, 2 or 3 from which ball panels are open. It
 * takes timing and curve from those panels and moves mainMover between per-panel-type positions
 * chosen by that level. FadeOut plays the same path back, and both raise onStartFinished or
 * onCloseFinished when the move ends. Update polls the mouse directly, graying the button while it
 * is pressed over it; a release over the button turns clicks off, plays the scale tween and only
 * then calls onClicked. Lock grays the button and stops input until UnLocked.
 */
using System;
using UnityEngine;


public class GUISortConfirmButton : MonoBehaviour, GUIIButton, GUIIPingPongButton
{
    public TweenPosition           mainMover;
    public InnerMoveValue          mainMoveVal;

    public GUIPingpongScaleValue   scaleVal;

    private GUISortMainPanel.PanelType mPanelType;
    /// <summary>
    /// Selects which from/to pair in the position arrays is used, at index mLevel - 1.
    /// </summary>
    private int                    mLevel = 1;

    // Main에 적용될 애니메이션 커브에 관련된 값.
    private float mainDuration = 0.35f;
    /// <summary>
    /// Working duration and curve, rewritten by FadeIn or FadeOut just before each move.
    /// </summary>
    private AnimationCurve mainCurve;

    private bool  isAllowClick = false;
    private bool  isLocked     = false;
    private bool  isSelecting  = false;
    /// <summary>
    /// Inverted sense: false means the held pointer is over this button, and true means it is not.
    /// </summary>
    private bool  isMouseOver  = true;

    private TweenScale    mScaler;
    private bool          isInitialzed = false;

    public Action<GUISortConfirmButton> onClicked;

    public Action onStartFinished;
    public Action onCloseFinished;

    public void InitSet()
    {
        isAllowClick = false;
        isSelecting  = false;
        isMouseOver  = true;
    }

    /// <summary>
    /// Level table: both panels null gives level 1, using mainMoveVal's own in-timing. Exactly one
    /// non-null panel gives level 2. Both non-null gives level 3, using the type panel's timing.
    /// For example, a genre panel alone sets mLevel to 2, so for PanelType.Musician the move uses
    /// characterPos[1].
    /// </summary>
    public void FadeIn( GUISortMainPanel.PanelType _PanelType, GUISortTypeBallPanel _typeBallPanel, GUISortTypeBallPanel _genreBallPanel)
    {
        if(isInitialzed == false)
            InitSet();

        mPanelType = _PanelType;

        // Depth
        if (_typeBallPanel == null && _genreBallPanel == null){
            //  TypeBallPanel도 null, GenreBallPanel도 null
            mLevel = 1;

            mainDuration = mainMoveVal.durationIn;
            mainCurve    = mainMoveVal.curveIn;
        }
        else if (_typeBallPanel != null && _genreBallPanel == null)
        {
            //  Level2 Open - TypeBallPanel Open.
            mLevel = 2;

            mainDuration = _typeBallPanel.moveVal.durationIn;
            mainCurve    = _typeBallPanel.moveVal.curveIn;

            // The open panel's out-timing is stored into mainMoveVal so the later FadeOut mirrors
            // it. A level-1 open does not write these fields, so they keep whatever an earlier
            // level-2 or level-3 open copied into them.
            mainMoveVal.durationOut = _typeBallPanel.moveVal.durationOut;
            mainMoveVal.curveOut    = _typeBallPanel.moveVal.curveOut;
         }
        else if (_typeBallPanel == null && _genreBallPanel != null) 
        {
            //  Level2 Open - GenreBallPanel Open.
            mLevel = 2;

            mainDuration = _genreBallPanel.moveVal.durationIn;
            mainCurve    = _genreBallPanel.moveVal.curveIn;

            mainMoveVal.durationOut = _genreBallPanel.moveVal.durationOut;
            mainMoveVal.curveOut    = _genreBallPanel.moveVal.curveOut;
        }
        else
        {
            //  TypeBall - GenreBallPanel Open
            //      _typeBallPanel, _genreBallPanel둘 다 Not null.
            mLevel = 3;

            mainDuration = _typeBallPanel.moveVal.durationIn;
            mainCurve    = _typeBallPanel.moveVal.curveIn;

            mainMoveVal.durationOut = _typeBallPanel.moveVal.durationOut;
            mainMoveVal.curveOut    = _typeBallPanel.moveVal.curveOut;
        }

        PlayOnTween(true);
    }

    public void FadeOut()
    {
        // Uses the out-timing left in mainMoveVal by the last FadeIn, along with that call's
        // mPanelType and mLevel, so FadeIn must have run first.
        mainDuration = mainMoveVal.durationOut;
        mainCurve = mainMoveVal.curveOut;

        PlayOnTween(false);
    }


    private void Update()
    {
        // Nothing is polled while clicks are off or the button is locked. CallTargetFunction turns
        // clicks off, so AllowClick(true) must be called again before the next press registers.
        if (!isAllowClick || isLocked) return;

        if (Input.GetMouseButton(0))
        {
            // 마우스 클릭 및 입력과 ping-pong 입력 처리.
            Vector3 mousePos = UICamera.mainCamera.ScreenToWorldPoint(Input.mousePosition);

            // Only up to three colliders under the pointer are examined.
            Collider2D[] overlaped = new Collider2D[3];
            bool isThereCollider = false;

            if (0 < Physics2D.OverlapPointNonAlloc(mousePos, overlaped))
            {
                for (int i = 0; i < overlaped.Length; i++)
                {
                    // When the press is over this button, it is grayed once on entering;
                    // isSelecting tracks this so DropItem is not repeated every frame.
                    if (overlaped[i] == collider2D)
                    {
                        isMouseOver = false;
                        if (!isSelecting)
                        {
                            DropItem(true);
                            isSelecting = true;
                        }
                        isThereCollider = true;
                        break;
                    }
                }
            }

            // Dragging off the button while still holding restores white and cancels the pending
            // confirm.
            if (!isThereCollider)
            {
                isMouseOver = true;
                if(isSelecting)
                {
                    DropItem(false);
                    isSelecting = false;
                }
            }
        }

        // In the release frame GetMouseButton reports false, so the outcome depends on where the
        // pointer was in the last held frame.
        if (Input.GetMouseButtonUp(0))
        {
            if (!isMouseOver )
                CallTargetFunction();  //  버튼이 클릭 된 상태에서 떼어졌을 경우.

            DropItem(false);

            isMouseOver = true;
            isSelecting = false;
        }
    }

    public void AllowClick(bool _isAlowClick)
    {
        isAllowClick = _isAlowClick;
    }

    private void CallTargetFunction()
    {
        // Clicks are turned off before the tween, so further releases during the scale animation
        // are ignored by Update and cannot fire onClicked again.
        AllowClick(false);

        PlayButtonScaleOnTween(()=>{
            if (onClicked != null)
                onClicked(this);
        });
    }

    public void Select()
    {
    }

    public void CancelSelected()
    {
    }

    /// <summary>
    /// Grays every widget in the hierarchy. UnLocked then sets all of them back to white,
    /// regardless of any earlier tint.
    /// </summary>
    public void Lock()
    {
        isLocked = true;
        DropItem(true);
    }

    public void UnLocked()
    {
        isLocked = false;
        DropItem(false);
    }

    public bool IsLocked
    {
        get { return isLocked; }
    }

    public bool IsOnSelecting
    {
        get { return false; }
    }

    private void DropItem(bool _isDrop)
    {
        Color dropColor = (_isDrop == true) ? Color.gray : Color.white;

        DropRecursive(transform, dropColor);
    }

    /// <summary>
    /// Depth-first walk over this transform and every descendant, tinting each UIWidget it finds.
    /// </summary>
    private void DropRecursive(Transform _parent, Color _color)
    {
        UIWidget mStateObject = _parent.gameObject.GetComponent<UIWidget>();

        if (mStateObject != null)
            mStateObject.color = _color;

        for (int i=0; i<_parent.childCount; i++)
            DropRecursive(_parent.GetChild(i), _color);
    }

    /// <summary>
    /// The same scale play as the ball buttons: it needs a TweenScale on this GameObject and runs
    /// _callback when the scale finishes.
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
        mScaler.delay    = scaleVal.delay;
        mScaler.animationCurve = scaleVal.curve;

        mScaler.from = scaleVal.from;
        mScaler.to   = scaleVal.to;

        mScaler.enabled = true;
        mScaler.ResetToBeginning();
        mScaler.SetOnFinished(callback);
    }

    #region ###########  TWEEN  ###########

    private void PlayOnTween(bool _isFadeIn)
    {
        if (_isFadeIn)
            PlayMoveOnTween(true,  OnStartFinished);
        else
            PlayMoveOnTween(false, OnCloseFinished);
    }

    private void PlayMoveOnTween(bool _isFadeIn, Action _callback = null)
    {
        // Old finish handlers are removed because AddOnFinished appends; without this, a previous
        // fade's callback would also fire.
        if (mainMover.onFinished.Count > 0)
            mainMover.onFinished.Clear();

        // 콜백 메소드를 붙이기 위한 콜백
        EventDelegate.Callback callback = delegate {

            if (_callback != null)
                _callback();

        };

        // Fade-in moves from the 'from' position to 'to'; fade-out swaps them to play the same
        // path in reverse.
        Vector3 currentPos = (_isFadeIn) ? GetMainPosition(mPanelType, mLevel, true)  : GetMainPosition(mPanelType, mLevel, false);
        Vector3 changePos  = (_isFadeIn) ? GetMainPosition(mPanelType, mLevel, false) : GetMainPosition(mPanelType, mLevel, true);
        float   delay      = (_isFadeIn) ? mainMoveVal.delayIn  : mainMoveVal.delayOut;

        mainMover.enabled = true;

        mainMover.duration = mainDuration;
        mainMover.delay = delay;
        mainMover.animationCurve = mainCurve;

        mainMover.from = currentPos;
        mainMover.to   = changePos;

        mainMover.enabled = true;
        // Restarting from 'from' means an interrupted fade starts over from the new start point.
        mainMover.ResetToBeginning();
        mainMover.AddOnFinished(callback);
    }

    /// <summary>
    /// Musician, Friend and HallOfOrch share characterPos, while Baton and Phantomkey have their
    /// own arrays. Each array needs at least mLevel entries, for example three for a level-3 open.
    /// </summary>
    private Vector3 GetMainPosition(GUISortMainPanel.PanelType _type, int _level, bool _getFrom)
    {
        Vector3 mainPos = Vector3.one;

        switch(_type)
        {
            case GUISortMainPanel.PanelType.Musician:  
                if (_getFrom) { mainPos = mainMoveVal.characterPos[_level - 1].from; }
                else          { mainPos = mainMoveVal.characterPos[_level - 1].to;   }
                break;

            case GUISortMainPanel.PanelType.Baton:    
                if (_getFrom) { mainPos = mainMoveVal.batonPos[_level - 1].from; }
                else          { mainPos = mainMoveVal.batonPos[_level - 1].to;   }
                break;

            case GUISortMainPanel.PanelType.Phantomkey: 
                if (_getFrom) { mainPos = mainMoveVal.phantomkeyPos[_level - 1].from; }
                else          { mainPos = mainMoveVal.phantomkeyPos[_level - 1].to;   }
                break;

            case GUISortMainPanel.PanelType.Friend:  
                if (_getFrom) { mainPos = mainMoveVal.characterPos[_level - 1].from; }
                else          { mainPos = mainMoveVal.characterPos[_level - 1].to;   }
                break;

            case GUISortMainPanel.PanelType.HallOfOrch:
                if (_getFrom) { mainPos = mainMoveVal.characterPos[_level - 1].from; }
                else          { mainPos = mainMoveVal.characterPos[_level - 1].to;   }
                break;

            default:
                if (_getFrom) { mainPos = mainMoveVal.phantomkeyPos[_level - 1].from; }
                else          { mainPos = mainMoveVal.phantomkeyPos[_level - 1].to;   }
                throw new ArgumentOutOfRangeException();
        }

        return mainPos;
    }

    #endregion

    /// <summary>
    /// Movement settings set in the inspector; the default curves are linear from 0 to 1.
    /// </summary>
    [Serializable]
    public class InnerMoveValue
    {
        public float durationIn  = 0.35f;
        public float durationOut = 0.35f;
        public float delayIn;
        public float delayOut;
        /// <summary>
        /// Indexed by level - 1.
        /// </summary>
        public InnerPositionValue[] characterPos;
        public InnerPositionValue[] batonPos;
        public InnerPositionValue[] phantomkeyPos;
        public AnimationCurve curveIn = new AnimationCurve( new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f) );
        public AnimationCurve curveOut = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
    }

    [Serializable]
    public class InnerPositionValue
    {
        public Vector3 from;
        public Vector3 to;
    }

    public void OnStartFinished()
    {
        if (onStartFinished != null)
            onStartFinished();
    }

    public void OnCloseFinished()
    {
        if (onCloseFinished != null)
            onCloseFinished();
    }

}
