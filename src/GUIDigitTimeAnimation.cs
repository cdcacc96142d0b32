/*
 * Drives one digit of an mm:ss countdown read from the player's remaining seconds, rolling it with
 * two stacked labels: the one tagged Top waits above and the one tagged Center is visible. Begin
 * fetches the player, loads the current digit and registers Play as this slot's change listener.
 * Update then calls Play whenever the slot's digit changes, tweening the Top label down to center
 * and the Center label down to bottom. Set, called from outside once a roll ends, moves the label
 * that left back to the top, swaps the two tags and preloads that label with the next digit. Stop
 * clears the listeners and rolls a zero in.
 */
using System;
using UnityEngine;

public class GUIDigitTimeAnimation : MonoBehaviour 
{
	/// <summary>
	/// Which digit of mm:ss this instance shows: tens of minutes, units of minutes, tens of seconds
	/// or units of seconds.
	/// </summary>
	public enum NumberOfPointer{
		MinutePoint1, 
		MinutePoint2, 
		SecondPoint1, 
		SecondPoint2
	}
	
	public NumberOfPointer numberOfPointer;
	
	/// <summary>
	/// Local y values for the waiting, visible and exited slots; only y is tweened, and each label
	/// keeps its x and z.
	/// </summary>
	public float topPosition = 0;
	public float centerPosition = 0;
	public float bottomPosition = 0;

	/// <summary>
	/// Roll time for a normal digit change; the minimum duration is used by Begin and Stop for a
	/// quick snap.
	/// </summary>
	public float normalDuration = 0;
	public float minimunDuration = 0;
	
	/// <summary>
	/// Expected to hold exactly one Top and one Center label, because WillChangePosition
	/// dereferences both.
	/// </summary>
	public GUIDigitStaminaOnLabel[] timeOnLabels = new GUIDigitStaminaOnLabel[2];
	
	private Player player;
	private bool isStop;
	
	/// <summary>
	/// Last digit reported for each slot; it is updated only when a listener exists, so changes
	/// before Begin are not recorded.
	/// </summary>
	private int lastSec1;
	private int lastSec2;
	private int lastMin1;
	private int lastMin2;
	
	private System.Action onSecond1ChangeListener, onSecond2ChangeListener,
		onMinute1ChangeListener, onMinute2ChangeListener;
	
	/// <summary>
	/// Starts stopped and places each label at its slot's height, showing 0 on the visible one; any
	/// other tag throws.
	/// </summary>
	void Start () 
	{
		isStop = true;
		lastSec1 = 0;
		lastSec2 = 0;
		lastMin1 = 0;
		lastMin2 = 0;
		
		foreach(GUIDigitStaminaOnLabel _label in timeOnLabels)
		{
			switch (_label.positionState) 
			{
			case GUIDigitStaminaOnLabel.PositionState.Top:
				_label.transform.localPosition = new Vector3(_label.transform.localPosition.x, topPosition, _label.transform.localPosition.z);
				break;
			case GUIDigitStaminaOnLabel.PositionState.Center:
				_label.transform.localPosition = new Vector3(_label.transform.localPosition.x, centerPosition, _label.transform.localPosition.z);
				_label.SetDigit(0);
				break;
			default:
				throw new ArgumentOutOfRangeException();
			}
		}
	}
	
	private void Update()
	{
		if (isStop)
		{
			return;
		}
		// A full stamina bar ends the countdown: Stop rolls in a zero and halts further updates.
		if(player.IsStaminaFull)
		{
			Stop();
			return;
		}
		// Example: 125.7 s floors to 125 (2:05), which gives slot digits 0, 2, 0 and 5.
		int mSeconds = Mathf.FloorToInt(player.RemainingSeconds); 
	
		if(numberOfPointer == NumberOfPointer.MinutePoint1)
		{
			// Equal to mSeconds/600, the tens of minutes; mod 6 keeps it in 0..5.
			int mMin1 = ((mSeconds/10)/60);
			int mCalMin1 = mMin1%6;
			if(mCalMin1 != lastMin1)
			{
				if(onMinute1ChangeListener != null) {
					lastMin1 = mCalMin1;
					onMinute1ChangeListener();	
				}
			}
		}
		
		if(numberOfPointer == NumberOfPointer.MinutePoint2)
		{
			int mMin2 = mSeconds / 60;
			int mCalMin2 = mMin2%10;
			if(mCalMin2 != lastMin2)
			{
				if(onMinute2ChangeListener != null) {
					lastMin2 = mCalMin2;
					onMinute2ChangeListener();	
				}
			}
		}
		
		if(numberOfPointer == NumberOfPointer.SecondPoint1)
		{
			int mSec1 = mSeconds/10;
			int mCalSec1 = mSec1%6;
			if(mCalSec1 != lastSec1)
			{
				if(onSecond1ChangeListener != null) {
					lastSec1 = mCalSec1;
					onSecond1ChangeListener();	
				}
			}
		}
		
		if(numberOfPointer == NumberOfPointer.SecondPoint2)
		{
			int mSec2 = mSeconds%10;
			if(mSec2 != lastSec2)
			{
				if(onSecond2ChangeListener != null) {
					lastSec2 = mSec2;
					onSecond2ChangeListener();	
				}
			}
		}
	}
	
	/// <summary>
	/// Ignored while stopped; otherwise it recycles the labels after a roll.
	/// </summary>
	public void Set()
	{
		if(isStop) return;
		Reposition();
	}
	
	private void Reposition()
	{
		foreach(GUIDigitStaminaOnLabel _label in timeOnLabels)
		{
			// The Center-tagged label has just rolled to the bottom, so snapping it to the top
			// readies it for the next roll.
			if(_label.positionState == GUIDigitStaminaOnLabel.PositionState.Center)
			{
				_label.transform.localPosition = new Vector3(_label.transform.localPosition.x, topPosition, _label.transform.localPosition.z);
				break;
			}
		}
		
		WillChangePosition();
	}
	
	private void WillChangePosition()
	{
		GUIDigitStaminaOnLabel _topLabel = null;
		GUIDigitStaminaOnLabel _centerLabel = null;
		
		
		foreach(GUIDigitStaminaOnLabel _label in timeOnLabels)
		{
			if(_label.positionState == GUIDigitStaminaOnLabel.PositionState.Center)
			{
				_centerLabel = _label;
			}
			
			if(_label.positionState == GUIDigitStaminaOnLabel.PositionState.Top)
			{
				_topLabel = _label;
			}
		}
		
		// After the swap, _centerLabel names the label now waiting above, and that label gets the
		// upcoming digit.
		_centerLabel.positionState = GUIDigitStaminaOnLabel.PositionState.Top;
		_topLabel.positionState = GUIDigitStaminaOnLabel.PositionState.Center;
		
		int _number = FoundNumberOnDigit(numberOfPointer);
		_centerLabel.SetDigit(_number);
	}
	
	/// <summary>
	/// Returns the digit this slot will show next in a countdown, which is one below the current
	/// digit. At 0 it wraps to one below the matching digit of SecondsPerStamina, or to 5 or 9 when
	/// that digit is also 0. The branch is chosen by the numberOfPointer field.
	/// </summary>
	private int FoundNumberOnDigit(NumberOfPointer _pointer)
	{
		// The player is only assigned by Begin.
		if(player == null)
		{
			Debug.LogWarning("Player Don't Have");
			return 0;
		}
		
		int mSeconds = Mathf.FloorToInt(player.RemainingSeconds); 
		
		int _number = 0;
		
        if(numberOfPointer == NumberOfPointer.MinutePoint1)
		{
			int mMin1 = ((mSeconds/10)/60);
			int mCalMin1 = mMin1%6;
			
			if(mCalMin1 == 0)
			{
				int mSecPerStamina = ((player.SecondsPerStamina/10)/60)%6;
				if(mSecPerStamina == 0)
				{
					_number = 5;
				}
				else 
				{
					_number = mSecPerStamina - 1;
				}
				
			}
			else 
			{
				_number = mCalMin1 - 1;
			}
					
		}
		
		// Example: 125 s gives 2, so 1 is returned; 59 s gives 0, and with SecondsPerStamina 300
		// the result is 5 - 1 = 4.
		if(numberOfPointer == NumberOfPointer.MinutePoint2)
		{
			int mMin2 = mSeconds / 60;
			int mCalMin2 = mMin2%10;
			if(mCalMin2 == 0)
			{
				int mSecPerStamina = ((player.SecondsPerStamina/60)%10);
				if(mSecPerStamina == 0)
				{
					_number = 9;
				}
				else 
				{
					_number = mSecPerStamina - 1;
				}
				
			}
			else 
			{
				_number = mCalMin2 - 1;
			}
		}
		
		if(numberOfPointer == NumberOfPointer.SecondPoint1)
		{
			int mSec1 = mSeconds/10;
			int mCalSec1 = mSec1%6;
			
			if(mCalSec1 == 0)
			{
				int mSecPerStamina = (player.SecondsPerStamina/10)%6;
				if(mSecPerStamina == 0)
				{
					_number = 5;
				}
				else 
				{
					_number = mSecPerStamina - 1;
				}
				
			}
			else 
			{
				_number = mCalSec1 - 1;
			}
		}
		
		if(numberOfPointer == NumberOfPointer.SecondPoint2)
		{
			int mSec2 = mSeconds%10;
			if(mSec2 == 0)
			{
				int mSecPerStamina = (player.SecondsPerStamina/10)%6;
				if(mSecPerStamina == 0)
				{
					_number = 9;
				}
				else 
				{
					_number = mSecPerStamina - 1;
				}
				
			}
			else 
			{
				_number = mSec2 - 1;
			}
		}
		
		return _number;
	}
	
	/// <summary>
	/// Starts a roll without changing the tags: Top moves to center and Center moves to bottom over
	/// normalDuration, and ResetToBeginning restarts each tween from its new from value.
	/// </summary>
	public void Play()
	{
		foreach(GUIDigitStaminaOnLabel _label in timeOnLabels)
		{
			if(_label.positionState == GUIDigitStaminaOnLabel.PositionState.Top)
			{	
				_label.Tween.enabled = true;
				_label.Tween.duration = normalDuration;
				_label.Tween.delay = 0f;
				_label.Tween.from = new Vector3(_label.transform.localPosition.x, topPosition, _label.transform.localPosition.z);
				_label.Tween.to = new Vector3(_label.transform.localPosition.x, centerPosition, _label.transform.localPosition.z);
				_label.Tween.ResetToBeginning();
			}
			
			if(_label.positionState == GUIDigitStaminaOnLabel.PositionState.Center)
			{
				_label.Tween.enabled = true;
				_label.Tween.duration = normalDuration;
				_label.Tween.delay = 0f;
				_label.Tween.from = new Vector3(_label.transform.localPosition.x, centerPosition, _label.transform.localPosition.z);
				_label.Tween.to = new Vector3(_label.transform.localPosition.x, bottomPosition, _label.transform.localPosition.z);
				_label.Tween.ResetToBeginning();
			}
		}
	}
	
	public void Begin()
	{
		isStop = false;
		// Player is captured here; Update and FoundNumberOnDigit read it only after this point.
		player = Player.Instance;
		
		foreach(GUIDigitStaminaOnLabel _label in timeOnLabels)
		{
			if(_label.positionState == GUIDigitStaminaOnLabel.PositionState.Top)
			{
				int _number = 0;
				int _stamina = Mathf.FloorToInt(player.RemainingSeconds);
				if(numberOfPointer == NumberOfPointer.MinutePoint1)
				{
					int mMin1 = ((_stamina/10)/60);
					int mCalMin1 = mMin1%6;
					_number = mCalMin1;
					// Only this slot's listener is registered, so Update rolls just this digit.
					onMinute1ChangeListener = Play;
				}
				
				if(numberOfPointer == NumberOfPointer.MinutePoint2)
				{
					int mMin2 = _stamina / 60;
					int mCalMin2 = mMin2%10;
					_number = mCalMin2;
					onMinute2ChangeListener = Play;
				}
				
				if(numberOfPointer == NumberOfPointer.SecondPoint1)
				{
					int mSec1 = _stamina/10;
					int mCalSec1 = mSec1%6;
					_number = mCalSec1;
					onSecond1ChangeListener = Play;
				}
				
				if(numberOfPointer == NumberOfPointer.SecondPoint2)
				{
					int mSec2 = _stamina%10;
					_number = mSec2;
					onSecond2ChangeListener = Play;
				}
				
				_label.SetDigit(_number);
				
				// Both labels roll at once over minimunDuration, so the current digit appears
				// quickly.
				_label.Tween.enabled = true;
				_label.Tween.duration = minimunDuration;
				_label.Tween.delay = 0f;
				_label.Tween.from = new Vector3(_label.transform.localPosition.x, topPosition, _label.transform.localPosition.z);
				_label.Tween.to = new Vector3(_label.transform.localPosition.x, centerPosition, _label.transform.localPosition.z);
				_label.Tween.ResetToBeginning();
			}
			
			if(_label.positionState == GUIDigitStaminaOnLabel.PositionState.Center)
			{
				_label.Tween.enabled = true;
				_label.Tween.duration = minimunDuration;
				_label.Tween.delay = 0f;
				_label.Tween.from = new Vector3(_label.transform.localPosition.x, centerPosition, _label.transform.localPosition.z);
				_label.Tween.to = new Vector3(_label.transform.localPosition.x, bottomPosition, _label.transform.localPosition.z);
				_label.Tween.ResetToBeginning();
			}
		}
	}
	
	/// <summary>
	/// Halts Update and unregisters all four listeners, then rolls a zero in from the top.
	/// </summary>
	public void Stop()
	{
		isStop = true;
		
		onMinute1ChangeListener = null;
		onMinute2ChangeListener = null;
		onSecond1ChangeListener = null;
		onSecond2ChangeListener = null;
		
		foreach(GUIDigitStaminaOnLabel _label in timeOnLabels)
		{
			if(_label.positionState == GUIDigitStaminaOnLabel.PositionState.Top)
			{	
				_label.SetDigit(0);
				
				_label.Tween.enabled = true;
				_label.Tween.duration = minimunDuration;
				_label.Tween.delay = 0f;
				_label.Tween.from = new Vector3(_label.transform.localPosition.x, topPosition, _label.transform.localPosition.z);
				_label.Tween.to = new Vector3(_label.transform.localPosition.x, centerPosition, _label.transform.localPosition.z);
				_label.Tween.ResetToBeginning();
			}
			
			if(_label.positionState == GUIDigitStaminaOnLabel.PositionState.Center)
			{
				_label.Tween.enabled = true;
				_label.Tween.duration = minimunDuration;
				_label.Tween.delay = 0f;
				// The roll starts from the label's current y instead of centerPosition, because
				// the label may be mid-roll.
				_label.Tween.from = new Vector3(_label.transform.localPosition.x, _label.transform.localPosition.y, _label.transform.localPosition.z);
				_label.Tween.to = new Vector3(_label.transform.localPosition.x, bottomPosition, _label.transform.localPosition.z);
				_label.Tween.ResetToBeginning();
			}
			
		}
	}
}
