/*
 * Gives an enemy a passive that cuts recoveries passing through CharacterActionFactory's recovery
 * filters by a fixed fraction while that enemy is current and not silenced. ReduceRecoverPercent
 * reads the fraction. Execute registers a ReduceRecoverPercentState for Data_Initialized only and
 * stores it in the game context. On that event the state subscribes to death, appear and silence
 * events and adds RecoveryFilter to the factory. Appear creates two aura objects and silence hides
 * or shows them. Death removes the filter, the context entry and all subscriptions.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[SerializeAll]
public class ReduceRecoverPercent : BaseEnemyPassvieSkill
{
    public const string STATE_KEY = "ReduceRecoverPercent";

    public const string EFFECT_PREFAB = "Heartless";
    public const string EFFECT_TOP_PREFAB = "Heartless_top";

    private static int generateSequence = 0;
    /// <summary>
    /// Share removed from each cure, rounded down; 0.3 removes 30%.
    /// </summary>
    private float percent;

    protected ReduceRecoverPercent()
    {
    }

    public ReduceRecoverPercent(int id, string name, string description, SkillContext context) : base(id, name, description)
    {
        // A missing "percent" is only logged.
        if (!context.TryGet<float>("percent", out percent))
        {
            SkillContext.LogParameterMissing("percent");
        }

        bool value;

        if (context.TryGet<bool>("immuneToSilent", out value))
        {
            ImmuneToSilent = value;
        }
    }

    public override string SkillLogo
    {
        get
        {
            return "Heart_Less";
        }
    }

    public override void Execute( GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
        ReduceRecoverPercentState newState = new ReduceRecoverPercentState(Enemy.Id,  percent, ImmuneToSilent);

        // Only Data_Initialized is registered here; the other subscriptions and the filter are
        // added when that event fires and the factory is looked up.
        EventManager.instance.AddListener(newState, Events.Data_Initialized);
        // Keyed by "ReduceRecoverPercent" plus the enemy id, which the state removes on death.
        gameContext.SetValue(STATE_KEY + Enemy.Id, newState);
    }

    internal static GameObject CreateAuraEffect()
    {
        GameObject effect = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(EFFECT_PREFAB));

        return effect;
    }

    internal static GameObject CreateTopAuraEffect()
    {
        // A second prefab, always created and toggled together with the main aura.
        GameObject effect = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(EFFECT_TOP_PREFAB));

        return effect;
    }
}

[SerializeAll]
internal class ReduceRecoverPercentState : IDeserialized, IEventListener
{
    private float percent;
    private int enemyId;
    /// <summary>
    /// Set and cleared by the silence events for any enemy; RecoveryFilter reads it.
    /// </summary>
    private bool isSkillSilence;
    private bool immuneToSilent;

    /// <summary>
    /// Both aura fields are assigned together in the appear handler, so either both are null or
    /// neither is.
    /// </summary>
    [DoNotSerialize]
    internal GameObject auraEffect;

    [DoNotSerialize]
    internal GameObject topAuraEffect;

    protected ReduceRecoverPercentState()
    {
    }

    internal ReduceRecoverPercentState(int enemyId, float percent, bool immuneToSilent){
        this.enemyId = enemyId;
        this.percent = percent;
        this.immuneToSilent = immuneToSilent;
    }

    /// <summary>
    /// A restored state resumes at the Data_Initialized step, like a fresh one from Execute.
    /// </summary>
    public void Deserialized()
    {
        EventManager.instance.AddListener(this, Events.Data_Initialized);
    }

    public bool HandleEvent(IEvent evt)
    {
        Events eventType = (Events)Enum.Parse(typeof(Events), evt.GetName());
        GameContext gameContext = DataInitializer.Instance.GameContext;

        switch (eventType)
        {
            case Events.Data_Initialized:
                EventManager.instance.AddListener(this, Events.Enemy_Death);
                EventManager.instance.AddListener(this, Events.Enemy_Appear_Animation_Finished);
                EventManager.instance.AddListener(this, Events.SilencePassiveSkillActive);
                EventManager.instance.AddListener(this, Events.SilencePassiveSkillInActive);

                CharacterActionFactory characterActionFactory = BaseMonoBehaviour.FindObjectOfInterface<CharacterActionFactory>();
                // The filter is added whatever enemy is current, so RecoveryFilter checks the
                // enemy id itself.
                characterActionFactory.recoveryFilters += RecoveryFilter;

                break;
            case Events.Enemy_Appear_Animation_Finished:
                if (gameContext.EnemyData.Enemy.Id == enemyId)
                {
                    auraEffect = ReduceRecoverPercent.CreateAuraEffect();
                    topAuraEffect = ReduceRecoverPercent.CreateTopAuraEffect();

                    if (isSkillSilence)
                    {
                        // Silenced when the enemy appears: both auras exist but start hidden.
                        auraEffect.SetActive(false);
                        topAuraEffect.SetActive(false);
                    }
                }
                break;
            case Events.Enemy_Death:
                if (gameContext.EnemyData.Enemy.Id == enemyId)
                {
                    // Both aura fields are still null if the enemy dies before its appear animation
                    // finished.
                    if (auraEffect != null)
                    {
                        auraEffect.SetActive(false);
                        topAuraEffect.SetActive(false);
                    }
                    // Reuses the variable declared in the Data_Initialized section, since all
                    // sections of a switch share one scope; it is assigned here before use.
                    characterActionFactory = BaseMonoBehaviour.FindObjectOfInterface<CharacterActionFactory>();
                    characterActionFactory.recoveryFilters -= RecoveryFilter;
                    DataInitializer.Instance.GameContext.Remove("ReduceRecoverPercent" + enemyId);

                    EventManager.instance.DetachListener(this, Events.Data_Initialized);
                    EventManager.instance.DetachListener(this, Events.Enemy_Appear_Animation_Finished);
                    EventManager.instance.DetachListener(this, Events.SilencePassiveSkillActive);
                    EventManager.instance.DetachListener(this, Events.SilencePassiveSkillInActive);
                    EventManager.instance.DetachListener(this, Events.Enemy_Death);
                }
                break;
            case Events.SilencePassiveSkillActive:
                if (!immuneToSilent)
                {
                    isSkillSilence = true;
                    // The auras are toggled even when another enemy is current; checking
                    // auraEffect covers topAuraEffect too.
                    if (auraEffect != null)
                    {
                        auraEffect.SetActive(false);
                        topAuraEffect.SetActive(false);
                    }
                }
                break;
            case Events.SilencePassiveSkillInActive:
                if (!immuneToSilent)
                {
                    isSkillSilence = false;
                    if (auraEffect != null)
                    {
                        auraEffect.SetActive(true);
                        topAuraEffect.SetActive(true);
                    }
                }
                break;
            default:
                break;
        }

        return false;
    }

    private void RecoveryFilter(ref int cure)
    {
        EnemyData enemyData = DataInitializer.Instance.GameContext.EnemyData;
        // No cut unless EnemyData is ready, this enemy is current and the skill is not silenced.
        if (enemyData.IsReady && enemyData.Enemy.Id == enemyId && ! isSkillSilence)
        {
            // Subtracts the rounded-down share: cure 100 with percent 0.3 becomes 70, and cure 7
            // with percent 0.5 loses 3 and becomes 4.
            cure -= Mathf.FloorToInt(cure * percent);
        }
    }
}
