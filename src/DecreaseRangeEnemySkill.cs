/*
 * Buff that limits four enemy skills with a random integer drawn from min..max. Execute creates a
 * DecreaseRangeAction, registers it for Data_Initialized and GameStart, and stores it under the
 * key plus Id. On Data_Initialized the action binds its trigger effect. On GameStart it assigns a
 * filter to each matching skill of the current enemy: for HardLock the lock count is replaced by
 * the random draw, and for UnPass, Gooey and Gum the random draw is taken off the size. Every
 * filter plays the effect.
 */
using System;

[SerializeAll]
public class DecreaseRangeEnemySkill : BaseBuff {


    public const string STATE_KEY = "decreaseEnemyRangeSkill";
    /// <summary>
    /// min and max are both inclusive, because every draw uses Random.Range(min, max + 1).
    /// </summary>
    private int min;
    private int max;
    private SkillType skillType;

    public DecreaseRangeEnemySkill() {
    }

    /// <summary>
    /// The type has no default here; a missing min or max is logged and stays 0.
    /// </summary>
    public DecreaseRangeEnemySkill(int id, string description, SkillContext context,SkillType _skillType) : base(id, description) {
        if (!context.TryGet("min", out min)) {
            UnityEngine.Debug.Log("id: "+ id+" desc: "+description);
            SkillContext.LogParameterMissing("min");
        }
        if (!context.TryGet("max", out max)) {
            UnityEngine.Debug.Log("id: "+ id+" desc: "+description);
            SkillContext.LogParameterMissing("max");
        }
        skillType = _skillType;
    }

    public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext) {
        string key = STATE_KEY+ Id;
        // Each Execute creates a new action stored under the key plus Id.
        var action = new DecreaseRangeAction(min, max, skillType);

        EventManager.instance.AddListener(action, Events.Data_Initialized);
        EventManager.instance.AddListener(action, Events.GameStart);
        gameContext.SetValue(key, action);

        UnityEngine.Debug.Log("active decrease range skill :"+skillType);
    }
    public enum SkillType {
        HardLock,UnPass,Gooey,Gum
    }
}

/// <summary>
/// Holds the range and type across save and load; triggerFX is bound again on every
/// Data_Initialized.
/// </summary>
[SerializeAll]
class DecreaseRangeAction : IDeserialized, IEventListener {
    private int min;
    private int max;
    private DecreaseRangeEnemySkill.SkillType skillType;
    [DoNotSerialize] private TriggerEffectController triggerFX;

    internal DecreaseRangeAction(int _min, int _max, DecreaseRangeEnemySkill.SkillType _skillType) {
        min = _min;
        max = _max;
        skillType = _skillType;
    }

    protected DecreaseRangeAction() {
    }
    
    public bool HandleEvent(IEvent evt) {
        
        // The event name is parsed to the Events enum; unregistered names do nothing.
        Events eventId = EnumHelper.Parse<Events>(evt.GetName());
        switch (eventId) {
            case Events.Data_Initialized:
                triggerFX = TriggerEffectController.Instance.Set(DataInitializer.Instance.GameContext.PlayerData.PhantomKey.Details);
                break;
            case Events.GameStart:
                OnEnemyActiveSkill();
                break;
        }
        return false;
    }

    private void OnEnemyActiveSkill() {
        GameContext _gameContext = DataInitializer.Instance.GameContext;
        // Only the current enemy's active skill behaviours are changed.
        var enemySkillBehaviours = _gameContext.EnemyData.Enemy.ActiveSkillBehaviours;
        switch (skillType) {
            case DecreaseRangeEnemySkill.SkillType.HardLock:
                foreach (var skillBeh in enemySkillBehaviours) {
                    if (skillBeh.HasSkill && skillBeh.Skill is HardLock) {
                        var skill = (HardLock) skillBeh.Skill;
                        // Assigns the filter, replacing any earlier one, and overwrites drop no
                        // matter what value came in.
                        skill.randomLocksNumberFilter = ((ref int drop) => {
                            // The integer overload excludes its upper bound, so min 1 and max 3
                            // give 1, 2 or 3.
                            int random = UnityEngine.Random.Range(min, max + 1);
                            drop = random;
                            triggerFX.Play();
                        });
                    }
                }
            break;
            case DecreaseRangeEnemySkill.SkillType.UnPass:
                foreach (var skillBeh in enemySkillBehaviours) {
                    if (skillBeh.HasSkill && skillBeh.Skill is TheUnpass) {
                        var skill = (TheUnpass) skillBeh.Skill;
                        skill.decreaseSizeFilter = ((ref int size) => {
                            int random = UnityEngine.Random.Range(min, max + 1);
                            // With size 5, min 1 and max 2 the result is 4 or 3; there is no lower
                            // clamp.
                            size = size - random;
                            triggerFX.Play();
                        });
                    }
                }
                break;
            case DecreaseRangeEnemySkill.SkillType.Gooey:
                foreach (var skillBeh in enemySkillBehaviours) {
                    if (skillBeh.HasSkill && skillBeh.Skill is Gooey) {
                        var skill = (Gooey) skillBeh.Skill;
                        skill.randomSizeFilter = ((ref int size) => {
                            int random = UnityEngine.Random.Range(min, max + 1);
                            size = size - random;
                            triggerFX.Play();
                        });
                    }
                }
                break;
            case DecreaseRangeEnemySkill.SkillType.Gum:
                foreach (var skillBeh in enemySkillBehaviours) {
                    if (skillBeh.HasSkill && skillBeh.Skill is Gum) {
                        var skill = (Gum) skillBeh.Skill;
                        skill.randomSizeFilter = ((ref int size) => {
                            int random = UnityEngine.Random.Range(min, max + 1);
                            size = size - random;
                            triggerFX.Play();
                        });
                    }
                }
                break;
            default:
                UnityEngine.Debug.Log("case not match!!");
                // An unknown type is logged and then throws, which stops the GameStart handling.
                throw new ArgumentOutOfRangeException();
        }
    }

    public void Deserialized() {
        // Registers again for both events after loading, matching Execute.
        UnityEngine.Debug.Log("Deserialized decrease range skill :"+skillType);
        EventManager.instance.AddListener(this, Events.Data_Initialized);
        EventManager.instance.AddListener(this, Events.GameStart);
    }
}
