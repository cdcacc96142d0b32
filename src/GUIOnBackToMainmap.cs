/*
 * Slides a given UI object off to the right when asked, and then finishes the return to the main
 * map. AutoBackToMainmap disables clicks and starts the move. Update runs it to x = 900, then
 * fires onBackFinished once, clears onClick and, unless IsNotResetToMainmap was set, tells the
 * background manager to go back to its beginning. It then destroys the moved object and re-enables
 * clicks.
 */
using UnityEngine;

public class GUIOnBackToMainmap : MonoBehaviour {
    private float speed = 1.85f;

    private bool isAllowClick;
    private bool isFadeBack;

    private Transform targetMove;

    private float startTime;

    public GUIOnButtonItemSelected btnHeadCoin;
    public GUIOnButtonItemSelected btnHeadGem;

    public Transform leaderboardStaminaParent;

    public System.Action onClick;
    public System.Action onBackFinished;

    /// <summary>
    /// Finds the scene's instance and clears both callbacks, so handlers from an earlier use never
    /// fire.
    /// </summary>
    public static GUIOnBackToMainmap Init () {
        GUIOnBackToMainmap mainObj = (GUIOnBackToMainmap)FindObjectOfType(typeof(GUIOnBackToMainmap));
        mainObj.onClick = null;
        mainObj.onBackFinished = null;
        return mainObj;
    }

    /// <summary>
    /// A one-shot skip of the reset. Update clears it after one completed slide-out.
    /// </summary>
    public bool IsNotResetToMainmap { get; set; }
    
    #region Unity Method

    private void Update () {
        if (isFadeBack == true) {
            float temp = (Time.time - startTime);
            // The interpolation factor grows with elapsed time, and Lerp clamps it at 1. At speed
            // 1.85, x reaches 900 exactly after about 0.54 seconds.
            targetMove.localPosition = Vector3.Lerp(targetMove.localPosition, new Vector3(900f, targetMove.localPosition.y, targetMove.localPosition.z), temp * speed);

            if (targetMove.localPosition.x >= 900.0f) {
                if (onBackFinished != null) {
                    onBackFinished();
                    onBackFinished = null;
                }

                if (onClick != null) {
                    onClick = null;
                }
                //  Back to Mainmap.
                if (IsNotResetToMainmap == false) {
                    ResetOnFadeBackFinished();
                } else {
                    // set false for un-accidintal
                    IsNotResetToMainmap = false;
                }

                Destroy(targetMove.gameObject);
                AllowClick(true);
                isFadeBack = false;
            }
        }
    }

    #endregion

    /// <summary>
    /// Ignored while clicks are disabled, for example during a slide-out. It cancels the current
    /// sound before invoking the handler.
    /// </summary>
    private void OnClick () {
        if (isAllowClick == true) {
            if (onClick != null) {
                Singleton<GUIMainSound>.Instance.CancelPlaySound(true);
                onClick();
            }
        }
    }

    private void ResetOnFadeBackFinished() {
        Singleton<GUIServiceBackgroundManager>.Instance.BackToBeginning();
        
    }

    public void AllowClick ( bool _isAllow ) {
        isAllowClick = _isAllow;
    }

    #region From Room Main UI, Call this for autoBack to mainmap while leaderboard running.

    /// <summary>
    /// Records the target and start time. The movement itself happens in Update.
    /// </summary>
    public void AutoBackToMainmap ( GameObject _target ) {
        AllowClick(false);
        this.targetMove = _target.transform;

        this.startTime = Time.time;
        this.isFadeBack = true;
        
    }

    #endregion


}
