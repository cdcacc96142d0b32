/*
 * Region chapter buttons take a chapter, event or side story as their value. Each SetValue stores
 * that value and marks the button as a Chapter button, whatever the source type. It also shows the
 * upper-cased name and passes the status to Validation.
 */
using System;
using UnityEngine;

public class GUIRegionChapterButton : GUIRegionBaseButton
{
	public GUIRegionChapterButton ()
	{
	}
	
	public void SetValue (Chapter _chapter,GUIRegionMainPanel.DataStatus _status)
	{
		this.mValue = _chapter;
		buttonType = GUIRegionMainPanel.ButtonType.Chapter;
		nameLabel.text = _chapter.Name.ToUpper();
		Validation (_status);
	}
	public void SetValue (EventDetails _eventDetails,GUIRegionMainPanel.DataStatus _status)
	{
		this.mValue = _eventDetails;
		buttonType = GUIRegionMainPanel.ButtonType.Chapter;
		nameLabel.text = _eventDetails.Name.ToUpper();
		Validation (_status);
	}

	/// <summary>
	/// Side stories also log their id and name before the label is set.
	/// </summary>
	public void SetValue (SideStory _sideStory, GUIRegionMainPanel.DataStatus _status)
	{		
		this.mValue = _sideStory;
		buttonType = GUIRegionMainPanel.ButtonType.Chapter;
		Debug.Log ("side story id :" + _sideStory.Id +" name: "+_sideStory.Name);
		nameLabel.text = _sideStory.Name.ToUpper();
		Validation (_status);
	}

}
