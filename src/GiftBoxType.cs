/// <summary>
/// Kinds of reward a gift box can hold, from stamina and currencies to items.
/// </summary>
public enum GiftBoxType
{
	STAMINA,
	LEADERBOARD_STAMINA,
	CHARACTER,
	CHARACTER_SET,
	BATON,
	BATON_BOX,
	BATON_SET,
	PHANTOM_KEY,
	PHANTOM_KEY_SET,
	ITEM,
	COINS,
	CHIPS,
	DIAMONDS,
	ALTERNATIVE_BGM,
	ITEM_BAG
}
