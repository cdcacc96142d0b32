/*
 * Shows the developers credits panel. SetValueOnStart gets the shared header and buttons from the
 * singleton manager, builds one display per inspector group in the table and, after a short delay,
 * scales the widget in. When the scale finishes, FFPS_Finished hooks the shared buttons and
 * enables clicks. OK, head disc or main map run FadeOut, which scales the widget out and fades the
 * header; when that finishes, the callbacks run and the panel is destroyed. isDraging is refreshed
 * each frame from scroll momentum and stops the OK button reacting during a scroll.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GUIOptionDevelopersPanel : MonoBehaviour
{
	#region Property on Inspector
	public TweenScale				widgetScale;
	public GUIScaleValue			scaleVal;
	
	public UITable					mTable;
	public UIDragScrollView			dragPanel;
	
	public GUIOnMouse2dArea			btnOk;
	
	private GUIPingpongScale		okPingpong;
	private UIScrollView			mScrollView;
	
	public GameObject				displayPrefab;
	private GUIOptionDevelopersDisplay[]	displayItems;
	
	public GameObject				mainmenuPrefab;
	
	private GUIServiceBackgroundManager	myManager;
	private GUIHeadDiscEvent			btnHeadDisc;
	private GUIHeadTitleBarMainPanel	headTitle;
	private GUIOnBackToMainmap			btnMainmap;
	
	private bool isDraging;

	public Action	onStartFinished;
	public Action	onCloseFinished;
	
	private Action	onInsideCloseFinished;
	
	//define in inspector
	public InnerDevTest[] tGroups;
	
	[Serializable]
	public class InnerDevTest
	{
		public string			group;
		public List<string>	devsName;
	}
	#endregion
	
	#region Function Normal
	private void Update()
	{
		if (mScrollView != null)
		{
			// Any nonzero vertical momentum counts as dragging, including the coast after release.
			if (Mathf.Abs(mScrollView.currentMomentum.y) > 0f)
			{
				isDraging = true;
			}
			else
			{
				isDraging = false;
			}
		}
	}

	#region Function
	private string FadeIn(string _msg)
	{
		headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Developed, true);
		PlayOnTween(true);
		return _msg;
	}
	#endregion

	public void FadeIn()
	{
		SetValueOnStart();
	}

	public void FadeOut()
	{
		AllowClick(false);
		PlayOnTween(false);
		
		if (headTitle != null)
		{
			headTitle.FadeOut();
		}
	}

	//Event Handler
	private void OnHeadDiscButtonClick()
	{
		if (myManager.OptionMainPanel != null)
		{
			GUIOptionMenuPanel mainMenu = FunctionBeta.CreatePrefab<GUIOptionMenuPanel>(mainmenuPrefab, transform.parent);
			NGUITools.SetLayer(mainMenu.gameObject, this.gameObject.layer);
			// Unlike the main-map path, the menu fades back at once instead of after the close.
			mainMenu.FadeBack();
		}
		
		this.FadeOut();
	}
	
	private void OnMainmapButtonClick()
	{
		btnMainmap.onClick = null;
		
		// Deferred so the main panel fades out only after this panel has finished closing.
		onInsideCloseFinished = () => { if (myManager.OptionMainPanel != null) myManager.OptionMainPanel.FadeOut(); };
		
		this.FadeOut();
	}
	
	public void AllowClick(bool _isAllow)
	{
		if (this == null) return;
		if (btnHeadDisc != null) btnHeadDisc.AllowClick(_isAllow);
		if (btnMainmap != null) btnMainmap.AllowClick(_isAllow);
		
		btnOk.AllowClick(_isAllow);
	}

	private void SetValueOnStart()
	{
		myManager = Singleton<GUIServiceBackgroundManager>.Instance;
		btnHeadDisc = myManager.HeadDiscButton;
		btnMainmap = myManager.MainmapButton;
		headTitle = myManager.CreateHeadTitlebar();
		
		// Set to the start scale before activation, so the widget does not show at full size
		// before the tween.
		widgetScale.transform.localScale = scaleVal.start;
		
		mScrollView = NGUITools.FindInParents<UIScrollView>(mTable.gameObject);
		
		displayItems = new GUIOptionDevelopersDisplay[tGroups.Length];
		for (int i = 0; i < tGroups.Length; i++)
		{
			displayItems[i] = FunctionBeta.CreatePrefab<GUIOptionDevelopersDisplay>(displayPrefab, mTable.transform);
			displayItems[i].name = (i + 1) + "_Develop Group";
			displayItems[i].SetValueOnDeveloperDisplay(tGroups[i].group, tGroups[i].devsName);
		}
		
		dragPanel.scrollView = mScrollView;
		
		SetValueOnOkButton();
		this.transform.gameObject.SetActive(true);
		
		// The table is laid out before the delayed fade-in, so scrolling works on correct
		// positions.
		mTable.repositionNow = true;
		mTable.Reposition();
		
		StartCoroutine(WaitForDataStreaming(0.135f));
	}
	
	private IEnumerator WaitForDataStreaming(float _time)
	{
		yield return new WaitForSeconds(_time);
		FadeIn("True Fade");
	}
	#endregion

	/// <summary>
	/// The sprite turns gray on press inside and back to white on release or press outside; the
	/// click fires only on release inside the area.
	/// </summary>
	private void SetValueOnOkButton()
	{
		UISprite btnSprite		= btnOk.GetComponent<UISprite>();
		
		if (okPingpong == null)
		{
			okPingpong = btnOk.GetComponent<GUIPingpongScale>();
		}
		
		btnOk.onMouseDownInArea = () =>
		{
			if (!isDraging)
			{
				btnSprite.color = Color.gray;
			}
		};
		
		btnOk.onMouseDownOutSideArea = () => 
		{
			if (!isDraging)
			{
				btnSprite.color = Color.white;
			}
		};
		
		btnOk.onMouseUp = () => 
		{
			if (!isDraging)
			{
				btnSprite.color = Color.white;
			}
		};
		
		btnOk.onMouseUpInArea = () => 
		{
			if (!isDraging)
			{
				OnOKButtonClick();
			}
		};
	}

	//Using for play show and hide
	private void PlayOnTween(bool _isFadeIn)
	{
		if (_isFadeIn == true)
		{
			PlayScaleOnTween(true, OnStartFinished);
		}
		else
		{
			PlayScaleOnTween(false, OnCloseFinished);
		}
	}

	private void PlaySlotOnTween(bool _isFadeIn)
	{
		
	}
	
	private void PlayScaleOnTween(bool _isFadeIn, Action _callback = null)
	{
		// Clears any earlier finish callback, so only this run's callback fires.
		if (widgetScale.onFinished.Count > 0) widgetScale.onFinished.Clear();
		
		EventDelegate.Callback onTweenFinished = new EventDelegate.Callback(() => 
		{
			if (_callback != null) _callback();
		});
		
		if (_isFadeIn == true)
		{
			widgetScale.enabled = true;
			
			widgetScale.duration	= scaleVal.durationIn;
			widgetScale.delay		= scaleVal.delayIn;
			widgetScale.animationCurve = scaleVal.curveIn;
			widgetScale.from = scaleVal.start;
			widgetScale.to = scaleVal.end;
			widgetScale.ResetToBeginning();
		}
		else
		{
			widgetScale.enabled = true;
			
			widgetScale.duration	= scaleVal.durationOut;
			widgetScale.delay		= scaleVal.delayOut;
			widgetScale.animationCurve = scaleVal.curveOut;
			// Scaling out reverses the in tween, from the end scale back to the start scale.
			widgetScale.from = scaleVal.end;
			widgetScale.to = scaleVal.start;
			widgetScale.ResetToBeginning();
		}
		
		widgetScale.AddOnFinished(onTweenFinished);
	}

	//After show finished call it
	//Event should define before using on scroll view
	private void OnStartFinished()
	{
		StartCoroutine(FFPS_Finished());
	}
	
	private IEnumerator FFPS_Finished()
	{
		// Waits for the end of the frame, then hooks the shared buttons, so they respond only
		// after the panel is fully shown.
		yield return new WaitForEndOfFrame();
		
		btnHeadDisc.onClick = OnHeadDiscButtonClick;
		btnMainmap.onClick	= OnMainmapButtonClick;
		
		if (onStartFinished != null) onStartFinished();
		AllowClick(true);
	}

	//After Close finished call it
	private void OnCloseFinished()
	{
		if (onCloseFinished != null) onCloseFinished();
		if (onInsideCloseFinished != null) onInsideCloseFinished();
		
		Destroy(gameObject);
	}

	private void OnOKButtonClick()
	{
		AllowClick(false);
		myManager.GUIMainSound.OkPlaySound(true);
		
		okPingpong.Begin();
		// The menu returns and the panel closes only after the OK pulse ends; clicks stay off
		// meanwhile.
		okPingpong.onFinished = () => 
		{
			if (myManager.OptionMainPanel != null)
			{
				GUIOptionMenuPanel mainMenu = FunctionBeta.CreatePrefab<GUIOptionMenuPanel>(mainmenuPrefab, transform.parent);
				NGUITools.SetLayer(mainMenu.gameObject, this.gameObject.layer);
				mainMenu.FadeBack();
			}
			
			this.FadeOut();
		};
	}
}
