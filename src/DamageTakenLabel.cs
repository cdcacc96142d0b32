/*
 * Shows the amount from player damage and death events in the label. It replays the scale tween
 * from its start and hides the label once the tween finishes.
 */
using UnityEngine;

public class DamageTakenLabel : BaseMonoBehaviour, IEventListener {
    private TweenScale tweenScale;
    private UILabel label;

    void Start() {
        tweenScale = GetComponent<TweenScale>();
        label = GetComponent<UILabel>();
        EventManager.instance.AddListener(this, Events.Player_Death);
        EventManager.instance.AddListener(this, Events.Player_TakeDamage);
    }

    public bool HandleEvent(IEvent evt) {
        // Both subscribed events must carry a Damage payload, which is converted to int here; a
        // payload of any other type makes this cast throw.
        int actualDamage = (int) (Damage) evt.GetData();
        label.text = actualDamage.ToString();
        label.enabled = true;
        tweenScale.ResetToBeginning();
        tweenScale.PlayForward();
        tweenScale.SetOnFinished(() => label.enabled = false);
        return false;
    }
}
