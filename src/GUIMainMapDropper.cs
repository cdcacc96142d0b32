/*
 * Fades a map overlay in and out with an NGUI TweenAlpha and reports completion through two
 * optional callbacks. FadeIn finds the tween on the first child if none is assigned, activates the
 * object and runs a 0-to-1 tween; FadeOut runs 1-to-0 on the same tween. Both go through
 * PlayOnTween, which reconfigures the shared tween from alphaValue and replaces its finish
 * handler. A finished fade-out destroys the whole object, so the dropper cannot be faded in again
 * afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUIMainMapDropper : MonoBehaviour
{
		public GUIAlphaValue alphaValue;
		public TweenAlpha myTextureAlpha;
		public System.Action onFadeInFinished;
		public System.Action onFadeOutFinished;
	
		public GUIMainMapDropper ()
		{
		}
		public void FadeIn ()
		{
				if (myTextureAlpha == null) {
						myTextureAlpha = transform.GetChild (0).GetComponent<TweenAlpha> ();
				}
				myTextureAlpha.GetComponent<UIWidget> ().alpha = alphaValue.start;
				transform.gameObject.SetActive (true);
				PlayOnTween (true);
		}
	
		public void FadeOut ()
		{
				// Relies on myTextureAlpha being set already, either in the inspector or by an
				// earlier FadeIn.
				PlayOnTween (false);
		}
	
		private void PlayOnTween (bool _isFadeIn)
		{
				// Clearing first stops handlers from earlier fades piling up, so each completion
				// fires only the callback for the current direction.
				if (myTextureAlpha.onFinished.Count > 0) {
						myTextureAlpha.onFinished.Clear ();
				}
		
				EventDelegate.Callback cback;
				if (_isFadeIn) {
						myTextureAlpha.enabled = true;
						myTextureAlpha.duration = alphaValue.durationIn;
						myTextureAlpha.delay = alphaValue.delayIn;
						myTextureAlpha.animationCurve = alphaValue.curveIn;
			
						myTextureAlpha.from = 0f;
						myTextureAlpha.to = 1f;
			
						myTextureAlpha.ResetToBeginning ();
			
						cback = delegate() {
								StartCoroutine (OnFadeInFinished ());
						};
				} else {
						myTextureAlpha.enabled = true;
						myTextureAlpha.duration = alphaValue.durationOut;
						myTextureAlpha.delay = alphaValue.delayOut;
						myTextureAlpha.animationCurve = alphaValue.curveOut;
			
						myTextureAlpha.from = 1f;
						myTextureAlpha.to = 0f;
			
						myTextureAlpha.ResetToBeginning ();
			
						cback = OnFadeOutFinished;
				}
				myTextureAlpha.AddOnFinished (cback);
		}
	
		private IEnumerator OnFadeInFinished ()
		{
				// Delays the fade-in notification until the end of the frame in which the tween
				// finished.
				yield return new WaitForEndOfFrame ();
				if (onFadeInFinished != null) {
						onFadeInFinished ();
				}
		}
	
		private void OnFadeOutFinished ()
		{
				if (onFadeOutFinished != null) {
						onFadeOutFinished ();
				}
				// The owner is notified before destruction, so its callback can still reach this
				// object.
				Destroy (gameObject);
		}
}
