/*
 * Reflects part of the damage an enemy takes back onto the player, and shows an aura on that enemy
 * while the reflection is active. After a load, Deserialized listens for Data_Initialized, and
 * that event subscribes the state to enemy damage, death, appear-animation and silence events.
 * Non-direct damage to the matching enemy id starts a coroutine on the event manager, and that
 * coroutine hits the player half a second later. Unless the state is immune, silence events pause
 * reflection and hide the aura. The enemy's death hides the aura, removes the state's context
 * entry and detaches all five subscriptions.
 */
using System.Collections;

[SerializeAll]
internal class EchoSoundState : IDeserialized, IEventListener {
    /// <summary>
    /// Fraction of each qualifying hit that is sent back to the player.
    /// </summary>
    private float percent;
    /// <summary>
    /// The aura is created, damage is reflected and the state ends only for events where the
    /// current enemy has this id.
    /// </summary>
    private int enemyId;
    /// <summary>
    /// Set and cleared by the silence events. It is serialized, so a saved silence still holds
    /// after a load.
    /// </summary>
    private bool isSkillSilence = false;
    private bool immuneToSilent;
    /// <summary>
    /// Not serialized, so after a load it stays null until the enemy's appear animation finishes
    /// again; every use checks for null first.
    /// </summary>
    [DoNotSerialize]
    internal UnityEngine.GameObject auraEffect;

    protected EchoSoundState() { }

    internal EchoSoundState(float percent, int enemyId, bool immuneToSilent) {
        this.percent = percent;
        this.enemyId = enemyId;
        this.immuneToSilent = immuneToSilent;
    }

    #region ISerializeCallback implementation
    public void Deserialized() {
        EventManagerExtensions.AddListener(EventManager.instance, this, Events.Data_Initialized);
    }
    #endregion

    #region IEventListener implementation
    public bool HandleEvent(IEvent evt) {
        // The event name is parsed back into the Events enum to pick the case.
        Events eventEnum = EnumHelper.Parse<Events>(evt.GetName());
        GameContext gameContext = Singleton<DataInitializer>.Instance.GameContext;

        switch (eventEnum) {
            case Events.Data_Initialized:
                EventManagerExtensions.AddListener(EventManager.instance, this, Events.Enemy_TakeDamage);
                EventManagerExtensions.AddListener(EventManager.instance, this, Events.Enemy_Death);
                EventManagerExtensions.AddListener(EventManager.instance, this, Events.Enemy_Appear_Animation_Finished);
                EventManagerExtensions.AddListener(EventManager.instance, this, Events.SilencePassiveSkillActive);
                EventManagerExtensions.AddListener(EventManager.instance, this, Events.SilencePassiveSkillInActive);
                break;
            case Events.Enemy_Appear_Animation_Finished:
                if (gameContext.EnemyData.Enemy.Id == enemyId) {
                    auraEffect = EchoSound.CreateAuraEffect();
                    // An enemy that appears while silenced still gets its aura, but hidden, so the
                    // inactive event can show it later.
                    if (isSkillSilence) {
                        auraEffect.SetActive(false);
                    }
                }
                break;
            case Events.Enemy_TakeDamage:
                // While silenced, no damage is reflected, even for the matching enemy.
                if (isSkillSilence) {
                    break;
                }
                Damage takenDamage = (Damage)evt.GetData();
                // Damage flagged as direct is not reflected. Example: a hit of value 37 with
                // percent 0.2 gives 7.4, rounded to 7. Mathf.RoundToInt sends exact halves to the
                // even neighbour, so 2.5 gives 2.
                if (gameContext.EnemyData.Enemy.Id == enemyId && !takenDamage.DirectDamage) {
                    float firstTime = 0f;
                    float secondTime = 0.5f;
                    int damage = UnityEngine.Mathf.RoundToInt(takenDamage.Value * percent);

                    EchoSound.CreateEffect();
                    // The coroutine runs on the event manager's component, not on this plain
                    // object. Its timer starts at 0 and fires once it reaches 0.5 seconds.
                    EventManager.instance.StartCoroutine(delayToReturnDamage(firstTime, secondTime, damage));
                }
                break;
            case Events.SilencePassiveSkillActive:
                // An immune state ignores silence entirely and keeps its flag and aura unchanged.
                if (immuneToSilent) {
                    break;
                }
                isSkillSilence = true;
                // disable auraEffect
                if (auraEffect != null) {
                    auraEffect.SetActive(false);
                }
                break;
            case Events.SilencePassiveSkillInActive:
                if (immuneToSilent) {
                    break;
                }
                isSkillSilence = false;
                // enable auraEffect
                if (auraEffect != null) {
                    auraEffect.SetActive(true);
                }
                break;
            case Events.Enemy_Death:
                if (gameContext.EnemyData.Enemy.Id == enemyId) {
                    // disable auraEffect
                    if (auraEffect != null) {
                        auraEffect.SetActive(false);
                    }
                    // Drops this state's entry from the game context, keyed by EchoSound followed
                    // by the enemy id.
                    Singleton<DataInitializer>.Instance.GameContext.Remove("EchoSound" + enemyId.ToString());
                    EventManagerExtensions.DetachListener(EventManager.instance, this, Events.Enemy_TakeDamage);
                    EventManagerExtensions.DetachListener(EventManager.instance, this, Events.Enemy_Death);
                    EventManagerExtensions.DetachListener(EventManager.instance, this, Events.Enemy_Appear_Animation_Finished);
                    EventManagerExtensions.DetachListener(EventManager.instance, this, Events.SilencePassiveSkillActive);
                    EventManagerExtensions.DetachListener(EventManager.instance, this, Events.SilencePassiveSkillInActive);
                }
                break;
        }
        // Returns false for every event.
        return false;
    }
    #endregion

    /// <summary>
    /// Counts delayTimer up by TimeManager.deltaTime each frame until it reaches delayTime, then
    /// deals returnDamage to the player once and ends. The check comes before the increment, so a
    /// timer that starts below delayTime never fires on the first frame.
    /// </summary>
    private IEnumerator delayToReturnDamage(float delayTimer, float delayTime, int returnDamage) {
        while (true) {
            if (delayTimer>=delayTime) {
                // Reflected damage is built with no genre, stone type None and stone level First.
                Damage damage = new Damage(returnDamage, Genre.None, false, 1, true, StoneType.None, StoneLevel.First);
                Singleton<DataInitializer>.Instance.GameContext.PlayerData.TakeDamage(damage);
                delayTimer = 0f;
                break;
            }
            delayTimer += TimeManager.deltaTime;
            yield return null;
        }
    }
}
