/*
 * Sets the game's fever broken step from a skill parameter. When the optional
 * isFeverDecreaseByLevel flag is on, it also plays a trigger effect each time fever decreases. In
 * that case Execute registers the buff itself for Data_Initialized and Fever_Decreased and stores
 * it in the GameContext under customFeverBrokenStepBuff plus its Id. Deserialized registers the
 * same events again for a restored instance.
 */
using UnityEngine;

[SerializeAll]
public class CustomFeverBrokenStep : BaseBuff, IDeserialized, IEventListener
{
    public const string STATE_KEY = "customFeverBrokenStepBuff";
    private int feverBrokenStep;
    private bool isFeverDecreaseByLevel;
    [DoNotSerialize] private TriggerEffectController triggerFX;

    protected CustomFeverBrokenStep()
    {
    }

    public CustomFeverBrokenStep(int id, string description, SkillContext context)
        : base(id, description)
    {
        if (!context.TryGet("feverBrokenStep", out feverBrokenStep))
        {
            SkillContext.LogParameterMissing("feverBrokenStep");
        }
        if (!context.TryGet("isFeverDecreaseByLevel", out isFeverDecreaseByLevel))
        {
            // A missing isFeverDecreaseByLevel is not logged as an error; the effect path stays
            // off.
            isFeverDecreaseByLevel = false;
        }
    }

    public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
        // Assigns rather than adds, so when several of these run, the last one's step is kept.
        gameDataBuilder.FeverBrokenStep = feverBrokenStep;
        if (isFeverDecreaseByLevel)
        {
            var stateKey = STATE_KEY+Id;
            EventManager.instance.AddListener(this, Events.Data_Initialized);
            EventManager.instance.AddListener(this, Events.Fever_Decreased);
            gameContext.SetValue(stateKey, this);
            Debug.Log("activate isFeverDropByStep key :" + stateKey);
        }
    }

    public bool HandleEvent(IEvent evt)
    {
        var events = EnumHelper.Parse<Events>(evt.GetName());
        switch (events)
        {
            case Events.Data_Initialized:
                triggerFX = TriggerEffectController.Instance.Set(Singleton<DataInitializer>.Instance.GameContext.PlayerData.PhantomKey.Details);
                break;
            case Events.Fever_Decreased:
                // triggerFX is set only by Data_Initialized and is not serialized, so that event
                // must arrive before any Fever_Decreased.
                triggerFX.Play();
                break;
        }
        return false;
    }

    public void Deserialized()
    {
        // Re-registers only when a DataInitializer instance already exists and the flag is on.
        if (Singleton<DataInitializer>.InstanceExists && isFeverDecreaseByLevel)
        {
            Debug.Log("activate  Deserialized isFeverDropByStep key :customFeverBrokenStepBuff" + Id);
            EventManager.instance.AddListener(this, Events.Data_Initialized);
            EventManager.instance.AddListener(this, Events.Fever_Decreased);
        }
    }
}
