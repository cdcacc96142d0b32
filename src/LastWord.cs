/*
 * An enemy skill that silences the player for a configured duration and shows a balloon effect
 * meanwhile. Execute sets the player's silence flag and creates the balloon under the top UI root.
 * It then hands the duration and the balloon to a LastWordSilentAction, which the delayed action
 * controller runs to lift the silence.
 */
using UnityEngine;
using UnityEngine.UI;

[SerializeAll]
public class LastWord : BaseEnemySkill,DurationSkill
{
    #region constant

    public const string EFFECT_PREFAB = "Lastword_balloon";

    #endregion

    #region fields

    float duration;
    #endregion

    #region Overrides of ICharacterSkill

    public override string SkillLogo
    {
        get
        {
            return "Last_Word";
        }
    }

    protected LastWord() { }

    public LastWord(int id, string name, string description, SkillContext context) : base(id, name, description)
    {
        if (!context.TryGet<float>("duration", out duration))
            SkillContext.LogParameterMissing("duration");
    }

    #endregion
    public override void Execute()
    {
        GameContext gameContext = DataInitializer.Instance.GameContext;

        gameContext.PlayerData.IsSilence = true;

        GameObject obj = CreateEffect();
        
        DelayedActionController.Instance.SubmitAction(new LastWordSilentAction(duration, name, obj));

    }


    #region

    /// <summary>
    /// Reparenting through transform.parent keeps the world position, so the prefab's local
    /// position and scale are saved first and reapplied relative to the UI root.
    /// </summary>
    internal static GameObject CreateEffect()
    {
        GameObject go = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(EFFECT_PREFAB));
        Vector3 localPos = go.transform.localPosition;
        Vector3 localScale = go.transform.localScale;
        GameObject uiroot = GameObject.FindGameObjectWithTag("Top_UIRoot");

        go.transform.parent = uiroot.transform;
        go.transform.localPosition = localPos;
        go.transform.localScale = localScale;

        return go;
    }

    #endregion
    public float Duration
    {
        get
        {
            return duration;
        }

        set
        {
            duration = value;
        }
    }
}
