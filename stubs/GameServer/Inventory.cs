// Plain stand-in for the game's server (not the real service): decks, sell, evolve, baton level-up, phantom
// key merging, gift boxes, the diamond store (character and baton draws), the daily random shop, spin,
// exchange, stamina refills, slot and friend-limit extensions, and sharing a character.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

public sealed partial class GameServer
{
    private void AddInventoryRoutes()
    {
        Route("updateDecks", UpdateDecks);
        Route("sell", Sell);
        Route("evolve", Evolve);
        Route("levelUpBaton", LevelUpBaton);
        Route("consumePhantomKeys", ConsumePhantomKeys);
        Route("openGiftBox", OpenGiftBox);
        Route("buyStoreItem", BuyStoreItem);
        Route("buyStoreBaton", BuyStoreBaton);
        Route("getRandomShop", GetRandomShop);
        Route("buyRandomShopItem", BuyRandomShopItem);
        Route("spin", Spin);
        Route("exchange", Exchange);
        Route("raiseStamina", r => WithUser(r, u => Spend(u, tables.ServerInt("prices", "staminaPrice"), () =>
        {
            u.Stamina = Math.Max(u.Stamina, u.MaxStamina);
            return Reply.Json(new JsonObject { ["diamonds"] = u.Diamonds });
        })));
        Route("raiseLeaderboardStamina", r => WithUser(r, u => Spend(u, tables.ServerInt("prices", "leaderboardStaminaPrice"), () =>
        {
            u.LeaderboardStamina = Math.Max(u.LeaderboardStamina, u.MaxLeaderboardStamina);
            return Reply.Json(new JsonObject { ["diamonds"] = u.Diamonds });
        })));
        Route("extendSlot", r => WithUser(r, u => Spend(u, tables.ServerInt("prices", "extendSlotPrice"), () =>
        {
            u.MaxWeight += tables.ServerInt("prices", "extendSlotSize");
            return Reply.Empty();
        })));
        Route("extendLimitFriendsNumber", r => WithUser(r, u => Spend(u, tables.ServerInt("prices", "extendLimitFriendsNumberPrice"), () =>
        {
            u.FriendsLimit += tables.ServerInt("prices", "extendLimitFriendsNumberSize");
            return Reply.Empty();
        })));
        Route("share", r => WithUser(r, u =>
        {
            if (!u.Characters.ContainsKey(r.Int("character")))
            {
                return Reply.Error("ITEM_OUT_OF_STOCK");
            }
            u.SharedCharacterId = r.Int("character");
            return Reply.Empty();
        }));
    }

    /// <summary>Each listed character, baton and key gets exactly the decks the form gives it.</summary>
    private Reply UpdateDecks(Request request)
    {
        return WithInventory(request, user =>
        {
            for (int i = 0; request.Has("characters[" + i + "].character"); i++)
            {
                string prefix = "characters[" + i + "]";
                OwnedCharacter character;
                if (!user.Characters.TryGetValue(request.Int(prefix + ".character"), out character))
                {
                    return Reply.Error("ITEM_OUT_OF_STOCK");
                }
                character.DeckPositions.Clear();
                for (int j = 0; request.Has(prefix + ".deckPositions[" + j + "].deckId"); j++)
                {
                    character.DeckPositions.Add(new[] { request.Int(prefix + ".deckPositions[" + j + "].deckId"), request.Int(prefix + ".deckPositions[" + j + "].type") });
                }
            }
            for (int i = 0; request.Has("batons[" + i + "].baton"); i++)
            {
                OwnedBaton baton;
                if (!user.Batons.TryGetValue(request.Int("batons[" + i + "].baton"), out baton))
                {
                    return Reply.Error("ITEM_OUT_OF_STOCK");
                }
                baton.Decks = new HashSet<int>(request.Indexed("batons[" + i + "].decks").Select(int.Parse));
            }
            for (int i = 0; request.Has("phantomKeys[" + i + "].phantomKey"); i++)
            {
                OwnedPhantomKey key;
                if (!user.PhantomKeys.TryGetValue(request.Int("phantomKeys[" + i + "].phantomKey"), out key))
                {
                    return Reply.Error("ITEM_OUT_OF_STOCK");
                }
                key.Decks = new HashSet<int>(request.Indexed("phantomKeys[" + i + "].decks").Select(int.Parse));
            }
            return Reply.Empty();
        });
    }

    /// <summary>Everything sold must be owned, and at least one character must stay; the coins are the details'
    /// sell values (a baton's own sell value).</summary>
    private Reply Sell(Request request)
    {
        return WithInventory(request, user =>
        {
            List<int> characters = request.Indexed("characters").Select(int.Parse).ToList();
            List<int> batons = request.Indexed("batons").Select(int.Parse).ToList();
            List<int> keys = request.Indexed("phantomKeys").Select(int.Parse).ToList();
            List<ItemSlot> slots = new List<ItemSlot>();
            List<int> quantities = request.Indexed("items", ".quantity").Select(int.Parse).ToList();
            foreach (string slotId in request.Indexed("items", ".item"))
            {
                slots.Add(user.Items.Values.FirstOrDefault(s => s.Id == int.Parse(slotId)));
            }
            if (!characters.All(user.Characters.ContainsKey) || !batons.All(user.Batons.ContainsKey) || !keys.All(user.PhantomKeys.ContainsKey)
                || slots.Where((s, i) => s == null || s.Number < quantities[i]).Any())
            {
                return Reply.Error("ITEM_OUT_OF_STOCK");
            }
            if (characters.Distinct().Count() >= user.Characters.Count && characters.Count > 0)
            {
                return Reply.Error("CANNOT_SELL_ALL_CHARACTERS");
            }
            int coins = 0;
            foreach (int id in characters.Distinct())
            {
                coins += tables.Characters[user.Characters[id].DetailId].Sell;
                user.Characters.Remove(id);
            }
            foreach (int id in batons.Distinct())
            {
                coins += user.Batons[id].Sell;
                user.Batons.Remove(id);
            }
            foreach (int id in keys.Distinct())
            {
                coins += tables.Enemies[user.PhantomKeys[id].DetailId].Sell;
                user.PhantomKeys.Remove(id);
            }
            for (int i = 0; i < slots.Count; i++)
            {
                coins += tables.Items[slots[i].ItemId].Sell * quantities[i];
                slots[i].Number -= quantities[i];
            }
            user.Coins += coins;
            JsonObject data = new JsonObject { ["coins"] = user.Coins };
            PutEncrypted(data, "inventory", user.UserId, user.InventoryJson());
            return Reply.Json(data);
        });
    }

    /// <summary>The character becomes the details whose parent it is, at level 1, keeping its id and decks;
    /// it costs the evolve price and the items of the evolution table.</summary>
    private Reply Evolve(Request request)
    {
        return WithInventory(request, user =>
        {
            OwnedCharacter character;
            if (!user.Characters.TryGetValue(request.Int("character"), out character))
            {
                return Reply.Error("ITEM_OUT_OF_STOCK");
            }
            CharacterRow evolution = tables.Characters.Values.FirstOrDefault(c => c.ParentId == character.DetailId);
            if (evolution == null)
            {
                return Reply.Error("ULTIMATE_FORM_ALREADY");
            }
            int price = tables.Characters[character.DetailId].EvolvePrice;
            if (user.Coins < price)
            {
                return Reply.Error("NOT_ENOGUH_COIN");
            }
            List<int[]> needs;
            tables.Evolutions.TryGetValue(character.DetailId, out needs);
            needs = needs ?? new List<int[]>();
            if (needs.Any(n => !user.Items.ContainsKey(n[0]) || user.Items[n[0]].Number < n[1]))
            {
                return Reply.Error("ITEM_OUT_OF_STOCK");
            }
            user.Coins -= price;
            JsonArray updated = new JsonArray();
            foreach (int[] need in needs)
            {
                updated.Add(AddItem(user, need[0], -need[1]).ToJson());
            }
            character.DetailId = evolution.Id;
            character.Level = 1;
            character.Exp = 0;
            character.NextLevelExp = CharacterNextLevelExp(1);
            user.CharacterGallery.Add(evolution.Id);
            JsonObject data = new JsonObject { ["updatedItems"] = updated, ["coins"] = user.Coins };
            PutEncrypted(data, "character", user.UserId, character.ToJson());
            return Reply.Json(data);
        });
    }

    /// <summary>
    /// A level-up takes one scroll of the given level and the coins of the next level in the baton's upgrade
    /// table. It succeeds with the scroll's rate plus the user's bonus; a success clears the bonus, a failure
    /// adds the scroll's fail bonus to it.
    /// </summary>
    private Reply LevelUpBaton(Request request)
    {
        return WithInventory(request, user =>
        {
            OwnedBaton baton;
            int itemId;
            if (!user.Batons.TryGetValue(request.Int("baton"), out baton) || !tables.Scrolls.TryGetValue(request.Int("scrollLevel"), out itemId)
                || !user.Items.ContainsKey(itemId) || user.Items[itemId].Number < 1)
            {
                return Reply.Error("ITEM_OUT_OF_STOCK");
            }
            if (baton.Level >= tables.ServerInt("rules", "batonMaxLevel"))
            {
                return Reply.Error("BATON_LEVEL_MAX_ALREADY");
            }
            JsonNode upgrade = tables.BatonUpgradeLevels[tables.Batons[baton.DetailId].UpgradeLevelId];
            JsonNode cost = upgrade["costs"].AsArray().FirstOrDefault(c => (int)c["level"] == baton.Level + 1);
            int price = cost == null ? 0 : (int)cost["cost"];
            if (user.Coins < price)
            {
                return Reply.Error("NOT_ENOGUH_COIN");
            }
            JsonNode rate = upgrade["successRates"].AsArray().FirstOrDefault(r => (int)r["scrollLevel"] == request.Int("scrollLevel"));
            user.Coins -= price;
            ItemSlot scroll = AddItem(user, itemId, -1);
            bool success = random.NextDouble() < (rate == null ? 0 : (float)rate["successRate"]) + user.BatonLevelUpSuccessRateBonus;
            if (success)
            {
                baton.Level++;
                user.BatonLevelUpSuccessRateBonus = 0;
            }
            else if (rate != null)
            {
                user.BatonLevelUpSuccessRateBonus += (float)rate["failBonus"];
            }
            return Reply.Json(new JsonObject
            {
                ["success"] = success, ["coins"] = user.Coins, ["batonLevelUpSuccessRateBonus"] = user.BatonLevelUpSuccessRateBonus, ["updatedScroll"] = scroll.ToJson()
            });
        });
    }

    /// <summary>As DataManager.SimulateConsumePhantomKeys: a key of the same details adds its level (up to
    /// the max level); any key adds its durability while the consumer's is below the max.</summary>
    private Reply ConsumePhantomKeys(Request request)
    {
        return WithInventory(request, user =>
        {
            OwnedPhantomKey consumer;
            List<int> consumings = request.All("consumings").Select(int.Parse).ToList();
            if (!user.PhantomKeys.TryGetValue(request.Int("consumer"), out consumer) || consumings.Count == 0
                || consumings.Contains(consumer.Id) || !consumings.All(user.PhantomKeys.ContainsKey) || consumings.Distinct().Count() != consumings.Count)
            {
                return Reply.Error("ITEM_OUT_OF_STOCK");
            }
            EnemyRow details = tables.Enemies[consumer.DetailId];
            foreach (int id in consumings)
            {
                OwnedPhantomKey consuming = user.PhantomKeys[id];
                if (consumer.Level < details.MaxLevel && consuming.DetailId == consumer.DetailId)
                {
                    consumer.Level = Math.Min(details.MaxLevel, consumer.Level + consuming.Level);
                }
                if (consumer.Durability < details.Durability)
                {
                    consumer.Durability = Math.Min(details.Durability, consumer.Durability + consuming.Durability);
                }
                user.PhantomKeys.Remove(id);
            }
            JsonObject data = new JsonObject();
            PutEncrypted(data, "phantomKey", user.UserId, consumer.ToJson());
            return Reply.Json(data);
        });
    }

    /// <summary>Every box must be owned; each turns into what its type holds (a box or set gives one of its kind).</summary>
    private Reply OpenGiftBox(Request request)
    {
        return WithInventory(request, user =>
        {
            List<int> ids = request.All("giftBoxIds").Select(int.Parse).Distinct().ToList();
            if (ids.Count == 0 || !ids.All(user.GiftBoxes.ContainsKey))
            {
                return Reply.Error("ITEM_OUT_OF_STOCK");
            }
            JsonObject data = new JsonObject();
            JsonArray characters = new JsonArray();
            JsonArray keys = new JsonArray();
            JsonArray batons = new JsonArray();
            JsonArray items = new JsonArray();
            JsonArray bgms = new JsonArray();
            int coins = 0, chips = 0, diamonds = 0;
            foreach (int id in ids)
            {
                GiftBoxEntry box = user.GiftBoxes[id];
                user.GiftBoxes.Remove(id);
                int number = Math.Max(1, box.Number);
                switch (box.Type)
                {
                    case "COINS":
                        coins += box.Number;
                        break;
                    case "CHIPS":
                        chips += box.Number;
                        break;
                    case "DIAMONDS":
                        diamonds += box.Number;
                        break;
                    case "STAMINA":
                        user.Stamina = Math.Max(user.Stamina, user.MaxStamina);
                        data["fullStamina"] = true;
                        break;
                    case "LEADERBOARD_STAMINA":
                        user.LeaderboardStamina = Math.Max(user.LeaderboardStamina, user.MaxLeaderboardStamina);
                        data["fullLeaderboardStamina"] = true;
                        break;
                    case "CHARACTER":
                    case "CHARACTER_SET":
                        for (int i = 0; i < number; i++)
                        {
                            characters.Add(AddCharacter(user, box.Type == "CHARACTER" ? box.ItemId : RandomCharacter()).ToJson());
                        }
                        break;
                    case "PHANTOM_KEY":
                    case "PHANTOM_KEY_SET":
                        for (int i = 0; i < number; i++)
                        {
                            keys.Add(AddPhantomKey(user, box.Type == "PHANTOM_KEY" ? box.ItemId : RandomKey()).ToJson());
                        }
                        break;
                    case "BATON":
                    case "BATON_BOX":
                    case "BATON_SET":
                        for (int i = 0; i < number; i++)
                        {
                            batons.Add(AddBaton(user, box.Type == "BATON" ? box.ItemId : RandomBaton()).ToJson());
                        }
                        break;
                    case "ITEM":
                        items.Add(AddItem(user, box.ItemId, number).ToJson());
                        break;
                    case "ALTERNATIVE_BGM":
                        user.AlternativeBgms.Add(box.ItemId);
                        bgms.Add(new JsonObject { ["id"] = box.ItemId });
                        break;
                }
            }
            user.Coins += coins;
            user.Chips += chips;
            user.Diamonds += diamonds;
            data["coins"] = coins;
            data["chips"] = chips;
            data["diamonds"] = diamonds;
            data["items"] = items;
            data["alternativeBgms"] = bgms;
            PutEncrypted(data, "characters", user.UserId, characters);
            PutEncrypted(data, "phantomKeys", user.UserId, keys);
            PutEncrypted(data, "batons", user.UserId, batons);
            return Reply.Json(data);
        });
    }

    private int RandomCharacter()
    {
        List<int> ids = tables.Characters.Values.Where(c => c.CardDrop && c.ParentId == 0).Select(c => c.Id).OrderBy(id => id).ToList();
        return ids[random.Next(ids.Count)];
    }

    private int RandomKey()
    {
        List<int> ids = tables.Enemies.Values.Where(e => e.CardDrop).Select(e => e.Id).OrderBy(id => id).ToList();
        return ids[random.Next(ids.Count)];
    }

    private int RandomBaton()
    {
        List<int> ids = tables.Batons.Keys.OrderBy(id => id).ToList();
        return ids[random.Next(ids.Count)];
    }

    private Reply BuyStoreItem(Request request)
    {
        return WithInventory(request, user => Spend(user, tables.ServerInt("prices", "storeItemDiamondsPrice"), () =>
        {
            JsonObject data = new JsonObject { ["diamonds"] = user.Diamonds };
            PutEncrypted(data, "character", user.UserId, AddCharacter(user, RandomCharacter()).ToJson());
            return Reply.Json(data);
        }));
    }

    private Reply BuyStoreBaton(Request request)
    {
        return WithInventory(request, user => Spend(user, tables.ServerInt("prices", "storeBatonDiamondsPrice"), () =>
        {
            JsonObject data = new JsonObject { ["diamonds"] = user.Diamonds };
            PutEncrypted(data, "baton", user.UserId, AddBaton(user, RandomBaton()).ToJson());
            return Reply.Json(data);
        }));
    }

    /// <summary>A new shop each day: one character, one phantom key, one item and one baton, priced in coins
    /// from their sell values.</summary>
    private JsonArray RandomShop(UserState user)
    {
        if (user.RandomShop == null || user.RandomShopDay != DateTime.UtcNow.Date)
        {
            user.RandomShopDay = DateTime.UtcNow.Date;
            int character = RandomCharacter();
            int key = RandomKey();
            int item = tables.Items.Keys.OrderBy(id => id).ElementAt(random.Next(tables.Items.Count));
            int baton = RandomBaton();
            user.RandomShop = new JsonArray(
                ShopItem("Character", character, tables.Characters[character].Sell * 10),
                ShopItem("PhantomKey", key, tables.Enemies[key].Sell * 10),
                ShopItem("Item", item, tables.Items[item].Sell * 10),
                ShopItem("Baton", baton, 100 * tables.Batons[baton].Stars * 10));
        }
        return user.RandomShop;
    }

    private JsonObject ShopItem(string type, int itemId, int price)
    {
        return new JsonObject { ["id"] = NextId(), ["type"] = type, ["itemId"] = itemId, ["price"] = price, ["purchased"] = false };
    }

    private Reply GetRandomShop(Request request)
    {
        return WithUser(request, user => Reply.Json(new JsonObject { ["items"] = RandomShop(user).DeepClone() }));
    }

    private Reply BuyRandomShopItem(Request request)
    {
        return WithInventory(request, user =>
        {
            JsonNode item = RandomShop(user).FirstOrDefault(i => (int)i["id"] == request.Int("itemId"));
            if (item == null || (bool)item["purchased"])
            {
                return Reply.Error("ITEM_OUT_OF_STOCK");
            }
            if (user.Coins < (int)item["price"])
            {
                return Reply.Error("NOT_ENOGUH_COIN");
            }
            user.Coins -= (int)item["price"];
            item["purchased"] = true;
            int itemId = (int)item["itemId"];
            JsonObject data = new JsonObject { ["coins"] = user.Coins };
            switch ((string)item["type"])
            {
                case "Character":
                    PutEncrypted(data, "character", user.UserId, AddCharacter(user, itemId).ToJson());
                    break;
                case "PhantomKey":
                    PutEncrypted(data, "phantomKey", user.UserId, AddPhantomKey(user, itemId).ToJson());
                    break;
                case "Item":
                    data["item"] = AddItem(user, itemId, 1).ToJson();
                    break;
                default:
                    PutEncrypted(data, "baton", user.UserId, AddBaton(user, itemId).ToJson());
                    break;
            }
            return Reply.Json(data);
        });
    }

    /// <summary>A spin costs the spin price in chips and wins one prize: coins, diamonds, chips, an item,
    /// a phantom key, a baton or a character. The answer holds the prize only; the client takes the price.</summary>
    private Reply Spin(Request request)
    {
        return WithInventory(request, user =>
        {
            int price = tables.ServerInt("prices", "spinChipsPrice");
            if (user.Chips < price)
            {
                return Reply.Error("NOT_ENOUGH_CHIP");
            }
            user.Chips -= price;
            JsonObject data = new JsonObject();
            switch (random.Next(7))
            {
                case 0:
                    user.Coins += 500;
                    data["coins"] = 500;
                    break;
                case 1:
                    user.Diamonds += 1;
                    data["diamonds"] = 1;
                    break;
                case 2:
                    user.Chips += 2;
                    data["chips"] = 2;
                    break;
                case 3:
                    data["item"] = AddItem(user, tables.Items.Keys.OrderBy(id => id).ElementAt(random.Next(tables.Items.Count)), 1).ToJson();
                    break;
                case 4:
                    PutEncrypted(data, "phantomKey", user.UserId, AddPhantomKey(user, RandomKey()).ToJson());
                    break;
                case 5:
                    PutEncrypted(data, "baton", user.UserId, AddBaton(user, RandomBaton()).ToJson());
                    break;
                default:
                    PutEncrypted(data, "character", user.UserId, AddCharacter(user, RandomCharacter()).ToJson());
                    break;
            }
            return Reply.Json(data);
        });
    }

    private Reply Exchange(Request request)
    {
        return WithUser(request, user =>
        {
            int diamonds = request.Int("diamonds");
            if (diamonds <= 0)
            {
                return Reply.Error("UNKNOWN_ERROR");
            }
            return Spend(user, diamonds, () =>
            {
                user.Coins += diamonds * tables.ServerInt("prices", "exchangeRate");
                return Reply.Json(new JsonObject { ["coins"] = user.Coins, ["diamonds"] = user.Diamonds });
            });
        });
    }
}
