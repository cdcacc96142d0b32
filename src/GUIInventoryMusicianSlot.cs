/*
 * Drives one musician tile in an inventory list. SetValueOnMusicianSlot fills it from a Character,
 * wires the image-press handler, clears any earlier selection and rebuilds the status tags. Clicks
 * and image presses reach onClicked and onPressed only after AllowClick(true). Select greys the
 * tile's widgets, stops the tag animation and shows the coin sprite, and CancelSelected reverses
 * this. CheckStatusTags records whether the character is the shared character or sits in a deck,
 * and IsOnFeat and IsInBand expose those results.
 */
using UnityEngine;

using System;

public class GUIInventoryMusicianSlot : GUICharacterBaseSlotNumerousInfo, GUIIButton
{
	#region Components.

		#region SpecialComponent.
		
		public UISprite coinSprite;

		#endregion

	#endregion

		#region GUIIButton Member

		private bool isAllowClick = false;

		private TweenScale mScaler; 
		
		private GUIPressImageOnScrollView btnImagePress;

		
		//Extends.
		//In a feat
		private bool isOnFeat=false;
		//in a band
		private bool isInBand=false;

		private bool isOnSelecting = false;
		
		
		public Action<GUIInventoryMusicianSlot> onClicked;

		public Action<Character> onPressed;


		private UIWidget[] mWidgets = null;

		#endregion


	public GUIInventoryMusicianSlot():base()
	{

	}

	

	public void SetValueOnMusicianSlot(Character _character,Sprite _image,UIPanel _view)
	{
		
		SetValue(_character,_image,_view);
		
		GUISortFilterTypes sortkey  = FunctionBeta.GetSortFilterType(
			                              GUIPlayerPrefKey.Instance.Musician_Inventory_Sort_Key);

		DisplayUnderData(sortkey,_character);

		
		SetValueOnImageButton();

		// tagAnimation is still null on the first fill, so this branch only clears the selection
		// of a tile that is being reused.
		if (tagAnimation != null)
		{
			tagAnimation.Stop();
			CancelSelected();
		}

		CheckStatusTags();

		// Fetched only here, so PlayButtonScaleOnTween needs at least one earlier call to this
		// method.
		if (mScaler == null)
		{
			mScaler = GetComponent<TweenScale>();
		}

	}

	void OnClick()
	{

		
		// Both checks must pass: clicking has to be allowed and a handler has to be attached.
		if(isAllowClick)
		if(onClicked!= null)
		{
			onClicked.Invoke(this);
		}
	}

	void OnImagePress()
	{
		
		

		if(isAllowClick)
		if(onPressed!=null)
		{
			// Hands the listener the Character rather than the slot itself.
			onPressed.Invoke(Value);
		}
	}

	public void AllowClick(bool _isAllow)
	{
		isAllowClick = _isAllow;
		
		if(btnImagePress!= null)
		{	
			// Keeps the press component's own gate in step with this tile's gate.
			btnImagePress.AllowClick(_isAllow);
		}


	}

	protected override void DisplayUnderData (GUISortFilterTypes _filter, Character _character)
	{
		base.DisplayUnderData (_filter, _character);
	}
	
	private void SetValueOnImageButton()
	{
		
		if(btnImagePress == null)
		{
			//only once
			btnImagePress = gameObject.GetComponent<GUIPressImageOnScrollView>();
			// Runs only once, because later calls find btnImagePress already set.
			btnImagePress.Init();
		}
		
		if(Value != null )
		{
		   btnImagePress.onPressed = OnImagePress;
		}
		else
		{
		    // An empty tile has no press handler, so OnImagePress can't run with a null Value.
		    btnImagePress.onPressed = null;
		}

	}

	public void PlayButtonScaleOnTween(Action _callback = null)
	{

		if(mScaler.onFinished.Count>0){
			// Drops callbacks left from an earlier call, so only the newest _callback runs when
			// the restarted tween finishes.
			mScaler.onFinished.Clear();
		}

		EventDelegate.Callback listener = ()=>{

			if(_callback != null)
			{
				_callback();
			}
		};

		mScaler.enabled  = true;
		mScaler.ResetToBeginning();
		mScaler.AddOnFinished(listener);


	}


	protected override void CheckStatusTags ()
	{
		
		if(tagAnimation == null)
		{
			tagAnimation = gameObject.GetComponent<GUITagStatusAnimation>();
			if(tagAnimation == null)
			{
				tagAnimation = gameObject.AddComponent<GUITagStatusAnimation>();
			}
			
			tagAnimation.InitSet(tagStausSprite,tagStatusLabel);
		}
		
		tagAnimation.Clear();
		
		
		//inFeat
		int count= 0;
		// Both flags are reset so they describe only the current Value.
		isOnFeat = false;
		isInBand = false;

		
		Character battle = DynamicSingleton<DataManager>.Instance.GetSharedCharacter();
		if(battle != null && battle.Equals(Value))
		{
			GUITagStatusType tag = GUITagStatusType.Feat;
			
			// count packs the tags into consecutive slots in the order Feat, In_Band, New. For
			// example, a new character that is in a band but not the shared one gets In_Band at 0
			// and New at 1.
			tagAnimation.tags[count] = tag;
			tagAnimation.spriteNames[count] = tagAnimation.getTagSpriteName(tag);
			isOnFeat = true;
			count++;
		}
		
		//inBand
		if(Value.Decks.Count > 0)
		{
			GUITagStatusType tag = GUITagStatusType.In_Band;

			tagAnimation.tags[count] = tag;
			tagAnimation.spriteNames[count] = tagAnimation.getTagSpriteName(tag);
			isInBand= true;
			count++;
		}

		if (Value.IsNew)
		{
			GUITagStatusType tag = GUITagStatusType.New;

			tagAnimation.tags[count] = tag;
			tagAnimation.spriteNames[count] = tagAnimation.getTagSpriteName(tag);
			count ++;

		}
		
		
		tagAnimation.Play();
		
		
	}

	public void Select()
	{
		DropItem (true);
		// Relies on CheckStatusTags having already created tagAnimation.
		tagAnimation.Stop();

		


		coinSprite.gameObject.SetActive(true);
		isOnSelecting = true;


	}

	public void CancelSelected()
	{

		
		DropItem (false);
		coinSprite.gameObject.SetActive(false);
		tagAnimation.Play();
		isOnSelecting = false;
	}


	#region GUIIButton implementation

	public void Lock ()
	{
	}

	public void UnLocked ()
	{
	}

	public bool IsLocked {
		get {
			// The tile never reports itself as locked, and Lock and UnLocked change nothing.
			return false;
		}
	}

	#endregion




#region properties.
	public bool IsOnSelecting{get{return isOnSelecting;}}

#endregion

	void DropItem(bool _isDrop)
	{
		if(mWidgets == null )
		{
			// Built once from the base-class widgets and reused on every later call.
			mWidgets = new UIWidget[]{slotSprite,profileImage2dSprite,
										tagStatusLabel,tagStausSprite,
										typeGenreCircleSprite,typeGenreSprite};
		}





		if(_isDrop)
		{
			foreach(UIWidget widget in mWidgets)
			{
				widget.color = Color.gray;
			}
		}
		else
		{	
			foreach(UIWidget widget in mWidgets)
			{
				widget.color = Color.white;
			}

		}
		
		// coinSprite is not in mWidgets, so it stays white in both states.
		coinSprite.color = Color.white;
	}



	#region properties.


	public TweenScale Scaler{get{return mScaler;}}

	public bool IsOnFeat{get{return isOnFeat;}}

	public bool IsInBand{get{return isInBand;}}

	#endregion


}
