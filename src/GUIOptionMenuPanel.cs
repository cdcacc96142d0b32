/*
 * Builds and animates the option menu as a column of buttons, one per MenuType name, and drops the
 * Connect_Facebook entry once the player has a Facebook id. SetValueOnStart places the buttons at
 * the x offset of the current Direction and waits 0.135 s. It then slides them to x=0 with
 * staggered TweenPositions, and OnStartFinished moves them into the grid and enables input.
 * FadeOut slides the visible buttons back toward the current Direction, then OnCloseFinished runs
 * the outer and inner callbacks and destroys the panel. Right hands control back to the option
 * main panel, and Left opens the sub panel that the clicked button prepared.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GUIOptionMenuPanel : MonoBehaviour {

	/// <summary>
	/// Caps how many slots get an entry slide tween; slots past it stay at the off-screen x offset
	/// until OnStartFinished regrids them.
	/// </summary>
	const int Fit_Move = 6;
	
	/// <summary>
	/// A slot whose type is listed here ends up unlocked, and any other slot is locked; if the
	/// array is empty, the lock state is left untouched.
	/// </summary>
	public MenuType[] allowMenus;
	public GUISlotScrollMoveValue moveVal;

	public UIGrid mGrid;
	private UIScrollView mScrollView;

	public GameObject facebookButtonPrefab;
	public GameObject buttonPrefab;
	private GUIOptionMenuButton[] slotItems;
	public enum MenuType
	{
		Connect_Facebook,
		Sound_Setting,
		Edit_Name,
		Language,
		Contact_Us
	}
	/// <summary>
	/// The values are local x offsets, so Right starts or ends a slide at x=850 and Left at x=-850.
	/// </summary>
	private enum Direction
	{
		Left  = -850,
		Right =  850
	}
	private Direction direction;
	
	public GameObject soundSettingPanelPrefab;
	public GameObject editNamePanelPrefab;
	public GameObject languagePanelPrefab;
	public GameObject contactPanelPrefab;
	public GameObject helpPanelPrefab;
	public GameObject developPrefab;

	#region Main
	GUIServiceBackgroundManager myManager;
	GUIHeadDiscEvent btnHeadDisc;
	GUIHeadTitleBarMainPanel headTitle;
	GUIOnBackToMainmap btnMainmap;
	/// <summary>
	/// Starts the header fade and the slot slide-in together, and returns its argument unchanged.
	/// </summary>
	private string FadeIn(string _msg)
	{
		headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Option, true);
		PlayOnTween(true);
		return _msg;
	}
	public void FadeIn()
	{
		direction = Direction.Right;
		SetValueOnStart();
	}
	/// <summary>
	/// Entering from the left also means OnStartFinished will not notify OptionMainPanel.
	/// </summary>
	public void FadeBack()
	{
		direction = Direction.Left;
		SetValueOnStart();
	}
	public void FadeOut()
	{
		AllowClick(false);
		
		// Rebuilds the tween list from the slots visible in the scroll panel only, so off-screen
		// slots stay put and the finish callback attaches to the last visible slot.
		moveSlots.Clear();
		for(int i = 0; i < slotItems.Length; ++ i)
		{
			if(slotItems[i].VerifyVisibility(mScrollView.panel))
			{
				moveSlots.Add(slotItems[i].GetMoved);
			}
		}
		
		PlayOnTween(false);
		if(headTitle != null)
		{
			headTitle.FadeOut();
		}
		// Detaches this panel's handler so further head-disc clicks during the close don't reach
		// it.
		btnHeadDisc.onClick = null;
	}
	private void OnHeadDiscButtonClick()
	{
		direction = Direction.Right;
		FadeOut();
	}
	private void OnMainmapButtonClick()
	{
		btnMainmap.onClick = null;
		OnHeadDiscButtonClick();
	}

	int countItems;
	public void AllowClick(bool _isAllow)
	{
		// Unity's overloaded equality reports a destroyed component as null, so this skips calls
		// that arrive after Destroy.
		if(this == null)
		{
			return;
		}
		// slotItems exists only after SetValueOnStart has built it, and a count of zero keeps the
		// loop off a null array.
		if(countItems > 0)
		{
			foreach(GUIOptionMenuButton button in slotItems)
			{
				button.AllowClick(_isAllow);
			}
		}
		if(btnHeadDisc != null)
		{
			btnHeadDisc.AllowClick(_isAllow);
		}
		if(btnMainmap != null)
		{
			btnMainmap.AllowClick(_isAllow);
		}
	}
	void SetValueOnStart()
	{
		myManager = GUIServiceBackgroundManager.Instance;
		btnHeadDisc = myManager.HeadDiscButton;
		btnMainmap = myManager.MainmapButton;
		headTitle = myManager.CreateHeadTitlebar();
		
		// Connect_Facebook is declared first, so removing index 0 drops exactly that entry and
		// leaves 4 names instead of 5.
		List<string> menuEnumArray = new List<string>(System.Enum.GetNames(typeof(MenuType)));
		if(!string.IsNullOrEmpty(Player.Instance.FacebookId))
		{
			menuEnumArray.RemoveAt(0);
		}
		
		int showCount = menuEnumArray.Count;
		
		countItems = showCount;
		if(countItems > 0)
		{
			moveSlots.Clear();
			
			mScrollView = NGUITools.FindInParents<UIScrollView>(mGrid.gameObject);
			slotItems = new GUIOptionMenuButton[showCount];
			// Each slot sits one cell below the previous one; for example, grid y 0 with
			// cellHeight 100 gives slots at 0, -100, -200 and so on.
			float localPosY = mGrid.transform.localPosition.y;
			float costH = mGrid.cellHeight;
			float localPosX = (int)direction;
			for(int i = 0; i < slotItems.Length; ++ i)
			{
				// Slot 0 uses the Facebook prefab only while the Facebook entry is still in the
				// list.
				if(i == 0)
				{
					if(string.IsNullOrEmpty(Player.Instance.FacebookId))
					{
						slotItems[i] = FunctionBeta.CreatePrefab<GUIOptionMenuButton>(facebookButtonPrefab, mScrollView.transform);
					}
					else
					{
						slotItems[i] = FunctionBeta.CreatePrefab<GUIOptionMenuButton>(buttonPrefab, mScrollView.transform);
					}
				}
				else
				{
					slotItems[i] = FunctionBeta.CreatePrefab<GUIOptionMenuButton>(buttonPrefab, mScrollView.transform);
				}

				slotItems[i].transform.localPosition = new Vector3(localPosX, localPosY);
				slotItems[i].name = (i + 1) + "_Menu Slot";
				
				MenuType menutype = (MenuType)System.Enum.Parse(typeof(MenuType), menuEnumArray[i]);
				
				slotItems[i].SetValueOnMenu(menutype);
				
				if(i < Fit_Move)
				{
					moveSlots.Add(slotItems[i].GetMoved);
				}

				slotItems[i].onClicked = OnButtonMenuClick;
				
				localPosY -= costH;

				// Example: with allowMenus {Sound_Setting, Language}, a Language slot is locked on
				// the first pass, then unlocked on the second, and the loop breaks.
				foreach(MenuType type in allowMenus)
				{
					if(slotItems[i].MenuType != type)
					{
						slotItems[i].LockMenu();
					}
					else
					{
						slotItems[i].UnLockMenu();
						break;
					}
				}
			}
			transform.gameObject.SetActive(true);
			// The panel is activated before the coroutine starts, because Unity can't run
			// coroutines on an inactive object.
			StartCoroutine(WaitForDataStreaming(0.135f));
		}
		else
		{
			transform.gameObject.SetActive(true);
			StartCoroutine(WaitForDataStreaming(0.135f));
		}
	}
	IEnumerator WaitForDataStreaming(float _time)
	{
		yield return new WaitForSeconds(_time);
		if(countItems > 0)
		{
			FadeIn("True Fade");
		}
		else
		{
			StartCoroutine(OnStartFinished());
		}
	}
	List<TweenPosition> moveSlots = new List<TweenPosition>();
	void PlayOnTween( bool _isFadeIn )
	{
		if(_isFadeIn)
		{
			PlaySlotOnTween(
				_isFadeIn, 
				direction, 
				delegate() 
				{
					StartCoroutine(OnStartFinished());
				});
		}
		else
		{
			PlaySlotOnTween(
				_isFadeIn, 
				direction, 
				OnCloseFinished);
		}
	}
	void PlaySlotOnTween(bool _isFadeIn, Direction _direction, System.Action _callback = null)
	{
		// Clears a callback left by an earlier fade so the previous completion action doesn't fire
		// again.
		if(moveSlots[moveSlots.Count - 1].onFinished.Count > 0)
		{
			moveSlots[moveSlots.Count - 1].onFinished.Clear();
		}
		
		EventDelegate.Callback tweenStop = delegate() 
		{
			if(_callback != null)
			{
				_callback();
			}
		};
		
		float startX = (int)_direction;
		if(_isFadeIn)
		{
			// Delays rise by delaySpace per slot; for example, delayIn 0.1 and delaySpace 0.05
			// give 0.1, 0.15 and 0.2, so the last slot finishes last.
			float tempStart = moveVal.delayIn;
			foreach(TweenPosition moveSlot in moveSlots)
			{
				moveSlot.enabled = true;
				
				moveSlot.duration = moveVal.durationIn;
				moveSlot.delay = tempStart;
				moveSlot.animationCurve = moveVal.curveIn;
				
				moveSlot.from = new Vector3(startX, moveSlot.transform.localPosition.y, moveSlot.transform.localPosition.z);
				moveSlot.to = new Vector3(0, moveSlot.transform.localPosition.y, moveSlot.transform.localPosition.z);
				
				moveSlot.ResetToBeginning();
				
				tempStart += moveVal.delaySpace;
			}
		}
		else
		{
			float tempStart = moveVal.delayOut;

			foreach(TweenPosition moveSlot in moveSlots)
			{
				moveSlot.enabled = true;
				
				moveSlot.duration = moveVal.durationOut;
				moveSlot.delay = tempStart;
				moveSlot.animationCurve = moveVal.curveOut;
				
				moveSlot.from = new Vector3(0, moveSlot.transform.localPosition.y, moveSlot.transform.localPosition.z);
				moveSlot.to = new Vector3(startX, moveSlot.transform.localPosition.y, moveSlot.transform.localPosition.z);
				
				moveSlot.ResetToBeginning();

				tempStart += moveVal.delaySpace;
			}
		}
		// Completion is tied to the last tween because it has the largest delay and the same
		// duration as the others.
		moveSlots[moveSlots.Count - 1].AddOnFinished(tweenStop);
	}

	public System.Action onStartFinished;
	IEnumerator OnStartFinished()
	{	
		// Waiting for the end of the frame lets the slide tweens settle before the slots are
		// reparented to the grid and repositioned.
		yield return new WaitForEndOfFrame();
		if(countItems > 0)
		{
			foreach(GUIOptionMenuButton slot in slotItems)
			{
				slot.transform.parent = mGrid.transform;
			}
			mGrid.Reposition();

			mScrollView.UpdateScrollbars(true);
			
			myManager.AddDragScrollView(mScrollView);
		}
		
		btnHeadDisc.onClick = OnHeadDiscButtonClick;
		btnMainmap.onClick = OnMainmapButtonClick;

		AllowClick(true);
		
		// Only a rightward entry reports back to OptionMainPanel.
		if(direction == Direction.Right && myManager.OptionMainPanel != null)
		{
			myManager.OptionMainPanel.OnStartFinished();
		}
		
		if(onStartFinished != null)
		{
			onStartFinished();
		}
	}
	public System.Action onCloseFinished;
	System.Action onInsideCloseFinished;
	void OnCloseFinished()
	{
		if(onCloseFinished != null)
		{
			onCloseFinished();
		}

		if(onInsideCloseFinished != null)
		{
			onInsideCloseFinished();
		}
		
		// Unity defers destruction to the end of the frame, so the lines after this still run.
		Destroy(gameObject);
		
		if(direction == Direction.Right)
		{
			myManager.OptionMainPanel.FadeOut();
		}
	}

	#endregion

	#region Event
	void OnButtonMenuClick(GUIOptionMenuButton _button)
	{
		AllowClick(false);
		myManager.GUIMainSound.OkPlaySound(true);
		if(_button.MenuType == MenuType.Connect_Facebook)
		{
			OnSelectedConnectFacebook();
		}
		if(_button.MenuType == MenuType.Sound_Setting)
		{
			OnSelectedSoundSetting();
		}
		if(_button.MenuType == MenuType.Edit_Name)
		{
			OnSelectedEditName();
		}
		if(_button.MenuType == MenuType.Language)
		{
			OnSelectedLanguage();
		}
		if(_button.MenuType == MenuType.Contact_Us)
		{
			OnSelectedContactUs();
		}
		
		// Every other choice slides the menu left, and OnCloseFinished then fades in the sub panel
		// that the call above stored in onInsideCloseFinished; the Facebook dialog opens over the
		// menu instead.
		if(_button.MenuType != MenuType.Connect_Facebook)
		{
			direction = Direction.Left;
			FadeOut();
		}
	}

	void OnSelectedConnectFacebook()
	{
		// The closures below capture these flags, and the dialog callbacks set them before
		// OnCloseFinished reads them.
		bool isConnectedFB = false;
		bool isBindNewUser = false;
		
		AllowClick(false);
		
		mScrollView.enabled = false;
		ConnectFBManager cFB = ConnectFBManager.ShowConnectFacebook(gameObject, true, true);
		cFB.OnConnectedFB = delegate() 
		{
			isConnectedFB = true;
		};
		cFB.OnBindNewUser = delegate() 
		{
			isBindNewUser = true;
		};
		
		cFB.OnCloseFinished = delegate() 
		{
			mScrollView.enabled = true;
			
			// After a successful connect the Facebook slot is hidden and the grid is closed up
			// over the gap; binding a new user also refreshes the player-dependent UI and tutorial
			// state.
			if(isConnectedFB)
			{
				if(isBindNewUser)
				{
					GUIServiceBackgroundManager.Instance.PlayerStatusBar.UpdateValue();
					GUIServiceBackgroundManager.Instance.mainmapBackgroundMainPanel.ResetValue();
					GUIServiceBackgroundManager.Instance.onBack = null;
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
				slotItems[0].gameObject.SetActive(false);
				
				mGrid.Reposition();
				
				mScrollView.ResetPosition();
			}
			
			AllowClick(true);
		};
	}
	void OnSelectedSoundSetting()
	{
		// Sub panels share this panel's parent and layer, and their fade-in waits until this panel
		// has slid out.
		GUIOptionSoundSettingPanel soundSetting = FunctionBeta.CreatePrefab<GUIOptionSoundSettingPanel>(soundSettingPanelPrefab, transform.parent);
		NGUITools.SetLayer(soundSetting.gameObject, gameObject.layer);
		
		onInsideCloseFinished = delegate() 
		{
			soundSetting.FadeIn();
		};
	}
	void OnSelectedEditName()
	{
		GUIOptionEditNamePanel editname = FunctionBeta.CreatePrefab<GUIOptionEditNamePanel>(editNamePanelPrefab, transform.parent);
		NGUITools.SetLayer(editname.gameObject, gameObject.layer);
		
		onInsideCloseFinished = delegate() 
		{
			editname.FadeIn();
		};
	}
	void OnSelectedLanguage()
	{
		GUIOptionLanguageSettingPanel languagePanel = FunctionBeta.CreatePrefab<GUIOptionLanguageSettingPanel>(languagePanelPrefab, transform.parent);
		NGUITools.SetLayer(languagePanel.gameObject, gameObject.layer);
		
		onInsideCloseFinished = delegate() 
		{
			languagePanel.FadeIn();
		};
	}
	void OnSelectedContactUs()
	{
		GUIOptionContactUsPanel contact = FunctionBeta.CreatePrefab<GUIOptionContactUsPanel>(contactPanelPrefab, transform.parent);
		NGUITools.SetLayer(contact.gameObject, gameObject.layer);
		
		onInsideCloseFinished = delegate() 
		{
			contact.FadeIn();
		};
	}
	void OnSelectedHelp()
	{
		GUIOptionHelpPanel helpPanel = FunctionBeta.CreatePrefab<GUIOptionHelpPanel>(helpPanelPrefab, transform.parent);
		NGUITools.SetLayer(helpPanel.gameObject, gameObject.layer);
		
		onInsideCloseFinished = delegate() 
		{
			helpPanel.FadeIn();
		};
	}
	void OnSelectedDevelopersOfficial()
	{
		GUIOptionDevelopersPanel devPanel = FunctionBeta.CreatePrefab<GUIOptionDevelopersPanel>(developPrefab, transform.parent);
		NGUITools.SetLayer(devPanel.gameObject, gameObject.layer);
		
		onInsideCloseFinished = delegate() 
		{
			devPanel.FadeIn();
		};
	}
	
	#endregion
}
