/*
 * An enemy passive skill that shows a visual effect while its enemy is in play. Execute creates a
 * WinterIsComingState for the enemy, registers it for game start, enemy death and silence on and
 * off, and stores it in the game context under STATE_KEY plus the enemy id. After deserialization
 * the state registers the same four events itself. The state spawns the effect at game start and
 * hides it while passive skills are silenced, unless it is immune; on its enemy's death it hides
 * the effect, unregisters and removes itself from the context.
 */
using UnityEngine;
using System.Collections.Generic;

[SerializeAll]
public class WinterIsComing : BaseEnemyPassvieSkill
{
    public const string STATE_KEY = "WinterIsComing";
    public const string EFFECT_PREFAB = "Winter_coming";

    protected WinterIsComing() {}

    public WinterIsComing(int id, string name, string description, SkillContext context) : base(id, name, description) {
        bool value;
        // ImmuneToSilent is left unchanged when the context has no bool under that name.
        if (context.TryGet<bool>("immuneToSilent", out value)) {
            this.ImmuneToSilent = value;
        }
    }

    public override string SkillLogo {
        get {
            return "Winter_Comming";
        }
    }

    public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext) {
        WinterIsComingState state = new WinterIsComingState(this.Enemy.Id, this.ImmuneToSilent);
        EventManager.instance.AddListener(state, Events.GameStart);
        EventManager.instance.AddListener(state, Events.Enemy_Death);
        EventManager.instance.AddListener(state, Events.SilencePassiveSkillActive);
        EventManager.instance.AddListener(state, Events.SilencePassiveSkillInActive);
        // The key includes the enemy id, so each enemy with this skill keeps its own state.
        gameContext.SetValue(STATE_KEY + this.Enemy.Id, state);
    }

    internal static GameObject CreateEffect() {
        GameObject effect = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath((EFFECT_PREFAB)));
        return effect;
    }
}

[SerializeAll]
class WinterIsComingState : IDeserialized, IEventListener {
    int enemyId;
    GameObject effect;
    /// <summary>
    /// Set by any silence event unless immune, whichever enemy is current, so an effect created at
    /// a later game start begins hidden.
    /// </summary>
    bool isSkillSilence = false;

    public void Deserialized() {
        EventManager.instance.AddListener(this, Events.Enemy_Death);
        EventManager.instance.AddListener(this, Events.GameStart);
        EventManager.instance.AddListener(this, Events.SilencePassiveSkillActive);
        EventManager.instance.AddListener(this, Events.SilencePassiveSkillInActive);
    }

    bool immuneToSilent = false;

    protected WinterIsComingState() { }
    internal WinterIsComingState(int enemyId, bool immuneToSilent) {
        this.enemyId = enemyId;
        this.immuneToSilent = immuneToSilent;
    }

    /// <summary>
    /// Death and game start act only when the current enemy is enemyId; the silence flag is updated
    /// for any enemy, but the effect is toggled only for this one.
    /// </summary>
    public bool HandleEvent(IEvent evt) {
        Events e = EnumHelper.Parse<Events>(evt.GetName());
        GameContext gameContext = DataInitializer.Instance.GameContext;
        switch (e) {
            case Events.Enemy_Death:
                if (gameContext.EnemyData.Enemy.Id == enemyId) {
                    effect.SetActive(false);
                    // Unregisters all four events and removes the context entry, so this state no
                    // longer reacts or stays in the context.
                    EventManager.instance.DetachListener(this, Events.Enemy_Death);
                    EventManager.instance.DetachListener(this, Events.GameStart);
                    EventManager.instance.DetachListener(this, Events.SilencePassiveSkillActive);
                    EventManager.instance.DetachListener(this, Events.SilencePassiveSkillInActive);
                    DataInitializer.Instance.GameContext.Remove(WinterIsComing.STATE_KEY + enemyId);
                }
                break;
            case Events.GameStart:
                if (gameContext.EnemyData.Enemy.Id == enemyId) {
                    // A new effect is taken from the resource pool on each GameStart for this
                    // enemy.
                    effect = WinterIsComing.CreateEffect ();
                    if (isSkillSilence) {
                        effect.SetActive (false);
                    }
                }
                break;
            case Events.SilencePassiveSkillActive:
                if (!immuneToSilent) {
                    isSkillSilence = true;
                    if (gameContext.EnemyData.Enemy.Id == enemyId) {
                        // The effect stays null until GameStart for this enemy, so in that case
                        // only the flag records the silence.
                        if (effect != null) {
                            effect.SetActive (false);
                        }
                    }
                }
                break;
            case Events.SilencePassiveSkillInActive:
                if (!immuneToSilent) {
                    isSkillSilence = false;
                    if (gameContext.EnemyData.Enemy.Id == enemyId) {
                        if (effect != null) {
                            effect.SetActive (true);
                        }
                    }
                }
                break;
        }
        return false;
    }
}
