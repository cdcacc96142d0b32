/// <summary>
/// Creates stones of the given type and level with no combinable attached.
/// </summary>
public class DefaultStoneFactory : StoneFactory {

    public Stone Create(StoneType type, StoneLevel level = StoneLevel.First) {
        return new Stone(type, level, null);
    }

}
