/*
 * Keeps a gauge particle effect drawn between two NGUI panels. Start instantiates the effect under
 * the middle panel and plays it with a fixed render queue. LateUpdate then reacts whenever the
 * container panel's starting queue changes: it recounts the effect layer's descendants, moves the
 * top panel above them and resets the effect's queue.
 */
using UnityEngine;

public class GUIStaminaGuageLayers : MonoBehaviour {

    #region Variables


    public UIPanel containerPanel;
    public UIPanel middleLayerPanel;
    public UIPanel topLayerPanel;
    public GameObject guageEffect;

    /// <summary>
    /// Null when no guageEffect prefab is assigned. PlayEffect and the queue resets then do
    /// nothing.
    /// </summary>
    private ParticleSystem mEffect;
    private FixedRenderQueueGUI cacheRender;

    private bool isEffectPlaying;

    private int widgetCount;
    private int effectChildCount;
    /// <summary>
    /// Starts at 0, so the first LateUpdate after the effect plays usually performs a layer update.
    /// </summary>
    private int lastRenderQueue;
    #endregion

    int getChildCount;
    #region Unity Methods

    private void Start () {
        CreateEffect();
        PlayEffect(mEffect);
    }

    private void LateUpdate () {
        if (isEffectPlaying == true && lastRenderQueue != containerPanel.startingRenderQueue) {
            UpdateLayer();
            lastRenderQueue = containerPanel.startingRenderQueue;
            containerPanel.SetDirty();
        }
    }

    #endregion

    #region Methods

    private void CreateEffect () {
        if (guageEffect == null) { return; }

        Vector3 createPos = guageEffect.transform.localPosition;
        Quaternion createRot = guageEffect.transform.localRotation;
        Vector3 createScla = guageEffect.transform.localScale;

        Transform mCreate = NGUITools.AddChild(middleLayerPanel.gameObject, guageEffect).transform;
        NGUITools.SetLayer(mCreate.gameObject, gameObject.layer);
        mCreate.localPosition = createPos;
        mCreate.localRotation = createRot;
        mCreate.localScale = createScla;
        mCreate.gameObject.SetActive(false);

        mEffect = mCreate.gameObject.GetComponent<ParticleSystem>();
        // A fixed count of one, used only by UpdateRenderQueue.
        effectChildCount = 1;
        
    }

    private void PlayEffect ( ParticleSystem _effect ) {
        if (_effect != null) {

            cacheRender = _effect.gameObject.GetComponent<FixedRenderQueueGUI>();
            if (cacheRender == null) {
                cacheRender = _effect.gameObject.AddComponent<FixedRenderQueueGUI>();
            }
            // Places the effect one queue below the middle panel's first slot.
            cacheRender.queue = middleLayerPanel.startingRenderQueue - 1;

            _effect.gameObject.SetActive(true);
            isEffectPlaying = true;
        }
    }

    private void CloseEffect (ParticleSystem _effect) {
        if (_effect != null) {
            _effect.gameObject.SetActive(false);
            isEffectPlaying = false;
        }
    }

    /// <summary>
    /// Stacks the panels in order: middle starts after all container widgets, and top starts after
    /// the effect. With the container at 3000 and 10 widgets, middle starts at 3010 and top at
    /// 3011.
    /// </summary>
    private void UpdateRenderQueue () {
        if (effectChildCount > 0) {
            /* first things first, check gui update */
            widgetCount = containerPanel.widgets.size;

            middleLayerPanel.renderQueue = UIPanel.RenderQueue.StartAt;
            middleLayerPanel.startingRenderQueue = containerPanel.startingRenderQueue + widgetCount;

            topLayerPanel.renderQueue = UIPanel.RenderQueue.StartAt;
            topLayerPanel.startingRenderQueue = middleLayerPanel.startingRenderQueue + effectChildCount;

            ResetingRenderEffect();
        }
    }

    private void ResetingRenderEffect() {
        if (mEffect != null) {
            UIPanel panel = NGUITools.FindInParents<UIPanel>(mEffect.gameObject);

            if (cacheRender == null) {
                cacheRender = mEffect.gameObject.AddComponent<FixedRenderQueueGUI>();
            }
            cacheRender.queue = panel.startingRenderQueue;
            cacheRender.Resetting();
        }
    }

    private void UpdateLayer() {
        getChildCount = 0;
        // The counter is zeroed first because GetChilds only adds to the field.
        int childCount = GetChilds(middleLayerPanel.transform);

        if (childCount > 0) {
            // The top panel is only moved when the effect layer holds more than one object. With
            // middle at 3100 and 3 descendants, top starts at 3103.
            if (childCount > 1) {
                topLayerPanel.renderQueue = UIPanel.RenderQueue.StartAt;
                topLayerPanel.startingRenderQueue = middleLayerPanel.startingRenderQueue + childCount;
            }

            if (mEffect != null) {
                cacheRender.queue = middleLayerPanel.startingRenderQueue - 1;
                cacheRender.Resetting();
            }
        }
    }

    /// <summary>
    /// Recursively counts all descendants of the root into getChildCount and returns the running
    /// total.
    /// </summary>
    private int GetChilds ( Transform _root ) {
        for (int i = 0; i < _root.childCount; i++) {
            getChildCount++;
            GetChilds(_root.GetChild(i));
        }
        return getChildCount;
    }
    #endregion


}
