/*
 * Holds a text message plus the rewards attached to it, grouped by kind: lists for characters,
 * baton boxes, batons, items and phantom keys, and single coin, chip and diamond amounts. FromJSON
 * builds it from a SimpleJSON node and resolves each itemId through the matching details
 * repository. ToJSON writes it back under the same keys. Rewards flattens every non-null group
 * into one IReward list for callers that treat all kinds alike, and the implicit conversions let
 * plain text stand in for a message with no rewards.
 */
using System.Collections.Generic;
using SimpleJSON;

public class RewardMessage {

    public string                        message;
    /// <summary>
    /// Each list stays null when the source JSON had no entries of that kind, so readers must check
    /// for null rather than only testing Count.
    /// </summary>
    public List<CharacterReward>        characterRewards;
    public List<BatonBoxReward>         batonBoxRewards;
    public List<BatonReward>            batonRewards;
    public List<ItemReward>             itemRewards;
    public List<PhantomKeyReward>        phantomKeyRewards;
    /// <summary>
    /// Single-amount rewards; null means that currency was not granted.
    /// </summary>
    public CoinReward                    coinReward;
    public ChipReward                   chipReward;
    public DiamondReward                diamondReward;

    /// <summary>
    /// Builds a new list on every read, so changing the result never changes this message. The
    /// order is fixed: characters, baton boxes, batons, items, phantom keys, then coin, chip and
    /// diamond. For example, two item rewards and a coin reward give three entries, with the items
    /// first.
    /// </summary>
    public List<IReward> Rewards {
        get {
            List<IReward> rewards = new List<IReward>(3);
            if (characterRewards != null) for (int i = 0, n = characterRewards.Count; i < n; i++) rewards.Add(characterRewards[i]);
            if (batonBoxRewards != null) for (int i = 0, n = batonBoxRewards.Count; i < n; i++) rewards.Add(batonBoxRewards[i]);
            if (batonRewards != null) for (int i = 0, n = batonRewards.Count; i < n; i++) rewards.Add(batonRewards[i]);
            if (itemRewards != null) for (int i = 0, n = itemRewards.Count; i < n; i++) rewards.Add(itemRewards[i]);
            if (phantomKeyRewards != null) for (int i = 0, n = phantomKeyRewards.Count; i < n; i++) rewards.Add(phantomKeyRewards[i]);
            if (coinReward != null) rewards.Add(coinReward);
            if (chipReward != null) rewards.Add(chipReward);
            if (diamondReward != null) rewards.Add(diamondReward);
            return rewards;
        }
    }

    public override string ToString() {
        return message;
    }

    /// <summary>
    /// fixedBatonBoxes is optional and only baton rewards consult it, to attach a box to a baton;
    /// the other kinds ignore it.
    /// </summary>
    public static RewardMessage FromJSON(JSONNode message, Dictionary<int, FixedBatonBox> fixedBatonBoxes = null) {
        RewardMessage rewardMessage = new RewardMessage();
        rewardMessage.message = message["message"];
        // 角色奖励物存在
        if (message["characterRewards"].Count > 0) {
            // Reached only when the array has entries. An absent key or an empty array gives Count
            // 0 in SimpleJSON, which skips the group and leaves its field null. The repository is
            // fetched once for the whole group, not once per entry.
            CharacterDetailsRepository characterDetailsRepository = CharacterDetailsRepositoryFactory.Get();
            rewardMessage.characterRewards = new List<CharacterReward>(message["characterRewards"].Count);
            foreach (JSONNode characterReward in message["characterRewards"].AsArray) {
                CharacterReward reward = new CharacterReward(characterDetailsRepository.FindById(characterReward["itemId"].AsInt), characterReward["number"].AsInt);
                rewardMessage.characterRewards.Add(reward);
            }
        }
        // 铁棒盒子奖励物存在
        if (message["batonBoxRewards"].Count > 0) {
            BatonBoxDetailsRepository batonBoxDetailsRepository = BatonBoxDetailsRepositoryFactory.Get();
            rewardMessage.batonBoxRewards = new List<BatonBoxReward>(message["batonBoxRewards"].Count);
            foreach (JSONNode batonBoxReward in message["batonBoxRewards"].AsArray) {
                BatonBoxReward reward = new BatonBoxReward(batonBoxDetailsRepository.FindById(batonBoxReward["itemId"].AsInt), batonBoxReward["number"].AsInt);
                rewardMessage.batonBoxRewards.Add(reward);
            }
        }
        // 铁棒奖励物存在
        if (message["batonRewards"].Count > 0) {
            BatonDetailsRepository batonDetailsRepository = BatonDetailsRepositoryFactory.Get();
            rewardMessage.batonRewards = new List<BatonReward>(message["batonRewards"].Count);
            foreach (JSONNode batonReward in message["batonRewards"].AsArray) {
                UnityEngine.Debug.Log(batonReward["itemId"].AsInt);
                BatonReward reward = new BatonReward(batonDetailsRepository.FindById(batonReward["itemId"].AsInt), batonReward["number"].AsInt);
                // The box is attached only when a map was supplied, the entry has fixedBatonBoxId,
                // and that id is a key in the map; otherwise fixedBatonBox keeps its default. For
                // example, fixedBatonBoxId 7 with a map holding only 3 and 5 leaves it unset.
                if (fixedBatonBoxes != null && batonReward["fixedBatonBoxId"] != null && fixedBatonBoxes.ContainsKey(batonReward["fixedBatonBoxId"].AsInt)) {
                    reward.fixedBatonBox = fixedBatonBoxes[batonReward["fixedBatonBoxId"].AsInt];
                }
                rewardMessage.batonRewards.Add(reward);
            }
        }
        // 道具奖励物存在
        if (message["itemRewards"].Count > 0) {
            ItemDetailsRepository itemDetailsRepository = ItemDetailsRepositoryFactory.Get();
            rewardMessage.itemRewards = new List<ItemReward>(message["itemRewards"].Count);
            foreach (JSONNode itemReward in message["itemRewards"].AsArray) {
                ItemReward reward = new ItemReward(itemDetailsRepository.FindById(itemReward["itemId"].AsInt), itemReward["number"].AsInt);
                rewardMessage.itemRewards.Add(reward);
            }
        }
        // 幻影钥匙奖励物存在
        if (message["phantomKeyRewards"].Count > 0) {
            EnemyDetailsRepository enemyDetailsRepository = EnemyDetailsRepositoryFactory.Get();
            rewardMessage.phantomKeyRewards = new List<PhantomKeyReward>(message["phantomKeyRewards"].Count);
            foreach (JSONNode phantomKeyReward in message["phantomKeyRewards"].AsArray) {
                PhantomKeyReward reward = new PhantomKeyReward(enemyDetailsRepository.FindById(phantomKeyReward["itemId"].AsInt), phantomKeyReward["number"].AsInt);
                rewardMessage.phantomKeyRewards.Add(reward);
            }
        }
        // 金币奖励存在
        if (message["coinReward"] != null) {
            // The null comparison is true for an absent key in SimpleJSON, so the field then stays
            // null; a present key is read as an int, and the reward is built with no details
            // object.
            rewardMessage.coinReward = new CoinReward(null, message["coinReward"].AsInt);
        }
        // 芯片奖励存在
        if (message["chipReward"] != null) {
            rewardMessage.chipReward = new ChipReward(null, message["chipReward"].AsInt);
        }
        // 钻石奖励存在
        if (message["diamondReward"] != null) {
            rewardMessage.diamondReward = new DiamondReward(null, message["diamondReward"].AsInt);
        }

        return rewardMessage;
    }

    /// <summary>
    /// Uses the same keys FromJSON reads, so its output can be parsed back. Null or empty lists are
    /// left out instead of being written as empty arrays, and FromJSON turns those back into null
    /// lists anyway.
    /// </summary>
    public JSONNode ToJSON() {
        JSONClass message = new JSONClass();
        message["message"] = this.message;
        // 角色奖励物存在
        if (this.characterRewards != null && this.characterRewards.Count > 0) {
            message["characterRewards"] = new JSONArray();
            foreach (CharacterReward characterReward in this.characterRewards) {
                message["characterRewards"].Add(characterReward.ToJSON());
            }
        }
        // 铁棒盒子奖励物存在
        if (this.batonBoxRewards != null && this.batonBoxRewards.Count > 0) {
            message["batonBoxRewards"] = new JSONArray();
            foreach (BatonBoxReward batonBoxReward in this.batonBoxRewards) {
                message["batonBoxRewards"].Add(batonBoxReward.ToJSON());
            }
        }
        // 铁棒奖励物存在
        if (this.batonRewards != null && this.batonRewards.Count > 0) {
            message["batonRewards"] = new JSONArray();
            foreach (BatonReward batonReward in this.batonRewards) {
                message["batonRewards"].Add(batonReward.ToJSON());
            }
        }
        // 道具奖励物存在
        if (this.itemRewards != null && this.itemRewards.Count > 0) {
            message["itemRewards"] = new JSONArray();
            foreach (ItemReward itemReward in this.itemRewards) {
                message["itemRewards"].Add(itemReward.ToJSON());
            }
        }
        // 幻影钥匙奖励物存在
        if (this.phantomKeyRewards != null && this.phantomKeyRewards.Count > 0) {
            message["phantomKeyRewards"] = new JSONArray();
            foreach (PhantomKeyReward phantomKeyReward in this.phantomKeyRewards) {
                message["phantomKeyRewards"].Add(phantomKeyReward.ToJSON());
            }
        }
        // 金币奖励存在
        if (this.coinReward != null) {
            // Setting AsInt on a key that is not yet present creates it; only the amount is
            // written.
            message["coinReward"].AsInt = this.coinReward.number;
        }
        // 芯片奖励存在
        if (this.chipReward != null) {
            message["chipReward"].AsInt = this.chipReward.number;
        }
        // 钻石奖励存在
        if (this.diamondReward != null) {
            message["diamondReward"].AsInt = this.diamondReward.number;
        }

        return message;
    }

    /// <summary>
    /// Lets a RewardMessage be used where a string is expected; the result is only the message
    /// text, and the rewards are dropped.
    /// </summary>
    public static implicit operator string(RewardMessage rewardMessage) {
        return rewardMessage.message;
    }

    /// <summary>
    /// Wraps plain text as a message whose reward fields are all null, so Rewards returns an empty
    /// list and ToJSON writes only the message key.
    /// </summary>
    public static implicit operator RewardMessage(string message) {
        return new RewardMessage {
            message = message
        };
    }
}
