
/// <summary>
/// Represents a stage within a side story. After deserialization it builds a
/// FlatFileSideStoryStageRepository and copies Name and Chapter from the stage with the same Id.
/// IsCurrentStage looks up the stage recorded for this side story in
/// userProgress.sideStoryProgress. It is true when this stage's GlobalSequence is greater than that
/// stage's, or when the side story has no progress entry. ConfigResource comes from the chapter's
/// side story.
/// </summary>
[SerializeAll]
public class SideStoryStage : BaseStage, IDeserialized {
    protected SideStoryStage() {}

    public SideStoryStage(int id, string name, int sequence, int stamina, Chapter chapter, ExcludeType excludeType, int rounds, int fixedCost) :
        base(id, name, sequence, stamina, chapter, excludeType, rounds, fixedCost) {
    }

    public void Deserialized() {
        SideStoryStageRepository repository = new FlatFileSideStoryStageRepository();
        var stage = repository.FindSideStoryStageById(Id);
        Name = stage.Name;
        Chapter = stage.Chapter;
    }

    public override bool IsCurrentStage(UserProgress userProgress) {
        if (userProgress.sideStoryProgress.ContainsKey(Chapter.SideStory.Id)) {
            var currentStage = DynamicSingleton<DataManager>.Instance.FindSideStoryStageById(userProgress.sideStoryProgress[Chapter.SideStory.Id]);
            return GlobalSequence > currentStage.GlobalSequence;
        } else {
            return true;
        }
    }

    public int GlobalSequence { get; set; }

    public override string ConfigResource {
        get {
            return Chapter.SideStory.ConfigResource;
        }
    }

    public override StageType StageType {
        get {
            return StageType.SideStory;
        }
    }
}
