/// <summary>
/// Receives an integer content value to refresh momentum.
/// </summary>
public interface GUIMomentumFluctuateListener
{
    void RefreshMomentum(int _content);
}
