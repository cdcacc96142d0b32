using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The store jobs (draws, lucky slot, random shop, in-app packs, exchange, ads, gift boxes) through
    /// DataManager, InAppPurchaseManager and the store panel, against the game server stand-in. The store
    /// panels need dozens of prefab parts each, so most jobs are followed from the DataManager call the
    /// panel makes.
    /// </summary>
    public class StoreJobTests
    {
        /// <summary>
        /// The error text billing reports for an unpaid purchase. Purchase maps a cancel to
        /// "canceled", so matching this text shows the error path ran and the cancel path did not.
        /// </summary>
        private const string UnpaidBilling = "Unexpected Error";

        private static string Error(ErrorCode code)
        {
            return Errors.FromErrorCode(code);
        }

        /// <summary>A registered, patched user, synced as the map load does.</summary>
        private static DataManager Start(TestWorld world)
        {
            DataManager data = world.Data();
            // Every job below needs this sync to succeed first. Await returns the callback's
            // error, so null means success.
            Assert.Null(TestWorld.Await(done => data.SyncUserData(done)));
            return data;
        }

        [Fact]
        public void DrawsSpendDiamondsAndAddTheMusicianAndBatonUntilTheDiamondsRunOut()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = Start(world);
                int diamonds = Player.Instance.Diamonds;
                Character character = null;
                Baton baton = null;

                Assert.Null(TestWorld.Await(done => data.BuyStoreItem((e, c) => { character = c; done(e); })));
                Assert.Null(TestWorld.Await(done => data.BuyStoreBaton((e, b, box) => { baton = b; done(e); })));

                Assert.NotNull(data.Inventory.FindById(character.Id));
                Assert.NotNull(data.Inventory.FindBatonById(baton.Id));
                Assert.Equal(diamonds - data.StoreItemDiamondsPrice - data.StoreBatonDiamondsPrice, Player.Instance.Diamonds);

                // Too few diamonds left: the draw is refused and nothing is added.
                int characters = data.Inventory.FindAll().Count;
                // This relies on the new user's diamonds covering one draw and one baton but not a
                // second draw.
                Assert.Equal(Error(ErrorCode.NOT_ENOUGH_MELODIAN_STONE), TestWorld.Await(done => data.BuyStoreItem((e, c) => done(e))));
                Assert.Equal(characters, data.Inventory.FindAll().Count);
            }
        }

        [Fact]
        public void ASpinTakesItsChipAndKeepsThePrizeAsTheServerDoes()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = Start(world);
                int chips = Player.Instance.Chips;
                SpinResult result = null;

                Assert.Null(TestWorld.Await(done => data.Spin((e, r) => { result = r; done(e); })));
                // Snapshot of the client's own state after the spin and before any sync. If the
                // sync below changes nothing, the client applied the prize exactly as the server
                // stored it.
                int[] local = { Player.Instance.Coins, Player.Instance.Chips, Player.Instance.Diamonds };
                int owned = data.Inventory.FindAll().Count + data.Inventory.FindAllBatons().Count + data.Inventory.FindAllPhantomKeys().Count
                    + data.Inventory.FindAllItemSlots().Sum(slot => slot.number);

                Assert.Null(TestWorld.Await(done => data.SyncUserData(done)));
                // For example, with 10 chips, a spin price of 1 and a prize of 3 chips, the sync
                // must leave 12.
                Assert.Equal(chips - data.SpinChipsPrice + result.chips, Player.Instance.Chips);
                Assert.Equal(local, new[] { Player.Instance.Coins, Player.Instance.Chips, Player.Instance.Diamonds });
                Assert.Equal(owned, data.Inventory.FindAll().Count + data.Inventory.FindAllBatons().Count + data.Inventory.FindAllPhantomKeys().Count
                    + data.Inventory.FindAllItemSlots().Sum(slot => slot.number));
            }
        }

        [Fact]
        public void ARandomShopBuyAddsTheItemAndTheShopThenShowsItSold()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = Start(world);
                List<RandomShopItem> shop = null;
                Assert.Null(TestWorld.Await(done => data.GetRandomShopItem((e, items) => { shop = items; done(e); })));
                // The cheapest item is picked so the starting coins cover it.
                RandomShopItem cheapest = shop.OrderBy(item => item.Price).First();
                int coins = Player.Instance.Coins;
                StoreItem bought = null;

                Assert.Null(TestWorld.Await(done => data.BuyRandomShopItem(cheapest, (e, item) => { bought = item; done(e); })));
                Assert.Equal(coins - cheapest.Price, Player.Instance.Coins);
                Assert.Equal(cheapest.Type, bought.ItemType);

                // The day's cached shop is dropped after the purchase, so it shows the item sold.
                Assert.Null(TestWorld.Await(done => data.GetRandomShopItem((e, items) => { shop = items; done(e); })));
                Assert.True(shop.Single(item => item.Id == cheapest.Id).IsPurchased);
            }
        }

        [Fact]
        public void BuyingAStonePackOpensATransactionThatUnpaidBillingCancelsWithNoDiamonds()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = Start(world);
                // Must be set before any Purchase call so purchases go through as on Android.
                EngineHost.Platform = RuntimePlatform.Android;
                int diamonds = Player.Instance.Diamonds;

                // Billing answers unpaid: the shop gets its error (not a cancel), and the server's
                // transaction is cancelled, so a second try is not refused as pending.
                Assert.Equal(UnpaidBilling, Purchase(StonePack()));
                // Had the first transaction stayed open, this try would fail with
                // PENDING_TRANSACTION_EXISTS rather than the billing error.
                Assert.Equal(UnpaidBilling, Purchase(StonePack()));
                Assert.False(ObscuredPrefs.HasKey(RestfulInAppProductService.TRANSACTION_ID_KEY));

                Assert.Null(TestWorld.Await(done => data.SyncUserData(done)));
                Assert.Equal(diamonds, Player.Instance.Diamonds);
            }
        }

        [Fact]
        public void ASavedTransactionBlocksPurchasesUntilItIsFinishedOrDropped()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = Start(world);
                EngineHost.Platform = RuntimePlatform.Android;
                int diamonds = Player.Instance.Diamonds;
                // A saved transaction id makes the next purchase be refused as pending.
                ObscuredPrefs.SetString(RestfulInAppProductService.TRANSACTION_ID_KEY, "left-by-an-earlier-run");

                Assert.Equal(Error(ErrorCode.PENDING_TRANSACTION_EXISTS), Purchase(StonePack()));

                // The server confirms no unpaid receipt: finishing fails, credits nothing and keeps it saved.
                Assert.Equal(Error(ErrorCode.UNKNOWN_ERROR), TestWorld.Await(done =>
                    Assert.True(InAppPurchaseManager.TryFinishTheLastTransactionIfExists((e, extras) => done(e)))));
                Assert.True(ObscuredPrefs.HasKey(RestfulInAppProductService.TRANSACTION_ID_KEY));
                Assert.Equal(diamonds, Player.Instance.Diamonds);

                // This drops the saved id, so the next purchase reaches billing again and fails as
                // unpaid instead of as pending.
                TestWorld.Await(done => InAppPurchaseManager.CancelTheLastTransaction(done));
                Assert.Equal(UnpaidBilling, Purchase(StonePack()));
            }
        }

        [Fact]
        public void ExchangingDiamondsGivesCoinsAtTheRate()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = Start(world);
                int coins = Player.Instance.Coins;
                int diamonds = Player.Instance.Diamonds;

                // At a rate of 100, two diamonds bring 200 coins.
                Assert.Null(TestWorld.Await(done => data.Exchange(2, done)));
                Assert.Equal(coins + 2 * data.ExchangeRate, Player.Instance.Coins);
                Assert.Equal(diamonds - 2, Player.Instance.Diamonds);
            }
        }

        [Fact]
        public void WatchingAnAdWithNoVideoOffersARetryAndGivesNoChips()
        {
            using (TestWorld world = new TestWorld())
            {
                Start(world);
                int chips = Player.Instance.Chips;
                GUIStoreMainPanel store = StorePanel();
                bool ended = false;

                store.WatchRewardVideo(() => ended = true);
                PopupWindow popup = TestWorld.Popup();
                // The header is "Fails : " plus the ad error, upper-cased.
                Assert.Equal(("Fails : " + ChartboostSDK.CBImpressionError.NoAdFound).ToUpper(), popup.HeaderLabel);

                // Declining the retry ends the flow. RunUntil returns false if ended is not set
                // within its limit of 300.
                popup.OnCancel();
                Assert.True(EngineHost.RunUntil(() => ended, 300));
                Assert.Equal(chips, Player.Instance.Chips);
            }
        }

        /// <summary>The step after a watched video, which the ad stand-in never reaches: the session's
        /// chips, claimed with the client's token.</summary>
        [Fact]
        public void AWatchedAdsSessionBringsItsChips()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = Start(world);
                string session = null;
                Assert.Null(TestWorld.Await(done => data.NewAdsRewardSession((e, id) => { session = id; done(e); })));

                Assert.Null(TestWorld.Await(done => data.GetAdsChipsReward(session, done)));
                int rewarded = Player.Instance.Chips;
                // The chips granted by the reward survive the sync, so the server credited them
                // too.
                Assert.Null(TestWorld.Await(done => data.SyncUserData(done)));
                Assert.Equal(rewarded, Player.Instance.Chips);
            }
        }

        [Fact]
        public void OpeningTheGiftBoxesGivesTheirContentsAndRemovesThem()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = Start(world);
                List<GiftBox> boxes = data.Inventory.FindAllGiftBoxes();
                // Single throws unless the new user holds exactly one coin box and one item box.
                CoinGiftBox coinBox = boxes.OfType<CoinGiftBox>().Single();
                ItemGiftBox itemBox = boxes.OfType<ItemGiftBox>().Single();
                int coins = Player.Instance.Coins;
                OpenedGiftBox opened = null;

                // A copy is passed so that boxes stays as read here, whatever OpenGiftBox does
                // with its list.
                Assert.Null(TestWorld.Await(done => data.OpenGiftBox(new List<GiftBox>(boxes), (e, o) => { opened = o; done(e); })));
                Assert.Equal(coins + coinBox.Number, Player.Instance.Coins);
                // This assumes the user held none of that item before the box was opened.
                Assert.Equal(itemBox.Number, data.Inventory.GetByItemDetails(itemBox.Item).number);
                Assert.Empty(data.Inventory.FindAllGiftBoxes());

                // Opened boxes are gone on the server too: asking again is refused.
                Assert.Equal(Error(ErrorCode.ITEM_OUT_OF_STOCK), TestWorld.Await(done => data.OpenGiftBox(coinBox, (e, o) => done(e))));
                Assert.Null(TestWorld.Await(done => data.SyncUserData(done)));
                Assert.Equal(coins + coinBox.Number, Player.Instance.Coins);
            }
        }

        private static string Purchase(IInAppProduct product)
        {
            // Both callbacks end the wait. Success yields null, an error yields its text, and a
            // cancel yields "canceled", so the three outcomes can be told apart.
            return TestWorld.Await(done => InAppPurchaseManager.Purchase(product, (e, extras) => done(e), () => done("canceled")));
        }

        /// <summary>The server's stone pack 1 as the shop builds it from the product files.</summary>
        private static MelodianStonePack StonePack()
        {
            InAppProductDetail detail = new FlatFileInAppProductDetailRepository().FindById(1);
            return new MelodianStonePack(1, InAppProductNameRepositoryFactory.Get().FindNameById(1), detail, "$0.99", 0.99f, null, 60);
        }

        /// <summary>The store screen with what its ad flow reads: the background manager's loading box,
        /// the dialog and the localised menu keys.</summary>
        private static GUIStoreMainPanel StorePanel()
        {
            GameObject root = new GameObject("UI Root");
            GUIServiceBackgroundManager manager = TestWorld.Child<GUIServiceBackgroundManager>(root, "GUIServiceBackgroundManager");
            // Disabled so Unity runs none of its update methods; the test sets the fields it needs
            // by hand.
            manager.enabled = false;
            manager.guiMainRoot = root.transform;
            manager.pref = new GUIServiceBackgroundManager.InnerGuiPrefab();
            // The loading box is made at the path the manager's prefab settings name, so the
            // manager's lookup finds it.
            GameObject box = EngineHost.NewPrefab(manager.pref.loadingBoxPath);
            box.AddComponent<GUIEvolutionLoading>().mainAlpha = TestWorld.Tween<TweenAlpha>(box);
            EngineHost.NewPrefab("GUI/Localize Runtime Menu").AddComponent<LocalizeRuntimeMenu>().try_again = "try_again";
            TestWorld.PopupPrefab();
            return TestWorld.Child<GUIStoreMainPanel>(root, "Store Main Panel");
        }
    }
}
