/*
 * A purchasable pack with a fixed stone count. Its natural order is by ascending numeric price, so
 * sorting a list puts the cheapest pack first.
 */
using System;

public class MelodianStonePack : AbstractInAppProduct, IComparable<MelodianStonePack>
{
    private int melodianStones;

    public MelodianStonePack (int id, String name, InAppProductDetail inAppProductDetail, String price, float priceValue, InAppProductAdditional additional, int melodianStones) : base(id, name, inAppProductDetail, price, priceValue, additional)
    {
        this.melodianStones = melodianStones;
    }

    public int MelodianStones
    {
        get { return melodianStones; }
    }

    public int CompareTo(MelodianStonePack other)
    {
        // Comparing a pack with itself yields 0 without reading prices; two packs at equal prices
        // also yield 0.
        if (this == other) return 0;
        return this.PriceValue.CompareTo(other.PriceValue);
    }
}
