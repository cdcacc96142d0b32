/*
 * Shows skill logos in a fixed pool of Logo slots. A sprite already on screen is refreshed in its
 * own slot; otherwise the first empty slot takes it, and a full pool only logs an error.
 * DelayedDisableLogo is a timed action that later switches off one slot by index.
 */
using UnityEngine;
using System;

public class SkillLogo : Singleton<SkillLogo> {

    public float animationPhase;

    public Logo[] logos;
    
    /// <summary>
    /// Example: with slot 0 showing "x" and slot 1 empty, Show("x", 2) refreshes slot 0 and
    /// Show("y", 2) fills slot 1. A third new name then logs the error unless a slot has emptied in
    /// the meantime.
    /// </summary>
    public void Show(string spriteName, float duration) {
        //search by sprite name if a sprite has already exist
            for (int i = 0; i < logos.Length; i++) {
                if (!logos[i].IsEmpty && logos[i].SpriteName.Equals(spriteName)) {
                    logos[i].Show(spriteName, duration);
                    return;
                }
            }

        //search an empty spot
        Logo result;
        if (!TryGetEmptyLogo(out result)) {
            Debug.LogError("Not enough Logo");
        } else {
            result.Show(spriteName, duration);
        }
    }

    /// <summary>
    /// Returns the lowest-index empty slot, so slots fill in array order.
    /// </summary>
    private bool TryGetEmptyLogo(out Logo logo) {
        logo = null;
        for (int i = 0; i < logos.Length; i++) {
            if (logos[i].IsEmpty) {
                logo = logos[i];
                return true; ;
            }
        }

        return false;
    }
}

[Serializable]
class DelayedDisableLogo : DelayedAction {
    private float delay;
    private int spriteIndex;
    private string spriteName;

    public DelayedDisableLogo(string spriteName, float delay, int spriteIndex) {
        this.delay = delay;
        this.spriteIndex = spriteIndex;
        this.spriteName = spriteName;
    }

    public float Delay {
        get {
            return delay;
        }
    }

    /// <summary>
    /// Disables the slot by index only; the stored sprite name takes part only in equality and
    /// hashing.
    /// </summary>
    public void Execute(GameContext gameContext) {
        SkillLogo.Instance.logos[spriteIndex].enabled = false;
    }

    public override int GetHashCode() {
        return Hash.HashValue<int>(Hash.HashObject(17, spriteName), spriteIndex);
    }

    /// <summary>
    /// Two disable actions match only when both the sprite name and the index match.
    /// </summary>
    public override bool Equals(object obj) {
        if (obj != null && obj is DelayedDisableLogo) {
            DelayedDisableLogo other = obj as DelayedDisableLogo;
            return spriteName.Equals(other.spriteName) && spriteIndex == other.spriteIndex;
        }

        return false;
    }
}
