/*
 * Raises onClicked when a left-button press and its release both happen while clicks are allowed,
 * so a press made earlier does nothing.
 */
using UnityEngine;
using System;

public class GUIResultSkipButton : MonoBehaviour
{
	private bool isAllowClick;
	private bool isClicked;

	public System.Action onClicked;

	private void Update()
	{
		if (isAllowClick)
		{
			if (Input.GetMouseButtonDown(0))
			{
				isClicked = true;
			}
			if (Input.GetMouseButtonUp(0))
			{
				if (isClicked && onClicked != null)
				{
					onClicked();
				}
				isClicked = false;
			}
		}
	}
	public void AllowClick(bool _isAllow)
	{
		this.isAllowClick = _isAllow;
	}
}
