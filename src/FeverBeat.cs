/*
 * Turns the current fever step into a burst of enemy attacks. The constructor maps numeric config
 * keys to attack counts per fever step. Execute looks up the current step and takes the attack
 * value from the enemy behaviour bound to this skill. It then submits that many BeatAttack actions
 * spaced by delay seconds, and each one later makes the enemy attack with the value it captured.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Multiple attack every beat depending on enemy attack and time
/// </summary>
[SerializeAll]
public class FeverBeat : BaseEnemySkill {
    private Dictionary<int, int> feverAttackTimes;
    private int attack;

    /// <summary>
    /// Spacing in seconds between consecutive beat attacks; a configured value of zero or less
    /// leaves it at 0.3.
    /// </summary>
    private float delay = 0.3f;

    protected FeverBeat() { }

    public FeverBeat(int id, string name, string description, SkillContext context)
        : base(id, name, description) {
        float delayConfig;
        if (context.TryGet<float>("delay", out delayConfig)) {
            if (delayConfig > 0) {
                delay = delayConfig;
            } else {
                Debug.LogWarning("Delay must greater than zero");
            }
        }

        // Every context key that parses as a positive integer n sets the attack count for fever
        // step n - 1. Example: keys delay, 1 and 3 holding 0.2, 2 and 4 give delay 0.2 and the map
        // {0: 2, 2: 4}. The key delay fails int.TryParse and is skipped.
        Dictionary<string, object> dict = context.ToDict();
        feverAttackTimes = new Dictionary<int, int>(dict.Count);
        foreach (string key in dict.Keys) {
            int fevertimes, times;
            if (int.TryParse(key, out fevertimes) 
                && context.TryGet<int>(key, out times)
                && fevertimes > 0) {
                feverAttackTimes[fevertimes - 1] = times;
            }
        }
    }

    public override string SkillLogo {
        get {
            return "The_Superier";
        }
    }

    public override void Execute() {
        int feverStep = Singleton<ComboController>.Instance.FeverStep;

        //for attack value
        foreach(EnemyBehaviour behav in this.Enemy.Behaviours)
        {
            // If several behaviours use this skill, the last one's Atk wins; if none do, attack
            // keeps its previous value.
            if (behav.Skill.Id == this.Id)
            {
                attack = behav.Atk;
            }
        }

        // A step without an entry triggers no attacks. Example: step 2 with 4 attacks and delay
        // 0.3 submits actions with delays 0, 0.3, 0.6 and 0.9.
        if (feverAttackTimes.ContainsKey(feverStep)) {
            for (int i = 0; i < feverAttackTimes[feverStep]; i++) {
                Singleton<DelayedActionController>.Instance.SubmitAction(new BeatAttack(i * delay, attack));
            }
        }
    }

}

[SerializeAll]
internal class BeatAttack : DelayedAction {

    private int attack;

    protected BeatAttack() {}

    /// <summary>
    /// The attack value is captured when the action is submitted, so later changes to the skill's
    /// attack do not affect queued beats.
    /// </summary>
    internal BeatAttack(float delay, int attack) {
        this.Delay = delay;
        this.attack = attack;
    }

    #region DelayedAction implementation
    public float Delay {
        get;
        private set;
    }

    public void Execute(GameContext gameContext) {
        EnemyController.Instance.Attack(attack, null);
    }
    #endregion
}
