/*
 * Serializable record that pairs a skill id and template with its configuration parameter list.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class EnemySkillConfig {
    public int id;
    public EnemySkillTemplate skillTemplate;
    public List<ConfigParameter> parameters;
}
