/*
 * Loads chapters and stages from delimited data files once, at construction, and then answers
 * stage-progress queries from memory. InitChapters must run before InitStages, because every stage
 * row looks up its chapter by id. InitStages builds a region → chapter sequence → stage sequence
 * index. It then reads a region ordering per chapter and uses it to number the stages into one
 * global sequence. The query methods compare those global sequences with the stage reached in
 * Player.Instance.UserProgress to decide what is unlocked, passed or new.
 */
using System.Collections.Generic;

public class FlatFileStageRepository : StageRepository {
    public const string chapterDetailsFilename = "P3cjv7ISGr0VP7";
    public const string regionSequenceFilename = "5XERUTlqxQjZrf";
    public const string stageDetailsFilename = "cNDWJTbxL1wrLU";

    private Dictionary<int, Chapter> chapters;
    /// <summary>
    /// Nested as region, then chapter Sequence, then stage Sequence; the sorted inner lists give
    /// ascending iteration at each level.
    /// </summary>
    private Dictionary<Region, SortedList<int, SortedList<int, Stage>>> index;
    private Dictionary<int, Stage> stages;
    /// <summary>
    /// Keyed by GlobalSequence starting at 1, so iterating it walks the stages in play order.
    /// </summary>
    private SortedList<int, Stage> stageSequences;

    public FlatFileStageRepository() {
        this.InitChapters();
        this.InitStages();
    }

    private void InitChapters() {
        string chapterDetailsFilePath = Keys.GetPathFilePath(chapterDetailsFilename);

        // Each row has three fields: the id, a fallback name, and a value passed as the Chapter
        // constructor's third argument.
        FieldSet[] fieldSets = Player.ParseEncryptedFile(chapterDetailsFilePath, 3, '|');
        // The localize map is looked up by the file name constant, not the resolved path, and is
        // keyed by id; an entry there overrides the row's name.
        Dictionary<int, string> localizeMap = Player.ParseLocalizeFile(chapterDetailsFilename, '|');

        chapters = new Dictionary<int, Chapter>(fieldSets.Length);
        for (int i = 0; i < fieldSets.Length; i++) {
            int id = fieldSets[i].GetInt(0);
            string name;
            if (!localizeMap.TryGetValue(id, out name)) {
                name = fieldSets[i].GetString(1);
            }
            // Indexer assignment means a repeated chapter id keeps the later row instead of
            // throwing.
            chapters[id] = new Chapter(id, name, fieldSets[i].GetInt(2), null);
        }
    }

    private void InitStages() {
        string stageDetailsFilePath = Keys.GetPathFilePath(stageDetailsFilename);

        FieldSet[] fieldSets = Player.ParseEncryptedFile(stageDetailsFilePath, 10, '|');

        stages = new Dictionary<int, Stage>(fieldSets.Length);
        index = new Dictionary<Region, SortedList<int, SortedList<int, Stage>>>(5);
        Dictionary<int, string> localizeMap = Player.ParseLocalizeFile(stageDetailsFilename, '|');
        for (int i = 0; i < fieldSets.Length; i++) {
            // Field 4 is cast straight to Region with no range check.
            Region region = (Region) fieldSets[i].GetInt(4);
            ExcludeType excludeType = ExcludeType.None;
            // Field 6 is optional; an empty value leaves ExcludeType.None.
            if (!string.IsNullOrEmpty(fieldSets[i].GetString(6))) {
                excludeType = fieldSets[i].GetString(6).Parse<ExcludeType>();
            }

            int id = fieldSets[i].GetInt(0);
            string name;
            if (!localizeMap.TryGetValue(id, out name)) {
                name = fieldSets[i].GetString(1);
            }

            int chapterId = fieldSets[i].GetInt(5);
            // Throws KeyNotFoundException when field 5 names a chapter that InitChapters did not
            // load.
            Chapter chapter = chapters[chapterId];
            Stage tempStage = new Stage(id, name, fieldSets[i].GetInt(2), fieldSets[i].GetInt(3), chapter, excludeType, fieldSets[i].GetInt(7), fieldSets[i].GetString(8), region, fieldSets[i].GetInt(9));
            // Add throws on a duplicate stage id.
            stages.Add(tempStage.Id, tempStage);

            if (!index.ContainsKey(region)) {
                index[region] = new SortedList<int, SortedList<int, Stage>>(this.chapters.Count);
            }
            if (!index[region].ContainsKey(chapter.Sequence)) {
                index[region][chapter.Sequence] = new SortedList<int, Stage>();
            }
            // Add throws if two stages share a Sequence within the same region and chapter
            // sequence.
            index[region][chapter.Sequence].Add(tempStage.Sequence, tempStage);
        }

        string regionSequenceFilePath = Keys.GetPathFilePath(regionSequenceFilename);

        // Each row holds a chapter id, a region, and that region's order within the chapter.
        fieldSets = Player.ParseEncryptedFile(regionSequenceFilePath, 3, '|');

        SortedList<int, SortedList<int, Region>> tempMap = new SortedList<int, SortedList<int, Region>>(this.chapters.Count);
        for (int i = 0; i < fieldSets.Length; i++) {
            int chapterId = fieldSets[i].GetInt(0);
            // Rows for unknown chapter ids are skipped rather than failing.
            if (chapters.ContainsKey(chapterId)) {
                Chapter chapter = chapters[chapterId];
                if (!tempMap.ContainsKey(chapter.Sequence)) {
                    tempMap.Add(chapter.Sequence, new SortedList<int, Region>(5));
                }
                tempMap[chapter.Sequence].Add(fieldSets[i].GetInt(2), (Region) fieldSets[i].GetInt(1));
            }
        }

        stageSequences = new SortedList<int, Stage>(this.stages.Count);
        int seq = 0;
        // Numbering walks chapter sequences in ascending order, then each chapter's regions in
        // listed order, then each region's stages by Sequence. Example: chapter sequence 1 lists
        // region A at order 1 and B at order 2, A has two stages and B has one, so A's stages get
        // 1 and 2 and B's stage gets 3. A region and chapter pair missing from the ordering file
        // leaves its stages out of stageSequences with GlobalSequence unset.
        foreach (int chapterSequence in tempMap.Keys)
            foreach (Region region in tempMap[chapterSequence].Values)
                if (index.ContainsKey(region) && index[region].ContainsKey(chapterSequence))
                    foreach (Stage stage in index[region][chapterSequence].Values) {
                        stageSequences[++seq] = stage;
                        stage.GlobalSequence = seq;
                    }
        tempMap.Clear();
    }

    /// <summary>
    /// A null current stage means every stage is included; otherwise a stage qualifies when it
    /// comes at or before the current one.
    /// </summary>
    private bool CheckToIncludeStage(Stage currentStage, Stage stage) {
        if (currentStage == null)
            return true;
        return currentStage.GlobalSequence >= stage.GlobalSequence;
    }

    public bool IsPassed(Stage stage) {
        UserProgress userProgress = Player.Instance.UserProgress;
        // A LastPassedStageId of zero or less means nothing has been passed yet.
        if (userProgress.LastPassedStageId > 0) {
            Stage lastPassedStage = this.FindById(userProgress.LastPassedStageId);
            // An id that FindById does not know logs an error and yields false.
            return lastPassedStage != null && lastPassedStage.GlobalSequence >= stage.GlobalSequence;
        }
        return false;
    }

    public List<Stage> FindStagesByRegionAndChapter(Region region, Chapter chapter) {
        Stage currentStage = this.FindCurrentStage();
        List<Stage> stages = new List<Stage>(5);
        // Throws KeyNotFoundException when the region, or the chapter's sequence within it, has no
        // stages in the index.
        foreach (Stage stage in index[region][chapter.Sequence].Values) {
            if (CheckToIncludeStage(currentStage, stage))
                stages.Add(stage);
        }
        return stages;
    }

    public List<Chapter> FindChaptersByRegion(Region region) {
        Stage stage = this.FindCurrentStage();
        List<Chapter> chapters = new List<Chapter>();
        int currentChapterSequence = stage != null ? stage.Chapter.Sequence : int.MaxValue;
        foreach (int chapterSequence in index[region].Keys) {
            // Keys[0] is the lowest stage sequence, so a chapter is listed once its first stage is
            // reachable.
            int firstStageSequence = index[region][chapterSequence].Keys[0];
            Stage firstStage = index[region][chapterSequence][firstStageSequence];
            if (CheckToIncludeStage(stage, firstStage)) {
                Chapter chapter = firstStage.Chapter;
                // IsNew is written onto the chapter taken from the stage; it is true only for the
                // current stage's chapter in the current stage's region.
                chapter.IsNew = stage != null && stage.Region == region && chapter.Sequence == currentChapterSequence;
                chapters.Add(chapter);
            }
        }
        return chapters;
    }

    public bool IsNew(Region region) {
        Stage stage = this.FindCurrentStage();
        if (stage == null)
            return false;
        return stage.Region == region;
    }

    public bool HasRegion(Region region) {
        Stage stage = FindCurrentStage();
        // With no current stage, every region counts as reached.
        if (stage == null || stage.Region == region) return true;
        int currentGlobalSequence = stage.GlobalSequence;
        // Scans in global order and stops at the first stage not strictly before the current one,
        // so only earlier stages can show that the region was visited.
        foreach (Stage s in stageSequences.Values)
        {
            if (currentGlobalSequence > s.GlobalSequence)
            {
                if (s.Region == region)
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the stage right after the last passed one in global order, or null when the last
    /// passed stage was the final one. When the id is unknown, including 0 for no progress, it
    /// returns the first stage. Example: a last passed GlobalSequence of 4 returns the stage keyed
    /// 5.
    /// </summary>
    public Stage FindCurrentStage() {
        UserProgress userProgress = Player.Instance.UserProgress;
        int lastStageId = userProgress.LastPassedStageId;
        if (stages.ContainsKey(lastStageId)) {
            Stage stage = stages[lastStageId];
            int globalSequence = stage.GlobalSequence;
            foreach (int key in stageSequences.Keys) {
                if (key > globalSequence)
                    return stageSequences[key];
            }
            return null;
        }
        // Values[0] throws if no stage received a global sequence.
        return stageSequences.Values[0];
    }

    public Stage FindById(int id) {
        if (stages.ContainsKey(id))
            return stages[id];
        // Unknown ids are logged and return null instead of throwing.
        UnityEngine.Debug.LogError("stage not found, id:" + id);
        return null;
    }
}
