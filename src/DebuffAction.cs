/*
 * Queues ClearAllDebuff on every execution and, on the first cast, shows an effect that lasts
 * until the player's next move. The GameContext entry under KEY marks the running effect, and
 * while it exists further casts only re-enable the stored action's effect on the Overlay_UI_Effect
 * layer. Once the controller is Idle, OnMoved is hooked: it hides the effect, removes KEY and
 * unhooks itself. After a restore, GameStart re-creates the effect and the move hook if the action
 * was still active.
 */
using System.Collections;
using UnityEngine;
using Ixrovel.SymphonicPuzzle;

[SerializeAll]
public class DebuffAction : IDeserialized, CharacterAction, SkillCharacterAction, IEventListener
{
    const string KEY = "DebuffAndFreeze";

    private bool isShowEffect;
    private bool isSkillActive;
    /// <summary>
    /// These fields are not serialized. On GameStart the effect is re-created from DebuffAndFreeze.
    /// </summary>
    [DoNotSerialize] private CharacterSkill skill;
    [DoNotSerialize] private GameObject effect;

    protected DebuffAction() { }

    public DebuffAction(CharacterSkill skill, bool isShowEffect = true)
    {
        this.skill = skill;
        this.isShowEffect = isShowEffect;
    }

    public void Execute(Vector3 combinedPosition)
    {
        GameContext gameContext = Singleton<DataInitializer>.Instance.GameContext;
        EventManager.instance.QueueEvent(new BaseEvent(Events.ClearAllDebuff));
        if (!gameContext.ContainsKey(KEY))
        {
            // With isShowEffect false, nothing is stored under KEY and no hook is made. Only the
            // event is queued.
            if (isShowEffect)
            {
                Singleton<DataInitializer>.Instance.StartCoroutine(WaitUntilIdleStateAndRegisterOnMove());
                gameContext.SetValue(KEY, this);
                effect = DebuffAndFreeze.CreateEffect();

                isSkillActive = true;
            }
        }
        else
        {
            DebuffAction action = gameContext.GetValue<DebuffAction>(KEY, this);
            // Turning the object off and on again re-enables it, so its enable-time behaviour runs
            // once more.
            action.effect.SetActive(false);
            action.effect.SetActive(true);
            NGUITools.SetLayer(action.effect, LayerMask.NameToLayer("Overlay_UI_Effect"));
        }
    }

    private IEnumerator WaitUntilIdleStateAndRegisterOnMove()
    {
        while (!GameController.Instance.currentState.Equals(GameController.State.Idle))
        {
            yield return null;
        }
        Singleton<DataInitializer>.Instance.GameContext.GameData.OnMovedListeners += OnMoved;
    }

    private void OnMoved(GameData.Movable movable, int index, int units, GameData gameData)
    {
        isSkillActive = false;


        if (isShowEffect) effect.SetActive(false);

        Singleton<DataInitializer>.Instance.GameContext.Remove(KEY);
        Singleton<DataInitializer>.Instance.GameContext.GameData.OnMovedListeners -= OnMoved;
    }

    public void Deserialized()
    {
        EventManager.instance.AddListener(this, Events.GameStart);
    }

    public bool HandleEvent(IEvent evt)
    {
        Events eventName = EnumHelper.Parse<Events>(evt.GetName());
        switch (eventName)
        {
            case Events.GameStart:
                // For game restart
                if (isSkillActive && isShowEffect)
                {
                    Singleton<DataInitializer>.Instance.StartCoroutine(WaitUntilIdleStateAndRegisterOnMove());
                    effect = DebuffAndFreeze.CreateEffect();
                }

                // GameStart is detached after the first one, whether or not anything was restored.
                EventManager.instance.DetachListener(this, Events.GameStart);
                break;
        }
        return false;
    }

    public CharacterSkill Skill
    {
        get { return skill; }
    }
}
