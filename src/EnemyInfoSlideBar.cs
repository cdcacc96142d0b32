using UnityEngine;

/// <summary>
/// Manage EnemyInfoSlideBar.
/// </summary>
public class EnemyInfoSlideBar : BaseMonoBehaviour
{
    /// <summary>
    /// UIPanel used to determined width.
    /// </summary>
    public UIPanel container;

    /// <summary>
    /// UISprite container
    /// </summary>
    private UISprite uiSprite;

    // beginning postion in 'x'
    private float leftMost;

    // ending position in 'x'
    private float rightMost;

    /// <summary>
    /// [0,1] Minimum moving distance to trigger ok event.
    /// </summary>
    public float minimumRelativeMove;

    /// <summary>
    /// OK Event Handler.
    /// </summary>
    public System.Action onOk;

    /// <summary>
    /// TweenScale affect to this sprite on OnRelease.
    /// </summary>
    public TweenScale buttonTweenScale;

    /// <summary>
    /// TweenAlpha on label.
    /// </summary>
    public TweenAlpha tweenAlpha;

    /// <summary>
    /// Label sprite.
    /// </summary>
    public UISprite labelSprite;

    /// <summary>
    /// Extra arrow animation on the left.
    /// </summary>
    public TweenPosition arrowsLeft;

    /// <summary>
    /// Extra Arrow animation on the right
    /// </summary>
    public TweenPosition arrowsRight;

    /// <summary>
    /// Arrows Sprite to change its color
    /// </summary>
    public UISprite[] arrowSprites;

    /// <summary>
    /// Sound on Ok.
    /// </summary>
    public AudioClip okSound;

    /// <summary>
    /// Sound on Error.
    /// </summary>
    public AudioClip errorSound;

    /// <summary>
    /// Determine can pass through end of sequence
    /// </summary>
    private bool isAllowClick;

    /// <summary>
    /// Determines whether this instance is inside allow click.
    /// </summary>
    /// <value><c>true</c> if this instance is inside allow click; otherwise, <c>false</c>.</value>
    private bool isInsideAllowClick = true;

    /// <summary>
    /// Init.
    /// </summary>
    private void Awake()
    {
        uiSprite = GetComponent<UISprite>();

        // The slider is centred in the panel and travels half of the leftover width each way. With
        // a 600-wide panel and a 100-wide sprite, rightMost is 250 and leftMost is -250.
        rightMost = (container.width - uiSprite.width) / 2f;
        leftMost = -rightMost;
    }

    /// <summary>
    /// Get Current Position.
    /// </summary>
    /// <returns>The position.</returns>
    public Vector3 GetPos()
    {
        return transform.position;
    }

    /// <summary>
    /// [RW:Bool] Is allow click.
    /// </summary>
    /// <value><c>true</c> if this instance is allow click; otherwise, <c>false</c>.</value>
    public bool IsAllowClick
    {
        get
        {
            return isAllowClick;
        }

        // Can detect passing through sequence
        set
        {
            isAllowClick = value;

            // Allow to click -> stop label fading and show it fully
            if (value == true)
            {
                tweenAlpha.enabled = false;
                labelSprite.alpha = 1;
                labelSprite.spriteName = "GO";
                audio.Play();

                arrowsLeft.enabled = true;
                arrowsRight.enabled = true;
                foreach (var arrowSprite in arrowSprites)
                {
                    arrowSprite.color = new Color32(128, 255, 134, 255);
                }
            }
        }
    }

    /// <summary>
    /// Gets the relative position. container width = 1
    /// </summary>
    /// <returns>The relative position.</returns>
    /// <param name="pos">Position.</param>
    private float GetRelativePosition(float pos)
    {
        return pos / container.width;
    }

    /// <summary>
    /// On Click then start confirm button.
    /// </summary>
    public void OnClick()
    {
        // This flag goes false after the first successful click and is never reset here, so onOk
        // fires at most once through clicks.
        if (isInsideAllowClick == true)
        {
            buttonTweenScale.enabled = true;
            buttonTweenScale.ResetToBeginning();

            // The press animation plays on every click, even when the click is rejected with the
            // error sound.
            if (isAllowClick == true)
            {
                isInsideAllowClick = false;
                audio.PlayOneShot(okSound);

                if (onOk != null)
                {
                    onOk();
                }
            }
            else
            {
                audio.PlayOneShot(errorSound);
            }
        }
    }

    /// <summary>
    /// On releasing the click
    /// </summary>
    public void OnRelease()
    {
        // This path checks the drag distance, IsAllowClick and the click flag, so onOk fires at
        // most once and only when confirmation is allowed.
        bool releaseAsOk = isAllowClick && isInsideAllowClick && RelativeDraggableRightBound >= minimumRelativeMove;
        float endPosition = releaseAsOk ? rightMost : leftMost;
        // The sprite springs to whichever end it committed to, with strength 10.
        SpringPosition.Begin(uiSprite.cachedGameObject, new Vector3(endPosition, 0, 0), 10);

        if (releaseAsOk == true)
        {
            isInsideAllowClick = false;
            if (onOk != null)
            {
                onOk();
            }
        }
    }

    /// <summary>
    /// Relative position of the right bounds
    /// </summary>
    /// <value>The relative draggable right bound.</value>
    private float RelativeDraggableRightBound
    {
        get
        {
            // This is the sprite centre measured from the panel's left edge, and adding half its
            // width gives its right edge. With a 600 panel and a 100 sprite resting at -250, the
            // value is 100/600 ≈ 0.17. At 250 it is 1.0, so minimumRelativeMove must lie between
            // those values for a release at rest not to count as OK.
            float positionStart = container.width / 2f + uiSprite.cachedTransform.localPosition.x;
            float positionEnd = positionStart + uiSprite.width / 2f;
            return positionEnd / container.width;
        }
    }

    private void LateUpdate()
    {
    }
}
