/*
 * Shows a scrollable list of friend slots that slide in from the side, and lets the player open a
 * friend's message panel, remove a friend, open a profile card or re-sort the list. FadeIn or
 * FadeBack stores the friends and calls SetValueOnStart, which builds one slot per friend once the
 * sprite provider answers. After a short wait it plays the slide-in tweens. When they finish,
 * FFPS_Finished moves the slots into the grid and turns on input. Clicks stay disabled while any
 * tween, popup or sub-panel is running, and are re-enabled from that step's completion callback.
 * Closing slides the visible slots out and then destroys the panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ----- Class for <see cref="GUIFriendGameFriendListPanel"/> -----
/// </summary>

public class GUIFriendGameFriendListPanel : GUIBaseFadePanel
{
	/// <summary>
	/// Timing for the upward slide that closes the gap after a friend is removed; the curve maps
	/// normalized time 0..1 to the fraction of the one-row distance covered.
	/// </summary>
	[Serializable]
	public class InnerAfterRemovedValue
	{
		public float delay;

		public float duration = 1f;

		public AnimationCurve curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
	}

	/// <summary>
	/// Caps how many slots get a slide-in tween on the first open, so only the top rows animate.
	/// </summary>
	private const int MAX_MOVER = 5;

	public TweenPosition sortMover;

	public TweenScale noitemScaler;

	public GUIMultiDirectionMoveValue mainMoveVal;

	public GUIMoveValue sortMoveVal;

	public GUISlotScrollMoveValue slotMoveVal;

	public GUIScaleValue noitemScaleVal;

	public InnerAfterRemovedValue removedVal;

	public UIGrid mGrid;

	private UIScrollView mScrollView;

	public UIPanel view;

	private UILabel mNoitemLabel;

	public GameObject noteSlotPrefab;

	private GUIFriendListNoteSlot[] itemSlots;

	/// <summary>
	/// Number of friends passed in, which is also the length of itemSlots; zero means itemSlots and
	/// mScrollView were never set, so every loop over slots is guarded by it.
	/// </summary>
	private int countItems;

	private List<FriendData> itemList;

	/// <summary>
	/// Sprites fetched once in SetValueOnStart and reused by SetNewAlignment, so re-sorting needs
	/// no new request.
	/// </summary>
	private SpriteProvider<Character> cacheImages;

	/// <summary>
	/// Last chosen instrument and genre filters, stored as ints so the sort dialog can reopen with
	/// the same selection.
	/// </summary>
	private int lastMusicianType;

	private int lastGenre;

	/// <summary>
	/// Tweens that take part in the current slide; only the last one carries the completion
	/// callback.
	/// </summary>
	private List<TweenPosition> itemsMover = new List<TweenPosition>();

	/// <summary>
	/// Its integer value is used directly as the horizontal offset that slots slide from or to.
	/// </summary>
	private GUIDirection mDirection;

	/// <summary>
	/// The empty-list label counts as shown while its y scale is above zero; SetValueOnStart zeroes
	/// it on each open.
	/// </summary>
	private bool isNoItemActived
	{
		get
		{
			var localScale = noitemScaler.transform.localScale;
            return (localScale.y > 0f);
		}
	}

	public void FadeIn(List<FriendData> _friends)
	{
		itemList = _friends;
		// Right and Left here set the side the slots enter from, which differs between a fresh
		// open and a return.
		mDirection = GUIDirection.Right;
		SetValueOnStart();
	}

	public void FadeBack(List<FriendData> _friends)
	{
		itemList = _friends;
		mDirection = GUIDirection.Left;
		SetValueOnStart();
	}

	public void FadeOut()
	{
		// Input is cut first so no button can start a second transition while the close tweens
		// play.
		AllowClick(false);
        if (mScrollView != null && mScrollView.verticalScrollBar != null)
        {
			mScrollView.verticalScrollBar.gameObject.SetActive(false);
		}
		headTitle.FadeOut();
		PlayOnTween(false);
		// Clearing the handlers keeps a late click from calling the close logic again.
		btnHeadDisc.onClick = null;
		btnMainmap.onClick = null;
		myManager.AddDragScrollView(mScrollView);
	}

	protected override string FadeIn(string _msg)
	{
		headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Friend_List, false);
		PlayOnTween(true);
		return _msg;
	}

	private void GetNewMover()
	{
		// The previous last mover still holds the old completion callback; clearing it keeps that
		// callback from firing twice.
		if (this.itemsMover.Count > 0)
		{
			this.itemsMover[this.itemsMover.Count - 1].onFinished.Clear();
		}
        this.itemsMover.Clear();
		if (this.countItems > 0)
		{
			// The list may have been scrolled since opening, so the movers are rebuilt from the
			// slots visible in the scroll panel right now.
			foreach (GUIFriendListNoteSlot slot in this.itemSlots)
			{
                if (slot.VerifyIsInVisibility(this.mScrollView.panel))
				{
                    this.itemsMover.Add(slot.Mover);
				}
			}
		}
	}

	protected override void OnHeadDiscButtonClick()
	{
		if (myManager.FriendMainPanel != null)
		{
			// The menu panel is created before this one closes, and the stored delegate fades it
			// in once the close tweens end.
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
        if (this == null)
        {
            return;
        }
		// Slot and title input are touched only when there are items, because itemSlots is null
		// otherwise.
		if (countItems > 0)
		{
			foreach (GUIFriendListNoteSlot slot in itemSlots)
			{
				slot.AllowClick(_isAllow);
			}
			if (headTitle != null)
			{
				headTitle.AllowClick(_isAllow);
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
	}

	protected override void SetValueOnStart()
	{
		base.SetValueOnStart();
		// Zero scale marks the empty label as hidden for isNoItemActived.
		noitemScaler.transform.localScale = Vector3.zero;
		countItems = itemList.Count;
		if (countItems > 0)
		{
			itemsMover.Clear();
			mScrollView = NGUITools.FindInParents<UIScrollView>(mGrid.gameObject);
			mScrollView.verticalScrollBar.gameObject.SetActive(false);
			// One slot is made for every friend, even those the initial sort filters out; the
			// extra slots stay inactive but can be reused later by SetNewAlignment.
			itemSlots = new GUIFriendListNoteSlot[countItems];
			float mSpace = mGrid.cellHeight;
			// Slots start stacked downward from the grid's y by cellHeight and offset sideways by
			// the direction value. For example, with cellHeight 100 and grid y 0 they sit at y 0,
			// -100, -200.
			float mPos = mGrid.transform.localPosition.y;
			float frmDirection = (int)mDirection;
			List<Character> filter = GUISortFunction.GetFilter<Character>(itemList);
			List<FriendData> itemsInitSort = GetInitialSort(itemList);
			// Slot creation runs inside the provider callback, so the panel is activated and the
			// fade is scheduled only after the images are ready.
			SpriteProviderFactory.Instance.GetSpriteProvider(filter, delegate(SpriteProvider<Character> images)
			{
				for (int j = 0; j < itemSlots.Length; j++)
				{
					itemSlots[j] = FunctionBeta.CreatePrefab<GUIFriendListNoteSlot>(noteSlotPrefab, mScrollView.transform);
					itemSlots[j].transform.localPosition = new Vector3(frmDirection, mPos, 0f);
					itemSlots[j].name = j + 1 + "_Friend List Slot";
					if (j < itemsInitSort.Count)
					{
						FriendData friend = itemsInitSort[j];
						if (itemsInitSort[j].shared != null)
						{
							itemSlots[j].SetValueOnFriendSlot(friend, images.GetSprite(friend.shared), view);
						}
						else
						{
							itemSlots[j].SetValueOnFriendSlot(friend, null, view);
						}
						itemSlots[j].gameObject.SetActive(true);
						if (j < MAX_MOVER)
						{
							itemsMover.Add(itemSlots[j].Mover);
						}
					}
					else
					{
						itemSlots[j].gameObject.SetActive(false);
					}
					itemSlots[j].onClicked = OnFriendNoteSlotClick;
					itemSlots[j].onPressed = OpenProfile;
					mPos -= mSpace;
				}
				cacheImages = images;
				transform.gameObject.SetActive(true);
				StartCoroutine(WaitForDataStreaming(0.135f));
			});
		}
		else
		{
			transform.gameObject.SetActive(true);
			StartCoroutine(WaitForDataStreaming(0.135f));
		}
	}

	protected override IEnumerator WaitForDataStreaming(float _time)
	{
		yield return new WaitForSeconds(_time);
		// The string argument is only passed through and returned by the FadeIn override.
		FadeIn("edit..06/08/58");
	}

	private List<FriendData> GetInitialSort(List<FriendData> _input)
	{
		GUISortFilterTypes sortFilterType = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Musician_Friends_Sort_Key);
		// All instrument and genre flags are combined, so the first open shows every friend and is
		// ordered only by the saved sort type.
		MusicalInstrument musicianTypes = MusicalInstrument.String | MusicalInstrument.Keyboard | MusicalInstrument.Wind | MusicalInstrument.Percussion | MusicalInstrument.Mystery;
		Genre genres = Genre.Rock | Genre.Jazz | Genre.Classic | Genre.Country;
		lastMusicianType = FunctionBeta.getEnumValue(musicianTypes);
		lastGenre = FunctionBeta.getEnumValue(genres);
		return GUISortFunction.GetInitSort(_input, sortFilterType, musicianTypes, genres);
	}

	private void NoitemSetText(GUISortFilterTypes? _filter)
	{
		if (mNoitemLabel == null)
		{
			mNoitemLabel = noitemScaler.GetComponent<UILabel>();
		}
		// A null filter means the list is empty; any filter value means the list has friends but
		// the sort left none to show.
		if (!_filter.HasValue)
		{
			mNoitemLabel.text = "\"" + Localization.Get(LocalizeRuntimeMenu.Instance.no_friend) + "\"";
		}
		else
		{
			mNoitemLabel.text = "\"" + Localization.Get(LocalizeRuntimeMenu.Instance.no_item_by_sort) + "\"";
		}
	}

	protected override void PlayOnTween(bool _isFadeIn)
	{
		if (_isFadeIn)
		{
			// With no movers there are no slots to slide, so the empty label's scale tween takes
			// their place.
			if (itemsMover.Count <= 0)
			{
				PlayNoitemScaleOnTween(true, OnStartFinished);
			}
			else
			{
				PlaySlotOnTween(true, mDirection, OnStartFinished);
			}
		}
		else
		{
			// On close, the empty label is shrunk if it is showing; otherwise the slots slide out.
			if (isNoItemActived)
			{
				PlayNoitemScaleOnTween(false, OnCloseFinished);
			}
			else
			{
				PlaySlotOnTween(false, mDirection, OnCloseFinished);
			}
		}
	}

	private Vector3 GetMainPosition(GUIDirection _direction)
	{
		Vector3 result = mainMoveVal.center;
		// Values outside Left, Center and Right throw instead of falling back to center.
		switch (_direction)
		{
		case GUIDirection.Left:
			result = mainMoveVal.left;
			break;
		case GUIDirection.Center:
			result = mainMoveVal.center;
			break;
		case GUIDirection.Right:
			result = mainMoveVal.right;
			break;
		default:
			throw new ArgumentOutOfRangeException();
		}
		return result;
	}

	protected override void PlaySlotOnTween(bool _isFadeIn, GUIDirection _direction, Action _callback = null)
	{
		// Only the last mover ever gets a listener, so clearing that one drops any callback left
		// from an earlier run.
		if (itemsMover[itemsMover.Count - 1].onFinished.Count > 0)
		{
			itemsMover[itemsMover.Count - 1].onFinished.Clear();
		}
		EventDelegate.Callback callback = delegate
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		float slideOffsetX = (int)_direction;
		if (_isFadeIn)
		{
			// Each mover starts delaySpace later than the one before. With delayIn 0.1 and
			// delaySpace 0.05, the delays are 0.1, 0.15, 0.2 and so on.
			float delay = slotMoveVal.delayIn;
			foreach (TweenPosition item in itemsMover)
			{
				item.enabled = true;
				item.duration = slotMoveVal.durationIn;
				item.delay = delay;
				item.animationCurve = slotMoveVal.curveIn;
				// Fading in moves from the side offset to x 0 at the slot's current height; fading
				// out goes the other way.
				item.from = new Vector3(slideOffsetX, item.transform.localPosition.y, item.transform.localPosition.z);
				item.to = new Vector3(0f, item.transform.localPosition.y, item.transform.localPosition.z);
				item.ResetToBeginning();
				delay += slotMoveVal.delaySpace;
			}
		}
		else
		{
			float delay = slotMoveVal.delayOut;
			foreach (TweenPosition item in itemsMover)
			{
				item.enabled = true;
				item.duration = slotMoveVal.durationOut;
				item.delay = delay;
				item.animationCurve = slotMoveVal.curveOut;
				item.from = item.transform.localPosition;
				item.to = new Vector3(slideOffsetX, item.transform.localPosition.y, item.transform.localPosition.z);
				item.ResetToBeginning();
				delay += slotMoveVal.delaySpace;
			}
		}
		// The callback sits on the last mover because it starts latest, so with equal durations it
		// finishes last; SetOnFinished replaces any listener already there.
		itemsMover[itemsMover.Count - 1].SetOnFinished(callback);
	}

	private void PlaySortMoveOnTween(bool _isFadeIn, Action _callback = null)
	{
		if (sortMover.onFinished.Count > 0)
		{
			sortMover.onFinished.Clear();
		}
		EventDelegate.Callback callback = delegate
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		if (_isFadeIn)
		{
			sortMover.enabled = true;
			sortMover.duration = sortMoveVal.durationIn;
			sortMover.delay = sortMoveVal.delayIn;
			sortMover.animationCurve = sortMoveVal.curveIn;
			// Fading in plays start to end and fading out plays end to start, so each out/in pair
			// returns the sort container to where it began.
			sortMover.from = sortMoveVal.start;
			sortMover.to = sortMoveVal.end;
			sortMover.ResetToBeginning();
		}
		else
		{
			sortMover.enabled = true;
			sortMover.duration = sortMoveVal.durationOut;
			sortMover.delay = sortMoveVal.delayOut;
			sortMover.animationCurve = sortMoveVal.curveOut;
			sortMover.from = sortMoveVal.end;
			sortMover.to = sortMoveVal.start;
			sortMover.ResetToBeginning();
		}
		sortMover.AddOnFinished(callback);
	}

	private void PlayNoitemScaleOnTween(bool _isFadeIn, Action _callback = null)
	{
		if (noitemScaler.onFinished.Count > 0)
		{
			noitemScaler.onFinished.Clear();
		}
		EventDelegate.Callback callback = delegate
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		if (_isFadeIn)
		{
			noitemScaler.enabled = true;
			noitemScaler.duration = noitemScaleVal.durationIn;
			noitemScaler.delay = noitemScaleVal.delayIn;
			noitemScaler.animationCurve = noitemScaleVal.curveIn;
			noitemScaler.from = noitemScaleVal.start;
			noitemScaler.to = noitemScaleVal.end;
			noitemScaler.ResetToBeginning();
		}
		else
		{
			noitemScaler.enabled = true;
			noitemScaler.duration = noitemScaleVal.durationOut;
			noitemScaler.delay = noitemScaleVal.delayOut;
			noitemScaler.animationCurve = noitemScaleVal.curveOut;
			noitemScaler.from = noitemScaleVal.end;
			noitemScaler.to = noitemScaleVal.start;
			noitemScaler.ResetToBeginning();
		}
		noitemScaler.AddOnFinished(callback);
	}

	protected override void OnStartFinished()
	{
		StartCoroutine(FFPS_Finished());
	}

	protected override IEnumerator FFPS_Finished()
	{
		// Waiting for the end of the frame lets the last tween settle before the slots are moved
		// into the grid.
		yield return new WaitForEndOfFrame();
		if (countItems > 0)
		{
			foreach (GUIFriendListNoteSlot slot in itemSlots)
			{
				// The slots were built under the scroll view for the slide; moving them under the
				// grid lets Reposition lay them out as scrollable rows.
				slot.transform.parent = mGrid.transform;
			}
			mGrid.Reposition();
			mScrollView.verticalScrollBar.gameObject.SetActive(true);
			mScrollView.UpdateScrollbars(true);
			myManager.AddDragScrollView(mScrollView);
			headTitle.onSortButtonClicked = delegate
			{
				OnSortButtonClick();
			};
		}
		btnHeadDisc.onClick = delegate
		{
			OnHeadDiscButtonClick();
		};
		btnMainmap.onClick = delegate
		{
			OnMainmapButtonClick();
		};
		// Input is enabled only here, after the slide-in, so nothing can be clicked mid-animation.
		AllowClick(true);
		if (onStartFinished != null)
		{
			onStartFinished();
		}
	}

	protected override void OnCloseFinished()
	{
		// The inner callback runs before Destroy, which Unity defers to the end of the frame, so
		// code can still reach this panel during both callbacks.
		if (onInsideCloseFinished != null)
		{
			onInsideCloseFinished();
		}
		UnityEngine.Object.Destroy(base.gameObject);
		if (onCloseFinished != null)
		{
			onCloseFinished();
		}
	}

	private void OnFriendNoteSlotClick(GUIFriendListNoteSlot _slot)
	{
		AllowClick(false);
		mySound.OkPlaySound(true);
		// The slot's press scale tween plays to the end before the message panel opens.
		_slot.PlayButtonScaleOnTween(delegate
		{
			OpenMsgDisplayPanel(_slot);
		});
	}

	private void OpenMsgDisplayPanel(GUIFriendListNoteSlot _slot)
	{
		GUIFriendMsgDisplayPanel msgDisplay = myManager.FriendMainPanel.CreateMsgFriendPanel();
		NGUITools.SetLayer(msgDisplay.gameObject, base.gameObject.layer);
		msgDisplay.FadeIn(_slot.Value, _slot.Image, false);
		msgDisplay.onSelected = delegate(bool _ok, GUIFriendMsgDisplayPanel.MenuTypes _type)
		{
			if (_ok)
			{
				// This assignment handles the Remove choice by asking for confirmation after the
				// message panel has faded out.
				msgDisplay.onCloseFinished = delegate
				{
					if (_type == GUIFriendMsgDisplayPanel.MenuTypes.Remove)
					{
						PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
						msg.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.remove_friend_conf_head);
						msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.remove_friend_conf_text).Replace("{name}", _slot.Value.username);
						msg.onSelected = delegate(bool _rjok)
						{
							msg.onClosed = delegate
							{
								if (_rjok)
								{
									RequestRemoveFriend(_slot);
								}
								else
								{
									AllowClick(true);
								}
							};
						};
					}
				};
				if (_type == GUIFriendMsgDisplayPanel.MenuTypes.Cancel)
				{
					// Cancel overwrites the delegate set just above, so Cancel only restores
					// input.
					msgDisplay.onCloseFinished = delegate
					{
						AllowClick(true);
					};
				}
				msgDisplay.FadeOut();
			}
			else
			{
				msgDisplay.onCloseFinished = delegate
				{
					AllowClick(true);
				};
			}
		};
	}

	private void RequestRemoveFriend(GUIFriendListNoteSlot _slot)
	{
		// A loading box covers the request and is faded out as the response arrives, whether it is
		// an error or a success.
		GUIEvolutionLoading loadingBox = myManager.CreateLoadingBox();
		loadingBox.FadeIn(3.40282347E+38f, false, null);
		DynamicSingleton<DataManager>.Instance.RemoveFriend(_slot.Value, delegate(string _error, FriendOperationResponse _res)
		{
			loadingBox.FadeOut();
			if (_error != null)
			{
				PopupWindow errorWindow = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
				errorWindow.HeaderLabel = _error;
				errorWindow.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
				errorWindow.onSelected = delegate(bool ok)
				{
					errorWindow.onClosed = delegate
					{
						if (ok)
						{
							// Retry calls this method again with the same slot, so each failure
							// offers another try until the player cancels.
							RequestRemoveFriend(_slot);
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
				PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_ONLY, true, true, 1, false);
				msg.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.remove_friend_success_head);
				msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.remove_friend_success_text).Replace("{name}", _slot.Value.username);
				msg.onClosed = delegate
				{
					AdjustAfterRemoved(_slot);
				};
			}
		});
	}

	private void AdjustAfterRemoved(GUIFriendListNoteSlot _slot)
	{
		// Scrolling is frozen while rows shift so a drag cannot fight the position changes.
		mScrollView.enabled = false;
		List<Transform> list = new List<Transform>();
		// Collects every slot after the removed one in array order, including inactive ones; array
		// order matches display order because both SetValueOnStart and SetNewAlignment fill slots
		// by index.
		for (int i = 0; i < itemSlots.Length; i++)
		{
			if (itemSlots[i].Equals(_slot))
			{
				for (int j = i + 1; j < itemSlots.Length; j++)
				{
					list.Add(itemSlots[j].transform);
				}
				break;
			}
		}
		itemList.Remove(_slot.Value);
		// When the removed slot is the last one, nothing needs to move, so completion waits on its
		// shrink tween instead.
		if (list.Count <= 0)
		{
			_slot.RemoveItem(delegate
			{
				OnAdjustRemoveFinished();
			});
			return;
		}
		_slot.RemoveItem();
		for (int k = 0; k < list.Count; k++)
		{
			// Only the last follower reports completion, since with equal timing it finishes last.
			// For example, with four slots and index 1 removed, slots 2 and 3 slide up and slot 3
			// calls back.
			if (k >= list.Count - 1)
			{
				StartCoroutine(AfterRemoved(list[k], delegate
				{
					OnAdjustRemoveFinished();
				}));
			}
			else
			{
				StartCoroutine(AfterRemoved(list[k], null));
			}
		}
	}

	private void OnAdjustRemoveFinished()
	{
		if (itemList.Count > 0)
		{
			mScrollView.enabled = true;
			AllowClick(true);
		}
		else
		{
			// With no friends left, sorting is switched off and the empty label grows in; input
			// returns after it appears.
			headTitle.onSortButtonClicked = null;
			PlayNoitemScaleOnTween(true, delegate
			{
				AllowClick(true);
			});
		}
	}

	private IEnumerator AfterRemoved(Transform _t, Action _callback)
	{
		bool mFinish = false;
		float mTimes = 0f;
		Vector3 mFrom = _t.localPosition;
		// The target is one cellHeight higher. For example, with cellHeight 120, a slot at y -240
		// ends at -120.
		Vector3 mTo = new Vector3(_t.localPosition.x, _t.localPosition.y + mGrid.cellHeight, _t.localPosition.z);
		Vector3 mAverage = new Vector3(mTo.x - mFrom.x, mTo.y - mFrom.y, mTo.z - mFrom.z);
		yield return new WaitForSeconds(removedVal.delay);
		while (!mFinish)
		{
			// Normalized time grows by each frame's share of the duration. The loop ends on the
			// first frame where it reaches 1, so with duration 1 at 50 fps it runs about 50
			// frames.
			mTimes += Time.deltaTime / removedVal.duration;
			Vector3 mTarget = new Vector3(mFrom.x + mAverage.x * removedVal.curve.Evaluate(mTimes), mFrom.y + mAverage.y * removedVal.curve.Evaluate(mTimes), mFrom.z + mAverage.z * removedVal.curve.Evaluate(mTimes));
			_t.localPosition = mTarget;
			if (mTimes >= 1f)
			{
				mFinish = true;
			}
			yield return null;
		}
		if (_callback != null)
		{
			_callback();
		}
	}

	private void OpenProfile(FriendData _friend)
	{
		AllowClick(false);
		// A friend with no shared data has no card to show, so input comes straight back.
		if (_friend.shared == null)
		{
			AllowClick(true);
			return;
		}
		mySound.OkPlaySound(true);
		GUIFullCardMainPanel profile = myManager.CreateFullcard();
		profile.onCloseFinished = delegate
		{
			AllowClick(true);
		};
		profile.FadeIn(_friend.shared, _friend);
	}

	/// <summary>
	/// On sort button click.
	/// </summary>
	public void OnSortButtonClick()
	{
		AllowClick(false);
		mySound.OkPlaySound(true);
		GUISortFilterTypes sortFilterType = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Musician_Friends_Sort_Key);
		// The stored int filters are turned back into flag enums so the dialog opens with the last
		// choice.
		MusicalInstrument _types = FunctionBeta.getEnum<MusicalInstrument>(lastMusicianType);
		Genre _genres = FunctionBeta.getEnum<Genre>(lastGenre);
		headTitle.OpenSortPanel(itemList, sortFilterType, _types, _genres, OnSortCallback);
	}

	private void OnSortCallback(GUISortResultData _result)
	{
		if (!_result.IsSelectedSort)
		{
			AllowClick(true);
			return;
		}
		// The empty label from an earlier sort is shrunk before the new result is applied.
		if (isNoItemActived)
		{
			PlayNoitemScaleOnTween(false);
		}
		// The chosen sort type is saved under the same key that GetInitialSort reads, so it
		// carries over to the next open.
		PlayerPrefs.SetString(GUIPlayerPrefKey.Instance.Musician_Friends_Sort_Key, _result.SortFilter.ToString());
		lastMusicianType = FunctionBeta.getEnumValue(_result.MusicianTypes);
		lastGenre = FunctionBeta.getEnumValue(_result.Genres);
		// The sort container slides out, the slots are rewritten while hidden, and then it slides
		// back in.
		PlaySortMoveOnTween(false, delegate
		{
			SetNewAlignment(_result.Friends);
			PlaySortMoveOnTween(true, delegate
			{
				if (_result.Friends.Count <= 0)
				{
					NoitemSetText(_result.SortFilter);
					PlayNoitemScaleOnTween(true, delegate
					{
						AllowClick(true);
					});
				}
				else
				{
					AllowClick(true);
				}
			});
		});
	}

	private void SetNewAlignment(List<FriendData> _input)
	{
		for (int i = 0; i < itemSlots.Length; i++)
		{
			if (i < _input.Count)
			{
				FriendData friendData = _input[i];
                // Slots are refilled by index from the sorted result, and those past its end are
                // hidden, so the slot count never changes.
                Sprite image = friendData.shared != null ? cacheImages.GetSprite(friendData.shared) : null;
                itemSlots[i].SetValueOnFriendSlot(friendData, image, view);
                itemSlots[i].gameObject.SetActive(true);
			}
			else
			{
				itemSlots[i].gameObject.SetActive(false);
			}
		}
	}
}
