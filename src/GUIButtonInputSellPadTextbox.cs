/*
 * A keypad button for a sell input pad. Pressing it tints its widget gray, and releasing it
 * restores white and passes the button to the pad, but only while clicks are allowed.
 */
using UnityEngine;

public class GUIButtonInputSellPadTextbox : MonoBehaviour 
{
	public GUIButtonInputSellPadTextbox.ButtonType buttonType;
	public string inputNumber;
	GUISellInputPadTextbox mySellPad = null;
	bool isAllowClick = false;
	UIWidget myWidget = null;

	/// <summary>
	/// Must run before clicks are allowed, because OnPress uses both fields.
	/// </summary>
	public void SetValueOnSlot( GUISellInputPadTextbox _activeSellPad)
	{
		this.mySellPad = _activeSellPad;
		myWidget = this.GetComponent<UIWidget> ();
	}

	void OnPress( bool _isPress )
	{
		if( _isPress )
		{
			if( isAllowClick )
				myWidget.color = Color.gray;
		} else
		{
			if( isAllowClick )
			{
				myWidget.color = Color.white;	
				this.mySellPad.NotifyOnInputButton( this );
			}
		}
	}
	public void AllowClick( bool _isAllow )
	{
		isAllowClick = _isAllow;

	}

	public enum ButtonType
	{
		Number,
		BackSpace,
	}
}
