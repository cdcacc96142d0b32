/// <summary>
/// Reads optional phantom key card, item and baton float bonuses from the skill context, 0 when
/// absent, and adds all three to an extra-drops builder on each Execute.
/// </summary>
public class ExtraDropBuffImpl : BaseBuff, ExtraDropBuff
{
    float phantomKeyCard;
    float item;
    float baton;

    public ExtraDropBuffImpl(int id, string description, SkillContext context) : base(id, description) {
        context.TryGet("phantomKeyCard", out phantomKeyCard);
        context.TryGet("item", out item);
        context.TryGet("baton", out baton);
    }

    public void Execute(ExtraDropsBuilder extraDropsBuilder) {
        extraDropsBuilder.Item += item;
        extraDropsBuilder.PhantomKeyCard += phantomKeyCard;
        extraDropsBuilder.Baton += baton;
    }
}
