/*
 * Holds the player's characters, batons, phantom keys, item groups, gift boxes and alternative
 * BGMs, plus character and phantom-key gallery ids. All of these are supplied together by Init,
 * and the interface pairs them with Close, Flush and Clear. Characters sit in numbered decks under
 * a MusicalInstrument slot, while deck lookups for batons and phantom keys return a single object.
 * Because the interface extends ExtraDropBuff and PassiveSkill, an inventory can be passed
 * wherever either one is expected.
 */
using System.Collections.Generic;

/// <summary>
/// [WIKI] Common inventory
/// </summary>
public interface Inventory : ExtraDropBuff, PassiveSkill
{
	/// <summary>
	/// Every collection arrives in one call, and the two galleries are given as int ids rather than
	/// objects.
	/// </summary>
	void Init(List<Character> characters, List<PhantomKey> phantomKeys, List<Baton> batons,
	          List<ItemGroup> items, List<GiftBox> giftBoxes, List<AlternativeBgm> alternativeBgms, List<int> characterGallery,
	          List<int> phantomKeyGallery);
	void Close();
	
	Character FindById(int id);

	List<Character> FindAll();
	
	List<Character> FindByMucsicialType(MusicalInstrument type);

	List<Character> FindByDeck(int deck);

	/// <summary>
	/// Gallery checks take details objects, CharacterDetails here and EnemyDetails further down,
	/// not the int ids that Init receives.
	/// </summary>
	bool GalleryExists(CharacterDetails characterDetails);
	
	/// <summary>
	/// Finds the characters in the deck. All values must be initialized
	/// </summary>
	/// <returns>The deck.</returns>
	/// <param name="deck">Deck.</param>
	Dictionary<MusicalInstrument, Character> FindCharactersByDeck(int deck);
	List<Character> FindAllCharactersInAnyDecks();
	
	void SetBookmark(Character character, bool bookmark);
	void SetBookmark(PhantomKey phantomKey, bool bookmark);
	void SetBookmark(Baton baton, bool bookmark);

	void UnmarkNewCharacters();
	void UnmarkNewBatons();
	void UnmarkNewPhantomKeys();

	/// <summary>
	/// Characters need an explicit MusicalInstrument slot, which is the key type of
	/// FindCharactersByDeck's dictionary. The baton and phantom-key AddToDeck overloads take no
	/// slot.
	/// </summary>
	void AddToDeck(int deck, Character item, MusicalInstrument type);
	/// <summary>
	/// Removing a character names the character, while RemoveBatonFromDeck and
	/// RemovePhantomKeyFromDeck take only the deck number.
	/// </summary>
	void RemoveFromDeck(int deck, Character item);

	void AddCharacter(Character item);
	void UpdateCharacter(Character item);
	/// <summary>
	/// Sells the character from inventory.
	/// </summary>
	/// <param name="item">Item.</param>
	void RemoveCharacter(Character item);

	bool IsBookmark(Character character);
	bool IsBookmark(Baton baton);
	bool IsBookmark(PhantomKey phantomKey);

	void ReplaceCharacter(Character o, Character n);

	void AddBaton(Baton item);
	void UpdateBaton(Baton item);
	void RemoveBaton(Baton item);

	void AddPhantomKey(PhantomKey item);
	void UpdatePhantomKey(PhantomKey item);
	void RemovePhantomKey(PhantomKey item);

	bool GalleryExists(EnemyDetails enemyDetails);

	List<Baton> FindAllBatons();
	List<Baton> FindBatonsInAnyDecks();
	
	Baton FindBatonById(int id);

	Baton FindBatonByDeck(int deck);
	PhantomKey FindPhantomKeyByDeck(int deck);
	
	void AddToDeck(int deck, Baton baton);
	void AddToDeck(int deck, PhantomKey phantomKey);

	void RemoveBatonFromDeck(int deck);
	void RemovePhantomKeyFromDeck(int deck);

	
	List<PhantomKey> FindAllPhantomKeys();
	List<PhantomKey> FindAllPhantomKeysInAnyDecks();
	PhantomKey FindPhantomKeyById(int id);
	
	/// <summary>
	/// Finds all item slots.
	/// </summary>
	/// <returns>The item slots.</returns>
	List<ItemGroup> FindAllItemSlots();
	
	ItemGroup GetByItemDetails(ItemDetails itemDetails);
	
	[System.Obsolete]
	ItemGroup GetDestinyStones();
	[System.Obsolete]
	ItemGroup GetReStones();

	List<GiftBox> FindAllGiftBoxes();
	/// <summary>
	/// Gift boxes and item slots use a single SaveOrUpdate call, unlike characters, batons and
	/// phantom keys, which have separate add, update and remove calls.
	/// </summary>
	void SaveOrUpdateGiftBox(GiftBox giftBox);
	void RemoveGiftBox(GiftBox giftBox);
	GiftBox FindGiftBoxById(int id);

	int GetItemRowsCount();

	List<ItemGroup> FindItemsByRow(int row);

	void AddAlternativeBgm(AlternativeBgm bgm);

	List<AlternativeBgm> FindAlternativeBgmByRegion(Region region);
	
	bool HasAlternativeBgm(AlternativeBgm bgm);

	int CountAlternativeBgms();
	
	int GetWeight();

	[System.Obsolete]
	List<ItemGroup> FindAllSpecialItems();

	ItemGroup FindItemSlotById(int id);
	
	void SaveOrUpdateItemSlot(ItemGroup itemGroup);
	
	int CountCharacters();
	
	int CountBatons();
	
	int CountItemSlots();

	int CountPhantomKeys();
	
	List<BatonLevelUpScroll> FindAllBatonLevelUpScrolls();
	
	void Flush();

	void Clear();
}
