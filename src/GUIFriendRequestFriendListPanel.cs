/*
 * Shows the player's incoming friend requests, newest first, and lets them open a sender's
 * profile, accept or reject one request, or reject all of them. FadeIn or FadeBack stores the list
 * and a slide direction, then SetValueOnStart builds one slot per request once the sender sprites
 * are loaded, waits briefly, and plays the entry tween. When the tween ends, FFPS_Finished moves
 * the slots into the grid and enables input. Each accept or reject goes through confirmation
 * popups and a DataManager call that can be retried; a removed row then slides the rows below it
 * up one cell. Closing plays the exit tween, runs the navigation callback and destroys the panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GUIFriendRequestFriendListPanel : GUIBaseFadePanel {
	/// <summary>
	/// Only the first five rows get an entry tween; later rows are placed directly by
	/// mGrid.Reposition once the entry finishes.
	/// </summary>
	private const int MAX_MOVER = 5;		//display max 5 items to let them move.

	[System.Serializable]
	public class InnerAfterRemovedValue {
		public float delay = 0;
		public float duration = 1;
		public AnimationCurve curve = new AnimationCurve(new Keyframe(0,0),
		                                                 new Keyframe(1,1));
	}

	public TweenScale noitemScaler;			//for setting up the alert message that no item in here.
	public TweenPosition sortMover;

	public GUISlotScrollMoveValue slotMoveVal;
	public GUIScaleValue noitemScaleVal;
	public GUIMoveValue sortMoveVal;
	public InnerAfterRemovedValue removedVal;

	public UIGrid mGrid;
	private UIScrollView mScrollView;
	public UIPanel view;
	public GameObject slotPrefab;

	private GUIFriendListNoteSlot[] itemSlots;
	private List<FriendData> itemList;
	private SpriteProvider<Character> cacheImages;
	/// <summary>
	/// Tweens that take part in the current slide; the last entry carries the finish callback for
	/// the whole group.
	/// </summary>
	private List<TweenPosition> itemsMover = new List<TweenPosition>();

	/// <summary>
	/// Number of requests when the panel was opened; it gates slot handling in AllowClick,
	/// GetNewMover and FFPS_Finished and is not lowered when rows are removed.
	/// </summary>
	private int countItems = 0;
	/// <summary>
	/// Raised after reject-all has removed every row and the empty message has scaled in.
	/// </summary>
	public System.Action onAcceptAllFinished;

	/// <summary>
	/// Its numeric value is used as the off-screen x position that rows slide from or to.
	/// </summary>
	private GUIDirection mDirection;

	/// <summary>
	/// Opens with rows sliding in from the Right offset; FadeBack below uses the Left offset for
	/// returning from another panel.
	/// </summary>
	public void FadeIn(List<FriendData> _friends){
		this.itemList = _friends;
		this.mDirection = GUIDirection.Right;

		this.SetValueOnStart();
	}
	public void FadeBack(List<FriendData> _friends){
		this.itemList = _friends;
		this.mDirection = GUIDirection.Left;

		this.SetValueOnStart();
	}

	/// <summary>
	/// Handlers are removed and input is blocked first, so no click can start another action while
	/// the exit tween runs.
	/// </summary>
	public void FadeOut(){
		this.AllowClick(false);
		this.btnHeadDisc.onClick = null;
		this.btnMainmap.onClick = null;
		this.headTitle.FadeOut();

		if(this.mScrollView != null && this.mScrollView.verticalScrollBar != null){
			this.mScrollView.verticalScrollBar.gameObject.SetActive(false);		//hide scrollbar because it use autohide, must handle to look animate not move beaing unhide and hide.
		}

		this.PlayOnTween(false);
	}

	override protected string FadeIn(string _msg){
		this.headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Friend_Request, false);
		this.PlayOnTween(true);
		return _msg;
	}

	/// <summary>
	/// The main menu panel is created now, but its FadeBack only runs from onInsideCloseFinished
	/// after this panel's exit tween is done.
	/// </summary>
	override protected void OnHeadDiscButtonClick(){
		if(this.myManager.FriendMainPanel != null){
			GUIFriendMainmenuPanel panel = this.myManager.FriendMainPanel.CreateMainmenuPanel();
			this.onInsideCloseFinished = () => {
				panel.FadeBack();
			};
		}

		// The exit slide uses the rows visible at this moment, not the five that slid in, because
		// the list may have been scrolled.
		this.GetNewMover();
		this.mDirection = GUIDirection.Right;
		this.FadeOut();
	}

	override protected void OnMainmapButtonClick(){
		if(this.myManager.FriendMainPanel != null){
			this.onInsideCloseFinished = () => {
				this.myManager.FriendMainPanel.OnCloseFinished(true);
			};
		}

		this.GetNewMover();
		this.mDirection = GUIDirection.Right;
		this.FadeOut();
	}

	/// <summary>
	/// Clears the previous group's finish handler so an old callback cannot fire again, then
	/// collects the tween of every slot currently inside the scroll panel's view.
	/// </summary>
	private void GetNewMover(){
		if(this.itemsMover.Count > 0){
			this.itemsMover[this.itemsMover.Count - 1].onFinished.Clear();
		}
		this.itemsMover.Clear();
		if(this.countItems > 0){
			for(int i = 0 ; i < this.itemSlots.Length ; i++){
				if(this.itemSlots[i].VerifyIsInVisibility(this.mScrollView.panel)){
					this.itemsMover.Add(this.itemSlots[i].Mover);
				}
			}
		}
	}
	
	public override void AllowClick (bool _isAllow)
	{
		// Unity's overloaded equality makes this true once the component has been destroyed, so
		// late calls from popups do nothing.
		if(this == null){
			return;
		}

		// Slots and the header are touched only when the panel opened with requests, because
		// itemSlots is only created in that case.
		if(this.countItems > 0){
			foreach(GUIFriendListNoteSlot slot in this.itemSlots){
				slot.AllowClick(_isAllow);
			}
			this.headTitle.AllowClick(_isAllow);
		}

		if(this.btnHeadDisc != null){
			this.btnHeadDisc.AllowClick(_isAllow);
		}
		
		if(this.btnMainmap != null){
			this.btnMainmap.AllowClick(_isAllow);
		}
	}

	override protected void SetValueOnStart(){
		base.SetValueOnStart();

		// The empty-list message starts at zero scale; PlayOnTween later reads its y scale to tell
		// whether it is showing.
		this.noitemScaler.transform.localScale = Vector3.zero;
		this.noitemScaler.gameObject.GetComponent<UILabel>().text = "\"" + Localization.Get(LocalizeRuntimeMenu.Instance.no_request) + "\"";
		this.countItems = this.itemList.Count;

		if(this.countItems > 0){ // not no item panel.
			this.itemsMover.Clear();

			// Slots are first parented to the scroll view rather than the grid, so the grid does
			// not lay them out while they slide.
			this.mScrollView = NGUITools.FindInParents<UIScrollView>(this.mGrid.gameObject);
			// Kept hidden during the slide and re-enabled in FFPS_Finished.
			this.mScrollView.verticalScrollBar.gameObject.SetActive(false);
			this.itemSlots = new GUIFriendListNoteSlot[this.countItems];
			// Rows are stacked downward from the grid's y by cellHeight; with y 0 and cellHeight
			// 120 they start at 0, -120, -240 and so on.
			float mPos = this.mGrid.transform.localPosition.y;
			float mSpace = this.mGrid.cellHeight;
			float firstDirection = (int)this.mDirection;

			// The sprite list is taken before the reverse below; sprites are looked up per friend
			// later, so the order does not matter.
			List<Character> modelImage = GUISortFunction.GetFilter<Character>(this.itemList);
			this.itemList.Reverse();		//because it get the latest request first.
			// Slots are created only inside this callback, after every sprite is available.
			SpriteProviderFactory.Instance.GetSpriteProvider(modelImage, (_images) => {
				// Should spawn friends prefab when all image is get.
				for(int i = 0 ; i < this.itemSlots.Length ; i++){
					this.itemSlots[i] = FunctionBeta.CreatePrefab<GUIFriendListNoteSlot>(this.slotPrefab, this.mScrollView.transform);
					this.itemSlots[i].transform.localPosition = new Vector3(firstDirection, mPos, 0);
					this.itemSlots[i].name = (i + 1) + "_Request Friend Slot";

					if(i < this.itemList.Count){
						FriendData friend = this.itemList[i];
						Player.Instance.FriendRequestsCount = this.countItems;
						// The first (FriendRequestsCount - TempFriendRequestsCount) rows are
						// marked new; with 5 requests and 3 seen before, rows 0 and 1 are new.
						bool mIsNewNote = (i < Player.Instance.FriendRequestsCount - Player.Instance.TempFriendRequestsCount) ? true : false;

						// A request without shared data gets a slot with no image.
						if(friend.shared != null){
							this.itemSlots[i].SetValueOnFriendSlot(friend, _images.GetSprite(friend.shared), this.view, mIsNewNote);
						}else{
							this.itemSlots[i].SetValueOnFriendSlot(friend, null, this.view, mIsNewNote);
						}

						this.itemSlots[i].gameObject.SetActive(true);
						// Rows past the fifth keep the off-screen x until the grid repositions
						// them.
						if(i < MAX_MOVER){		//for limit 5 objects to move
							this.itemsMover.Add(this.itemSlots[i].Mover);
						}

					}else{
						this.itemSlots[i].gameObject.SetActive(false);
					}

					this.itemSlots[i].onClicked = new System.Action<GUIFriendListNoteSlot>(this.OnItemSlotClick);
					this.itemSlots[i].onPressed = new System.Action<FriendData>(this.OpenProfile);
					mPos -= mSpace;
				}

				this.cacheImages = _images;
				// The object is activated before StartCoroutine because Unity cannot start a
				// coroutine on an inactive GameObject.
				this.transform.gameObject.SetActive(true);
				StartCoroutine(this.WaitForDataStreaming(0.135f));
			});
		}else{
			this.transform.gameObject.SetActive(true);
			StartCoroutine(this.WaitForDataStreaming(0.135f));
		}
	}

	/// <summary>
	/// Waits the given seconds, then starts the header and row tweens through FadeIn(string).
	/// </summary>
	override protected IEnumerator WaitForDataStreaming(float _time){
		yield return new WaitForSeconds(_time);
		this.FadeIn("edit..07/07/58");
	}

	/// <summary>
	/// On fade-in, an empty list scales in the message and a non-empty one slides the rows. On
	/// fade-out, the message's current scale decides which of the two to reverse.
	/// </summary>
	override protected void PlayOnTween (bool _isFadeIn)
	{
		if(_isFadeIn){						//play fade in.
			if(this.countItems <= 0){
				this.PlayNoItemScaleOnTween(true, this.OnStartFinished); 
			}else{
				this.PlaySlotOnTween(true, mDirection, this.OnStartFinished);
			}
			
		}else{
			if(this.noitemScaler.transform.localScale.y > 0){
				this.PlayNoItemScaleOnTween(false, this.OnCloseFinished);
			}else{
				this.PlaySlotOnTween(false, this.mDirection, this.OnCloseFinished);
			}
		}
	}

	/// <summary>
	/// Plays sortMover from start to end on fade-in and back on fade-out, replacing any earlier
	/// finish handler so only this callback runs.
	/// </summary>
	private void PlaySortMoveOnTween(bool _isFadeIn, System.Action _callback = null){
		if(this.sortMover.onFinished.Count > 0){
			this.sortMover.onFinished.Clear();
		}

		EventDelegate.Callback onFinish = () => {			//on each move finish.
			if(_callback != null){			
				_callback();
			}
		};

		if(_isFadeIn){
			this.sortMover.enabled = true;
			this.sortMover.duration = this.sortMoveVal.durationIn;
			this.sortMover.delay = this.sortMoveVal.delayIn;
			this.sortMover.animationCurve = this.sortMoveVal.curveIn;
			this.sortMover.from = this.sortMoveVal.start;
			this.sortMover.to = this.sortMoveVal.end;
			this.sortMover.ResetToBeginning();		

		}else{
			this.sortMover.enabled = true;
			this.sortMover.duration = this.sortMoveVal.durationOut;
			this.sortMover.delay = this.sortMoveVal.delayOut;
			this.sortMover.animationCurve = this.sortMoveVal.curveOut;
			this.sortMover.from = this.sortMoveVal.end;
			this.sortMover.to = this.sortMoveVal.start;
			this.sortMover.ResetToBeginning();
		}

		this.sortMover.AddOnFinished(onFinish);
	}

	/// <summary>
	/// Needs at least one mover. Delays grow by delaySpace per row; with delayIn 0.1 and delaySpace
	/// 0.05, five rows start at 0.1, 0.15, 0.2, 0.25 and 0.3.
	/// </summary>
	override protected void PlaySlotOnTween(bool _isFadeIn, GUIDirection _direction, System.Action _callback){	// show and hide left and right
		if(this.itemsMover[(this.itemsMover.Count - 1)].onFinished.Count > 0){		//clear last event
			this.itemsMover[(this.itemsMover.Count - 1)].onFinished.Clear();			//this is for clear last slot finish
		}

		EventDelegate.Callback onFinish = () => {		//make delegate function
			if(_callback != null){
				_callback();
			}
		};

		float posX = (float)_direction;

		if(_isFadeIn){
			float mDelay = this.slotMoveVal.delayIn;

			foreach(TweenPosition mover in this.itemsMover){			
				mover.enabled = true;
				mover.duration = this.slotMoveVal.durationIn;
				mover.delay = mDelay;														//delay next time by space
				mDelay += this.slotMoveVal.delaySpace;
				mover.animationCurve = this.slotMoveVal.curveIn;
				// Fade-in slides from the direction offset to x 0; fade-out slides from the
				// current position to the offset, keeping y and z.
				mover.from = new Vector3(posX, mover.transform.localPosition.y, mover.transform.localPosition.z);
				mover.to = new Vector3(0, mover.transform.localPosition.y, mover.transform.localPosition.z);
				mover.ResetToBeginning();
			}

		}else{
			float mDelay = this.slotMoveVal.delayOut;
			
			foreach(TweenPosition mover in this.itemsMover){
				mover.enabled = true;
				mover.duration = this.slotMoveVal.durationOut;
				mover.delay = mDelay;														//delay next time by space
				mDelay += this.slotMoveVal.delaySpace;
				mover.animationCurve = this.slotMoveVal.curveOut;
				mover.from = mover.transform.localPosition;
				mover.to = new Vector3(posX, mover.transform.localPosition.y, mover.transform.localPosition.z);
				mover.ResetToBeginning();
			}
		}

		// The last mover has the largest delay, so with equal durations it finishes last and
		// stands in for the whole group.
		this.itemsMover[(this.itemsMover.Count - 1)].AddOnFinished(onFinish);		// last slot is used to call event when finish.
	}

	/// <summary>
	/// Scales the empty-list message between the configured start and end values and replaces any
	/// previous finish handler so only the newest callback fires.
	/// </summary>
	private void PlayNoItemScaleOnTween(bool _isFadeIn, System.Action _callback = null){
		if(this.noitemScaler.onFinished.Count > 0){
			this.noitemScaler.onFinished.Clear();
		}

		EventDelegate.Callback onFinish = () => {
			if(_callback != null){
				_callback();
			}
		};

		if(_isFadeIn){
			this.noitemScaler.enabled = true;
			this.noitemScaler.duration = this.noitemScaleVal.durationIn;
			this.noitemScaler.delay = this.noitemScaleVal.delayIn;
			this.noitemScaler.animationCurve = this.noitemScaleVal.curveIn;
			this.noitemScaler.from = this.noitemScaleVal.start;
			this.noitemScaler.to = this.noitemScaleVal.end;
			this.noitemScaler.ResetToBeginning();
		}else{
			this.noitemScaler.enabled = true;
			this.noitemScaler.duration = this.noitemScaleVal.durationOut;
			this.noitemScaler.delay = this.noitemScaleVal.delayOut;
			this.noitemScaler.animationCurve = this.noitemScaleVal.curveOut;
			this.noitemScaler.from = this.noitemScaleVal.end;
			this.noitemScaler.to = this.noitemScaleVal.start;
			this.noitemScaler.ResetToBeginning();
		}

		this.noitemScaler.AddOnFinished(onFinish);
	}

	override protected void OnStartFinished(){
		StartCoroutine(this.FFPS_Finished());
	}

	/// <summary>
	/// Runs one frame end after the entry tween. It hands the slots to the grid for layout, shows
	/// the scrollbar and wires the buttons. It then marks every current request as seen by copying
	/// the count into TempFriendRequestsCount.
	/// </summary>
	override protected IEnumerator FFPS_Finished(){
		yield return new WaitForEndOfFrame();
		if(this.countItems > 0){
			foreach(GUIFriendListNoteSlot slot in this.itemSlots){
				slot.transform.parent = this.mGrid.transform;
			}
			this.mGrid.Reposition();
			this.mScrollView.verticalScrollBar.gameObject.SetActive(true);
			this.mScrollView.UpdateScrollbars(true);

			this.headTitle.onRejectAllClicked = this.OnRejectAllClick;
		}

		this.btnHeadDisc.onClick = this.OnHeadDiscButtonClick;
		this.btnMainmap.onClick = this.OnMainmapButtonClick;
		this.AllowClick(true);

		if(this.onStartFinished != null){
			this.onStartFinished();
		}
		
		Player.Instance.TempFriendRequestsCount = Player.Instance.FriendRequestsCount;
		Debug.Log("on start finished");
	}

	/// <summary>
	/// Order matters: the navigation callback runs first, then the panel is destroyed. Unity's
	/// Destroy is deferred to the end of the frame, so onCloseFinished still runs on this instance.
	/// </summary>
	override protected void OnCloseFinished(){
		if(this.onInsideCloseFinished != null){
			this.onInsideCloseFinished();
		}

		Destroy(this.gameObject);
		if(this.onCloseFinished != null){
			this.onCloseFinished();
		}
	}

	/// <summary>
	/// Input stays blocked from here until the message dialog and any follow-up popup restore it.
	/// </summary>
	private void OnItemSlotClick(GUIFriendListNoteSlot _slot){
		this.AllowClick(false);
		this.mySound.OkPlaySound(true);

		_slot.PlayButtonScaleOnTween(()=> {
			this.OpenMsgDisplay(_slot);
		});
	}

	/// <summary>
	/// Called after a single accept or reject succeeds. The request is removed from itemList, the
	/// removed slot plays its remove animation, and every slot after it in itemSlots slides up one
	/// cell. The callback from the last animation re-enables scrolling and input, or shows the
	/// empty message.
	/// </summary>
	private void AdjustAfterRemoved(GUIFriendListNoteSlot _slot){
		// Resets the new-request marker so no remaining row counts as new.
		Player.Instance.TempFriendRequestsCount = Player.Instance.FriendRequestsCount;
		this.headTitle.UpdateFriendWeight();
		
		// Scrolling is disabled so dragging cannot fight the slide; OnAdjustRemoveFinished turns
		// it back on.
		this.mScrollView.enabled = false;
		List<Transform> mTransforms = new List<Transform>();
		int i;

		for(i = 0 ; i < this.itemSlots.Length ; i++){
			if(this.itemSlots[i].Equals(_slot)){
				for(int a = i + 1 ; a < this.itemSlots.Length ; a++){					//start from after was removed one.
					mTransforms.Add(this.itemSlots[a].transform);
				}
				break;
			}
		}

		this.itemList.Remove(_slot.Value);

		// With nothing below the removed slot, its own remove animation carries the finish
		// callback.
		if(mTransforms.Count <= 0){			//last item
			_slot.RemoveItem(()=> {
				this.OnAdjustRemoveFinished();
			});
		}else{
			_slot.RemoveItem(null);
			for(int a = 0 ; a < mTransforms.Count ; a++){
				// Every following slot animates, but only the last one's coroutine reports
				// completion.
				if(a >= mTransforms.Count - 1){
					StartCoroutine(this.AfterRemoved(mTransforms[a], ()=>{
						this.OnAdjustRemoveFinished();
					}));
				}else{
					StartCoroutine(this.AfterRemoved(mTransforms[a], null));
				}
			}
		}
	}

	private void OnAdjustRemoveFinished(){
		// When no requests remain, the scroll view is not re-enabled; the empty message scales in
		// instead.
		if(this.itemList.Count > 0){
			this.mScrollView.enabled = true;
			this.AllowClick(true);
		}else{
			this.PlayNoItemScaleOnTween(true, ()=> {	//show no item be scale.
				this.AllowClick(true);
			});
		}
	}

	/// <summary>
	/// The start and end points are taken before the delay. Progress rises by deltaTime/duration
	/// each frame, so a 1-second duration at 60 fps takes about 60 frames. The curve value scales
	/// the one-cell offset on each axis.
	/// </summary>
	private IEnumerator AfterRemoved(Transform _t, System.Action _callback){
		bool mFinish = false;
		float mTimes = 0;
		Vector3 mFrom = _t.localPosition;
		Vector3 mTo = new Vector3(_t.localPosition.x, (_t.localPosition.y + this.mGrid.cellHeight), _t.localPosition.z);
		Vector3 mAverage = new Vector3((mTo.x - mFrom.x), (mTo.y - mFrom.y), (mTo.z - mFrom.z));
		yield return new WaitForSeconds(this.removedVal.delay);

		while(!mFinish){
			mTimes += Time.deltaTime/this.removedVal.duration;
			Vector3 mTarget = new Vector3(mFrom.x + mAverage.x * this.removedVal.curve.Evaluate(mTimes), 
			                              mFrom.y + mAverage.y * this.removedVal.curve.Evaluate(mTimes), 
			                              mFrom.z + mAverage.z * this.removedVal.curve.Evaluate(mTimes));
			
			_t.localPosition = mTarget;
			// The loop exits once progress reaches 1, after positioning on that frame, and the
			// callback runs after the final yield.
			if(mTimes >= 1){
				mFinish = true;
			}
			yield return null;
		}

		if(_callback != null){
			_callback();
		}
	}

	/// <summary>
	/// Rows without shared data do not open a profile, and input is left as it is.
	/// </summary>
	private void OpenProfile(FriendData _friend){
		if(_friend.shared == null){
			return;
		}
		this.AllowClick(false);
		this.mySound.OkPlaySound(true);
		
		GUIFullCardMainPanel panel = this.myManager.CreateFullcard();
		panel.onCloseFinished = ()=> {
			this.AllowClick(true);
		};
		panel.FadeIn(_friend.shared, _friend);
	}

	/// <summary>
	/// Only the sender shown in _slot is acted on. What happens next depends on the dialog's button
	/// type, and every path ends by either calling a DataManager request or restoring input.
	/// </summary>
	private void OpenMsgDisplay(GUIFriendListNoteSlot _slot){
		GUIFriendMsgDisplayPanel display = this.myManager.FriendMainPanel.CreateMsgFriendPanel();
		display.FadeIn(_slot.Value, _slot.Image, false);
		display.onSelected = (bool _ok, GUIFriendMsgDisplayPanel.MenuTypes _type) => {		//on any button was selected and popup was closed
			if(_ok){										// if this was yes(_ok is true)
				// This handler only reacts to Accept and Reject; for Cancel it is replaced just
				// below.
				display.onCloseFinished = () => {			//when msgbox closed
					
					if(_type == GUIFriendMsgDisplayPanel.MenuTypes.Accept){
						// The confirmation popup's result is stored first and acted on only in
						// onClosed, so the next step starts after the popup is gone.
						PopupWindow acceptPopup = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
						acceptPopup.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.accept_friend_conf_head);
						acceptPopup.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.accept_friend_conf_text).Replace("{name}", _slot.Value.username);
						acceptPopup.onSelected = (bool _apok) => {
							acceptPopup.onClosed = ()=>{
								if(_apok){
									this.RequestAcceptFriend(_slot);
								}else{
									this.AllowClick(true);
								}
							};
						};
					}
					if(_type == GUIFriendMsgDisplayPanel.MenuTypes.Reject){
						PopupWindow rejectPopup = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
						rejectPopup.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.reject_friend_conf_head);
						rejectPopup.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.reject_friend_conf_text).Replace("{name}", _slot.Value.username);
						rejectPopup.onSelected = (bool _rjok) => {
							rejectPopup.onClosed = ()=>{
								if(_rjok){
									this.RequestRejectFriend(_slot);
								}else{
									this.AllowClick(true);
								}
							};
						};
					}
				};
				// Without this replacement, Cancel would close the dialog and leave input blocked.
				if(_type == GUIFriendMsgDisplayPanel.MenuTypes.Cancel){
					display.onCloseFinished = () => {			//when msgbox closed
						this.AllowClick(true);
					};
				}
				display.FadeOut();
			}else{											//if this was no(_ok is false)
				// No FadeOut is called here; only the close handler is set, which restores input.
				display.onCloseFinished = () => {			//when msgbox closed
					this.AllowClick(true);
				};
			}
		};
	}

	/// <summary>
	/// The loading box is given an unlimited duration and is closed only when the server callback
	/// arrives. An error offers a retry that repeats this whole call.
	/// </summary>
	private void RequestAcceptFriend(GUIFriendListNoteSlot _slot){
		GUIEvolutionLoading loadingBox = this.myManager.CreateLoadingBox();
		loadingBox.FadeIn(float.MaxValue, false, null);
		DynamicSingleton<DataManager>.Instance.AcceptFriendRequest(_slot.Value, (_error, _res) => {
			loadingBox.FadeOut();
			if(_error != null){		//error
				PopupWindow popup = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
				popup.HeaderLabel = _error;										//for divide the error for not vise complex server.
				popup.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
				popup.onSelected = (bool ok) => {								//for popup window, not for this function.
					popup.onClosed = () => {
						if(ok){
							this.RequestAcceptFriend(_slot);						//try again
						}else{
							this.AllowClick(true);
						}
					};
				};
			}else{
				// A full friend list on either side goes to OnAcceptFriendRespond; otherwise a
				// success popup is shown and the row is removed after it closes.
				if(_res.MyFriendIsFull || _res.TheirFriendIsFull){
					this.OnAcceptFriendRespond(_slot, _res);
				}else{
					PopupWindow popup = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_ONLY, true, true, 1, false);
					popup.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.accept_friend_success_head);
					popup.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.accept_friend_success_text).Replace("{name}", _slot.Value.username);
					popup.onClosed = () => {
						this.AdjustAfterRemoved(_slot);
					};
				}
			}
		});
	}
	/// <summary>
	/// The player's own full list is checked first, so when both lists are full the extend offer is
	/// shown. Accepting the offer with too few Diamonds leads to the shop; with enough Diamonds it
	/// extends the list and retries the accept.
	/// </summary>
	private void OnAcceptFriendRespond(GUIFriendListNoteSlot _slot, FriendOperationResponse _res){
		if(_res.MyFriendIsFull){							// if my friend is full to extend
			int mPrice = DynamicSingleton<DataManager>.Instance.ExtendLimitFriendsNumberPrice;
			int mSize = DynamicSingleton<DataManager>.Instance.ExtendLimitFriendsNumberSize;
			PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
			msg.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.my_friend_full_head);
			// "#,0" adds group separators for the current culture, for example 1500 becomes
			// "1,500".
			msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.my_friend_full_accept_text)
				.Replace("{price}", mPrice.ToString("#,0")).Replace("{unit}", mSize.ToString("#,0"));
			
			msg.onSelected = (bool ok) => {
				msg.onClosed = () => {
					if(ok){
						if(mPrice > Player.Instance.Diamonds){
							msg = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
							msg.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.ms_not_head);
							msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.ms_not_text);
							msg.onSelected = (bool _ok) => {
								msg.onClosed = () => {
									if(_ok){
										this.OpenMelodainStoneShop(_slot);
									}else{
										this.AllowClick(true);
									}
								};
							};
						}else{
							this.RequestExtendFriendSlot(_slot);
						}
					}else{
						this.AllowClick(true);
					}
				};
			};

		}else if(_res.TheirFriendIsFull){
			PopupWindow popup = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_ONLY, true, true, 1, false);
			popup.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.their_friend_full_head);
			popup.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.their_friend_full_text);
			popup.onClosed = () => {
				this.AllowClick(true);
			};
		}else{
			this.AdjustAfterRemoved(_slot);
		}
	}

	/// <summary>
	/// Same shape as RequestAcceptFriend: a loading box, a retryable error popup, then a success
	/// popup whose close removes the row.
	/// </summary>
	private void RequestRejectFriend(GUIFriendListNoteSlot _slot){
		GUIEvolutionLoading loadingBox = this.myManager.CreateLoadingBox();
		loadingBox.FadeIn(float.MaxValue, false, null);
		DynamicSingleton<DataManager>.Instance.RejectFriendRequest(_slot.Value, (_error, _res) => {
			loadingBox.FadeOut();
			if(_error != null){		//error
				PopupWindow popup = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
				popup.HeaderLabel = _error;										//for divide the error for not vise complex server.
				popup.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
				popup.onSelected = (bool ok) => {								//for popup window, not for this function.
					popup.onClosed = () => {
						if(ok){
							this.RequestRejectFriend(_slot);						//try again
						}else{
							this.AllowClick(true);
						}
					};
				};
			}else{
				PopupWindow popup = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_ONLY, true, true, 1, false);
				popup.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.reject_friend_success_head);
				popup.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.reject_friend_success_text).Replace("{name}", _slot.Value.username);
				popup.onClosed = () => {
					this.AdjustAfterRemoved(_slot);
				};
			}
		});
	}

	/// <summary>
	/// After a successful extension, the status bar and header are refreshed, then the original
	/// accept is sent again.
	/// </summary>
	private void RequestExtendFriendSlot(GUIFriendListNoteSlot _slot){
		GUIEvolutionLoading loadingBox = this.myManager.CreateLoadingBox();
		loadingBox.FadeIn(float.MaxValue, false, null);
		DynamicSingleton<DataManager>.Instance.ExtendLimitFriendsNumber((_error) => {
			loadingBox.FadeOut();
			if(_error != null){		//error
				PopupWindow popup = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
				popup.HeaderLabel = _error;										//for divide the error for not vise complex server.
				popup.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
				popup.onSelected = (bool ok) => {								//for popup window, not for this function.
					popup.onClosed = () => {
						if(ok){
							this.RequestExtendFriendSlot(_slot);						//try again
						}else{
							this.AllowClick(true);
						}
					};
				};
			}else{
				this.myManager.PlayerStatusBar.UpdateValue();
				this.headTitle.UpdateFriendWeight();
				this.RequestAcceptFriend(_slot);
			}
		});
	}

	private void OnRejectAllClick(){
		this.AllowClick(false);
		this.mySound.OkPlaySound(true);
		PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
		msg.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.reject_allfriend_conf_head);
		// The count shown is the number of requests currently left in itemList.
		msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.reject_allfriend_conf_text).Replace("{unit}", this.itemList.Count.ToString("#,0"));
		msg.onSelected = (bool ok) => {
			msg.onClosed = () => {
				if(ok){
					this.RequestRejectAllFriend();
				}else{
					this.AllowClick(true);
				}
			};
		};
	}
	/// <summary>
	/// On success, the new-request marker is reset to 0 before the rows are animated away.
	/// </summary>
	private void RequestRejectAllFriend(){
		GUIEvolutionLoading loadingBox = this.myManager.CreateLoadingBox();
		loadingBox.FadeIn(float.MaxValue, false, null);
		DynamicSingleton<DataManager>.Instance.RejectAllFriendRequests((_error)=>{
			loadingBox.FadeOut();
			if(_error != null){		//error
				PopupWindow popup = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
				popup.HeaderLabel = _error;										//for divide the error for not vise complex server.
				popup.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
				popup.onSelected = (bool ok) => {								//for popup window, not for this function.
					popup.onClosed = () => {
						if(ok){
							this.RequestRejectAllFriend();						//try again
						}else{
							this.AllowClick(true);
						}
					};
				};
			}else{
				Player.Instance.TempFriendRequestsCount = 0;
				this.OnRejectAllRemoved();
			}
		});
	}

	/// <summary>
	/// Plays the remove animation on every slot in itemSlots; only the last slot's callback lays
	/// out the grid and finishes the operation.
	/// </summary>
	private void OnRejectAllRemoved(){		//remove all note
		for(int i = 0 ; i < this.itemSlots.Length ; i++){
			if(i < (this.itemSlots.Length - 1)){
				this.itemSlots[i].RemoveItem(null);
			}else{
				this.itemSlots[i].RemoveItem(()=>{
					this.mGrid.Reposition();
					this.OnRejectAllFinished();
				});
			}
		}
	}

	/// <summary>
	/// Clears the list and unhooks the header's reject-all handler, so reject-all cannot be
	/// triggered again on an empty list.
	/// </summary>
	private void OnRejectAllFinished(){
		Debug.Log("accept all item remaining count: " + this.itemList.Count);
		this.itemList.Clear();
		this.headTitle.onRejectAllClicked = null;
		this.headTitle.UpdateFriendWeight();

		this.PlayNoItemScaleOnTween(true, ()=> {	//show no item be scale.
			this.AllowClick(true);
			if(this.onAcceptAllFinished != null){
				this.onAcceptAllFinished();
			}
		});
	}

	/// <summary>
	/// Refills the existing slots from _input using the cached sprites with no new markers. It
	/// hides slots beyond the list, then re-lays out the grid and resets the scroll position and
	/// scrollbars.
	/// </summary>
	private void SetNewAlignment(List<FriendData> _input){		//only for not using remove event.
		for(int i = 0 ; i < this.itemSlots.Length ; i++){
			if(i < _input.Count){
				FriendData friend = _input[i];

				Sprite img = null;
				if(friend.shared != null){
					img = this.cacheImages.GetSprite(friend.shared);
				}

				this.itemSlots[i].SetValueOnFriendSlot(friend, img, this.view, false);
				this.itemSlots[i].gameObject.SetActive(true);
			}else{
				this.itemSlots[i].gameObject.SetActive(false);
			}
		}
		this.mGrid.Reposition();
		this.mScrollView.ResetPosition();
		this.mScrollView.UpdateScrollbars(true);
	}

	/// <summary>
	/// A purchase only refreshes the status bar; closing the shop always retries the accept, which
	/// shows the full-list offer again if the list is still full.
	/// </summary>
	private void OpenMelodainStoneShop(GUIFriendListNoteSlot _slot){
		MelodianStoneShop popup = MelodianStoneShop.Show(NGUITools.GetRoot(this.gameObject), true);
		popup.onBuySuccess = ()=> {
			this.myManager.PlayerStatusBar.UpdateValue();
		};
		popup.onCloseFinished = ()=> {
			RequestAcceptFriend(_slot);
		};
	}


}
