/*
 * Fills one developer group entry, showing the group name upper-cased between dashes and the names
 * one per line.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GUIOptionDevelopersDisplay : MonoBehaviour
{
	public UILabel	grouplabel;
	public UILabel	listNameLabel;

	#region Function Normal
	private void Update()
	{

	}
	#endregion

	#region Function Custom
	public void SetValueOnDeveloperDisplay(string _group, List<string> _developersName)
	{
		string group = "- " + _group.ToUpper() + " -";
		
		string devName = string.Empty;
		for (int i = 0; i < _developersName.Count; i++)
		{
			// A newline goes only between names, so ["A", "B"] gives "A\nB" and an empty list
			// gives an empty string.
			string strLong = i < _developersName.Count-1 ? "\n" : string.Empty;
			devName += _developersName[i] + strLong;
		}

		grouplabel.text		= group;
		listNameLabel.text	= devName;
	}
	#endregion
}
