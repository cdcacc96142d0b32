/*
 * Number-pad key for NGUI that, while clicks are allowed, tints its sprite gray on press, then on
 * release reports its type and number to onClicked and restores white. SetValueOnButton must run
 * first, because OnPress reads the cached sprite.
 */
using System;
using UnityEngine;

/// <summary>
/// Using With NGUI3.x
/// </summary>
public class GUIButtonInputIdNumberShare : MonoBehaviour
{
    public enum ButtonType
    {
        Number,
        BackSpace
    }

    public ButtonType buttonType;
    public int number;
    private UISprite mySprite;
    private bool isAllowClick = false;

    public Action<ButtonType, int> onClicked;

    /// <summary>
    /// Caches the UISprite once; later calls keep the first one found.
    /// </summary>
    public void SetValueOnButton()
    {
        if (mySprite == null)
        {
            mySprite = gameObject.GetComponent<UISprite>();
        }
    }

    #region NGUI Button Fucntion

    void OnPress(bool _isPress)
    {
        // With clicks disallowed, neither the tint nor the callback happens.
        if (!isAllowClick) { return; }
        if (_isPress)
        {
            MySprite.color = Color.gray;
        }
        else
        {
            CallTargetFunction();
            MySprite.color = Color.white;
        }

    }
    #endregion

    private void CallTargetFunction()
    {
        if (onClicked != null) { onClicked(buttonType, number); }
    }

    public void AllowClick(bool _isAllow)
    {
        isAllowClick = _isAllow;
    }

    public UISprite MySprite
    {
        get { return mySprite; }
    }
}
