/*
 * On Start, reads the shared aspect scale once and sets the attached camera's orthographic size
 * and field of view to the configured values divided by it, so a scale of 2 halves both.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ResolutionIndependentCamera : BaseMonoBehaviour {
    public float orthographicSize;
    public float fieldOfView;

    private Camera cam;
    private float aspectScale;

    // Use this for initialization
    void Start() {

        cam = this.camera;
        aspectScale = ScreenUtils.AspectScale;

        UpdateViewportSize();
    }

    void UpdateViewportSize() {
        cam.orthographicSize = orthographicSize / aspectScale;
        cam.fieldOfView = fieldOfView / aspectScale;
    }
}
