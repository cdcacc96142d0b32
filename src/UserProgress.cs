/*
 * Tracks a player's progress: per-id counters for side stories and for daily, unlockable and
 * season events, a set of completed one-time events, the last passed stage, and a hash string.
 * ToJSON and FromJSON convert it to and from JSON text. Dictionaries are written as objects keyed
 * by the int id as text, and the set as an array. Keys absent from the input leave the
 * constructor's empty collections or zero stage values in place.
 */
using SimpleJSON;
using System.Collections.Generic;

public class UserProgress {

    // 支线剧情进度
    public Dictionary<int, int> sideStoryProgress;
    // 每日副本局部进度
    public Dictionary<int, int> dailyEventProgress;
    // 永久副本局部进度
    public Dictionary<int, int> unlockableEventProgress;
    // 赛季副本局部进度
    public Dictionary<int, int> seasonEventProgress;
    // 唯一ID的副本是否已完成
    public HashSet<int> oneTimeEventCompleted;

    /// <summary>
    /// Set only through LastPassedStage or FromJSON; 0 means nothing has been recorded.
    /// </summary>
    private int lastPassedStageId;
    private int lastPassedStageGlobalSequence;

    // UserProgress 与真实用户是否一致的验证字段
    public string hash;

    public UserProgress() {
        sideStoryProgress = new Dictionary<int, int>(0);
        dailyEventProgress = new Dictionary<int, int>(0);
        unlockableEventProgress = new Dictionary<int, int>(0);
        seasonEventProgress = new Dictionary<int, int>(0);
        oneTimeEventCompleted = new HashSet<int>();
    }

    /// <summary>
    /// Write-only; a null stage is ignored, which keeps the previous id and sequence.
    /// </summary>
    public Stage LastPassedStage {
        set {
            if (value != null) {
                this.lastPassedStageId = value.Id;
                this.lastPassedStageGlobalSequence = value.GlobalSequence;
            }
        }
    }

    public int LastPassedStageId {
        get {
            return this.lastPassedStageId;
        }
    }

    public int LastPassedStageGlobalSequence {
        get {
            return this.lastPassedStageGlobalSequence;
        }
    }

    public string ToJSON() {

        JSONClass json = new JSONClass();

        // Zero or negative values are left out, and FromJSON then leaves the field at 0, so such
        // values come back as 0.
        if (lastPassedStageId > 0) {
            json["lastPassedStageId"].AsInt = this.lastPassedStageId;
        }

        if(this.lastPassedStageGlobalSequence > 0) {
            json["lastPassedStageGlobalSequence"].AsInt = this.lastPassedStageGlobalSequence;
        }

        if (this.sideStoryProgress != null) {
            json.Add("sideStoryProgress", CreateFromDictionary(this.sideStoryProgress));
        }

        if (this.dailyEventProgress != null) {
            json.Add("dailyEventProgress", CreateFromDictionary(this.dailyEventProgress));
        }

        if (this.unlockableEventProgress != null) {
            json.Add("unlockableEventProgress", CreateFromDictionary(this.unlockableEventProgress));
        }

        if (this.seasonEventProgress != null) {
            json.Add("seasonEventProgress", CreateFromDictionary(this.seasonEventProgress));
        }

        if (this.oneTimeEventCompleted != null) {
            json.Add("oneTimeEventCompleted", CreateFromSet(this.oneTimeEventCompleted));
        }


        // A null hash is left out, and FromJSON keeps hash null when the key is absent.
        if (this.hash != null) {
            json["hash"] = this.hash;
        }

        return json.ToString();
    }

    public static UserProgress FromJSON(string json) {
        return FromJSON(JSON.Parse(json));
    }

    public static UserProgress FromJSON(JSONNode node) {

        UserProgress userProgress = new UserProgress();

        // The null comparison is true for absent keys in SimpleJSON, so each field keeps its
        // constructor default when its key is missing.
        if (node["lastPassedStageId"] != null) {
            userProgress.lastPassedStageId = node["lastPassedStageId"].AsInt;
        }

        if(node["lastPassedStageGlobalSequence"] != null) {
            userProgress.lastPassedStageGlobalSequence = node["lastPassedStageGlobalSequence"].AsInt;
        }

        if (node["sideStoryProgress"] != null) {
            userProgress.sideStoryProgress = CreateDictionaryFromJSON(node["sideStoryProgress"]);
        }

        if (node["dailyEventProgress"] != null) {
            userProgress.dailyEventProgress = CreateDictionaryFromJSON(node["dailyEventProgress"]);
        }

        if (node["unlockableEventProgress"] != null) {
            userProgress.unlockableEventProgress = CreateDictionaryFromJSON(node["unlockableEventProgress"]);
        }

        if (node["seasonEventProgress"] != null) {
            userProgress.seasonEventProgress = CreateDictionaryFromJSON(node["seasonEventProgress"]);
        }

        if (node["oneTimeEventCompleted"] != null) {
            userProgress.oneTimeEventCompleted = CreateSetFromJSON(node["oneTimeEventCompleted"].AsArray);
        }

        if (node["hash"] != null) {
            userProgress.hash = node["hash"];
        }

        return userProgress;
    }


    /// <summary>
    /// Writes each entry as a property named by the key's decimal text; for example, key 3 with
    /// value 5 becomes the property "3" with value 5.
    /// </summary>
    private static JSONNode CreateFromDictionary(Dictionary<int, int> dict) {
        JSONClass jsonClass = new JSONClass();
        int index = 1;
        foreach (int key in dict.Keys) {
            jsonClass.Add(key.ToString(), new JSONData(dict[key]));
            index++;
        }
        return jsonClass;
    }

    private static JSONArray CreateFromSet(HashSet<int> set) {
        JSONArray array = new JSONArray();
        foreach (int i in set) {
            array.Add(new JSONData(i));
        }
        return array;
    }

    /// <summary>
    /// Reverses CreateFromDictionary. The node must be a JSON object. Each property name is parsed
    /// with int.Parse, which throws FormatException on a non-numeric name, and each value is read
    /// with AsInt.
    /// </summary>
    private static Dictionary<int, int> CreateDictionaryFromJSON(JSONNode node) {
        JSONClass jsonClass = node as JSONClass;
        Dictionary<int, int> dict = new Dictionary<int, int>(node.Count);
        foreach (KeyValuePair<string, JSONNode> value in jsonClass) {
            dict[int.Parse(value.Key)] = value.Value.AsInt;
        }
        return dict;
    }

    /// <summary>
    /// Duplicate ids in the array collapse into one set entry, and a non-numeric entry reads as 0
    /// through AsInt.
    /// </summary>
    private static HashSet<int> CreateSetFromJSON(JSONArray array) {
        HashSet<int> set = new HashSet<int>();
        foreach (JSONNode node in array) {
            set.Add(node.AsInt);
        }
        return set;
    }
}
