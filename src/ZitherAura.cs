/*
 * Holds three particle system references for the zither aura; it has no behaviour of its own.
 */
using UnityEngine;

public class ZitherAura : BaseMonoBehaviour {
    public ParticleSystem powerRing;
    public ParticleSystem zitherRock;
    public ParticleSystem zitherSprike;
}
