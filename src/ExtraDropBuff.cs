/// <summary>
/// Lets a buff add extra drops by acting on an ExtraDropsBuilder.
/// </summary>
public interface ExtraDropBuff
{
    void Execute(ExtraDropsBuilder extraDropsBuilder);
}
