/*
 * Runs a leaderboard stamina panel that slides in, shows a fill tube and a countdown to the next
 * stamina point, and then slides out and destroys itself. FadeIn records the player's stamina and
 * sets up the label, tube and particle effect. After a short delay it starts the slide-in tween.
 * When the tween finishes, the effect starts and either the countdown coroutine runs or the panel
 * shows "FULL". Stamina-change events animate the tube toward the new level and adjust the label.
 * FadeOut reverses the tween, and its completion destroys the object and notifies listeners.
 */
using System.Collections;
using UnityEngine;

public class GUILeaderboardStaminaMainPanel : MonoBehaviour {

    #region Constant Variables

    /// <summary>
    /// Fill fractions for stamina levels 1 to 4. Level 0 maps to 0 and level 5 maps to 1.0 in
    /// cacheAmounts.
    /// </summary>
    private const float Amount_1_Point = 0.21f;
    private const float Amount_2_Point = 0.4f;
    private const float Amount_3_Point = 0.59f;
    private const float Amount_4_Point = 0.78f;
    private const float MAX_EFFECT_POINT = 1.55f;

    #endregion

    #region Variables

    public TweenPosition mover;
    public GUIMoveValue moveVal;
    public InnerTubeValue tubeVal;
    public UISprite tubeSprite;
    public UILabel remainTimeLabel;
    public UIPanel middleEffectLayerPanel;
    public UIPanel topLayerPanel;
    public GameObject effectPrefab;

    /// <summary>
    /// Target stamina level for the tube. TubeCalculating reads it when it computes the end of each
    /// fill animation.
    /// </summary>
    private int lastStamina;
    private Player player;

    private float remainingTime;
    /// <summary>
    /// Indexed by stamina level and read by GetFillAmount. It is only built in SetValueOnStart, so
    /// GetFillAmount must not run before FadeIn.
    /// </summary>
    private float[] cacheAmounts;

    private Transform mEffect;
    private ParticleSystem effectParticle;
    private GUIAirEffectScaleParticle effectScale;
    /// <summary>
    /// Number of descendants under the middle effect panel, counted by GetChilds. UpdateRenderQueue
    /// skips all work while it is zero.
    /// </summary>
    private int effectChildCount;

    /// <summary>
    /// True from FadeIn until FadeOut. While it is set, LateUpdate keeps pushing the top panel
    /// above the effect layer.
    /// </summary>
    private bool updateRenderQueue;

    public System.Action onStartFinished;
    public System.Action onCloseFinished;
    public System.Action onNoteMax;

    private bool isStopRemainingCalculating;

    #endregion

    #region Unity Methods

    /// <summary>
    /// UpdateRenderQueue is called once per entry in NGUI's global panel list on every frame that
    /// the flag is set.
    /// </summary>
    private void LateUpdate() {
        if (updateRenderQueue) {
            var panelSize = UIPanel.list.size;
            for (int i = 0; i < panelSize; i++) {
                UpdateRenderQueue();
            }
        }
    }

    #endregion

    #region Main work

    public void FadeIn () {
        SetValueOnStart();
    }

    /// <summary>
    /// The countdown flag is raised before the slide-out so the stop is recorded while the panel
    /// closes, and the render-queue upkeep stops before the effect is hidden.
    /// </summary>
    public void FadeOut () {
        if (isStopRemainingCalculating == false) {
            StopStaminaTimeRemaining();
        }

        updateRenderQueue = false;
        PlayOnTween(false);
        CloseEffect();
    }

    #endregion

    #region Connect Events

    #endregion

    #region Private Methods

    private void SetValueOnStart () {
        // Player must be assigned before CreateEffect, because SetEffectLifeTime reads
        // player.LeaderboardStamina.
        player = Player.Instance;

        CreateEffect();
        AdjustRemainingLabel(player.IsLeaderboardStaminaFull);
        mover.transform.localPosition = moveVal.start;
        lastStamina = player.LeaderboardStamina;

        // Unsubscribed again in OnDestroy, so the handler only lives as long as this object.
        player.onLeaderboardStaminaChangedListeners += OnLeaderBoardStaminaChange;
        cacheAmounts = new float[] {
            0.0f, Amount_1_Point, Amount_2_Point, Amount_3_Point, Amount_4_Point, 1.0f,
        };
        string initStamina = player.IsLeaderboardStaminaFull ? "FULL" : "00:00:00";
        remainTimeLabel.text = initStamina;
        // The tube starts directly at the current level. Only later changes animate through
        // TubeCalculating.
        tubeSprite.fillAmount = GetFillAmount(lastStamina);
        updateRenderQueue = true;
        transform.gameObject.SetActive(true);

        // Delays the slide-in by 0.11 seconds, after the panel is activated and filled.
        StartCoroutine(WaitForDataStreaming(0.11f));
    }

    private IEnumerator WaitForDataStreaming (float _time) {
        yield return new WaitForSeconds(_time);

        FadeIn("edit...16/09/58");
    }

    /// <summary>
    /// Starts the slide-in tween and returns its argument unchanged.
    /// </summary>
    private string FadeIn (string _msg) {
        PlayOnTween(true);
        return _msg;
    }

    /// <summary>
    /// Returns the table entry whose index equals the stamina, or the last entry when no index
    /// matches. Stamina 2 gives 0.4, while 7 or -1 gives 1.0.
    /// </summary>
    private float GetFillAmount ( int _stamina ) {
        float startValue = cacheAmounts[cacheAmounts.Length - 1];
        for (int i = 0; i < cacheAmounts.Length; i++) {
            if (i == _stamina) {
                startValue = cacheAmounts[i];
                break;
            }
        }
        return startValue;
    }

    /* Effect Sub-Routine */
    private void CreateEffect () {
        if (effectPrefab == null) { return; }
        Vector3 createPos = effectPrefab.transform.localPosition;
        Quaternion createRot = effectPrefab.transform.localRotation;
        Vector3 createScla = effectPrefab.transform.localScale;

        // Instantiates the prefab under the middle panel, then reapplies the prefab's own local
        // transform and this object's layer.
        mEffect = NGUITools.AddChild(middleEffectLayerPanel.gameObject , effectPrefab).transform;
        NGUITools.SetLayer(mEffect.gameObject, gameObject.layer);
        mEffect.localPosition = createPos;
        mEffect.localRotation = createRot;
        mEffect.localScale = createScla;
        // Stays hidden until PlayEffect, which runs after the slide-in completes.
        mEffect.gameObject.SetActive(false);

        if (effectParticle == null) {
            effectParticle = mEffect.gameObject.GetComponent<ParticleSystem>();
            SetEffectLifeTime();
        }

        // The counter is reset before counting because GetChilds only adds to it.
        effectChildCount = 0;
        GetChilds(middleEffectLayerPanel.transform);
    }

    /// <summary>
    /// Sets the effect's fixed render queue to the starting queue of its enclosing panel, adding
    /// the FixedRenderQueueGUI component if it is absent, and then shows it.
    /// </summary>
    private void PlayEffect () {
        if (mEffect != null) {
            UIPanel panel = NGUITools.FindInParents<UIPanel>(mEffect.gameObject);

            FixedRenderQueueGUI fpsPart = mEffect.gameObject.GetComponent<FixedRenderQueueGUI>();
            if (fpsPart == null) {
                fpsPart = mEffect.gameObject.AddComponent<FixedRenderQueueGUI>();
            }
            fpsPart.queue = panel.startingRenderQueue;

            mEffect.gameObject.SetActive(true);
        }
    }

    private void CloseEffect () {
        if (mEffect != null) {
            mEffect.gameObject.SetActive(false);
        }
    }

    private void UpdateRenderQueue () {
        if (effectChildCount > 0) {
            topLayerPanel.renderQueue = UIPanel.RenderQueue.StartAt;
            // Leaves one queue slot per effect descendant. With the middle panel starting at 3000
            // and 4 descendants, the top panel starts at 3004.
            topLayerPanel.startingRenderQueue = middleEffectLayerPanel.startingRenderQueue + effectChildCount;
            ResetingRenderEffect();
        }
    }

    /// <summary>
    /// Counts every descendant of the given transform, not just its direct children, by recursing
    /// depth-first into the shared field. A child with two children of its own counts as 3.
    /// </summary>
    private int GetChilds (Transform _parent) {
        for (int i = 0; i < _parent.childCount; i++) {
            effectChildCount++;
            GetChilds(_parent.GetChild(i));
        }
        return effectChildCount;
    }

    private void UpdateLayer() {
    }

    /// <summary>
    /// Same queue assignment as PlayEffect, but followed by Resetting instead of activation. It
    /// runs each frame while updateRenderQueue is set.
    /// </summary>
    private void ResetingRenderEffect() {
        if (mEffect != null) {
            UIPanel panel = NGUITools.FindInParents<UIPanel>(mEffect.gameObject);

            FixedRenderQueueGUI fpsPart = mEffect.gameObject.GetComponent<FixedRenderQueueGUI>();
            if (fpsPart == null) {
                fpsPart = mEffect.gameObject.AddComponent<FixedRenderQueueGUI>();
            }
            fpsPart.queue = panel.startingRenderQueue;
            fpsPart.Resetting();
        }
    }

    public void ResettingLayer() {
    }

    private void SetEffectLifeTime () {
        // Particle lifetime grows with stamina, at 0.31 seconds per point. Stamina 3 gives 0.93
        // seconds.
        float lifeTime = 0.31f * player.LeaderboardStamina;

        if (effectParticle != null) {
            effectParticle.startLifetime = lifeTime;

            if (effectScale == null) {
                effectScale = effectParticle.gameObject.GetComponent<GUIAirEffectScaleParticle>();
            }
            effectScale.MakePixelPerfect();
        }
    }

    private void PlayOnTween (bool _isFadeIn) {
        if (_isFadeIn) {
            PlayMainMoveOnTween(true, OnStartFinished);
        } else {
            PlayMainMoveOnTween(false, OnCloseFinished);
        }
    }

    /// <summary>
    /// Drives the single mover tween in either direction. Clearing onFinished first ensures that
    /// only the callback for this run fires.
    /// </summary>
    private void PlayMainMoveOnTween (bool _isFadeIn , System.Action _callback = null) {
        if (mover.onFinished.Count > 0) {
            mover.onFinished.Clear();
        }
        EventDelegate.Callback e_Callback = delegate () {
            if (_callback != null) {
                _callback();
            }
        };
        // setting in
        if (_isFadeIn) {
            mover.duration = moveVal.durationIn;
            mover.animationCurve = moveVal.curveIn;
            mover.delay = moveVal.delayIn;
            mover.from = moveVal.start;
            mover.to = moveVal.end;

            mover.enabled = true;
            // ResetToBeginning restarts the tween from 'from', even if a previous run was still in
            // progress.
            mover.ResetToBeginning();
        } else {
            // setting out
            mover.duration = moveVal.durationOut;
            mover.animationCurve = moveVal.curveOut;
            mover.delay = moveVal.delayOut;

            mover.from = moveVal.end;
            mover.to = moveVal.start;

            mover.enabled = true;
            mover.ResetToBeginning();
        }
        // SetOnFinished replaces any remaining handlers with this wrapper, which tolerates a null
        // callback.
        mover.SetOnFinished(e_Callback);
    }

    #endregion

    #region UI On Tween Callback

    private void OnStartFinished () {
        StartCoroutine(FFPS_Finished());
    }

    /// <summary>
    /// Waits for the end of the frame so that NGUI has assigned panel render queues before
    /// PlayEffect reads them.
    /// </summary>
    private IEnumerator FFPS_Finished () {
        // wait for nguitools end of frame
        yield return new WaitForEndOfFrame();

        UpdateLayer();
        PlayEffect();

        if (player.IsLeaderboardStaminaFull == false) {
            // The countdown is seeded from the player's remaining seconds before the coroutine
            // starts decrementing it.
            remainingTime = player.RemainingLeaderboardSeconds;
            StartStaminaTimeRemining();
        } else {
            OnStaminaFull();
        }

        if (onStartFinished != null) {
            onStartFinished();
        }
    }

    private void OnCloseFinished () {
        // Unity performs the destroy at the end of the frame, so the callback below still runs on
        // a live object.
        Destroy(this.gameObject);

        if (onCloseFinished != null) {
            onCloseFinished();
        }
    }

    private void StartStaminaTimeRemining () {
        isStopRemainingCalculating = false;
        StartCoroutine(RemainingTimeCalculating());
    }

    private void StopStaminaTimeRemaining () {
        isStopRemainingCalculating = true;
    }

    private IEnumerator RemainingTimeCalculating () {
        // Restarts from the player's remaining seconds when the countdown passes zero; stops
        // when stamina becomes full and ends with OnStaminaFull.
        while (!player.IsLeaderboardStaminaFull) {
            if (remainingTime < 0) {
                remainingTime = player.RemainingLeaderboardSeconds;
            }
            // For remainingTime 3725.4 this gives sec 5, min 2 and hour 1, so the label reads
            // "01:02:05".
            int sec = Mathf.FloorToInt(remainingTime % 60);
            int min = Mathf.FloorToInt((remainingTime / 60) % 60);
            int hour = Mathf.FloorToInt(remainingTime / 3600);
            string timeFrm = string.Format("{0:00}:{1:00}:{2:00}", hour, min, sec);
            remainTimeLabel.text = timeFrm;

            yield return null;
            // Subtracts frame time after the yield, so each displayed value stays visible for one
            // frame.
            remainingTime -= Time.deltaTime;
        }
        OnStaminaFull();
    }
    #endregion

    #region Bar Testing Routine

    /// <summary>
    /// Sets an arbitrary stamina level and animates the tube to it, without changing player data.
    /// </summary>
    public void TestStaminaTube (int _stamina) {
        lastStamina = _stamina;
        PlayStaminaTube();
    }

    private void PlayStaminaTube () {
        StartCoroutine(TubeCalculating());
    }

    private IEnumerator TubeCalculating () {
        bool mFinish = false;
        float mCountTime = 0.0f;

        float mFrom = tubeSprite.fillAmount;
        // Both endpoints are captured once. A new change while the animation runs starts a second
        // coroutine from the current fill.
        float mTo = GetFillAmount(lastStamina);
        float mAverage = 0;

        mAverage = mTo - mFrom;

        yield return new WaitForSeconds(tubeVal.delay);
        while (!mFinish) {
            // Progress advances by frame time divided by duration. With duration 1 it reaches 1
            // after about one second.
            mCountTime += Time.deltaTime / tubeVal.duration;
            // Moves from start to target along the curve. For example, from 0.21 to 0.59 with the
            // curve at 0.5 gives 0.21 + 0.38 × 0.5 = 0.4.
            float res = mFrom + (mAverage * tubeVal.curve.Evaluate(mCountTime));
            tubeSprite.fillAmount = res;

            if (mCountTime >= 1.0f) {
                mFinish = true;
            }
            yield return null;
        }
        // The effect lifetime is refreshed after the animation, so it matches the new stamina.
        SetEffectLifeTime();
    }

    #endregion

    #region Connect Events Methods

    /// <summary>
    /// Stamina is read from the event argument, but fullness is read from the cached player field.
    /// </summary>
    private void OnLeaderBoardStaminaChange (Player _player) {
        if (player.IsLeaderboardStaminaFull) {
            OnStaminaFull();
        }

        lastStamina = _player.LeaderboardStamina;
        PlayStaminaTube();

        AdjustRemainingLabel(player.IsLeaderboardStaminaFull);
    }

    private void OnStaminaFull() {
        remainTimeLabel.text = "FULL";

        if (onNoteMax != null) {
            onNoteMax();
        }
    }

    #endregion

    /// <summary>
    /// Detaches the event handler subscribed in SetValueOnStart.
    /// </summary>
    private void OnDestroy () {
        player.onLeaderboardStaminaChangedListeners -= OnLeaderBoardStaminaChange;
    }

    /// <summary>
    /// When full, the "FULL" text is centred at x -43.5. Otherwise the countdown is left-pivoted at
    /// x -83.
    /// </summary>
    private void AdjustRemainingLabel(bool _isStaminaFull) {
        Vector3 pos = Vector3.zero;
        UILabel.Pivot oldPivot = UILabel.Pivot.Left;

        if (_isStaminaFull) {
            oldPivot = UILabel.Pivot.Center;
            pos = new Vector3(-43.5f, -10f, 0.0f);
        } else {
            oldPivot = UILabel.Pivot.Left;
            pos = new Vector3(-83.0f, -10f, 0.0f);
        }

        remainTimeLabel.pivot = oldPivot;
        remainTimeLabel.transform.localPosition = pos;
    }

    #region Values Class

    /// <summary>
    /// Inspector-editable timing for the tube fill. The default curve is linear from 0 to 1.
    /// </summary>
    [System.Serializable]
    public class InnerTubeValue {
        public float delay = 0.0f;
        public float duration = 1.0f;
        public AnimationCurve curve = new AnimationCurve(new Keyframe(0.0f, 0.0f), new Keyframe(1.0f, 1.0f));
    }

    #endregion
}
