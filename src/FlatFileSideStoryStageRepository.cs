/*
 * Builds side stories, chapters and stages from three encrypted pipe-separated files in that
 * order, since each chapter row looks up its side story and each stage row looks up its chapter by
 * id. A localize map entry for the row id gives the name, else field 1 does. Each side story's
 * stages are then numbered 1, 2, 3 and so on across its chapters and kept in a SortedList by that
 * global sequence. The queries compare this numbering with the player's side story progress to
 * find the next stage, hide chapters and stages past it, and set IsNew flags on the shared
 * objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FlatFileSideStoryStageRepository : SideStoryStageRepository
{
    public const string sideStoryDetailsFilename = "4RK0Nz018I";
    public const string chapterDetailsFilename = "v5vxZo5WJ3";
    public const string sideStoryStageDetailsFilename = "GUz6Ki66af";

    private Dictionary<int, Chapter> chapters;
    private Dictionary<int, SideStory> sideStories;
    private Dictionary<int, SideStoryStage> stages;
    private Dictionary<int, SortedList<int, SideStoryStage>> stageSequences;

    

    public FlatFileSideStoryStageRepository() {
        string path = Keys.GetPathFilePath(sideStoryDetailsFilename);
        
        // Fields 0, 1 and 2 of each row give the id, the fallback name and the third SideStory
        // argument.
        FieldSet[] fieldSets = Player.ParseEncryptedFile(path, 3, '|');
        sideStories = new Dictionary<int, SideStory>(fieldSets.Length);
        Dictionary<int, string> localizeMap = Player.ParseLocalizeFile(sideStoryDetailsFilename, '|');
        for (int i = 0; i < fieldSets.Length; i++) {
            int sideStoryId = fieldSets[i].GetInt(0);
            string nameAtIndex1;
            if (!localizeMap.TryGetValue(sideStoryId, out nameAtIndex1)) {
                nameAtIndex1 = fieldSets[i].GetString(1);
            }
            SideStory sideStory = new SideStory(sideStoryId, nameAtIndex1, fieldSets[i].GetString(2));
            sideStories[sideStory.Id] = sideStory;
        }

        // Side stories have to be loaded first: field 3 of a chapter row is looked up in
        // sideStories, and an unknown id throws KeyNotFoundException.
        path = Keys.GetPathFilePath(chapterDetailsFilename);
        fieldSets = Player.ParseEncryptedFile(path, 4, '|');
        chapters = new Dictionary<int, Chapter>(fieldSets.Length);
        localizeMap = Player.ParseLocalizeFile(chapterDetailsFilename, '|');
        for (int i = 0; i < fieldSets.Length; i++) {
            int chapterId = fieldSets[i].GetInt(0);
            string nameAtIndex1;
            if (!localizeMap.TryGetValue(chapterId, out nameAtIndex1)) {
                nameAtIndex1 = fieldSets[i].GetString(1);
            }
            Chapter chapter = new Chapter(chapterId,
                                          nameAtIndex1,
                                          fieldSets[i].GetInt(2),
                                          sideStories[fieldSets[i].GetInt(3)]);
            chapters[chapter.Id] = chapter;
        }

        path = Keys.GetPathFilePath(sideStoryStageDetailsFilename);
        // Stage fields are: 0 id, 1 fallback name, 2 sequence in chapter, 3 stamina, 4 chapter id
        // (which must already be in chapters), 5 optional exclude type name, 6 rounds and 7 fixed
        // cost.
        fieldSets = Player.ParseEncryptedFile(path, 8, '|');
        stages = new Dictionary<int, SideStoryStage>(fieldSets.Length);
        localizeMap = Player.ParseLocalizeFile(sideStoryStageDetailsFilename, '|');
        for (int i = 0; i < fieldSets.Length; i++) {
            // An empty field 5 leaves ExcludeType.None; any other text is parsed as an ExcludeType
            // name.
            ExcludeType excludeType = ExcludeType.None;
            string et = fieldSets[i].GetString(5);
            if (!String.IsNullOrEmpty(et)) {
                excludeType = EnumHelper.Parse<ExcludeType>(et);
            }

            int stageId = fieldSets[i].GetInt(0);
            string nameAtIndex1;
            if (!localizeMap.TryGetValue(stageId, out nameAtIndex1)) {
                nameAtIndex1 = fieldSets[i].GetString(1);
            }
            SideStoryStage stage = new SideStoryStage(id: stageId,
                                                      name: nameAtIndex1,
                                                      sequence: fieldSets[i].GetInt(2),
                                                      stamina: fieldSets[i].GetInt(3),
                                                      chapter: chapters[fieldSets[i].GetInt(4)],
                                                      excludeType: excludeType,
                                                      rounds: fieldSets[i].GetInt(6),
                                                      fixedCost: fieldSets[i].GetInt(7));
            // Add, unlike the indexer writes above, throws ArgumentException on a repeated stage
            // id.
            stages.Add(stage.Id, stage);
        }

        // A side story with no stages gets no entry here, and FindCurrentStage then returns null
        // for it.
        stageSequences = new Dictionary<int, SortedList<int, SideStoryStage>>(sideStories.Count);
        foreach (SideStory sideStory in sideStories.Values) {

            List<SideStoryStage> stagesOfSubject = new List<SideStoryStage>(stages.Values).FindAll(o => o.Chapter.SideStory.Id == sideStory.Id);
            if (stagesOfSubject.Count > 0) {
                stageSequences[sideStory.Id] = new SortedList<int, SideStoryStage>(stagesOfSubject.Count);
                // The key is chapter sequence times 100 plus stage sequence, which keeps chapter
                // order while stage sequences stay under 100; e.g. chapter 1 stage 15 gives 115
                // and sorts before chapter 2 stage 3, which gives 203.
                stagesOfSubject.Sort(
                    (x, y)
                        => x.Chapter.Sequence * 100 + x.Sequence -
                           (y.Chapter.Sequence * 100 + y.Sequence));
                for (int i = 0; i < stagesOfSubject.Count; i++) {
                    // GlobalSequence is written onto the same stage objects held in stages, so
                    // lookups by id see the numbering too.
                    stagesOfSubject[i].GlobalSequence = i + 1;
                    stageSequences[sideStory.Id].Add(stagesOfSubject[i].GlobalSequence, stagesOfSubject[i]);
                }
            }

        }
    }

    /// <summary>
    /// Throws KeyNotFoundException for an unknown id.
    /// </summary>
    public SideStoryStage FindSideStoryStageById(int id) {
        return stages[id];
    }

    /// <summary>
    /// A side story is flagged new while the player still has a next stage in it, including one
    /// that was never started; the flag stays on the shared object until the next call.
    /// </summary>
    public List<SideStory> FindAllSideStories() {
        List<SideStory> sideStoriesForDisplay = new List<SideStory>(sideStories.Values);
        foreach (var sideStory in sideStoriesForDisplay) {
            var stage = this.FindCurrentStage(sideStory);
            sideStory.IsNew = stage != null;
        }
        return sideStoriesForDisplay;
    }

    /// <summary>
    /// Lists the side story's chapters up to the one holding the current stage and flags only that
    /// one as new; e.g. a current stage in chapter sequence 3 shows chapters 1 to 3 with 3 flagged.
    /// With no current stage the limit is int.MaxValue, so all chapters show and none is new. The
    /// list is not sorted by Sequence here.
    /// </summary>
    public List<Chapter> FindChaptersBySideStory(SideStory sideStory) {
        List<Chapter> chaptersForDisplay = new List<Chapter>();
        var stage = this.FindCurrentStage(sideStory);
        int sequence = stage != null ? stage.Chapter.Sequence : int.MaxValue;

        foreach (var chapter in chapters.Values) {
            if (chapter.SideStory.Id == sideStory.Id && chapter.Sequence <= sequence) {
                chapter.IsNew = chapter.Sequence == sequence;
                chaptersForDisplay.Add(chapter);
            }
        }
        return chaptersForDisplay;
    }

    public List<SideStoryStage> FindSideStoryStagesByChapter(Chapter chapter) {
        List<SideStoryStage> stagesForDisplay = new List<SideStoryStage>();
        // Caches the current stage per side story, so FindCurrentStage runs once per side story in
        // this call rather than once per stage.
        Dictionary<SideStory, SideStoryStage> currentStagesCached = new Dictionary<SideStory, SideStoryStage>();
        foreach (var stage in stages.Values) {
            if (stage.Chapter.Id == chapter.Id && this.CheckToIncludeStage(stage, currentStagesCached)) {
                stagesForDisplay.Add(stage);
            }
        }
        return stagesForDisplay;
    }

    /// <summary>
    /// A stage is shown when its global sequence is at or before the current stage's; e.g. with
    /// current global sequence 5, stages 1 to 5 are listed and 6 onward are hidden. With no current
    /// stage every stage is shown.
    /// </summary>
    private bool CheckToIncludeStage(SideStoryStage stage, Dictionary<SideStory, SideStoryStage> currentStagesCached) {
        SideStoryStage currentStage;
        if (!currentStagesCached.TryGetValue(stage.Chapter.SideStory, out currentStage)) {
            currentStage = this.FindCurrentStage(stage.Chapter.SideStory);
            currentStagesCached[stage.Chapter.SideStory] = currentStage;
        }
        int sequence = currentStage != null ? currentStage.GlobalSequence : int.MaxValue;
        return stage.GlobalSequence <= sequence;
    }

    /// <summary>
    /// Uses the progress of Player.Instance.
    /// </summary>
    public SideStoryStage FindCurrentStage(SideStory sideStory) {
        return this.FindCurrentStage(sideStory, Player.Instance.UserProgress);
    }


    /// <summary>
    /// Progress maps a side story id to a stage id, and that stage id must be in stages. The method
    /// returns the first stage numbered after it, e.g. recorded global sequence 4 gives stage 5, or
    /// null when none follows. Without a progress entry it returns the side story's first stage, or
    /// null if the side story has none.
    /// </summary>
    private SideStoryStage FindCurrentStage(SideStory sideStory, UserProgress userProgress) {
        Dictionary<int, int> subjectProcess = userProgress.sideStoryProgress;

        if (subjectProcess != null && subjectProcess.ContainsKey(sideStory.Id)) {
            SideStoryStage lastStage = stages[subjectProcess[sideStory.Id]];
            if (stageSequences.ContainsKey(sideStory.Id)) {
                // SortedList values come in ascending key order, so the first larger sequence is
                // the stage right after the recorded one.
                foreach (SideStoryStage stage in stageSequences[sideStory.Id].Values) {
                    if (stage.GlobalSequence > lastStage.GlobalSequence) {
                        return stage;
                    }
                }
            }
            return null;
        }
        if (stageSequences.ContainsKey(sideStory.Id) && stageSequences[sideStory.Id].Count > 0) {
            return stageSequences[sideStory.Id].Values[0];
        }
        return null;
    }
}
