/*
 * Moves a layered character portrait on and off screen and dims or restores it. Every move fills
 * the one TweenPosition with a start point, an end point and a duration, plays it forward and
 * registers a finish handler. That handler rewinds the tween with the reverse path loaded, then
 * raises onStartFinished after an entry or onCloseFinished after an exit. The Center calls use the
 * y 600 row and the Side calls use y 440; x is ±250 off screen and ±195 at rest. Awake must run
 * before any move, since it finds the textures and the tween.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpeakerManager : BaseMonoBehaviour {


    /// <summary>
    /// Raised after an entry tween finishes and has been rewound. The field is never cleared, so it
    /// fires for every later entry too.
    /// </summary>
    public System.Action onStartFinished;

    /// <summary>
    /// Raised after an exit tween finishes and has been rewound, for both the quick and the normal
    /// exits.
    /// </summary>
    public System.Action onCloseFinished;

    /// <summary>
    /// Easing curve handed to the tween in Awake. It shapes every move, because all of them reuse
    /// that one tween.
    /// </summary>
    public AnimationCurve animationCurve;

    /// <summary>
    /// Parts that FadeColor and NormalColor recolour; filled once in Awake.
    /// </summary>
    private List<UITexture> children;
    private Transform cachedTransform;
    private TweenPosition tweenPos;
    /// <summary>
    /// Tween durations set in Awake: normalSpeed is 0.5 and fastSpeed is half of that, 0.25.
    /// </summary>
    private float normalSpeed;
    private float fastSpeed;
    /// <summary>
    /// White leaves the textures as drawn. dropColor keeps full alpha but puts each channel at 43
    /// of 255, a dark grey tint.
    /// </summary>
    private Color32 normalColor = new Color32(255, 255, 255, 255);
    private Color32 dropColor = new Color32(43, 43, 43, 255);

    // Use this for initialization
    void Awake () {

        // GetComponentsInChildren also returns this object's own Transform and by default skips
        // inactive children, so a part that is inactive when Awake runs is never recoloured.
        Transform[] transforms = GetComponentsInChildren<Transform>();
        children = new List<UITexture>();

        foreach(Transform child in transforms)
        {
            // Matching is by exact name, so a renamed part drops out of the list without any
            // error.
            if(child.name == "Head" || child.name == "Body" || child.name == "Leg" || child.name == "Standard")
            {
                children.Add(child.GetComponent<UITexture>());
            }
        }

        cachedTransform = transform;
        tweenPos = GetComponent<TweenPosition>();

        normalSpeed = 0.5f;
        fastSpeed = normalSpeed / 2;
        // The tween is looked up on this same object once. Every move then reconfigures it instead
        // of creating its own.
        tweenPos.animationCurve = animationCurve;
       
    }

    private void QuickMoveInLeftCenter()
    {    
        tweenPos.from = new Vector3(-250, 600, 0);
        tweenPos.to = new Vector3(195, 600, 0);
        tweenPos.duration = fastSpeed;
        tweenPos.PlayForward();
        // SetOnFinished comes after PlayForward and replaces any earlier handler. It still applies
        // to this run, because the tween only finishes on a later frame, 0.25 seconds on.
        tweenPos.SetOnFinished(delegate
        {
            // The reset runs before the listener is called, so a listener that starts the exit
            // straight away finds the tween already rewound. It runs with no listener too, so the
            // next move starts from the beginning.
            ResetTweenPosCenterLeftMoveIn();
            if (onStartFinished != null)
            {
                onStartFinished();
            }
        });
    }

    private void QuickMoveInRightCenter()
    {
        tweenPos.from = new Vector3(250, 600, 0);
        tweenPos.to = new Vector3(-195, 600, 0);
        tweenPos.duration = fastSpeed;
        tweenPos.PlayForward();
        tweenPos.SetOnFinished(delegate
        {
            // After an entry from the right ends at x -195, the reset loads the right exit path,
            // -195 to 250, as the tween's start.
            ResetTweenPosCenterRightMoveIn();
            if (onStartFinished != null)
            {
                onStartFinished();
            }
        });
    }

    public void QuickMoveOutLeftCenter()
    {
        // Exit paths begin at the entry's end point, x 195, so the tween places the speaker there
        // as it starts, wherever it was standing.
        tweenPos.from = new Vector3(195, 600, 0);
        tweenPos.to = new Vector3(-250, 600, 0);
        tweenPos.duration = fastSpeed;
        tweenPos.PlayForward();
        tweenPos.SetOnFinished(delegate
        {
            // Rewinding with the entry path loaded, x -250 to 195, leaves the tween ready for the
            // next entry from the left.
            ResetTweenPosCenterLeftMoveOut();
            if (onCloseFinished != null)
            {
                onCloseFinished();
            }
        });
    }

    public void QuickMoveOutRightCenter()
    {
        tweenPos.from = new Vector3(-195, 600, 0);
        tweenPos.to = new Vector3(250, 600, 0);
        tweenPos.duration = fastSpeed;
        tweenPos.PlayForward();
        tweenPos.SetOnFinished(delegate
        {
            ResetTweenPosCenterRightMoveOut();
            if (onCloseFinished != null)
            {
                onCloseFinished();
            }
        });
    }

    /// <summary>
    /// Same motion as the Center entries, but on the y 440 row.
    /// </summary>
    private void QuickMoveInLeft()
    {
        tweenPos.from = new Vector3(-250, 440, 0);
        tweenPos.to = new Vector3(195, 440, 0);
        tweenPos.duration = fastSpeed;
        tweenPos.PlayForward();
        tweenPos.SetOnFinished(delegate
        {
            ResetTweenPosLeftMoveIn();
            if (onStartFinished != null)
            {
                onStartFinished();
            }
        });
    }

    private void QuickMoveInRight()
    {
        tweenPos.from = new Vector3(250, 440, 0);
        tweenPos.to = new Vector3(-195, 440, 0);
        tweenPos.duration = fastSpeed;
        tweenPos.PlayForward();
        tweenPos.SetOnFinished(delegate
        {
            ResetTweenPosRightMoveIn();
            if (onStartFinished != null)
            {
                onStartFinished();
            }
        });
    }

    public void QuickMoveOutLeft()
    {
        tweenPos.from = new Vector3(195, 440, 0);
        tweenPos.to = new Vector3(-250, 440, 0);
        tweenPos.duration = fastSpeed;
        tweenPos.PlayForward();
        tweenPos.SetOnFinished(delegate
        {
            ResetTweenPosLeftMoveOut();
            if (onCloseFinished != null)
            {
                onCloseFinished();
            }
        });
    }

    public void QuickMoveOutRight()
    {
        tweenPos.from = new Vector3(-195, 440, 0);
        tweenPos.to = new Vector3(250, 440, 0);
        tweenPos.duration = fastSpeed;
        tweenPos.PlayForward();
        tweenPos.SetOnFinished(delegate
        {
            ResetTweenPosRightMoveOut();
            if (onCloseFinished != null)
            {
                onCloseFinished();
            }
        });
    }

    /// <summary>
    /// Same paths and handlers as the quick moves; only the duration differs, 0.5 seconds instead
    /// of 0.25.
    /// </summary>
    private void MoveInLeftCenter()
    {
        tweenPos.from = new Vector3(-250, 600, 0);
        tweenPos.to = new Vector3(195, 600, 0);
        tweenPos.duration = normalSpeed;
        tweenPos.PlayForward();
        tweenPos.SetOnFinished(delegate
        {
            ResetTweenPosCenterLeftMoveIn();
            if(onStartFinished != null)
            {
                onStartFinished();
            }
        });
    }

    private void MoveInRightCenter()
    {
        tweenPos.from = new Vector3(250, 600, 0);
        tweenPos.to = new Vector3(-195, 600, 0);
        tweenPos.duration = normalSpeed;
        tweenPos.PlayForward();
        tweenPos.SetOnFinished(delegate
        {
            ResetTweenPosCenterRightMoveIn();
            if(onStartFinished != null)
            {
                onStartFinished();
            }
        });
    }

    public void MoveOutLeftCenter()
    {
        tweenPos.from = new Vector3(195, 600, 0);
        tweenPos.to = new Vector3(-250, 600, 0);
        tweenPos.duration = normalSpeed;
        tweenPos.PlayForward();
        tweenPos.SetOnFinished(delegate
        {
            ResetTweenPosCenterLeftMoveOut();
            if(onCloseFinished != null)
            {
                onCloseFinished();
            }
        });
    }

    public void MoveOutRightCenter()
    {
        tweenPos.from = new Vector3(-195, 600, 0);
        tweenPos.to = new Vector3(250, 600, 0);
        tweenPos.duration = normalSpeed;
        tweenPos.PlayForward();
        tweenPos.SetOnFinished(delegate
        {
            ResetTweenPosCenterRightMoveOut();
            if(onCloseFinished != null)
            {
                onCloseFinished();
            }
        });
    }

    private void MoveInLeftSide()
    {
        tweenPos.from = new Vector3(-250, 440, 0);
        tweenPos.to = new Vector3(195, 440, 0);
        tweenPos.duration = normalSpeed;
        tweenPos.PlayForward();
        tweenPos.SetOnFinished(delegate
        {
            ResetTweenPosLeftMoveIn();
            if (onStartFinished != null)
            {
                onStartFinished();
            }
        });
    }

    private void MoveInRightSide()
    {
        tweenPos.from = new Vector3(250, 440, 0);
        tweenPos.to = new Vector3(-195, 440, 0);
        tweenPos.duration = normalSpeed;
        tweenPos.PlayForward();
        tweenPos.SetOnFinished(delegate
        {
            ResetTweenPosRightMoveIn();
            if (onStartFinished != null)
            {
                onStartFinished();
            }
        });
    }

    public void MoveOutLeftSide()
    {
        tweenPos.from = new Vector3(195, 440, 0);
        tweenPos.to = new Vector3(-250, 440, 0);
        tweenPos.duration = normalSpeed;
        tweenPos.PlayForward();
        tweenPos.SetOnFinished(delegate
        {
            ResetTweenPosLeftMoveOut();
            if (onCloseFinished != null)
            {
                onCloseFinished();
            }
        });
    }

    public void MoveOutRightSide()
    {
        tweenPos.from = new Vector3(-195, 440, 0);
        tweenPos.to = new Vector3(250, 440, 0);
        tweenPos.duration = normalSpeed;
        tweenPos.PlayForward();
        tweenPos.SetOnFinished(delegate
        {
            ResetTweenPosRightMoveOut();
            if (onCloseFinished != null)
            {
                onCloseFinished();
            }
        });
    }

    /// <summary>
    /// Places the speaker directly, with no tween and no callbacks, and leaves its rotation
    /// unchanged.
    /// </summary>
    public void SetSpecialPosition(Vector3 pos)
    {
        cachedTransform.localPosition = pos;
    }

    /// <summary>
    /// Snaps to the left Center resting point with the mirrored rotation and no tween, so neither
    /// finish event is raised.
    /// </summary>
    public void LeftCenterChangeEmotion()
    {
        cachedTransform.localRotation = Quaternion.Euler(0f, -180f, 0f);
        cachedTransform.localPosition = new Vector3(195, 600, 0);
    }

    /// <summary>
    /// Right variants only move the transform, so a 180 degree turn left by an earlier left
    /// placement stays in effect.
    /// </summary>
    public void RightCenterChangeEmotion()
    {
        cachedTransform.localPosition = new Vector3(-195, 600, 0);
    }

    public void LeftSideChangeEmotion()
    {
        cachedTransform.localRotation = Quaternion.Euler(0f, -180f, 0f);
        cachedTransform.localPosition = new Vector3(195, 440, 0);
    }

    public void RightSideChangeEmotion()
    {
        cachedTransform.localPosition = new Vector3(-195, 440, 0);
    }

    /// <summary>
    /// The transform is set to the tween's start point before playing, so the first frame shows it
    /// off screen at x -250 rather than where it was left.
    /// </summary>
    public void LeftCenterQuickMoveIn()
    {
        cachedTransform.localPosition = new Vector3(-250, 600, 0);
        cachedTransform.localRotation = Quaternion.Euler(0f, -180f, 0f);
        QuickMoveInLeftCenter();
    }

    public void RightCenterQuickMoveIn()
    {
        cachedTransform.localPosition = new Vector3(250, 600, 0);
        QuickMoveInRightCenter();
    }

    public void LeftSideQuickMoveIn()
    {
        cachedTransform.localPosition = new Vector3(-250, 440, 0);
        cachedTransform.localRotation = Quaternion.Euler(0f, -180f, 0f);
        QuickMoveInLeft();
    }

    public void RightSideQuickMoveIn()
    {
        cachedTransform.localPosition = new Vector3(250, 440, 0);
        QuickMoveInRight();
    }

    /// <summary>
    /// Left entries turn the speaker 180 degrees about Y before the tween starts. Right entries
    /// leave rotation as it is.
    /// </summary>
    public void LeftSideMoveIn()
    {     
        cachedTransform.localPosition = new Vector3(-250, 440, 0);
        cachedTransform.localRotation = Quaternion.Euler(0f, -180f, 0f);
        MoveInLeftSide();
    }

    public void LeftCenterMoveIn()
    {
        cachedTransform.localPosition = new Vector3(-250, 600, 0);
        cachedTransform.localRotation = Quaternion.Euler(0f, -180f, 0f);
        MoveInLeftCenter();      
    }

    public void RightCenterMoveIn()
    {
        cachedTransform.localPosition = new Vector3(250, 600, 0);
        MoveInRightCenter();
    }

    public void RightSideMoveIn()
    {      
        cachedTransform.localPosition = new Vector3(250, 440, 0);
        MoveInRightSide();       
    }

    /// <summary>
    /// Gives every part found in Awake the same dropColor. Calling it again, or NormalColor
    /// afterwards, just overwrites the colour, so the two can be called in any order.
    /// </summary>
    public void FadeColor()
    {
        foreach(UITexture child in children)
        {
            child.color = dropColor;
        }
    }

    public void NormalColor()
    {
        foreach(UITexture child in children)
        {
            child.color = normalColor;
        }
    }

    /// <summary>
    /// Each reset helper loads the opposite move's path and rewinds, so the tween sits at that
    /// path's start. This one loads -195 to 250, the same path MoveOutRightCenter sets.
    /// </summary>
    private void ResetTweenPosCenterRightMoveIn()
    {
        tweenPos.from = new Vector3(-195, 600, 0);
        tweenPos.to = new Vector3(250, 600, 0);
        tweenPos.ResetToBeginning();
    }

    private void ResetTweenPosCenterLeftMoveIn()
    {
        tweenPos.from = new Vector3(195, 600, 0);
        tweenPos.to = new Vector3(-250, 600, 0);
        tweenPos.ResetToBeginning();
    }

    /// <summary>
    /// After a right exit ends at x 250, loading 250 to -195 and rewinding puts the tween at the
    /// off-screen start of the next right entry.
    /// </summary>
    private void ResetTweenPosCenterRightMoveOut()
    {
        tweenPos.from = new Vector3(250, 600, 0);
        tweenPos.to = new Vector3(-195, 600, 0);
        tweenPos.ResetToBeginning();
    }

    private void ResetTweenPosCenterLeftMoveOut()
    {
        tweenPos.from = new Vector3(-250, 600, 0);
        tweenPos.to = new Vector3(195, 600, 0);
        tweenPos.ResetToBeginning();
    }

    private void ResetTweenPosRightMoveIn()
    {
        tweenPos.from = new Vector3(-195, 440, 0);
        tweenPos.to = new Vector3(250, 440, 0);
        tweenPos.ResetToBeginning();
    }

    private void ResetTweenPosLeftMoveIn()
    {
        tweenPos.from = new Vector3(195, 440, 0);
        tweenPos.to = new Vector3(-250, 440, 0);
        tweenPos.ResetToBeginning();
    }

    private void ResetTweenPosRightMoveOut()
    {
        tweenPos.from = new Vector3(250, 440, 0);
        tweenPos.to = new Vector3(-195, 440, 0);
        tweenPos.ResetToBeginning();
    }

    /// <summary>
    /// Does on the y 440 row what ResetTweenPosCenterLeftMoveOut does on y 600: loads the left
    /// entry path, -250 to 195, and rewinds.
    /// </summary>
    private void ResetTweenPosLeftMoveOut()
    {
        tweenPos.from = new Vector3(-250, 440, 0);
        tweenPos.to = new Vector3(195, 440, 0);
        tweenPos.ResetToBeginning();
    }
}
