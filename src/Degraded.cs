/*
 * Active enemy skill whose Execute starts a coroutine on the EventManager. The coroutine waits a
 * frame at a time until the game controller is Idle or Stunning, then calls DegradedStones once
 * with the configured degradedlevel. CreateEffect fetches the effect prefab from the pool and
 * places it.
 */
using System;
using UnityEngine;
using System.Collections; 

[SerializeAll]
public class Degraded : BaseEnemySkill
{
    public const string EFFECT_PREFAB = "Degraded";
    int degradedlevel;

    protected Degraded() { }

    public Degraded(int id, String name, String description, SkillContext context) : base(id, name, description)
    {
        // A missing degradedlevel is only logged; the skill is still built.
        if (!context.TryGet("degradedlevel", out degradedlevel))
        {
            SkillContext.LogParameterMissing("degradedlevel");
        }
    }

    public override String SkillLogo { get { return EFFECT_PREFAB; } }

    /// <summary>
    /// Runs as a coroutine so the downgrade waits until the board is idle or stunned.
    /// </summary>
    public override void Execute()
    {
        EventManager.instance.StartCoroutine(WaitForIdleState());
    }

    IEnumerator WaitForIdleState()
    {
        GameController gameController = GameController.Instance;

        // Checked each frame; if the state never becomes Idle or Stunning, the coroutine keeps
        // waiting and DegradedStones is not called.
        while (!gameController.currentState.Equals(GameController.State.Idle) && !gameController.currentState.Equals(GameController.State.Stunning))
        {
            yield return null;
        }
        gameController.DegradedStones(degradedlevel);
        yield return null;
    }

    internal static GameObject CreateEffect(Vector2 pos)
    {
        GameObject go = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(EFFECT_PREFAB));
        // Set as localPosition, so pos is taken in the pooled object's parent space.
        go.transform.localPosition = pos;
        return go;
    }
}
