/*
 * Shop slot offering a baton. Name comes from its BatonDetails, so the details must not be null,
 * and Type is fixed to Baton.
 */
using System;

public class RandomShopBaton : RandomShopItem
{
	public BatonDetails BatonDetails { get; private set; }

	public override string Name {
		get {
			return this.BatonDetails.name;
		}
	}

	public override ShopItemType Type {
		get {
			return ShopItemType.Baton;
		}
	} 

	public RandomShopBaton (
		BatonDetails batonDetails,
		int id,
		bool isPurchased,
		int price
	) : base (id, isPurchased, price)
	{
		this.BatonDetails = batonDetails;
	}
}
