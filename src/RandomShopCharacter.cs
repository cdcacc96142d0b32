/*
 * Shop slot offering a character; the details are stored unchecked and Name reads them, so a null
 * detail throws when it is named.
 */
using System;

public class RandomShopCharacter : RandomShopItem
{
	public CharacterDetails CharacterDetails { get; private set; }

	public override string Name {
		get {
			return this.CharacterDetails.name;
		}
	}

	public override ShopItemType Type {
		get {
			return ShopItemType.Character;
		}
	}

	public RandomShopCharacter (
		CharacterDetails characterDetails,
		int id,
		bool isPurchased,
		int price
	) : base (id, isPurchased, price)
	{
		this.CharacterDetails = characterDetails;
	}
}
