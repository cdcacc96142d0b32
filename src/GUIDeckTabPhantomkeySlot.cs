/*
 * Displays one phantom key note slot in a deck tab. SetValueOnPhantomkeySlot resets the inherited
 * visuals, fills them from a PhantomKey and its status tags or switches to an empty "add" look,
 * then wires the profile image's press component to this slot's handlers. A key with no durability
 * left gets a No_Soul status tag, and its durability label is hidden. Lock greys the slot and
 * shows a lock icon. UnLocked redraws the slot through SetValueOnPhantomkeySlot with the stored
 * key and cached image. Clicks need AlllowClick(true), and presses need a filled, unlocked slot.
 * PlayScaleOnTween drives the TweenScale component on the same GameObject.
 */
using System;
using UnityEngine;

public class GUIDeckTabPhantomkeySlot : GUIPhantomkeyBaseNoteSlotInfo, GUIIButton
{	
	public System.Action<GUIDeckTabPhantomkeySlot> onClicked = null;
	public System.Action<PhantomKey> onPressed = null;
	
	/// <summary>
	/// Grey applied to the name label while locked; ResetToBegin sets the label back to white.
	/// </summary>
	public Color dropNameColor = new Color(0.5647f, 0.5647f, 0.5647f, 1.0000f);
		
	public GUIPingpongScaleValue scaleVal;
	/// <summary>
	/// Frame sprite tinted grey by Lock and back to white by ResetToBegin.
	/// </summary>
	public UISprite trueSlotSprite;
	public UISprite addImageSprite;
	
	public int lockWidth = 85;
	public int lockHeight = 118;
	
	private GUIPressImageOnStable2D btnImagePress;
	private bool isAllowClick = false;
	
	private bool isEmptySlot = false;
	private bool isOnSelecting = false; 
	private bool isLocked = false;
	
	private TweenScale mScaler;
	
	private UnityEngine.Sprite cacheProfileImage = null;
		
	public void SetValueOnPhantomkeySlot(PhantomKey _phantomkey, Sprite _image)
	{
		ResetToBegin();
		// Stored before the null check, so an empty fill also replaces the image that UnLocked
		// will reuse.
		cacheProfileImage = _image;
		if(_phantomkey != null)
		{
			SetValue(_phantomkey, _image);			
			// Tags are checked after SetValue because CheckStatusTag reads Value.
			CheckStatusTag();
		}
		else
		{
			this.mPhantomkey = null;
			SetValueOnEmpty();
		}
		this.bookmarkSprite.gameObject.SetActive(false);
		// Runs after mPhantomkey is set because it reads Value to decide whether presses are
		// wired.
		SetValueOnImageButton();
	}
	
	// For Image Style
	private void OnClick()
	{
		if(isAllowClick == true && this.onClicked != null)
		{
			this.onClicked(this);
		}
	}
	
	private void OnImagePress()
	{
		if(this.isLocked == false)
		{
			Debug.Log("on pressed");
			if(this.onPressed != null)
			{
				this.onPressed(this.Value);
			}
		}
	}
	
	private void SetValueOnImageButton()
	{		
		if(btnImagePress == null)
		{
			btnImagePress = profileImage2dSprite.GetComponent<GUIPressImageOnStable2D>();
		}
		
		btnImagePress.onClicked = OnClick;
		if(this.Value != null)
		{
			// Press is wired only when a key is shown, so an empty slot answers clicks alone.
			btnImagePress.onPressed = OnImagePress;
		}
		else
		{
			btnImagePress.onPressed = null;
		}
	}
	
	
	public void AlllowClick(bool _isAllow)
	{
		this.isAllowClick = _isAllow;
		
		// Before the first fill the press component has not been fetched, so only the local flag
		// changes here.
		if(btnImagePress != null)
		{
			btnImagePress.AllowClick(_isAllow);
		}
	}
	
	private void SetValueOnEmpty()
	{
		nameLabel.text = Localization.Get((LocalizeRuntimeMenu.Instance).empty_note_slot);
		SetValueOnGenreType(null);
		addImageSprite.spriteName = GUISpriteNameResident.Instance.Add_Slot_Icon;
		addImageSprite.gameObject.SetActive(true);
		addImageSprite.MakePixelPerfect();
		
		profileImage2dSprite.sprite2D = null;
		profileImage2dSprite.enabled = false;
		
		noneProfileSprite.gameObject.SetActive(true);
		statInfoPanels.gameObject.SetActive(false);
		tagStatusSprite.gameObject.SetActive(false);
		durabilityLabel.gameObject.SetActive(false);
		topSlotSprite.gameObject.SetActive(false);
		// The empty look also blanks the level text and hides durability, which ResetToBegin shows
		// again.
		levelLabel.text = string.Empty;
		
		isEmptySlot = true;
		
	}
	
	protected override void SetDurability (PhantomKey _phantomkey)
	{
		base.SetDurability (_phantomkey);
		// Runs after the base, so a key with no durability left keeps its label hidden whatever
		// the base set.
		if(_phantomkey.IsDurabilityEmpty == true)
		{
			this.durabilityLabel.gameObject.SetActive(false);
		}
	}
	
	protected override void ResetToBegin()
	{
		isEmptySlot = false;
		isLocked = false;
		profileImage2dSprite.enabled = true;
		nameLabel.color = Color.white;
		slotSprite.color = Color.white;
		trueSlotSprite.color = Color.white;
		typeGenreCircleSprite.color = Color.white;
		typeGenreSprite.color = Color.white;		
		typeGenreCircleSprite.gameObject.SetActive(true);
		addImageSprite.gameObject.SetActive(false);
		noneProfileSprite.gameObject.SetActive(false);
		
		statInfoPanels.gameObject.SetActive(true);
		durabilityLabel.gameObject.SetActive(true);
		tagStatusSprite.gameObject.SetActive(false);
		
		// Guarded because the tag animation may be unassigned on this slot.
		if(this.tagAnimation != null)
		{
			this.tagAnimation.Stop();	
		}
		// mPhantomkey still holds the previously shown key at this point, so this stops that key's
		// effect before a new one is drawn.
		StopLevelMaxAlpha(mPhantomkey);
	}
	
	protected override void CheckStatusTag ()
	{
		base.CheckStatusTag ();
				
		// A key with no durability left writes No_Soul and its sprite name into index 0 of the
		// animation's arrays, overwriting that entry.
		int idx = 0;
		
		if(this.Value.IsDurabilityEmpty == true)
		{
			GUITagStatusType tag = GUITagStatusType.No_Soul;
			
			tagAnimation.tags[idx] = tag;
			tagAnimation.spriteNames[idx] = tagAnimation.getTagSpriteName(tag);
			idx++;
		}
		// Play runs whether or not a tag was written here.
		tagAnimation.Play();
	}
	
	
	public void Select()
	{
		isOnSelecting = true;		
	}
	
	public void CancelSelected()
	{
		isOnSelecting = false;
	}
	
	
	public void Lock()
	{
		// mPhantomkey and the cached image are kept so UnLocked can redraw the same key.
		isLocked = true;
		nameLabel.text = Localization.Get((LocalizeRuntimeMenu.Instance).locked_phantomkey_note_slot);
		nameLabel.color = this.dropNameColor;
		
		profileImage2dSprite.sprite2D = null;
		profileImage2dSprite.enabled = false;
		addImageSprite.spriteName = GUISpriteNameResident.Instance.Profile_Lock_Icon;
		addImageSprite.gameObject.SetActive(true);
		addImageSprite.SetDimensions(lockWidth, lockHeight);
		
		slotSprite.color = Color.gray;
		trueSlotSprite.color = Color.gray;
		typeGenreCircleSprite.color = Color.gray;
		typeGenreSprite.color = Color.gray;
		// The genre circle is hidden while locked and made active again by ResetToBegin.
		typeGenreCircleSprite.gameObject.SetActive(false);
		SetValueOnGenreType(null);
		
		noneProfileSprite.gameObject.SetActive(false);		
		statInfoPanels.gameObject.SetActive(false);
		tagStatusSprite.gameObject.SetActive(false);
		durabilityLabel.gameObject.SetActive(false);
		topSlotSprite.gameObject.SetActive(false);
	}
	
	public void UnLocked()
	{
		if(isLocked == true)
		{
			// Refilling runs ResetToBegin, which clears isLocked and restores the colours, name
			// colour and panels that Lock changed.
			SetValueOnPhantomkeySlot(mPhantomkey, cacheProfileImage);
		}
		isLocked = false;
	}
	
	public bool IsLocked
	{
		get { return this.isLocked; }
	}
	
	public bool IsOnSelecting
	{
		get { return this.isOnSelecting; }
	}
	
	
	public void PlayScaleOnTween(System.Action _callback = null)
	{
		if(mScaler == null)
		{
			mScaler = this.gameObject.GetComponent<TweenScale>();
		}
		
		//Callback
		if(mScaler.onFinished.Count > 0)
		{
			// Clearing drops finish callbacks from earlier calls, so only the current caller's
			// callback runs when this play ends.
			mScaler.onFinished.Clear();
		}
		
		EventDelegate.Callback TweenFin = ()=>
		{
			if(_callback != null)
			{
				_callback();
			}
		};
		
		//Setting
		mScaler.duration = this.scaleVal.duration;
		mScaler.delay = this.scaleVal.delay;
		mScaler.animationCurve = this.scaleVal.curve;
		mScaler.from = this.scaleVal.from;
		mScaler.to = this.scaleVal.to;
		mScaler.enabled = true;				
		
		// Settings are copied from scaleVal on every call, and ResetToBeginning restarts the tween
		// from the 'from' scale even if a play is still running.
		mScaler.ResetToBeginning();
		mScaler.SetOnFinished(TweenFin);		
	}
	
	public bool IsEmptySlot
	{
		get { return this.isEmptySlot; }	
	}
}
