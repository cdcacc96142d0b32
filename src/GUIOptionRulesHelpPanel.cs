/*
 * Shows a scrollable rules text for one help topic and scales it in and out. FadeIn(rule) sets up
 * the labels, table and scroll view, then after 0.135 s starts the opening scale tween. Once that
 * tween ends, the shared head-disc and main-map buttons are pointed at this panel and clicks are
 * enabled. Closing runs the reverse tween, then OnCloseFinished calls onCloseFinished and
 * whichever follow-up the pressed button queued in onInsideCloseFinished, and destroys the panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GUIOptionRulesHelpPanel : MonoBehaviour {

	public TweenScale widgetScale;
	public GUIScaleValue scaleVal;
	
	public UILabel headRulesLabel;
	public UILabel contentLabel;	
	public UITable mTable;
	
	public UIDragScrollView dragPanel;
		
	public GUIOnMouse2dArea btnOk;
	private GUIPingpongScale okPingpong;

	private UIScrollView mScrollView;
	
	public GameObject helpMainmenuPrefab;
	
	private GUIServiceBackgroundManager myManager;
	private GUIHeadDiscEvent btnHeadDisc;
	private GUIOnBackToMainmap btnMainmap;
	
	private GUIOptionHelpPanel.MenuType currentRule;
	public GUIOptionHelpPanel.MenuType CurrentRule {
		get { return currentRule; }
	}
	
	/// <summary>
	/// True while the scroll view still has vertical momentum; the OK button ignores press and
	/// release then, so a scroll that ends over it does not click it.
	/// </summary>
	private bool isDraging = false;
	public System.Action onStartFinished;
	public System.Action onCloseFinished;
	private System.Action onInsideCloseFinished;
	public string tContentValue;
	
	void Update(){
		
		if(mScrollView != null){
			// Any nonzero vertical momentum counts, including the coasting after the pointer
			// lifts.
			if(Mathf.Abs( mScrollView.currentMomentum.y ) > 0.0f){
				isDraging = true;
			}
			else{
				isDraging = false;
			}
		}
		
	}
	
	string FadeIn(string _msg){
		
		PlayOnTween(true);
		
		return _msg;
	}
	
	public void FadeIn(GUIOptionHelpPanel.MenuType _rule = GUIOptionHelpPanel.MenuType.Battle_Rules){
		
		currentRule = _rule;
		
		SetValueOnStart();
	}
	
	public void FadeOut(){
		AllowClick(false);
	
		PlayOnTween(false);
	}
	
	void OnHeadDiscButtonClick(){
		GameObject pref = helpMainmenuPrefab;
		// Rebuilds the help menu beside this panel on the same layer and queues its FadeBack to
		// run after this panel has closed.
		GUIOptionHelpPanel helpMain = FunctionBeta.CreatePrefab<GUIOptionHelpPanel>(pref, transform.parent);
		NGUITools.SetLayer(helpMain.gameObject, gameObject.layer);
		
		onInsideCloseFinished = delegate() { helpMain.FadeBack(); };
		
		FadeOut();	
	}
	void OnMainmapButtonClick(){
		
		// Unhooks the shared map button, so further presses do nothing while this panel closes.
		btnMainmap.onClick = null;
		
		onInsideCloseFinished = delegate() { myManager.OptionMainPanel.FadeOut(); };
	
		FadeOut();	
	}
	
	public void AllowClick(bool _isAllow){
		// Unity reports a destroyed component as null, so calls arriving after DestroyObject
		// return here; btnOk is used without a null check and must be assigned.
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
						
		// The table stays disabled and the widget sits at its start scale until the opening tween
		// runs.
		mTable.enabled = false;		
		widgetScale.transform.localScale = scaleVal.start;
		
		mScrollView = NGUITools.FindInParents<UIScrollView>(mTable.gameObject);
		
		SetValueHeadTextOnRuleType(currentRule);
		contentLabel.text = tContentValue.ToUpper();		
		
		dragPanel.scrollView = mScrollView;
		
		mTable.repositionNow = true;
    	mTable.Reposition();
		
		SetValueOnContactUsButton();		
		transform.gameObject.SetActive(true);
		
		StartCoroutine( WaitForDataStreaming(0.135f) );	
	}
	void SetValueHeadTextOnRuleType(GUIOptionHelpPanel.MenuType _rule){
		headRulesLabel.text = FunctionBeta.ReplaceUnderLine( _rule.ToString() ).ToUpper();
	}
	
	IEnumerator WaitForTableRepositionFinished(System.Action _callback){
		yield return new WaitForEndOfFrame();
		mTable.enabled = true;		
		mTable.Reposition();
		
		mTable.onReposition = delegate() {
			_callback();
		};
	}
	IEnumerator WaitForDataStreaming(float _time){
		yield return new WaitForSeconds(_time);
		
		FadeIn("True Fade");
	}
	
	void SetValueOnContactUsButton(){
		UISprite btnSprite = btnOk.GetComponent<UISprite>();
		
		if(okPingpong == null){
			okPingpong = btnOk.GetComponent<GUIPingpongScale>();
		}
		
		btnOk.onMouseDownInArea = delegate() { 
			if(!isDraging){
				btnSprite.color = Color.gray; 
			}
		};
		btnOk.onMouseDownOutSideArea = delegate() { 
			if(!isDraging){
				btnSprite.color = Color.white; 
			}
		};
		btnOk.onMouseUp = delegate() { 
			if(!isDraging){
				btnSprite.color = Color.white; 
			}
		};
		btnOk.onMouseUpInArea = delegate() { 
			if(!isDraging){
				OnOkButtonClick(); 
			}
		};
	}
	
	void PlayOnTween(bool _isFadeIn){
		if(_isFadeIn){
			PlayScaleOnTween( true, OnStartFinished );
		}
		else{
			PlayScaleOnTween( false, OnCloseFinished );
		}
	}
	
	void PlaySlotOnTween(bool _isFadeIn){
		
	}
	
	void PlayScaleOnTween(bool _isFadeIn, System.Action _callback = null){
		
		// Clearing first keeps only this call's callback, so the fade-in handler does not run
		// again when the fade-out tween ends.
		if( widgetScale.onFinished.Count > 0){
			widgetScale.onFinished.Clear();	
		}
		
		EventDelegate.Callback callback = delegate() {
			if(_callback != null){
				_callback();	
			}
		};
		
		if(_isFadeIn){ 
			widgetScale.enabled = true;						
			
			widgetScale.duration = scaleVal.durationIn;
			widgetScale.delay = scaleVal.delayIn;
			widgetScale.animationCurve = scaleVal.curveIn;
			
			widgetScale.from = scaleVal.start;
			widgetScale.to = scaleVal.end;			
			
			// ResetToBeginning restarts the tween from its from value with the settings just
			// applied.
			widgetScale.ResetToBeginning();
		}
		else{
			widgetScale.enabled = true;						
			
			widgetScale.duration = scaleVal.durationOut;
			widgetScale.delay = scaleVal.delayOut;
			widgetScale.animationCurve = scaleVal.curveOut;
			
			widgetScale.from = scaleVal.end;
			widgetScale.to = scaleVal.start;			
			
			widgetScale.ResetToBeginning();
		}
		
		widgetScale.AddOnFinished(callback);
	}
	void OnStartFinished(){
		StartCoroutine( FFPS_Finished() );		
	}
	IEnumerator FFPS_Finished() {		
		// Runs at the end of the frame in which the tween finished; only then are the shared
		// buttons pointed at this panel and clicks enabled.
		yield return new WaitForEndOfFrame();
		
		mScrollView.UpdateScrollbars(true);
		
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
		
		DestroyObject(this.gameObject);
	}
	
	void OnOkButtonClick() {
		// Clicks are blocked at once, and the help menu is built only after the OK button's
		// ping-pong scale finishes.
		AllowClick(false);
		myManager.GUIMainSound.OkPlaySound(true);
		okPingpong.Begin();
		okPingpong.onFinished = delegate() {
			GameObject pref = helpMainmenuPrefab;
			GUIOptionHelpPanel helpMain = FunctionBeta.CreatePrefab<GUIOptionHelpPanel>(pref, transform.parent);
			NGUITools.SetLayer(helpMain.gameObject, gameObject.layer);
			
			onInsideCloseFinished = delegate() { helpMain.FadeBack(); };
			
			FadeOut();
		};
	}
}
