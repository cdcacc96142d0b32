/*
 * Plays a scale pop on a sort button and shows its localized name. SetInit sets the label from the
 * filter type and can set the click handler, and Play restarts a scale tween that shrinks the
 * widget from InnerScaleValue.targetSize back to normal size. Clicks reach the handler only after
 * AllowClick(true), because the flag starts false.
 */
using UnityEngine;

public class GUISortMainButton : MonoBehaviour {
    
    public TweenScale widgetScaled;
    public InnerScaleValue scaled;
    public UISprite sortSymbolSprie;
    public UILabel myNameLabel;
    private bool isAllowClick;
    private System.Action onClicked;

    // --------------------------------------------------- //
    #region tween action
    private void OnClick()
    {
        if (isAllowClick == false)
            return;

        if (onClicked != null)
        {
            onClicked();
        }
    }
    #endregion tween action
    // --------------------------------------------------- //
    #region init setting

    public void SetInit(GUISortFilterTypes _type, System.Action _onClicked = null)
    {
        SetNameChanged(_type);
        
        // A null argument keeps any earlier handler instead of clearing it.
        if (_onClicked != null) {
            onClicked = _onClicked;
        }
    }
    
    #endregion init setting
    // --------------------------------------------------- //
    #region cell-initialize

    public void SetNameChanged(GUISortFilterTypes _type) {

        // The localization key is the enum member's name in lowercase.
        string targetLabel = Localization.Get(_type.ToString().ToLower());

        myNameLabel.text = targetLabel;
    }
    
    #endregion cell-initialize
    // --------------------------------------------------- //
    
    public void Play() {
        
        PlayScaleOnTween();
    }

    
    private void PlayScaleOnTween() {

        widgetScaled.enabled = true;
        widgetScaled.duration = scaled.duration;
        widgetScaled.delay = scaled.delay;
        widgetScaled.animationCurve = scaled.curve;
        // With the defaults the widget starts at 1.4 times its size and shrinks to 1 over 0.6
        // seconds after the delay.
        widgetScaled.from = scaled.targetSize;
        widgetScaled.to = Vector3.one;
        // Rewinding makes each Play start the pop from targetSize again, even while an earlier pop
        // is still running.
        widgetScaled.ResetToBeginning();
    }

    public void AllowClick(bool _isAllow)
    {
        isAllowClick = _isAllow;
    }

    //Class - inner value!
    // =============================================== // 
    // =============================================== // 
    [System.Serializable]
    public class InnerScaleValue {

        public Vector3  targetSize = new Vector3(1.4f, 1.4f, 1.4f);
        public float    duration = 0.6f;

        public AnimationCurve   curve;
        public float    delay;

    }
    // =============================================== // 
}
