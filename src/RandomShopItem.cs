/*
 * Base for random-shop slots: id, price and purchase flag are fixed at construction, while each
 * subclass supplies its Type and Name.
 */
using System;

public abstract class RandomShopItem
{
	public int Id { get; private set; }
	public abstract ShopItemType Type { get; }
	public abstract string Name { get; }
	public int Price { get; private set; }
	public bool IsPurchased { get; private set; }

	protected RandomShopItem (int id, bool isPurchased, int price)
	{
		this.Id = id;
		this.IsPurchased = isPurchased;
		this.Price = price;
	}
}
