/*
 * Damages the player by a fraction of PlayerData.Hp. For example, Hp 2000 with 0.1 gives 200; the
 * int cast truncates. The Damage has no genre, is not critical, has hit 1 and is marked direct.
 */
using UnityEngine;

public class DamageInPercentToCharacterAction : CharacterAction {

    private float percentToCharacter;

    protected DamageInPercentToCharacterAction() {}

    public DamageInPercentToCharacterAction(float percentToCharacter)
    {
        this.percentToCharacter = percentToCharacter;
    }

    public void Execute(Vector3 combinedPosition)
    {
        int dmg = (int)(Singleton<DataInitializer>.Instance.GameContext.PlayerData.Hp * percentToCharacter);
        Damage damage = new Damage(dmg, Genre.None, false, 1, true, StoneType.None, StoneLevel.First);
        Singleton<DataInitializer>.Instance.GameContext.PlayerData.TakeDamage(damage);
    }
}
