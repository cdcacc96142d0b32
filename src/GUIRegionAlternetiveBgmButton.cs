/*
 * A round music button lets the player preview a region's alternative background music. Setup
 * picks the saved track or the first owned one, and the bar beside the disc raises onClicked with
 * false. A press on the disc shrinks it, and the release springs it back before raising onClicked
 * with true. Partway through that scale tween, the play and stop icons swap.
 * PlayMusicVolumeOnTween fades the sample in over the main sound or fades it out, and both the
 * disc and volume tweens replace any earlier finish callbacks before they restart. The
 * single-argument SetValueAlternetiveBgmButton must run first, since it caches the audio source
 * and tween the fades rely on.
 */
using UnityEngine;
using System.Collections;

public class GUIRegionAlternetiveBgmButton : MonoBehaviour,GUIIButton {
	
	public TweenScale mainScaler;
	public TweenScale discScaler;
	public GUIPingpongScaleValue mainScaleVal;

	[System.Serializable]
	public class InnerDiscScaleValue{
		public InnerDiscClicikAnimScale click;
		public InnerDiscAnimScale down;
		public InnerDiscAnimScale up;
		public Vector3 from = new Vector3(1,1,1);
		public Vector3 to = new Vector3(0.85f,0.85f,0.85f);
	}

	[System.Serializable]
	public class InnerDiscClicikAnimScale{
		public float delay;
		public float duration = 0.25f;
	}
	
	[System.Serializable]
	public class InnerDiscAnimScale{
		public float delay;
		public float duration = 0.15f;
		public AnimationCurve curve = new AnimationCurve(
			new Keyframe[] {
				new Keyframe(0f, 0f, 5.039416f, 5.039416f),
				new Keyframe(0.1484211f, 0.5983321f, 2.523661f, 2.523661f),
				new Keyframe(0.4996527f, 1.001111f, 0.03391936f, 0.03391936f),
				new Keyframe(0.850255f, 0.6018966f, -2.551079f, -2.551079f),
				new Keyframe(1f, 0f, -5.472498f, -5.472498f)
			});
	}
	
	public GUIRegionAlternetiveBgmButton.InnerDiscScaleValue discScaleVal;


	public GUIAlphaValue volumeVal;

	public UILabel musicNameLabel;

	public Transform playImage;
	public Transform stopImage;

	public GUIOnButtonItemSelected btnBar;

	private AudioSource mAudio;
	private TweenVolume mAuditor;
	private AlternativeBgm mItem;

	/// <summary>
	/// Input only counts while isAllowClick is true, and a release clears it until the drag-out
	/// path or a caller allows clicking again.
	/// </summary>
	private bool isAllowClick = false;
	private bool isDragOver = false;
	private bool isPressed = false;
	private bool isPlaying = false;
	/// <summary>
	/// Time.time when the current press began, used on release to tell a hold from a quick tap.
	/// </summary>
	private float pressedTimes = 0f;
	private bool isInitailzed = false;
	private bool isLocked = false;

	public System.Action<bool,GUIRegionAlternetiveBgmButton> onClicked;

	/// <summary>
	/// The fraction of the disc tween, halved before use, at which the play and stop icons swap.
	/// </summary>
	[Range(0,1.0f)]
	public float changePercent = 0.5f;

	/// <summary>
	/// A non-empty saved selection is matched by Resource, and if several items match, the last one
	/// wins. isInitailzed is still false during this call, so the chosen item is not written back
	/// to Player.
	/// </summary>
	public void SetValueAlternetiveBgmButton(Region _region){
		System.Collections.Generic.List<AlternativeBgm> tmlist = DynamicSingleton<DataManager>.Instance.Inventory.FindAlternativeBgmByRegion(_region);
		string solt = Player.GetSelectedAlternativeBgm(_region);
		if (string.IsNullOrEmpty(solt)){
			if (tmlist != null && tmlist.Count > 0){
				SetValueAlternetiveBgmButton(_region, tmlist[0]);
			}
			else{
				musicNameLabel.text = "NOT FOUND.....";
			}
		}
		else{
			foreach (AlternativeBgm abgm in tmlist){
				if (abgm.Resource.Equals(solt)){
					SetValueAlternetiveBgmButton(_region,abgm);
				}
			}
		}
		
		// Legacy Component.audio gives the AudioSource on this GameObject, and the volume tween is
		// taken from that same object.
		if(mAudio == null){
			mAudio = audio;
		}
		if(mAuditor == null){
			mAuditor = mAudio.gameObject.GetComponent<TweenVolume>();
		}
		btnBar.onClick = OnBarClick;
		isInitailzed = true;
	}

	/// <summary>
	/// After initialization, each change of track is saved as the region's selection.
	/// </summary>
	public void SetValueAlternetiveBgmButton(Region _region,AlternativeBgm _item){
		mItem = _item;
		musicNameLabel.text = _item.Name;
		if(isInitailzed){
			Player.SetSelectedAlternativeBgm(_region,_item.Resource);
		}
	}

	/// <summary>
	/// A lock overrides the requested value, but Lock and UnLocked only take effect at the next
	/// AllowClick call.
	/// </summary>
	public void AllowClick(bool _isAllow){
		if (isLocked){
			isAllowClick = false;
			btnBar.AllowClick(false);
		}
		else{
			isAllowClick = _isAllow;
			btnBar.AllowClick(_isAllow);
		}
	}

	/// <summary>
	/// Releasing the press blocks further clicks at once, so a second tap cannot start overlapping
	/// tweens.
	/// </summary>
	private void OnPress(bool _isPress){
		if (!isAllowClick) 
			return;
		isPressed = _isPress;
		if (_isPress) {
			pressedTimes = Time.time;
			isDragOver = true;
			playDiscDownOnTween();
		}
		else{
			AllowClick(false);
			float period = Time.time - pressedTimes;
			// Example: with down.duration 0.15, a 0.3 s hold while still over the disc springs it
			// back and then clicks. If the pointer was dragged off, clicking is simply re-enabled.
			if(period >= discScaleVal.down.duration){				
				if(isDragOver){
					playDiscUpOnTween(()=>{
						OnItemClick(true);
					});
					StartCoroutine(VerifyDiscScaling(this.changePercent / 2f));
				}
				else{
					AllowClick(true);
				}
			}
			else{
				// A tap shorter than the down tween runs a shortened shrink followed by the
				// spring-back.
				StartCoroutine(PlayDiscScaleOnTweening(()=>{
					OnItemClick(true);
				}));
			}
			pressedTimes = 0;
		}
	}

	/// <summary>
	/// These handlers only run while pressed, and they shrink or restore the disc as the pointer
	/// leaves or returns.
	/// </summary>
	private void OnDragOut(){
		if (isPressed) {
			isDragOver = false;
			playDiscUpOnTween();
		}
	}
	
	private void OnDragOver(){
		if (isPressed) {
			isDragOver = true;
			playDiscDownOnTween();
		}
	}

	/// <summary>
	/// Select, CancelSelected and IsOnSelecting carry no selection state for this button.
	/// </summary>
	public void Select(){
	}
	
	public void CancelSelected(){
	}
	
	public void Lock(){
		isLocked = true;
	}
	
	public void UnLocked(){
		isLocked = false;
	}

	public bool IsLocked{
		get{
			return isLocked;
		}
	}

	public bool IsOnSelecting{
		get{
			return false;
		}
	}


	private void OnItemClick(bool _onDisc){
		if(onClicked != null){
			onClicked(_onDisc,this);
		}
	}

	private void OnBarClick(){
		if(onClicked != null){				
			onClicked(false,this);
		}
	}

	/// <summary>
	/// Fading in ducks the main sound first and delays the start by that tween's delay. It then
	/// loads the sample clip of _item, or of the current item when _item is null.
	/// </summary>
	public void PlayMusicVolumeOnTween(AlternativeBgm _item,bool _isFadeIn,System.Action _callback = null){
		if(mAuditor.onFinished.Count>0){
			mAuditor.onFinished.Clear();
		}

		EventDelegate.Callback callback = () => {
			if(_callback != null){
				_callback();
			}
			// After a fade-out, the caller's callback runs first and the unused assets are
			// released after it.
			if (!_isFadeIn) {
				Resources.UnloadUnusedAssets();
			}
		};
		if(_isFadeIn){
			TweenVolume tvolume = Singleton<GUIServiceBackgroundManager>.Instance.SleepMainSound(0.25f,0f);
			mAuditor.duration = volumeVal.durationIn;
			mAuditor.delay = volumeVal.delayIn + tvolume.delay;
			mAuditor.animationCurve = volumeVal.curveIn;
			mAuditor.from = volumeVal.start;
			mAuditor.to = SoundSettingManager.MusicVolume;
			mAuditor.enabled = true;
			mAuditor.ResetToBeginning();

			AlternativeBgm item = _item!=null?_item:mItem;
			mAudio.clip = item.LoadSampleBgm();

			if(mAudio.enabled){
				mAudio.Play();
			}
		}
		else{
			Singleton<GUIServiceBackgroundManager>.Instance.WakeUpMainSound(0.25f,volumeVal.delayOut);
			mAuditor.duration = volumeVal.durationOut;
			mAuditor.delay = volumeVal.delayOut;
			mAuditor.animationCurve = volumeVal.curveOut;
			mAuditor.from = SoundSettingManager.MusicVolume;
			mAuditor.to = volumeVal.start;
			mAuditor.enabled = true;
			mAuditor.ResetToBeginning();
			mAuditor.SetOnFinished(callback);
		}
		mAuditor.SetOnFinished(callback);
	}

	private IEnumerator PlayDiscScaleOnTweening(System.Action _callback = null){
		if(discScaler.onFinished.Count>0){
			discScaler.onFinished.Clear();
		}
		// The shrink only covers the part the down tween had already reached. Example:
		// click.duration 0.25 and factor 0.4 give 0.125 × 0.4 = 0.05 s, and a factor outside (0,1)
		// gives 0 s.
		float factor = discScaler.tweenFactor>0 && discScaler.tweenFactor<1?discScaler.tweenFactor:0;
		discScaler.duration = discScaleVal.click.duration / 2 * factor;
		discScaler.delay = discScaleVal.click.delay;
		discScaler.animationCurve = discScaleVal.down.curve;
		discScaler.from = discScaler.transform.localScale;
		discScaler.to = discScaleVal.to;
		discScaler.enabled = true;
		discScaler.ResetToBeginning();

		// For a changePercent up to 0.5, the icon swap is checked during the shrink, and for a
		// larger one during the spring-back. The default of 0.5 gives a threshold of 0.25.
		if (changePercent <= 0.5f) {
			StartCoroutine (VerifyDiscScaling (changePercent / 2));
		}
		
		
		bool mFinish = false;
		// The loop polls once per frame until the shrink reaches its end.
		while(!mFinish){
			if(discScaler.tweenFactor>=1f){
				mFinish=true;
			}
			yield return null;
		}
		playDiscUpOnTween(_callback);
		
		if (changePercent > 0.5f) {
			StartCoroutine (VerifyDiscScaling (changePercent / 2));
		}
	}

	private void playDiscUpOnTween(System.Action _callback = null){
		if(discScaler.onFinished.Count>0){
			discScaler.onFinished.Clear();
		}

		EventDelegate.Callback callback = () => {
			if(_callback != null){
				_callback();
			}
		};

		discScaler.duration = discScaleVal.up.duration;
		discScaler.delay = discScaleVal.up.delay;
		discScaler.animationCurve = discScaleVal.up.curve;
		// Both disc tweens start from the current scale, so a reversal partway through carries on
		// without a jump.
		discScaler.from = discScaler.transform.localScale;
		discScaler.to = discScaleVal.from;
		discScaler.enabled = true;
		discScaler.ResetToBeginning();
		discScaler.SetOnFinished(callback);
	}

	private void playDiscDownOnTween(System.Action _callback = null){
		if(discScaler.onFinished.Count>0){
			discScaler.onFinished.Clear();
		}
		EventDelegate.Callback callback = () => {
			if(_callback != null){
				_callback();
			}
		};
		discScaler.duration = discScaleVal.down.duration;
		discScaler.delay = discScaleVal.down.delay;
		discScaler.animationCurve = discScaleVal.down.curve;
		discScaler.from = discScaler.transform.localScale;
		discScaler.to = discScaleVal.to;
		discScaler.enabled = true;
		discScaler.ResetToBeginning();
		discScaler.SetOnFinished(callback);
	}

	public void PlayMainScaleOnTween(System.Action _callback = null){
		if(mainScaler.onFinished.Count>0){
			mainScaler.onFinished.Clear();
		}
		
		EventDelegate.Callback callback = () => {
			if(_callback != null){
				_callback();
			}
		};
		mainScaler.duration = mainScaleVal.duration;
		mainScaler.delay = mainScaleVal.delay;
		mainScaler.animationCurve = mainScaleVal.curve;
		mainScaler.from = mainScaleVal.from;
		mainScaler.to = mainScaleVal.to;
		mainScaler.enabled = true;
		mainScaler.ResetToBeginning();
		mainScaler.SetOnFinished(callback);
	}

	/// <summary>
	/// IsPlaying toggles once the tween reaches _percent, or once the tween is disabled first.
	/// </summary>
	IEnumerator VerifyDiscScaling(float _percent){
		bool mFinish = false;
		while(discScaler.enabled && !mFinish){
			if(discScaler.tweenFactor>=_percent){
				mFinish=true;
			}
			yield return null;
		}
		IsPlaying = !IsPlaying;
	}

	public bool IsPlaying{
		get{
			return isPlaying;
		}
		set{
			isPlaying = value;
			// The stop image shows while playing and the play image shows while stopped.
			stopImage.gameObject.SetActive(isPlaying);
			playImage.gameObject.SetActive(!isPlaying);
		}
	}

	public AlternativeBgm Item{
		get{
			return mItem;
		}
	}
}
