using UnityEngine;
using System.Collections;

/// <summary>
/// Option page for changing the player's name: the new name is sent to the server and shown on
/// the status bar once accepted.
/// </summary>
public class GUIOptionEditNamePanel : MonoBehaviour {

	public TweenScale widgetScale;
	public GUIScaleValue scaleVal = new GUIScaleValue();

	public UIInput nameInput;
	public GUIOnMouse2dArea btnOk;

	public GameObject mainmenuPrefab;

	private GUIServiceBackgroundManager myManager;
	private GUIHeadDiscEvent btnHeadDisc;
	private GUIHeadTitleBarMainPanel headTitle;
	private GUIOnBackToMainmap btnMainmap;

	public System.Action onStartFinished;
	public System.Action onCloseFinished;
	private System.Action onInsideCloseFinished;

	string FadeIn(string _msg){
		headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Edit_Name, false);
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
	void OnHeadDiscButtonClick(){
		btnHeadDisc.onClick = null;

		GUIOptionMenuPanel mainMenu = FunctionBeta.CreatePrefab<GUIOptionMenuPanel>(mainmenuPrefab, transform.parent);
		NGUITools.SetLayer(mainMenu.gameObject, gameObject.layer);
		onInsideCloseFinished = delegate() { mainMenu.FadeBack(); };

		FadeOut();
	}

	void OnMainmapButtonClick(){
		btnMainmap.onClick = null;

		onInsideCloseFinished = delegate() { myManager.OptionMainPanel.FadeOut(); };

		FadeOut();
	}

	public void AllowClick(bool _isAllow){
		if(this == null){
			return;
		}

		if(btnHeadDisc != null){
			btnHeadDisc.AllowClick(_isAllow);
		}
		if(btnMainmap != null){
			btnMainmap.AllowClick(_isAllow);
		}

		btnOk.AllowClick(_isAllow);
	}

	void SetValueOnStart(){
		myManager = Singleton<GUIServiceBackgroundManager>.Instance;

		btnHeadDisc = myManager.HeadDiscButton;
		btnMainmap = myManager.MainmapButton;
		headTitle = myManager.CreateHeadTitlebar();

		widgetScale.transform.localScale = scaleVal.start;

		nameInput.value = Player.Instance.Username;
		btnOk.onMouseUpInArea = OnOkButtonClick;

		transform.gameObject.SetActive(true);

		StartCoroutine( WaitForDataStreaming(0.135f) );
	}

	IEnumerator WaitForDataStreaming(float _time){
		yield return new WaitForSeconds(_time);

		FadeIn("edit name");
	}

	void PlayScaleOnTween(bool _isFadeIn, System.Action _callback){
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

	void OnStartFinished(){
		StartCoroutine( FFPS_Finished() );
	}

	IEnumerator FFPS_Finished() {
		yield return new WaitForEndOfFrame();

		btnHeadDisc.onClick = OnHeadDiscButtonClick;
		btnMainmap.onClick = OnMainmapButtonClick;

		if(onStartFinished != null){
			onStartFinished();
		}

		AllowClick(true);
	}

	void OnCloseFinished(){
		if(onCloseFinished != null){
			onCloseFinished();
		}
		if(onInsideCloseFinished != null){
			onInsideCloseFinished();
		}

		Destroy(gameObject);
	}

	/// <summary>
	/// An empty name, or the current one, only returns to the option menu.
	/// </summary>
	void OnOkButtonClick(){
		AllowClick(false);
		myManager.GUIMainSound.OkPlaySound(true);

		string name = nameInput.value.Trim();
		if(name.Length == 0 || name == Player.Instance.Username){
			OnHeadDiscButtonClick();
			return;
		}

		RequestUpdateUsername(name);
	}

	void RequestUpdateUsername(string _name){
		GUIEvolutionLoading loadBox = myManager.CreateLoadingBox();
		loadBox.FadeIn(float.MaxValue, false, null);

		GameServiceFactory.Get().UpdateUsername(_name, delegate(string error) {
			loadBox.FadeOut();

			if(error != null){
				ShowRetryPopup(error, delegate() { RequestUpdateUsername(_name); });
			}
			else{
				myManager.PlayerStatusBar.Username = _name;
				OnHeadDiscButtonClick();
			}
		});
	}

	/// <summary>
	/// On an error, OK sends the request again and Cancel only gives the clicks back.
	/// </summary>
	void ShowRetryPopup(string _error, System.Action _retry){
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
}
