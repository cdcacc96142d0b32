/*
 * A dialogue box that hides itself on Awake and slides in and out using TweenPosition components
 * on its "TweenPos" child. Index 0 plays for FadeIn and index 1 for FadeOut. When each tween
 * finishes it fires OnStartFinished or OnCloseFinished, and FadeOut then deactivates the box.
 */
using UnityEngine;

public class TextBox : MonoBehaviour 
{
    public UILabel characterName;
    public UILabel conversation;
    public UIButton skipButton;
    public UIAnchor anchor;

    private TweenPosition[] tweenPoses;

    void Awake()
    {
        // The child must carry at least two TweenPosition components, taken in GetComponents
        // order.
        tweenPoses = transform.FindChild("TweenPos").GetComponents<TweenPosition>();
        gameObject.SetActive(false);
    }

    public System.Action OnStartFinished;
    public System.Action OnCloseFinished;

    public void FadeIn()
    {
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);

        tweenPoses[0].PlayForward();
        tweenPoses[0].SetOnFinished(delegate()
        {
            if (OnStartFinished != null)
                OnStartFinished();
        });
    }

    public void FadeOut()
    {
        tweenPoses[1].PlayForward();
        tweenPoses[1].SetOnFinished(delegate()
        {
            if (OnCloseFinished != null)
                OnCloseFinished();
            // Deactivation comes after the callback, so OnCloseFinished runs while the box is
            // still active.
            gameObject.SetActive(false);
        });
    }
}
