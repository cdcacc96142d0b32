/*
 * Acts as a clickable item that forwards clicks to onClick only after AllowClick(true), since
 * isAllowClick starts false.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class GUIOnButtonItemSelected : MonoBehaviour {
    
    public System.Action onClick;

    private bool isAllowClick;

    private void OnClick () {
        if (isAllowClick == false) { return; }

        if (onClick != null) {
            onClick();
        }

    }

    public void AllowClick ( bool _isAllow ) {
        isAllowClick = _isAllow;
    }

    /// <summary>
    /// Editor menu action that adds a BoxCollider when the object has none.
    /// </summary>
    [ContextMenu("Add Required Components (GUI)")]
    private void AddMyComponents () {
        if (collider == null) {
            gameObject.AddComponent<BoxCollider>();
        }
    }


}
