/*
 * Adds a configured step to the game's extra fever combo step, and also serves as a baton option
 * that carries a details id and config parameters.
 */
using System.Collections.Generic;
using UnityEngine;

[SerializeAll]
public class CustomFeverComboStep : BaseBuff, IDeserialized, BatonOption
{
    private int feverComboStep;
    private int detailsId;
    private List<ConfigParameter> configParameters;

    protected CustomFeverComboStep()
    {
    }

    /// <summary>
    /// Chains to the SkillContext constructor first, so feverComboStep is read before detailsId and
    /// configParameters are stored.
    /// </summary>
    public CustomFeverComboStep(int id, int detailsId, string description, List<ConfigParameter> configParameters, 
        SkillContext context)
        :
            this(id, description, context)
    {
        this.detailsId = detailsId;
        this.configParameters = configParameters;
    }

    public CustomFeverComboStep(int id, string description, SkillContext context)
        : base(id, description)
    {
        if (!context.TryGet("feverComboStep", out feverComboStep))
        {
            SkillContext.LogParameterMissing("feverComboStep");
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

    public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder,
        EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
        // Returns without change when either the game or the enemy builder is null, even though
        // only the game builder is written.
        if (gameDataBuilder == null || enemyDataBuilder == null) return;
        // Example: two instances with steps 2 and 3 leave ExtraFeverComboStep 5 higher once both
        // have run.
        Debug.Log("CustomConboFeverBroken :" + gameDataBuilder.ExtraFeverComboStep + " + " + feverComboStep);
        // This adds rather than assigns, so each instance's step accumulates.
        gameDataBuilder.ExtraFeverComboStep += feverComboStep;
        Debug.Log("CustomConboFeverBroken Result :" + gameDataBuilder.FeverBrokenStep);
    }

    public void Deserialized()
    {
        // Passes this object to BaseBatonOption.SetDescription after deserialization. The explicit
        // BatonOption.Description setter is the only public way to write description here.
        BaseBatonOption.SetDescription(this);
    }
}
