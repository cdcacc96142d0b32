/*
 * Timed action that listens for enemy damage events and, while the player is below maximum HP,
 * heals by a share of each hit and shows an absorb effect at the player's trail position.
 * Execute(Vector3) registers the listeners and queues the action. DelayedActionController calls
 * Execute(GameContext) after Delay seconds to detach them, and Deserialized re-registers them
 * after a restore.
 */
using UnityEngine;

[SerializeAll]
public class LifeStealAction : IDeserialized, CharacterAction, DelayedAction, IEventListener
{
    float percent;
    float duration;
    bool isEffectPlayed;
    static float lastAbsorbEffect;

    protected LifeStealAction()
    {
    }

    internal LifeStealAction(float percent, float duration)
    {
        this.percent = percent;
        this.duration = duration;
    }

    /// <summary>
    /// Detaching before adding keeps a single registration per event when the action is executed or
    /// restored more than once.
    /// </summary>
    private void RegisterEvents()
    {
        EventManager.instance.DetachListener(this, Events.Enemy_Death);
        EventManager.instance.DetachListener(this, Events.Enemy_TakeDamage);
        EventManager.instance.AddListener(this, Events.Enemy_TakeDamage);
        EventManager.instance.AddListener(this, Events.Enemy_Death);
    }

    public void Deserialized()
    {
        RegisterEvents();
    }

    public void Execute(GameContext gameContext)
    {
        EventManager.instance.DetachListener(this, Events.Enemy_Death);
        EventManager.instance.DetachListener(this, Events.Enemy_TakeDamage);
    }

    public float Delay { get { return duration; } }

    public bool HandleEvent(IEvent evt)
    {
        var playerData = Singleton<DataInitializer>.Instance.GameContext.PlayerData;
        // Heals only on Enemy_TakeDamage and only below max HP; Enemy_Death events pass through
        // with no effect.
        if (playerData.Hp < playerData.MaxHp && evt.GetName().Equals(Events.Enemy_TakeDamage.ToString()))
        {
            var damage = (int)(Damage)evt.GetData();
            // Rounded up: 95 damage with percent 0.1 gives 9.5, which heals 10.
            var heal = Mathf.CeilToInt(damage * percent);
            CreateEffectAndDelayedHeal(heal);
        }

        return false;
    }

    public static void CreateEffect()
    {
        GameObject effect = ResourcesObjectPool.GetObjectOnPath(Keys.GetCharacterSkillEffecPrefabPath(LifeSteal.ABSORB_EFFECT));
        Transform effectTransform = effect.transform;
        // The pooled object is deactivated, moved to the trail position, then re-enabled there.
        effect.SetActive(false);
        effectTransform.position = Singleton<PlayerHealth>.Instance.GetTrailPosition();
        effectTransform.rotation = Quaternion.identity;
        effect.SetActive(true);
    }

    public static void CreateEffectAndDelayedHeal(int heal)
    {
        LifeStealAction.CreateEffect();
        Singleton<DataInitializer>.Instance.GameContext.PlayerData.Cure(heal, false);
    }

    public void Execute(Vector3 combinedPosition)
    {
        RegisterEvents();
        Singleton<DelayedActionController>.Instance.SubmitAction(this);
    }

    public override int GetHashCode()
    {
        int result = 17;
        result = Hash.HashValue(Hash.HashValue(Hash.HashObject(result, this.GetType()), percent), duration);
        return result;
    }

    /// <summary>
    /// Any two LifeStealAction instances compare equal, whatever their percent and duration.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (this == obj)
            return true;
        if (obj != null && obj is LifeStealAction)
        {
            return true;
        }
        return false;
    }
}
