/*
 * Runs a debug overlay that survives scene loads and shows one readout at a time: the frame rate
 * averaged over updateInterval, the total UI draw calls, or the system memory size. Slide-out tab
 * buttons, each an InnerTabValue, switch the readout through OnTabMenuClick. ShowTabMenu slides
 * all tabs in or out together. The Close tab destroys the overlay.
 */
using UnityEngine;
using System;

public class GUIFrameRateRuntimeScript : MonoBehaviour
{
	public enum TabMenu
	{
		Memory,
		Fps,
		Ram,
		DrawCall,
		Close
	}

	/// <summary>
	/// Update refreshes only the Fps, DrawCall and Ram readouts; Memory keeps the text that was set
	/// when it was chosen.
	/// </summary>
	private TabMenu menu = TabMenu.Fps;

	[Serializable]
	public class InnerTabValue
	{
		public TabMenu menu;
		public GUIOnButtonItemSelected button;
		public TweenPosition mover;

		public float durationIn = .25f;
		public float delayIn;
		public AnimationCurve curveIn = new AnimationCurve (new Keyframe (0f, 0f), new Keyframe (1f, 1f));
		public float durationOut = .25f;
		public float delayOut;
		public AnimationCurve curveOut = new AnimationCurve (new Keyframe (0f, 0f), new Keyframe (1f, 1f));
		public Vector3 hide = new Vector3 (0f, 0f, 0f);
		public Vector3 show = new Vector3 (750f, 0f, 0f);

		public Action<InnerTabValue> onClicked;

		public void Set ()
		{
			// Assigns onClick rather than adding to it, so the button routes only into this tab's
			// handler.
			button.onClick = OnItemClick;
		}

		public void OnItemClick ()
		{
			if (onClicked != null) {
				onClicked (this);
			}
		}

		public void AllowClick (bool _isAllow)
		{
			button.AllowClick (_isAllow);
		}

		public void PlayOnTween (bool _isFadeIn)
		{
			if (_isFadeIn) {
				mover.duration = durationIn;
				mover.delay = delayIn;
				mover.animationCurve = curveIn;
				// Starting from the current position means reversing mid-slide continues from
				// where the tab is, without a jump.
				mover.from = mover.transform.localPosition;
				mover.to = show;
				mover.enabled = true;
				mover.ResetToBeginning ();
			} else {
				mover.duration = durationOut;
				mover.delay = delayOut;
				mover.animationCurve = curveOut;
				mover.from = mover.transform.localPosition;
				mover.to = hide;
				mover.enabled = true;
				mover.ResetToBeginning ();
			}
		}
	}

	public float updateInterval = 0.5f;
	public UILabel titleLabel;
	public UILabel fpsLabel;
	public InnerTabValue[] tabs;

	private int frames; // Frames drawn over the interval
	private float accum; // FPS accumulated over the interval
	private float timeleft; // Left time for current interval
	private bool displayTab = false;

	void Awake ()
	{
		SceneLoader.DontDestroyOnLoad (gameObject);
	}

	// Use this for initialization
	void Start ()
	{
		// The title is the platform name, then the lowercased tab name and a period; for example,
		// Android with Fps gives "Androidfps.".
		titleLabel.text = Application.platform.ToString () + menu.ToString ().ToLower () + ".";
		fpsLabel.text = "none";
		timeleft = updateInterval;
		ResetTabsToStart ();
	}

	// Update is called once per frame
	void Update ()
	{
		if (menu == TabMenu.Fps) {
			timeleft -= Time.deltaTime;
			// Time.timeScale / Time.deltaTime is the frame rate scaled by game speed. Averaging it
			// per frame gives, for frames of 0.02s and 0.04s at scale 1, (50 + 25) / 2 = 37.5.
			accum += Time.timeScale / Time.deltaTime;
			++frames;

			// Interval ended - update GUI text and start new interval
			if (timeleft <= 0.0) {
				// display one fractional digit (F1 format)
				float fps = accum / frames;
				string cacheStr = string.Format ("{0:F1}", fps);
				fpsLabel.text = cacheStr;
				// Thresholds: below 10 is red, 10 up to but not including 30 is yellow, and 30 or
				// above is green.
				if (fps < 10) {
					fpsLabel.color = Color.red;
				} else {
					if (fps < 30) {
						fpsLabel.color = Color.yellow;
					} else {
						fpsLabel.color = Color.green;
					}
				}
				// The interval restarts at full length instead of carrying the overshoot, so each
				// window can run a little past updateInterval.
				timeleft = updateInterval;
				accum = 0.0F;
				frames = 0;
			}
		}
		if (menu == TabMenu.DrawCall) {
			fpsLabel.text = DrawCall.ToString ("#,0");
		}

		if (menu == TabMenu.Ram) {
			fpsLabel.text = "unknow" + "/" + SystemInfo.systemMemorySize;
		}
	}

	public void ShowTabMenu ()
	{
		// A single shared flag toggles the tabs, so every tab slides in the same direction.
		displayTab = !displayTab;
		foreach (InnerTabValue val in tabs) {
			val.PlayOnTween (displayTab);
		}
	}

	private void ResetTabsToStart ()
	{
		foreach (InnerTabValue item in tabs) {
			// Each tab snaps to its hidden position before its clicks are wired, which matches
			// displayTab starting false.
			item.mover.transform.localPosition = item.hide;
			item.Set ();
			item.onClicked = OnTabMenuClick;
			item.AllowClick (true);
		}
	}

	private void OnTabMenuClick (InnerTabValue _menu)
	{
		Debug.Log ("Tab: " + _menu.menu);
		// Clicking the tab already selected changes nothing here. Choosing Fps resets timeleft, so
		// its next reading comes after a full interval.
		if (_menu.menu != menu) {
			menu = _menu.menu;
			if (menu == TabMenu.Fps) {
				titleLabel.text = Application.platform.ToString () + menu.ToString ().ToLower () + ".";
				timeleft = updateInterval;
			}
			if (menu == TabMenu.DrawCall) {
				titleLabel.text = Application.platform.ToString () + " dc.";
				fpsLabel.text = DrawCall.ToString ("#,0");
			}
		
			if (menu == TabMenu.Memory) {
				titleLabel.text = Application.platform.ToString () + menu.ToString ().ToLower () + ".";
				fpsLabel.text = "unknow";
			}
		
			if (menu == TabMenu.Ram) {
				titleLabel.text = Application.platform.ToString () + menu.ToString ().ToLower () + ".";
				fpsLabel.text = "unknow" + "/" + SystemInfo.systemMemorySize;
			}
		}
		// Close is checked separately from the switch above and destroys the whole persistent
		// overlay.
		if (_menu.menu == TabMenu.Close) {
			Destroy (gameObject);
		}
	}

	/// <summary>
	/// Sums the draw calls of every UIPanel in UIPanel.list. With the "#,0" format, 1234 shows as
	/// 1,234 under an English culture.
	/// </summary>
	private int DrawCall
	{
		get {
			int draw = 0;
			foreach (UIPanel panel in UIPanel.list) {
				draw += panel.drawCalls.size;
			}
			return draw;
		}
	}
}
