/*
 * Forces one genre, read from the "genre" parameter, onto every player character and onto the
 * shared featuring character when Execute runs at battle setup.
 */
using System.Collections.Generic;
using UnityEngine;

[SerializeAll]
public class GenreControlOption : BaseBatonOption
{
    Genre genre;

    protected GenreControlOption ()
    {

    }

    public GenreControlOption (int id, int detailsId, string descrition, List<ConfigParameter> configParameters, SkillContext context)
        : base (id, detailsId, descrition, configParameters)
    {
        // A missing genre is only logged; construction continues.
        if (!context.TryGet<Genre> ("genre", out genre)) {
            SkillContext.LogParameterMissing ("genre");
        }
    }

    public override void Execute (GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
        if (gameDataBuilder == null || enemyDataBuilder == null) {
            return;
        }
            
        if (playerDataBuilder != null) {
            if (playerDataBuilder.Characters != null && playerDataBuilder.Characters != null) {
                // Each character's genre is overwritten in place, so later setup steps see the
                // forced genre.
                foreach(Character c in playerDataBuilder.Characters.Values) 
                {
                    c.Genre = genre;
                }
            }
            if (playerDataBuilder.Featuring != null) {
                // The shared featuring character is changed too, when there is one.
                Character shared = playerDataBuilder.Featuring.shared;
                if (shared != null) {
                    shared.Genre = genre;
                }
            }
        }

        Debug.Log("GenreControlOption Type : " + genre.ToString());
    }
}
