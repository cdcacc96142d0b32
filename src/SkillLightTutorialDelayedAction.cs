/*
 * A timer that ends a tutorial skill light's duration effect and survives save and restore. Only
 * the character id, the light id and the duration are serialized. After loading, Deserialized
 * finds the scene light with that id, links the light and the action to each other, and waits for
 * GameStart. On GameStart it relights the light's effect once the light has a character. When the
 * controller executes the action, the light is stopped.
 */
using System;
using System.Collections;
using UnityEngine;

public class SkillLightTutorialDelayedAction : IDeserialized, DelayedAction, IEventListener {

    /// <summary>
    /// Only these three fields are persisted; skillLight is rebuilt from skillLightId after
    /// loading.
    /// </summary>
    [SerializeThis]
    private int characterId;
    [SerializeThis]
    private int skillLightId;
    [SerializeThis]
    private float duration;

    private SkillLightTutorial skillLight;

    protected SkillLightTutorialDelayedAction() {
    }

    public SkillLightTutorialDelayedAction(int characterId, float duration, SkillLightTutorial skillLight) {
        this.characterId = characterId;
        skillLightId = skillLight.id;
        this.duration = duration;
        this.skillLight = skillLight;
    }

    public bool HandleEvent(IEvent evt) {
        if (skillLight != null) {
            // The coroutine runs on the light's own MonoBehaviour. If no light was found, the
            // listener is still detached, so this handler responds to GameStart only once.
            skillLight.StartCoroutine(WaitLoadCharacterFinish());
        }

        EventManager.instance.DetachListener(this, Events.GameStart);
        return false;
    }

    /// <summary>
    /// Polls once per frame until the light's Character is set, so the effect is never lit on a
    /// light that has no character.
    /// </summary>
    private IEnumerator WaitLoadCharacterFinish() {
        while (skillLight.Character == null) {
            yield return null;
        }
        skillLight.ActivateEffect();
    }

    public void Execute(GameContext gameContext) {
        if (skillLight != null) {
            skillLight.Stop();
        }
    }

    public float Delay {
        get {
            return duration;
        }
    }

    public void Deserialized() {
        // Matches on the light's id field and stops at the first match. With no match, skillLight
        // stays null, so Execute does nothing and HandleEvent only detaches.
        SkillLightTutorial[] skillLights = UnityEngine.Object.FindObjectsOfType<SkillLightTutorial>();
        for (int i = 0; i < skillLights.Length; i++) {
            if (skillLights[i].id == skillLightId) {
                skillLight = skillLights[i];
                skillLight.delayedAction = this;
                break;
            }
        }

        EventManager.instance.AddListener(this, Events.GameStart);
    }

    public override string ToString() {
        return string.Format("[SkillLightTutorialDelayedAction: id={0}]", skillLightId);
    }

    public override int GetHashCode() {
        return Hash.HashObject(Hash.HashValue<int>(Hash.HashValue<int>(17, characterId), skillLightId), GetType());
    }

    /// <summary>
    /// Equality uses skillLightId alone: two actions for the same light compare equal whatever
    /// their character or duration.
    /// </summary>
    public override bool Equals(object obj) {
        if (this == obj) {
            return true;
        }

        if (obj != null && obj is SkillLightTutorialDelayedAction) {
            SkillLightTutorialDelayedAction other = obj as SkillLightTutorialDelayedAction;
            return other.skillLightId == skillLightId;
        }

        return false;
    }
}
