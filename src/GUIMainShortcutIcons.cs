/*
 * Drives one shortcut icon on the main screen: it slides an icon and its stand between start and
 * end positions, greys the icon while pressed, and raises a click callback once the press-scale
 * animation ends. FadeIn starts both position tweens, then caches the mouse-area and scale
 * components and wires their handlers, so AllowClick and the mouse handlers depend on FadeIn
 * having run first. Only the icon tween reports completion. On fade-in, that completion refreshes
 * the notification dot for some icon types before onStartFinished fires; on fade-out it fires
 * onEndFinished.
 */
using System;
using UnityEngine;

public class GUIMainShortcutIcons : MonoBehaviour
{
		public enum IconType
		{
				Band,
				Inventory,
				LeaderBoard,
				Friends,
				More,
				Store}
		;
	
		public IconType iconType;
		public TweenPosition iconMove;
		public TweenPosition standMove;
		public GUIMoveValue iconVal;
		public GUIMoveValue standVal;
	
		/// <summary>
		/// Read only when iconType is LeaderBoard, by SetRank.
		/// </summary>
		public InnerLeaderBoardComponent leaderboardComponent;
		public GameObject notificationDot;
		public UISprite[] iconSprites;
	
		public UILabel nameLabel;
	
		private GUIOnMouse2dArea btnOnMouse;
		private GUITransformScaleOnMouseActive scaleActive;
		public GUITransformScaleMouseActiveValue scaleVal;
	
	
		public System.Action onStartFinished;
		public System.Action onEndFinished;
		public System.Action<GUIMainShortcutIcons> onClicked;
	
		[Serializable]
		public class InnerLeaderBoardComponent
		{
				public UISprite cupSprite;
				public UILabel numberRankLabel;
		}
	
		public void FadeIn ()
		{
				PlayOnTween (true);
		
				// The components are looked up once and kept, so later fades reuse them.
				if (btnOnMouse == null) {
						btnOnMouse = GetComponent<GUIOnMouse2dArea> ();
				}
		
				if (scaleActive == null) {
						scaleActive = GetComponent<GUITransformScaleOnMouseActive> ();
				}
				SetScaleValue ();					
				Set2dMouse ();			
		}
	
		private void SetScaleValue ()
		{
				scaleActive.pressScale = scaleVal.pressScale;
				scaleActive.pressDuration = scaleVal.pressDuration;
				scaleActive.pressCurve = scaleVal.pressCurve;
				scaleActive.pressDelay = scaleVal.pressDelay;
				scaleActive.releaseScale = scaleVal.releaseScale;
				scaleActive.releaseDuration = scaleVal.releaseDuration;
				scaleActive.releaseCurve = scaleVal.releaseCurve;
				scaleActive.releaseDelay = scaleVal.releaseDelay;
		}
	
		public void FadeOut ()
		{
				PlayOnTween (false);
		}
	
		public void AllowClick (bool _isAllow)
		{
				// Throws if called before the first FadeIn, since btnOnMouse is only cached there.
				btnOnMouse.AllowClick (_isAllow);
		}
	
		private void Set2dMouse ()
		{
				// Pressing inside greys the icon and starts the press scale; pressing outside
				// restores colours and starts the release scale; releasing inside restores colours
				// and starts the click sequence.
				btnOnMouse.onMouseDownInArea = delegate() {
						scaleActive.IsMouseReleasing = false;
						OnItemPress ();
				};
		
				btnOnMouse.onMouseDownOutSideArea = delegate() {
						scaleActive.IsMousePressing = false;
						OnItemRelease ();
				};
		
				btnOnMouse.onMouseUpInArea = delegate() {
						DropItem (false);
						OnItemClick ();
				};
		
		}
	
		private void PlayOnTween (bool _isFadeIn)
		{
				PlayIconMove (_isFadeIn);
				PlayStandMove (_isFadeIn);
		}
	
		private void PlayIconMove (bool _isFadeIn)
		{
				// Only this tween's finish handler is replaced. The stand tween has no handler, so
				// completion timing follows the icon tween alone.
				if (iconMove.onFinished.Count > 0) {
						iconMove.onFinished.Clear ();
				}
		
				EventDelegate.Callback cback;
				if (_isFadeIn) {
						iconMove.enabled = true;
						iconMove.duration = iconVal.durationIn;
						iconMove.delay = iconVal.delayIn;
						iconMove.animationCurve = iconVal.curveIn;
			
						iconMove.from = iconVal.start;
						iconMove.to = iconVal.end;
			
						iconMove.ResetToBeginning ();
			
						cback = OnStartFinished;
				} else {
						iconMove.enabled = true;
						iconMove.duration = iconVal.durationOut;
						iconMove.delay = iconVal.delayOut;
						iconMove.animationCurve = iconVal.curveOut;
			
						// Fade-out plays the same path in reverse, from end back to start.
						iconMove.from = iconVal.end;
						iconMove.to = iconVal.start;
			
						iconMove.ResetToBeginning ();
			
						cback = OnEndFinished;
				}	
				iconMove.AddOnFinished (cback);
		}
	
		private void PlayStandMove (bool _isFadeIn)
		{
				if (_isFadeIn) {
						standMove.enabled = true;
						standMove.duration = standVal.durationIn;
						standMove.delay = standVal.delayIn;
						standMove.animationCurve = standVal.curveIn;
			
						standMove.from = standVal.start;
						standMove.to = standVal.end;
			
						standMove.ResetToBeginning ();
				} else {
						standMove.enabled = true;
						standMove.duration = standVal.durationOut;
						standMove.delay = standVal.delayOut;
						standMove.animationCurve = standVal.curveOut;
			
						standMove.from = standVal.end;
						standMove.to = standVal.start;
			
						standMove.ResetToBeginning ();
				}	
		}
	
		private void OnItemPress ()
		{
				// Greys the icon only when the scale component does not already report a press in
				// progress.
				if (!scaleActive.IsMousePressing) {
						DropItem (true);
				}
				scaleActive.OnGUIMousePress ();
		}

		private void OnItemRelease ()
		{

				if (!scaleActive.IsMouseReleasing) {
						DropItem (false);
				}
				scaleActive.OnGUIMouseRelease ();
		}

		private void OnItemClick ()
		{
				scaleActive.OnGUIMouseClick ();
				// Assigned after the click animation starts and replacing any earlier handler, so
				// onClicked runs once the scale animation reports it has finished.
				scaleActive.onFinished = delegate() {
                    if (onClicked != null) {
                        onClicked(this);
                    }
				};
		}
	
		public void DropItem (bool _isDroped)
		{

				if (_isDroped) {
						foreach (UISprite spr in iconSprites) {
								spr.color = Color.gray;
						}
						nameLabel.effectColor = Color.gray;
				} else {
						foreach (UISprite spr in iconSprites) {
								spr.color = Color.white;
						}
						nameLabel.effectColor = Color.white;
				}
		}
	
		public void SetRank (int _ranks, System.Action _callback = null)
		{
				if (iconType != IconType.LeaderBoard) {
						return;
				}
				// The "#,0" format adds group separators and keeps at least one digit: 1234567
				// becomes "1,234,567" under comma grouping, and 0 stays "0". Non-leaderboard icons
				// return earlier, so their callback never runs.
				leaderboardComponent.numberRankLabel.text = _ranks.ToString ("#,0");
				if (_callback != null) {
						_callback ();
		 		}
		}
		public void UpdateRank ()
		{
		}
	
		private void OnStartFinished ()
		{
				// The dot is recomputed each time the icon finishes sliding in. Inventory shows it
				// when carried weight exceeds the player's maximum; Friends shows it when
				// TempFriendRequestsCount is below FriendRequestsCount.
				if (iconType == IconType.Inventory || iconType == IconType.Friends) {
						if (iconType == IconType.Inventory) {
								if (DynamicSingleton<DataManager>.Instance.Inventory.GetWeight () > Player.Instance.MaxWeight) {
										notificationDot.SetActive (true);
								} else {
										notificationDot.SetActive (false);
								}
						} else {
								if ((Player.Instance.TempFriendRequestsCount) < Player.Instance.FriendRequestsCount) {
										notificationDot.SetActive (true);
								} else {
										notificationDot.SetActive (false);
								}
						}
			
				}
				if (iconType == IconType.More) {
						// More shows the dot whenever the manager's gift-box count differs from
						// the inventory's gift-box count, in either direction.
						if (Singleton<GUIServiceBackgroundManager>.Instance.GiftBoxItemCount != DynamicSingleton<DataManager>.Instance.Inventory.FindAllGiftBoxes ().Count) {
								notificationDot.SetActive (true);
						} else {
								notificationDot.SetActive (false);
						}
				}
		
				if (onStartFinished != null) {
						onStartFinished ();
				}
		}
	
		private void OnEndFinished ()
		{
				if (onEndFinished != null) {
						onEndFinished ();
				}
		}
	
		public void ResetToBegin ()
		{
				// Snaps both objects straight to their start positions without playing a tween or
				// firing callbacks.
				iconMove.transform.localPosition = iconVal.start;
				standMove.transform.localPosition = standVal.start;
		}
}
