/*
 * Describes one enemy action: an attack value and a cooldown, both kept as anti-cheat obscured
 * types, plus an optional skill.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

[SerializeAll]
public class EnemyBehaviour
{
    [Serialization.Specialist(typeof(ObscuredTypeSpecialist))]
    private ObscuredInt atk;
    
    [Serialization.Specialist(typeof(ObscuredTypeSpecialist))]
    private ObscuredFloat cd;

    private EnemySkill skill;

    public EnemyBehaviour()
    {

    }

    public int Atk
    {
        get { return atk; }
        set { atk = value; }
    }

    public float Cd
    {
        get { return cd; }
        set { cd = value; }
    }

    public EnemySkill Skill
    {
        get { return skill; }
        set { skill = value; }
    }

    public bool HasSkill
    {
        // A null skill marks a plain behaviour; Enemy uses this to leave it out of the skill lists
        // and the back-reference setup.
        get { return skill != null; }
    }
}
