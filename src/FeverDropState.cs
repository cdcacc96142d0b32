/// <summary>
/// Keeps the fever drop effect alive for one enemy: it replays the effect's particles each time the
/// player takes damage and tears itself down when the enemy dies. FeverDrop registers it for those
/// two events, and Deserialized repeats that registration after a load.
/// </summary>
[SerializeAll]
internal class FeverDropState : IDeserialized, IEventListener {

    /// <summary>
    /// The effect and its particle system are not serialized, so after a load both are null and
    /// player damage replays nothing.
    /// </summary>
    [DoNotSerialize]
    private UnityEngine.GameObject skillEffect;

    [DoNotSerialize]
    private UnityEngine.ParticleSystem particleSystem;

    protected FeverDropState() { }

    public FeverDropState(UnityEngine.GameObject effect) {
        this.skillEffect = effect;
        this.particleSystem = skillEffect.particleSystem;
    }

    #region ISerializedCallback implementation
    public void Deserialized() {
        EventManagerExtensions.AddListener(EventManager.instance, this, Events.Enemy_Death);
        EventManagerExtensions.AddListener(EventManager.instance, this, Events.Player_TakeDamage);
    }
    #endregion

    #region IEventListener implementation
    public bool HandleEvent(IEvent evt) {
        Events eventEnum = EnumHelper.Parse<Events>(evt.GetName());

        switch (eventEnum) {
            case Events.Player_TakeDamage:
                if (skillEffect != null) {
                    // Clearing before Play restarts the burst from empty instead of adding to
                    // particles already alive.
                    particleSystem.Clear();
                    particleSystem.Play();
                }
                break;
            // No enemy id is checked, so any enemy death ends the state.
            case Events.Enemy_Death:
                if (skillEffect != null) {
                    skillEffect.SetActive(false);
                }
                EventManagerExtensions.DetachListener(EventManager.instance, this, Events.Player_TakeDamage);
                // Removing the key lets the next FeverDrop execution create a new state and
                // effect.
                Singleton<DataInitializer>.Instance.GameContext.Remove(FeverDrop.STATE_KEY);
                EventManagerExtensions.DetachListener(EventManager.instance, this, Events.Enemy_Death);
                break;
        }
        return false;
    }

    #endregion
}
