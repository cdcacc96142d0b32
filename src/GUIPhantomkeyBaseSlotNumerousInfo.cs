/*
 * Shows or hides this phantom key slot's objectActive child and its collider as the slot scrolls
 * in and out of a UIPanel's visible area. SetValue stores the panel, caches the collider and
 * UIWidget, and forces the hidden state through ReFrom. Each LateUpdate then calls Execute, which
 * changes objects only when visibility changes.
 */
using UnityEngine;

public abstract class GUIPhantomkeyBaseSlotNumerousInfo : GUIPhantomkeyBaseSlotInfo, GUIItemNumerousListerner
{
    public Transform objectActive;

    protected UIWidget mWidget;
    protected UIPanel mView;
    protected bool isObjActivated = false;
    protected Collider mCollider;

    #region GUIItemNumerousListerner implementation
    /// <summary>
    /// Sets the value.
    /// </summary>
    /// <param name="_value">Value.</param>
    /// <param name="_image">Image.</param>
    /// <param name="_view">View.</param>
    protected void SetValue(PhantomKey _value, Sprite _image, UIPanel _view)
    {
        mView = _view;

        mCollider = collider;

        if(mWidget == null)
        {
            mWidget = gameObject.GetComponent<UIWidget>();
        }

        // Starting hidden with isObjActivated set to true means the first visible LateUpdate turns
        // the slot on; before that, it stays off.
        ReFrom();

        base.SetValue(_value, _image);
    }

    protected void SetValue(UIPanel _view)
    {
        mView = _view;

        mCollider = collider;

        if (mWidget == null)
        {
            mWidget = gameObject.GetComponent<UIWidget>();
        }

        ReFrom();
    }

    private void LateUpdate()
    {
        if(mView != null && mWidget != null)
        {
            Execute(mView, mWidget);
        }
    }

    /// <summary>
    /// For example, hidden to visible activates once and resets the flag to false; staying visible
    /// afterwards changes nothing.
    /// </summary>
    public virtual bool Execute(UIPanel _panel, UIWidget _widget)
    {
        var _visible = _panel.IsVisible(_widget);

        if(!_visible)
        {
            if (!isObjActivated)
            {
                objectActive.gameObject.SetActive(false);
                mCollider.enabled = false;
            }

            isObjActivated = true;
        }
        else
        {
            if (isObjActivated)
            {
                objectActive.gameObject.SetActive(true);
                mCollider.enabled = true;
            }

            isObjActivated = false;
        }

        return _visible;
    }

    /// <summary>
    /// Both mCollider and objectActive are dereferenced without checks, so a collider must be on
    /// this object.
    /// </summary>
    public virtual void ReFrom()
    {
        mCollider.enabled = false;
        isObjActivated = true;
        objectActive.gameObject.SetActive(false);
    }
    #endregion
}
