/*
 * Places this object on the overlay effect camera at the screen spot where a point given relative
 * to pauseBg appears on the NGUI main camera.
 */
using UnityEngine;

public class PauseMenuEffect : BaseMonoBehaviour {
    public Transform pauseBg;
    public Vector2 relativePosition;

    private void Start() {
        Camera cam = GameObject.FindWithTag("Overlay_UI_Effect_Camera").camera;
        Vector3 worldPosition = pauseBg.TransformPoint(relativePosition);
        Vector3 screenPosition = UICamera.mainCamera.WorldToScreenPoint(worldPosition);
        // Using the camera's negated z as the depth puts the world point on the z = 0 plane when
        // the camera looks along the z axis.
        screenPosition.z = -cam.transform.position.z;
        transform.position = cam.ScreenToWorldPoint(screenPosition);
    }
}
