/// <summary>
/// Base for buffs and passive skills; it keeps an id and a description from construction and
/// exposes an empty Execute that subclasses override.
/// </summary>
public class BaseBuff : Buff, PassiveSkill
{
    [SerializeThis]
    protected int id;
    protected string description;

    protected BaseBuff()
    {
    }

    public BaseBuff(int id, string description)
    {
        this.id = id;
        this.description = description;
    }

    /// <summary>
    /// Empty here; subclasses override it to change builders or register listeners.
    /// </summary>
    public virtual void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
    }

    public int Id
    {
        get { return id; }
    }

    public string Description
    {
        get { return description; }
    }
}
