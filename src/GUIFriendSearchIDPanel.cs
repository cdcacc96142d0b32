using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// Gui friend search id panel.
/// </summary>
public class GUIFriendSearchIDPanel : GUIBaseFadePanel
{
	#region setting
	/// <summary>
	/// The main moved.
	/// </summary>
	public TweenPosition mainMoved;
	/// <summary>
	/// The main scaler.
	/// </summary>
	public TweenScale mainScaler;
	/// <summary>
	/// The blur alpha.
	/// </summary>
	public TweenAlpha blurAlpha;
	/// <summary>
	/// The confirm grid moved.
	/// </summary>
	public TweenPosition confirmGridMoved;
	/// <summary>
	/// The input box moved.
	/// </summary>
	public TweenPosition inputBoxMoved;
	/// <summary>
	/// The pad number scaled.
	/// </summary>
	public TweenScale padNumberScaled;
	/// <summary>
	/// The main move value.
	/// </summary>
	public GUIMultiDirectionMoveValue mainMoveVal;
	/// <summary>
	/// The blur alpha value.
	/// </summary>
	public GUIAlphaValue blurAlphaVal;
	/// <summary>
	/// The pad value.
	/// </summary>
	public InnerOpenPadValue padValue;
	/// <summary>
	/// The main scale value.
	/// </summary>
	public GUIScaleValue mainScaleVal;
	#endregion setting

	/// <summary>
	/// The your identifier label.
	/// </summary>
	public UILabel yourIdLabel;
	/// <summary>
	/// The enter friend label.
	/// </summary>
	public UILabel enterFriendLabel;
	/// <summary>
	/// The buttons number.
	/// </summary>
	public GUIButtonInputIdNumberShare[] buttonsInput;
	/// <summary>
	/// The button confirm.
	/// </summary>
	public GUIOnMouse2dArea btnConfirm;
	/// <summary>
	/// The button cancel.
	/// </summary>
	public GUIOnMouse2dArea btnCancel;
	/// <summary>
	/// The button friend identifier bar.
	/// </summary>
	public GUIOnButtonItemSelected btnFriendIdBar;

	#region unity inspector
	/// <summary>
	/// Fades this instance in.
	/// </summary>
	public void FadeIn()
	{
		// FadeIn and FadeBack both reset the panel in the same way, so the entered ID is kept
		// across a fade back.
		SetValueOnStart();
	}
	/// <summary>
	/// Fades this instance back in.
	/// </summary>
	public void FadeBack()
	{
		SetValueOnStart();
	}
	/// <summary>
	/// Fades this instance out.
	/// </summary>
	public void FadeOut()
	{
		AllowClick(false);
		// Header callbacks are removed before fading out so a second tap cannot start another
		// close or another navigation.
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
	#endregion unity inspector
	#region panel function
	/// <summary>
	/// Fades the in.
	/// </summary>
	/// <param name="_msg">M sg.</param>
	protected override string FadeIn(string _msg)
	{
		headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Search_Id);
		PlayOnTween(true);
		return _msg;
	}
	/// <summary>
	/// Ons the head disc button click.
	/// </summary>
	protected override void OnHeadDiscButtonClick()
	{
		// Cleared at once so a repeated tap cannot create a second main menu panel.
		btnHeadDisc.onClick = null;
		if (myManager.FriendMainPanel != null)
		{
			GUIFriendMainmenuPanel _mainmenu = myManager.FriendMainPanel.CreateMainmenuPanel();
			// The main menu panel is created now, but FadeBack runs only after this panel has
			// finished closing, so the two animations do not overlap.
			onInsideCloseFinished = delegate
			{
				_mainmenu.FadeBack();
			};
		}
		FadeOut();
	}
	/// <summary>
	/// Ons the mainmap button click.
	/// </summary>
	protected override void OnMainmapButtonClick()
	{
		// Only the head-disc handler is cleared here; FadeOut clears both handlers anyway.
		btnHeadDisc.onClick = null;
		if (myManager.FriendMainPanel != null)
		{
			onInsideCloseFinished = delegate
			{
				myManager.FriendMainPanel.OnCloseFinished(true);
			};
		}
		FadeOut();
	}
	/// <summary>
	/// Allows the click.
	/// </summary>
	/// <param name="_isAllow">If set to <c>true</c> is allow.</param>
	public override void AllowClick(bool _isAllow)
	{
		// Check Null
		if (this == null) { return; }
		// Check
		foreach (GUIButtonInputIdNumberShare mBtn in buttonsInput)
		{
			mBtn.AllowClick(_isAllow);
		}
		if (btnHeadDisc != null)
		{
			btnHeadDisc.AllowClick(_isAllow);
		}
		if (btnMainmap != null)
		{
			btnMainmap.AllowClick(_isAllow);
		}
		btnCancel.AllowClick(_isAllow);
		btnFriendIdBar.AllowClick(_isAllow);
		// While the ID is incomplete or equals the player's own, confirm stays disabled even when
		// the rest of the panel is re-enabled; calling AllowClick(true) must not bypass the lock.
		if (isLockedConfirm)
		{
			btnConfirm.AllowClick(false);
		}
		else
		{
			btnConfirm.AllowClick(_isAllow);
		}
	}
	#endregion panel function

	#region member
	/// <summary>
	/// The is pad input displaying.
	/// </summary>
	private bool isPadInputDisplaying = false;
	/// <summary>
	/// The confirm sprite.
	/// </summary>
	private UISprite confirmSprite;
	/// <summary>
	/// The is on pad number.
	/// </summary>
	private bool isOnPadNumber = false;
	/// <summary>
	/// The is to be searching.
	/// </summary>
	private bool isToBeSearching = false;
	/// <summary>
	/// The on close to search finished.
	/// </summary>
	private Action onCloseToSearchFinished;
	/// <summary>
	/// The my identifier.
	/// </summary>
	private string myID = string.Empty;
	/// <summary>
	/// The sub identifier.
	/// </summary>
	private string subID = string.Empty;
	/// <summary>
	/// The is locked confirm.
	/// </summary>
	private bool isLockedConfirm = true;
	#endregion member

	#region defind function
	/// <summary>
	/// Gets the friend identifier.
	/// </summary>
	/// <value>The friend identifier.</value>
	public string FriendID
	{
		get { return subID; }
	}
	protected override void SetValueOnStart()
	{
		base.SetValueOnStart();
		// Set Data
		myID = Player.Instance.UserId;
		// subID is shown raw here, without dashes, while every later edit shows it through
		// InsertDash.
		enterFriendLabel.text = subID;
		// Set Position
		confirmGridMoved.transform.localPosition = padValue.confirmStartPosition;
		// The pad and the main window begin at zero scale, and the blur begins fully transparent,
		// so nothing is visible until the delayed fade-in runs.
		padNumberScaled.transform.localScale = Vector3.zero;
		blurAlpha.GetComponent<UITexture>().alpha = 0;
		mainScaler.transform.localScale = Vector3.zero;
		//Set Text
		yourIdLabel.text = InsertDash(myID);
		// Button Set Value
		foreach (GUIButtonInputIdNumberShare mBtn in buttonsInput)
		{
			mBtn.SetValueOnButton();
			mBtn.onClicked = OnInputNumberClick;
		}
		// Set Value
		SetValueOn2dButton();
		btnFriendIdBar.onClick = OnFriendInputBarClick;
		// Active GameObject
		transform.gameObject.SetActive(true);
		// Coroutine
		StartCoroutine(WaitForDataStreaming(0.19f));
	}
	/// <summary>
	/// Waits for data streaming.
	/// </summary>
	/// <returns>The for data streaming.</returns>
	/// <param name="_time">_time.</param>
	protected override IEnumerator WaitForDataStreaming(float _time)
	{
		// Wait for end of time
		yield return new WaitForSeconds(_time);
		// Go to fade in
		FadeIn("edit..03/07/58");
	}
	/// <summary>
	/// Inserts the dash.
	/// </summary>
	/// <returns>The dash.</returns>
	/// <param name="_text">_text.</param>
	private string InsertDash(string _text)
	{
		string _result = string.Empty;
		// Condition Insert
		if (_text.Length < 4)
		{
			// Fewer than four digits show as typed, so an empty ID gives an empty label.
			_result =  _text;
		}
		else if (_text.Length >= 4 && _text.Length < 7)
		{
			// Four to six digits get one dash after the third, e.g. "12345" becomes "123-45".
			_result = _text.Insert(3, "-");
		}
		else
		{
			// For nine digits, e.g. "123456789", the first insert gives "123-456789" and the
			// second, at index 7 of that new string, gives "123-456-789"; both indices count the
			// dash already added.
			_result = _text.Insert(3, "-").Insert(7, "-");
		}
		return _result;
	}
	/// <summary>
	/// Sets the value on2d button.
	/// </summary>
	private void SetValueOn2dButton()
	{
		// Confirm Button Up
		btnConfirm.onMouseDownInArea = delegate
		{
			confirmSprite.color = Color.gray;
		};
		btnConfirm.onMouseDownOutSideArea = delegate
		{
			confirmSprite.color = Color.white;
		};
		btnConfirm.onMouseUp = delegate
		{
			confirmSprite.color = Color.white;
		};
		btnConfirm.onMouseUpInArea = OnSearchButtonClick;
		// Cancel Button Up
		UISprite cancelSprite = btnCancel.GetComponent<UISprite>();
		btnCancel.onMouseDownInArea = delegate
		{
			cancelSprite.color = Color.gray;
		};
		btnCancel.onMouseDownOutSideArea = delegate
		{
			cancelSprite.color = Color.white;
		};
		btnCancel.onMouseUp = delegate
		{
			cancelSprite.color = Color.white;
		};
		btnCancel.onMouseUpInArea = OnCancelButtonClick;
		// Lock Confirm button
		LockConfirmButton();
	}
	/// <summary>
	/// Locks the confirm button.
	/// </summary>
	private void LockConfirmButton()
	{
		if (confirmSprite == null)
		{
			confirmSprite = btnConfirm.GetComponent<UISprite>();
		}
		confirmSprite.color = Color.gray;
		isLockedConfirm = true;
	}
	/// <summary>
	/// Uns the locked confirm button.
	/// </summary>
	private void UnLockedConfirmButton()
	{
		if (confirmSprite == null)
		{
			confirmSprite = btnConfirm.GetComponent<UISprite>();
		}
		confirmSprite.color = Color.white;
		isLockedConfirm = false;
	}
	/// <summary>
	/// Plaies the on tween.
	/// </summary>
	/// <param name="_isFadeIn">If set to <c>true</c> is fade in.</param>
	protected override void PlayOnTween(bool _isFadeIn)
	{
		// The scale tween's finish callback drives the panel lifecycle: fading in leads to
		// OnStartFinished, which enables input, and fading out leads to OnCloseFinished, which
		// destroys this object.
		PlayMainScaleOnTween(_isFadeIn, _isFadeIn ? (Action)OnStartFinished : OnCloseFinished);
	}
	/// <summary>
	/// Plaies the main move on tween.
	/// </summary>
	/// <param name="_isFadeIn">If set to <c>true</c> is fade in.</param>
	/// <param name="_direction">_direction.</param>
	/// <param name="_callback">_callback.</param>
	private void PlayMainMoveOnTween(bool _isFadeIn, GUIDirection _direction, Action _callback = null)
	{
		// Handlers from an earlier play are cleared first; otherwise a previous callback would
		// also fire when this tween ends.
		if (mainMoved.onFinished.Count > 0)
		{
			mainMoved.onFinished.Clear();
		}
		
		EventDelegate.Callback _event = new EventDelegate.Callback(() =>
		{
			if (_callback != null)
			{
				_callback();
			}
		});
		Vector3 _direc = GetMainDirection(_direction);
		PlayBlurAlphaOnTween(_isFadeIn);
		if (_isFadeIn)
		{
			mainMoved.enabled = true;
			mainMoved.duration = mainMoveVal.durationIn;
			mainMoved.delay = mainMoveVal.delayIn;
			mainMoved.animationCurve = mainMoveVal.curveIn;
			mainMoved.from = _direc;
			mainMoved.to = mainMoveVal.center;
			mainMoved.ResetToBeginning();
		}
		else
		{
			mainMoved.enabled = true;
			mainMoved.duration = mainMoveVal.durationIn;
			mainMoved.delay = mainMoveVal.delayIn;
			mainMoved.animationCurve = mainMoveVal.curveIn;
			mainMoved.from = mainMoveVal.center;
			mainMoved.to = _direc;
			mainMoved.ResetToBeginning();
		}
		mainMoved.AddOnFinished(_event);
	}
	/// <summary>
	/// Gets the main direction.
	/// </summary>
	/// <returns>The main direction.</returns>
	/// <param name="_direction">_direction.</param>
	private Vector3 GetMainDirection(GUIDirection _direction)
	{
		Vector3 _direct = mainMoveVal.right;	
		switch (_direction)
		{
			case GUIDirection.Left:
				_direct = mainMoveVal.left;
				break;
			case GUIDirection.Center:
				_direct = mainMoveVal.center;
				break;
			case GUIDirection.Right:
				_direct = mainMoveVal.right;
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}
		return _direct;
	}
	/// <summary>
	/// Plaies the main scale on tween.
	/// </summary>
	/// <param name="_isFadeIn">If set to <c>true</c> is fade in.</param>
	/// <param name="_callback">_callback.</param>
	private void PlayMainScaleOnTween(bool _isFadeIn, Action _callback = null)
	{
		// Cleared for the same reason, so that opening and closing callbacks never both run on the
		// same finish.
		if (mainScaler.onFinished.Count > 0)
		{
			mainScaler.onFinished.Clear();
		}
		EventDelegate.Callback _event = new EventDelegate.Callback(() =>
		{
			if (_callback != null)
			{
				_callback();
			}
		});
		PlayBlurAlphaOnTween(_isFadeIn);
		if (_isFadeIn)
		{
			mainScaler.duration = mainScaleVal.durationIn;
			mainScaler.delay = mainScaleVal.delayIn;
			mainScaler.animationCurve = mainScaleVal.curveIn;
			mainScaler.from = mainScaleVal.start;
			mainScaler.to = Vector3.one;
			mainScaler.enabled = true;
			mainScaler.ResetToBeginning();
		}
		else
		{
			mainScaler.duration = mainScaleVal.durationOut;
			mainScaler.delay = mainScaleVal.delayOut;
			mainScaler.animationCurve = mainScaleVal.curveOut;
			mainScaler.from = Vector3.one;
			mainScaler.to = mainScaleVal.end;
			mainScaler.enabled = true;
			mainScaler.ResetToBeginning();
		}
		mainScaler.AddOnFinished(_event);
	}
	/// <summary>
	/// Plaies the blur alpha on tween.
	/// </summary>
	/// <param name="_isFadeIn">If set to <c>true</c> is fade in.</param>
	private void PlayBlurAlphaOnTween(bool _isFadeIn)
	{
		if (_isFadeIn)
		{
			blurAlpha.enabled = true;
			blurAlpha.duration = blurAlphaVal.durationIn;
			blurAlpha.delay = blurAlphaVal.delayIn;
			blurAlpha.animationCurve = blurAlphaVal.curveIn;
			blurAlpha.from = blurAlphaVal.start;
			blurAlpha.to = blurAlphaVal.end;
			blurAlpha.ResetToBeginning();
		}
		else
		{
			blurAlpha.enabled = true;
			blurAlpha.duration = blurAlphaVal.durationOut;
			blurAlpha.delay = blurAlphaVal.delayOut;
			blurAlpha.animationCurve = blurAlphaVal.curveOut;
			blurAlpha.from = blurAlphaVal.end;
			blurAlpha.to = blurAlphaVal.start;
			blurAlpha.ResetToBeginning();
		}
	}
	/// <summary>
	/// Plaies the open pad tween.
	/// </summary>
	/// <param name="_isOpen">If set to <c>true</c> is open.</param>
	/// <param name="_callback">_callback.</param>
	private void PlayOpenPadTween(bool _isOpen, Action _callback = null)
	{
		// Clears any earlier open or close callback so that only this call's callback re-enables
		// clicks.
		if (padNumberScaled.onFinished.Count > 0)
		{
			padNumberScaled.onFinished.Clear();
		}
		EventDelegate.Callback _event = new EventDelegate.Callback(() =>
		{
			if (_callback != null)
			{
				_callback();
			}
		});
		if (_isOpen)
		{
			if (!padNumberScaled.gameObject.activeSelf)
			{
				padNumberScaled.gameObject.SetActive(true);
			}
			padNumberScaled.enabled = true;
			padNumberScaled.duration = padValue.durationIn;
			padNumberScaled.delay = padValue.delayIn;
			padNumberScaled.animationCurve = padValue.curveIn;
			padNumberScaled.from = Vector3.zero;
			padNumberScaled.to = Vector3.one;
			padNumberScaled.ResetToBeginning();
			inputBoxMoved.enabled = true;
			inputBoxMoved.duration = padValue.durationIn;
			inputBoxMoved.delay = padValue.delayIn;
			inputBoxMoved.animationCurve = padValue.curveIn;
			inputBoxMoved.from = padValue.inputStartPosition;
			inputBoxMoved.to = padValue.inputToPosition;
			inputBoxMoved.ResetToBeginning();
			confirmGridMoved.enabled = true;
			confirmGridMoved.duration = padValue.durationIn;
			confirmGridMoved.delay = padValue.delayIn;
			confirmGridMoved.animationCurve = padValue.curveIn;
			confirmGridMoved.from = padValue.confirmStartPosition;
			confirmGridMoved.to = padValue.confirmToPosition;
			confirmGridMoved.ResetToBeginning();
		}
		else
		{
			padNumberScaled.enabled = true;
			padNumberScaled.duration = padValue.durationOut;
			padNumberScaled.delay = padValue.delayOut;
			padNumberScaled.animationCurve = padValue.curveOut;
			padNumberScaled.from = Vector3.one;
			padNumberScaled.to = Vector3.zero;
			padNumberScaled.ResetToBeginning();
			inputBoxMoved.enabled = true;
			inputBoxMoved.duration = padValue.durationOut;
			inputBoxMoved.delay = padValue.delayOut;
			inputBoxMoved.animationCurve = padValue.curveOut;
			inputBoxMoved.from = padValue.inputToPosition;
			inputBoxMoved.to = padValue.inputStartPosition;
			inputBoxMoved.ResetToBeginning();
			confirmGridMoved.enabled = true;
			confirmGridMoved.duration = padValue.durationOut;
			confirmGridMoved.delay = padValue.delayOut;
			confirmGridMoved.animationCurve = padValue.curveOut;
			confirmGridMoved.from = padValue.confirmToPosition;
			confirmGridMoved.to = padValue.confirmStartPosition;
			confirmGridMoved.ResetToBeginning();
		}
		// Only the pad scale tween reports completion; the input box and confirm grid tweens use
		// the same durations and delays, so they are expected to end together.
		padNumberScaled.AddOnFinished(_event);
	}
	/// <summary>
	/// Ons the start finished.
	/// </summary>
	protected override void OnStartFinished()
	{
		StartCoroutine(FFPS_Finished());
	}
	/// <summary>
	/// Ff the f_ finished.
	/// </summary>
	/// <returns>The f_ finished.</returns>
	protected override IEnumerator FFPS_Finished()
	{
		// Waits one frame after the tween before wiring the header buttons and enabling clicks, so
		// a tap during the opening animation is not taken.
		yield return new WaitForEndOfFrame();
		btnHeadDisc.onClick = OnHeadDiscButtonClick;
		btnMainmap.onClick = OnMainmapButtonClick;
		// On Start Finish
		if (onStartFinished != null)
		{
			onStartFinished();
		}
		AllowClick(true);
	}
	/// <summary>
	/// Ons the close finished.
	/// </summary>
	protected override void OnCloseFinished()
	{
		// On Close Finish
		if (onCloseFinished != null)
		{
			onCloseFinished();
		}
		// Inside Close Finish
		if (onInsideCloseFinished != null)
		{
			onInsideCloseFinished();
		}
		// Both callbacks run before Destroy, so anything they do on this panel still happens while
		// the object exists.
		Destroy(gameObject);
	}
	/// <summary>
	/// Raises the friend input bar click event.
	/// </summary>
	private void OnFriendInputBarClick()
	{
		// Clicks stay off during the pad animation and come back only in the tween callback.
		AllowClick(false);
		// Value
		if (!isPadInputDisplaying)
		{
			// Sound
			mySound.OkPlaySound();
			// Action
			PlayOpenPadTween(true, delegate
			{
				AllowClick(true);
			});
		}
		else
		{
			// Sound
			mySound.CancelPlaySound();
			// Action
			PlayOpenPadTween(false, delegate
			{
				AllowClick(true);
			});
		}
		// change value
		isPadInputDisplaying = !isPadInputDisplaying;
	}
	/// <summary>
	/// Raises the input number click event.
	/// </summary>
	/// <param name="_type">_type.</param>
	/// <param name="_number">_number.</param>
	private void OnInputNumberClick(GUIButtonInputIdNumberShare.ButtonType _type, int _number)
	{
		// Both handled cases turn clicks back on right away; any other button type throws and
		// leaves the panel locked.
		AllowClick(false);
		switch (_type)
		{
			case GUIButtonInputIdNumberShare.ButtonType.Number:
				// Sound
				mySound.OkPlaySound();
				OnNumberInput(_number);
				AllowClick(true);
				break;
			case GUIButtonInputIdNumberShare.ButtonType.BackSpace:
				// Sound
				mySound.CancelPlaySound();
				OnBackSpaceInput();
				AllowClick(true);
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}
	}
	/// <summary>
	/// Raises the number input event.
	/// </summary>
	/// <param name="_number">_number.</param>
	private void OnNumberInput(int _number)
	{
		// Check numbere input
		if (subID.Length < 9)
		{
			// Add number input
			subID = subID + _number;
			// Show on label
			enterFriendLabel.text = InsertDash(subID);
		}
		// Verify Search Button
		VerifySearchingButton();
	}
	/// <summary>
	/// Raises the back space input event.
	/// </summary>
	private void OnBackSpaceInput()
	{
		// Check numbere input
		if (subID.Length > 0)
		{
			// Remove last number input
			subID = subID.Remove(subID.Length - 1);
			// Show on label
			enterFriendLabel.text = InsertDash(subID);
		}
		// Verify Search Button
		VerifySearchingButton();
	}
	/// <summary>
	/// Verifies the searching button.
	/// </summary>
	private void VerifySearchingButton()
	{
		// Search unlocks only at nine digits or more, and never for the player's own ID;
		// OnNumberInput stops at nine, so in practice this means exactly nine.
		if (subID.Length >= 9 && !subID.Equals(myID))
		{
			UnLockedConfirmButton();
		}
		else
		{
			LockConfirmButton();
		}
	}
	/// <summary>
	/// Raises the search button click event.
	/// </summary>
	private void OnSearchButtonClick()
	{
		AllowClick(false);
		// Sound OK
		mySound.OkPlaySound();
		// Request
		RequestFriendSearch();
	}
	/// <summary>
	/// Raises the cancel button click event.
	/// </summary>
	private void OnCancelButtonClick()
	{
		AllowClick(false);
		// Sound CANCEL
		mySound.CancelPlaySound();
		// Cancel
		OnHeadDiscButtonClick();
	}
	/// <summary>
	/// Requests the friend search.
	/// </summary>
	private void RequestFriendSearch()
	{
		// This only logs the current friend list, and its result does not affect the search.
		var _friends = DataManager.Instance.Friends;
		Debug.Log("My Friend Count :" + _friends.Count);
		foreach(var item in _friends)
		{
			Debug.Log("- " + item.username);
		}
		AllowClick(false);
		GUIEvolutionLoading _loadingBox = myManager.CreateLoadingBox();
		// The loading box is given an unlimited duration, so every path of the callback has to
		// fade it out.
		_loadingBox.FadeIn(float.MaxValue);
		DataManager.Instance.FindUser(subID, (error, mFriend) =>
		{
			if (error != null)
			{
				_loadingBox.FadeOut();
				PopupWindow _msgPop = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, scaleTransfrom: true);
				_msgPop.HeaderLabel = error;
				_msgPop.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
				// onClosed is set inside onSelected, so the retry or the re-enable runs only after
				// the popup has fully closed.
				_msgPop.onSelected = delegate(bool ok)
				{
					_msgPop.onClosed = delegate
					{
						if (ok)
						{
							// Loby
							RequestFriendSearch();
						}
						else
						{
							AllowClick(true);
						}
					};
				};
			}
			else
			{
				if (mFriend == null)
				{
					// Loby
					_loadingBox.FadeOut();
					var _popup = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_ONLY, scaleTransfrom: true);
					_popup.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.friend_not_found_head);
					_popup.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.friend_not_found_text);
					_popup.onClosed = delegate
					{
						AllowClick(true);
					};
				}
				else if (mFriend.shared != null)
				{
					// When the friend has a shared character, the loading box stays up until its
					// sprite has been fetched; a friend without one opens with a null image.
					SpriteProviderFactory.Instance.GetSpriteProvider(new List<Character>() { mFriend.shared }, 
						img =>
						{
							_loadingBox.FadeOut();
							OpenFrindDisplayPanel(mFriend, img.GetSprite(mFriend.shared));
						});
				}
				else
				{
					_loadingBox.FadeOut();
					OpenFrindDisplayPanel(mFriend, null);
				}
			}
		});
	}
	/// <summary>
	/// Opens the frind display panel.
	/// </summary>
	private void OpenFrindDisplayPanel(FriendData _friend, Sprite _image)
	{
		GUIFriendMsgDisplayPanel _msgDisplay = myManager.FriendMainPanel.CreateMsgFriendPanel();
		_msgDisplay.FadeIn(_friend, _image, true);
		// Add and Remove open a confirmation popup while the profile panel fades out. Their
		// follow-up request or re-enable happens from that popup's close, not from the profile
		// panel's.
		_msgDisplay.onSelected = delegate (bool _ok, GUIFriendMsgDisplayPanel.MenuTypes _type)
		{
			if (_ok)
			{
				if (_type == GUIFriendMsgDisplayPanel.MenuTypes.AddFriend)
				{
					PopupWindow _msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, scaleTransfrom: true);
					_msg.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.add_friend_conf_head);
					_msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.add_friend_conf_text).Replace("{name}", _friend.username);
					_msg.onSelected = delegate(bool _adok)
					{
						_msg.onClosed = delegate
						{
							if (_adok)
							{
								RequestAddFriend(_friend);
							}
							else
							{
								AllowClick(true);
							}
						};
					};
				}
				if (_type == GUIFriendMsgDisplayPanel.MenuTypes.Remove)
				{
					PopupWindow _msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, scaleTransfrom: true);
					_msg.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.remove_friend_conf_head);
					_msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.remove_friend_conf_text).Replace("{name}", _friend.username);
					_msg.onSelected = delegate(bool _adok)
					{
						_msg.onClosed = delegate
						{
							if (_adok)
							{
								RequestRemoveFriend(_friend);
							}
							else
							{
								AllowClick(true);
							}
						};
					};
				}
				// Only Cancel turns clicks back on when the profile panel's close finishes; Add
				// and Remove leave that to their popups.
				if (_type == GUIFriendMsgDisplayPanel.MenuTypes.Cancel)
				{
					_msgDisplay.onCloseFinished = delegate
					{
						AllowClick(true);
					};
				}
				// Fade Out
				_msgDisplay.FadeOut();
			}
			else
			{
				// When the player declines, the callback is only registered and FadeOut is not
				// called from here.
				_msgDisplay.onCloseFinished = delegate
				{
					AllowClick(true);
				};
			}		
		};
	}
	/// <summary>
	/// Requests the add friend.
	/// </summary>
	/// <param name="_friend">_friend.</param>
	private void RequestAddFriend(FriendData _friend)
	{
		GUIEvolutionLoading _loadingBox = myManager.CreateLoadingBox();
		_loadingBox.FadeIn(float.MaxValue);
		DataManager.Instance.SendFriendRequest(_friend, (_error, _res) =>
		{
			_loadingBox.FadeOut();
			if (_error != null)
			{
				PopupWindow _msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, scaleTransfrom: true);
				_msg.HeaderLabel = _error;
				_msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
				_msg.onSelected = delegate(bool _ok)
				{
					_msg.onClosed = delegate
					{
						if (_ok)
						{
							// Loby
							RequestAddFriend(_friend);
						}
						else
						{
							AllowClick(true);
						}
					};
				};
			}
			else
			{
				PopupWindow _msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_ONLY, scaleTransfrom: true);
				_msg.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.add_friend_success_head);
				_msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.add_friend_success_text).Replace("{name}", _friend.username);
				_msg.onClosed = delegate
				{
					// The full-list check runs after the success popup closes, so the friend
					// request has already been sent when the extension is offered.
					OnAddFriendRespond(_friend, _res);
				};
			}
		});
	}
	/// <summary>
	/// Ons the add friend respond.
	/// </summary>
	/// <param name="_friend">_friend.</param>
	/// <param name="_res">_res.</param>
	private void OnAddFriendRespond(FriendData _friend, FriendOperationResponse _res)
	{
		// Full Slot
		if (_res.MyFriendIsFull)
		{
			// Price and size are read once and used both in the message and in the diamond check,
			// so what is shown is what is compared.
			int _price = DataManager.Instance.ExtendLimitFriendsNumberPrice;
			int _unit = DataManager.Instance.ExtendLimitFriendsNumberSize;
			PopupWindow _msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, scaleTransfrom: true);
			_msg.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.my_friend_full_head);
			// The "#,0" format adds group separators with no decimals, e.g. 1500 becomes "1,500"
			// in an invariant-style culture.
			_msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.my_friend_full_add_text)
				.Replace("{price}", _price.ToString("#,0"))
				.Replace("{unit}", _unit.ToString("#,0"));
			_msg.onSelected = delegate (bool ok)
			{
				_msg.onClosed = delegate
				{
					if (ok)
					{
						// Not Enough
						if (_price > Player.Instance.Diamonds)
						{
							// Reassigns the captured _msg; the outer popup has already closed by
							// this point.
							_msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, scaleTransfrom: true);
							_msg.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.ms_not_head);
							_msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.ms_not_text);
							_msg.onSelected = delegate(bool _ok)
							{
								_msg.onClosed = delegate
								{
									if (_ok)
									{
										OpenMelodainStoneShop();
									}
									else
									{
										AllowClick(true);
									}
								};
							};
						}
						// Enough
						else
						{
							// Extend Friend Slot
							RequestExtendFriendSlot();
						}
					}
					else
					{
						AllowClick(true);
					}
				};
			};
		}
		// Slot Free
		else
		{
			AllowClick(true);
		}
	}
	/// <summary>
	/// Requests the remove friend.
	/// </summary>
	/// <param name="_friend">_friend.</param>
	private void RequestRemoveFriend(FriendData _friend)
	{
		GUIEvolutionLoading _loadingBox = myManager.CreateLoadingBox();
		_loadingBox.FadeIn(float.MaxValue);
		DataManager.Instance.RemoveFriend(_friend, (_error, _respond) =>
		{
			_loadingBox.FadeOut();
			if (_error != null)
			{
				PopupWindow _msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, scaleTransfrom: true);
				_msg.HeaderLabel = _error;
				_msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
				_msg.onSelected = delegate(bool _ok)
				{
					_msg.onClosed = delegate
					{
						if (_ok)
						{
							// Loby
							RequestRemoveFriend(_friend);
						}
						else
						{
							AllowClick(true);
						}
					};
				};
			}
			else
			{
				PopupWindow _msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_ONLY, scaleTransfrom: true);
				_msg.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.remove_friend_success_head);
				// The success text is built from the header key and then has {name} replaced.
				_msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.remove_friend_success_head).Replace("{name}", _friend.username);
				_msg.onClosed = delegate
				{
					AllowClick(true);
				};
			}
		});
	}
	/// <summary>
	/// Requests the extend friend slot.
	/// </summary>
	private void RequestExtendFriendSlot()
	{
		GUIEvolutionLoading _loadingBox = myManager.CreateLoadingBox();
		_loadingBox.FadeIn(float.MaxValue);
		DataManager.Instance.ExtendLimitFriendsNumber(error =>
		{
			_loadingBox.FadeOut();
			if (error != null)
			{
				PopupWindow _msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, scaleTransfrom: true);
				_msg.HeaderLabel = error;
				_msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
				_msg.onSelected = delegate(bool ok)
				{
					_msg.onClosed = delegate
					{
						if (ok)
						{
							// Loby
							RequestExtendFriendSlot();
						}
						else
						{
							AllowClick(true);
						}
					};
				};
			}
			else
			{
				// Reset Gui
				myManager.PlayerStatusBar.UpdateValue();
				// Reset GUI
				headTitle.UpdateFriendWeight();
				AllowClick(true);
			}
		});
	}
	/// <summary>
	/// Opens the melodain stone shop.
	/// </summary>
	private void OpenMelodainStoneShop()
	{
		MelodianStoneShop _shop = MelodianStoneShop.Show(NGUITools.GetRoot(gameObject), true);
		_shop.onBuySuccess = delegate
		{
			myManager.PlayerStatusBar.UpdateValue();
		};
		// Clicks return only when the shop closes, not on purchase; a purchase just refreshes the
		// status bar, and the extension is not retried automatically.
		_shop.onCloseFinished = delegate
		{
			AllowClick(true);
		};
	}
	#endregion defind function

	/// <summary>
	/// Inner open pad value.
	/// </summary>
	[Serializable]
	public class InnerOpenPadValue
	{
		/// <summary>
		/// Start and To positions are swapped when the pad closes; SetValueOnStart places the
		/// confirm grid at confirmStartPosition, so the pad begins closed.
		/// </summary>
		public Vector3 inputStartPosition;
		public Vector3 inputToPosition;
		public Vector3 confirmStartPosition;
		public Vector3 confirmToPosition;
		public float durationIn;
		public float durationOut;
		public AnimationCurve curveIn;
		public AnimationCurve curveOut;
		public float delayIn;
		public float delayOut;
	}
}
