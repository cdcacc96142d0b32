/// <summary>
/// Builds a Buff from a buff configuration and a phantom key level, with a Close call.
/// </summary>
public interface BuffFactory
{
    Buff Get(BuffConfig config, int phantomKeyLevel);
    void Close();
}
