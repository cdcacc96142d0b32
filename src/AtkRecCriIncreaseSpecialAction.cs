/*
 * Applies timed percentage boosts to attack, recovery and critical rate by hooking filter
 * delegates onto PlayerData. The first activation for a state key stores itself in the game
 * context and attaches its filters; later activations only add their percentages into that stored
 * action, and every activation submits itself to the DelayedActionController. When a delayed call
 * arrives, only the stored action detaches the filters and clears the key, so stacked boosts end
 * with that action. After a load, the filters are reattached once Data_Initialized fires.
 */
using System;
using UnityEngine;

[SerializeAll]
public class AtkRecCriIncreaseSpecialAction : IDeserialized, CharacterAction, DelayedAction, IEventListener
{
    /// <summary>
    /// Game-context key under which the live action is kept; activations sharing it stack together.
    /// </summary>
    private string stateKey;
	private float attackIncreasePercent;
	private float recoveryIncreasePercent;
	private float criticalIncreasePercent;
	private float duration;

	[DoNotSerialize]
	protected GameContext gameContext;

	protected AtkRecCriIncreaseSpecialAction(){}
	
	public AtkRecCriIncreaseSpecialAction(
		float attackIncreasePercent,
		float recoveryIncreasePercent,
		float criticalIncreasePercent,
		float duration,
        string stateKey)
	{
		this.attackIncreasePercent = attackIncreasePercent;
		this.recoveryIncreasePercent = recoveryIncreasePercent;
		this.criticalIncreasePercent = criticalIncreasePercent;
		this.duration = duration;
        this.stateKey = stateKey;
	}

    public override int GetHashCode()
    {
        return Hash.HashObject(Hash.HashObject(17, GetType()), stateKey);
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(this, obj))
            return true;
        if (obj != null && obj is AtkRecCriIncreaseSpecialAction)
        {
            AtkRecCriIncreaseSpecialAction other = (AtkRecCriIncreaseSpecialAction)obj;
            return other.attackIncreasePercent == this.attackIncreasePercent &&
                   other.recoveryIncreasePercent == this.recoveryIncreasePercent &&
                   other.criticalIncreasePercent == this.criticalIncreasePercent &&
                   other.duration == this.duration;
        }

        return false;
    }

    public void Execute (Vector3 combinedPosition)
    {
        GameContext gameContext = Singleton<DataInitializer>.Instance.GameContext;
        PlayerData playerData = Singleton<DataInitializer>.Instance.GameContext.PlayerData;

        if (false == gameContext.ContainsKey(this.stateKey))
        {
            gameContext.SetValue(this.stateKey, this);

            playerData.AttackPowerFilters += AttackFilter;
            playerData.RecFilters += RecoveryFilter;
            playerData.CriticalRateFilters += CriticalRateFilter;
        }
        else
        {
            // The filters read the stored action's fields on every call, so adding into them
            // raises the live boost at once; e.g. two 0.1 attack activations give 0.2.
            var act = gameContext.GetValue<AtkRecCriIncreaseSpecialAction>(this.stateKey, this);
            act.attackIncreasePercent += attackIncreasePercent;
            act.recoveryIncreasePercent += recoveryIncreasePercent;
            act.criticalIncreasePercent += criticalIncreasePercent;
            Debug.Log(act.attackIncreasePercent);
            Debug.Log(act.recoveryIncreasePercent);
            Debug.Log(act.criticalIncreasePercent);
        }

        // Submitted even when stacking, so each activation schedules its own delayed call; calls
        // from actions that are not the stored one return early.
        Singleton<DelayedActionController>.Instance.SubmitAction(this);
    }

    public void Execute(GameContext gameContext)
    {
        Debug.Log("DelayedAction Activated");

        // A null default makes the check fail when nothing or a different action is stored, so
        // only the action owning the key tears down.
        if (!ReferenceEquals(gameContext.GetValue<AtkRecCriIncreaseSpecialAction>(stateKey, null), this))
            return;

        gameContext.Remove(stateKey);

        PlayerData playerData = gameContext.PlayerData;

        playerData.AttackPowerFilters -= AttackFilter;
        playerData.RecFilters -= RecoveryFilter;
        playerData.CriticalRateFilters -= CriticalRateFilter;
    }

    #region DelayedAction implementation
    public float Delay
    {
        get { return duration; }
    }   
    #endregion
    #region IDeserialized implementation

    /// <summary>
    /// Defers filter reattachment until the Data_Initialized event, handled below.
    /// </summary>
    public void Deserialized ()
    {
        EventManager.instance.AddListener(this, Events.Data_Initialized);
    }

    #endregion

    #region EventHandler implementation

    public bool HandleEvent (IEvent evt)
    {
        PlayerData playerData = Singleton<DataInitializer>.Instance.GameContext.PlayerData;

        playerData.AttackPowerFilters += AttackFilter;
        playerData.RecFilters += RecoveryFilter;
        playerData.CriticalRateFilters += CriticalRateFilter;

        // Detaching after one run keeps later Data_Initialized events from adding the filters a
        // second time.
        EventManager.instance.DetachListener(this, Events.Data_Initialized);
        return false;
    }

    #endregion
    #region Filter Delegate

    /// <summary>
    /// Adds the floored share; e.g. val 200 with 0.15 gives 200 + 30 = 230, while 0.004 of 200
    /// floors to 0 and adds nothing.
    /// </summary>
    private void AttackFilter(ref int val)
    {
		Debug.Log("AttakPower Before - " + val);
		val += Mathf.FloorToInt(this.attackIncreasePercent * val);
		Debug.Log("AttakPower After - " + val);
	}

	private void RecoveryFilter(ref int val)
    {
		Debug.Log("Recovery Before - " + val);
        val += Mathf.FloorToInt(this.recoveryIncreasePercent * val);
		Debug.Log("Recovery After - " + val);
    }

    /// <summary>
    /// Not floored, since the rate is a float; e.g. 0.2 with 0.5 gives 0.2 + 0.1 = 0.3.
    /// </summary>
    private void CriticalRateFilter(ref float val)
    {
		Debug.Log("Critical Before - " + val);
        val += this.criticalIncreasePercent * val;
		Debug.Log("Critical After - " + val);
	}

    #endregion
}
