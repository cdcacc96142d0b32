/*
 * Represents a stage whose values are mostly fixed: id -1, zero stamina and fixed cost, hard-coded
 * stage and chapter names, and StageType.Debug. Only the exclusion type, round count and config
 * resource vary; all three are set once through the public constructor and are then read-only.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

[SerializeAll]
public class DebugStage : IStage
{
    private int rounds;
    private string configResource;
    private ExcludeType excludeType;
    protected DebugStage() { }

    public DebugStage(ExcludeType excludeType, int rounds, string configResource)
    {
        this.excludeType = excludeType;
        this.rounds = rounds;
        this.configResource = configResource;
    }

    public ExcludeType ExcludeType
    {
        get { return excludeType; }
    }

    public int FixedCost
    {
        get { return 0; }
    }

    public bool IsFixedCost
    {
        get { return false; }
    }

    public int Id
    {
        get { return -1; }
    }

    public string Name
    {
        get { return "Tester Stage"; }
    }

    public string ChapterName
    {
        get { return "Tester Chapter"; }
    }

    public int Rounds
    {
        get { return rounds; }
    }

    public int Stamina
    {
        get { return 0; }
    }

    public string ConfigResource
    {
        get { return configResource; }
    }

    /// <summary>
    /// Always false, so no user progress ever marks this stage as the current one.
    /// </summary>
    public bool IsCurrentStage(UserProgress userProgress)
    {
        return false;
    }

    public StageType StageType
    {
        get { return StageType.Debug; }
    }
}
