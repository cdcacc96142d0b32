/*
 * Gives an enemy a passive that sets a random range on EnemyController each time the enemy enters
 * its waiting state. RandomTime reads its settings from the skill context. In Execute it builds a
 * RandomTimeState, subscribes it to five events and stores it in the game context. The state then
 * owns the behavior. It shows an aura after the appear animation and picks a new range in [0,
 * range] on each waiting-state entry. It forces the range to 0 while silenced, and on death resets
 * the range, unsubscribes and removes its context entry.
 */
using System;

using UnityEngine;

[SerializeAll]
public class RandomTime : BaseEnemyPassvieSkill
{
    public const string STATE_KEY = "RandomTime";

    public const string EFFECT_PREFAB = "Random_time";

    /// <summary>
    /// Inclusive upper bound for the random range.
    /// </summary>
    private int range;

    protected RandomTime()
    {
    }

    public RandomTime( int id, string name, string description, SkillContext context) : base( id, name, description)
    {
        // A missing "range" is only logged; construction carries on with whatever TryGet wrote to
        // the field.
        if (!context.TryGet<int>("range", out range))
        {
            SkillContext.LogParameterMissing("range");
        }

        bool value;

        // immuneToSilent is optional; without it the base class value stands.
        if(context.TryGet<bool>("immuneToSilent", out value) )
        {
            ImmuneToSilent = value;
        }
    }

    public override string SkillLogo
    {
        get
        {
            return "Random_Time";
        }
    }

    public override void Execute( GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
        // The state object reacts to the events; the skill only wires it up.
        RandomTimeState newState = new RandomTimeState(Enemy.Id, range, ImmuneToSilent);

        EventManager.instance.AddListener(newState, Events.Enemy_Appear_Animation_Finished);
        EventManager.instance.AddListener(newState, Events.Enemy_Death);
        EventManager.instance.AddListener(newState, Events.Enemy_Enter_Waiting_EnterState);
        EventManager.instance.AddListener(newState, Events.SilencePassiveSkillActive);
        EventManager.instance.AddListener(newState, Events.SilencePassiveSkillInActive); 

        // Keyed by STATE_KEY plus the enemy id, the same "RandomTime" prefix the state removes on
        // death.
        gameContext.SetValue(STATE_KEY + Enemy.Id, newState );
    }

    internal static GameObject CreateAuraeffect()
    {
        GameObject effect = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(EFFECT_PREFAB));

        return effect;
    }
}

[SerializeAll]
internal class RandomTimeState : IDeserialized, IEventListener
{
    private int range;
    private int enemyId;
    /// <summary>
    /// Set by the silence events whatever enemy is current; it blocks new ranges while true.
    /// </summary>
    private bool isSkillSilence;
    private bool immuneToSilent;

    [DoNotSerialize]
    internal GameObject auraEffect;

    protected RandomTimeState()
    {
    }

    internal RandomTimeState(int enemyId, int range, bool immuneToSilent){
        this.enemyId = enemyId;
        this.range = range;
        this.immuneToSilent = immuneToSilent;
    }

    /// <summary>
    /// Re-subscribes exactly the five events Execute registers, so a restored state reacts like a
    /// fresh one.
    /// </summary>
    public void Deserialized()
    {
        EventManager.instance.AddListener(this, Events.Enemy_Appear_Animation_Finished);
        EventManager.instance.AddListener(this, Events.Enemy_Death);
        EventManager.instance.AddListener(this, Events.Enemy_Enter_Waiting_EnterState);
        EventManager.instance.AddListener(this, Events.SilencePassiveSkillActive);
        EventManager.instance.AddListener(this, Events.SilencePassiveSkillInActive); 
    }

    public bool HandleEvent(IEvent evt)
    {
        Events eventType = (Events)Enum.Parse(typeof(Events), evt.GetName());
        GameContext gameContext = DataInitializer.Instance.GameContext;
        EnemyController enemyController = EnemyController.Instance;

        switch (eventType)
        {
            case Events.Enemy_Appear_Animation_Finished:
                if (gameContext.EnemyData.Enemy.Id == enemyId)
                {     
                    // A new aura is fetched each time this enemy appears; if silenced, it is
                    // hidden at once so unsilencing can show it.
                    auraEffect = RandomTime.CreateAuraeffect();

                    if (isSkillSilence) {
                        auraEffect.SetActive(false);
                    }
                }
                break;
            case Events.Enemy_Death:
                if (gameContext.EnemyData.Enemy.Id == enemyId)
                {
                    // auraEffect is still null if the enemy dies before its appear animation
                    // finished.
                    if (auraEffect != null)
                    {
                        auraEffect.SetActive(false);
                    }
                    // Clears the range this skill set before unsubscribing.
                    enemyController.SetRandomRange(  0);
                    EventManager.instance.DetachListener(this, Events.Enemy_Death);
                    EventManager.instance.DetachListener(this, Events.Enemy_Enter_Waiting_EnterState);
                    EventManager.instance.DetachListener(this, Events.Enemy_Appear_Animation_Finished);
                    EventManager.instance.DetachListener(this, Events.SilencePassiveSkillActive);
                    EventManager.instance.DetachListener(this, Events.SilencePassiveSkillInActive);

                    DataInitializer.Instance.GameContext.Remove("RandomTime" + enemyId);
                }
                break;
            case Events.Enemy_Enter_Waiting_EnterState:
                if (!isSkillSilence)
                {
                    // Random.Range with int arguments excludes the maximum, hence range + 1: range
                    // 3 yields 0, 1, 2 or 3.
                    int newRange = UnityEngine.Random.Range(0, range + 1);

                    // The value is drawn even when another enemy is current, but only applied for
                    // this one.
                    if (gameContext.EnemyData.Enemy.Id == enemyId)
                    {
                        enemyController.SetRandomRange(newRange);
                    }
                }
                break;
            case Events.SilencePassiveSkillActive:
                if (!immuneToSilent)
                {
                    isSkillSilence = true;
                    if (gameContext.EnemyData.Enemy.Id == enemyId)
                    {
                        if (auraEffect != null)
                        {
                            auraEffect.SetActive(false);
                        }
                        // Silence zeroes the range at once instead of waiting for the next
                        // waiting-state entry.
                        enemyController.SetRandomRange(0);
                    }
                }
                break;
            case Events.SilencePassiveSkillInActive:
                if (!immuneToSilent)
                {
                    isSkillSilence = false;
                    if (gameContext.EnemyData.Enemy.Id == enemyId)
                    {
                        // Leaving silence draws a fresh range immediately, with the same inclusive
                        // bounds as the waiting-state handler.
                        int newRange = UnityEngine.Random.Range(0, range + 1);
                        enemyController.SetRandomRange(newRange);

                        if (auraEffect != null)
                        {
                            auraEffect.SetActive(true);

                        }
                    }
                }
                break;
            default:
                break;
        }

        return false;
    }
}
