/*
 * Serializable inspector entry that ties a region to a track resource and produces an
 * AlternativeBgm whose display name is localized from the stored key.
 */
using UnityEngine;
using System;

[Serializable]
public class DefaultBgmMapping
{
    public Region region;
    public string name;
    public string resource;

    public AlternativeBgm CreateAlternativeBgm(int id)
    {
        return new AlternativeBgm()
        {
            DefaultName = name,
            Name = Localization.Get(name),
            Id = id,
            Resource = resource
        };
    }
}
