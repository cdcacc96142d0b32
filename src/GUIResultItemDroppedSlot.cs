/*
 * Shows one dropped reward on the result screen. It starts with a placeholder sprite for the kind
 * of drop, and a reveal coroutine fades a light in, swaps to the real image part way through, may
 * start a looping marker for new items, and then raises onPlayFinished. While clicks are allowed
 * and the slot is unlocked, Update tests the held pointer against the slot's 2D collider each
 * frame to tell a tap from a long press, and any touch also starts the reveal if it has not begun.
 * SoldOut replaces the image, hides the marker and locks input.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;


public class GUIResultItemDroppedSlot : MonoBehaviour {
	#region INNER CLASS
	[System.Serializable]
	public class InnerAlphaValue {

		[Range(0f,1f)]
		public float from;

		public float delay;
		[Range(0f,1f)]
		public float to = 1.0f;
		
		public AnimationCurve curve = new AnimationCurve (
			new Keyframe (0, 0), 
			new Keyframe(1,1)				
		);
		
		public float duration = 1.65f;
	}
	
	#endregion
	
	#region PUBLIC MEMBER
	public Action<GUIResultItemDroppedSlot> onClicked;
	public Action<GUIResultItemDroppedSlot> onPressed;
	public Action onPlayFinished;

	public float pressTime = 0.5f;
	
	[Range(0f,1f)]
	public float minimumOpenItem = 0.8f;

	public bool playAnimationSound = true;

	public TweenAlpha newAlpher;
	public InnerAlphaValue newAlphaVal;

	public InnerAlphaValue lightAlphaVal;

	public AudioSource openItemSound;

	public UI2DSprite itemProfile2dSprite;

	public UISprite lightSprite;

	#endregion
	
	#region INNER MEMBER
	
	private Sprite itemImage;

	private ItemDetails mItemDetail;
	private ItemGroup mItemGroup;
	private Baton mBaton; //Baton Box
	private PhantomKey mPhantomkey;

	/// <summary>
	/// True while the pointer is not over the slot; a release counts as a click only when the last
	/// held frame was over it.
	/// </summary>
	private bool isMouseOver = true;
	private bool isAllowClick;
	private bool isSkipped;

	private float mTouchCountTime;
	private bool isTouchInterrupt;
	
	private bool mStarted;
	private bool isLocked;

	private bool isNewItem;
	#endregion

	public void SetValueOnItemSlot(Baton _baton, Sprite _image, DropItemType _drop) {

		//drop
		this.itemImage = _image;

		//mask
		mBaton = _baton;
		
		ResetToBegin();

		ResourcePathBeta path = ResourcePathBeta.Instance;

		Sprite resultImage = null;
		switch(_drop) {

			case DropItemType.GoldenBatonBox: resultImage = Resources.Load<Sprite>(path.T_BATON_GOLD); break;
			case DropItemType.SilverBatonBox: resultImage = Resources.Load<Sprite>(path.T_BATON_SILVER); break;
			case DropItemType.CopperBatonBox: resultImage = Resources.Load<Sprite>(path.T_BATON_COPPER); break;
			case DropItemType.EpicBatonBox: resultImage = Resources.Load<Sprite>(path.BATON_EPIC_BOX_SPRITE); break;
			// An unmatched drop type is logged and leaves the placeholder sprite null.
			default: Debug.Log("case not match !!"); break;
		}

		itemProfile2dSprite.sprite2D = resultImage;
	}

	public void SetValueOnItemSlot(PhantomKey _phantomkey, Sprite _image) {
		
		//drop
		this.itemImage = _image;
		
		//mask
		mPhantomkey = _phantomkey;
		
		ResetToBegin();
		
		itemProfile2dSprite.sprite2D = Resources.Load<Sprite>(ResourcePathBeta.Instance.T_CARD_DROP);
		
	}
	
	public void SetValueOnItemSlot(ItemDetails _item, Sprite _image) {
		
		
		//Drop 
		this.itemImage = _image;
		
		//Mask
		mItemDetail = _item;
		
		ResetToBegin();
		
		itemProfile2dSprite.sprite2D = Resources.Load<Sprite>(ResourcePathBeta.Instance.T_BAG_DROP);
	
	}
	
	private void ResetToBegin() {
		
		lightSprite.alpha = 0;
		
		newAlpher.GetComponent<UIWidget>().alpha = 0;
	}
	#region INNER METHOD
	
	/// <summary>
	/// With pressTime 0.5, holding on the slot for 0.5 s raises onPressed once and sets
	/// isTouchInterrupt, so the release that follows is not a click. Sliding off the slot resets
	/// the hold timer, and every release resets all touch state.
	/// </summary>
	private void Update() {
		
		if(isAllowClick && !isLocked) {
			
			if (Input.GetMouseButton(0)) {
				
				Vector3 mousePos = UICamera.mainCamera.ScreenToWorldPoint(Input.mousePosition);
				
				
				if(this.collider2D == Physics2D.OverlapPoint(mousePos)) {
					
					isMouseOver = false;
					
					mTouchCountTime += Time.deltaTime;
					
					if(mTouchCountTime >= pressTime && !isTouchInterrupt) {
						isTouchInterrupt = true;
						OnItemPress();
					}
					
					// Any touch on the slot starts the reveal; repeating this each frame has no
					// further effect because Skip acts only once.
					Skip();
					
				} else {
					isMouseOver = true; 
					mTouchCountTime = 0;
				}
				
			}
			
			if(Input.GetMouseButtonUp(0)) {
				
				if(!isMouseOver && !isTouchInterrupt) {
					OnItemClicked();	
				}
				
				isTouchInterrupt = false;
				isMouseOver = true;
				
				mTouchCountTime = 0;
				
			}
			
		}
		
	}
	
	public void AllowClick(bool _isAllow) {
		this.isAllowClick = _isAllow;
		
	}
	#endregion INNER METHOD
	
	#region EVENT METHOD
	private void OnItemClicked() {
		
		if(onClicked != null) {
			
			onClicked(this);
		}
	}
	
	private void OnItemPress() {
		
		if(onPressed != null) {
			onPressed(this);
		}
		
	}
	
	#endregion EVENT METHOD
	
	#region Sparth Animation Methood

	/// <summary>
	/// mStarted keeps the reveal from running twice; the new-item marker and onPlayFinished follow
	/// the end of the light fade.
	/// </summary>
	public void StartAnimation() {
		
		if(!mStarted) {
			
			mStarted = true;
			
			StartCoroutine(LightPlaying(delegate() {
				
				PlayNewAlphaOnTween();
				OnPlayFinished();
			}));
		}
	}
	
	/// <summary>
	/// Skip does not shorten a running reveal; it only starts one that has not begun.
	/// </summary>
	public void Skip() {
		if(!isSkipped) {
			
			isSkipped = true;
			
			if(!mStarted) {
				StartAnimation();
			}
		}
	}

	
	
	/// <summary>
	/// Progress grows by deltaTime / duration. With the default 1.65 s and minimumOpenItem 0.8, the
	/// real image appears about 1.32 s after the delay, and the loop ends once progress reaches 1.
	/// </summary>
	private IEnumerator LightPlaying(Action _callback = null) {
		
		yield return new WaitForSeconds(lightAlphaVal.delay);
		
		openItemSound.Play();
		
		float average = lightAlphaVal.to - lightAlphaVal.from;
		float mCountTime = 0;
		
		bool isItemOpened = false;
		
		while(mStarted) {
			
			mCountTime += Time.deltaTime / lightAlphaVal.duration;
			float target = lightAlphaVal.from + average * lightAlphaVal.curve.Evaluate(mCountTime);
			
			lightSprite.alpha = target;
			
			if(!isItemOpened && mCountTime >= minimumOpenItem) {
				itemProfile2dSprite.sprite2D = this.itemImage;
				isItemOpened = true;
			}
			
			if(mCountTime >= 1) {
				break;
			}
			
			yield return null;
		}
		
		mCountTime = 0;
		
		if(_callback != null) {
			_callback();
		}
		
	}
	
	private void PlayNewAlphaOnTween() {
		
		
		// The looping blink is set up only for new items, and IsNewItem is evaluated afresh at
		// this point.
		if(IsNewItem) {
			newAlpher.style = UITweener.Style.Loop;

			newAlpher.duration = newAlphaVal.duration;
			newAlpher.delay = newAlphaVal.delay;
			
			newAlpher.animationCurve = newAlphaVal.curve;
			
			newAlpher.from = newAlphaVal.from;
			newAlpher.to = newAlphaVal.to;
			
			newAlpher.enabled = true;
			
			newAlpher.ResetToBeginning();
		}
	}

	private void StopNewAlpher() {
		newAlpher.gameObject.SetActive(false);
		newAlpher.enabled = false;
		newAlpher.ResetToBeginning();
	}
	
	
	private void OnPlayFinished() {
		
		if(onPlayFinished != null) {
			onPlayFinished();
		}
		
	}
	#endregion
	
	public void SoldOut() {

		itemProfile2dSprite.sprite2D = Resources.Load<Sprite>(ResourcePathBeta.Instance.SOLD_2D);
		
		StopNewAlpher();

		Lock();
	}

	public void Lock() {
		isLocked = true;
	}

	public void UnLocked() {
		isLocked = false;
	}

	#region OTHERS ACCESSOR
	public ItemDetails ItemDetails {
		get { return mItemDetail; }
	}

	/// <summary>
	/// On first use, looks up the summary's item group whose details equal this slot's item and
	/// caches it. With no item details or no match it returns null, and the search repeats on the
	/// next call.
	/// </summary>
	public ItemGroup Item {
		get { 

			if(mItemGroup == null && mItemDetail != null) {
				

				List<ItemGroup> group = DynamicSingleton<DataManager>.Instance.StagePassedSummary.itemDrops.itemSlots;

				foreach(ItemGroup g in group) {

					if(g.itemDetails.Equals(mItemDetail)) {
						mItemGroup = g;
						break;
					}
				}
			}

			return mItemGroup; 

		}
	}

	public Baton BatonItem {
		get { return mBaton;}
	}

	public PhantomKey PhantomkeyItem {
		get { return mPhantomkey; }
	}

	public Sprite Image {
		get { return itemImage; }
	}

	/// <summary>
	/// The checks run in order, so when more than one source is set, the baton result wins over the
	/// phantom key, which wins over the item details; with none set the item is not new.
	/// </summary>
	public bool IsNewItem {
		get {

			isNewItem = false;

			if(mItemDetail != null) {
				isNewItem = ItemDrops.IsNew(mItemDetail);
			}
			if(mPhantomkey != null) {

				isNewItem = ItemDrops.IsNew(mPhantomkey);
			}
			if(mBaton != null) {

				isNewItem = ItemDrops.IsNew(mBaton);
			}

			return isNewItem; 

		}
	}


	#endregion OTHERS ACCESSR
}
