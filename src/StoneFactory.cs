/// <summary>
/// Creates the stones that GameData places on the board.
/// </summary>
public interface StoneFactory
{
    Stone Create(StoneType type, StoneLevel level = StoneLevel.First);
}
