/*
 * Result of a cleared world boss stage: this run's score, the accumulated total score, a bonus
 * score and bonus percent, and the server-wide total damage, all set once by the constructor and
 * read through getters. Rank is marked obsolete and always returns 0.
 */
using System;

public class WorldBossStagePassedSummary {

    /// <summary>
    /// 本次通关得分
    /// </summary>
    private int stageScore;
	/// <summary>
	/// 总计分数
	/// </summary>
	private int totalScore;
	/// <summary>
	/// 全服总伤害
	/// </summary>
	private int totalDamage;

    private int bonusScore;
    private float bonusPercent;

    /// <summary>
    /// Arguments are positional in the order stage score, total score, bonus score, total damage,
    /// bonus percent. bonusScore comes before totalDamage here, unlike the field order, so swapped
    /// values still compile.
    /// </summary>
    public WorldBossStagePassedSummary
    (int stageScore, int totalScore, int bonusScore, int totalDamage, float bonusPercent) {
        this.stageScore = stageScore;
        this.totalScore = totalScore;
        this.totalDamage = totalDamage;
        this.bonusScore = bonusScore;
        this.bonusPercent = bonusPercent;
    }

    public int TotalDamage {
		get {
            return totalDamage;
        }
    }

    /// <summary>
    /// 获取本次战斗得分
    /// </summary>
    public int StageScore {
        get {
            return stageScore;
        }
    }

    /// <summary>
    /// 获取总分
    /// </summary>
    public int TotalScore {
        get {
            return totalScore;
        }
    }

    /// <summary>
    /// 获取排名
    /// </summary>
    [Obsolete]
    public int Rank {
        get {
            return 0;
        }
    }

    public int BonusScore {
        get {
            return this.bonusScore;
        }
    }

    public float BonusPercent {
        get {
            return this.bonusPercent;
        }
    }
}
