using UnityEngine;
using System.Collections;

/// <summary>
/// Option page listing the help topics; a topic opens the rules panel, which comes back here.
/// </summary>
public class GUIOptionHelpPanel : MonoBehaviour {
	/// <summary>
	/// The help pages; each opens the rules panel with its own text.
	/// </summary>
	public enum MenuType
	{
		Battle_Rules
	}

	public TweenScale widgetScale;
	public GUIScaleValue scaleVal = new GUIScaleValue();

	/// <summary>
	/// One button per MenuType, in its order.
	/// </summary>
	public GUIOnMouse2dArea[] menuButtons;
	public GameObject rulesPanelPrefab;

	public GameObject mainmenuPrefab;

	private GUIServiceBackgroundManager myManager;
	private GUIHeadDiscEvent btnHeadDisc;
	private GUIHeadTitleBarMainPanel headTitle;
	private GUIOnBackToMainmap btnMainmap;

	public System.Action onStartFinished;
	public System.Action onCloseFinished;
	private System.Action onInsideCloseFinished;

	string FadeIn(string _msg){
		headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Help_, false);
		PlayScaleOnTween(true, OnStartFinished);
		return _msg;
	}

	public void FadeIn(){
		SetValueOnStart();
	}

	public void FadeBack(){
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

		foreach(GUIOnMouse2dArea button in menuButtons){
			button.AllowClick(_isAllow);
		}
	}

	void SetValueOnStart(){
		myManager = Singleton<GUIServiceBackgroundManager>.Instance;

		btnHeadDisc = myManager.HeadDiscButton;
		btnMainmap = myManager.MainmapButton;
		headTitle = myManager.CreateHeadTitlebar();

		widgetScale.transform.localScale = scaleVal.start;

		for(int i = 0; i < menuButtons.Length; i++){
			MenuType type = (MenuType)i;
			menuButtons[i].onMouseUpInArea = delegate() { OnMenuClick(type); };
		}

		transform.gameObject.SetActive(true);

		StartCoroutine( WaitForDataStreaming(0.135f) );
	}

	IEnumerator WaitForDataStreaming(float _time){
		yield return new WaitForSeconds(_time);

		FadeIn("help");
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
	/// The topic's text is the localized value keyed by its lower-case name.
	/// </summary>
	void OnMenuClick(MenuType _type){
		AllowClick(false);
		myManager.GUIMainSound.OkPlaySound(true);

		GUIOptionRulesHelpPanel rules = FunctionBeta.CreatePrefab<GUIOptionRulesHelpPanel>(rulesPanelPrefab, transform.parent);
		NGUITools.SetLayer(rules.gameObject, gameObject.layer);
		rules.tContentValue = Localization.Get(_type.ToString().ToLower());

		onInsideCloseFinished = delegate() { rules.FadeIn(_type); };

		FadeOut();
	}
}
