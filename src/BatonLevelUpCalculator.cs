/// <summary>
/// Levels up a baton and returns a Baton, with the maximum level defaulting to 10.
/// </summary>
public interface BatonLevelUpCalculator
{
    Baton LevelUp(Baton baton, int batonMaxLevel = 10);
}

[System.Obsolete]
public interface BatonLevelUpItemRepository
{
    System.Collections.Generic.List<ItemGroup> FindByLevel(int level);
    void Close();
}
