/*
 * Drives one entry of the friend main menu. SetValueOnMenuButton stores the menu type, builds the
 * localized label with an optional count, and then calls InitSet. Clicks reach onClicked through
 * the handlers set in SettingEvents, and only while the button is unlocked. Locking and pressing
 * tint every widget under the button gray, and unlocking restores white.
 */
using UnityEngine;
using System;

public class GUIFriendMainmenuButton : GUI2DBaseButtonBouncer {

	private GUIFriendMainmenuPanel.Menus mMenuType;
	//config Slot
	public UISprite slotSprite;
	public UILabel	nameLabel;
	public Transform fbPicturesPanels;
	public GameObject notificationDot;
	private	bool isLocked;
	
	#region Private Member
	/// <summary>
	/// Looks up the TweenPosition on first access and caches it afterwards.
	/// </summary>
	public TweenPosition 		Mover {
		get { 
			if(mMover == null) mMover = gameObject.GetComponent<TweenPosition>();
			return mMover; 
		}
	}
	private TweenPosition mMover;
	public GUIFriendMainmenuPanel.Menus	MenuType { get { return mMenuType; } }
	public bool IsLocked { get { return isLocked; } }
	#endregion

	public System.Action<GUIFriendMainmenuButton> onClicked;
	#region Private Method
	public void SetValueOnMenuButton(GUIFriendMainmenuPanel.Menus _type) {
		mMenuType = _type;
		SetValueOnMenuType(_type);
		InitSet();
	}

	private void SetValueOnMenuType(GUIFriendMainmenuPanel.Menus _type) {
		// The localization key is the enum name without underscores, for example Friend_List
		// becomes "FriendList".
		string _keyName = _type.ToString().Replace("_", string.Empty);
		//Add additional value
		string _parameter;
		if(_type == GUIFriendMainmenuPanel.Menus.Friend_List) {
			// "#,0" groups thousands, so 1234 friends gives "(1,234)".
			_parameter = "(" + Player.Instance.FriendsCount.ToString("#,0") + ")";
		} else if(_type == GUIFriendMainmenuPanel.Menus.Friend_Request) {
			_parameter = "("+Player.Instance.FriendRequestsCount.ToString("#,0") + ")";
			// The dot shows when the stored count is lower than the current one, for example 3
			// against 5. Equal or higher counts hide it.
			if (Player.Instance.TempFriendRequestsCount < Player.Instance.FriendRequestsCount) {
				notificationDot.SetActive(true);
			}
			else { notificationDot.SetActive(false); }
		} else {
			_parameter = string.Empty;
		}
		nameLabel.text = Localization.Get(_keyName) + " " + _parameter;
		// The picture panel is only ever switched on here and never switched off.
		if(_type == GUIFriendMainmenuPanel.Menus.Facebook_Friends) {
			fbPicturesPanels.gameObject.SetActive(true);
		}
	}
	#endregion
	#region GUI2DBaseButton Event
	public override void SettingEvents() {
		// A tap plays the scale tween before raising onClicked, while an UpIn press raises it
		// right away without the tween.
		onClick = () => {
			if(!isLocked) {
				PlayOnceScaleOnTween( () => {
					OnItemClick();
				});
			}
		};
		
		onPressed = (bt) => {
			if(!isLocked) {
				if(bt == MouseEvents.DownIn) { DropItem(true); }
				if(bt == MouseEvents.DownOut) { DropItem(false); }
				if(bt == MouseEvents.Up) { DropItem(false); }
				if(bt == MouseEvents.UpIn) { OnItemClick(); }
			}
		};
	}
	#endregion

	private void OnItemClick() {
		if(onClicked != null) {
			onClicked(this);
		}
	}

	#region Public Method
	public void Lock(){
		isLocked = true;
		DropItem(true);
	}

	public void UnLocked() {
		isLocked = false;
		DropItem(false);
	}

	/// <summary>
	/// A locked button stays unclickable whatever value is passed in.
	/// </summary>
	public override void AllowClick(bool _isAllow) {
		if(isLocked) isAllowClick = false;
		else isAllowClick = _isAllow;
	}
	#endregion

	private void CallTargetFunction() {
		if(onClicked != null) {
			onClicked(this);
		}
		Debug.Log("Choose From Button "+mMenuType);
	}

	public void DropItem(bool _isDrop) {
		Color nColor = _isDrop ? Color.gray : Color.white;
		RecursiveDrop(transform, nColor);		
	}

	/// <summary>
	/// Walks the hierarchy depth-first and tints every UIWidget it finds, including the one on the
	/// root.
	/// </summary>
	private void RecursiveDrop(Transform _parent, Color _color) {
		UIWidget _widget = _parent.gameObject.GetComponent<UIWidget>();
		if(_widget != null) { _widget.color = _color; }
		for(int i=0; i<_parent.childCount; i++) {
			RecursiveDrop(_parent.GetChild(i), _color);
		}
	}
}
