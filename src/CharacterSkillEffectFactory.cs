/*
 * Plays character skill effects from prefabs, keeping one instance per effect name and replaying
 * it on later requests instead of instantiating again. The static methods go through a component
 * that is found in the scene or created on first use, and that component also runs the delayed
 * variant as a coroutine. Destroying the component clears the static reference, and its cache goes
 * with it, so the next call starts with an empty cache.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterSkillEffectFactory : BaseMonoBehaviour {
  private static CharacterSkillEffectFactory instance;

  public static CharacterSkillEffectFactory Instance {
    get {
      if(null==instance) {
        instance = FindObjectOfType(typeof(CharacterSkillEffectFactory)) as CharacterSkillEffectFactory;
        if(null==instance) {
          var go = new GameObject("CharacterSkillEffectFactory");
          instance = go.AddComponent<CharacterSkillEffectFactory>();
        }
      }
      return instance;
    }
  }

  private void OnDestroy() {
    instance = null;  
  }

  private Dictionary<string,GameObject> effects = new Dictionary<string,GameObject>(5);

  /// <summary>
  /// Waits only for a positive delay. The instance is never moved here, so a first creation keeps
  /// the prefab's own placement.
  /// </summary>
  private IEnumerator _DelayedCreateEffect(string effectName, float delay) {
    if(delay > 0) {
      yield return new WaitForSeconds(delay);
    }

    if(!effects.ContainsKey(effectName)) {
      GameObject effect = Instantiate(Keys.GetCharacterSkillEffecPrefab(effectName)) as GameObject;
      effects.Add(effectName, effect);
    }

    PlayEffect(effects[effectName]);
  }

  private GameObject _CreateEffect(string effectName, Vector3 position, Quaternion rotation) {    
    if(!effects.ContainsKey(effectName)) {
      GameObject effect = Instantiate(Keys.GetCharacterSkillEffecPrefab(effectName), position, rotation) as GameObject;
      effects.Add(effectName, effect);
    }else{
      // A cached effect is moved to the new position and rotation before it is replayed.
      var tran = effects[effectName].transform;
      tran.position = position;
      tran.rotation = rotation;
    }

    PlayEffect(effects[effectName]);
    return effects[effectName];
  }

  private GameObject _CreateEffect(string effectName) {
    if(!effects.ContainsKey(effectName)) {
      GameObject effect = Instantiate(Keys.GetCharacterSkillEffecPrefab(effectName)) as GameObject;
      effects.Add(effectName, effect);
    }    

    PlayEffect(effects[effectName]);
    return effects[effectName];
  }

  /// <summary>
  /// An inactive effect is only activated. An active one has its particle system cleared and
  /// restarted, and its audio source, if any, played again.
  /// </summary>
  private void PlayEffect(GameObject effect) {
    if(!effect.activeSelf) {
      effect.SetActive(true);
    } else {
      var ps = effect.particleSystem;
      ps.Clear();
      ps.Play();            

      var clip = effect.audio;
      if(clip!=null) {
        clip.Play();
      }
    }
  }
  
  /// <summary>
  /// The default delay is 0.3 seconds. With zero or less, the effect plays within this call,
  /// because the coroutine reaches no yield.
  /// </summary>
  public static void DelayedCreateEffect(string effectName, float delay = 0.3f) {
    Instance.StartCoroutine(Instance._DelayedCreateEffect(effectName, delay));
  }

  public static GameObject CreateEffect(string effectName) {
    return Instance._CreateEffect(effectName);
  }

  public static GameObject CreateEffect(string effectName, Vector3 position, Quaternion rotation) {
    return Instance._CreateEffect(effectName, position, rotation);
  }
}
