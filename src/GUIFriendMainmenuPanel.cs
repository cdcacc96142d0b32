/*
 * Builds the friend main menu: one button per Menus value plus a slot for the player's shared
 * character, which slide in sideways while the main body scales up. Input is enabled only after
 * the tweens finish and the buttons are moved under the grid. Each menu action disables input,
 * loads data if it needs any, and stores the next panel's fade-in in onInsideCloseFinished. It
 * then plays the exit tween, and OnCloseFinished runs the stored callbacks before destroying this
 * object. mDirection is shared state: cast to int, it is both the X the buttons enter from and the
 * X they leave to.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GUIFriendMainmenuPanel : GUIBaseFadePanel
{
	/// <summary>
	/// Caps how many button tweens go into itemsMover; with the four Menus values, every button's
	/// mover is added.
	/// </summary>
	private const int MAX_MOVER = 4;

	public TweenScale mainScaler;
	public GUIScaleValue scaleValue;
	public GUISlotScrollMoveValue slotMoveVal;
	public UIGrid buttonGrid;
	public GUIFriendMainmenuMusicianNoteSlot musicianSlot;
	public GUIFreeExtendFriendSlotButton extentSlotButton;
	public GameObject buttonPrefab;

	private GUIFriendMainmenuButton[] buttons;
	private Character mCharacter;
	private int countItem;
	private GUIEvolutionLoading loadingPanel;
	/// <summary>
	/// Rebuilt by SetValueOnStart; PlaySlotOnTween indexes its last entry, so that method needs
	/// SetValueOnStart to have run first.
	/// </summary>
	private List<TweenPosition> itemsMover = new List<TweenPosition>();
	/// <summary>
	/// Right on first entry and when returning to the main map, Left for FadeBack and for moving on
	/// to a sub-panel; the int cast is used as an X position.
	/// </summary>
	private GUIDirection mDirection;
	public System.Action onOpenProfileCard;

	public enum Menus
	{
		Search_Id,
		Friend_List,
		Facebook_Friends,
		Friend_Request,
	}

	public Vector3 GetMusicianSlotPos()
	{
		return musicianSlot.transform.position;
	}

    [System.Obsolete("User GUIServiceBackgroundManager.Instance.FriendMainPanel.MusicianSharePanel")]
    public GUIFriendMusicianSharedPanel FriendMusicianSharedPanel
	{
		get
		{
			return Singleton<GUIServiceBackgroundManager>.Instance.FriendMainPanel.MusicianSharePanel;
		}
	}

	// ----------------------------------------------------- //
	// GUI  API //
	//------------------------------------------------------//
	
	public void setEnableMusicianSlot(bool status)
	{
		musicianSlot.AllowClick(status);
	}

	/// <summary>
	/// Iterates buttons, which is only assigned by SetValueOnStart.
	/// </summary>
	public void setEnableAllButtons(bool status)
	{
		foreach(GUIFriendMainmenuButton item in buttons)
		{
			item.AllowClick(status);
		}
	}

	/// <summary>
	/// Both entry points only pick the side and rebuild; the visible fade begins after
	/// WaitForDataStreaming's delay.
	/// </summary>
	public void FadeIn()
	{
		mDirection = GUIDirection.Right;
		SetValueOnStart();
	}

	public void FadeBack()
	{
		mDirection = GUIDirection.Left;
		SetValueOnStart();
	}

	/// <summary>
	/// Input and the header button handlers are cleared first, so nothing can be pressed while
	/// leaving; PlayOnTween(false) ends in OnCloseFinished, which destroys this object.
	/// </summary>
	public void FadeOut()
	{
		AllowClick(false);

		if (btnHeadDisc.onClick != null)
		{ 
			btnHeadDisc.onClick = null; 
		}
		
		if (btnMainmap.onClick != null)
		{ 
			btnMainmap.onClick = null; 
		}
		if (headTitle != null)
		{ 
			headTitle.FadeOut(); 
		}

		PlayOnTween(false);
	}

    
    // ----------------------------------------------------- //
	// Call Back Function //
	//------------------------------------------------------//
	protected override string FadeIn(string _msg)
	{
		headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Friends, true);
		PlayOnTween(true);
		return _msg;
	}

	protected override void OnHeadDiscButtonClick ()
	{
		// Clearing the handler stops a second press from restarting the close; the head disc then
		// behaves like the main map button.
		btnHeadDisc.onClick = null;
		OnMainmapButtonClick();
	}

	protected override void OnMainmapButtonClick ()
	{
		btnMainmap.onClick = null;
		
		if (myManager.FriendMainPanel != null)
		{
			// Runs after the exit tween, from OnCloseFinished, to tell FriendMainPanel the whole
			// friend section is closing.
			onInsideCloseFinished = delegate { myManager.FriendMainPanel.OnCloseFinished(true); };
		}
		mDirection = GUIDirection.Right;
		FadeOut();
	}

	public override void AllowClick (bool _isAllow)
	{
		// UnityEngine.Object equality reports a destroyed object as null, so calls that arrive
		// after Destroy(gameObject) return here.
		if (this == null)
		{ 
			return; 
		}


		// countItem is set together with buttons in SetValueOnStart, so this skips the loop before
		// the buttons exist.
		if (countItem > 0)
		{
			foreach(GUIFriendMainmenuButton child in buttons)
			{ 
				child.AllowClick(_isAllow);	
			}		
		}
		
		if (btnHeadDisc != null)
		{ 
			btnHeadDisc.AllowClick(_isAllow); 
		}
		if (btnMainmap != null)
		{ 
			btnMainmap.AllowClick(_isAllow); 
		}

		extentSlotButton.AllowClick(_isAllow);
		musicianSlot.AllowClick(_isAllow);
	}

	protected override void SetValueOnStart()
	{
		base.SetValueOnStart();

        // Reset to the start scale so the first frame before the scale tween does not show the
        // full size.
        mainScaler.transform.localScale = scaleValue.start;
		extentSlotButton.Init();

		DataManager mDataMan = DynamicSingleton<DataManager>.Instance;
		
		mCharacter = mDataMan.GetSharedCharacter();

		// Enum declaration order fixes the button order from top to bottom.
		string[] mMenus = System.Enum.GetNames( typeof(Menus) );
		countItem = mMenus.Length;

		buttons = new GUIFriendMainmenuButton[mMenus.Length];
		itemsMover.Clear();
		
		// Buttons are stacked downward one cell apart; e.g. with cellHeight 100 and grid y 0 they
		// sit at y 0, -100, -200, -300, all at x equal to the int value of mDirection, the side
		// they slide in from.
		float mSpace = buttonGrid.cellHeight;
		var startPos = buttonGrid.transform.localPosition;
		var mY = startPos.y;
		var mX = (int)mDirection;

		for (int i = 0; i < buttons.Length; i++)
		{
			// Created under this panel rather than the grid; FFPS_Finished reparents them and
			// repositions the grid only after the slide-in ends.
			buttons[i] = FunctionBeta.CreatePrefab<GUIFriendMainmenuButton>(buttonPrefab, transform);
			buttons[i].transform.localPosition = new Vector3(mX,mY,0);
			buttons[i].name = (i + 1) + "_MainmenuSharedFriend Button";

			Menus menus = (Menus)System.Enum.Parse(typeof(Menus),mMenus[i]);
			buttons[i].SetValueOnMenuButton(menus);

			if(i < MAX_MOVER)
			{
				itemsMover.Add(buttons[i].Mover);
			}

			buttons[i].onClicked = OnButtonMenuClick;
			mY-=mSpace;
		}

		// With a shared character, the slot is filled inside the sprite callback, so activation
		// and the fade-in delay wait for the sprite. Without one, the slot is emptied and no
		// onPressed handler is set, so no profile card can open.
		if (mCharacter != null)
		{
			List<Character> mCharacters = new List<Character>();
			mCharacters.Add(mCharacter);

			SpriteProviderFactory.Instance.GetSpriteProvider(mCharacters, delegate(SpriteProvider<Character> img) {
				
						musicianSlot.SetValueOnMusicianSlot(mCharacter,img.GetSprite(mCharacter));
						musicianSlot.onClicked = OnMusicianSlotClick;
						musicianSlot.onPressed = OpenProfileCard;
						gameObject.transform.gameObject.SetActive(true);
						StartCoroutine(WaitForDataStreaming(0.135f));
				});
		}
		else
		{
			musicianSlot.SetValueOnMusicianSlot(null,null);
			musicianSlot.onClicked = OnMusicianSlotClick;
			gameObject.transform.gameObject.SetActive(true);
			StartCoroutine(WaitForDataStreaming(0.135f));
		}
	}

	protected override IEnumerator WaitForDataStreaming(float _time)
	{
		// Waits the given seconds (0.135 from SetValueOnStart) before starting the visible
		// fade-in.
		yield return new WaitForSeconds(_time);
		FadeIn("edit..02/07/58");
	}

	// ----------------------------------------------------- //
	// Tween Function //
	//------------------------------------------------------//

	protected override void PlayOnTween(bool _isFadeIn)
	{
		if(_isFadeIn)
		{
			PlayScaleOnTween(true);
			PlaySlotOnTween(true,mDirection,OnStartFinished);
		}
		else
		{
			// Estimated length of the staggered slide-out, e.g. 4 movers, delaySpace 0.05,
			// delayOut 0.1, durationOut 0.3 gives 3*0.05+0.1+0.3 = 0.55 s; OnCloseFinished is
			// attached to whichever tween has the longer estimate.
			float mSlotDur = (itemsMover.Count - 1) * slotMoveVal.delaySpace + slotMoveVal.delayOut + slotMoveVal.durationOut;
			float mScaleDur = mainScaler.duration + mainScaler.delay;

			if(mScaleDur > mSlotDur)
			{
				PlaySlotOnTween(false,mDirection);
				PlayScaleOnTween(false,OnCloseFinished);
			}
			else
			{
				PlaySlotOnTween(false,mDirection,OnCloseFinished);
				PlayScaleOnTween(false);
			}
		}
	}

	protected override void PlaySlotOnTween(bool _isFadeIn , GUIDirection _direction , System.Action _callback = null)
	{
		// Handlers from an earlier play are removed so an old callback does not fire again with
		// this run.
		if (itemsMover[itemsMover.Count - 1].onFinished.Count > 0) 
		{
			itemsMover[itemsMover.Count - 1].onFinished.Clear();
		}

		EventDelegate.Callback mOnFinished = delegate{
			if(_callback != null){ _callback(); }
		};

		// Fade-in moves each button from this X to 0; fade-out moves it from its current position
		// to this X, keeping y and z.
		float mFromX = (int)_direction;

		if(_isFadeIn)
		{
			float mDelay = slotMoveVal.delayIn;

			foreach (TweenPosition itemMover in itemsMover)
			{
				itemMover.enabled = true;
				itemMover.duration = slotMoveVal.durationIn;
				// Delays are staggered: delayIn, delayIn+delaySpace, delayIn+2*delaySpace and so
				// on, so the buttons move one after another.
				itemMover.delay = mDelay;
				itemMover.animationCurve = slotMoveVal.curveIn;	 

				itemMover.from = new Vector3(mFromX, itemMover.transform.localPosition.y,
				                              itemMover.transform.localPosition.z);
				itemMover.to = new Vector3(0f, itemMover.transform.localPosition.y,
				                              itemMover.transform.localPosition.z);
				itemMover.ResetToBeginning();	

				mDelay += slotMoveVal.delaySpace;
			}
		}
		else
		{
			float mDelay = slotMoveVal.delayOut;

			foreach (TweenPosition itemMover in itemsMover)
			{
				itemMover.enabled = true;
				itemMover.duration = slotMoveVal.durationOut;
				itemMover.delay = mDelay;
				itemMover.animationCurve = slotMoveVal.curveOut;	 

				itemMover.from = itemMover.transform.localPosition;
				itemMover.to = new Vector3(mFromX, itemMover.transform.localPosition.y,
				                              itemMover.transform.localPosition.z);
				itemMover.ResetToBeginning();	

				mDelay += slotMoveVal.delaySpace;
			}
		}

		// Only the last mover gets the callback; it has the largest delay and the same duration as
		// the others, so it ends last.
		itemsMover[itemsMover.Count-1].AddOnFinished(mOnFinished);
	}

	/// <summary>
	/// Fade-in scales from start to end, fade-out from end to start; the handler list is cleared
	/// first for the same reason as the slot tween.
	/// </summary>
	protected override void PlayScaleOnTween(bool _isFadeIn , System.Action _callback = null)
	{
		if(mainScaler.onFinished.Count > 0)
		{
			mainScaler.onFinished.Clear();
		}
		
		EventDelegate.Callback mOnFinished = delegate{
			if(_callback != null){ _callback(); }
		};

		if( _isFadeIn )
		{
			mainScaler.enabled = true;
			mainScaler.duration = scaleValue.durationIn;
			mainScaler.delay = scaleValue.delayIn;
			mainScaler.animationCurve = scaleValue.curveIn;
			mainScaler.from = scaleValue.start;
			mainScaler.to = scaleValue.end;
			mainScaler.ResetToBeginning();
		}
		else
		{
			mainScaler.enabled = true;
			mainScaler.duration = scaleValue.durationOut;
			mainScaler.delay = scaleValue.delayOut;
			mainScaler.animationCurve = scaleValue.curveOut;
			mainScaler.from = scaleValue.end;
			mainScaler.to = scaleValue.start;
			mainScaler.ResetToBeginning();
		}

		mainScaler.AddOnFinished(mOnFinished);
	}

	protected override void OnStartFinished()
	{
		StartCoroutine(FFPS_Finished());
	}

	protected override IEnumerator FFPS_Finished ()
	{
		// Waiting for the end of frame lets the tweens settle before the buttons are reparented
		// and laid out by the grid.
		yield return new WaitForEndOfFrame();

		foreach(GUIFriendMainmenuButton child in buttons)
		{
			child.transform.parent = buttonGrid.transform;
		}

		buttonGrid.Reposition();

		extentSlotButton.onClicked = OnExtendSlotClick;
		btnHeadDisc.onClick = OnHeadDiscButtonClick;
		btnMainmap.onClick = OnMainmapButtonClick;
		AllowClick(true);

		// Only the Right entry, which is the first opening, reports to FriendMainPanel; returning
		// with FadeBack does not.
		if (mDirection == GUIDirection.Right)
		{
			myManager.FriendMainPanel.OnStartFinished();
		}


		if (onStartFinished != null)
		{
			onStartFinished();
		}
	}

	protected override void OnCloseFinished()
	{
		// The external callback runs first, then the internal one that usually fades in the next
		// panel; the object is destroyed last.
		if (onCloseFinished != null)
		{ 
			onCloseFinished(); 
		}
		
		if (onInsideCloseFinished != null) 
		{ 
			onInsideCloseFinished(); 
		}

		Destroy(gameObject);
	}

	// ----------------------------------------------------- //
	// Helper  Function //
	//------------------------------------------------------//
	private void OpenProfileCard(Character _character)
	{
		// Only the character slot calls this; input stays off while the full card is open and
		// comes back when the card closes.
		if (_character == null) 
		{ 
			return; 
		}

		AllowClick(false);
		myManager.GUIMainSound.OkPlaySound(true);
		// local var
		GUIFullCardMainPanel mPanel;
		// component	
		mPanel = myManager.CreateFullcard();
		mPanel.onCloseFinished = delegate{
			AllowClick(true);
			if (onOpenProfileCard != null)
			{
				onOpenProfileCard();
			}
		};
		mPanel.FadeIn(_character); 
	}

	private void OnExtendSlotClick(GUIFreeExtendFriendSlotButton _button)
	{
		// Plays the press tween and then re-enables input; no other action follows.
		AllowClick(false);
		mySound.OkPlaySound(true);
        _button.PlayButtonScaleOnTween(delegate()
        {
            AllowClick(true);
        });
	}

	private void OnMusicianSlotClick(GUIFriendMainmenuMusicianNoteSlot _slot)
	{
		AllowClick(false);
		mySound.OkPlaySound(true);
		// Input stays off because OpenMusicianSharedPanel fades this panel out.
		_slot.PlayButtonScaleOnTween(OpenMusicianSharedPanel);

	}

	private void OnButtonMenuClick(GUIFriendMainmenuButton _button)
	{
		// Input stays off until the chosen path either leaves this panel or turns it back on after
		// a cancel or an empty result.
		AllowClick(false);
		mySound.OkPlaySound(true);

		switch( _button.MenuType )
		{
		case GUIFriendMainmenuPanel.Menus.Search_Id: OpenSearchIDPanel(); break;
		case GUIFriendMainmenuPanel.Menus.Friend_List: RequestFriendList(); break;
		case GUIFriendMainmenuPanel.Menus.Facebook_Friends: OpenFacebookFriendsPanel(); break;
		case GUIFriendMainmenuPanel.Menus.Friend_Request: RequestAsItRequestFriendList(); break;
		default: Debug.Log("case not match!!"); break;
		}
	}

	private void OpenMusicianSharedPanel()
	{
		// component //
		GUIFriendMusicianSharedPanel mPanel = myManager.FriendMainPanel.CreateMusicianSharePanel();

		// The next panel is created now but fades in only after this panel's exit tween, which
		// leaves to the Left.
		onInsideCloseFinished = delegate{ mPanel.FadeIn(); };
		mDirection = GUIDirection.Left;
		FadeOut();
	}

	private void OpenSearchIDPanel()
	{
		// component //
		GUIFriendSearchIDPanel mPanel = myManager.FriendMainPanel.CreateSearchIDPanel();
		
		onInsideCloseFinished = delegate{ mPanel.FadeIn(); };
		mDirection = GUIDirection.Left;
		FadeOut();
	}

	private void RequestFriendList()
	{
		GUIEvolutionLoading loadBox = myManager.CreateLoadingBox();
		// A float.MaxValue duration keeps the loading box up until the callback calls FadeOut.
		loadBox.FadeIn(float.MaxValue,false,null);
		
		DynamicSingleton<DataManager>.Instance.GetFriendsList((error, friends) => {
			
			loadBox.FadeOut();
			if (error != null) 
			{
				PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(this.gameObject),PopupWindow.Layout.OK_CANCEL , true, true, 1, false);
				msg.HeaderLabel = error;
				msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again) ;
				// On an error, OK retries and Cancel re-enables input; both act only once the
				// popup has closed.
				msg.onSelected = ok => {
					msg.onClosed = delegate {
						if (ok) {
							RequestFriendList();
						}
						else { AllowClick(true); }
					};
				};
			} 
			else if (friends.Count > 0) 
			{
				// The panel receives its own copy of the list.
				OpenFriendListPanel(new List <FriendData>(friends));
			} 
			else 
			{
				PopupWindow msg = PopupWindow.Show (NGUITools.GetRoot (this.gameObject), PopupWindow.Layout.OK_ONLY , true, true, 1, false);
				msg.HeaderLabel = Localization.Get("DONOT_HAVE_FRIEND");
				msg.DescriptionLabel = Localization.Get("FIND_FRIEND_BY_ID");
				// An empty list shows a notice, and input returns when it closes.
				msg.onClosed = delegate { AllowClick(true); };
			}
		});
	}
	
	private void OpenFriendListPanel(List<FriendData> _friends)
	{
		// component //
		GUIFriendGameFriendListPanel mPanel = myManager.FriendMainPanel.CreateFriendListPanel();
		
		onInsideCloseFinished = delegate{ mPanel.FadeIn(_friends); };
		mDirection = GUIDirection.Left;
		FadeOut();
	}

	private void OpenFacebookFriendsPanel()
	{
		// Without a Facebook id, a connect dialog is shown. Its callbacks only set flags, and
		// those flags are acted on when the dialog closes.
		if(string.IsNullOrEmpty(Player.Instance.FacebookId))
		{ 
			bool isConnectFB = false;
			bool isBindNewUser = false;
			ConnectFBManager connnectFBP = ConnectFBManager.ShowConnectFacebook(gameObject,true,true);
			
			connnectFBP.OnConnectedFB = delegate{ isConnectFB = true; };
			connnectFBP.OnBindNewUser = delegate{ isBindNewUser = true; };
			connnectFBP.OnCloseFinished = delegate{ 
				
				if (isConnectFB) 
				{
					// Binding a new user refreshes the status bar and main map and clears onBack.
					// The tutorial controller is destroyed if the tutorial is finished, or else
					// set to the player's tutorial state.
					if (isBindNewUser)
					{
						// Update
						Singleton<GUIServiceBackgroundManager>.Instance.PlayerStatusBar.UpdateValue();
						Singleton<GUIServiceBackgroundManager>.Instance.mainmapBackgroundMainPanel.ResetValue();
						Singleton<GUIServiceBackgroundManager>.Instance.onBack = null;
						
						if(Player.Instance.IsFinishInGameTutorial)
						{
							if(InGameTutorialController.Instance != null)
							{
								Destroy(InGameTutorialController.Instance.gameObject);
							}
						}
						else
						{
							if(InGameTutorialController.Instance != null)
							{
								InGameTutorialController.Instance.currentState = Player.Instance.TutorialState;
							}
						}
					}
					
					GetFacebookFriend();
					
				} 
				else 
				{ 
					// The dialog closed without connecting, so this panel stays and input is
					// restored.
					AllowClick(true);
				}
			};
		}
		else
		{ 
			GetFacebookFriend();
		}
	}

	private void GetFacebookFriend()
	{
		// Uses the background manager's loading box and keeps it in loadingPanel for the callback.
		loadingPanel = Singleton<GUIServiceBackgroundManager>.Instance.CreateLoadingBox();
		loadingPanel.FadeIn(float.MaxValue,false,null);
		DynamicSingleton<DataManager>.Instance.GetFacebookFriends(delegate(string error, List<FacebookFriend> facebookFriends) {
			
			loadingPanel.FadeOut();
			if (error != null) 
			{
				PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
				msg.headerLabel.text = Localization.Get("error_header");
				msg.descriptionLabel.text = Localization.Get("error_text");
				msg.okLabel.text = Localization.Get("retry_label");
				// Here retry and cancel act on onSelected directly, not after the popup closes.
				msg.onSelected = ok => {
					if (ok) { GetFacebookFriend(); }
					else { AllowClick(true); }
				};
			} 
			else 
			{

				// component //
				GUIFriendFacebookFriendListPanel mPanel = myManager.FriendMainPanel.CreateFacebookFriendPanel();
				
				onInsideCloseFinished = delegate{ mPanel.FadeIn(facebookFriends); };
				mDirection = GUIDirection.Left;
				FadeOut();
			}
		});
	}
	
	/// <summary>
	/// Same flow as RequestFriendList, but for friend requests; the list is passed on without
	/// copying.
	/// </summary>
	private void RequestAsItRequestFriendList()
	{
		GUIEvolutionLoading loadBox = myManager.CreateLoadingBox();
		loadBox.FadeIn(float.MaxValue,false,null);
		
		DynamicSingleton<DataManager>.Instance.GetFriendRequests((error, friends) => {
			
			loadBox.FadeOut();
			if (error != null) 
			{
				PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(this.gameObject),PopupWindow.Layout.OK_CANCEL , true, true, 1, false);
				msg.HeaderLabel = error;
				msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again) ;
				msg.onSelected = ok => {
					msg.onClosed = delegate {
						if (ok) {
							RequestAsItRequestFriendList();
						}
						else { AllowClick(true); }
					};
				};
			} 
			else if (friends.Count > 0) 
			{
				OpenFriendRequestPanel(friends);
			} 
			else 
			{
				PopupWindow msg = PopupWindow.Show (NGUITools.GetRoot (this.gameObject), PopupWindow.Layout.OK_ONLY , true, true, 1, false);
				msg.HeaderLabel = Localization.Get("DONOT_HAVE_REQUEST");
				msg.DescriptionLabel = Localization.Get("FIND_FRIEND_BY_ID");
				msg.onClosed = delegate { AllowClick(true); };
			}
		});
	}
	
	private void OpenFriendRequestPanel(List<FriendData> _friends)
	{
		// component //
		GUIFriendRequestFriendListPanel mPanel = myManager.FriendMainPanel.CreateRequestFriendPanel();
		
		onInsideCloseFinished = delegate{ mPanel.FadeIn(_friends); };
		mDirection = GUIDirection.Left;
		FadeOut();
	}

	private void OpenFreeFriendSlotPanel()
	{
	}
}
