/*
 * Timed action that rewrites each damage passing through the player's AttackDamageFilters so it
 * carries the caster's genre. Execute(Vector3) adds the filter and submits the action to
 * DelayedActionController, and Delay reports the duration. Execute(GameContext) removes the filter
 * again. After a restore, Deserialized waits for Data_Initialized, and HandleEvent then re-adds
 * the filter to the loaded PlayerData.
 */
using UnityEngine;

[SerializeAll]
public partial class ChangeGenreAction : IDeserialized, CharacterAction, DelayedAction, IEventListener
{
	private float duration;
    private Genre characterGenre;

    protected ChangeGenreAction() { }

    public ChangeGenreAction(float duration, Genre characterGenre)
    {
		this.duration = duration;
        this.characterGenre = characterGenre;
    }

	/// <summary>
	/// The hash covers the type and the duration, matching Equals, which compares the duration
	/// only.
	/// </summary>
	public override int GetHashCode ()
	{
		return Hash.HashValue( Hash.HashObject(17, GetType()), duration);
	}
	
	public override bool Equals (object obj)
	{
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            
            if(obj != null && obj is ChangeGenreAction)
            {
                ChangeGenreAction other = obj as ChangeGenreAction;
                return other.duration == duration;
            }
            return false;
	}
	
	public void Execute (Vector3 combinedPosition)
	{
        // The filter is added only when the controller does not already report containing this
        // action. The action is submitted in either case.
        if (!Singleton<DelayedActionController>.Instance.Contains(this))
			Singleton<DataInitializer>.Instance.GameContext.PlayerData.AttackDamageFilters += ChangeAttackGenre;
		Singleton<DelayedActionController>.Instance.SubmitAction(this);
	}

    public void Execute(GameContext gameContext)
    {
        Singleton<DataInitializer>.Instance.GameContext.PlayerData.AttackDamageFilters -= ChangeAttackGenre;
    }

    public float Delay {
		get {
			return duration;
		}
	}

    public void Deserialized()
    {
        EventManager.instance.AddListener(this, Events.Data_Initialized);
    }

    public bool HandleEvent(IEvent evt)
    {
        Singleton<DataInitializer>.Instance.GameContext.PlayerData.AttackDamageFilters += ChangeAttackGenre;

        // Detaching after the first Data_Initialized means a restored filter is re-added only
        // once.
        EventManager.instance.DetachListener(this, Events.Data_Initialized);

        return false;
    }

    /// <summary>
    /// The band's damage takes the caster's genre while the action lasts.
    /// </summary>
    private void ChangeAttackGenre(ref Damage damage, bool prediction)
    {
        // Every field of the damage is kept except its genre. The prediction flag is not read.
        damage = new Damage(damage.Value, characterGenre, damage.IsCritical, damage.Hit, damage.DirectDamage, damage.StoneType, damage.StoneLevel);
    }
}
