/*
 * Records what a story message granted the player: the story sequence and message index it belongs
 * to, plus character, phantom key and item ids. The JSON helpers read and write only those five
 * ints, so the Character, PhantomKey and ItemGroup fields are not serialized here. A missing key
 * reads as 0 through SimpleJSON's AsInt.
 */
using System.Collections.Generic;
using SimpleJSON;

public class StoryReward {

    public int storySequence;
    public int messageIndex;
    // 玩家获得的角色ID
    public int characterId;
    public int itemId;
    // 玩家获得的幻影钥匙ID
    public int phantomKeyId;

    public Character character;
    public PhantomKey phantomKey;
    public ItemGroup itemGroup;

    public StoryReward() {
    }

    public static StoryReward FromJSON(string json) {
        JSONNode node = JSON.Parse(json);
        return FromJSONNode(node);
    }


    private static StoryReward FromJSONNode(JSONNode node) {
        return new StoryReward {
            storySequence = node["storySequence"].AsInt,
            messageIndex = node["messageIndex"].AsInt,
            characterId = node["characterId"].AsInt,
            phantomKeyId = node["phantomKeyId"].AsInt,
            itemId = node["itemId"].AsInt,
        };
    }

    public static List<StoryReward> FromJSONArray(string jsonarray) {
        JSONNode node = JSON.Parse(jsonarray);
        // An empty array gives Count 0 and returns an empty list instead of null, so callers can
        // iterate without checking.
        if (node.Count > 0) {
            List<StoryReward> rewards = new List<StoryReward>(node.Count);
            foreach (JSONNode n in node.AsArray) {
                rewards.Add(FromJSONNode(n));
            }
            return rewards;
        }
        else {
            return new List<StoryReward>(0);
        }
    }

    public static string ToJSONArray(List<StoryReward> rewards) {
        JSONArray array = new JSONArray();
        for (int i = 0; i < rewards.Count; i++) {
            array.Add(rewards[i].ToJSONNode());
        }

        return array.ToString();
    }

    public string ToJSON() {
        return ToJSONNode().ToString();
    }

    private JSONNode ToJSONNode() {
        // Starts from a parsed empty object so that the keyed Add calls build a JSON object, not
        // an array.
        JSONNode node = JSON.Parse("{}");
        node.Add("storySequence", new JSONData(this.storySequence));
        node.Add("messageIndex", new JSONData(this.messageIndex));
        node.Add("characterId", new JSONData(this.characterId));
        node.Add("phantomKeyId", new JSONData(this.phantomKeyId));
        node.Add("itemId", new JSONData(this.itemId));
        return node;
    }
}
