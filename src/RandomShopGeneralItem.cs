/*
 * Shop slot for a general item, typed Item and named by its ItemDetails, which are set once at
 * construction.
 */
using System;

public class RandomShopGeneralItem : RandomShopItem
{
	public ItemDetails ItemDetails { get; private set; }

	public override string Name {
		get {
			return this.ItemDetails.name;
		}
	}

	public override ShopItemType Type {
		get {
			return ShopItemType.Item;
		}
	}

	public RandomShopGeneralItem (
		ItemDetails itemDetails,
		int id,
		bool isPurchased,
		int price
	) : base (id, isPurchased, price)
	{
		this.ItemDetails = itemDetails;
	}
}
