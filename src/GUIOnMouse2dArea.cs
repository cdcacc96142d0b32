/*
 * Polls the left mouse button each frame while AllowClick(true) is in effect. While the button is
 * held, it fires onMouseDown on every frame and tests the pointer against this object's 2D
 * collider, firing the in-area or outside callback. On release, it fires onMouseUp and then the
 * in-area or outside variant, based on the last held-frame test.
 */
using UnityEngine;
using System;

public class GUIOnMouse2dArea : MonoBehaviour
{
	
	/// <summary>
	/// The sense is inverted: true means the last held frame was outside the collider. It starts
	/// true, so a release without a prior hold counts as outside.
	/// </summary>
	private bool isMouseOver = true;

	private bool isAllowClick;
	public Action onMouseDown;
	public Action onMouseDownInArea;
	public Action onMouseDownOutSideArea;

	public Action onMouseUp;
	public Action onMouseUpInArea;
	public Action onMouseUpOutSideArea;

	void Update ()
	{
		if (isAllowClick) {
			if (Input.GetMouseButton (0)) {
				if (onMouseDown != null) {
					onMouseDown ();
				}
				// The pointer is mapped through the UI camera, and only up to three overlapping 2D
				// colliders are collected and compared with this one.
				var pnt = UICamera.mainCamera.ScreenToWorldPoint (Input.mousePosition);
				var cols = new Collider2D[3];
				bool isInArea = false;
				if (0 < Physics2D.OverlapPointNonAlloc (pnt, cols)) {
					for (int i = 0; i < cols.Length; i++) {
						if (cols [i] == collider2D) {
							isMouseOver = false;
							isInArea = true;
							if (onMouseDownInArea != null) {
								onMouseDownInArea ();
							}
							break;
						}
					}
				}
				if (!isInArea) {
					isMouseOver = true;
					if (onMouseDownOutSideArea != null) {
						onMouseDownOutSideArea ();
					}
				}
			}
		
			if (Input.GetMouseButtonUp (0)) {
				if (onMouseUp != null) {
					onMouseUp ();
				}
				if (!isMouseOver) {
					if (onMouseUpInArea != null) {
						onMouseUpInArea ();
					}
				} else {
					if (onMouseUpOutSideArea != null) {
						onMouseUpOutSideArea ();
					}
				}
			}
		}
	}

	public void AllowClick (bool _isAllow)
	{
		isAllowClick = _isAllow;
	}

	[ContextMenu("Add Required Components (GUI)")]
	public void AddMyComponents ()
	{
		if (collider2D == null) {
			gameObject.AddComponent<BoxCollider2D> ();
		}
	}

	/// <summary>
	/// Clears every subscriber and the in/out state but leaves isAllowClick unchanged. Unity also
	/// calls Reset in the editor when the component is added or reset.
	/// </summary>
	public void Reset ()
	{
		isMouseOver = true;
		onMouseDown = null;
		onMouseDownInArea = null;
		onMouseDownOutSideArea = null;
		onMouseUp = null;
		onMouseUpInArea = null;
		onMouseUpOutSideArea = null;
	}
}
