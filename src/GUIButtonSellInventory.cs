/*
 * Drives a two-part sell-inventory toggle button whose bar slides and gear turns between a rest
 * pose at zero and a work pose taken from the serialized InnerMoveValue. InitSet snaps both parts
 * to a pose without animation. FadeTo stores the new ProcessType and tweens both parts, using the
 * In settings toward Execute and the Out settings otherwise. Only the bar tween reports completion
 * through onMoveFinished; both tweens share duration and delay, so they end together. Clicks reach
 * onClicked only after AllowClick(true), since the flag starts false.
 */
using UnityEngine;

public class GUIButtonSellInventory : MonoBehaviour {
    
    public TweenPosition  barMoved;
    public TweenRotation  gearRotated;
    public InnerMoveValue value;

    /// <summary>
    /// Starts at Quit, which matches the zero rest pose, so ProcessType reads Quit until InitSet or
    /// FadeTo changes it.
    /// </summary>
    private GUISellInventoryMainPanel.ProcessType mProcessType = GUISellInventoryMainPanel.ProcessType.Quit;
    /// <summary>
    /// Defaults to false, so OnClick drops every click until AllowClick(true) is called.
    /// </summary>
    private bool isAllowClick;

    public System.Action onMoveFinished;
    public System.Action<GUIButtonSellInventory> onClicked;


    public GUISellInventoryMainPanel.ProcessType ProcessType { get { return mProcessType; } }

    // --------------------------------------------------- //
    #region tween action
    private void OnClick()
    {
        if (isAllowClick == false)
            return;

        // The button passes itself, so one handler can serve several buttons and read each one's
        // ProcessType.
        if (onClicked != null)
        {
            onClicked(this);
        }
    }
    #endregion tween action
    // --------------------------------------------------- //
    #region init-settings

    public void InitSet(GUISellInventoryMainPanel.ProcessType _processType = GUISellInventoryMainPanel.ProcessType.Quit) {

        mProcessType = _processType;
        // Snaps straight to the pose with no tween; a ProcessType other than Execute or Quit is
        // still stored but leaves the transforms where they are.
        if (mProcessType == GUISellInventoryMainPanel.ProcessType.Execute)
        {
            barMoved.transform.localPosition = value.barWorkPos;
            gearRotated.transform.localRotation = Quaternion.Euler(value.gearWorkPos);
        }

        if (mProcessType == GUISellInventoryMainPanel.ProcessType.Quit) {

            barMoved.transform.localPosition = Vector3.zero;
            gearRotated.transform.localRotation = Quaternion.Euler(Vector3.zero);
        }
    }

    public void FadeTo(GUISellInventoryMainPanel.ProcessType _to) {

        // Stored before the tween starts, so ProcessType already reports the target while the
        // animation runs.
        mProcessType = _to;
        // Any value other than Execute animates back to the rest pose, not only Quit.
        bool isExceute = (mProcessType == GUISellInventoryMainPanel.ProcessType.Execute) ? true : false;

        MainPlayOnTween(isExceute);
    }

    #endregion init-settings
    // --------------------------------------------------- //
    #region main-animate

    //main animate -  
    //true = excute - 실행
    //false = quit = 종료
    private void MainPlayOnTween(bool _isExucute) {
        // Only the bar gets the finish callback, so onMoveFinished fires once per FadeTo rather
        // than once per tween.
        PlayBarOnTween(_isExucute, new System.Action(OnMoveFinished));
        PlayGearOnTween(_isExucute);
    }

    #endregion main-animate
    // --------------------------------------------------- //
    #region local-animate

    private void PlayBarOnTween(bool _isExecute, System.Action _callback = null) {

        // Clearing first stops repeated FadeTo calls from stacking callbacks, which would make
        // onMoveFinished fire once for every earlier call.
        if (barMoved.onFinished.Count > 0) {
            barMoved.onFinished.Clear();
        }

        // Wraps the optional Action in NGUI's callback type; the null check runs when the tween
        // finishes, not when it is set up.
        EventDelegate.Callback callback = delegate { if (_callback != null) _callback(); };           //animate finished!

        if (_isExecute) {

            barMoved.enabled = true;
            barMoved.duration = value.durationIn;
            barMoved.delay = value.delayIn;
            barMoved.animationCurve = value.curveIn;
            barMoved.from = Vector3.zero;
            barMoved.to = value.barWorkPos;
            // Rewinding lets the tween replay from its start pose even after an earlier run has
            // finished, and enabling the component lets it run.
            barMoved.ResetToBeginning();

        } else {

            barMoved.enabled = true;
            barMoved.duration = value.durationOut;
            barMoved.delay = value.delayOut;
            barMoved.animationCurve = value.curveOut;
            barMoved.from = value.barWorkPos;
            barMoved.to = Vector3.zero;
            barMoved.ResetToBeginning();
        }

       barMoved.AddOnFinished(callback); 
    }

    private void PlayGearOnTween(bool _isExecute) {

        if (_isExecute) {

            gearRotated.enabled = true;
            gearRotated.duration = value.durationIn;
            gearRotated.delay = value.delayIn;
            gearRotated.animationCurve = value.curveIn;
            gearRotated.from = Vector3.zero;
            // gearWorkPos holds Euler angles, the same value InitSet passes to Quaternion.Euler.
            gearRotated.to = value.gearWorkPos;
            gearRotated.ResetToBeginning();
 
        } else {

            gearRotated.enabled = true;
            gearRotated.duration = value.durationOut;
            gearRotated.delay = value.delayOut;
            gearRotated.animationCurve = value.curveOut;
            gearRotated.from = value.gearWorkPos;
            gearRotated.to = Vector3.zero;
            gearRotated.ResetToBeginning();
        }   
    }

    private void OnMoveFinished() {

        if(onMoveFinished != null) {
            onMoveFinished(); 
        }
    }

    public void AllowClick(bool _isAllow)
    {
       isAllowClick = _isAllow;
    }

    #endregion local-animate
    // --------------------------------------------------- //

    //Class - inner value!
    // =============================================== // 
    // =============================================== // 
    [System.Serializable]
    public class InnerMoveValue {

        public Vector3  barWorkPos;
        public Vector3  gearWorkPos;

        public float    durationIn;
        public float    durationOut;

        public AnimationCurve   curveIn;
        public AnimationCurve   curveOut;

        public float    delayIn;
        public float    delayOut;
    }
    // =============================================== // 
}
