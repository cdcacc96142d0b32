using UnityEngine;

/// <summary>
/// This script keeps the particle animating even if the game is paused.  This script really is just a work around for a bug in Unity's particle system.
/// </summary>
public class ParticaleAnimator : MonoBehaviour {
    /// <summary>
    /// Real time is used because pause stops game time but not the real clock.
    /// </summary>
    private double lastTime;
    private ParticleSystem particle;

    private void Awake()
    {
        particle = GetComponent<ParticleSystem>();
    }
	// Use this for initialization
	void Start () {
        lastTime = Time.realtimeSinceStartup;
	}
	// Update is called once per frame
	void Update () {
        float deltaTime = Time.realtimeSinceStartup - (float)lastTime;
        // Advances by real elapsed time without restarting, so particles keep moving when time
        // scale is zero.
        particle.Simulate(deltaTime, true, false);
        lastTime = Time.realtimeSinceStartup;
	}

}
