/*
 * Hosts the sound settings screen inside the option menu. FadeIn starts set-up, which takes the
 * shared head-disc and main-map buttons and creates a title bar. After a zero-second wait it fades
 * the title in and spawns a SoundSettingManager under this object, whose start and close callbacks
 * drive the rest. When the manager closes, the option main menu is rebuilt if the option main
 * panel still exists, clicks are blocked, the title fades out, and the panel calls its callbacks
 * and destroys itself.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GUIOptionSoundSettingPanel : MonoBehaviour {
	public GameObject mainmenuPrefab;
	
	private GameObject soundManagerObj;
	
	private GUIServiceBackgroundManager myManager;
	private SoundSettingManager soundManager;
	
	private GUIHeadDiscEvent btnHeadDisc;
	private GUIHeadTitleBarMainPanel headTitle;
	private GUIOnBackToMainmap btnMainmap;
	
	public System.Action onStartFinished;
	public System.Action onCloseFinished;
	private System.Action onInsideCloseFinished;
	
	/// <summary>
	/// Set by the map button so the close path skips fading back the rebuilt main menu; that menu
	/// is still created.
	/// </summary>
	private bool isMainMapClick = false;
	
	string FadeIn(string _msg){
		
		headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Sound);
		
		soundManagerObj = SoundSettingManager.CreateSoundSettingManager(gameObject, LayerMask.LayerToName(gameObject.layer), false, false);
		
		soundManager = soundManagerObj.GetComponent<SoundSettingManager>();
		
		soundManager.OnStartFinished = delegate() {
			StartCoroutine(OnStartFinished());
		};
		
		soundManager.OnCloseFinished = delegate() {
			
			if(myManager.OptionMainPanel != null){
				GameObject pref = mainmenuPrefab;
				GUIOptionMenuPanel mainMenu = FunctionBeta.CreatePrefab<GUIOptionMenuPanel>(pref, transform.parent);
				NGUITools.SetLayer(mainMenu.gameObject, gameObject.layer);
				
				if(!isMainMapClick){
					onInsideCloseFinished = delegate() { mainMenu.FadeBack(); };
				}
			}
			
			
			AllowClick(false);
			
			if(headTitle != null){
				headTitle.FadeOut();
			}
			
			OnCloseFinished();
		};
				
		return _msg;
	}
	
	public void FadeIn(){
		
		SetValueOnStart();
	}
	
	public void FadeOut(){
		AllowClick(false);
		
		soundManager.FadeOut();
		
		if(headTitle != null){
			headTitle.FadeOut();
		}
	}
	
	void OnHeadDiscButtonClick(){
		FadeOut();
	}
	void OnMainmapButtonClick(){
		isMainMapClick = true;
		
		btnMainmap.onClick = null;
		
		// The null check runs when the close finishes, not when the button is pressed.
		onInsideCloseFinished = delegate() { if(myManager.OptionMainPanel != null) myManager.OptionMainPanel.FadeOut(); };
	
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
	}
	
	void SetValueOnStart(){
		myManager = Singleton<GUIServiceBackgroundManager>.Instance;
		
		btnHeadDisc = myManager.HeadDiscButton;
		btnMainmap = myManager.MainmapButton;
		headTitle = myManager.CreateHeadTitlebar();
		transform.gameObject.SetActive(true);
		
		StartCoroutine( WaitForDataStreaming(0f) );	
	}
	
	IEnumerator WaitForDataStreaming(float _time){
		yield return new WaitForSeconds(_time);
		
		FadeIn("True Fade");
	}
	
	IEnumerator OnStartFinished() {		
		yield return new WaitForEndOfFrame();
		
		// Buttons are pointed at this panel only after the sound manager reports that it has
		// opened.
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
}
