/*
 * Moves a pooled effect along a path from its current position toward a destination with iTween.
 * On arrival it spawns the optional hit effect from the pool at its final position and returns
 * itself to the pool. Disabling it stops any running tween.
 */
using UnityEngine;

public class MoveEffect : BaseMonoBehaviour
{
    public GameObject hitEffect;

    public iTween.EaseType easeType;

    private Transform thisTransform;

    void Awake()
    {
        this.thisTransform = this.transform;
    }

    void OnEnable()
    {
        // Clears particles left over from the object's previous use in the pool.
        this.particleSystem.Clear();
    }

    public void StartMove(float animationTime, Vector3 destination)
    {
        // iTween calls OnComplete by its string name, so renaming that method would stop the hit
        // spawn and pool return.
        iTween.MoveTo(this.gameObject, iTween.Hash("path", PathManager.Instance.GetEnemyAttackEffectPath(this.thisTransform.position,
            destination), "time", animationTime, "oncomplete", "OnComplete", "easetype", this.easeType));
    }

    void OnDisable()
    {
        iTween.Stop(this.gameObject);
    }

    private void OnComplete()
    {
        if (this.hitEffect != null)
        {
            ObjectPool.instance.GetObjectForType(this.hitEffect.name, false, this.thisTransform.position);
        }

        ObjectPool.instance.PoolObject(this.gameObject);
    }
}
