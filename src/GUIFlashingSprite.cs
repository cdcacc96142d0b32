/*
 * Pulses a sprite's alpha from minAlpha up to 1 over `duration`, then waits holdTime and starts
 * the pulse again. Begin attaches the component and sets its values. Play starts the first pulse
 * after a short coroutine wait, and Stop only prevents the next restart.
 */
using System.Collections;
using UnityEngine;

public class GUIFlashingSprite : MonoBehaviour
{
	public float minAlpha = 0.25f;
	public float duration = .66f;
	public float holdTime = .51f;
	public SizeDirection direction;

	private UISprite targetSprite;
	private static GUIFlashingSprite instance;
	private bool isPlayed;
	private bool isStop;
	private float startTime;

	/// <summary>
	/// Each call adds a new component and overwrites the static instance; targetSprite is assigned
	/// only here, and Update depends on it.
	/// </summary>
	public static GUIFlashingSprite Begin (UISprite _target, float _minAlpha, float _duration, float _holdTime)
	{
		instance = _target.gameObject.AddComponent<GUIFlashingSprite> ();
		instance.targetSprite = _target;
		instance.minAlpha = _minAlpha;
		instance.duration = _duration;
		instance.holdTime = _holdTime;
		return instance;
	}

	void Update ()
	{
		if (isPlayed) {
			float count = Time.time - startTime;
			float val = Mathf.Lerp (minAlpha, 1, count / duration);
			Color tempColor = targetSprite.color;
			tempColor.a = val;
			targetSprite.color = tempColor;
			// Reaching full alpha ends the ramp. The coroutine restarts it at minAlpha unless Stop
			// was called during the hold.
			if (targetSprite.color.a >= 1) {
				StartCoroutine (WaitForHoldTime (holdTime));
				isPlayed = false;
			}
		}
	}

	IEnumerator WaitForHoldTime (float _time)
	{
		yield return new WaitForSeconds (_time);
		if (!isStop) {
			startTime = Time.time;
			isPlayed = true;
		}
	}

	public void Play ()
	{
		isStop = false;
		StartCoroutine (WaitForHoldTime (0.01f));
	}

	public void Stop ()
	{
		isStop = true;
	}

	public enum SizeDirection
	{
		MinToMax,
		MaxToMin
	}
}
