/// <summary>
/// Lets an object report through CanCombine whether it can combine.
/// </summary>
public interface Combinable
{
    bool CanCombine();
}
