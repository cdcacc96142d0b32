/*
 * Builds unlockable events from two encrypted files. The first maps each event id to the stage
 * that unlocks it; the second lists 3-field stage rows whose third column is the event id.
 * Factories turn each stage row into EventDetails and EventStage objects, and the stages collect
 * under their event. Each event's stages are then sorted by Sequence, and an event with exactly
 * one stage is marked as a leaf. FindAllUnlocked asks the stage repository which unlock stages are
 * passed and returns those events, ordered by descending global sequence of their unlock stage.
 */
using System.Collections.Generic;

public class FlatFileUnlockableEventRepository : UnlockableEventRepository
{
	public const string EVENT_DETAILS_FILENAME = "GGcN4enSQ8";
	public const string EVENT_STAGE_DETAILS_FILENAME = "8V51pV1woY";

	/// <summary>
	/// Event id to the id of the stage whose passing unlocks that event; a repeated event id keeps
	/// the last row.
	/// </summary>
	private Dictionary<int, int> unlockStages;
	private Dictionary<int, EventDetails> data;

	public FlatFileUnlockableEventRepository (EventDetailsFactory eventDetailsFactory, 
		EventStageFactory eventStageFactory)
	{
		string filepath = Keys.GetPathFilePath (EVENT_DETAILS_FILENAME);
		FieldSet[] rawData = Player.ParseEncryptedFile (filepath, 2, '|');
		unlockStages = new Dictionary<int, int> (rawData.Length);
		for (int i = 0; i < rawData.Length; i++) {
			unlockStages [rawData [i].GetInt (0)] = rawData [i].GetInt (1);
		}

		filepath = Keys.GetPathFilePath (EVENT_STAGE_DETAILS_FILENAME);
		rawData = Player.ParseEncryptedFile (filepath, 3, '|');
		data = new Dictionary<int, EventDetails> (unlockStages.Count);
		for (int i = 0; i < rawData.Length; i++) 
		{
			FieldSet fieldSet = rawData [i];
			// When the factory returns null, the stage row is dropped.
			EventDetails eventDetails = eventDetailsFactory.Get (fieldSet.GetInt (2), 0L);
			if (eventDetails != null)
			{
				EventStage eventStage = eventStageFactory.Get (fieldSet.GetInt (0), fieldSet.GetInt (1), 
					StageType.UnlockableEvent, eventDetails);
				// Stages is created on first use, and data keeps the last object the factory
				// returned for each event id.
				if (eventDetails.Stages == null) {
					eventDetails.Stages = new List<EventStage> ();
				}
				eventDetails.Stages.Add (eventStage);
				data [eventDetails.Id] = eventDetails;
			}
		}

		foreach (EventDetails eventDetails in data.Values) {
			// Ascending by Sequence, so sequences 3,1,2 become 1,2,3.
			eventDetails.Stages.Sort ((EventStage x, EventStage y) => {
				return x.Sequence - y.Sequence;
			});
			eventDetails.IsLeaf = eventDetails.Stages.Count == 1;
		}
	}

	public List<EventDetails> FindAllUnlocked (StageRepository stageRepository)
	{
		List<EventDetails> ret = new List<EventDetails> ();
		// Unlock entries whose stage is unknown or not yet passed are skipped.
		foreach (int unlockStage in unlockStages.Keys) {
			Stage stage = stageRepository.FindById (unlockStages[unlockStage]);
			if (stage != null && stageRepository.IsPassed(stage)) {
				// Unlock entries that have no event with stages in data are skipped.
				EventDetails eventDetails;
				if (data.TryGetValue (unlockStage, out eventDetails)) {
					ret.Add (eventDetails);
				}
			}
		}

		// The sort is descending by the unlock stage's GlobalSequence, so unlock stages at 3 and 7
		// put the event at 7 first. Pairs where either stage is missing compare as equal.
		ret.Sort((EventDetails x, EventDetails y) => {
			if (x != y)
			{
				Stage xStage = stageRepository.FindById (unlockStages[x.Id]);
				Stage yStage = stageRepository.FindById (unlockStages[y.Id]);
				if (xStage != null && yStage != null)
				{
					return yStage.GlobalSequence - xStage.GlobalSequence;
				}
			}
			return 0;
		});

		return ret;
	}

	#region Closeable implementation
	public void Close ()
	{
		this.data.Clear ();
		this.data = null;
		this.unlockStages.Clear ();
		this.unlockStages = null;
	}
	#endregion
}
