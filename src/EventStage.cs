/*
 * Represents a stage inside an event and implements IStage. Only the name is left out of
 * serialization, and it is reloaded from the event stage factory afterwards. The owning
 * EventDetails is serialized along with the stage and supplies its chapter name and config
 * resource. IsCurrentStage compares the stage's sequence with the user's stored progress for its
 * event type.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

[SerializeAll]
public class EventStage : IDeserialized, IStage
{
    private int id;
    
    [DoNotSerialize]
    private string name;
    
    private int sequence;
    private int rounds;
    private int stamina;
    private StageType stageType;
    private EventDetails eventDetails;
    private ExcludeType excludeType;
    private int fixedCost;

    protected EventStage() { }

    public EventStage(int id, string name, int sequence, int rounds, int stamina, EventDetails eventDetails, StageType stageType, ExcludeType excludeType, int fixedCost)
    {
        this.id = id;
        this.name = name;
        this.sequence = sequence;
        this.rounds = rounds;
        this.stamina = stamina;
        this.stageType = stageType;
        this.eventDetails = eventDetails;
        this.excludeType = excludeType;
        this.fixedCost = fixedCost;
    }

    public void Deserialized()
    {
        EventStage stage = EventStageFactoryFactory.Get().Get(id, sequence, stageType, eventDetails);
        this.name = stage.Name;
    }

    public bool IsCurrentStage(UserProgress userProgress)
    {
        // For the progress-based types, a stage is current when its sequence is past the recorded
        // value: with progress 2 stored for the event, sequence 3 is current and sequences 1 and 2
        // are not.
        switch (stageType)
        {
            case StageType.DailyEvent:
                if (userProgress.dailyEventProgress.ContainsKey(eventDetails.Id)) {
                    return sequence > userProgress.dailyEventProgress[eventDetails.Id];
                }
                // An event with no progress entry falls through to return true, so every one of
                // its stages counts as current.
                break;
            case StageType.SeasonEvent:
                if (userProgress.seasonEventProgress.ContainsKey(eventDetails.Id)) {
                    return sequence > userProgress.seasonEventProgress[eventDetails.Id];
                }
                break;
            case StageType.OneTimeEvent:
                // One-time events skip the sequence check: every stage is current until the
                // event's id appears in the completed set.
                return !userProgress.oneTimeEventCompleted.Contains(eventDetails.Id);
            case StageType.UnlockableEvent:
                if (userProgress.unlockableEventProgress.ContainsKey(eventDetails.Id)) {
                    return sequence > userProgress.unlockableEventProgress[eventDetails.Id];
                }
                break;
            default:
                // Any non-event stage type logs an error and still ends up returning true.
                Debug.LogError("stage type is not the event stage");
                break;
        }
        return true;
    }

    public int FixedCost
    {
        get { return fixedCost; }
    }

    public bool IsFixedCost
    {
        // A fixed cost of zero or below means the stage has no fixed cost.
        get { return fixedCost > 0; }
    }

    public int Sequence
    {
        get { return sequence; }
    }

    public EventDetails EventDetails
    {
        get { return eventDetails; }
    }

    public int Id
    {
        get { return id; }
    }

    public string Name
    {
        get { return name; }
    }

    public int Rounds
    {
        get { return rounds; }
    }

    public int Stamina
    {
        get { return stamina; }
    }

    public string ChapterName
    {
        get { return eventDetails.Name; }
    }

    public string ConfigResource
    {
        get { return eventDetails.ConfigResource; }
    }

    public StageType StageType
    {
        get { return stageType; }
    }

    public ExcludeType ExcludeType
    {
        get { return excludeType; }
    }
}
