/*
 * Shows a modal dialog from a prefab and runs its open, choice and close sequence. Show adds the
 * prefab under a parent, sets which buttons are visible, and fills in localized text. Start then
 * places the window and plays the scale and alpha intro. OK or Cancel first pulses the pressed
 * button, then reports the choice through onSelected and calls Close. Close fades the window out,
 * calls onClosed, and destroys the object; a layout with no buttons closes on any left click
 * instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PopupWindow : BaseMonoBehaviour
{
    public const string prefabResource = "PopupWindow";

    public GameObject shadowObj;
    /// <summary>
    /// Start indexes this list with posIndex, so with the default index of 1 it needs at least two
    /// entries or Start throws.
    /// </summary>
    public List<Vector3> poses;

    public TweenScale window;
    public ScreenBackdrop backdrop;
    public UIWidget okButton;
    public UIWidget centerOkButton;
    public UIWidget cancelButton;
    public UILabel okLabel;
    public UILabel centerOkLabel;
    public UILabel cancelLabel;
    public UILabel descriptionLabel;
    public UILabel headerLabel;
    public Action<bool> onSelected;
    public Action onClosed;

    bool useBackdrop = false;
    bool useShadow = false;
    public string defaultHeaderKey;
    public string defaultDescriptionKey;

    UIPanel panel;

    int posIndex = 1;

    public TweenAlpha mainAlpher;
    public InnerScaleValue tweenScaleValue;
    public GUIPingpongScaleValue buttonScaleValue;
    public GUIAlphaValue mainAlphaVal;

    /// <summary>
    /// Show sets these fields straight after AddChild, which has already run Awake. Start reads
    /// them later, so the values set here are in place when the intro begins.
    /// </summary>
    public static PopupWindow Show(GameObject parent, Layout layout = Layout.OK_CANCEL, bool useBackdrop = true, bool scaleTransfrom = true, int posIndex = 1, bool useShadow = false)
    {
        var prefab = Resources.Load<GameObject>(prefabResource);
        var go = NGUITools.AddChild(parent, prefab);

        if (scaleTransfrom) {
            go.AddComponent<ScaleTransform>();
        }
        NGUITools.SetLayer(go, parent.layer);

        var win = go.GetComponent<PopupWindow>();
        win.useBackdrop = useBackdrop;
        win.useShadow = useShadow;
        win.posIndex = posIndex;

        // The switch has no default branch, so a value outside the enum leaves the buttons as the
        // prefab has them and isNoButton false.
        switch (layout) {
            case Layout.OK_ONLY:
                win.okButton.cachedGameObject.SetActive(false);
                win.centerOkButton.cachedGameObject.SetActive(true);
                win.cancelButton.cachedGameObject.SetActive(false);
                win.isNoButton = false;
                break;
            case Layout.OK_CANCEL:
                win.okButton.cachedGameObject.SetActive(true);
                win.centerOkButton.cachedGameObject.SetActive(false);
                win.cancelButton.cachedGameObject.SetActive(true);
                win.isNoButton = false;
                break;
            case Layout.NO_BUTTON:
                win.okButton.cachedGameObject.SetActive(false);
                win.centerOkButton.cachedGameObject.SetActive(false);
                win.cancelButton.cachedGameObject.SetActive(false);
                win.isNoButton = true;
                break;
        }
        // The default keys come from the prefab, and the setters upper-case the text. Callers can
        // replace header and description after Show returns.
        win.HeaderLabel = Localization.Get(win.defaultHeaderKey);
        win.DescriptionLabel = Localization.Get(win.defaultDescriptionKey);
        // Both OK labels get the same text here. Setting OKLabel later changes only okLabel, so a
        // centred OK button keeps this text.
        win.okLabel.text = Localization.Get("ok_label");
        win.centerOkLabel.text = Localization.Get("ok_label");
        win.cancelLabel.text = Localization.Get("cancel_label");

        return win;
    }

    void Awake()
    {
        panel = GetComponent<UIPanel>();
    }

    void Start()
    {
        if (useBackdrop) {
            backdrop.FadeIn(0.3f);
        }
        if (useShadow) {
            shadowObj.SetActive(true);
        }

        // Throws if posIndex is outside the poses list.
        transform.localPosition = poses[posIndex];
        FadeWindowScale(true, null);
    }


    /// <summary>
    /// Set only for the NO_BUTTON layout. In that case a left click anywhere closes the window and
    /// raises onClosed, but onSelected is never called.
    /// </summary>
    bool isNoButton = false;

    void Update()
    {
        if (isNoButton && Input.GetMouseButtonDown(0)) {
            audio.Play();
            Close();
        }
    }

    public int Depth {
        get {
            return panel.depth;
        }
        set {
            panel.depth = value;
        }
    }

    public string OKLabel {
        get {
            // Reads the label of whichever OK button is showing, though the setter writes only the
            // side one.
            return okLabel.cachedGameObject.activeSelf ? okLabel.text : centerOkLabel.text;
        }
        set {
            okLabel.text = value;
        }
    }

    public string CancelLabel {
        get {
            return cancelLabel.text;
        }
        set {
            cancelLabel.text = value;
        }
    }

    public string DescriptionLabel {
        get {
            return descriptionLabel.text;
        }
        set {
            // Null stays null and any other text is upper-cased, so "Quit?" shows as "QUIT?".
            if (value != null) {
                descriptionLabel.text = value.ToUpper();
            } else {
                descriptionLabel.text = null;
            }
        }
    }

    public string HeaderLabel {
        get {
            return headerLabel.text;
        }
        set {
            if (value != null) {
                headerLabel.text = value.ToUpper();
            } else {
                headerLabel.text = null;
            }
        }
    }

    /// <summary>
    /// Lets only the first OK or Cancel press through. It is never reset because the window
    /// destroys itself after either choice.
    /// </summary>
    bool isClicked = false;

    public void OnOk()
    {
        if (isClicked) return;
        isClicked = true;

        audio.Play();
        // Picks the button that is active, so the pulse plays on the centred OK in the OK_ONLY
        // layout.
        var button = centerOkButton.gameObject.activeSelf ? centerOkButton : okButton;
        // onSelected(true) runs only after the pulse finishes, so the choice is reported after
        // that delay, not on the press itself.
        PlayButtonScale(button, () => {
            if (onSelected != null) onSelected(true);
            Close();
        });
    }

    public void OnCancel()
    {
        if (isClicked) return;
        isClicked = true;

        audio.Play();
        PlayButtonScale(cancelButton, () => {
            if (onSelected != null) onSelected(false);
            Close();
        });
    }

    /// <summary>
    /// The backdrop fade starts at once and runs alongside the scale-out. onClosed and Destroy wait
    /// for the window tween to finish.
    /// </summary>
    public void Close()
    {
        if (useBackdrop) {
            backdrop.FadeOut(0.3f);
        }
        FadeWindowScale(false, () => {
            if (onClosed != null) {
                onClosed();
            }
            Destroy(gameObject);
        });
    }

    /// <summary>
    /// Settings for the window tween, serializable so they show in the inspector. With the defaults
    /// the window opens from 0.6 to 1 scale in 0.3 s and closes from 1 back to 0.6 in 0.3 s.
    /// </summary>
    [Serializable]
    public class InnerScaleValue
    {
        public float delayIn = 0;
        public float durationIn = 0.3f;
        public AnimationCurve curveIn = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        public Vector3 start = new Vector3(0.6f, 0.6f, 0.6f);
        public float delayOut = 0;
        public float durationOut = 0.3f;
        public AnimationCurve curveOut = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        public Vector3 close = new Vector3(0.6f, 0.6f, 0.6f);
    }

    /// <summary>
    /// Existing finish handlers are cleared first so a callback from an earlier fade cannot fire
    /// again. Only the scale tween reports completion, so if the alpha durations are longer, the
    /// callback (and Destroy) can run before the fade ends.
    /// </summary>
    public void FadeWindowScale(bool fadeIn, Action _callback)
    {
        if (window.onFinished.Count > 0) {
            window.onFinished.Clear();
        }
        EventDelegate.Callback cb = () => {
            if (_callback != null) {
                _callback();
            }
        };

        if (fadeIn) {
            window.duration = tweenScaleValue.durationIn;
            window.delay = tweenScaleValue.delayIn;
            window.animationCurve = tweenScaleValue.curveIn;
            window.from = tweenScaleValue.start;
            window.to = Vector3.one;
            window.enabled = true;
            // ResetToBeginning restarts the tween from its from value even if a previous run is
            // still playing.
            window.ResetToBeginning();

            mainAlpher.duration = mainAlphaVal.durationIn;
            mainAlpher.delay = mainAlphaVal.delayIn;
            mainAlpher.animationCurve = mainAlphaVal.curveIn;
            mainAlpher.from = mainAlphaVal.start;
            mainAlpher.to = 1f;
            mainAlpher.enabled = true;
            mainAlpher.ResetToBeginning();

        } else {
            window.duration = tweenScaleValue.durationOut;
            window.delay = tweenScaleValue.delayOut;
            window.animationCurve = tweenScaleValue.curveOut;
            window.from = Vector3.one;
            window.to = tweenScaleValue.close;
            window.enabled = true;
            window.ResetToBeginning();

            mainAlpher.duration = mainAlphaVal.durationOut;
            mainAlpher.delay = mainAlphaVal.delayOut;
            mainAlpher.animationCurve = mainAlphaVal.curveOut;
            mainAlpher.from = 1f;
            mainAlpher.to = mainAlphaVal.end;
            mainAlpher.enabled = true;
            mainAlpher.ResetToBeginning();
        }
        // The callback is attached after both tweens have started, so it fires when this run of
        // the scale tween ends.
        window.SetOnFinished(cb);

    }

    /// <summary>
    /// Requires a TweenScale on the button's own GameObject. Its timing, curve and from/to scales
    /// are all taken from buttonScaleValue.
    /// </summary>
    public void PlayButtonScale(UIWidget _button, Action _callback) {
        TweenScale tw = _button.gameObject.GetComponent<TweenScale>();
        if (tw.onFinished.Count > 0) {
            tw.onFinished.Clear();
        }
        EventDelegate.Callback cb = () => {
            if (_callback != null) {
                _callback();
            }
        };

        tw.duration = buttonScaleValue.duration;
        tw.delay = buttonScaleValue.delay;
        tw.animationCurve = buttonScaleValue.curve;
        tw.from = buttonScaleValue.from;
        tw.to = buttonScaleValue.to;
        tw.enabled = true;
        tw.ResetToBeginning();

        tw.SetOnFinished(cb);
    }

    public enum Layout
    {
        OK_CANCEL,
        OK_ONLY,
        NO_BUTTON,
    }
}
