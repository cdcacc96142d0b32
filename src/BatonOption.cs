/*
 * Defines baton options as passive skills with ids, config parameters and a description, each
 * obtained from a config through a factory that also offers Close.
 */
using System.Collections.Generic;

public interface BatonOption : PassiveSkill
{
    int Id { get; }
    int DetailsId { get; }

    [DoNotSerialize]
    string Description { get; set; }

    List<ConfigParameter> ConfigParameters { get; }
}

public interface BatonOptionFactory
{
    BatonOption Get(BatonOptionConfig config);
    void Close();
}
