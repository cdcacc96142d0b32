/*
 * Shows text through a GUIText. On a new single touch or a left mouse press that hits this
 * object's GUI texture, it invokes onClick if one is set.
 */
using UnityEngine;

public class BattleMessageBox : BaseMonoBehaviour {

    public System.Action onClick;

    public GUIText messageText;

    public string Text {
        get {
            return messageText.text;
        }
        set {
            messageText.text = value;
        }
    }

	// Update is called once per frame
    void Update() {
        if ((Input.touchCount == 1 && Input.touches[0].phase == TouchPhase.Began) || (Input.mousePresent && Input.GetMouseButtonDown(0))) {
            // With exactly one touch, the touch position is tested; otherwise the mouse position
            // is.
            Vector3 pressPoint = Input.touchCount == 1 ? (Vector3) Input.touches[0].position : Input.mousePosition;
            if (onClick != null && guiTexture.HitTest(pressPoint)) {
                onClick.Invoke();
            }
        }
    }
}
