/*
 * Drives the world-boss result screen. It reads the stage summary once to fill the damage, bonus
 * and total labels, then plays a chained reveal. The damage stage's finish starts the bonus stage,
 * whose finish starts the total stage, whose finish starts a score count-up. Each nested animation
 * class owns its tweeners and reports completion only through the callback given to Play, so
 * clearing a tweener's onFinished list cuts the chain there. When the count-up ends, or a skip
 * jumps to the end, the under button is wired, faded in and enabled, and the bottom total starts
 * alternating between the start and final scores. Init must run before FadeIn, because it resolves
 * the manager, sound and buttons that the later steps use.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;


public class GUIResultEvent : MonoBehaviour {

	#region INNER CLASS
	[System.Serializable]
	public class InnerDamgeAnimation : InnerAnimationListener {

		public AudioSource scaleAudio;
		public AudioSource sliderAudio;

		public TweenScale scaler;
		public GUIPingpongScaleValue scaleVal;

		public InnerDamageTrueValue trueValue;
		public InnerDamageTailValue tailValue;

		private bool isEmptyDamage;

		public GUIResultEvent main;

		/// <summary>
		/// The scale pop runs first, and its finish starts all four label tweens together; only the
		/// true label's slide calls _callback, so the tail tweens' durations do not hold back the
		/// next stage.
		/// </summary>
		public void Play(Action _callback = null) {

			isEmptyDamage = false;

			PlayScaleOnTween(()=> {
				PlayTailMoveOnTween();
				PlayTailAlphaOnTween();

				PlayTrueColourOnTween();
				PlayTrueMoveOnTween(()=> {
					if(_callback != null) {
						_callback();
					}
				});
			});
		}

		/// <summary>
		/// With no stage score, the tail fades and slides first. When the slide ends, the true
		/// label is snapped to its end position and colour with the text "0", and the scale is
		/// collapsed to zero and popped again; _callback runs after that second pop. Passing false
		/// falls through to the other overload.
		/// </summary>
		public void Play(bool _isEmptyDamage, Action _callback = null) {

			isEmptyDamage = _isEmptyDamage;

			if(_isEmptyDamage) {
				PlayScaleOnTween(()=> {
					PlayTailAlphaOnTween();
					PlayTailMoveOnTween(()=> {
						trueValue.mover.transform.localPosition = trueValue.moveVal.to;
						this.scaler.transform.localScale = Vector3.zero;
						
						UILabel labelTrue = trueValue.mover.gameObject.GetComponent<UILabel>();
						
						labelTrue.text = "0";
						labelTrue.color = trueValue.colourVal.to;

						PlayScaleOnTween(()=> {
							if(_callback != null) {
								_callback();
							}
						});
					});
				});
			} else {
				Play(_callback);
			}
			
		}

		/// <summary>
		/// Skip clears the pending finish callbacks, so the chained callbacks of a skipped reveal
		/// never run. With empty damage the true value is already in place, so only the scale is
		/// snapped and the tail slide's callback cleared.
		/// </summary>
		public void Skip() {

			this.scaler.onFinished.Clear();
			this.scaler.tweenFactor = 1;
			this.scaler.transform.localScale = Vector3.one;

			if(isEmptyDamage) {
				tailValue.mover.onFinished.Clear();
				return;
			}

			
			TweenPosition m = trueValue.mover;
			m.onFinished.Clear();
			m.tweenFactor = 1;
			m.transform.localPosition = trueValue.moveVal.to;

			TweenColor tc = trueValue.colourTweener;
			tc.onFinished.Clear();
			tc.tweenFactor = 1;
			tc.transform.gameObject.GetComponent<UIWidget>().color = trueValue.colourVal.to;
		}


		/// <summary>
		/// Clearing onFinished first stops callbacks from an earlier run firing again, which
		/// matters because the empty-damage path plays this tween twice. ResetToBeginning restarts
		/// from 'from' once the new values are set, and the sound starts at once rather than after
		/// scaleVal.delay.
		/// </summary>
		private void PlayScaleOnTween(Action _callback = null) {
			

			if(scaler.onFinished.Count > 0) {
				scaler.onFinished.Clear();
			}

			EventDelegate.Callback callback = delegate () {

				if(_callback != null) {
					_callback();
				}
			};

			scaler.duration = scaleVal.duration;
			scaler.delay = scaleVal.delay;
			
			scaler.animationCurve = scaleVal.curve;

			scaler.from = scaleVal.from;
			scaler.to = scaleVal.to;

			scaler.enabled = true;
			
			scaler.ResetToBeginning();

			scaler.SetOnFinished(callback);

			scaleAudio.Play();
		}

		/// <summary>
		/// The slide starts from wherever the label currently sits and ends at moveVal.to, so a
		/// repeated Play starts from the present position; in the non-empty path its finish is what
		/// ends the damage stage.
		/// </summary>
		private void PlayTrueMoveOnTween(Action _callback = null) {

			TweenPosition mover = trueValue.mover;
			GUIMoveOnceValue so = trueValue.moveVal;

			if(scaler.onFinished.Count > 0) {
				scaler.onFinished.Clear();
			}
			EventDelegate.Callback callback = delegate () {
				if(_callback != null) {
					_callback();
				}
			};

			mover.style = so.style;
			mover.duration = so.duration;
			mover.delay = so.delay;
			
			mover.animationCurve = so.curve;

			mover.from = mover.transform.localPosition;
			mover.to = so.to;

			mover.enabled = true;
			
			mover.ResetToBeginning();

			mover.SetOnFinished(callback);

			// The coroutine is hosted on main because this serializable class cannot run one
			// itself, so main must be assigned.
			main.StartCoroutine(PlaySliderSound());

		}

		/// <summary>
		/// No finish callback is attached, so the colour change never gates the chain.
		/// </summary>
		private void PlayTrueColourOnTween() {

			TweenColor colourer = trueValue.colourTweener;
			GUIColourOnceValue so = trueValue.colourVal;

			colourer.style = so.style;
			colourer.duration = so.duration;
			colourer.delay = so.delay;
			
			colourer.animationCurve = so.curve;

			colourer.from = so.from;
			colourer.to = so.to;

			colourer.enabled = true;
			
			colourer.ResetToBeginning();
			
		}

		/// <summary>
		/// Its callback is used only by the empty-damage path, which waits for the tail slide to
		/// end before showing "0".
		/// </summary>
		private void PlayTailMoveOnTween(Action _callback = null) {
			
			TweenPosition mover = tailValue.mover;
			GUIMoveOnceValue so = tailValue.moveVal;

			if(mover.onFinished.Count > 0) {
				mover.onFinished.Clear();
			}
			EventDelegate.Callback callback = delegate () {
				if(_callback != null) {
					_callback();
				}
			};

			mover.style = so.style;
			mover.duration = so.duration;
			mover.delay = so.delay;
			
			mover.animationCurve = so.curve;

			mover.from = mover.transform.localPosition;
			mover.to = so.to;

			mover.enabled = true;
			
			mover.ResetToBeginning();

			mover.SetOnFinished(callback);

			
		}

		private void PlayTailAlphaOnTween() {
			
			TweenAlpha alpher = tailValue.alpher;
			GUIAlphaOnceValue so = tailValue.alphaVal;
			
			alpher.style = so.style;
			alpher.duration = so.duration;
			alpher.delay = so.delay;
			
			alpher.animationCurve = so.curve;
			
			alpher.from = so.from;
			alpher.to = so.to;
			
			alpher.enabled = true;
			
			alpher.ResetToBeginning();

			
		}

		private IEnumerator PlaySliderSound() {
			// Waiting the same delay as the true slide makes the sound start with the slide rather
			// than when the tween is set up.
			yield return new WaitForSeconds(trueValue.moveVal.delay);
			sliderAudio.Play();
		}
	}
	
	[System.Serializable]
	public class InnerBonusAnimation : InnerAnimationListener {
		public AudioSource scaleAudio;

		public TweenScale scaler;
		public TweenColor colourTweener;
		public GUIPingpongScaleValue scaleVal;
		public GUIColourOnceValue colourVal;

		public void Play(Action _callback = null) {
			PlayScaleOnTween(_callback);
			PlayColourOnTween();
		}

		public void Skip() {
			this.scaler.onFinished.Clear();
			this.scaler.tweenFactor = 1;
			this.scaler.transform.localScale = Vector3.one;
		}

		private void PlayScaleOnTween(Action _callback = null) {
			

			if(scaler.onFinished.Count > 0) {
				scaler.onFinished.Clear();
			}

			EventDelegate.Callback callback = delegate () {

				if(_callback != null) {
					_callback();
				}
			};

			scaler.duration = scaleVal.duration;
			scaler.delay = scaleVal.delay;
			
			scaler.animationCurve = scaleVal.curve;

			scaler.from = scaleVal.from;
			scaler.to = scaleVal.to;

			scaler.enabled = true;
			
			scaler.ResetToBeginning();

			scaler.SetOnFinished(callback);

			scaleAudio.Play();
		}

		private void PlayColourOnTween() {

			colourTweener.style = colourVal.style;
			colourTweener.duration = colourVal.duration;
			colourTweener.delay = colourVal.delay;
			
			colourTweener.animationCurve = colourVal.curve;

			colourTweener.from = colourVal.from;
			colourTweener.to = colourVal.to;

			colourTweener.enabled = true;
			
			colourTweener.ResetToBeginning();
			
		}
		
	}

	[System.Serializable]
	public class InnerTotalAnimation : InnerAnimationListener {
		public AudioSource scaleAudio;

		public TweenScale scaler;
		public GUIPingpongScaleValue scaleVal;

		public void Play(Action _callback = null) {
			PlayScaleOnTween(_callback);
		}

		public void Skip() {
			this.scaler.onFinished.Clear();
			this.scaler.tweenFactor = 1;
			this.scaler.transform.localScale = Vector3.one;
		}

		private void PlayScaleOnTween(Action _callback = null) {
			

			if(scaler.onFinished.Count > 0) {
				scaler.onFinished.Clear();
			}

			EventDelegate.Callback callback = delegate () {

				if(_callback != null) {
					_callback();
				}
			};

			scaler.duration = scaleVal.duration;
			scaler.delay = scaleVal.delay;
			
			scaler.animationCurve = scaleVal.curve;

			scaler.from = scaleVal.from;
			scaler.to = scaleVal.to;

			scaler.enabled = true;
			
			scaler.ResetToBeginning();

			scaler.SetOnFinished(callback);

			scaleAudio.Play();
		}
	}

	[System.Serializable]
	public class InnerDamageTrueValue {
		public TweenPosition mover;
		public TweenColor colourTweener;

		public GUIMoveOnceValue moveVal;
		public GUIColourOnceValue colourVal;
	}

	[System.Serializable]
	public class InnerDamageTailValue {

		public TweenPosition mover;
		public TweenAlpha alpher;

		public GUIMoveOnceValue moveVal;
		public GUIAlphaOnceValue alphaVal;
	}
	
	/// <summary>
	/// Contract shared by the three stages: Play reports completion through its callback, and Skip
	/// clears the pending callbacks so that the chained completion does not fire.
	/// </summary>
	public interface InnerAnimationListener {
		void Play(Action _callback = null);
		void Skip();
	}

	#endregion

	#region PUBLIC MEMBER

	/// <summary>
	/// Seconds for the bottom total to count up. Progress grows by deltaTime / totalScoreDuration,
	/// so 1 s at 60 fps takes about 60 frames.
	/// </summary>
	public float totalScoreDuration = 1;
	/// <summary>
	/// Compared against the toggle's progress, which grows by deltaTime / toggleVal.duration, so
	/// each swap comes after totalTogleDuration × toggleVal.duration seconds, e.g. 1 × 1.5 = 1.5 s.
	/// </summary>
	public float totalTogleDuration = 1;

	public Color totalFromColour = Color.green;
	public Color totalToColour = Color.yellow;

	public Vector3 titleElementPosition = new Vector3(0, 282, 0);
	public Vector3 underButtonPosition = new Vector3(0, -330, 0);

	public InnerDamgeAnimation damageAnim;
	public InnerBonusAnimation bonusAnim;
	public InnerTotalAnimation totalAnim;

	public AudioSource totalScoreAudio;
	public GUIAlphaOnceValue toggleVal;

	/// <summary>
	/// onStartFinished is raised when the under button finishes fading in; onInitialized is raised
	/// at the end of Init, later if a featuring sprite must load first.
	/// </summary>
	public Action onStartFinished;
	public Action onCloseFinished;
	public Action onInitialized;

	public UILabel damageTrueScoreLabel;
	public UILabel damageTailScoreLabel;

	public UILabel bonusPercentLabel;
	public UILabel bonusLabel;

	public UILabel topTotalScoreLabel;
	public UILabel bottomTotalScoreLabel;

	#endregion EVENN MEMBER

	#region INNER MEMBER

	private GUIResultBackgroundManager myManager;
	private GUIMainSound mySound;

	private GUIResultSkipButton btnSkip;
	private GUIResultUnderButton btnUnder;

	/// <summary>
	/// Set once by OnSkipAnimation; it ends the count-up loop and suppresses that loop's completion
	/// callback.
	/// </summary>
	private bool isSkiped;

	/// <summary>
	/// Bottom total before and after this stage; the gap equals StageScore + BonusScore.
	/// </summary>
	private int startTotalScore;
	private int finalTotalScore;

	private bool isInitialzed;

	#endregion INNER MEMBER

	#region WITHOUT INSPECTOR EDIT ON UNITY
	
	public bool IsInitialzed {
		get { return isInitialzed; }
	}
	#endregion

	#region MONO MTEHOD

	/// <summary>
	/// Completion can be asynchronous, so wait for onInitialized or IsInitialzed before calling
	/// FadeIn.
	/// </summary>
	public void Init() {
		SetValueOnStart();
	}

	#endregion MONO

	#region INNER METHOD

	public void FadeIn() {
		
		if(!gameObject.activeSelf) {
			transform.gameObject.SetActive(true);
		}

		FadeIn("edit...12/11/58");
	}

	public void FadeOut() {
		
		// Clicks are blocked first so the under button cannot be used while the panel fades.
		AllowClick(false);
		
		myManager.ResultMainPanel.FadeOut();
		
	}

	public void AllowClick(bool _isAllow) {
		// Unity's overloaded equality treats a destroyed component as null, so calls that arrive
		// after OnCloseFinished's Destroy do nothing.
		if(this == null) {
			return;
		}
		if(btnUnder != null) {
			btnUnder.AllowClick(_isAllow);
		}
	}

	
	/// <summary>
	/// Sets the value on start.
	/// </summary>
	private void SetValueOnStart() {
		
		WorldBossStagePassedSummary result = DynamicSingleton<DataManager>.Instance.WorldBossStagePassedSummary;
		
		myManager = Singleton<GUIResultBackgroundManager>.Instance;
		mySound = Singleton<GUIMainSound>.Instance;
		
		btnSkip = myManager.ResultMainPanel.btnSkip;
		btnUnder = myManager.ResultMainPanel.btnUnder;
		
		myManager.ResultMainPanel.titleNameElement.localPosition = titleElementPosition;
		
		myManager.ResultMainPanel.btnUnder.transform.localPosition = underButtonPosition;
		
		FriendData featuring = DynamicSingleton<DataManager>.Instance.SelectedFeaturing;
		
		// The featuring slot stays empty when nothing is selected or the selection is a friend;
		// only a non-friend featuring is shown and needs its sprite loaded.
		if(featuring == null) {
			myManager.ResultMainPanel.Featuring = null;
		} else {
			myManager.ResultMainPanel.Featuring = featuring.isFriend ? null : featuring;	
		}
			
		btnUnder.NameLabel = Localization.Get(LocalizeRuntimeMenu.Instance.complete);
		
		int mTotalDamge = result.TotalDamage;
		
		
		string trueString = string.Empty;
		string tailString = string.Empty;

		// With no stage score, the true label is blank and the tail shows the full damage,
		// matching the empty-damage animation that StartAnimation picks.
		if(result.StageScore <= 0) {
			trueString = string.Empty;
			tailString = mTotalDamge.ToString("#,0");
		} else {

			int mNormalTotal = result.StageScore;
			trueString = mNormalTotal.ToString("#,0");

			string strTotalDamage = mTotalDamge.ToString("#,0");

			// The tail keeps the last four characters of the formatted damage, e.g. 1234567 →
			// "1,234,567" → ",567"; a shorter string such as "999" leaves the tail blank.
			if(strTotalDamage.Length >= 4) {
				tailString = strTotalDamage.Substring(strTotalDamage.Length - 4);
			}
		}

		damageTailScoreLabel.text = tailString;
		damageTrueScoreLabel.text = trueString;
		
		// Example: TotalScore 158,560 with StageScore 20,000 and BonusScore 3,560 gives a top
		// label of "+23,560" and a start total of 135,000.
		int mToggleTotal = result.StageScore + result.BonusScore;
		this.startTotalScore = result.TotalScore - mToggleTotal;
		this.finalTotalScore = result.TotalScore;
		
		
		// The percent specifier multiplies by 100 before formatting; a zero or negative percentage
		// shows the fixed "(+0%)" text instead.
		string bonuslabel = result.BonusPercent > 0 ? "(+" + result.BonusPercent.ToString("#.%") + ") " : "(+0%)";
		bonusPercentLabel.text = bonuslabel;
		bonusLabel.text = result.BonusScore.ToString("#,0");
		
		topTotalScoreLabel.text = "+" + mToggleTotal.ToString("#,0");
		bottomTotalScoreLabel.text = startTotalScore.ToString("#,0");
		
		// With a featuring, initialization completes only inside the sprite provider's callback,
		// so IsInitialzed and onInitialized wait for the image; otherwise both complete at once.
		if(myManager.ResultMainPanel.Featuring != null) {
			List<Character> characterList = new List<Character>();
			characterList.Add(myManager.ResultMainPanel.Featuring.shared);
			
			SpriteProviderFactory.Instance.GetSpriteProvider (
				characterList, delegate (SpriteProvider<Character> image) {	
					myManager.ResultMainPanel.FeaturingImage = image.GetSprite(myManager.ResultMainPanel.Featuring.shared);	
				transform.gameObject.SetActive(true);
				isInitialzed = true;

				if(onInitialized != null) {
					onInitialized();
				}
			});
			
		} else {
			transform.gameObject.SetActive(true);
			isInitialzed = true;

			if(onInitialized != null) {
				onInitialized();
			}
		}
	}
	
	/// <summary>
	/// Returns its argument unchanged; only the PlayOnTween(true) call has an effect.
	/// </summary>
	private string FadeIn(string _msg) {
		
		PlayOnTween(true);
		
		return _msg;
	}
	
	#region INNER METHOD
	/// <summary>
	/// true starts the reveal chain; false leaves the result screen by loading the main map scene.
	/// </summary>
	private void PlayOnTween(bool _isFadeIn) {
		

		if(_isFadeIn) {
			
			StartAnimation(OnStartFinished);
			
		} else {
			DynamicSingleton<SceneLoader>.Instance.LoadMainMapScene();
		}
		
	}
	
	#region IN START
	private void OnStartFinished() {
		StartCoroutine(FFPS_Finished());
	}
	
	/// <summary>
	/// Reached either from the count-up's callback or directly from OnSkipAnimation. Clicks stay
	/// disabled until the under button's fade-in reports finished, and at that point
	/// onStartFinished is raised.
	/// </summary>
	private IEnumerator FFPS_Finished() {
		
		yield return new WaitForEndOfFrame();
		
		if(!isSkiped){
			btnSkip.onClicked = null;
		}
		
		// The alternating total starts here; its loop has no exit condition of its own, so it
		// keeps running while this object lives.
		StartCoroutine(TotalToggle());
		
		btnUnder.onClicked = OnUnderButtonClick;
		
		btnUnder.FadeIn();
		
		btnUnder.onStartFinished = delegate() {
			
			AllowClick(true);
			
			if(onStartFinished != null) {
				onStartFinished();
			}
			
		};
		
	}
	#endregion IN START
	
	#region IN CLOSE
	
	private void OnCloseFinished()
	{
		
		// Destroy takes effect at the end of the frame, so onCloseFinished still runs on a live
		// object.
		Destroy(gameObject);
		
		if(onCloseFinished != null) {
			onCloseFinished();
		}
		
	}
	
	#endregion IN CLOSE


	/// <summary>
	/// Uses the same StageScore &lt;= 0 test that SetValueOnStart used to fill the labels, so the
	/// two must stay in step. _callback runs only after an unskipped count-up completes.
	/// </summary>
	private void StartAnimation(Action _callback) {

		bool isEmptyDamage = false;
		if(DynamicSingleton<DataManager>.Instance.WorldBossStagePassedSummary.StageScore <= 0) {
			isEmptyDamage = true;
		}

		damageAnim.Play(isEmptyDamage, delegate() {
			bonusAnim.Play(delegate() {
				totalAnim.Play(delegate() {
					StartCoroutine(TotalScoreCounting(_callback) );
				});
			});
		});
	}

	/// <summary>
	/// Guarded so a repeated skip does nothing. It snaps all three stages, writes the final total
	/// in its end colour, and calls OnStartFinished directly, because the skipped chain no longer
	/// reaches the count-up that would have called it.
	/// </summary>
	private void OnSkipAnimation() {
		
		if(!isSkiped) {
			
			isSkiped = true;
			
			AllowClick(false);
			
			mySound.OkPlaySound(true);
			
			btnSkip.onClicked = null;
			
			damageAnim.Skip();
			bonusAnim.Skip();
			totalAnim.Skip();

			bottomTotalScoreLabel.text = finalTotalScore.ToString("#,0");
			bottomTotalScoreLabel.color = totalToColour;

			totalScoreAudio.Stop();

			OnStartFinished();
		}
		
	}

	/// <summary>
	/// Mathf.Lerp and Color.Lerp clamp their parameter, so the last frame shows exactly
	/// finalTotalScore; halfway from 135,000 to 158,560 shows 146,780, and "#,0" rounds the float
	/// to a whole number.
	/// </summary>
	private IEnumerator TotalScoreCounting(Action _callback = null) {
		
		totalScoreAudio.Play();
		
		float mTimes = 0;

		while(!isSkiped) {

			mTimes += Time.deltaTime / totalScoreDuration;
			float target = Mathf.Lerp(startTotalScore, finalTotalScore, mTimes);
			Color colorTarget = Color.Lerp(totalFromColour, totalToColour, mTimes);
			
			bottomTotalScoreLabel.text = target.ToString("#,0");
			bottomTotalScoreLabel.color = colorTarget;
			
			if(mTimes >= 1) {
				break;
			}
			
			yield return null;
		}

		// A skip ends the loop without the callback, because OnSkipAnimation has already taken
		// over completion and stopped the sound.
		if(!isSkiped) {

			if(_callback != null) {
				_callback();
			}

			totalScoreAudio.Stop();
		}
	}
	
	/// <summary>
	/// Alpha follows from + (to − from) × curve(progress) each frame, and progress can run past 1
	/// up to totalTogleDuration, so the curve is also evaluated beyond 1. Each swap resets progress
	/// and alternates, starting with the start total in totalFromColour, then the final total in
	/// totalToColour, keeping the current alpha.
	/// </summary>
	private IEnumerator TotalToggle() {
		
		float mTimes = 0;
		bool stop = false;

		bool toggle = false;
		
		float mAverage = toggleVal.to - toggleVal.from;

		yield return new WaitForSeconds(toggleVal.delay);
		
		while(!stop) {
			
			mTimes += Time.deltaTime / toggleVal.duration;
			float target = toggleVal.from + mAverage * toggleVal.curve.Evaluate(mTimes);
			
			bottomTotalScoreLabel.alpha = target;
			
			if(mTimes > totalTogleDuration) {
				
				Color mColour = Color.white;
				if(!toggle) {
					bottomTotalScoreLabel.text = startTotalScore.ToString("#,0");
					mColour = totalFromColour;
					mColour.a = target;
					bottomTotalScoreLabel.color = mColour;
				} else {
					bottomTotalScoreLabel.text = finalTotalScore.ToString("#,0");
					mColour = totalToColour;
					mColour.a = target;
					bottomTotalScoreLabel.color = mColour;
				}

				toggle = !toggle;
				mTimes = 0;
			}
			
			yield return null;
		}
		
	}

	/// <summary>
	/// Blocks further clicks, plays the confirmation sound, and fades out both the button and the
	/// main panel.
	/// </summary>
	private void OnUnderButtonClick() {
		
		AllowClick(false);
		mySound.OkPlaySound(true);
		btnUnder.FadeOut();
		
		After_Most();
	}

	private void After_Most() {
		FadeOut();	
	}

	#endregion IN METHOD
	
	#region Tester Method
	/// <summary>
	/// Replays the whole chain from a reset state with non-empty damage. The toggle is chained
	/// straight after the count-up instead of going through OnStartFinished, so buttons and events
	/// are left alone.
	/// </summary>
	public void Test() {


		ResetToBegin();

		bool isEmptyDamage = false;

		damageAnim.Play(isEmptyDamage, delegate() {
			bonusAnim.Play(delegate() {
				totalAnim.Play(delegate() {
					StartCoroutine(TotalScoreCounting(delegate() { StartCoroutine(TotalToggle()); }) );
				});
			});
		});
	}

	/// <summary>
	/// Restores labels and scales to their pre-animation state and sets fixed start and final
	/// totals, so Test does not read the stage summary.
	/// </summary>
	private void ResetToBegin() {

		StopCoroutine("TotalToggle");

		startTotalScore = 135000;
		finalTotalScore = 158560;

		damageTrueScoreLabel.transform.localPosition = new Vector3(-54, 0, 0);
		damageTailScoreLabel.transform.localPosition = new Vector3(0, 0, 0);
		damageTrueScoreLabel.color = damageAnim.trueValue.colourVal.from;
		damageTailScoreLabel.GetComponent<UIRect>().alpha = 1;

		bottomTotalScoreLabel.text = startTotalScore.ToString("#,0");
		bottomTotalScoreLabel.color = totalFromColour;

		// A zero scale hides each block until its pop tween runs.
		damageAnim.scaler.transform.localScale = Vector3.zero;
		bonusAnim.scaler.transform.localScale = Vector3.zero;
		totalAnim.scaler.transform.localScale = Vector3.zero;
	}
	#endregion Tester Method
	#endregion INNER METHOD

}
