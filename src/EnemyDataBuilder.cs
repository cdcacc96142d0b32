/*
 * Collects enemy settings and produces EnemyData through Build. The settings are time scale,
 * damage goal, the enemy list, damage filters, and extra cooldown, HP and attack adjustments.
 */
using System.Collections.Generic;
using UnityEngine;

public interface EnemyDataBuilder {
    #region Public Properties
    float TimeScale { set; get; }
    int DamageGoal { set; get; }
    List<Enemy> Enemies { set; get; }
    List<EnemyData.DamageFilter> DamageFilters { set; get;}
    float ExtraCd { set; get; }
    float ExtraCdPercent { set; get; }
    float ExtraHpPercent { get; set; }
    float ExtraAtkPercent { get; set; }
    #endregion

    EnemyData Build();
}
