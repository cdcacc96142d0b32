/*
 * Effect that follows the stone it is locked to. Each frame it copies the position of that stone's
 * board object, hides itself while the stone is masked, rubbish or not at level three, and returns
 * itself to the object pool when the stone is destroyed. It works with a SpriteRenderer or, when
 * the object has none, a ParticleSystem.
 */
using UnityEngine;

public class ToneLv3FollowStone : BaseMonoBehaviour {
    private Stone lockedStone;

    private Transform trans;

    private SpriteRenderer spriteRenderer;
    private ParticleSystem cachedParticleSystem;

    /// <summary>
    /// The two flags alternate so hiding and showing fire only on a change. For example, frames
    /// that are masked, masked, then unmasked hide on the first frame and show on the third.
    /// </summary>
    private bool firstTimeUnmask;
    private bool firstTimeMask;

    public Stone LockedStone {
        set {
            lockedStone = value;
        }
    }

    void Start() {
        trans = this.transform;
        spriteRenderer = this.GetComponent<SpriteRenderer>();
        cachedParticleSystem = this.GetComponent<ParticleSystem>();
        firstTimeUnmask = true;
        firstTimeMask = true;
    }

    void Update() {
        if (lockedStone != null) {
            if (lockedStone.IsDestoryed) {
                ObjectPool.instance.PoolObject(this.gameObject);
            }

            if (lockedStone.IsMasked || lockedStone.IsRubbish || lockedStone.Level != StoneLevel.Third) {
                //Hide all sprite
                if (firstTimeMask) {
                    firstTimeMask = false;
                    firstTimeUnmask = true;
                    // A SpriteRenderer takes precedence; the particle system is used only when the
                    // object has no renderer.
                    if (spriteRenderer != null) {
                        spriteRenderer.enabled = false;
                    } else if (cachedParticleSystem != null) {
                        cachedParticleSystem.Stop();
                    }
                }
            } else {
                //enabled all sprite
                if (firstTimeUnmask) {
                    firstTimeUnmask = false;
                    firstTimeMask = true;
                    if (spriteRenderer != null) {
                        spriteRenderer.enabled = true;
                    } else if (cachedParticleSystem != null) {
                        cachedParticleSystem.Play();
                    }
                }
            }

            StoneBehaviour sb = null;
            // Follows the StoneBehaviour at the stone's current row and column; when none is
            // found, the effect stays where it was.
            if (GameController.Instance.TryGetStone(lockedStone.RowIndex, lockedStone.ColumnIndex, out sb)) {
                trans.position = sb.cachedTransfrom.position;
            }
        }
    }
}
