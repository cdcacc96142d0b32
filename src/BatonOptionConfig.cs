/*
 * Serializable record of one option's id, detailsId, template and parameters.
 */
using System;
using System.Collections.Generic;

[System.Serializable]
public class BatonOptionConfig
{
    public int id;
    public int detailsId;
    public BatonOptionTemplate template;
    public List<ConfigParameter> parameters;
}
