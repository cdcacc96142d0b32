/*
 * Runs the evolution screen for one character. It shows the current character and the character it
 * evolves into in two mini slots, lists the required material items in a scrolling grid, and
 * checks coins, materials and max level before it sends an evolution request. FadeIn or FadeBack
 * stores the character and calls SetValueOnStart, which loads sprites through three nested
 * callbacks and builds the item slots. After a short wait it plays the entry tweens as a chain
 * that ends in FFPS_Finished, where the buttons are wired and the arrow loop starts. Confirm leads
 * through a popup to EvolutionRequest, and on success PlayResultAnimation plays the effects and
 * opens the full card for the new character. Closing plays the tweens in reverse and destroys the
 * panel in OnCloseFinished, while currentStatus decides whether the arrows are stopped and what
 * confirm does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class GUIInventoryMusicianEvolutionPanel : GUIBaseFadePanel
{
	/// <summary>
	/// Evolution holds while the panel waits for confirmation. FinishedSet switches to OK, after
	/// which confirm acts as a back button and fade-out no longer touches the arrows.
	/// </summary>
	public enum Status
	{
		Evolution,
		OK
	}
	
	
	
	
	/// <summary>
	/// Reset to Evolution on every SetValueOnStart, so a FadeBack starts over in the confirmation
	/// state.
	/// </summary>
	private Status currentStatus;
	


	/// <summary>
	/// Each tween is driven by the value set of the same role below, such as mainMover by
	/// mainMoveVal. That set supplies start and end values, durations, delays and curves for both
	/// directions.
	/// </summary>
	public TweenPosition mainMover;
	public TweenScale mainCharacterSlotScaler;
	public TweenScale nextCharacterSlotScaler;
	public TweenPosition mainCharacterSlotMover;
	public TweenPosition nextCharacterSlotMover;
	public TweenScale arrowPanelsScaler;
	/// <summary>
	/// Played one after another in a loop by PlayArrowLoopOnTweens and NextArrow, which always
	/// begin at index 0, so the array must not be empty.
	/// </summary>
	public TweenScale[] arrowScalers;
	
	/// <summary>
	/// Settings shared by every arrow: each scales from `from` to `to` over `duration`. The next
	/// arrow starts once the current tween factor passes triggerPercent, and after the last arrow
	/// the loop waits loopDelay seconds. With the defaults, arrow two starts about 0.33 × 0.55 ≈
	/// 0.18 s after arrow one begins.
	/// </summary>
	[Serializable]
	public class InnerTweenScaleLoop
	{
		public Vector3 from = new Vector3(1, 1, 1);
		public Vector3 to = new Vector3(1.5f, 1.5f, 1.5f);
		public float duration = 0.55f;
		public float delay;
		public float loopDelay = 0.66f;
		public float triggerPercent = 0.33f;
		public AnimationCurve curve;
		
	}

	/// <summary>
	/// The start values of mainCharacterMoveVal and nextCharacterMoveVal are overwritten in
	/// FFPS_Finished with the slots' live positions.
	/// </summary>
	public GUIMoveValue mainMoveVal;
	public GUIScaleValue mainCharacterScaleVal;
	public GUIScaleValue nextCharacterScaleVal;
	public GUIMoveValue mainCharacterMoveVal;
	public GUIMoveValue nextCharacterMoveVal;
	public GUIScaleValue arrowPanelsScaleVal;
	public InnerTweenScaleLoop arrowScaleVal;

	public UIGrid mGrid;
	/// <summary>
	/// Found as a parent of mGrid in SetValueOnStart, and FadeIn(string) depends on it, so
	/// SetValueOnStart must run first.
	/// </summary>
	private UIScrollView mScrollView;

	/// <summary>
	/// One character display made of a frame, a portrait, a genre icon and a circle, with optional
	/// back and front aura effects and a locked, greyed-out state.
	/// </summary>
	[Serializable]
	public class InnerCharacterMiniSlot
	{
		public UISprite slotSprite;

		public UI2DSprite profileImage2dSprite;
		
		public UISprite genreSprite;

		public UISprite genreCircleSprite;
		/// <summary>
		/// First child of the portrait, looked up lazily on the first DropItem; the portrait needs
		/// a child that carries a UIWidget.
		/// </summary>
		private UIWidget reflectWidget;

		public GameObject backAuraEffectPrefab;
		public GameObject frontAuraEffectPrefab;

		/// <summary>
		/// Tint for the portrait while locked; the frame, genre parts and reflection turn gray
		/// instead.
		/// </summary>
		public Color dropColor = Color.white;

		/// <summary>
		/// Render queues applied through FixedRenderQueueGUI when an effect plays; the front aura
		/// (3010) sorts after the back aura (3000).
		/// </summary>
		public int backEffectQueue = 3000;

        public int frontEffectQueue = 3010;

		private Transform mBackEffect;
		private Transform mFrontEffect;


		private bool isLocked;


		/// <summary>
		/// The portrait is always replaced. The type and genre sprites change only for a non-null
		/// character, and an unmapped instrument or genre throws ArgumentOutOfRangeException.
		/// </summary>
		public void SetValueOnMiniSlot(Character _character, Sprite _image)
		{
			profileImage2dSprite.sprite2D = _image;
			if (_character != null)
			{
				SetValueOnMusicianType(_character.MusicianType);
				SetValueOnGenreType(_character.Genre);
			}
		}
			
		/// <summary>
		/// Lock and UnLocked record the state for IsLocked and recolour the slot through DropItem.
		/// </summary>
		public void Lock()
		{
			isLocked = true;
			DropItem(true);
		}

		public void UnLocked()
		{
			isLocked = false;
			DropItem(false);
		}

		/// <summary>
		/// With _drop true, the frame, genre icon, circle and reflection become gray and the
		/// portrait takes dropColor. With false, all five return to white.
		/// </summary>
		private void DropItem(bool _drop)
		{
			var trueColor = _drop ? Color.gray : Color.white;
			var falseColor = _drop ? dropColor : Color.white;
			if (reflectWidget == null)
			{
				reflectWidget = profileImage2dSprite.transform.GetChild(0).gameObject.GetComponent<UIWidget>();
			}
			reflectWidget.color = trueColor;
			slotSprite.color = trueColor;
			genreSprite.color = trueColor;
			genreCircleSprite.color = trueColor;
			profileImage2dSprite.color = falseColor;
		}
		
		/// <summary>
		/// Picks the frame sprite and the circle sprite names for the instrument from the shared
		/// GUISpriteNameResident instance.
		/// </summary>
		private void SetValueOnMusicianType(MusicalInstrument _type)
		{
			var guiSprite = GUISpriteNameResident.Instance;
			switch (_type)
			{
			case MusicalInstrument.String: 
				slotSprite.spriteName = guiSprite.String_Slot;
				genreCircleSprite.spriteName = guiSprite.Type_Red_Circle;
				break;
			case MusicalInstrument.Percussion: 
				slotSprite.spriteName = guiSprite.Percussion_Slot;
				genreCircleSprite.spriteName = guiSprite.Type_Green_Circle;
				break;
			case MusicalInstrument.Wind:
				slotSprite.spriteName = guiSprite.Wind_Slot;
				genreCircleSprite.spriteName = guiSprite.Type_Blue_Circle;
				break;
			case MusicalInstrument.Keyboard:
				slotSprite.spriteName = guiSprite.Keyboard_Slot;
				genreCircleSprite.spriteName = guiSprite.Type_Violet_Circle;
				break;
			case MusicalInstrument.Mystery:
				slotSprite.spriteName = guiSprite.Mystery_Slot;
				genreCircleSprite.spriteName = guiSprite.Type_Black_Circle;
				break;
			default: 
				throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Picks the genre icon sprite name for the genre; the circle was already set by
		/// SetValueOnMusicianType.
		/// </summary>
		private void SetValueOnGenreType(Genre _type)
		{
			var guiSprite = GUISpriteNameResident.Instance;
			switch (_type)
			{
			case Genre.None : 
				genreSprite.spriteName = guiSprite.Genre_None_Gold_Slot;
				break;
			case Genre.Rock : 
				genreSprite.spriteName = guiSprite.Genre_Rock_Slot;
				break;
			case Genre.Jazz : 
				genreSprite.spriteName = guiSprite.Genre_Pop_Slot;
				break;
			case Genre.Classic : 
				genreSprite.spriteName = guiSprite.Genre_Classic_Slot;
				break;
			case Genre.Country : 
				genreSprite.spriteName = guiSprite.Genre_Country_Slot;
				break;
			default: 
				throw new ArgumentOutOfRangeException();
			}

		}

		/// <summary>
		/// Instantiates both auras under the frame, inactive. Either field stays null when its
		/// prefab is unset, and the Play and Close methods skip null effects.
		/// </summary>
		public void CreateEffect()
		{
			mBackEffect = CreateEffect(backAuraEffectPrefab);
			mFrontEffect = CreateEffect(frontAuraEffectPrefab);
		}

		/// <summary>
		/// Reapplies the prefab's own local position, rotation and scale to the new child, so the
		/// offset stored in the prefab holds relative to the slot. The instance also goes on the
		/// slot's layer and is left inactive until played.
		/// </summary>
		private Transform CreateEffect(GameObject _prefab)
		{
			if (_prefab == null)
			{
				return null;	
			}
			var position = _prefab.transform.localPosition;
			var rotation = _prefab.transform.localRotation;
			var scale = _prefab.transform.localScale;
			var childT = NGUITools.AddChild(slotSprite.gameObject, _prefab).transform;
			NGUITools.SetLayer(childT.gameObject, slotSprite.gameObject.layer);
			childT.localPosition = position;
			childT.localRotation = rotation;
			childT.localScale = scale;
			childT.gameObject.SetActive(false);
			return childT;
		}

		public void PlayFrontEffect()
		{
			PlayEffect(mFrontEffect, frontEffectQueue);
		}

		public void PlayBackEffect()
		{
			PlayEffect(mBackEffect, backEffectQueue);
		}

		/// <summary>
		/// Adds a FixedRenderQueueGUI if the effect lacks one, sets the queue and calls Resetting
		/// before activating. A null effect, from a missing prefab or an uncreated effect, is
		/// ignored.
		/// </summary>
		private void PlayEffect(Transform _effect, int _queue)
		{
			if (_effect != null)
			{
				var fixedRenderQueueGUI = _effect.gameObject.GetComponent<FixedRenderQueueGUI>();
				if (fixedRenderQueueGUI == null)
				{
					fixedRenderQueueGUI = _effect.gameObject.AddComponent<FixedRenderQueueGUI>();
				}
				fixedRenderQueueGUI.queue = _queue;
				fixedRenderQueueGUI.Resetting();
				_effect.gameObject.SetActive(true);
			}
		}

		public void CloseFrontEffect()
		{
			CloseEffect(mFrontEffect);
		}

		public void CloseBackEffect()
		{
			CloseEffect(mBackEffect);
		}

		private void CloseEffect(Transform _effect)
		{
			if (_effect != null)
			{
				_effect.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Reflects the last Lock or UnLocked call, and is false before either.
		/// </summary>
		public bool IsLocked
		{
			get
			{
				return isLocked;
			}
		}

	}

	public InnerCharacterMiniSlot mainCharacterSlot;
	public InnerCharacterMiniSlot nextCharacterSlot;

	public GUIOnButtonItemSelected btnConfirm;
	public UISprite topButtonSprite;
	/// <summary>
	/// Fetched lazily from btnConfirm on the first confirm click and used as a press animation.
	/// </summary>
	private TweenScale confirmScaler;
	
	

	public UILabel ozCoinLabel;
	public UIPanel bottomLayerPanel;
	public UIPanel topLayerPanel;

	public GameObject slotPrefab;
	/// <summary>
	/// Sized to the material count in SetValueOnStart, but filled only inside the sprite callback,
	/// so its entries are null until loading finishes.
	/// </summary>
	private GUIInventoryMusicianEvolutionItemSlot[] itemSlot;

	public GameObject flashEffect;
	/// <summary>
	/// Fraction of the flash particle's duration after which FinishedSet runs. At 0.88 on a
	/// 2-second system, that is once its time reaches 1.76 s.
	/// </summary>
	[Range(0,1)]
	public float flashPassPercent = 0.88f;
	private Transform mFlashEffect;

	private Character currentCharacter;
	private Character nextCharacter;
	private Sprite mainImage;

	private bool isNoMoreMaterails;

	/// <summary>
	/// Entry used without a band context. The four-argument overload adds deck context and then
	/// calls this one.
	/// </summary>
	public void FadeIn(Character _character, Sprite _image)
	{
		currentCharacter = _character;
		mainImage = _image;
		SetValueOnStart();
	}
	
	/// <summary>
	/// Set only by the four-argument FadeIn and handed back to the deck select panel when the head
	/// disc button closes this panel.
	/// </summary>
	private Character inBand; 
	private MusicalInstrument slot;
	
	public void FadeIn(Character _evoCharacter, Sprite _evoImage, Character _inband, MusicalInstrument _slot)
	{
		inBand = _inband;
		slot = _slot;
		FadeIn(_evoCharacter, _evoImage);
	}

	/// <summary>
	/// Same steps as FadeIn(Character, Sprite): it replaces the character and image and rebuilds
	/// the panel.
	/// </summary>
	public void FadeBack(Character _character, Sprite _image)
	{
		currentCharacter = _character;
		mainImage = _image;
		SetValueOnStart();
	}

	/// <summary>
	/// Disables input and stops the arrows only in the Evolution state, when they are running. It
	/// hides all four auras, then plays the reverse tweens, whose chain ends in OnCloseFinished.
	/// </summary>
	public void FadeOut()
	{
		AllowClick(false);
		if (currentStatus == Status.Evolution)
		{
			StopArrows();
		}

		mainCharacterSlot.CloseBackEffect();
		nextCharacterSlot.CloseBackEffect();
		mainCharacterSlot.CloseFrontEffect();
		nextCharacterSlot.CloseFrontEffect();
		PlayOnTween(false);
	}

	/// <summary>
	/// Called from WaitForDataStreaming after the slots exist. It refreshes the scrollbars for the
	/// filled grid, starts the entry chain and returns the message unchanged.
	/// </summary>
	protected override string FadeIn(string _msg)
	{
		mScrollView.UpdateScrollbars(true);
		
		PlayOnTween(true);
		
		return _msg;
	}

	/// <summary>
	/// Clearing onClick makes a second click do nothing. If both the inventory and the deck main
	/// panel exist, the deck closure replaces the inventory one, since onInsideCloseFinished is
	/// assigned rather than added to. The inventory musician panel is still created at once, before
	/// the fade-out.
	/// </summary>
	protected override void OnHeadDiscButtonClick()
	{
		btnHeadDisc.onClick = null;
		
		if (myManager.InventoryMainPanel != null)
		{
			GUIInventoryMusicianItemsPanel musicianPanel = myManager.InventoryMainPanel.CreateInventoryMusicianItemPanel();
			onInsideCloseFinished = () =>{
				musicianPanel.FadeBack();
			};
		}
		
		if(myManager.DeckMainPanel != null) 
		{
			GUIDeckSelectMusicianPanel mPanel = myManager.DeckMainPanel.CreateSelectMusicianPanel();
			onInsideCloseFinished = () =>{
				mPanel.FadeBack(slot,this.inBand);
			};
		}
		
		
		FadeOut();
	}
	/// <summary>
	/// Same pattern as the head disc button. The deck closure also calls BackToBeginning when the
	/// deck panel has no onCloseFinished left after its own close.
	/// </summary>
	protected override void OnMainmapButtonClick()
	{
		btnMainmap.onClick = null;
		
		if (myManager.InventoryMainPanel != null)
		{
			onInsideCloseFinished = () =>{
				myManager.InventoryMainPanel.OnCloseFinished(true);
			};
			
		}

		if (myManager.DeckMainPanel != null)
		{
			onInsideCloseFinished = () =>{
				myManager.DeckMainPanel.OnCloseFinished(true);
				if(myManager.DeckMainPanel.onCloseFinished == null) 
				{
					myManager.BackToBeginning();
				}
			};
		}
		
		
		FadeOut ();
	}

	/// <summary>
	/// Unity's overloaded equality makes this true for a destroyed component, so late callbacks do
	/// nothing after Destroy. Unlike the two navigation buttons, btnConfirm is not null-checked.
	/// </summary>
	public override void AllowClick(bool _isAllow)
	{
		if (this == null)
		{
			return;
		}
		if (btnHeadDisc != null)
		{
			btnHeadDisc.AllowClick(_isAllow);
		}
		if (btnMainmap != null)
		{
			btnMainmap.AllowClick(_isAllow);
		}
		btnConfirm.AllowClick(_isAllow);
	}

	protected override void SetValueOnStart()
	{
		base.SetValueOnStart();

		#region Set Inital Status

		currentStatus = Status.Evolution;
		#endregion

		#region on Start Transform Values
		// Places the panel and slots at their tween start values before the panel is activated, so
		// the entry tweens begin from what is on screen.
		mainMover.transform.localPosition = mainMoveVal.start;

		mainCharacterSlotScaler.transform.localScale = mainCharacterScaleVal.start;
		nextCharacterSlotScaler.transform.localScale = nextCharacterScaleVal.start;
		arrowPanelsScaler.transform.localScale = arrowPanelsScaleVal.start;
		#endregion
		
		#region Grid and Material
		// The repository stays open through the nested callbacks and is closed only once the slots
		// are built.
		var evoReposit = EvolutionItemRepositoryFactory.Get();
		var materialItems = evoReposit.FindByCharacterDetails(currentCharacter.Details);
		
		itemSlot = new GUIInventoryMusicianEvolutionItemSlot[materialItems.Count];

		mScrollView = NGUITools.FindInParents<UIScrollView>(mGrid.gameObject);
		#endregion
		
		// An adult is shown as its own next form, so both slots display the same character; any
		// other age shows currentCharacter.Evolution.
		nextCharacter = currentCharacter.Age == Age.Adult ? currentCharacter :  currentCharacter.Evolution;
		var evoCharacter = new List<Character>(){ nextCharacter };

		#region Set Instance Sprite
		// Loads the material sprites, then the next character's sprite, then its large image.
		// Slots, lock state and effects are set up only once all three callbacks have returned,
		// and the panel is activated at the end.
		SpriteProviderFactory.Instance.GetSpriteProvider(materialItems, images =>
		{
			SpriteProviderFactory.Instance.GetSpriteProvider(evoCharacter, evoImage =>
			{
				DefaultImageLoader.Instance.LoadCharacterLarge(nextCharacter, evoLargeImage =>
				{
					for (int i = 0; i < itemSlot.Length; i++)
					{
						itemSlot[i] = FunctionBeta.CreatePrefab<GUIInventoryMusicianEvolutionItemSlot>(slotPrefab, mGrid.transform);
						itemSlot[i].name = (i + 1) + "_Material Item Slot";

						itemSlot[i].SetValueOnRequiredItemSlot(materialItems[i], images.GetSprite(materialItems[i]));

						
						// Latches true at the first slot that lacks items and stays true for the
						// rest of the loop.
						if (!isNoMoreMaterails)
						{
							isNoMoreMaterails = !itemSlot[i].IsItemEnough;
						}
					}
					mGrid.Reposition();
					mScrollView.UpdateScrollbars(true);

					mainCharacterSlot.SetValueOnMiniSlot(currentCharacter, mainImage);
					nextCharacterSlot.SetValueOnMiniSlot(nextCharacter, evoImage.GetSprite(nextCharacter));
					// Below max level, the next slot is greyed out and no effects are created. At
					// max level, the slot is unlocked and both auras and the flash are
					// instantiated, inactive, for later use.
					if (!currentCharacter.IsLevelMax)
					{
						nextCharacterSlot.Lock();
					}
					else
					{
						nextCharacterSlot.UnLocked();
						mainCharacterSlot.CreateEffect();
						nextCharacterSlot.CreateEffect();
						CreateFlashEffect();
					}

					// Must follow the loop because MaterialItemComparation reads every itemSlot
					// entry.
					SetConfirmButtonDisplay();

					evoReposit.Close();

					transform.gameObject.SetActive(true);
					// Waits 0.135 s and then starts the entry tweens through FadeIn("evolution
					// character").
					StartCoroutine(WaitForDataStreaming(0.135f));
				});
			});
		});
		#endregion
	}
	protected override IEnumerator WaitForDataStreaming(float _time)
	{
		yield return new WaitForSeconds(_time);
		
		FadeIn("evolution character");

	}

	/// <summary>
	/// Shows the top button sprite only when evolution is possible. As a side effect of
	/// OZCoinComparation, the price label is refreshed on every call.
	/// </summary>
	private void SetConfirmButtonDisplay()
	{
		if (CanEvolution())
		{
			topButtonSprite.gameObject.SetActive(true);
		}
		else
		{
			topButtonSprite.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Coins are checked first, so the price label is always updated even when a later check fails;
	/// the checks stop at the first failure.
	/// </summary>
	private bool CanEvolution()
	{
		if (!OZCoinComparation())
		{
			return false;
		}
		if (!MaterialItemComparation())
		{
			return false;
		}
		if (!currentCharacter.IsLevelMax)
		{ 
			return false;
		}
		return true;
	}

	/// <summary>
	/// Writes the price with group separators, for example 12500 as "12,500" in a culture whose
	/// separator is a comma. Coins equal to the price count as enough.
	/// </summary>
	private bool OZCoinComparation()
	{
		var guiSpriteName = GUISpriteNameResident.Instance;
		ozCoinLabel.text = currentCharacter.Details.evolvePrice.ToString("#,0");
		
		if (Player.Instance.Coins < currentCharacter.Details.evolvePrice)
		{
			ozCoinLabel.color = guiSpriteName.Color_OZ_NotEnough;
			return false;
		}
		
		ozCoinLabel.color = guiSpriteName.Color_OZ_Enough;
		return true;
	}

	/// <summary>
	/// Passes only if every slot reports IsItemEnough; an empty material list passes.
	/// </summary>
	private bool MaterialItemComparation()
	{
		foreach (GUIInventoryMusicianEvolutionItemSlot slot in itemSlot)
		{
			if (!slot.IsItemEnough)
			{
				return false;
			}
		}
		return true;
	}

	private void CreateFlashEffect()
	{
		mFlashEffect = CreateEffect(flashEffect, topLayerPanel);
	}

	/// <summary>
	/// Panel-level variant: the instance goes under the given layer panel but on this panel's
	/// layer, and starts inactive. A null prefab yields null.
	/// </summary>
	private Transform CreateEffect(GameObject _prefab, UIPanel _layer)
	{
		if (_prefab == null)
		{
			return null;	
		}
		var position = _prefab.transform.localPosition;
		var rotation = _prefab.transform.localRotation;
		var scale = _prefab.transform.localScale;
		var childT = NGUITools.AddChild(_layer.gameObject, _prefab).transform;
		NGUITools.SetLayer(childT.gameObject, transform.gameObject.layer);
		childT.localPosition = position;
		childT.localRotation = rotation;
		childT.localScale = scale;
		childT.gameObject.SetActive(false);
		return childT;
	}

	/// <summary>
	/// Sets the queue to one above the nearest parent UIPanel's startingRenderQueue, so the effect
	/// draws just after that panel begins. The effect needs a UIPanel ancestor.
	/// </summary>
	private void PlayEffect(Transform _effect)
	{
		if (_effect != null)
		{
			var fixedRenderQueueGUI = _effect.gameObject.GetComponent<FixedRenderQueueGUI>();
			if (fixedRenderQueueGUI == null)
			{
				fixedRenderQueueGUI = _effect.gameObject.AddComponent<FixedRenderQueueGUI>();
			}
			fixedRenderQueueGUI.queue = NGUITools.FindInParents<UIPanel>(_effect).startingRenderQueue + 1;
			fixedRenderQueueGUI.Resetting();
			_effect.gameObject.SetActive(true);
		}
	}

	private void CloseEffect(Transform _effect)
	{
		if (_effect != null)
		{
			_effect.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Checks time / duration once per frame. With duration 2 and percent 0.88, the frame where
	/// time reaches 1.76 sets the flag, and the callback runs one frame later, after the final
	/// yield.
	/// </summary>
	private IEnumerator EffectDetecting(ParticleSystem _effect, float _percent, Action _callback)
	{
		var mFinish = false;
		while (!mFinish)
		{
			var mPercent = _effect.time/_effect.duration;
			if (mPercent >= _percent)
			{
				mFinish = true;
			}
			yield return null;
		}
		if(_callback != null)
		{
			_callback();
		}
	}
	
	/// <summary>
	/// Fade-in runs the main move, then the slot scale, then the head title and the arrow panel
	/// scale, ending in OnStartFinished. Fade-out shrinks the arrow panels in parallel, only in the
	/// Evolution state, then scales the slots, then fades the title and moves the panel back into
	/// OnCloseFinished.
	/// </summary>
	protected override void PlayOnTween(bool _isFadeIn)
	{
		if (_isFadeIn)
		{
			PlayMainMoveOnTween(true, () =>
			{
				PlayCharacterSlotScaleOnTweens(true, () =>
				{
					headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Evolution, false);
					PlayArrowPanelsScaleOnTweens(true, OnStartFinished);
				});
			});
		}
		else
		{
			if (currentStatus == Status.Evolution)
			{
				PlayArrowPanelsScaleOnTweens(false);
			}
			PlayCharacterSlotScaleOnTweens(false, () =>
			{
				headTitle.FadeOut();
				PlayMainMoveOnTween(false, OnCloseFinished);
			});
		}
	}

	/// <summary>
	/// Clears old finish callbacks so a reused tween fires only the current one. Fade-out swaps
	/// from and to, ResetToBeginning restarts from `from`, and the callback is added last.
	/// </summary>
	private void PlayMainMoveOnTween(bool _isFadeIn, Action _callback = null)
	{
		if (mainMover.onFinished.Count > 0)
		{
			mainMover.onFinished.Clear();
		}
		
		var finishCallback = new EventDelegate.Callback(() =>
		{
 			if (_callback != null)
			{
				_callback();
			}
		});

		if (_isFadeIn)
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
		mainMover.AddOnFinished(finishCallback);
	}

	/// <summary>
	/// Only the main slot tween carries the callback, so the chain moves on when the main slot
	/// finishes even if the next slot's delay plus duration is longer.
	/// </summary>
	private void PlayCharacterSlotScaleOnTweens(bool _isFadeIn, Action _callback = null)
	{
		PlayNextCharacterSlotScaleOnTween(_isFadeIn);
		PlayMainCharacterSlotScaleOnTween(_isFadeIn, _callback);
	}

	private void PlayMainCharacterSlotScaleOnTween(bool _isFadeIn, Action _callback = null)
	{
		if (mainCharacterSlotScaler.onFinished.Count > 0)
		{
			mainCharacterSlotScaler.onFinished.Clear();
		}
		
		var finishCallback = new EventDelegate.Callback(() =>
		{
 			if (_callback != null)
			{
				_callback();
			}
		});

		if (_isFadeIn)
		{
			mainCharacterSlotScaler.enabled = true;
			mainCharacterSlotScaler.duration = mainCharacterScaleVal.durationIn;
			mainCharacterSlotScaler.delay = mainCharacterScaleVal.delayIn;
			mainCharacterSlotScaler.animationCurve = mainCharacterScaleVal.curveIn;
			
			mainCharacterSlotScaler.from = mainCharacterScaleVal.start;
			mainCharacterSlotScaler.to = mainCharacterScaleVal.end;
			
			mainCharacterSlotScaler.ResetToBeginning();
		}
		else
		{
			mainCharacterSlotScaler.enabled = true;
			mainCharacterSlotScaler.duration = mainCharacterScaleVal.durationOut;
			mainCharacterSlotScaler.delay = mainCharacterScaleVal.delayOut;
			mainCharacterSlotScaler.animationCurve = mainCharacterScaleVal.curveOut;
			
			mainCharacterSlotScaler.from = mainCharacterScaleVal.end;
			mainCharacterSlotScaler.to = mainCharacterScaleVal.start;
			
			mainCharacterSlotScaler.ResetToBeginning();
		}
		mainCharacterSlotScaler.AddOnFinished(finishCallback);
	}
	
	private void PlayNextCharacterSlotScaleOnTween(bool _isFadeIn)
	{
		
		if (_isFadeIn)
		{
			nextCharacterSlotScaler.enabled = true;
			nextCharacterSlotScaler.duration = nextCharacterScaleVal.durationIn;
			nextCharacterSlotScaler.delay = nextCharacterScaleVal.delayIn;
			nextCharacterSlotScaler.animationCurve = nextCharacterScaleVal.curveIn;
			
			nextCharacterSlotScaler.from = nextCharacterScaleVal.start;
			nextCharacterSlotScaler.to = nextCharacterScaleVal.end;
			
			nextCharacterSlotScaler.ResetToBeginning();
		}
		else
		{
			nextCharacterSlotScaler.enabled = true;
			nextCharacterSlotScaler.duration = nextCharacterScaleVal.durationOut;
			nextCharacterSlotScaler.delay = nextCharacterScaleVal.delayOut;
			nextCharacterSlotScaler.animationCurve = nextCharacterScaleVal.curveOut;
			
			nextCharacterSlotScaler.from = nextCharacterScaleVal.end;
			nextCharacterSlotScaler.to = nextCharacterScaleVal.start;
			
			nextCharacterSlotScaler.ResetToBeginning();
		}
	}

	private void PlayArrowPanelsScaleOnTweens(bool _isFadeIn, Action _callback = null)
	{
		if (arrowPanelsScaler.onFinished.Count > 0)
		{
			arrowPanelsScaler.onFinished.Clear();
		}
		
		var finishCallback = new EventDelegate.Callback(() =>
		{
 			if (_callback != null)
			{
				_callback();
			}
		});

		if (_isFadeIn)
		{
			arrowPanelsScaler.enabled = true;
			arrowPanelsScaler.duration = arrowPanelsScaleVal.durationIn;
			arrowPanelsScaler.delay = arrowPanelsScaleVal.delayIn;
			arrowPanelsScaler.animationCurve = arrowPanelsScaleVal.curveIn;
			
			arrowPanelsScaler.from = arrowPanelsScaleVal.start;
			arrowPanelsScaler.to = arrowPanelsScaleVal.end;
			
			arrowPanelsScaler.ResetToBeginning();
		}
		else
		{
			arrowPanelsScaler.enabled = true;
			arrowPanelsScaler.duration = arrowPanelsScaleVal.durationOut;
			arrowPanelsScaler.delay = arrowPanelsScaleVal.delayOut;
			arrowPanelsScaler.animationCurve = arrowPanelsScaleVal.curveOut;
			
			arrowPanelsScaler.from = arrowPanelsScaleVal.end;
			arrowPanelsScaler.to = arrowPanelsScaleVal.start;
			
			arrowPanelsScaler.ResetToBeginning();
		}
		arrowPanelsScaler.AddOnFinished(finishCallback);
	}

	/// <summary>
	/// Configures the arrow at the index, restarts it and starts a NextArrow watcher for it; an
	/// index outside arrowScalers throws.
	/// </summary>
	private void PlayArrowLoopOnTweens(int _startIndex = 0)
	{
		arrowScalers[_startIndex].enabled = true;
		arrowScalers[_startIndex].duration = arrowScaleVal.duration;
		arrowScalers[_startIndex].delay = arrowScaleVal.delay;
		arrowScalers[_startIndex].animationCurve = arrowScaleVal.curve;
			
		arrowScalers[_startIndex].from = arrowScaleVal.from;
		arrowScalers[_startIndex].to = arrowScaleVal.to;
			
		arrowScalers[_startIndex].ResetToBeginning();
		StartCoroutine(NextArrow(arrowScalers[_startIndex], _startIndex));
		
	}

	/// <summary>
	/// Waits until the tween factor rises above triggerPercent, then starts the next arrow, or
	/// after the last one the loop delay. With three arrows the order is 0, 1, 2, a pause of
	/// loopDelay, then 0 again.
	/// </summary>
	private IEnumerator NextArrow(TweenScale _currentArrow, int _currentIndex )
	{
		while (_currentArrow.tweenFactor <= arrowScaleVal.triggerPercent)
		{
			yield return null;
		}
		if (_currentIndex >= arrowScalers.Length - 1)
		{
			StartCoroutine(ArrowLoopDelay());
		}
		else
		{
			PlayArrowLoopOnTweens(_currentIndex + 1);
		}

	}
	private IEnumerator ArrowLoopDelay()
	{
		yield return new WaitForSeconds(arrowScaleVal.loopDelay);
		PlayArrowLoopOnTweens(0);
	}
	
	private void StopArrows()
	{
		StopCoroutine(NextArrow(null, 0));
		StopCoroutine(ArrowLoopDelay());

		// Turns every arrow tween off and puts each arrow back at scale one, so nothing is left
		// mid-pulse.
		foreach (TweenScale arrow in arrowScalers)
		{
			arrow.enabled = false;
			arrow.transform.localScale = Vector3.one;
		}
	}

	protected override void OnStartFinished ()
	{
		StartCoroutine (FFPS_Finished ());
	}

	/// <summary>
	/// After the end of the frame, it records the slots' positions as the start of the result move.
	/// It then wires the three buttons, starts the arrow loop, shows the back auras only at max
	/// level where they exist, and enables input before notifying onStartFinished.
	/// </summary>
	protected override IEnumerator FFPS_Finished()
	{
		yield return new WaitForEndOfFrame();
		mainCharacterMoveVal.start = mainCharacterSlotMover.transform.localPosition;
		nextCharacterMoveVal.start = nextCharacterSlotMover.transform.localPosition;

		btnHeadDisc.onClick = OnHeadDiscButtonClick;
		btnMainmap.onClick = OnMainmapButtonClick;
		btnConfirm.onClick = OnConfirmButtonClick;

		PlayArrowLoopOnTweens();

		if (currentCharacter.IsLevelMax)
		{
			mainCharacterSlot.PlayBackEffect();
			nextCharacterSlot.PlayBackEffect();
		}

		AllowClick(true);
		
		if (onStartFinished != null)
		{
			onStartFinished();
		}
	}

	/// <summary>
	/// Runs the external callback, then the internal navigation callback set by the buttons, and
	/// then destroys the panel.
	/// </summary>
	protected override void OnCloseFinished()
	{
		if (onCloseFinished != null)
		{
			onCloseFinished();
		}
		if(onInsideCloseFinished != null) {
			onInsideCloseFinished();
		}
		
		Destroy (this.gameObject);
		
	}
	
	/// <summary>
	/// Input is disabled for the whole click, and the press-scale tween restarts at the end. In the
	/// OK state, confirm acts as the head disc button.
	/// </summary>
	private void OnConfirmButtonClick()
	{
		AllowClick(false);
		if (confirmScaler == null)
		{
			confirmScaler = btnConfirm.GetComponent<TweenScale>();
		}
		confirmScaler.enabled = true;

		if (currentStatus == Status.Evolution)
		{
			if (CanEvolution())
			{
				mySound.OkPlaySound(true);
				// The request waits for onClosed, so the popup is gone before EvolutionRequest
				// runs or input is restored on cancel.
				PopupWindow msg = PopupWindow.Show(mGrid.transform.root.gameObject, PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
				msg.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.evo_conf_head);
				// The price is inserted without group separators, so 12500 appears as "12500"
				// here.
				msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.evo_conf_text).Replace("{price}",currentCharacter.Details.evolvePrice.ToString());
				msg.onSelected = (bool ok) =>
				{
					msg.onClosed = () =>
					{
						if (ok)
						{
							EvolutionRequest();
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
				PopupWindow msg = null;
				
				// Below max level, the popup shows the level message; otherwise it shows the
				// materials message. Either popup re-enables input when closed.
				if (!currentCharacter.IsLevelMax)
				{
					msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_ONLY, true, true, 1);
					mySound.CancelPlaySound(true);
					msg.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.can_not_evo_head);
					msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.can_not_evo_lv);
					msg.onClosed = () =>
					{
						AllowClick(true);	
					};
				}
				else
				{
					msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_ONLY, true, true, 1);
					mySound.CancelPlaySound(true);
					msg.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.can_not_evo_head);
					msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.can_not_evo_mat);
					msg.onClosed = () =>
					{
						AllowClick(true);	
					};
				}
				
			}
		}
		else
		{
			OnHeadDiscButtonClick();
		}
		confirmScaler.ResetToBeginning();
	}

	/// <summary>
	/// When the full card finishes opening, this panel and the head title are hidden. When the card
	/// closes, OnBackByFinished decides where to go.
	/// </summary>
	private void OpenEvolutionProfile()
	{
		var evoCard = myManager.CreateFullcard();
		evoCard.onStartFinished = () =>
		{
			gameObject.SetActive(false);
			if (headTitle != null)
			{
				headTitle.gameObject.SetActive(false);
			}
		};
		evoCard.onCloseFinished = () =>
		{
			OnBackByFinished();
		};
		evoCard.FadeIn(nextCharacter, null);
	}
	
	/// <summary>
	/// Acts only when an inventory main panel exists. It clears the navigation handlers, reopens
	/// the inventory musician panel and destroys the head title and this panel without running
	/// OnCloseFinished.
	/// </summary>
	private void OnBackByFinished()
	{
		if (myManager.InventoryMainPanel != null)
		{
			btnMainmap.onClick = null;
			btnHeadDisc.onClick = null;
			var mPanel = myManager.InventoryMainPanel.CreateInventoryMusicianItemPanel();
			mPanel.FadeBack();
			if (headTitle != null)
			{
				Destroy(headTitle.gameObject);
			}
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// A loading box covers the request and fades out in the callback on either outcome. On error,
	/// the server text becomes the header, OK retries with a new loading box and Cancel restores
	/// input. On success, nextCharacter becomes the returned character.
	/// </summary>
	private void EvolutionRequest()
	{
		var evoLoadPref = Resources.Load(ResourcePathBeta.Instance.Evo_Loading_Box_Prefab) as GameObject;
		var evoLoad = FunctionBeta.CreatePrefab<GUIEvolutionLoading>(evoLoadPref, gameObject);
		NGUITools.SetLayer (evoLoad.gameObject, gameObject.layer);
		evoLoad.FadeIn(float.MaxValue,true);
		DynamicSingleton<DataManager>.Instance.Evolve(currentCharacter, (_error, _nextCharacter) =>
		{
			evoLoad.FadeOut();
			if (_error != null)
			{
				var msg = PopupWindow.Show(gameObject , PopupWindow.Layout.OK_CANCEL, true, true,1);
				msg.HeaderLabel = _error;
				msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
				msg.onSelected = (bool ok) =>
				{
					msg.onClosed = () =>
					{
						if (ok)
						{
							EvolutionRequest();	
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
				nextCharacter = _nextCharacter;
				PlayResultAnimation();
			}
		});
	}

	/// <summary>
	/// Refreshes the player status bar, swaps the back auras for the front auras and stops the
	/// arrows. Once the arrow panels shrink, it plays the flash, watches it and moves both slots.
	/// CanEvolution requires max level, the case in which mFlashEffect is created, and the flash
	/// prefab must carry a ParticleSystem.
	/// </summary>
	public void PlayResultAnimation()
	{
		myManager.PlayerStatusBar.UpdateValue();
		mainCharacterSlot.CloseBackEffect();
		nextCharacterSlot.CloseBackEffect();
		mainCharacterSlot.PlayFrontEffect();
		nextCharacterSlot.PlayFrontEffect();

		StopArrows();

		PlayArrowPanelsScaleOnTweens(false, () =>
		{
			var FlashC = mFlashEffect.gameObject.GetComponent<ParticleSystem>();
			PlayEffect(FlashC.transform);
			StartCoroutine(EffectDetecting(FlashC, flashPassPercent, FinishedSet));
			PlayNextCharacterSlotMoveOnTween(true);
			PlayMainCharacterSlotMoveOnTween(true, () =>
			{
				
			});
		});
	}

	/// <summary>
	/// Called by EffectDetecting once the flash passes flashPassPercent. It marks the panel done
	/// and opens the new character's full card.
	/// </summary>
	private void FinishedSet()
	{
		currentStatus = Status.OK;
		OpenEvolutionProfile();
	}

	/// <summary>
	/// With _isConfirm true, the slot moves from the position recorded in FFPS_Finished to the
	/// configured end; the callback is attached in the same way as the other tweens.
	/// </summary>
	private void PlayMainCharacterSlotMoveOnTween(bool _isConfirm, Action _callback = null)
	{
		if (mainCharacterSlotMover.onFinished.Count > 0)
		{
			mainCharacterSlotMover.onFinished.Clear();
		}
		
		var finishCallback = new EventDelegate.Callback(() =>
		{
 			if (_callback != null)
			{
				_callback();
			}
		});

		if (_isConfirm)
		{
			mainCharacterSlotMover.enabled = true;
			mainCharacterSlotMover.duration = mainCharacterMoveVal.durationIn;
			mainCharacterSlotMover.delay = mainCharacterMoveVal.delayIn;
			mainCharacterSlotMover.animationCurve = mainCharacterMoveVal.curveIn;
			
			mainCharacterSlotMover.from = mainCharacterMoveVal.start;
			mainCharacterSlotMover.to = mainCharacterMoveVal.end;
			
			mainCharacterSlotMover.ResetToBeginning();
		}
		else
		{
			mainCharacterSlotMover.enabled = true;
			mainCharacterSlotMover.duration = mainCharacterMoveVal.durationOut;
			mainCharacterSlotMover.delay = mainCharacterMoveVal.delayOut;
			mainCharacterSlotMover.animationCurve = mainCharacterMoveVal.curveOut;
			
			mainCharacterSlotMover.from = mainCharacterMoveVal.end;
			mainCharacterSlotMover.to = mainCharacterMoveVal.start;
			
			mainCharacterSlotMover.ResetToBeginning();
		}
		mainCharacterSlotMover.AddOnFinished(finishCallback);
	}
	
	/// <summary>
	/// Mirror of the main slot move without a callback; PlayResultAnimation starts both in the same
	/// frame.
	/// </summary>
	private void PlayNextCharacterSlotMoveOnTween(bool _isConfirm)
	{
		
		if (_isConfirm)
		{
			nextCharacterSlotMover.enabled = true;
			nextCharacterSlotMover.duration = nextCharacterMoveVal.durationIn;
			nextCharacterSlotMover.delay = nextCharacterMoveVal.delayIn;
			nextCharacterSlotMover.animationCurve = nextCharacterMoveVal.curveIn;
			
			nextCharacterSlotMover.from = nextCharacterMoveVal.start;
			nextCharacterSlotMover.to = nextCharacterMoveVal.end;
			
			nextCharacterSlotMover.ResetToBeginning();
		}
		else
		{
			nextCharacterSlotMover.enabled = true;
			nextCharacterSlotMover.duration = nextCharacterMoveVal.durationOut;
			nextCharacterSlotMover.delay = nextCharacterMoveVal.delayOut;
			nextCharacterSlotMover.animationCurve = nextCharacterMoveVal.curveOut;
			
			nextCharacterSlotMover.from = nextCharacterMoveVal.end;
			nextCharacterSlotMover.to = nextCharacterMoveVal.start;
			
			nextCharacterSlotMover.ResetToBeginning();
		}

	}



}
