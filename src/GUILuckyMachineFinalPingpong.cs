/*
 * Pulses target's scale between one and mSize in endless grow-then-shrink cycles. The three steps
 * differ only in how long each half lasts: minDuration in step one, a length drifting from
 * minDuration toward maxDuration along curveTimes in step two, and maxDuration in step three. Play
 * starts step one. PlayOnStepTwo, PlayOnStepThree and Stop only queue a one-shot callback in
 * onPlayFinished, which Update runs when a shrink completes, so every change lands at scale one.
 * Just one request is pending at a time, and a later call replaces an earlier one.
 */
using System;
using UnityEngine;

public class GUILuckyMachineFinalPingpong : MonoBehaviour
{
    public Transform target;
    public Vector3 mSize = new Vector3(1.02f, 1.05f, 1f);
    public AnimationCurve curveUp;
    public AnimationCurve curveDown;
    public AnimationCurve curveTimes;

    public float minDuration = .5f;
    public float maxDuration = 1.25f;

    private StepOn stepOn;
    private float countTime = 0f;
    private float duration = 0f;
    private bool isPlay = false;
    private AnimationCurve tCurve;
    private Vector3 tStartSize;
    private Vector3 tEndSize;
    /// <summary>
    /// False while growing and true while shrinking; a cycle ends when a shrink completes.
    /// </summary>
    private bool isToggle = false;

    private float spCountTime = 0f;
    private float spSizeDuration = 0f;
    private float spTimesDuration = 0f;
    private float spFadeTimes = 0f;

    private System.Action onPlayFinished;

    public void Play()
    {
        stepOn = StepOn.One;

        tStartSize = Vector3.one;
        tEndSize = mSize;
        tCurve = curveUp;

        countTime = 0f;
        duration = 0f;
        isPlay = true;
    }

    void Update()
	{
        if (stepOn == StepOn.One && isPlay)
        {
            countTime += Time.deltaTime;
            // A half ends once the curve's value, not the elapsed time, reaches 1. With
            // minDuration 0.5 and a linear curve, that is after half a second.
            duration = tCurve.Evaluate(countTime / minDuration);
            Vector3 sizeChange = Vector3.Lerp(tStartSize, tEndSize, duration);
            target.localScale = sizeChange;

            if (duration >= 1f)
            {
                if (!isToggle)
                {
                    tStartSize = mSize;
                    tEndSize = Vector3.one;
                    tCurve = curveDown;
                }
                else
                {
                    tStartSize = Vector3.one;
                    tEndSize = mSize;
                    tCurve = curveUp;

                    // Reached only when a shrink completes, so the pending request runs with the
                    // target at scale one.
                    if (onPlayFinished != null)
                        onPlayFinished();
                }

                isToggle = !isToggle;
                countTime = 0f;
                duration = 0f;
            }
        }

        if (stepOn == StepOn.Two && isPlay)
        {
            spCountTime += Time.deltaTime;
            // Example: with a 4 second _secondDuration and a linear curveTimes, at 2 seconds t is
            // 0.5, giving a half length of 0.5 + 0.5 × 0.75 = 0.875 seconds with the default
            // durations.
            float tmpTimeCounter = curveTimes.Evaluate(spCountTime / spTimesDuration);
            float timesChange = Mathf.Lerp(minDuration, maxDuration, tmpTimeCounter);

            countTime += Time.deltaTime;
            duration = tCurve.Evaluate(countTime / spSizeDuration);
            Vector3 sizeChange = Vector3.Lerp(tStartSize, tEndSize, duration);
            target.localScale = sizeChange;

            if (duration >= 1f)
            {
                if (!isToggle)
                {
                    tStartSize = mSize;
                    tEndSize = Vector3.one;
                    tCurve = curveDown;
                }
                else
                {
                    tStartSize = Vector3.one;
                    tEndSize = mSize;
                    tCurve = curveUp;

                    if (onPlayFinished != null)
                        onPlayFinished();
                }

                // The new half length takes effect only from the next half, so the pulse slows in
                // steps rather than smoothly.
                spSizeDuration = timesChange;

                isToggle = !isToggle;
                countTime = 0f;
                duration = 0f;
            }
        }

        if (stepOn == StepOn.Three && isPlay)
        {
            countTime += Time.deltaTime;
            // Every half lasts maxDuration from here on.
            duration = tCurve.Evaluate(countTime / maxDuration);
            Vector3 sizeChange = Vector3.Lerp(tStartSize, tEndSize, duration);
            target.localScale = sizeChange;

            if (duration >= 1f)
            {
                if (!isToggle)
                {
                    tStartSize = mSize;
                    tEndSize = Vector3.one;
                    tCurve = curveDown;
                }
                else
                {
                    tStartSize = Vector3.one;
                    tEndSize = mSize;
                    tCurve = curveUp;

                    if (onPlayFinished != null)
                        onPlayFinished();
                }

                isToggle = !isToggle;
                countTime = 0f;
                duration = 0f;
            }
        }
    }

    /// <summary>
    /// Step two begins when the current cycle ends. Halves start at minDuration and reach
    /// maxDuration where curveTimes reaches 1.
    /// </summary>
    public void PlayOnStepTwo(float _secondDuration)
    {
        onPlayFinished = delegate
        {
            stepOn = StepOn.Two;

            spCountTime = 0f;
            spTimesDuration = _secondDuration;
            spSizeDuration = minDuration;

            // Clears itself so it fires only once.
            onPlayFinished = null;
        };
    }

    public void PlayOnStepThree()
    {
        onPlayFinished = delegate
        {
            // Step three keeps whichever grow-or-shrink phase and curve the cycle-end logic has
            // just set.
            stepOn = StepOn.Three;

            onPlayFinished = null;
        };
    }
    
    /// <summary>
    /// Stops when the current cycle ends, with the scale back at one, and then calls _onFinished.
    /// isPlay stays false until the next Play.
    /// </summary>
    public void Stop(System.Action _onFinished = null)
    {
        onPlayFinished = delegate
        {
            isPlay = false;

            if (_onFinished != null)
                _onFinished();

            onPlayFinished = null;
        };
    }

    private enum StepOn
    {
        One,
        Two,
        Three
    }
}
