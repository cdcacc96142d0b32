/*
 * Collects the characters, phantom keys, batons and stacked items chosen for sale, and reports how
 * many entries there are and the total they sell for.
 */
using System.Collections.Generic;

public class SellItemsCommand
{
    public List<Character> characters = new List<Character>();
    public List<PhantomKey> phantomKeys = new List<PhantomKey>();
    public List<Baton> batons = new List<Baton>();
    public List<SellItemSlot> items = new List<SellItemSlot>();

    /// <summary>
    /// Counts entries, not units: a slot holding 5 items counts as 1.
    /// </summary>
    public int Count
    {
        get { return characters.Count + phantomKeys.Count + batons.Count + items.Count; }
    }

    public void Clear()
    {
        characters.Clear();
        phantomKeys.Clear();
        batons.Clear();
        items.Clear();
    }

    public int Total
    {
        get
        {
            var total = 0;

            for (var i = 0; i < characters.Count; i++)
            {
                total += characters[i].Sell;
            }

            for (var i = 0; i < phantomKeys.Count; i++)
            {
                total += phantomKeys[i].Sell;
            }

            for (var i = 0; i < batons.Count; i++)
            {
                total += batons[i].Sell;
            }

            // An item slot adds its unit sell price times its quantity, so sell 20 with quantity 3
            // adds 60; every other kind adds its own Sell once.
            for (var i = 0; i < items.Count; i++)
            {
                total += items[i].item.itemDetails.sell * items[i].quantity;
            }

            return total;
        }
    }
}

/// <summary>
/// One stack of an item group together with the number of units to sell.
/// </summary>
public class SellItemSlot
{
    public ItemGroup item;
    public int quantity;
}
