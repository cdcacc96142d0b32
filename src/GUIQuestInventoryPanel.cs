/*
 * Builds and animates a scrolling list of quest item slots for the item set tied to the latest
 * stage the player has reached, or shows a scaled "NO ITEM !" label when no items match. FadeIn or
 * FadeBack picks the side the slots slide in from. SetValueOnStart then matches stage item sets
 * against progress, spawns one slot per item and, after a short wait, tweens the first slots into
 * view. When that tween ends, OnStartFinished parents the slots to the grid, hooks the shared head
 * and main-map buttons and enables clicks. FadeOut reverses the slide, and OnCloseFinished runs
 * the close callbacks and destroys the panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUIQuestInventoryPanel : MonoBehaviour
{
	/// <summary>
	/// Caps how many slots get slide tweens on open, and also sets the opening wait: 6 * 0.0225 =
	/// 0.135 seconds.
	/// </summary>
	private const int Fit_Move = 6;

	public TweenScale noitemScaler;
	public GUISlotScrollMoveValue moveVal;
	public GUIScaleValue noitemScaleVal;
	public UIGrid mGrid;
	private UIScrollView mScrollView;

	public GameObject buttonPrefab;

	private GUIQuestSlotInventory[] itemSlots;
	private GUIServiceBackgroundManager myManager;
	private GUIHeadDiscEvent btnHeadDisc;
	private GUIHeadTitleBarMainPanel headTitle;
	private GUIOnBackToMainmap btnMainmap;
	private GUIMainSound mySound;

	private UILabel mNoitemLabel;
	private int countItems;
	public System.Action onStartFinished;
	public System.Action onCloseFinished;
	private System.Action onInsideCloseFinished;
	/// <summary>
	/// Tweens of the slots being animated; only the last entry carries the finished callback, so
	/// that entry's onFinished is cleared before the list is reused.
	/// </summary>
	private List<TweenPosition> moveSlots = new List<TweenPosition>();

	/// <summary>
	/// The values are local x offsets: cast to float, Right gives +850 and Left gives -850, the
	/// off-screen x where slides start on open and end on close.
	/// </summary>
	private enum Direction { Left = -850, Right = 850 }
	private Direction direction;

	/// <summary>
	/// Fades the title bar in with false as its second argument, starts the slide-in from the
	/// current direction and returns the message unchanged.
	/// </summary>
	string FadeIn(string _msg)
	{
		headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Quest, false);

		PlayOnTween(true);
		
		return _msg;
	}

	/// <summary>
	/// Opening from the right and FadeBack's opening from the left differ only in the x the slots
	/// start from.
	/// </summary>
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

		// Dropping the last open tween's callback keeps a pending OnStartFinished from firing
		// during the close.
		if(moveSlots.Count > 0) moveSlots[moveSlots.Count-1].onFinished.Clear();
		moveSlots.Clear();
		if(itemSlots != null)
		{
			for(int i=0; i<itemSlots.Length; i++)
			{
				// Only slots visible in the scroll panel slide out; the hidden ones are not
				// tweened.
				if(itemSlots[i].VerifyVisibility(mScrollView.panel)) moveSlots.Add(itemSlots[i].GetMoved);
			}
		}

		PlayOnTween(false);

		if(headTitle != null) headTitle.FadeOut();
		
		// Unhooked so the shared button stops reaching this panel; it is hooked again only in
		// OnStartFinished.
		btnHeadDisc.onClick = null;
	}

	void OnHeadDiscButtonClick()
	{
		// Cleared first so a second click during the fade-out cannot start another close.
		btnHeadDisc.onClick = null;

		if(myManager.InventoryMainPanel != null)
		{
			GUIInventoryMainmenuPanel mainMenu = myManager.InventoryMainPanel.CreateMainMenu();
			NGUITools.SetLayer(mainMenu.gameObject, this.gameObject.layer);

			// The main menu is created now, but its FadeBack waits until this panel's close
			// finishes.
			onInsideCloseFinished = () => { mainMenu.FadeBack(); };
		}

		direction = Direction.Right;

		FadeOut();
	}

	void OnMainmapButtonClick()
	{
		btnMainmap.onClick = null;

		onInsideCloseFinished = () => { myManager.InventoryMainPanel.OnCloseFinished(true); };

		direction = Direction.Right;

		FadeOut();
	}

	public void AllowClick(bool _isAllow)
	{
		// Unity's overloaded == makes a destroyed component equal null, so the call does nothing
		// once the panel is gone.
		if(this == null) return;

		// itemSlots is only built when countItems > 0.
		if(countItems > 0)
		{
			foreach(GUIQuestSlotInventory item in itemSlots) item.AllowClick(_isAllow);
		}

		if(btnHeadDisc != null) btnHeadDisc.AllowClick(_isAllow);

		if(btnMainmap != null) btnMainmap.AllowClick(_isAllow);
	}

	#region On Tween
	private void SetValueOnStart()
	{
		myManager = Singleton<GUIServiceBackgroundManager>.Instance;
		btnHeadDisc = myManager.HeadDiscButton;
		btnMainmap = myManager.MainmapButton;
		mySound = Singleton<GUIMainSound>.Instance;

		headTitle = myManager.CreateHeadTitlebar();
		noitemScaler.transform.localScale = noitemScaleVal.start;

		DataManager data = DynamicSingleton<DataManager>.Instance;
		StageQuestItem[] stageSets = DynamicSingleton<StageQuestItemSetter>.Instance.stageQuestItems;
		QuestItemSet[] questSets = DynamicSingleton<QuestItemManager>.Instance.questItemSets;
	
		List<int> indexStages = new List<int>();
		List<StageQuestItem> matchedSets = new List<StageQuestItem>();
		StageQuestItem prioritySets = null;

		Stage currentStage = data.FindCurrentStage();
		// For each stage set whose chapterId is not past the current chapter's sequence, looks up
		// the stage with that chapter and stage sequence in the set's region, then records its
		// GlobalSequence and the set at matching indexes.
		for(int i=0; i<stageSets.Length; i++)
		{
			if(currentStage.Chapter.Sequence >= stageSets[i].chapterId)
			{
				List<Chapter> chapters = data.FindChaptersByRegion(stageSets[i].region);
				for(int c=0; c<chapters.Count; c++)
				{
					if(chapters[c].Sequence == stageSets[i].chapterId)
					{
						List<Stage> stages = data.FindStagesByRegionAndChapter(stageSets[i].region, chapters[c]);
						for(int s=0; s<stages.Count; s++)
						{
							if(stageSets[i].stageSequence == stages[s].Sequence)
							{
								indexStages.Add(stages[s].GlobalSequence);
								matchedSets.Add(stageSets[i]);
							}
						}
					}
				}
			}
		}

		int priorityIndex = 0;
		for(int idx=0; idx<indexStages.Count; idx++)
		{
			// Picks the latest unlocked stage: the highest GlobalSequence not past the current
			// stage. Example: indexStages [3, 10, 25] with current 12 gives 10. matchedSets holds
			// the stage set for each entry of indexStages at the same index.
			if(currentStage.GlobalSequence >= indexStages[idx] && priorityIndex < indexStages[idx])
			{
				prioritySets = matchedSets[idx];
				priorityIndex = indexStages[idx];
			}
		}

		// With no matching set, countItems keeps its old value, which is 0 on a fresh panel.
		if(prioritySets != null) countItems = prioritySets.items.Length;

		if(countItems > 0)
		{
			moveSlots.Clear();

			mScrollView = NGUITools.FindInParents<UIScrollView>(mGrid.gameObject);
			itemSlots = new GUIQuestSlotInventory[countItems];

			float posY = mGrid.transform.localPosition.y;
			float offset = mGrid.cellHeight;
			float directionX = (float)direction;

			// itemCount walks the set's items backwards, so with 3 items slot 0 shows items[2] and
			// slot 2 shows items[0].
			int itemCount = itemSlots.Length-1;
			for(int i=0; i<itemSlots.Length; i++)
			{
				itemSlots[i] = FunctionBeta.CreatePrefab<GUIQuestSlotInventory>(buttonPrefab, mScrollView.transform);
				// Slots start off-screen at the direction's x, each one cellHeight below the last,
				// starting from the grid's y.
				itemSlots[i].transform.localPosition = new Vector3(directionX, posY, 0f);
				itemSlots[i].name = (i+1)+"_Menu Slot";

				// setId and itemId are 1-based, hence the -1 when indexing the arrays.
				QuestItemSet questSet = questSets[prioritySets.items[itemCount].setId-1];
				int itemIndex = prioritySets.items[itemCount].itemId;

				itemSlots[i].SetValueOnQuest(questSet.questItems[itemIndex-1], questSet.questItems.Length, 
				                             questSet.keyName, questSet.keyDescription, this.gameObject);

				if(i < Fit_Move) moveSlots.Add(itemSlots[i].GetMoved);

				itemSlots[i].onClicked = OnButtonMenuClick;

				posY -= offset;
				itemCount--;
			}

			this.transform.gameObject.SetActive(true);
			StartCoroutine( WaitForDataStreaming(Fit_Move*0.0225f) );
		}
		else
		{
			if(mNoitemLabel == null) 
			{
				mNoitemLabel = noitemScaler.GetComponent<UILabel>();

				// The label is looked up and its text set only the first time.
				mNoitemLabel.text = "NO ITEM !";
			}

			this.transform.gameObject.SetActive(true);
			StartCoroutine( WaitForDataStreaming(Fit_Move*0.0225f) );
		}
	}

	/// <summary>
	/// After the wait the title fades in with true; with no items there is no slot tween to trigger
	/// OnStartFinished, so it starts here.
	/// </summary>
	IEnumerator WaitForDataStreaming(float _time)
	{
		yield return new WaitForSeconds(_time);

		headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Quest, true);

		if(countItems > 0)
		{
			PlayOnTween(true);
		}
		else
		{
			if(mNoitemLabel != null) PlayNoitemScaleOnTween(true);

			StartCoroutine(OnStartFinished());
		}
	}

	private void PlayOnTween(bool _isFadeIn)
	{
		if(_isFadeIn)
		{
			PlaySlotOnTween(true, direction, () => { StartCoroutine(OnStartFinished()); });
		}
		else
		{
			PlaySlotOnTween(false, direction, OnCloseFinished);

			if(mNoitemLabel != null)
			{
				// The label scales back down only if it has grown past its start scale.
				if(noitemScaler.transform.localScale.x > noitemScaleVal.start.x) PlayNoitemScaleOnTween(false);
			}
		}
	}

	/// <summary>
	/// Each tween's delay is staggered by delaySpace, so the last tween in the list starts last.
	/// Since all share one duration, it also finishes last and carries the callback. With no tweens
	/// the callback runs at once, so a close with no visible slots still reaches OnCloseFinished.
	/// </summary>
	private void PlaySlotOnTween(bool _isFadeIn, Direction _direction, System.Action _callback=null)
	{
		if(moveSlots != null && moveSlots.Count > 0)
		{
			if(moveSlots[moveSlots.Count-1].onFinished.Count > 0) moveSlots[moveSlots.Count-1].onFinished.Clear();
		}

		EventDelegate.Callback on_Finished = delegate() 
		{ 
			if(_callback != null) _callback();
		};

		float directionX = (float)_direction;

		if(_isFadeIn)
		{
			float start = moveVal.delayIn;

			foreach(TweenPosition item in moveSlots)
			{
				item.enabled = true;
				item.duration = moveVal.durationIn;
				item.delay = start;
				item.animationCurve = moveVal.curveIn;
				// Only x moves; y and z stay as placed.
				item.from = new Vector3(directionX , item.transform.localPosition.y, item.transform.localPosition.z);
				item.to = new Vector3(0f, item.transform.localPosition.y, item.transform.localPosition.z);
				item.ResetToBeginning();

				start += moveVal.delaySpace;
			}
		}
		else
		{
			float start = moveVal.delayOut;

			foreach(TweenPosition item in moveSlots)
			{
				item.enabled = true;
				item.duration = moveVal.durationOut;
				item.delay = start;
				item.animationCurve = moveVal.curveOut;
				item.from = new Vector3(0f, item.transform.localPosition.y, item.transform.localPosition.z);
				item.to = new Vector3(directionX, item.transform.localPosition.y, item.transform.localPosition.z);
				item.ResetToBeginning();

				start += moveVal.delaySpace;
			}
		}

		if(moveSlots != null && moveSlots.Count > 0)
			moveSlots[moveSlots.Count-1].AddOnFinished(on_Finished);
		else if(_callback != null) _callback();
	}

	private void PlayNoitemScaleOnTween(bool _isFadeIn, System.Action _callback=null)
	{
		// Cleared first so callbacks from an earlier play do not pile up.
		if(noitemScaler.onFinished.Count > 0) noitemScaler.onFinished.Clear();

		EventDelegate.Callback on_Finished = delegate() 
		{ 
			if(_callback != null) _callback();
		};

		if(_isFadeIn)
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

		noitemScaler.AddOnFinished(on_Finished);
	}

	/// <summary>
	/// At the end of the frame, moves the slots under the grid so Reposition lays them out. It then
	/// refreshes the scrollbars, registers the scroll view for dragging, hooks both buttons and
	/// enables clicks.
	/// </summary>
	IEnumerator OnStartFinished()
	{
		yield return new WaitForEndOfFrame();

		if(countItems > 0)
		{
			foreach(GUIQuestSlotInventory item in itemSlots) item.transform.parent = mGrid.transform;

			mGrid.Reposition();
			mScrollView.UpdateScrollbars(true);

			myManager.AddDragScrollView(mScrollView);
		}
		
		btnHeadDisc.onClick = OnHeadDiscButtonClick;
		btnMainmap.onClick = OnMainmapButtonClick;

		if(onStartFinished != null) onStartFinished();

		AllowClick(true);
	}

	/// <summary>
	/// The public callback runs before the internal one, and then this GameObject is destroyed.
	/// </summary>
	private void OnCloseFinished()
	{
		if(onCloseFinished != null) onCloseFinished();
		if(onInsideCloseFinished != null) onInsideCloseFinished();

		Destroy(this.gameObject);
	}
	#endregion

	/// <summary>
	/// A slot click only plays the confirm sound.
	/// </summary>
	void OnButtonMenuClick(GUIQuestSlotInventory _button)
	{
		mySound.OkPlaySound(true);
	}
}
