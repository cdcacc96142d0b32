/*
 * Plain holder pairing a box id and name with its BatonBoxModel; no logic.
 */
using UnityEngine;

public class BatonBoxDetails
{
    public BatonBoxDetails ()
    {
    }

    public int Id {
        get;
        set;
    }

    public string Name {
        get;
        set;
    }

    public BatonBoxModel BatonBoxModel {
        get;
        set;
    }
}
