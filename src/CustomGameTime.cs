/*
 * Adds a configured, signed amount of time to one of four game timings, picked by `status`. Both
 * values are read from the SkillContext when the buff is built. Execute either adds the time to a
 * builder field, changes enemy duration skills directly, or, for player skill duration, adds it to
 * a SkillDurationOptionAction that is kept in the game context and applied on Data_Initialized. As
 * a baton option it also carries a details id and parameter list, and Deserialized restores its
 * description through BaseBatonOption.
 */
using System;
using System.Collections.Generic;

[SerializeAll]
public class CustomGameTime : BaseBuff, IDeserialized, BatonOption, PassiveSkill {
    /// <summary>
    /// Picks the timing that Execute changes; a value outside the four handled cases makes Execute
    /// throw ArgumentOutOfRangeException.
    /// </summary>
    private GameStatus status;
    /// <summary>
    /// Signed amount: a negative value shortens the chosen timing.
    /// </summary>
    private float time;
    private int detailsId;
    private List<ConfigParameter> configParameters;

    protected CustomGameTime() { }

    /// <summary>
    /// Chains to the SkillContext constructor first, so status and time are read before the details
    /// id and parameter list are stored.
    /// </summary>
    public CustomGameTime(int id, int detailsId, string description, List<ConfigParameter> configParameters, SkillContext context)
        : this(id, description, context) {
        this.detailsId = detailsId;
        this.configParameters = configParameters;
    }

    public CustomGameTime(int id, string description, SkillContext context) 
        : base(id, description) {
        // A missing parameter is only logged, and the field keeps its default, the enum's zero
        // value or 0f, so the buff still runs.
        if (!context.TryGet("status", out status)) {
            SkillContext.LogParameterMissing("status");
        }
        if (!context.TryGet("time", out time)) {
            SkillContext.LogParameterMissing("time");
        }
    }

    string BatonOption.Description { get { return description; } set { description = value; } }
    public int DetailsId { get { return detailsId; } }
    public List<ConfigParameter> ConfigParameters { get { return configParameters; } }

    public void Deserialized() {
        BaseBatonOption.SetDescription(this);
    }

    public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext) {
        // Nothing is applied unless both the game and the enemy builders are present.
        if (gameDataBuilder == null || enemyDataBuilder == null) {
            return;
        }

        switch (status) {
            case GameStatus.ComboFadeTime: {
                gameDataBuilder.ExtraComboFadeTime += time;
                break;
            }
            case GameStatus.PhantomCd: {
                enemyDataBuilder.ExtraCd += time;
                break;
            }
            case GameStatus.SkillDuration: {
                // UpdateState sums every call into one action stored under a fixed context key, so
                // a +2 buff and a -0.5 buff end up as a single action holding 1.5.
                var action = SkillDurationOptionAction.UpdateState(gameContext, time);
                EventManager.instance.AddListener(action, Events.Data_Initialized);
                // A display total kept apart from the real duration change, which the listener
                // applies later.
                playerDataBuilder.ExtraSkillDurationDisplay += time;
                break;
            }
            case GameStatus.PhantomKeySkillDuration: {
                // Writes the new duration straight onto each enemy's skill objects instead of into
                // a builder field.
                var enemies = enemyDataBuilder.Enemies;
                foreach (var enemy in enemies) {
                    foreach (var ebehavior in enemy.ActiveSkillBehaviours) {
                        if (ebehavior.HasSkill && ebehavior.Skill is DurationSkill) {
                            var skill = (DurationSkill)ebehavior.Skill;
                            skill.Duration += time;
                        }
                    }
                }
                // Only reductions go into the display value; a positive amount lengthens the enemy
                // skills but leaves the display unchanged.
                if (time < 0) {
                    playerDataBuilder.DecreasePhantomKeySkillDurationDisplay += time;
                }
                break;
            }
            default: {
                throw new ArgumentOutOfRangeException();
            }
        }
    }
}
