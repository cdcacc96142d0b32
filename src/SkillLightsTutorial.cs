/*
 * Tutorial counterpart of the skill-light registry. It is a singleton that holds the frame
 * sprites, genre badges and duration-effect paths that each SkillLightTutorial reads. It also
 * wires the player's characters to one light per instrument plus a featuring light. Unlike the
 * main version, it builds its map synchronously inside the Data_Initialized handler, sets no
 * character sprite, and keys lights by the Character object. Lights call back into it for their
 * frame sprites, effect paths and the PlayActiveAnimation tween.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SkillLightsTutorial : Singleton<SkillLightsTutorial>, IEventListener {
    public string normalFrameSpriteRed;
    public string normalFrameSpriteGreen;
    public string normalFrameSpriteBlue;
    public string normalFrameSpritePurple;
    public string activeFrameSpriteRed;
    public string activeFrameSpriteGreen;
    public string activeFrameSpriteBlue;
    public string activeFrameSpritePurple;
    public string featuringFrameSprite;
    public string activeFeaturingFrameSprite;
    public string classicGenreSprite;
    public string countryGenreSprite;
    public string rockGenreSprite;
    public string jazzGenreSprite;
    public float moveDuration;
    public float moveToPosition;

    public Vector3 durationEffectOffset;
    public string stringDurationEffect;
    public string percussionDurationEffect;
    public string windDurationEffect;
    public string keyboardDurationEffect;
    public string featuringDurationEffect;

    public SkillLightTutorial stringLight;
    public SkillLightTutorial percussionLight;
    public SkillLightTutorial featuringLight;
    public SkillLightTutorial windLight;
    public SkillLightTutorial keyboardLight;

    /// <summary>
    /// Keyed by Character, so lookups depend on Character's Equals and GetHashCode. It is null
    /// until Data_Initialized, and a missing character throws KeyNotFoundException.
    /// </summary>
    private Dictionary<Character, SkillLightTutorial> map;
    private TweenPosition tweenPosition;

    void Awake() {
        EventManager.instance.AddListener(this, Events.Data_Initialized);
        tweenPosition = GetComponent<TweenPosition>();
    }

    public Vector2 GetCharacterPanelPos(Character character) {
        return map[character].CachedTransform.position;
    }

    public SkillLightTutorial GetSkillLightTutorial(Character character) {
        return map[character];
    }

    public bool HandleEvent(IEvent evt) {
        // The data is treated as a GameContext, the payload of Data_Initialized, the only event
        // registered here.
        PlayerData playerData = (evt.GetData() as GameContext).PlayerData;
        map = new Dictionary<Character, SkillLightTutorial>(playerData.CharactersCount);
        foreach (var character in playerData.GetAllCharacters()) {
            // Setting Character on a light enables its sprites and, for characters with a skill,
            // subscribes the light to skill events, so this loop is also where the lights start
            // listening. Mystery is skipped and any unlisted instrument throws.
            switch (character.Key) {
                case MusicalInstrument.String:
                    stringLight.Character = character.Value;
                    stringLight.MoveDuration = moveDuration;
                    stringLight.MoveToPosition = moveToPosition;
                    // Genre is read through the light's Character, so the character must be
                    // assigned first.
                    stringLight.genreSprite.spriteName = GetGenreSprite(stringLight.Character.Genre);
                    map[character.Value] = stringLight;
                    break;
                case MusicalInstrument.Keyboard:
                    keyboardLight.Character = character.Value;
                    keyboardLight.MoveDuration = moveDuration;
                    keyboardLight.MoveToPosition = moveToPosition;
                    keyboardLight.genreSprite.spriteName = GetGenreSprite(keyboardLight.Character.Genre);
                    map[character.Value] = keyboardLight;
                    break;
                case MusicalInstrument.Wind:
                    windLight.Character = character.Value;
                    windLight.MoveDuration = moveDuration;
                    windLight.MoveToPosition = moveToPosition;
                    windLight.genreSprite.spriteName = GetGenreSprite(windLight.Character.Genre);
                    map[character.Value] = windLight;
                    break;
                case MusicalInstrument.Percussion:
                    percussionLight.Character = character.Value;
                    percussionLight.MoveDuration = moveDuration;
                    percussionLight.MoveToPosition = moveToPosition;
                    percussionLight.genreSprite.spriteName = GetGenreSprite(percussionLight.Character.Genre);
                    map[character.Value] = percussionLight;
                    break;
                case MusicalInstrument.Mystery:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        // The featuring character goes last; if it equals a regular character, the featuring light
        // replaces that entry. Lights holding this character pick the featuring effect, and also
        // the featuring frames when the player has a featuring skill.
        if (playerData.Featuring != null) {
            featuringLight.Character = playerData.Featuring.shared;
            featuringLight.MoveDuration = moveDuration;
            featuringLight.MoveToPosition = moveToPosition;
            featuringLight.genreSprite.spriteName = GetGenreSprite(featuringLight.Character.Genre);
            map[featuringLight.Character] = featuringLight;
        }
        return false;
    }

    /// <summary>
    /// Any genre other than these four gives a null badge name.
    /// </summary>
    private string GetGenreSprite(Genre genre) {
        switch (genre) {
            case Genre.Classic:
            return classicGenreSprite;
            case Genre.Country:
            return countryGenreSprite;
            case Genre.Jazz:
            return jazzGenreSprite;
            case Genre.Rock:
            return rockGenreSprite;
            default:
            return null;
        }
    }

    /// <summary>
    /// Keeps the light's x and z and tweens only y to the template's to.y. Nothing in this method
    /// moves the light back.
    /// </summary>
    public TweenPosition PlayActiveAnimation(SkillLightTutorial skillLight) {
        Vector3 pos = skillLight.CachedTransform.localPosition;
        pos.y = tweenPosition.to.y;
        TweenPosition ret = TweenPosition.Begin(skillLight.CachedGameObject, tweenPosition.duration, pos);
        ret.animationCurve = tweenPosition.animationCurve;

        return ret;
    }

    /// <summary>
    /// Goes through the light's Play, whose isActivated guard prevents a second effect while one is
    /// already active.
    /// </summary>
    public void Play(Character character, float duration) {
        map[character].Play(duration);
    }

    public void Stop(Character character) {
        map[character].Stop();
    }
}
