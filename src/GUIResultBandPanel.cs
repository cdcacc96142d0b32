/*
 * Drives the result screen's band panel. Init fills the experience label and builds one result
 * slot per deck character, ordered by instrument. FadeIn pops the experience banner with a scale
 * tween, has every slot count up its experience and, when the slot with the highest FinalExp
 * finishes, hands control to the under button. Clicking that button raises onNext and slides the
 * banner and slots out in a staggered position tween, after which onCloseFinished fires and the
 * panel hides. The skip button can cut the count short during the fade-in. Init must run before
 * FadeIn or FadeOut, since both use the buttons and slots it sets up.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class GUIResultBandPanel : MonoBehaviour
{

	public TweenPosition expBandMover;

	public GUISlotScrollMoveValue slotMoveVal;
	public AudioSource expAudio;
	public AudioSource slotExpAudio;

	public TweenScale expScaler;
	public GUIPingpongScaleValue expScaleVal;
	public UIGrid mGrid;

	public UILabel expBandLabel;
	public GameObject slotPrefab;

	/// <summary>
	/// One slot per deck character, in the order set by GetSortByMusicianType; the array is sized
	/// in SetValueOnStart but filled only when the sprite callback runs.
	/// </summary>
	private GUIResultMusicianBandNoteSlot[] itemSlots;

	/// <summary>
	/// Rebuilt by GetNewMover before each slide-out, with the band mover first and then each slot's
	/// mover; the last entry carries the completion callback.
	/// </summary>
	private List<TweenPosition> itemsMover = new List<TweenPosition>();

	private GUIResultBackgroundManager myManager;
	private GUIMainSound mySound;
	private GUIResultSkipButton btnSkip;
	private GUIResultUnderButton btnUnder;

	/// <summary>
	/// Set once by OnSkipAnimation, so a second skip does nothing and FFPS_Finished leaves the
	/// already-cleared skip button alone.
	/// </summary>
	private bool isSkiped = false;
	private bool isInitialized = false;

	public Action onInitialized;
	public Action onStartFinished;
	public Action onCloseFinished;

	public Action onNext;
	/// <summary>
	/// Holds its default until the under button sets it to Left; its enum value is cast to float
	/// and used as the off-screen x position of the slide-out.
	/// </summary>
	private GUIDirection mDirection;

	public void Init()
	{
		SetValueOnStart();
	}

	public void FadeIn()
	{
		if (!gameObject.activeSelf)
		{
			transform.gameObject.SetActive(true);
		}
		// The returned string is discarded; the call only wires the skip button and starts the
		// intro.
		this.FadeIn("edit...23/08/58");
	}
	public void FadeOut()
	{
		AllowClick(false);
		// GetNewMover must run before PlayOnTween(false), because PlaySlotsMoveOnTween reads the
		// last entry of itemsMover and needs the list filled.
		GetNewMover();
		PlayOnTween(false);
	}

	private void GetNewMover()
	{
		itemsMover.Clear();
		itemsMover.Add(expBandMover);
		for (int i=0; i<itemSlots.Length; i++)
		{
			itemsMover.Add(itemSlots[i].Mover);
		}
	}

	public void AllowClick(bool _isAllow)
	{
		// Unity's overloaded equality makes this true once the component is destroyed, so late
		// callbacks return instead of touching the button.
		if (this == null) return;
		if (btnUnder != null)
		{
			btnUnder.AllowClick(_isAllow);
		}
	}

	void SetValueOnStart()
	{
		myManager = GUIResultBackgroundManager.Instance;
		mySound = GUIMainSound.Instance;

		btnSkip = myManager.ResultMainPanel.btnSkip;
		btnUnder = myManager.ResultMainPanel.btnUnder;

		btnUnder.NameLabel = Localization.Get(LocalizeRuntimeMenu.Instance.result_next);

		// Format "#,0" groups thousands with no decimals, so an exp of 12345 shows as "+12,345"
		// with a comma-separating culture.
		expBandLabel.text = "+" + (DynamicSingleton<DataManager>.Instance.StagePassedSummary.exp.ToString("#,0"));

		Dictionary<MusicalInstrument, Character> itemList = DynamicSingleton<DataManager>.Instance.Inventory.FindCharactersByDeck(DynamicSingleton<SceneLoader>.Instance.SelectedDeck);
		List<Character> initValues = new List<Character>();
		List<MusicalInstrument> mTypes = new List<MusicalInstrument>();

		foreach (KeyValuePair<MusicalInstrument, Character> itemPair in itemList)
		{
			mTypes.Add(itemPair.Key);
			initValues.Add(itemPair.Value);
		}

		itemSlots = new GUIResultMusicianBandNoteSlot[itemList.Count];

		// The sort works in place on mTypes and returns that same list, so mTypes and initTypes
		// both hold the sorted order, while initValues keeps the dictionary's enumeration order.
		List<MusicalInstrument> initTypes = GetSortByMusicianType(mTypes);
		foreach(var sortedType in initTypes)
		{
			Debug.Log("Sorted: " + sortedType.ToString());
		}

		// Slots are created only inside this callback; the code after it does not wait for them.
		SpriteProviderFactory.Instance.GetSpriteProvider(initValues, (images) =>
			{
				StagePassedSummary passSummary = DynamicSingleton<DataManager>.Instance.StagePassedSummary;
				for(int i = 0; i < itemSlots.Length; ++i)
				{
					itemSlots[i] = FunctionBeta.CreatePrefab<GUIResultMusicianBandNoteSlot>(slotPrefab, mGrid.transform);
					itemSlots[i].name = (i + 1) + "_Musician Band Result Slot";

					// Each slot takes its character by sorted instrument key; characters with no
					// entry in characterLevelUpInfos get null level-up info.
					Character val = itemList[initTypes[i]];
					if(passSummary.characterLevelUpInfos.ContainsKey(val.Id))
					{
						itemSlots[i].SetValueOnMusicianSlot(mTypes[i], val, images.GetSprite(val), passSummary.characterLevelUpInfos[val.Id]);
					}else{
						itemSlots[i].SetValueOnMusicianSlot(mTypes[i], val, images.GetSprite(val), null);
					}
				}
				mGrid.Reposition();
			});

		transform.gameObject.SetActive(true);
		isInitialized = true;

		if (onInitialized != null)
		{
			onInitialized();
		}
	}

	private string FadeIn(string _msg)
	{
		btnSkip.onClicked = OnSkipAnimation;
		btnSkip.AllowClick(true);
		PlayOnTween(true);

		return _msg;
	}

	private List<MusicalInstrument> GetSortByMusicianType(List<MusicalInstrument> _types)
	{
		List<MusicalInstrument> temps = _types;
		// Equal values give 0; otherwise String sorts first, then Percussion, Wind and Keyboard,
		// and any other pair ties. For x = Keyboard and y = String, true.CompareTo(false) is 1, so
		// String comes before Keyboard.
		temps.Sort((x, y) => {
			int compare = 0;
			compare = y.CompareTo(x);
			if(compare != 0)
			{
				compare = (y == MusicalInstrument.String).CompareTo(x == MusicalInstrument.String);
				if(compare != 0) return compare;
				compare = (y == MusicalInstrument.Percussion).CompareTo(x == MusicalInstrument.Percussion);
				if(compare != 0) return compare;
				compare = (y == MusicalInstrument.Wind).CompareTo(x == MusicalInstrument.Wind);
				if(compare != 0) return compare;
				compare = (y == MusicalInstrument.Keyboard).CompareTo(x == MusicalInstrument.Keyboard);
				if(compare != 0) return compare;
				return 0;
			}
			return compare;
		});
		return temps;
	}

	private GUIResultMusicianBandNoteSlot GetMaxExpOfMusicianBand()
	{
		// Sorts a copy so itemSlots keeps its display order; the highest FinalExp comes first, and
		// with no slots soms[0] throws.
		List<GUIResultMusicianBandNoteSlot> soms = new List<GUIResultMusicianBandNoteSlot>(itemSlots);
		soms.Sort((x, y) =>
			{
				if(x == y) return 0;
				return y.FinalExp.CompareTo(x.FinalExp);
			});

		Debug.Log("max band exp :: " + soms[0].Value.Name + " percent: " + soms[0].FinalExp);

		return soms[0];
	}

	private void PlayOnTween(bool _isFadeIn)
	{
		if (_isFadeIn)
		{
			StartAnimation(OnStartFinished);
		} else {
			PlaySlotsMoveOnTween(false, mDirection, OnCloseFinished);
		}
	}

	private void PlaySlotsMoveOnTween(bool _isFadeIn, GUIDirection _direction, Action _callback = null)
	{
		// Clearing the last mover's old callbacks keeps an earlier completion from firing again.
		if (itemsMover[itemsMover.Count - 1].onFinished.Count > 0)
		{
			itemsMover[itemsMover.Count - 1].onFinished.Clear();
		}
		EventDelegate.Callback cb = () =>
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		
		float dir = (float)_direction;
		if (_isFadeIn)
		{
			// Each mover starts delaySpace later than the one before: with delayIn 0.1 and
			// delaySpace 0.05, three movers start at 0.1, 0.15 and 0.2. They share one duration,
			// so the last one finishes last, which is why the callback is attached to it.
			float d = slotMoveVal.delayIn;
			foreach (TweenPosition p in itemsMover)
			{
				
				p.enabled = true;
				p.duration = slotMoveVal.durationIn;
				p.delay = d;
				p.animationCurve = slotMoveVal.curveIn;
				// Only x is animated; y keeps the current local position and z is forced to 0.
				p.from = new Vector3(dir, p.transform.localPosition.y, 0f);
				p.to = new Vector3(0f, p.transform.localPosition.y, 0f);
				p.ResetToBeginning();

				d += slotMoveVal.delaySpace;
			}
		} else {
			float d = slotMoveVal.delayOut;
			foreach (TweenPosition p in itemsMover)
			{
				p.enabled = true;
				p.duration = slotMoveVal.durationOut;
				p.delay = d;
				p.animationCurve = slotMoveVal.curveOut;
				p.from = new Vector3(0f, p.transform.localPosition.y, 0f);
				p.to = new Vector3(dir, p.transform.localPosition.y, 0f);
				p.ResetToBeginning();

				d += slotMoveVal.delaySpace;
			}
		}
		itemsMover[itemsMover.Count - 1].AddOnFinished(cb);
	}

	private void OnStartFinished()
	{
		StartCoroutine(FFPS_Finished());
	}

	/// <summary>
	/// Yields twice to end of frame before switching control from the skip button to the under
	/// button.
	/// </summary>
	private System.Collections.IEnumerator FFPS_Finished()
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		// After a skip, OnSkipAnimation has already cleared and disabled the skip button.
		if(!isSkiped)
		{
			btnSkip.onClicked = null;
			btnSkip.AllowClick(false);
		}
		
		slotExpAudio.Stop();

		btnUnder.onClicked = OnUnderButtonClick;
		btnUnder.FadeIn ();
		// Clicks come back, and the panel's own onStartFinished is raised, only once the under
		// button reports its intro done.
		btnUnder.onStartFinished = () =>
		{
			AllowClick(true);
			if (onStartFinished != null)
				onStartFinished();

			Debug.Log("result band is start finished!!!!!!!!!!!!!!!!!!!!!");
		};
	}

	private void OnCloseFinished()
	{
		if (onCloseFinished != null)
			onCloseFinished();

		transform.gameObject.SetActive(false);
	}

	private void StartAnimation(Action _callback)
	{
		PlayExpBandOnTween(() =>
			{
				slotExpAudio.Play();
				// Completion is tied to the slot with the highest FinalExp, not to every slot.
				GetMaxExpOfMusicianBand().onCountFinished = () =>
				{
					if (_callback != null)
					{
						_callback();
					}
				};

				foreach (GUIResultMusicianBandNoteSlot som in itemSlots)
				{
					som.StartCountExp();
				}
			});
	}

	private void OnSkipAnimation()
	{
		if(!isSkiped)
		{
			isSkiped = true;
			btnSkip.onClicked = null;
			btnSkip.AllowClick(false);
			AllowClick(false);
			mySound.OkPlaySound(true);

			// Clearing the scaler's callbacks before jumping to the end means that, if the banner
			// was still scaling, StartAnimation's handler never runs the slot audio or
			// StartCountExp; OnStartFinished is hooked to the top slot instead, and every slot is
			// told to Skip.
			expScaler.onFinished.Clear();
			expScaler.tweenFactor = 1f;

			expScaler.enabled = false;
			// Scale is forced to one, not to expScaleVal.to.
			expScaler.transform.localScale = Vector3.one;

			GetMaxExpOfMusicianBand().onCountFinished = OnStartFinished;
			
			foreach (GUIResultMusicianBandNoteSlot som in itemSlots)
			{
				som.Skip();
			}
		}
	}

	void OnUnderButtonClick()
	{
		AllowClick(false);
		mySound.OkPlaySound(true);
		btnUnder.FadeOut ();

		if (onNext != null)
		{
			onNext();
		}
		// Left is set before FadeOut because PlaySlotsMoveOnTween reads mDirection.
		mDirection = GUIDirection.Left;
		FadeOut();
	}

	void PlayExpBandOnTween(Action _callback = null)
	{
		// Old callbacks are dropped so only the current caller's completion runs when the banner
		// finishes scaling.
		if (expScaler.onFinished.Count > 0)
		{
			expScaler.onFinished.Clear();
		}
		EventDelegate.Callback cb = () =>
		{
			if (_callback != null)
			{
				_callback();
			}
		};

		expScaler.duration = expScaleVal.duration;
		expScaler.delay = expScaleVal.delay;
		expScaler.animationCurve = expScaleVal.curve;
		expScaler.from = expScaleVal.from;
		expScaler.to = expScaleVal.to;
		expScaler.enabled = true;
		expScaler.ResetToBeginning();
		expScaler.SetOnFinished(cb);
		expAudio.Play();
	}

	public bool IsInitialized
	{
		get
		{
			return isInitialized;
		}
	}
}
