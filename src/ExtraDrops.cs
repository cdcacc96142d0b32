/*
 * ExtraDrops is a value type holding three float amounts for phantom key cards, items and batons,
 * and Sum adds them together. ExtraDropsBuilder collects the same three values, each zero unless
 * set, and Build copies them into a new ExtraDrops.
 */
using UnityEngine;

public struct ExtraDrops
{
    private float phantomKeyCard;
    private float item;
    private float baton;

    public float PhantomKeyCard
    {
        get { return phantomKeyCard; }
        set { phantomKeyCard = value; }
    }

    public float Item
    {
        get { return item; }
        set { item = value; }
    }

    public float Baton
    {
        get { return baton; }
        set { baton = value; }
    }

    public float Sum()
    {
        return Item + PhantomKeyCard + Baton;
    }
}

public class ExtraDropsBuilder
{
    public ExtraDropsBuilder() { }

    public float PhantomKeyCard { get; set; }
    public float Baton { get; set; }
    public float Item { get; set; }

    public ExtraDrops Build()
    {
        return new ExtraDrops()
        {
            PhantomKeyCard = PhantomKeyCard,
            Baton = Baton,
            Item = Item
        };
    }
}
