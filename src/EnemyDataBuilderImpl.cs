using System.Collections.Generic;

/// <summary>
/// Builds an EnemyData from the set properties; the twin of the tutorial's scene-placed builder.
/// DamageGoal is kept for the stage but not passed on.
/// </summary>
public class EnemyDataBuilderImpl : EnemyDataBuilder
{
    public EnemyDataBuilderImpl()
    {
        TimeScale = 1f;
        DamageFilters = new List<EnemyData.DamageFilter>();
    }

    public EnemyData Build()
    {
        EnemyData enemyData = new EnemyData(Enemies, TimeScale);
        enemyData.ExtraCd = ExtraCd;
        enemyData.ExtraCdPercent = ExtraCdPercent;
        enemyData.ExtraHpPercent = ExtraHpPercent;
        enemyData.ExtraAtkPercent = ExtraAtkPercent;
        foreach (EnemyData.DamageFilter filter in DamageFilters)
        {
            enemyData.DamageFilters += filter;
        }
        return enemyData;
    }

    public float TimeScale { get; set; }

    public int DamageGoal { get; set; }

    public List<Enemy> Enemies { get; set; }

    public List<EnemyData.DamageFilter> DamageFilters { get; set; }

    public float ExtraCd { get; set; }

    public float ExtraCdPercent { get; set; }

    public float ExtraHpPercent { get; set; }

    public float ExtraAtkPercent { get; set; }
}
