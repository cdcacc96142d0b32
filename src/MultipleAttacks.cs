/// <summary>
/// An enemy skill that schedules extra attacks at fixed intervals. Execute submits one
/// EnemyExtraAttackDelayAction for each i from 1 to time minus 1, delayed by i times second. So
/// time 3 and second 0.5 give attacks at 0.5 and 1.0 seconds, and time 1 or less schedules none.
/// Each action attacks only if the enemy it was made for is still the current enemy.
/// </summary>
[SerializeAll]
public class MultipleAttacks : BaseEnemySkill
{
    #region constant
    public const string STATE_KEY = "MultipleAttacks";
    #endregion

    #region Overrides of ICharacterSkill

    public override string SkillLogo
    {
        get
        {
            return "MultipleAttack";
        }
    }

    protected MultipleAttacks() { }

    public MultipleAttacks(int id, string name, string description, SkillContext context) : base(id, name, description)
    {
        if (!context.TryGet<int>("time", out time))
            SkillContext.LogParameterMissing("time");

        if (!context.TryGet<float>("second", out second))
            SkillContext.LogParameterMissing("second");
    }

    #endregion

    int time;
    float second;

    public override void Execute()
    {

        for (int i = 1; i < time; i++)
        {
            DelayedActionController.Instance.SubmitAction(new EnemyExtraAttackDelayAction(Enemy.Id, i * second));
        }
    }
}

[SerializeAll]
public class EnemyExtraAttackDelayAction : DelayedAction
{
    int enemyId;
    float delay;
    public EnemyExtraAttackDelayAction(int enemyId, float delay)
    {
        this.enemyId = enemyId;
        this.delay = delay;
    }

    protected EnemyExtraAttackDelayAction() { }


    #region Implementation of DelayedAction
    public void Execute(GameContext gameContext)
    {
        // If another enemy has taken over before the delay ends, the action does nothing.
        if (enemyId == DataInitializer.Instance.GameContext.EnemyData.Enemy.Id)
        {
            EnemyController.Instance.Attack(false);
        }
    }
    public float Delay
    {
        get
        {
            return this.delay;
        }
    }
    #endregion


}
