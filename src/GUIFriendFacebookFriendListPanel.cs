using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// List of the player's Facebook friends. A friend who plays the game but is not yet a friend here
/// can be sent a friend request from the row's status button.
/// </summary>
public class GUIFriendFacebookFriendListPanel : GUIBaseFadePanel
{
	public TweenScale noitemScaler;

	public GUISlotScrollMoveValue slotMoveVal = new GUISlotScrollMoveValue();

	public GUIScaleValue noitemScaleVal = new GUIScaleValue();

	public UIGrid mGrid;

	private UIScrollView mScrollView;

	public GameObject noteSlotPrefab;

	private GUIFacebookFriendNoteSlot[] itemSlots;

	private List<GUI_Facebook> itemList;

	private int countItems;

	/// <summary>
	/// The tweens the next slide plays: the first five slots on start, and the slots visible in the
	/// panel before closing.
	/// </summary>
	private List<TweenPosition> itemsMover = new List<TweenPosition>();

	private GUIDirection mDirection;

	public void FadeIn(List<FacebookFriend> _facebookFriends)
	{
		itemList = _facebookFriends.ConvertAll(friend => new GUI_Facebook(friend));
		mDirection = GUIDirection.Right;
		SetValueOnStart();
	}

	/// <summary>
	/// Callers refill itemsMover with GetNewMover first, so only visible slots slide out.
	/// </summary>
	public void FadeOut()
	{
		AllowClick(false);
		headTitle.FadeOut();
		PlayOnTween(false);
		btnHeadDisc.onClick = null;
		btnMainmap.onClick = null;
	}

	protected override string FadeIn(string _msg)
	{
		headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Friend_List, false);
		PlayOnTween(true);
		return _msg;
	}

	/// <summary>
	/// Only the slots visible in the scroll panel slide out.
	/// </summary>
	private void GetNewMover()
	{
		itemsMover.Clear();
		for (int i = 0; i < countItems; i++)
		{
			if (itemSlots[i].VerifyIsInVisibility(mScrollView.panel))
			{
				itemsMover.Add(itemSlots[i].Mover);
			}
		}
	}

	protected override void OnHeadDiscButtonClick()
	{
		if (myManager.FriendMainPanel != null)
		{
			GUIFriendMainmenuPanel panel = myManager.FriendMainPanel.CreateMainmenuPanel();
			onInsideCloseFinished = delegate
			{
				panel.FadeBack();
			};
		}
		GetNewMover();
		mDirection = GUIDirection.Right;
		FadeOut();
	}

	protected override void OnMainmapButtonClick()
	{
		if (myManager.FriendMainPanel != null)
		{
			onInsideCloseFinished = delegate
			{
				myManager.FriendMainPanel.OnCloseFinished(true);
			};
		}
		GetNewMover();
		mDirection = GUIDirection.Right;
		FadeOut();
	}

	public override void AllowClick(bool _isAllow)
	{
		// A destroyed panel compares equal to null in Unity, so late callbacks do nothing.
		if (this == null)
		{
			return;
		}
		for (int i = 0; i < countItems; i++)
		{
			itemSlots[i].AllowClick(_isAllow);
		}
		if (btnHeadDisc != null)
		{
			btnHeadDisc.AllowClick(_isAllow);
		}
		if (btnMainmap != null)
		{
			btnMainmap.AllowClick(_isAllow);
		}
	}

	protected override void SetValueOnStart()
	{
		base.SetValueOnStart();
		noitemScaler.transform.localScale = Vector3.zero;
		countItems = itemList.Count;
		itemsMover.Clear();
		if (countItems > 0)
		{
			mScrollView = NGUITools.FindInParents<UIScrollView>(mGrid.gameObject);
			itemSlots = new GUIFacebookFriendNoteSlot[countItems];
			float mSpace = mGrid.cellHeight;
			float mPos = mGrid.transform.localPosition.y;
			// The enum's numeric value is the x offset that slots start from before sliding to x
			// 0.
			float frmDirection = (int)mDirection;
			for (int j = 0; j < countItems; j++)
			{
				itemSlots[j] = FunctionBeta.CreatePrefab<GUIFacebookFriendNoteSlot>(noteSlotPrefab, mScrollView.transform);
				itemSlots[j].transform.localPosition = new Vector3(frmDirection, mPos, 0f);
				itemSlots[j].name = j + 1 + "_Facebook Friend Slot";
				itemSlots[j].SetValue(itemList[j]);
				itemSlots[j].onClicked = OnAddFriendClick;
				// Only the first five slots slide in.
				if (j < 5)
				{
					itemsMover.Add(itemSlots[j].Mover);
				}
				// Slots stack downward one cell apart. For example, a grid y of 0 with cellHeight
				// 100 places them at 0, -100 and -200.
				mPos -= mSpace;
			}
		}
		transform.gameObject.SetActive(true);
		StartCoroutine(WaitForDataStreaming(0.135f));
	}

	protected override IEnumerator WaitForDataStreaming(float _time)
	{
		yield return new WaitForSeconds(_time);
		FadeIn("facebook friends");
	}

	protected override void PlayOnTween(bool _isFadeIn)
	{
		// With no friends the "no friends" notice scales in and out instead of the slots.
		if (itemsMover.Count <= 0)
		{
			if (_isFadeIn)
			{
				noitemScaler.GetComponent<UILabel>().text = "\"" + Localization.Get(LocalizeRuntimeMenu.Instance.no_friend) + "\"";
			}
			PlayNoitemScaleOnTween(_isFadeIn, _isFadeIn ? new Action(OnStartFinished) : new Action(OnCloseFinished));
		}
		else
		{
			PlaySlotOnTween(_isFadeIn, mDirection, _isFadeIn ? new Action(OnStartFinished) : new Action(OnCloseFinished));
		}
	}

	protected override void PlaySlotOnTween(bool _isFadeIn, GUIDirection _direction, Action _callback = null)
	{
		EventDelegate.Callback callback = delegate
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		// The direction's numeric value is the off-screen x.
		float side = (int)_direction;
		float delay = _isFadeIn ? slotMoveVal.delayIn : slotMoveVal.delayOut;
		foreach (TweenPosition item in itemsMover)
		{
			Vector3 position = item.transform.localPosition;
			item.enabled = true;
			item.duration = _isFadeIn ? slotMoveVal.durationIn : slotMoveVal.durationOut;
			item.delay = delay;
			item.animationCurve = _isFadeIn ? slotMoveVal.curveIn : slotMoveVal.curveOut;
			// Fade-in slides from the side to x 0. Fade-out slides from the current position to
			// the side.
			item.from = _isFadeIn ? new Vector3(side, position.y, position.z) : position;
			item.to = _isFadeIn ? new Vector3(0f, position.y, position.z) : new Vector3(side, position.y, position.z);
			item.ResetToBeginning();
			// Each slot starts delaySpace later. For example, delayIn 0.1 with delaySpace 0.05
			// gives 0.1, 0.15 and 0.2.
			delay += slotMoveVal.delaySpace;
		}
		// The last slot starts last, so its end closes the whole slide.
		itemsMover[itemsMover.Count - 1].SetOnFinished(callback);
	}

	private void PlayNoitemScaleOnTween(bool _isFadeIn, Action _callback)
	{
		EventDelegate.Callback callback = delegate
		{
			_callback();
		};
		noitemScaler.enabled = true;
		noitemScaler.duration = _isFadeIn ? noitemScaleVal.durationIn : noitemScaleVal.durationOut;
		noitemScaler.delay = _isFadeIn ? noitemScaleVal.delayIn : noitemScaleVal.delayOut;
		noitemScaler.animationCurve = _isFadeIn ? noitemScaleVal.curveIn : noitemScaleVal.curveOut;
		noitemScaler.from = _isFadeIn ? noitemScaleVal.start : noitemScaleVal.end;
		noitemScaler.to = _isFadeIn ? noitemScaleVal.end : noitemScaleVal.start;
		noitemScaler.ResetToBeginning();
		noitemScaler.SetOnFinished(callback);
	}

	protected override void OnStartFinished()
	{
		StartCoroutine(FFPS_Finished());
	}

	protected override IEnumerator FFPS_Finished()
	{
		yield return new WaitForEndOfFrame();
		if (countItems > 0)
		{
			foreach (GUIFacebookFriendNoteSlot slot in itemSlots)
			{
				// Slots join the grid only after the slide, so Reposition lays them out without
				// fighting the position tweens.
				slot.transform.parent = mGrid.transform;
			}
			mGrid.Reposition();
			mScrollView.UpdateScrollbars(true);
			myManager.AddDragScrollView(mScrollView);
		}
		// Buttons are wired only once the slide ends and are cleared in FadeOut, so they cannot
		// fire mid-transition.
		btnHeadDisc.onClick = OnHeadDiscButtonClick;
		btnMainmap.onClick = OnMainmapButtonClick;
		AllowClick(true);
		if (onStartFinished != null)
		{
			onStartFinished();
		}
	}

	protected override void OnCloseFinished()
	{
		if (onInsideCloseFinished != null)
		{
			onInsideCloseFinished();
		}
		// Destroy takes effect at the end of the frame, so onCloseFinished still runs after it.
		Destroy(gameObject);
		if (onCloseFinished != null)
		{
			onCloseFinished();
		}
	}

	private void OnAddFriendClick(GUIFacebookFriendNoteSlot _slot)
	{
		// Clicks stay off until the request succeeds or its error popup is cancelled.
		AllowClick(false);
		mySound.OkPlaySound(true);
		_slot.PlayButtonScaleOnTween(delegate
		{
			RequestAddFriend(_slot);
		});
	}

	/// <summary>
	/// On an error, OK sends the request again and Cancel only gives the clicks back.
	/// </summary>
	private void RequestAddFriend(GUIFacebookFriendNoteSlot _slot)
	{
		GUIEvolutionLoading loadingBox = myManager.CreateLoadingBox();
		// float.MaxValue keeps the box up until the response calls FadeOut.
		loadingBox.FadeIn(float.MaxValue, false, null);
		DynamicSingleton<DataManager>.Instance.SendFriendRequest(_slot.Value.UserId, delegate(string error, FriendOperationResponse response)
		{
			loadingBox.FadeOut();
			if (error != null)
			{
				PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1);
				msg.HeaderLabel = error;
				msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
				msg.onSelected = delegate(bool ok)
				{
					// The retry or release waits until the popup has finished closing.
					msg.onClosed = delegate
					{
						if (ok)
						{
							RequestAddFriend(_slot);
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
				// The row's status button now shows that the request was sent.
				_slot.Status = GUI_Facebook_Status.Request_Sent;
				AllowClick(true);
			}
		});
	}
}
