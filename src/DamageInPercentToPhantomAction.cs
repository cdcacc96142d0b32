/*
 * Damages the enemy by a fraction of EnemyData.getHp(), truncated to int, using the same direct
 * Damage with no genre as the player version. No damage is applied when IsWorldBoss is true.
 */
using UnityEngine;

public class DamageInPercentToPhantomAction : CharacterAction {

    private float percentToPhantom;

    protected DamageInPercentToPhantomAction() { }

    public DamageInPercentToPhantomAction(float percentToPhantom)
    {
        this.percentToPhantom = percentToPhantom;
    }

    public void Execute(Vector3 combinedPosition)
    {
        int dmg = (int)(Singleton<DataInitializer>.Instance.GameContext.EnemyData.getHp() * percentToPhantom);
        Damage damage = new Damage(dmg, Genre.None, false, 1, true, StoneType.None, StoneLevel.First);
        if (!Singleton<DataInitializer>.Instance.GameContext.EnemyData.IsWorldBoss)
        Singleton<DataInitializer>.Instance.GameContext.EnemyData.TakeDamage(damage);
    }
}
