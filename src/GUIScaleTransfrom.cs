/*
 * Multiplies the object's local scale once, in Awake, by a ScreenUtils factor. The factor is
 * ScaleHeight for Free and AspectScale for Keep, the default.
 */
using UnityEngine;

public class GUIScaleTransfrom : MonoBehaviour {

    public enum SizeFor {
        Free,
        Keep,
    }
    public SizeFor sizeFor = SizeFor.Keep;

    void Awake () {
        if (sizeFor == SizeFor.Free) {
            transform.localScale = transform.localScale * ScreenUtils.ScaleHeight;
        } else {
            transform.localScale = transform.localScale * ScreenUtils.AspectScale;
        }
    }
}
