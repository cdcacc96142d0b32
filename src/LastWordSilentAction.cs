/*
 * A delayed action that ends the silence started by LastWord: after Delay seconds Execute clears
 * the player's silence flag and hides the balloon. The balloon is not saved, so after loading the
 * action recreates it once on Data_Initialized and then stops listening.
 */
using UnityEngine;

[SerializeAll]
internal class LastWordSilentAction : IDeserialized,DelayedAction, IEventListener
{
    float delay;
    string skillName;
    [DoNotSerialize]
    GameObject effect;

    protected LastWordSilentAction() { }

    public LastWordSilentAction(float delay, string skillName, GameObject effect)
    {
        this.delay = delay;
        this.skillName = skillName;
        this.effect = effect;
    }

    #region override object
    /// <summary>
    /// Built from delay and skill name only, so two actions with equal values hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        return Hash.HashObject(Hash.HashValue(17, delay), skillName);
    }
    #endregion

    #region Implementation of DelayedAction

    public float Delay
    {
        get 
        {
            return delay;
        }
    }

    public void Execute(GameContext gameContext)
    {
        gameContext.PlayerData.IsSilence = false;
        effect.SetActive(false);
    }

    #endregion


    #region event
    public void Deserialized()
    {
        EventManager.instance.AddListener(this, Events.Data_Initialized);
    }

    public bool HandleEvent(IEvent evt)
    {
        Events extType = EnumHelper.Parse<Events>(evt.GetName());

        switch (extType)
        {
            case Events.Data_Initialized:
                effect = LastWord.CreateEffect();
                EventManager.instance.DetachListener(this, Events.Data_Initialized);
                break;
        }
        return false;
    }
    #endregion
}
