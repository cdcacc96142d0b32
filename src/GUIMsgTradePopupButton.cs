/*
 * Drives a dialog button in the trade popup by polling the mouse each frame instead of using click
 * events. SetButton must run first: it caches the TweenScale and UIWidget that DropItem and
 * PlayButtonScaleOnTween use, and sets the localized label and ButtonType. A press released while
 * still on this button's collider invokes onClicked; Lock greys the button and stops Update from
 * reacting.
 */
using System;
using UnityEngine;

public class GUIMsgTradePopupButton : MonoBehaviour, GUIIButton, GUIIPingPongButton
{
    private GUIDialogButtonType buttonType;
    public GUIDialogButtonType ButtonType { get { return buttonType; } }

    //UI
    public UILabel nameLabel;
    public GUIPingpongScaleValue scaleVal;

    private TweenScale mScaler;
    private UIWidget mSlot;

    public Action<GUIMsgTradePopupButton> onClicked;

    /// <summary>
    /// Despite the name, false means the held pointer is currently over this button; a release only
    /// counts as a click in that state.
    /// </summary>
    private bool isMouseOver = true;
    private bool isAllowClick;
    private bool isLocked;
    public bool IsLocked { get { return isLocked; } }
    public bool IsOnSelecting { get { return false; } }

    public string SetButton(GUIDialogButtonType _type)
    {
        if (mScaler == null)
        {
            mScaler = gameObject.GetComponent<TweenScale>();
        }
        if (mSlot == null)
        {
            mSlot = gameObject.GetComponent<UIWidget>();
        }

        nameLabel.text = Localization.Get(_type.ToString());
        buttonType = _type;
        return _type.ToString();
    }

    void Update()
    {
        if (isAllowClick && !isLocked)
        {
            if (Input.GetMouseButton(0))
            {
                var mousePos = UICamera.mainCamera.ScreenToWorldPoint(Input.mousePosition);
                // OverlapPoint returns the collider at the pointer, so the comparison holds only
                // when that collider is this button's.
                if (collider2D == Physics2D.OverlapPoint(mousePos))
                {
                    isMouseOver = false;
                    DropItem(true);
                }
                else
                {
                    DropItem(false);
                    isMouseOver = true;
                }
            }

            // Dragging off the button before release sets isMouseOver back to true, which cancels
            // the click.
            if (Input.GetMouseButtonUp(0))
            {
                if (!isMouseOver)
                {
                    OnItemClick();
                }

                isMouseOver = true;
                DropItem(false);
            }
        }
    }

    public void AllowClick(bool _isAllow)
    {
        isAllowClick = _isAllow;
    }

    private void OnItemClick()
    {
        if (onClicked != null)
        {
            onClicked(this);
        }
    }

    public void Select()    //interface
    {   //do nothing
    }

    public void CancelSelected()    //interface
    {   //do nothing
    }

    public void Lock()      //interface
    {
        isLocked = true;
        DropItem(true);
    }

    public void UnLocked()      //interface
    {
        isLocked = false;
        DropItem(false);
    }

    private void DropItem(bool _drop)     //클릭했을 때 시각적 처리
    {
        var color = (_drop ? Color.gray : Color.white);
        nameLabel.color = color;
        mSlot.color = color;
    }

    public void PlayButtonScaleOnTween(Action _callback = null)
    {
        // Earlier finish callbacks are removed so only the callback from this call runs when the
        // tween ends.
        if (mScaler.onFinished.Count > 0)
        {
            mScaler.onFinished.Clear();
        }
        EventDelegate.Callback triger = () =>
        {
            if (_callback != null)
            {
                _callback();
            }
        };

        mScaler.duration = scaleVal.duration;
        mScaler.delay = scaleVal.delay;
        mScaler.animationCurve = scaleVal.curve;
        mScaler.from = scaleVal.from;
        mScaler.to = scaleVal.to;
        mScaler.enabled = true;
        // Restarts from the from scale even if the tween was mid-play.
        mScaler.ResetToBeginning();
        mScaler.SetOnFinished(triger);
    }

}
