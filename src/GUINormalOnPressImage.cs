/*
 * Tells a short tap from a long hold. OnPress, called with true on press and false on release,
 * starts and stops a timer that Update advances. When the timer reaches pressTime, onPressed fires
 * once; releasing before that fires onClicked. Callbacks fire only after AllowClick(true), since
 * isAllowClick starts false.
 */
using System;
using UnityEngine;

public class GUINormalOnPressImage : MonoBehaviour
{
    public float pressTime = 0.50f;
    private bool isAllowClick;

    private bool isOnPressing;
    private bool isOnPress;
    private float countTime;
    
    public Action onClicked;
    public Action onPressed;

    private void Update()
    {
        if ( isOnPressing == true )
        {
            countTime += Time.deltaTime;

            if ( countTime >= pressTime )
            {
                isOnPress = true;
                isOnPressing = false;
                countTime = 0.00f;

                OnNormalPress();
            }
        }
    }

    private void OnPress( bool _isPress )
    {
        // Releases are ignored too while blocked, so a hold already under way keeps counting in
        // Update. OnNormalPress then skips onPressed because it checks the flag again.
        if ( isAllowClick == false )
            return;

        if ( _isPress == true )
        {
            isOnPressing = true;
            isOnPress = false;
        }
        else
        {
            isOnPressing = false;

            // After a hold, isOnPress is true, so no click follows. With pressTime 0.5, a 0.3 s
            // tap leaves countTime at 0.3 and produces a click.
            if ( isOnPress == false && countTime < pressTime )
            {
                OnNormalClick();
            }

            countTime = 0.00f;
            isOnPress = false;
        }
    }

    private void OnNormalClick()
    {
        if ( isAllowClick == false )
            return;

        if ( onClicked != null )
            onClicked.Invoke();
    }

    private void OnNormalPress()
    {
        if ( isAllowClick == true && onPressed != null )
            onPressed.Invoke();

        // Keeping the flag set here stops the release after a hold from producing a click, because
        // countTime is 0 by then.
        isOnPress = true;
    }

    public void AllowClick( bool _isAllow )
    {
        isAllowClick = _isAllow;
    }
}
