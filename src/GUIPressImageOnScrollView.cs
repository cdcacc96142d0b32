/*
 * Tells a tap from a long press on an item inside an NGUI scroll view. OnPress starts a timer, and
 * Update advances it only while the scroll view is not dragging. Reaching pressTime fires
 * onPressed once. A release fires onClicked only if no long press fired and no drag was last seen.
 * All input is ignored until AllowClick(true), and Update does nothing until Init or
 * AddMyComponents has set the drag component.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
[RequireComponent(typeof(UIDragScrollView))]
public class GUIPressImageOnScrollView : MonoBehaviour
{
	public float pressTime = 0.5f;

	private UIDragScrollView mDragScrollView;
	private bool isPress;
	private bool isOnPressed;
	private float countTime;
	private bool isAllowCick;
	private bool isDraging;
	public Action onPressed;
	public Action onClicked;

	/// <summary>
	/// This overload also binds the scroll view that drags on this item are forwarded to.
	/// </summary>
	public void Init (UIScrollView _scrollView)
	{
		mDragScrollView = gameObject.GetComponent<UIDragScrollView> ();
		if (mDragScrollView == null) {
			mDragScrollView = gameObject.AddComponent<UIDragScrollView> ();
		}
		mDragScrollView.scrollView = _scrollView;
	}

	public void Init ()
	{
		mDragScrollView = gameObject.GetComponent<UIDragScrollView> ();
		if (mDragScrollView == null) {
			mDragScrollView = gameObject.AddComponent<UIDragScrollView> ();
		}
	}

	[ContextMenu("Add Required Components (GUI)")]
	public void AddMyComponents ()
	{
		if (gameObject.GetComponent<BoxCollider2D>() != null) {
			global::Radical.RemoveComponent (gameObject, typeof(BoxCollider2D));
		}
		// Adds a 103 by 103 box collider centred on the object when none exists; any 2D collider
		// is removed first.
		if (collider == null) {
			BoxCollider col = gameObject.AddComponent<BoxCollider> ();
			col.size = new Vector3 (103, 103, 1);
			col.center = Vector3.zero;
		}
		if (gameObject.GetComponent<UIDragScrollView> () == null) {
			mDragScrollView = gameObject.AddComponent<UIDragScrollView> ();
		}
	}

	void Update ()
	{
		if (null != mDragScrollView) {
			// While the scroll view drags, counting is skipped and isDraging is set. The flag is
			// cleared only on a later frame where the press is still being counted.
			if (mDragScrollView.scrollView != null && mDragScrollView.scrollView.isDragging) {
				isDraging = true;
				return;
			}
			if (isPress) {
				isDraging = false;
				countTime += Time.deltaTime;
				// With pressTime 0.5, onPressed fires on the first frame at or after half a second
				// of uninterrupted hold. It fires only once, because isPress is then cleared.
				if (countTime >= pressTime) {
					isOnPressed = true;
					if (onPressed != null) {
						onPressed ();
					}
					isPress = false;
				}
			}
		}
	}

	void OnPress (bool _isPress)
	{
		if (!isAllowCick) {
			return;
		}
		if (_isPress) {
			isOnPressed = false;
			countTime = 0f;
			isPress = true;
		} else {
			isPress = false;
			if (!isDraging && !isOnPressed) {
				if (onClicked != null) {
					onClicked ();
				}
			}
		}
	}

	void OnDragOut ()
	{
		if (!isAllowCick) {
			return;
		}
		if (isPress) {
			isPress = false;
		}
	}

	void OnDragOver ()
	{
		if (!isAllowCick) {
			return;
		}
		// Dragging back onto the item restarts the timer from zero but leaves isOnPressed as it
		// was.
		if (!isPress) {
			countTime = 0f;
			isPress = true;
		}
	}

	public void AllowClick (bool _isAllow)
	{
		isAllowCick = _isAllow;
	}
}
