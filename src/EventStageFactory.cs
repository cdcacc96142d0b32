/*
 * Contract for building event stages from a JSON node or from an id and sequence.
 */
using UnityEngine;

public interface EventStageFactory
{
    EventStage Get(SimpleJSON.JSONNode node, StageType stageType, EventDetails eventDetails);
    EventStage Get(int id, int sequence, StageType stageType, EventDetails eventDetails);
    void Close();
}
