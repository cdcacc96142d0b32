/*
 * Runs the Contact Us options panel. FadeIn or FadeBack sets a slide direction and calls
 * SetValueOnStart, which gets the shared header, head-disc and main-map buttons from the
 * GUIServiceBackgroundManager singleton and attaches a popup. After a short delay it either slides
 * menu slots in or goes straight to OnStartFinished, which hooks the shared buttons to this panel
 * and enables clicks. Closing the popup, pressing a shared button or picking a menu item runs
 * FadeOut, which slides visible slots toward the direction. OnCloseFinished then runs the outer
 * callback, then the queued inner follow-up, and destroys the panel.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GUIOptionContactUsPanel : MonoBehaviour
{
	#region Enum
	public enum MenuType
	{
		Purchasing_ms = 0,
		Account_Binding,
		Suspended_Account,
		Report_Bugs,
		Completion_Rewards,
		Other_Enquiries
	}
	#endregion
	
	#region Temp
	/// <summary>
	/// Slot x offset in local units; the value cast to float is the off-screen x that slots slide
	/// from and back to.
	/// </summary>
	private enum Direction
	{
		Left = -850,
		Right = 850
	}
	#endregion
	
	#region Const
	/// <summary>
	/// Only slots with index below this are queued for the build-time slide-in, so at most five
	/// animate in.
	/// </summary>
	private const int	Fit_Move = 5;
	#endregion

	public GUISlotScrollMoveValue	moveVal;
	public UIGrid					mGrid;
	private UIScrollView			mScrollView;
	public GameObject				buttonPrefab;
	private GUIOptionContactUsButton[]	slotItems;

	public GameObject mainmenuPrefab;
	public GameObject contactUsPopUpInfo;
	public GameObject qaContentPrefab;
	public GameObject purchasingPanelPrefab;
	public GameObject accountPanelPrefab;
	public GameObject SuspendedPanelPrefab;

	private GUIServiceBackgroundManager	myManager;
	private GUIHeadDiscEvent			btnHeadDisc;
	private GUIHeadTitleBarMainPanel	headTitle;
	private GUIOnBackToMainmap			btnMainmap;
	
	private int	countItems;
	
	private bool isHeadDiskClick;
	private bool isMainMapClick;
	
	public Action	onStartFinished;
	public Action	onCloseFinished;
	
	private Action	onInsideCloseFinished;
	
	/// <summary>
	/// Tweens driven by PlaySlotOnTween; the last entry alone carries the completion callback.
	/// </summary>
	private List<TweenPosition>	moveSlots = new List<TweenPosition>();
	/// <summary>
	/// Right also fades the header title in and out; Left reuses the existing header and leaves it.
	/// </summary>
	private Direction			direction;

	#region Function
	/// <summary>
	/// Returns its argument unchanged; the header is faded in only when arriving from the right.
	/// </summary>
	private string FadeIn(string _msg)
	{
		if (direction == Direction.Right)
		{
			headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Contact_Us, true);
		}
		PlayOnTween(true);
		return _msg;
	}

	public void FadeIn()
	{
		direction = Direction.Right;
		SetValueOnStart();
	}

	public void FadeBack()
	{
		direction = Direction.Left;
		SetValueOnStart();
	}

	public void FadeOut()
	{
		AllowClick(false);
		
		// Drops the finish callback of a still-running tween, so an unfinished slide-in cannot
		// fire OnStartFinished after closing has begun.
		if (moveSlots.Count > 0) moveSlots[moveSlots.Count-1].onFinished.Clear();
		moveSlots.Clear();
		
		// Rebuilds the tween list from the slots currently visible in the scroll panel, so hidden
		// slots are not animated out.
		if (slotItems != null)
		{
			for (int i = 0; i < slotItems.Length; i++)
			{
				if (slotItems[i].VerifyVisibility(mScrollView.panel))
				{
					moveSlots.Add(slotItems[i].GetMoved);
				}
			}
		}
		
		PlayOnTween(false);

		if (direction == Direction.Right && headTitle != null)
		{
			headTitle.FadeOut();
		}

		// Unhooks the head disc so a second press cannot start another close.
		btnHeadDisc.onClick = null;
	}

	//Event Handler
	private void OnHeadDiscButtonClick()
	{
		// Stops the popup's onClosed handler from also building a main menu and closing again.
		isHeadDiskClick = true;
		
		if (myManager.OptionMainPanel != null)
		{
			GUIOptionMenuPanel mainMenu = FunctionBeta.CreatePrefab<GUIOptionMenuPanel>(mainmenuPrefab, transform.parent);
			NGUITools.SetLayer(mainMenu.gameObject, this.gameObject.layer);
			
			// The menu is created now, but its FadeBack waits until this panel has finished
			// closing.
			onInsideCloseFinished = () => mainMenu.FadeBack();
		}
		
		direction = Direction.Right;
		this.FadeOut();
	}

	private void OnMainmapButtonClick()
	{
		isMainMapClick = true;
		// Unhooked at once so a repeated press does not queue the close twice.
		btnMainmap.onClick = null;
		
		onInsideCloseFinished = () => { if (myManager.OptionMainPanel != null) myManager.OptionMainPanel.FadeOut(); };
		
		direction = Direction.Right;
		this.FadeOut();
	}

	public void AllowClick(bool _isAllow)
	{
		// Unity's overloaded equality makes this true for a destroyed component, so late callbacks
		// return here.
		if (this == null) return;
		if (countItems > 0)
		{
			foreach (GUIOptionContactUsButton item in slotItems)
			{
				item.AllowClick(_isAllow);
			}
		}
		if (btnHeadDisc != null) btnHeadDisc.AllowClick(_isAllow);
		if (btnMainmap != null) btnMainmap.AllowClick(_isAllow);
	}

	private void SetValueOnStart()
	{
		myManager = Singleton<GUIServiceBackgroundManager>.Instance;
		btnHeadDisc = myManager.HeadDiscButton;
		btnMainmap = myManager.MainmapButton;
		
		// Arriving from the right builds a fresh header bar; coming back from the left reuses the
		// manager's current one.
		if (direction == Direction.Right)
		{
			headTitle = myManager.CreateHeadTitlebar();
		}
		else
		{
			headTitle = myManager.HeadTitleBar;
		}
		
		GameObject popUpInfo = NGUITools.AddChild(this.gameObject, contactUsPopUpInfo);
		NGUITools.SetLayer(popUpInfo, this.gameObject.layer);
		
		GUIOptionContactUsPopUpInfo popUp = popUpInfo.GetComponent<GUIOptionContactUsPopUpInfo>();
		// Closing the popup acts like the head disc, unless a shared button has already started
		// the close.
		popUp.onClosed = () =>
		{
			if (!isMainMapClick && !isHeadDiskClick)
			{
				if (myManager.OptionMainPanel != null)
				{
					GUIOptionMenuPanel mainMenu = FunctionBeta.CreatePrefab<GUIOptionMenuPanel>(mainmenuPrefab, transform.parent);
					NGUITools.SetLayer(mainMenu.gameObject, this.gameObject.layer);
					
					onInsideCloseFinished = () => mainMenu.FadeBack();
				}
				
				direction = Direction.Right;
				FadeOut();
			}
		};
		
		string[] types = System.Enum.GetNames(typeof(MenuType));
		int typeLen = types.Length;
		
		countItems = typeLen;
		countItems = 0; //force 0 count
		if (countItems > 0)
		{
			moveSlots.Clear();
			// Slots are parented to the scroll view for the slide and moved into the grid only in
			// OnStartFinished.
			mScrollView = NGUITools.FindInParents<UIScrollView>(mGrid.gameObject);
			
			slotItems = new GUIOptionContactUsButton[typeLen];
			
			Vector3 defaultPos = mGrid.transform.localPosition;
			float	posY = defaultPos.y;
			float	cellY = mGrid.cellHeight;
			
			// Each slot starts off-screen at the direction's x and one cell lower than the
			// previous slot; with grid y 0 and cellHeight 100, rows land at 0, -100, -200.
			float tempX = (float)this.direction;
			
			for (int i = 0; i < slotItems.Length; i++)
			{
				slotItems[i] = FunctionBeta.CreatePrefab<GUIOptionContactUsButton>(buttonPrefab, mScrollView.transform);
				slotItems[i].transform.localPosition = new Vector3(tempX, posY, 0f);
				slotItems[i].name = (i + 1) + "_Menu Slot";
				
				// GetNames gives one name per MenuType, so each slot gets one type in the enum's
				// value order.
				MenuType type = (MenuType)System.Enum.Parse(typeof(MenuType), types[i]);
				slotItems[i].SetValueOnContacUsMenu(type);

				if (i < Fit_Move) moveSlots.Add(slotItems[i].GetMoved);
				
				slotItems[i].onClicked = OnButtonMenuClick;
				posY -= cellY;
			}
			
			this.transform.gameObject.SetActive(true);

			StartCoroutine(WaitForDataStreaming(0.135f));
		}
		else
		{
			this.transform.gameObject.SetActive(true);

			StartCoroutine(WaitForDataStreaming(0.135f));
		}
	}

	/// <summary>
	/// After the delay, the slide-in runs when slots exist; with none, OnStartFinished runs
	/// directly.
	/// </summary>
	private IEnumerator WaitForDataStreaming(float _time)
	{
		yield return new WaitForSeconds(_time);
		
		if (countItems > 0)
		{
			FadeIn("True Fade");
		}
		else
		{
			StartCoroutine(OnStartFinished());
		}
	}

	//Using for play show and hide
	private void PlayOnTween(bool _isFadeIn)
	{
		if (_isFadeIn == true)
		{
			PlaySlotOnTween(true, direction, () =>
			                {
				StartCoroutine(OnStartFinished());
			});
		}
		else
		{
			PlaySlotOnTween(false, direction, OnCloseFinished);
		}
	}

	private void PlaySlotOnTween(bool _isFadeIn, Direction _direction, Action _callback = null)
	{
		if (moveSlots != null && moveSlots.Count > 0)
		{
			// Removes the callback left by an earlier run, so it cannot fire on this run.
			if (moveSlots[moveSlots.Count-1].onFinished.Count > 0) moveSlots[moveSlots.Count-1].onFinished.Clear();
		}
		
		EventDelegate.Callback onTweenFinished = new EventDelegate.Callback(() => 
		{
			if (_callback != null) _callback();
		});
		
		float xDirection = (float)_direction;
		
		if (_isFadeIn == true)
		{
			// Delays are staggered: with delayIn 0.1 and delaySpace 0.05, slots start at 0.1, 0.15
			// and 0.2.
			float delay = moveVal.delayIn;
			
			foreach (TweenPosition item in moveSlots)
			{
				item.enabled = true;

				item.duration	= moveVal.durationIn;
				item.delay		= delay;
				item.animationCurve = moveVal.curveIn;
				// Slide-in goes from the direction's x to 0; fade-out below swaps the ends, and y
				// and z are kept.
				item.from = new Vector3(xDirection, item.transform.localPosition.y, item.transform.localPosition.z);
				item.to = new Vector3(0f, item.transform.localPosition.y, item.transform.localPosition.z);
				item.ResetToBeginning();

				delay += moveVal.delaySpace;
			}
		}
		else
		{
			float delay = moveVal.delayOut;
			
			foreach (TweenPosition item in moveSlots)
			{
				item.enabled = true;
				
				item.duration		= moveVal.durationOut;
				item.delay			= delay;
				item.animationCurve	= moveVal.curveOut;
				item.from	= new Vector3(0f, item.transform.localPosition.y, item.transform.localPosition.z);
				item.to		= new Vector3(xDirection, item.transform.localPosition.y, item.transform.localPosition.z);
				item.ResetToBeginning();
				
				delay += moveVal.delaySpace;
			}
		}
		
		if (moveSlots != null && moveSlots.Count > 0)
		{
			// The last tween has the largest delay, so the callback runs once the final slot
			// finishes, provided durations match.
			moveSlots[moveSlots.Count-1].AddOnFinished(onTweenFinished);
		}
		else
		{
			// With nothing to animate, the callback runs at once so the open or close still
			// completes.
			if (_callback != null) _callback();
		}
	}

	//After show finished call it
	//Event should define before using on scroll view
	private IEnumerator OnStartFinished()
	{
		// Waits for the end of the frame before reparenting, so the grid and scrollbars see the
		// finished tween positions.
		yield return new WaitForEndOfFrame();
		
		if (countItems > 0)
		{
			foreach (GUIOptionContactUsButton item in slotItems)
			{
				item.transform.parent = mGrid.transform;
			}
			
			mGrid.Reposition();
			mScrollView.UpdateScrollbars(true);
			
			myManager.AddDragScrollView(mScrollView);
		}
		
		// Shared buttons respond only after opening has finished.
		btnHeadDisc.onClick = OnHeadDiscButtonClick;
		btnMainmap.onClick	= OnMainmapButtonClick;
		
		if (onStartFinished != null) onStartFinished();
		AllowClick(true);
	}

	//After Close finished call it
	private void OnCloseFinished()
	{
		// The outer callback runs first, then the inner follow-up, then the panel is destroyed.
		if (onCloseFinished != null) onCloseFinished();
		if (onInsideCloseFinished != null) onInsideCloseFinished();
		
		Destroy(gameObject);
	}
	#endregion
	
	#region Event Handler
	private void OnButtonMenuClick(GUIOptionContactUsButton _button)
	{
		AllowClick(false);
		myManager.GUIMainSound.OkPlaySound(true);
		
		if (_button.MenuType == MenuType.Purchasing_ms)
		{
			OnSelectedPurchasingMS();
		}

		if (_button.MenuType == MenuType.Account_Binding)
		{
			OnSelectedAccountBinding();
		}

		if (_button.MenuType == MenuType.Suspended_Account)
		{
			OnSelectedSuspendedAccount();
		}

		if (_button.MenuType == MenuType.Report_Bugs)
		{
			OnSelectedReportBugs();
		}
		
		if (_button.MenuType == MenuType.Completion_Rewards)
		{
			OnSelectedCompletionRewards();
		}
		
		if (_button.MenuType == MenuType.Other_Enquiries)
		{
			OnSelectedOtherEnquiries();
		}
		
		// Left keeps the header and slides slots out to the left; the chosen handler may already
		// have queued the next panel in onInsideCloseFinished.
		direction = Direction.Left;
		this.FadeOut();
	}

	private void OnSelectedPurchasingMS()
	{
		// The QA panel is created as a sibling now and faded in only after this panel has closed.
		GUIOptionQAContentPanel qaPanel = FunctionBeta.CreatePrefab<GUIOptionQAContentPanel>(qaContentPrefab, transform.parent);
		NGUITools.SetLayer(qaPanel.gameObject, this.gameObject.layer);
		onInsideCloseFinished = () => qaPanel.FadeIn();
	}

	private void OnSelectedAccountBinding()
	{
		
	}

	private void OnSelectedSuspendedAccount()
	{

	}
	
	private void OnSelectedReportBugs()
	{
		
	}
	
	private void OnSelectedCompletionRewards()
	{
		
	}
	
	private void OnSelectedOtherEnquiries()
	{
		
	}
	#endregion
}
