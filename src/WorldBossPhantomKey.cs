/*
 * Enemy subtype for the world boss that adds an attack-increase turn count and rate, both fixed at
 * construction; it passes Int32.MaxValue and true to the base constructor along with the id,
 * details, behaviours and genre.
 */
using System;
using System.Collections.Generic;

[SerializeAll]
public class WorldBossPhantomKey : Enemy {
	private int atkIncreaseTurns;
	private float atkIncreaseRate;

    protected WorldBossPhantomKey() {
        
    }

    public WorldBossPhantomKey(int id, EnemyDetails details, List<EnemyBehaviour> behaviours, int atkIncreaseTurns, float atkIncreaseRate, Genre genre) :
		base(id, details, Int32.MaxValue, true, behaviours, genre) {
		this.atkIncreaseRate = atkIncreaseRate;
		this.atkIncreaseTurns = atkIncreaseTurns;
	}

	public int AtkIncreaseTurns {
		get {
			return atkIncreaseTurns;
		}
	}

	public float AtkIncreaseRate {
		get {
			return atkIncreaseRate;
		}
	}

}
