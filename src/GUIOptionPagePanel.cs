using UnityEngine;
using System.Collections;

/// <summary>
/// A page of the option menu: it scales in under its head title; back returns to the option
/// menu and the main-map button closes the option screen, each once the page has scaled out.
/// </summary>
public abstract class GUIOptionPagePanel : GUIBaseFadePanel {

	public TweenScale widgetScale;
	public GUIScaleValue scaleVal = new GUIScaleValue();

	public GameObject mainmenuPrefab;

	protected override string FadeIn(string _msg){
		headTitle.FadeIn(TitleType, false);
		PlayScaleOnTween(true, OnStartFinished);
		return _msg;
	}

	public void FadeIn(){
		SetValueOnStart();
	}

	public void FadeOut(){
		AllowClick(false);

		if(headTitle != null){
			headTitle.FadeOut();
		}

		PlayScaleOnTween(false, OnCloseFinished);
	}

	/// <summary>
	/// Back returns to the option menu once this page has closed.
	/// </summary>
	protected override void OnHeadDiscButtonClick(){
		btnHeadDisc.onClick = null;

		GUIOptionMenuPanel mainMenu = FunctionBeta.CreatePrefab<GUIOptionMenuPanel>(mainmenuPrefab, transform.parent);
		NGUITools.SetLayer(mainMenu.gameObject, gameObject.layer);
		onInsideCloseFinished = delegate() { mainMenu.FadeBack(); };

		FadeOut();
	}

	protected override void OnMainmapButtonClick(){
		btnMainmap.onClick = null;

		onInsideCloseFinished = delegate() { myManager.OptionMainPanel.FadeOut(); };

		FadeOut();
	}

	public override void AllowClick(bool _isAllow){
		if(this == null){
			return;
		}

		if(btnHeadDisc != null){
			btnHeadDisc.AllowClick(_isAllow);
		}
		if(btnMainmap != null){
			btnMainmap.AllowClick(_isAllow);
		}

		AllowPageClick(_isAllow);
	}

	protected override void SetValueOnStart(){
		base.SetValueOnStart();

		widgetScale.transform.localScale = scaleVal.start;

		SetPageOnStart();

		transform.gameObject.SetActive(true);

		StartCoroutine( WaitForDataStreaming(0.135f) );
	}

	protected override IEnumerator WaitForDataStreaming(float _time){
		yield return new WaitForSeconds(_time);

		FadeIn("option page");
	}

	protected override void PlayScaleOnTween(bool _isFadeIn, System.Action _callback = null){
		if(widgetScale.onFinished.Count > 0){
			widgetScale.onFinished.Clear();
		}

		EventDelegate.Callback callback = delegate() {
			_callback();
		};

		widgetScale.enabled = true;
		widgetScale.duration = _isFadeIn ? scaleVal.durationIn : scaleVal.durationOut;
		widgetScale.delay = _isFadeIn ? scaleVal.delayIn : scaleVal.delayOut;
		widgetScale.animationCurve = _isFadeIn ? scaleVal.curveIn : scaleVal.curveOut;
		widgetScale.from = _isFadeIn ? scaleVal.start : scaleVal.end;
		widgetScale.to = _isFadeIn ? scaleVal.end : scaleVal.start;
		widgetScale.ResetToBeginning();
		widgetScale.AddOnFinished(callback);
	}

	protected override void OnStartFinished(){
		StartCoroutine( FFPS_Finished() );
	}

	protected override IEnumerator FFPS_Finished() {
		yield return new WaitForEndOfFrame();

		btnHeadDisc.onClick = OnHeadDiscButtonClick;
		btnMainmap.onClick = OnMainmapButtonClick;

		if(onStartFinished != null){
			onStartFinished();
		}

		AllowClick(true);
	}

	protected override void OnCloseFinished(){
		if(onCloseFinished != null){
			onCloseFinished();
		}
		if(onInsideCloseFinished != null){
			onInsideCloseFinished();
		}

		Destroy(gameObject);
	}

	/// <summary>
	/// On an error, OK sends the request again and Cancel only gives the clicks back.
	/// </summary>
	protected void ShowRetryPopup(string _error, System.Action _retry){
		PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1);
		msg.HeaderLabel = _error;
		msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
		msg.onSelected = delegate(bool ok) {
			msg.onClosed = delegate() {
				if(ok){
					_retry();
				}
				else{
					AllowClick(true);
				}
			};
		};
	}

	protected abstract GUIHeadTitleBarMainPanel.PanelType TitleType { get; }

	/// <summary>
	/// Fills the page's own fields and wires its buttons, before the page is shown.
	/// </summary>
	protected abstract void SetPageOnStart();

	/// <summary>
	/// Allows or blocks the page's own buttons, after the head-disc and main-map buttons.
	/// </summary>
	protected abstract void AllowPageClick(bool _isAllow);
}
