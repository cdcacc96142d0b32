/*
 * Applies one percentage bonus, chosen by a GameStatus, to the player, game or enemy builders
 * before play begins. Both constructors read status and percent from the SkillContext, plus an
 * optional isFull flag; the longer one also stores a details id and config parameters for use as a
 * baton option. Most statuses add percent to a builder field, so several buffs on the same status
 * stack. SkillDuration instead goes through the shared CustomPlayerSkillDurationState, which
 * scales the player's skills on Data_Initialized.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SerializeAll]
public class CustomGameStatusPercent : BaseBuff, IDeserialized, BatonOption
{
    private GameStatus status;
    private float percent;
    private bool isFull;
    private int detailsId;
    private List<ConfigParameter> configParameters;

    protected CustomGameStatusPercent()
    {
    }

    public CustomGameStatusPercent(int id, int detailsId, string description, List<ConfigParameter> configParameters, SkillContext context)
        : this(id, description, context)
    {
        this.detailsId = detailsId;
        this.configParameters = configParameters;
    }

    public CustomGameStatusPercent(int id, string description, SkillContext context)
        : base(id, description)
    {
        if (!context.TryGet("status", out status))
        {
            SkillContext.LogParameterMissing("status");
        }
        if (!context.TryGet("percent", out percent))
        {
            SkillContext.LogParameterMissing("percent");
        }
        if (!context.TryGet("isFull", out isFull))
        {
            // A missing isFull counts as false, so only an explicit true fills the featuring
            // gauge.
            isFull = false;
        }
    }

    string BatonOption.Description
    {
        get { return description; }
        set { description = value; }
    }

    public int DetailsId
    {
        get { return detailsId; }
    }

    public List<ConfigParameter> ConfigParameters
    {
        get { return configParameters; }
    }

    public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
        // Returns without change if the game or the enemy builder is null.
        if (gameDataBuilder == null || enemyDataBuilder == null) return;
        switch (status)
        {
            case GameStatus.Hp:
                playerDataBuilder.ExtraHpPercent += percent;
                break;
            case GameStatus.Atk:
                playerDataBuilder.ExtraAtkPercent += percent;
                break;
            case GameStatus.Rec:
                playerDataBuilder.ExtraRecPercent += percent;
                break;
            case GameStatus.Cri:
                playerDataBuilder.ExtraCri += percent;
                break;
            case GameStatus.FeverBonus:
                gameDataBuilder.ExtraFeverComboBonus += percent;
                break;
            case GameStatus.PhantomHp:
                enemyDataBuilder.ExtraHpPercent += percent;
                break;
            case GameStatus.CriRate:
                playerDataBuilder.ExtraCriticalRate += percent;
                break;
            case GameStatus.SkillDuration:
                // All SkillDuration buffs share one state object whose percent is their sum: buffs
                // of 0.1 and 0.2 leave a single state holding 0.3.
                var skillDuration = CustomPlayerSkillDurationState.UpdateState(gameContext, percent);
                EventManager.instance.AddListener(skillDuration, Events.Data_Initialized);
                break;
            case GameStatus.PhantomCd:
                enemyDataBuilder.ExtraCdPercent += percent;
                break;
            case GameStatus.PhantomAtk:
                Debug.Log("CustomGameStatusPercent Active ," + status + ", ExtraAtkPercent :" +enemyDataBuilder.ExtraAtkPercent + " ,Percent :"+percent);
                enemyDataBuilder.ExtraAtkPercent += percent;
                Debug.Log("CustomGameStatusPercent Active ," + status + ", ExtraAtkPercent Result:" +enemyDataBuilder.ExtraAtkPercent);
                break;
            case GameStatus.PhantomKeySkillDuration :
                var enemies = enemyDataBuilder.Enemies;
                foreach (var enemy in enemies)
                {
                    foreach (var enemyBehaviour in enemy.ActiveSkillBehaviours)
                    {
                        if (enemyBehaviour.HasSkill && enemyBehaviour.Skill is DurationSkill)
                        {
                            var durationSkill = (DurationSkill)enemyBehaviour.Skill;
                            // Changes enemy duration skills at Execute time rather than on an
                            // event. Example: Duration 10 and percent 0.25 give 10 + floor(2.5) =
                            // 12.
                            durationSkill.Duration += Mathf.FloorToInt(percent * durationSkill.Duration);
                        }
                    }
                }
                break;
            case GameStatus.FeaturingPoint:
                // When isFull is true, the gauge is set and the percent is still added to
                // ExtraFeaturingPointPercent afterwards.
                if(isFull)
                {
                    playerDataBuilder.FeaturingPoint = 300;
                    Debug.Log("is actived buff full gauge");
                }
                playerDataBuilder.ExtraFeaturingPointPercent += percent;
                break;
            case GameStatus.Exp:
                playerDataBuilder.ExtraExpPercent += percent;
                break;
            case GameStatus.Coins:
                playerDataBuilder.ExtraCoinsPercent += percent;
                break;
            case GameStatus.Defend:
                playerDataBuilder.DefendPercent += percent;
                break;
            default:
                // Any GameStatus without a case here throws, so a new status needs its own branch
                // before a buff uses it.
                throw new ArgumentOutOfRangeException();
        }
    }

    public void Deserialized()
    {
        BaseBatonOption.SetDescription(this);
    }
}

/// <summary>
/// Holds the summed skill-duration percent of all SkillDuration buffs under one GameContext key. On
/// Data_Initialized it scales the duration skill of every character and of the featuring friend by
/// that percent.
/// </summary>
[SerializeAll]
class CustomPlayerSkillDurationState : IDeserialized, IEventListener
{
    internal float percent;
    public CustomPlayerSkillDurationState()
    {
    }

    /// <summary>
    /// Each duration grows by floor(Duration × percent) and is clamped at zero. Duration 8 with
    /// -0.5 becomes 4; with -1.2 it becomes 8 - 10 = -2, which is clamped to 0.
    /// </summary>
    internal static void CustomSkillDurationByPercent(List<Character> characters, FriendData featuring, float percent)
    {
        for (var i = 0; i < characters.Count; i++)
        {
            var character = characters[i];
            if (character.HasSkill && character.Skill is DurationSkill)
            {
                var durationSkill = (DurationSkill)character.Skill;
                durationSkill.Duration += Mathf.FloorToInt(durationSkill.Duration * percent);
                if (durationSkill.Duration < 0)
                {
                    durationSkill.Duration = 0;
                }
            }
        }
        // The featuring friend is optional and skipped when null; its shared skill gets the same
        // scaling as the characters' skills.
        if (featuring != null && featuring.shared.HasSkill && featuring.shared.Skill is DurationSkill)
        {
            var durationSkill = (DurationSkill)featuring.shared.Skill;
            durationSkill.Duration += Mathf.FloorToInt(durationSkill.Duration * percent);
            if (durationSkill.Duration < 0)
            {
                durationSkill.Duration = 0;
            }
        }
    }

    public static CustomPlayerSkillDurationState UpdateState(GameContext gameContext, float percent)
    {
        CustomPlayerSkillDurationState state;
        // Get-or-create: the first SkillDuration buff makes the state, later ones add to its
        // percent, and SetValue writes it back under the same key.
        if (!gameContext.TryGetValue("CustomPlayerSkillDurationState",out state))
        {
            state = new CustomPlayerSkillDurationState();
        }
        state.percent += percent;
        gameContext.SetValue("CustomPlayerSkillDurationState", state);
        return state;
    }

    public bool HandleEvent(IEvent evt)
    {
        // Does not check the event name. The payload must be a GameContext, and the character
        // dictionary's values are copied into a new list before scaling.
        var gameContext = evt.GetData() as GameContext;
        CustomSkillDurationByPercent(new List<Character>(gameContext.PlayerData.GetAllCharacters().Values), gameContext.PlayerData.Featuring, percent);
        return false;
    }

    public void Deserialized()
    {
        // Registers for Data_Initialized again, so a restored state still scales durations when
        // the game initializes.
        EventManager.instance.AddListener(this, Events.Data_Initialized);
    }
}
