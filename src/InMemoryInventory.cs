/*
 * Keeps the player's whole inventory in memory. Characters, phantom keys, batons and gift boxes
 * are keyed by Id, item stacks are keyed by ItemDetails, and BGMs and galleries are kept in lists.
 * Most queries return Clone results. Most updates look the target up by Id and change the stored
 * instance, so callers hold copies while this class holds the live objects. Deck edits keep each
 * slot to one holder: adding to a deck first removes whatever held it, and each deck change that
 * takes effect queues an EventManager event carrying a clone. The class also runs each character's
 * inventory buff, both as the drop buff and as the passive skill.
 */
using System;
using System.Collections.Generic;
using Ixrovel;

[SerializeAll]
public class InMemoryInventory : ExtraDropBuff, Inventory, PassiveSkill {

    /// <summary>
    /// Name of the data file that FindAllBatonLevelUpScrolls parses; it is resolved through
    /// Keys.GetPathFilePath.
    /// </summary>
    public const string BATON_LEVEL_UP_SCROLL_DETAILS_FILE = "rgV90FYikFyxTz";

    /// <summary>
    /// Stored characters keyed by Character.Id. These are the live instances, and the query methods
    /// return clones of them.
    /// </summary>
    Dictionary<int, Character> characters;
    Dictionary<int, Baton> batons;
    Dictionary<int, PhantomKey> phantomKeys;
    /// <summary>
    /// Item groups keyed by their ItemDetails, which compare equal by id. A group's number is the
    /// count held.
    /// </summary>
    Dictionary<ItemDetails, ItemGroup> itemSlots;

    Dictionary<int, GiftBox> giftBoxes;

    /// <summary>
    /// Stored by reference from Init, so this inventory shares the list the caller passed.
    /// </summary>
    List<AlternativeBgm> alternativeBgms;

    /// <summary>
    /// Ids of character details seen so far, read by GalleryExists. AddCharacter and
    /// ReplaceCharacter add to it, and nothing here removes entries, so removing a character keeps
    /// its id.
    /// </summary>
    List<int> characterGallery;

    List<int> phantomKeyGallery;

    /// <summary>
    /// Leaves every collection null until Init fills them.
    /// </summary>
    protected InMemoryInventory() { }

    /// <summary>
    /// Init takes phantomKeys before batons, the reverse of this constructor's order, so the
    /// arguments are swapped here.
    /// </summary>
    public InMemoryInventory(List<Character> characters, List<Baton> batons, List<PhantomKey> phantomKeys, List<ItemGroup> itemSlots, List<GiftBox> giftBoxes, List<AlternativeBgm> alternativeBgms, List<int> characterGallery, List<int> phantomKeyGallery)
    {
        this.Init(characters, phantomKeys, batons, itemSlots, giftBoxes, alternativeBgms, characterGallery, phantomKeyGallery);
    }
    /// <summary>
    /// Rebuilds each dictionary from its list through the indexer, not Add, so when two entries
    /// share a key the later one wins. The galleries and the BGM list are kept by reference. A null
    /// entity list fails as soon as its Count is read.
    /// </summary>
    public void Init(List<Character> characters, List<PhantomKey> phantomKeys, List<Baton> batons, List<ItemGroup> items, List<GiftBox> giftBoxes, List<AlternativeBgm> alternativeBgms, List<int> characterGallery, List<int> phantomKeyGallery)
    {
        this.characterGallery = characterGallery;
        this.phantomKeyGallery = phantomKeyGallery;
        this.characters = new Dictionary<int, Character>(characters.Count);
        for (int i = 0; i < characters.Count; i++)
        {
            this.characters[characters[i].Id] = characters[i];
        }

        this.phantomKeys = new Dictionary<int, PhantomKey>(phantomKeys.Count);
        for (int i = 0; i < phantomKeys.Count; i++)
        {
            this.phantomKeys[phantomKeys[i].Id] = phantomKeys[i];
        }

        this.batons = new Dictionary<int, Baton>(batons.Count);
        for (int i = 0; i < batons.Count; i++)
        {
            this.batons[batons[i].Id] = batons[i];
        }

        this.itemSlots = new Dictionary<ItemDetails, ItemGroup>(items.Count);
        for (int i = 0; i < items.Count; i++)
        {
            this.itemSlots[items[i].itemDetails] = items[i];
        }

        this.giftBoxes = new Dictionary<int, GiftBox>(giftBoxes.Count);
        for (int i = 0; i < giftBoxes.Count; i++)
        {
            this.giftBoxes[giftBoxes[i].Id] = giftBoxes[i];
        }

        this.alternativeBgms = alternativeBgms;
    }
    /// <summary>
    /// Forwards only to character buffs that are ExtraDropBuff. Characters with no buff or with
    /// another kind of buff are skipped.
    /// </summary>
    public void Execute(ExtraDropsBuilder extraDropsBuilder)
    {
        foreach (int id in this.characters.Keys)
        {
            if (this.characters[id].InventoryBuff is ExtraDropBuff)
            {
                (this.characters[id].InventoryBuff as ExtraDropBuff).Execute(extraDropsBuilder);
            }
        }
    }

    /// <summary>
    /// Runs each character's non-null InventoryBuff against the same builders and context, in
    /// dictionary order.
    /// </summary>
    public void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
        foreach (int id in this.characters.Keys)
        {
            if (this.characters[id].InventoryBuff != null)
            {
                this.characters[id].InventoryBuff.Execute(gameDataBuilder, playerDataBuilder, enemyDataBuilder, gameContext);
            }
        }
    }

    /// <summary>
    /// Linear Contains scan over the detail ids collected when characters were added or replaced.
    /// </summary>
    public bool GalleryExists(CharacterDetails characterDetails) 
    {
        return this.characterGallery.Contains(characterDetails.id);
    }
    public bool GalleryExists(EnemyDetails enemyDetails) 
    {
        return this.phantomKeyGallery.Contains(enemyDetails.id);
    }

    /// <summary>
    /// Contains uses the list's equality check, so adding the same BGM again changes nothing.
    /// </summary>
    public void AddAlternativeBgm(AlternativeBgm bgm) 
    {
        if (!this.alternativeBgms.Contains(bgm))
        {
            this.alternativeBgms.Add(bgm);
        }
    }

    /// <summary>
    /// Gets the region's BGMs from the repository and drops those not owned. Entries with Id 0 or
    /// below always stay, because HasAlternativeBgm treats them as owned.
    /// </summary>
    public List<AlternativeBgm> FindAlternativeBgmByRegion(Region region) 
    {
        AlternativeBgmRepository repo = AlternativeBgmRepositoryFactory.Get();
        List<AlternativeBgm> all = repo.FindAllByRegion(region);
        all.RemoveAll(o => {
            return !this.HasAlternativeBgm(o);
        });
        return all;
    }

    public bool HasAlternativeBgm(AlternativeBgm bgm) 
    {
        // Ids at or below zero count as owned without a list check; for example, Id 0 returns true
        // even when the list is empty.
        if (bgm.Id <= 0)
        {
            return true;
        }
        
        return this.alternativeBgms.Contains(bgm);
    }

    public int CountAlternativeBgms() 
    {
        return this.alternativeBgms.Count;
    }

    /// <summary>
    /// Copies the stored gift boxes into a new list sorted newest first by CreatedDate. For
    /// example, a box dated 200 comes before one dated 100. The boxes themselves are the stored
    /// instances, not clones.
    /// </summary>
    public List<GiftBox> FindAllGiftBoxes()
    {
        List<GiftBox> giftBoxList = new List<GiftBox>(this.giftBoxes.Values);
        giftBoxList.Sort(delegate(GiftBox x, GiftBox y)
        {
            // The same instance compares equal without reading dates.
            if (x == y) return 0;
            return y.CreatedDate.CompareTo(x.CreatedDate);
        });
        return giftBoxList;
    }

    public void SaveOrUpdateGiftBox(GiftBox giftBox) 
    {
        // Inserts or replaces by Id, and stores the passed object itself.
        this.giftBoxes[giftBox.Id] = giftBox;
    }

    public void RemoveGiftBox(GiftBox giftBox) 
    {
        if (this.giftBoxes.ContainsKey(giftBox.Id))
        {
            this.giftBoxes.Remove(giftBox.Id);
        }
    }

    public GiftBox FindGiftBoxById(int id) 
    {
        if (this.giftBoxes.ContainsKey(id))
        {
            return this.giftBoxes[id];
        }
        return null;
    }

    /// <summary>
    /// Sets the flag on both the stored instance and the caller's object, so a clone the caller
    /// holds stays in step. The dictionary indexer throws KeyNotFoundException if the Id is not
    /// stored.
    /// </summary>
    public void SetBookmark(Character character, bool bookmark) 
    {
        this.characters[character.Id].IsBookmark = bookmark;
        character.IsBookmark = bookmark;
    }

    public void SetBookmark(PhantomKey phantomKey, bool bookmark) 
    {
        this.phantomKeys[phantomKey.Id].IsBookmark = bookmark;
        phantomKey.IsBookmark = bookmark;
    }

    public void SetBookmark(Baton baton, bool bookmark) 
    {
        this.batons[baton.Id].IsBookmark = bookmark;
        baton.IsBookmark = bookmark;
    }

    /// <summary>
    /// Reads the stored instance rather than the argument, so a stale clone still gets the current
    /// flag. An unknown Id throws KeyNotFoundException.
    /// </summary>
    public bool IsBookmark(Character character) 
    {
        return this.characters[character.Id].IsBookmark;
    }

    public bool IsBookmark(Baton baton) 
    {
        return this.batons[baton.Id].IsBookmark;
    }

    public bool IsBookmark(PhantomKey phantomKey) 
    {
        return this.phantomKeys[phantomKey.Id].IsBookmark;
    }

    /// <summary>
    /// Returns a clone of the stored character, or null for an unknown id. Changes go back through
    /// UpdateCharacter.
    /// </summary>
    public Character FindById(int id)
    {
        if (this.characters.ContainsKey(id))
        {
            Character frozenCharacter = this.characters[id].Clone();
            return frozenCharacter;
        }
        return null;
    }

    public List<Character> FindAll()
    {
        List<Character> characterList = new List<Character>(this.characters.Count);
        foreach (Character character in this.characters.Values)
        {
            Character frozenCharacter = character.Clone();
            characterList.Add(frozenCharacter);
        }
        return characterList;
    }

    /// <summary>
    /// Clones of characters that have at least one DeckPosition.
    /// </summary>
    public List<Character> FindAllCharactersInAnyDecks() 
    {
        List<Character> characterList = new List<Character>(this.characters.Count);
        foreach (Character character in this.characters.Values)
        {
            if (character.DeckPositions.Count > 0)
            {
                Character frozenCharacter = character.Clone();
                characterList.Add(frozenCharacter);
            }
        }
        return characterList;
    }
    
    /// <summary>
    /// Clones of phantom keys whose Decks set is not empty.
    /// </summary>
    public List<PhantomKey> FindAllPhantomKeysInAnyDecks()
    {
        List<PhantomKey> phantomKeyList = new List<PhantomKey>();
        foreach (PhantomKey phantomKey in this.phantomKeys.Values)
        {
            if (phantomKey.Decks.Count > 0)
            {
                PhantomKey frozenPhantomKey = phantomKey.Clone();
                phantomKeyList.Add(frozenPhantomKey);
            }
        }
        return phantomKeyList;
    }

    /// <summary>
    /// Exact MusicianType match, so Mystery characters appear only when type is Mystery.
    /// </summary>
    public List<Character> FindByMucsicialType(MusicalInstrument type)
    {
        List<Character> characterList = new List<Character>(this.characters.Count);
        foreach (Character character in this.characters.Values)
        {
            if (character.MusicianType.Equals(type))
            {
                Character frozenCharacter = character.Clone();
                characterList.Add(frozenCharacter);
            }
        }
        return characterList;
    }

    /// <summary>
    /// Matches on the Decks id set and stops after four matches, so a deck yields at most four
    /// clones.
    /// </summary>
    public List<Character> FindByDeck(int deck)
    {
        List<Character> characterList = new List<Character>(4);
        foreach (Character character in this.characters.Values)
        {
            if (character.Decks.Contains(deck))
            {
                Character frozenCharacter = character.Clone();
                characterList.Add(frozenCharacter);
                if (characterList.Count == 4) break;
            }
        }
        return characterList;
    }

    /// <summary>
    /// Maps each instrument slot of the deck to a clone of its holder, using each character's first
    /// DeckPosition for that deck. Dictionary.Add throws ArgumentException if two characters hold
    /// the same instrument in one deck; _AddToDeck evicts the old holder, so its own changes never
    /// cause that.
    /// </summary>
    public Dictionary<MusicalInstrument, Character> FindCharactersByDeck(int deck)
    {
        Dictionary<MusicalInstrument, Character> dict = new Dictionary<MusicalInstrument, Character>(4);
        foreach (Character character in this.characters.Values)
        {
            foreach (DeckPosition candidate in character.DeckPositions) {
                if (candidate.DeckId == deck)
                {
                    dict.Add(candidate.Type, character.Clone());
                    break;
                }
            }
        }
        return dict;
    }

    /// <summary>
    /// Only the stored values change, not the dictionary's keys, so changing them while iterating
    /// Keys is allowed.
    /// </summary>
    public void UnmarkNewCharacters()
    {
        foreach (int id in this.characters.Keys)
        {
            this.characters[id].IsNew = false;
        }
    }

    public void UnmarkNewBatons()
    {
        foreach (int id in this.batons.Keys)
        {
            this.batons[id].IsNew = false;
        }
    }

    public void UnmarkNewPhantomKeys()
    {
        foreach (int id in this.phantomKeys.Keys)
        {
            this.phantomKeys[id].IsNew = false;
        }
    }

    /// <summary>
    /// The slot must be a concrete instrument. A Mystery character may take any slot, and any other
    /// character only the slot of its own MusicianType; a mismatch throws NotSupportedException. An
    /// unknown id logs a warning and does nothing.
    /// </summary>
    public void AddToDeck(int deck, Character item, MusicalInstrument type)
    {
        if (type.Equals(MusicalInstrument.Mystery)) 
        {
            throw new System.NotSupportedException("type cannot be Mystery");
        }
        if (!item.MusicianType.Equals(MusicalInstrument.Mystery) && 
            !type.Equals(item.MusicianType))
        {
            throw new System.NotSupportedException("if character is not Mystery, so item.MusicianType must be the same as type");
        }
        if (!this.characters.ContainsKey(item.Id))
        {
            UnityEngine.Debug.LogWarning("character id does not exists");
            return;
        }
        this._AddToDeck(deck, item, type);
    }

    /// <summary>
    /// Puts the stored character at (deck, type), clearing its other slot in that deck and evicting
    /// the slot's current holder first.
    /// </summary>
    private void _AddToDeck(int deck, Character item, MusicalInstrument type)
    {
        // Works on the stored instance, because the caller's item may be a clone.
        item = this.characters[item.Id];
        DeckPosition dp = new DeckPosition(deck, type);
        // Already at this exact deck and slot: nothing changes and no event is queued.
        if (!item.DeckPositions.Contains(dp))
        {
            // In the deck at another slot: that slot is left first, so the character holds one
            // slot per deck.
            if (item.Decks.Contains(deck))
            {
                this.RemoveFromDeck(deck, item);
            }
            // FindByDeck returns clones, and RemoveFromDeck looks each one up by Id, so the stored
            // holder is the one changed. One holder per slot is expected, which is why the loop
            // breaks.
            List<Character> characters = this.FindByDeck(deck);
            foreach (Character character in characters)
            {
                if (character.DeckPositions.Contains(dp))
                {
                    this.RemoveFromDeck(deck, character);
                    break;
                }
            }
            // For example, in deck 2, if A holds the slot B is added to, an UpdateCharacterDeck
            // event is queued for A and then one for B.
            item.AddToDeck(dp);
            item.IsNew = false;
            Character frozenItem = item.Clone();
            EventManager.instance.QueueEvent(new Ixrovel.SymphonicPuzzle.BaseEvent(Events.UpdateCharacterDeck, frozenItem));
        }
    }

    /// <summary>
    /// Looks up the stored character by Id. An event is queued only if that character was actually
    /// in the deck.
    /// </summary>
    public void RemoveFromDeck(int deck, Character item)
    {
        if (!this.characters.ContainsKey(item.Id))
        {
            UnityEngine.Debug.LogWarning("character id does not exists");
            return;
        }
        item = this.characters[item.Id];
        HashSet<int> cDecks = item.Decks;
        if (cDecks.Contains(deck))
        {
            item.RemoveFromDeck(deck);
            Character frozenItem = item.Clone();
            EventManager.instance.QueueEvent(new Ixrovel.SymphonicPuzzle.BaseEvent(Events.UpdateCharacterDeck, frozenItem));
        }
    }

    /// <summary>
    /// One baton per deck: whichever baton held the deck loses it, with its own event, before this
    /// baton gains it. If the baton is already in the deck, nothing changes and no event is queued.
    /// </summary>
    public void AddToDeck(int deck, Baton item)
    {
        if (!this.batons.ContainsKey(item.Id))
        {
            UnityEngine.Debug.LogWarning("baton id does not exists");
            return;
        }
        item = this.batons[item.Id];
        HashSet<int> decks = item.Decks;
        if (!decks.Contains(deck))
        {
            this.RemoveBatonFromDeck(deck);
            decks.Add(deck);
            item.Decks = decks;
            item.IsNew = false;
            Baton frozenItem = item.Clone();
            EventManager.instance.QueueEvent(new Ixrovel.SymphonicPuzzle.BaseEvent(Events.UpdateBatonDeck, frozenItem));
        }
    }

    /// <summary>
    /// Same one-holder-per-deck steps as the baton overload, applied to phantom keys.
    /// </summary>
    public void AddToDeck(int deck, PhantomKey item) 
    {
        if (!this.phantomKeys.ContainsKey(item.Id))
        {
            UnityEngine.Debug.LogWarning("phantomKey id does not exists");
            return;
        }
        item = this.phantomKeys[item.Id];
        HashSet<int> decks = item.Decks;
        if (!decks.Contains(deck))
        {
            this.RemovePhantomKeyFromDeck(deck);
            decks.Add(deck);
            item.Decks = decks;
            item.IsNew = false;
            PhantomKey frozenItem = item.Clone();
            EventManager.instance.QueueEvent(new Ixrovel.SymphonicPuzzle.BaseEvent(Events.UpdatePhantomKeyDeck, frozenItem));
        }
    }

    /// <summary>
    /// Stores a clone of item but carries over the stored deck assignments, so decks change only
    /// through the deck methods. An unknown id logs a warning and adds nothing.
    /// </summary>
    public void UpdateCharacter(Character item)
    {
        item = item.Clone();
        if (!this.characters.ContainsKey(item.Id))
        {
            UnityEngine.Debug.LogWarning("character id does not exists");
            return;
        }
        item.CopyDeckFrom(this.characters[item.Id]);
        this.characters[item.Id] = item;
    }

    /// <summary>
    /// Swaps o for n only when both have the same MusicianType. n takes o's decks, o's entry is
    /// removed, and n is stored under its own Id as the passed object, not a clone. n's detail id
    /// joins the gallery if it is new.
    /// </summary>
    public void ReplaceCharacter(Character o, Character n)
    {
        if (!this.characters.ContainsKey(o.Id))
        {
            UnityEngine.Debug.LogWarning("character id does not exists");
            return;
        }
        o = this.characters[o.Id];
        if (!o.MusicianType.Equals(n.MusicianType))
        {
            UnityEngine.Debug.LogWarning("cannot replace character with the one that has difference MusicianType");
            return;
        }
        n.CopyDeckFrom(o);
        this.characters.Remove(o.Id);
        this.characters[n.Id] = n;

        if (!this.GalleryExists(n.Details)) 
        {
            this.characterGallery.Add(n.Details.id);
        }
    }

    /// <summary>
    /// Stores a clone of item that keeps the stored Decks set, so deck membership is not
    /// overwritten.
    /// </summary>
    public void UpdateBaton(Baton item)
    {
        item = item.Clone();
        if (!this.batons.ContainsKey(item.Id))
        {
            UnityEngine.Debug.LogWarning("baton id does not exists");
            return;
        }
        item.Decks = this.batons[item.Id].Decks;
        this.batons[item.Id] = item;
    }

    public void UpdatePhantomKey(PhantomKey item)
    {
        item = item.Clone();
        if (!this.phantomKeys.ContainsKey(item.Id))
        {
            UnityEngine.Debug.LogWarning("phantomKey id does not exists");
            return;
        }
        item.Decks = this.phantomKeys[item.Id].Decks;
        this.phantomKeys[item.Id] = item;
    }

    /// <summary>
    /// Takes the deck from the first baton that holds it and stops. AddToDeck keeps at most one
    /// holder per deck, so one pass is enough. If no baton holds the deck, nothing is queued.
    /// </summary>
    public void RemoveBatonFromDeck(int deck)
    {
        foreach (Baton baton in this.batons.Values)
        {
            HashSet<int> cDecks =  baton.Decks;
            if (cDecks.Remove(deck))
            {
                baton.Decks = cDecks;
                Baton frozenItem = baton.Clone();
                EventManager.instance.QueueEvent(new Ixrovel.SymphonicPuzzle.BaseEvent(Events.UpdateBatonDeck, frozenItem));
                break;
            }
        }
    }

    public void RemovePhantomKeyFromDeck(int deck)
    {
        foreach (PhantomKey phantomKey in this.phantomKeys.Values)
        {
            HashSet<int> cDecks = phantomKey.Decks;
            if (cDecks.Remove(deck))
            {
                phantomKey.Decks = cDecks;
                PhantomKey frozenItem = phantomKey.Clone();
                EventManager.instance.QueueEvent(new Ixrovel.SymphonicPuzzle.BaseEvent(Events.UpdatePhantomKeyDeck, frozenItem));
                break;
            }
        }
    }

    public List<Baton> FindAllBatons()
    {
        Dictionary<int, Baton>.ValueCollection values =  this.batons.Values;
        List<Baton> batons = new List<Baton>(values.Count);
        foreach (Baton baton in values)
        {
            Baton frozenBaton = baton.Clone();
            batons.Add(frozenBaton);
        }
        return batons;
    }

    /// <summary>
    /// Clones of batons that belong to at least one deck.
    /// </summary>
    public List<Baton> FindBatonsInAnyDecks()
    {
        List<Baton> batons = this.FindAllBatons();
        batons.RemoveAll(baton =>
        {
            return baton.Decks.Count == 0;
        });
        return batons;
    }

    /// <summary>
    /// Returns a clone or null, and logs every call.
    /// </summary>
    public Baton FindBatonById(int id)
    {
        UnityEngine.Debug.Log("Find Baton By Id");
        if (this.batons.ContainsKey(id))
        {
            Baton baton = this.batons[id].Clone();
            return baton;
        }
        return null;
    }

    /// <summary>
    /// Clone of the first baton whose Decks contains the deck, or null if none does.
    /// </summary>
    public Baton FindBatonByDeck(int deck)
    {
        foreach (Baton item in this.batons.Values)
        {
            if (item.Decks.Contains(deck))
            {
                Baton baton = item.Clone();
                return baton;
            }
        }
        return null;
    }

    public PhantomKey FindPhantomKeyByDeck(int deck) 
    {
        foreach (PhantomKey item in this.phantomKeys.Values)
        {
            if (item.Decks.Contains(deck))
            {
                PhantomKey phantomKey = item.Clone();
                return phantomKey;
            }
        }
        return null;
    }

    public List<PhantomKey> FindAllPhantomKeys() 
    {
        Dictionary<int, PhantomKey>.ValueCollection values = this.phantomKeys.Values;
        List<PhantomKey> pks = new List<PhantomKey>(values.Count);
        foreach (PhantomKey phantomKey in values)
        {
            PhantomKey frozenPhantomKey = phantomKey.Clone();
            pks.Add(frozenPhantomKey);
        }
        return pks;
    }

    public PhantomKey FindPhantomKeyById(int id)
    {
        if (this.phantomKeys.ContainsKey(id))
        {
            PhantomKey phantomKey = this.phantomKeys[id].Clone();
            return phantomKey;
        }
        return null;
    }

    /// <summary>
    /// Clones each group and sorts the result with ItemGroup's default comparison.
    /// </summary>
    public List<ItemGroup> FindAllItemSlots()
    {
        List<ItemGroup> itemSlots = new List<ItemGroup>(this.itemSlots.Count);
        foreach (ItemGroup is_item in this.itemSlots.Values)
        {
            itemSlots.Add(is_item.Clone());
        }
        itemSlots.Sort();
        return itemSlots;
    }

    /// <summary>
    /// Held count for that item, or 0 when no group exists. The lookup matches ItemDetails by id
    /// through its Equals.
    /// </summary>
    public int CountByItemDetails(ItemDetails itemDetails) 
    {
        if (this.itemSlots.ContainsKey(itemDetails))
        {
            return this.itemSlots[itemDetails].number;
        }
        return 0;
    }

    /// <summary>
    /// A list with zero or one clone.
    /// </summary>
    public List<ItemGroup> FindByItemDetails(ItemDetails itemDetails) 
    {
        List<ItemGroup> result = new List<ItemGroup>();
        if (this.itemSlots.ContainsKey(itemDetails))
        {
            result.Add(this.itemSlots[itemDetails].Clone());
        }
        return result;
    }

    [System.Obsolete]
    public List<ItemGroup> FindDestinyStones()
    {
        return null;
    }

    [System.Obsolete]
    public List<ItemGroup> FindReStones()
    {
        return null;
    }

    [System.Obsolete] 
    public ItemGroup GetDestinyStones()
    {
        return null;
    }

    /// <summary>
    /// The row count comes from the item catalog, not from what is held.
    /// </summary>
    public int GetItemRowsCount()
    {
        ItemDetailsRepository repo = ItemDetailsRepositoryFactory.Get();
        return repo.RowsCount();
    }

    /// <summary>
    /// One group per catalog item in the row, in catalog order. Items not held come back as empty
    /// groups from GetByItemDetails, so the list always has one entry per catalog item in the row.
    /// </summary>
    public List<ItemGroup> FindItemsByRow(int row) 
    {
        ItemDetailsRepository repo = ItemDetailsRepositoryFactory.Get();
        List<ItemDetails> items = repo.FindByRow(row);
        List<ItemGroup> itemsByRow = new List<ItemGroup>(items.Count);
        for (int i = 0; i < items.Count; i++)
        {
            itemsByRow.Add(this.GetByItemDetails(items[i]));
        }
        return itemsByRow;
    }

    [System.Obsolete]
    public ItemGroup GetReStones()
    {
        return null;
    }

    [System.Obsolete]
    public List<ItemGroup> FindAllSpecialItems()
    {
        return null;
    }

    /// <summary>
    /// Linear search on ItemGroup.id. Unlike the other finders, it returns the stored group itself,
    /// so edits to it change the inventory directly.
    /// </summary>
    public ItemGroup FindItemSlotById(int id)
    {
        foreach (ItemGroup item in this.itemSlots.Values)
        {
            if (item.id == id)
            {
                return item;
            }
        }
        return null;
    }

    /// <summary>
    /// Stores a clone keyed by itemDetails, replacing any group for the same item.
    /// </summary>
    public void SaveOrUpdateItemSlot(ItemGroup itemGroup)
    {
        this.itemSlots[itemGroup.itemDetails] = itemGroup.Clone();
    }

    public void RemoveItemSlot(ItemGroup itemGroup)
    {
        this.itemSlots.Remove(itemGroup.itemDetails);
    }

    /// <summary>
    /// Never returns null: it gives a clone of the held group, or a new ItemGroup that carries only
    /// the details, with its other fields at their defaults.
    /// </summary>
    public ItemGroup GetByItemDetails(ItemDetails itemDetails)
    {
        if (this.itemSlots.ContainsKey(itemDetails))
        {
            ItemGroup group = this.itemSlots[itemDetails].Clone();
            return group;
        }
        return new ItemGroup() { itemDetails = itemDetails };
    }

    /// <summary>
    /// Counts distinct entries, and each item group is one slot whatever its number.
    /// </summary>
    public int CountSlots()
    {
        return this.characters.Count + this.phantomKeys.Count + this.batons.Count + this.itemSlots.Count;
    }

    /// <summary>
    /// An existing id goes through UpdateCharacter and keeps its stored decks. A new id is stored
    /// as a clone with all decks cleared. Either way, the detail id joins the gallery if it is
    /// missing.
    /// </summary>
    public void AddCharacter(Character item)
    {
        if (this.characters.ContainsKey(item.Id))
        {
            UnityEngine.Debug.LogWarning("This character id already exists and will be replace");
            this.UpdateCharacter(item);
        }
        else
        {
            item = item.Clone();
            item.ClearAllDecks();
            this.characters[item.Id] = item;
        }

        if (!this.GalleryExists(item.Details))
        {
            this.characterGallery.Add(item.Details.id);
        }
    }

    public void RemoveCharacter(Character item)
    {
        this.characters.Remove(item.Id);
    }

    /// <summary>
    /// Same insert-or-update steps as AddCharacter, except that batons have no gallery.
    /// </summary>
    public void AddBaton(Baton item)
    {
        if (this.batons.ContainsKey(item.Id))
        {
            UnityEngine.Debug.LogWarning("This baton id already exists and will be replace");
            this.UpdateBaton(item);
        }
        else
        {
            item = item.Clone();
            item.Decks = new HashSet<int>();
            this.batons[item.Id] = item;
        }
    }

    public void RemoveBaton(Baton item)
    {
        this.batons.Remove(item.Id);
    }

    /// <summary>
    /// A new phantom key starts with an empty Decks set. Its detail id joins the phantom key
    /// gallery.
    /// </summary>
    public void AddPhantomKey(PhantomKey item) 
    {
        if (this.phantomKeys.ContainsKey(item.Id))
        {
            UnityEngine.Debug.LogWarning("This phantomKey id already exists and will be replace");
            this.UpdatePhantomKey(item);
        }
        else
        {
            item = item.Clone();
            item.Decks = new HashSet<int>();
            this.phantomKeys[item.Id] = item;
        }

        if (!this.GalleryExists(item.Details))
        {
            this.phantomKeyGallery.Add(item.Details.id);
        }
    }

    public void RemovePhantomKey(PhantomKey item)
    {
        this.phantomKeys.Remove(item.Id);
    }

    /// <summary>
    /// Empties the four entity collections; gift boxes, BGMs and galleries stay.
    /// </summary>
    public void Clear()
    {
        this.characters.Clear();
        this.itemSlots.Clear();
        this.phantomKeys.Clear();
        this.batons.Clear();
    }

    /// <summary>
    /// After Close the four dictionaries are null, so later calls that read them throw
    /// NullReferenceException.
    /// </summary>
    public void Close()
    {
        this.Clear();
        this.characters = null;
        this.itemSlots = null;
        this.phantomKeys = null;
        this.batons = null;
    }

    public int CountCharacters()
    {
        return this.characters.Count;
    }

    public int CountBatons() 
    {
        return this.batons.Count;
    }

    /// <summary>
    /// Sums number across groups: for example, groups of 3 and 5 give 8, while CountSlots counts
    /// them as 2.
    /// </summary>
    public int CountItemSlots() 
    {
        int count = 0;
        foreach (ItemGroup item in this.itemSlots.Values)
        {
            count += item.number;
        }
        return count;
    }

    public int CountPhantomKeys() 
    {
        return this.phantomKeys.Count;
    }

    /// <summary>
    /// Sum of Weight over every character, baton, phantom key and item group.
    /// </summary>
    public int GetWeight()
    {
        int weight = 0;
        foreach (Character character in this.characters.Values)
        {
            weight += character.Weight;
        }
        foreach (Baton baton in this.batons.Values)
        {
            weight += baton.Weight;
        }
        foreach (PhantomKey pk in this.phantomKeys.Values)
        {
            weight += pk.Weight;
        }
        foreach (ItemGroup itemSlot in this.itemSlots.Values)
        {
            weight += itemSlot.Weight;
        }
        return weight;
    }


    /// <summary>
    /// Each parsed FieldSet gives an item id at field 0 and a level at field 1. Each scroll pairs
    /// them with the catalog ItemDetails for that id and with the count held, or 0 when none is
    /// held.
    /// </summary>
    public List<BatonLevelUpScroll> FindAllBatonLevelUpScrolls()
    {
        var fieldSets = Player.ParseEncryptedFile(Keys.GetPathFilePath(BATON_LEVEL_UP_SCROLL_DETAILS_FILE), 2, '|');
        ItemDetailsRepository repo = ItemDetailsRepositoryFactory.Get();
        List<BatonLevelUpScroll> all = new List<BatonLevelUpScroll>(fieldSets.Length);
        for (int i = 0; i < fieldSets.Length; i++)
        {
            FieldSet set = fieldSets[i];
            int id = set.GetInt(0);
            int level = set.GetInt(1);
            ItemDetails details = repo.FindById(id);
            var batonBoxDetail = new BatonLevelUpScroll();
            batonBoxDetail.id = id;
            batonBoxDetail.itemDetails = details;
            batonBoxDetail.level = level;
            batonBoxDetail.number = this.itemSlots.ContainsKey(details) ? this.itemSlots[details].number : 0;
            all.Add(batonBoxDetail);
        }
        return all;
    }
    public void Flush()
    {
    }
}
