/*
 * Describes a character passive skill with an id, name and description. It is applied by passing
 * it the game, player and enemy data builders together with the game context.
 */
using System;
using UnityEngine;

public interface CharacterPassiveSkill 
{
    #region Properties
    int Id { get; }
    String Name { get; }
    String Description { get; }
    #endregion

    void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext);
}
