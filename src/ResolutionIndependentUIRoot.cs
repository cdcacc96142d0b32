/*
 * On Awake, sets the required UIRoot's manualHeight to the configured height divided by the aspect
 * scale, rounded to the nearest int: 720 at scale 1.5 gives 480.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(UIRoot))]
public class ResolutionIndependentUIRoot : BaseMonoBehaviour {
    public int manualHeight;

    private float aspectScale;
    private UIRoot uiRoot;

    void Awake() {
        this.uiRoot = GetComponent<UIRoot>();
        this.aspectScale = ScreenUtils.AspectScale;
        this.UpdateManualHeight();
    }

    void UpdateManualHeight() {
        this.uiRoot.manualHeight = Mathf.RoundToInt(this.manualHeight / aspectScale);
    }
}
