/*
 * Gives an enemy a passive that shortens every player character's DurationSkill by a fixed
 * fraction while the enemy is current. The original durations go back when the enemy is silenced
 * or dies. ReduceSkillDurationPercent reads the fraction, and Execute registers a
 * ReduceSkillDurationPercentState for GameStart only, storing it in the game context. On GameStart
 * for its enemy, the state subscribes to death, appear and silence events, saves each duration in
 * restoreData by character id, then shortens it. Silence restores the saved durations, unsilencing
 * saves and shortens again, and death restores them before removing the context entry and all
 * subscriptions.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[SerializeAll]
public class ReduceSkillDurationPercent : BaseEnemyPassvieSkill
{
    public const string STATE_KEY = "ReduceSkillDurationPercent";

    public const string EFFECT_PREFAB = "Duration_down";

    private static int generateSequence = 0;
    /// <summary>
    /// Share cut from each duration, rounded down to a whole number.
    /// </summary>
    private float percent;

    protected ReduceSkillDurationPercent()
    {
    }

    public ReduceSkillDurationPercent(int id, string name, string description, SkillContext context) : base(id, name, description)
    {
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
            return "Duration_Down";
        }
    }

    public override void Execute( GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
        // Only GameStart is registered; the other subscriptions wait until this enemy's GameStart.
        ReduceSkillDurationPercentState newState = new ReduceSkillDurationPercentState(Enemy.Id, percent, ImmuneToSilent);

        EventManager.instance.AddListener(newState, Events.GameStart);
        // Keyed by "ReduceSkillDurationPercent" plus the enemy id, which the state removes on
        // death.
        gameContext.SetValue(STATE_KEY + Enemy.Id, newState );
    }

    internal static GameObject CreateAuraEffect()
    {
        GameObject effect = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(EFFECT_PREFAB));

        return effect;
    }
}

[SerializeAll]
internal class ReduceSkillDurationPercentState : IDeserialized, IEventListener
{
    private float percent;
    private int enemyId;
    private bool isSkillSilence;
    private bool immuneToSilent;
    /// <summary>
    /// Original durations by character id. Null until the first unsilenced shortening, so the
    /// restore paths skip it when, for example, the enemy starts silenced.
    /// </summary>
    private Dictionary<int, float> restoreData;

    [DoNotSerialize]
    internal GameObject auraEffect;

    protected ReduceSkillDurationPercentState()
    {
    }

    internal ReduceSkillDurationPercentState(int enemyId, float percent, bool immuneToSilent){
        this.enemyId = enemyId;
        this.percent = percent;
        this.immuneToSilent = immuneToSilent;
    }

    /// <summary>
    /// A restored state resumes at the GameStart step.
    /// </summary>
    public void Deserialized()
    {
        EventManager.instance.AddListener(this, Events.GameStart);
    }

    public bool HandleEvent(IEvent evt)
    {
        Events eventType = (Events)Enum.Parse(typeof(Events), evt.GetName());
        GameContext gameContext = DataInitializer.Instance.GameContext;

        switch (eventType)
        {
            case Events.Enemy_Death:
                // Durations are restored first, and only when a snapshot exists; cleanup follows.
                if ( gameContext.EnemyData.Enemy.Id == enemyId && restoreData != null )
                {
                    foreach( Character character in gameContext.PlayerData)
                    {
                        if (character.HasSkill && character.Skill is DurationSkill)
                        {
                            DurationSkill skill = (DurationSkill) character.Skill;
                            // Characters that had no DurationSkill when the snapshot was taken
                            // have no entry and keep their current duration.
                            if (restoreData.ContainsKey(character.Id))
                            {
                                skill.Duration = restoreData[character.Id];
                            }
                        }
                    } 
                }

                if (gameContext.EnemyData.Enemy.Id == enemyId)
                {
                    // auraEffect is still null if the enemy dies before its appear animation
                    // finished.
                    if (auraEffect != null)
                    {
                        auraEffect.SetActive(false);
                    }

                    DataInitializer.Instance.GameContext.Remove("ReduceSkillDurationPercent" + enemyId);

                    EventManager.instance.DetachListener(this, Events.GameStart);
                    EventManager.instance.DetachListener(this, Events.Enemy_Death);
                    EventManager.instance.DetachListener(this, Events.SilencePassiveSkillActive);
                    EventManager.instance.DetachListener(this, Events.SilencePassiveSkillInActive);
                    EventManager.instance.DetachListener(this, Events.Enemy_Appear_Animation_Finished);
                }
                break;
            case Events.GameStart:
                if (gameContext.EnemyData.Enemy.Id == enemyId)
                {
                    // Added only for this enemy's GameStart, so death and silence are not heard
                    // before then.
                    EventManager.instance.AddListener(this, Events.Enemy_Death);
                    EventManager.instance.AddListener(this, Events.Enemy_Appear_Animation_Finished);
                    EventManager.instance.AddListener(this, Events.SilencePassiveSkillActive);
                    EventManager.instance.AddListener(this, Events.SilencePassiveSkillInActive);

                    if (!isSkillSilence)
                    {
                        // The snapshot is taken before cutting, so restoring gives back the exact
                        // original values; its capacity is the character count.
                        restoreData = new Dictionary<int, float>(gameContext.PlayerData.CharactersCount);
                        foreach (Character character in gameContext.PlayerData)
                        {
                            if (character.HasSkill && character.Skill is DurationSkill)
                            {
                                DurationSkill skill = (DurationSkill)character.Skill;
                                restoreData[character.Id] = skill.Duration;
                                // FloorToInt drops the fraction of the cut: 10 with percent 0.25
                                // loses 2, not 2.5, and becomes 8; 7.5 with 0.2 loses 1 and
                                // becomes 6.5.
                                skill.Duration -= Mathf.FloorToInt(skill.Duration * percent);
                            }
                        }
                    }
                }
                break;
            case Events.Enemy_Appear_Animation_Finished:
                if (gameContext.EnemyData.Enemy.Id == enemyId)
                {
                    auraEffect = ReduceSkillDurationPercent.CreateAuraEffect();

                    if (isSkillSilence)
                    {
                        auraEffect.SetActive(false);
                    }
                }
                break;
            case Events.SilencePassiveSkillActive:
                if (!immuneToSilent)
                {
                    isSkillSilence = true;
                    // The aura reacts whatever enemy is current, while the duration restore below
                    // needs this enemy to be current.
                    if (auraEffect != null)
                    {
                        auraEffect.SetActive(false);
                    }

                    // restoreData is kept after restoring, so a later death writes the same values
                    // back again.
                    if (gameContext.EnemyData.Enemy.Id == enemyId && restoreData != null)
                    {
                        foreach (Character character in gameContext.PlayerData)
                        {
                            if (character.HasSkill && character.Skill is DurationSkill)
                            {
                                DurationSkill skill = (DurationSkill)character.Skill;
                                if (restoreData.ContainsKey(character.Id))
                                {
                                    skill.Duration = restoreData[character.Id];
                                }
                            }
                        }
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
                    }

                    if (gameContext.EnemyData.Enemy.Id == enemyId)
                    {
                        // Replaces the snapshot with the durations now in place, which after a
                        // silence are the restored originals, and shortens them again. No snapshot
                        // is taken if another enemy is current.
                        restoreData = new Dictionary<int, float>(gameContext.PlayerData.CharactersCount);
                        foreach (Character character in gameContext.PlayerData)
                        {
                            if (character.HasSkill && character.Skill is DurationSkill)
                            {
                                DurationSkill skill = (DurationSkill)character.Skill;
                                restoreData[character.Id] = skill.Duration;
                                skill.Duration -= Mathf.FloorToInt(skill.Duration * percent);
                            }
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
