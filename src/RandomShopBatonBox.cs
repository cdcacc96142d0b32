/*
 * Shop slot offering a baton box, named by its BatonBoxDetails' Name and typed BatonBox; the
 * details are stored as given.
 */
using System;

public class RandomShopBatonBox : RandomShopItem
{
	public BatonBoxDetails BatonBoxDetails { get; private set; }

	public override string Name {
		get {
			return this.BatonBoxDetails.Name;
		}
	}

	public override ShopItemType Type {
		get {
			return ShopItemType.BatonBox;
		}
	}

	public RandomShopBatonBox (
		BatonBoxDetails batonBoxDetails,
		int id,
		bool isPurchased,
		int price
	) : base (id, isPurchased, price)
	{
		this.BatonBoxDetails = batonBoxDetails;
	}
}
