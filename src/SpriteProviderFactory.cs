/*
 * Builds sprite providers for many kinds of game data without blocking. Each public
 * GetSpriteProvider overload starts a coroutine on this component. That coroutine creates the
 * matching provider with this component passed in, calls Load, waits until IsDone, then hands the
 * provider to the callback. Instance finds or lazily creates the one component, and OnDestroy
 * clears the cached reference. The coroutines run on this object, so destroying it or deactivating
 * its game object stops pending loads, and their callbacks never fire.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpriteProviderFactory : BaseMonoBehaviour {
    /// <summary>
    /// Cached lookup result for Instance.
    /// </summary>
    private static SpriteProviderFactory instance;
    public static SpriteProviderFactory Instance {
        get {
            // Unity's overloaded == treats a destroyed component as null, so a stale reference is
            // also replaced. The scene is searched before a new holder object is made.
            if (instance == null) {
                instance = FindObjectOfType<SpriteProviderFactory>();
                if (instance == null) {
                    GameObject holder = new GameObject("SpriteProviderFactory");
                    instance = holder.AddComponent<SpriteProviderFactory>();
                }
            }
            return instance;

        }
    }

    private IEnumerator CreateResultSpriteProvider(ItemDrops itemDrops, System.Action<SpriteProvider<object>> callback)
    {
        ResultSpriteProvider provider = new ResultSpriteProvider(this);
        provider.Load(itemDrops);

        // Polled once per frame; if IsDone never turns true, the callback is never called.
        while (!provider.IsDone)
        {
            yield return null;
        }

        callback(provider);
    }

    public void GetSpriteProvider(ItemDrops itemDrops, System.Action<SpriteProvider<object>> callback)
    {
        // StartCoroutine runs the coroutine up to its first yield immediately. If Load finishes
        // synchronously, the callback fires before this method returns.
        StartCoroutine(CreateResultSpriteProvider(itemDrops, callback));
    }

    public void GetSpriteProvider(List<Character> characters, System.Action<SpriteProvider<Character>> callback) {
        StartCoroutine(CreateCharacterSpriteProvider(characters, callback));
    }
    
    private IEnumerator CreateCharacterSpriteProvider(List<Character> characters, System.Action<SpriteProvider<Character>> callback) {
        CharacterSpriteProvider provider = new CharacterSpriteProvider(this);
        provider.Load(characters);

        while (!provider.IsDone) {
            yield return null;
        }

        callback(provider);
    }

    /// <summary>
    /// Item groups and item details both use ItemSpriteProvider, reached through two overloads of
    /// CreateItemSpriteProvider.
    /// </summary>
    public void GetSpriteProvider(List<ItemGroup> itemGroups, System.Action<SpriteProvider<ItemGroup>> callback) {
        StartCoroutine(CreateItemSpriteProvider(itemGroups, callback));
    }

    public void GetSpriteProvider(List<ItemDetails> itemDetailses, System.Action<SpriteProvider<ItemDetails>> callback) {
        StartCoroutine(CreateItemSpriteProvider(itemDetailses, callback));
    }

    private IEnumerator CreateItemSpriteProvider(List<ItemGroup> items, System.Action<SpriteProvider<ItemGroup>> callback) {
        ItemSpriteProvider provider = new ItemSpriteProvider(this);
        provider.Load(items);

        while (!provider.IsDone) {
            yield return null;
        }

        callback(provider);
    }

    private IEnumerator CreateItemSpriteProvider(List<ItemDetails> items, System.Action<SpriteProvider<ItemDetails>> callback) {
        ItemSpriteProvider provider = new ItemSpriteProvider(this);
        provider.Load(items);

        while (!provider.IsDone) {
            yield return null;
        }

        callback(provider);
    }

    public void GetSpriteProvider(List<Baton> batons, System.Action<SpriteProvider<Baton>> callback) {
        StartCoroutine(CreateBatonSpriteProvider(batons, callback));
    }
    
    private IEnumerator CreateBatonSpriteProvider(List<Baton> batons, System.Action<SpriteProvider<Baton>> callback) {
        BatonSpriteProvider provider = new BatonSpriteProvider(this);
        provider.Load(batons);

        while (!provider.IsDone) {
            yield return null;
        }

        callback(provider);
    }

    public void GetSpriteProvider(List<PhantomKey> phantomKeys, System.Action<SpriteProvider<PhantomKey>> callback) {
        StartCoroutine(CreatePhantomKeySpriteProvider(phantomKeys, callback));
    }

    private IEnumerator CreatePhantomKeySpriteProvider(List<PhantomKey> phantomKeys, System.Action<SpriteProvider<PhantomKey>> callback) {
        PhantomKeySpriteProvider provider = new PhantomKeySpriteProvider(this);
        provider.Load(phantomKeys);

        while (!provider.IsDone) {
            yield return null;
        }

        callback(provider);
    }

    /// <summary>
    /// Loads characters, phantom keys and batons into one decks provider, so a single callback
    /// receives sprites for all three.
    /// </summary>
    public void GetSpriteProvider(List<Character> characters, List<PhantomKey> phantomKeys, List<Baton> batons, System.Action<DecksSpriteProvider> callback) {
        StartCoroutine(CreateDecksSpriteProvider(characters, phantomKeys, batons, callback));
    }

    [System.Obsolete]
    public void GetSpriteProvider(List<Character> characters, List<PhantomKey> phantomKeys, System.Action<DecksSpriteProvider> callback) {
        // Passes an empty baton list, so the decks provider loads only characters and phantom
        // keys.
        StartCoroutine(CreateDecksSpriteProvider(characters, phantomKeys, new List<Baton>(), callback));
    }

    private IEnumerator CreateDecksSpriteProvider(List<Character> characters, List<PhantomKey> phantomKeys, List<Baton> batons, System.Action<DecksSpriteProvider> callback) {
        DecksSpriteProvider provider = new DecksSpriteProvider(this);
        provider.Load(characters, phantomKeys, batons);

        while (!provider.IsDone) {
            yield return null;
        }

        callback(provider);
    }

    /// <summary>
    /// The provider is loaded from the whole player data, yet the callback sees it as a character
    /// sprite provider.
    /// </summary>
    public void GetSpriteProvider(PlayerData playerData, System.Action<SpriteProvider<Character>> callback) {
        StartCoroutine(CreateGameSpriteProvider(playerData, callback));
    }

    private IEnumerator CreateGameSpriteProvider(PlayerData playerData, System.Action<SpriteProvider<Character>> callback) {
        GameSpriteProvider provider = new GameSpriteProvider(this);
        provider.Load(playerData);

        while (!provider.IsDone) {
            yield return null;
        }

        callback(provider);
    }

    public void GetSpriteProvider(List<StoryConversation> conversations, System.Action<RewardSpriteProvider> callback) {
        // Flattens the rewards of every message in every conversation into one list, in order. A
        // conversation with null Messages is skipped. Each message's Rewards must be non-null,
        // because AddRange throws on null.
        List<IReward> rewards = new List<IReward>();
        for (int i = 0; i < conversations.Count; i++) {
            if (conversations[i].Messages != null) {
                for (int j = 0; j < conversations[i].Messages.Count; j++) {
                    rewards.AddRange(conversations[i].Messages[j].Rewards);
                }
            }
        }
        // Resolves to the List<IReward> overload, so conversation rewards go through the same
        // reward provider path.
        GetSpriteProvider(rewards, callback);
    }

    public void GetSpriteProvider(List<IReward> rewards, System.Action<RewardSpriteProvider> callback) {
        StartCoroutine(CreateRewardSpriteProvider(rewards, callback));
    }

    private IEnumerator CreateRewardSpriteProvider(List<IReward> rewards, System.Action<RewardSpriteProvider> callback) {
        RewardSpriteProvider provider = new RewardSpriteProvider(this);
        provider.Load(rewards);

        while (!provider.IsDone) {
            yield return null;
        }

        callback(provider);
    }

    /// <summary>
    /// Random shop items and gift boxes each follow the same create, load, poll and callback
    /// pattern with their own provider type.
    /// </summary>
    public void GetSpriteProvider(List<RandomShopItem> randomShopItems, System.Action<RandomShopSpriteProvider> callback) {
        StartCoroutine(CreateRandomShopSpriteProvider(randomShopItems, callback));
    }

    private IEnumerator CreateRandomShopSpriteProvider(List<RandomShopItem> randomShopItems, System.Action<RandomShopSpriteProvider> callback) {
        RandomShopSpriteProvider provider = new RandomShopSpriteProvider(this);
        provider.Load(randomShopItems);

        while (!provider.IsDone) {
            yield return null;
        }

        callback(provider);
    }

    public void GetSpriteProvider(List<GiftBox> giftBoxes, System.Action<GiftBoxSpriteProvider> callback) {
        StartCoroutine(CreateGiftBoxSpriteProvider(giftBoxes, callback));
    }

    private IEnumerator CreateGiftBoxSpriteProvider(List<GiftBox> giftBoxes, System.Action<GiftBoxSpriteProvider> callback) {
        GiftBoxSpriteProvider provider = new GiftBoxSpriteProvider(this);
        provider.Load(giftBoxes);

        while (!provider.IsDone) {
            yield return null;
        }

        callback(provider);
    }

	void OnDestroy()
	{
        // Clearing the static reference makes the next Instance access search the scene or create
        // a new holder.
        instance = null;
	}
}
