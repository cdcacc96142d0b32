/*
 * Fades a combo graphic in while a combo is running and out when it breaks or the game ends. The
 * graphic starts fully transparent.
 */
using UnityEngine;

public class ToggleComboGraphic : BaseMonoBehaviour, IEventListener {
    public float duration;

    /// <summary>
    /// Remembers the last fade direction so repeated combo events start no new tween. For example,
    /// combos 1, 2, 3 fade in once, and a later break to 0 fades out once.
    /// </summary>
    private bool on;
    private GameObject cachedGameObject;

    private void Awake() {
        cachedGameObject = gameObject;
        UIWidget widget = GetComponent<UIWidget>();
        widget.alpha = 0;
        EventManager.instance.AddListener(this, Events.Combo);
        EventManager.instance.AddListener(this, Events.Combo_Broken);
        EventManager.instance.AddListener(this, Events.GameOver);
    }

    public bool HandleEvent(IEvent evt) {
        Events e = EnumHelper.Parse<Events>(evt.GetName());
        switch (e) {
            case Events.GameOver:
                on = false;
                // Fades out whatever the flag says.
                TweenAlpha.Begin(gameObject, duration, 0.0F);
                break;
            case Events.Combo:
            case Events.Combo_Broken:
            int combo = (int)evt.GetData(); 
            if (combo > 0) {
                if (!on) {
                    on = true;
                    TweenAlpha.Begin(cachedGameObject, duration, 1.0F);
                }
            } else {
                if (on) {
                    on = false;
                    TweenAlpha.Begin(cachedGameObject, duration, 0.0F);
                }
            }
            break;
        }

        return false;
    }
}
