/*
 * Label showing the treasure count, refreshed at data initialization and after each enemy death
 * animation.
 */
using UnityEngine;

public class TreasuresCount : BaseMonoBehaviour, IEventListener {
    private UILabel label;

    private void Awake() {
        label = GetComponent<UILabel>();
        EventManager.instance.AddListener(this, Events.Enemy_Death_Animation_Finished);
        EventManager.instance.AddListener(this, Events.Data_Initialized);
    }

    public bool HandleEvent(IEvent evt) {
        // Both events are handled the same way, and the event data is ignored.
        label.text = DataInitializer.Instance.GameContext.Treasures.ToString();
        return false;
    }
}
