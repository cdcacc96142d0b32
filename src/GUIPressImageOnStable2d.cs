/*
 * Polls the left mouse button each frame and hit-tests the pointer against this object's 2D
 * collider to tell a tap from a hold. While the button is held over the collider, countTime grows
 * and onPressed fires once at pressTime. A release while over the collider, before any press
 * fired, raises onClicked. Nothing runs until AllowClick(true); Init blocks input again.
 */
using System;
using UnityEngine;


[RequireComponent( typeof( BoxCollider2D ) )]
public class GUIPressImageOnStable2D : MonoBehaviour
{
    /// <summary>
    /// Holds false while the held pointer is over the collider and true otherwise.
    /// </summary>
    private bool isMouseOver = true;
    private float countTime;
    private bool isAllowClick;
    private bool isPressed;

    public Action onPressed;
    public Action onClicked;

    public float pressTime = 0.50f;

    public void Init()
    {
        isAllowClick = false;
    }

    private void Update()
    {
        if ( isAllowClick == false )
            return;

        if ( Input.GetMouseButtonDown( 0 ) )
        {
            if ( countTime > 0 )
                countTime = 0;

            if ( isPressed == true )
                isPressed = false;
        }

        if ( Input.GetMouseButton( 0 ) )
        {
            Vector3 position = UICamera.mainCamera.ScreenToWorldPoint( Input.mousePosition );

            if ( collider2D == Physics2D.OverlapPoint( position ) )
            {
                isMouseOver = false;
                countTime += Time.deltaTime;

                if ( isPressed == false && countTime >= pressTime )
                {
                    if ( onPressed != null )
                    {
                        // isPressed is set only when a listener exists, so without onPressed a
                        // long hold still ends in onClicked on release.
                        isPressed = true;
                        onPressed.Invoke();
                    }
                }
            }
            else
            {
                isMouseOver = true;
                countTime = 0;
            }
        }

        if ( Input.GetMouseButtonUp( 0 ) )
        {
            if ( isMouseOver == false && isPressed == false )
            {
                if ( onClicked != null )
                    onClicked.Invoke();
            }

            isMouseOver = true;
            isPressed = false;
            countTime = 0;
        }
    }

    public void AllowClick( bool _isAllow )
    {
        isAllowClick = _isAllow;
    }
}
