/*
 * Timed action that adds second to the combo timeout and turns both combo lights blue. After Delay
 * seconds, DelayedActionController calls Execute(GameContext), which subtracts the same amount and
 * sets the lights back to normal. The game data and light controllers are not serialized, so the
 * constructor looks them up, and HandleEvent looks them up again after a restore.
 */
using UnityEngine;

[SerializeAll]
public class IncreaseComboTimeAction : IDeserialized, CharacterAction, DelayedAction, IEventListener
{
	float second;
	float duration;
	float time;
    [DoNotSerialize]
    GameData gameData;

    [DoNotSerialize]
    ComboLightController comboLightLeft;
    [DoNotSerialize]
    ComboLightController comboLightRight;

	protected IncreaseComboTimeAction()
	{
	}

	public IncreaseComboTimeAction( float second, float duration)
	{
		this.second = second;
		this.duration = duration;
		this.time = Time.time;

		// Needs initialized game data and a UI root tagged "UIRoot" with children
		// "ComboLight_Left" and "ComboLight_Right"; otherwise these lookups hit null.
		gameData = Singleton<DataInitializer>.Instance.GameContext.GameData;
		var uiRoot = GameObject.FindWithTag("UIRoot").transform;
		comboLightLeft = uiRoot.FindChild("ComboLight_Left").GetComponent<ComboLightController>();
		comboLightRight = uiRoot.FindChild("ComboLight_Right").GetComponent<ComboLightController>();
	}

	public override int GetHashCode()
	{
		int result = 17;
		result = Hash.HashValue(Hash.HashValue(Hash.HashValue(Hash.HashObject(result, this.GetType()), second), duration), time);
		return result;
	}

	public override bool Equals(object obj)
	{
		if(this == obj)
			return true;
		if(obj != null && obj is IncreaseComboTimeAction)
		{
			IncreaseComboTimeAction action = (IncreaseComboTimeAction)obj;
			return action.second == second &&
				action.duration == duration && 
				action.time == time;
		}
		return false;
	}

	/// <summary>
	/// Unlike the attack actions, there is no Contains check here, so each call adds second again
	/// and submits the action.
	/// </summary>
	public void Execute(Vector3 combinedPosition)
    {
        gameData.addComboTimeOut(second);
        comboLightLeft.ChangeComboLightBlue();
        comboLightRight.ChangeComboLightBlue();
        Singleton<DelayedActionController>.Instance.SubmitAction(this);
    }

    /// <summary>
    /// Takes back exactly second, so a raise of 1.5 seconds is removed as 1.5 seconds when the
    /// action expires.
    /// </summary>
    public void Execute(GameContext gameContext)
    {
		gameData.minusComboTimeOut(second);
        comboLightLeft.ChangeComboLightNormal();
        comboLightRight.ChangeComboLightNormal();
    }

    public float Delay
    {
        get { return duration; }
    }

    public void Deserialized()
    {
        EventManager.instance.AddListener(this, Events.Data_Initialized);
    }

    /// <summary>
    /// After a restore, rebuilds the unserialized references and re-applies the blue lights, then
    /// detaches so this runs once.
    /// </summary>
    public bool HandleEvent(IEvent evt)
    {
        gameData = Singleton<DataInitializer>.Instance.GameContext.GameData;
        var uiRoot = GameObject.FindWithTag("UIRoot").transform;
        comboLightLeft = uiRoot.FindChild("ComboLight_Left").GetComponent<ComboLightController>();
        comboLightRight = uiRoot.FindChild("ComboLight_Right").GetComponent<ComboLightController>();
        comboLightLeft.ChangeComboLightBlue();
        comboLightRight.ChangeComboLightBlue();
        EventManager.instance.DetachListener(this, Events.Data_Initialized);
        return false;
    }
}
