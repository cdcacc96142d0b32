using System.Collections.Generic;

/// <summary>
/// Picks the type of a new stone for a cell; excludeTypes, when given, should be avoided.
/// </summary>
public interface StoneTypeRandom
{
    StoneType Random(int row, int column, HashSet<StoneType> excludeTypes = null);
}
