/*
 * An active enemy skill that stuns the board's stones and silences the player for duration.
 * Meanwhile it shows a field effect and places a touch effect at each Touch_State position.
 * Execute applies the stun and silence at once and submits a ShockWaveAction to the
 * DelayedActionController. When the action's delay elapses, it lifts both, stops the touch effects
 * and hides the field effect.
 */
using UnityEngine;

[SerializeAll]
public class ShockWave : BaseEnemySkill, DurationSkill
{
	public const string EFFECT_PREFAB = "Shockwave_Field_Fx";

    public const string TOUCH_EFFECT_PREFAB = "Shockwave_Touch";

	/// <summary>
	/// Seconds the stun lasts, handed to the action as its delay. The Duration setter lets other
	/// code change it before Execute runs.
	/// </summary>
	private float duration;
	
	protected ShockWave ()
	{
	}
	
	public ShockWave (int id, string name, string description, SkillContext context) : base (id, name, description)
	{
		if (! context.TryGet ("duration", out duration)) {
			SkillContext.LogParameterMissing ("duration");
		}
	}
	
	public override string SkillLogo {
		get {
			return "Shock_Wave";
		}
	}

    public override string AttackEffectName {
        get {
            return "Shockwave_Center";
        }
    }
	
	public override void Execute ()
	{
		GameContext gameData = DataInitializer.Instance.GameContext;
		gameData.GameData.StunStones();
		gameData.PlayerData.IsSilence = true;

        GameObject effect = CreateEffect();
		
		ShockWaveAction shockWave = new ShockWaveAction (duration, name, effect);
		EventManager.instance.AddListener (shockWave, Events.Touch_State);
		DelayedActionController.Instance.SubmitAction (shockWave);
	}

    internal static GameObject CreateEffect()
    {
        GameObject go = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(EFFECT_PREFAB));
        return go;
    }

    internal static GameObject CreateTouchEffect(Vector3 pos)
    {
        GameObject go = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(TOUCH_EFFECT_PREFAB));
        go.transform.position = pos;
        return go;
    }

	public float Duration {
		get {
			return duration;
		}
		set {
			duration = value;
		}
	}
}

[SerializeAll]
class ShockWaveAction : IDeserialized, DelayedAction, IEventListener
{	
	private float delay;
    private string skillName;
    private GameObject effect;
	
	protected ShockWaveAction ()
	{
	}
	
	public ShockWaveAction (float delay, string skillName, GameObject effect)
	{
		this.delay = delay;
        this.skillName = skillName;
        this.effect = effect;
	}

    public void Deserialized()
    {

        // After a load, the field effect is fetched again on Data_Initialized and touches are
        // tracked again.
        EventManager.instance.AddListener(this, Events.Data_Initialized);
        EventManager.instance.AddListener(this, Events.Touch_State);
    }

	public bool HandleEvent (IEvent evt)
	{
		Events eventType = EnumHelper.Parse<Events> (evt.GetName ());
		switch (eventType) 
        {
            case Events.Data_Initialized:
            effect = ShockWave.CreateEffect();
            break;
            case Events.Touch_State:
            // The event data must be a Vector3. Each touch effect is placed there and not kept by
            // the action.
            Vector3 pos = (Vector3)evt.GetData();
            ShockWave.CreateTouchEffect(pos);
            break;
        }

         return false;
	}

    public override int GetHashCode()
    {
        // The hash mixes only delay and skillName, so the effect object plays no part in it.
        return Hash.HashObject(Hash.HashValue(17, delay), skillName);
    }
	
	#region DelayedAction implementation
	public void Execute (GameContext gameContext)
	{
		// Lifting silence and stun first, then detaching, ends the touch effects together with the
		// stun.
		gameContext.PlayerData.IsSilence = false;
		gameContext.GameData.UnStunStones();

        EventManager.instance.DetachListener(this, Events.Touch_State);
        effect.SetActive(false);
	}
	public float Delay {
		get {
			return delay;
		}
	}
	#endregion
}
