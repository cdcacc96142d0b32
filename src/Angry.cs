/*
 * Passive enemy skill that shortens the enemy's transient cooldown as its HP falls, and scales an
 * aura effect to match. Execute builds an AngryState, registers it only for GameStart and stores
 * it in the game context under a sequence-numbered key. On GameStart for its own enemy, the state
 * subscribes to damage, death and silence events, fetches the aura from the pool and sets its
 * rates. Each damage event then recomputes the reduction from the HP percent, and silence zeroes
 * the reduction and hides the aura. Death removes the state from the context, detaches listeners
 * and clears the reduction.
 */
using System.Collections.Generic;
using UnityEngine;

[SerializeAll]
public class Angry : BaseEnemyPassvieSkill
{
	public const string STATE_KEY = "Angry";
	public const string EFFECT_PERFAB = "ZitherAura";

	protected Angry() { }

	public Angry(int id, string name, string description, SkillContext context) : base(id, name, description)
	{
		// Takes the next value of the static counter, so each Angry built gets its own sequence,
		// e.g. the first gets 1 and the second 2; Execute appends it to STATE_KEY.
		sequence = generateSequence = generateSequence + 1;
		// A missing maxReduceTime is only logged; the skill is still built.
		if (!context.TryGet("maxReduceTime", out maxReduceTime))
		{
			SkillContext.LogParameterMissing("maxReduceTime");
		}

		bool immuneToSilent;
		// ImmuneToSilent changes only when the context supplies the flag; otherwise it keeps the
		// default false.
		if (context.TryGet("immuneToSilent", out immuneToSilent))
        {
			ImmuneToSilent = immuneToSilent;
		}
	}

	private float maxReduceTime;
	/// <summary>
	/// Shared by all Angry instances and bumped in each public constructor; nothing in this class
	/// resets it.
	/// </summary>
	private static int generateSequence;
	private int sequence;

	public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
	{
		// The state is registered for GameStart only; it adds its other listeners itself once the
		// game starts for the matching enemy.
		var state = new AngryState(maxReduceTime, Enemy.Id, ImmuneToSilent);
		EventManager.instance.AddListener(state, Events.GameStart);
		// The numbered key keeps states of several Angry skills apart in the game context, and the
		// state keeps it so it can remove itself on death.
		state.stateKey = STATE_KEY + sequence;
		gameContext.SetValue(state.stateKey, state);
	}

	public override string SkillLogo
	{
		get
		{
			return "Rock_Spirit";
		}
	}
}

[SerializeAll]
internal class AngryState : IDeserialized, IEventListener
{
	float maxReduceTime;
	int enemyId;
	bool isSkillSilence;
	bool immuneToSilent;
	/// <summary>
	/// Defaults to the bare STATE_KEY; Angry.Execute overwrites it with the numbered key before
	/// storing the state, and the field is serialized with it.
	/// </summary>
	internal string stateKey = Angry.STATE_KEY;
	/// <summary>
	/// Not serialized; after loading, the aura is fetched again when GameStart is handled.
	/// </summary>
	[DoNotSerialize]
	ZitherAura aura;
	protected AngryState() { }

	internal AngryState(float maxReduceTime, int enemyId, bool immuneToSilent)
	{
		this.enemyId = enemyId;
		this.maxReduceTime = maxReduceTime;
		this.immuneToSilent = immuneToSilent;
	}

	public bool HandleEvent(IEvent evt)
	{
		// The enemy data read here belongs to the enemy currently in play, which is compared with
		// enemyId where it matters.
		var eventName = EnumHelper.Parse<Events>(evt.GetName());
		EnemyData data = Singleton<DataInitializer>.Instance.GameContext.EnemyData;
		switch (eventName)
		{
            case Events.GameStart:
                // Only the state of the enemy now in play subscribes, fetches its aura and sets
                // the starting rates; a silence flag restored from a save hides the aura at once.
                if (enemyId == data.Enemy.Id)
                {
                    GameContext gameData = Singleton<DataInitializer>.Instance.GameContext;
                    EventManager.instance.AddListener(this, Events.Enemy_TakeDamage);
                    EventManager.instance.AddListener(this, Events.Enemy_Death);
                    EventManager.instance.AddListener(this, Events.SilencePassiveSkillActive);
                    EventManager.instance.AddListener(this, Events.SilencePassiveSkillInActive);
                    aura = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(Angry.EFFECT_PERFAB)).GetComponent<ZitherAura>();
                    CalculateAura(data);
                    if (isSkillSilence)
                    {
                        aura.gameObject.SetActive(false);
                    }
                }
                break;
            case Events.Enemy_TakeDamage:
				if (!isSkillSilence)
				{
					// Reduction grows linearly with lost HP, e.g. maxReduceTime 2 at HpPercent
					// 0.25 gives (1 - 0.25) * 2 = 1.5, passed with float.PositiveInfinity as the
					// second argument.
					float reducePercent = (1 - data.HpPercent) * maxReduceTime;
					EnemyController.Instance.SetTransientReduceCooldown(reducePercent, float.PositiveInfinity);
					CalculateAura(data);
				}
				break;

			case Events.Enemy_Death:
				// On its own enemy's death the state removes its context entry, drops its
				// listeners and clears the reduction.
				if (enemyId == data.Enemy.Id)
				{
					Singleton<DataInitializer>.Instance.GameContext.Remove(stateKey);
					EventManager.instance.DetachListener(this, Events.Enemy_TakeDamage);
					EventManager.instance.DetachListener(this, Events.SilencePassiveSkillActive);
					EventManager.instance.DetachListener(this, Events.SilencePassiveSkillInActive);
					EventManager.instance.DetachListener(this, Events.GameStart);
					EnemyController.Instance.ClearTransientReduceCooldown();
                    if (aura != null)
                    {
                        aura.gameObject.SetActive(false);
                    }
                }
                break;
            case Events.SilencePassiveSkillActive:
                if (!immuneToSilent)
                {
                    isSkillSilence = true;
                    // Silence sets the reduction to 0 and hides the aura; the flag also makes
                    // later damage events skip recalculation.
                    EnemyController.Instance.SetTransientReduceCooldown(0, float.PositiveInfinity);
                    aura.gameObject.SetActive(false);
                }
                break;
            case Events.SilencePassiveSkillInActive:
                if (!immuneToSilent)
                {
                    isSkillSilence = false;
                    // Lifting silence recomputes the reduction from the current HP, since damage
                    // taken while silenced didn't update it.
                    float reducePercent = (1 - data.HpPercent) * maxReduceTime;
                    EnemyController.Instance.SetTransientReduceCooldown(reducePercent, float.PositiveInfinity);
                    CalculateAura(data);
                    aura.gameObject.SetActive(true);
                }
                break;
        }
		return false;
	}
	public void Deserialized()
	{
		EventManager.instance.AddListener(this, Events.GameStart);
	}

	/// <summary>
	/// Maps HP percent to emission rates with Mathf.Lerp, so full HP gives the low end and zero HP
	/// the high end, e.g. at HpPercent 0.5 the power ring gets 1.75, the spikes 22.5 and the rocks
	/// 8.5.
	/// </summary>
	void CalculateAura(EnemyData enemyData)
	{
        aura.powerRing.emissionRate = Mathf.Lerp(3, 0.5f, enemyData.HpPercent);
        aura.zitherSprike.emissionRate = Mathf.Lerp(40, 5, enemyData.HpPercent);
        aura.zitherRock.emissionRate = Mathf.Lerp(15, 2, enemyData.HpPercent);
    }
}
