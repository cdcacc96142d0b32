/// <summary>
/// Kinds of shop goods: characters, phantom keys, items, batons and baton boxes.
/// </summary>
public enum ShopItemType
{
	Character,
	PhantomKey,
	Item,
	Baton,
	BatonBox
}
