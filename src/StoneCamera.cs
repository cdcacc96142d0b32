/*
 * Turns the stone camera off while the game is paused, and off for good at game over.
 */
using UnityEngine;

public class StoneCamera : BaseMonoBehaviour, IEventListener {
    private Camera cachedCamera;

    private void Awake() {
        cachedCamera = camera;

        EventManager.instance.AddListener(this, Events.GamePause);
        EventManager.instance.AddListener(this, Events.GameOver);
    }

    public bool HandleEvent(IEvent evt) {
        Events e = EnumHelper.Parse<Events>(evt.GetName());
        if (e.Equals(Events.GameOver)) {
            cachedCamera.enabled = false;
        } else {
            // GamePause carries a bool: true disables the camera and false enables it again.
            bool on = (bool)evt.GetData();
            cachedCamera.enabled = !on;
        }
        return false;
    }
}
