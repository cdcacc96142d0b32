/*
 * Singleton holding quest item sets; each set has an id, a key name and description, and its quest
 * items.
 */
using System;
using SimpleJSON;

public class QuestItemManager : DynamicSingleton<QuestItemManager> {
    public QuestItemSet[] questItemSets;
}

[Serializable]
public class QuestItemSet {
    public int setId;
    public string keyName;
    public string keyDescription;
    public QuestItem[] questItems;
}

[Serializable]
public class QuestItem {
    public int id;
    public string imageName;
}
