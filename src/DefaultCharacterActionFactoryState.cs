/*
 * Tracks timed damage multipliers by id and keeps their product in finalMutipler, which is
 * recomputed whenever an entry is added or expires. OnUpdate counts each remaining duration down
 * by TimeManager.deltaTime and removes entries that reach zero.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
[SerializeAll]
public class DefaultCharacterActionFactoryState {
  public bool pause;  
  [DoNotSerialize] private List<string> cachedKeys;
  private float finalMutipler;
  
  private Dictionary<string, float> mutiplers = new Dictionary<string, float>(3);
  private Dictionary<string, float> durations = new Dictionary<string, float>(3);

  /// <summary>
  /// A snapshot of the multiplier ids that is not serialized and is rebuilt on demand, so OnUpdate
  /// can remove dictionary entries while walking it.
  /// </summary>
  private List<string> Keys {
    get {
      if(cachedKeys == null) {
        if(mutiplers.Count > 0) {
          cachedKeys = new List<string>(mutiplers.Keys);
        } else {
          cachedKeys = new List<string>(3);
        }
      }

      return cachedKeys;
    }
  }

  public float FinalMutipler {
    get { return finalMutipler; }
  }

  public void SetMultipler(string id, float mutipler, float duration) {
    // Reusing an id replaces its multiplier and restarts its duration.
    if(duration <= 0) {
      return;
    }

    mutiplers[id] = mutipler;
    durations[id] = duration;
    cachedKeys = null;
    CalculateFinalMultipler();
  }

  private void CalculateFinalMultipler() {
    // With entries 1.5 and 2, the product is 3. With no entries, it is 1.
    finalMutipler = 1f;
    for(var i = 0; i<Keys.Count; ++i) {
      var key = Keys[i];
      finalMutipler *= mutiplers[key];
    }
  }

  public void OnUpdate() {
    if(Keys.Count > 0) {
      var dirty = false;
      for(var i = 0; i<Keys.Count; ++i) {
        var key = Keys[i];

        durations[key] -= TimeManager.deltaTime;
        if(durations[key] <= 0) {
          dirty = true;
          durations.Remove(key);
          mutiplers.Remove(key);
        }
      }      

      if(dirty) {
        cachedKeys = null;
        CalculateFinalMultipler();
      }
    }
  }
}
