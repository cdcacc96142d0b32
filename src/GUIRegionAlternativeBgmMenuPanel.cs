/*
 * Builds and animates a scrolling list of alternative background-music slots for one region, then
 * tears the list down when the player leaves. SetValueOnStart fetches the region's BGM list from
 * the inventory and creates one slot per entry, first under the scroll view. After a short delay,
 * FadeIn(string) shows the panel and plays the entry tween. When the tween ends, FFPS_Finished
 * moves the slots into the grid and turns on the buttons. Leaving through the head-disc button,
 * the main-map button or a slot pick runs FadeOut, whose exit tween ends in OnCloseFinished: it
 * runs the navigation delegate stored in onInsideCloseFinished and then destroys the panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GUIRegionAlternativeBgmMenuPanel : GUIBaseFadePanel
{
    /// <summary>
    /// Only this many slots, counted from the top, get an entry slide-in tween; slots further down
    /// are not animated on entry.
    /// </summary>
    private const int MAX_MOVER = 4;

	public TweenScale noitemScaler;
	
	public GUISlotScrollMoveValue slotMoveVal;
	
	public GUIScaleValue noitemScaleVal;
	
	public UIGrid mGrid;

    private UIScrollView mScrollView;

    /// <summary>
    /// Not owned by this panel: SetValueOnStart takes it from RegionMainPanel, and this panel only
    /// rewires its click handler and volume tweens.
    /// </summary>
    private GUIRegionAlternetiveBgmButton btnMusic;
	
	public GameObject itemPrefab;
	
	private GUIRegionAlternativeBgmMenuSlot[] itemSlots;
	
	private Region mRegion;

    private Chapter mChapter;

	private bool isBackTomainmap;
	
	/// <summary>
	/// Set only when a slot is picked (not its disc); After_Most then stops music from either the
	/// button or a slot preview.
	/// </summary>
	private bool isHasSelected;
	
	private int countItems;
	
	private GUIDirection mDirection = GUIDirection.Right;
	
	/// <summary>
	/// Tweens driven by PlaySlotOnTween; its last entry carries the completion callback, so the
	/// list must not be empty when that method runs.
	/// </summary>
	private List<TweenPosition> itemsMover = new List<TweenPosition>();

    public GUIRegionAlternativeBgmMenuPanel()
    {
    }
	
	/// <summary>
	/// Both public entry points only record region, chapter and a right-hand direction, then
	/// rebuild the panel.
	/// </summary>
	public void FadeIn(Region _region,Chapter _chapter)
	{
		this.mDirection = GUIDirection.Right;
		this.mRegion = _region;
		this.mChapter = _chapter;

		this.SetValueOnStart();
	}

	public void FadeBack(Region _region,Chapter _chapter)
	{
		this.mDirection = GUIDirection.Right;
		this.mRegion = _region;
		this.mChapter = _chapter;

		this.SetValueOnStart();
	}
	
	/// <summary>
	/// Clicks are blocked and the header handlers removed first, so a second press during the exit
	/// tween cannot start another close. The exit tween's callback is OnCloseFinished, which
	/// destroys this panel.
	/// </summary>
	public void FadeOut()
	{
		this.AllowClick(false);
		this.btnHeadDisc.onClick = null;
		this.btnMainmap.onClick = null;
		
		if(mScrollView != null && mScrollView.verticalScrollBar != null)
		{
			this.mScrollView.verticalScrollBar.gameObject.SetActive(false);
		}
		
		this.headTitle.FadeOut();
		this.myManager.ClearDragScrollView();
		this.PlayOnTween(false);
	}
	
	/// <summary>
	/// Runs from WaitForDataStreaming; the panel stays at alpha 0 from SetValueOnStart until here.
	/// </summary>
	protected override string FadeIn (string _msg)
	{
		this.gameObject.GetComponent<UIPanel>().alpha = 1f;
		
		headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Region_Menu,"alternative",true);
		
		PlayOnTween(true);
		
		return _msg;
	}
	
	/// <summary>
	/// Before closing, the exit tween is limited to slots that VerifyInvisibility reports for the
	/// scroll panel, so off-screen rows in a long list are not animated.
	/// </summary>
	private void GetNewMover()
	{
		if(countItems > 0)
		{
            this.itemsMover.Clear();

			foreach(GUIRegionAlternativeBgmMenuSlot slot in this.itemSlots)
			{
				if(slot.VerifyInvisibility( mScrollView.panel ))
				{
					this.itemsMover.Add(slot.Mover);
				}
			}
		}
	}
	
	/// <summary>
	/// Picks the panel to return to: the stage menu if a chapter was given, otherwise the chapter
	/// menu. That panel is created now but only faded back in after this panel's exit tween, via
	/// onInsideCloseFinished, and After_Most runs first to stop preview audio.
	/// </summary>
	protected override void OnHeadDiscButtonClick ()
	{
		if(this.myManager.RegionMainPanel != null)
		{
			if(this.mChapter != null)
			{
				GUIRegionStageMenuPanel myPanel = this.myManager.RegionMainPanel.CreateStageMenuPanel();
				
				onInsideCloseFinished = delegate () {
					
					this.After_Most();
					
					myPanel.FadeBack(this.mRegion,this.mChapter,true);
				};
			}
			else
			{
				GUIRegionChapterMenuPanel myPanel = this.myManager.RegionMainPanel.CreateChapterMenuPanel();
				
				onInsideCloseFinished = delegate () {
					
					this.After_Most();
					
					myPanel.FadeBack(this.mRegion,false);
				};
			}
		}
		
		this.GetNewMover();
		
		this.mDirection = GUIDirection.Right;
		this.FadeOut();
	}
	
	/// <summary>
	/// Marks the close as a return to the main map, so PlayOnTween also slides the shared BGM
	/// element out and fades the head image.
	/// </summary>
	protected override void OnMainmapButtonClick ()
	{
		this.isBackTomainmap = true;
		
		if(this.myManager.RegionMainPanel != null)
		{
			onInsideCloseFinished = delegate () {
				
				this.myManager.RegionMainPanel.OnCloseFinished(true);
			};
		}
		
		this.GetNewMover();
		
		this.mDirection = GUIDirection.Right;
		this.FadeOut();
	}
	
	public override void AllowClick (bool _isAllow)
	{
		// Unity's overloaded equality makes this true for a destroyed component, so delayed
		// callbacks that arrive after Destroy do nothing.
		if(this == null) return;
		
		if(countItems > 0)
		{
			foreach(GUIRegionAlternativeBgmMenuSlot item in this.itemSlots)
	        {
	            item.AllowClick(_isAllow);
	        }
		}
		
		this.btnHeadDisc.AllowClick(_isAllow);
		this.btnMainmap.AllowClick(_isAllow);
		this.btnMusic.AllowClick(_isAllow);
	}
	
	/// <summary>
	/// Starts with the panel invisible and the empty-list graphic scaled to zero, so both can tween
	/// in later.
	/// </summary>
	protected override void SetValueOnStart ()
	{
		base.SetValueOnStart ();
		
		this.noitemScaler.transform.localScale = Vector3.zero ;
		
		gameObject.GetComponent<UIPanel>().alpha = 0f;

		btnMusic = this.myManager.RegionMainPanel.btnMusic;
		
		var mList = DynamicSingleton<DataManager>.Instance.Inventory.FindAlternativeBgmByRegion(mRegion);
		
		Debug.Log("alternative list count : "+mList.Count+" +count :"+DynamicSingleton<DataManager>.Instance.Inventory.CountAlternativeBgms());
		
		countItems = mList.Count;
		
		// Slots are stacked down from the grid's own y by cellHeight: with grid y 0 and cellHeight
		// 100, slots sit at 0, -100, -200. The x start is the direction enum's underlying value,
		// so every slot begins offset to that side.
		if(countItems > 0)
		{
			itemsMover.Clear();
			this.mScrollView = NGUITools.FindInParents<UIScrollView>(this.mGrid.gameObject);
			this.itemSlots = new GUIRegionAlternativeBgmMenuSlot[countItems];
			
			float startPosY = this.mGrid.transform.localPosition.y ;
			float fixPosY = this.mGrid.cellHeight ;
			float startPosX = (float)this.mDirection;
			
			for(int i = 0;i < itemSlots.Length;i++)
			{
				itemSlots[i] = FunctionBeta.CreatePrefab<GUIRegionAlternativeBgmMenuSlot>(this.itemPrefab, this.mScrollView.transform);
                itemSlots[i].transform.localPosition = new Vector3(startPosX, startPosY, 0f);
                itemSlots[i].name = (i + 1) + "_Alternative Bgm Slot";
                itemSlots[i].SetValueOnAlternativeBgmMenu(this.mRegion, mList[i]);
				
				if(i < MAX_MOVER)
				{
					itemsMover.Add(itemSlots[i].Mover);
				}
				
				itemSlots[i].onClicked = this.OnItemClick;
				
				startPosY -= fixPosY;
			}
			
			// Both branches show the object and wait 0.135 seconds before the tween-in.
			this.transform.gameObject.SetActive(true);

            this.StartCoroutine(WaitForDataStreaming(0.135f));
		}
		else
		{
			this.transform.gameObject.SetActive(true);

            this.StartCoroutine(WaitForDataStreaming(0.135f));
		}
	}

	protected override IEnumerator WaitForDataStreaming( float _time )
	{
        yield return new WaitForSeconds(_time);
		
		FadeIn("edit...20/11/58");
	}
	
	protected override void PlayOnTween(bool _isFadeIn)
	{
		if(_isFadeIn)
		{
			if(countItems > 0)
			{
                PlaySlotOnTween(true, this.mDirection, this.OnStartFinished);
			}
			else
			{
				PlayNoItemScaleOnTween(true,this.OnStartFinished);
			}
		}
		else
		{
			if(countItems > 0)
			{
                PlaySlotOnTween(false, this.mDirection, this.OnCloseFinished);
			}
			else
			{
				// A scale x of 0 means the empty-list graphic never finished appearing, so the
				// close completes at once instead of waiting on a tween.
				if(this.noitemScaler.transform.localScale.x > 0f)
				{
					PlayNoItemScaleOnTween(false,this.OnCloseFinished);
				}
				else
				{
					OnCloseFinished();
				}
			}
			
			if(isBackTomainmap)
			{
				this.PlayAlternativeMove(false,mDirection);
				this.myManager.RegionMainPanel.PlayHeadImageAlphaOnTween(false);
			}
		}
	}
	
	private void PlayAlternativeMove(bool _isFadeIn,GUIDirection _direction)
	{
		// The Tomb and Side_Story regions are skipped, and the shared BGM element is not moved for
		// them.
		if(this.mRegion == Region.Tomb || this.mRegion == Region.Side_Story) return;
		
		if(_isFadeIn)
		{
			this.myManager.RegionMainPanel.PlayAltenativeBgmMoveOnTween(
				true,
				_direction,
	            slotMoveVal.durationIn , 
	            slotMoveVal.delayIn , 
	            slotMoveVal.curveIn);
		}
		else
		{
			this.myManager.RegionMainPanel.PlayAltenativeBgmMoveOnTween(
				false,
				_direction,
	            slotMoveVal.durationOut , 
	            slotMoveVal.delayOut , 
	            slotMoveVal.curveOut);
		}
	}
	
	/// <summary>
	/// Entry slides each mover from x = direction value to x = 0, and exit slides it from its
	/// current position back out; y and z are kept. Delays are staggered: with delayIn 0.1 and
	/// delaySpace 0.05 the movers start at 0.15, 0.2, 0.25 and 0.35... at 0.15 + 0.05 per slot.
	/// Only the last mover, the latest to start, gets the callback, and its old listeners are
	/// cleared so earlier callbacks do not fire again.
	/// </summary>
	protected override void PlaySlotOnTween(bool _isFadeIn,GUIDirection _direction,System.Action _callback)
	{
		TweenPosition checkLastComplete = itemsMover[itemsMover.Count - 1];
		
		if(checkLastComplete.onFinished.Count > 0)
		{
			checkLastComplete.onFinished.Clear();
		}
		
		EventDelegate.Callback myonFinished = delegate() 
		{
			if(_callback!=null)
			{
				_callback();
			}
		};
		
		float mDir = (float)_direction;
		
		if(_isFadeIn)
		{
			float countDelay = slotMoveVal.delayIn + slotMoveVal.delaySpace ;
			
			foreach(TweenPosition item in itemsMover)
			{
				item.duration = slotMoveVal.durationIn ;
				item.delay = countDelay ;
				item.animationCurve = slotMoveVal.curveIn ;
				item.from = new Vector3(mDir,item.transform.localPosition.y,item.transform.localPosition.z);
				item.to = new Vector3(0f,item.transform.localPosition.y,item.transform.localPosition.z);
				item.enabled = true;
	            item.ResetToBeginning();
				
				countDelay += slotMoveVal.delaySpace ;
			}
		}
		else
		{
			float countDelay = slotMoveVal.delayOut + slotMoveVal.delaySpace ;
			
			foreach(TweenPosition item in itemsMover)
			{
				item.duration = slotMoveVal.durationOut;
				item.delay = countDelay ;
				item.animationCurve = slotMoveVal.curveOut;
				item.from = item.transform.localPosition;
				item.to = new Vector3(mDir,item.transform.localPosition.y,item.transform.localPosition.z);				
				item.enabled = true;
	            item.ResetToBeginning();
				
				countDelay += slotMoveVal.delaySpace ;
			}
		}
		checkLastComplete.SetOnFinished(myonFinished);
	}
	
	/// <summary>
	/// Scales the empty-list graphic from start to end on entry and back on exit, replacing any
	/// earlier finish callback.
	/// </summary>
	private void PlayNoItemScaleOnTween(bool _isFadeIn, System.Action _callback = null)
	{
		if(this.noitemScaler.onFinished.Count > 0)
		{
			this.noitemScaler.onFinished.Clear();
		}
		
		EventDelegate.Callback myonFinished = delegate() 
		{
			if(_callback!=null)
			{
				_callback();
			}
		};
		
		if(_isFadeIn)
		{
			this.noitemScaler.duration = noitemScaleVal.durationIn;
			this.noitemScaler.delay = noitemScaleVal.delayIn ;
			this.noitemScaler.animationCurve = noitemScaleVal.curveIn;
			this.noitemScaler.from = noitemScaleVal.start ;
			this.noitemScaler.to = noitemScaleVal.end;
	        this.noitemScaler.enabled = true;
			this.noitemScaler.ResetToBeginning();
		}
		else
		{
			this.noitemScaler.duration = noitemScaleVal.durationOut;
			this.noitemScaler.delay = noitemScaleVal.delayOut ;
			this.noitemScaler.animationCurve = noitemScaleVal.curveOut;
			this.noitemScaler.from = noitemScaleVal.end ;
	        this.noitemScaler.to = noitemScaleVal.start;
	        this.noitemScaler.enabled = true;
			this.noitemScaler.ResetToBeginning();
		}

		this.noitemScaler.SetOnFinished(myonFinished);
	}
    
   protected override void OnStartFinished()
   {
       this.StartCoroutine(this.FFPS_Finished());
   }

    /// <summary>
    /// Waits one frame, then moves the slots from the scroll view into the grid and lays them out,
    /// so the grid does not move them during the slide-in. Only then are the drag scroll view,
    /// scrollbar and button handlers set up, and clicks re-enabled.
    /// </summary>
    protected override IEnumerator FFPS_Finished()
    {
        yield return new WaitForEndOfFrame();

        if (countItems > 0)
        {
            foreach (GUIRegionAlternativeBgmMenuSlot slot in this.itemSlots)
            {
                slot.transform.parent = this.mGrid.transform;
            }

            this.mGrid.Reposition();
            this.myManager.AddDragScrollView(this.mScrollView);
            this.mScrollView.verticalScrollBar.gameObject.SetActive(true);
            this.mScrollView.UpdateScrollbars(true);
        }

		this.btnHeadDisc.onClick = this.OnHeadDiscButtonClick;
		this.btnMainmap.onClick = this.OnMainmapButtonClick;
		this.btnMusic.onClicked = this.OnMusicButtonClick;
		this.AllowClick(true);

        if (this.onStartFinished != null)
        {
            this.onStartFinished();
        }
    }
	
	/// <summary>
	/// onInsideCloseFinished runs before Destroy, while this panel's state is still readable. Unity
	/// defers Destroy to the end of the frame, so onCloseFinished still runs afterwards.
	/// </summary>
	protected override void OnCloseFinished()
	{
		if(this.onInsideCloseFinished!=null)
		{
			this.onInsideCloseFinished();
		}
		
		#region Destroy

        Destroy(gameObject);
		
		#endregion
		
		if(onCloseFinished!=null)
		{
			onCloseFinished();
		}
	}
	
	/// <summary>
	/// Locked slots only play a sound and a bounce. A disc click stops the other slots' previews
	/// and toggles this one; the music button gets the slot's item once the disc tween ends. A
	/// main-area click makes the slot the region's choice, then closes back through
	/// OnHeadDiscButtonClick. Clicks stay off until each tween callback runs.
	/// </summary>
	private void OnItemClick( bool _onDisc , GUIRegionAlternativeBgmMenuSlot _slot )
	{
		AllowClick(false) ;
		
		if (_slot.IsLocked)
		{
			mySound.DiscPlaySound(true) ;
			
			_slot.PlayMainScaleOnTween(delegate(){
				AllowClick(true);
			});
		}
		else
		{
			if (_onDisc)
			{
				if (_slot.IsPlaying)
				{
					mySound.CancelPlaySound();
				}
				else
				{
					mySound.OkPlaySound();
					btnMusic.IsPlaying = false;
				}

                this.ResetGoodItem(_slot);
				
				_slot.PlayDiscScaleOnTween(delegate(){
					btnMusic.PlayMusicVolumeOnTween(_slot.Item,_slot.IsPlaying);
					AllowClick(true);
				});
			}
			else
			{
				mySound.OkPlaySound();
				
				ResetGoodSelectedItem(_slot);
				
				_slot.PlayMainScaleOnTween(delegate(){
					btnMusic.SetValueAlternetiveBgmButton(mRegion,_slot.Item);
					if(!_slot.IsOnSelecting)
						_slot.Select();
					isHasSelected = true;
                    OnHeadDiscButtonClick();
				});
			}
		}
	}

	/// <summary>
	/// With null, every slot's preview flag is cleared; otherwise all slots except the given one
	/// are cleared.
	/// </summary>
	private void ResetGoodItem( GUIRegionAlternativeBgmMenuSlot _slot )
	{
		if(itemSlots == null) return;
		
		foreach( GUIRegionAlternativeBgmMenuSlot slot in itemSlots )
		{
            if (_slot != null)
            {
                if (!slot.Equals(_slot))
                {
                    slot.IsPlaying = false;
                }
            }
            else
            {
                slot.IsPlaying = false;
            }
		}
	}
	
	/// <summary>
	/// Same pattern as ResetGoodItem but for the selection tag, so at most the given slot stays
	/// marked.
	/// </summary>
	private void ResetGoodSelectedItem( GUIRegionAlternativeBgmMenuSlot _slot )
	{
		foreach( GUIRegionAlternativeBgmMenuSlot slot in itemSlots )
		{
            if (_slot != null)
            {
                if (!slot.Equals(_slot))
                {
                    slot.CancelSelected();
                }
            }
            else
            {
                slot.CancelSelected();
            }
		}
	}
	
	/// <summary>
	/// The disc side clears every slot preview and passes no item to the volume tween; the other
	/// side does nothing except toggle clicks back on.
	/// </summary>
	private void OnMusicButtonClick( bool _isDisc , GUIRegionAlternetiveBgmButton _button )
    {
        this.AllowClick(false);

        if (_isDisc)
        {
            this.ResetGoodItem(null);

            _button.PlayMusicVolumeOnTween(null, _button.IsPlaying );

			this.AllowClick(true);
        }
        else
        {
            this.AllowClick(true);
        }
    }
	
	/// <summary>
	/// Runs just before the previous menu fades back. It silences the music button once a slot was
	/// picked, if anything is playing; with no pick, it does so only when a slot preview was
	/// playing.
	/// </summary>
	private void After_Most()
	{
		if(isHasSelected)
		{
			if(this.btnMusic.IsPlaying || this.HaveSamplePlaying)
			{
				this.btnMusic.PlayMusicVolumeOnTween(null,false);
				this.btnMusic.IsPlaying = false;
			}
		}
		else
		{
			if(this.HaveSamplePlaying)
			{
				this.btnMusic.PlayMusicVolumeOnTween(null,false);
				this.btnMusic.IsPlaying = false;
			}
		}
	}
	
	private bool HaveSamplePlaying
	{
		get
		{
			bool haveSample = false ;
			
			if(itemSlots == null) return haveSample;
			
			foreach(GUIRegionAlternativeBgmMenuSlot item in itemSlots)
			{
				if(item.IsPlaying)
				{
					haveSample = true;
					break;
				}
			}
			
			return haveSample;
		}
	}
}
