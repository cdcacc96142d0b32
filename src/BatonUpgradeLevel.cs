/*
 * Builds one baton upgrade level from a JSON string with SimpleJSON: an id, a list of per-level
 * costs and a list of success rates keyed by scroll level, each kept in the array's order.
 */
using System.Collections.Generic;
using SimpleJSON;

public class BatonUpgradeLevel
{
    public BatonUpgradeLevel()
    {
    }

    public int Id { get; set; }

    public List<BatonUpgradeLevelCost> Costs { get; set; }

    public List<BatonUpgradeLevelSuccessRate> SuccessRates { get; set; }

    public static BatonUpgradeLevel FromJson(string json)
    {
        var rootNode = JSON.Parse(json);
        var result = new BatonUpgradeLevel();
        result.Id = rootNode["id"].AsInt;

        // Example: {"id":3,"costs":[{"level":1,"cost":500},{"level":2,"cost":800}]} yields Id 3
        // and two cost entries in that order. The list is pre-sized from the array's Count.
        result.Costs = new List<BatonUpgradeLevelCost>(rootNode["costs"].Count);
        foreach (JSONNode node in rootNode["costs"].AsArray)
        {
            var cost = new BatonUpgradeLevelCost();
            cost.Cost = node["cost"].AsInt;
            cost.Level = node["level"].AsInt;
            result.Costs.Add(cost);
        }

        result.SuccessRates = new List<BatonUpgradeLevelSuccessRate>(rootNode["successRates"].Count);
        foreach (JSONNode node in rootNode["successRates"].AsArray)
        {
            var rate = new BatonUpgradeLevelSuccessRate();
            // Each successRates entry becomes one BatonUpgradeLevelSuccessRate; both rates are
            // read as floats and scrollLevel as an int.
            rate.FailBonus = node["failBonus"].AsFloat;
            rate.SuccessRate = node["successRate"].AsFloat;
            rate.ScrollLevel = node["scrollLevel"].AsInt;
            result.SuccessRates.Add(rate);
        }
        return result;
    }
}

public class BatonUpgradeLevelCost
{
    public BatonUpgradeLevelCost()
    {
    }

    public int Level { get; set; }

    public int Cost { get; set; }
}

public class BatonUpgradeLevelSuccessRate
{
    public BatonUpgradeLevelSuccessRate()
    {
    }

    public int ScrollLevel { get; set; }

    public float SuccessRate { get; set; }

    public float FailBonus { get; set; }
}
