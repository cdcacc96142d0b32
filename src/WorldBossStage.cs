/// <summary>
/// Stage description for a world boss fight that stores only a name, a chapter name and a config
/// resource; every other IStage member returns a constant. It reports id -1, one round, stamina 1,
/// stage type WorldBoss, no exclusion and no fixed cost (cost 0). It is never the current stage for
/// any user progress. The protected parameterless constructor leaves all three strings null.
/// </summary>
[SerializeAll]
public class WorldBossStage : IStage {

    private string name;
    private string chapterName;
    private string configResource;

    protected WorldBossStage() {
        
    }

    public WorldBossStage(string name, string chapterName, string configResource) {
        this.name = name;
        this.configResource = configResource;
        this.chapterName = chapterName;
    }

    public bool IsCurrentStage(UserProgress userProgress) {
        return false;
    }

    public ExcludeType ExcludeType {
        get {
            return ExcludeType.None;
        }
    }

    public int Id {
        get {
            return -1;
        }
    }

    public string Name {
        get {
            return name;
        }
    }

    public string ChapterName {
        get {
            return chapterName;
        }
    }

    public int Rounds {
        get {
            return 1;
        }
    }

    public int Stamina {
        get {
            return 1;
        }
    }

    public string ConfigResource {
        get {
            return configResource;
        }
    }

    public StageType StageType {
        get {
            return StageType.WorldBoss;
        }
    }

	/// <summary>
	/// 是否固定消耗，不受副本类型决定
	/// </summary>
	public bool IsFixedCost {
		get {
			return false;
		}
	}

	public int FixedCost {
		get {
			return 0;
		}
	}
}
