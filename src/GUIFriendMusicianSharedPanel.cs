/*
 * Shows the player's inventory characters as a scrolling grid of slots so one can be picked for
 * sharing. SetValueOnStart loads the inventory and waits for a sprite provider before building the
 * slots. It then waits a frame and a short delay, resets the scroll view and slides the panel in;
 * only when that tween ends are the buttons wired and clicks enabled. Tapping a slot plays its
 * tween and opens a confirm popup; OK sends a share request, an error offers a retry, and success
 * leaves the way the head-disc button does. Sorting slides the list out, refills the existing
 * slots in place and slides it back in. Closing slides out, runs the close callbacks and destroys
 * the panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class GUIFriendMusicianSharedPanel : GUIBaseFadePanel
{
    /// <summary>
    /// One tween serves both the open/close move and the sort move. Each Play method clears its
    /// finished list first, so only the most recently added callback runs.
    /// </summary>
    public TweenPosition mainMover;
    public TweenScale noitemScaler;
	public GUIMoveValue mainMoveVal;
	public GUIMoveValue sortMoveVal;
	public GUIScaleValue noitemScaleVal;
	public UIGrid  mGrid;
	private UIScrollView mScrollView;
    public UIPanel view;
	private UILabel mNoitemLabel;
    public GameObject slotPrefab;
    /// <summary>
    /// Holds one slot for every inventory character. It is created once in SetValueOnStart, and
    /// sorting only rewrites and hides entries, never resizes them.
    /// </summary>
    private GUIFriendMusicianShareSlot[] itemSlots;

    public GameObject mainmenuPanelPrefab;
    private List<Character> itemList;
	/// <summary>
	/// Assigned in the sprite provider callback before the fade-in starts. The sort button is only
	/// wired after the fade-in, so sorting always finds it set.
	/// </summary>
	private SpriteProvider<Character> cacheImage;

    private int countItems;
    /// <summary>
    /// Integer forms of the instrument and genre flags last used. They are set by GetInitialSort,
    /// updated after each sort, and turned back into enums so the sort panel reopens with the
    /// previous choice.
    /// </summary>
    private int lastMusicianType = 0;
    private int lastGenre = 0;

    public Action OnCallBack;

    public Action<PopupWindow> OnClickShareFeaturing;
    public bool isInGameTutorial;

    /// <summary>
    /// Has no bounds check and is valid only once the sprite callback has filled itemSlots.
    /// </summary>
    public Vector3 GetMusicianShareSlotPos(int index)
    {
        return itemSlots[index].transform.position;
    }

    /// <summary>
    /// Gives the chosen slot the requested state and turns every other slot off. For example, index
    /// 2 of 5 sets slot 2 to status and disables slots 0, 1, 3 and 4. An index at or above Length
    /// only logs an error. A negative index passes the check and disables every slot.
    /// </summary>
    public void SetEnableItemSlot(int index, bool status)
    {
        if (index < itemSlots.Length)
        {
            for (int i = 0; i < itemSlots.Length; i++)
            {
                if (i == index)
                {
                    itemSlots[index].AllowClick(status);
                }
                else
                {
                    itemSlots[i].AllowClick(false);
                }
            }
        }
        else
        {
            Debug.LogError("Index Out Of Range");
        }
    }

    public void FadeIn()
    {
        SetValueOnStart();
    }

    public void FadeBack()
    {
        SetValueOnStart();
    }

    /// <summary>
    /// Order: block input, drop the button handlers so they cannot fire again, remove the
    /// scrollbar, then tween out. The tween ends in OnCloseFinished, which destroys the panel.
    /// </summary>
    public void FadeOut()
    {
        AllowClick(false);
        if(headTitle != null) 
        {
            headTitle.FadeOut();
        }
        if(btnHeadDisc.onClick != null) 
        {
            btnHeadDisc.onClick = null;
        }
        if(btnMainmap.onClick != null) 
        {
            btnMainmap.onClick = null;
        }
        if(mScrollView != null && mScrollView.verticalScrollBar != null)
        {
            Destroy(mScrollView.verticalScrollBar.gameObject);
        }
        PlayOnTween(false);
    }

    /// <summary>
    /// Reached from WaitForDataStreaming once the layout has settled. It returns the message
    /// unchanged.
    /// </summary>
    protected override string FadeIn(string _msg)
    {
        headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Musician, false);
		PlayOnTween(true);
        return _msg;
    }

    /// <summary>
    /// The main menu panel is created right away, but its FadeBack waits in onInsideCloseFinished
    /// until this panel has finished closing.
    /// </summary>
    protected override void OnHeadDiscButtonClick()
    {
        btnHeadDisc.onClick = null;
        if(myManager.FriendMainPanel != null) 
        {
            var panel = myManager.FriendMainPanel.CreateMainmenuPanel();
            onInsideCloseFinished = ()=>
            {
                panel.FadeBack();
            };
        } 
        FadeOut();
    }

    /// <summary>
    /// Clearing the handler first stops a second tap from running this again. The main panel's
    /// close runs only after this panel's own close tween ends.
    /// </summary>
    protected override void OnMainmapButtonClick()
    {
        btnMainmap.onClick = null;
        if(myManager.FriendMainPanel != null) 
        {
            onInsideCloseFinished = ()=>
            {
                myManager.FriendMainPanel.OnCloseFinished(true);
            };
        }
        FadeOut();
    }

    /// <summary>
    /// Unity makes a destroyed object compare equal to null, so callbacks that arrive after Destroy
    /// return here. The slots and head title change only when there are items; the two head buttons
    /// change every time.
    /// </summary>
    public override void AllowClick(bool _isAllow)
    {
        if(this == null) 
        {
            return;
        }
        if(countItems > 0) 
        {
            if(headTitle != null)
            {
                headTitle.AllowClick(_isAllow);
            }
			foreach (GUIFriendMusicianShareSlot slot in itemSlots) {
				slot.AllowClick (_isAllow);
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

    /// <summary>
    /// Resets the no-item scale and panel alpha to hidden, then sizes itemSlots to the full
    /// inventory. With items, the slots are built later in the sprite callback. With none, the
    /// no-item text is set at once. Both paths end in AdjustAnchor.
    /// </summary>
    protected override void SetValueOnStart()
    {
        base.SetValueOnStart();
        noitemScaler.transform.localScale = noitemScaleVal.start;
        base.gameObject.GetComponent<UIPanel>().alpha = 0;
        transform.gameObject.SetActive(true);

        itemList = DynamicSingleton<DataManager>.Instance.Inventory.FindAll();
        countItems = itemList.Count;
        mScrollView = NGUITools.FindInParents<UIScrollView>(mGrid.gameObject);
        itemSlots = new GUIFriendMusicianShareSlot[countItems];

        if (countItems > 0)
        {   
            GUISortFilterTypes sortFilter = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Musician_Friends_Sort_Key);
            List<Character> itemsInitSort = GetInitialSort(itemList);

            // The inventory has items, but the initial sort may still return none; the label then
            // explains that the filter emptied the list.
            if(itemsInitSort.Count <= 0)
            {
                NoitemSetText(sortFilter);
            }
			 
            // Every slot is created, including those past the sorted count, which are hidden so a
            // later sort can show them. For example, 10 characters with 7 passing the initial sort
            // leave slots 7 to 9 inactive.
            SpriteProviderFactory.Instance.GetSpriteProvider(itemList, (SpriteProvider<Character> img) =>
            {
				
                for (int i = 0; i < itemSlots.Length; i++)
                {
                    itemSlots[i] = FunctionBeta.CreatePrefab<GUIFriendMusicianShareSlot>(slotPrefab, mGrid.transform);
					// Slot names are numbered from 1.
					itemSlots [i].name =  (i+1) + "_Musician Share Slot";
                    if (i < itemsInitSort.Count)
                    {
                        Character chara = itemsInitSort[i];
						itemSlots[i].SetValueOnMusicianSlot(chara, img.GetSprite(chara), view);
                        itemSlots[i].gameObject.SetActive(true);
                    }
                    else 
                    {
                        itemSlots[i].gameObject.SetActive(false);
                    }
					// Both handlers are attached to every slot, hidden ones included.
					itemSlots[i].onClicked = OnItemSlotClick;
                    itemSlots[i].onPressed = OpenProfileCard;
                }
                mGrid.Reposition();
				cacheImage = img;
                transform.gameObject.SetActive(true);
                StartCoroutine(AdjustAnchor());
            });
        }
        else
        {
            NoitemSetText(null);
            mGrid.Reposition();
            transform.gameObject.SetActive(true);
            StartCoroutine(AdjustAnchor());
        }
    }

    /// <summary>
    /// Waits for the end of the frame and then 0.135 s so the grid reposition is applied before the
    /// scroll view is reset.
    /// </summary>
    IEnumerator AdjustAnchor()
    {
        yield return new WaitForEndOfFrame();
        StartCoroutine(WaitForDataStreaming(0.135f));
    }

    /// <summary>
    /// Alpha becomes 1 only after the mover is put at its start position, so the list is not seen
    /// at its final place before the tween.
    /// </summary>
    protected override IEnumerator WaitForDataStreaming(float _time)
    {
        yield return new WaitForSeconds(_time);
        mScrollView.ResetPosition();
        mainMover.transform.localPosition = mainMoveVal.start;
        base.gameObject.GetComponent<UIPanel>().alpha = 1;
        FadeIn("edit..01/07/58");
    }

    /// <summary>
    /// Starts with every instrument and genre flag set and the sort filter saved under the share
    /// key. It records those flags as the last choice for the sort panel.
    /// </summary>
    private List<Character> GetInitialSort(List<Character> _input)
    {
        GUISortFilterTypes sortFilter = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Musician_Share_Sort_Key);
        MusicalInstrument initMusicianTypes = MusicalInstrument.String | MusicalInstrument.Keyboard | MusicalInstrument.Wind | MusicalInstrument.Percussion | MusicalInstrument.Mystery;
        Genre initGenres = Genre.Rock | Genre.Jazz | Genre.Classic | Genre.Country;
        lastMusicianType = FunctionBeta.getEnumValue(initMusicianTypes);
        lastGenre = FunctionBeta.getEnumValue(initGenres);
        return GUISortFunction.GetInitSort(_input, sortFilter, initMusicianTypes, initGenres, 0);
    }

    /// <summary>
    /// The label is fetched once and cached. A null filter gives the generic text, the listed sort
    /// kinds share one text, Evolution has its own, and any other value falls back to the generic
    /// one. The text is wrapped in quotes.
    /// </summary>
    private void NoitemSetText(GUISortFilterTypes? _filter)
    {
        if (mNoitemLabel == null)
        {
            mNoitemLabel = noitemScaler.GetComponent<UILabel>();
        }
        
        if (_filter == null)
        {
            mNoitemLabel.text = "\"" + Localization.Get(LocalizeRuntimeMenu.Instance.no_item) + "\"";
        }
        else
        {
            switch (_filter.Value)
            {
                case GUISortFilterTypes.Name:
                case GUISortFilterTypes.Times:
                case GUISortFilterTypes.Bookmark:
                case GUISortFilterTypes.Type:
                case GUISortFilterTypes.Genre:
                case GUISortFilterTypes.Reputation:
                case GUISortFilterTypes.Hp:
                case GUISortFilterTypes.Rec:
                case GUISortFilterTypes.Atk:
                case GUISortFilterTypes.Cri:
                case GUISortFilterTypes.Level:
                {
                    mNoitemLabel.text = "\"" + Localization.Get(LocalizeRuntimeMenu.Instance.no_item_by_sort) + "\"";
                }
                break;
                case GUISortFilterTypes.Evolution:
                {
                    mNoitemLabel.text = "\"" + Localization.Get(LocalizeRuntimeMenu.Instance.no_item_by_evolution) + "\"";
                }
                break;
                default:
                {
                    mNoitemLabel.text = "\"" + Localization.Get(LocalizeRuntimeMenu.Instance.no_item) + "\"";
                }
                break;
            }
        }
    }

    /// <summary>
    /// The label is non-null only after NoitemSetText ran, so the label tween plays only when a
    /// no-item message was set. On close it shrinks only if its x scale is above the start value,
    /// meaning it was grown.
    /// </summary>
    protected override void PlayOnTween(bool _isFadeIn)
    {
        if (_isFadeIn)
        {
            if(mNoitemLabel != null) 
            {
				PlayNoitemScaleOnTween(true);
            }
			// When this tween ends, OnStartFinished wires the buttons.
			PlayMainMoveOnTween(true, OnStartFinished);
        }
        else
        {
			PlayMainMoveOnTween(false, OnCloseFinished);
            if(mNoitemLabel != null) 
            {
                if(noitemScaler.transform.localScale.x > noitemScaleVal.start.x) 
                {
					PlayNoitemScaleOnTween(false);
                }
            }
        }
    }

    /// <summary>
    /// The mover's finished list is cleared because it is shared with the sort tween. Otherwise a
    /// close could also fire OnStartFinished. Fade-in runs from start to end, and fade-out runs the
    /// same path backwards.
    /// </summary>
    private void PlayMainMoveOnTween(bool _isFadeIn, Action _callback = null)
    {
        if(mainMover.onFinished.Count > 0) 
        {
            mainMover.onFinished.Clear();
        }

		EventDelegate.Callback call = delegate 
        {
            if(_callback != null) 
            {
                _callback();
            }
        };
        if(_isFadeIn) 
        {  
            mainMover.enabled = true;
            mainMover.duration = mainMoveVal.durationIn;
            mainMover.delay = mainMoveVal.delayIn;
            mainMover.animationCurve = mainMoveVal.curveIn;
            mainMover.from = mainMoveVal.start;
            mainMover.to = mainMoveVal.end;
            mainMover.ResetToBeginning();  
        }
        else
        {
            mainMover.enabled = true;
            mainMover.duration = mainMoveVal.durationOut;
            mainMover.delay = mainMoveVal.delayOut;
            mainMover.animationCurve = mainMoveVal.curveOut;
            mainMover.from = mainMoveVal.end;
            mainMover.to = mainMoveVal.start;
            mainMover.ResetToBeginning(); 
        }
        mainMover.AddOnFinished(call);
    }

    /// <summary>
    /// Uses the same mover as PlayMainMoveOnTween with the sort values, and is played out and back
    /// around refilling the slots.
    /// </summary>
    private void PlaySortedMoveOnTween(bool _isFadeIn, Action _callback = null)
    {
        if(mainMover.onFinished.Count > 0) 
        {
            mainMover.onFinished.Clear();
        }
        
		EventDelegate.Callback call = delegate 
        {
            if(_callback != null) 
            {
                _callback();
            }
        };
        if(_isFadeIn) 
        {  
            mainMover.enabled = true;
            mainMover.duration = sortMoveVal.durationIn;
            mainMover.delay = sortMoveVal.delayIn;
            mainMover.animationCurve = sortMoveVal.curveIn;
            mainMover.from = sortMoveVal.start;
            mainMover.to = sortMoveVal.end;
            mainMover.ResetToBeginning();  
        }
        else
        {
            mainMover.enabled = true;
            mainMover.duration = sortMoveVal.durationOut;
            mainMover.delay = sortMoveVal.delayOut;
            mainMover.animationCurve = sortMoveVal.curveOut;
            mainMover.from = sortMoveVal.end;
            mainMover.to = sortMoveVal.start;
            mainMover.ResetToBeginning(); 
        }
        mainMover.AddOnFinished(call);
    }
	
    /// <summary>
    /// Scales the no-item label, clearing earlier finished callbacks in the same way.
    /// </summary>
    private void PlayNoitemScaleOnTween(bool _isFadeIn, Action _callback = null)
	{
		if(noitemScaler.onFinished.Count > 0)
		{
			noitemScaler.onFinished.Clear();
		}
		
		EventDelegate.Callback call = delegate 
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
		noitemScaler.AddOnFinished(call);
	}

    protected override void OnStartFinished()
    {
        StartCoroutine(FFPS_Finished());
    }

    /// <summary>
    /// Waits a frame before wiring buttons. Drag scrolling and the sort button are set up only when
    /// there are items. Clicks are enabled before the outer onStartFinished runs.
    /// </summary>
    protected override IEnumerator FFPS_Finished()
    {
        yield return new WaitForEndOfFrame();
        btnHeadDisc.onClick = OnHeadDiscButtonClick;  
        btnMainmap.onClick = OnMainmapButtonClick;
        mScrollView.UpdateScrollbars(true);
        if (countItems > 0)
        {
            myManager.AddDragScrollView(mScrollView);
            headTitle.onSortButtonClicked = OnSortButtonClicked;
        }
        AllowClick(true);
        if (onStartFinished != null)
        {
            onStartFinished();
        }
    }

    /// <summary>
    /// Runs the outer callback, then the one set by the head-disc or main-map button, then destroys
    /// the panel.
    /// </summary>
    protected override void OnCloseFinished()
    {
        if(onCloseFinished != null) 
        {
            onCloseFinished();
        }
        if(onInsideCloseFinished != null) 
        {
            onInsideCloseFinished();
        }
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Blocks input while the slot's own scale tween plays; the confirm popup opens when that tween
    /// ends.
    /// </summary>
    private void OnItemSlotClick(GUIFriendMusicianShareSlot _slot)
    {
        AllowClick(false);
        mySound.OkPlaySound(true);
        _slot.PlayButtonScaleOnTween(() =>
        {
            ConfirmCharacterTextbox(_slot);
        });
    }

    /// <summary>
    /// Reached from a slot's press handler. Input stays blocked until the full card closes.
    /// </summary>
    public void OpenProfileCard(Character _character)
    {
        AllowClick(false);
        mySound.OkPlaySound(true);
        GUIFullCardMainPanel fullCard = myManager.CreateFullcard();
        fullCard.onCloseFinished = delegate 
        {
            AllowClick(true);
        };
        fullCard.FadeIn(_character, null);
    }

    /// <summary>
    /// OnClickShareFeaturing gets the popup before its labels are filled in.
    /// </summary>
    private void ConfirmCharacterTextbox(GUIFriendMusicianShareSlot _slot)
    {
        AllowClick(false);
        PopupWindow.Layout _layout = PopupWindow.Layout.OK_CANCEL;
        _layout = isInGameTutorial ? PopupWindow.Layout.OK_CANCEL : PopupWindow.Layout.OK_CANCEL;
        // The tutorial uses the same OK and Cancel layout.
        PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), _layout, true, true);
        
        if(OnClickShareFeaturing != null)
        {
            OnClickShareFeaturing(msg);
        }
        

        msg.HeaderLabel = "CONFIRM CHARACTER";
        msg.DescriptionLabel = "share " + _slot.Value.Name + " ?";
        msg.OKLabel = Localization.Get("ok_label");
        msg.CancelLabel = Localization.Get("cancel_label");
        // onClosed is set inside onSelected, so the chosen action runs only after the popup has
        // closed. OK sends the share request. Cancel re-enables input and raises OnCallBack.
        msg.onSelected = (bool ok) =>
        {
            msg.onClosed = () =>
            {
                if (ok)
                {
                    RequestSelectedShare(_slot.Value);
                }
                else
                {
                    AllowClick(true);
                    if(OnCallBack != null)
                    {
                        OnCallBack();
                    }
                }
            };
        };
    }

	/// <summary>
	/// The loading box gets float.MaxValue so it stays until the response callback fades it out.
	/// </summary>
	private void RequestSelectedShare(Character _character)
    {
        AllowClick(false);

		GUIEvolutionLoading loadingBox = myManager.CreateLoadingBox();
		loadingBox.FadeIn (float.MaxValue);
		DynamicSingleton<DataManager>.Instance.Share(_character, (string error) => 
		{
			loadingBox.FadeOut ();

			// The error text becomes the popup header. OK retries with the same character, showing
			// a new loading box each time. Cancel restores input and raises OnCallBack.
			if (error != null) 
			{
                PopupWindow.Layout _layout = PopupWindow.Layout.OK_CANCEL;
				_layout = isInGameTutorial ? PopupWindow.Layout.OK_CANCEL : PopupWindow.Layout.OK_CANCEL;
                PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), _layout, true, true);
				msg.HeaderLabel = error;
				msg.DescriptionLabel = Localization.Get("try_again_message");
				msg.onSelected = (bool ok) => 
				{
					msg.onClosed = () =>
					{
						if (ok) 
						{
							RequestSelectedShare(_character);
						}
                        else
                        {
                            AllowClick(true);
                            if(OnCallBack != null)
                            {
                                OnCallBack();
                            }
                        }
					};
				};
			} 
			else 
			{
				Debug.Log("Selected Shared Success ");

				// On success the head-disc path is reused, returning to the main menu panel and
				// closing this one.
				OnHeadDiscButtonClick();
			}
		});
    }

    
    /// <summary>
    /// The sort panel always receives the full inventory list, not the currently shown subset,
    /// along with the saved filter and the last flags.
    /// </summary>
    private void OnSortButtonClicked()
    {
        AllowClick(false);
        mySound.OkPlaySound(true);
        GUISortFilterTypes sortFilter = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Musician_Share_Sort_Key);
        MusicalInstrument lucMusicianTypes = FunctionBeta.getEnum<MusicalInstrument>(lastMusicianType);
        Genre lucGenres = FunctionBeta.getEnum<Genre>(lastGenre);
        headTitle.OpenSortPanel(itemList, sortFilter, lucMusicianTypes, lucGenres, OnSortedCallback);
    }

    /// <summary>
    /// Closing the sort panel without choosing only restores input. A chosen sort shrinks any shown
    /// no-item label, slides out, refills the slots, slides back in, and only then re-enables
    /// clicks.
    /// </summary>
    private void OnSortedCallback(GUISortResultData _result)
    {
        if (!_result.IsSelectedSort)
        {
            AllowClick(true);
        }
        else
        {
			if(mNoitemLabel != null) 
			{
				if(noitemScaler.transform.localScale.x > noitemScaleVal.start.x) 
				{
					PlayNoitemScaleOnTween(false);
				}
			}
            PlaySortedMoveOnTween(false, () =>
            {
                SetItemsAfterSorted(_result, () =>
                {
                    PlaySortedMoveOnTween(true, () =>
                    {
                        Debug.Log("SortBeta Finished");
                        AllowClick(true);
                    });
                });
            });
        }
    }

	 /// <summary>
	 /// Saves the chosen filter and flags first, so the next open and the next sort panel start
	 /// from them. An empty result shows and grows the no-item label. The callback runs
	 /// synchronously once the slots are refilled.
	 /// </summary>
	 private void SetItemsAfterSorted(GUISortResultData _result, Action _callback)
    {
        PlayerPrefs.SetString(GUIPlayerPrefKey.Instance.Musician_Share_Sort_Key, _result.SortFilter.ToString());
        lastMusicianType = FunctionBeta.getEnumValue(_result.MusicianTypes);
        lastGenre = FunctionBeta.getEnumValue(_result.Genres);
        if(_result.Characters.Count <= 0)
        {
            NoitemSetText(_result.SortFilter);
			PlayNoitemScaleOnTween(true);
        }
        SetItemsNewAlinement(_result.Characters);
        _callback();
    }

    /// <summary>
    /// Reuses the existing slots. Entries past itemSlots.Length are not shown, and the rest are
    /// hidden. The grid is repositioned and the scroll view reset so the list starts at its first
    /// item.
    /// </summary>
    private void SetItemsNewAlinement(List<Character> _input)
    {
        for (int i = 0; i < itemSlots.Length; i++)
        {
            if (i < _input.Count)
            {
                Character chara = _input[i];
                itemSlots[i].SetValueOnMusicianSlot (chara, cacheImage.GetSprite (chara), view);
                itemSlots[i].gameObject.SetActive(true);
            }
            else 
            {
                itemSlots[i].gameObject.SetActive(false);
            }
        }
        mGrid.Reposition();
        mScrollView.ResetPosition();
    }
}
