/// <summary>
/// A generic factory whose Get takes no arguments and returns a value of type T.
/// </summary>
public interface Factory<T>
{
    T Get();
}
