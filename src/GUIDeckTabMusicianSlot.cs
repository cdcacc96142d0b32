/*
 * Displays one musician note slot in a deck tab. SetValueOnMusicianSlot resets the inherited
 * visuals, fills them from a Character or switches to an empty "add" look, then wires the profile
 * image's press component to this slot's click and press handlers. Lock greys the slot and shows a
 * lock icon. UnLocked redraws the slot by calling SetValueOnMusicianSlot again with the stored
 * character and cached image. Clicks reach onClicked only after AllowClick(true), and presses
 * reach onPressed only for a filled, unlocked slot. PlayScaleOnTween drives the TweenScale
 * component on the same GameObject.
 */
using System;
using UnityEngine;

public class GUIDeckTabMusicianSlot : GUICharacterBaseNoteSlotInfo, GUIIButton 
{	
	/// <summary>
	/// Raised with this slot when the profile image is clicked and clicks are allowed; it fires for
	/// empty slots as well.
	/// </summary>
	public System.Action<GUIDeckTabMusicianSlot> onClicked = null;
	/// <summary>
	/// Raised with the shown Character when the image is pressed; it is not wired for an empty slot
	/// and is skipped while locked.
	/// </summary>
	public System.Action<Character> onPressed = null;

	/// <summary>
	/// Instrument type of this slot, used for the type display whichever character fills it.
	/// </summary>
	public MusicalInstrument musicianType;
	public Color dropNameColor = new Color(1, 1, 1, 1);
	public GUIPingpongScaleValue scaleVal;
	public UISprite addImageSprite;
	
	/// <summary>
	/// Pixel size the lock icon is forced to in Lock, whereas the empty-slot icon keeps its
	/// sprite's own size through MakePixelPerfect.
	/// </summary>
	public int lockWidth = 85;
	public int lockHeight = 118;
	
	private GUIPressImageOnStable2D btnImagePress;
	private bool isAllowClick = false;
	
	private bool isEmptySlot = false;
	private bool isOnSelecting = false; 
	private bool isLocked = false;
	
	private TweenScale mScaler;
	
	/// <summary>
	/// Image reused by UnLocked; it is replaced only when a character is given, so an empty fill
	/// keeps the previous image.
	/// </summary>
	private UnityEngine.Sprite cacheProfileImage = null;
	
	public void SetValueOnMusicianSlot(Character _character, Sprite _image)
	{
		// Resetting first lets a slot that was locked or empty regain its white colours and stat
		// panel before the new state is drawn.
		ResetToBegin();
		if(_character != null)
		{
			cacheProfileImage = _image;
			SetValue(_character, _image);
			SetValueOnMusicianType(musicianType, _character.Details.IsReleasedForm);
		}
		else
		{
			this.mCharacter = null;
			SetValueOnEmpty();
			SetValueOnMusicianType(musicianType, false);
		}
		// Runs after mCharacter is set because it reads Value to decide whether presses are wired.
		SetValueOnImageButton();
		this.bookmarkSprite.gameObject.SetActive(false);
	}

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
			// Fetched on the first fill and reused on later fills.
			btnImagePress = profileImage2dSprite.GetComponent<GUIPressImageOnStable2D>();
		}
		
		btnImagePress.onClicked = OnClick;
		if(this.Value != null)
		{
			btnImagePress.onPressed = OnImagePress;
		}
		else
		{
			btnImagePress.onPressed = null;
		}
	}
	
	private void SetValueOnEmpty()
	{
		nameLabel.text = Localization.Get((LocalizeRuntimeMenu.Instance).empty_note_slot);
		SetValueOnGenreType(Genre.None);
		noneProfileSprite.gameObject.SetActive(true);		
		addImageSprite.spriteName = GUISpriteNameResident.Instance.Add_Slot_Icon;
		addImageSprite.gameObject.SetActive(true);
		addImageSprite.MakePixelPerfect();
		
		profileImage2dSprite.sprite2D = null;
		profileImage2dSprite.enabled = false;
		
		statInfoPanels.gameObject.SetActive(false);
		topTrueSlotSprite.gameObject.SetActive(false);
		isEmptySlot = true;
	}
	
	protected override void ResetToBegin()
	{
		base.ResetToBegin();
		isEmptySlot = false;
		isLocked = false;
		profileImage2dSprite.enabled = true;
		slotSprite.color = Color.white;
		trueSlotSprite.color = Color.white;
		typeGenreCircleSprite.color = Color.white;
		typeGenreSprite.color = Color.white;		
		statInfoPanels.gameObject.SetActive(true);
		emptyInfoPanels.gameObject.SetActive(false);
		noneProfileSprite.gameObject.SetActive(false);
		tagStatusSprite.gameObject.SetActive(false);
		addImageSprite.gameObject.SetActive(false);
	}
	
	protected override void SetValueOnMusicianType(MusicalInstrument _type, bool isRelease)
	{
		base.SetValueOnMusicianType(_type, isRelease);
	}
	
	protected override void PlayLevelMaxAlpha (Character _character, MusicalInstrument _type)
	{
		// Passes this slot's musicianType field to the base in place of the given type.
		base.PlayLevelMaxAlpha (_character, musicianType);
	}
	
	public void AllowClick(bool _isAllow)
	{
		this.isAllowClick = _isAllow;
	
		// Before the first fill the press component has not been fetched, so only the local flag
		// changes here.
		if(btnImagePress != null)
		{
			btnImagePress.AllowClick(_isAllow);
		}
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
	
	public void Select()
	{
		// Only records the flag; nothing on screen changes.
		this.isOnSelecting = true;
	}
	
	public void CancelSelected()
	{
		this.isOnSelecting = false;
	}
	
	public void Lock()
	{
		// mCharacter and the cached image are left untouched so UnLocked can redraw the same
		// content.
		isLocked = true;
		nameLabel.text = Localization.Get((LocalizeRuntimeMenu.Instance).locked_musician_note_slot);
		nameLabel.color = this.dropNameColor;
		
		profileImage2dSprite.sprite2D = null;
		profileImage2dSprite.enabled = false;
		addImageSprite.spriteName = GUISpriteNameResident.Instance.Profile_Lock_Icon;
		addImageSprite.gameObject.SetActive(true);
		addImageSprite.SetDimensions(lockWidth, lockHeight);
		
		slotSprite.color = Color.gray;
		trueSlotSprite.color = Color.gray;
		topTrueSlotSprite.gameObject.SetActive(false);
		typeGenreCircleSprite.color = Color.gray;
		typeGenreSprite.color = Color.gray;
		SetValueOnGenreType(Genre.None);
		
		tagStatusSprite.gameObject.SetActive(false);
		
		noneProfileSprite.gameObject.SetActive(false);
		statInfoPanels.gameObject.SetActive(false);
		tagStatusSprite.gameObject.SetActive(false);
	}
	
	public void UnLocked()
	{
		if(isLocked == true)
		{
			// Refilling runs ResetToBegin, which clears isLocked and restores the white colours
			// and panels that Lock changed.
			SetValueOnMusicianSlot(mCharacter, cacheProfileImage);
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
	
	public bool IsEmptySlot
	{
		get { return this.isEmptySlot; }	
	}
}
