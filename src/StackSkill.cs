/// <summary>
/// A skill whose effect stacks; its state is kept in the game context under stateKey.
/// </summary>
public interface StackSkill
{
    void ResetAllStackEffectPos(string stateKey, int currentStack);
}
