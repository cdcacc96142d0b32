/*
 * Buff that weakens an enemy skill by a percentage, either Poison (the default) or Silence.
 * Execute creates a DecreasePercentAction, registers it for Data_Initialized, GameStart and
 * Enemy_Enter_Waiting_EnterState, and stores it under the key plus Id. The action binds its
 * trigger effect on Data_Initialized. For Poison, on GameStart it hooks a filter and a trigger
 * handler into the current enemy's poison skills. For Silence, on each waiting-state entry it
 * rolls a chance to switch off enemy skill use. Deserialized registers the same three events
 * again.
 */
using System;

[SerializeAll]
public class DecreasePercentEnemySkill : BaseBuff  {
    public const string STATE_KEY = "decreaseEnemyPercentSkill";
    /// <summary>
    /// For Poison, this amount is taken off the poison filter value; for Silence, it is the chance
    /// in the 0..1 range that is compared with Random.value.
    /// </summary>
    private float percent;
    private SkillType skillType;

    public DecreasePercentEnemySkill() {
    }
    
    /// <summary>
    /// Missing percent is logged and left at 0, which means no reduction and no silence.
    /// </summary>
    public DecreasePercentEnemySkill(int id, string description, SkillContext context, SkillType  skillType = SkillType.Poison) : base(id, description) {
        if (!context.TryGet("percent", out percent)) {
            UnityEngine.Debug.Log("id: "+ id+" desc: "+description);
            SkillContext.LogParameterMissing("percent");
        }
        this.skillType = skillType;
    }

    public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext) {
        string key = STATE_KEY+ Id;
        // Each Execute makes a new action and stores it under the key plus Id.
        var action = new DecreasePercentAction(percent, skillType);

        EventManager.instance.AddListener(action, Events.Data_Initialized);
        EventManager.instance.AddListener(action, Events.GameStart);
        EventManager.instance.AddListener(action, Events.Enemy_Enter_Waiting_EnterState);
        gameContext.SetValue(key, action);
    }

    public enum SkillType {
        Silence, Poison
    }
}

/// <summary>
/// Holds percent and type and reacts to the three registered events; triggerFX must be bound on
/// Data_Initialized before the other events use it.
/// </summary>
[SerializeAll]
class DecreasePercentAction : IDeserialized, IEventListener {
    private DecreasePercentEnemySkill.SkillType skillType;
    private float percent;
    [DoNotSerialize] private TriggerEffectController triggerFX;


    protected DecreasePercentAction() {
        
    }

    internal DecreasePercentAction(float _percent, DecreasePercentEnemySkill.SkillType _skillType) {
        percent = _percent;
        skillType = _skillType;
    }

    public bool HandleEvent(IEvent evt) {
        // The event name is parsed back to the Events enum to choose a branch; other events fall
        // through with no effect.
        Events eventId = EnumHelper.Parse<Events>(evt.GetName());
        switch (eventId) {
            case Events.Data_Initialized:
                triggerFX = TriggerEffectController.Instance.Set(DataInitializer.Instance.GameContext.PlayerData.PhantomKey.Details);
                break;
            case Events.Enemy_Enter_Waiting_EnterState:
                DecreaseEnemy_Enter_Waiting_EnterStateAction();
                break;
            case Events.GameStart:
                DecreaseOnGameStart();
                break;
        }

        return false;
    }

    private void DecreaseOnGameStart() {
        GameContext _gameContext = DataInitializer.Instance.GameContext;

        // Only poison skills of the current enemy are hooked, once per GameStart.
        if(skillType == DecreasePercentEnemySkill.SkillType.Poison) {
            var eActiveSkill = _gameContext.EnemyData.Enemy.ActiveSkillBehaviours;
            
            foreach (var eSkill in eActiveSkill) {
                if (eSkill.HasSkill && eSkill.Skill is Poison) {
                    var skill = (Poison) eSkill.Skill;
                    // Both hooks use +=, so they stack with other handlers, and repeated GameStart
                    // events add them again.
                    skill.filterPercent += PercentFilter;
                    skill.onTrigger += OnTrigger;
                }
            }
        }
    }


    private void DecreaseEnemy_Enter_Waiting_EnterStateAction() {
        GameContext _gameContext = DataInitializer.Instance.GameContext;

        if (skillType == DecreasePercentEnemySkill.SkillType.Silence) {
            var eActiveSkill = _gameContext.EnemyData.Enemy.ActiveSkillBehaviours;
            foreach (var eSkill in eActiveSkill) {
                if (eSkill.HasSkill) {
                    EnemyController enemyController = EnemyController.Instance;
                    // Each skill-bearing behaviour rolls on its own, but every roll writes the one
                    // EnemyController.canUseSkill flag, so the last roll in the loop decides.
                    if (RandomBuffActiveByPercent(percent)) {
                        enemyController.canUseSkill = false;
                        triggerFX.Play();
                    } else {
                        enemyController.canUseSkill = true;
                    }

                    UnityEngine.Debug.Log("<!--Silenced (" + eSkill.Skill.Name + ") Skill By :" + percent.ToString("P0") + " Percent Is :" + !enemyController.canUseSkill + "--!>");
                }
            }
        }
    }

    private void PercentFilter(ref float filter) {
        // Clamped at zero: percent 0.2 on filter 0.5 gives 0.3, while percent 0.6 on 0.5 gives 0.
        filter = percent > filter ? 0 : filter - percent;
        // Plays the effect each time the filter runs, as long as the type is Poison.
        OnTrigger();
    }

    private void OnTrigger() {
        if (skillType == DecreasePercentEnemySkill.SkillType.Poison) {
            triggerFX.Play();
        }
    }

    private bool RandomBuffActiveByPercent(float _percent) {
        //value range 0f ~ 1.0f
        float random = UnityEngine.Random.value;
        // Random.value lies in 0..1, so a percent of 0.25 passes about one time in four, and a
        // percent of 0 never passes.
        if (random < _percent) {
            return true;
        }

        return false;
    }

    public void Deserialized() {
        UnityEngine.Debug.Log("Add Deserialized DecreasePercentEnemySkill Skill : "+skillType+" At Percent:"+percent);
        // Registers again for all three events after loading, matching Execute.
        EventManager.instance.AddListener(this, Events.Data_Initialized);
        EventManager.instance.AddListener(this, Events.GameStart);
        EventManager.instance.AddListener(this, Events.Enemy_Enter_Waiting_EnterState);
    }
}
