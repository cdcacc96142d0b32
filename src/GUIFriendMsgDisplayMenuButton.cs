/*
 * A menu button for the message display panel: a press in its area tints the sprite gray, any
 * release restores white, and a release inside the area raises onClicked with this button. Lock
 * greys the label and sprite and forces input off whatever AllowClick is given.
 * PlayButtonScaleOnTween replays the object's TweenScale with scaleVal settings and runs a
 * callback at the end.
 */
using UnityEngine;

public class GUIFriendMsgDisplayMenuButton : MonoBehaviour, GUIIPingPongButton
{
	public GUIPingpongScaleValue scaleVal;
	public GUIOnMouse2dArea btnOnMouse;
	public UILabel nameLabel;
	public System.Action<GUIFriendMsgDisplayMenuButton> onClicked;

	private GUIFriendMsgDisplayPanel.MenuTypes menuType;
	private UISprite mySprite;
	private bool isLocked;
	private TweenScale mScaler;
	
	// ----------------------------------------------------- //
	// GUI API //
	//------------------------------------------------------//

	public string SetValueOnButtonMenu(GUIFriendMsgDisplayPanel.MenuTypes  _type)
	{
		menuType = _type;
		SetValueOn2dMouse();
		nameLabel.text = Localization.Get( _type.ToString() );

		return _type.ToString();
	}
	
	// ----------------------------------------------------- //
	// Call Back Function //
	//------------------------------------------------------//

	private void SetValueOn2dMouse()
	{
		btnOnMouse.onMouseDownInArea = delegate{ MySprite.color = Color.gray; };
		btnOnMouse.onMouseDownOutSideArea = delegate{ MySprite.color = Color.white; };
		btnOnMouse.onMouseUp = delegate{ MySprite.color = Color.white; };
		btnOnMouse.onMouseUpInArea = CallTargetFunction;
	}

	private void CallTargetFunction()
	{
		if (onClicked != null)
		{ 
			onClicked(this); 
		}
	}

	// ----------------------------------------------------- //
	// Interface Function //
	//------------------------------------------------------//
	public void AllowClick(bool _isAllow)
	{
		// While locked, even AllowClick(true) disables the mouse area; UnLocked only recolours, so
		// AllowClick(true) must be called after it to take input again.
		if (isLocked) { btnOnMouse.AllowClick(false); }
		else { btnOnMouse.AllowClick(_isAllow); }
	}
	
	// ----------------------------------------------------- //
	// Helper  Function //
	//------------------------------------------------------//
	
	public void Lock()
	{
		DropItem(true);
		isLocked = true;
	}
	
	public void UnLocked()
	{
		DropItem(false);
		isLocked = false;
	}
	
	public bool IsLocked
	{
		get { return isLocked; }
	}

	private void DropItem(bool _isDrop)
	{
		if (_isDrop)
		{
			nameLabel.color = Color.gray;
			MySprite.color = Color.gray;
		}
		else
		{
			nameLabel.color = Color.white;
			MySprite.color = Color.white;
		}
	}

	// ----------------------------------------------------- //
	// Tween Function //
	//------------------------------------------------------//

	public void  PlayButtonScaleOnTween(System.Action _callback = null)
	{
		// The TweenScale is fetched lazily on first use and must be on this same GameObject.
		if (mScaler == null) 
		{
			mScaler = gameObject.GetComponent<TweenScale>();
		}

		if (mScaler.onFinished.Count > 0)
		{ 
			mScaler.onFinished.Clear(); 
		}
		
		EventDelegate.Callback mOnFinished = delegate 
		{ 
			if(_callback != null){ _callback(); }
		};
		
		mScaler.duration = scaleVal.duration;
		mScaler.delay = scaleVal.delay;           
		mScaler.animationCurve = scaleVal.curve;  
		mScaler.from = scaleVal.from; 
		mScaler.to = scaleVal.to;
		mScaler.enabled = true;
		mScaler.ResetToBeginning();
		// SetOnFinished replaces any remaining handlers, so only this call's callback runs.
		mScaler.SetOnFinished(mOnFinished);
	}

	// ----------------------------------------------------- //
	// Public Get Variable  //
	//------------------------------------------------------//
	public GUIFriendMsgDisplayPanel.MenuTypes MenuType { get { return menuType; } }
	/// <summary>
	/// Looks up the UISprite once and caches it.
	/// </summary>
	public UISprite MySprite 
	{ 
		get
		{ 
			if (mySprite == null) 
			{ mySprite = GetComponent<UISprite>(); }

			return mySprite; 
		} 
	}
}
