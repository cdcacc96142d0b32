/// <summary>
/// Increases the player's critical stats. The constructor reads `cri` and `crirate` from the
/// SkillContext, and Execute adds both to the player builder's ExtraCri and ExtraCriticalRate, so
/// several such buffs stack.
/// </summary>
[SerializeAll]
public class FullCriticalPlayer : BaseBuff {
    private float cri;
    private float crirate;
    public FullCriticalPlayer() {
    }
    
    public FullCriticalPlayer(int id, string description, SkillContext context) : base(id, description) {
        // Missing values are logged and stay 0, which adds nothing.
        if (!context.TryGet("cri", out cri)) {
            UnityEngine.Debug.Log("id: "+ id+" desc: "+description);
            SkillContext.LogParameterMissing("cri");
        }
        if (!context.TryGet("crirate", out crirate)) {
            UnityEngine.Debug.Log("id: "+ id+" desc: "+description);
            SkillContext.LogParameterMissing("crirate");
        }
    }

    public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext) {
        // Needs only the player builder; the other builders may be null.
        if (playerDataBuilder != null) {
            playerDataBuilder.ExtraCri += cri;
            playerDataBuilder.ExtraCriticalRate += crirate;
            UnityEngine.Debug.Log("Active Full Critical Buff Cri :"+cri+" ,Rate :"+crirate);
        }
    }
}
