using UnityEngine;

/// <summary>
/// Rescales the camera viewport once at start. Screen changes made later are not applied.
/// </summary>
public class FixedAspectRatioCamera : BaseMonoBehaviour {

	// Use this for initialization
	void Start () {
        camera.rect = ScreenUtils.ScaleRect(camera.rect);
    }
	
}
