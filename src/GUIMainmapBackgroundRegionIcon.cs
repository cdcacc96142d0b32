/*
 * Represents one clickable region on the main map background. InitSet derives its locked, new,
 * daily-event and side-story state from the data manager, the background manager and the player,
 * and later checks can override earlier ones. While clicking is allowed and the region is
 * unlocked, Update hit-tests against the icon's 2D collider each frame, shows an aura while the
 * button is held over it, and raises onClicked when released there. The main panel reads the state
 * properties to choose effects and calls the reset and new-flag methods.
 */
using System;
using UnityEngine;

public class GUIMainmapBackgroundRegionIcon : MonoBehaviour
{
		public Region region;
		public UISprite placeAuraSprite;
		public UISprite placeDropSprite;
		public UILabel nameLabel;
		public TweenAlpha newFlagsAlpher;
	
		private bool isAllowClick = false;
		/// <summary>
		/// False while the pointer is held over this icon. Starting true means a release with no
		/// earlier hold over the icon does not click.
		/// </summary>
		private bool isMouseOver = true;
	
		private bool isLocked = false;
		private bool isNewStage = false;
		private bool isSideStory = false;
		private bool isDailyEvent = false;
		public System.Action<GUIMainmapBackgroundRegionIcon> onClicked;
	
		#region Getter/Setter
	
		public bool IsLocked {
				get {
						return isLocked;
				}
		}

		public bool IsNewStage {
				get {
						return isNewStage;
				}
		}

        public bool IsDailyEvent
        {
            get
            {
                return isDailyEvent;
            }
        }

        public bool IsSideStory
        {
            get
            {
                return isSideStory;
            }
        }
		#endregion
	
		public void InitSet ()
		{
				placeAuraSprite.gameObject.SetActive (false);
				placeDropSprite.gameObject.SetActive (false);
				DataManager datamanager = DynamicSingleton<DataManager>.Instance;
                if (newFlagsAlpher != null) {
						// The new flag starts hidden and still; NewStage makes it visible again.
						newFlagsAlpher.GetComponent<UIWidget> ().alpha = 0f;
						newFlagsAlpher.enabled = false;
				}
				CheckLanguageDisplayContent ();
				bool hasRegion = datamanager.HasRegion (region);
				if (hasRegion) {
						UnLocked ();
				} else {
						Lock ();
				}
		
				if (datamanager.IsNew (region)) {
						NewStage ();
				}
		
				// A daily event overrides the Tomb's lock from HasRegion. Tomb is then unlocked,
				// gets the new flag only when the manager's Tomb countdown is zero or less, and is
				// marked as a daily event, which keeps the panel from spawning its effect.
				if (DynamicSingleton<DataManager>.Instance.DailyEvent != null) {
						if (region == Region.Tomb) {
								UnLocked ();
								if (Singleton<GUIServiceBackgroundManager>.Instance.TomeCountTime <= 0) {
										NewStage ();
								}
								isDailyEvent = true;
						}
				}
		
				int sideStoryCount = DynamicSingleton<DataManager>.Instance.FindAllSideStories ().Count;
				if (sideStoryCount > 0 && region == Region.Side_Story) {
						GUIServiceBackgroundManager manager = Singleton<GUIServiceBackgroundManager>.Instance;
						// == binds tighter than &&, so this means the countdown is at or below
						// zero and the stored count differs from the current one. For example,
						// stored 2, current 3 and countdown 0 give true; the store then becomes 3,
						// so the next InitSet with 3 side stories gives false.
						bool isShowNewStage = (manager.SideStoryCountTime <= 0) && (manager.SideStoryCountAmt == sideStoryCount) == false;
						if (manager.SideStoryCountAmt != sideStoryCount) {
                            manager.SideStoryCountAmt = sideStoryCount;
						}
						
						// Unlocking and the flag need IsPassChapter1, but the stored count above
						// is updated even when this check fails.
						if (Player.Instance.IsPassChapter1)
						{
                        	UnLocked();
                        	if (isShowNewStage)
                        	{
                            	NewStage();
	                        }
                        	isSideStory = true;						
						}
				}
		}
	
		private void CheckLanguageDisplayContent ()
		{
				if (nameLabel == null) {
						return;
				}
		
				nameLabel.text = Localization.Get (region.ToString ());
				nameLabel.MakePixelPerfect ();
		}

		private void Update ()
		{
				if (isAllowClick && !isLocked) {
						if (Input.GetMouseButton (0)) {
								Vector3 mousePos = UICamera.mainCamera.ScreenToWorldPoint (Input.mousePosition);
				
								Collider2D[] hit = new Collider2D[3];
								bool isOver = false;
				
								// At most three colliders under the pointer are returned, and
								// unused slots stay null. If more than three overlap, this icon
								// may not be among those returned.
								if (0 < Physics2D.OverlapPointNonAlloc (mousePos, hit)) {
										for (int i=0; i<hit.Length; i++) {
												if (hit [i] == collider2D) {
														isMouseOver = false;
														isOver = true;
														placeAuraSprite.gameObject.SetActive (true);
														break;
												}
										}
								}
				
								// Moving off the icon while still holding hides the aura and
								// cancels the pending click.
								if (isOver == false) {
										isMouseOver = true;
										placeAuraSprite.gameObject.SetActive (false);				
								}
						}
			
						// Only the position seen on the last held frame decides whether the
						// release clicks.
						if (Input.GetMouseButtonUp (0)) {
								placeAuraSprite.gameObject.SetActive (false);
								if (isMouseOver == false) {
										OnItemClick ();
								}
						}
				}
		}
	
		public void AllowClick (bool _isAllow)
		{
				isAllowClick = _isAllow;
		}
	
		public void Lock ()
		{
				placeDropSprite.gameObject.SetActive (true);
				isLocked = true;
		}
	
		public void UnLocked ()
		{
				placeDropSprite.gameObject.SetActive (false);
				isLocked = false;
		}
	
		public void NewStage ()
		{
				if (newFlagsAlpher != null) {
						newFlagsAlpher.enabled = true;
						newFlagsAlpher.gameObject.SetActive (true);
				}
				isNewStage = true;
		}
		
		public void CloseNewStage ()
		{
				if (newFlagsAlpher != null) {
						newFlagsAlpher.enabled = false;
						newFlagsAlpher.ResetToBeginning ();
						newFlagsAlpher.gameObject.SetActive (false);
				}
				isNewStage = false;
		}
	
		public void ResetToBeginning ()
		{				
				if (newFlagsAlpher != null) {
						newFlagsAlpher.ResetToBeginning ();
                        if (isNewStage == false) {
                                // A region still flagged new keeps its flag visible after the
                                // reset; otherwise the flag is hidden.
                                newFlagsAlpher.GetComponent<UIWidget>().alpha = 0f;
                        }
				}
		}
	
		private void OnItemClick ()
		{
				if (onClicked != null) {
						onClicked (this);
				}
		}
		
		[Obsolete]
		private Sprite VerifyGetAuraImage (Region _region)
		{
				ResourcePathBeta resource = ResourcePathBeta.Instance;
		
				Sprite image = null;
				switch (_region) {
				case Region.Destra:
						image = Resources.Load<Sprite> (resource.DESTRA_PLACE_AURA_SPRITE);
						break;
				case Region.Festa:
						image = Resources.Load<Sprite> (resource.FESTA_PLACE_AURA_SPRITE);
						break;
				case Region.Heimlich:
						image = Resources.Load<Sprite> (resource.HEIMLICH_PLACE_AURA_SPRITE);
						break;
				case Region.Glanzend:
						image = Resources.Load<Sprite> (resource.GLANZEND_PLACE_AURA_SPRITE);
						break;
				case Region.Maestos_Hall:
						image = Resources.Load<Sprite> (resource.MEASTOHALL_PLACE_AURA_SPRITE);
						break;
				case Region.Tomb:
						image = Resources.Load<Sprite> (resource.TOMB_PLACE_AURA_SPRITE);
						break;
				case Region.Side_Story:
						image = Resources.Load<Sprite> (resource.WHIRLPOOL_PLACE_AURA_SPRITE);
						break;
				default:
						Debug.Log ("case not match!!");
						break;			
				}
		 
				return image;
		}
		
		[Obsolete]
		private Sprite VerifyGetDropImage (Region _region)
		{
				ResourcePathBeta resource = ResourcePathBeta.Instance;
		
				Sprite image = null;
		
				switch (_region) {
				case Region.Destra:
						image = Resources.Load<Sprite> (resource.DESTRA_PLACE_DROP_SPRITE);
						break;
				case Region.Festa:
						image = Resources.Load<Sprite> (resource.FESTA_PLACE_DROP_SPRITE);
						break;
				case Region.Heimlich:
						image = Resources.Load<Sprite> (resource.HEIMLICH_PLACE_DROP);
						break;
				case Region.Glanzend:
						image = Resources.Load<Sprite> (resource.GLANZEND_PLACE_DROP_SPRITE);
						break;
				case Region.Maestos_Hall:
						image = Resources.Load<Sprite> (resource.MAESTOHALL_PLACE_DROP_SPRITE);
						break;
				case Region.Tomb:
						image = Resources.Load<Sprite> (resource.TOMB_PLACE_DROP_SPRITE);
						break;
				case Region.Side_Story:
						image = null;
						break;
				default:
						Debug.Log ("case not match!!");
						break;			
				}
		
				return image;
		}
}
