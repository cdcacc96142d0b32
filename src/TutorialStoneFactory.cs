/// <summary>
/// Creates stones that all share a single NotCombinable instance as their combination rule.
/// </summary>
public class TutorialStoneFactory : StoneFactory {

    private Combinable combinable = new NotCombinable();

    public Stone Create(StoneType stoneType, StoneLevel level = StoneLevel.First) {
        return new Stone(stoneType, level, combinable);
    }
}
