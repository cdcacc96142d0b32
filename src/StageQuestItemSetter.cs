/*
 * Singleton listing, for each chapter, region and stage sequence, which quest items appear, each
 * named by a set id and an item id.
 */
using System;

public class StageQuestItemSetter : DynamicSingleton<StageQuestItemSetter> {
    public StageQuestItem[] stageQuestItems;
}

[Serializable]
public class StageQuestItem {
    public int chapterId;
    public Region region;
    public int stageSequence;
    public QuestItemSetId[] items;
} 

[Serializable]
public class QuestItemSetId {
    public int setId;
    public int itemId;
}
