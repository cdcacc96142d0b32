/*
 * Drives one character's skill light in the tutorial. It shows the character's sprite and genre
 * badge, lights up while that character's skill is active, and goes back to normal when the skill
 * ends. Setting Character enables the sprites and, for characters with a skill, subscribes the
 * light to skill events. A skill-animation event for this character either starts a timed Play or
 * asks the SkillLightsTutorial singleton for a one-off tween. Play switches on the effect and the
 * lit frame and queues a SkillLightTutorialDelayedAction whose Execute calls Stop. Frame sprite
 * names and effect paths are read from the SkillLightsTutorial singleton each time they are
 * needed.
 */
using UnityEngine;

public class SkillLightTutorial : BaseMonoBehaviour, IEventListener {

    public int id;
    public MusicalInstrument lightType;
    public UI2DSprite sprite;
    public UISprite genreSprite;

    private Character character;
    private GameObject cachedGameObject;
    private bool isActivated;
    private Transform cachedTransform;
    private GameObject durationEffect;
    /// <summary>
    /// Play sets this and SkillLightTutorialDelayedAction.Deserialized sets it again after a load;
    /// Stop uses it to cancel the pending timer through the DelayedActionController.
    /// </summary>
    internal SkillLightTutorialDelayedAction delayedAction;

    private UISprite uiSprite;

    /// <summary>
    /// The character sprite stays hidden until a Character is assigned. The UISprite on this same
    /// object is the frame whose sprite name ActivateEffect and Stop swap.
    /// </summary>
    void Awake() {
        cachedGameObject = gameObject;
        cachedTransform = transform;
        sprite.enabled = false;
        uiSprite = GetComponent<UISprite>();
    }

    public bool IsActivated {
        get {
            return isActivated;
        }
    }

    public Transform CachedTransform {
        get {
            return cachedTransform;
        }
    }

    public GameObject CachedGameObject {
        get {
            return cachedGameObject;
        }
    }

    public float MoveToPosition {
        get;
        set;
    }

    public float MoveDuration {
        get;
        set;
    }

    public Character Character {
        get {
            return character;
        }
        // Assigning null changes nothing and subscribes nothing. A character without a skill is
        // shown but never reacts to skill events.
        set {
            character = value;
            if (character != null) {
                sprite.enabled = true;
                genreSprite.enabled = true;
            }

            //chain listen to events
            if (character != null && character.HasSkill) {
                EventManager.instance.AddListener(this, Events.Skill_Activated_Animation_Started);
                EventManager.instance.AddListener(this, Events.Enemy_Info_Fading_In);
                EventManager.instance.AddListener(this, Events.Enemy_Info_Fade_Out_Finished);
            }

        }
    }

    public bool HandleEvent(IEvent evt) {
        Events e = EnumHelper.Parse<Events>(evt.GetName());
        switch (e) {
            case Events.Skill_Activated_Animation_Started:

                // The event data is expected to be a CharacterSkill. Only skills whose Character
                // equals this light's character are handled, so each light ignores events meant
                // for the other lights.
                CharacterSkill skill = evt.GetData() as CharacterSkill;
                if (skill.Character.Equals(character)) {
                    // A duration skill lights the frame and effect for its Duration and turns off
                    // through the delayed action. Any other skill only gets the tween toward the
                    // shared target height, with no change to the frame or effect.
                    if (skill is DurationSkill) {
                        Play(((DurationSkill)skill).Duration);
                    } else {
                        SkillLightsTutorial.Instance.PlayActiveAnimation(this);
                    }
                }

                break;

            case Events.Enemy_Info_Fading_In:

                break;

            case Events.Enemy_Info_Fade_Out_Finished:

                break;
        }

        return false;
    }

    /// <summary>
    /// Maps the instrument to its duration-effect resource path. An instrument not listed here,
    /// such as Mystery, gives null, and ActivateEffect then spawns no effect and does not move the
    /// light.
    /// </summary>
    private string FindPrefabResoure() {
        string prefab = null;
        switch (lightType) {
            case MusicalInstrument.String:
                prefab = SkillLightsTutorial.Instance.stringDurationEffect;
                break;
            case MusicalInstrument.Keyboard:
                prefab = SkillLightsTutorial.Instance.keyboardDurationEffect;
                break;

            case MusicalInstrument.Wind:
                prefab = SkillLightsTutorial.Instance.windDurationEffect;
                break;

            case MusicalInstrument.Percussion:
                prefab = SkillLightsTutorial.Instance.percussionDurationEffect;
                break;
        }
        return prefab;
    }

    /// <summary>
    /// The isActivated guard means a second call before Stop neither spawns a second effect nor
    /// moves the light again. The delayed action also calls this after GameStart, so it queues no
    /// timer itself.
    /// </summary>
    internal void ActivateEffect() {
        if (!isActivated) {
            isActivated = true;
            string prefab = null;
            // The featuring effect is used only when a featuring entry exists and its shared
            // character is this light's character. Every other case falls back to the instrument
            // effect.
            if (DataInitializer.Instance.GameContext.PlayerData.Featuring != null) {
                if (DataInitializer.Instance.GameContext.PlayerData.Featuring.shared == character) {
                    prefab = SkillLightsTutorial.Instance.featuringDurationEffect;
                } else {
                    prefab = FindPrefabResoure();
                }
            } else {
                prefab = FindPrefabResoure();
            }

            if (prefab != null) {
                durationEffect = ResourcesObjectPool.GetObjectOnPath(prefab);
                // Raises the light to y = -430 while the effect runs and keeps x and z. Stop drops
                // it back to -445 only when an effect was spawned, so the two heights work as a
                // pair.
                cachedTransform.localPosition = new Vector3(cachedTransform.localPosition.x, -430, cachedTransform.localPosition.z);
            }

            uiSprite.spriteName = ActiveFrameSprite;
            uiSprite.MakePixelPerfect();
        }
    }

    /// <summary>
    /// The lit frame is the featuring frame when the player has a featuring skill that shares this
    /// character; otherwise it is the instrument's colour. An unlisted instrument gives an empty
    /// name.
    /// </summary>
    private string ActiveFrameSprite {
        get {
            if (DataInitializer.Instance.GameContext.PlayerData.HasFeaturingSkill && DataInitializer.Instance.GameContext.PlayerData.Featuring.shared == character) {
                return SkillLightsTutorial.Instance.activeFeaturingFrameSprite;
            } else {
                switch (lightType) {
                    case MusicalInstrument.String:
                        return SkillLightsTutorial.Instance.activeFrameSpriteRed;

                    case MusicalInstrument.Keyboard:
                        return SkillLightsTutorial.Instance.activeFrameSpritePurple;

                    case MusicalInstrument.Wind:
                        return SkillLightsTutorial.Instance.activeFrameSpriteBlue;

                    case MusicalInstrument.Percussion:
                        return SkillLightsTutorial.Instance.activeFrameSpriteGreen;
                }

                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Mirrors ActiveFrameSprite for the idle frame. Both properties list the same cases, so Stop
    /// restores the look that ActivateEffect replaced.
    /// </summary>
    private string NormalFrameSprite {
        get {
            if (DataInitializer.Instance.GameContext.PlayerData.HasFeaturingSkill && DataInitializer.Instance.GameContext.PlayerData.Featuring.shared == character) {
                return SkillLightsTutorial.Instance.featuringFrameSprite;
            } else {
                switch (lightType) {
                    case MusicalInstrument.String:
                        return SkillLightsTutorial.Instance.normalFrameSpriteRed;

                    case MusicalInstrument.Keyboard:
                        return SkillLightsTutorial.Instance.normalFrameSpritePurple;

                    case MusicalInstrument.Wind:
                        return SkillLightsTutorial.Instance.normalFrameSpriteBlue;

                    case MusicalInstrument.Percussion:
                        return SkillLightsTutorial.Instance.normalFrameSpriteGreen;
                }

                return string.Empty;
            }
        }
    }

    public void Play(float duration) {
        ActivateEffect();
        // Character must already be set, because its Id is read here. The action is stored before
        // it is submitted so Stop can cancel it. For example, Play(3) lights the frame now and
        // hands the controller an action with Delay 3 whose Execute calls Stop.
        DelayedActionController.Instance.SubmitAction(delayedAction = new SkillLightTutorialDelayedAction(Character.Id, duration, this));
    }


    public void Stop() {
        // This can run when nothing is lit: it still resets the flag and the normal frame sprite.
        // The move to -445 happens only if an effect object was spawned.
        isActivated = false;
        if (durationEffect != null) {
            durationEffect.SetActive(false);
            durationEffect = null;
            cachedTransform.localPosition = new Vector3(cachedTransform.localPosition.x, -445, cachedTransform.localPosition.z);
        }

        uiSprite.spriteName = NormalFrameSprite;
        uiSprite.MakePixelPerfect();

        // Cancels the pending timer, so calling Stop early does not lead to a second Stop when the
        // duration runs out.
        if (delayedAction != null) {
            DelayedActionController.Instance.CancelAction(delayedAction);
        }
    }
}
