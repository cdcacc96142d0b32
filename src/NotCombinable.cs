/// <summary>
/// A combination rule whose CanCombine answers false on every call.
/// </summary>
public class NotCombinable : Combinable {
    public bool CanCombine() {
        return false;
    }
}
