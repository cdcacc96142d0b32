/*
 * Keeps the player's inventory alive across scenes as one GameObject component and persists it to
 * an encrypted file. Init loads that file only when its hash matches the one stored in
 * ObscuredPrefs; if there is no file, it creates an empty in-memory inventory instead. Both
 * successful paths queue Inventory_Initialized and pass the component to the callback. Almost
 * every other method forwards to the wrapped Inventory. Flush writes the whole object tree back
 * and records the new file hash for the next Init to check, and a language change reloads the
 * inventory from the file after a delay.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using CodeStage.AntiCheat.ObscuredTypes;
using Ixrovel.SymphonicPuzzle;

public class PersistenceInventory : BaseMonoBehaviour, ExtraDropBuff, Inventory, PassiveSkill, IEventListener
{
	/// <summary>
	/// The wrapped implementation that the interface methods delegate to; it is serialized with the
	/// GameObject, so a loaded tree brings its contents back.
	/// </summary>
	[SerializeThis]
	private Inventory inventory;

    /// <summary>
    /// Set by the first component that runs Awake; any later copy destroys its own GameObject.
    /// </summary>
    private static PersistenceInventory instance;

    /// <summary>
    /// Builds a new GameObject tagged Inventory around the given inventory; it is called only from
    /// the no-file path in Init.
    /// </summary>
    private static PersistenceInventory Create(Inventory inventory)
    {
		GameObject gameObject = new GameObject ("PersistenceInventory");
		PersistenceInventory persistenceInventory = gameObject.AddComponent<PersistenceInventory> ();
		gameObject.tag = "Inventory";
		persistenceInventory.inventory = inventory;

		return persistenceInventory;
	}

	public static void Init(Action<PersistenceInventory> callback = null)
	{
		PersistenceInventory persistenceInventory = null;

		if(File.Exists(Keys.PersistenceInventoryFilepath))
		{
			string originalChecksum = ObscuredPrefs.GetString(Keys.InventoryChecksumKey);
			string currentChecksum = TokenGenerator.CreateHashFromFile(Keys.PersistenceInventoryFilepath);

			// On a mismatch the component is not created, no event is queued and the callback is
			// not called; only a warning is logged.
			if(originalChecksum.Equals(currentChecksum))
			{
				var saveByte = Player.DecryptFileToBytes (Keys.PersistenceInventoryFilepath);

				// The loaded component is obtained inside the loader callback, and the event and
				// the caller's callback are both run from there.
				LevelSerializer.LoadObjectTree (saveByte, (loader) => {
					persistenceInventory = loader.rootObject.GetComponent<PersistenceInventory> ();
					// The tag is set on the loaded object to match what Create sets on a fresh
					// one.
					persistenceInventory.tag = "Inventory";
					EventManager.instance.QueueEvent (new BaseEvent (Events.Inventory_Initialized, persistenceInventory));

					if(callback != null)
					{
						callback(persistenceInventory);
					}
				});
			}
			else
			{
				Debug.LogWarning (string.Format ("The inventory get modified!"));
			}
		}
		else
		{
			// With no save file, every collection starts empty.
			persistenceInventory = Create(new InMemoryInventory(new List<Character>(), new List<Baton>(), new List<PhantomKey>(), new List<ItemGroup>(), new List<GiftBox>(), new List<AlternativeBgm>(), new List<int>(), new List<int> ()));

			EventManager.instance.QueueEvent (new BaseEvent (Events.Inventory_Initialized, persistenceInventory));

			if(callback != null)
			{
				callback(persistenceInventory);
			}
		}
	}

    private void Awake()
    {
        if (instance != null)
        {
            // already instance so just destroy
            Destroy(this.gameObject);
        }
        else
        {
            instance = this;
            // Only the surviving instance is kept across scene loads and registered for
            // ChangeLanguage.
            SceneLoader.DontDestroyOnLoad(this.gameObject);
			EventManager.instance.AddListener (this, Events.ChangeLanguage);
        }

    }

	public bool HandleEvent (IEvent evt)
	{
		var ev = EnumHelper.Parse<Events>(evt.GetName());
		if(ev == Events.ChangeLanguage)
		{
			// Only ChangeLanguage starts a reload, and the method returns false for every event.
			StartCoroutine(DelayedFetchData());
		}

		return false;
	}

	IEnumerator DelayedFetchData()
	{
		// Waits 2.5 seconds before reading the file.
		yield return new WaitForSeconds (2.5f);

		// Reads the last flushed save file and deserializes it as a separate object tree.
		var data = Player.DecryptFileToBytes(Keys.PersistenceInventoryFilepath);
		LevelSerializer.LoadObjectTree(data, (loader) => {
			PersistenceInventory p = loader.rootObject.GetComponent<PersistenceInventory>();
			// Only the loaded inventory is copied into the singleton, so the persistent GameObject
			// and its listener registration stay in place while in-memory contents are replaced by
			// the saved ones.
			instance.inventory = p.inventory;
		});
	}

    #region ExtraDropBuff

    public void Execute(ExtraDropsBuilder extraDropsBuilder)
    {
        ((ExtraDropBuff)inventory).Execute(extraDropsBuilder);
    }

    #endregion ExtraDropBuff

    #region PassiveSkill

    public void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
        ((PassiveSkill)inventory).Execute(gameDataBuilder, playerDataBuilder, enemyDataBuilder, gameContext);
    }

    #endregion PassiveSkill

    #region Inventory

    public void Init(List<Character> characters, List<PhantomKey> phantomKeys, List<Baton> batons, List<ItemGroup> items, List<GiftBox> giftBoxes, List<AlternativeBgm> alternativeBgms, List<int> characterGallery, List<int> phantomKeyGallery)
    {
        // Forwards all eight collections to the wrapped inventory in the order they are received.
        inventory.Init(characters, phantomKeys, batons, items, giftBoxes, alternativeBgms, characterGallery, phantomKeyGallery);
    }

	public void Close()
	{
		// Destroys the whole GameObject without flushing first.
		Destroy (this.gameObject);
	}

    public bool GalleryExists(CharacterDetails characterDetails)
    {
        // This and the members below forward unchanged to the wrapped inventory, so their
        // behaviour on null or unknown arguments is the implementation's; the three obsolete
        // lookups are the exception.
        return inventory.GalleryExists(characterDetails);
    }

    public bool GalleryExists(EnemyDetails enemyDetails)
    {
        return inventory.GalleryExists(enemyDetails);
    }

    public void AddAlternativeBgm(AlternativeBgm bgm)
    {
        inventory.AddAlternativeBgm(bgm);
    }

    public List<AlternativeBgm> FindAlternativeBgmByRegion(Region region)
    {
        return inventory.FindAlternativeBgmByRegion(region);
    }

    public bool HasAlternativeBgm(AlternativeBgm bgm)
    {
        return inventory.HasAlternativeBgm(bgm);
    }

    public int CountAlternativeBgms()
    {
        return inventory.CountAlternativeBgms();
    }

    public void SetBookmark(Character character, bool bookmark)
    {
        inventory.SetBookmark(character, bookmark);
    }

    public void SetBookmark(PhantomKey phantomKey, bool bookmark)
    {
        inventory.SetBookmark(phantomKey, bookmark);
    }

    public void SetBookmark(Baton baton, bool bookmark)
    {
        inventory.SetBookmark(baton, bookmark);
    }

    public List<GiftBox> FindAllGiftBoxes()
    {
        return inventory.FindAllGiftBoxes();
    }

    public void SaveOrUpdateGiftBox(GiftBox giftBox)
    {
        inventory.SaveOrUpdateGiftBox(giftBox);
    }

    public void RemoveGiftBox(GiftBox giftBox)
    {
        inventory.RemoveGiftBox(giftBox);
    }

    public GiftBox FindGiftBoxById(int id)
    {
        return inventory.FindGiftBoxById(id);
    }

    public bool IsBookmark(Character character)
    {
        return inventory.IsBookmark(character);
    }

    public bool IsBookmark(Baton baton)
    {
        return inventory.IsBookmark(baton);
    }

    public bool IsBookmark(PhantomKey phantomKey)
    {
        return inventory.IsBookmark(phantomKey);
    }

    public List<Character> FindAllCharactersInAnyDecks()
    {
        return inventory.FindAllCharactersInAnyDecks();
    }

    public List<PhantomKey> FindAllPhantomKeysInAnyDecks()
    {
        return inventory.FindAllPhantomKeysInAnyDecks();
    }

    public Character FindById(int id)
    {
        return inventory.FindById(id);
    }

    public List<Character> FindAll()
    {
        return inventory.FindAll();
    }

    public List<Character> FindByMucsicialType(MusicalInstrument type)
    {
        return inventory.FindByMucsicialType(type);
    }

    public List<Character> FindByDeck(int deck)
    {
        return inventory.FindByDeck(deck);
    }

    public void UnmarkNewCharacters()
    {
        inventory.UnmarkNewCharacters();
    }

    public void UnmarkNewBatons()
    {
        inventory.UnmarkNewBatons();
    }

    public void UnmarkNewPhantomKeys()
    {
        inventory.UnmarkNewPhantomKeys();
    }

    public Dictionary<MusicalInstrument, Character> FindCharactersByDeck(int deck)
    {
        return inventory.FindCharactersByDeck(deck);
    }

    public void AddToDeck(int deck, Character item, MusicalInstrument type)
    {
        inventory.AddToDeck(deck, item, type);
    }

    public void RemoveFromDeck(int deck, Character item)
    {
        inventory.RemoveFromDeck(deck, item);
    }

    public void AddCharacter(Character item)
    {
        inventory.AddCharacter(item);
    }

    public void UpdateCharacter(Character item)
    {
        inventory.UpdateCharacter(item);
    }

    public void RemoveCharacter(Character item)
    {
        inventory.RemoveCharacter(item);
    }

    public void ReplaceCharacter(Character o, Character n)
    {
        this.inventory.ReplaceCharacter(o, n);
    }

    public void AddBaton(Baton item)
    {
        inventory.AddBaton(item);
    }

    public void UpdateBaton(Baton item)
    {
        inventory.UpdateBaton(item);
    }

    public void RemoveBaton(Baton item)
    {
        inventory.RemoveBaton(item);
    }

    public void AddPhantomKey(PhantomKey item)
    {
        inventory.AddPhantomKey(item);
    }

    public void UpdatePhantomKey(PhantomKey item)
    {
        inventory.UpdatePhantomKey(item);
    }

    public void RemovePhantomKey(PhantomKey item)
    {
        inventory.RemovePhantomKey(item);
    }

    public List<Baton> FindAllBatons()
    {
        return inventory.FindAllBatons();
    }

    public List<Baton> FindBatonsInAnyDecks()
    {
        return inventory.FindBatonsInAnyDecks();
    }

    public Baton FindBatonById(int id)
    {
        return inventory.FindBatonById(id);
    }

    public Baton FindBatonByDeck(int deck)
    {
        return inventory.FindBatonByDeck(deck);
    }

    public PhantomKey FindPhantomKeyByDeck(int deck)
    {
        return inventory.FindPhantomKeyByDeck(deck);
    }

    public void AddToDeck(int deck, Baton baton)
    {
        inventory.AddToDeck(deck,  baton);
    }

    public void AddToDeck(int deck, PhantomKey phantomKey)
    {
        inventory.AddToDeck(deck, phantomKey);
    }

    public void RemoveBatonFromDeck(int deck)
    {
        inventory.RemoveBatonFromDeck(deck);
    }

    public void RemovePhantomKeyFromDeck(int deck)
    {
        inventory.RemovePhantomKeyFromDeck(deck);
    }

    public List<PhantomKey> FindAllPhantomKeys()
    {
        return inventory.FindAllPhantomKeys();
    }

    public PhantomKey FindPhantomKeyById(int id)
    {
        return inventory.FindPhantomKeyById(id);
    }

    public List<ItemGroup> FindAllItemSlots()
    {
        return inventory.FindAllItemSlots();
    }

    public ItemGroup GetByItemDetails(ItemDetails itemDetails)
    {
        return inventory.GetByItemDetails(itemDetails);
    }

    /// <summary>
    /// Each obsolete lookup returns null without consulting the wrapped inventory, so callers must
    /// handle null.
    /// </summary>
    [Obsolete]
    public ItemGroup GetDestinyStones()
    {
        return null;
    }

    [Obsolete]
    public ItemGroup GetReStones()
    {
        return null;
    }

    [Obsolete]
    public List<ItemGroup> FindAllSpecialItems()
    {
        return null;
    }

    public void SaveOrUpdateItemSlot(ItemGroup itemGroup)
    {
        inventory.SaveOrUpdateItemSlot(itemGroup);
    }

    public int GetItemRowsCount()
    {
        return inventory.GetItemRowsCount();
    }

    public List<ItemGroup> FindItemsByRow(int row)
    {
        return inventory.FindItemsByRow(row);
    }

    public ItemGroup FindItemSlotById(int id)
    {
        return inventory.FindItemSlotById(id);
    }

    public void Clear()
    {
        inventory.Clear();
    }

    public int CountCharacters()
    {
        return inventory.CountCharacters();
    }

    public int CountBatons()
    {
        return inventory.CountBatons();
    }

    public int CountItemSlots()
    {
        return inventory.CountItemSlots();
    }

    public int CountPhantomKeys()
    {
        return inventory.CountPhantomKeys();
    }

    public int GetWeight()
    {
        return inventory.GetWeight();
    }

    public List<BatonLevelUpScroll> FindAllBatonLevelUpScrolls()
    {
        return inventory.FindAllBatonLevelUpScrolls();
    }

    #endregion Inventory

    public void Flush()
    {
        Debug.Log("Flush Inventory");
        // Serializes the whole GameObject tree, including the wrapped inventory field, before
        // encrypting it to the file.
        var saveData = LevelSerializer.SaveObjectTree(this.gameObject);
		Player.EncryptToFile (Keys.PersistenceInventoryFilepath, saveData);

		// The hash has to be taken after the file is written, because Init compares it with the
		// file's current hash; hashing earlier would make the next load fail the check.
		ObscuredPrefs.SetString (Keys.InventoryChecksumKey, TokenGenerator.CreateHashFromFile (Keys.PersistenceInventoryFilepath));
		// Saves prefs right away so the stored hash stays in step with the file just written.
		ObscuredPrefs.Save ();

		// Listeners learn of the save through Inventory_Flushed, which carries no payload.
		EventManager.instance.QueueEvent (new BaseEvent (Events.Inventory_Flushed, null));
	}

}
