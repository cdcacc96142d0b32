/// <summary>
/// Returns a new provider for the given builder and item types on each call; no instance is cached.
/// </summary>
public static class InAppPurchaseServiceProviderFactory
{
    public static InAppPurchaseServiceProvider Get<V, T>() where V : IProductBuilder<T> where T : IInAppPurchaseItem
    {
        return new UltimateMobileInAppPurchaseServiceProvider<V, T>();
    }
}
