using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The store's billing provider, as the shop code gets it from InAppPurchaseServiceProviderFactory, against
    /// billing that answers unpaid.
    /// </summary>
    public class StoreTests
    {
        private static void Reset()
        {
            EngineHost.Reset(Path.Combine(Path.GetTempPath(), "store-tests-" + Guid.NewGuid().ToString("N")), null);
        }

        [Fact]
        public void UnpaidPurchaseIsAFailureNotACancelAndAddsNoDiamonds()
        {
            Reset();
            Player.Instance.Diamonds = 5;
            IInAppPurchaseResult answer = null;

            InAppPurchaseServiceProvider provider = InAppPurchaseServiceProviderFactory.Get<IProductBuilder<IInAppPurchaseItem>, IInAppPurchaseItem>();
            provider.Purchase("diamonds_100", result => answer = result);

            // Not success and not cancelled: RestfulInAppProductService then reports result.Error to the shop.
            Assert.False(answer.IsSuccess);
            Assert.False(answer.IsCanceled);
            Assert.False(string.IsNullOrEmpty(answer.Error));
            Assert.Equal(5, Player.Instance.Diamonds);
        }

        [Fact]
        public void FailedBillingConnectionGivesTheStoreAnErrorAndNoProducts()
        {
            Reset();
            string error = null;
            List<IInAppPurchaseItem> products = new List<IInAppPurchaseItem>();

            InAppPurchaseServiceProvider provider = InAppPurchaseServiceProviderFactory.Get<IProductBuilder<IInAppPurchaseItem>, IInAppPurchaseItem>();
            provider.InitStore<IProductBuilder<IInAppPurchaseItem>, IInAppPurchaseItem>(new List<IProductBuilder<IInAppPurchaseItem>>(), (e, list) =>
            {
                error = e;
                products = list;
            });

            Assert.False(string.IsNullOrEmpty(error));
            Assert.Null(products);
        }
    }
}
