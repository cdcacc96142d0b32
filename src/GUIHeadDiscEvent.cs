/*
 * Runs the head disc button, which switches between an Option face (gears) and a Back face
 * (arrow). Clicks and the Escape key count only while isAllowClick is set. A click disables
 * further clicks, plays the pingpong scale, then invokes onClick. In Option mode onClick opens the
 * option panel and flips the disc to Back.
 */
using System;
using UnityEngine;

public class GUIHeadDiscEvent : MonoBehaviour {
		
	public enum DiscType{
		Option,
		Back
	}
	
	[Serializable]
	public class InnerScaled
	{
		public Vector3 scaleUp;
		public Vector3 scaleDown;
		public float durationUp;
		public float durationDown;
		public AnimationCurve curveUp;
		public AnimationCurve curveDown;
	}
	
	private DiscType discType;
	
	public GUIDiscAutoRotate smallGear;
	public GUIDiscAutoRotate largeGear;
	
	public GUIPinDiscHead pinDisc;
	
	public Transform gearPanels;
	public Transform arrowPanels;
	
	public GUIPingpongScale pingpongScaled;
	
	private bool isAllowClick;
	
	public System.Action
		onClick,
		onTutorialClosed;
	
	/// <summary>
	/// Finds the scene's instance and resets it to Option with clicks disabled.
	/// </summary>
	public static GUIHeadDiscEvent Init()
	{
		GUIHeadDiscEvent headEvent = (GUIHeadDiscEvent)FindObjectOfType(typeof(GUIHeadDiscEvent));
		headEvent.isAllowClick = false;
		headEvent.discType = DiscType.Option;
		return headEvent;
	}
	
	private void Update()
	{
		if(isAllowClick)
		{
			// In Back mode Escape acts like a click without the scale animation or disabling
			// clicks; in Option mode it calls QuitPopup.
			if(Input.GetKeyDown(KeyCode.Escape))
			{
				if(discType == DiscType.Back)
				{
					if(onClick != null) 
					{
						Singleton<GUIMainSound>.Instance.CancelPlaySound(true);
						onClick();
					}
					
				}
				else
				{
					Singleton<GUIServiceBackgroundManager>.Instance.QuitPopup();
				}
				Debug.Log("Press On Back Button From Android Device!");
			}
		}
	}
		
	/// <summary>
	/// Clicks are disabled before handling, so repeated taps run onClick once until
	/// AllowClick(true).
	/// </summary>
	private void OnClick()
	{
		if(isAllowClick)
		{
			AllowClick(false);
			OnItemClick();
		}
	}
	
	private void OnItemClick()
	{
		if(onClick != null)
		{
			if(discType == DiscType.Back) Singleton<GUIMainSound>.Instance.CancelPlaySound(true);
			
			pingpongScaled.Begin();
			// onClick is read again when the scale finishes, so a handler assigned meanwhile is
			// the one that runs.
			pingpongScaled.onFinished = delegate {
				if(onClick != null){
					onClick();
				}
			};
		}
		else
			Debug.Log("Head Disc Button :: Delegate onClick Not Set!!");
	}
	
	/// <summary>
	/// Does not set onClick; the caller must assign the Back handler.
	/// </summary>
	public void ChangToBackType()
	{
		gearPanels.gameObject.SetActive(false);
		arrowPanels.gameObject.SetActive(true);
		discType = DiscType.Back;
	}
	
	public void ChangeToOptionType()
	{
		gearPanels.gameObject.SetActive(true);
		arrowPanels.gameObject.SetActive(false);
		discType = DiscType.Option;
		onClick = OpenOption;
	}
	
	private void OpenOption()
	{
		GUIServiceBackgroundManager serviceBackgroundManager = Singleton<GUIServiceBackgroundManager>.Instance;
		serviceBackgroundManager.GUIMainSound.OkPlaySound(true);
		serviceBackgroundManager.AllowClick(false);
		AllowClick(false);
		if(serviceBackgroundManager.LeaderboardStaminaMainPanel != null) serviceBackgroundManager.LeaderboardStaminaMainPanel.FadeOut();
		// The option panel is built only inside DropMainMap's callback; closing it with
		// isTomainmap true returns to the beginning.
		serviceBackgroundManager.DropMainMap(delegate {
			if(serviceBackgroundManager.MainIconMenus != null) serviceBackgroundManager.MainIconMenus.HideActivity();
			var optionMainPanel = serviceBackgroundManager.CreateOptionPanel(null);
			FunctionBeta.SetLayerRecursively(optionMainPanel.gameObject, LayerMask.LayerToName(gameObject.layer));
			optionMainPanel.FadeIn();
			ChangToBackType();
			optionMainPanel.onCloseFinished = delegate(bool isTomainmap) {
				if(isTomainmap)
					serviceBackgroundManager.BackToBeginning();
			};
		});
	}
	
	public void AllowClick(bool _isAllow)
	{
		isAllowClick = _isAllow;
	}
	
	/// <summary>
	/// Both click flags stay off while the popup is open and are restored in onClosed for either
	/// choice; OK then quits.
	/// </summary>
	private void ExitPopup()
	{
		GUIServiceBackgroundManager serviceBackgroundManager = Singleton<GUIServiceBackgroundManager>.Instance;
		serviceBackgroundManager.AllowClick(false);
		AllowClick(false);
		var msgPop = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true);
		msgPop.HeaderLabel = "EXIT GAME !!";
		msgPop.DescriptionLabel = "Are You Sure ?";
		msgPop.OKLabel = Localization.Get("ok_label");
		msgPop.CancelLabel = Localization.Get("cancel_label");
		msgPop.onSelected = delegate (bool ok) 
		{	
			if(ok)
			{
				msgPop.onClosed = delegate {
					Debug.Log("exit game!");
					serviceBackgroundManager.AllowClick(true);
					AllowClick(true);
					Application.Quit();
				};
			} 
			else 
			{
				msgPop.onClosed = delegate{
					serviceBackgroundManager.AllowClick(true);
					AllowClick(true);
				};
			}
		};
	}
	
	/********************************
		GETTER
	 ****************************/
	public DiscType CurrentType{
		get{
			return discType;
		}
	}
}
