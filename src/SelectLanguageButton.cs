/*
 * Wraps the bouncing submit button with a lock flag: while locked, clicks and presses are ignored
 * and the slot and label stay grey. onClicked is raised after the scale bounce on click, or at
 * once on UpIn.
 */
using UnityEngine;

public class SelectLanguageButton : GUI2DBaseButtonBouncer 
{	
	public TweenAlpha tweenAlpha;
	
	public UITexture slotTexture;
	public UILabel nameLabel;
	
	private bool isLocked = false;
	public System.Action onClicked;
	
	private void Awake () 
	{
		InitSet();
		SetValueOnButtonBounce();
	}
	
	private void SetValueOnButtonBounce()
	{
		onClick = delegate () {
			if ( !isLocked )
			{
				// onClicked fires only once the scale tween completes.
				PlayOnceScaleOnTween(delegate () {
					OnItemClick();
				});
			}
		};
		
		onPressed = (bt) => {
			if ( !isLocked )
			{
				if ( bt == MouseEvents.DownIn ) 
				{ 						
					DropItem(true); 
				}
				else if ( bt == MouseEvents.DownOut )
				{
					DropItem(false);
				}
				else if( bt == MouseEvents.Up )
				{
					DropItem(false);
				}
				else if ( bt == MouseEvents.UpIn)
				{
					OnItemClick();
				}
			}
		};
	}

	private void OnItemClick()
	{
		if ( onClicked != null ) onClicked.Invoke();
	}
	
	public void Lock ()
	{
		DropItem(true);
		
		isLocked = true;
		
		// isLocked blocks the handlers here, and AllowClick(false) also disables the base button's
		// clicks.
		AllowClick(false);
	}

	public void UnLocked ()
	{
		DropItem(false);
		
		isLocked = false;
		
		AllowClick(true);
	}
	
	private void DropItem (bool _isDrop)
	{
		if ( _isDrop )
		{
			slotTexture.color = Color.gray;
			nameLabel.color = Color.gray;
		}
		else
		{
			slotTexture.color = Color.white;
			nameLabel.color = Color.white;
		}
	}
}
