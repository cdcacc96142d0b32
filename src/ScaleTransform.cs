/*
 * On Start, multiplies this object's local scale by the aspect scale, and also multiplies the
 * start size of every particle system that GetComponentsInChildren finds on it or its children.
 */
using UnityEngine;

public class ScaleTransform : BaseMonoBehaviour {

    private float aspectScale;
    private Transform trans;

    // Use this for initialization
    void Start() {
        this.aspectScale = ScreenUtils.AspectScale;
        this.trans = transform;
        this.trans.localScale *= aspectScale;

        ParticleSystem[] particleSystems = this.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0, n = particleSystems.Length; i < n; i++) {
            particleSystems[i].startSize *= aspectScale;
        }
    }

}
