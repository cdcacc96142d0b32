/*
 * Shows a scrollable list of question and answer entries that scales in, plus a contact button
 * that ignores touches while the list scrolls. SetValueOnStart fills the table from tQAValues,
 * waits 0.135 s, then scales the widget in; once the scale-in ends, the head-disc and main-map
 * handlers are wired. Every exit first stores an onInsideCloseFinished action and then scales the
 * panel out. OnCloseFinished runs that action and destroys the panel.
 */
using UnityEngine;
using System.Collections;

public class GUIOptionQAContentPanel : MonoBehaviour {

	/// <summary>
	/// Any vertical scroll momentum counts as dragging, so the contact button's press handlers skip
	/// their work while the list is moving.
	/// </summary>
	void Update () 
	{
		if(mScrollView != null)
		{
			if(Mathf.Abs(mScrollView.currentMomentum.y) > 0.0f)
			{
				isDraging = true;
			}
			else
			{
				isDraging = false;
			}
		}
	}

	public TweenScale widgetScale;
	public GUIScaleValue scaleVal;
	public UILabel headStoryLabel;
	public UITable mTable;
	public UIDragScrollView dragPanel;
	public GUIOnMouse2dArea btnContactUs;
	GUIPingpongScale okPingpong;
	UIScrollView mScrollView;
	bool isDraging;
	
	public GameObject displayPrefab;
	GUIOptionQAContentDisplay[] displayItems;
	public GameObject contactMainmenuPrefab;
	[System.Serializable]
	public class InnerQAValue
	{
		public string question;
		public string answer;
	}
	public InnerQAValue[] tQAValues;

	#region Main
	GUIServiceBackgroundManager myManager;
	GUIHeadDiscEvent btnHeadDisc;
	GUIOnBackToMainmap btnMainmap;
	private string FadeIn(string _msg)
	{
		PlayOnTween(true);
		return _msg;
	}
	public void FadeIn()
	{
		SetValueOnStart();
	}
	public void FadeOut()
	{
		AllowClick(false);
		PlayOnTween(false);
	}
	private void OnHeadDiscButtonClick()
	{
		GUIOptionContactUsPanel contactMain = FunctionBeta.CreatePrefab<GUIOptionContactUsPanel>(contactMainmenuPrefab, transform.parent);
		NGUITools.SetLayer(contactMain.gameObject, gameObject.layer);
		
		// The contact panel is created now but enters from the left only after this panel has
		// closed.
		onInsideCloseFinished = delegate() 
		{
			contactMain.FadeBack();
		};
		
		FadeOut();
	}
	private void OnMainmapButtonClick()
	{
		btnMainmap.onClick = null;
		
		// Leaving for the main map closes this panel first and then has OptionMainPanel fade out.
		onInsideCloseFinished = delegate() 
		{
			myManager.OptionMainPanel.FadeOut();
		};
		
		FadeOut();
	}
	
	public void AllowClick(bool _isAllow)
	{
		if(this == null)
		{
			return;
		}
		if(btnHeadDisc != null)
		{
			btnHeadDisc.AllowClick(_isAllow);
		}
		if(btnMainmap != null)
		{
			btnMainmap.AllowClick(_isAllow);
		}
		// Unlike the two header buttons, btnContactUs is used without a null check.
		btnContactUs.AllowClick(_isAllow);
	}
	void SetValueOnStart()
	{	
		myManager = GUIServiceBackgroundManager.Instance;
		btnHeadDisc = myManager.HeadDiscButton;
		btnMainmap = myManager.MainmapButton;
		
		// Starting at zero scale keeps the widget hidden during the 0.135 s wait before the scale
		// tween.
		widgetScale.transform.localScale = Vector3.zero;
		
		mScrollView = NGUITools.FindInParents<UIScrollView>(mTable.gameObject);
		displayItems = new GUIOptionQAContentDisplay[tQAValues.Length];
		for(int i = 0; i < displayItems.Length; ++ i)
		{
			displayItems[i] = FunctionBeta.CreatePrefab<GUIOptionQAContentDisplay>(displayPrefab, mTable.transform);
			displayItems[i].name = (i + 1) + "_Develop Group";
			
			displayItems[i].SetValueOnQAContentDisplay(tQAValues[i].question, tQAValues[i].answer);
		}
		
		// Forces the table to lay out the new entries right away rather than on its next update.
		mTable.repositionNow = true;
		mTable.Reposition();
		
		dragPanel.scrollView = mScrollView;
		
		SetValueOnContactUsButton();
		
		transform.gameObject.SetActive(true);
		
		StartCoroutine(WaitForDataStreaming(0.135f));
	}
	IEnumerator WaitForDataStreaming(float _time)
	{
		yield return new WaitForSeconds(_time);
		FadeIn("True Fade");
	}
	
	void SetValueOnContactUsButton()
	{
		UISprite btnSprite = btnContactUs.GetComponent<UISprite>();
		if(okPingpong == null)
		{
			okPingpong = btnContactUs.GetComponent<GUIPingpongScale>();
		}
		
		// Pressing inside the button greys it and pressing outside or releasing restores white;
		// only a release inside the area while not dragging counts as a click.
		btnContactUs.onMouseDownInArea = delegate() 
		{
			if(!isDraging)
				btnSprite.color = Color.gray;
		};
		btnContactUs.onMouseDownOutSideArea = delegate() 
		{
			if(!isDraging)
				btnSprite.color = Color.white;
		};
		btnContactUs.onMouseUp = delegate() 
		{
			if(!isDraging)
				btnSprite.color = Color.white;
		};
		btnContactUs.onMouseUpInArea = delegate() 
		{
			if(!isDraging)
			{
				OnContactButtonClick();
			}
		};
	}
	
	void PlayOnTween( bool _isFadeIn )
	{
		if(_isFadeIn)
		{
			PlayScaleOnTween(
				_isFadeIn, 
				OnStartFinished);
		}
		else
		{
			PlayScaleOnTween(
				_isFadeIn, 
				OnCloseFinished);
		}
	}
	void PlaySlotOnTween(bool _isFadeIn){}
	void PlayScaleOnTween(bool _isFadeIn, System.Action _callback = null)
	{
		// Clears any callback from an earlier scale so the previous completion doesn't fire again.
		if(widgetScale.onFinished.Count > 0)
		{
			widgetScale.onFinished.Clear();
		}
		
		EventDelegate.Callback tweenStop = delegate() 
		{
			if(_callback != null)
			{
				_callback();
			}
		};
		if(_isFadeIn)
		{
			widgetScale.enabled = true;

			widgetScale.duration = scaleVal.durationIn;
			widgetScale.delay = scaleVal.delayIn;
			widgetScale.animationCurve = scaleVal.curveIn;

			widgetScale.from = scaleVal.start;
			widgetScale.to = scaleVal.end;

			widgetScale.ResetToBeginning();
		}
		else
		{
			widgetScale.enabled = true;

			widgetScale.duration = scaleVal.durationOut;
			widgetScale.delay = scaleVal.delayOut;
			widgetScale.animationCurve = scaleVal.curveOut;

			// Scaling out plays the same start and end values in reverse.
			widgetScale.from = scaleVal.end;
			widgetScale.to = scaleVal.start;

			widgetScale.ResetToBeginning();
		}
		widgetScale.AddOnFinished(tweenStop);
	}

	public System.Action onStartFinished;
	void OnStartFinished()
	{
		StartCoroutine(FFPS_StartFinished());
	}
	IEnumerator FFPS_StartFinished()
	{	
		yield return new WaitForEndOfFrame();
		
		// The header buttons are wired only after the scale-in, so earlier clicks don't reach this
		// panel.
		btnHeadDisc.onClick = OnHeadDiscButtonClick;
		btnMainmap.onClick = OnMainmapButtonClick;

		if(onStartFinished != null)
		{
			onStartFinished();
		}
		AllowClick(true);
		
		Debug.Log("Start Finished");
	}
	public System.Action onCloseFinished;
	System.Action onInsideCloseFinished;
	void OnCloseFinished()
	{
		if(onCloseFinished != null)
		{
			onCloseFinished();
		}
		
		if(onInsideCloseFinished != null)
		{
			onInsideCloseFinished();
		}
		
		Destroy(gameObject);
	}

	#endregion

	#region Event
	void OnContactButtonClick()
	{
		AllowClick(false);
		myManager.GUIMainSound.OkPlaySound(true);
		
		// The panel swap waits for the button's ping-pong scale to finish.
		okPingpong.Begin();
		okPingpong.onFinished = delegate()
		{
			GUIOptionContactUsPanel contactMain = FunctionBeta.CreatePrefab<GUIOptionContactUsPanel>(contactMainmenuPrefab, transform.parent);
			NGUITools.SetLayer(contactMain.gameObject, gameObject.layer);
			
			onInsideCloseFinished = delegate() 
			{
				contactMain.FadeBack();
			};
			
			FadeOut();
		};
	}
	#endregion
}
