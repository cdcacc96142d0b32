/*
 * Singleton registry for the main game's skill lights. It holds the frame sprite names, genre
 * badges and effect paths, plus one light per instrument slot and one for the featuring character.
 * On Data_Initialized it requests a sprite provider for the player's data. In the provider
 * callback it assigns each character to its instrument's light, copies the move settings, sets the
 * character sprite and genre badge, and indexes the light by character id. Other scripts then look
 * lights up by character, call Play or Stop, or use PlayActiveAnimation to tween a light to the
 * height stored on this object's TweenPosition.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SkillLights : Singleton<SkillLights>, IEventListener {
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

    public SkillLight stringLight;
    public SkillLight percussionLight;
    public SkillLight featuringLight;
    public SkillLight windLight;
    public SkillLight keyboardLight;

    /// <summary>
    /// Keyed by Character.Id and null until the sprite-provider callback runs, so lookups fail
    /// before then. Looking up a character that has no light throws KeyNotFoundException.
    /// </summary>
    private Dictionary<int, SkillLight> map;
    private TweenPosition tweenPosition;

    void Awake() {
        EventManager.instance.AddListener(this, Events.Data_Initialized);
        // Serves only as a template: PlayActiveAnimation copies its target y, duration and curve,
        // and nothing here plays it directly.
        tweenPosition = GetComponent<TweenPosition>();
    }

    public Vector2 GetCharacterPanelLocalPos(Character character) {
        // The Vector3 position is narrowed to a Vector2, which drops z.
        return map[character.Id].CachedTransform.localPosition;
    }

    public Vector2 GetCharacterPanelPos(Character character) {
        return map[character.Id].CachedTransform.position;
    }

    public SkillLight GetSkillLight(Character character) {
        return map[character.Id];
    }

    public bool HandleEvent(IEvent evt) {
        // Only Data_Initialized is registered, so the data is treated as a GameContext. Any other
        // payload makes the 'as' cast return null, and the PlayerData access then throws.
        PlayerData playerData = (evt.GetData() as GameContext).PlayerData;
        SpriteProviderFactory.Instance.GetSpriteProvider(playerData, delegate(SpriteProvider<Character> provider) {
            // The map is rebuilt from scratch on every initialization; the capacity is only a size
            // hint.
            map = new Dictionary<int, SkillLight>(playerData.CharactersCount);
            foreach (var character in playerData.GetAllCharacters()) {
                // Each instrument has a single light. If two characters share an instrument, the
                // last one assigned stays on the light while both ids map to it. Mystery
                // characters get no light, and any unlisted instrument throws.
                switch (character.Key) {
                    case MusicalInstrument.String:
                        // Character is assigned first because the following lines read Genre back
                        // through the light's Character.
                        stringLight.Character = character.Value;
                        stringLight.MoveDuration = moveDuration;
                        stringLight.MoveToPosition = moveToPosition;
                        stringLight.sprite.sprite2D = provider.GetSprite(character.Value);
                        stringLight.genreSprite.spriteName = GetGenreSprite(stringLight.Character.Genre);
                        map[character.Value.Id] = stringLight;
                        break;
                    case MusicalInstrument.Keyboard:
                        keyboardLight.Character = character.Value;
                        keyboardLight.MoveDuration = moveDuration;
                        keyboardLight.MoveToPosition = moveToPosition;
                        keyboardLight.sprite.sprite2D = provider.GetSprite(character.Value);
                        keyboardLight.genreSprite.spriteName = GetGenreSprite(keyboardLight.Character.Genre);
                        map[character.Value.Id] = keyboardLight;
                        break;
                    case MusicalInstrument.Wind:
                        windLight.Character = character.Value;
                        windLight.MoveDuration = moveDuration;
                        windLight.MoveToPosition = moveToPosition;
                        windLight.sprite.sprite2D = provider.GetSprite(character.Value);
                        windLight.genreSprite.spriteName = GetGenreSprite(windLight.Character.Genre);
                        map[character.Value.Id] = windLight;
                        break;
                    case MusicalInstrument.Percussion:
                        percussionLight.Character = character.Value;
                        percussionLight.MoveDuration = moveDuration;
                        percussionLight.MoveToPosition = moveToPosition;
                        percussionLight.sprite.sprite2D = provider.GetSprite(character.Value);
                        percussionLight.genreSprite.spriteName = GetGenreSprite(percussionLight.Character.Genre);
                        map[character.Value.Id] = percussionLight;
                        break;
                    case MusicalInstrument.Mystery:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // The featuring character is handled after the loop. If its id matches a regular
            // character, the featuring light replaces that entry.
            if (playerData.Featuring != null) {
                featuringLight.Character = playerData.Featuring.shared;
                featuringLight.MoveDuration = moveDuration;
                featuringLight.MoveToPosition = moveToPosition;
                featuringLight.sprite.sprite2D = provider.GetSprite(featuringLight.Character);
                featuringLight.genreSprite.spriteName = GetGenreSprite(featuringLight.Character.Genre);
                map[featuringLight.Character.Id] = featuringLight;
            }

        });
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
    /// Keeps the light's x and z and takes only y from the template. For example, a light at (120,
    /// -445, 0) with template to.y = -400 tweens to (120, -400, 0) using the template's duration
    /// and curve. The tween is returned so callers can attach handlers.
    /// </summary>
    public TweenPosition PlayActiveAnimation(SkillLight skillLight) {
        Vector3 pos = skillLight.CachedTransform.localPosition;
        pos.y = tweenPosition.to.y;
        TweenPosition ret = TweenPosition.Begin(skillLight.CachedGameObject, tweenPosition.duration, pos);
        ret.animationCurve = tweenPosition.animationCurve;

        return ret;
    }

    public void Play(Character character, float duration) {
        map[character.Id].Play(duration);
    }

    public void Stop(Character character) {
        map[character.Id].Stop();
    }
}
