/*
 * Common base for baton options. It holds id, detailsId and the config parameters, and leaves
 * Execute to subclasses, which change the game, player and enemy builders at battle setup. The
 * description is not serialized, so Deserialized rebuilds it by formatting the repository text for
 * detailsId with the config parameters.
 */
using System.Collections.Generic;
using UnityEngine;

[SerializeAll]
public abstract class BaseBatonOption : IDeserialized, BatonOption, PassiveSkill
{
    protected int id;

    protected int detailsId;

    [DoNotSerialize]
    protected string description;

    protected List<ConfigParameter> configParameters;

    public abstract void Execute (GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext);

    public BaseBatonOption (int id, int detailsId, string description, List<ConfigParameter> configParameters)
    {
        this.id = id;
        this.detailsId = detailsId;
        this.description = description;
        this.configParameters = configParameters;
    }

    protected BaseBatonOption ()
    {
    }

    /// <summary>
    /// Subclasses that override this must call base, or a loaded option keeps no description.
    /// </summary>
    public virtual void Deserialized ()
    {
        SetDescription (this);
    }

    public static void SetDescription (BatonOption batonOption)
    {
        // A detailsId of zero or less skips the lookup and leaves Description as it is.
        if (batonOption.DetailsId > 0) {
            BatonOptionDetailsRepository repo = BatonOptionDetailsRepositoryFactory.Get ();
            batonOption.Description = SkillDescriptionFormatter.Parse (repo.FindDescriptionById (batonOption.DetailsId), batonOption.ConfigParameters);
        }
    }

    public int DetailsId {
        get {
            return detailsId;
        }
    }

    public List<ConfigParameter> ConfigParameters {
        get {
            return configParameters;
        }
    }

    public int Id {
        get {
            return id;
        }
    }

    public string Description {
        get {
            return description;
        }
        set {
            description = value;
        }
    }
}
