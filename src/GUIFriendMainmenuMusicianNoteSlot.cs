/*
 * Shows one musician note slot on the friend menu, or an empty placeholder when no character is
 * given. SetValueOnMusicianSlot resets the slot, fills it or shows the empty layout, caches the
 * scale tween, and wires the profile image's click and press to this slot's events. CheckStatusTag
 * rebuilds the status tags for Feat and In_Band and sets the matching flags. Clicks pass through
 * only after AllowClick(true).
 */
using UnityEngine;
using System;

public class GUIFriendMainmenuMusicianNoteSlot : GUICharacterBaseNoteSlotInfo {
	//handle tobe res
	private GUIPressImageOnStable2D btnImagePress;
	//private handle
	private TweenScale mScaler;
	private bool isInBand;
	private bool isOnFeat;
	private bool isEmptySlot;
	private bool isAllowClick;
	
	/// <summary>
	/// Sets the value on character slot.
	/// </summary>
	/// <param name="_character">_character.</param>
	public void SetValueOnMusicianSlot(Character _character, Sprite _image) {
		ResetToBegin();
		// IsEmptySlot reports this value after each fill.
		isEmptySlot = (_character == null);
		if(_character != null) {
			SetValue(_character, _image);
			CheckStatusTag();
		} else {
			SetValueOnEmptySlot();
		}
		// The scaler must be cached before PlayButtonScaleOnTween is called, since that method
		// uses it without a null check.
		if(mScaler == null) 
			mScaler = gameObject.GetComponent<TweenScale>();
		SetValueOnImageButton();
	}

	/// <summary>
	/// Raises the image press event.
	/// </summary>
	private void OnClick() {
		// Clicks are ignored until AllowClick(true) has been called.
		if(isAllowClick) {
			if(onClicked != null) {
				onClicked(this);
			}
		}
	}
	/// <summary>
	/// Raises the image on press event.
	/// </summary>
	private void OnImagePress() {
		if(onPressed != null) {
			onPressed(Value);
		}
	}
	/// <summary>
	/// Sets the value on image button.
	/// </summary>
	private void SetValueOnImageButton() {
		// The component is looked up once. The handlers are reassigned on every call, so repeated
		// fills replace them rather than adding more.
		if(btnImagePress == null) { btnImagePress = profileImage2dSprite.GetComponent<GUIPressImageOnStable2D>(); }
		btnImagePress.onClicked = () => {
			OnClick();
		};
		btnImagePress.onPressed = () => {
			OnImagePress();
		};
	}
	
	private void SetValueOnEmptySlot() {
		mCharacter = null;
		nameLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.empty_note_slot);
		trueSlotSprite.spriteName = Gold_Slot;
		profileImage2dSprite.sprite2D = null;
		bookmarkSprite.gameObject.SetActive(false);
		typeGenreCircleSprite.gameObject.SetActive(false);
		emptyMessageLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.not_share_musician_note_slot);
		emptyInfoPanels.gameObject.SetActive(true);
		statInfoPanels.gameObject.SetActive(false);
		topTrueSlotSprite.gameObject.SetActive(false);
	}

	/// <summary>
	/// Allows the click.
	/// </summary>
	/// <param name="_isAllow">If set to <c>true</c> _is allow.</param>
	public void AllowClick(bool _isAllow) {
		isAllowClick = _isAllow;
		// Before the first SetValueOnMusicianSlot the image button is not cached yet, so only the
		// flag is stored.
		if(btnImagePress != null) {
			btnImagePress.AllowClick(_isAllow);
		}
	}

	/// <summary>
	/// Checks the status tag.
	/// </summary>
	protected override void CheckStatusTag() {
		// Gets or adds the tag animation once and links it to the slot's tag sprite and label.
		if(tagAnimation == null) {
			tagAnimation = gameObject.GetComponent<GUITagStatusAnimation>();
			if(tagAnimation == null) {
				tagAnimation = gameObject.AddComponent<GUITagStatusAnimation>();
			}
			tagAnimation.tagSprite = tagStatusSprite;
			tagAnimation.statusLabel = tagStatusLabel;
		}

		tagAnimation.Clear();
		
		// index counts the filled tag slots, with Feat placed first. A shared character that is
		// also in a deck gets Feat at 0 and In_Band at 1. A character only in a deck gets In_Band
		// at 0.
		int index = 0;
		isInBand = false;
		isOnFeat = false;
		Character shareChar = DynamicSingleton<DataManager>.Instance.GetSharedCharacter();
		if(shareChar != null && shareChar.Equals(Value)) {
			GUITagStatusType _tag =  GUITagStatusType.Feat;
			tagAnimation.tags[index] = _tag;
			tagAnimation.spriteNames[index] = tagAnimation.getTagSpriteName(_tag);
			isOnFeat = true;
			index++;
			
		}
		
		if(Value.Decks.Count > 0) {
			GUITagStatusType _tag =  GUITagStatusType.In_Band;
			tagAnimation.tags[index] = _tag;
			tagAnimation.spriteNames[index] = tagAnimation.getTagSpriteName(_tag);
			isInBand = true;
			index++;
		}
		tagAnimation.Play();
	}
	#region Public Method
	public void PlayButtonScaleOnTween(System.Action _callback = null) {
		// Clearing earlier finish callbacks makes only the latest callback fire when the tween
		// ends.
		if(mScaler.onFinished.Count>0) { mScaler.onFinished.Clear(); }
		EventDelegate.Callback _finish = new EventDelegate.Callback(()=>{
			if(_callback!=null) { _callback(); }
		});
		mScaler.enabled = true;
		// Restarts the tween from its first frame each time, even if it is already running.
		mScaler.ResetToBeginning();
		mScaler.AddOnFinished(_finish);
	}
	#endregion

	#region Get and Set Method
	public bool IsInBand  {get { return isInBand; }}
	public bool IsOnFeat  {get { return isOnFeat; }}
	public bool IsEmptySlot  {get { return isEmptySlot; }}
	#endregion

	#region Delegate Event
	public System.Action<GUIFriendMainmenuMusicianNoteSlot> onClicked;
	public System.Action<Character> onPressed;
	#endregion
}
