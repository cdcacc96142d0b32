/*
 * Holds event header data. The id, end time, config resource, leaf flag and unlock stage are
 * serialized, while the name, description and stages are not. After deserialization, the name and
 * description are fetched again from the event details factory by id and end time, and Refresh
 * repeats that lookup on demand. Stages must be assigned through the setter before IsNew can
 * report anything.
 */
using UnityEngine;
using System.Collections.Generic;

[SerializeAll]
public class EventDetails : IDeserialized
{
    private int id;

    [DoNotSerialize]
    private string name;

    [DoNotSerialize]
    private string description;

    private long endTime;
    private string configResource;
    
    [DoNotSerialize]
    private List<EventStage> stages;

    private bool isLeaf;
    private int unlockStage;

    protected EventDetails() { }

    public EventDetails(int id, string name, string configResource, long endTime, string description = null)
    {
        this.id = id;
        this.name = name;
        this.configResource = configResource;
        this.endTime = endTime;
        this.description = description;
    }

    public void Deserialized()
    {
        // The factory builds a separate EventDetails from id and endTime; only its name and
        // description are copied, and the rest of this object stays as deserialized.
        EventDetails eventDetails = EventDetailsFactoryFactory.Get().Get(id, endTime);
        name = eventDetails.Name;
        description = eventDetails.Description;
    }

    public void Refresh()
    {
        EventDetails eventDetails = EventDetailsFactoryFactory.Get().Get(id, endTime);
        name = eventDetails.Name;
        description = eventDetails.Description;
    }

    public bool IsNew(UserProgress userProgress)
    {
        // When no stages are assigned, or none is current for the given progress, the event is not
        // new.
        if (stages != null)
        {
            for (int i = 0; i < stages.Count; i++)
            {
                if (stages[i].IsCurrentStage(userProgress)) {
                    return true;
                }
            }
        }
        return false;
    }

    public string Description
    {
        get { return description; }
    }

    public bool IsLeaf
    {
        get { return isLeaf; }
        set { isLeaf = value; }
    }

    public List<EventStage> Stages
    {
        get { return stages; }
        set { stages = value; }
    }

    public string ConfigResource
    {
        get { return configResource; }
    }

    public long EndTime
    {
        get { return endTime; }
    }

    public string Name
    {
        get { return name; }
    }

    public int Id
    {
        get { return id; }
    }

    public bool IsCompleted
    {
        get;
        set;
    }
}
