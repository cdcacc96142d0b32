/*
 * Repeatedly fades a widget's alpha, first from `from` to `to` and then back, holding holdTimes
 * seconds after each step. Play starts the loop after `delay` and resets all state. Update drives
 * the fade and fires onHolding on every holding frame and onStepChange at the end of each hold.
 * Stop does not end the loop at once; it arms onPlayFinished, which runs after the hold that
 * follows a back-to-`from` step.
 */
using System;
using UnityEngine;

public class GUIFadeOnLoop : MonoBehaviour
{
	public float delay;
	public float duration = .5f;

	public AnimationCurve curve = new AnimationCurve (new Keyframe (0, 0), new Keyframe (1, 1));
	public float holdTimes = 1.6f;
	public float from = 1f;
	public float to = 0f;

	private UIWidget mWidget;
	private bool isPlay;
	private bool isToggled;
	private float countTime;
	private float countHoldTimes;
	private Action onPlayFinished;
	public Action<bool> onStepChange;
	public Action<bool> onHolding;

	void Update ()
	{
		if (isPlay) {
			// countTime is normalised progress, so with duration 0.5 it grows by 2 per second and
			// each step ends after half a second.
			countTime += Time.deltaTime / duration;
			float val = isToggled ? Mathf.Lerp (to, from, curve.Evaluate (countTime)) : Mathf.Lerp (from, to, curve.Evaluate (countTime));
			Color tmpColor = mWidget.color;
			tmpColor.a = val;
			mWidget.color = tmpColor;
			if (countTime >= 1f) {
				countHoldTimes += Time.deltaTime;
				if (onHolding != null) {
					onHolding (isToggled);
				}
				// Only the toggled (to-to-from) step runs onPlayFinished, so Stop takes effect
				// with the widget back at `from`.
				if (countHoldTimes >= holdTimes) {
					if (isToggled) {
						if (onPlayFinished != null) {
							onPlayFinished ();
						}
					}
					if (onStepChange != null) {
						onStepChange (isToggled);
					}
					isToggled = !isToggled;
					countTime = 0f;
					countHoldTimes = 0f;
				}
			}
		}
	}

	public void Play ()
	{
		if (mWidget == null) {
			mWidget = GetComponent<UIWidget> ();
		}
		Invoke ("OnSet", delay);
	}

	private void OnSet ()
	{
		// Clears any pending Stop request, so a new Play loops until it is stopped again.
		onPlayFinished = null;
		isToggled = false;
		countTime = 0f;
		countHoldTimes = 0f;
		isPlay = true;
	}

	public void Stop (Action _callback = null)
	{
		onPlayFinished = () => {
			isPlay = false;
			if (_callback != null) {
				_callback ();
			}
		};
	}
}
