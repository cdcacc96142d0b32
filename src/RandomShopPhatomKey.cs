/*
 * Shop slot offering a phantom key, stored as EnemyDetails and typed PhantomKey; Name reads the
 * details' name.
 */
using System;

public class RandomShopPhatomKey : RandomShopItem
{
	public EnemyDetails EnemyDetails { get; private set; }

	public override string Name {
		get {
			return this.EnemyDetails.name;
		}
	}

	public override ShopItemType Type {
		get {
			return ShopItemType.PhantomKey;
		}
	}

	public RandomShopPhatomKey (
		EnemyDetails enemyDetails,
		int id,
		bool isPurchased,
		int price
	) : base (id, isPurchased, price)
	{
		this.EnemyDetails = enemyDetails;
	}
}
