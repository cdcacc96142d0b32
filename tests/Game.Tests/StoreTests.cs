using System.Collections.Generic;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The store's billing provider, as the shop code gets it from InAppPurchaseServiceProviderFactory, against
    /// billing that answers unpaid.
    /// </summary>
    public class StoreTests
    {
        [Fact]
        public void FailedBillingConnectionGivesTheStoreAnErrorAndNoProducts()
        {
            TestWorld.Reset();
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
