/*
 * Baton option that, for the Atk status only, raises the extra attack power of Mystery-instrument
 * characters by a percentage. Execute creates a MysteriesGameStatusPercentAction, registers it for
 * Data_Initialized and stores it in the GameContext under mysteriesGameStatusPercentOption plus
 * the id. The action applies the percent when that event fires and registers itself again after
 * deserialization. Any other status only logs a message.
 */
using System.Collections.Generic;
using Ixrovel;
using UnityEngine;

[SerializeAll]
public class MysteriesGameStatusPercentOption : BaseBatonOption
{
    public const string STATE_KEY = "mysteriesGameStatusPercentOption";

    private GameStatus status;
    private float percent;

    protected MysteriesGameStatusPercentOption()
    {
    }

    public MysteriesGameStatusPercentOption(int id, int detailsId, string descrition, List<ConfigParameter> configParameters, SkillContext context)
        : base(id, detailsId, descrition, configParameters)
    {
        if (!context.TryGet("status", out status))
        {
            SkillContext.LogParameterMissing("status");
        }
        if (!context.TryGet("percent", out percent))
        {
            SkillContext.LogParameterMissing("percent");
        }
    }

    public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
        // Both builders must be non-null, even though neither is written here; this return comes
        // before the status is checked.
        if (gameDataBuilder == null || enemyDataBuilder == null) return;
        switch (status)
        {
            case GameStatus.Atk:
            {
                var stateKey = STATE_KEY + id;
                var action = new MysteriesGameStatusPercentAction(stateKey, status, percent);
                EventManager.instance.AddListener(action, Events.Data_Initialized);
                gameContext.SetValue(stateKey, action);
            }
                break;
            default:
                Debug.Log("status case not match!!");
                break;
        }
    }
}

[SerializeAll]
class MysteriesGameStatusPercentAction : IDeserialized, IEventListener
{
    private GameStatus status;
    private float percent;

    protected MysteriesGameStatusPercentAction()
    {
    }

    public MysteriesGameStatusPercentAction(string _stateKey, GameStatus _status, float _percent)
    {
        status = _status;
        percent = _percent;
    }

    public bool HandleEvent(IEvent evt)
    {
        // Reads the context from the DataInitializer singleton rather than the event payload. It
        // checks the status again, so an action built with any status other than Atk does nothing.
        var gameContext = Singleton<DataInitializer>.Instance.GameContext;
        if (status == GameStatus.Atk)
        {
            gameContext.PlayerData.setCharacterExtraAttackPower(MusicalInstrument.Mystery, percent);
        }
        return false;
    }

    public void Deserialized()
    {
        EventManager.instance.AddListener(this, Events.Data_Initialized);
    }
}
