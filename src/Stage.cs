/*
 * Main-line stage that adds a region, a config resource name and a GlobalSequence, which
 * FlatFileStageRepository assigns when it orders stages.
 */
using UnityEngine;

[SerializeAll]
public class Stage : BaseStage, IDeserialized {
    private Region mRegion;
    private string mConfigResource;

    protected Stage() {}

    public Stage(int id, string name, int sequence, int stamina, Chapter chapter, ExcludeType excludeType, int rounds, string configResource, Region region, int fixedCost)
        : base(id, name, sequence, stamina, chapter, excludeType, rounds, fixedCost) {
            mRegion = region;
            mConfigResource = configResource;
    }

    /// <summary>
    /// Each call constructs a FlatFileStageRepository, which parses the chapter, stage and region
    /// files again, to restore Name and Chapter by Id.
    /// </summary>
    public void Deserialized() {
        StageRepository repository = new FlatFileStageRepository();
        var stage = repository.FindById(Id);
        Name = stage.Name;
        Chapter = stage.Chapter;
    }

    /// <summary>
    /// True for every stage after the last passed one, not just the next: with a last passed
    /// sequence of 4, stages 5, 6 and onward all return true.
    /// </summary>
    public override bool IsCurrentStage(UserProgress userProgress) {
        return userProgress.LastPassedStageGlobalSequence < GlobalSequence;
    }

    public override string ConfigResource {
        get {
            return mConfigResource;
        }
    }

    public int GlobalSequence { get; set; }

    public Region Region {
        get {
            return mRegion;
        }
    }

    public override StageType StageType {
        get {
            return StageType.Normal;
        }
    }
}
