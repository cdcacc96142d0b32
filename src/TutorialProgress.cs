/**
 * Records the tutorial stage as passed when the game is over.
 */
public class TutorialProgress : BaseMonoBehaviour, IEventListener
{
    public TutorialTracker.Tutorial stage;

    void Start()
    {
        EventManager.instance.AddListener(this, Events.GameOver);
    }

    /// <summary>
    /// The stage is marked passed on every GameOver event, since evt is never inspected.
    /// </summary>
    public bool HandleEvent(IEvent evt)
    {
        TutorialTracker.Passed(stage);
        return false;
    }
}
