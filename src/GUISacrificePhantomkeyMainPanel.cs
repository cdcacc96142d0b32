/*
 * Runs the screen where one phantom key (the main key) consumes another key from the inventory.
 * FadeIn or FadeBack stores the main key and calls SetValueOnStart. That method builds one grid
 * slot per other key, loads their sprites, and after a short wait plays the entry tweens. Clicking
 * a slot previews the consumption with a simulated result. Confirming asks the data manager to
 * consume the key, plays an effect and refreshes the grid. Clicks stay disabled while tweens,
 * popups or requests are pending, and the open/close sequences end in callbacks that chain into
 * the calling inventory or deck panel.
 */
using System;
using System.Collections;
using UnityEngine;

using System.Collections.Generic;

/// <summary>
/// The fields mainPhantomkey, selectPhantomkey, mPhantomkeys and itemSlots are shared by the
/// selection, confirm, request and sort handlers. At most one key is selected at any time, and
/// selectPhantomkey is null when nothing is chosen.
/// </summary>
public class GUISacrificePhantomkeyMainPanel : GUIBaseFadePanel
{
	public TweenPosition mainMover;
	public TweenScale mainSlotScaler;
	public TweenScale selectSlotScaler;
	public GUIMoveValue mainMoveVal;
    public GUIScaleValue mainSlotScaleVal;
	public GUIScaleValue selectSlotSCaleVal;
	/// <summary>
	/// One alpha tween per arrow. All of them share the timing in arrowsAlphaVal and are played one
	/// after another in a loop by PlayArrowLoopOnTweens.
	/// </summary>
	public TweenAlpha[] arrowsAlpher;
	public GUISacrificePhantomkeyMainPanel.InnerTweenArrowLoop arrowsAlphaVal;
	/// <summary>
	/// Spring targets and delays used to slide the scroll view away and back while the grid is
	/// re-sorted.
	/// </summary>
	public GUISacrificePhantomkeyMainPanel.InnerSpringValue sortVal;
	public UIGrid mGrid;

	/// <summary>
	/// Found only when at least one material key exists. FFPS_Finished and the sort springs use it
	/// only in that case.
	/// </summary>
	private UIScrollView mScrollView;
    
	public GUISacrificePhantomkeyMainPanel.InnerPhantomkeyMiniSlot selectSlot;
    public GUISacrificePhantomkeyMainPanel.InnerPhantomkeyMiniSlot mainSlot;
	public GUIOnButtonItemSelected btnConfirm;
	public UISprite topButtonSprite;
	private TweenScale confirmScaler;

	/// <summary>
	/// Both maximum lengths are passed to GUILimitText.Get together with 2 before the buff text is
	/// upper-cased into the labels.
	/// </summary>
	public int maxPositiveBuffDetailLength = 70;
	public UILabel positiveBuffDescriptionLabel;
	public int maxNegativeBuffDetailLength = 70;
	public UILabel negativeBuffDescriptionLabel;
	public UILabel noMaterialLabel;

	/// <summary>
	/// Three panels used to layer render order. UpdateLayer moves the middle panel's render queue
	/// past the bottom panel's descendants, and effects are created under the top or bottom panel.
	/// </summary>
	public UIPanel bottomLayerPanel;
	public UIPanel middleLayerPanel;
	public UIPanel topLayerPanel;

    public GameObject slotPrefab 			= null;
	/// <summary>
	/// Sized once in SetValueOnStart to the number of material keys. Later sorts and consumptions
	/// reuse these slots and hide the surplus instead of resizing the array.
	/// </summary>
	private GUISacrificePhantomkeyItemSlot[] itemSlots;

	public GameObject consumeEffectPrefab 	= null;
	/// <summary>
	/// Created inactive under the top layer panel during SetValueOnStart. It is hidden on close and
	/// before each request, then replayed after a successful consume.
	/// </summary>
	private Transform mConsumeEffect;




	/// <summary>
	/// Number of material keys at setup. It decides whether slots exist and are touched by
	/// AllowClick, and whether sorting is hooked up.
	/// </summary>
	private int countItem;
	/// <summary>
	/// Every inventory key except the main one. The consumed key is removed from this list after
	/// each success, and it feeds both sorting paths.
	/// </summary>
	private List<PhantomKey> mPhantomkeys;

	private PhantomKey mainPhantomkey;
	private Sprite mainImage;
	/// <summary>
	/// The key chosen as material, or null. CanConsume and the confirm button display depend only
	/// on this value.
	/// </summary>
	private PhantomKey selectPhantomkey;

	/// <summary>
	/// Kept from the sprite provider callback so that re-sorted slots can look up sprites without
	/// loading them again.
	/// </summary>
	private SpriteProvider<PhantomKey> cacheImage;

	/// <summary>
	/// Optional hooks raised after a slot click, when a valid confirm is pressed, and after a
	/// consumption completes.
	/// </summary>
	public Action onPhantomkeyClick;
    public Action onSacrificeClick;
    public Action onSacrificeFinished;
	public bool isInGameTutorial = false;



    /// <summary>
    /// World position of a material slot. The index must be below itemSlots.Length, and the slots
    /// only exist after the sprite callback in SetValueOnStart has run.
    /// </summary>
    public Vector3 GetPhantomkeySlotPos(int index)
    {
        return itemSlots[index].transform.position;
    }

    public Vector3 GetSacrificeButtonPos()
    {
        return this.btnConfirm.transform.position;
    }

    /// <summary>
    /// Leaves only the slot at index clickable, according to status, and disables every other slot.
    /// Example: index 2 of 5 with true gives slot 2 on and slots 0, 1, 3 and 4 off. An index at or
    /// past the length only logs an error.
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

    public void SetEnableSacrificeBtn(bool status)
    {
        btnConfirm.AllowClick(status);
    }

    /// <summary>
    /// Applies the same clickable state to every material slot. It expects itemSlots to have been
    /// created.
    /// </summary>
    public void setEnableAllItemSlots(bool status)
    {
        foreach (GUISacrificePhantomkeyItemSlot slot in itemSlots)
        {
            slot.AllowClick(status);
        }
    }

	/// <summary>
	/// Stores the main key and its sprite, then starts the whole setup and entry sequence through
	/// SetValueOnStart.
	/// </summary>
	public void FadeIn (PhantomKey _phantomkey, Sprite _image)
	{
		this.mainPhantomkey = _phantomkey;
		this.mainImage = _image;
		SetValueOnStart ();
	}

	/// <summary>
	/// Performs the same steps as FadeIn(PhantomKey, Sprite), used when returning to this panel.
	/// </summary>
	public void FadeBack (PhantomKey _phantomkey, Sprite _image)
	{
		this.mainPhantomkey = _phantomkey;
		this.mainImage = _image;
		SetValueOnStart ();
	}

	/// <summary>
	/// Locks input, hides the consume effect and the arrows, then runs the exit tweens. Those end
	/// in OnCloseFinished, which destroys this panel.
	/// </summary>
	public void FadeOut ()
	{
		AllowClick(false);
		CloseEffect(this.mConsumeEffect.gameObject);
		foreach (TweenAlpha arrow in this.arrowsAlpher) {
			arrow.gameObject.SetActive(false);
		}
		PlayOnTween (false);
	}

	/// <summary>
	/// Reached from WaitForDataStreaming after setup. The render layers are fixed first so the
	/// entry tweens draw in the correct order.
	/// </summary>
	protected override string FadeIn(string _msg)
	{
        UpdateLayer();
		PlayOnTween (true);
		return _msg;
	}

	#region //Click EventHandles//
	/// <summary>
	/// Goes back to the previous selection panel. A fresh panel is created now, and its FadeBack is
	/// queued to run from OnCloseFinished once this panel's exit tweens are done.
	/// </summary>
	protected override void OnHeadDiscButtonClick ()
	{
		// Clearing the handler blocks a second click while the exit sequence runs. FFPS_Finished
		// reassigns it on the next open.
		btnHeadDisc.onClick = null;

		if (myManager.InventoryMainPanel != null) {
			GUIInventoryPhantomkeyItemsPanel phantomPanel = myManager.InventoryMainPanel.CreateInventoryPhantomItemPanel ();
			NGUITools.SetLayer (phantomPanel.gameObject, this.gameObject.layer);
			this.onInsideCloseFinished = () => {
				phantomPanel.FadeBack ();
			};
		}

		// Comes after the inventory branch, so if both managers exist this assignment overwrites
		// the inventory callback.
		if (myManager.DeckMainPanel != null) {
			GUIDeckSelectPhantomkeyPanel mPanel = myManager.DeckMainPanel.CreateSelectPhantomkeyPanel ();
			this.onInsideCloseFinished = () => {
				mPanel.FadeBack(mainPhantomkey);
			};
		}

		FadeOut ();
	}

	/// <summary>
	/// Closes this panel and, after the exit tweens, tells the owning inventory or deck panel to
	/// finish closing as well.
	/// </summary>
	protected override void OnMainmapButtonClick ()
	{
		btnMainmap.onClick = null;

		if (myManager.InventoryMainPanel != null) {
			this.onInsideCloseFinished = () => {
                myManager.InventoryMainPanel.OnCloseFinished(true);
			};
		}

		if (myManager.DeckMainPanel != null) {
			this.onInsideCloseFinished = () => {
				myManager.DeckMainPanel.OnCloseFinished(true);
				// If the deck panel has no close callback of its own, the manager is told to
				// return to its start.
				if(myManager.DeckMainPanel.onCloseFinished == null){
					myManager.BackToBeginning();
				}
			};
		}

		FadeOut ();
	}
	#endregion

	/// <summary>
	/// Enables or disables every clickable part together. Header parts are null-checked, and
	/// material slots are only touched when some were created.
	/// </summary>
	public override void AllowClick (bool _isAllow)
	{
		// Unity's overloaded equality makes this true for a destroyed component. Popup callbacks
		// that arrive after the panel is gone therefore do nothing.
		if (this == null) {
			return;
		}
		if (countItem > 0) {
			foreach (GUISacrificePhantomkeyItemSlot slot in itemSlots) {
				slot.AllowClick (_isAllow);
			}
		}
		if (btnHeadDisc != null) {
			btnHeadDisc.AllowClick (_isAllow);
		}
		if (btnMainmap != null) {
			btnMainmap.AllowClick (_isAllow);
		}
		if (headTitle != null) {
			headTitle.AllowClick (_isAllow);
		}
		btnConfirm.AllowClick (_isAllow);
	}

	/// <summary>
	/// Resets tweened objects to their start values, fills the main slot and buffs, and builds the
	/// material list. The entry sequence only starts after sprites are ready, or immediately when
	/// there is nothing to load.
	/// </summary>
	protected override void SetValueOnStart ()
	{
		base.SetValueOnStart ();

		mainMover.transform.localPosition = this.mainMoveVal.start;
		selectSlotScaler.transform.localScale = this.selectSlotSCaleVal.start;
		mainSlotScaler.transform.localScale = this.mainSlotScaleVal.start;
		noMaterialLabel.alpha = 0f;

		// A new effect instance is created on every setup. It starts inactive (see CreateEffect).
		mConsumeEffect = CreateTopEffect (consumeEffectPrefab).transform;
		foreach (TweenAlpha arrow in this.arrowsAlpher) {
			arrow.GetComponent<UIWidget>().alpha = this.arrowsAlphaVal.from;
		}

		mainSlot.InitSet (mainPhantomkey, mainImage);
		selectSlot.InitSet (null, null);

		BuffSet (mainPhantomkey);
		SetConfirmButtonDisplay ();

		// The filter runs before sorting, so the main key never appears as its own material.
		List<PhantomKey> allPhantomkey = DynamicSingleton<DataManager>.Instance.Inventory.FindAllPhantomKeys ();
		mPhantomkeys = SacrificeItemFilter (allPhantomkey);
		List<PhantomKey> initSortItems = GetInitialSort (mPhantomkeys);
		countItem = mPhantomkeys.Count;

		if (countItem > 0) {
			itemSlots = new GUISacrificePhantomkeyItemSlot[countItem];
			mScrollView = NGUITools.FindInParents<UIScrollView> (mGrid.gameObject);

			// Slots are created inside the asynchronous sprite callback. Until it runs, itemSlots
			// holds only null entries.
			SpriteProviderFactory.Instance.GetSpriteProvider(mPhantomkeys, (SpriteProvider<PhantomKey> images) => {
				for (int i = 0; i < itemSlots.Length; i++) {
					itemSlots [i] = FunctionBeta.CreatePrefab<GUISacrificePhantomkeyItemSlot> (this.slotPrefab, mGrid.transform);
					itemSlots [i].name = (i + 1) + "_Sacrifice Item Slot";

					// initSortItems has the same count as mPhantomkeys, so in practice every slot
					// is filled. The else branch only hides slots when the sorted list is shorter.
					if (i < initSortItems.Count) {
						itemSlots [i].SetValueOnSacrificeItemSlot (initSortItems [i], images.GetSprite (initSortItems [i]));
						itemSlots [i].gameObject.SetActive (true);
					} else {
						itemSlots [i].gameObject.SetActive (false);
					}
					
					itemSlots [i].onClicked = OnSacrificeItemSlotClick;

				}
				mGrid.Reposition ();
				cacheImage = images;
				// The panel is activated before the coroutine starts, because a coroutine cannot
				// be started on an inactive object.
				transform.gameObject.SetActive(true);
				StartCoroutine(this.WaitForDataStreaming(0.135f));
			});
		} else {
			transform.gameObject.SetActive(true);
			StartCoroutine(this.WaitForDataStreaming(0.135f));
		}
	}

    /// <summary>
    /// Waits the given seconds (0.135 from setup) before running the entry tweens.
    /// </summary>
    protected override IEnumerator WaitForDataStreaming(float _time)
    {
        yield return new WaitForSeconds(_time);
        FadeIn("sacifice phantomkey");
    }

	/// <summary>
	/// Keeps every key that does not equal the main key under PhantomKey.Equals. With five
	/// inventory keys including the main one, four remain.
	/// </summary>
	private List<PhantomKey> SacrificeItemFilter(List<PhantomKey> _all){
		List<PhantomKey> filtered = new List<PhantomKey>();
		foreach (PhantomKey p in _all) {
			if(!p.Equals(this.mainPhantomkey))
				filtered.Add(p);
		}
		return filtered;
	}

	/// <summary>
	/// Orders keys by the sort type saved in player prefs under the sacrifice sort key, so the last
	/// choice made in OnSortedCallback persists.
	/// </summary>
	private List<PhantomKey> GetInitialSort(List<PhantomKey> _input)
	{
		GUISortFilterTypes currentSortFilter = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Phantomkey_Sacrifice_Sort_Key);
		return GUISortFunction.GetInitSort( _input, currentSortFilter, 0);
	}

	private int getChildCount = 0;

	/// <summary>
	/// Counts every descendant of _root depth-first by adding to the getChildCount field. Example:
	/// two children, one of which has one child of its own, adds 3.
	/// </summary>
	private int GetChilds(Transform _root) {
		for (int i = 0; i < _root.childCount; ++i) {
			++getChildCount;
			GetChilds(_root.GetChild(i));
		}
		return getChildCount;
	}

    /// <summary>
    /// Pushes the middle panel's render queue past the bottom panel's content. With 3 descendants
    /// under the bottom panel, the middle panel switches to StartAt and its starting queue
    /// increases by 3.
    /// </summary>
    private void UpdateLayer() {
		int count = GetChilds(bottomLayerPanel.transform);

		if (count > 0) {
			middleLayerPanel.renderQueue = UIPanel.RenderQueue.StartAt;
			middleLayerPanel.startingRenderQueue += count;
		}
	}

	private GameObject CreateTopEffect(GameObject _prefab, Action _callback = null){
		if (_prefab == null) {
			return null;
		}
		return CreateEffect (_prefab, topLayerPanel, _callback);
	}

	private GameObject CreateBottomEffect(GameObject _prefab, Action _callback = null){
		if (_prefab == null) {
			return null;
		}
		return CreateEffect (_prefab, bottomLayerPanel, _callback);
	}

	/// <summary>
	/// Instantiates the prefab under the given layer panel and runs the callback synchronously
	/// before returning the instance.
	/// </summary>
	private GameObject CreateEffect(GameObject _prefab, UIPanel _layer, Action _callback){
		Vector3 prefabPos = _prefab.transform.localPosition;
		Quaternion prefabRota = _prefab.transform.localRotation;
		Vector3 prefabScale = _prefab.transform.localScale;

		// The prefab's local position, rotation and scale are reapplied afterwards, so the
		// instance keeps the prefab's offset under the layer instead of the values set by
		// AddChild.
		GameObject effect = NGUITools.AddChild (_layer.gameObject, _prefab);
		effect.transform.localPosition = prefabPos;
		effect.transform.localRotation = prefabRota;
		effect.transform.localScale = prefabScale;

		// Effects start hidden. PlayEffect is what activates them.
		effect.SetActive (false);

		if (_callback != null) {
			_callback ();
		}

		return effect;
	}

	/// <summary>
	/// Adds the render-queue and auto-destruct helpers when they are missing, then either activates
	/// the effect or, if it is already active, restarts its particle system.
	/// </summary>
	private void PlayEffect(GameObject _effect){
		if (_effect != null) {
			FixedRenderQueueGUI q_effect = _effect.GetComponent<FixedRenderQueueGUI>();
			if(q_effect == null)
			{
				q_effect= _effect.AddComponent<FixedRenderQueueGUI>();
			}			
			AutoDestructParticle aParticle = _effect.GetComponent<AutoDestructParticle>();
            if (aParticle == null)
            {
                aParticle = _effect.AddComponent<AutoDestructParticle>();
            }
            
			// Draws the effect at the starting render queue of its nearest parent panel, which
			// keeps it in that panel's layer.
			q_effect.queue = NGUITools.FindInParents<UIPanel>(_effect.transform).startingRenderQueue;
			aParticle.isDeactivate = true;
			
			if (!_effect.activeSelf) {
				_effect.SetActive (true);
			} else {
				ParticleSystem pControl = _effect.GetComponent<ParticleSystem>();
				if(pControl != null)
				{
					pControl.Play (true);
				}					
			}
		}
	}

	private void CloseEffect(GameObject _effect){
		if (_effect != null) {
			_effect.SetActive(false);
		}
	}

	/// <summary>
	/// Entry order is slide in, then header and slot scale-up, then OnStartFinished. Exit order is
	/// the reverse: scale down, then header out and slide out, then OnCloseFinished.
	/// </summary>
	protected override void PlayOnTween(bool _isFadeIn)
	{
		if (_isFadeIn) {
			PlayMainMoveOnTween(true, () => {
				headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Consume, false);
				PlayCharacterSlotScaleOnTweens(true, OnStartFinished);
			});
		} else {
			PlayCharacterSlotScaleOnTweens(false, () => {
				headTitle.FadeOut();
				PlayMainMoveOnTween(false, OnCloseFinished);
			});
		}
	}

	#region //Play OnTween Result Panel Front To Back//
	private void PlayMainMoveOnTween(bool _isFadeIn, Action _callback = null){
		// Old finish handlers are cleared so that a callback from a previous open or close does
		// not fire again when this tween ends.
		if (mainMover.onFinished.Count > 0) {
			mainMover.onFinished.Clear ();
		}

		EventDelegate.Callback finish = new EventDelegate.Callback (() => {
			if(_callback != null){
				_callback();
			}
		});

		if (_isFadeIn) {
			mainMover.enabled = true;
			mainMover.duration = this.mainMoveVal.durationIn;
			mainMover.delay = this.mainMoveVal.delayIn;
			mainMover.animationCurve = this.mainMoveVal.curveIn;
			mainMover.from = this.mainMoveVal.start;
			mainMover.to = this.mainMoveVal.end;
			mainMover.ResetToBeginning ();
		} else {
			mainMover.enabled = true;
			mainMover.duration = this.mainMoveVal.durationOut;
			mainMover.delay = this.mainMoveVal.delayOut;
			mainMover.animationCurve = this.mainMoveVal.curveOut;
			mainMover.from = this.mainMoveVal.end;
			mainMover.to = this.mainMoveVal.start;
			mainMover.ResetToBeginning ();
		}

		mainMover.AddOnFinished (finish);
	}

	/// <summary>
	/// Both slot scalers start together. Only the main slot's tween carries the callback, so the
	/// select slot's timing does not gate the sequence.
	/// </summary>
	private void PlayCharacterSlotScaleOnTweens(bool _isFadeIn, Action _callback = null){
		PlaySelectPhantomkeySlotScaleOnTween (_isFadeIn);

		PlayMainPhantomkeySlotScaleOnTween (_isFadeIn, _callback);
	}

	/// <summary>
	/// Has no finish callback. Fading out swaps start and end so the slot scales back to its start
	/// size.
	/// </summary>
	private void PlaySelectPhantomkeySlotScaleOnTween(bool _isFadeIn){
		if (_isFadeIn) {
			selectSlotScaler.enabled = true;
			selectSlotScaler.duration = this.selectSlotSCaleVal.durationIn;
			selectSlotScaler.delay = this.selectSlotSCaleVal.delayIn;
			selectSlotScaler.animationCurve = this.selectSlotSCaleVal.curveIn;
			selectSlotScaler.from = this.selectSlotSCaleVal.start;
			selectSlotScaler.to = this.selectSlotSCaleVal.end;
			selectSlotScaler.ResetToBeginning ();
		} else {
			selectSlotScaler.enabled = true;
			selectSlotScaler.duration = this.selectSlotSCaleVal.durationOut;
			selectSlotScaler.delay = this.selectSlotSCaleVal.delayOut;
			selectSlotScaler.animationCurve = this.selectSlotSCaleVal.curveOut;
			selectSlotScaler.from = this.selectSlotSCaleVal.end;
			selectSlotScaler.to = this.selectSlotSCaleVal.start;
			selectSlotScaler.ResetToBeginning ();
		}
	}

	private void PlayMainPhantomkeySlotScaleOnTween(bool _isFadeIn, Action _callback = null){
		if (mainSlotScaler.onFinished.Count > 0) {
			mainSlotScaler.onFinished.Clear ();
		}

		EventDelegate.Callback finish = new EventDelegate.Callback (() => {
			if(_callback != null){
				_callback();
			}
		});

		if (_isFadeIn) {
			mainSlotScaler.enabled = true;
			mainSlotScaler.duration = this.mainSlotScaleVal.durationIn;
			mainSlotScaler.delay = this.mainSlotScaleVal.delayIn;
			mainSlotScaler.animationCurve = this.mainSlotScaleVal.curveIn;
			mainSlotScaler.from = this.mainSlotScaleVal.start;
			mainSlotScaler.to = this.mainSlotScaleVal.end;
			mainSlotScaler.ResetToBeginning ();
		} else {
			mainSlotScaler.enabled = true;
			mainSlotScaler.duration = this.mainSlotScaleVal.durationOut;
			mainSlotScaler.delay = this.mainSlotScaleVal.delayOut;
			mainSlotScaler.animationCurve = this.mainSlotScaleVal.curveOut;
			mainSlotScaler.from = this.mainSlotScaleVal.end;
			mainSlotScaler.to = this.mainSlotScaleVal.start;
			mainSlotScaler.ResetToBeginning ();
		}

		mainSlotScaler.AddOnFinished (finish);
	}
	#endregion

	#region //Arrows OnTweens//
	/// <summary>
	/// Plays one arrow's alpha tween and starts a watcher that begins the next arrow partway
	/// through this one.
	/// </summary>
	private void PlayArrowLoopOnTweens(int _index = 0){
		TweenAlpha alpher = this.arrowsAlpher [_index];

		alpher.enabled = true;
		alpher.duration = this.arrowsAlphaVal.duration;
		alpher.delay = this.arrowsAlphaVal.delay;
		alpher.animationCurve = this.arrowsAlphaVal.curve;
		alpher.from = this.arrowsAlphaVal.from;
		alpher.to = this.arrowsAlphaVal.to;
		alpher.ResetToBeginning ();

		StartCoroutine (NextArrow (alpher, _index));
	}

	/// <summary>
	/// Waits until this arrow's tween factor passes triggerPercent. With the defaults of 0.33 and
	/// 0.55 s, the next arrow starts roughly 0.18 s in, ignoring delay.
	/// </summary>
	private IEnumerator NextArrow(TweenAlpha _currentArrow, int _currentIndex){
		while (_currentArrow.tweenFactor <= this.arrowsAlphaVal.triggerPercent) {
			yield return null;
		}

		// After the last arrow, the loop waits loopDelay (0.66 s by default) and restarts from
		// arrow 0. This repeats until the panel is destroyed or the coroutines are stopped.
		if (_currentIndex >= this.arrowsAlpher.Length - 1) {
			StartCoroutine(this.ArrowLoopDelay());
		} else {
			PlayArrowLoopOnTweens(_currentIndex + 1);
		}
	}

	private IEnumerator ArrowLoopDelay(){
		yield return new WaitForSeconds(this.arrowsAlphaVal.loopDelay);
		PlayArrowLoopOnTweens (0);
	}

	/// <summary>
	/// Disables and rewinds each arrow tween, then sets each arrow widget's alpha back to
	/// arrowsAlphaVal.from.
	/// </summary>
	private void StopArrows(){
		StopCoroutine (NextArrow (null, 0));
		StopCoroutine (ArrowLoopDelay ());
		foreach(TweenAlpha alpher in this.arrowsAlpher) {
			alpher.enabled = false;
			alpher.ResetToBeginning();
			UIWidget widget = alpher.GetComponent<UIWidget>();
			float alpha = this.arrowsAlphaVal.from;
			widget.GetComponent<UIWidget>().alpha = alpha;
			widget.alpha = alpha;
        }
	}
	#endregion

	protected override void OnStartFinished ()
	{
		StartCoroutine (FFPS_Finished ());
	}

	/// <summary>
	/// Waits until the end of the frame, then hooks up the buttons, starts the arrow loop and
	/// enables input. Buttons are only assigned here, after the entry tweens.
	/// </summary>
	protected override IEnumerator FFPS_Finished()
	{
		yield return new WaitForEndOfFrame();
		if (countItem > 0) {
			headTitle.onSortButtonClicked = OnSortButtonClicked;

            // mScrollView is only assigned when items exist, which is why this call sits inside
            // the branch.
            mScrollView.UpdateScrollbars(true);
		} else {
			noMaterialLabel.alpha = 1f;
		}

        btnHeadDisc.onClick = OnHeadDiscButtonClick;
        btnMainmap.onClick = OnMainmapButtonClick;

        btnConfirm.onClick = OnConfirmButtonClick;

		PlayArrowLoopOnTweens (0);

		AllowClick (true);
        if (onStartFinished != null)
        {
            onStartFinished();
        }
	}

	/// <summary>
	/// The inner callback, which opens the next panel, runs before this panel is destroyed. Unity's
	/// Destroy takes effect at the end of the frame, so onCloseFinished still runs afterwards.
	/// </summary>
	protected override void OnCloseFinished ()
	{
		if (onInsideCloseFinished != null) {
			onInsideCloseFinished();
		}

		Destroy (this.gameObject);
		if (onCloseFinished != null) {
			onCloseFinished ();
		}
	}

	#region //Phantomkey Slot//
	/// <summary>
	/// Handles a click on a material slot. Input is locked first and restored either by the popup's
	/// close handler or at the end of the method.
	/// </summary>
	private void OnSacrificeItemSlotClick(GUISacrificePhantomkeyItemSlot _slot){
		AllowClick(false);

		// In-band and bookmarked keys cannot be consumed. The early return leaves input locked
		// until the error popup closes.
		if (_slot.IsInBand) {
			this.mySound.OkPlaySound ();
			PopupWindow errWin = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), 
			                                      PopupWindow.Layout.OK_ONLY, true, true);
			errWin.HeaderLabel = Localization.Get (LocalizeRuntimeMenu.Instance.cannot_consume_head);
			errWin.DescriptionLabel = Localization.Get (LocalizeRuntimeMenu.Instance.cannot_inband_consume_desc);
			errWin.onClosed = delegate {
				this.AllowClick(true);
			};
			return;
		} 
		else if (_slot.IsBookmark) {
			this.mySound.OkPlaySound ();
			PopupWindow errWin = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), 
			                                      PopupWindow.Layout.OK_ONLY, true, true);
			errWin.HeaderLabel = Localization.Get (LocalizeRuntimeMenu.Instance.cannot_consume_head);
			errWin.DescriptionLabel = Localization.Get (LocalizeRuntimeMenu.Instance.cannot_bookmark_consume_desc);
			errWin.onClosed = delegate {
				this.AllowClick(true);
			};
			return;
		} 
		else if(_slot.IsOnSelecting)
		{
			// Clicking the already selected slot deselects it and restores the main slot's current
			// level, durability and buffs with no preview.
			this.mySound.CancelPlaySound();
			_slot.CancelSelected();

			selectSlot.InitSet(null, null);

			mainSlot.LevelComparation(this.mainPhantomkey.Level);
			mainSlot.DurabilityComparation(this.mainPhantomkey, null);

			BuffComparation(this.mainPhantomkey);

			this.selectPhantomkey = null;
		}
		else {
			// The simulated post-consumption key drives the level, durability and buff previews.
			// Only a confirmed request changes the real key.
			PhantomKey simulatePostConsumeMain = DynamicSingleton<DataManager>.Instance.SimulateConsumePhantomKeys (mainPhantomkey, _slot.Phantomkey);
			this.mySound.OkPlaySound();
            // Deselects every other slot, so at most one material is marked at a time.
            this.ResetGoodMiniSlot(_slot);
			_slot.Select();

            selectSlot.InitSet(_slot.Phantomkey, _slot.Image);
            selectSlot.DurabilityComparation(_slot.Phantomkey);
            
            mainSlot.LevelComparation(this.mainPhantomkey.Level, simulatePostConsumeMain.Level);
            mainSlot.DurabilityComparation(this.mainPhantomkey, simulatePostConsumeMain);
			
            BuffComparation(this.mainPhantomkey, simulatePostConsumeMain);

			this.selectPhantomkey = _slot.Phantomkey;
		}

		SetConfirmButtonDisplay ();
		AllowClick(true);
        if (onPhantomkeyClick != null)
        {
            onPhantomkeyClick();
        }
	}
	#endregion

	#region //Confirm Button//
	/// <summary>
	/// Plays the press animation, then shows either a confirmation popup or, when no material is
	/// selected, an error popup.
	/// </summary>
	private void OnConfirmButtonClick(){
		AllowClick (false);
		PlayConfirmScaleOnTween ();

		if (CanConsume ()) {
			this.mySound.OkPlaySound();
            if (this.onSacrificeClick != null)
            {
                this.onSacrificeClick();
            }
			PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), 
			                                   PopupWindow.Layout.OK_CANCEL, true, true);
			msg.HeaderLabel = Localization.Get (LocalizeRuntimeMenu.Instance.consume_conf_head);
			// selectPhantomkey is non-null here because CanConsume just returned true.
			msg.DescriptionLabel = Localization.Get (LocalizeRuntimeMenu.Instance.consume_conf_text).Replace ("{name}", selectPhantomkey.Name);
			// The choice is stored in onSelected but acted on in onClosed. The request or
			// re-enable therefore happens only after the popup has closed.
			msg.onSelected = delegate (bool ok) {
				msg.onClosed = delegate {
					if(ok)
					{
						SacrificeRequest();
					}
					else { AllowClick(true); }
				};
			};
		} else {
			this.mySound.CancelPlaySound();
			PopupWindow errWin = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), 
			                                      PopupWindow.Layout.OK_ONLY, true, true);
			errWin.HeaderLabel = Localization.Get (LocalizeRuntimeMenu.Instance.cannot_consume_head);
			errWin.DescriptionLabel = Localization.Get (LocalizeRuntimeMenu.Instance.cannot_choose_consume_desc);
			errWin.onClosed = delegate {
				this.AllowClick(true);
			};
		}
	}

	/// <summary>
	/// Shows the extra top sprite on the confirm button only while a material is selected.
	/// </summary>
	private void SetConfirmButtonDisplay(){
		if (CanConsume ()) {
			topButtonSprite.gameObject.SetActive(true);
		} else {
			topButtonSprite.gameObject.SetActive(false);
		}
	}

	private bool CanConsume(){
		if (this.selectPhantomkey == null) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// With no simulated key, the main key's buffs are shown with a white negative label. Otherwise
	/// the simulated buffs are shown, with the negative label in the More colour, only when the two
	/// negative buff descriptions differ.
	/// </summary>
	private void BuffComparation(PhantomKey _main, PhantomKey _simulate = null){
		if (_simulate == null) {
			negativeBuffDescriptionLabel.color = Color.white;
			BuffSet (_main);
		} else {
			// If either key lacks a negative buff, only the colour is reset and the labels keep
			// their current text.
			if (_main.NegativeBuff != null && _simulate.NegativeBuff != null) {
				if(!_main.NegativeBuff.Description.Equals(_simulate.NegativeBuff.Description)){
					negativeBuffDescriptionLabel.color = GUISpriteNameResident.Instance.Color_More;
					BuffSet(_simulate);
				}
				else{
					negativeBuffDescriptionLabel.color = Color.white;
					BuffSet(_main);
				}
			} else {
				negativeBuffDescriptionLabel.color = Color.white;
			}
		}
	}

	/// <summary>
	/// A missing buff shows the literal "EMPTY". Otherwise the description is shortened with the
	/// length limits and upper-cased.
	/// </summary>
	private void BuffSet(PhantomKey _phantomkey){
		if (_phantomkey.PositiveBuff != null) {
			positiveBuffDescriptionLabel.text = GUILimitText.Get (_phantomkey.PositiveBuff.Description, this.maxPositiveBuffDetailLength, 2).ToUpper();
		} else {
			positiveBuffDescriptionLabel.text = "EMPTY";
		}
		
		if (_phantomkey.NegativeBuff != null) {
			negativeBuffDescriptionLabel.text = GUILimitText.Get (_phantomkey.NegativeBuff.Description, this.maxNegativeBuffDetailLength, 2).ToUpper();
		} else {
			negativeBuffDescriptionLabel.text = "EMPTY";
		}
	}

	/// <summary>
	/// With no argument, every slot is deselected. With a slot given, every slot except that one is
	/// deselected, and Equals is used to recognise it.
	/// </summary>
	private void ResetGoodMiniSlot(GUISacrificePhantomkeyItemSlot _miniSlot = null){
		if (_miniSlot == null) {
			foreach (GUISacrificePhantomkeyItemSlot _slot in itemSlots) {
				_slot.CancelSelected();
			}
		} else {
			foreach (GUISacrificePhantomkeyItemSlot _slot in itemSlots) {
				if(!_miniSlot.Equals(_slot)){
					_slot.CancelSelected();
				}
			}
		}		
	}

	/// <summary>
	/// The TweenScale is looked up once and cached, then rewound on each press.
	/// </summary>
	private void PlayConfirmScaleOnTween(){
		if (confirmScaler == null) {
			confirmScaler = btnConfirm.GetComponent<TweenScale>();
		}

		confirmScaler.enabled = true;
		confirmScaler.ResetToBeginning ();
	}
	#endregion

	#region //Post Request//
	/// <summary>
	/// Sends the consume request with a blocking loading box. On error, the user can retry, which
	/// calls this method again, or cancel, which re-enables input.
	/// </summary>
	private void SacrificeRequest () {
		// Hiding the effect first makes the later PlayEffect call activate it freshly instead of
		// continuing an old run.
		CloseEffect(this.mConsumeEffect.gameObject);
		GameObject prefab = Resources.Load(ResourcePathBeta.Instance.Evo_Loading_Box_Prefab) as GameObject;
		GUIEvolutionLoading evoLoad = FunctionBeta.CreatePrefab<GUIEvolutionLoading>(prefab, gameObject);
		NGUITools.SetLayer (evoLoad.gameObject, gameObject.layer);
		evoLoad.FadeIn (float.MaxValue, true, null);

		// Exactly one material is sent per request.
		List<PhantomKey> selectedPhantomkeys = new List<PhantomKey> { selectPhantomkey };

		Debug.Log("Bef Request");
		DynamicSingleton<DataManager>.Instance.ConsumePhantomKeys(mainPhantomkey, selectedPhantomkeys, new Action<string, PhantomKey>(
			(string error, PhantomKey resultPhantomkey) => { 
				evoLoad.FadeOut();

				if (error != null) {
					// The tutorial uses an OK-only layout with different wording. Outside the
					// tutorial the user chooses between retrying and cancelling.
					PopupWindow.Layout layout = isInGameTutorial ? PopupWindow.Layout.OK_ONLY : PopupWindow.Layout.OK_CANCEL;
					PopupWindow msg = PopupWindow.Show (NGUITools.GetRoot (this.gameObject), 
					                                    layout, true, true);

					msg.HeaderLabel = error;
					msg.DescriptionLabel = isInGameTutorial ? Localization.Get("please_try_agian") : Localization.Get("do_you_want_to_try_again");
					msg.onSelected = delegate(bool ok) {
						msg.onClosed = delegate {
							if (ok) {
								SacrificeRequest();
							}
							else { AllowClick(true); }
						};
					};
				} else {
					ParticleSystem pControl = this.mConsumeEffect.gameObject.particleSystem;
					PlayEffect(pControl.gameObject);
					// Finishing waits until the effect has played through its full duration
					// (percent 1) before the results are applied.
					StartCoroutine(EffectDetacting(pControl, 1f, () => { OnConsumeFinished(resultPhantomkey); }));
				}
			}));
	}

	/// <summary>
	/// Polls every frame until the particle time divided by its duration reaches _percent, then
	/// invokes the callback once.
	/// </summary>
	private IEnumerator EffectDetacting (ParticleSystem _effect, float _percent, Action _callback)
	{
		bool mFinished = false;
		
		while(!mFinished)
		{
			float mPercent = _effect.time / _effect.duration;
			
			if(mPercent >= _percent) {
				mFinished = true;
			}
			
			yield return null;
		}
		if(_callback != null)
		{
			_callback();
		}
	}
	
	/// <summary>
	/// Applies the server's resulting key as the new main key, refreshes the status bar and
	/// inventory weight, clears the preview, and removes the consumed material from the grid.
	/// </summary>
	private void OnConsumeFinished(PhantomKey _phantomkey){
		myManager.PlayerStatusBar.UpdateValue ();
		headTitle.UpdateInventoryWeight ();

		this.mainPhantomkey = _phantomkey;
		BuffComparation (this.mainPhantomkey);
		// The main slot keeps its existing sprite, because only the key data was replaced.
		mainSlot.InitSet (_phantomkey, mainSlot.profileImage2dSprite.sprite2D);
		selectSlot.InitSet (null, null);
		RemoveMaterialByConsumeFinished ();

		ReverseToStart ();
		if(onSacrificeFinished != null)
        {
            onSacrificeFinished();
        }

    
    }
	
	/// <summary>
	/// The key is removed before the reference is cleared, because Remove needs selectPhantomkey.
	/// The remaining keys are then re-laid out in the saved sort order.
	/// </summary>
	private void RemoveMaterialByConsumeFinished(){
		mPhantomkeys.Remove (this.selectPhantomkey);
		this.selectPhantomkey = null;
		SetItemsNewAlinement(GetInitialSort(mPhantomkeys));
	}

	private void ReverseToStart(){
		SetConfirmButtonDisplay ();
		AllowClick (true);
	}
	#endregion

	#region //Sort, Filter//
	private void PlayContentOnSpring(bool _isToBottom, Action _callback){
		StartCoroutine (SpringDelay (_isToBottom, _callback));
	}

	/// <summary>
	/// Waits the bottom or center delay, then springs the scroll panel to the matching target.
	/// _callback runs when the spring finishes.
	/// </summary>
	private IEnumerator SpringDelay(bool _isToBottom, Action _callback){
        SpringPanel scrollSpring = null;
		float mDelay = _isToBottom ? this.sortVal.bottomDelay : this.sortVal.centerDelay;
		yield return new WaitForSeconds (mDelay);

		if (_isToBottom) {
            scrollSpring = SpringPanel.Begin(mScrollView.panel.gameObject, this.sortVal.bottomPosition, this.sortVal.bottomStrength);
		} else {
            scrollSpring = SpringPanel.Begin(mScrollView.panel.gameObject, this.sortVal.centerPosition, this.sortVal.centerStrength);
		}

        scrollSpring.onFinished = delegate {
            _callback();
        };
	}

	/// <summary>
	/// Opens the shared sort panel over the current material list with the saved sort type.
	/// OnSortedCallback receives the result.
	/// </summary>
	private void OnSortButtonClicked(){
		AllowClick (false);
		this.mySound.OkPlaySound ();

		GUISortFilterTypes currentSortFilter = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Phantomkey_Sacrifice_Sort_Key);
		headTitle.OpenSortPanel ( mPhantomkeys, currentSortFilter, OnSortedCallback, 0 );
	}

	/// <summary>
	/// A dismissed sort just re-enables input. A chosen sort slides the list down (to -750 by
	/// default), refills the slots, slides it back to center, and only then re-enables input.
	/// </summary>
	private void OnSortedCallback(GUISortResultData _result){
		if (!_result.IsSelectedSort) {
			AllowClick(true);
		} 
		else {
			noMaterialLabel.alpha = 0f;
			PlayContentOnSpring (true, () => {
				SetItemsAfterSorted (_result, () => {
					PlayContentOnSpring (false, () => {
						AllowClick (true);
					});
				});
			});
		}
	}

	/// <summary>
	/// Saves the chosen sort type so that GetInitialSort uses it after later consumptions and on
	/// the next open.
	/// </summary>
	private void SetItemsAfterSorted(GUISortResultData _result, Action _callback){
		PlayerPrefs.SetString (GUIPlayerPrefKey.Instance.Phantomkey_Sacrifice_Sort_Key, _result.SortFilter.ToString ());
		SetItemsNewAlinement (_result.Phantomkeys);
        _callback();
    }

	/// <summary>
	/// Refills the fixed slot array from _input and hides slots past its count. Example: 4 slots
	/// and 3 keys shows slots 0 to 2 and hides slot 3. When the list is empty, the no-material
	/// label appears.
	/// </summary>
	private void SetItemsNewAlinement(List<PhantomKey> _input){
		ResetGoodMiniSlot ();
		for (int i = 0; i < itemSlots.Length; i++) {
			if (i < _input.Count) {
                itemSlots[i].SetValueOnSacrificeItemSlot(_input[i], cacheImage.GetSprite(_input[i]));
				// Passes the current selection to each refilled slot, which is null after a
				// consumption.
				itemSlots[i].RecheckOnGoodSlotSelected(this.selectPhantomkey);
				itemSlots[i].gameObject.SetActive (true);
			} else {
				itemSlots[i].gameObject.SetActive (false);
			}
		}
		mGrid.Reposition ();

		if (_input.Count <= 0) {
			noMaterialLabel.alpha = 1f;
		}
	}
	#endregion

	/// <summary>
	/// Timing for the arrow loop. triggerPercent is the tween factor at which the next arrow
	/// starts, and loopDelay is the pause after the last arrow.
	/// </summary>
	[Serializable]
	public class InnerTweenArrowLoop{
		public float from;
		public float to = 1f;
		public float delay;
		public float duration = 0.55f;
		public float loopDelay = 0.66f;
		public float triggerPercent = 0.33f;
		public AnimationCurve curve;
	}

	/// <summary>
	/// Spring targets and strengths for the sort animation. The list moves to bottomPosition after
	/// bottomDelay, then returns to centerPosition after centerDelay.
	/// </summary>
	[Serializable]
	public class InnerSpringValue{
		public float centerDelay;
		public Vector3 centerPosition = new Vector3 (0f, 0f, 0f);
		public Vector3 bottomPosition = new Vector3 (0f, -750f, 0f);
		public float centerStrength = 8f;
		public float bottomStrength = 8f;
		public float bottomDelay = 0.35f;
	}

	/// <summary>
	/// Widgets for the large main and select slots, plus helpers that show comparison previews in
	/// the More and Less colours.
	/// </summary>
	[Serializable]
    public class InnerPhantomkeyMiniSlot
    {
        public UI2DSprite profileImage2dSprite;
		public UILabel soulLabel;
        public UILabel maxSoulLabel;
        public UISprite genreCircleSprite;
        public UILabel levelLabel;
        public UISprite tagNoSoulSprite;
        public TweenAlpha darkLayerAlpher;
		
        /// <summary>
        /// A null key empties the slot, hiding the soul count, genre circle and no-soul tag and
        /// clearing the dark layer. A real key fills level and durability, formatted with "#,0"
        /// (1234 becomes "1,234"), and starts the dark layer tween.
        /// </summary>
        public void InitSet(PhantomKey _phantomkey, Sprite _image)
        {
            profileImage2dSprite.sprite2D = _image;
            if (_phantomkey == null)
            {
                soulLabel.gameObject.SetActive(false);
                genreCircleSprite.gameObject.SetActive(false);
                if (tagNoSoulSprite != null)
                {
                    tagNoSoulSprite.gameObject.SetActive(false);
                }
                
                StopDarkLayerAlpha();
            }
            else
            {
                soulLabel.gameObject.SetActive(true);
                genreCircleSprite.gameObject.SetActive(true);
                
                levelLabel.text = _phantomkey.Level.ToString("#,0");
                
                soulLabel.text = _phantomkey.Durability.ToString("#,0");
                maxSoulLabel.text = "/" + _phantomkey.MaxDurability.ToString("#,0");

                soulLabel.color = Color.white;
                if (_phantomkey.IsDurabilityEmpty)
                {
                    soulLabel.color = GUISpriteNameResident.Instance.Color_Less;
                }
                else
                {
                    soulLabel.color = Color.white;
                }

                PlayDarkLayerAlpha();
            }
        }

        /// <summary>
        /// Only slots that have a no-soul tag use this method. An empty key swaps the number for
        /// the tag and returns false; otherwise it shows the number and returns true.
        /// </summary>
        public bool DurabilityComparation(PhantomKey _phantomkey)
        {
            if (tagNoSoulSprite == null)
            {
                return false;
            }

            if (_phantomkey.IsDurabilityEmpty)
            {
                soulLabel.gameObject.SetActive(false);
                tagNoSoulSprite.gameObject.SetActive(true);

                soulLabel.color = GUISpriteNameResident.Instance.Color_Less;
                return false;
            }
            soulLabel.gameObject.SetActive(true);
            tagNoSoulSprite.gameObject.SetActive(false);

            soulLabel.color = Color.white;
            return true;
        }

        /// <summary>
        /// With a simulated key, only a durability increase replaces the number, shown in the More
        /// colour. Otherwise the current number is shown, coloured by the simulated key.
        /// </summary>
        public bool DurabilityComparation(PhantomKey _current, PhantomKey _simulate)
        {
            if (_simulate != null)
            {
                if (_simulate.Durability > _current.Durability)
                {
                    soulLabel.text = _simulate.Durability.ToString("#,0");
                    soulLabel.color = GUISpriteNameResident.Instance.Color_More;
                    return true;
                }
                else
                {
                    soulLabel.text = _current.Durability.ToString("#,0");
                    if (_simulate.IsDurabilityEmpty)
                    {
                        soulLabel.color = GUISpriteNameResident.Instance.Color_Less;
                    }
                    else
                    {
                        soulLabel.color = Color.white;
                    }
                    return false;
                }
            }

            // With no simulated key, the current durability is shown in the Less colour when empty
            // and in white otherwise.
            soulLabel.text = _current.Durability.ToString("#,0");
            if (_current.IsDurabilityEmpty)
            {
                soulLabel.color = GUISpriteNameResident.Instance.Color_Less;
            }
            else
            {
                soulLabel.color = Color.white;
            }
            return false;
        }

        /// <summary>
        /// Shows the simulated level in the More colour only when it is higher. Example: 5 and 7
        /// shows "7" and returns true, while 5 with the default 0 shows "5" in white and returns
        /// false.
        /// </summary>
        public bool LevelComparation(int _currentLevel, int _simulateLevel = 0)
        {
            if (_simulateLevel > _currentLevel)
            {
                levelLabel.text = _simulateLevel.ToString("#,0");
                levelLabel.color = GUISpriteNameResident.Instance.Color_More;
                return true;
            }

            levelLabel.text = _currentLevel.ToString("#,0");
            levelLabel.color = Color.white;
            return false;
        }

        public void PlayDarkLayerAlpha()
        {
            if (darkLayerAlpher != null)
            {
                darkLayerAlpher.enabled = true;
            }
        }

        /// <summary>
        /// Clears the dark overlay by setting its alpha to 0, then disables and rewinds the tween
        /// so a later PlayDarkLayerAlpha starts it from the beginning.
        /// </summary>
        public void StopDarkLayerAlpha()
        {
            if (darkLayerAlpher != null)
            {
                UIWidget widget = darkLayerAlpher.GetComponent<UIWidget>();
                widget.GetComponent<UIWidget>().alpha = 0f;
                widget.alpha = 0f;

                this.darkLayerAlpher.enabled = false;
                this.darkLayerAlpher.ResetToBeginning();
            }
        }
    }
}
