/*
 * Fades a UIWidget's alpha up, holds it, then fades it back down. Play sets alpha to from, and
 * after delay seconds Update ramps it to to over durationUp and raises onStartFinished.
 * WaitForHolding then waits hold seconds before Update ramps back over durationDown and raises
 * onCloseFinished.
 */
using UnityEngine;
using System.Collections;

public class GUIOverlayAlphaSmoother : MonoBehaviour {
  public System.Action onStartFinished;
  public System.Action onCloseFinished;

  public float delay;
  [Range(0.0f, 1.0f)]
  public float from;
  public float hold = 2f;
  public float durationUp = 1.55f;
  public float durationDown = 0.55f;
  [Range(0.0f, 1.0f)]
  public float to = 1.0f;

  public AnimationCurve curveUp = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
  public AnimationCurve curveDown = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

  private UIWidget myWidget;
  private bool isPlayForward;
  private bool isPlayReverse;

  private float countTime;

  void Update() {
    if (isPlayForward) {
      // countTime is a 0-to-1 fraction here because each frame adds deltaTime over durationUp.
      // With 1.55 seconds at 60 fps the ramp takes about 93 frames, and Lerp clamps any overshoot
      // on the last frame.
      countTime += Time.deltaTime / durationUp;
      float _alpha = Mathf.Lerp(from, to, countTime);

      Color _col = myWidget.color;
      _col.a = _alpha;

      myWidget.color = _col;

      // Finished
      if (countTime >= 1f) {
        if (null != onStartFinished) {
          onStartFinished();
        }

        StartCoroutine(WaitForHolding());

        isPlayForward = false;
      }
    }

    if (isPlayReverse) {
      countTime += Time.deltaTime / durationDown;
      // Same fraction scheme for the way down, using durationDown and running from to back to
      // from.
      float _alpha = Mathf.Lerp(to, from, countTime);

      Color _col = myWidget.color;
      _col.a = _alpha;

      myWidget.color = _col;

      // Finished
      if (countTime >= 1f) {
        if (null != onCloseFinished) {
          onCloseFinished();
        }

        isPlayReverse = false;
      }
    }
  }

  public void Play() {
    if (null == myWidget) {
      myWidget = GetComponent<UIWidget>();
    }

    myWidget.alpha = from;

    // Clearing both flags halts a ramp already in progress, so the new run starts from alpha from.
    isPlayReverse = false;
    isPlayForward = false;

    transform.gameObject.SetActive(true);
    StartCoroutine(WaitForDelayStart());
  }

  public void Pause() {

  }

  public void Stop() {

  }

  IEnumerator WaitForDelayStart() {
    yield return new WaitForSeconds(delay);

    countTime = 0f;
    isPlayForward = true;
  }

  IEnumerator WaitForHolding() {
    yield return new WaitForSeconds(hold);

    countTime = 0f;
    isPlayReverse = true;
  }
}
