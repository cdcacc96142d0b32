/*
 * Each frame, moves this object to where the followed transform appears on screen. The UI camera
 * gives that screen point, and the main camera turns it back into a world position. SetVisible
 * switches every child renderer on or off.
 */
using UnityEngine;

public class ArrowDown : BaseMonoBehaviour {

    public Transform following;
    private Transform trans;
    private float deep;
    private Renderer[] renderers;

	// Use this for initialization
	void Awake() {
        trans = transform;
        // ScreenToWorldPoint needs a distance from the main camera. The absolute z of that camera
        // is used, so a camera facing along z puts the object on the z=0 plane.
        deep = Mathf.Abs(Camera.main.transform.position.z);
        renderers = GetComponentsInChildren<Renderer>();
    }

    public void SetVisible(bool visible) {
        if (renderers != null) {
            foreach (Renderer r in renderers) {
                r.enabled = visible;
            }
        }
    }

	// Update is called once per frame
	void Update () {
        Vector3 defaultPos = UICamera.mainCamera.WorldToScreenPoint(following.position);
        defaultPos.z = deep;
        trans.position = Camera.main.ScreenToWorldPoint(defaultPos);
	}
}
