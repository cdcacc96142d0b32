/*
 * Runs the main map background: it prepares every region icon, spawns a highlight effect over
 * regions with something new, and turns a region click into a transition to the region selection
 * panel. Init caches the manager, sound and two buttons, initializes each icon and wires its
 * click. After the frame ends, it adds effects, opens the panel and fires onStartFinished.
 * ResetValue repeats the setup without the effects or callback. A click blocks further input on
 * the icons, both buttons and the manager, then drops the main map and fades in the region panel
 * for the clicked region.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUIMainmapBackgroundMainPanel : MonoBehaviour
{
		public UIPanel topLayer;
		public GUIMainmapBackgroundRegionIcon[] regionIcons;

		public GameObject destraEffect;
		public GameObject festaEffect;
		public GameObject heimlichEffect;
		public GameObject glanzendEffect;
		public GameObject meastoHallEffect;
		public GameObject tombEffect;
		public GameObject sideStoryEffect;

		public System.Action onStartFinished;
		private GUIServiceBackgroundManager myManager;
		private GUIMainSound mySound;
		private GUIHeadDiscEvent btnHeadDisc;
		private GUIOnBackToMainmap btnMainmap;

		public void Init ()
		{
				SetValueOnStart ();
		}

		public void ResetValue ()
		{
				myManager = Singleton<GUIServiceBackgroundManager>.Instance;
				mySound = Singleton<GUIMainSound>.Instance;
				btnHeadDisc = myManager.HeadDiscButton;
				btnMainmap = myManager.MainmapButton;

				foreach (GUIMainmapBackgroundRegionIcon icon in regionIcons) {
						icon.InitSet ();
						icon.onClicked = OnRegionIconClick;
				}
				transform.gameObject.SetActive (true);
		}
	
		private void SetValueOnStart ()
		{
				myManager = Singleton<GUIServiceBackgroundManager>.Instance;
				mySound = Singleton<GUIMainSound>.Instance;
				btnHeadDisc = myManager.HeadDiscButton;
				btnMainmap = myManager.MainmapButton;
		
				foreach (GUIMainmapBackgroundRegionIcon icon in regionIcons) {
						icon.InitSet ();
						icon.onClicked = OnRegionIconClick;
				}
				transform.gameObject.SetActive (true);
		
				OnStartFinished ();
		}

		public void AllowClick (bool _isAllow)
		{
				// Unity's overloaded == makes a destroyed component compare equal to null, so this
				// returns quietly when called after the panel has been destroyed.
				if(this == null)
				{
					return;
				}
				foreach (GUIMainmapBackgroundRegionIcon icon in regionIcons) {
						icon.AllowClick (_isAllow);
				}
		}

		private void VerifyRegionNewStage ()
		{
				foreach (GUIMainmapBackgroundRegionIcon icon in regionIcons) {
						// Effects appear for icons flagged new or side story, but not for an icon
						// marked as a daily event.
						if (icon.IsNewStage || icon.IsSideStory) {
								if (icon.IsDailyEvent == false) {
										VerifyEffect (icon.region);
								}
						}
				}
		}
		
		private void VerifyEffect (Region _region)
		{

				GameObject eObj = null;
				switch (_region) {
				case Region.Destra:
						eObj = destraEffect;
						break;
				case Region.Festa:
						eObj = festaEffect;
						break;
				case Region.Heimlich:
						eObj = heimlichEffect;
						break;
				case Region.Glanzend:
						eObj = glanzendEffect;
						break;
				case Region.Maestos_Hall:
						eObj = meastoHallEffect;
						break;
				case Region.Tomb:
						eObj = tombEffect;
						break;
				case Region.Side_Story:
						eObj = sideStoryEffect;
						break;
				// An unlisted region leaves eObj null, which CreateEffect logs and skips.
				default:
						Debug.Log ("case not match!!");
						break;
				}
		
				CreateEffect (eObj);
		}
		
		private void CreateEffect (GameObject _effect)
		{
				if (_effect == null) {
						Debug.Log ("not have region effect!!");
						return;
				}
				GameObject o = Instantiate (_effect) as GameObject;;
				o.transform.parent = topLayer.transform;
				NGUITools.SetLayer (o.gameObject, gameObject.layer);	

				FixedRenderQueueGUI fix = o.GetComponent<FixedRenderQueueGUI> ();
				if (fix == null) {
						fix = o.AddComponent<FixedRenderQueueGUI> ();
				}
				// One below the panel's starting render queue, so the effect draws just before the
				// panel's own widgets: a start of 3000 gives 2999.
				fix.queue = topLayer.startingRenderQueue - 1;								
				fix.enabled = true;
				o.SetActive (true);
		}
	
		private void OnStartFinished ()
		{
				StartCoroutine (FFPS_OnFinished ());
		}
	
		private IEnumerator FFPS_OnFinished ()
		{
				// Effects, Open and onStartFinished run at the end of the frame in which Init was
				// called, after every icon was already flagged by InitSet.
				yield return new WaitForEndOfFrame ();
				VerifyRegionNewStage ();
				Open ();
				if (onStartFinished != null) {
						onStartFinished ();
				}
		}
	
		public void Open ()
		{
				transform.gameObject.SetActive (true);
				
		}
	
		public void Close ()
		{
				transform.gameObject.SetActive (false);
				foreach (GUIMainmapBackgroundRegionIcon icon in regionIcons) {
						icon.ResetToBeginning ();
				}
		}
		

		private void OnRegionIconClick (GUIMainmapBackgroundRegionIcon _icon)
		{
				AllowClick (false);
				mySound.OkPlaySound (true);
				btnHeadDisc.AllowClick (false);
				btnMainmap.AllowClick (false);
				myManager.AllowClick (false);

				if (myManager.LeaderboardStaminaMainPanel != null) {
						myManager.LeaderboardStaminaMainPanel.FadeOut ();
				}

				// Created before the drop starts so the drop callback can configure and show it.
				GUIRegionMainPanel regionSelectPanel = myManager.CreateRegionMainPanel (null);

				// The error string is not examined; the callback proceeds the same way whatever it
				// holds.
				myManager.DropMainMap (delegate( string error ) {
						if (myManager.MainIconMenus != null) {
								myManager.MainIconMenus.HideActivity ();
						}

						// When the region panel closes back to the main map, the manager restores
						// its starting state; other closes do nothing here.
						regionSelectPanel.onCloseFinished = delegate(bool  isToMainmap ) {
								if (isToMainmap) {
										myManager.BackToBeginning ();
								}
						};
						btnHeadDisc.ChangToBackType ();
						regionSelectPanel.FadeIn (_icon.region);

						// Side Story and Tomb lose their new flag once opened, while other regions
						// keep theirs.
						if (_icon.region == Region.Side_Story ||
								_icon.region == Region.Tomb) {
								_icon.CloseNewStage ();
						}
				});
		}
		
}
