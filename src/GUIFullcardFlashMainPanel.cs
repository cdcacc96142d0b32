/*
 * Builds and animates a full-screen view of a single musician, baton or phantomkey card. An
 * InitSet overload stores the item and its image, fills the labels, loads the frame and effect
 * prefabs, and then deactivates the panel and raises onInitailized. FadeIn later reactivates the
 * panel and can play an opening particle effect first. It then starts the shared scale, alpha and
 * blur tweens kept in InnerMainAnimationValue and InnerGenreAnimationValue. When the entry tweens
 * end, FFPS_Finished turns on the effects, sound and clicks, and it stops the per-frame
 * render-queue stacking begun in FadeIn(string). The card kind in mCardType picks the branch in
 * most methods, so InitSet must run before anything else.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class: <c>GUIFullcardFlashMainPanel</c>.
///		<para>Brief Summary:</para>
///		<para><c>GUIFullcardFlashMainPanel</c> controller.</para>
///		<para>จำเป็นต้องสร้างตัวแปร mCardType ก่อนที่จะเริ่มใช้งาน Class นี้</para>
///		<para>ซึ่งจะใช้ InitSet เพื่อการเริ่มต้นที่ดี</para>
/// </summary>
public class GUIFullcardFlashMainPanel : GUIBaseFadePanel
{
		#region Inner Values -------------------------------------------------
	
	/// <summary>
	/// Chooses which branch of the data and animation code runs. InnerMainAnimationValue gets its
	/// own copy through its InitSet, so both switch the same way.
	/// </summary>
	public enum CardType { Musician, Baton, Phantomkey }
	
	/// <summary>
	/// Class: <c>InnerMusicianAnimationValue</c>.
	///		<para>Brief Summary:</para>
	///		<para><c>InnerMusicianAnimationValue</c> use for store animation value for musician card.</para>
	/// </summary>
	[Serializable]
	public class InnerMusicianAnimationValue
	{
		/// <summary>
		/// Slides the musician card between moveVal's centre and other positions. ResetToBegin also
		/// sets this transform directly before each fade-in, and for baton and phantomkey cards it
		/// only pins the position at zero.
		/// </summary>
		public TweenPosition mover;
		public GUIScaleValue scaleVal;
		public GUIAlphaValue alphaVal;
		/// <summary>
		/// Holds the small and large targets. The musician fade-in ends at toMinSize, and card
		/// clicks toggle between toMinSize and toMaxSize.
		/// </summary>
		public InnerMinMaxScaleValue minMaxScaleVal;
		public InnerCenterMoveValue moveVal;
	}

	/// <summary>
	/// Class: <c>InnerBatonAnimationValue</c>.
	///		<para>Brief Summary:</para>
	///		<para><c>InnerBatonAnimationValue</c> use for store animation value for baton card.</para>
	/// </summary>
	[Serializable]
	public class InnerBatonAnimationValue
	{
		/// <summary>
		/// Scale settings for the fade-in and fade-out. Its maxSize is the size at which a baton or
		/// phantomkey card ends its entry scale.
		/// </summary>
		public InnerAddScaleValue scaleVal;
		public GUIAlphaValue alphaVal;
	}

	/// <summary>
	/// Class: <c>InnerMainAnimationValue</c>.
	///		<para>Brief Summary:</para>
	///		<para><c>InnerMainAnimationValue</c> use for store main animation value.</para>
	/// </summary>
	[Serializable]
	public class InnerMainAnimationValue
	{
		/// <summary>
		/// These single scale and alpha tweens are shared by all card kinds. Each Play or Toggle
		/// method rewrites their duration, delay, curve and range before starting them, so only the
		/// settings from the latest call apply.
		/// </summary>
		public TweenScale			scaler;
		public TweenAlpha			alpher;
		public InnerMusicianAnimationValue 	musicianValue;
		public InnerBatonAnimationValue 	batonValue;
		/// <summary>
		/// Uses the same settings class as the baton, so phantomkey cards also end their fade-in at
		/// a maxSize.
		/// </summary>
		public InnerBatonAnimationValue		phantomkeyValue;
		
		/// <summary>
		/// Stays Musician, the enum's first value, until InitSet is called, so InitSet must run
		/// before any tween is played.
		/// </summary>
		private CardType			mCardType;
		
		public void InitSet(CardType _type)	{
			mCardType = _type;
		}
		
		/// <summary>
		/// On fade-in, the card grows from the configured start scale to its resting size:
		/// toMinSize for a musician, maxSize for the other kinds. On fade-out, it shrinks from the
		/// current local scale to the end scale, so a card already enlarged by ToggleScaleOnTween
		/// shrinks without a jump. The optional callback runs when this tween finishes.
		/// </summary>
		public void PlayScaleOnTween(bool _isFadeIn, Action _callback = null)	{
				// Drops completion callbacks left by an earlier call, so a previous action cannot
				// also fire when this run ends.
				if (scaler.onFinished.Count > 0)
						scaler.onFinished.Clear();
				
				// Wraps the optional Action so that a null argument still gives a valid
				// EventDelegate callback.
				EventDelegate.Callback	callback = delegate() {
						if (_callback != null)	_callback();
				};
				
				float							duration_;
				float							delay_;
				AnimationCurve							curve_;
				Vector3							from_;
				Vector3							to_;
				
				switch (mCardType) {
						case CardType.Musician:
								if (_isFadeIn)	{
										duration_ = musicianValue.scaleVal.durationIn;
										delay_ = musicianValue.scaleVal.delayIn;
										curve_ = musicianValue.scaleVal.curveIn;
										from_ = musicianValue.scaleVal.start;
										to_ = musicianValue.minMaxScaleVal.toMinSize;
								}	else	{
										duration_ = musicianValue.scaleVal.durationOut;
										delay_ = musicianValue.scaleVal.delayOut;
										curve_ = musicianValue.scaleVal.curveOut;
										from_ = scaler.transform.localScale;
										to_ = musicianValue.scaleVal.end;
								}
								break;
						case CardType.Baton:
								if (_isFadeIn)	{
										duration_ = batonValue.scaleVal.durationIn;
										delay_ = batonValue.scaleVal.delayIn;
										curve_ = batonValue.scaleVal.curveIn;
										from_ = batonValue.scaleVal.start;
										to_ = batonValue.scaleVal.maxSize;
								}	else	{
										duration_ = batonValue.scaleVal.durationOut;
										delay_ = batonValue.scaleVal.delayOut;
										curve_ = batonValue.scaleVal.curveOut;
										from_ = scaler.transform.localScale;
										to_ = musicianValue.scaleVal.end;
								}	
								break;
						case CardType.Phantomkey:
								if (_isFadeIn)	{
										duration_ = phantomkeyValue.scaleVal.durationIn;
										delay_ = phantomkeyValue.scaleVal.delayIn;
										curve_ = phantomkeyValue.scaleVal.curveIn;
										from_ = phantomkeyValue.scaleVal.start;
										to_ = phantomkeyValue.scaleVal.maxSize;
								}	else	{
										duration_ = phantomkeyValue.scaleVal.durationOut;
										delay_ = phantomkeyValue.scaleVal.delayOut;
										curve_ = phantomkeyValue.scaleVal.curveOut;
										from_ = scaler.transform.localScale;
										to_ = phantomkeyValue.scaleVal.end;
								}
								break;
						default:
								// Reached only with a CardType value outside the three declared
								// ones, such as a value cast from an integer.
								throw new ArgumentOutOfRangeException();
				}
				
				scaler.duration = duration_;
				scaler.delay = delay_;
				scaler.animationCurve = curve_;
				scaler.from = from_;
				scaler.to = to_;
				// Enabling the tween and then rewinding it makes it play from the new from value,
				// even if it had already finished.
				scaler.enabled = true;
				
				scaler.ResetToBeginning();
				
				scaler.SetOnFinished(callback);
		}
		
		/// <summary>
		/// On fade-in, alpha runs from the kind's start value up to fully opaque (1). On fade-out,
		/// it runs from 1 down to the end value. Unlike the scale method, this does not rewind the
		/// tween; on fade-out, PlayOnTween rewinds it afterwards.
		/// </summary>
		public void PlayAlphaOnTween(bool _isFadeIn, Action _callback = null)	{
				if (alpher.onFinished.Count > 0)
						alpher.onFinished.Clear();
				
				EventDelegate.Callback	callback = delegate() {
						if (_callback != null)	_callback();
				};
				
				float					duration_;
				float					delay_;
				AnimationCurve					curve_;
				float					from_;
				float					to_;
				
				switch (mCardType) {
						case CardType.Musician:
								if (_isFadeIn)	{
										duration_ = musicianValue.alphaVal.durationIn;
										delay_ = musicianValue.alphaVal.delayIn;
										curve_ = musicianValue.alphaVal.curveIn;
										from_ = musicianValue.alphaVal.start;
										to_ = 1f;
								}	else	{
										duration_ = musicianValue.alphaVal.durationOut;
										delay_ = musicianValue.alphaVal.delayOut;
										curve_ = musicianValue.alphaVal.curveOut;
										from_ = 1f;
										to_ = musicianValue.alphaVal.end;
								}
								break;
						case CardType.Baton:
								if (_isFadeIn)	{
										duration_ = batonValue.alphaVal.durationIn;
										delay_ = batonValue.alphaVal.delayIn;
										curve_ = batonValue.alphaVal.curveIn;
										from_ = batonValue.alphaVal.start;
										to_ = 1f;
								}	else	{
										duration_ = batonValue.alphaVal.durationOut;
										delay_ = batonValue.alphaVal.delayOut;
										curve_ = batonValue.alphaVal.curveOut;
										from_ = 1f;
										to_ = musicianValue.alphaVal.end;
								}	
								break;
						case CardType.Phantomkey:
								if (_isFadeIn)	{
										duration_ = phantomkeyValue.alphaVal.durationIn;
										delay_ = phantomkeyValue.alphaVal.delayIn;
										curve_ = phantomkeyValue.alphaVal.curveIn;
										from_ = phantomkeyValue.alphaVal.start;
										to_ = 1f;
								}	else	{
										duration_ = phantomkeyValue.alphaVal.durationOut;
										delay_ = phantomkeyValue.alphaVal.delayOut;
										curve_ = phantomkeyValue.alphaVal.curveOut;
										from_ = 1f;
										to_ = phantomkeyValue.alphaVal.end;
								}
								break;
						default:
								throw new ArgumentOutOfRangeException();
				}
				
				alpher.duration = duration_;
				alpher.delay = delay_;
				alpher.animationCurve = curve_;
				alpher.from = from_;
				alpher.to = to_;
				alpher.enabled = true;
				
				alpher.SetOnFinished(callback);
		}
		
		/// <summary>
		/// Only musician cards move; other kinds return before the tween is touched. True slides to
		/// centerPosition and false to otherPosition, both starting from the current local
		/// position, so an interrupted move carries on from where it stopped.
		/// </summary>
		public void PlayMoveOnTween(bool _center, Action _callback = null)	{
				if (mCardType != CardType.Musician) return;
				
				if (musicianValue.mover.onFinished.Count > 0)
						musicianValue.mover.onFinished.Clear();
				
				EventDelegate.Callback	callback = delegate() {
						if (_callback != null)	_callback();
				};
				
				if (_center) {
						musicianValue.mover.duration = musicianValue.moveVal.centerDuration;
						musicianValue.mover.delay = musicianValue.moveVal.centerDelay;
						musicianValue.mover.animationCurve = musicianValue.moveVal.curveCenter;
						musicianValue.mover.from = musicianValue.mover.transform.localPosition;
						musicianValue.mover.to = musicianValue.moveVal.centerPosition;
						musicianValue.mover.enabled = true;
						musicianValue.mover.ResetToBeginning();
				}	else	{
						musicianValue.mover.duration = musicianValue.moveVal.otherDuration;
						musicianValue.mover.delay = musicianValue.moveVal.otherDelay;
						musicianValue.mover.animationCurve = musicianValue.moveVal.curveOther;
						musicianValue.mover.from = musicianValue.mover.transform.localPosition;
						musicianValue.mover.to = musicianValue.moveVal.otherPosition;
						musicianValue.mover.enabled = true;
						musicianValue.mover.ResetToBeginning();
				}
				
				musicianValue.mover.SetOnFinished(callback);
		}
		
		/// <summary>
		/// Size toggle for musician cards only. True animates from toMinSize to toMaxSize (0.8 to 1
		/// with the defaults) while moving to the centre; false reverses both. The start value is
		/// the configured size, not the current scale. The callback is tied to the scale tween
		/// alone.
		/// </summary>
		public void ToggleScaleOnTween(bool _toMax, Action _callback = null)	{
				if (mCardType != CardType.Musician) return;
				
				if (scaler.onFinished.Count > 0)
						scaler.onFinished.Clear();
				
				EventDelegate.Callback	callback = delegate() {
						if (_callback != null)	_callback();
				};
				
				if (_toMax) {
						scaler.duration = musicianValue.minMaxScaleVal.toMaxDuration;
						scaler.delay = musicianValue.minMaxScaleVal.toMaxDelay;
						scaler.animationCurve = musicianValue.minMaxScaleVal.curveToMax;
						scaler.from = musicianValue.minMaxScaleVal.toMinSize;
						scaler.to = musicianValue.minMaxScaleVal.toMaxSize;
						scaler.enabled = true;
						scaler.ResetToBeginning();
				}	else {
						scaler.duration = musicianValue.minMaxScaleVal.toMinDuration;
						scaler.delay = musicianValue.minMaxScaleVal.toMinDelay;
						scaler.animationCurve = musicianValue.minMaxScaleVal.curveToMin;
						scaler.from = musicianValue.minMaxScaleVal.toMaxSize;
						scaler.to = musicianValue.minMaxScaleVal.toMinSize;
						scaler.enabled = true;
						scaler.ResetToBeginning();
				}
				
				// Starts the position tween next to the scale tween, with no callback. With the
				// default 0.25 s durations, both finish together.
				PlayMoveOnTween(_toMax);
				
				scaler.SetOnFinished(callback);
		}
	}

	/// <summary>
	/// Class: <c>InnerGenreAnimationValue</c>.
	///		<para>Brief Summary:</para>
	///		<para><c>InnerGenreAnimationValue</c> use for store animation value for genre.</para>
	/// </summary>
	[Serializable]
	public class InnerGenreAnimationValue
	{
		/// <summary>
		/// Badge kinds. The first five follow the character's genre, and Baton and Phantomkey mark
		/// the non-musician cards.
		/// </summary>
		public enum CardGenre { None, Rock, Pop, Classic, Country, Baton, Phantomkey }
	
		/// <summary>
		/// Set by each InitSet overload and used only to pick sprite names.
		/// </summary>
		private CardGenre		mGenre;
		
		/// <summary>
		/// Badge that is revealed over the genre button. Every InitSet hides it with alpha 0 and
		/// resets its scale to 1 before any tween shows it.
		/// </summary>
		public UISprite			trueGenreSprite;
		public GUIOnButtonItemSelected			btnGenre;
		
		public GUIPingpongScaleValue	buttonScaleVal;
		public GUIPingpongScaleValue	trueScaleVal;
		public InnerOnceAlphaValue									trueAlphaVal;
		
		/// <summary>
		/// Filled from the button and badge objects by GetMyComponents. They stay null until an
		/// InitSet overload has run, so the tween methods below must not be called earlier.
		/// </summary>
		private UISprite			genreButtonSprite;
		private TweenScale 						buttonScaler;
		private TweenScale						 	trueScaler;
		private TweenAlpha						 	trueAlpher;
		
		/// <summary>
		/// Raised when the genre button is clicked. The panel assigns OnGenreClick here only for
		/// musician cards.
		/// </summary>
		public Action			onClicked;
		
		/// <summary>
		/// Caches the components, hides and resets the badge, and routes button clicks to
		/// onClicked. It then maps the character's genre to a badge kind and picks the sprites.
		/// Genres outside the handled cases throw.
		/// </summary>
		public void InitSet(Character _character)	{			
				GetMyComponents();
				
				trueGenreSprite.gameObject.GetComponent<UIRect>().alpha = 0;
				trueGenreSprite.transform.localScale = Vector3.one;
				btnGenre.onClick = OnItemClick;
				
				switch(_character.Genre)	{
						case Genre.None:
								mGenre = CardGenre.None;
								break;
						case Genre.Rock:
								mGenre = CardGenre.Rock;
								break;
						case Genre.Jazz:
								mGenre = CardGenre.Pop;
								break;
						case Genre.Classic:
								mGenre = CardGenre.Classic;
								break;
						case Genre.Country:
								mGenre = CardGenre.Country;
								break;
						default:
								throw new ArgumentOutOfRangeException();
				}
				
				SetValueOnGenreType(mGenre);
		}
		
		/// <summary>
		/// Does the same preparation as the character overload, with the badge fixed to the
		/// phantomkey kind.
		/// </summary>
		public void InitSet(PhantomKey _phantomkey)	{
				GetMyComponents();
				
				trueGenreSprite.gameObject.GetComponent<UIRect>().alpha = 0;
				trueGenreSprite.transform.localScale = Vector3.one;
				btnGenre.onClick = OnItemClick;
				
				mGenre = CardGenre.Phantomkey;
				
				SetValueOnGenreType(mGenre);
		}
		
		/// <summary>
		/// Does the same preparation with the badge fixed to the baton kind. The panel then turns
		/// off the button's collider, so the badge cannot be clicked.
		/// </summary>
		public void InitSet(Baton _baton)	{
				GetMyComponents();
				
				trueGenreSprite.gameObject.GetComponent<UIRect>().alpha = 0;
				trueGenreSprite.transform.localScale = Vector3.one;
				btnGenre.onClick = OnItemClick;
				
				mGenre = CardGenre.Baton;
				
				SetValueOnGenreType(mGenre);
		}
		
		/// <summary>
		/// Must run before SetValueOnGenreType and the tween methods, which read these cached
		/// components.
		/// </summary>
		private void GetMyComponents()	{
				genreButtonSprite = btnGenre.gameObject.GetComponent<UISprite>();
				
				buttonScaler = btnGenre.gameObject.GetComponent<TweenScale>();
				trueScaler = trueGenreSprite.gameObject.GetComponent<TweenScale>();
				trueAlpher = trueGenreSprite.gameObject.GetComponent<TweenAlpha>();
		}
		
		private void OnItemClick()	{
				if (onClicked != null)	onClicked();
		}
		
		/// <summary>
		/// The null check lets the panel call this even when no genre button is assigned.
		/// </summary>
		public void AllowClick(bool _isAllow)	{
				if (btnGenre != null)
						btnGenre.AllowClick(_isAllow);
		}
		
		/// <summary>
		/// The button keeps the neutral gold badge for every kind except phantomkey, while the
		/// revealed badge shows the specific genre. For phantomkey, both use the phantomkey sprite.
		/// </summary>
		private void SetValueOnGenreType(CardGenre _genre)	{
				GUISpriteNameResident	nameRes = GUISpriteNameResident.Instance;
				
				switch(_genre)	{
						case CardGenre.None:
								genreButtonSprite.spriteName = nameRes.Card_None_Gold_Genre;
								trueGenreSprite.spriteName = nameRes.Card_None_Gold_Genre;
								break;
						case CardGenre.Rock:
								genreButtonSprite.spriteName = nameRes.Card_None_Gold_Genre;
								trueGenreSprite.spriteName = nameRes.Card_Rock_Genre;
								break;
						case CardGenre.Pop:
								genreButtonSprite.spriteName = nameRes.Card_None_Gold_Genre;
								trueGenreSprite.spriteName = nameRes.Card_Pop_Genre;
								break;
						case CardGenre.Classic:
								genreButtonSprite.spriteName = nameRes.Card_None_Gold_Genre;
								trueGenreSprite.spriteName = nameRes.Card_Classic_Genre;
								break;
						case CardGenre.Country:
								genreButtonSprite.spriteName = nameRes.Card_None_Gold_Genre;
								trueGenreSprite.spriteName = nameRes.Card_Country_Genre;
								break;
						case CardGenre.Baton:
								genreButtonSprite.spriteName = nameRes.Card_None_Gold_Genre;
								trueGenreSprite.spriteName = nameRes.Card_Baton_Genre;
								break;
						case CardGenre.Phantomkey:
								genreButtonSprite.spriteName = nameRes.Card_Phantomkey_Genre;
								trueGenreSprite.spriteName = nameRes.Card_Phantomkey_Genre;
								break;
						default:
								throw new ArgumentOutOfRangeException();
				}
		}
		
		/// <summary>
		/// Plays the button scale from its configured from value to its to value each time it is
		/// called. The panel uses the completion callback to open the genre stat panel.
		/// </summary>
		public void PlayButtonScaleOnTween(Action _callback = null)	{
				if (buttonScaler.onFinished.Count > 0)
						buttonScaler.onFinished.Clear();
				
				EventDelegate.Callback	callback = delegate() {
						if (_callback != null)	_callback();
				};
				
				buttonScaler.duration = buttonScaleVal.duration;
				buttonScaler.delay = buttonScaleVal.delay;
				buttonScaler.animationCurve = buttonScaleVal.curve;
				buttonScaler.from = buttonScaleVal.from;
				buttonScaler.to = buttonScaleVal.to;
				buttonScaler.enabled = true;
				
				buttonScaler.ResetToBeginning();
				
				buttonScaler.SetOnFinished(callback);
		}
		
		/// <summary>
		/// The badge's scale tween. The panel starts it together with the badge alpha tween once
		/// the musician card reaches its resting size, and only this tween's callback moves the
		/// start sequence on.
		/// </summary>
		public void PlayTrueScaleOnTween(Action _callback = null)	{
				if (trueScaler.onFinished.Count > 0)
						trueScaler.onFinished.Clear();
				
				EventDelegate.Callback	callback = delegate() {
						if (_callback != null)	_callback();
				};
				
				trueScaler.duration = trueScaleVal.duration;
				trueScaler.delay = trueScaleVal.delay;
				trueScaler.animationCurve = trueScaleVal.curve;
				trueScaler.from = trueScaleVal.from;
				trueScaler.to = trueScaleVal.to;
				trueScaler.enabled = true;
				
				trueScaler.ResetToBeginning();
				
				trueScaler.SetOnFinished(callback);
		}
		
		/// <summary>
		/// Fades the badge in with trueAlphaVal. It is started with no callback, so its timing does
		/// not hold up the start sequence.
		/// </summary>
		public void PlayTrueAlphaOnTween(Action _callback = null)	{
				if (trueAlpher.onFinished.Count > 0)
						trueAlpher.onFinished.Clear();
				
				EventDelegate.Callback	callback = delegate() {
						if (_callback != null)	_callback();
				};
				
				trueAlpher.duration = trueAlphaVal.duration;
				trueAlpher.delay = trueAlphaVal.delay;
				trueAlpher.animationCurve = trueAlphaVal.curve;
				trueAlpher.from = trueAlphaVal.from;
				trueAlpher.to = trueAlphaVal.to;
				trueAlpher.enabled = true;
				
				trueAlpher.ResetToBeginning();
				
				trueAlpher.SetOnFinished(callback);
		}
	}
	
	/// <summary>
	/// Class: <c>InnerAddScaleValue</c>.
	///		<para>Brief Summary:</para>
	///		<para><c>InnerAddScaleValue</c> for add scale max size by new variable.</para>		
	/// </summary>
	[Serializable]
	public class InnerAddScaleValue : GUIScaleValue
	{
		/// <summary>
		/// Target scale of the baton and phantomkey fade-in, just under full size by default.
		/// </summary>
		public Vector3 maxSize = new Vector3(0.95f, 0.95f, 0.95f);
	}

	/// <summary>
	/// Class: <c>InnerMinMaxScaleValue</c>.
	///		<para>Brief Summary:</para>
	///		<para><c>InnerMinMaxScaleValue</c> use for min max value on scale toggle animation.</para>
	/// </summary>
	[Serializable]
	public class InnerMinMaxScaleValue
	{
		/// <summary>
		/// The default curves are linear from 0 to 1, so the size changes evenly over 0.25 s in
		/// each direction.
		/// </summary>
		public float toMinDelay = 0f;
		public float toMaxDelay = 0f;
		public float toMinDuration = 0.25f;
		public float toMaxDuration = 0.25f;
		public AnimationCurve curveToMin = new AnimationCurve(new Keyframe(0f, .0f), new Keyframe(1f, 1f));
		public AnimationCurve curveToMax = new AnimationCurve(new Keyframe(0f, .0f), new Keyframe(1f, 1f));
		public Vector3 toMinSize = new Vector3(0.8f, 0.8f, 0.8f);
		public Vector3 toMaxSize = new Vector3(1f, 1f, 1f);
	}

	/// <summary>
	/// Class: <c>InnerCenterMoveValue</c>.
	///		<para>Brief Summary:</para>
	///		<para><c>InnerCenterMoveValue</c> use for center/warp move animation value.</para>
	/// </summary>
	[Serializable]
	public class InnerCenterMoveValue
	{
		/// <summary>
		/// The centre values drive the enlarging move and the other values drive the shrinking
		/// move. otherPosition, (0,100,0) by default, is also where ResetToBegin places a musician
		/// card before it fades in.
		/// </summary>
		public float centerDelay = 0f;
		public float otherDelay = 0f;
		public float centerDuration = 0.25f;
		public float otherDuration = 0.25f;
		public AnimationCurve curveCenter = new AnimationCurve(new Keyframe(0f, .0f), new Keyframe(1f, 1f));
		public AnimationCurve curveOther = new AnimationCurve(new Keyframe(0f, .0f), new Keyframe(1f, 1f));
		public Vector3 centerPosition = new Vector3(0f, 0f, 0f);
		public Vector3 otherPosition = new Vector3(0f, 100f, 0f);
	}
	
	/// <summary>
	/// Class: <c>InnerButtonScaleValue</c>.
	///		<para>Brief Summary:</para>
	///		<para><c>InnerButtonScaleValue</c> for ping pong button scale animation value.</para>
	/// </summary>
	[Serializable]
	public class InnerButtonScaleValue
	{
		public float delay = 0f;
		public float duration = 0.25f;
		public AnimationCurve curve;
		public Vector3 from = new Vector3(1f, 1f, 1f);
		public Vector3 to = new Vector3(0.85f, 0.85f, 0.85f);
	}
	
	/// <summary>
	/// Class: <c>InnerOnceAlphaValue</c>.
	///		<para>Brief Summary:</para>
	///		<para><c>InnerOnceAlphaValue</c> use for animatioin value on alpha tween.</para>
	/// </summary>
	[Serializable]
	public class InnerOnceAlphaValue
	{
		/// <summary>
		/// By default the badge fades from 0 to 1 over 0.15 s with no delay. The Range attributes
		/// limit both ends to 0..1 in the inspector.
		/// </summary>
		public float delay = 0f;
		public float duration = 0.15f;
		public AnimationCurve curve = new AnimationCurve(new Keyframe(0f, .0f), new Keyframe(1f, 1f));
		[Range(0f, 1f)] public float from;
		[Range(0f, 1f)] public float to = 1f;
	}
	
	/// <summary>
	/// Class: <c>InnerLevelLabels</c>.
	///		<para>Brief Summary:</para>
	///		<para><c>InnerLevelLabels</c> use for store level labels.</para>
	/// </summary>
	[Serializable]
	public class InnerLevelLabels
	{
		/// <summary>
		/// LevelLabel's parent groups the current and maximum numbers. The whole group is hidden at
		/// max level, and maxLevelNameLabel is shown in its place.
		/// </summary>
		public Transform infoPanels;
		public UILabel LevelLabel;
		public UILabel maxLevelLabel;
		public UILabel maxLevelNameLabel;
	}

	/// <summary>
	/// Class: <c>InnerLevelMaxAlphaValue</c>.
	///		<para>Brief Summary:</para>
	///		<para><c>InnerLevelMaxAlphaValue</c> use for animatioin value on alpha tween for player got a max level.</para>
	/// </summary>
	[Serializable]
	public class InnerLevelMaxAlphaValue
	{
		/// <summary>
		/// Drives the loop in Update. Progress runs from 0 to 1 over duration seconds, alpha
		/// follows curve from from to to, and the visible label swaps when progress reaches toggle.
		/// Loop repeats without end, while Once stops after the first pass.
		/// </summary>
		public float delay = 0f;
		[Range(0f, 1f)]public float from = 0f;
		[Range(0f, 1f)]public float toggle = 1f;
		public float duration = 1.35f;
		public AnimationCurve curve = new AnimationCurve(new Keyframe(0f, .0f), new Keyframe(1f, 1f));
		public UITweener.Style style = UITweener.Style.Loop;
		[Range(0f, 1f)]public float to = 1f;
	}
	#endregion ---------------------------------------------------
		
	#region Repository -------------------------------------------
	/// <summary>
	/// Resources paths of the frame prefabs: five chosen by instrument, plus one for baton and one
	/// for phantomkey. If a prefab fails to load, the frame layer is simply left empty.
	/// </summary>
	private const string 									STRING_FRAME_PATH = "GUI/FullCard/Prefab/Red Card Frame";
	private const string 									PERCUSSION_FRAME_PATH = "GUI/FullCard/Prefab/Green Card Frame";
	private const string 									WIND_FRAME_PATH = "GUI/FullCard/Prefab/Blue Card Frame";
	private const string 									KEYBOARD_FRAME_PATH = "GUI/FullCard/Prefab/Violet Card Frame";
	private const string 									MYSTERY_FRAME_PATH = "GUI/FullCard/Prefab/Mystery Card Frame";
	private const string 									BATON_FRAME_PATH = "GUI/FullCard/Prefab/Baton Card Frame";
	private const string 									PHANTOMKEY_FRAME_PATH = "GUI/FullCard/Prefab/Phantomkey Card Frame";
	#endregion ------------------------------------	
	#region Variables --------------------------------------------
	/// <summary>
	/// Set by the InitSet overload that was called. Only the matching field among mCharacter,
	/// mBaton and mPhantomkey is filled.
	/// </summary>
	private CardType										mCardType;
	#endregion ------------------------------------
	#region Public Values ----------------------------------------
	
	/// <summary>
	/// Fraction of the opening particle system's duration that must pass before the card tweens
	/// start. For example, 0.77 of a 2 s effect starts them after about 1.54 s.
	/// </summary>
	[Range(0f, 1f)]public float								openEffectPassed = 0.77f;
	/// <summary>
	/// Only baton and phantomkey cards create the opening effect, so this flag changes nothing for
	/// musician cards.
	/// </summary>
	public bool												playOpenEffect = false;
	public TweenAlpha										blurAlpher;
	public GUIAlphaValue blurAlphaVal;
	
	public InnerMainAnimationValue mainValue;
	
	public InnerGenreAnimationValue genreValue;
	
	public GUIAlphaValue 	sfxVal;
	public GUIAlphaValue 	spriteEffectAlphaVal;

	public UITexture 							backgroundTexture;
	public UITexture 							characterTexture;
	public GUIOnButtonItemSelected 							btnCard;
	public UILabel 															nameLabel;
	public UILabel 															nickNameLabel;
	
	public GUIFullcardDetailPaperDraggable 							musicianPaperDraggable;
	public GUIFullcardDetailPaperDraggable 							otherPaperDraggable;
	
	/// <summary>
	/// Points at musicianPaperDraggable or otherPaperDraggable depending on the card kind. It is
	/// null before setup, which is why AllowClick checks it.
	/// </summary>
	private GUIFullcardDetailPaperDraggable 						mPaperDraggable;
	private UIScrollView												mScrollView;	
	public UILabel 															bonusLabel;
	public Transform 															musicianInfoPanels;
	public UILabel 															musicianHpLabel;
	public UILabel 															musicianRecLabel;
	public UILabel 															musicianAtkLabel;
	public UILabel 															musicianCriLabel;
	public UILabel 															skillNameLabel;
	public UILabel 															skillDescriptionLabel;
	
	public Transform 															batonInfoPanels;
	public UITable 															optionTable;
	public UILabel 															batonHpLabel;
	public UILabel 															batonRecLabel;
	public UILabel 															batonAtkLabel;
	public UILabel 															batonCriLabel;
	public UILabel 															optionLabel;
	public UISprite 														optionTabBarSprite;
	
	public Transform 															phantomkeyInfoPanels;
	public UILabel 															positiveBuffNameLabel;
	public UILabel 															positiveBuffDescriptionLabel;
	public UILabel 															negativeBuffNameLabel;
	public UILabel 															negativeBuffDescriptionLabel;
	
	public UISprite 														reputationSprite;
	public UILabel 															reputationLabel;
	public UISprite 														expSprite;
	public UILabel 															expLabel;
	public UILabel 															expPercentLabel;
	public UISprite 														levelBgSprite;
	public InnerLevelLabels 							generalLevels;
	public InnerLevelLabels 							phantomkeyLevels;
	
	public InnerLevelMaxAlphaValue					levelMaxVal;
	
	public UILabel 															durabilityLabel;
	public UILabel 															maxDurabilityLabel;
	
	public GUIFullcardGenreStatPanel 		genreStatPanel;
	
	public UIPanel 															openSceneEffectLayerPanel;
	public UIPanel 															classLayerPanel;
	public UIPanel																backgroundLayerPanel;
	public UIPanel 															backEffectLayerPanel;
	public UIPanel 															characterLayerPanel;
	public UIPanel 															frontEffectLayerPanel;
	public UIPanel																nameBoxLayerPanel;
	public UIPanel 															frameLayerPanel;
	
	public GameObject											openSceneEffectPrefab;
	
	public GameObject											optionSlotPrefab;
	/// <summary>
	/// Created in SetValueOnBaton, one slot per option including the fixed one.
	/// </summary>
	private GUIFullcardBatonOptionSlot[] 									optionSlot;
	
	private TweenVolume											volumeTweener;
	private AudioSource 										mSoundSource;
	/// <summary>
	/// Last value passed to AllowClick; OnClick reads it.
	/// </summary>
	private bool															isAllowClick;
	
	private Character												mCharacter;
	private Baton													mBaton;
	private PhantomKey												mPhantomkey;
	private Texture2D												image;
		
	/// <summary>
	/// Whether the card is at full detail size. Musician cards start small and set this on the
	/// first card click, while other kinds set it when the entry scale ends. AllowClick uses it to
	/// decide whether the detail paper and genre button can be clicked.
	/// </summary>
	private bool													isMaxSize;
	
	private Transform												openSceneEffect;
	private Transform												frontEffect;
	private Transform												backEffect;
	private Transform												classEffect;
	private Transform												mSpriteEffect;
	/// <summary>
	/// SpriteRenderers gathered from the sprite effect so they can be faded together. Null when no
	/// sprite effect prefab exists.
	/// </summary>
	private SpriteRenderer[]										mSpriteEffectRenders;
	
	#endregion-----------------------------------------------	
	#region Events -----------------------------------------------
	/// <summary>
	/// Raised at the start of FadeOut, before the closing tweens begin.
	/// </summary>
	public Action 		onFadeOut;
	public Action 		onInitailized;
	#endregion
	
	/// <summary>
	/// Each InitSet overload records the card kind, the item and its image, then builds the whole
	/// card at once. The panel ends inactive and reports through onInitailized, ready for FadeIn.
	/// </summary>
	public void InitSet(Character _character, Texture2D _image)	{
			mCardType = CardType.Musician;		
			mCharacter = _character;
			image = _image;
			
			SetValueOnStart();
	}
	
	public void InitSet(Baton _baton, Texture2D _image)		{
			mCardType = CardType.Baton;
			mBaton = _baton;
			image = _image;
			
			SetValueOnStart();
	}
	
	public void InitSet(PhantomKey _phantomkey, Texture2D _image)	{
			mCardType = CardType.Phantomkey;
			mPhantomkey = _phantomkey;
			image = _image;
			
			SetValueOnStart();
	}
	
	public void FadeIn()		{
			// Resets positions and alphas before the object is shown, so the card never appears in
			// its final state for a frame.
			ResetToBegin();
			
			transform.gameObject.SetActive(true);
			
			// Baton cards first wait for the option table to lay out its slots and then pause
			// 0.105 s. Other kinds pause 0.135 s before WaitForDataStreaming starts the animation.
			if (mCardType == CardType.Baton)	{
					optionTable.onReposition = OnOptionTableReposition;
					// Setting repositionNow and calling Reposition right away makes the table
					// invoke OnOptionTableReposition, which carries the sequence on.
					optionTable.repositionNow = true;
					optionTable.Reposition();
			}	else	{
					StartCoroutine(WaitForDataStreaming(0.135f));
			}
	}
	
	/// <summary>
	/// Blocks input first so no click lands during the closing tweens. The opening, class, back and
	/// front effects are hidden at once, and the scale tween's completion (OnCloseFinished) later
	/// destroys this object.
	/// </summary>
	public void FadeOut()	{
			AllowClick(false);
					
			if (onFadeOut != null)	onFadeOut();
			
			PlayOnTween(false);
			
			if (headTitle != null)	headTitle.FadeOut();
			
			CloseEffect(openSceneEffect);
			CloseEffect();
	}
	
	/// <summary>
	/// Second stage of the entry sequence. It starts the per-frame render-queue stacking and the
	/// entry tweens, and returns the message unchanged.
	/// </summary>
	protected override string FadeIn(string _msg)		{			
			isVerifyLayers = true;
			
			StartCoroutine(VerifyUpdateLayers());
			
			PlayOnTween(true);
						
			return _msg;
	}
		
	protected override void OnHeadDiscButtonClick()		{}
	
	protected override void OnMainmapButtonClick()		{}
	
	/// <summary>
	/// Unity treats a destroyed component as equal to null, so late calls after Destroy return
	/// here. For musician cards, the card button follows the flag, but the detail paper and genre
	/// button are enabled only once the card is at full size. For other kinds, only the flag is
	/// stored.
	/// </summary>
	public override void AllowClick(bool _isAllow)	{
			if (this == null)		return;
			
			isAllowClick = _isAllow;
			
			if (mCardType == CardType.Musician)	{
					btnCard.AllowClick(_isAllow);
					
					if (mPaperDraggable != null)	{
							if (isMaxSize)	{
									mPaperDraggable.AllowClick(_isAllow);
									genreValue.AllowClick(_isAllow);
							}	else	{
									genreValue.AllowClick(false);
									mPaperDraggable.AllowClick(false);
							}
					}
			}
	}
	
	/// <summary>
	/// Hides the root widget, caches the audio source and volume tween, and activates the object so
	/// child and effect setup can run. It then creates the effects and fills the data for the card
	/// kind. Each card branch ends in OnInitialzed, which deactivates the object again.
	/// </summary>
	protected override void SetValueOnStart()		{	
			mySound = GUIMainSound.Instance;
		
			GetComponent<UIRect>().alpha = 0f;
			
			mSoundSource = GetComponent<AudioSource>();
			volumeTweener = GetComponent<TweenVolume>();
			
			transform.gameObject.SetActive(true);	
			
			switch (mCardType)	{
					case CardType.Musician:
							CreateEffect(mCharacter.Details.uid);
						
							// Sound is muted whenever the background manager exists and does not
							// allow effects; without the manager, the mute state is left alone.
							if (GUIServiceBackgroundManager.Instance != null)
									mSoundSource.mute = !GUIServiceBackgroundManager.Instance.IsAllowSFX;
								
							SetValueOnMusician();
							break;
					case CardType.Baton:
							// The opening effect exists only for baton and phantomkey cards. It is
							// created inactive and played by WaitForDataStreaming.
							openSceneEffect = CreateEffect(openSceneEffectPrefab, openSceneEffectLayerPanel);
						
							if (GUIServiceBackgroundManager.Instance != null)
									mSoundSource.mute = !GUIServiceBackgroundManager.Instance.IsAllowSFX;
								
							CreateEffect(mBaton.Details.uid);
									
							SetValueOnBaton();
							break;
					case CardType.Phantomkey:
							openSceneEffect = CreateEffect(openSceneEffectPrefab, openSceneEffectLayerPanel);
						
							if (GUIServiceBackgroundManager.Instance != null)
									mSoundSource.mute = !GUIServiceBackgroundManager.Instance.IsAllowSFX;
								
							CreateEffect(mPhantomkey.Details.uid);
									
							SetValueOnPhantomkey();
							break;
					default:
							Debug.Log("case not match!!");
							break;
			}
	}
	
	/// <summary>
	/// Keeps the built card hidden until FadeIn and tells the owner that setup is finished.
	/// </summary>
	private void OnInitialzed()		{
			transform.gameObject.SetActive(false);
			
			if (onInitailized != null)	onInitailized();
	}
	
	/// <summary>
	/// Unhooks itself so that a later reposition of the table does not restart the entry sequence.
	/// </summary>
	private void OnOptionTableReposition()		{
			optionTable.onReposition = null;
			
			StartCoroutine(WaitForDataStreaming(0.105f));
	}
	
	/// <summary>
	/// Musician cards start at otherPosition, with the main, blur and badge alpha at 0. Baton and
	/// phantomkey cards start at the origin with the main alpha at the baton start value. Their
	/// badge is made visible now, because no badge tween plays for them.
	/// </summary>
	private void ResetToBegin() 		{
			switch (mCardType)	{
					case CardType.Musician	:
							mainValue.musicianValue.mover.transform.localPosition = mainValue.musicianValue.moveVal.otherPosition;
							mainValue.alpher.GetComponent<UIRect>().alpha = 0f;
							blurAlpher.GetComponent<UIRect>().alpha = 0f;
							
							genreValue.trueGenreSprite.alpha = 0f;
							break;
					case CardType.Baton		:
					case CardType.Phantomkey	:
							mainValue.musicianValue.mover.transform.localPosition = Vector3.zero;
							mainValue.alpher.GetComponent<UIRect>().alpha = mainValue.batonValue.alphaVal.start;
							blurAlpher.GetComponent<UIRect>().alpha = 0f;
							
							genreValue.trueGenreSprite.alpha = 1f;
							break;
					default						:
							throw new ArgumentOutOfRangeException();
			}
	}
	
	/// <summary>
	/// After the delay, this either plays the opening particle effect and starts the tweens once it
	/// passes openEffectPassed of its duration, or refreshes the scrollbars and starts the tweens
	/// at once. The genre click handler is hooked up here, for musician cards only.
	/// </summary>
	protected override IEnumerator WaitForDataStreaming(float _time = 0.135f)	{
			yield return new WaitForSeconds(_time);
				
			if (openSceneEffect != null && playOpenEffect)	{
					ParticleSystem				mEffect = openSceneEffect.gameObject.GetComponent<ParticleSystem>();
					
					PlayEffect(mEffect.transform);
					
					StartCoroutine(EffectDetecting(mEffect, openEffectPassed, delegate() {
							FadeIn("edit..14/09/58");
					}));
			}	else	{
					mScrollView.UpdateScrollbars(true);
					
					FadeIn("edit..14/09/58");
			}
			
			if (mCardType == CardType.Musician)
					genreValue.onClicked = OnGenreClick;
	}
	
	/// <summary>
	/// Fills the musician card. Counts use "#,0", so 12345 shows as 12,345, and critical uses "P0",
	/// so 0.25 shows as 25 percent with culture-dependent spacing.
	/// </summary>
	private void SetValueOnMusician()	{
			characterTexture.mainTexture = image;
			characterTexture.MakePixelPerfect();
			
			nameLabel.text = mCharacter.Name;
			nickNameLabel.text = mCharacter.Class.ToString().ToUpper();
			
			// A character without an inventory buff shows a fixed text instead of a description.
			bonusLabel.text = mCharacter.InventoryBuff != null ? mCharacter.InventoryBuff.Description : "don't have any bonus";
			
			musicianHpLabel.text = mCharacter.Hp.ToString("#,0");
			musicianRecLabel.text = mCharacter.Rec.ToString("#,0");
			musicianAtkLabel.text = mCharacter.Atk.ToString("#,0");
			musicianCriLabel.text = mCharacter.Critical.ToString("P0");
			
			// Without a skill, the name reads SKILL EMPTY and the description is left blank.
			if (mCharacter.HasSkill)	{
					skillNameLabel.text = mCharacter.Skill.Name.ToUpper();
					skillDescriptionLabel.text = mCharacter.Skill.Description.ToUpper();
			}	else	{
					skillNameLabel.text = "SKILL EMPTY";
					skillDescriptionLabel.text = string.Empty;
			}
			
			// ExpPercent serves both as a 0..1 bar fill and as a percentage label; 0.4 fills the
			// bar 40% and reads 40 percent.
			expSprite.fillAmount = mCharacter.ExpPercent;
			expLabel.text = mCharacter.Exp.ToString("#,0") + " / " + mCharacter.NextLevelExp.ToString("#,0");
			expPercentLabel.text = mCharacter.ExpPercent.ToString("P0");
			
			// Kid musicians get a different background texture in SetValueOnMusicianType, and
			// their experience text is drawn in black instead of white.
			Color				expLabelColor = mCharacter.Age != Age.Kid ? Color.white : Color.black ;
			expLabel.color = expLabelColor;
			expPercentLabel.color = expLabelColor;
			
			// Must come before any tween call, so that the shared tweens read the musician
			// settings.
			mainValue.InitSet(CardType.Musician);
			SetValueOnMusicianType(mCharacter.MusicianType);
			
			genreValue.InitSet(mCharacter);
			
			SetValueOnReputation(mCardType);
			
			// The scroll view is the nearest ancestor of the info panel. WaitForDataStreaming
			// refreshes its scrollbars before the fade-in.
			mScrollView = NGUITools.FindInParents<UIScrollView>(musicianInfoPanels.gameObject);
			
			mPaperDraggable = musicianPaperDraggable;
			
			SetLevelInfo();
			
			mPaperDraggable.Init();
			
			// Runs last because it deactivates the object.
			OnInitialzed();
	}
	
	private void SetValueOnBaton()		{
			characterTexture.mainTexture = image;
			characterTexture.MakePixelPerfect();
			// The baton image is lifted 85 units and tilted 30 degrees around the view axis inside
			// the card.
			characterTexture.transform.localPosition = new Vector3(0, 85, 0);
			characterTexture.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 30));
			
			nameLabel.text = mBaton.Name;
			nickNameLabel.text = "BATON";
			
			batonHpLabel.text = mBaton.Hp.ToString("#,0");
			batonRecLabel.text = mBaton.Rec.ToString("#,0");
			batonAtkLabel.text = mBaton.Atk.ToString("#,0");
			batonCriLabel.text = mBaton.Critical.ToString("P0");
			
			// Example: a baton with a fixed option and two regular options gives fixedOption 1 and
			// amountOption 3, and the label reads +3 OPTION.
			int					fixedOption = mBaton.HasFixedOption ? 1 : 0;
			int					amountOption = fixedOption + mBaton.Options.Length;
			
			if (amountOption > 0)		{
					optionLabel.text = "+" + amountOption.ToString("#,0") + " OPTION";
					optionSlot = new GUIFullcardBatonOptionSlot[amountOption];
					
					for (int i = 0; i < amountOption; i++)	{
							optionSlot[i] = FunctionBeta.CreatePrefab<GUIFullcardBatonOptionSlot>(optionSlotPrefab, optionTable.transform);
							// i + 1 is added as integers before the text is appended, so the slots
							// are named 1_Option Slot, 2_Option Slot, and so on.
							optionSlot[i].name = i + 1 + "_Option Slot";
							
							// The first slot shows the fixed option with a purple tab bar when the
							// baton has one. Otherwise it shows the first regular option with a
							// brown bar.
							if (i <= 0)	{
									if (mBaton.HasFixedOption)   {
											optionTabBarSprite.color = GUISpriteNameResident.Instance.Skill_Tab_Purple_Colour;
											
											optionSlot[i].SetValueOnBatonOptionSlot(mBaton);
									}	else {
											optionTabBarSprite.color = GUISpriteNameResident.Instance.Skill_Tab_Brown_Colour;
											
											optionSlot[i].SetValueOnBatonOptionSlot(mBaton.Options[i]);
									}	
							}	else	{
									// Later slots skip past the fixed slot by subtracting
									// fixedOption. With a fixed option and two regular ones, slots
									// 1 and 2 show Options[0] and Options[1]; without a fixed
									// option, slot i shows Options[i].
									optionSlot[i].SetValueOnBatonOptionSlot(mBaton.Options[i-fixedOption]);
							}
					}
			}	else	{
					// With no options at all, the label reads 0 OPTION and the table is hidden.
					optionLabel.text = "0 OPTION";
					optionTable.gameObject.SetActive(false);
			}
			
			mainValue.InitSet(CardType.Baton);
			SetValueOnBatonType();
			
			genreValue.InitSet(mBaton);
			// Baton badges are shown but cannot be clicked.
			genreValue.btnGenre.collider.enabled = false;
			
			SetValueOnReputation(mCardType);
			
			mScrollView = NGUITools.FindInParents<UIScrollView>(batonInfoPanels.gameObject);
			
			mPaperDraggable = otherPaperDraggable;
			
			phantomkeyInfoPanels.gameObject.SetActive(false);
			
			SetLevelInfo();
			
			// Batons have no experience bar, so it is hidden after the level info is set.
			expSprite.gameObject.SetActive(false);
			
			mPaperDraggable.Init();
			
			OnInitialzed();
	}
	
	private void SetValueOnPhantomkey()		{
			characterTexture.mainTexture = image;
			characterTexture.MakePixelPerfect();
			
			nameLabel.text = mPhantomkey.Name;
			nickNameLabel.text = "PHANTOMKEY";
			
			durabilityLabel.text = mPhantomkey.Durability.ToString("#,0");
			maxDurabilityLabel.text = "/" + mPhantomkey.MaxDurability.ToString("#,0");
			
			// A durability of zero or below turns the count red; otherwise the label keeps its
			// colour.
			if (mPhantomkey.Durability <= 0)
					durabilityLabel.color = Color.red;
				
			// A missing buff shows an EMPTY heading and a blank description.
			if (mPhantomkey.PositiveBuff != null)	{
					positiveBuffNameLabel.text = "POSITIVE BUFF";
					positiveBuffDescriptionLabel.text = mPhantomkey.PositiveBuff.Description.ToUpper();
			}	else	{
					positiveBuffNameLabel.text = "EMPTY POSITIVE BUFF";
					positiveBuffDescriptionLabel.text = string.Empty;						
			}
			
			if (mPhantomkey.NegativeBuff != null)	{
					negativeBuffNameLabel.text = "NEGATIVE BUFF";
					negativeBuffDescriptionLabel.text = mPhantomkey.NegativeBuff.Description.ToUpper();
			}	else	{
					negativeBuffNameLabel.text = "EMPTY NEGATIVE BUFF";
					negativeBuffDescriptionLabel.text = string.Empty;
			}
	
			mainValue.InitSet(CardType.Phantomkey);
			SetValueOnPhantomkeyType();
			
			genreValue.InitSet(mPhantomkey);
			// Phantomkey badges cannot be clicked, the same as for batons.
			genreValue.btnGenre.collider.enabled = false;
			
			mScrollView = NGUITools.FindInParents<UIScrollView>(phantomkeyInfoPanels.gameObject);
			
			mPaperDraggable = otherPaperDraggable;
			
			durabilityLabel.gameObject.SetActive(true);
			
			// Phantomkey cards show durability in place of reputation, so the reputation sprite is
			// hidden here.
			reputationSprite.gameObject.SetActive(false);
			
			SetLevelInfo();
			
			batonInfoPanels.gameObject.SetActive(false);
			
			mScrollView.UpdateScrollbars(true);
			
			expSprite.gameObject.SetActive(false);
			
			phantomkeyInfoPanels.gameObject.SetActive(true);
			batonInfoPanels.gameObject.SetActive(false);
			
			mPaperDraggable.Init();
			
			OnInitialzed();
	}
	
	/// <summary>
	/// At max level the numeric level group is hidden and the max-level label is shown; otherwise
	/// the numbers are filled and the label is hidden. Musician and baton use "0,0", which pads to
	/// two digits (5 shows as 05), while phantomkey uses "#,0" (5 shows as 5). Only the level panel
	/// for this card kind stays active.
	/// </summary>
	private void SetLevelInfo()		{
			switch (mCardType)	{
					case CardType.Musician:
							if (mCharacter.IsLevelMax)		{
									generalLevels.LevelLabel.transform.parent.gameObject.SetActive(false);
									generalLevels.maxLevelNameLabel.gameObject.SetActive(true);
							}	else	{
									generalLevels.LevelLabel.text = mCharacter.Level.ToString("0,0");
									generalLevels.maxLevelLabel.text = mCharacter.MaxLevel.ToString("0,0");
									
									generalLevels.LevelLabel.transform.parent.gameObject.SetActive(true);
									generalLevels.maxLevelNameLabel.gameObject.SetActive(false);
							}
							
							generalLevels.infoPanels.gameObject.SetActive(true);
							phantomkeyLevels.infoPanels.gameObject.SetActive(false);
							break;
					case CardType.Baton	:
							if (mBaton.IsLevelMax)		{
									generalLevels.LevelLabel.transform.parent.gameObject.SetActive(false);
									generalLevels.maxLevelNameLabel.gameObject.SetActive(true);
							}	else	{
									generalLevels.LevelLabel.text = mBaton.Level.ToString("0,0");
									// The baton's maximum comes from the server-wide value, not
									// from the item.
									generalLevels.maxLevelLabel.text = Server.BatonMaxLevel.ToString("0,0");
									
									generalLevels.LevelLabel.transform.parent.gameObject.SetActive(true);
									generalLevels.maxLevelNameLabel.gameObject.SetActive(false);
							}
							
							generalLevels.infoPanels.gameObject.SetActive(true);
							phantomkeyLevels.infoPanels.gameObject.SetActive(false);
							break;
					case CardType.Phantomkey:							
							if (mPhantomkey.IsLevelMax)		{
									phantomkeyLevels.LevelLabel.transform.parent.gameObject.SetActive(false);
									phantomkeyLevels.maxLevelNameLabel.gameObject.SetActive(true);
							}	else	{
									phantomkeyLevels.LevelLabel.text = mPhantomkey.Level.ToString("#,0");
									phantomkeyLevels.maxLevelLabel.text = mPhantomkey.MaxLevel.ToString("#,0");
									
									phantomkeyLevels.LevelLabel.transform.parent.gameObject.SetActive(true);
									phantomkeyLevels.maxLevelNameLabel.gameObject.SetActive(false);
							}
							
							generalLevels.infoPanels.gameObject.SetActive(false);
							phantomkeyLevels.infoPanels.gameObject.SetActive(true);
							break;
					default				:
							throw new ArgumentOutOfRangeException();
			}
			
			SetLevelBgSprite();
	}
	
	/// <summary>
	/// Phantomkey level numbers sit on the black badge, and the other kinds use the gold one.
	/// </summary>
	private void SetLevelBgSprite()		{
			GUISpriteNameResident			nameRes = GUISpriteNameResident.Instance;
			
			switch(mCardType)	{
					case CardType.Musician:
					case CardType.Baton	:
							levelBgSprite.spriteName = nameRes.Card_None_Gold_Genre;
							break;
					case CardType.Phantomkey:
							levelBgSprite.spriteName = nameRes.Card_None_Black_Genre;
							break;
					default				:
							throw new ArgumentOutOfRangeException();
			}
	}
	
	/// <summary>
	/// Kid musicians load the kid background and all others the black one. The instrument picks the
	/// experience bar colour and the frame prefab, and instruments outside the five cases throw.
	/// </summary>
	private void SetValueOnMusicianType(MusicalInstrument _type)	{
			GUISpriteNameResident				nameRes = GUISpriteNameResident.Instance;
			ResourcePathBeta						path = ResourcePathBeta.Instance;
			
			Texture2D					texture = null;
			GameObject						frameObject = null;
		
			if (mCharacter.Age == Age.Kid)
					texture = Resources.Load(path.CARD_BG_KID_TEXTURE) as Texture2D;
			else
					texture = Resources.Load(path.CARD_BG_BLACK_TEXTURE) as Texture2D;
			
			switch(_type)	{
					case MusicalInstrument.String:
							expSprite.color = nameRes.Card_Exp_String_Color;
							frameObject = Resources.Load(STRING_FRAME_PATH) as GameObject;
							break;
					case MusicalInstrument.Percussion:
							expSprite.color = nameRes.Card_Exp_Percussion_Color;
							frameObject = Resources.Load(PERCUSSION_FRAME_PATH) as GameObject;
							break;
					case MusicalInstrument.Wind:
							expSprite.color = nameRes.Card_Exp_Wind_Color;
							frameObject = Resources.Load(WIND_FRAME_PATH) as GameObject;
							break;
					case MusicalInstrument.Keyboard:
							expSprite.color = nameRes.Card_Exp_Keyboard_Color;
							frameObject = Resources.Load(KEYBOARD_FRAME_PATH) as GameObject;
							break;
					case MusicalInstrument.Mystery:
							expSprite.color = nameRes.Card_Exp_Mystery_Color;
							frameObject = Resources.Load(MYSTERY_FRAME_PATH) as GameObject;
							break;
					default						:
							throw new ArgumentOutOfRangeException();
			}
			
			backgroundTexture.mainTexture = texture;
							
			if (frameObject != null)	{
					// The frame goes under the frame layer panel and is put on this object's
					// layer, so the same camera draws it.
					Transform			mFrame = NGUITools.AddChild(frameLayerPanel.gameObject, frameObject).transform;
					NGUITools.SetLayer(mFrame.gameObject, gameObject.layer);
			}
	}
	
	/// <summary>
	/// Sets the black background and the phantomkey frame; a missing frame prefab is skipped.
	/// </summary>
	private void SetValueOnPhantomkeyType()		{
			ResourcePathBeta						path = ResourcePathBeta.Instance;
			
			backgroundTexture.mainTexture = Resources.Load(path.CARD_BG_BLACK_TEXTURE) as Texture2D;
			
			GameObject							frameObject = Resources.Load(PHANTOMKEY_FRAME_PATH) as GameObject;
			
			if (frameObject != null)	{
					Transform			mFrame = NGUITools.AddChild(frameLayerPanel.gameObject, frameObject).transform;
					NGUITools.SetLayer(mFrame.gameObject, gameObject.layer);
			}
	}
	
	/// <summary>
	/// Sets the black background and the baton frame; a missing frame prefab is skipped.
	/// </summary>
	private void SetValueOnBatonType()		{
			ResourcePathBeta						path = ResourcePathBeta.Instance;
			
			backgroundTexture.mainTexture = Resources.Load(path.CARD_BG_BLACK_TEXTURE) as Texture2D;
			
			GameObject							frameObject = Resources.Load(BATON_FRAME_PATH) as GameObject;
			
			if (frameObject != null)	{
					Transform			mFrame = NGUITools.AddChild(frameLayerPanel.gameObject, frameObject).transform;
					NGUITools.SetLayer(mFrame.gameObject, gameObject.layer);
			}
	}

	/// <summary>
	/// A musician's reputation sprite follows the character class: Street copper, Pro silver,
	/// WorldClass gold and Legendary violet. A baton shows violet with a fixed option and gold
	/// without one. Phantomkey cards hide the sprite.
	/// </summary>
	private void SetValueOnReputation(CardType _type)	{
			GUISpriteNameResident			nameRes = GUISpriteNameResident.Instance;
			
			switch (_type)	{
					case CardType.Musician		:
							reputationLabel.text = mCharacter.Star.ToString("#,0");
							
							switch (mCharacter.Class)	{
									case CharacterClass.Street		:
											reputationSprite.spriteName = nameRes.Card_Reputation_Copper;
											break;
									case CharacterClass.Pro				:
											reputationSprite.spriteName = nameRes.Card_Reputation_Silver;
											break;
									case CharacterClass.WorldClass	:
											reputationSprite.spriteName = nameRes.Card_Reputation_Gold;
											break;
									case CharacterClass.Legendary	:
											reputationSprite.spriteName = nameRes.Card_Reputation_Violet;
											break;
									default							:
											throw new ArgumentOutOfRangeException();
							}
							break;
					case CardType.Baton				:
							reputationLabel.text = mBaton.Stars.ToString("#,0");
							
							if (mBaton.HasFixedOption)
									reputationSprite.spriteName = nameRes.Card_Reputation_Violet;
							else
									reputationSprite.spriteName = nameRes.Card_Reputation_Gold;
							break;
					case CardType.Phantomkey		:
							reputationSprite.gameObject.SetActive(false);
							break;
					default										:
							throw new ArgumentOutOfRangeException();
			}
	}
		
	/// <summary>
	/// Checks the particle system once per frame and calls the callback on the first frame where
	/// time divided by duration reaches _percent. With a 2 s duration and 0.77, that is the first
	/// frame at or past 1.54 s.
	/// </summary>
	private IEnumerator EffectDetecting(ParticleSystem _effect, float _percent, Action _callback)	{
			bool			mFinish = false;
			
			while (!mFinish)	{
					float							mPercent = _effect.time / _effect.duration;
					
					if (mPercent >= _percent)	mFinish = true;
					
					yield return null;
			}
			
			_callback();
	}
	
	/// <summary>
	/// Method: <c>CreateEffect</c>.
	///		<para>Brief Summary:</para>
	///		<para><c>CreateEffect</c> used to create effect.</para>
	/// </summary>
	/// <param name='_uid'>
	/// _uid is the uid of character,baton or phantomkey.
	/// </param>
	private void CreateEffect(string _uid)		{
			// Musician cards get class, back, front and sprite effects. The class prefab is loaded
			// by character class and the others by uid.
			if (mCardType == CardType.Musician)	{
					GameObject						mClassPrefab = Resources.Load("GUI/Effects/Card/Musician/Class/" + mCharacter.Class.ToString()) as GameObject;
					classEffect = CreateClassEffect(mClassPrefab);
					
					GameObject						mEffectBackPrefab = Resources.Load("GUI/Effects/Card/Musician/Back/" + _uid) as GameObject;
					GameObject						mEffectPrefab = Resources.Load("GUI/Effects/Card/Musician/Front/" + _uid) as GameObject;
					backEffect = CreateBackEffect(mEffectBackPrefab);
					frontEffect = CreateFrontEffect(mEffectPrefab);
					
					mSpriteEffect = CreateSpriteEffect(_uid);
			}
			
			// Baton effects exist only for batons at max level; other batons get none.
			if (mCardType == CardType.Baton && mBaton.IsLevelMax)		{
					GameObject						mFrontPrefab = Resources.Load("GUI/Effects/Card/Baton/Front/" + _uid) as GameObject;
					GameObject						mBackPrefab = Resources.Load("GUI/Effects/Card/Baton/Back/" + _uid) as GameObject;
				
					frontEffect = CreateEffect(mFrontPrefab, frontEffectLayerPanel);
					backEffect = CreateEffect(mBackPrefab, backEffectLayerPanel);
					
					mSpriteEffect = CreateSpriteEffect(_uid);
			}
			
			// Phantomkey cards always try to load front, back and sprite effects by uid. A missing
			// prefab leaves that field null, and the play and close helpers skip null fields.
			if (mCardType == CardType.Phantomkey)	{
					GameObject						mFrontPrefab = Resources.Load("GUI/Effects/Card/Phantomkey/Front/" + _uid) as GameObject;
					GameObject						mBackPrefab = Resources.Load("GUI/Effects/Card/Phantomkey/Back/" + _uid) as GameObject;
				
					frontEffect = CreateEffect(mFrontPrefab, frontEffectLayerPanel);
					backEffect = CreateEffect(mBackPrefab, backEffectLayerPanel);
					
					mSpriteEffect = CreateSpriteEffect(_uid);
			}
	}
	
	/// <summary>
	/// Method: <c>CreateClassEffect</c>.
	///		<para>Brief Summary:</para>
	///		<para><c>CreateClassEffect</c> used to create class effect.</para>
	/// </summary>
	/// <returns>
	/// returns the <c>Transform</c> of class effect
	/// </returns>
	/// <param name='_prefab'>
	/// _prefab is the effect's prefab.
	/// </param>
	private Transform CreateClassEffect(GameObject _prefab)	{
			// A missing prefab returns null, so the field stays null and the play and close
			// helpers skip it.
			if (_prefab == null) return null;

			return CreateEffect(_prefab, classLayerPanel);
	}
	
	/// <summary>
	/// Method: <c>CreateFrontEffect</c>.
	///		<para>Brief Summary:</para>
	///		<para><c>CreateFrontEffect</c> used to create front effect.</para>
	/// </summary>
	/// <returns>
	/// returns the <c>Transform</c> of front effect.
	/// </returns>
	/// <param name='_prefab'>
	/// _prefab is the effect's prefab.
	/// </param>
	private Transform CreateFrontEffect(GameObject _prefab)	{
			if (_prefab == null) return null;
			
			return CreateEffect(_prefab, frontEffectLayerPanel);
	}
			
	/// <summary>
	/// Method: <c>CreateBackEffect</c>.
	///		<para>Brief Summary:</para>
	///		<para><c>CreateBackEffect</c> used to create back effect.</para>
	/// </summary>
	/// <returns>
	/// returns the <c>Transform</c> of back effect.
	/// </returns>
	/// <param name='_prefab'>
	/// _prefab is the effect's prefab.
	/// </param>
	private Transform CreateBackEffect(GameObject _prefab)	{
			if (_prefab == null) return null;
			
			return CreateEffect(_prefab, backEffectLayerPanel);
	}
	
	/// <summary>
	/// Method: <c>CreateEffect</c>.
	///		<para>Brief Summary:</para>
	///		<para><c>CreateEffect</c> used to create effect.</para>
	/// </summary>
	/// <returns>
	/// returns the <c>Transform</c> of effect.
	/// </returns>
	/// <param name='_prefab'>
	/// _prefab is the effect's prefab.
	/// </param>
	/// <param name='_layer'>
	/// _layer is the destination layer panel.
	/// </param>
	private Transform CreateEffect(GameObject _prefab, UIPanel _layer)	{
			// The prefab's local position, rotation and scale are read first, because
			// NGUITools.AddChild resets the new child's local transform. They are put back after
			// parenting. The object is moved to this panel's layer and left inactive until
			// PlayEffect shows it.
			if (_prefab == null) return null;
			
			Vector3 				pos = _prefab.transform.localPosition;
			Quaternion 				rotate = _prefab.transform.localRotation;
			Vector3 				scale = _prefab.transform.localScale;
			
			Transform 	mEffect = NGUITools.AddChild(_layer.gameObject, _prefab).transform;
			NGUITools.SetLayer(mEffect.gameObject, gameObject.layer);
			
			mEffect.localPosition = pos;
			mEffect.localRotation = rotate;
			mEffect.localScale = scale;
			
			mEffect.gameObject.SetActive(false);
			
			return mEffect;
	}
	
	/// <summary>
	/// Method: <c>CreateSpriteEffect</c>.
	///		<para>Brief Summary:</para>
	///		<para><c>CreateSpriteEffect</c> used to create sprite effect.</para>
	/// </summary>
	/// <returns>
	/// returns the <c>Transform</c> of sprite effect.
	/// </returns>
	/// <param name='_uid'>
	///	_uid is the uid of character,baton or phantomkey.
	/// </param>
	private Transform CreateSpriteEffect(string _uid)		{
			// Loads the sprite prefab for the card kind from its folder by uid. If none exists, it
			// returns null and mSpriteEffectRenders keeps its old value.
			GameObject					mPrefab = null;
		
			if (mCardType == CardType.Musician)
					mPrefab = Resources.Load("GUI/Effects/Card/Musician/Sprite/" + _uid) as GameObject;
			if (mCardType == CardType.Baton)
					mPrefab = Resources.Load("GUI/Effects/Card/Baton/Sprite/" + _uid) as GameObject;
			if (mCardType == CardType.Phantomkey)
					mPrefab = Resources.Load("GUI/Effects/Card/Phantomkey/Sprite/" + _uid) as GameObject;
					
			if (mPrefab == null) return null;
			
			Vector3 				pos = mPrefab.transform.localPosition;
			Quaternion 				rotate = mPrefab.transform.localRotation;
			Vector3 				scale = mPrefab.transform.localScale;
			
			GameObject 	mObject = Instantiate(mPrefab) as GameObject;
			Transform 	mEffect = mObject.transform;
			
			// Setting parent keeps the world transform, so the prefab's local values are applied
			// again afterwards.
			mEffect.parent = frontEffectLayerPanel.transform;
			NGUITools.SetLayer(mEffect.gameObject, gameObject.layer);
			
			mEffect.localPosition = pos;
			mEffect.localRotation = rotate;
			mEffect.localScale = scale;
			
			mEffect.gameObject.SetActive(false);
			
			// Collects every SpriteRenderer in the effect and sets them fully transparent, so the
			// later fade starts from invisible.
			mSpriteEffectRenders = GetSpriteRenderers(mEffect);
			
			if (mSpriteEffectRenders != null)
					RecursiveSetAlpha(0f);
			
			return mEffect;
	}
	
	/// <summary>
	/// Shows the sprite effect, puts all its renderers at sorting order 0, and fades them in with a
	/// coroutine. Without renderers, the effect is only shown.
	/// </summary>
	private void PlaySpriteEffect()	{
			PlayEffect(mSpriteEffect);
			
			if (mSpriteEffectRenders != null)	{
					RecursiveSetSortingLayer(0);
				
					StartCoroutine(PlaySpriteEffectOnAlphaCustom(true));
			}
	}
	
	private List<SpriteRenderer> cacheSpriteRenders;
	/// <summary>
	/// Uses cacheSpriteRenders as the shared collection for RecursiveGet. A fresh list is made
	/// before each walk and dropped afterwards, so the field is non-null only during this call.
	/// </summary>
	private SpriteRenderer[] GetSpriteRenderers(Transform _parent)	{
			cacheSpriteRenders = new List<SpriteRenderer>();
			
			SpriteRenderer[]			mReturn = RecursiveGet(_parent);
				
			cacheSpriteRenders = null;
			
			return mReturn;
	}
	
	/// <summary>
	/// Walks depth-first: this object's renderer first, then each child subtree in order. Each
	/// level returns a snapshot array, but only the outermost call's result is kept.
	/// </summary>
	private SpriteRenderer[] RecursiveGet(Transform _parent)		{
			SpriteRenderer 			mRender = _parent.gameObject.GetComponent<SpriteRenderer>();
			
			if (mRender != null)
						cacheSpriteRenders.Add(mRender);	

			for (int i = 0 ; i < _parent.childCount ; i++)	{
					RecursiveGet(_parent.GetChild(i));
			}
		
			return cacheSpriteRenders.ToArray();
	}
	
	/// <summary>
	/// Changes only the alpha channel of each collected renderer's colour and keeps the red, green
	/// and blue values.
	/// </summary>
	private void RecursiveSetAlpha(float _alpha)		{		
			for (int i = 0; i < mSpriteEffectRenders.Length; i++) {
					Color						color = mSpriteEffectRenders[i].color;
					color.a = _alpha;
					mSpriteEffectRenders[i].color = color;
			}
	}
	
	private void RecursiveSetSortingLayer(int _queue)		{
			for (int i = 0; i < mSpriteEffectRenders.Length; i++) {
					int				mSortingOrder = _queue;
					mSpriteEffectRenders[i].sortingOrder = mSortingOrder;
			}
	}
	
	private void CloseSpriteEffect(Transform _effect)			{
			if (_effect != null)
					_effect.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Alpha is start plus (end minus start) times the curve at the current progress, applied to
	/// every collected renderer each frame after the delay. With start 0, end 1 and a linear curve,
	/// halfway through the duration the alpha is 0.5.
	/// </summary>
	private IEnumerator PlaySpriteEffectOnAlphaCustom(bool _isFadeIn)		{
			float						s_average = spriteEffectAlphaVal.end - spriteEffectAlphaVal.start;
			float						s_from = spriteEffectAlphaVal.start;
			
			float						s_duration = _isFadeIn ? spriteEffectAlphaVal.durationIn : spriteEffectAlphaVal.durationOut;
			float						s_delay = _isFadeIn ? spriteEffectAlphaVal.delayIn : spriteEffectAlphaVal.delayOut;
			
			AnimationCurve					s_curve = _isFadeIn ? spriteEffectAlphaVal.curveIn : spriteEffectAlphaVal.curveOut;
			
			float						s_time = 0f;
			bool						s_finish = false;
				
			yield return new WaitForSeconds(s_delay);
			
			while (!s_finish)	{
					// Progress advances by frame time divided by duration. With durationIn 0.5 at
					// 60 fps, each frame adds about 0.033, and the fade ends after about 30
					// frames.
					s_time += Time.deltaTime / s_duration;
					float mValue = s_from + (s_average * s_curve.Evaluate(s_time));
										
					RecursiveSetAlpha(mValue);
					
					if (s_time >= 1f) s_finish = true;
					yield return null;
			}
	}
	
	/// <summary>
	/// Plays the back and front effects. The class effect is started separately when the musician
	/// entry scale ends.
	/// </summary>
	private void PlayEffect()		{					
			PlayEffect(backEffect);
			PlayEffect(frontEffect);
	}
	
	/// <summary>
	/// Hides the class, back and front effects. The opening effect is closed by FadeOut itself.
	/// </summary>
	private void CloseEffect()	{
			CloseEffect(classEffect);
			CloseEffect(backEffect);
			CloseEffect(frontEffect);
	}
		
	/// <summary>
	/// Pins the effect's render queue to the starting queue of its enclosing UIPanel through
	/// FixedRenderQueueGUI, adding that component on first use, and then shows the effect. This
	/// makes the particles draw in their layer's place among the NGUI panels.
	/// </summary>
	private void PlayEffect(Transform _effect)	{
			if (_effect != null)	{
					UIPanel			mLayer = NGUITools.FindInParents<UIPanel>(_effect.gameObject);
					
					FixedRenderQueueGUI			mFixedRenderQueueGUI = _effect.gameObject.GetComponent<FixedRenderQueueGUI>();
					if (mFixedRenderQueueGUI == null)
							mFixedRenderQueueGUI = _effect.gameObject.AddComponent<FixedRenderQueueGUI>();
					
					mFixedRenderQueueGUI.queue = mLayer.startingRenderQueue;
					
					_effect.gameObject.SetActive(true);
			}
	}
	
	private void CloseEffect(Transform _effect)	{
			if (_effect != null)
					_effect.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Refreshes only effects that were already played, since only those carry FixedRenderQueueGUI.
	/// The queue is read again from the panel, which UpdateLayer may have moved.
	/// </summary>
	private void ResettingRenderQueue(Transform _effect)	{
			if (_effect == null)	return;
	
			FixedRenderQueueGUI			mFixedRenderQueueGUI = _effect.gameObject.GetComponent<FixedRenderQueueGUI>();
		
			if (mFixedRenderQueueGUI == null)		return;
		
			UIPanel		mLayer = NGUITools.FindInParents<UIPanel>(_effect.gameObject);
		
			mFixedRenderQueueGUI.queue = mLayer.startingRenderQueue;
			mFixedRenderQueueGUI.Resetting();
	}
	
	private int	getChildCount;
	/// <summary>
	/// Counts every descendant, not just direct children, by adding to the shared getChildCount
	/// field, so the caller must set the field to zero first. A panel with two children, one of
	/// which has three children, returns 5.
	/// </summary>
	private int GetChilds(Transform _parent) 	{
			for (int i = 0 ; i < _parent.childCount ; i++)
			{
					getChildCount++;
					
					GetChilds(_parent.GetChild(i));
			}
			
			return getChildCount;
	}
	
	/// <summary>
	/// True while the entry animation runs. FFPS_Finished clears it, which ends VerifyUpdateLayers.
	/// </summary>
	private bool 	isVerifyLayers = true;
	
	/// <summary>
	/// Re-stacks the layer panels every frame, because effects and children can appear during the
	/// entry animation.
	/// </summary>
	private IEnumerator VerifyUpdateLayers()	{
			while (isVerifyLayers)	{
					UpdateLayer();
					
					yield return null;
			}
	}
	
	/// <summary>
	/// Each layer that follows an effect layer is started above it by that layer's descendant
	/// count, so every effect object gets its own queue slot. Example: a class layer starting at
	/// 3000 with 5 descendants moves the background layer to start at 3005. An empty layer leaves
	/// the next layer as it is.
	/// </summary>
	private void UpdateLayer()		{
			getChildCount = 0;
			
			int							mChilds = GetChilds(classLayerPanel.transform);
			if (mChilds > 0)	{
					backgroundLayerPanel.renderQueue = UIPanel.RenderQueue.StartAt;
					backgroundLayerPanel.startingRenderQueue = classLayerPanel.startingRenderQueue + mChilds;
			}
		
			getChildCount = 0;
			
			mChilds = GetChilds(backEffectLayerPanel.transform);
			if (mChilds > 0)	{
					characterLayerPanel.renderQueue = UIPanel.RenderQueue.StartAt;
					characterLayerPanel.startingRenderQueue = backEffectLayerPanel.startingRenderQueue + mChilds;
			}
			
			getChildCount = 0;
			
			mChilds = GetChilds(frontEffectLayerPanel.transform);
			if (mChilds > 0)	{
					nameBoxLayerPanel.renderQueue = UIPanel.RenderQueue.StartAt;
					nameBoxLayerPanel.startingRenderQueue = frontEffectLayerPanel.startingRenderQueue + mChilds;
			}
			
			// The opening-effect layer is lifted 25 queues above the name-box layer only once,
			// since the StartAt check stops it being set again on later frames.
			if (openSceneEffect != null && openSceneEffectLayerPanel.renderQueue != UIPanel.RenderQueue.StartAt)	{
					openSceneEffectLayerPanel.renderQueue = UIPanel.RenderQueue.StartAt;
					openSceneEffectLayerPanel.startingRenderQueue = nameBoxLayerPanel.startingRenderQueue + 25;
			}
	}
	
	/// <summary>
	/// Public entry point that re-pins the class, back and front effect render queues after waiting
	/// for three frame ends.
	/// </summary>
	public void LayerResetting()	{
			StartCoroutine(BottomEffectLayerResetting());
	}
	
	private IEnumerator BottomEffectLayerResetting()	{
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
		
			ResettingRenderQueue(classEffect);
			ResettingRenderQueue(backEffect);
			ResettingRenderQueue(frontEffect);
	}
	
	/// <summary>
	/// Fade-in scales and fades the card and the blur together. A musician continues with its class
	/// effect and badge reveal, while other kinds mark full size and fade in the detail paper. Both
	/// paths end in OnStartFinished. Fade-out runs the closing tweens and sound fade, and the scale
	/// tween's completion calls OnCloseFinished.
	/// </summary>
	protected override void PlayOnTween(bool _isFadeIn)		{
			if (_isFadeIn)	{
					switch (mCardType)	{
							case CardType.Musician	:
									mainValue.PlayScaleOnTween(true, delegate() {
											PlayEffect(classEffect);
											
											genreValue.PlayTrueScaleOnTween(OnStartFinished);
											genreValue.PlayTrueAlphaOnTween();
									});
									mainValue.PlayAlphaOnTween(true);
										
									PlayBlurAlphaOnTween(true);
									break;
							case CardType.Baton		:
							case CardType.Phantomkey	:
									mainValue.PlayScaleOnTween(true, delegate() {
											isMaxSize = true;
											
											mPaperDraggable.FadeIn(OnStartFinished);
									});
									mainValue.PlayAlphaOnTween(true);
										
									PlayBlurAlphaOnTween(true);
									break;
							default					:
									throw new ArgumentOutOfRangeException();
					}
			}	else	{
					mainValue.PlayScaleOnTween(false, OnCloseFinished);
					mainValue.PlayAlphaOnTween(false);
					
					// PlayAlphaOnTween does not rewind, so both shared tweens are rewound here to
					// play from their new from values.
					mainValue.scaler.ResetToBeginning();
					mainValue.alpher.ResetToBeginning();
						
					PlayBlurAlphaOnTween(false);
					PlaySoundVolumeOnTween(false);
			}
	}
	
	/// <summary>
	/// Fade-in runs the blur from start to end, and fade-out runs the same range backwards. No
	/// callback is attached.
	/// </summary>
	private void PlayBlurAlphaOnTween(bool _isFadeIn)	{
			if (_isFadeIn)	{
					blurAlpher.enabled = true;
				
					blurAlpher.duration = blurAlphaVal.durationIn;
					blurAlpher.delay = blurAlphaVal.delayIn;
					blurAlpher.animationCurve = blurAlphaVal.curveIn;
					blurAlpher.from = blurAlphaVal.start;
					blurAlpher.to = blurAlphaVal.end;
					
					blurAlpher.ResetToBeginning();
			}	else	{
					blurAlpher.enabled = true;
				
					blurAlpher.duration = blurAlphaVal.durationOut;
					blurAlpher.delay = blurAlphaVal.delayOut;
					blurAlpher.animationCurve = blurAlphaVal.curveOut;
					blurAlpher.from = blurAlphaVal.end;
					blurAlpher.to = blurAlphaVal.start;
					
					blurAlpher.ResetToBeginning();
			}
	}
	
	/// <summary>
	/// Method: <c>PlaySoundVolumeOnTween</c>.
	///		<para>Brief Summary:</para>
	///		<para><c>PlaySoundVolumeOnTween</c> used to play volume tweener.</para>
	/// </summary>
	/// <param name='_isFadeIn'>
	/// _isFadeIn is change the tween value.
	///		<para>If true then the value will be a fade in value else fade out value.</para>
	/// </param>
	public void PlaySoundVolumeOnTween(bool _isFadeIn, Action _callback = null)		{
			if (volumeTweener.onFinished.Count > 0)
					volumeTweener.onFinished.Clear();
			
			EventDelegate.Callback 	callback = delegate() {
					if (_callback != null)	_callback();
			};
			
			if (_isFadeIn)	{
					volumeTweener.duration = sfxVal.durationIn;
					volumeTweener.delay = sfxVal.delayIn;
					volumeTweener.animationCurve = sfxVal.curveIn;
					volumeTweener.from = (sfxVal.start);
					volumeTweener.to = 1f;
					volumeTweener.enabled = true;
						
					volumeTweener.ResetToBeginning();
			}	else	{
					volumeTweener.duration = sfxVal.durationOut;
					volumeTweener.delay = sfxVal.delayOut;
					volumeTweener.animationCurve = sfxVal.curveOut;
					volumeTweener.from = (1f);
					volumeTweener.to = sfxVal.end;
					volumeTweener.enabled = true;
						
					volumeTweener.ResetToBeginning();
			}
			
			volumeTweener.SetOnFinished(callback);
	}
	
	/// <summary>
	/// Defers the finishing steps to a coroutine, so they run at the end of the current frame.
	/// </summary>
	protected override void OnStartFinished()	{
			StartCoroutine(FFPS_Finished());
	}
	
	/// <summary>
	/// Turns on the sprite, back and front effects, arms the card button (clickable only for
	/// musicians), plays the sound, starts the max-level label loop when it applies, and enables
	/// clicks. It then raises onStartFinished and stops the per-frame layer stacking.
	/// </summary>
	protected override IEnumerator FFPS_Finished()		{
			yield return new WaitForEndOfFrame();
			
			PlaySpriteEffect();
			PlayEffect();
			
			if (mCardType == CardType.Musician)	{
					btnCard.onClick = OnCardButtonClick;
					btnCard.collider.enabled = true;
			}	else	{
					btnCard.collider.enabled = false;
			}
			
			mSoundSource.Play();
			
			if (IsLevelMax)
				PlayLevelMaxAlpha();
			
			AllowClick(true);
			
			if (onStartFinished != null)	onStartFinished();
			
			isVerifyLayers = false;
	}
	
	/// <summary>
	/// onInsideCloseFinished runs before Destroy and onCloseFinished runs after it. Unity destroys
	/// the object at the end of the frame, so both callbacks still see a live object.
	/// </summary>
	protected override void OnCloseFinished()	{
			if (onInsideCloseFinished != null)	onInsideCloseFinished();
		
			Destroy(gameObject);
			
			if (onCloseFinished != null)	onCloseFinished();
	}
	
	/// <summary>
	/// Reads the max-level flag of the stored item for the current card kind. It returns false for
	/// any other kind, after logging.
	/// </summary>
	public bool IsLevelMax 	{
			get	{
					bool				isMax = false;
					
					switch (mCardType)	{
							case CardType.Musician		:
									isMax = mCharacter.IsLevelMax;
									break;
							case CardType.Baton				:
									isMax = mBaton.IsLevelMax;
									break;
							case CardType.Phantomkey	:
									isMax = mPhantomkey.IsLevelMax;
									break;
							default									:
									Debug.Log("case not match!!!");
									break;
					}
					
					return isMax;
			}
	}
	
	private UIWidget loopParentLevelWidget;
	private UIWidget loopMaxLevelWidget;
	
	/// <summary>
	/// Per-frame state of the max-level loop that Update runs: whether the loop is active, the
	/// alpha span, the progress, which label is showing, and whether this pass has already swapped.
	/// </summary>
	private bool isPlayLevelmax = false;
	private float 								average;
	private float                               mCountTimes = 0f;
	private bool													mStarted;
	private bool													mChanged;
	/// <summary>
	/// Fills the level numbers again, since SetLevelInfo skips them at max level, so the hidden
	/// group has text when it is shown. Both widgets start at alpha 0 with the max-level label
	/// active, and the loop starts from zero progress.
	/// </summary>
	private void PlayLevelMaxAlpha()		{
			switch(mCardType)	{
					case CardType.Musician:
							loopParentLevelWidget = generalLevels.LevelLabel.transform.parent.gameObject.GetComponent<UIWidget>();
							loopMaxLevelWidget = generalLevels.maxLevelNameLabel;
							
							generalLevels.LevelLabel.text = mCharacter.Level.ToString("0,0");
							generalLevels.maxLevelLabel.text = mCharacter.MaxLevel.ToString("0,0");
							break;
					case CardType.Baton:
							loopParentLevelWidget = generalLevels.LevelLabel.transform.parent.gameObject.GetComponent<UIWidget>();
							loopMaxLevelWidget = generalLevels.maxLevelNameLabel;
							
							generalLevels.LevelLabel.text = mBaton.Level.ToString("0,0");
							generalLevels.maxLevelLabel.text = Server.BatonMaxLevel.ToString("0,0");
							break;
					case CardType.Phantomkey:
							loopParentLevelWidget = phantomkeyLevels.LevelLabel.transform.parent.gameObject.GetComponent<UIWidget>();
							loopMaxLevelWidget = phantomkeyLevels.maxLevelNameLabel;
							
							phantomkeyLevels.LevelLabel.text = mPhantomkey.Level.ToString("#,0");
							phantomkeyLevels.maxLevelLabel.text = mPhantomkey.MaxLevel.ToString("#,0");
							break;
					default:
							throw new ArgumentOutOfRangeException();
			}
			
			loopMaxLevelWidget.alpha = 0;
			loopParentLevelWidget.alpha = 0;
			
			loopMaxLevelWidget.gameObject.SetActive(true);
			loopParentLevelWidget.gameObject.SetActive(false);
			
			mStarted = false;
			mChanged = false;
			
			average = (levelMaxVal.to - levelMaxVal.from);
			mCountTimes = 0f;
			
			isPlayLevelmax = true;
	}
		
	/// <summary>
	/// Each frame, progress grows by frame time divided by duration, and alpha is from plus the
	/// span times the curve at that progress. The value is applied to whichever widget is currently
	/// shown. With the defaults (0 to 1 over 1.35 s, toggle 1), the max-level label fades in over
	/// 1.35 s, then the numbers fade in over the next pass, and so on.
	/// </summary>
	private void Update()	{		
			if (isPlayLevelmax)	{
					mCountTimes += Time.deltaTime / levelMaxVal.duration;
					
					float				value = levelMaxVal.from + (average * levelMaxVal.curve.Evaluate(mCountTimes));
					
					if (!mStarted)
							loopMaxLevelWidget.alpha = value;
					else
							loopParentLevelWidget.alpha = value;
					
					// Swaps the visible widget once per pass when progress reaches toggle;
					// mChanged stops it swapping again before the pass ends.
					if (mCountTimes >= levelMaxVal.toggle && !mChanged)	{
							loopMaxLevelWidget.gameObject.SetActive(mStarted);
							loopParentLevelWidget.gameObject.SetActive(!mStarted);
							mStarted = !mStarted;
							
							mChanged = true;
					}
					
					// At the end of a pass, progress and the swap guard reset. Once style stops
					// the loop here.
					if (mCountTimes >= 1f)	{
							if (levelMaxVal.style == UITweener.Style.Once)	StopLevelMaxAlpha();
						
							mChanged = false;
							mCountTimes = 0f;
					}
			}
	}
	
	private void StopLevelMaxAlpha()	{
			isPlayLevelmax = false;
	}
	
	/// <summary>
	/// Only acts while clicks are allowed: it plays the cancel sound and closes the card.
	/// </summary>
	private void OnClick()		{
			if (isAllowClick)	{
					mySound.CancelPlaySound();
						
					FadeOut();
			}
	}
	
	/// <summary>
	/// Blocks clicks, plays the confirm sound and pulses the genre button. When that ends, it opens
	/// the genre stat panel for the character's genre, and clicks come back when that panel closes.
	/// </summary>
	private void OnGenreClick()		{
			AllowClick(false);
			
			mySound.OkPlaySound();
			
			genreValue.PlayButtonScaleOnTween(delegate() {
					genreStatPanel.onCloseFinished = delegate() {
							AllowClick(true);
					};

					genreStatPanel.FadeIn(mCharacter.Genre);
			});
	}
	
	/// <summary>
	/// The first click on a small musician card enlarges it and moves it to the centre, then shows
	/// the detail paper and restores clicks. A click when it is already at full size plays the
	/// cancel sound and closes the card.
	/// </summary>
	private void OnCardButtonClick()	{
			AllowClick(false);
					
			if (!isMaxSize)	{
					mySound.PlayOpenCard();
					
					isMaxSize = true;
					
					mainValue.ToggleScaleOnTween(true, delegate() {
							mPaperDraggable.FadeIn();
							
							AllowClick(true);
					});
					mainValue.PlayMoveOnTween(true);
			}	else		{
				mySound.CancelPlaySound();
					
				FadeOut();
			}
	}
}
