/*
 * Runs the main-map panel of shortcut icons: its entrance, its exit, and what happens when an icon
 * is clicked. FadeIn resets the icons and writes staggered durations, delays and curves into them.
 * It activates the object and, after one end-of-frame wait, starts each icon's fade-in and the
 * store icon's swing. FadeOut blocks clicks, writes exit delays, and destroys the panel when the
 * LeaderBoard icon finishes. A click locks input on this panel and on the singleton background
 * manager, drops the main map, and then opens the panel that matches the clicked icon.
 */
using UnityEngine;
using System.Collections;
using System;

public class GUIMainmapShortcutPanel : MonoBehaviour
{
	public GUIStoreMainShortcutIcon storeIcon;
	public GUIMainShortcutIcons[] shortcutIcons;

	public UIAnchor bottomIconAnchor;
	public UIAnchor rightIconAnchor;

	//UI Animation Curve
	public AnimationCurve storeCurve;
	public AnimationCurve iconCurve;
	public AnimationCurve standCurve;
	
	//Action delegate
	public Action onStartFinished;
	public Action onCloseFinished;
	public Action<GUIMainShortcutIcons.IconType> onClicked;

	//Used for icons to show tips
	//	Tip: this two value has storeIcon.scaleVal
	public GUITransformScaleMouseActiveValue storeIconScale;
	public GUITransformScaleMouseActiveValue menusIconScale;
	
	/// <summary>
	/// Entry duration written to both iconVal and standVal of every shortcut icon; the store icon
	/// uses storeDuration instead.
	/// </summary>
	public float durationInAll = 0.7f;

	public float storeDuration = 0.55f;
	public float storeDelay = 0.02f;
	
	/// <summary>
	/// Entry order is LeaderBoard (0.02), then Inventory and Friends (0.25), then Band and More
	/// (0.38). The exit values below reverse this, so Band and More leave first. Icon types outside
	/// these groups keep their own delays.
	/// </summary>
	public float topIconsDelayIn = 0.02f;
	public float middleIconsDelayIn = 0.25f; 
	public float bottomIconsDelayIn = 0.38f;
	
	public float topIconsDelayOut = 0.38f;
	public float middleIconsDelayOut = 0.25f; 
	public float bottomIconsDelayOut = 0.02f;
	
	/// <summary>
	/// Only WaitForDataStreaming calls this, and it returns _msg unchanged. Each call overwrites
	/// the icons' scale values and click callbacks.
	/// </summary>
	private string FadeIn(string _msg)
	{
		//StoreIcon
		storeIcon.scaleVal = storeIconScale;
		storeIcon.FadeIn();
		storeIcon.onClicked = this.OnStoreIconClick;
		
		//Menu Icons
		foreach (GUIMainShortcutIcons icon in this.shortcutIcons)
		{
			icon.scaleVal = menusIconScale;
			icon.FadeIn();
			icon.onClicked = this.OnIconClick;
			
			if(icon.iconType == GUIMainShortcutIcons.IconType.More)
			{
				// Only the More icon is wired here, so onStartFinished never fires if
				// shortcutIcons has no More icon.
				icon.onStartFinished = ()=>
				{
					this.StartCoroutine(OnStartFinished());
				};
			}
		}
		
		storeIcon.PlaySwing();
		
		return _msg;
	}
	
	/// <summary>
	/// The icons start moving one frame later, because the real start is deferred through
	/// WaitForDataStreaming.
	/// </summary>
	public void FadeIn()
	{
		SetValueOnStart();
	}
	
	public void FadeOut()
	{
		// Clicks are disabled first, so no icon can start navigation while the icons are leaving.
		AllowClick(false);
		SetAllsDelay(false);
		
		this.storeIcon.FadeOut();

		foreach (GUIMainShortcutIcons icon in this.shortcutIcons) 
		{
			icon.FadeOut();
			if(icon.iconType == GUIMainShortcutIcons.IconType.LeaderBoard)
			{
				// Closing and destroying the panel wait on the LeaderBoard icon, which by default
				// leaves last (0.38 delay). Without that icon, FadeOut never destroys the panel.
				icon.onEndFinished = OnCloseFinished;
			}
		}
	}
	
	
	/// <summary>
	/// Skips the exit animation: it fires onCloseFinished and destroys the panel at once.
	/// </summary>
	public void HideActivity()
	{
		OnCloseFinished();
	}
	
	public void AllowClick(bool _isAllow)
	{
		// Unity's overloaded equality makes a destroyed component compare equal to null. This
		// guard covers calls made after OnCloseFinished has destroyed the object.
		if(this == null)
		{
			return ;	
		}
		
		this.storeIcon.AllowClick(_isAllow);
		
		foreach (GUIMainShortcutIcons icon in this.shortcutIcons) 
		{
			icon.AllowClick(_isAllow);
		}
	}
	
	private void SetValueOnStart()
	{
		Camera camera = UICamera.mainCamera;
		this.bottomIconAnchor.uiCamera = camera;
		this.rightIconAnchor.uiCamera = camera;
		
		// Icons are reset before any timing values are written, so the entrance starts from their
		// initial state.
		ResetToBegin();
		
		//set Store & Icons animationCurves
		this.storeIcon.iconVal.durationIn = this.storeDuration;
		this.storeIcon.iconVal.delayIn = this.storeDelay;
		this.storeIcon.iconVal.curveIn = this.storeCurve;
		
		this.SetAllsDelay(true);
		
		// The object is activated first because Unity cannot start a coroutine on an inactive
		// GameObject.
		this.gameObject.SetActive(true);
		StartCoroutine(WaitForDataStreaming());
	}
	
	IEnumerator WaitForDataStreaming()
	{
		yield return new WaitForEndOfFrame();
		this.FadeIn("Fading Icons");
	}
	
	/// <summary>
	/// With true it writes durations, entry delays and curves; with false it writes only exit
	/// delays, leaving durations and curves as they were.
	/// </summary>
	private void SetAllsDelay(bool _delayIn)
	{
		if(_delayIn == true)
		{
			foreach (GUIMainShortcutIcons icon in this.shortcutIcons) 
			{
				icon.iconVal.durationIn = this.durationInAll;
				icon.standVal.durationIn = this.durationInAll;
				
				if(icon.iconType == GUIMainShortcutIcons.IconType.Band || icon.iconType == GUIMainShortcutIcons.IconType.More)
				{
					icon.iconVal.delayIn = bottomIconsDelayIn;
					icon.standVal.delayIn = bottomIconsDelayIn;
				}
				if(icon.iconType == GUIMainShortcutIcons.IconType.Inventory || icon.iconType == GUIMainShortcutIcons.IconType.Friends)
				{
					icon.iconVal.delayIn = middleIconsDelayIn;
					icon.standVal.delayIn = middleIconsDelayIn;
				}
				if(icon.iconType == GUIMainShortcutIcons.IconType.LeaderBoard)
				{
					icon.iconVal.delayIn = topIconsDelayIn;
					icon.standVal.delayIn = topIconsDelayIn;
				}
				
				icon.iconVal.curveIn = this.iconCurve;
				icon.standVal.curveIn = this.standCurve;
			}
		}
		else
		{
			foreach (GUIMainShortcutIcons icon in this.shortcutIcons) 
			{
				if(icon.iconType == GUIMainShortcutIcons.IconType.Band || icon.iconType == GUIMainShortcutIcons.IconType.More)
				{
					icon.iconVal.delayOut = bottomIconsDelayOut;
					icon.standVal.delayOut = bottomIconsDelayOut;
				}
				if(icon.iconType == GUIMainShortcutIcons.IconType.Inventory || icon.iconType == GUIMainShortcutIcons.IconType.Friends)
				{
					icon.iconVal.delayOut = middleIconsDelayOut;
					icon.standVal.delayOut = middleIconsDelayOut;
				}
				if(icon.iconType == GUIMainShortcutIcons.IconType.LeaderBoard)
				{
					icon.iconVal.delayOut = topIconsDelayOut;
					icon.standVal.delayOut = topIconsDelayOut;
				}
			}
		}
	}
	
	IEnumerator OnStartFinished()
	{
		// Waits one frame after the More icon reports its start has finished, then notifies the
		// listener.
		yield return new WaitForEndOfFrame();
		
		if(this.onStartFinished != null)
		{
			this.onStartFinished();
		}
	}
	
	private void OnCloseFinished()
	{
		if(onCloseFinished != null)
		{
			onCloseFinished();
		} 
		
		// The callback runs before Destroy, so the handler still sees a live panel.
		Destroy(gameObject);
	}

	//reset panel to begin animations
	public void ResetToBegin()
	{
		foreach (GUIMainShortcutIcons icon in this.shortcutIcons) 
		{
			icon.ResetToBegin();
		}
		
		storeIcon.ResetToBegin();
	}
	
	private void OnIconClick(GUIMainShortcutIcons _icon)
	{
		// Locks this panel, the main-map button, the manager and the head disc together, so no
		// second navigation can begin while the map drops.
		this.AllowClick(false);
		GUIServiceBackgroundManager myManager = Singleton<GUIServiceBackgroundManager>.Instance;
		GUIHeadDiscEvent btnHeadDisc = myManager.HeadDiscButton;
		myManager.MainmapButton.AllowClick(false);
		myManager.AllowClick(false);
		btnHeadDisc.AllowClick(false);//click means current panel can not getback until disc

		myManager.GUIMainSound.OkPlaySound(true);
		btnHeadDisc.ChangToBackType();
		
		// The stamina panel is faded out for every target except the leaderboard.
		if(_icon.iconType != GUIMainShortcutIcons.IconType.LeaderBoard && myManager.LeaderboardStaminaMainPanel!=null)
		{
			myManager.LeaderboardStaminaMainPanel.FadeOut();
		}
		
		// The callback's string argument is unused; the icon type alone picks which panel to
		// create. Each created panel's close handler calls BackToBeginning only when it reports
		// true.
		myManager.DropMainMap(delegate(string error){
			
			//hide iconMenu
			if(myManager.MainIconMenus!=null)
			{
				myManager.MainIconMenus.HideActivity();
			}
			
			//Deck shortcutIcon OnClick
			if(_icon.iconType == GUIMainShortcutIcons.IconType.Band)
			{
				GUIDeckMainPanel deckPanel = myManager.CreateDeckMainPanel(null);					
				deckPanel.onCloseFinished = delegate(bool isToMainmap)
				{
					if(isToMainmap)
					{
						myManager.BackToBeginning();
					}
				};
				btnHeadDisc.ChangToBackType();
				deckPanel.FadeIn();
			}
			
			//Inventory shortcutIcon OnClick
			if(_icon.iconType == GUIMainShortcutIcons.IconType.Inventory)
			{
				GUIInventoryMainPanel inventortyPanel = myManager.CreateInventoryMainPanel();
				// Only the Inventory and More panels are moved onto this panel's layer here, by
				// layer name.
				FunctionBeta.SetLayerRecursively(inventortyPanel.gameObject, LayerMask.LayerToName(this.gameObject.layer));
				inventortyPanel.FadeIn();
				btnHeadDisc.ChangToBackType();
				inventortyPanel.onCloseFinished = delegate(bool isToMainmap)
				{
					if(isToMainmap)
					{
						myManager.BackToBeginning();
					}
				};
			}
			
			//leaderboard shortcutIcon OnClick
			if(_icon.iconType == GUIMainShortcutIcons.IconType.LeaderBoard)
			{
				//create leaderboard panel
				GUILeaderboardMainPanel leaderboardMainPanel = myManager.CreateLeaderboardMainPanel();
				leaderboardMainPanel.onCloseFinished = delegate(bool isTomainmap) {
					if(isTomainmap)
					{
						myManager.BackToBeginning();	
					}
				};
				
				btnHeadDisc.ChangToBackType();
				leaderboardMainPanel.FadeIn();
			}
			
			//Friend shortcutIcon OnClick
			if(_icon.iconType == GUIMainShortcutIcons.IconType.Friends)
			{
				GUIFriendMainPanel friendMainPanel = myManager.CreateFriendMainPanel();
				friendMainPanel.onCloseFinished = delegate(bool isTomainmap) {
					if(isTomainmap)
					{
						myManager.BackToBeginning();	
					}
				};
				
				btnHeadDisc.ChangToBackType();
				friendMainPanel.FadeIn();
			}
			
			//More shortcutIcon OnClick
			if(_icon.iconType == GUIMainShortcutIcons.IconType.More)
			{
				GUIMoreMainPanel morePanel  = myManager.CreateMorePanel();
				FunctionBeta.SetLayerRecursively(morePanel.gameObject, LayerMask.LayerToName(this.gameObject.layer));
				morePanel.FadeIn();
				
				btnHeadDisc.ChangToBackType();
				morePanel.onCloseFinished = delegate(bool toMainmap)
				{
					if(toMainmap)
					{
						myManager.BackToBeginning();	
					}
				};
			}
			
		});

		//calling delegate
		if(this.onClicked != null)
		{
			// Runs right after DropMainMap is requested, not inside its callback.
			this.onClicked(_icon.iconType);
		}
	}
	
	//delegate from StoreIcon
	private void OnStoreIconClick()
	{
		this.AllowClick(false);
		// Same locking sequence as OnIconClick, but the stamina panel is always faded out and the
		// store panel is the only target.
		GUIServiceBackgroundManager myManager = Singleton<GUIServiceBackgroundManager>.Instance;
		GUIHeadDiscEvent btnHeadDisc = myManager.HeadDiscButton;
		myManager.MainmapButton.AllowClick(false);
		myManager.AllowClick(false);
		btnHeadDisc.AllowClick(false);//click means current panel can not getback until disc appear
		myManager.GUIMainSound.OkPlaySound(true);
		btnHeadDisc.ChangToBackType();
		
		if(myManager.LeaderboardStaminaMainPanel!=null)
		{
			myManager.LeaderboardStaminaMainPanel.FadeOut();			
		}

		myManager.AllowClick(false);
		btnHeadDisc.AllowClick(false);
		
		myManager.DropMainMap(delegate(string fn){
			
			if(myManager.MainIconMenus!=null)
			{
				myManager.MainIconMenus.HideActivity();
			}
			
			GUIStoreMainPanel storeMainPanel = myManager.CreateStoreMainPanel();
			// Puts the store panel on this panel's layer using the layer index instead of the
			// layer name.
			NGUITools.SetLayer(storeMainPanel.gameObject, this.gameObject.layer);
			btnHeadDisc.ChangToBackType();
			
			storeMainPanel.onCloseFinished = delegate(bool isTomainmap) {
				if(isTomainmap)
				{
					myManager.BackToBeginning();	
				}
			};
			
			storeMainPanel.FadeIn();	
		});
		
		//calling delegate
		if(this.onClicked != null)
		{
			// Reports the store icon's own iconType, so listeners handle both click paths through
			// one callback.
			this.onClicked(this.storeIcon.iconType);
		}
	}
}
