using UnityEngine;
using System;

public class GUIOptionContactUsPopUpInfo : MonoBehaviour
{
	/// <summary>
	/// Scale tween settings for the window. With the defaults, the window opens from 0.6 to full
	/// scale over 0.3 seconds and closes back to 0.6 over 0.3 seconds.
	/// </summary>
	[Serializable]
	public class InnerScaleValue
	{
		public float delayIn;
		public float delayOut;
		public float durationIn = 0.3f;
		public float durationOut = 0.3f;
		public AnimationCurve curveIn = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
		public AnimationCurve curveOut = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
		public Vector3 start = new Vector3(0.6f, 0.6f, 0.6f);
		public Vector3 close = new Vector3(0.6f, 0.6f, 0.6f);
	}

	public TweenScale window;
	public ScreenBackdrop backdrop;
	public TweenAlpha mainAlpher;
	public GUIOptionContactUsPopUpInfo.InnerScaleValue tweenScaleValue;
	public GUIAlphaValue mainAlphaVal;

	/// <summary>
	/// Read only in Start and Close, so set UseBackdrop before Start runs if the opening fade
	/// should include the backdrop.
	/// </summary>
	private bool useBackdrop;
	private UIPanel panel;
	public Action<bool> onSelected;
	/// <summary>
	/// Invoked after the closing scale tween finishes, just before the popup's GameObject is
	/// destroyed.
	/// </summary>
	public Action onClosed;

	public bool UseBackdrop {
		get {
			return this.useBackdrop;
		}
	
		set {
			this.useBackdrop = value;
		}
	}

	public UIPanel Panel {
		get {
			return this.panel;
		}
	}

	private void Awake ()
	{
		this.panel = base.GetComponent<UIPanel> ();

	}

	private void Start ()
	{
		if (this.useBackdrop) {
			this.backdrop.FadeIn (0.3f);
		}
		this.FadeWindowScale (true, null);
	}

	private void Update ()
	{
		// A left-click anywhere, checked every frame, plays the attached AudioSource and starts
		// closing the popup.
		if (Input.GetMouseButtonDown (0)) {
			audio.Play ();
			Close ();
		}
	}

	public void Close ()
	{
		if (this.useBackdrop) {
			this.backdrop.FadeOut (0.3f);
		}
		// The destroy waits for the closing scale tween, so the window shrinks visibly before it
		// disappears.
		this.FadeWindowScale (false, delegate {
			if (this.onClosed != null) {
				this.onClosed ();
			}
			Destroy (base.gameObject);
		});
	}

	/// <summary>
	/// Sets up and restarts both the scale and alpha tweens in one direction; _callback is tied to
	/// the scale tween's finish only.
	/// </summary>
	public void FadeWindowScale (bool fadeIn, Action _callback)
	{
		// Drops earlier listeners so a callback from a previous fade, such as Close's destroy,
		// cannot fire when this fade ends.
		if (this.window.onFinished.Count > 0) {
			this.window.onFinished.Clear ();
		}
		EventDelegate.Callback del = delegate {
			if (_callback != null) {
				_callback ();
			}
		};
		#region Smoothing
		if (fadeIn) {
			this.window.duration = this.tweenScaleValue.durationIn;
			this.window.delay = this.tweenScaleValue.delayIn;
			this.window.animationCurve = this.tweenScaleValue.curveIn;
			this.window.from = this.tweenScaleValue.start;
			this.window.to = Vector3.one;
			this.window.enabled = true;
			// Restarting after from and to are set makes the tween begin at from, even if it was
			// mid-run.
			this.window.ResetToBeginning ();

			this.mainAlpher.duration = this.mainAlphaVal.durationIn;
			this.mainAlpher.delay = this.mainAlphaVal.delayIn;
			this.mainAlpher.animationCurve = this.mainAlphaVal.curveIn;
			this.mainAlpher.from = this.mainAlphaVal.start;
			this.mainAlpher.to = 1f;
			this.mainAlpher.enabled = true;
			this.mainAlpher.ResetToBeginning ();
			
		} else {
			this.window.duration = this.tweenScaleValue.durationOut;
			this.window.delay = this.tweenScaleValue.delayOut;
			this.window.animationCurve = this.tweenScaleValue.curveOut;
			this.window.from = Vector3.one;
			this.window.to = this.tweenScaleValue.close;
			this.window.enabled = true;
			this.window.ResetToBeginning ();

			this.mainAlpher.duration = this.mainAlphaVal.durationOut;
			this.mainAlpher.delay = this.mainAlphaVal.delayOut;
			this.mainAlpher.animationCurve = this.mainAlphaVal.curveOut;
			this.mainAlpher.from = 1f;
			// Fading out runs from fully opaque to mainAlphaVal.end, mirroring the scale going to
			// tweenScaleValue.close.
			this.mainAlpher.to = this.mainAlphaVal.end;
			this.mainAlpher.enabled = true;
			this.mainAlpher.ResetToBeginning ();
		}
		this.window.SetOnFinished (del);
		#endregion
	}
}
