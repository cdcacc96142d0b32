/*
 * Shows one number or upper-cased character on the sibling UILabel and exposes the sibling
 * TweenPosition, tagged as the Top or Center slot.
 */
using UnityEngine;

public class GUIDigitStaminaOnLabel : MonoBehaviour 
{
	public enum PositionState{
		Top,
		Center
	}
	
	public PositionState positionState;
	
	public void SetDigit(int _number)
	{
		UILabel _label = GetComponent<UILabel>();
		_label.text = _number.ToString();
	}
	
	public void SetDigit(string _char)
	{
		UILabel _label = GetComponent<UILabel>();
		_label.text = _char.ToUpper();
	}
	
	public TweenPosition Tween{
		get{
			return GetComponent<TweenPosition>();
		}
	}
}
