/*
 * Represents one line of story dialogue, with speaker, emotion, stage link, reward messages and
 * per-language message text, and converts it to and from SimpleJSON. Localizations map a language
 * key to strings that replace Messages by index. The FromJSON overloads all funnel into the
 * node-and-boxes version, passing null boxes when none are given. The array helpers map each
 * element in order.
 */
using System.Collections.Generic;
using SimpleJSON;

public class StoryConversation {
    public StoryConversation() {}

    public int Id { get; set; }
    public int StageId { get; set; }
    public int PhantomKeySequence { get; set; }
    public Speaker Speaker { get; set; }
    public Emotion Emotion { get; set; }
    public StoryEvent StoryEvent { get; set; }
    public string Side { get; set; }
    public List<RewardMessage> Messages { get; set; }
    /// <summary>
    /// Each list lines up with Messages by index.
    /// </summary>
    public Dictionary<string, List<string>> Localizations { get; set; }

    /// <summary>
    /// Replaces message text by position for the given language, then clears all localizations, so
    /// a later call with any language changes nothing. Example: three messages and two localized
    /// strings replace the first two messages and leave the third; extra strings are ignored.
    /// </summary>
    public void LocalizeMessages(string language) {
        if (Messages != null && Localizations != null && Localizations.ContainsKey(language)) {
            List<string> localizedMessages = Localizations[language];
            for (int i = 0; i < Messages.Count; i++) {
                if (i < localizedMessages.Count)
                    Messages[i].message = localizedMessages[i];
            }

            Localizations.Clear();
        }
    }

    /// <summary>
    /// Same replacement as LocalizeMessages, but keeps Localizations so it can be applied again for
    /// another language.
    /// </summary>
    public void LocalizaMessagesNoClearMemory(string language) {
        if (Messages != null && Localizations != null && Localizations.ContainsKey(language)) {
            List<string> localizedMessages = Localizations[language];
            for (int i = 0; i < Messages.Count; i++) {
                if (i < localizedMessages.Count)
                    Messages[i].message = localizedMessages[i];
            }
        }
    }

    public static StoryConversation FromJSON(string json, Dictionary<int, FixedBatonBox> fixedBatonBoxes) {
        return FromJSON(JSON.Parse(json), fixedBatonBoxes);
    }

    public static StoryConversation FromJSON(string json) {
        return FromJSON(JSON.Parse(json));
    }

    public static StoryConversation FromJSON(JSONNode node) {
        return FromJSON(node, null);
    }

    public static StoryConversation FromJSON(JSONNode node, Dictionary<int, FixedBatonBox> fixedBatonBoxes) {
        StoryConversation conversation = new StoryConversation();
        // speaker and emotion are parsed unconditionally; the other scalar keys are read only when
        // present.
        conversation.Speaker = ((string) node["speaker"]).Parse<Speaker>();
        conversation.Emotion = ((string) node["emotion"]).Parse<Emotion>();
        conversation.Side = node["side"];
        // The null checks rely on SimpleJSON returning a node that compares equal to null for a
        // missing key; absent ids stay 0.
        if (node["stageId"] != null)
            conversation.StageId = node["stageId"].AsInt;
        if (node["id"] != null)
            conversation.Id = node["id"].AsInt;
        if (node["phantomKeySequence"] != null)
            conversation.PhantomKeySequence = node["phantomKeySequence"].AsInt;
        if (node["storyEvent"] != null)
            conversation.StoryEvent = ((string) node["storyEvent"]).Parse<StoryEvent>();

        List<RewardMessage> messages = new List<RewardMessage>(node["messages"].Count);
        foreach (JSONNode messageNode in node["messages"].AsArray) {
            // fixedBatonBoxes is passed through to each message and may be null.
            var message = RewardMessage.FromJSON(messageNode, fixedBatonBoxes);
            messages.Add(message);
        }
        conversation.Messages = messages;

        if (node["localizations"] != null) {
            conversation.Localizations = new Dictionary<string, List<string>>(node["localizations"].Count);

            JSONClass locJsonClass = node["localizations"] as JSONClass;
            // Each key becomes a language whose strings keep their array order.
            foreach (KeyValuePair<string, JSONNode> kvp in locJsonClass) {
                conversation.Localizations[kvp.Key] = new List<string>(kvp.Value.Count);
                foreach (JSONNode textNode in kvp.Value.AsArray) {
                    conversation.Localizations[kvp.Key].Add(textNode);
                }
            }
        }

        return conversation;
    }

    public JSONNode ToJSON() {
        JSONClass jsonClass = new JSONClass();

        jsonClass["speaker"] = Speaker.ToString();
        jsonClass["emotion"] = Emotion.ToString();

        if (!string.IsNullOrEmpty(Side)) {
            jsonClass["side"] = Side;
        }

        // Id, StageId and PhantomKeySequence are written only when positive, so 0 or negative
        // values come back as 0 from FromJSON.
        if (Id > 0) {
            jsonClass["id"].AsInt = Id;
        }

        if (StageId > 0) {
            jsonClass["stageId"].AsInt = StageId;
        }

        if (PhantomKeySequence > 0) {
            jsonClass["phantomKeySequence"].AsInt = PhantomKeySequence;
        }

        // A StoryEvent of NONE is left out.
        if (!StoryEvent.Equals(StoryEvent.NONE)) {
            jsonClass["storyEvent"] = StoryEvent.ToString();
        }

        // A null or empty Messages list writes no messages key.
        if (Messages != null && Messages.Count > 0) {
            jsonClass["messages"] = new JSONArray();
            foreach (RewardMessage message in Messages) {
                jsonClass["messages"].Add(message.ToJSON());
            }
        }

        if (Localizations != null && Localizations.Count > 0) {
            jsonClass["localizations"] = new JSONClass();
            foreach (string key in Localizations.Keys) {
                jsonClass["localizations"][key] = new JSONArray();
                foreach (string localization in Localizations[key]) {
                    // Each string is wrapped in a JSONData string node.
                    jsonClass["localizations"][key].Add(new JSONData(localization));
                }
            }
        }

        return jsonClass;
    }

    public static List<StoryConversation> FromJSON(JSONArray array, Dictionary<int, FixedBatonBox> fixedBatonBoxes) {
        List<StoryConversation> conversations = new List<StoryConversation>(array.Count);

        foreach (JSONNode node in array) {
            conversations.Add(FromJSON(node, fixedBatonBoxes));
        }

        return conversations;
    }

    public static List<StoryConversation> FromJSON(JSONArray array) {
        return FromJSON(array, null);
    }

    public static List<StoryConversation> FromJSONArray(string jsonArray, Dictionary<int, FixedBatonBox> fixedBatonBoxes) {
        JSONArray array = JSON.Parse(jsonArray).AsArray;
        return FromJSON(array, fixedBatonBoxes);
    }

    public static List<StoryConversation> FromJSONArray(string jsonArray) {
        return FromJSONArray(jsonArray, null);
    }

    /// <summary>
    /// Returns the serialized text of an array holding each conversation's JSON in list order.
    /// </summary>
    public static string ToJSON(List<StoryConversation> conversations) {
        JSONArray array = new JSONArray();
        foreach (StoryConversation conversation in conversations) {
            array.Add(conversation.ToJSON());
        }

        return array.ToString();
    }
}
