using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The sell bar of the item lists: batons stocked in sell mode and confirmed reach DataManager's
    /// sell command through the background manager, as the baton list hands them on.
    /// </summary>
    public class SellPanelTests
    {
        private GUISellInventoryMainPanel sellPanel;
        private GUIButtonSellInventory sellButton;
        private List<Baton> inSellCommand;

        public SellPanelTests()
        {
            string dir = Path.Combine(Path.GetTempPath(), "SellPanelTests");
            EngineHost.Reset(dir, dir);
            EngineHost.NewPrefab("GameService").AddComponent<RestfulGameService>();
            var keys = EngineHost.NewPrefab("GUI/Localize Runtime Menu").AddComponent<LocalizeRuntimeMenu>();
            keys.sell_baton_conf_head = "sell_baton_conf_head";
            keys.sell_conf_desc = "sell_conf_desc";
            TestWorld.PopupPrefab();

            // The main map's start is not part of this flow.
            var manager = new GameObject("GUIServiceBackgroundManager").AddComponent<GUIServiceBackgroundManager>();
            manager.enabled = false;

            var bar = new GameObject("Sell Panel");
            sellPanel = bar.AddComponent<GUISellInventoryMainPanel>();
            sellPanel.mainMoved = TestWorld.Tween<TweenPosition>(bar);
            sellButton = sellPanel.sellButton = TestWorld.Child(bar, "Sell Button").AddComponent<GUIButtonSellInventory>();
            sellButton.barMoved = TestWorld.Tween<TweenPosition>(TestWorld.Child(sellButton.gameObject, "Bar"));
            sellButton.gearRotated = TestWorld.Tween<TweenRotation>(TestWorld.Child(sellButton.gameObject, "Gear"));
            sellButton.value = new GUIButtonSellInventory.InnerMoveValue
            {
                barWorkPos = new Vector3(0f, -120f, 0f), gearWorkPos = new Vector3(0f, 0f, 180f),
                durationIn = 0.3f, durationOut = 0.3f, curveIn = Linear(), curveOut = Linear(),
            };

            // As the baton list does: clicks come back when the bar has moved, a confirmed sale goes
            // to the background manager (what it puts in the sell command is noted before any reply).
            sellPanel.onStartFinished = () => sellPanel.AllowClick(true);
            sellPanel.onClicked = type => sellPanel.onButtonMoveFinished = () => sellPanel.AllowClick(true);
            sellPanel.onBatonSellConfirm = (ok, batons) =>
            {
                sellPanel.onButtonMoveFinished = () => sellPanel.AllowClick(true);
                if (!ok) return;
                manager.SellItems(batons, (error, coins) => { }, true);
                inSellCommand = new List<Baton>(DynamicSingleton<DataManager>.Instance.SellItemCommand.batons);
            };

            sellPanel.FadeIn();
            EngineHost.RunFrames(30);
            Click();
            EngineHost.RunFrames(30);
        }

        [Fact]
        public void ConfirmedBatonsReachTheSellCommand()
        {
            var batons = new List<Baton> { NewBaton(1), NewBaton(2) };
            batons.ForEach(sellPanel.AddToSell);

            Click();
            EngineHost.RunFrames(30);
            Object.FindObjectOfType<PopupWindow>().OnOk();
            EngineHost.RunFrames(30);

            Assert.Equal(batons, inSellCommand);
        }

        [Fact]
        public void ARefusedSaleDropsTheStockAndClosesSellMode()
        {
            sellPanel.AddToSell(NewBaton(1));

            Click();
            EngineHost.RunFrames(30);
            Object.FindObjectOfType<PopupWindow>().OnCancel();
            EngineHost.RunFrames(30);
            Assert.Equal(GUISellInventoryMainPanel.ProcessType.Quit, sellButton.ProcessType);

            // Reopened with nothing stocked, the second press closes sell mode without a dialog.
            var reported = new List<GUISellInventoryMainPanel.ProcessType>();
            sellPanel.onClicked = reported.Add;
            Click();
            EngineHost.RunFrames(30);
            Click();
            EngineHost.RunFrames(30);

            Assert.Equal(new[] { GUISellInventoryMainPanel.ProcessType.Quit, GUISellInventoryMainPanel.ProcessType.Cancel }, reported);
            Assert.Null(Object.FindObjectOfType<PopupWindow>());
            Assert.Null(inSellCommand);
        }

        private void Click()
        {
            sellButton.gameObject.SendMessage("OnClick");
        }

        private static Baton NewBaton(int id)
        {
            return new Baton(id, new BatonDetails { id = 7 }, 10, 10, 10, 1, 40, 0f, null, new BatonOption[0], null, 0L);
        }

        private static AnimationCurve Linear()
        {
            return new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        }
    }
}
