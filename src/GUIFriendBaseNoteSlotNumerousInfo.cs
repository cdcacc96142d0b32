/*
 * Toggles this friend slot's objectActive child, and its collider when it has one, as the slot
 * moves in and out of a UIPanel's visible area. SetValue stores the panel, caches the components
 * and hides the slot through ReFrom before applying the friend data. Each LateUpdate then calls
 * Execute, which changes objects only when visibility changes.
 */
using UnityEngine;

public abstract class GUIFriendBaseNoteSlotNumerousInfo : GUIFriendBaseNoteSlotInfo
{
    public Transform objectActive;

    protected UIWidget mWidget;
    protected UIPanel mPanel;
    protected bool isObjActivated = false;
    protected Collider mCollider;

    #region GUIItemNumerousListerner implementation
    /// <summary>
    /// Sets the value.
    /// </summary>
    /// <param name="_value">Value.</param>
    /// <param name="_image">Image.</param>
    /// <param name="_view">View.</param>
    protected void SetValue(FriendData _value, Sprite _image, UIPanel _view )
    {
        mPanel = _view;

        // If the object has no collider, mCollider keeps whatever it held before, and every later
        // use checks it for null.
        if(collider != null)
        {
            mCollider = collider;
        }

        if(mWidget == null)
        {
            mWidget = gameObject.GetComponent<UIWidget>();
        }

        // Hiding before the data is applied keeps the slot off until a LateUpdate finds it
        // visible. isObjActivated is true while objectActive is hidden.
        ReFrom();

        base.SetValue(_value, _image);
    }

    private void LateUpdate()
    {
        if(mPanel != null && mWidget != null)
        {
            Execute(mPanel, mWidget);
        }
    }

    /// <summary>
    /// Switches only on transitions, so repeated frames with the same visibility do nothing.
    /// </summary>
    public virtual bool Execute(UIPanel _panel, UIWidget _widget)
    {
        var _visible = _panel.IsVisible(_widget);

        if(!_visible)
        {
            if (!isObjActivated)
            {
                objectActive.gameObject.SetActive(false);

                if(mCollider != null)
                {
                    mCollider.enabled = false;
                }
            }

            isObjActivated = true;
        }
        else
        {
            if (isObjActivated)
            {
                objectActive.gameObject.SetActive(true);

                if (mCollider != null)
                {
                    mCollider.enabled = true;
                }
            }

            isObjActivated = false;
        }

        return _visible;
    }

    /// <summary>
    /// objectActive must be assigned, because it is used without a check.
    /// </summary>
    public virtual void ReFrom()
    {
        if (mCollider != null)
        {
            mCollider.enabled = false;
        }
        isObjActivated = true;
        objectActive.gameObject.SetActive(false);
    }
    #endregion
}
