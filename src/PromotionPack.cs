/*
 * Promotional product whose item pack, image link, daily stone grant, day count, extra reputation
 * and starter flag are all fixed at construction. Sorting puts starter packs ahead of every other
 * pack and orders packs within each group by ascending price.
 */
using System;

public class PromotionPack : AbstractInAppProduct, IComparable<PromotionPack>
{
    private String imageUrl;
    private int totalDays;
    private int dailyMelodianStones;
    private int extraReputation;
    private ItemPack itemPack;
    private bool isStarterPack;

    public PromotionPack(int id, String name, InAppProductDetail inAppProductDetail, ItemPack itemPack, String price, float priceValue, InAppProductAdditional additional, String imageUrl, int totalDays, int dailyMelodianStones, int extraReputation, bool isStarterPack)
        : base(id, name, inAppProductDetail, price, priceValue, additional)
    {
        this.imageUrl = imageUrl;
        this.totalDays = totalDays;
        this.dailyMelodianStones = dailyMelodianStones;
        this.extraReputation = extraReputation;
        this.itemPack = itemPack;
        this.isStarterPack = isStarterPack;
    }

    public int CompareTo(PromotionPack other)
    {
        if (this == other) return 0;
        // For example, a starter pack at 9.99 sorts before a non-starter at 0.99, while two
        // starters at 4.99 and 1.99 sort as 1.99 then 4.99.
        if (IsStarterPack && !other.IsStarterPack) return -1;
        if (!IsStarterPack && other.IsStarterPack) return 1;
        return this.PriceValue.CompareTo(other.PriceValue);
    }

    public bool IsStarterPack
    {
        get { return this.isStarterPack; }
    }

    public ItemPack ItemPack
    {
        get { return itemPack; }
    }

    public String ImageUrl
    {
        get { return imageUrl; }
    }

    public int TotalDays
    {
        get { return totalDays; }
    }

    public int ExtraReputation
    {
        get { return extraReputation; }
    }

    public int DailyMelodianStones
    {
        get { return dailyMelodianStones; }
    }

    public bool HaveDailyMelodianStones
    {
        // Both values must be positive: a pack with 30 days but 0 daily stones reports false.
        get { return totalDays > 0 && dailyMelodianStones > 0; }
    }

}
