/*
 * Plays a floating text effect. It fades in from alphaVal.start to alphaVal.end, waits `delay`
 * seconds, then fades out while moving up by moveVal.distance. Play restores the start position
 * and alpha, activates the object and begins the fade-in. Tween finish callbacks chain each phase
 * to the next. When the fade-out ends, OnPlayFinished either resets the text or deactivates it,
 * depending on deActivated, and then calls onPlayFinished.
 */
using System;
using System.Collections;
using UnityEngine;

public class GUILevelupTextPlus : MonoBehaviour
{
	[Serializable]
	public class InnerMoveValue
	{
		public float delay;
		public float distance = 30f;
		public float duration = 1f;
		public AnimationCurve curve = new AnimationCurve (new Keyframe (0, 0), new Keyframe (1, 1));
	}

	public GUIAlphaValue alphaVal;
	public InnerMoveValue moveVal;
	public bool deActivated;

	private TweenAlpha mAlpher;
	private TweenPosition mMover;
	private Vector3 moveFrom;
	private Vector3 moveTo;
	private UIRect cacheRect;
	public Action onPlayFinished;
	public float delay = .55f;

	public void Play ()
	{
		// Positions are captured only on the first Play, and z is forced to 0. For example,
		// resting at (10, 40, 5) with distance 30 gives moveTo (10, 70, 0).
		if (mMover == null) {
			mMover = base.gameObject.GetComponent<TweenPosition> ();
			var moveDist = moveVal.distance + transform.localPosition.y;
			moveFrom = transform.localPosition;
			moveTo = new Vector3 (transform.localPosition.x, moveDist, 0f);
		}
		if (mAlpher == null) {
			mAlpher = base.gameObject.GetComponent<TweenAlpha> ();
		}
		// Disabling both tweens and restoring the start state makes a replay begin the same way
		// even if the previous run was interrupted.
		mMover.enabled = false;
		mAlpher.enabled = false;
		mMover.transform.localPosition = moveFrom;
		mAlpher.GetComponent<UIWidget> ().alpha = alphaVal.start;
		if (!base.gameObject.activeSelf) {
			base.transform.gameObject.SetActive (true);
		}
		// start the movement
		FirstPlay ();
	}

	/// <summary>
	/// Stop relies on Play having run at least once, because the tween references are only fetched
	/// there.
	/// </summary>
	public void Stop ()
	{
		base.gameObject.SetActive (false);
		mMover.enabled = false;
		mAlpher.enabled = false;
	}

	// first alpha in - and then put a delay - then alpha out while moving up
	private void FirstPlay ()
	{
		PlayAlphaOnTween (true, () => {
			StartCoroutine (BetweenDelay ());
		});
	}

	IEnumerator BetweenDelay ()
	{
		yield return new WaitForSeconds (delay);
		FinalPlay ();
	}

	private void FinalPlay ()
	{
		// Only the fade-out carries the finish callback. The move tween runs alongside it with
		// none, so completion follows the alpha tween's timing.
		PlayAlphaOnTween (false, OnPlayFinished);
		PlayMoveOnTween ();
	}

	private void PlayAlphaOnTween (bool _isFadeIn, Action _callback = null)
	{
		// Clearing earlier finish handlers keeps a callback from a previous phase from firing
		// again when this tween ends.
		if (mAlpher.onFinished.Count > 0) {
			mAlpher.onFinished.Clear ();
		}
		EventDelegate.Callback call = () => {
			if (_callback != null) {
				_callback ();
			}
		};
		if (_isFadeIn) {
			mAlpher.duration = alphaVal.durationIn;
			mAlpher.delay = alphaVal.delayIn;
			mAlpher.animationCurve = alphaVal.curveIn;
			mAlpher.from = alphaVal.start;
			mAlpher.to = alphaVal.end;
			mAlpher.enabled = true;
			mAlpher.ResetToBeginning ();
		} else {
			mAlpher.duration = alphaVal.durationOut;
			mAlpher.delay = alphaVal.delayOut;
			mAlpher.animationCurve = alphaVal.curveOut;
			mAlpher.from = alphaVal.end;
			mAlpher.to = alphaVal.start;
			mAlpher.enabled = true;
			mAlpher.ResetToBeginning ();
		}
		mAlpher.SetOnFinished (call);
	}

	private void PlayMoveOnTween (Action _callback = null)
	{
		if (mMover.onFinished.Count > 0) {
			mMover.onFinished.Clear ();
		}
		EventDelegate.Callback call = () => {
			if (_callback != null) {
				_callback ();
			}
		};
		mMover.enabled = true;
		mMover.duration = moveVal.duration;
		mMover.delay = moveVal.delay;
		mMover.animationCurve = moveVal.curve;
		mMover.from = moveFrom;
		mMover.to = moveTo;
		mMover.ResetToBeginning ();
		mMover.SetOnFinished (call);
	}

	private void OnPlayFinished ()
	{
		// When kept active, the text returns to its start position at alpha 1 so it stays visible;
		// otherwise the object is hidden.
		if (!deActivated) {
			mMover.transform.localPosition = moveFrom;
			if (cacheRect == null) {
				cacheRect = mAlpher.gameObject.GetComponent<UIRect> ();
			}
			cacheRect.alpha = 1f;
		} else {
			base.transform.gameObject.SetActive (false);
		}
		if (onPlayFinished != null) {
			onPlayFinished ();
		}
	}
}
