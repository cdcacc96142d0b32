using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The inventory jobs through DataManager and the background manager, against the game server stand-in:
    /// browsing and bookmarking the synced inventory, selling, baton level-up, evolution and key feeding.
    /// </summary>
    public class InventoryJobTests
    {
        [Fact]
        public void TheSyncedInventoryIsSortedBookmarkedReloadedFromItsFileAndExtended()
        {
            // Disposing the world ends the test's setup however the test exits.
            using (TestWorld world = new TestWorld())
            {
                DataManager data = world.Data();
                UserState user = ServerUser(world);
                // 901 is newer (CreatedDate 2) than 902 (CreatedDate 1).
                OwnedBaton oak = Give(user, new OwnedBaton { Id = 901, DetailId = 1, Sell = 100, CreatedDate = 2 });
                Give(user, new OwnedBaton { Id = 902, DetailId = 2, Sell = 200, CreatedDate = 1 });
                Give(user, new OwnedCharacter { Id = 801, DetailId = 4 });
                Give(user, new OwnedPhantomKey { Id = 601, DetailId = 1, Durability = 2 });
                Sync(data);

                // The collection bonus panel shows what the owned musicians' inventory buffs give.
                Assert.Equal(0.1f, new PlayerStatusCalculator { Inventory = data.Inventory }.BonusMoney, 3);

                // The newest baton leads by default; a bookmarked one leads the bookmark order.
                Baton older = data.Inventory.FindBatonById(902);
                // Newest first: 901, then 902.
                Assert.Equal(new[] { 901, 902 }, GUISortFunction.GetInitSort(data.Inventory.FindAllBatons(), GUISortFilterTypes.Sort, 0).Select(b => b.Id));
                data.Inventory.SetBookmark(older, true);
                // Flush writes the bookmark to the inventory file, which the reload below reads.
                data.Inventory.Flush();
                // The bookmark moves the older 902 ahead.
                Assert.Equal(902, GUISortFunction.GetInitSort(data.Inventory.FindAllBatons(), GUISortFilterTypes.Bookmark, 0)[0].Id);

                // The musician and key lists, as their prefabs are: an item's box offers the inventory's buttons; a bookmark.
                GUIServiceBackgroundManager hub = TestWorld.Hub();
                // The box is made from the prefab at the path the hub's settings name.
                GUIMsgMainTextBox box = TestWorld.Prefab<GUIMsgMainTextBox>(EngineHost.NewPrefab(hub.pref.messageTextBoxPath).AddComponent<BoxCollider>().gameObject);
                box.msgButtonPrefab = TestWorld.Prefab<GUIButtonMsgTextbox>(EngineHost.NewPrefab("Msg Button")).gameObject;
                // Both profile images carry GUIPressImageOnStable2D, as the prefabs do.
                box.musicianInfo.slot.profileImage2dSprite.gameObject.AddComponent<GUIPressImageOnStable2D>();
                box.phantomkeyInfo.slot.profileImage2dSprite.gameObject.AddComponent<GUIPressImageOnStable2D>();
                GameObject sellPanel = TestWorld.Prefab<GUISellInventoryMainPanel>(EngineHost.NewPrefab("Sell Panel")).gameObject;
                GUIInventoryMusicianItemsPanel musicians = TestWorld.Prefab<GUIInventoryMusicianItemsPanel>(ListObject(hub));
                musicians.slotPrefab = TestWorld.SlotPrefab<GUIInventoryMusicianSlot>("Musician Slot").gameObject;
                musicians.sellPanelPrefab = sellPanel;
                GUIButtonMsgTextbox[] buttons = OpenBox<GUIInventoryMusicianSlot>(musicians, musicians.FadeIn, slot => slot.Value.Id == 801);
                Assert.Equal(new[] { "Bookmark", "Sell", "Profile", "Evolution", "Cancel" }, buttons.Select(b => b.myNameLabel.text));
                // The buttons belong to the box instance on screen, not to the prefab held in box,
                // so the live box is found from them.
                box = NGUITools.FindInParents<GUIMsgMainTextBox>(buttons[0].gameObject);
                box.NotifyOnBookmarkButton();
                // The bookmark button's label flips at once.
                Assert.Equal("Remove Bookmark", buttons[0].myNameLabel.text);
                box.NotifyOnCancelButton();
                // The bookmark is waited for after the box closes, for up to 300 frames.
                Assert.True(EngineHost.RunUntil(() => data.Inventory.IsBookmark(data.Inventory.FindById(801)), 300), "not bookmarked");
                GUIInventoryPhantomkeyItemsPanel keys = TestWorld.Prefab<GUIInventoryPhantomkeyItemsPanel>(ListObject(hub));
                keys.slotPrefab = TestWorld.SlotPrefab<GUIInventoryPhantomkeySlot>("Key Slot").gameObject;
                keys.sellPanelPrefab = sellPanel;
                buttons = OpenBox<GUIInventoryPhantomkeySlot>(keys, keys.FadeIn, slot => slot.Value.Id == 601);
                // Keys offer Consume where musicians offer Evolution.
                Assert.Equal(new[] { "Bookmark", "Sell", "Profile", "Consume", "Cancel" }, buttons.Select(b => b.myNameLabel.text));

                // As before a battle: DataManager and the inventory go, and come back from the file.
                data = Reload();
                // Both bookmarks, the flushed one and the one from the box, survive the reload.
                Assert.True(data.Inventory.IsBookmark(older));
                Assert.True(data.Inventory.IsBookmark(data.Inventory.FindById(801)));
                // The reloaded baton starts with the Atk the server holds for it, which is 50 from
                // Give.
                Assert.Equal(oak.Atk, data.Inventory.FindBatonById(901).StartAtk);

                int maxWeight = Player.Instance.MaxWeight;
                int diamonds = Player.Instance.Diamonds;
                // A null error means success.
                Assert.Null(TestWorld.Await(done => data.ExtendSlot(done)));
                Assert.Equal(maxWeight + data.ExtendSlotSize, Player.Instance.MaxWeight);
                // The client's new weight matches the server's.
                Assert.Equal(user.MaxWeight, Player.Instance.MaxWeight);
                Assert.Equal(diamonds - data.ExtendSlotPrice, Player.Instance.Diamonds);
            }
        }

        [Fact]
        public void AnInventoryFilePutBackFromAnEarlierSaveIsNotLoaded()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = world.Data();
                Give(ServerUser(world), new OwnedBaton { Id = 901, DetailId = 1 });
                Sync(data);
                // The file as it was before the bookmark.
                byte[] earlier = File.ReadAllBytes(Keys.PersistenceInventoryFilepath);
                data.Inventory.SetBookmark(data.Inventory.FindBatonById(901), true);
                data.Inventory.Flush();
                // The earlier file is put back over the flushed one.
                File.WriteAllBytes(Keys.PersistenceInventoryFilepath, earlier);

                data = Recreate();
                // 30 frames give DataManager room to start, and it must still refuse the file.
                EngineHost.RunFrames(30);

                // It is not initialized, and no inventory object was created.
                Assert.False(data.IsInitialized);
                Assert.Null(GameObject.FindWithTag("Inventory"));
            }
        }

        [Fact]
        public void SoldItemsLeaveTheServerAndTheInventoryForTheirCoins()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = world.Data();
                UserState user = ServerUser(world);
                Give(user, new OwnedBaton { Id = 901, DetailId = 1, Sell = 100 });
                Give(user, new OwnedCharacter { Id = 801, DetailId = 1 });
                user.Items[1] = new ItemSlot { Id = 701, ItemId = 1, Number = 3 };
                Sync(data);
                GUIServiceBackgroundManager manager = new GameObject("GUIServiceBackgroundManager").AddComponent<GUIServiceBackgroundManager>();
                manager.enabled = false;
                int coins = Player.Instance.Coins;

                int reported = 0;
                // The callback reports the coin total after the sale, not the amount gained: coins
                // + 100.
                Assert.Null(TestWorld.Await(done => manager.SellItems(new List<Baton> { data.Inventory.FindBatonById(901) }, (e, c) => { reported = c; done(e); })));
                Assert.Equal(coins + 100, reported);
                Assert.Equal(reported, Player.Instance.Coins);
                Assert.Null(data.Inventory.FindBatonById(901));

                // Items sell by the slot, a part of the stack.
                ItemGroup slot = data.Inventory.FindItemSlotById(701);
                // Two of the three in slot 701 are sold, and the slot keeps one.
                Assert.Null(TestWorld.Await(done => manager.SellItems(slot, 2, (e, c) => done(e))));
                Assert.Equal(1, data.Inventory.FindItemSlotById(701).number);

                // What the player synced afterwards is what the sales showed.
                Sync(data);
                Assert.Null(data.Inventory.FindBatonById(901));
                Assert.Equal(1, data.Inventory.FindItemSlotById(701).number);
                // The server's total is the baton sale plus 2 * the item's sell price.
                Assert.Equal(reported + 2 * slot.itemDetails.sell, Player.Instance.Coins);

                // The last character can't be sold: the sale stays queued and nothing changes.
                string refused = TestWorld.Await(done => manager.SellItems(data.Inventory.FindAll(), (e, c) => done(e)));
                Assert.Equal((string)Errors.FromErrorCode(ErrorCode.CANNOT_SELL_ALL_CHARACTERS), refused);
                // The refused sale stays queued in SellItemCommand.
                Assert.Equal(1, data.SellItemCommand.Count);
                Assert.NotNull(data.Inventory.FindById(801));
                // Coins still match the server.
                Assert.Equal(user.Coins, Player.Instance.Coins);
            }
        }

        [Fact]
        public void ABatonLevelsUpWithAScrollAndStopsAtTheMaxLevel()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = world.Data();
                UserState user = ServerUser(world);
                Give(user, new OwnedBaton { Id = 901, DetailId = 1 });
                // 902 starts at the max level.
                Give(user, new OwnedBaton { Id = 902, DetailId = 1, Level = Server.BatonMaxLevel });
                user.Items[3] = new ItemSlot { Id = 701, ItemId = 3, Number = 2 };
                user.Items[4] = new ItemSlot { Id = 702, ItemId = 4, Number = 1 };
                // The bonus is spent by the level-up and reset to 0.
                user.BatonLevelUpSuccessRateBonus = 1f;
                Sync(data);
                Baton baton = data.Inventory.FindBatonById(901);
                List<BatonLevelUpScroll> scrolls = data.Inventory.FindAllBatonLevelUpScrolls();
                // Each scroll has its own rate for this baton.
                Assert.Equal(new[] { 0.5f, 0.8f }, scrolls.Select(s => s.GetSuccessRate(baton)));
                int coins = Player.Instance.Coins;
                // Read before the level-up. baton keeps its pre-level-up values, which the Atk
                // check below compares against.
                int price = baton.LevelUpPrice;

                Baton upgraded = null;
                Assert.Null(TestWorld.Await(done => data.LevelUpBaton(baton, scrolls[0], (e, b) => { upgraded = b; done(e); })));
                Assert.Equal(2, upgraded.Level);
                Assert.Equal(2, data.Inventory.FindBatonById(901).Level);
                Assert.True(data.Inventory.FindBatonById(901).Atk > baton.Atk);
                Assert.Equal(coins - price, Player.Instance.Coins);
                Assert.Equal(0f, Player.Instance.BatonLevelUpSuccessRateBonus);
                // One of the two scrolls of the first kind is used.
                Assert.Equal(1, data.Inventory.FindAllBatonLevelUpScrolls()[0].number);
                Sync(data);
                // A sync from the server keeps the new level.
                Assert.Equal(upgraded.Level, data.Inventory.FindBatonById(901).Level);

                // At the max level no scroll has a chance and the client asks nothing.
                Baton top = data.Inventory.FindBatonById(902);
                // At the max level a scroll's rate is 0.
                Assert.Equal(0f, scrolls[1].GetSuccessRate(top));
                string refused = TestWorld.Await(done => data.LevelUpBaton(top, scrolls[1], (e, b) => done(e)));
                Assert.Equal((string)Errors.FromErrorCode(ErrorCode.BATON_LEVEL_MAX_ALREADY), refused);
                // The server's scroll count is unchanged, so no request was made.
                Assert.Equal(1, user.Items[4].Number);
            }
        }

        [Fact]
        public void AMusicianEvolvesForItsItemsAndCoins()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = world.Data();
                UserState user = ServerUser(world);
                Give(user, new OwnedCharacter { Id = 801, DetailId = 1, Level = 20 });
                user.Items[1] = new ItemSlot { Id = 701, ItemId = 1, Number = 2 };
                user.Items[2] = new ItemSlot { Id = 702, ItemId = 2, Number = 1 };
                // 600 coins, and evolution costs 500, leaving 100.
                user.Coins = 600;
                Sync(data);

                Character evolved = null;
                Assert.Null(TestWorld.Await(done => data.Evolve(data.Inventory.FindById(801), (e, c) => { evolved = c; done(e); })));
                Assert.Equal(5, evolved.Details.id);
                Assert.Equal(5, data.Inventory.FindById(801).Details.id);
                // The evolved musician becomes detail 5 and starts again at level 1.
                Assert.Equal(1, data.Inventory.FindById(801).Level);
                Assert.Equal(100, Player.Instance.Coins);
                ItemDetails rosin = ItemDetailsRepositoryFactory.Get().FindById(1);
                // Both of item 1 are used, and the slot remains with number 0.
                Assert.Equal(0, data.Inventory.GetByItemDetails(rosin).number);
            }
        }

        [Fact]
        public void EvolutionIsRefusedWithoutItsItemsOrCoins()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = world.Data();
                UserState user = ServerUser(world);
                Give(user, new OwnedCharacter { Id = 801, DetailId = 1 });
                user.Items[1] = new ItemSlot { Id = 701, ItemId = 1, Number = 1 };
                user.Items[2] = new ItemSlot { Id = 702, ItemId = 2, Number = 1 };
                user.Coins = 600;
                Sync(data);
                Character character = data.Inventory.FindById(801);
                // One of item 1 is too few, since evolution uses two.
                Assert.Equal((string)Errors.FromErrorCode(ErrorCode.ITEM_OUT_OF_STOCK), TestWorld.Await(done => data.Evolve(character, (e, c) => done(e))));

                // Changed on the server only, without a sync.
                user.Items[1].Number = 2;
                // One coin short of the 500.
                user.Coins = 499;
                Assert.Equal((string)Errors.FromErrorCode(ErrorCode.NOT_ENOGUH_COIN), TestWorld.Await(done => data.Evolve(character, (e, c) => done(e))));
                // Neither refusal changes the server's musician or items.
                Assert.Equal(1, user.Characters[801].DetailId);
                Assert.Equal(2, user.Items[1].Number);
            }
        }

        [Fact]
        public void AFedPhantomKeyBecomesWhatThePreviewShowed()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = world.Data();
                UserState user = ServerUser(world);
                Give(user, new OwnedPhantomKey { Id = 601, DetailId = 1, Level = 1, Durability = 2 });
                Give(user, new OwnedPhantomKey { Id = 602, DetailId = 1, Level = 1, Durability = 4 });
                Give(user, new OwnedPhantomKey { Id = 603, DetailId = 2, Level = 2, Durability = 1 });
                Sync(data);
                // 601 is at level 1 with durability 2.
                PhantomKey consumer = data.Inventory.FindPhantomKeyById(601);

                // Same kind: its level and durability add up (durability to the key's max).
                PhantomKey preview = data.SimulateConsumePhantomKeys(consumer, data.Inventory.FindPhantomKeyById(602));
                // Level 1 + 1 = 2, and durability 2 + 4 is capped at MaxDurability.
                Assert.Equal(new[] { 2, consumer.MaxDurability }, new[] { preview.Level, preview.Durability });
                PhantomKey fed = null;
                // The fed key must match the preview, and 602 is used up.
                Assert.Null(TestWorld.Await(done => data.ConsumePhantomKeys(consumer, new List<PhantomKey> { data.Inventory.FindPhantomKeyById(602) }, (e, k) => { fed = k; done(e); })));
                Assert.Equal(new[] { preview.Level, preview.Durability }, new[] { fed.Level, fed.Durability });
                Assert.Equal(preview.Level, data.Inventory.FindPhantomKeyById(601).Level);
                Assert.Null(data.Inventory.FindPhantomKeyById(602));

                // Another kind adds no level, and a key at full durability takes none.
                consumer = data.Inventory.FindPhantomKeyById(601);
                // consumer is fetched again, because the earlier object keeps the pre-feed level.
                preview = data.SimulateConsumePhantomKeys(consumer, data.Inventory.FindPhantomKeyById(603));
                // The single-key ConsumePhantomKey must agree with its preview as the list form
                // did.
                Assert.Null(TestWorld.Await(done => data.ConsumePhantomKey(consumer, data.Inventory.FindPhantomKeyById(603), (e, k) => { fed = k; done(e); })));
                // Against 603 (another kind, level 2), the consumer at full durability keeps its
                // level and durability.
                Assert.Equal(new[] { consumer.Level, consumer.Durability }, new[] { preview.Level, preview.Durability });
                Assert.Equal(new[] { preview.Level, preview.Durability }, new[] { fed.Level, fed.Durability });
            }
        }

        [Fact]
        public void EachKindOfSyncedItemGetsItsThumbnailFromThePatchImages()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = world.Data();
                UserState user = ServerUser(world);
                Give(user, new OwnedBaton { Id = 901, DetailId = 1 });
                Give(user, new OwnedCharacter { Id = 801, DetailId = 4 });
                Give(user, new OwnedPhantomKey { Id = 601, DetailId = 1, Level = 1, Durability = 2 });
                user.Items[3] = new ItemSlot { Id = 701, ItemId = 3, Number = 1 };
                Sync(data);

                // As the inventory panels ask for them before building their slots.
                Inventory inventory = data.Inventory;
                SpriteProviderFactory factory = SpriteProviderFactory.Instance;
                // Each kind has its own provider, which answers through the callback once its
                // sprites are loaded.
                Assert.NotNull(Thumbnail<Character>(done => factory.GetSpriteProvider(inventory.FindAll(), done), inventory.FindById(801)));
                Assert.NotNull(Thumbnail<Baton>(done => factory.GetSpriteProvider(inventory.FindAllBatons(), done), inventory.FindBatonById(901)));
                Assert.NotNull(Thumbnail<PhantomKey>(done => factory.GetSpriteProvider(inventory.FindAllPhantomKeys(), done), inventory.FindPhantomKeyById(601)));
                ItemDetails scroll = inventory.FindAllBatonLevelUpScrolls()[0].itemDetails;
                Assert.NotNull(Thumbnail<ItemDetails>(done => factory.GetSpriteProvider(new List<ItemDetails> { scroll }, done), scroll));
            }
        }

        [Fact]
        public void TheBandsKeySlotStopsTheMaxLevelPulseWhenAnotherKeyFillsIt()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = world.Data();
                UserState user = ServerUser(world);
                Give(user, new OwnedPhantomKey { Id = 601, DetailId = 1, Level = 1, Durability = 2 });
                Sync(data);
                // Set on the server after the first sync, so the second sync brings both the max
                // level and key 602.
                user.PhantomKeys[601].Level = data.Inventory.FindPhantomKeyById(601).MaxLevel;
                Give(user, new OwnedPhantomKey { Id = 602, DetailId = 1, Level = 1, Durability = 2 });
                Sync(data);
                TestWorld.Hub();
                GUIDeckTabPhantomkeySlot prefab = TestWorld.SlotPrefab<GUIDeckTabPhantomkeySlot>("Deck Key Slot");
                prefab.profileImage2dSprite.gameObject.AddComponent<GUIPressImageOnStable2D>();
                GUIDeckTabPhantomkeySlot slot = FunctionBeta.CreatePrefab<GUIDeckTabPhantomkeySlot>(prefab.gameObject, new GameObject("Deck Tab"));

                // The band's key at its max level pulses; then the player puts a level 1 key in its place.
                slot.SetValueOnPhantomkeySlot(data.Inventory.FindPhantomKeyById(601), null);
                // 30 frames let the pulse start.
                EngineHost.RunFrames(30);
                slot.SetValueOnPhantomkeySlot(data.Inventory.FindPhantomKeyById(602), null);
                EngineHost.RunFrames(120);
                // After the swap the label shows the new key's level and its alpha is back at 1,
                // so the pulse has stopped.
                Assert.Equal("1", slot.levelLabel.text);
                Assert.Equal(1f, slot.levelLabel.alpha);
            }
        }

        private static void Sync(DataManager data)
        {
            // Only user and inventory data are synced, and a null error means success.
            Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.USER | GameDataFlags.INVENTORY, done)));
        }

        /// <summary>An item list's object, built inactive under the map's root as its prefab is.</summary>
        private static GameObject ListObject(GUIServiceBackgroundManager hub)
        {
            GameObject go = new GameObject("Items Panel");
            go.SetActive(false);
            go.transform.parent = hub.guiMainRoot;
            return go;
        }

        /// <summary>Shows the list, taps the slot holding the item and returns the buttons of the box it opens.</summary>
        private static GUIButtonMsgTextbox[] OpenBox<T>(GUIBaseFadePanel list, System.Action fadeIn, System.Func<T, bool> holds) where T : Component
        {
            bool shown = false;
            // Set before fadeIn, so the callback isn't missed if the list finishes at once.
            list.onStartFinished = () => shown = true;
            fadeIn();
            Assert.True(EngineHost.RunUntil(() => shown, 300), "list not shown");
            // Single throws unless exactly one slot holds the item. OnClick is sent the way NGUI
            // delivers a tap.
            list.GetComponentsInChildren<T>().Single(holds).gameObject.SendMessage("OnClick");
            GUIButtonMsgTextbox[] buttons = null;
            // Any message button means the box has opened.
            Assert.True(EngineHost.RunUntil(() => (buttons = Object.FindObjectsOfType<GUIButtonMsgTextbox>()).Length > 0, 300), "no box");
            // 30 more frames pass before the labels are read.
            EngineHost.RunFrames(30);
            return buttons;
        }

        private static Sprite Thumbnail<T>(System.Action<System.Action<SpriteProvider<T>>> load, T shown)
        {
            SpriteProvider<T> images = null;
            // The provider arrives through the callback, possibly frames later.
            load(provider => images = provider);
            Assert.True(EngineHost.RunUntil(() => images != null, 300), "no sprites");
            return images.GetSprite(shown);
        }

        /// <summary>As SceneLoader does before a battle: DataManager and the inventory object are destroyed;
        /// the next DataManager reads the inventory file.</summary>
        private static DataManager Reload()
        {
            DataManager data = Recreate();
            Assert.True(EngineHost.RunUntil(() => data.IsInitialized, 300), "DataManager did not initialize");
            return data;
        }

        private static DataManager Recreate()
        {
            // The DataManager instance and the inventory object both go, as SceneLoader does.
            DynamicSingleton<DataManager>.DestroyInstance();
            Object.Destroy(GameObject.FindWithTag("Inventory"));
            // Object.Destroy takes effect at the end of a frame. Two frames let both objects go
            // before Instance builds a new DataManager.
            EngineHost.RunFrames(2);
            return DynamicSingleton<DataManager>.Instance;
        }

        /// <summary>The stand-in server's state of the test's user.</summary>
        private static UserState ServerUser(TestWorld world)
        {
            // Reads GameServer's private "users" field by reflection. Renaming that field breaks
            // these tests.
            var users = (Dictionary<string, UserState>)typeof(GameServer).GetField("users", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(world.Server);
            // Keyed by the signed-in player's UserId.
            return users[Player.Instance.UserId];
        }

        private static OwnedBaton Give(UserState user, OwnedBaton baton)
        {
            // Every baton gets these stats, overwriting any the caller set.
            baton.Atk = 50;
            baton.Rec = 20;
            baton.Hp = 100;
            user.Batons[baton.Id] = baton;
            return baton;
        }

        private static void Give(UserState user, OwnedCharacter character)
        {
            // Every character gets NextLevelExp 50 and Genre 1.
            character.NextLevelExp = 50;
            character.Genre = 1;
            user.Characters[character.Id] = character;
        }

        private static void Give(UserState user, OwnedPhantomKey key)
        {
            user.PhantomKeys[key.Id] = key;
        }
    }
}
