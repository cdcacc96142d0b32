/*
 * Runs a one-shot tutorial popup. Enabling it scales and fades the panel and backdrop in, then
 * pulses each genre name label in turn until the first accepted mouse click. Start copies the
 * inbound timings from the GUIScaleValue and GUIAlphaValue settings into the tweens and opens a
 * 1.2 second window in which clicks are ignored. Update turns the first accepted click into
 * FadeOut, which reverses each tween and fires onCloseFinished when the panel's scale-out ends.
 * firstTouch is shared state: it ends the genre loop and keeps a later click from fading again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GenreBonusTutorial : MonoBehaviour
{
	public GUIAlphaValue mainAlphaVal;
	public GUIAlphaValue backDropAlphaVal;

	public GUIScaleValue mainScaleValue;
	public GUIScaleValue genreScaleValue;
	public TweenAlpha alpha;
	public TweenAlpha backDropAlpha;
	
	public TweenScale mainTweenScale;
	public List<TweenScale> genreNameTweenScales;

	private bool firstTouch;
	private bool recieveTouchInput;

	/// <summary>
	/// Tutorial System Start Callback
	/// </summary>
	public System.Action onStartFinished;
	/// <summary>
	/// Tutorial System Close Callback
	/// </summary>
	public System.Action onCloseFinished;

	/// <summary>
	/// Tutorial System Initialize.
	/// </summary>
	void Start() {
		mainTweenScale.duration = mainScaleValue.durationIn;
		mainTweenScale.animationCurve = mainScaleValue.curveIn;
		mainTweenScale.delay = mainScaleValue.delayIn;
		mainTweenScale.from = mainScaleValue.start;
		mainTweenScale.to = mainScaleValue.end;

		alpha.duration = mainAlphaVal.durationIn;
		alpha.delay = mainAlphaVal.delayIn;
		alpha.animationCurve = mainAlphaVal.curveIn;
		alpha.from = mainAlphaVal.start;
		// The panel always fades in to full opacity whatever mainAlphaVal.end holds, and FadeOut
		// starts from that same 1.
		alpha.to = 1;

		backDropAlpha.duration = backDropAlphaVal.durationIn;
		backDropAlpha.delay = backDropAlphaVal.delayIn;
		backDropAlpha.animationCurve = backDropAlphaVal.curveIn;
		backDropAlpha.from = backDropAlphaVal.start;
		backDropAlpha.to = backDropAlphaVal.end;

		firstTouch = false;
		recieveTouchInput = false;
		// Input stays off until DelayBeforeRecieveInput sets the flag, so a click in the first 1.2
		// seconds cannot close the tutorial.
		StartCoroutine(DelayBeforeRecieveInput());
	}

	/// <summary>
	/// Tutorial System Open delay.
	/// </summary>
	IEnumerator DelayBeforeRecieveInput()
	{
		yield return new WaitForSeconds(1.2f);
		recieveTouchInput = true;
	}

	/// <summary>
	/// Tutorial System Open.
	/// </summary>
	void OnEnable() {
		mainTweenScale.enabled = true;
		mainTweenScale.ResetToBeginning();
		// The genre pulse begins only after the panel finishes scaling in, with onStartFinished
		// fired just before it.
		mainTweenScale.SetOnFinished(() =>
		{
			if( onStartFinished != null )
			{
				onStartFinished();
			}

			StartCoroutine(GenreNameEffect());
		});

		alpha.enabled = true;
		alpha.ResetToBeginning();
		
		backDropAlpha.enabled = true;
		backDropAlpha.ResetToBeginning();
	}
	
	/// <summary>
	/// Tutorial Genre's Name Effect.
	/// </summary>
	IEnumerator GenreNameEffect()
	{
		// firstTouch is checked only here, so after the first click the current pass still runs
		// over every remaining label before the loop ends.
		while (!firstTouch){
			for( int i = 0; i < genreNameTweenScales.Count; ++i ){
				// One flag, captured by both finish callbacks, turns each label's scale-in and
				// scale-out into awaited steps. For example, with three labels one pass plays six
				// tweens, one after another.
				bool finished = false;
	
				genreNameTweenScales[i].duration = genreScaleValue.durationIn;
				genreNameTweenScales[i].animationCurve = genreScaleValue.curveIn;
				genreNameTweenScales[i].delay = genreScaleValue.delayIn;
				genreNameTweenScales[i].from = genreScaleValue.start;
				genreNameTweenScales[i].to = genreScaleValue.end;
				genreNameTweenScales[i].enabled = true;
				genreNameTweenScales[i].ResetToBeginning();
				genreNameTweenScales[i].SetOnFinished(()=>{
					finished = true;
				});
				
				while(!finished) yield return null;
				
				// The flag is reset before it is reused; otherwise the scale-out wait would pass
				// at once.
				finished = false;
				
				genreNameTweenScales[i].duration = genreScaleValue.durationOut;
				genreNameTweenScales[i].animationCurve = genreScaleValue.curveOut;
				genreNameTweenScales[i].delay = genreScaleValue.delayOut;
				genreNameTweenScales[i].from = genreScaleValue.end;
				genreNameTweenScales[i].to = genreScaleValue.start;
				genreNameTweenScales[i].enabled = true;
				genreNameTweenScales[i].ResetToBeginning();
				genreNameTweenScales[i].SetOnFinished(()=>{
					finished = true;
				});
				
				while(!finished) yield return null;
			}
			// Yielding once per pass stops an empty genre list from spinning this while loop
			// forever within one frame.
			yield return null;
		}
	}

	/// <summary>
	/// Tutorial System Close.
	/// </summary>
	private void FadeOut() {
		mainTweenScale.duration = mainScaleValue.durationOut;
		mainTweenScale.animationCurve = mainScaleValue.curveOut;
		mainTweenScale.delay = mainScaleValue.delayOut;
		mainTweenScale.from = mainScaleValue.end;
		mainTweenScale.to = mainScaleValue.start;
		mainTweenScale.enabled = true;
		mainTweenScale.ResetToBeginning();
		
		// NGUI's SetOnFinished replaces the handler set in OnEnable, so closing does not start the
		// genre effect again.
		mainTweenScale.SetOnFinished(() => {
			if( onCloseFinished != null )
			{
				onCloseFinished();
			}
		});
		
		alpha.duration = mainAlphaVal.durationOut;
		alpha.delay = mainAlphaVal.delayOut;
		alpha.animationCurve = mainAlphaVal.curveOut;
		alpha.from = 1;
		alpha.to = mainAlphaVal.end;
		alpha.enabled = true;
		alpha.ResetToBeginning();
		
		backDropAlpha.enabled = true;
		backDropAlpha.duration = backDropAlphaVal.durationOut;
		backDropAlpha.delay = backDropAlphaVal.delayOut;
		backDropAlpha.animationCurve = backDropAlphaVal.curveOut;
		backDropAlpha.from = backDropAlphaVal.end;
		backDropAlpha.to = backDropAlphaVal.start;
		backDropAlpha.ResetToBeginning();
	}
	
	void Update() {
		if(IsTouched() && !firstTouch)
		{
			firstTouch = true;
			FadeOut();
		}
	}

	/// <summary>
	/// Checks whether the screen was touched.
	/// </summary>
	/// <returns><c>true</c>, if touched, <c>false</c> otherwise.</returns>
	private bool IsTouched()
	{
		if( recieveTouchInput )
		{
			return Input.GetMouseButtonDown(0);
		}
		
		return false;
	}
}
