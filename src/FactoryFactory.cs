/// <summary>
/// Hands out the T that the live scene provides: what a component implementing Factory&lt;T&gt; gets,
/// else a component that is a T itself. With neither, image and audio loaders come from the default
/// loaders, which create themselves; other types are null.
/// </summary>
public static class FactoryFactory
{
    public static T Get<T>() where T : class
    {
        Factory<T> factory = BaseMonoBehaviour.FindObjectOfInterface<Factory<T>>();
        if (factory != null)
        {
            return factory.Get();
        }
        T found = BaseMonoBehaviour.FindObjectOfInterface<T>();
        if (found != null)
        {
            return found;
        }
        if (typeof(T) == typeof(ImageLoader))
        {
            return DefaultImageLoader.Instance.Get() as T;
        }
        if (typeof(T) == typeof(AudioLoader))
        {
            return DefaultAudioLoader.Instance.Get() as T;
        }
        return null;
    }
}
