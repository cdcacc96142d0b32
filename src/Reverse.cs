/*
 * Gives an enemy a passive that flips the sign of the player's screen input while the enemy is
 * current and not silenced. Reverse builds a ReverseState in Execute, subscribes it to five events
 * and stores it in the game context. On GameStart the state registers itself in
 * GameController.InputManipulationSkills under priority 3 and sets IsReverse. ManipulateInput then
 * negates screenLength unless silenced. Silence clears IsReverse and hides the aura but leaves the
 * registration in place. Death removes the registration, clears IsReverse, unsubscribes and drops
 * the context entry.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[SerializeAll]
public class Reverse : BaseEnemyPassvieSkill
{
    public const string EFFECT_PREFAB = "reverse";
    public const string STATE_KEY = "Reverse";
    protected Reverse()
    {
    }

    /// <summary>
    /// Only immuneToSilent is read; the skill takes no other parameters.
    /// </summary>
    public Reverse(int id, string name, string description, SkillContext context) : base(id, name, description)
    {
        bool immuneToSilentValue;
        if (context.TryGet<bool>("immuneToSilent", out immuneToSilentValue)) {
            ImmuneToSilent = immuneToSilentValue;
        }
    }

    public override string SkillLogo
    {
        get
        {
            // The logo name is the same string as the state key.
            return STATE_KEY;
        }
    }

    public override void Execute( GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
        ReverseState reverseSkillState = new ReverseState(Enemy.Id, ImmuneToSilent);

        // All five events are registered up front, not deferred to a later event.
        EventManager.instance.AddListener(reverseSkillState, Events.GameStart);
        EventManager.instance.AddListener(reverseSkillState, Events.Enemy_Appear_Animation_Finished);
        EventManager.instance.AddListener(reverseSkillState, Events.Enemy_Death);
        EventManager.instance.AddListener(reverseSkillState, Events.SilencePassiveSkillActive);
        EventManager.instance.AddListener(reverseSkillState, Events.SilencePassiveSkillInActive);
        
        // Keyed by "Reverse" plus the enemy id, which the state removes on death.
        gameContext.SetValue(STATE_KEY + Enemy.Id, reverseSkillState);
    }

    internal static GameObject CreateAuraEffect()
    {
        GameObject effect = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(EFFECT_PREFAB));

        return effect;
    }
}

[SerializeAll]
internal class ReverseState : IDeserialized, InputManipulation, IEventListener
{
    /// <summary>
    /// Key under which this state sits in InputManipulationSkills; registration on GameStart and
    /// removal on death both use it.
    /// </summary>
    private const int priorityOrder = 3;
    private int enemyId;
    /// <summary>
    /// Set by the silence events whatever enemy is current; ManipulateInput reads it.
    /// </summary>
    private bool isSkillSilence;
    private bool immuneToSilent;
    [DoNotSerialize]
    internal GameObject auraEffect;
 
    protected ReverseState(){
    }

    internal ReverseState(int enemyId, bool immuneToSilent){
        this.enemyId = enemyId;
        this.immuneToSilent = immuneToSilent;
    }

    /// <summary>
    /// Re-subscribes the five events Execute registers, so a restored state reacts like a fresh
    /// one.
    /// </summary>
    public void Deserialized()
    {
        EventManager.instance.AddListener(this, Events.GameStart);
        EventManager.instance.AddListener(this, Events.Enemy_Death);
        EventManager.instance.AddListener(this, Events.Enemy_Appear_Animation_Finished);
        EventManager.instance.AddListener(this, Events.SilencePassiveSkillActive);
        EventManager.instance.AddListener(this, Events.SilencePassiveSkillInActive); 
    }

    public bool HandleEvent(IEvent evt)
    {
        Events eventType = (Events)Enum.Parse(typeof(Events), evt.GetName());
        GameController gameController = GameController.Instance;
        GameContext gameContext = DataInitializer.Instance.GameContext;

        switch (eventType)
        {
            case Events.Enemy_Death:
                if (DataInitializer.Instance.GameContext.EnemyData.Enemy.Id == enemyId)
                {
                    if (auraEffect != null)
                    {
                        auraEffect.SetActive(false);
                    }
                    // Removal is by key, so it drops whatever is registered under priority 3.
                    gameController.InputManipulationSkills.Remove(priorityOrder);
                    gameController.IsReverse = false;
                    EventManager.instance.DetachListener(this, Events.GameStart);
                    EventManager.instance.DetachListener(this, Events.Enemy_Death);
                    EventManager.instance.DetachListener(this, Events.SilencePassiveSkillActive);
                    EventManager.instance.DetachListener(this, Events.SilencePassiveSkillInActive);
                    EventManager.instance.DetachListener(this, Events.Enemy_Appear_Animation_Finished);

                    DataInitializer.Instance.GameContext.Remove("Reverse" + enemyId);
                }
                break;
            case Events.GameStart:
                if (gameContext.EnemyData.Enemy.Id == enemyId)
                {
                    // Registered only when this enemy is current at GameStart.
                    gameController.InputManipulationSkills.Add(priorityOrder, this);
                    gameController.IsReverse = true;
                }
                break;
            case Events.Enemy_Appear_Animation_Finished:
                if (gameContext.EnemyData.Enemy.Id == enemyId)
                {
                    auraEffect = Reverse.CreateAuraEffect();

                    // Silenced when the enemy appears: the aura exists but starts hidden.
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
                    if (gameContext.EnemyData.Enemy.Id == enemyId)
                    {
                        if (auraEffect != null)
                        {
                            auraEffect.SetActive(false);
                        }
                        // The state stays in InputManipulationSkills during silence; the
                        // isSkillSilence check in ManipulateInput keeps input unflipped.
                        gameController.IsReverse = false;
                    }
                }
                break;
            case Events.SilencePassiveSkillInActive:
                if (!immuneToSilent)
                {
                    isSkillSilence = false;
                    if (gameContext.EnemyData.Enemy.Id == enemyId)
                    {
                        if (auraEffect != null)
                        {
                            auraEffect.SetActive(true);
                        }
                            
                        gameController.IsReverse = true;
                    }
                }
                break;
            default:
                break;
        }

        return false;
    }

    /// <summary>
    /// While active, negates the length, so 120 becomes -120; when silenced, 120 is returned
    /// unchanged.
    /// </summary>
    public float ManipulateInput(int index, float screenLength, bool isRow, bool isColumn) {
        if(!isSkillSilence)
        {
            screenLength *= -1;
        }

        return screenLength;
    }
}
