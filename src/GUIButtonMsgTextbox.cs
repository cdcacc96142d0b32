/*
 * A dialog button that polls the mouse every frame. While clicks are allowed and the button is
 * unlocked, holding mouse button 0 over its 2D collider grays the widget. Releasing it there
 * disables clicks, plays a scale tween and, when the tween finishes, calls the main textbox
 * handler that matches the button type. SetNameType binds the widget, textbox and type first. Lock
 * and UnLocked gray or restore both the widget and the label.
 */
using UnityEngine;
using System;

public class GUIButtonMsgTextbox : MonoBehaviour, GUIIButton
{
	private GUIDialogButtonType buttonType;
	public GUIPingpongScaleValue scaleVal;
	public UILabel myNameLabel;
	private GUIMsgMainTextBox mainTextbox;
	private bool isMouseOver = true;
	private bool isAllowClick = false;
	private bool isLocked = false;
	private TweenScale mScaler = null;
	private UIWidget mSlotWidget = null;
	
	void Update ()
	{
		if( isAllowClick && !isLocked )
		{
			if( Input.GetMouseButton( 0 ) )
			{
				// The button counts as under the pointer only when the collider found at this
				// world point is its own.
				Vector2 mousePos = UICamera.mainCamera.ScreenToWorldPoint(Input.mousePosition);
				mSlotWidget = this.GetComponent<UIWidget> ();
				if (this.collider2D == Physics2D.OverlapPoint (mousePos))	
				{
					// False here means the pointer is over the button, so a release with
					// isMouseOver false counts as a click.
					isMouseOver = false;
					mSlotWidget.color = Color.gray;
				} else
				{
					mSlotWidget.color = Color.white;
					isMouseOver = true;
				}
			} 
				
			if (Input.GetMouseButtonUp (0))
			{
				if( !isMouseOver ) 
					PlayScaleMotion();
				mSlotWidget.color = Color.white;
			}
		}
	}

	void PlayScaleMotion()
	{
		// Clicks are disabled before the tween so that later releases cannot queue a second
		// handler call. Clicks stay off until AllowClick(true) is called again.
		this.AllowClick (false);
		PlayButtonScaleOnTween(() =>
		{
			CallTargetFunction( buttonType );
		});
	}
	
	/// <summary>
	/// Each type reaches at most one notify method, and types without a branch do nothing.
	/// </summary>
	void CallTargetFunction( GUIDialogButtonType _type )
	{
		if( _type == GUIDialogButtonType.Bookmark)
		{
			mainTextbox.NotifyOnBookmarkButton();
		} 
		if( _type == GUIDialogButtonType.Ok ) 
		{
			mainTextbox.NotifyOnOkButton();
		}
		if( _type == GUIDialogButtonType.Sell ) 
		{
			mainTextbox.NotifyOnSellButton();
		}
		if( _type == GUIDialogButtonType.Confirm ) 
		{
			mainTextbox.NotifyOnConfirmButton();
		}
		if( _type == GUIDialogButtonType.Select ) 
		{
			mainTextbox.NotifyOnSelectButton();
		}
		if( _type == GUIDialogButtonType.Profile ) 
		{
			mainTextbox.NotifyOnProfileButton();
		}
		if( _type == GUIDialogButtonType.Levelup ) 
		{
			mainTextbox.NotifyOnLevelUpButton();
		}
		if( _type == GUIDialogButtonType.Evolution ) 
		{
			mainTextbox.NotifyOnEvolutionButton();	
		}
		if( _type == GUIDialogButtonType.Cancel ) 
		{
			mainTextbox.NotifyOnCancelButton();	
		}
		if( _type == GUIDialogButtonType.Inventory ) 
		{
			mainTextbox.NotifyOnInventory();	
		}
		if( _type == GUIDialogButtonType.UnBookmark ) 
		{
			mainTextbox.NotifyOnUnBookmarkButton();	
		}

		if( _type == GUIDialogButtonType.Consume ) 
		{
			mainTextbox.NotifyOnSacrifice();	
		}
	}

	public string SetNameType ( GUIMsgMainTextBox _activeMainPanel,  GUIDialogButtonType _type ) 
	{
		string _str = _type.ToString ();

		mSlotWidget = this.GetComponent<UIWidget> ();
		mainTextbox = _activeMainPanel;
		buttonType = _type;
		// The label shows the localized text keyed by the enum name, and that same name is
		// returned.
		myNameLabel.text = Localization.Get( _str );
		
		return _type.ToString();
	}

	public void SetNameType( GUIDialogButtonType _type  )
	{
		// This overload leaves mainTextbox unchanged and shows the raw enum name without
		// localization.
		mSlotWidget = this.GetComponent<UIWidget> ();

		myNameLabel.text = _type.ToString();
		this.buttonType = _type;
	}

	public bool AllowClick (bool _isAllow)
	{
		isAllowClick = _isAllow;
		return isAllowClick;
	}

	public void LockButton ()
	{
		// Resetting isMouseOver means a release after unlocking is not taken as a click.
		isMouseOver = true;
		// Grays only the label, while Lock also grays the widget.
		myNameLabel.color = Color.gray;
		isLocked = true;
	}

	public void UnLockButton ()
	{
		isMouseOver = true;
		myNameLabel.color = Color.white;
		isLocked = false;
	}

	// GUIIButton implementation
	public void Select() {}
	public void CancelSelected() {}

	public void Lock ()
	{
		isMouseOver = true;
		isLocked = true;
		DropItem( true );
	}

	public void UnLocked ()
	{
		isMouseOver = true;
		isLocked = false;
		DropItem( false );
	}

	public bool IsOnSelecting {
				get {return false;}
		}

	private void DropItem( bool _drop ) 
	{
		var isDrop = _drop ? Color.gray :  Color.white;
		if (mSlotWidget == null)
			mSlotWidget = this.GetComponent<UIWidget> ();
		mSlotWidget.color = isDrop;

	  myNameLabel.color = isDrop;
	}
	
	public void PlayButtonScaleOnTween( Action _callback = null )
	{
		if( mScaler == null )
			mScaler = this.gameObject.GetComponent<TweenScale>();
		
		// Clearing the earlier handlers means only the newest callback runs when the tween
		// finishes.
		if( mScaler.onFinished.Count > 0 )
			this.mScaler.onFinished.Clear();
		
		EventDelegate.Callback _onFinised = delegate 
		{
			if( _callback != null)
				_callback();
		};

		this.mScaler.duration 			= this.scaleVal.duration;
		this.mScaler.delay				= this.scaleVal.delay;
		this.mScaler.animationCurve 	= this.scaleVal.curve;
		this.mScaler.from	= this.scaleVal.from;
		this.mScaler.to 	= this.scaleVal.to;
		
		this.mScaler.enabled 			= true;
				
		// Restarts the tween from scaleVal.from with the values copied above before the finish
		// callback is attached.
		this.mScaler.ResetToBeginning();
		this.mScaler.SetOnFinished ( _onFinised );
	 
	}
	
	public GUIDialogButtonType TypeOfButton
	{
		get{ return this.buttonType;}
	}

	public bool IsLocked
	{
		get{ return isLocked;}
	}

	
}
