/*
 * Enemy skill that makes the current enemy flee through EnemyData.EnemyFlee when it executes; the
 * constructor ignores its context.
 */
using UnityEngine;

public class Flee : BaseEnemySkill {

    protected Flee() { }

    public Flee(int id, string name, string description, SkillContext context)
        : base(id, name, description) {
    }

    public override string SkillLogo {
        get {
            return "Flee";
        }
    }

    public override void Execute() {
        Singleton<DataInitializer>.Instance.GameContext.EnemyData.EnemyFlee();
    }
}
