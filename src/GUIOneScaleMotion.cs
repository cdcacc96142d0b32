/*
 * Plays a single scale pulse on this transform. After `delay`, it scales from 1 up to `size` along
 * curveForward over durationForward, then back to 1 along curveReverse over durationReverse, and
 * then stops. onChangeStep fires at the peak and onFinished at the end. Stop does not interrupt
 * the pulse; it only attaches a one-shot callback that runs when the current pulse ends.
 */
using System;
using UnityEngine;

public class GUIOneScaleMotion : MonoBehaviour
{
	public float delay;
	public Vector3 size = new Vector3 (1.3f, 1.3f, 1.3f);
	public float durationForward = .3f;
	public float durationReverse = .35f;

	public AnimationCurve curveForward = new AnimationCurve (new Keyframe (0f, 0f, 0f, 1f), new Keyframe (1f, 1f, 1f, 0f));
	public AnimationCurve curveReverse = new AnimationCurve (new Keyframe (0f, 0f, 0f, 1f), new Keyframe (1f, 1f, 1f, 0f));

	private Transform mTarget;
	private bool isPlay;
	private bool isToggled;
	private float countTime;
	private float mDuration;
	private AnimationCurve mCurve;
	private Vector3 mSize;
	private Vector3 mAddSize;
	private Action onPlayFinished;
	public Action onChangeStep;
	public Action onFinished;

	void Update ()
	{
		if (isPlay) {
			countTime += Time.deltaTime / mDuration;
			// Scale is the base plus the offset times the curve value. Going forward with size 1.3
			// and a curve value of 0.5, that is 1 + 0.3 × 0.5 = 1.15 on each axis.
			mTarget.localScale = new Vector3 (mSize.x + mAddSize.x * mCurve.Evaluate (countTime),
				mSize.y + mAddSize.y * mCurve.Evaluate (countTime), mSize.z + mAddSize.z * mCurve.Evaluate (countTime));
			// Any overshoot past 1 is dropped, because the next step restarts countTime at 0.
			if (countTime >= 1) {
				if (!isToggled) {
					if (onChangeStep != null) {
						onChangeStep ();
					}
					PlayReverse ();
				} else {
					if (onPlayFinished != null) {
						onPlayFinished ();
					}
					if (onFinished != null) {
						onFinished ();
					}
					isPlay = false;
				}
			}
		}
	}

	public void Play ()
	{
		Invoke ("PlayForward", delay);
	}

	private void PlayForward ()
	{
		if (mTarget == null) {
			mTarget = transform;
		}
		mDuration = durationForward;
		mCurve = curveForward;
		// The pulse always pivots around unit scale, not around the transform's scale before Play.
		mSize = Vector3.one;
		mAddSize = new Vector3 (size.x - 1f, size.y - 1f, size.z - 1f);
		isToggled = false;
		countTime = 0f;
		isPlay = true;
	}

	private void PlayReverse ()
	{
		mDuration = durationReverse;
		mCurve = curveReverse;
		mSize = size;
		// Reverse starts at `size` with an offset of 1 − size, so a curve value of 1 lands on
		// exactly 1 (1.3 + (−0.3)).
		mAddSize = new Vector3 (1 - size.x, 1 - size.y, 1 - size.z);
		isToggled = true;
		countTime = 0f;
	}

	public void Stop (Action _finished = null)
	{
		// The callback clears itself after running, so it fires for only one pulse end.
		onPlayFinished = () => {
			if (_finished != null) {
				_finished ();
			}
			onPlayFinished = null;
		};
	}
}
