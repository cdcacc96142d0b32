/*
 * Passive baton buff that gives the player extra stones for a skill. `stonesNumber` is read from
 * the SkillContext, and Execute adds it to the player builder's ExtraStonesForSkill, logging the
 * value before and after. Because it adds rather than assigns, several such buffs stack.
 */
using System.Collections.Generic;

[SerializeAll]
public class CustomStonesForSkill : BaseBuff, IDeserialized, BatonOption, PassiveSkill {
    private int stonesNumber;
    private int detailsId;
    private List<ConfigParameter> configParameters;

    protected CustomStonesForSkill() { }

    public CustomStonesForSkill(int id, int detailsId, string description, List<ConfigParameter> configParameters, SkillContext context)
        : this(id, description, context) {
        this.detailsId = detailsId;
        this.configParameters = configParameters;
    }

    /// <summary>
    /// If the parameter is missing, the failure is logged and stonesNumber stays 0, so Execute adds
    /// nothing.
    /// </summary>
    public CustomStonesForSkill(int id, string description, SkillContext context)
        : base(id, description) {
        if (!context.TryGet("stonesNumber", out stonesNumber)) {
            SkillContext.LogParameterMissing("stonesNumber");
        }
    }

    string BatonOption.Description { get { return description; } set { description = value; } }
    public int DetailsId { get { return detailsId; } }
    public List<ConfigParameter> ConfigParameters { get { return configParameters; } }

    /// <summary>
    /// Runs after loading and sets the baton description again through BaseBatonOption.
    /// </summary>
    public void Deserialized() {
        BaseBatonOption.SetDescription(this);
    }

    public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext) {
        // Both the game and enemy builders are required, even though only the player builder is
        // changed.
        if (gameDataBuilder == null || enemyDataBuilder == null) {
            return;
        }
        UnityEngine.Debug.Log("CustomStonesForSkill Active ExtraStonesForSkill :" + playerDataBuilder.ExtraStonesForSkill + " ,stonesNumber :" + stonesNumber);
        // For example, 2 already present plus a stonesNumber of 3 gives 5.
        playerDataBuilder.ExtraStonesForSkill += stonesNumber;
        UnityEngine.Debug.Log("CustomStonesForSkill Active ExtraStonesForSkill Result :" + playerDataBuilder.ExtraStonesForSkill + " ,stonesNumber :" + stonesNumber);
    }


}
