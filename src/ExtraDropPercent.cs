/*
 * Raises one of three extra drop chances by a configured percent. The constructor takes the drop
 * type and reads percent from the SkillContext, and Execute adds the percent to the matching
 * ExtraDropsBuilder field through the ExtraDropBuff contract.
 */
using System;

public class ExtraDropPercent : BaseBuff, ExtraDropBuff {
    private ExtraDropType extraDropType;
    private float percent;

    public ExtraDropPercent(int id, string description, ExtraDropType extraDropType, SkillContext context) : base(id, description) {
        this.extraDropType = extraDropType;
        // A missing percent is logged and stays 0, so Execute adds nothing.
        if (!context.TryGet("percent", out percent)) {
            SkillContext.LogParameterMissing("percent");
        }
    }

    public void Execute(ExtraDropsBuilder extraDropsBuilder) {
        switch (extraDropType) {
            case ExtraDropType.PhantomKey: {
                extraDropsBuilder.PhantomKeyCard += percent;
                break;
            }
            case ExtraDropType.Item: {
                extraDropsBuilder.Item += percent;
                break;
            }
            case ExtraDropType.Baton: {
                extraDropsBuilder.Baton += percent;
                break;
            }
            default: {
                // Any other drop type throws ArgumentOutOfRangeException.
                throw new ArgumentOutOfRangeException();
            }
        }
    }

}
